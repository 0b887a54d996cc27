/*
 * Uploads a local folder to an OSS bucket from a borderless progress form. It takes its settings
 * from a pipe-separated argument string or, without arguments, from text boxes. Start-up runs once
 * on a timer: it builds the client, lists remote objects under the server prefix and scans the
 * folder into a queue. It then loads resume and re-upload records, deletes remote objects that
 * fail the keep test and begins uploading. The queue is consumed from its head: a finished or
 * skipped file is removed at index 0 and StartUploadFiles is called again, until an empty queue
 * closes the form. Failures go to ReStartUpload, which rebuilds the client once no part workers
 * remain and kills the process with status "4" after 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Aliyun.OSS;
using System.ComponentModel;
using System.Diagnostics;
using Aliyun.OSS.Common;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using Drabenex.Course.WPF.CourseLibrary.tools;
using Timer = System.Windows.Forms.Timer;

namespace ZAliyunTool
{
    public partial class FormServerFilterFiles2 : Form
    {
        #region 外部传入参数

        /// <summary>
        /// 上传的文件存放路径
        /// </summary>
        private string FilePath = @"C:\Users\Administrator\AppData\Roaming\CacheCourse\Course20141125014845\";

        /// <summary>
        /// 服务端文件目录 "SLCourseFiles/demo/course_20141127/"
        /// </summary>
        private string ServerFilePath = @"SLCourseFiles/demo/course_20141127/";

        /// <summary>
        /// 数据库名  "example-bucket"
        /// </summary>
        private string BucketName = "example-bucket";

        /// <summary>
        /// 密钥
        /// </summary>
        private string Key = "YOUR_ACCESS_KEY_SECRET";

        /// <summary>
        /// 安全Token
        /// </summary>
        private string securityToken = "";

        /// <summary>
        /// 终端  "http://oss.aliyuncs.com"
        /// </summary>
        private string Endpoint = "http://oss.aliyuncs.com";

        /// <summary>
        /// 帐户名称
        /// </summary>
        private string AccessId = "YOUR_ACCESS_KEY_ID";

        /// <summary>
        /// Raw command-line arguments; the Load handler joins them with spaces and splits the
        /// result on '|' into twelve positional settings.
        /// </summary>
        private string[] Args;

        //大文件分块大小单位K
        private int PartSize = 314;

        private int NeedPartSize = 1024;

        /// <summary>
        /// Number of part-upload BackgroundWorkers queued and not yet finished. UploadFileWithParts
        /// raises it once per part and bw_RunWorkerCompleted lowers it; closing, reconnecting and
        /// moving to the next file all wait for it to reach zero.
        /// </summary>
        private int backThreadCount = 0;

        /// <summary>
        /// Replacement text for CourseId in server keys and display names, applied by
        /// InitUploadFiles to files named after CourseId or sitting in a folder named after it.
        /// </summary>
        private string CourseNo = "Course20141125014845";

        /// <summary>
        /// Name stem InitUploadFiles compares against a top-level file name without extension, or
        /// against a subfolder name, to decide whether CourseId is swapped for CourseNo.
        /// </summary>
        private string CourseId = "ec654d7b-5371-460f-9d0a-629629f4ecdf";

        /// <summary>
        /// Resume records for multipart uploads, one per server key, each holding the upload id and
        /// the part ETags already accepted; saved to and loaded from UploadedUploadPartFiles.txt as
        /// XML so a later run can continue a file.
        /// </summary>
        private List<UploadedUploadPartFile> UploadedUploadPartFiles = new List<UploadedUploadPartFile>();
        #endregion 外部传入参数

        /// <summary>
        /// Local file name to display name map read from UploadServerFileNameKeyValue.txt; it
        /// changes PurenessServerFileName, which the shown code uses only for the progress label
        /// and logs, not for the object key.
        /// </summary>
        private Dictionary<string, string> ServerFileNameKeyValues = new Dictionary<string, string>();

        /// <summary>
        /// Cap on part workers: UploadFileWithParts stops queuing parts once backThreadCount
        /// exceeds 5, so a pass that starts with no workers queues at most six parts.
        /// </summary>
        private int maxbackThreadCount = 5;

        /// <summary>
        /// Last non-empty segment of ServerFilePath, e.g. course_20141127 for
        /// SLCourseFiles/demo/course_20141127/; RemoveServerFiles only considers deleting keys that
        /// do not contain it below the course folder.
        /// </summary>
        private string CourseCode = "";

        /// <summary>
        /// Seconds allowed both for part workers to drain after a close request and for
        /// ReStartUpload to reconnect before the process is killed.
        /// </summary>
        private double waitingDuring = 30;

        /// <summary>
        /// Seconds UploadFileWithOutParts waits for one single-request upload before handing over
        /// to ReStartUpload.
        /// </summary>
        private double waitingSingleFileDuring = 60;


        /// <summary>
        /// Set when the form is asked to close while part workers run; StartUploadFiles then starts
        /// nothing new and worker completions stop scheduling the next file.
        /// </summary>
        private bool stopUpload;


        /// <summary>
        /// Proxy settings from argument positions 6 to 10; an empty ProxyHost leaves the client
        /// without a proxy, and when a host is given ProxyPort goes through int.Parse, which throws
        /// on non-numeric text.
        /// </summary>
        private string ProxyHost;
        private string ProxyPort;
        private string ProxyUserName;
        private string ProxyPassword;
        private string ProxyDomain;


        /// <summary>
        /// 单个文件上传开始时间
        /// </summary>
        private DateTime UploadSingleFileStartTime;

        /// <summary>
        /// 重启上传的开始时间
        /// </summary>
        private DateTime? RestartStartTime = null;

        /// <summary>
        /// 等待关闭的开始时间
        /// </summary>
        private DateTime ClosingStartTime;


        /// <summary>
        /// Objects found under ServerFilePath by InitServerFiles, one listing page of at most 1000
        /// keys; used to skip files whose key already exists and to choose remote keys for
        /// deletion.
        /// </summary>
        private List<OssObjectSummary> OssObjectSummaryList = new List<OssObjectSummary>();


        /// <summary>
        /// 初始化ServerFileNameKeyValues的次数
        /// </summary>
        private int InitServerFilesCount = 0;

        /// <summary>
        /// 需要重试的时间控件
        /// </summary>
        private Timer reStartUploadTimer = new Timer();


        /// <summary>
        /// 需要上传的文件
        /// </summary>
        private List<UploadFileInfo> ListNeedUploadFiles = new List<UploadFileInfo>();


        /// <summary>
        /// 需要重新上传的文件
        /// </summary>
        private List<string> NeedReUploadFiles = new List<string>();


        /// <summary>
        /// OSS客户端
        /// </summary>
        private OssClient client;

        /// <summary>
        /// Tick handler attached to reStartUploadTimer; keeping it lets ReStartUpload attach the
        /// handler only on its first call, however often it runs.
        /// </summary>
        private EventHandler reStartUploadHandler = null;
        /// <summary>
        /// Width in pixels of picProgress at 100 percent; CallBack scales it by 400 / 100 = 4 pixels
        /// per percent.
        /// </summary>
        private readonly int maxWidth = 400;//进度条最大宽度
        /// <summary>
        /// Guard for ReStartUpload: callers set it after scheduling a reconnect so further failures
        /// do not schedule another, and the reconnect tick clears it before trying again.
        /// </summary>
        private bool IsReStartUpload = false;
        /// <summary>
        /// 日志文件名
        /// </summary>
        private String logFileName = null;

        #region 构造函数以及加载错误处理事件

        /// <summary>
        /// Stores the arguments for the Load handler, hooks Load and FormClosing, and installs
        /// handlers for exceptions on any thread and on the UI thread; both handlers log, write
        /// status "2" and kill the process.
        /// </summary>
        public FormServerFilterFiles2(string[] args)
        {
            InitializeComponent();
            this.Args = args;
            this.Load += FormServerFilterFiles2_Load;

            this.FormClosing += new FormClosingEventHandler(FormServerFilterFiles2_FormClosing);

            //设置托管的异常处理程序
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            //处理UI线程异常
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
        }
        /// <summary>
        /// 处理UI线程异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {

            // The process is killed right after logging and writing status "2", so no close
            // handling or resume-record saving runs after a UI-thread exception.
            SaveErrorToLocal("Application_ThreadException_Message:" + e.Exception.Message + "\r\n" + "Application_ThreadException_StackTrace:" + e.Exception.StackTrace);
            SaveInfoZAliyunToolInfo("2");

            Process.GetCurrentProcess().Kill();
        }
        /// <summary>
        /// 处理非UI线程异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The exception object is not read here, so only a fixed marker reaches the log before
            // status "2" is written and the process is killed.
            SaveErrorToLocal("CurrentDomain_UnhandledException");
            SaveInfoZAliyunToolInfo("2");
            Process.GetCurrentProcess().Kill();
        }

        #endregion 构造函数以及加载错误处理事件

        #region 公用方法
        /// <summary>
        /// Reads pairs stored as fileName;displayName entries separated by '|', e.g.
        /// a.png;Cover|b.mp4;Intro adds two pairs. Empty entries are dropped, an entry without ';'
        /// throws IndexOutOfRangeException on array[1], and a repeated file name makes
        /// Dictionary.Add throw; StartUpload catches either and schedules a reconnect.
        /// </summary>
        private void InitServerFileNameKeyValues()
        {
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\UploadServerFileNameKeyValue.txt"))
            {
                StreamReader streamReader = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "\\UploadServerFileNameKeyValue.txt");

                var lineArray = streamReader.ReadToEnd().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                streamReader.Close();

                foreach (var line in lineArray)
                {
                    var array = line.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    ServerFileNameKeyValues.Add(array[0], array[1]);
                }
            }
        }


        /// <summary>
        /// With part workers still running, the close is cancelled and the form hidden. A 500 ms
        /// timer then polls until the workers finish or 30 s have passed since the close request,
        /// saves resume records and exits the application.
        /// </summary>
        private void FormServerFilterFiles2_FormClosing(object sender, FormClosingEventArgs e)
        {
            //在关闭事件处理方法写上,要考虑的情况就是处理子线程还存在的时候我们让他stopBeginInvoke
            ClosingStartTime = DateTime.Now;
            if (backThreadCount > 0)
            {
                stopUpload = true;
                // The status is written at the close request itself, so "0" here means files were
                // still queued when closing began.
                SaveInfoZAliyunToolInfo();
                e.Cancel = true;
                this.Hide();
                Timer t = new Timer();
                t.Tick += (_, __) =>
                {
                    t.Stop();
                    // After 30 seconds the application exits even if workers still run; the resume
                    // records are saved first so ETags already accepted survive into the next run.
                    if ((DateTime.Now - ClosingStartTime).TotalSeconds > waitingDuring)
                    {
                        SaveUploadedUploadPartFiles();
                        Application.Exit();
                        return;
                    }

                    if (backThreadCount == 0)
                    {
                        SaveUploadedUploadPartFiles();
                        Application.Exit();
                        return;
                    }

                    t.Start();
                };
                t.Interval = 500;
                t.Start();
            }
            else
            {
                // Without workers, records and status are saved here unless an earlier close
                // request already wrote them; with an empty queue this writes status "1".
                if (!stopUpload)
                {
                    SaveUploadedUploadPartFiles();
                    SaveInfoZAliyunToolInfo();
                }
            }
        }




        #region 页面加载事件
        /// <summary>
        /// Parses a hex colour as AARRGGBB after removing '#', e.g. FF3597D4 gives alpha 255, red
        /// 53, green 151, blue 212; a six-digit value leaves the top byte, and therefore alpha, at
        /// 0.
        /// </summary>
        public static Color ToColor(string value)
        {
            value = value.Replace("#", "");
            var r = int.Parse(value, System.Globalization.NumberStyles.HexNumber);
            return Color.FromArgb(Convert.ToByte((r >> 24) & 255), Convert.ToByte((r >> 16) & 255), Convert.ToByte((r >> 8) & 255), Convert.ToByte((r >> 0) & 255));
        }

        /// <summary>
        /// Takes DefaultColor1 from the Main section of skin\default.ini in the parent of the
        /// executable's folder and uses it as the progress bar colour.
        /// </summary>
        private void InitUI()
        {
            DirectoryInfo basePath = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            IniReader iniReader = new IniReader(basePath.Parent.FullName + @"\skin\default.ini");
            string progressColor = iniReader.IniReadValue("Main", "DefaultColor1");
            this.picProgress.BackColor = FormServerFilterFiles2.ToColor(progressColor);
        }
        /// <summary>
        /// With arguments, the joined string is split on '|' into fourteen positions: local folder,
        /// server prefix, bucket, access id, key, endpoint host, five proxy fields, the security
        /// token, CourseNo and CourseId. Fewer than fourteen pieces throws
        /// IndexOutOfRangeException. Without arguments textBox1 is filled with the default server
        /// prefix and the window grows to show the text boxes and buttons for a manual start.
        /// </summary>
        private void FormServerFilterFiles2_Load(object sender, EventArgs e)
        {
            InitUI();
            Thread.CurrentThread.IsBackground = true;
            // Raises the per-host connection limit above the .NET Framework default of two, so
            // parallel part uploads and other requests are not queued behind each other.
            System.Net.ServicePointManager.DefaultConnectionLimit = 1000;

            if (Args.Length > 0)
            {
                string setValues = "";
                for (int i = 0; i < Args.Length; i++)
                {
                    // Arguments are re-joined with spaces because a value containing spaces
                    // arrives split across several args; splitting on '|' afterwards restores each
                    // value with its spaces.
                    setValues = setValues + Args[i] + " ";
                }

                setValues = setValues.TrimEnd(' ');
                string[] argsArray = setValues.Split(new char[] { '|' });

                // A trailing backslash is appended so that Replace(FilePath, "") in
                // InitUploadFiles leaves a relative path without a leading separator.
                this.FilePath = argsArray[0] + @"\";
                this.ServerFilePath = argsArray[1];
                this.BucketName = argsArray[2];
                this.AccessId = argsArray[3];
                this.Key = argsArray[4];
                // The host is reached over HTTPS, as the security token and the files travel on
                // it; a value that names its own scheme, such as http://127.0.0.1:9100, is kept.
                this.Endpoint = argsArray[5].Contains("://") ? argsArray[5] : "https://" + argsArray[5];

                this.ProxyHost = argsArray[6];
                this.ProxyPort = argsArray[7];
                this.ProxyUserName = argsArray[8];
                this.ProxyPassword = argsArray[9];
                this.ProxyDomain = argsArray[10];

                this.securityToken = argsArray[11];

                this.CourseNo = argsArray[12];
                this.CourseId = argsArray[13];

                // E.g. SLCourseFiles/demo/course_20141127/ splits into three non-empty segments
                // and CourseCode becomes course_20141127.
                List<string> serverDirNameArray = ServerFilePath.Split(new char[] { '/' }).Where(p => !string.IsNullOrEmpty(p)).ToList();
                this.CourseCode = serverDirNameArray[serverDirNameArray.Count - 1];

                this.StartUpload();

            }
            else
            {
                this.textBox1.Text = ServerFilePath;
                this.ClientSize = new Size(listBox1.Right + 12, listBox1.Bottom + 12);
            }

        }
        #endregion 页面加载事件

        /// <summary>
        /// 初始化断点续传记录
        /// </summary>
        private void InitUploadedUploadPartFiles()
        {
            // Replaces the in-memory resume list with the XML that SaveUploadedUploadPartFiles
            // wrote; DTDs are ignored and no resolver is set, and without the file the current
            // list is kept.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\UploadedUploadPartFiles.txt"))
            {
                FileStream fsData = File.OpenRead(AppDomain.CurrentDomain.BaseDirectory + "\\UploadedUploadPartFiles.txt");

                XmlSerializer xmlSeri = new XmlSerializer(typeof(List<UploadedUploadPartFile>));

                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, CloseInput = true };
                using (XmlReader xmlReader = XmlReader.Create(fsData, readerSettings))
                {
                    this.UploadedUploadPartFiles = (List<UploadedUploadPartFile>)xmlSeri.Deserialize(xmlReader);
                }

                fsData.Close();
            }
        }

        /// <summary>
        /// 保存状态信息
        /// </summary>
        /// <param name="value"></param>
        private void SaveInfoZAliyunToolInfo(string value = "")
        {
            // Status for the calling application: "0" while files remain queued, "1" when the
            // queue is empty, or the given code when one is passed. Elsewhere the code passes "2"
            // on an unhandled exception, "4" on reconnect timeout, "5" for InvalidSecurityToken
            // and "6" for AccessDenied.
            string content = "";
            if (ListNeedUploadFiles.Count > 0)
            {
                content = "0";
            }
            else
            {
                content = "1";
            }

            if (!string.IsNullOrEmpty(value))
            {
                content = value;
            }

            SaveContent(content);
        }

        /// <summary>
        /// Overwrites ZAliyunToolInfo.txt beside the executable with the code. On any exception it
        /// pumps pending messages and retries by recursion with no attempt limit, so the call
        /// returns only after a write succeeds.
        /// </summary>
        private void SaveContent(string content)
        {
            try
            {
                FileStream fileStream = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "\\ZAliyunToolInfo.txt", FileMode.Create);
                StreamWriter writer = new StreamWriter(fileStream);
                writer.Write(content);
                writer.Close();
                fileStream.Close();
            }
            catch (Exception)
            {
                Application.DoEvents();
                SaveContent(content);
            }
        }

        /// <summary>
        /// 保存断点续传记录
        /// </summary>
        private void SaveUploadedUploadPartFiles()
        {
            // Rewrites UploadedUploadPartFiles.txt beside the executable with the whole resume
            // list as XML; InitUploadedUploadPartFiles reads it back at the next start.
            FileStream fsData = File.Create(AppDomain.CurrentDomain.BaseDirectory + "\\UploadedUploadPartFiles.txt");

            XmlSerializer xmlSeri = new XmlSerializer(typeof(List<UploadedUploadPartFile>));

            xmlSeri.Serialize(fsData, UploadedUploadPartFiles);

            fsData.Close();
        }

        /// <summary>
        /// 初始化BucketName中的文件记录
        /// </summary>
        /// <param name="client"></param>
        private void InitServerFiles(OssClient client)
        {
            // Fetches one page of up to 1000 objects under ServerFilePath. InvalidSecurityToken
            // and AccessDenied are rethrown at once so StartUpload can write status "5" or "6";
            // other OSS errors are logged and retried by recursion.
            try
            {
                var listObjectsRequest = new ListObjectsRequest(BucketName);
                listObjectsRequest.MaxKeys = 1000;
                listObjectsRequest.Prefix = ServerFilePath;
                OssObjectSummaryList = client.ListObjects(listObjectsRequest).ObjectSummaries.ToList();
            }
            catch (OssException ex)
            {
                if (ex.ErrorCode == "InvalidSecurityToken")
                {
                    throw ex;
                }
                if (ex.ErrorCode == "AccessDenied")
                {
                    throw ex;
                }

                SaveErrorToLocal(string.Format("InitServerFiles失败:{0} {1} " + "\r\n" + " {2} \r\n Failed with error code: {3}; Error info: {4}. \nRequestID:{5}\tHostID:{6}",
                 BucketName, ServerFilePath, ex.StackTrace, ex.ErrorCode, ex.Message, ex.RequestId, ex.HostId));


                // InitServerFilesCount is only ever incremented, so at most three retries are spent
                // over the form's lifetime, reconnects included, after which the error is
                // rethrown.
                if (InitServerFilesCount < 3)
                {
                    InitServerFilesCount++;
                    this.InitServerFiles(client);
                }
                else
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// 移除服务器中多余的文件
        /// </summary>
        /// <param name="client"></param>
        private void RemoveServerFiles(OssClient client)
        {
            // Deletes listed remote objects whose key below the course folder neither contains
            // CourseCode nor equals the ServerFileName of a queued file; such keys are kept whether
            // or not a local file exists.
            foreach (var item in OssObjectSummaryList)
            {
                if (!item.Key.Replace(ServerFilePath.TrimEnd('/') + "/", "").Contains(CourseCode))
                {
                    var needDelete = ListNeedUploadFiles.FirstOrDefault(k => k.ServerFileName == item.Key);

                    if (needDelete == null)
                    {
                        client.DeleteObject(BucketName, item.Key);
                    }
                }
            }
        }
        private void StartUpload()
        {
            // Setup is deferred by a one-shot 500 ms timer so the Load handler returns and the
            // form appears before the blocking calls. The order matters: the name map and listing
            // exist before the queue and skip checks use them, records are read before any upload,
            // and deletion compares the listing with the fresh queue.
            Timer t = new Timer();
            t.Tick += (_, __) =>
            {
                t.Stop();

                try
                {

                    ////开始链接并上传文件
                    ClientConfiguration conf = new ClientConfiguration();

                    if (!string.IsNullOrEmpty(this.ProxyHost))
                    {
                        conf.ProxyHost = ProxyHost;
                        conf.ProxyPort = int.Parse(ProxyPort);
                        conf.ProxyUserName = ProxyUserName;
                        conf.ProxyPassword = ProxyPassword;
                        conf.ProxyDomain = ProxyDomain;
                    }
                    conf.ConnectionTimeout = -1;

                    this.client = new OssClient(new Uri(Endpoint), AccessId, Key, securityToken, conf);
                    CallBack("初始化上传内容", 100);
                    //初始化需要替换的文件名(文件超过限制需要替换文件名)
                    this.InitServerFileNameKeyValues();
                    SaveErrorToLocal("InitServerFiles");
                    this.InitServerFiles(client);
                    SaveErrorToLocal("初始化需要上传的文件");
                    this.InitUploadFiles();
                    SaveErrorToLocal("大文件断点续传记录");
                    this.InitUploadedUploadPartFiles();
                    SaveErrorToLocal("需要重新上传的文件");
                    this.ReadNeedReuploadFiles();
                    CallBack("同步服务端文件", 100);

                    this.RemoveServerFiles(client);

                    CallBack("开始上传", 100);

                    this.StartUploadFiles(client);

                }
                catch (Exception ex)
                {
                    // Token and permission errors end the process with status "5" or "6" instead
                    // of reconnecting; any other failure schedules a reconnect and sets the guard
                    // so later failures do not schedule more.
                    SaveErrorToLocal("初始化出错，尝试重新连接");
                    SaveErrorToLocal(ex.Message + ex.StackTrace);
                    if (ex is OssException && (ex as OssException).ErrorCode == "InvalidSecurityToken")
                    {
                        SaveInfoZAliyunToolInfo("5");
                        Process.GetCurrentProcess().Kill();
                        return;
                    }

                    if (ex is OssException && (ex as OssException).ErrorCode == "AccessDenied")
                    {
                        SaveInfoZAliyunToolInfo("6");
                        Process.GetCurrentProcess().Kill();
                        return;
                    }

                    ReStartUpload();
                    IsReStartUpload = true;
                }
            };
            t.Interval = 500;
            t.Start();
        }
        /// <summary>
        /// Starts the reconnect timer unless a reconnect is already pending. The tick handler is
        /// built on the first call only and captures the counter i, so the bar keeps cycling 6, 11,
        /// ..., 101, then 0, 5, 10, ... across every reconnect.
        /// </summary>
        private void ReStartUpload()
        {
            if (IsReStartUpload)
            {
                return;
            }
            SaveErrorToLocal("尝试重新连接1");
            int i = 1;
            if (reStartUploadHandler == null)
            {
                reStartUploadTimer.Tick += reStartUploadHandler = ((_, __) =>
                {
                    // The window starts at the first tick and is cleared only once a file or part
                    // is accepted again, so repeated failures, also of the same file after a
                    // successful rebuild, share one 30 second window; exceeding it writes status
                    // "4" and kills the process.
                    if (!RestartStartTime.HasValue)
                    {
                        RestartStartTime = DateTime.Now;
                    }
                    reStartUploadTimer.Stop();

                    var during = (DateTime.Now - RestartStartTime).Value;
                    if (during.TotalSeconds > waitingDuring)
                    {
                        SaveInfoZAliyunToolInfo("4");
                        Process.GetCurrentProcess().Kill();
                        return;
                    }


                    i = i + 5;
                    if (i > 105)
                    {
                        i = 0;
                    }
                    SaveErrorToLocal("尝试重新连接2");
                    CallBack("正在尝试重新连接", i);
                    // Reconnecting waits for part workers to drain; while any remain, the tick
                    // just re-arms the timer every 500 ms.
                    if (backThreadCount == 0)
                    {
                        try
                        {
                            // The guard is cleared before trying, so a failure in this block can
                            // schedule the next attempt through ReStartUpload.
                            IsReStartUpload = false;
                            ClientConfiguration conf = new ClientConfiguration();
                            if (!string.IsNullOrEmpty(this.ProxyHost))
                            {
                                conf.ProxyHost = ProxyHost;
                                conf.ProxyPort = int.Parse(ProxyPort);
                                conf.ProxyUserName = ProxyUserName;
                                conf.ProxyPassword = ProxyPassword;
                                conf.ProxyDomain = ProxyDomain;
                            }
                            conf.ConnectionTimeout = -1;
                            client = new OssClient(new Uri(Endpoint), AccessId, Key, securityToken, conf);
                            InitServerFiles(client);
                            // InitUploadFiles and ReadNeedReuploadFiles return early when their
                            // lists are already filled, so the remaining queue is resumed rather
                            // than rescanned, while the remote listing is fetched again.
                            InitUploadFiles();
                            ReadNeedReuploadFiles();
                            RemoveServerFiles(client);
                            StartUploadFiles(client);
                        }
                        catch (Exception ex)
                        {
                            ReStartUpload();
                            IsReStartUpload = true;
                        }
                    }
                    else
                    {
                        reStartUploadTimer.Start();
                        IsReStartUpload = true;
                    }
                });
                reStartUploadTimer.Interval = 500;
            }
            reStartUploadTimer.Start();
        }

        /// <summary>
        /// 删除临时文件夹
        /// </summary>
        private void DeleteTempFiles()
        {
            // Removes the local upload folder and everything under it if it exists.
            if (Directory.Exists(FilePath))
            {
                Directory.Delete(FilePath, true);
            }
        }

        /// <summary>
        /// 初始化需要重新上传的文件记录
        /// </summary>
        private void ReadNeedReuploadFiles()
        {
            // Loads file names separated by '|' from NeedReUploadFiles.txt in the upload folder.
            // Names listed there are uploaded even when the key already exists remotely. The
            // upload paths match by bare file name, so one listed name forces re-upload of every
            // file with that name in any subfolder; an already filled list is kept.
            if (NeedReUploadFiles.Count > 0)
                return;
            if (File.Exists(FilePath + "\\NeedReUploadFiles.txt"))
            {
                StreamReader streamReader = new StreamReader(FilePath + "\\NeedReUploadFiles.txt");

                var str = streamReader.ReadToEnd();
                NeedReUploadFiles = str.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                streamReader.Close();
            }
        }

        /// <summary>
        /// Builds the queue from files directly in FilePath and in its immediate subfolders; deeper
        /// files are not listed and files without an extension are skipped. Keys are ServerFilePath
        /// + '/' + the relative path with '/' separators, e.g. FilePath C:\c\ and C:\c\img\a.png
        /// give ServerFilePath/img/a.png. A non-empty queue is returned unchanged so a reconnect
        /// keeps its place.
        /// </summary>
        private void InitUploadFiles()
        {
            if (ListNeedUploadFiles.Count > 0)
                return;
            //扫描文件夹及其子文件夹下文件
            ListNeedUploadFiles.Clear();
            var fileNameArray = Directory.EnumerateFiles(FilePath).ToList();

            var dirNameArray = Directory.EnumerateDirectories(FilePath).ToList();

            foreach (var fileName in fileNameArray)
            {
                var fileInfo = new FileInfo(fileName);
                // The bookkeeping text files are excluded only at the top level; files with these
                // names inside subfolders are queued like any other.
                if (fileInfo.Name == "PageGuids.txt" || fileInfo.Name == "ReferencePageGuids.txt" || fileInfo.Name == "NeedReUploadFiles.txt" || fileInfo.Name == "ListUploadedServerFileInfos.txt" || fileInfo.Name == "SavedPageContent.txt")
                {
                    continue;
                }

                if (string.IsNullOrEmpty(fileInfo.Extension))
                {
                    continue;
                }

                string serverFileName = ServerFilePath + "/" + fileName.Replace(FilePath, "").Replace("\\", "/").TrimStart('/');
                // Display name is the file name with its extension text removed; Replace removes
                // every occurrence, so a.png.png becomes a.
                string purenessServerFileName = fileInfo.Name.Replace(fileInfo.Extension, "");

                // A top-level file whose name without extension equals CourseId, e.g.
                // CourseId.xml, is keyed and shown with CourseNo in place of CourseId.
                if (fileInfo.Name.Replace(fileInfo.Extension, "") == this.CourseId)
                {
                    serverFileName = serverFileName.Replace(CourseId, CourseNo);
                    purenessServerFileName = purenessServerFileName.Replace(CourseId, CourseNo);
                }

                if (ServerFileNameKeyValues.Keys.Contains(fileInfo.Name))
                {
                    purenessServerFileName = ServerFileNameKeyValues[fileInfo.Name];
                }

                ListNeedUploadFiles.Add(new UploadFileInfo { ServerFileName = serverFileName, PurenessServerFileName = purenessServerFileName, FileInfo = fileInfo });
            }

            foreach (var dirName in dirNameArray)
            {

                var childFileNameArray = Directory.EnumerateFiles(dirName).ToList();

                foreach (var fileName in childFileNameArray)
                {
                    var directoryInfo = new DirectoryInfo(dirName);
                    var fileInfo = new FileInfo(fileName);

                    if (string.IsNullOrEmpty(fileInfo.Extension))
                    {
                        continue;
                    }

                    string serverFileName = ServerFilePath + "/" + fileName.Replace(FilePath, "").Replace("\\", "/").TrimStart('/');
                    string purenessServerFileName = fileInfo.Name.Replace(fileInfo.Extension, "");

                    // In subfolders the test is on the folder name, so every file in a folder
                    // named after CourseId gets CourseNo wherever CourseId appears in its key or
                    // display name.
                    if (directoryInfo.Name.Replace(fileInfo.Extension, "") == this.CourseId)
                    {
                        serverFileName = serverFileName.Replace(CourseId, CourseNo);
                        purenessServerFileName = purenessServerFileName.Replace(CourseId, CourseNo);
                    }

                    if (ServerFileNameKeyValues.Keys.Contains(fileInfo.Name))
                    {
                        purenessServerFileName = ServerFileNameKeyValues[fileInfo.Name];
                    }

                    ListNeedUploadFiles.Add(new UploadFileInfo { ServerFileName = serverFileName, PurenessServerFileName = purenessServerFileName, FileInfo = fileInfo });
                }
            }
        }

        /// <summary>
        /// Works on the queue head only; callers remove index 0 after a file finishes or is skipped
        /// and call back here, so files go one at a time in scan order. An empty queue closes the
        /// form, which writes status "1" when no workers remain.
        /// </summary>
        private void StartUploadFiles(OssClient client)
        {
            if (stopUpload)
            {
                return;
            }

            //上传文件
            if (ListNeedUploadFiles.Count > 0)
            {
                UploadFile(client, ListNeedUploadFiles[0]);
            }
            else
            {
                CallBack("修改配置文件", 100);
                Close();
            }
        }

        private void UploadFile(OssClient client, UploadFileInfo fileInfo)
        {
            // Missing, vanished or empty files are dropped from the queue without any request and
            // the next one is tried; files over NeedPartSize KB go up in parts, the rest by the
            // asynchronous single-request path.
            if (fileInfo.FileInfo == null || !fileInfo.FileInfo.Exists || fileInfo.FileInfo.Length == 0)
            {
                if (ListNeedUploadFiles.Count > 0)
                {
                    ListNeedUploadFiles.RemoveAt(0);
                }
                StartUploadFiles(client);
            }
            else if (fileInfo.FileInfo.Length > NeedPartSize * 1024)
            {
                UploadFileWithParts(client, fileInfo);
            }
            else
            {
                AsyncPutObject(fileInfo);
            }
        }

        public void AsyncPutObject(UploadFileInfo fileInfo)
        {
            try
            {
                bool isOssHaveFile = false;
                // A file is skipped when its key appears in the remote listing, unless its bare
                // name is in NeedReUploadFiles. Otherwise it is opened with FileShare.ReadWrite so
                // a file another process holds open for writing can still be read. BeginPutObject
                // sends it with type and cache headers and passes the stream as state for
                // PutObjectCallback to close.
                if (!NeedReUploadFiles.Contains(fileInfo.FileInfo.Name))
                {
                    if (OssObjectSummaryList.FirstOrDefault(k => k.Key == fileInfo.ServerFileName) != null)
                    {
                        isOssHaveFile = true;
                    }
                }

                if (isOssHaveFile)
                {
                    SaveErrorToLocal(string.Format("跳过上传：{0}", fileInfo.ServerFileName));
                    if (ListNeedUploadFiles.Count > 0)
                    {
                        ListNeedUploadFiles.RemoveAt(0);
                    }
                    StartUploadFiles(client);
                    return;
                }
                CallBack("正在上传：" + fileInfo.PurenessServerFileName, 100);

                SaveErrorToLocal(string.Format("正在上传：{0}", fileInfo.ServerFileName) + "  进度:0");
                Stream stream = File.Open(fileInfo.FileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var metaData = new ObjectMetadata();
                metaData.ContentType = GetContentType(fileInfo.FileInfo.Extension);
                metaData.CacheControl = GetCacheControl(fileInfo.FileInfo.Extension);
                client.BeginPutObject(BucketName, fileInfo.ServerFileName, stream, metaData, new AsyncCallback(PutObjectCallback), stream);
            }
            catch (Exception ex)
            {
                SaveErrorToLocal("上传失败" + ex.Message + "\r\n" + ex.StackTrace);
                ReStartUpload();
                IsReStartUpload = true;
            }
        }

        /// <summary>
        /// Runs when BeginPutObject finishes. The queue head is removed only when EndPutObject
        /// succeeds; on failure it stays at index 0 and the Invoke to the UI thread in finally
        /// hands over to ReStartUpload, which tries it again after reconnecting.
        /// </summary>
        private void PutObjectCallback(IAsyncResult ar)
        {
            Stream stream = ar.AsyncState as Stream;
            bool failed = false;
            try
            {
                client.EndPutObject(ar);
                SaveErrorToLocal("完成上传");

                if (ListNeedUploadFiles.Count > 0)
                {
                    ListNeedUploadFiles.RemoveAt(0);
                }
            }
            catch (Exception ex)
            {
                SaveErrorToLocal("上传失败" + ex.Message + "\r\n" + ex.StackTrace);
                failed = true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }

                this.Invoke(new Action(() =>
                {
                    if (failed)
                    {
                        ReStartUpload();
                        IsReStartUpload = true;
                        return;
                    }
                    RestartStartTime = null;
                    StartUploadFiles(client);
                }));
            }
        }
        /// <summary>
        /// Multipart upload with resume. A stored record for the key supplies the upload id and
        /// accepted ETags; otherwise a new multipart upload is initiated and recorded. Parts are
        /// PartSize KB: 314 * 1024 = 321536 bytes, so a 1,000,000 byte file gives 3 full parts plus
        /// a 35,392 byte remainder, partCount = 4.
        /// </summary>
        private void UploadFileWithParts(OssClient client, UploadFileInfo fileInfo)
        {
            SaveErrorToLocal("UploadFileWithParts1");

            //判断是否存在同名文件，如果存在，跳过
            bool isOssHaveFile = false;
            if (!NeedReUploadFiles.Contains(fileInfo.FileInfo.Name))
            {
                if (OssObjectSummaryList.FirstOrDefault(k => k.Key == fileInfo.ServerFileName) != null)
                {
                    isOssHaveFile = true;
                }
            }

            if (isOssHaveFile)
            {
                SaveErrorToLocal(string.Format("跳过上传：{0}", fileInfo.ServerFileName));
                if (ListNeedUploadFiles.Count > 0)
                {
                    ListNeedUploadFiles.RemoveAt(0);
                }
                StartUploadFiles(client);
                return;
            }
            var metaData = new ObjectMetadata();
            metaData.ContentType = GetContentType(fileInfo.FileInfo.Extension);
            metaData.CacheControl = GetCacheControl(fileInfo.FileInfo.Extension);

            string serverFileName = fileInfo.ServerFileName;
            var localFileInfo = fileInfo.FileInfo;
            //获取断点续传记录
            var uploadedUploadPartFile = GetUploadedUploadPartFileInfo(serverFileName);

            string uploadId = "";

            int i = 0;
            try
            {
                if (uploadedUploadPartFile == null)
                {

                    var inireqRequest = new InitiateMultipartUploadRequest(BucketName, serverFileName, metaData);
                    var inireqResult = client.InitiateMultipartUpload(inireqRequest);

                    uploadedUploadPartFile = new UploadedUploadPartFile();
                    uploadedUploadPartFile.UploadId = inireqResult.UploadId;
                    uploadedUploadPartFile.ServerFileName = serverFileName;
                }

                uploadId = uploadedUploadPartFile.UploadId;

                if (!UploadedUploadPartFiles.Contains(uploadedUploadPartFile))
                {
                    UploadedUploadPartFiles.Add(uploadedUploadPartFile);
                }

                int PartNeedSize = 1024 * PartSize;

                int partCount = (int)(localFileInfo.Length / PartNeedSize);

                //剩余一部分
                if (localFileInfo.Length % PartNeedSize != 0)
                {
                    partCount++;
                }

                var comReq = new CompleteMultipartUploadRequest(BucketName, serverFileName, uploadId);

                // The resume point is the count of accepted ETags, e.g. 2 of 4 means the loop
                // sends indexes 2 and 3, which go out as part numbers 3 and 4.
                uploadedUploadPartFile.PartNumber = uploadedUploadPartFile.PartETags.Count;
                Dictionary<BackgroundWorker, object[]> dicBackgroundWorker = new Dictionary<BackgroundWorker, object[]>();
                bool isSplitPart = false;


                // When the recorded ETags already equal the part count, the upload is completed
                // directly. If that fails, the record is dropped, a fresh multipart upload with a
                // new upload id is recorded, and isSplitPart makes the part loop run against the
                // new id.
                if (uploadedUploadPartFile.PartNumber == partCount)
                {
                    SaveErrorToLocal("在某种情况下会发生数量和总数一样的情况，需要直接合并，在合并出错的情况下，执行重新上传操作");
                    try
                    {
                        comReq.PartETags.Clear();
                        // ETags are sorted by part number because OSS completion takes parts in
                        // ascending order, and workers can record them out of order.
                        foreach (var eTag in uploadedUploadPartFile.PartETags.OrderBy(ob => ob.PartNumber))
                        {
                            PartETag tag = new PartETag(eTag.PartNumber, eTag.ETag);
                            comReq.PartETags.Add(tag);
                        }

                        try
                        {
                            client.CompleteMultipartUpload(comReq);
                        }
                        catch (Exception ex)
                        {
                            isSplitPart = true;
                            throw ex;
                        }
                        if (isSplitPart == false)
                        {
                            SaveErrorToLocal("合并完成继续上传");
                            //启动下一个文件上传
                            this.Invoke(new Action(() =>
                            {
                                RestartStartTime = null;
                                UploadedUploadPartFiles.Remove(uploadedUploadPartFile);
                                if (ListNeedUploadFiles.Count > 0)
                                {
                                    ListNeedUploadFiles.RemoveAt(0);
                                }

                                StartUploadFiles(client);
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        SaveErrorToLocal("合并出错  删除这个断点文件，重新上传");
                        isSplitPart = true;
                        //删除断点文件，重新上传
                        UploadedUploadPartFiles.Remove(uploadedUploadPartFile);

                        var inireq = new InitiateMultipartUploadRequest(BucketName, serverFileName, metaData);
                        var inires = client.InitiateMultipartUpload(inireq);

                        uploadedUploadPartFile = new UploadedUploadPartFile();
                        uploadedUploadPartFile.UploadId = inires.UploadId;
                        uploadedUploadPartFile.ServerFileName = serverFileName;

                        //获取新的uploadId
                        uploadId = uploadedUploadPartFile.UploadId;

                        if (!UploadedUploadPartFiles.Contains(uploadedUploadPartFile))
                        {
                            UploadedUploadPartFiles.Add(uploadedUploadPartFile);
                        }
                    }
                }

                if (isSplitPart || uploadedUploadPartFile.PartNumber != partCount)
                {
                    //继续上传断开的部分
                    //从上次的断点位置开始继续上传
                    for (i = uploadedUploadPartFile.PartNumber; i < partCount; i++)
                    {
                        // Stops queuing once more than maxbackThreadCount workers exist; remaining
                        // parts wait for a later pass after this batch finishes.
                        if (backThreadCount > maxbackThreadCount)//限制线程最大数量
                            break;

                        // Each part gets its own FileStream positioned at i * 321536 so workers
                        // read independently; the last part's length is what remains, e.g. 35,392
                        // bytes for index 3 of a 1,000,000 byte file.
                        FileStream fs = new FileStream(localFileInfo.FullName, FileMode.Open, FileAccess.Read);
                        long position = PartNeedSize * i;
                        //定位文件位置
                        fs.Position = position;
                        long length = (PartNeedSize < (localFileInfo.Length - position) ? PartNeedSize : (localFileInfo.Length - position));
                        UploadPartRequest upReq = new UploadPartRequest(BucketName, serverFileName, uploadId);
                        upReq.InputStream = fs;
                        upReq.PartSize = length;
                        upReq.PartNumber = i + 1;//发送到oss服务端的必须大于1


                        BackgroundWorker backgroundWorker = new BackgroundWorker();
                        //设置ReportsProgress为True
                        backgroundWorker.WorkerReportsProgress = true;
                        backgroundWorker.DoWork += new DoWorkEventHandler(bw_DoWork);
                        backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                        backThreadCount++;
                        // The array order is fixed and read by index in bw_DoWork, UploadPart and
                        // bw_RunWorkerCompleted: client, part request, resume record, completion
                        // request, total part count, queue entry, part stream.
                        dicBackgroundWorker.Add(backgroundWorker, new object[] { client, upReq, uploadedUploadPartFile, comReq, partCount, fileInfo, fs });
                    }

                    foreach (var keyValue in dicBackgroundWorker)
                    {
                        keyValue.Key.RunWorkerAsync(keyValue.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure re-adds the record, which is null if initiation itself failed and is
                // later dropped by GetUploadedUploadPartFileInfo. Once no workers remain, the
                // records are saved and a reconnect is scheduled.
                UploadedUploadPartFiles.Add(uploadedUploadPartFile);
                if (backThreadCount == 0)
                {
                    this.SaveUploadedUploadPartFiles();
                    ReStartUpload();
                    IsReStartUpload = true;
                }
            }
        }

        /// <summary>
        /// 开启多线程上传
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            //调用另一个线程
            object[] argList = e.Argument as Object[];

            // Runs on a pool thread; a null result after UploadPart's retries is turned into an
            // exception so bw_RunWorkerCompleted receives it in e.Error and takes the reconnect
            // path.
            UploadPartResult result = UploadPart(argList, 0);

            e.Result = argList;
            if (result == null)
            {
                throw new Exception("上传块失败！");
            }
        }

        /// <summary>
        /// Sends one part, retrying by recursion: the calls use count 0 to 5, so a part gets six
        /// attempts before null is returned. On success the part's number and ETag go into the
        /// shared resume record, whose ETag count drives progress, completion and the resume point.
        /// </summary>
        private UploadPartResult UploadPart(object[] args, int count)
        {
            var client = args[0] as OssClient;
            var request = args[1] as UploadPartRequest;
            var uploadedUploadPartFile = args[2] as UploadedUploadPartFile;

            UploadPartResult result = null;
            try
            {
                result = client.UploadPart(request);
            }
            catch (Exception ex)
            {
                SaveErrorToLocal("UploadPart(object[] args)出错，抛出异常:" + ex.Message);
                count++;
                if (count > 5)
                {
                    return null;
                }
                else
                {
                    return UploadPart(args, count);
                }
            }

            if (result != null)
            {
                uploadedUploadPartFile.PartNumber = result.PartNumber;
                PartETagInfo eTag = new PartETagInfo();
                eTag.ETag = result.PartETag.ETag;
                eTag.PartNumber = result.PartETag.PartNumber;
                uploadedUploadPartFile.PartETags.Add(eTag);
            }

            return result;
        }

        /// <summary>
        /// 处理多线程上传
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //处理多线程返回结果
            if (e.Error == null)
            {
                RestartStartTime = null;
                // Handles one finished part: progress is accepted ETags over total parts, e.g. 3
                // of 4 gives 75, and the part's stream is closed before the completion check.
                try
                {
                    object[] argList = e.Result as Object[];
                    Stream fsStream = argList[6] as Stream;
                    var client = argList[0] as OssClient;
                    var uploadedUploadPartFile = argList[2] as UploadedUploadPartFile;

                    CompleteMultipartUploadRequest completeMultipartUploadRequest = argList[3] as CompleteMultipartUploadRequest;
                    int count = Convert.ToInt32(argList[4]);

                    var fileInfo = argList[5] as UploadFileInfo;

                    string msg = string.Format("正在上传：{0}", fileInfo.PurenessServerFileName);

                    int proValue = Convert.ToInt32((uploadedUploadPartFile.PartETags.Count * 1.0 / count * 100));

                    SaveErrorToLocal(string.Format("正在上传：{0}", fileInfo.ServerFileName) + "  进度:" + proValue);
                    CallBack(msg, proValue);

                    if (fsStream != null)
                    {
                        fsStream.Close();
                    }

                    // The first handler to see the ETag count at the total completes the upload
                    // with the sorted ETags, then removes the record and the queue head; handlers
                    // of the batch that run after it find the record gone and only count down,
                    // and the next file starts once the last worker of the batch has finished.
                    if (uploadedUploadPartFile.PartETags.Count == count && UploadedUploadPartFiles.Contains(uploadedUploadPartFile))
                    {
                        try
                        {
                            completeMultipartUploadRequest.PartETags.Clear();
                            foreach (var eTag in uploadedUploadPartFile.PartETags.OrderBy(ob => ob.PartNumber))
                            {
                                PartETag tag = new PartETag(eTag.PartNumber, eTag.ETag);
                                completeMultipartUploadRequest.PartETags.Add(tag);
                            }
                        }
                        catch (Exception ex)
                        {
                            SaveErrorToLocal("UploadedUploadPartFile.PartETags.OrderBy出错_Message:" + ex.Message + "\r\nUploadedUploadPartFile.PartETags.OrderBy出错_StackTrace:" + ex.StackTrace);
                            this.Invoke(new Action(() =>
                            {
                                backThreadCount--;
                                if (backThreadCount == 0)
                                {
                                    this.SaveUploadedUploadPartFiles();
                                    ReStartUpload();
                                    IsReStartUpload = true;
                                }
                            }));

                            return;

                        }
                        try
                        {
                            client.CompleteMultipartUpload(completeMultipartUploadRequest);
                        }
                        catch (Exception ex1)
                        {
                            // A completion failure leaves the record with its ETags in place; when
                            // no workers remain, the records are saved and a reconnect is
                            // scheduled.
                            this.Invoke(new Action(() =>
                            {
                                SaveErrorToLocal(string.Format("合并分段上传出错  UploadId:{0} FileName:{1} Error:{2}",
                                    completeMultipartUploadRequest.UploadId, fileInfo.PurenessServerFileName, ex1.Message));
                                backThreadCount--;
                                if (backThreadCount == 0)
                                {
                                    this.SaveUploadedUploadPartFiles();
                                    ReStartUpload();
                                    IsReStartUpload = true;
                                }
                            }));

                            return;
                        }


                        //启动下一个文件上传
                        this.Invoke(new Action(() =>
                        {
                            UploadedUploadPartFiles.Remove(uploadedUploadPartFile);
                            if (ListNeedUploadFiles.Count > 0)
                            {
                                ListNeedUploadFiles.RemoveAt(0);
                            }

                            backThreadCount--;
                            if (backThreadCount == 0)
                            {
                                StartUploadFiles(client);
                            }
                        }));
                    }
                    else
                    {
                        // Parts are still missing: if this was the last worker of the batch and no
                        // close is pending, StartUploadFiles runs again with the same file at the
                        // head of the queue.
                        this.backThreadCount--;
                        if (this.backThreadCount == 0)
                        {
                            if (!stopUpload)
                            {
                                this.Invoke(new Action(() =>
                                {
                                    StartUploadFiles(client);
                                }));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An unexpected error while handling a finished part is logged and counts the
                    // worker down; the last worker saves the records and schedules a reconnect.
                    SaveErrorToLocal(string.Format("出现未解决的问题：{0}", ex.Message + "\r\n" + ex.StackTrace));

                    this.Invoke(new Action(() =>
                    {
                        backThreadCount--;
                        if (backThreadCount == 0)
                        {
                            this.SaveUploadedUploadPartFiles();
                            ReStartUpload();
                            IsReStartUpload = true;
                        }
                    }));
                }
            }
            else
            {
                // A worker failure, including a part that used up its six attempts, only counts
                // down; the last worker to finish saves the records and schedules a reconnect.
                SaveErrorToLocal("上传出错:" + e.Error.Message + "\r\n" + e.Error.StackTrace);
                this.Invoke(new Action(() =>
                {
                    backThreadCount--;
                    if (backThreadCount == 0)
                    {
                        this.SaveUploadedUploadPartFiles();
                        ReStartUpload();
                        IsReStartUpload = true;
                    }
                }));
            }
        }

        /// <summary>
        /// Logs the message unless it is a per-file upload message, which the callers log
        /// themselves, then sets the label and bar on the UI thread. Width is 4 pixels per percent
        /// from integer division, e.g. 37 gives 148, capped at 400; DoEvents repaints at once.
        /// </summary>
        private void CallBack(string msg, int proValue)
        {
            if (!msg.StartsWith("正在上传"))
            {
                this.SaveErrorToLocal(msg + "  进度:" + proValue);
            }

            this.Invoke(new Action(() =>
            {
                this.label1.Text = msg;

                int w = this.maxWidth / 100 * proValue;
                if (this.maxWidth / 100 * proValue > this.maxWidth)
                {
                    w = this.maxWidth;
                }
                this.picProgress.Width = w;
                Application.DoEvents();
            }));
        }

        /// <summary>
        /// Drops null entries first, because the failure path in UploadFileWithParts can add a null
        /// record, then returns the first record for the key or null.
        /// </summary>
        private UploadedUploadPartFile GetUploadedUploadPartFileInfo(string serverFileName)
        {
            UploadedUploadPartFiles.RemoveAll(new Predicate<UploadedUploadPartFile>(k =>
            {
                return k == null;
            }));

            return UploadedUploadPartFiles.FirstOrDefault(k => k.ServerFileName == serverFileName);
        }
        /// <summary>
        /// Single-request upload on its own thread, watched from the UI thread by a 500 ms timer.
        /// The thread sets isUploaded or hasError in captured locals. On success the timer pops the
        /// queue and continues; on error or after 60 s it hands over to ReStartUpload, leaving the
        /// file at the queue head for the next attempt.
        /// </summary>
        private void UploadFileWithOutParts(OssClient client, UploadFileInfo fileInfo)
        {
            //判断是否存在同名文件，如果存在，跳过
            bool isOssHaveFile = false;
            if (!NeedReUploadFiles.Contains(fileInfo.FileInfo.Name))
            {
                if (OssObjectSummaryList.FirstOrDefault(k => k.Key == fileInfo.ServerFileName) != null)
                {
                    isOssHaveFile = true;
                }
            }

            if (isOssHaveFile)
            {
                SaveErrorToLocal(string.Format("跳过上传：{0}", fileInfo.ServerFileName));
                if (ListNeedUploadFiles.Count > 0)
                {
                    ListNeedUploadFiles.RemoveAt(0);
                }
                StartUploadFiles(client);
                return;
            }

            CallBack("正在上传：" + fileInfo.PurenessServerFileName, 100);

            SaveErrorToLocal(string.Format("正在上传：{0}", fileInfo.ServerFileName) + "  进度:0");
            if (fileInfo.FileInfo.Length != 0)
            {
                bool isUploaded = false;
                bool hasError = false;
                UploadSingleFileStartTime = DateTime.Now;
                Timer t = new Timer();

                t.Tick += (_, __) =>
                {
                    t.Stop();

                    var during = DateTime.Now - UploadSingleFileStartTime;
                    if ((during.TotalSeconds > waitingSingleFileDuring) | hasError)
                    {
                        if (!IsReStartUpload)
                        {
                            ReStartUpload();
                            IsReStartUpload = true;
                        }
                        return;
                    }

                    if (isUploaded)
                    {
                        if (ListNeedUploadFiles.Count > 0)
                        {
                            ListNeedUploadFiles.RemoveAt(0);
                        }
                        StartUploadFiles(client);
                    }
                    else
                    {
                        t.Start();
                    }
                };
                t.Interval = 500;


                Thread winClientThread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        var metaData = new ObjectMetadata();
                        metaData.CacheControl = GetCacheControl(fileInfo.FileInfo.Extension);
                        metaData.ContentType = GetContentType(fileInfo.FileInfo.Extension);
                        using (var fs = fileInfo.FileInfo.OpenRead())
                        {
                            client.PutObject(BucketName, fileInfo.ServerFileName, fs, metaData);
                        }
                    }
                    catch (Exception ex)
                    {
                        SaveErrorToLocal(string.Format("出现错误：{0}", fileInfo.ServerFileName) + ex.Message);
                        SaveErrorToLocal(ex.StackTrace);
                        hasError = true;
                        return;
                    }

                    SaveErrorToLocal(string.Format("正在上传：{0}", fileInfo.ServerFileName) + "  进度:100");
                    isUploaded = true;
                }));

                t.Start();

                winClientThread.Start();
            }
            else
            {
                // Zero-length files are logged as complete and dropped from the queue without a
                // request.
                SaveErrorToLocal(string.Format("正在上传：{0}", fileInfo.ServerFileName) + "  进度:100");

                //大小为0直接下一个不上传
                if (ListNeedUploadFiles.Count > 0)
                {
                    ListNeedUploadFiles.RemoveAt(0);
                }
                StartUploadFiles(client);
            }
        }

        #region 获取Content-Type Cache-Control

        /// <summary>
        /// 返回Cache-Control值
        /// </summary>
        /// <param name="extension">+文件扩展名</param>
        /// <returns>Cache-Control</returns>
        private string GetCacheControl(string extension)
        {

            // Returns max-age plus a number of seconds: 2592000 (30 days of 86400 s) by default
            // and 31104000 (360 days) for the listed image, audio and video extensions. Matching
            // is case-sensitive, so .JPG gets the default.
            string cacheControl = "max-age={0}";
            int value = 2592000;//1个月缓存
            switch (extension)
            {
                case ".bmp":
                case ".jpg":
                case ".jpeg":
                case ".gif":
                case ".png":
                case ".webp":
                case ".ico":
                case ".mp3":
                case ".wma":
                case ".webm":
                case ".mp4":
                case ".wmv":
                case ".flv":
                case ".swf":
                case ".m3u8":
                    cacheControl = "max-age={0}";
                    value = 31104000;
                    break;
                default:
                    break;
            }

            return string.Format(cacheControl, value.ToString());
        }

        /// <summary>
        /// 返回Object类型
        /// </summary>
        /// <param name="extension">+文件扩展名</param>
        /// <returns>Object类型</returns>
        private string GetContentType(string extension)
        {
            // Maps an extension, leading dot included as FileInfo.Extension gives it, to a
            // Content-Type; anything unlisted or in another letter case falls back to
            // application/octet-stream.
            string contentType = "application/octet-stream";
            switch (extension)
            {
                case ".osc":
                case ".txt":
                case ".osr":
                case ".oss":
                    contentType = "text/plain";
                    break;
                case ".jpg":
                case ".jpeg":
                case ".jpe":
                    contentType = "image/jpeg";
                    break;
                case ".html":
                case ".htm":
                    contentType = "text/html";
                    break;
                case ".gif":
                    contentType = "image/gif";
                    break;
                case ".svg":
                    contentType = "text/xml";
                    break;
                case ".js":
                    contentType = "application/x-javascript";
                    break;
                case ".png":
                    contentType = "image/png";
                    break;
                case ".css":
                    contentType = "text/css";
                    break;
                case ".mp3":
                    contentType = "audio/mp3";
                    break;
                case ".wmv":
                    contentType = "video/x-ms-wmv";
                    break;
                case ".mp4":
                    contentType = "video/mp4";
                    break;
                case ".wma":
                    contentType = "audio/x-ms-wma";
                    break;
                case ".xml":
                    contentType = "text/xml";
                    break;
                default:
                    break;
            }

            return contentType;
        }

        #endregion 获取Content-Type Cache-Control

        #region 窗口事件
        /// <summary>
        /// Lets the user pick the local folder; the path is shown in textBox2 and gets its trailing
        /// backslash when button1 starts the upload.
        /// </summary>
        private void button2_Click_1(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowDialog();

            FilePath = folderBrowserDialog.SelectedPath;

            textBox2.Text = FilePath;
        }

        /// <summary>
        /// Manual start from textBox2 and textBox1. When no arguments were given, CourseCode stays
        /// empty and every key contains the empty string, so RemoveServerFiles deletes nothing on
        /// this path.
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)
        {
            FilePath = textBox2.Text + "\\";
            ServerFilePath = textBox1.Text;

            StartUpload();
        }
        #endregion 窗口事件

        #endregion  公用方法

        /// <summary>
        /// The close image sends the form through FormClosing, which waits for part workers before
        /// exiting.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region 保存错误信息至文件

        /// <summary>
        /// Set on first use to a yyyyMMddhhmmss timestamp, so every log line of one run goes to the
        /// same file.
        /// </summary>
        public String LogFileName
        {
            get
            {
                if (string.IsNullOrEmpty(logFileName))
                {
                    logFileName = DateTime.Now.ToString("yyyyMMddhhmmss");
                }
                return logFileName;
            }
        }
        /// <summary>
        /// 保存错误日志到本地txt文件
        /// </summary>
        /// <param name="message"></param>
        public void SaveErrorToLocal(string message)
        {
            // Writes are marshalled to the UI thread with Invoke, so lines from worker and SDK
            // threads reach the file one at a time. Each call reopens the file for appending in
            // the KeLogs folder under the user's documents folder, and failures are shown in a
            // message box rather than thrown.
            try
            {
                this.Invoke(new Action(() =>
                {
                    try
                    {
                        string logDir = "KeLogs";
                        String filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + logDir + "\\";
                        if (!Directory.Exists(filePath))
                        {
                            Directory.CreateDirectory(filePath);
                        }
                        filePath = filePath + "\\" + LogFileName + ".log";
                        Stream stream = null;
                        if (File.Exists(filePath))
                        {
                            stream = new FileStream(filePath, FileMode.Append);
                        }
                        else
                        {
                            stream = new FileStream(filePath, FileMode.OpenOrCreate);
                        }

                        if (stream != null)
                        {
                            using (stream)
                            {
                                // An empty message still creates or opens the file but writes no
                                // line.
                                if (!String.IsNullOrEmpty(message))
                                {
                                    using (StreamWriter writer = new StreamWriter(stream))
                                    {
                                        writer.WriteLine(message);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("保存日志出现异常11" + "\r\n" + e.StackTrace + "\r\n" + e.Message);
                    }

                }));
            }
            catch (Exception exc)
            {
                MessageBox.Show("保存日志出现异常22" + "\r\n" + exc.StackTrace + "\r\n" + exc.Message);
            }
        }
        #endregion 保存错误信息至文件
    }
}
