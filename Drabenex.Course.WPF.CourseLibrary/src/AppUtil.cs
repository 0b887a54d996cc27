/*
 * Holds process-wide settings in static members: server host names, proxy credentials, window
 * size, local course folders and the downloaded-course records. InitSkin reads skin colors from an
 * ini file two folders above the program and stores them as application brushes. It then reads the
 * server site from app.ini and the proxy settings from temp.ini in the user's Documents\Ke folder,
 * decrypting the stored proxy password. CreateWebClient turns those proxy values into a WebProxy
 * for each new client. The course folder fields all derive from AppoobCoursePath, which reads
 * app.ini the first time it is used. InitSkin is the only place here that sets the server and
 * proxy values, so it has to run before any URL or web client is built.
 */
using Com.Gensee.Toollibs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Drabenex.Course.WPF.CoursePageLibrary;
using Drabenex.Course.WPF.CourseLibrary.tools;
using Drabenex.Course.WPF.MaterialLibrary;

namespace Drabenex.Course.WPF.CourseLibrary
{
    public static class AppUtil
    {
        public static string ToolName = "Professional";
        public static string ProxyHost
        {
            get;
            set;
        }
        public static string ProxyUserName
        {
            get;
            set;
        }
        public static string ProxyPassword
        {
            get;
            set;
        }
        public static string ProxyPort
        {
            get;
            set;
        }
        public static string ProxyDomain
        {
            get;
            set;
        }
        public static bool IsHorizontal = false;
        /// <summary>
        /// Second condition for showing the show-on-load checkbox in MaterialMainWindow; while this
        /// is false the checkbox stays hidden whatever app.ini says.
        /// </summary>
        public static bool IsShowOnLoad = false;
        public static string PageWidth = "";
        public static string PageHeight = "";
        public static bool isWebNav = true;

        /// <summary>
        /// Set by MaterialMainWindow's maximize toggle: the primary screen size when maximized, the
        /// window's own size otherwise.
        /// </summary>
        public static double AppWidth;
        public static double AppHeight;

        //应用程序链接服务器地址
        public static string AppRemoteServe;

        //应用程序链接客户端所使用的配置文件
        public static string AppXKIniPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ke\\app.ini";

        /// <summary>
        /// Same path as AppXKIniPath. AppoobCoursePath reads its Material section, and static
        /// initializers run in text order, so this field must stay above the course-path fields
        /// whose initializers call that property.
        /// </summary>
        public static string AppIniPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ke\\app.ini";

        private static string _PicUrl;
        private static string _WwwUrl;
        /// <summary>
        /// Cache behind AppoobCoursePath, where empty means not yet resolved. Setting it back to
        /// empty makes the next read consult app.ini again; that read also rewrites
        /// AppoobCourseTempPath but none of the other derived paths.
        /// </summary>
        public static string _AppoobCoursePath = "";

        /// <summary>
        /// This and the following path fields are evaluated once, when the class is first touched.
        /// The first of them triggers the app.ini lookup in AppoobCoursePath, so a later change to
        /// the course path does not reach them.
        /// </summary>
        public static string AppoobBrowserCachePath = AppoobCoursePath + "BrowserCache\\";

        //应用程序课件列表存放的临时文件夹
        public static string AppoobCourseTempPath = AppoobCoursePath + "Temp\\";

        //应用程序课件预览内容存放的文件夹
        public static string AppoobCoursePrewFolderPath = AppoobCoursePath + "Prew\\";
        //应用程序课件内容打包来的下载文件夹
        public static string AppoobCourseEntityFolderPath = AppoobCoursePath + "Entity\\";
        public static string AppoobCourseSmallFolderPath = AppoobCoursePath + "Small\\";

        //应用程序课件列表文件
        public static string AppoobCourseListInfoPath = AppoobCoursePath + "CourseList.info";

        public static string AppIISDataPath = AppoobCoursePath + "IISData.info";

        public static string AppIISPath = AppoobCoursePath + "IISData\\";
        // 已下载课件的记录：CourseList.info 中每条 JSON 后跟一行 ^^^^^
        public static List<JObject> LocalJObjects = File.Exists(AppoobCourseListInfoPath) ? File.ReadAllText(AppoobCourseListInfoPath).Split(new[] { "^^^^^" }, StringSplitOptions.None).Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => JObject.Parse(k)).ToList() : new List<JObject>();
        /// <summary>
        /// Writes into Application.Current.Resources, so the WPF Application must already exist.
        /// Every color goes through ToColor, so a missing or non-hex entry throws and stops the
        /// method before the server and proxy settings further down are read.
        /// </summary>
        public static void InitSkin()
        {
            var di = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);

            // The skin file sits two directory levels above the executable's base directory.
            var ir = new IniReader(di.Parent.Parent.FullName + "\\skin\\default.ini");
            string DefaultColor1 = ir.IniReadValue("Button", "DefaultColor1");
            System.Windows.Application.Current.Resources["DefaultColor1"] = new SolidColorBrush(ToColor(DefaultColor1));
            string DefaultColor2 = ir.IniReadValue("Button", "DefaultColor2");
            System.Windows.Application.Current.Resources["DefaultColor2"] = new SolidColorBrush(ToColor(DefaultColor2));

