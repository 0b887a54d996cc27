/*
 * Holds the library's shared static state (window sizes, local material paths, remote site and
 * proxy settings, and references to the main windows and image controls) along with helpers that
 * fill it in. InitSkin is the start-up step: it copies skin colors from an ini file into
 * application resources, builds the remote addresses from app.ini, and loads proxy settings from
 * temp.ini, decrypting the stored password with Decrypt. CreateWebClient reads those proxy
 * properties each time it builds a client. The image folder paths all derive from AppoobImagePath,
 * which reads app.ini on first use. SaveGuidDic and LoadGuidDic store AppGuidDic as a text file in
 * that folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.IO;
using System.Security.Cryptography;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using System.Windows.Controls;
using Drabenex.Course.WPF.CourseLibrary.tools;
namespace Drabenex.Course.WPF.MaterialLibrary
{
    /// <summary>
    /// 公共工具类
    /// </summary>
    public static class AppUtil
    { 
        /// <summary>
        /// 应用程序宽度
        /// </summary>
        public static double AppWidth;
        /// <summary>
        /// 应用程序高度
        /// </summary>
        public static double AppHeight;
        public static string PageWidth="";
        public static string PageHeight="";
        public static string ToolName="Professional";
        /// <summary>
        /// 防止多次频繁下载缩略图
        /// </summary>
        public static Dictionary<string, string> AppGuidDic = new Dictionary<string, string>();
        /// <summary>
        /// 搜索框的下拉列表说明类型
        /// </summary>
        public static string SearchTipType = "";
        /// <summary>
        /// 是否连接web
        /// </summary>
        public static string IsConnectWeb = "";
        /// <summary>
        /// 公共区资料路径
        /// </summary>
        public static string CommonSucaiPath = "";
        /// <summary>
        /// Receives the "api" address built in InitSkin and stays null until InitSkin has run.
        /// </summary>
        public static string AppRemoteServe;
        public static string _AppRemoteServe = "";
        /// <summary>
        /// AppIniPath must stay declared above the static fields that call AppoobImagePath, because
        /// static initializers run in textual order and that getter reads this path.
        /// </summary>
        public static string AppIniPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Ke\" + "app.ini";
        public static string TmpIniPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Ke\" + "temp.ini";
      
        /// <summary>
        /// Every color is written into Application.Current.Resources, so this needs a running WPF
        /// Application; the proxy properties it sets are the ones CreateWebClient later uses.
        /// </summary>
        public static void InitSkin()
        {
            #region 按钮背景色
            string AppDir = AppDomain.CurrentDomain.BaseDirectory;
            var dir = new DirectoryInfo(AppDir);
            // The skin file is looked up in a skin folder two directory levels above the folder
            // that holds the executable.
            string FilePath = dir.Parent.Parent.FullName+"\\skin\\default.ini";
            IniReader ini = new IniReader(FilePath);
            // Each value goes through ToColor, so an entry that is not hex digits makes it throw,
            // which aborts the rest of InitSkin, including the remote and proxy settings below.
            var bgc = ini.IniReadValue("Button", "DefaultColor1");
            Application.Current.Resources["DefaultColor1"] = new SolidColorBrush(ToColor(bgc));
            bgc = ini.IniReadValue("Button", "DefaultColor2");
            Application.Current.Resources["DefaultColor2"] = new SolidColorBrush(ToColor(bgc));
    
            ///最外框的颜色
            bgc = ini.IniReadValue("MainForm", "FrameColor");
            Application.Current.Resources["FrameColor"] = new SolidColorBrush(ToColor(bgc));

            //最外框导航按右侧按钮颜色
            bgc = ini.IniReadValue("MainForm", "TopBGColor");
            Application.Current.Resources["TopBGColor"] = new SolidColorBrush(ToColor(bgc));

            // The same Button/SupportColor1 entry feeds both TopXXColor1 here and XXBackColor1
            // below, so changing it recolors both.
            bgc = ini.IniReadValue("Button", "SupportColor1");
            Application.Current.Resources["TopXXColor1"] = new SolidColorBrush(ToColor(bgc));

            //最外框导航字体颜色
            bgc = ini.IniReadValue("TopTab", "FontColor");
            Application.Current.Resources["TopXXColor2"] = new SolidColorBrush(ToColor(bgc));

            //最外框导航中addbutton颜色
            bgc = ini.IniReadValue("Button", "SupportColor1");
            Application.Current.Resources["XXBackColor1"] = new SolidColorBrush(ToColor(bgc));

            //滚动条背景色
            bgc = ini.IniReadValue("ScrollBar", "BGColor");
            Application.Current.Resources["BGColor"] = new SolidColorBrush(ToColor(bgc));

            //滚动条中间色
            bgc = ini.IniReadValue("ScrollBar", "FrontColor1");
            Application.Current.Resources["FrontColor1"] = new SolidColorBrush(ToColor(bgc));

            //滚动条边缘背色
            bgc = ini.IniReadValue("ScrollBar", "FrontColor2");
            Application.Current.Resources["FrontColor2"] = new SolidColorBrush(ToColor(bgc));

            //进度条背景色
            bgc = ini.IniReadValue("ProgressBar", "BGColor");
            Application.Current.Resources["PBBGColor"] = new SolidColorBrush(ToColor(bgc));

            //进度条边缘背色
            bgc = ini.IniReadValue("ProgressBar", "FixColor");
            Application.Current.Resources["PBFrontColor1"] = new SolidColorBrush(ToColor(bgc));

            //进度条运行颜色
            bgc = ini.IniReadValue("ProgressBar", "ProgressColor");
            Application.Current.Resources["PBFrontColor2"] = new SolidColorBrush(ToColor(bgc)); 
      
            #endregion
            ///远程服务器地址
            string confWWW = "www";
            // The PublicSite value is appended directly after each of these prefixes with no
            // separator, so the ini entry itself must supply whatever follows the prefix, for
            // example a leading dot.
            string confPIC = "pic";
            string confAPPWWW = "api";
            
            // Remote addresses come from the RemoteServe section of app.ini and proxy settings
            // from the Proxy section of temp.ini, both in the folder that ConfigFileAddress
            // returns.
            string configaddress = ConfigFileAddress +"\\app.ini";
            IniReader reader = new IniReader(configaddress);
            WwwUrl = confWWW + reader.IniReadValue("RemoteServe", "PublicSite");
            PicUrl = confPIC + reader.IniReadValue("RemoteServe", "PublicSite");
            AppRemoteServe = confAPPWWW + reader.IniReadValue("RemoteServe", "PublicSite");
            string tempConfigAddress = ConfigFileAddress + "\\temp.ini";
            IniReader tempReader = new IniReader(tempConfigAddress);
            ProxyHost = tempReader.IniReadValue("Proxy", "ProxyHost");
            ProxyUserName = tempReader.IniReadValue("Proxy", "ProxyUserName");
            ProxyPassword = tempReader.IniReadValue("Proxy", "ProxyPassword");
            // The stored password is Base64 text of AES-encrypted bytes and is replaced here by
            // its plain form; an empty entry stays empty because Decrypt returns "" for it.
            ProxyPassword = Decrypt(ProxyPassword);
            ProxyPort = tempReader.IniReadValue("Proxy", "ProxyPort");
            ProxyDomain = tempReader.IniReadValue("Proxy", "ProxyDomain");
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="input">原密码</param>
        /// <returns>解密后的字符串</returns>
        public static string Decrypt(string input)
        {
            // Null or empty input returns "" before any Base64 parsing, so an unset proxy password
            // passes through; any other text that is not valid Base64 makes
            // Convert.FromBase64String throw a FormatException.
            if (string.IsNullOrEmpty(input)) return "";
            const string Key_Salt = "saltValue";
            const string Key_Password = "pwdValue";
            byte[] inputArray = Convert.FromBase64String(input);

            byte[] salt = Encoding.UTF8.GetBytes(Key_Salt);
            AesManaged aes = new AesManaged();
            // Key and IV are both derived with PBKDF2 from fixed constants, so this can only read
            // values that were encrypted with those same constants.
            Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(Key_Password, salt);
            // For AES the first legal size entries allow at most a 128-bit block and a 256-bit
            // key, which gives a 32-byte key and a 16-byte IV.
            aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;
            aes.KeySize = aes.LegalKeySizes[0].MaxSize;
            // Key and IV are taken one after the other from the same derived-byte stream: the key
            // gets the first 32 bytes and the IV the next 16, so swapping these two lines would
            // change both and break decryption of existing values.
            aes.Key = rfc.GetBytes(aes.KeySize / 8);
            aes.IV = rfc.GetBytes(aes.BlockSize / 8);
            ICryptoTransform transform = aes.CreateDecryptor();
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);
            cs.Write(inputArray, 0, inputArray.Length);
            // Closing the CryptoStream flushes the final block and removes the padding, so reading
            // ms before this would miss the last block; wrong data or padding shows up here as a
            // CryptographicException.
            cs.Close();
            byte[] outputArray = ms.ToArray();
            string output = Encoding.UTF8.GetString(outputArray, 0, outputArray.Length);
            return output;
        }
        /// <summary>
        /// 获得WEBCLIENT工具
        /// </summary>
        /// <returns>WEBCLIENT工具</returns>
        public static WebClient CreateWebClient()
        {
            WebClient wc = new WebClient();
            // CreateProxy returns null when no proxy host is set, and a null Proxy makes the
            // WebClient connect directly instead of through the system default proxy.
            wc.Proxy = CreateProxy();
            return wc;
        }
        private static WebProxy CreateProxy()
        {
            if (string.IsNullOrEmpty(ProxyHost)) return null;
            // The proxy is always addressed with the http scheme as host:port.
            string proxypath = "http://" + ProxyHost + ":" + ProxyPort;
            WebProxy proxy = new WebProxy(proxypath);
            // Credentials are attached even when the user name and password are empty.
            NetworkCredential nc = new NetworkCredential(ProxyUserName, ProxyPassword, ProxyDomain);
            proxy.Credentials = nc;
            return proxy;
        }
        public static string ProxyHost { get; set; }
        public static string ProxyUserName { get; set; }
        public static string ProxyPassword { get; set; }
        public static string ProxyPort { get; set; }
        public static string ProxyDomain { get; set; }
        private static string _PicUrl;
        public static string PicUrl
        {
            get
            {
                return _PicUrl;
            }
            set
            {
                _PicUrl = value;
            }
        }
        private static string _WwwUrl;
        public static string WwwUrl
        {
            get
            {
                return _WwwUrl;
            }
            set
            {
                _WwwUrl = value;
            }
        }
        public static string ConfigFileAddress
        {
            get
            {
                // Computed on every read rather than cached, and it ends with a backslash.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ke\\";
            }
        }
        /// <summary>
        /// Writes nothing when the dictionary is empty, so any GuidDic.info left by an earlier save
        /// stays in place.
        /// </summary>
        public static void SaveGuidDic()
        {
            if (AppGuidDic.Count > 0)
            {
                // Creating the Temp subfolder also creates AppoobImagePath above it, which is the
                // folder the file is written into.
                if (!Directory.Exists(AppoobImageTempPath))
                {
                    Directory.CreateDirectory(AppoobImageTempPath);
                }
                string fileName = AppoobImagePath + "GuidDic.info";
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                string[] arrTemp = new string[AppGuidDic.Count];
                List<string> lstTemp = AppGuidDic.Keys.ToList();
                for (int i = 0; i < lstTemp.Count; i++)
                {
                    // Each line is key|value. A key containing '|' would be split at the wrong
                    // place by LoadGuidDic, and a value containing '|' would come back cut off at
                    // that character.
                    arrTemp[i] = lstTemp[i] + "|" + AppGuidDic[lstTemp[i]];
                }
                File.WriteAllLines(fileName, arrTemp);
            }
        }
        /// <summary>
        /// Adds to AppGuidDic without clearing it, so if any key from the file is already present,
        /// Dictionary.Add throws an ArgumentException.
        /// </summary>
        public static void LoadGuidDic()
        {
            string fileName = AppoobImagePath + "GuidDic.info";
            if (!File.Exists(fileName))
            {
                return;
            }
            string[] arrText = File.ReadAllLines(fileName);
            foreach(string one in arrText)
            {
                // A line with no '|', including an empty line, splits into one field, so arrOne[1]
                // throws an IndexOutOfRangeException.
                string[] arrOne = one.Split('|');
                AppGuidDic.Add(arrOne[0],arrOne[1]);
            }
        }
         /// <summary>
        /// 本地资源库窗口
        /// </summary>
        public static MeterialImageLocalControl MeterialImageLocalControl
        {
            get;
            set;
        }
        /// <summary>
        /// 资源库窗口
        /// </summary>
        public static MaterialMainWindow MaterialMainWindow
        {
            get;
            set;
        }
        /// <summary>
        /// web资源库控件
        /// </summary>
        public static MeterialImageWebControl MeterialImageWebControl
        {
            get;
            set;
        }
        /// <summary>
        /// ApImageLocalPath
        /// </summary>
        public static string ApImageLocalPath="";
        public static string ApplocalImagePath="";
        /// <summary>
        /// 本地资源库文件根路径
        /// </summary>
        public static string ApImageLocalResourceBasePath = "";
        /// <summary>
        /// 类型，局部替换还是背景替换或者背景图片
        /// </summary>
        public static string ApImageChooseType = "";
        /// <summary>
        /// 是否下载Gif
        /// </summary>
        public static bool notgif = false;
        /// <summary>
        /// 本地资料对应的分类，从远程服务器需要用到这个字段
        /// </summary>
        public static string ApImageClassCode = "";
        public static string ApImageTip = "";
        public static string ApImageTipSearch = "";
        public static string _AppoobImagePath = "";
        public static string AppoobImagePath
        {
            get
            {
                // The first read fills the cache from the Material/Path entry of app.ini and falls
                // back to the Professional folder under Ke in Documents; later changes to the ini
                // are not picked up.
                if (string.IsNullOrEmpty(_AppoobImagePath))
                {
                    IniReader ini = new IniReader(AppIniPath);
                    string materialPath = ini.IniReadValue("Material", "Path");
                    if (string.IsNullOrEmpty(materialPath))
                    {
                        materialPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ke\\Professional";
                    }
                    _AppoobImagePath = materialPath + "\\oob\\Image\\";
                    // Also sets AppoobImageTempPath as a side effect, so that field depends on
                    // this getter having run.
                    AppoobImageTempPath = materialPath + "\\oob\\Image\\Temp\\";
                }
                return _AppoobImagePath;
            }
        }
        /// <summary>
        /// Because static initializers run in textual order, this first call to AppoobImagePath
        /// happens during type initialization, after AppIniPath and _AppoobImagePath above are set;
        /// every derived folder path below is fixed at that moment.
        /// </summary>
        public static string AppoobBrowserCachePath = AppoobImagePath + "BrowserCache\\";
        private static List<MeterialImageTypeInfo> meterialImageTypeInfoList=new List<MeterialImageTypeInfo>();
        /// <summary>
        /// This initializer runs after the getter call above and replaces the Temp path that the
        /// getter set with AppoobImagePath followed by \Temp\.
        /// </summary>
        public static string AppoobImageTempPath = AppoobImagePath+"\\Temp\\";
        public static List<string> LocalFiles = new List<string>();

        public static string AppoobImageLocalCopyPath = AppoobImagePath + "\\Copy\\";
        public static string AppoobImagePrewFolderPath = AppoobImagePath + "Prew\\";
        public static string AppoobImageEntityFolderPath = AppoobImagePath + "Entity\\";
        public static string AppoobImageSmallFolderPath = AppoobImagePath + "Small\\";
        public static string AppoobImageListInfoPath = AppoobImagePath + "ImageList.info";
        /// <summary>
        /// 图片夹列表
        /// </summary>
        public static List<MeterialImageTypeInfo> MeterialImageTypeInfoList
        {
            get
            {
                return meterialImageTypeInfoList;
            }
            set
            {
                meterialImageTypeInfoList = value;
            }
        }
        public static string AppImageLocalDesc = "";
        /// <summary>
        /// Reads an ARGB hex string with or without '#': "#FF336699" gives A=255, R=51, G=102,
        /// B=153. A six-digit value such as "336699" leaves A at 0, so the color is fully
        /// transparent.
        /// </summary>
        public static Color ToColor(string value)
        {
            value = value.Replace("#", "");
            // Eight hex digits above 7FFFFFFF parse as a negative int, but the shifts and masks
            // below still pull out each byte, so FF in the alpha position gives 255.
            int num = int.Parse(value, System.Globalization.NumberStyles.HexNumber);
            return new Color { A = Convert.ToByte((num >> 24) & 0xff), R = Convert.ToByte((num >> 16) & 0xff), G = Convert.ToByte((num >> 8) & 0xff), B = Convert.ToByte((num >> 0) & 0xff) };
        }
    }
}
