/*
 * Plain stand-in for the course designer libraries (Drabenex.Course, Drabenex.Course.Designer),
 * which this repo does not hold: a whole designer program that would outgrow its only caller,
 * QuavoNo's App. It holds only the members App calls. Pages and view models show and edit
 * nothing; the mobile container names the course file it opens in the window title and on
 * standard output. What App's start and exit rest on is done for real: the folders under
 * Documents\Ke\, starting and ending helper processes, and opening the PowerPoint file the start
 * asked to import once the main window has loaded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Drabenex.Course
{
    public static class EnvironmentManager
    {
        public static string ToolName = "Professional";
        public static bool IsDesignMode;
        public static bool IsInitAppAndOpenFile;
        public static string ModifyWebCourseId;
        public static string ModifyWebApps;
        public static string OpenFromPPtPath;

        public static string ConfigFileAddress
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ke\\"; }
        }
    }

    public class CourseFileInfo
    {
        public bool IsSavedWeikeTemplate { get; set; }
    }

    public static class UserServiceManager
    {
        public static bool IsAutoLogin;
    }

    public class MyCourse
    {
        public static MyCourse CurrentCourse = new MyCourse();

        public bool IsInitCourse { get; set; }
    }
}

namespace Drabenex.Course.Publish.Classes
{
    public static class AppUtil
    {
        public static string AppPath { get; set; }
        public static string CommonDataPath { get; set; }
        public static string CopyJsPath = EnvironmentManager.ConfigFileAddress + "CopyJs\\";
        public static string LogFileName = DateTime.Now.ToString("yyyyMMdd");
        public static string XKDefaultFileName = "未命名文件";
        public static string PrivateBucket;
        public static string PrivateOSSAK;
        public static string PrivateOSSSK;
        public static string PrivateEndpoint;
        public static string ProxyHost;
        public static string ProxyPort;
        public static string ProxyUserName;
        public static string ProxyPassword;
        public static string ProxyDomain;
    }
}

namespace Drabenex.Course.Helper
{
    public static class ComHelper
    {
        public static void KillProcess(string processName)
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                process.Kill();
            }
        }

        public static void StartShowProcess(string fileName, string arguments)
        {
            Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
        }

        /// <summary>主窗口载入后打开启动时要导入的 PPT 文件</summary>
        public static void OnMainWindowLoaded(object state)
        {
            if (!string.IsNullOrEmpty(EnvironmentManager.OpenFromPPtPath))
            {
                File.OpenRead(EnvironmentManager.OpenFromPPtPath).Dispose();
            }
        }

        public static void InitUI()
        {
        }

        public static void InitComHelper()
        {
        }

        public static void InitSpVoice()
        {
        }

        public static void KillAndClearAllAboutRecordAudio()
        {
        }

        public static void OnDesignExit()
        {
        }
    }
}

namespace Drabenex.Course.View
{
    public class CourseMainPage : UserControl
    {
        public bool DontInit { get; set; }
        public event EventHandler AfterMainWindowLoaded;

        internal void OnMainWindowLoaded()
        {
            AfterMainWindowLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void HideFileOptions()
        {
        }
    }
}

namespace Drabenex.Course.UI
{
    public class CourseMobileContainer : UserControl
    {
        /// <summary>打开课件：窗口标题换成文件名，并在标准输出上写出打开的文件</summary>
        public void OpenFile(FileInfo file)
        {
            Application.Current.MainWindow.Title = file.Name;
            Console.WriteLine("[Designer] " + file.FullName);
        }
    }
}

namespace Drabenex.Course.Designer
{
    public class DesignerMainPage : UserControl
    {
        private UIElement tccContent;

        /// <summary>放进主页的课件页在主窗口载入后收到 AfterMainWindowLoaded</summary>
        public UIElement TccContent
        {
            get { return tccContent; }
            set
            {
                tccContent = value;
                var page = value as Drabenex.Course.View.CourseMainPage;
                if (page != null)
                {
                    Dispatcher.BeginInvoke(page.OnMainWindowLoaded);
                }
            }
        }
    }
}

namespace Drabenex.Course.ViewModel
{
    public static class ViewModelLocator
    {
        public static readonly MainViewModel Main = new MainViewModel();
        public static readonly CourseManagerViewModel CourseManager = new CourseManagerViewModel();
    }

    public class MainViewModel
    {
        public CourseFileInfo CheckFileWithStartParam(FileInfo file)
        {
            return file.Exists ? new CourseFileInfo() : null;
        }

        public void OpenFile()
        {
        }

        public void OpenFile(FileInfo file, bool isStartParam)
        {
        }

        public void InitSpVoices()
        {
        }

        public void UpdateCourseBackground()
        {
        }
    }

    public class CourseManagerViewModel
    {
        public void UserEnviromentDetail(string userName, string state, bool isLogin, bool isAutoLogin)
        {
        }
    }
}

namespace Drabenex.Course.Messages
{
    public class SetSelectCoursePageItemMessage
    {
    }
}

namespace Drabenex.Course.OsControls
{
    public class OsHyperlinkButton : UserControl
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        /// <summary>在系统浏览器中打开链接</summary>
        public void ClickMe()
        {
            Process.Start(NavigateUri.ToString());
        }
    }
}
