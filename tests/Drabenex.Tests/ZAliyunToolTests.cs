/*
 * Runs ZAliyunTool.exe under mono against the Python OSS stub, which stores each object as a file
 * under work/oss/<bucket>. Each test checks the stored objects, the status code the tool writes to
 * ZAliyunToolInfo.txt and its resume record. Covered are plain and multipart uploads, skipping
 * existing keys, resuming and merging recorded multipart uploads, refused credentials, HTTPS for a
 * host without scheme, and failures ending with status 4. Also covered are deleting remote files
 * missing locally, renaming course id files, and the manual form shown without arguments. Tests in
 * the Processes collection run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZAliyunTool;

namespace Drabenex.Tests
{
    /// <summary>
    /// 以 mono 启动 ZAliyunTool.exe，把本地文件夹上传到 OSS 替身服务器
    /// </summary>
    [Collection("Processes")]
    public class ZAliyunToolTests
    {
        private readonly string work = StubServer.NewTempDir();

        private string Local(string relative, string content)
        {
            var path = Path.Combine(work, "local", relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The stub names each object file by its percent-escaped key, so pre/c1/a.txt is stored as
        /// pre%2Fc1%2Fa.txt; returns null when the object does not exist.
        /// </summary>
        private string Remote(string key, string bucket = "bk")
        {
            var path = Path.Combine(work, "oss", bucket, Uri.EscapeDataString(key));
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// 在 work/oss 上启动 OSS 替身服务器
        /// </summary>
        private StubServer Oss(string options = "")
        {
            return new StubServer("oss_server.py", "--root \"" + Path.Combine(work, "oss") + "\" " + options);
        }

        /// <summary>
        /// 启动上传工具，日志写在 work/KeLogs 下
        /// </summary>
        private Process Start(int port, string key = "k1", string token = "", string scheme = "http://")
        {
            var app = Path.Combine(work, "app");
            Directory.CreateDirectory(app);
            foreach (var file in new[] { "ZAliyunTool.exe", "Aliyun.OSS.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(app, file));
            Directory.CreateDirectory(Path.Combine(work, "skin"));
            File.Copy(Path.Combine(StubServer.RepoRoot, "skin", "default.ini"), Path.Combine(work, "skin", "default.ini"));
            // One '|'-separated argument: local folder, prefix pre/c1, bucket bk, id1, key,
            // endpoint, five empty fields, token, NO1 and ID1; an empty scheme leaves a bare
            // host:port.
            var info = new ProcessStartInfo("mono", "ZAliyunTool.exe \"" + Path.Combine(work, "local") + "|pre/c1|bk|id1|" + key + "|" + scheme + "127.0.0.1:" + port + "||||||" + token + "|NO1|ID1\"")
            {
                WorkingDirectory = app,
                UseShellExecute = false
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // HOME is the work folder, so the tool's KeLogs folder lands there.
            info.EnvironmentVariables["HOME"] = work;
            return Process.Start(info);
        }

        /// <summary>
        /// 运行上传工具，返回它写下的状态码
        /// </summary>
        private string Run(int port, string key = "k1", string token = "")
        {
            return Finish(Start(port, key, token));
        }

        /// <summary>
        /// Waits up to 90 s and kills a hung tool so the assert fails instead of hanging. The
        /// status seen in these tests is 1 on success, 4 when uploads keep failing, 5 for a refused
        /// token and 6 for a wrong key.
        /// </summary>
        private string Finish(Process started)
        {
            using (var process = started)
            {
                var exited = process.WaitForExit(90000);
                if (!exited) process.Kill();
                Assert.True(exited, "ZAliyunTool did not finish");
            }
            return File.ReadAllText(Path.Combine(work, "app", "ZAliyunToolInfo.txt"));
        }

        /// <summary>
        /// 用 WebClient 在替身上开始一个分块上传，返回 uploadId
        /// </summary>
        private static string Initiate(WebClient web, int port, string key)
        {
            // UploadString posts by default; the UploadId element is cut from the stub's XML reply
            // with a regex, giving an empty string when absent.
            return Regex.Match(web.UploadString("http://127.0.0.1:" + port + "/bk/" + key + "?uploads", ""), "<UploadId>(.*)</UploadId>").Groups[1].Value;
        }

        /// <summary>
        /// 写一条断点续传记录，ETag 依次对应第 1、2… 块
        /// </summary>
        private void Record(string key, string uploadId, params string[] eTags)
        {
            Directory.CreateDirectory(Path.Combine(work, "app"));
            // PartNumber holds the count of recorded parts; with two ETags it is 2 and they are
            // numbered 1 and 2.
            File.WriteAllText(Path.Combine(work, "app", "UploadedUploadPartFiles.txt"),
                "<ArrayOfUploadedUploadPartFile><UploadedUploadPartFile><ServerFileName>" + key + "</ServerFileName><UploadId>" + uploadId +
                "</UploadId><PartNumber>" + eTags.Length + "</PartNumber><PartETags>" +
                string.Concat(eTags.Select((eTag, i) => "<PartETagInfo><PartNumber>" + (i + 1) + "</PartNumber><ETag>" + eTag + "</ETag></PartETagInfo>")) +
                "</PartETags></UploadedUploadPartFile></ArrayOfUploadedUploadPartFile>");
        }

        [Fact]
        public void UploadsTopLevelAndSubfolderFilesInPartsWhenLarge()
        {
            Local("a.txt", "hello");
            Local("PageGuids.txt", "bookkeeping");
            Local(Path.Combine("img", "b.css"), "body{}");
            // 1100 KiB plus three bytes, large enough to be sent in parts; PageGuids.txt must stay
            // local.
            var big = new string('x', 1100 * 1024) + "end";
            Local(Path.Combine("img", "big.js"), big);
            using (var oss = Oss("--access-id id1 --access-key k1"))
            {
                Assert.Equal("1", Run(oss.Port));
            }
            Assert.Equal("hello", Remote("pre/c1/a.txt"));
            Assert.Equal("body{}", Remote("pre/c1/img/b.css"));
            Assert.Equal(big, Remote("pre/c1/img/big.js"));
            Assert.Null(Remote("pre/c1/PageGuids.txt"));
            // After success the resume record holds no entries; the regex drops the XML
            // declaration, namespace attributes and line breaks so only the empty root element is
            // compared.
            Assert.Equal("<ArrayOfUploadedUploadPartFile />", Regex.Replace(File.ReadAllText(Path.Combine(work, "app", "UploadedUploadPartFiles.txt")), "<\\?xml.*?\\?>|\\s+xmlns:\\w+=\"[^\"]*\"|\\r?\\n", ""));
        }

        [Fact]
        public void SkipsExistingKeysUnlessListedForReupload()
        {
            Local("keep.txt", "new keep");
            Local("redo.txt", "new redo");
            // redo.txt is listed for reupload; keep.txt, also already on the server, is not and
            // must keep its old content.
            Local("NeedReUploadFiles.txt", "redo.txt|");
            Directory.CreateDirectory(Path.Combine(work, "oss", "bk"));
            File.WriteAllText(Path.Combine(work, "oss", "bk", Uri.EscapeDataString("pre/c1/keep.txt")), "old keep");
            File.WriteAllText(Path.Combine(work, "oss", "bk", Uri.EscapeDataString("pre/c1/redo.txt")), "old redo");
            using (var oss = Oss())
            {
                Assert.Equal("1", Run(oss.Port));
            }
            Assert.Equal("old keep", Remote("pre/c1/keep.txt"));
            Assert.Equal("new redo", Remote("pre/c1/redo.txt"));
        }

        [Fact]
        public void ResumesAMultipartUploadFromItsRecord()
        {
            var big = new string('r', 700 * 1024) + new string('s', 400 * 1024);
            Local("big.js", big);
            using (var oss = Oss())
            {
                var web = new WebClient();
                var uploadId = Initiate(web, oss.Port, "pre/c1/big.js");
                // Part 1 of 314 KiB is sent by hand and recorded, so the tool must send the rest
                // under the same upload id; the vanished .uploads folder shows the stub completed
                // it.
                web.UploadData("http://127.0.0.1:" + oss.Port + "/bk/pre/c1/big.js?partNumber=1&uploadId=" + uploadId, "PUT", System.Text.Encoding.ASCII.GetBytes(big.Substring(0, 314 * 1024)));
                Record("pre/c1/big.js", uploadId, web.ResponseHeaders["ETag"]);
                Assert.Equal("1", Run(oss.Port));
                Assert.False(Directory.Exists(Path.Combine(work, "oss", ".uploads", uploadId)));
            }
            Assert.Equal(big, Remote("pre/c1/big.js"));
        }

        [Theory]
        [InlineData("wrong", "", "6")]
        [InlineData("k1", "stale", "5")]
        public void RefusedCredentialsEndWithTheirStatus(string key, string token, string status)
        {
            Local("a.txt", "hello");
            using (var oss = Oss("--access-id id1 --access-key k1 --token good"))
            {
                Assert.Equal(status, Run(oss.Port, key, token));
            }
            Assert.Null(Remote("pre/c1/a.txt"));
        }

        [Fact]
        public void AHostWithoutSchemeIsReachedOverHttps()
        {
            Local("a.txt", "hello");
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A bare TCP listener stands in for the server; the tool never finishes against it, so
            // it is killed in finally.
            var process = Start(((IPEndPoint)listener.LocalEndpoint).Port, token: "secret", scheme: "");
            try
            {
                var accept = listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(60000), "ZAliyunTool did not connect");
                using (var client = accept.Result)
                {
                    // TLS 握手以 0x16 开头，明文 HTTP 以方法名开头
                    Assert.Equal(0x16, client.GetStream().ReadByte());
                }
            }
            finally
            {
                process.Kill();
                listener.Stop();
            }
        }

        [Fact]
        public void AFileTheServerKeepsRefusingEndsWithStatus4()
        {
            Local("a.txt", "hello");
            // --deny makes the stub refuse this key every time.
            using (var oss = Oss("--deny pre/c1/a.txt"))
            {
                Assert.Equal("4", Run(oss.Port));
            }
            Assert.Null(Remote("pre/c1/a.txt"));
        }

        [Fact]
        public void GivesUpWithStatus4WhenTheServerStaysAway()
        {
            Local("a.txt", "hello");
            int port;
            // Starting and disposing a stub yields a port on which nothing listens any more.
            using (var oss = Oss()) port = oss.Port;
            Assert.Equal("4", Run(port));
        }

        [Fact]
        public void DeletesRemoteFilesMissingLocallyButKeepsCourseNamedOnes()
        {
            Local("a.txt", "hello");
            Directory.CreateDirectory(Path.Combine(work, "oss", "bk"));
            // Only pre/c1/stale.txt should go: c1.osc is named after the course folder, and
            // pre/c10/ lies outside the prefix pre/c1/ although its text starts with pre/c1.
            foreach (var key in new[] { "pre/c1/stale.txt", "pre/c1/c1.osc", "pre/c10/other.txt" })
                File.WriteAllText(Path.Combine(work, "oss", "bk", Uri.EscapeDataString(key)), "old");
            using (var oss = Oss())
            {
                Assert.Equal("1", Run(oss.Port));
            }
            Assert.Null(Remote("pre/c1/stale.txt"));
            Assert.Equal("old", Remote("pre/c1/c1.osc"));
            Assert.Equal("old", Remote("pre/c10/other.txt"));
        }

        [Fact]
        public void ReconnectsWithTheSecurityToken()
        {
            var big = new string('t', 1100 * 1024);
            Local("big.js", big);
            using (var oss = Oss("--token good"))
            {
                var web = new WebClient();
                web.Headers["x-oss-security-token"] = "good";
                // 记录里第 1 块的 ETag 不对：合并失败，重新连接后再整个上传
                Record("pre/c1/big.js", Initiate(web, oss.Port, "pre/c1/big.js"), "BAD");
                Assert.Equal("1", Run(oss.Port, token: "good"));
            }
            Assert.Equal(big, Remote("pre/c1/big.js"));
        }

        [Fact]
        public void SmallFileFailuresReconnectAndEndWithStatus4()
        {
            for (int i = 0; i < 200; i++) Local("f" + i + ".txt", "x");
            Process process;
            using (var oss = Oss())
            {
                // The stub is killed as soon as its bucket folder appears, once uploading has
                // begun, so the remaining small files fail.
                process = Start(oss.Port);
                while (!Directory.Exists(Path.Combine(work, "oss", "bk")) && !process.HasExited) Thread.Sleep(10);
            }
            Assert.Equal("4", Finish(process));
        }

        [Fact]
        public void DirectMergeOfARecordedUploadKeepsTheNextFileInStep()
        {
            // a.js, 1100 KiB, is uploaded by hand as four parts of 314, 314, 314 and 158 KiB and
            // recorded, so the tool can merge it without sending data; b.js, 2400 KiB, follows it.
            var done = new string('d', 1100 * 1024);
            var next = new string('n', 2400 * 1024);
            Local("a.js", done);
            Local(Path.Combine("sub", "b.js"), next);
            using (var oss = Oss())
            {
                var web = new WebClient();
                var uploadId = Initiate(web, oss.Port, "pre/c1/a.js");
                Record("pre/c1/a.js", uploadId, Enumerable.Range(0, 4).Select(i =>
                {
                    var part = done.Substring(i * 314 * 1024, Math.Min(314 * 1024, done.Length - i * 314 * 1024));
                    web.UploadData("http://127.0.0.1:" + oss.Port + "/bk/pre/c1/a.js?partNumber=" + (i + 1) + "&uploadId=" + uploadId, "PUT", Encoding.ASCII.GetBytes(part));
                    return web.ResponseHeaders["ETag"];
                }).ToArray());
                Assert.Equal("1", Run(oss.Port));
            }
            Assert.Equal(done, Remote("pre/c1/a.js"));
            Assert.Equal(next, Remote("pre/c1/sub/b.js"));
            var log = File.ReadAllText(Directory.GetFiles(Path.Combine(work, "KeLogs")).Single());
            // The highest progress logged for b.js must be exactly 100.
            Assert.InRange(Regex.Matches(log, "b.js  进度:(\\d+)").Cast<Match>().Max(m => int.Parse(m.Groups[1].Value)), 100, 100);
        }

        [Fact]
        public void NamesTheCourseIdFilesAfterTheCourseNo()
        {
            // Names holding the ID1 value passed in the argument come out under NO1, for a file
            // and a folder alike.
            Local("ID1.xml", "course");
            Local(Path.Combine("ID1", "a.png"), "image");
            using (var oss = Oss())
            {
                Assert.Equal("1", Run(oss.Port));
            }
            Assert.Equal("course", Remote("pre/c1/NO1.xml"));
            Assert.Equal("image", Remote("pre/c1/NO1/a.png"));
        }

        [Fact]
        public void StartWithoutArgumentsShowsTheManualStart()
        {
            var skin = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "skin");
            Directory.CreateDirectory(skin);
            File.Copy(Path.Combine(StubServer.RepoRoot, "skin", "default.ini"), Path.Combine(skin, "default.ini"), true);
            var status = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZAliyunToolInfo.txt");
            File.Delete(status);
            using (var form = new FormServerFilterFiles2(new string[0]))
            {
                form.Show();
                var inputs = form.Controls.Cast<Control>().Where(c => c is TextBox || c is Button).ToList();
                // Exactly four text boxes and buttons, each lying wholly inside the client area.
                Assert.Equal(4, inputs.Count);
                Assert.All(inputs, c => Assert.True(form.ClientRectangle.Contains(c.Bounds), c.Name));
                Local("a.txt", "manual");
                form.Controls["textBox2"].Text = Path.Combine(work, "local");
                form.Controls["textBox1"].Text = "pre/manual";
                using (var oss = Oss())
                {
                    var proxy = WebRequest.DefaultWebProxy;
                    // Requests from the form go through the stub as a proxy, whichever host they
                    // name; the object lands in bucket example-bucket.
                    WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", oss.Port);
                    try
                    {
                        ((Button)form.Controls["button1"]).PerformClick();
                        var watch = Stopwatch.StartNew();
                        // Pumps the message loop for up to 60 s until the form has disposed
                        // itself.
                        while (!form.IsDisposed && watch.Elapsed.TotalSeconds < 60)
                        {
                            Application.DoEvents();
                            Thread.Sleep(20);
                        }
                    }
                    finally
                    {
                        WebRequest.DefaultWebProxy = proxy;
                    }
                }
            }
            Assert.Equal("1", File.ReadAllText(status));
            Assert.Equal("manual", Remote("pre/manual/a.txt", "example-bucket"));
        }
    }
}
