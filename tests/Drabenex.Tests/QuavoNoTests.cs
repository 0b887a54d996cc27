/*
 * Runs the QuavoNo app as a separate mono process through the sllauncher stub, then checks what it
 * leaves on disk and prints. The cases are: startup removal of temporary PPT files and of an HTML
 * page's InitParams, logging and mailing of an unhandled error, ending helper programs on exit,
 * and restoring commas in a path. Each test builds its own installation under a fresh temp folder
 * and passes its settings as InitParams. It ends the app by closing standard input, which the stub
 * treats as closing the main window. Being in the Processes collection, these tests run one at a
 * time with the other process tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Drabenex.Tests
{
    /// <summary>
    /// 以 sllauncher 替身载入主程序 QuavoNo：启动参数、错误日志与邮件、退出时结束各辅助程序
    /// </summary>
    [Collection("Processes")]
    public class QuavoNoTests
    {
        /// <summary>
        /// A fresh folder per test, since xUnit builds a new instance for each test; it holds data
        /// (passed as appdatapath), home (set as HOME) and app.
        /// </summary>
        private readonly string work = StubServer.NewTempDir();

        public QuavoNoTests()
        {
            Directory.CreateDirectory(Path.Combine(work, "data"));
        }

        private string Home(string relative)
        {
            return Path.Combine(work, "home", relative);
        }

        /// <summary>
        /// 按安装布局放好设计器程序集（设计器库只在 Ke/Standard/Assembly 下，其余为空文件），在自己的
        /// 进程命名空间里先启动 helpers 再启动程序，使退出时按名称结束的只是这里启动的进程；返回的进程在
        /// 标准输入关闭、程序退出且 helpers 都已结束时退出
        /// </summary>
        private Process Start(string initParams, int servicePort = 8731, params string[] helpers)
        {
            // Every quoted name ending in .dll in the app's App.xaml.cs gets an empty file, which
            // the AssemblyPart stub skips when resolving; only Drabenex.Course.dll is then
            // overwritten with the real build.
            Directory.CreateDirectory(Home("Ke/Standard/Assembly"));
            var app = File.ReadAllText(Path.Combine(StubServer.RepoRoot, "QuavoNo", "src", "App.xaml.cs"));
            foreach (var name in app.Split('"').Where(s => s.EndsWith(".dll")))
                File.WriteAllBytes(Home("Ke/Standard/Assembly/" + name), new byte[0]);
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(bin, "Drabenex.Course.dll"), Home("Ke/Standard/Assembly/Drabenex.Course.dll"), true);
            var appDir = Path.Combine(work, "app");
            Directory.CreateDirectory(appDir);
            foreach (var file in new[] { "QuavoNo.dll", "sllauncher.exe", "GalaSoft.MvvmLight.dll", "CommonServiceLocator.dll" })
                File.Copy(Path.Combine(bin, file), Path.Combine(appDir, file));
            // Rewrites port 8731 in the client config so the app's service calls reach the given
            // stub server; the default 8731 leaves it as built.
            File.WriteAllText(Path.Combine(appDir, "ServiceReferences.ClientConfig"),
                File.ReadAllText(Path.Combine(bin, "ServiceReferences.ClientConfig")).Replace(":8731/", ":" + servicePort + "/"));
            // unshare -r --pid --fork --mount-proc runs everything in a new PID namespace with its
            // own /proc, and --kill-child ends it if unshare dies. The sh script takes the
            // InitParams as its first argument, starts each helper in the background with argument
            // 60, runs the app, then waits for the helpers. The InitParams always begin with
            // appdatapath pointing at work/data.
            var info = new ProcessStartInfo("unshare", "-r --pid --fork --kill-child --mount-proc sh -c 'p=$1; shift; for h; do \"$h\" 60 & done; mono sllauncher.exe QuavoNo.dll \"$p\"; wait' sh \"appdatapath=" + Path.Combine(work, "data") + "," + initParams + "\" " + string.Join(" ", helpers.Select(h => "\"" + h + "\"")))
            {
                WorkingDirectory = appDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["HOME"] = Home("");
            // Lets Mono map Windows-style paths, with backslashes or other letter case, onto the
            // file system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            // Polls up to 300 times at 100 ms, about 30 s; the final check is asserted with the
            // description as the failure message.
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition(), what);
        }

        [Fact]
        public void StartupRemovesPptTempFilesAndTheHtmlInitParams()
        {
            var temp = Path.Combine(work, "data", "a_TempPPTConvert_1.png");
            File.WriteAllText(temp, "");
            File.WriteAllText(Path.Combine(work, "data", "keep.png"), "");
            var html = Path.Combine(work, "page.html");
            // The page carries two param elements; after start only the InitParams one may be
            // gone, as checked below.
            File.WriteAllText(html, "<object><param name=\"source\" value=\"QuavoNo.xap\"/><param name=\"InitParams\" value=\"action=open\" /></object>");
            using (var process = Start("action=modifywebcourse,htmlpath=" + html))
            {
                WaitFor(() => !File.Exists(temp), "TempPPTConvert file left");
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(30000));
            }
            Assert.True(File.Exists(Path.Combine(work, "data", "keep.png")));
            Assert.Equal("<object><param name=\"source\" value=\"QuavoNo.xap\"/></object>", File.ReadAllText(html));
        }

        [Fact]
        public void AnUnhandledErrorIsLoggedAndMailedThroughTheSystemService()
        {
            // The import names a file that does not exist, so its error must reach both the mail
            // caught in outbox by the system_service stub and the log in HOME/KeLogs.
            using (var service = new StubServer("system_service.py", "--outbox \"" + Path.Combine(work, "outbox") + "\""))
            using (var process = Start("action=importppt,path=PPTPATH " + Path.Combine(work, "missing.ppt"), service.Port))
            {
                WaitFor(() => Directory.Exists(Path.Combine(work, "outbox")) && Directory.GetFiles(Path.Combine(work, "outbox")).Length > 0, "no mail sent");
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(30000));
            }
            var mail = File.ReadAllText(Directory.GetFiles(Path.Combine(work, "outbox")).Single());
            Assert.StartsWith("Silverlight课程设计器错误日志", mail);
            Assert.Contains("missing.ppt", mail);
            Assert.Contains("missing.ppt", File.ReadAllText(Directory.GetFiles(Home("KeLogs")).Single()));
        }

        [Fact]
        public void ExitEndsTheHelperProgramsAndClearsTheStartFlag()
        {
            // Copies of /bin/sleep under the names of the programs the app ends on exit. Started
            // with 60 seconds, they outlive the 30 s wait unless the app kills them, and the
            // shell's wait keeps the process alive until they end.
            var helpers = new[] { "MaterialLibrary", "CourseTestLets", "CoursePageLibrary", "CourseLibrary" }.Select(name =>
            {
                var exe = Path.Combine(work, name);
                File.Copy("/bin/sleep", exe);
                return exe;
            }).ToArray();
            Directory.CreateDirectory(Home("Ke/CopyJs"));
            File.WriteAllText(Home("Ke/CopyJs/page.js"), "");
            File.WriteAllText(Home("Ke/starttime.info"), "");
            using (var process = Start("action=open", 8731, helpers))
            {
                process.StandardInput.Close();
                var exited = process.WaitForExit(30000);
                if (!exited) process.Kill();
                Assert.True(exited, "helpers left running");
            }
            Assert.False(File.Exists(Home("Ke/starttime.info")));
            Assert.False(Directory.Exists(Home("Ke/CopyJs")));
        }

        [Fact]
        public void OpenTurnsTheSnowmenOfThePathBackIntoCommas()
        {
            var course = Path.Combine(work, "a,b.osc");
            File.WriteAllText(course, "");
            // Commas separate InitParams, so the path's commas travel as ☃; the app's first output
            // line must show the path with the commas restored.
            using (var process = Start("action=open,path=" + course.Replace(",", "☃")))
            {
                var line = process.StandardOutput.ReadLineAsync();
                var printed = line.Wait(30000);
                process.StandardInput.Close();
                Assert.True(printed && line.Result == "[Designer] " + course, "course not opened");
                Assert.True(process.WaitForExit(30000));
            }
        }
    }
}
