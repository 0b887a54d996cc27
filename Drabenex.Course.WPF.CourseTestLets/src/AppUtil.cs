/*
 * Keeps process-wide static state for the material tool: skin colours, remote URLs, proxy
 * settings, window size, a GUID dictionary and the material folders. InitSkin reads a skin ini two
 * folders above the executable, plus app.ini and temp.ini in the Documents "Ke" folder. It turns
 * hex colours into application brushes and fills the URL and proxy properties, so it must run
 * before CreateWebClient, whose proxy is built from those properties. The material folder paths
 * are worked out from app.ini the first time AppoobImagePath is read, and SaveGuidDic and
 * LoadGuidDic keep AppGuidDic in a pipe-separated file in that folder.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media;
using Drabenex.Course.WPF.CourseLibrary.tools;

namespace Drabenex.Course.WPF.CourseTestLets
{
    public static class AppUtil
    {
        /// <summary>
        /// Set by the window's maximize toggle: the primary screen size when maximized, the window
        /// size otherwise.
        /// </summary>
        public static double AppWidth;
        public static double AppHeight;
        /// <summary>
        /// Read when each image card loads: true gives a wide 290×135 card, false a tall 185×290
        /// one.
        /// </summary>
        public static bool IsHorizontal = false;
        public static string ToolName = "Professional";

        /// <summary>
        /// Stored as one "key|value" line per entry, so a '|' inside a key or value splits that
        /// line differently when it is read back.
        /// </summary>
        public static Dictionary<string, string> AppGuidDic = new Dictionary<string, string>();

        public static string AppRemoteServe;

        /// <summary>
        /// Every colour goes through ToColor, so each listed skin key needs a hex value. The
        /// brushes are stored under fixed resource names that views look up, such as XXBackColor1
        /// and DefaultColor2 in MeterialImageItem.
        /// </summary>
        public static void InitSkin()
        {
            string baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            DirectoryInfo theFolder = new DirectoryInfo(baseDirectory);
            string ini = theFolder.Parent.Parent.FullName + "\\skin\\default.ini";

            IniReader iniButton = new IniReader(ini);
            string ButtonDefaultColor1 = iniButton.IniReadValue("Button", "DefaultColor1");
            System.Windows.Application.Current.Resources["DefaultColor1"] = new System.Windows.Media.SolidColorBrush(ToColor(ButtonDefaultColor1));
            string ButtonDefaultColor2 = iniButton.IniReadValue("Button", "DefaultColor2");
            System.Windows.Application.Current.Resources["DefaultColor2"] = new System.Windows.Media.SolidColorBrush(ToColor(ButtonDefaultColor2));

            string FrameColor = iniButton.IniReadValue("MainForm", "FrameColor");
            System.Windows.Application.Current.Resources["FrameColor"] = new System.Windows.Media.SolidColorBrush(ToColor(FrameColor));
            string TopBGColor = iniButton.IniReadValue("MainForm", "TopBGColor");
            System.Windows.Application.Current.Resources["TopBGColor"] = new System.Windows.Media.SolidColorBrush(ToColor(TopBGColor));
            // TopXXColor1 and XXBackColor1 both come from Button/SupportColor1, so they start as
            // the same colour.
            string XXColor1 = iniButton.IniReadValue("Button", "SupportColor1");
            System.Windows.Application.Current.Resources["TopXXColor1"] = new System.Windows.Media.SolidColorBrush(ToColor(XXColor1));
            string XXColor2 = iniButton.IniReadValue("TopTab", "FontColor");
            System.Windows.Application.Current.Resources["TopXXColor2"] = new System.Windows.Media.SolidColorBrush(ToColor(XXColor2));
            string XXBackColor1 = iniButton.IniReadValue("Button", "SupportColor1");
            System.Windows.Application.Current.Resources["XXBackColor1"] = new System.Windows.Media.SolidColorBrush(ToColor(XXBackColor1));

            string ScrollBarBackColor = iniButton.IniReadValue("ScrollBar", "BGColor");
            System.Windows.Application.Current.Resources["BGColor"] = new System.Windows.Media.SolidColorBrush(ToColor(ScrollBarBackColor));
            string ScrollBarColor1 = iniButton.IniReadValue("ScrollBar", "FrontColor1");
            System.Windows.Application.Current.Resources["FrontColor1"] = new System.Windows.Media.SolidColorBrush(ToColor(ScrollBarColor1));
            string ScrollBarColor2 = iniButton.IniReadValue("ScrollBar", "FrontColor2");
            System.Windows.Application.Current.Resources["FrontColor2"] = new System.Windows.Media.SolidColorBrush(ToColor(ScrollBarColor2));

            string ProgressBarColor1 = iniButton.IniReadValue("ProgressBar", "BGColor");
            System.Windows.Application.Current.Resources["PBBGColor"] = new System.Windows.Media.SolidColorBrush(ToColor(ProgressBarColor1));
            string ProgressBarColor2 = iniButton.IniReadValue("ProgressBar", "FixColor");
            System.Windows.Application.Current.Resources["PBFrontColor1"] = new System.Windows.Media.SolidColorBrush(ToColor(ProgressBarColor2));
            string ProgressBarColor3 = iniButton.IniReadValue("ProgressBar", "ProgressColor");
            System.Windows.Application.Current.Resources["PBFrontColor2"] = new System.Windows.Media.SolidColorBrush(ToColor(ProgressBarColor3));

            string www = "www";
            string pic = "pic";
            string api = "api";

            string address = AppUtil.ConfigFileAddress + "\\app.ini";
            IniReader configini = new IniReader(address);

            // Each URL is the literal prefix followed directly by the PublicSite value with no
            // separator added, so the three differ only in that prefix.
            WwwUrl = www + configini.IniReadValue("RemoteServe", "PublicSite");
            PicUrl = pic + configini.IniReadValue("RemoteServe", "PublicSite");
            AppRemoteServe = api + configini.IniReadValue("RemoteServe", "PublicSite");

            /**********Proxy*********************/
            string tempIniAddress = AppUtil.ConfigFileAddress + "\\temp.ini";

            IniReader iniProxy = new IniReader(tempIniAddress);
            ProxyHost = iniProxy.IniReadValue("Proxy", "ProxyHost");
            ProxyUserName = iniProxy.IniReadValue("Proxy", "ProxyUserName");
            ProxyPassword = iniProxy.IniReadValue("Proxy", "ProxyPassword");
            // temp.ini holds the password as Base64 cipher text; Decrypt turns an empty value into
            // "" rather than throwing.
            ProxyPassword = AppUtil.Decrypt(ProxyPassword);
            ProxyPort = iniProxy.IniReadValue("Proxy", "ProxyPort");
            ProxyDomain = iniProxy.IniReadValue("Proxy", "ProxyDomain");

        }

        /// <summary>
        /// Derives an AES key and IV with PBKDF2 from fixed password and salt strings, pushes the
        /// Base64-decoded bytes through a decrypting CryptoStream, and reads the result as UTF-8.
        /// Null or empty input returns "".
        /// </summary>
        public static string Decrypt(string input)
        {
            if (String.IsNullOrEmpty(input))
                return "";

            // Input that is not valid Base64 throws FormatException here.
            byte[] inputBytes = Convert.FromBase64String(input);

            string saltValue = "saltValue";
            byte[] saltValueBytes = Encoding.UTF8.GetBytes(saltValue);
            string password = "pwdValue";

            AesManaged aesManaged = new AesManaged();
            Rfc2898DeriveBytes rfc2898db = new Rfc2898DeriveBytes(password, saltValueBytes);
            // For AES the first legal ranges top out at a 128-bit block and a 256-bit key, giving
            // a 16-byte IV and a 32-byte key.
            aesManaged.BlockSize = aesManaged.LegalBlockSizes[0].MaxSize;
            aesManaged.KeySize = aesManaged.LegalKeySizes[0].MaxSize;
            // Key and IV come from one derived byte stream, key first: the first 32 bytes are the
            // key and the next 16 the IV, so swapping these two lines changes both.
            aesManaged.Key = rfc2898db.GetBytes(aesManaged.KeySize / 8);
            aesManaged.IV = rfc2898db.GetBytes(aesManaged.BlockSize / 8);

            ICryptoTransform decryptTransform = aesManaged.CreateDecryptor();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptTransform, CryptoStreamMode.Write);
            cryptoStream.Write(inputBytes, 0, inputBytes.Length);
            // Closing flushes the final block and strips its padding into the memory stream; data
            // that does not match the key fails here with a CryptographicException.
            cryptoStream.Close();

            byte[] encodeData = memoryStream.ToArray();
            string output = Encoding.UTF8.GetString(encodeData, 0, encodeData.Length);
            return output;
        }

        /// <summary>
        /// Returns a new client on each call, with the proxy built from the current Proxy*
        /// properties.
        /// </summary>
        public static System.Net.WebClient CreateWebClient()
        {
            System.Net.WebClient webClient = new System.Net.WebClient();
            webClient.Proxy = CreateProxy();
            return webClient;
        }

        private static System.Net.WebProxy CreateProxy()
        {
            // With no host the client gets a null proxy and connects without one.
            if (string.IsNullOrEmpty(AppUtil.ProxyHost))
                return null;

            string proxyAddress = "http://" + AppUtil.ProxyHost + ":" + AppUtil.ProxyPort;
            System.Net.WebProxy clientProxy = new System.Net.WebProxy(proxyAddress);
            System.Net.NetworkCredential proxyCredentials = new System.Net.NetworkCredential(AppUtil.ProxyUserName, AppUtil.ProxyPassword, AppUtil.ProxyDomain);
            clientProxy.Credentials = proxyCredentials;

            return clientProxy;
        }

        /// <summary>
        /// 代理域名
        /// 从配置文件temp.ini中读取
        /// </summary>
        public static string ProxyHost { get; set; }
        /// <summary>
        /// Values from the Proxy section of temp.ini as stored; only ProxyPassword is passed
        /// through Decrypt.
        /// </summary>
        public static string ProxyUserName { get; set; }
        public static string ProxyPassword { get; set; }
        public static string ProxyPort { get; set; }
        public static string ProxyDomain { get; set; }

        private static string _PicUrl;
        /// <summary>
        /// 图片远程域名
        /// 从配置文件app.ini中读取
        /// </summary>
        public static string PicUrl
        {
            get { return AppUtil._PicUrl; }
            set { AppUtil._PicUrl = value; }
        }

        private static string _WwwUrl;
        public static string WwwUrl
        {
            get { return AppUtil._WwwUrl; }
            set { AppUtil._WwwUrl = value; }
        }

        public static string ConfigFileAddress
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ke\\";
            }
        }

        /// <summary>
        /// Must stay above the material path fields below: static initializers run in textual
        /// order, and the AppoobImagePath getter they call reads this path.
        /// </summary>
        public static string AppIniPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ke\\app.ini";

        public static string ApImageChooseType = "";
        public static string ApImageTip = "";
        public static string PageWidth = "";
        public static string PageHeight = "";

        /// <summary>
        /// Writes nothing when the dictionary is empty, leaving any earlier file in place.
        /// Otherwise it creates the folder if needed and replaces the file.
        /// </summary>
        public static void SaveGuidDic()
        {
            if (AppGuidDic.Count > 0)
            {
                string fileName = AppoobImagePath + "GuidDic.info";
                if (!Directory.Exists(AppoobImagePath))
                {
                    Directory.CreateDirectory(AppoobImagePath);
                }
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                string[] strInfoArr = new string[AppGuidDic.Count];
                List<string> strGuiList = AppGuidDic.Keys.ToList();
                for (int i = 0; i < strGuiList.Count; i++)
                {
                    strInfoArr[i] = strGuiList[i] + "|" + AppGuidDic[strGuiList[i]];
                }

                File.WriteAllLines(fileName, strInfoArr);
            }

        }
        /// <summary>
        /// Adds to AppGuidDic without clearing it, so a key already present throws
        /// ArgumentException. A line with no '|' throws IndexOutOfRangeException, and a missing
        /// file leaves the dictionary unchanged.
        /// </summary>
        public static void LoadGuidDic()
        {
            string fileName = AppoobImagePath + "GuidDic.info";
            if (!File.Exists(fileName))
                return;
            string[] lines = File.ReadAllLines(fileName);
            foreach (string line in lines)
            {
                string[] item = line.Split('|');
                AppGuidDic.Add(item[0], item[1]);
            }

        }

        public static MaterialMainWindow MaterialMainWindow { get; set; }
        public static MeterialImageWebControl MeterialImageWebControl { get; set; }

        public static string _Owner = "";
        public static string _AppRemoteServe = "";
        /// <summary>
        /// Rereads cms/owner from app.ini on every get; the field only keeps the last value read.
        /// </summary>
        public static string Owner
        {
            get
            {
                _Owner = new IniReader(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ke\\app.ini")
                       .IniReadValue("cms", "owner");
                return _Owner;
            }
        }

        /// <summary>
        /// Resolved once: the first read takes Material/Path from app.ini, or the Documents
        /// "Ke\Professional" folder when that is empty, and appends "\oob\TestLets\". As a side
        /// effect it sets AppoobImageTempPath; later reads return the cached value.
        /// </summary>
        public static string AppoobImagePath
        {
            get
            {
                if (string.IsNullOrEmpty(_AppoobImagePath))
                {
                    IniReader ini = new IniReader(AppIniPath);
                    string path = ini.IniReadValue("Material", "Path");
                    if (string.IsNullOrEmpty(path))
                    {
                        path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ke\\Professional";
                    }
                    _AppoobImagePath = path + "\\oob\\TestLets\\";
                    AppoobImageTempPath = path + "\\oob\\TestLets\\Temp\\";
                }
                return _AppoobImagePath;
            }

        }
        public static string _AppoobImagePath = "";
        /// <summary>
        /// This initializer runs after the getter it calls has set AppoobImageTempPath, so its own
        /// value, the material path plus "\Temp\", is the one kept.
        /// </summary>
        public static string AppoobImageTempPath = AppoobImagePath + "\\Temp\\";
        /// <summary>
        /// Computed once at type initialization, so a later change to Material/Path does not move
        /// these folders.
        /// </summary>
        public static string AppoobImagePrewFolderPath = AppoobImagePath + "Prew\\";
        public static string AppoobImageEntityFolderPath = AppoobImagePath + "Entity\\";
        public static string AppoobImageSmallFolderPath = AppoobImagePath + "Small\\";

        /// <summary>
        /// Reads an optional "#" then hex digits as ARGB with alpha in the top byte. "#FF336699"
        /// yields A 255, R 51, G 102, B 153; a six-digit value such as "336699" leaves A at 0, a
        /// fully transparent colour.
        /// </summary>
        public static Color ToColor(string value)
        {
            value = value.Replace("#", "");
            // Eight digits above 7FFFFFFF parse to a negative int, but masking each shifted byte
            // with 255 still recovers the right components.
            int i = int.Parse(value, System.Globalization.NumberStyles.HexNumber);
            Color c = new Color();
            c.A = Convert.ToByte((i >> 24) & 255);
            c.R = Convert.ToByte((i >> 16) & 255);
            c.G = Convert.ToByte((i >> 8) & 255);
            c.B = Convert.ToByte((i & 255));
            return c;
        }
    }
}
