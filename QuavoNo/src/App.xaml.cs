using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Resources;
using Drabenex.Course.View;
using Drabenex.Course;
using Drabenex.Course.Designer;
using System.IO;
using System.Windows.Browser;
using System.Reflection;
using System.ComponentModel;
using Drabenex.Course.ViewModel;
using Drabenex.Course.Helper;
using Drabenex.Course.Publish.Classes;
using QuavoNo.Classes;
using GalaSoft.MvvmLight.Messaging;
using Drabenex.Course.Messages;
using Drabenex.Course.OsControls;
using Drabenex.Course.UI;
using System.Threading;

namespace QuavoNo
{
    public partial class App : Application
    {
        #region 构造函数

        //设计器启动
        public App()
        {
            // Loads the component libraries before InitializeComponent and before any handler
            // runs, so types from those assemblies resolve when the startup code first uses them.
            // A missing file throws here, inside the constructor.
            LoadAssembly();
            this.Startup += this.Application_Startup;
            this.UnhandledException += this.Application_UnhandledException;
            this.Exit += new EventHandler(App_Exit);
            InitializeComponent();
        }

        void App_Exit(object sender, EventArgs e)
        {
            //如果临时临时生成的文件夹存在，则删除
            if (Directory.Exists(AppUtil.CopyJsPath))
            {
                // The temporary JS copy folder is removed first, before the helper processes are
                // stopped; a file still held there leaves it in place and the exit goes on.
                try
                {
                    Directory.Delete(AppUtil.CopyJsPath, true);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            //关闭使用的程序...应该没有.....但仍要判断
            ComHelper.KillProcess("CSM");
            ComHelper.KillProcess("kangle");
            ComHelper.KillProcess("MaterialLibrary");
            ComHelper.KillProcess("CourseTestLets");
            ComHelper.KillProcess("CoursePageLibrary");
            ComHelper.KillProcess("CourseLibrary");
            //2013-11-22添加 保存Log到阿里云
            SaveLogToAliyun();
            ViewModelLocator.CourseManager.UserEnviromentDetail("", "2", false, false);
            // Removing starttime.info on a normal exit means it is left behind only when the app
            // does not exit through this handler.
            string delFlag = EnvironmentManager.ConfigFileAddress + "starttime.info";
            if (File.Exists(delFlag))
            {
                File.Delete(delFlag);
            }

            ComHelper.KillProcess("ZAliyunTool");
            ComHelper.OnDesignExit();
            //删除无用的sllauncher进程
            ComHelper.KillProcess("sllauncher");
        }

        public void DeleteFileByDirectory(DirectoryInfo info)
        {
            foreach (var directory in info.EnumerateDirectories())
            {
                DeleteFileByDirectory(directory);
            }

            foreach (var file in info.EnumerateFiles())
            {
                // Read-only and hidden attributes are cleared first, because Delete refuses
                // read-only entries. Subfolders are emptied before the files and before the folder
                // itself, since a directory must be empty to delete it.
                file.Attributes = file.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
                file.Delete();
            }
            info.Attributes = info.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
            info.Delete();
        }

        //保存Log到阿里云进程
        private void SaveLogToAliyun()
        {
            try
            {
                // Goes up two folder levels from AppPath and then into "Common". This needs
                // AppPath to contain at least two backslashes; otherwise Substring throws and the
                // catch skips the upload.
                string dir = AppUtil.AppPath.Substring(0, AppUtil.AppPath.LastIndexOf("\\"));
                dir = dir.Substring(0, dir.LastIndexOf("\\"));
                dir = dir + "\\Common\\";
                string argument = "";
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "//invitationCode.txt";
                // Reuses the stored invitation code when the file exists. Otherwise a fresh Guid
                // is sent, which differs on every exit.
                if (File.Exists(path))
                {
                    //获取邀请码
                    argument = File.ReadAllText(path, Encoding.UTF8);
                }
                else
                {
                    //邀请码生成Guid
                    argument = Guid.NewGuid().ToString();
                }
                //阿里云的账户信息
                argument = argument +
                                 "|" + AppUtil.PrivateBucket +
                                 "|" + AppUtil.PrivateOSSAK +
                                 "|" + AppUtil.PrivateOSSSK +
                                 "|" + AppUtil.PrivateEndpoint +
                                 "|" + AppUtil.ProxyHost +
                                 "|" + AppUtil.ProxyPort +
                                 "|" + AppUtil.ProxyUserName +
                                 "|" + AppUtil.ProxyPassword +
                                 "|" + AppUtil.ProxyDomain;

                ComHelper.StartShowProcess(dir + "\\AliyunLog.exe", argument);
            }
            catch
            {

            }
        }

        //删除课件使用的JS或者Content文件
        private void DeleteCourseJSContentFiles()
        {
            string dir = EnvironmentManager.ConfigFileAddress + EnvironmentManager.ToolName + "\\CourseData\\";
            string hdir = EnvironmentManager.ConfigFileAddress + EnvironmentManager.ToolName + "\\CourseHistoryData\\";
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            if (Directory.Exists(hdir))
            {
                List<string> lstpath = new List<string>();
                Directory.EnumerateFiles(hdir).ToList().ForEach(p =>
                {
                    // Compares calendar dates, not elapsed hours. A file created on the 1st is
                    // kept on the 6th (5 days) and deleted on the 7th (6 days).
                    if ((DateTime.Now.Date - File.GetCreationTime(p).Date).Days > 5)
                    {
                        lstpath.Add(p);
                    }
                });

                // Paths are collected first and deleted afterwards, so the directory is not
                // changed while its listing is being walked.
                foreach (string strpath in lstpath)
                {
                    File.Delete(strpath);
                }
            }
            try
            {
                string userpath = EnvironmentManager.ConfigFileAddress + EnvironmentManager.ToolName + "\\userCount.info";
                if (File.Exists(userpath))
                {
                    File.Delete(userpath);
                }
            }
            catch
            {
            }

        }

        //记录错误日志，写到本地“我的文档”下的KeLogs目录
        public static void SaveXuanKeRecordToLocal(string step)
        {
            try
            {
                string dirname = "KeLogs";
                string logEntry = "";
                // The "初始化程序" step adds an opening banner, so each launch stands out in the log.
                if (step == "初始化程序")
                {
                    logEntry += "*******************************************打开*******************************************\r\n";
                }
                // Each entry carries its date and 24-hour time.
                logEntry = logEntry + "================" + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") + "\r\n"
                                 + step + "\r\n"
                                 + "================";
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\" + dirname + @"\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                dir = dir + @"\" + AppUtil.LogFileName + ".log";

                Stream logStream = null;
                // Appends when the file exists, so one log file gathers every entry written under
                // the same LogFileName.
                if (File.Exists(dir))
                {
                    logStream = new FileStream(dir, FileMode.Append);
                }
                else
                {
                    logStream = new FileStream(dir, FileMode.Create);
                }
                if (logStream != null && !string.IsNullOrEmpty(logEntry))
                {
                    // Any failure during logging is swallowed, so logging can never take down the
                    // caller.
                    using (logStream)
                    {
                        using (StreamWriter sw = new StreamWriter(logStream))
                        {
                            sw.WriteLine(logEntry);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //加载调试文件
        private void LoadDebugFile(string _path)
        {
            if (File.Exists(_path))
            {
                EnvironmentManager.IsInitAppAndOpenFile = true;
                CourseMainPage cmp = new CourseMainPage();
                cmp.DontInit = true;
                // Follows the same startup sequence as the "open" action in LoadCourseDesigner,
                // but without sending SetSelectCoursePageItemMessage.
                cmp.AfterMainWindowLoaded += (k, l) =>
                    {
                        ComHelper.InitUI();
                        ComHelper.InitComHelper();

                        //判断用户是否已经登录
                        if (File.Exists(EnvironmentManager.ConfigFileAddress + "userInfo.info"))
                        {
                            CourseFileInfo temp = ViewModelLocator.Main.CheckFileWithStartParam(new FileInfo(_path));
                            if (temp == null)
                            {
                                Application.Current.MainWindow.Close();
                                return;
                            }
                            if (temp.IsSavedWeikeTemplate)
                            {
                                this.RootVisual.Dispatcher.BeginInvoke(() =>
                                {
                                    cmp.HideFileOptions();
                                    DispatcherTimer _dt = new DispatcherTimer();
                                    _dt.Interval = TimeSpan.FromMilliseconds(100);
                                    _dt.Tick += (__s, __l) =>
                                    {
                                        if (!UserServiceManager.IsAutoLogin)
                                        {
                                            ViewModelLocator.Main.OpenFile(new FileInfo(_path), true);
                                            _dt.Stop();
                                        }
                                    };
                                    _dt.Start();
                                });
                            }
                            else
                            {
                                ViewModelLocator.Main.OpenFile(new FileInfo(_path), true);
                            }
                        }
                        else
                        {
                            ViewModelLocator.Main.OpenFile(new FileInfo(_path), true);
                        }

                        ViewModelLocator.Main.InitSpVoices();

                        cmp.HideFileOptions();
                    };

                // The page is attached only if the root visual is a DesignerMainPage. Otherwise
                // cmp is built but never shown, and AfterMainWindowLoaded never fires.
                DesignerMainPage dmp = this.RootVisual as DesignerMainPage;

                if (dmp != null)
                {
                    dmp.TccContent = cmp;
                }

            }


            // This post runs whether or not the file exists.
            var dispatcher = SynchronizationContext.Current;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sdr, ev) =>
            {
                dispatcher.Post(___ =>
                {
                    ComHelper.OnMainWindowLoaded(null);
                }, null);
            };
            bw.RunWorkerAsync(this);
        }

        void Application_Startup(object sender, StartupEventArgs e)
        {
            // Default install path. It is used only when the host passes no "appPath" init
            // parameter.
            AppUtil.AppPath = "D:\\Program Files\\Ke\\Professional\\";
            if (Application.Current.Host.InitParams.ContainsKey("appdatapath"))
            {
                AppUtil.CommonDataPath = Application.Current.Host.InitParams["appdatapath"];
            }
            if (Application.Current.Host.InitParams.ContainsKey("appPath"))
            {
                AppUtil.AppPath = Application.Current.Host.InitParams["appPath"];
            }

            // Captured on the UI thread during Startup. The timer callback has no UI context of
            // its own and relies on this one.
            var syncModel = SynchronizationContext.Current;
            var _timerCallback = new TimerCallback((_timerState) =>
                {
                    syncModel.Post(LoadMobileDesigner, null);
                });

            System.Threading.Timer t = new System.Threading.Timer(_timerCallback);
            // A due time of 0 fires the callback once, immediately; a period of 0 stops it from
            // repeating. The callback runs on a pool thread, so LoadMobileDesigner is posted back
            // to the UI context captured above.
            t.Change(0,0);
        }

        //启动移动课件设计界面
        private void LoadMobileDesigner(object _syncState)
        {
            try
            {
                DynamicLoadResourcesForXUANYEMOBILE();
                Application.Current.MainWindow.Title = "未命名文件";
                CourseMobileContainer container = new CourseMobileContainer();
                this.RootVisual = container;
                ComHelper.KillAndClearAllAboutRecordAudio();
                ComHelper.InitUI();
                ComHelper.InitComHelper();
                Application.Current.MainWindow.WindowState = WindowState.Maximized;

                //删除PPT转换的临时文件
                List<string> pptconvertfilepath = new List<string>();
                // Deletes "TempPPTConvert" files one at a time. A file that cannot be deleted is
                // skipped, so the rest are still removed.
                Directory.EnumerateFiles(AppUtil.CommonDataPath + "\\").ToList().ForEach(p =>
                {
                    if (System.IO.Path.GetFileName(p).Contains("TempPPTConvert"))
                    {
                        pptconvertfilepath.Add(p);
                    }
                });

                foreach (string strpath in pptconvertfilepath)
                {
                    try
                    {
                        File.Delete(strpath);
                    }
                    catch
                    {
                    }
                }

                if (Application.Current.Host.InitParams.ContainsKey("action"))
                {
                    string action = Application.Current.Host.InitParams["action"];
                    switch (action)
                    {
                        case "open":
                            if (Application.Current.Host.InitParams.ContainsKey("path"))
                            {
                                string path = Application.Current.Host.InitParams["path"].Replace("☃", ",");
                                if (File.Exists(path))
                                {
                                    EnvironmentManager.IsInitAppAndOpenFile = true;
                                    container.OpenFile(new FileInfo(path));
                                }
                            }
                            break;
                        case "modifywebcourse":
                            if (Application.Current.Host.InitParams.ContainsKey("courseid"))
                            {
                                EnvironmentManager.ModifyWebCourseId = Application.Current.Host.InitParams["courseid"];
                            }
                            if (Application.Current.Host.InitParams.ContainsKey("apps"))
                            {
                                EnvironmentManager.ModifyWebApps = Application.Current.Host.InitParams["apps"];
                            }
                            break;
                        case "importppt":
                            if (Application.Current.Host.InitParams.ContainsKey("path"))
                            {
                                // The "PPTPATH " prefix is stripped so only the file path is
                                // stored.
                                EnvironmentManager.OpenFromPPtPath = Application.Current.Host.InitParams["path"].Replace("PPTPATH ", "");
                            }
                            break;
                    }
                }

                if (Application.Current.Host.InitParams.ContainsKey("htmlpath"))
                {
                    string htmlPath = Application.Current.Host.InitParams["htmlpath"];
                    ClearInitParams(htmlPath);
                }
            }
            catch (Exception ex)
            {
                // Any startup failure is shown as a stack trace, and the method carries on to
                // schedule OnMainWindowLoaded.
                MessageBox.Show(ex.StackTrace);
            }

            // DoWork runs on a background thread and only posts back to the UI context.
            // OnMainWindowLoaded is therefore queued to run after the current startup pass has
            // finished, not inside it.
            var dispatcher = SynchronizationContext.Current;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sdr, ev) =>
            {
                dispatcher.Post(___ =>
                {
                    ComHelper.OnMainWindowLoaded(null);
                }, null);
            };
            bw.RunWorkerAsync(this);
        }

        //启动课件设计界面
        private void LoadCourseDesigner(object _syncState)
        {
            bool isOpenFile = false;
            string sharePath = EnvironmentManager.ConfigFileAddress + EnvironmentManager.ToolName + "\\ShareFile\\";
            // Sync-tool leftovers are cleared only in design mode, and only when Runing.info
            // exists. Each Delete in this group tolerates a missing file, but an exception for a
            // locked file is not caught here.
            if (EnvironmentManager.IsDesignMode)
            {
                //清除同步工具遗留的文件
                if (File.Exists(sharePath + "Runing.info"))
                {
                    File.Delete(sharePath + "Runing.info");
                    File.Delete(sharePath + "TempleteDeleteList.info");
                    File.Delete(sharePath + "TempleteList.info");
                    File.Delete(sharePath + "SyncList.info");
                    File.Delete(sharePath + "Sync.info");
                    File.Delete(sharePath + "SyncDown.info");
                    File.Delete(sharePath + "SyncDownList.info");
                    File.Delete(sharePath + "OtherSyncDelList.info");
                    File.Delete(sharePath + "LocalSyncDelList.info");
                    File.Delete(sharePath + "DownLoadSucess.info");
                    File.Delete(sharePath + "SyncToolException.info");
                    File.Delete(sharePath + "DrabenexErrorFile.info");
                    File.Delete(sharePath + "ShareContainsFileList.info");
                }

                if (Application.Current.Host.InitParams.ContainsKey("action"))
                {
                    string action = Application.Current.Host.InitParams["action"];
                    switch (action)
                    {
                        case "open":
                            if (Application.Current.Host.InitParams.ContainsKey("path"))
                            {
                                string _path = Application.Current.Host.InitParams["path"];
                                // The path arrives with "☃" where commas belong. It is turned back
                                // into commas before File.Exists, or paths containing commas would
                                // not be found.
                                _path = _path.Replace("☃", ",");
                                if (File.Exists(_path))
                                {
                                    EnvironmentManager.IsInitAppAndOpenFile = true;
                                    CourseMainPage cmp = new CourseMainPage();
                                    cmp.DontInit = true;
                                    // Runs only after the main window has loaded, because InitUI,
                                    // InitComHelper and OpenFile need the page to be in place.
                                    cmp.AfterMainWindowLoaded += (k, l) =>
                                    {
                                        ComHelper.InitUI();
                                        ComHelper.InitComHelper();

                                        //判断用户是否已经登录
                                        if (File.Exists(EnvironmentManager.ConfigFileAddress + "userInfo.info"))
                                        {
                                            CourseFileInfo temp = ViewModelLocator.Main.CheckFileWithStartParam(new FileInfo(_path));
                                            if (temp == null)
                                            {
                                                // CheckFileWithStartParam returning null ends the
                                                // app. The return also skips InitSpVoices and
                                                // HideFileOptions.
                                                Application.Current.MainWindow.Close();
                                                return;
                                            }
                                            if (temp.IsSavedWeikeTemplate)
                                            {
                                                this.RootVisual.Dispatcher.BeginInvoke(() =>
                                                {
                                                    cmp.HideFileOptions();
                                                    // Polls every 100 ms while auto-login is still
                                                    // running. It opens the file once, on the first tick
                                                    // after login is done, and then stops itself. If
                                                    // IsAutoLogin never becomes false, it keeps ticking.
                                                    DispatcherTimer _dt = new DispatcherTimer();
                                                    _dt.Interval = TimeSpan.FromMilliseconds(100);
                                                    _dt.Tick += (__s, __l) =>
                                                    {
                                                        if (!UserServiceManager.IsAutoLogin)
                                                        {
                                                            ViewModelLocator.Main.OpenFile(new FileInfo(_path), true);
                                                            _dt.Stop();
                                                        }
                                                    };
                                                    _dt.Start();
                                                });
                                            }
                                            else
                                            {
                                                // Sent before OpenFile, so the page-item selection
                                                // is set up before the file's pages load.
                                                Messenger.Default.Send(new SetSelectCoursePageItemMessage());
                                                ViewModelLocator.Main.OpenFile(new FileInfo(_path), true);
                                            }
                                        }
                                        else
                                        {
                                            Messenger.Default.Send(new SetSelectCoursePageItemMessage());
                                            ViewModelLocator.Main.OpenFile(new FileInfo(_path), true);
                                        }

                                        ViewModelLocator.Main.InitSpVoices();

                                        cmp.HideFileOptions();
                                    };

                                    DesignerMainPage dmp = this.RootVisual as DesignerMainPage;
                                    if (dmp != null)
                                    {
                                        dmp.TccContent = cmp;
                                    }

                                    isOpenFile = true;
                                }
                            }
                            break;
                        case "modifywebcourse":
                            if (Application.Current.Host.InitParams.ContainsKey("courseid"))
                            {
                                EnvironmentManager.ModifyWebCourseId = Application.Current.Host.InitParams["courseid"];
                            }
                            if (Application.Current.Host.InitParams.ContainsKey("apps"))
                            {
                                EnvironmentManager.ModifyWebApps = Application.Current.Host.InitParams["apps"];
                            }
                            break;
                        case "importppt":
                            if (Application.Current.Host.InitParams.ContainsKey("path"))
                            {
                                EnvironmentManager.OpenFromPPtPath = Application.Current.Host.InitParams["path"].Replace("PPTPATH ", "");
                            }
                            break;
                    }
                }
            }

            // Checked outside the design-mode block, so the HTML host page is cleared in every
            // mode.
            if (Application.Current.Host.InitParams.ContainsKey("htmlpath"))
            {
                string htmlPath = Application.Current.Host.InitParams["htmlpath"];
                ClearInitParams(htmlPath);
            }

            // The same deferred OnMainWindowLoaded post is used on both paths. On the open-file
            // path it is started early and the method returns before a new course is created.
            var dispatcher = SynchronizationContext.Current;
            BackgroundWorker bw = new BackgroundWorker();
            if (isOpenFile)
            {
                bw.DoWork += (sdr, ev) =>
                {
                    dispatcher.Post(___ =>
                    {
                        ComHelper.OnMainWindowLoaded(null);
                    }, null);
                };
                bw.RunWorkerAsync(this);
                // Returning here keeps the file that was opened from being replaced by an empty
                // new course below.
                return;
            }

            //新建课件
            Application.Current.MainWindow.Title = AppUtil.XKDefaultFileName;
            CourseMainPage newPage = new CourseMainPage();
            newPage.DontInit = true;
            newPage.AfterMainWindowLoaded += (k, l) =>
            {
                ComHelper.InitUI();
                ComHelper.InitComHelper();
                ViewModelLocator.Main.InitSpVoices();
                newPage.HideFileOptions();
                ViewModelLocator.Main.UpdateCourseBackground();
                // Set last, after the background is applied, so the course counts as initialised
                // only when the page is fully set up.
                MyCourse.CurrentCourse.IsInitCourse = true;
            };
            ComHelper.InitSpVoice();
            ViewModelLocator.Main.OpenFile();

            DesignerMainPage mainPage = this.RootVisual as DesignerMainPage;
            if (mainPage != null)
            {
                mainPage.TccContent = newPage;
            }

            bw.DoWork += (sdr, ev) =>
            {
                dispatcher.Post(___ =>
                {
                    ComHelper.OnMainWindowLoaded(null);
                }, null);
            };
            bw.RunWorkerAsync(this);
        }
        #endregion

        #region 程序集管理

        // 加载自定义程序集
        private void LoadLocalAssembly(AssemblyPart assemblyPart, String assemblyFileName)
        {
            // Each library is read from a stream and loaded into the shared AssemblyPart. The
            // file is opened for reading only, so a read-only file or one another instance holds
            // still loads; the using block closes it once Load returns.
            using (FileStream stream = File.Open(assemblyFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                assemblyPart.Load(stream);
            }
        }

        private void LoadAssembly()
        {
            AssemblyPart ap = new AssemblyPart();
            string baseAssemblyPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) 
                                      + @"\Ke\Standard\Assembly\";
            LoadLocalAssembly(ap, baseAssemblyPath + @"Drabenex.Course.Designer.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"Drabenex.Course.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"Liquid.RichText.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"FJ.Core.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"DrabeNex.Framework.Sl.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"Newtonsoft.Json.Silverlight.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Json.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"SharpZipLib.Silverlight4.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"SLMitsuControls.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"GalaSoft.MvvmLight.Extras.SL5.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"GalaSoft.MvvmLight.SL5.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"Microsoft.Expression.Drawing.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"Microsoft.Expression.Effects.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"Microsoft.Expression.Interactions.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"Microsoft.CSharp.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.ComponentModel.DataAnnotations.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.ServiceModel.PollingDuplex.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.ServiceModel.Extensions.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Controls.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Controls.Data.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Controls.Data.Input.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Controls.Data.Toolkit.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Controls.DataVisualization.Toolkit.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Controls.Input.Toolkit.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Controls.Layout.Toolkit.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Controls.Theming.Toolkit.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Controls.Toolkit.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Controls.Toolkit.Internals.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Data.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Windows.Interactivity.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Xml.Linq.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"System.Xml.Serialization.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"ImageTools.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"ImageTools.IO.Png.dll");
            LoadLocalAssembly(ap, baseAssemblyPath + @"ImageTools.Utils.dll");
        }

        private void DynamicLoadResources()
        {
            try
            {
                // Each dictionary is merged in this order. When two dictionaries define the same
                // key, the one merged later wins, so the order matters.
                var rd = new ResourceDictionary();
                Application.LoadComponent(rd, new Uri("/Drabenex.Course;component/Themes/Generic.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(rd);

                SaveXuanKeRecordToLocal("/Drabenex.Course;component/Themes/Generic.xaml");

                rd = new ResourceDictionary();
                Application.LoadComponent(rd, new Uri("/Drabenex.Course;component/Themes/EditableButtonRes.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(rd);

                SaveXuanKeRecordToLocal("/Drabenex.Course;component/Themes/EditableButtonRes.xaml");

                rd = new ResourceDictionary();
                Application.LoadComponent(rd, new Uri("/Drabenex.Course;component/Themes/NaviBehaviorRes.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(rd);

                SaveXuanKeRecordToLocal("/Drabenex.Course;component/Themes/NaviBehaviorRes.xaml");

                rd = new ResourceDictionary();
                Application.LoadComponent(rd, new Uri("/Drabenex.Course;component/Animations/AnimationEffects/AnimationEffectsResource.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(rd); 

                SaveXuanKeRecordToLocal("/Drabenex.Course;component/Animations/AnimationEffects/AnimationEffectsResource.xaml");


                rd = new ResourceDictionary();
                Application.LoadComponent(rd, new Uri("/Drabenex.Course;component/Assets/SDKStyles.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(rd);  

                SaveXuanKeRecordToLocal("/Drabenex.Course;component/Assets/SDKStyles.xaml");

                rd = new ResourceDictionary();
                Application.LoadComponent(rd, new Uri("/Drabenex.Course;component/Assets/ToolkitStyles.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(rd);   

                SaveXuanKeRecordToLocal("/Drabenex.Course;component/Assets/ToolkitStyles.xaml");

                rd = new ResourceDictionary();
                Application.LoadComponent(rd, new Uri("/Drabenex.Course;component/Assets/Styles.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(rd);

                SaveXuanKeRecordToLocal("/Drabenex.Course;component/Assets/Styles.xaml");

                rd = new ResourceDictionary();
                Application.LoadComponent(rd, new Uri("/Drabenex.Course;component/Themes/ResManagerRes.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(rd);

                SaveXuanKeRecordToLocal("/Drabenex.Course;component/Themes/ResManagerRes.xaml");
            }
            catch (Exception ex)
            {
                // A failure stops the remaining dictionaries from loading. The ones merged before
                // it stay in place, and the error goes to the local log.
                SaveXuanKeRecordToLocal(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        private void DynamicLoadResourcesForXUANYEMOBILE()
        {
            try
            {
                var rd = new ResourceDictionary();
                Application.LoadComponent(rd, new Uri("/Drabenex.Course;component/Themes/Generic.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(rd);

                SaveXuanKeRecordToLocal("/Drabenex.Course;component/Themes/Generic.xaml");

                rd = new ResourceDictionary();
                Application.LoadComponent(rd, new Uri("/Drabenex.Course;component/Assets/Styles.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(rd);

                SaveXuanKeRecordToLocal("/Drabenex.Course;component/Assets/Styles.xaml");
            }
            catch (Exception ex)
            {
                SaveXuanKeRecordToLocal(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        //清除Html文件中的InitParams参数值
        private void ClearInitParams(string htmlPath)
        {
            if (File.Exists(htmlPath))
            {
                string content = File.ReadAllText(htmlPath);
                // Removes the InitParams <param> element so the launch options are not applied
                // again when the page next loads. Example: with start = 10 and "/>" found at 40,
                // the removal covers 40 + 2 - 10 = 32 characters, which includes the closing "/>".
                // If either marker is missing, the file is left untouched.
                int start = content.IndexOf("<param name=\"InitParams\"");
                if (start < 0)
                {
                    return;
                }
                int end = content.IndexOf("/>", start);
                if (end < 0)
                {
                    return;
                }
                content = content.Remove(start, end + 2 - start);
                // The file is always rewritten as UTF-8, whatever encoding it had before.
                File.WriteAllText(htmlPath, content, System.Text.Encoding.UTF8);
            }
        }

        // 设计器启动时检测是否需要更新
        private void ApplicationInit()
        {
            // Updates are checked only when running out of browser with elevated permissions. The
            // update event is never hooked otherwise.
            if (Application.Current.IsRunningOutOfBrowser
               && Application.Current.HasElevatedPermissions)
            {
                App.Current.MainWindow.WindowState = WindowState.Maximized;
 
                // 关于应用程序自动更新
                Application.Current.CheckAndDownloadUpdateCompleted += new CheckAndDownloadUpdateCompletedEventHandler(Current_CheckAndDownloadUpdateCompleted);
                Application.Current.CheckAndDownloadUpdateAsync();
            }
        }

        // 检测更新
        void Current_CheckAndDownloadUpdateCompleted(object sender, CheckAndDownloadUpdateCompletedEventArgs e)
        {
            if (e.UpdateAvailable)
            {
                if (MessageBox.Show("程序已自动更新到最新版本，需要重新启用您的应用程序，您将获得新版本的更新功能！",
                    "发现新版本程序！",
                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (Application.Current.IsRunningOutOfBrowser
                            && Application.Current.HasElevatedPermissions)
                    {
                        // The update has already been downloaded at this point. Closing the window
                        // lets the next launch run the new version.
                        App.Current.MainWindow.Close();
                    }
                }
            }
            else if (e.Error != null && e.Error is System.PlatformNotSupportedException)
            {
                MessageBox.Show("发现新版本程序！\r\n但是新的程序无法运行在您当前的Silverlight版本中，请访问程序的主页重新安装程序进行更新。",
                "更新失败！",
                MessageBoxButton.OK);
            }

            // An exact match with this runtime version skips the runtime check below.
            if (Environment.Version.ToString() != "5.0.10411.0")
            {
                if (Environment.Version.Major < 5 || Environment.Version.Minor <= 0 && Environment.Version.Minor == 0 && Environment.Version.Build <= 61118)
                {
                    MessageBox.Show("更新后的程序需要新的运行库支持，请下载最新的运行库!\r\n下载后直接解压并安装压缩包中的可执行文件！\r\n安装完成后，请重新启动课件设计器！！",
                               "运行环境检测！", MessageBoxButton.OK);

                    if (Application.Current.IsRunningOutOfBrowser)
                    {
                        OsHyperlinkButton hb = new OsHyperlinkButton();
                        hb.NavigateUri = new Uri("http://downloads.example/SystemFiles/DownloadFiles/SilverlightPlug.rar");
                        hb.TargetName = "_blank";
                        hb.ClickMe();
                    }
                    else
                    {
                        HtmlPage.Window.Navigate(new Uri("http://downloads.example/SystemFiles/DownloadFiles/SilverlightPlug.rar"), "_blank");
                    }
                }
            }
        }


        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Marking the exception as handled keeps the app running. Reporting is deferred to the
            // dispatcher, and if there is no RootVisual yet, nothing is logged at all.
            e.Handled = true;
            try
            {
                if (Application.Current.RootVisual != null)
                {
                    Application.Current.RootVisual.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ProcessError(e);
                        }));
                }
            }
            catch (Exception)
            {
            }
        }

        public void ProcessError(ApplicationUnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject;
            if (exception != null)
            {
                string errLog = string.Empty;
                // "hh" is a 12-hour clock, so mails sent at the same morning and evening time get
                // identical titles.
                string title = "Silverlight课程设计器错误日志" + DateTime.Now.ToString("yyyyMMdd_hh_mm_ss");
                // Each section is appended in turn, so if building the text fails partway through,
                // whatever was built so far is still saved and mailed.
                try
                {
                    errLog += "----------------------------------------------\r\n";
                    errLog += "[日志生成时间]\r\n";
                    errLog += "----------------------------------------------\r\n";
                    errLog += DateTime.Now.ToString("yyyy-M-d HH:mm:ss") + "\r\n";

                    errLog += "----------------------------------------------\r\n";
                    errLog += "[程序集信息]\r\n";
                    errLog += "----------------------------------------------\r\n";
                    errLog += "程序集全名称：" + Assembly.GetExecutingAssembly().FullName + "\r\n";

                    errLog += "----------------------------------------------\r\n";
                    errLog += "[系统信息]\r\n";
                    errLog += "----------------------------------------------\r\n";
                    errLog += "操作系统版本号：" + Environment.OSVersion + "\r\n";
                    errLog += "系统运行时间：" + Environment.TickCount + "\r\n";
                    errLog += "CPU数量：" + Environment.ProcessorCount + "\r\n";
                    errLog += "CLR版本号：" + Environment.Version + "\r\n";
                    errLog += "CLR是否正在卸载或关闭：" + Environment.HasShutdownStarted.ToString() + "\r\n";
                    errLog += "进程退出代码：" + Environment.ExitCode + "\r\n";
                    try
                    {
                        // Reading CurrentDirectory can throw in this host. It has its own catch so
                        // the remaining sections are still written.
                        errLog += "当前工作目录路径：" + System.Environment.CurrentDirectory + "\r\n";
                    }
                    catch { }
                    errLog += "----------------------------------------------\r\n";
                    errLog += "[错误信息]\r\n";
                    errLog += "----------------------------------------------\r\n";
                    errLog += exception.Message + "\r\n";

                    errLog += "----------------------------------------------\r\n";
                    errLog += "[错误堆栈]\r\n";
                    errLog += "----------------------------------------------\r\n";
                    errLog += exception.StackTrace + "\r\n";
                }
                catch { }
                SaveXuanKeRecordToLocal(errLog);
                // The error is saved locally before it is mailed, so a local copy exists even if
                // the mail throws.
                MailUtil.SendErrorMail(title, errLog);
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes and CRLF becomes a literal "\n", so the
                // message stays inside the JavaScript string literal built below.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");
                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }


        #endregion

    }
}