            //边框颜色（上下）
            string FrameColor = ir.IniReadValue("MainForm", "FrameColor");
            System.Windows.Application.Current.Resources["FrameColor"] = new SolidColorBrush(ToColor(FrameColor));

            //背景颜色、TopBGColor
            string TopBGColor = ir.IniReadValue("MainForm", "TopBGColor");
            System.Windows.Application.Current.Resources["TopBGColor"] = new SolidColorBrush(ToColor(TopBGColor));
            //文字颜色<顶部按钮文字颜色>
            string TopXXColor1 = ir.IniReadValue("Button", "SupportColor1");
            System.Windows.Application.Current.Resources["TopXXColor1"] = new SolidColorBrush(ToColor(TopXXColor1));
            //右侧顶部文字颜色
            string TopXXColor2 = ir.IniReadValue("TopTab", "FontColor");
            System.Windows.Application.Current.Resources["TopXXColor2"] = new SolidColorBrush(ToColor(TopXXColor2));

            //导航背景色<导航上方>
            string XXBackColor1 = ir.IniReadValue("Button", "SupportColor1");
            // Reads the same Button/SupportColor1 key as TopXXColor1, so both resources get the
            // same color.
            System.Windows.Application.Current.Resources["XXBackColor1"] = new SolidColorBrush(ToColor(XXBackColor1));

            //滚动条
            //滚动条背景色
            string BGColor = ir.IniReadValue("ScrollBar", "BGColor");
            System.Windows.Application.Current.Resources["BGColor"] = new SolidColorBrush(ToColor(BGColor));
            //滚动条前景1
            string FrontColor1 = ir.IniReadValue("ScrollBar", "FrontColor1");
            System.Windows.Application.Current.Resources["FrontColor1"] = new SolidColorBrush(ToColor(FrontColor1));
            //滚动条前景2
            string FrontColor2 = ir.IniReadValue("ScrollBar", "FrontColor2");
            System.Windows.Application.Current.Resources["FrontColor2"] = new SolidColorBrush(ToColor(FrontColor2));
            //进度条
            //进度条背景色
            string PBBGColor = ir.IniReadValue("ProgressBar", "BGColor");
            System.Windows.Application.Current.Resources["PBBGColor"] = new SolidColorBrush(ToColor(PBBGColor));
            //进度条前景固定色
            string PBFrontColor1 = ir.IniReadValue("ProgressBar", "FixColor");
            System.Windows.Application.Current.Resources["PBFrontColor1"] = new SolidColorBrush(ToColor(PBFrontColor1));
            //进度条前景进度色
            string PBFrontColor2 = ir.IniReadValue("ProgressBar", "ProgressColor");
            System.Windows.Application.Current.Resources["PBFrontColor2"] = new SolidColorBrush(ToColor(PBFrontColor2));

            string wwwStr = "www";
            string picStr = "pic";
            string apiStr = "api";
            var irNew = new IniReader(AppUtil.ConfigFileAddress + "\\app.ini");
            // The prefix is joined to PublicSite with nothing in between, so the stored value must
            // carry its own leading separator for the result to be a valid host name.
            AppUtil.WwwUrl = wwwStr + irNew.IniReadValue("RemoteServe", "PublicSite");
            AppUtil.PicUrl = picStr + irNew.IniReadValue("RemoteServe", "PublicSite");
            AppUtil.AppRemoteServe = apiStr + irNew.IniReadValue("RemoteServe", "PublicSite");


