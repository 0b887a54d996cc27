/*
 * Runs a window for picking an image from online categories or from local folders. On load it
 * reads launch settings from AppUtil and starts downloading the online category list, which fills
 * the Jingtai, xilie and Dongtai groups. InitLocalImageTypeList builds local categories from
 * folders. Clicking a category passes its Code to the web or the local image control, and each
 * click clears the other side's selection, so only one category stays highlighted. Picking a file
 * records a GUID for it in AppUtil.AppGuidDic, writes a pipe-separated request file to a temp
 * folder, hides the main window and kills the process once that file is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using cwber;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Drabenex.Course.WPF.CourseTestLets;
using Drabenex.Course.WPF.CourseLibrary.tools;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    /// <summary>
    /// MaterialMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialMainWindow : Window
    {
        /// <summary>
        /// 当前选中的图片类型
        /// </summary>
        public MeterialTypeItem CurrentMeterialTypeItem = null;

        /// <summary>
        /// Selected local category. Only meterialLocalTypeItem_MouseLeftButtonDown sets it, and
        /// clicking an online category clears it, so after any click at most one of the two
        /// selection fields is non-null.
        /// </summary>
        public MeterialTypeItem CurrentLocalMeterialTypeItem = null;//本地图片类型项

        /// <summary>
        /// 在线与本地切换
        /// </summary>
        private bool isLocal = false;

        /// <summary>
        /// Holds AppUtil.ApImageClassCode as it was passed in, before Loaded falls back to the ini
        /// value. While it is empty, clicking an online category saves that category's code to the
        /// ini, so the next start reopens it.
        /// </summary>
        private string initCode = "";

        /// <summary>
        /// 连击间隔时间相差为400毫秒，便认为是连击
        /// </summary>
        private const int MaxClickInterval = 400;

        /// <summary>
        /// 上次连击时间
        /// </summary>
        private static DateTime? _lastClickTime = null;

        //是否初始化
        bool isinitlist = false;

        /// <summary>
        /// 是否关闭程序退出状态
        /// </summary>
        private bool IsCloseApplication = false;

        /// <summary>
        /// Attaches the group header handlers, so a click anywhere on a header grid toggles that
        /// group. The rest of the set-up happens in the Loaded handler, once the controls are
        /// loaded.
        /// </summary>
        public MaterialMainWindow()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += new MouseButtonEventHandler(MainWindow_MouseLeftButtonDown);
            this.Loaded += new RoutedEventHandler(MaterialMainWindow_Loaded);
            // Header grids and arrows share one state: whichever arrow is visible tells whether
            // the group is open, so the header handlers must keep the arrows in step with the
            // panels.
            gdlocalJingtaisucai.MouseLeftButtonDown += new MouseButtonEventHandler(gdlocalJintaisucai_MouseLeftButtonDown);
            gdDongtaisucai.MouseLeftButtonDown += new MouseButtonEventHandler(gdDongtaisucai_MouseLeftButtonDown);
            gdxiliesucai.MouseLeftButtonDown += new MouseButtonEventHandler(gdxiliesucai_MouseLeftButtonDown);
            gdJingtaisucai.MouseLeftButtonDown += new MouseButtonEventHandler(gdJingtaisucai_MouseLeftButtonDown);
        }

        #region 折叠

        #region 展开折叠

        /// <summary>
        /// Toggles the Jingtai group. A visible Up arrow means the group is expanded, so it
        /// collapses; otherwise it expands. The called handlers ignore both arguments, so they are
        /// invoked with null.
        /// </summary>
        private void gdJingtaisucai_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reads the arrow rather than the panel, because Loaded may hide a panel without
            // changing its arrows.
            if (imgJingtaiUp.Visibility == Visibility.Visible)
            {
                imgJingtaiUp_MouseLeftButtonDown(null,null);
            }
            else
            {
                imgJingtaiDown_MouseLeftButtonDown(null, null);
            }
        }

        /// <summary>
        /// Same toggle as the Jingtai header, for the xilie group.
        /// </summary>
        private void gdxiliesucai_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (imgxilieUp.Visibility == Visibility.Visible)
            {
                imgxilieUp_MouseLeftButtonDown(null, null);
            }
            else
            {
                imgxilieDown_MouseLeftButtonDown(null, null);
            }
        }

        /// <summary>
        /// Same toggle as the Jingtai header, for the Dongtai group.
        /// </summary>
        private void gdDongtaisucai_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (imgDongtaiUp.Visibility == Visibility.Visible)
            {
                imgDongtaiUp_MouseLeftButtonDown(null, null);
            }
            else
            {
                imgDongtaiDown_MouseLeftButtonDown(null, null);
            }
        }

        /// <summary>
        /// Same toggle as the Jingtai header, for the local group.
        /// </summary>
        private void gdlocalJintaisucai_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (imglocalUp.Visibility == Visibility.Visible)
            {
                imglocalUp_MouseLeftButtonDown(null, null);
            }
            else
            {
                imglocalDown_MouseLeftButtonDown(null, null);
            }
        }

        #endregion
        /// <summary>
        /// Expands the xilie group: shows its panel and swaps the arrows so Up is visible, the
        /// state the header handler reads. Hidden, unlike Collapsed, keeps the layout space
        /// reserved.
        /// </summary>
        private void imgxilieDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgxilieUp.Visibility = System.Windows.Visibility.Visible;
            imgxilieDown.Visibility = System.Windows.Visibility.Hidden;
            spxilieSucai.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Collapses the xilie group, the reverse of imgxilieDown. The panel keeps its children;
        /// only visibility changes.
        /// </summary>
        private void imgxilieUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgxilieUp.Visibility = System.Windows.Visibility.Hidden;
            imgxilieDown.Visibility = System.Windows.Visibility.Visible;
            spxilieSucai.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Expands the local group, the same pattern as imgxilieDown.
        /// </summary>
        private void imglocalDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imglocalUp.Visibility = System.Windows.Visibility.Visible;
            imglocalDown.Visibility = System.Windows.Visibility.Hidden;
            splocalJingtaiSucai.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Collapses the local group.
        /// </summary>
        private void imglocalUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imglocalUp.Visibility = System.Windows.Visibility.Hidden;
            imglocalDown.Visibility = System.Windows.Visibility.Visible;
            splocalJingtaiSucai.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Expands the Dongtai group. Loaded also calls it when no class code is known.
        /// </summary>
        private void imgDongtaiDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgDongtaiUp.Visibility = System.Windows.Visibility.Visible;
            imgDongtaiDown.Visibility = System.Windows.Visibility.Hidden;
            spDongtaiSucai.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Collapses the Dongtai group.
        /// </summary>
        private void imgDongtaiUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgDongtaiUp.Visibility = System.Windows.Visibility.Hidden;
            imgDongtaiDown.Visibility = System.Windows.Visibility.Visible;
            spDongtaiSucai.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Expands the Jingtai group. Loaded calls it when no class code is known, and
        /// InitImageTypeList calls it when the requested code lies in this group.
        /// </summary>
        private void imgJingtaiDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgJingtaiUp.Visibility = System.Windows.Visibility.Visible;
            imgJingtaiDown.Visibility = System.Windows.Visibility.Hidden;
            spJingtaiSucai.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Collapses the Jingtai group.
        /// </summary>
        private void imgJingtaiUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgJingtaiUp.Visibility = System.Windows.Visibility.Hidden;
            imgJingtaiDown.Visibility = System.Windows.Visibility.Visible;
            spJingtaiSucai.Visibility = System.Windows.Visibility.Hidden;
        }

        #endregion

        /// <summary>
        /// Lets the user pick one file and passes it on through a request file rather than a return
        /// value. The chosen path and its GUID are written to a new file in AppoobImageTempPath,
        /// the window is hidden, and HideMe waits for that file to disappear.
        /// </summary>
        private void tbChooseLocalImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = false;
            fileDialog.Filter = "所有图片(*.jpg; *.png; *.gif)|*.jpg;*.png;*.gif";
            // Chooser types "1" and "2" drop GIF from the filter. The local file lists built in
            // InitLocalImageTypeList apply the same rule.
            if (AppUtil.ApImageChooseType == "1" || AppUtil.ApImageChooseType == "2")
            {
                fileDialog.Filter = "所有图片(*.jpg; *.png)|*.jpg;*.png";
            }
            if (fileDialog.ShowDialog() == true)
            {
                // The folder is created on demand, because File.CreateText below throws if the
                // directory does not exist.
                if (!Directory.Exists(AppUtil.AppoobImageTempPath))
                {
                    Directory.CreateDirectory(AppUtil.AppoobImageTempPath);
                }
                string key = "";
                try
                {
                    FileInfo fileinfo = new FileInfo(fileDialog.FileName); 
                    // The key joins the full path and the size. For example, a 2048-byte
                    // D:\img\a.png gives "D:\img\a.png?2048". An unchanged file therefore maps to
                    // the same GUID on every pick, while a change in size creates a new entry.
                    key = fileinfo.FullName + "?" + fileinfo.Length;
                }
                catch
                {
                    // If the file information cannot be read, the bare path is used as the key.
                    key = fileDialog.FileName;
                }

                string guidvalue = "";
                // Reuses the GUID already stored for this key, or creates one and adds it.
                // AppGuidDic is loaded at the end of Loaded and saved below.
                if (!AppUtil.AppGuidDic.ContainsKey(key))
                {
                    guidvalue = Guid.NewGuid().ToString();
                    AppUtil.AppGuidDic.Add(key, guidvalue);
                }
                else {
                    guidvalue = AppUtil.AppGuidDic[key];
                }
                // The request file gets a new random name on every pick, unlike guidvalue, so a
                // pick never overwrites an earlier request file. The path is built by plain
                // concatenation, so AppoobImageTempPath must end with a separator.
                string tempPath = AppUtil.AppoobImageTempPath + Guid.NewGuid().ToString();
                using (StreamWriter tempwriter = File.CreateText(tempPath))
                {
                    // Three pipe-separated fields: the literal ChooseLocalImage, the chosen path
                    // and the GUID.
                    tempwriter.Write("ChooseLocalImage|" + fileDialog.FileName + "|" + guidvalue);
                }
                // Saved before the window hides, because HideMe may kill the process soon after.
                AppUtil.SaveGuidDic();
                Application.Current.MainWindow.Hide();
                HideMe(tempPath);
            }
        }

        /// <summary>
        /// Keeps the process alive only while the request file exists. A DispatcherTimer checks for
        /// it on each tick and kills the current process once it is gone. Kill ends the process at
        /// once, so no Closing handler or finally block runs after that.
        /// </summary>
        private void HideMe(string temppath)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (s, args) =>
            {
                if (!File.Exists(temppath))
                {
                    Process.GetCurrentProcess().Kill();
                }
            };
            // TimeSpan(300) is 300 ticks, which is 30 microseconds, so the check runs as often as
            // the dispatcher can schedule the timer.
            timer.Interval = new TimeSpan(300);
            timer.Start();
        }

        /// <summary>
        /// 加载完毕时，初始化信息，如：当前登录用户、选中默认类型等
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaterialMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The settings apply to Application.Current.MainWindow; ShowInTaskbar is set on this
            // instance.
            Application.Current.MainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ShowInTaskbar = false;
            // Toggles the window state once during load. From a normal start this maximizes the
            // window and sets AppWidth and AppHeight before either image control is filled.
            Max_MouseLeftButtonDown(null, null);
            // Publishes this window and both controls in AppUtil before any list loads.
            // InitWebListData and the search calls reach the web control only through
            // AppUtil.MeterialImageWebControl.
            AppUtil.MaterialMainWindow = this;
            AppUtil.MeterialImageWebControl = this.imageWebControl;
            AppUtil.MeterialImageLocalControl = this.imageLocalControl;
            // IsConnectWeb is compared with the string "true". Any other value, including null,
            // takes the offline branch, which shows only local categories.
            if (AppUtil.IsConnectWeb == "true")
            {
                // Captured before the fallback below, so initCode stays empty when no class code
                // was passed in.
                initCode = AppUtil.ApImageClassCode;
                // With no code given, the last category saved for this chooser type is used:
                // DTCode for "2", JTCode for "1", WZCode otherwise. These are the keys that
                // meterialTypeItem_MouseLeftButtonDown writes.
                if (string.IsNullOrEmpty(AppUtil.ApImageClassCode))
                {
                    IniReader inirdr = new IniReader(AppUtil.TmpIniPath);
                    if (AppUtil.ApImageChooseType == "2")
                    {
                        AppUtil.ApImageClassCode = inirdr.IniReadValue("MaterialCode", "DTCode");
                    }
                    else if (AppUtil.ApImageChooseType == "1")
                    {
                        AppUtil.ApImageClassCode = inirdr.IniReadValue("MaterialCode", "JTCode");
                    }
                    else 
                    {
                        AppUtil.ApImageClassCode = inirdr.IniReadValue("MaterialCode", "WZCode");
                    }
                }
                // A preset tip is shown in the search box and ApImageTipSearch is the first search
                // term. Otherwise the first page is loaded with no filter.
                if (!string.IsNullOrEmpty(AppUtil.ApImageTip))
                {
                    AppUtil.MeterialImageWebControl.SetSearchText(AppUtil.ApImageTip, AppUtil.ApImageTipSearch);
                    // InitImageTypeList only starts the download. Page "0" with 60 items is
                    // requested right away, and the matching category is highlighted later, when
                    // the list arrives.
                    InitImageTypeList();
                    InitWebListData("0", "60", AppUtil.ApImageClassCode, AppUtil.ApImageTipSearch);
                }
                else
                {
                    InitImageTypeList();
                    InitWebListData("0", "60", AppUtil.ApImageClassCode, "");
                }
                // Chooser "1" hides the Dongtai group and builds local categories. With no class
                // code it opens the Jingtai group so one group is expanded.
                if (AppUtil.ApImageChooseType == "1")
                {
                    if (string.IsNullOrEmpty(AppUtil.ApImageClassCode))
                    {
                        imgJingtaiDown_MouseLeftButtonDown(null, null);
                    }
                    gdDongtaisucai.Visibility = System.Windows.Visibility.Hidden;
                    spDongtaiSucai.Visibility = System.Windows.Visibility.Hidden;
                    InitLocalImageTypeList();
                }
                else if (AppUtil.ApImageChooseType == "2")
                {
                    if (string.IsNullOrEmpty(AppUtil.ApImageClassCode))
                    {
                        imgDongtaiDown_MouseLeftButtonDown(null, null);
                    }
                    // Chooser "2" shows only the Dongtai group. The Jingtai, xilie and local
                    // entries and the choose button are hidden, the local row is set to zero
                    // height, and no local categories are built.
                    gdJingtaisucai.Visibility = System.Windows.Visibility.Hidden;
                    spJingtaiSucai.Visibility = System.Windows.Visibility.Hidden;
                    gdxiliesucai.Visibility = System.Windows.Visibility.Hidden;
                    spxilieSucai.Visibility = System.Windows.Visibility.Hidden;
                    gdlocalJingtaisucai.Visibility = System.Windows.Visibility.Hidden;
                    splocalJingtaiSucai.Visibility = System.Windows.Visibility.Hidden;
                    tbChooseLocalImage.Visibility = System.Windows.Visibility.Hidden;
                    localrow.Height = new GridLength(0);
                }
                else
                {
                    // Any other chooser type keeps all groups and opens Jingtai when no code is
                    // known.
                    if (string.IsNullOrEmpty(AppUtil.ApImageClassCode))
                    {
                        imgJingtaiDown_MouseLeftButtonDown(null, null);
                    }
                    InitLocalImageTypeList();
                }
            }
            else
            {
                // Offline: only the local list is built and shown.
                InitLocalImageTypeList();
                gdJingtaisucai.Visibility = System.Windows.Visibility.Hidden;
                spJingtaiSucai.Visibility = System.Windows.Visibility.Hidden;
                gdDongtaisucai.Visibility = System.Windows.Visibility.Hidden;
                spDongtaiSucai.Visibility = System.Windows.Visibility.Hidden;
                splocalJingtaiSucai.Visibility = System.Windows.Visibility.Visible;
                // Called with a null sender. CurrentLocalMeterialTypeItem is still null, so it
                // equals item, and the handler returns right after switching to the local control
                // without selecting any category.
                meterialLocalTypeItem_MouseLeftButtonDown(null, null);
            }
            // Loaded last. The file pick handlers use AppGuidDic only on user clicks, which come
            // after this handler has finished.
            AppUtil.LoadGuidDic();
        }

        /// <summary>
        /// 外部设置选中图片类型
        /// </summary>
        public void SetEmptyMeterialTypeItem()
        {
            // Does nothing when no online category is selected. Otherwise it resets the item's
            // look and flag and drops the reference.
            if (CurrentMeterialTypeItem != null)
            {
                CurrentMeterialTypeItem.SetUnselected();
                CurrentMeterialTypeItem.IsSelected = false;
                CurrentMeterialTypeItem = null;
            }
        }

        #region 图片类型切换

        /// <summary>
        /// 获取选中图片类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void meterialTypeItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears any local selection and resets the search-by-picture state, so the web
            // control starts from the category alone.
            SetEmptyMeterialLocalTypeItem();
            isLocal = false;
            CurrentLocalMeterialTypeItem = null;
            imageLocalControl.Visibility = Visibility.Hidden;
            imageWebControl.Visibility = Visibility.Visible;
            AppUtil.MeterialImageWebControl.IsSearchByPic = false;
            AppUtil.MeterialImageWebControl.PicId = "";
            
            MeterialTypeItem item = sender as MeterialTypeItem;
            // A repeat click on the selected item returns only when no search is active. With a
            // search tip or text it continues, so the click clears the search and reloads the
            // category.
            if (CurrentMeterialTypeItem == item && string.IsNullOrEmpty(AppUtil.MeterialImageWebControl.SearchTip) && string.IsNullOrEmpty(AppUtil.MeterialImageWebControl.SearchText))
            {
                return;
            }
            // Unselecting first means a repeat click finds item.IsSelected false and reselects the
            // item. For example, clicking the selected item while text is in the search box
            // reloads page "0" with no filter.
            if (CurrentMeterialTypeItem != null)
            {
                CurrentMeterialTypeItem.SetUnselected();
                CurrentMeterialTypeItem.IsSelected = false;
            }
            if (item.IsSelected == false)
            {
                item.SetSelected();
                item.IsSelected = true;
                CurrentMeterialTypeItem = item;
                // isinitlist is true only while InitImageTypeList restores the category that was
                // passed in. Loaded has already requested that list, so the reload and the ini
                // write are both skipped.
                if (!isinitlist)
                {
                    AppUtil.MeterialImageWebControl.SetEmptySearchText();
                    AppUtil.MeterialImageWebControl.SearchTip = "";
                    InitWebListData("0", "60", CurrentMeterialTypeItem.MeterialImageTypeInfo.Code, "");
                    // The choice is saved only when the window was opened without a class code,
                    // under the key for the current chooser type.
                    if (string.IsNullOrEmpty(initCode))
                    {
                        IniReader inirdr = new IniReader(AppUtil.TmpIniPath);
                        if (AppUtil.ApImageChooseType == "2")
                        {
                            inirdr.IniWriteValue("MaterialCode", "DTCode", CurrentMeterialTypeItem.MeterialImageTypeInfo.Code);
                        }
                        else if (AppUtil.ApImageChooseType == "1")
                        {
                            inirdr.IniWriteValue("MaterialCode", "JTCode", CurrentMeterialTypeItem.MeterialImageTypeInfo.Code);
                        }
                        else 
                        {
                            inirdr.IniWriteValue("MaterialCode", "WZCode", CurrentMeterialTypeItem.MeterialImageTypeInfo.Code);                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 鼠标离开样式改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void meterialTypeItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // The sender is cast with as. These handlers are attached only to MeterialTypeItem
            // controls, so the cast yields the item.
            MeterialTypeItem item = sender as MeterialTypeItem;
            item.SetMouseLeave();
        }

        /// <summary>
        /// 鼠标经过样式改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void meterialTypeItem_MouseEnter(object sender, MouseEventArgs e)
        {
            MeterialTypeItem item = sender as MeterialTypeItem;
            item.SetMouseEnter();
        }

        #endregion

        /// <summary>
        /// Any left click on the window first tells the web control that its search box lost focus,
        /// then starts a drag. DragMove throws unless the left button is down, hence the check.
        /// </summary>
        private void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppUtil.MeterialImageWebControl.SettxtSearch_LostFocus();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Passes the values through with an empty fifth argument. Paging values are strings, "0"
        /// and "60" by default.
        /// </summary>
        private void InitWebListData(string pageNumber = "0", string pageSize = "60", string classType = "", string searchText = "")
        {
            AppUtil.MeterialImageWebControl.InitWebListData(pageNumber, pageSize, classType, searchText, "");
        }

        /// <summary>
        /// 图片查看窗体关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ends the process at once, as Close_MouseLeftButtonDown does.
            Process.GetCurrentProcess().Kill();
        }

        #region 本地图库

        /// <summary>
        /// 加载本地类型
        /// </summary>
        private void InitLocalImageTypeList()
        {
            // Builds local categories from three sources in order: folders named in Resource.ini
            // beside ApImageLocalPath, subfolders of the ini-configured library, and
            // CommonSucaiPath. A choose-file entry is added last. Each category's files are
            // appended to AppUtil.LocalFiles, which this method never clears.
            string[] imgExt = { "png", "jpg", "gif" };
            if (!string.IsNullOrEmpty(AppUtil.ApImageLocalPath))
            {
                // Resource.ini is looked for in the folder of ApImageLocalPath, and its section is
                // that file's name. For example, D:\course\lesson.dat reads section lesson.dat of
                // D:\course\Resource.ini.
                FileInfo fileinfo = new FileInfo(AppUtil.ApImageLocalPath);
                string resourceini = fileinfo.DirectoryName + "\\Resource.ini";
                IniReader resourceinirdr = new IniReader(resourceini);
                // ResourcePath is appended to the folder name with no separator added, so it must
                // start with one: "D:\course" plus "\res" gives "D:\course\res". The value is read
                // before the file check, and it is used only if the file exists.
                string resourcepath = resourceinirdr.IniReadValue(fileinfo.Name, "ResourcePath");
                if (File.Exists(resourceini))
                {
                    if (Directory.Exists(fileinfo.DirectoryName + resourcepath))
                    {
                        try
                        {
                            // Each subfolder becomes a category whose Code and Path are the full
                            // folder path. The local control is loaded by that path. A folder
                            // whose files cannot be read skips only itself.
                            List<string> localtypeList = Directory.EnumerateDirectories(fileinfo.DirectoryName + resourcepath).ToList<string>();
                            // Set only when the resource folder exists. AppImageLocalDesc comes
                            // from the Des key of the same section.
                            AppUtil.ApImageLocalResourceBasePath = fileinfo.DirectoryName + resourcepath;
                            AppUtil.AppImageLocalDesc = resourceinirdr.IniReadValue(fileinfo.Name, "Des");
                            foreach (string item in localtypeList)
                            {
                                DirectoryInfo directoryinfo = new DirectoryInfo(item);
                                MeterialTypeItem meterialTypeItem = new MeterialTypeItem();
                                meterialTypeItem.MouseEnter += new MouseEventHandler(meterialLocalTypeItem_MouseEnter);
                                meterialTypeItem.MouseLeave += new MouseEventHandler(meterialLocalTypeItem_MouseLeave);
                                meterialTypeItem.MouseLeftButtonDown += new MouseButtonEventHandler(meterialLocalTypeItem_MouseLeftButtonDown);
                                MeterialImageTypeInfo meterialImageTypeInfo = new MeterialImageTypeInfo();
                                meterialImageTypeInfo.Name = directoryinfo.Name;
                                // Code and Path both hold the full folder path.
                                // meterialLocalTypeItem_MouseLeftButtonDown passes Code to the
                                // local control as the folder to list.
                                meterialImageTypeInfo.Code = directoryinfo.FullName;
                                meterialImageTypeInfo.Path = directoryinfo.FullName;
                                meterialTypeItem.MeterialImageTypeInfo = meterialImageTypeInfo;
                                meterialTypeItem.InitValue();
                                splocalJingtaiSucai.Children.Add(meterialTypeItem);
                                try
                                {
                                    List<string> filelist = Directory.EnumerateFiles(item).ToList<string>();
                                    // Chooser "1" and "2" drop GIF files, matching the file dialog
                                    // filter.
                                    if (AppUtil.ApImageChooseType == "1" || AppUtil.ApImageChooseType == "2")
                                    {
                                        filelist.RemoveAll(k => k.ToLower().EndsWith("gif"));
                                    }
                                    AppUtil.LocalFiles.AddRange(filelist);
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                }
            }
            // The user's own library folder comes from the LocalMaterial section of the temp ini.
            // A missing folder is created, so a configured path lists at least an empty folder.
            IniReader inirdr = new IniReader(AppUtil.TmpIniPath);
            string applocalpath = inirdr.IniReadValue("LocalMaterial", "Path");
            //添加本地图库
            if (!string.IsNullOrEmpty(applocalpath))
            {
                if (!Directory.Exists(applocalpath))
                {
                    Directory.CreateDirectory(applocalpath);
                }
                // Published for the rest of the app, and only when a path is configured.
                AppUtil.ApplocalImagePath = applocalpath;
                List<string> localtypeList = Directory.EnumerateDirectories(applocalpath).ToList<string>();
                foreach (string item in localtypeList)
                {
                    // Here each folder has its own try, so one unreadable folder skips only
                    // itself, as in the resource group above.
                    try
                    {
                        DirectoryInfo directoryinfo = new DirectoryInfo(item);
                        MeterialTypeItem meterialTypeItem = new MeterialTypeItem();
                        meterialTypeItem.MouseEnter += new MouseEventHandler(meterialLocalTypeItem_MouseEnter);
                        meterialTypeItem.MouseLeave += new MouseEventHandler(meterialLocalTypeItem_MouseLeave);
                        meterialTypeItem.MouseLeftButtonDown += new MouseButtonEventHandler(meterialLocalTypeItem_MouseLeftButtonDown);
                        MeterialImageTypeInfo meterialImageTypeInfo = new MeterialImageTypeInfo();
                        meterialImageTypeInfo.Name = directoryinfo.Name;
                        meterialImageTypeInfo.Code = directoryinfo.FullName;
                        meterialImageTypeInfo.Path = directoryinfo.FullName;
                        meterialTypeItem.MeterialImageTypeInfo = meterialImageTypeInfo;
                        meterialTypeItem.InitValue();
                        splocalJingtaiSucai.Children.Add(meterialTypeItem);
                        List<string> filelist = Directory.EnumerateFiles(item).ToList<string>();
                        if (AppUtil.ApImageChooseType == "1" || AppUtil.ApImageChooseType == "2")
                        {
                            filelist.RemoveAll(k => k.ToLower().EndsWith("gif"));
                        }
                        AppUtil.LocalFiles.AddRange(filelist);
                    }
                    catch { }
                }
            }
            // Checked for existence, so an unset or removed common folder adds no entry.
            if (!string.IsNullOrEmpty(AppUtil.CommonSucaiPath) && Directory.Exists(AppUtil.CommonSucaiPath))
            {
                DirectoryInfo directoryinfo = new DirectoryInfo(AppUtil.CommonSucaiPath);
                MeterialTypeItem meterialTypeItem = new MeterialTypeItem();
                meterialTypeItem.MouseEnter += new MouseEventHandler(meterialLocalTypeItem_MouseEnter);
                meterialTypeItem.MouseLeave += new MouseEventHandler(meterialLocalTypeItem_MouseLeave);
                meterialTypeItem.MouseLeftButtonDown += new MouseButtonEventHandler(meterialLocalTypeItem_MouseLeftButtonDown);
                MeterialImageTypeInfo meterialImageTypeInfo = new MeterialImageTypeInfo();
                // The common folder becomes a single category under this fixed name, not one
                // category per subfolder. Only its top-level files are listed.
                meterialImageTypeInfo.Name = "常用";
                meterialImageTypeInfo.Code = directoryinfo.FullName;
                meterialImageTypeInfo.Path = directoryinfo.FullName;
                meterialTypeItem.MeterialImageTypeInfo = meterialImageTypeInfo;
                meterialTypeItem.InitValue();
                splocalJingtaiSucai.Children.Add(meterialTypeItem);
                // Unlike the two loops above, this enumeration has no try, so an error here
                // propagates out of InitLocalImageTypeList.
                var filelist = Directory.EnumerateFiles(AppUtil.CommonSucaiPath).ToList<string>();
                if (AppUtil.ApImageChooseType == "1" || AppUtil.ApImageChooseType == "2")
                {
                    filelist.RemoveAll(k => k.ToLower().EndsWith("gif"));
                }
                AppUtil.LocalFiles.AddRange(filelist);
            }
            // Keeps only names ending in png, jpg or gif, compared in lower case. It runs over the
            // whole shared list, including entries added before this call.
            AppUtil.LocalFiles.RemoveAll(k => !k.ToLower().EndsWith(imgExt[0]) && !k.ToLower().EndsWith(imgExt[1]) && !k.ToLower().EndsWith(imgExt[2]));
            // The last entry opens a file dialog instead of listing a folder, so it gets its own
            // click handler and no Path.
            MeterialTypeItem meterialTypeItemChooseLocal = new MeterialTypeItem();
            meterialTypeItemChooseLocal.MouseEnter += new MouseEventHandler(meterialLocalTypeItem_MouseEnter);
            meterialTypeItemChooseLocal.MouseLeave += new MouseEventHandler(meterialLocalTypeItem_MouseLeave);
            meterialTypeItemChooseLocal.MouseLeftButtonDown += new MouseButtonEventHandler(meterialTypeItemChooseLocal_MouseLeftButtonDown);
            MeterialImageTypeInfo meterialImageTypeInfoChooseLocal = new MeterialImageTypeInfo();
            meterialImageTypeInfoChooseLocal.Name = "选择本地图片";
            meterialImageTypeInfoChooseLocal.Code = "选择本地图片";
            meterialTypeItemChooseLocal.MeterialImageTypeInfo = meterialImageTypeInfoChooseLocal;
            meterialTypeItemChooseLocal.InitValue();
            splocalJingtaiSucai.Children.Add(meterialTypeItemChooseLocal);
        }

        /// <summary>
        /// Same steps as tbChooseLocalImage_MouseLeftButtonDown, reached from the choose entry in
        /// the local list. It does not change which category is selected.
        /// </summary>
        private void meterialTypeItemChooseLocal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = false;
            fileDialog.Filter = "所有图片(*.jpg; *.png; *.gif)|*.jpg;*.png;*.gif";
            if (AppUtil.ApImageChooseType == "1" || AppUtil.ApImageChooseType == "2")
            {
                fileDialog.Filter = "所有图片(*.jpg; *.png)|*.jpg;*.png";
            }
            if (fileDialog.ShowDialog() == true)
            {
                if (!Directory.Exists(AppUtil.AppoobImageTempPath))
                {
                    Directory.CreateDirectory(AppUtil.AppoobImageTempPath);
                }
                string key = "";
                try
                {
                    FileInfo fileinfo = new FileInfo(fileDialog.FileName);
                    key = fileinfo.FullName + "?" + fileinfo.Length;
                }
                catch
                {
                    key = fileDialog.FileName;
                }

                string guidvalue = "";
                if (!AppUtil.AppGuidDic.ContainsKey(key))
                {
                    guidvalue = Guid.NewGuid().ToString();
                    AppUtil.AppGuidDic.Add(key, guidvalue);
                }
                else
                {
                    guidvalue = AppUtil.AppGuidDic[key];
                }
                string tempPath = AppUtil.AppoobImageTempPath + Guid.NewGuid().ToString();
                using (StreamWriter tempwriter = File.CreateText(tempPath))
                {
                    tempwriter.Write("ChooseLocalImage|" + fileDialog.FileName + "|" + guidvalue);
                }
                AppUtil.SaveGuidDic();
                Application.Current.MainWindow.Hide();
                HideMe(tempPath);
            }
        }
        /// <summary>
        /// Clears the online selection and switches to the local control before the same-item
        /// check. A repeat click therefore still changes modes, and only a new item reloads the
        /// list.
        /// </summary>
        private void meterialLocalTypeItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetEmptyMeterialTypeItem();
            isLocal = true;
            CurrentMeterialTypeItem = null;
            imageLocalControl.Visibility = Visibility.Visible;
            imageWebControl.Visibility = Visibility.Hidden;
            MeterialTypeItem item = sender as MeterialTypeItem;
            if (CurrentLocalMeterialTypeItem == item)
            {
                return;
            }
            if (CurrentLocalMeterialTypeItem != null)
            {
                CurrentLocalMeterialTypeItem.SetUnselected();
                CurrentLocalMeterialTypeItem.IsSelected = false;
            }
            if (item.IsSelected == false)
            {
                item.SetSelected();
                item.IsSelected = true;
                CurrentLocalMeterialTypeItem = item;
                AppUtil.MeterialImageLocalControl.SetEmptySearchText();
                // Loads page "0" with 60 items from the folder path in Code, after emptying the
                // search box so the old filter no longer applies.
                AppUtil.MeterialImageLocalControl.InitLocalListData("0", "60", CurrentLocalMeterialTypeItem.MeterialImageTypeInfo.Code, "");
            }
        }

        /// <summary>
        /// 外部设置选中图片类型
        /// </summary>
        public void SetEmptyMeterialLocalTypeItem()
        {
            // Does nothing when no local category is selected; otherwise resets it and drops the
            // reference.
            if (CurrentLocalMeterialTypeItem != null)
            {
                CurrentLocalMeterialTypeItem.SetUnselected();
                CurrentLocalMeterialTypeItem.IsSelected = false;
                CurrentLocalMeterialTypeItem = null;
            }
        }

        private void meterialLocalTypeItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // Same cast-and-forward as the online hover handlers.
            MeterialTypeItem item = sender as MeterialTypeItem;
            item.SetMouseLeave();
        }

        private void meterialLocalTypeItem_MouseEnter(object sender, MouseEventArgs e)
        {
            MeterialTypeItem item = sender as MeterialTypeItem;
            item.SetMouseEnter();
        }

        #endregion

        #region 关闭、最大化、最小化

        /// <summary>
        /// 获取图片素材组
        /// </summary>
        public void InitImageTypeList()
        {
            // Downloads the online categories over HTTP from AppRemoteServe and fills the three
            // groups. The request is asynchronous; WebClient raises the completion event through
            // the synchronization context captured at OpenReadAsync, here the UI thread, so the
            // handler adds controls directly. A network error, a non-200 status and any parsing
            // exception all show the same message.
            string url = "http://" + AppUtil.AppRemoteServe + "/typeAndOrg/infoList?type=typeMate";
            WebClient downloader = AppUtil.CreateWebClient();
            downloader.OpenReadCompleted += (s, args) =>
            {
                if (args.Error == null)
                {
                    JObject entity = null;
                    try
                    {
                        using (StreamReader sr = new StreamReader(args.Result))
                        {
                            string receiveStream = sr.ReadToEnd();
                            entity = (JObject)JsonConvert.DeserializeObject(receiveStream);
                        }
                        // status is compared as text, so a JSON number 200 and the string "200"
                        // both match.
                        if (entity["status"].ToString() == "200")
                        {
                            // The shared type list is emptied only on a successful reply, then
                            // refilled with every recognized item.
                            AppUtil.MeterialImageTypeInfoList.Clear();
                            List<JToken> resultlist = entity["data"]["result"].ToList<JToken>();
                            foreach (JToken item in resultlist)
                            {
                                MeterialTypeItem meterialTypeItem = null;
                                MeterialImageTypeInfo meterialImageTypeInfo = null;
                                // module picks the group: "1" goes to Jingtai, "9" to xilie and
                                // "2" to Dongtai.
                                switch (item["module"].ToString())
                                {
                                    case "1":
                                        meterialTypeItem = new MeterialTypeItem();
                                        meterialTypeItem.MouseEnter += new MouseEventHandler(meterialTypeItem_MouseEnter);
                                        meterialTypeItem.MouseLeave += new MouseEventHandler(meterialTypeItem_MouseLeave);
                                        meterialTypeItem.MouseLeftButtonDown += new MouseButtonEventHandler(meterialTypeItem_MouseLeftButtonDown);
                                        meterialImageTypeInfo = ConvertToMeterialImageTypeInfo(item);
                                        meterialTypeItem.MeterialImageTypeInfo = meterialImageTypeInfo;
                                        meterialTypeItem.InitValue();
                                        spJingtaiSucai.Children.Add(meterialTypeItem);
                                        // When the item's code equals the requested class code,
                                        // its group is expanded and the item is selected with
                                        // isinitlist set. That highlights it without a second list
                                        // request or an ini write, and the flag is reset right
                                        // after.
                                        if (!string.IsNullOrEmpty(AppUtil.ApImageClassCode))
                                        {
                                            if (AppUtil.ApImageClassCode == meterialImageTypeInfo.Code)
                                            {
                                                imgJingtaiDown_MouseLeftButtonDown(null, null);
                                                isinitlist = true;
                                                meterialTypeItem_MouseLeftButtonDown(meterialTypeItem, null);
                                                isinitlist = false;
                                            }
                                        }
                                        AppUtil.MeterialImageTypeInfoList.Add(meterialImageTypeInfo);
                                        break;
                                    case "9":
                                        meterialTypeItem = new MeterialTypeItem();
                                        meterialTypeItem.MouseEnter += new MouseEventHandler(meterialTypeItem_MouseEnter);
                                        meterialTypeItem.MouseLeave += new MouseEventHandler(meterialTypeItem_MouseLeave);
                                        meterialTypeItem.MouseLeftButtonDown += new MouseButtonEventHandler(meterialTypeItem_MouseLeftButtonDown);
                                        meterialImageTypeInfo = ConvertToMeterialImageTypeInfo(item);
                                        meterialTypeItem.MeterialImageTypeInfo = meterialImageTypeInfo;
                                        meterialTypeItem.InitValue();
                                        spxilieSucai.Children.Add(meterialTypeItem);
                                        if (!string.IsNullOrEmpty(AppUtil.ApImageClassCode))
                                        {
                                            if (AppUtil.ApImageClassCode == meterialImageTypeInfo.Code)
                                            {
                                                imgxilieDown_MouseLeftButtonDown(null, null);
                                                isinitlist = true;
                                                meterialTypeItem_MouseLeftButtonDown(meterialTypeItem, null);
                                                isinitlist = false;
                                            }
                                        }
                                        AppUtil.MeterialImageTypeInfoList.Add(meterialImageTypeInfo);
                                        break;
                                    case "2":
                                        meterialTypeItem = new MeterialTypeItem();
                                        meterialTypeItem.MouseEnter += new MouseEventHandler(meterialTypeItem_MouseEnter);
                                        meterialTypeItem.MouseLeave += new MouseEventHandler(meterialTypeItem_MouseLeave);
                                        meterialTypeItem.MouseLeftButtonDown += new MouseButtonEventHandler(meterialTypeItem_MouseLeftButtonDown);
                                        meterialImageTypeInfo = ConvertToMeterialImageTypeInfo(item);
                                        meterialTypeItem.MeterialImageTypeInfo = meterialImageTypeInfo;
                                        meterialTypeItem.InitValue();
                                        spDongtaiSucai.Children.Add(meterialTypeItem);
                                        if (!string.IsNullOrEmpty(AppUtil.ApImageClassCode))
                                        {
                                            if (AppUtil.ApImageClassCode == meterialImageTypeInfo.Code)
                                            {
                                                imgDongtaiDown_MouseLeftButtonDown(null, null);
                                                isinitlist = true;
                                                meterialTypeItem_MouseLeftButtonDown(meterialTypeItem, null);
                                                isinitlist = false;
                                            }
                                        }
                                        AppUtil.MeterialImageTypeInfoList.Add(meterialImageTypeInfo);
                                        break;
                                    default:
                                        meterialTypeItem = null;
                                        // Other module values get no control and are not added to
                                        // MeterialImageTypeInfoList; continue moves to the next
                                        // result.
                                        continue;
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                        }

                    }
                    catch (Exception)
                    {
                        // Also reached when a field is missing, since
                        // ConvertToMeterialImageTypeInfo then calls ToString on null. Items added
                        // before the failure stay in their panels.
                        MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                    }
                }
                else
                {
                    MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                }
            };
            // Returns immediately; the panels fill when the completion handler runs.
            downloader.OpenReadAsync(new Uri(url));
        }

        /// <summary>
        /// Copies id, name, module and code as strings. A missing key makes the indexer return null
        /// and ToString throw, which the caller catches.
        /// </summary>
        private MeterialImageTypeInfo ConvertToMeterialImageTypeInfo(JToken item)
        {
            MeterialImageTypeInfo itm = new MeterialImageTypeInfo();
            itm.Id = item["id"].ToString();
            itm.Name = item["name"].ToString();
            itm.Module = item["module"].ToString();
            itm.Code = item["code"].ToString();
            return itm;
        }

        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Mini_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Acts on Application.Current.MainWindow, as the other window-state handlers do.
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Max_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When maximized, restores to a fixed 1000×727 centred on the primary screen;
            // otherwise maximizes. bdMax and bdMaxfanhui swap so only one is visible, matching the
            // action the next click performs.
            if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                try
                {
                    // The offsets are taken from the screen, which the maximized window fills
                    // (Width and Height keep the restore size). On a 1920×1080 screen this gives
                    // left (1920-1000)/2 = 460 and top (1080-727)/2 = 176.5, which centres the
                    // restored window.
                    double leftwidth = (SystemParameters.PrimaryScreenWidth - 1000) / 2;
                    double topwidth = (SystemParameters.PrimaryScreenHeight - 727) / 2;
                    Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
                    Application.Current.MainWindow.Width = 1000;
                    Application.Current.MainWindow.Height = 727;
                    Application.Current.MainWindow.Left = leftwidth;
                    Application.Current.MainWindow.Top = topwidth;
                }
                catch (Exception)
                { }
                // Runs even if the restore above threw, so the buttons can disagree with the
                // window state only in that case.
                bdMaxfanhui.Visibility = Visibility.Hidden;
                bdMax.Visibility = Visibility.Visible;
                
            }
            else
            {
                Application.Current.MainWindow.WindowState = WindowState.Maximized;
                bdMaxfanhui.Visibility = Visibility.Visible;
                bdMax.Visibility = Visibility.Hidden;
               
            }
            // AppWidth and AppHeight take the primary screen size when maximized, for example
            // 1920×1080, and 1000×727 when restored. Both controls then recompute their layout
            // through SetWpWidth.
            bool maximized = Application.Current.MainWindow.WindowState == WindowState.Maximized;
            AppUtil.AppWidth = maximized ? SystemParameters.PrimaryScreenWidth : Application.Current.MainWindow.Width;
            AppUtil.AppHeight = maximized ? SystemParameters.PrimaryScreenHeight : Application.Current.MainWindow.Height;
            imageWebControl.SetWpWidth();
            imageLocalControl.SetWpWidth();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Kill ends the process without closing windows or running Closing handlers.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// 工具条双击最大化
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void OnMouseButtonDoubleClickTitleGrid(object o, MouseButtonEventArgs e)
        {
            // Same toggle as the maximize button.
            Max_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// 工具条双击最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Detects a double click by hand. The first click stores the time, and a second click
            // within 400 ms toggles maximize and resets the stored time to null. For example,
            // clicks at 0 and 350 ms toggle, and a third click at 500 ms starts a new pair.
            // _lastClickTime is static, so all instances share it.
            if (_lastClickTime.HasValue && DateTime.Now.Subtract(_lastClickTime.Value).TotalMilliseconds <= MaxClickInterval)
            {
                Max_MouseLeftButtonDown(null, null);
                _lastClickTime = null;
            }
            else
            {
                _lastClickTime = DateTime.Now;
            }
        }

        #endregion

    }
}