            // Proxy settings live in a separate temp.ini in the same folder; an empty ProxyHost
            // there means no proxy at all.
            var irProxy = new IniReader(AppUtil.ConfigFileAddress + "\\temp.ini");
            AppUtil.ProxyHost = irProxy.IniReadValue("Proxy", "ProxyHost");
            AppUtil.ProxyUserName = irProxy.IniReadValue("Proxy", "ProxyUserName");
            AppUtil.ProxyPassword = irProxy.IniReadValue("Proxy", "ProxyPassword");
            // The password is stored encrypted and replaced here by its plain text; an empty
            // stored value stays empty.
            AppUtil.ProxyPassword = AppUtil.Decrypt(AppUtil.ProxyPassword);
            AppUtil.ProxyPort = irProxy.IniReadValue("Proxy", "ProxyPort");
            AppUtil.ProxyDomain = irProxy.IniReadValue("Proxy", "ProxyDomain");
        }

        /// <summary>
        /// Decodes the Base64 text, then decrypts it with AES, using a key and IV derived by
        /// Rfc2898DeriveBytes from two fixed literals. Null or empty input returns an empty string.
        /// Text that is not Base64 throws FormatException, and bytes whose padding does not check
        /// out throw CryptographicException when the stream closes.
        /// </summary>
        public static string Decrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            string saltValue = "saltValue";
            string pwdValue = "pwdValue";
            var cypherTextBytes = Convert.FromBase64String(input);
            var saltValueBytes = Encoding.UTF8.GetBytes(saltValue);
            var aes = new AesManaged();
            var password = new Rfc2898DeriveBytes(pwdValue, saltValueBytes);

            // For AES the first legal block size tops out at 128 bits and the first key size range
            // at 256 bits, giving a 16-byte IV and a 32-byte key.
            aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;
            aes.KeySize = aes.LegalKeySizes[0].MaxSize;
            // Each GetBytes call continues the same derived stream, so the key takes the first 32
            // bytes and the IV the next 16; swapping these two lines would change both values.
            aes.Key = password.GetBytes(aes.KeySize / 8);
            aes.IV = password.GetBytes(aes.BlockSize / 8);

            var transform = aes.CreateDecryptor();
            var stream = new MemoryStream();
            var crypto = new CryptoStream(stream, transform, CryptoStreamMode.Write);
            crypto.Write(cypherTextBytes, 0, cypherTextBytes.Length);
            // Close flushes the final block and removes the padding; ToArray still works on the
            // MemoryStream after the CryptoStream has closed it.
            crypto.Close();
            var clearBytes = stream.ToArray();
            return Encoding.UTF8.GetString(clearBytes, 0, clearBytes.Length);
        }

        /// <summary>
        /// Each call returns a new client carrying the proxy settings as they stand at that moment.
        /// </summary>
        public static WebClient CreateWebClient()
        {
            WebClient wc = new WebClient();
            wc.Proxy = CreateProxy();
            return wc;
        }

        private static System.Net.WebProxy CreateProxy()
        {
            // A null Proxy makes WebClient connect directly rather than through the system proxy.
            if (string.IsNullOrEmpty(ProxyHost))
            {
                return null;
            }
            var wp = new System.Net.WebProxy("http://" + ProxyHost + ":" + ProxyPort);
            var cd = new System.Net.NetworkCredential(AppUtil.ProxyUserName, AppUtil.ProxyPassword, AppUtil.ProxyDomain);
            wp.Credentials = cd;
            return wp;
        }
        public static string PicUrl
        {
            get { return _PicUrl; }
            set { _PicUrl = value; }
        }
        public static string WwwUrl
        {
            get { return _WwwUrl; }
            set { _WwwUrl = value; }
        }
        public static string ConfigFileAddress
        {
            get
            {
                // Rebuilt on every read; it ends in a backslash, and callers append a file name to
                // it.
                return Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\Ke\\";
            }
        }

        /// <summary>
        /// Assigned by MaterialMainWindow when it loads; until then it is null.
        /// </summary>
        public static MaterialMainWindow MaterialMainWindow
        {
            get;
            set;
        }

        /// <summary>
        /// Assigned in MaterialMainWindow_Loaded. The window's mouse handlers dereference it, so
        /// they rely on that load having run.
        /// </summary>
        public static MeterialCourseWebControl MeterialCourseWebControl
        {
            get;
            set;
        }

        /// <summary>
        /// Emptied and refilled by MaterialMainWindow.InitImageTypeList with the picture categories
        /// returned by the server.
        /// </summary>
        private static List<MeterialImageTypeInfo> meterialCourseTypeInfoList = new List<MeterialImageTypeInfo>();

        public static string AppoobCoursePath
        {
            get
            {
                // Resolved lazily: the first read takes Material/Path from app.ini, and any later
                // read returns the cached value.
                if (string.IsNullOrEmpty(_AppoobCoursePath))
                {
                    var ir = new IniReader(AppUtil.AppIniPath);
                    var softPath = ir.IniReadValue("Material", "Path");
                    if (string.IsNullOrEmpty(softPath))
                    {
                        // With no configured path, Documents\Ke\Professional is used as the base
                        // folder.
                        softPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\Ke\\Professional";
                    }
                    _AppoobCoursePath = softPath + "\\oob\\Course\\";
                    // Keeps the temp folder in step with the newly resolved course path.
                    AppoobCourseTempPath = softPath + "\\oob\\Course\\Temp\\";
                }
                return _AppoobCoursePath;
            }
        }


        public static List<MeterialImageTypeInfo> MeterialCourseTypeInfoList
        {
            get
            {
                return meterialCourseTypeInfoList;
            }

            set
            {
                meterialCourseTypeInfoList = value;
            }
        }


        /// <summary>
        /// 16进制颜色转Color
        /// </summary>
        /// <param name="value">16进制颜色</param>
        /// <returns>转换颜色</returns>
        public static Color ToColor(string value)
        {
            // Expects eight hex digits in AARRGGBB order once any '#' is removed. For example,
            // '#FF336699' parses to the negative int 0xFF336699, and the shifts and masks give
            // A=255, R=0x33, G=0x66, B=0x99. Six digits leave A at 0, which is a fully transparent
            // color. Empty or non-hex text throws FormatException, and more than eight digits
            // throw OverflowException.
            value = value.Replace("#", "");
            int colorValue = int.Parse(value, NumberStyles.HexNumber);
            return new Color
            {
                A = Convert.ToByte((colorValue >> 0x18) & 0xff),
                R = Convert.ToByte((colorValue >> 0x10) & 0xff),
                G = Convert.ToByte((colorValue >> 8) & 0xff),
                B = Convert.ToByte(colorValue & 0xff)
            };
        }

    }
}
