/*
 * Borderless, always-on-top window that lists picture categories fetched from the server and
 * drives the shared web control showing their items. On load it maximizes, registers itself and
 * imageWebControl in AppUtil, then requests the category list and the first page of items.
 * Clicking a category tile selects it and reloads the list filtered by that category's code.
 * Choosing a local template writes a marker file to the course temp folder, hides the main window
 * and ends the process once that file disappears. The title area handles dragging, minimize,
 * maximize or restore (also on double click) and close, which kills the process.
 */
using Com.Gensee.Toollibs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Drabenex.Course.WPF.CourseLibrary.tools;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Drabenex.Course.WPF.CourseTestLets;
using Drabenex.Course.WPF.MaterialLibrary;

namespace Drabenex.Course.WPF.CourseLibrary
{
    public partial class MaterialMainWindow : Window
    {
        /// <summary>
        /// The selected category tile, or null when none is selected; the click handler and
        /// SetEmptyMeterialTypeItem keep its IsSelected flag and its look in step.
        /// </summary>
        public MeterialTypeItem CurrentMeterialTypeItem;
        private bool IsCloseApplication = false;
        public MaterialMainWindow()
        {
            InitializeComponent();
            // The drag handler dereferences AppUtil.MeterialCourseWebControl, which is only
            // assigned in the Loaded handler registered next.
            this.MouseLeftButtonDown += new MouseButtonEventHandler(MainWindow_MouseLeftButtonDown);
            this.Loaded += MaterialMainWindow_Loaded;

            this.tbChooseLocalImage.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.tbChooseLocalImage_MouseLeftButtonDown);
            this.checkShowOnload.Checked += new System.Windows.RoutedEventHandler(this.checkShowOnload_Checked);
            this.checkShowOnload.Unchecked += new System.Windows.RoutedEventHandler(this.checkShowOnload_Unchecked);
        }

        /// <summary>
        /// 是否显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkShowOnload_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unchecking stores ShowOnLoad=true and checking stores false, so the check mark is
            // the opposite of the stored flag.
            IniReader ir = new IniReader(AppUtil.AppXKIniPath);
            ir.IniWriteValue("CourseLibrary", "ShowOnLoad", "true");
        }

        private void checkShowOnload_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            IniReader ir = new IniReader(AppUtil.AppXKIniPath);
            ir.IniWriteValue("CourseLibrary", "ShowOnLoad", "false");
        }

        /// <summary>
        /// Lets the user pick one .ostp template and hands it off through a marker file instead of
        /// opening it in this window.
        /// </summary>
        private void tbChooseLocalImage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Multiselect = false;
            fileDialog.Filter = "模板(*.ostp)|*.ostp";
            if (fileDialog.ShowDialog() == true)
            {

                // File.CreateText fails when the folder is missing, so the temp folder is created
                // first.
                if (!Directory.Exists(AppUtil.AppoobCourseTempPath))
                {
                    Directory.CreateDirectory(AppUtil.AppoobCourseTempPath);
                }

                // A fresh GUID gives each request its own marker file, which holds "LocalCourse|"
                // followed by the chosen file's full path.
                string path = AppUtil.AppoobCourseTempPath + Guid.NewGuid().ToString();
                using (StreamWriter sw = System.IO.File.CreateText(path))
                {
                    sw.Write("LocalCourse|" + fileDialog.FileName);
                }
                // The main window is hidden rather than closed, so the process stays alive for the
                // timer started by HideMe.
                System.Windows.Application.Current.MainWindow.Hide();
                HideMe(path);
            }
        }

        private void HideMe(string temppath)
        {
            // The DispatcherTimer ticks on the UI thread, and each tick checks whether the marker
            // file still exists; the timer is never stopped, because the process ends as soon as
            // the file is gone.
            var watchTimer = new System.Windows.Threading.DispatcherTimer();
            watchTimer.Tick += new EventHandler(delegate(object s, EventArgs args)
            {
                if (!File.Exists(temppath))
                {
                    // Kill ends the process at once, without closing events, shutdown handlers or
                    // finally blocks.
                    System.Diagnostics.Process.GetCurrentProcess().Kill();//程序结束，清理内存
                }
            });
            // This TimeSpan constructor takes ticks, so the interval is 300 ticks, which is 0.03
            // ms.
            watchTimer.Interval = new TimeSpan(300);
            watchTimer.Start();
        }

        private void MaterialMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // These settings act on Application.Current.MainWindow, while ShowInTaskbar applies to
            // this window itself.
            System.Windows.Application.Current.MainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            System.Windows.Application.Current.MainWindow.Topmost = true;
            this.ShowInTaskbar = false;
            // Toggles the window state, which maximizes a window that opens in the normal state
            // and also records AppWidth and AppHeight for the web control.
            Max_MouseLeftButtonDown(null, null);
            AppUtil.MaterialMainWindow = this;
            // Both assignments must come before InitImageTypeList and InitWebListData, because the
            // list loading and the mouse handlers reach the control through AppUtil.
            AppUtil.MeterialCourseWebControl = imageWebControl;
            this.InitImageTypeList();
            this.InitWebListData();

            var ir = new IniReader(AppUtil.AppXKIniPath);
            // The checkbox appears only when app.ini holds exactly "true" (case-sensitive) and
            // AppUtil.IsShowOnLoad is also set.
            if (ir.IniReadValue("CourseLibrary", "ShowOnLoad") == "true")
            {
                checkShowOnload.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                checkShowOnload.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!AppUtil.IsShowOnLoad)
            {
                checkShowOnload.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clears the selection without reloading the list; it does nothing when no tile is
        /// selected.
        /// </summary>
        public void SetEmptyMeterialTypeItem()
        {
            if (CurrentMeterialTypeItem != null)
            {
                CurrentMeterialTypeItem.SetUnselected();
                CurrentMeterialTypeItem.IsSelected = false;
                CurrentMeterialTypeItem = null;
            }
        }

        private void meterialTypeItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The picture-search state is reset even when the clicked tile is already selected and
            // the method returns early.
            AppUtil.MeterialCourseWebControl.IsSearchByPic = false;
            AppUtil.MeterialCourseWebControl.PicId = "";
            MeterialTypeItem item = sender as MeterialTypeItem;
            if (CurrentMeterialTypeItem == item)
            {
                return;
            }
            if (CurrentMeterialTypeItem != null)
            {
                CurrentMeterialTypeItem.SetUnselected();
                CurrentMeterialTypeItem.IsSelected = false;
            }
            // Only a tile that was not selected gets selected, and the search text is cleared
            // before the reload so the new list is filtered by category alone.
            if (!item.IsSelected)
            {
                item.SetSelected();
                item.IsSelected = true;
                CurrentMeterialTypeItem = item;
                AppUtil.MeterialCourseWebControl.SetEmptySearchText();
                // Loads page "0" with 60 items, filtered by the category code.
                this.InitWebListData("0", "60", CurrentMeterialTypeItem.MeterialImageTypeInfo.Code);
            }
        }

        private void meterialTypeItem_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as MeterialTypeItem).SetMouseLeave();
        }

        private void meterialTypeItem_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as MeterialTypeItem).SetMouseEnter();
        }

        private void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on every left click anywhere in the window, moving focus out of the search box
            // first.
            AppUtil.MeterialCourseWebControl.SettxtSearch_LostFocus();

            // DragMove throws InvalidOperationException unless the left button is down, hence the
            // check.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void InitWebListData(string pageNumber = "0", string pageSize = "60", string classType = "", string searchText = "")
        {
            // The empty fifth argument is passed through unchanged to the web control.
            AppUtil.MeterialCourseWebControl.InitWebListData(pageNumber, pageSize, classType, searchText, "");
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ends the process the same way the close button does.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// 初始化图片类型列表
        /// </summary>
        public void InitImageTypeList()
        {
            // AppRemoteServe is only set by AppUtil.InitSkin, so InitSkin must run before this
            // window loads.
            string url = "http://" + AppUtil.AppRemoteServe + "/typeAndOrg/infoList?type=typeMate";
            // The client carries any proxy configured in temp.ini.
            System.Net.WebClient wcDownload = AppUtil.CreateWebClient();
            // WebClient raises this event through the synchronization context captured when
            // OpenReadAsync is called, so starting it from the UI thread lets the handler add
            // tiles directly.
            wcDownload.OpenReadCompleted += new System.Net.OpenReadCompletedEventHandler((s, e) =>
            {
                if (e.Error == null)
                {
                    JObject json = null;
                    try
                    {
                        using (StreamReader sr = new StreamReader(e.Result))
                        {
                            json = (JObject)JsonConvert.DeserializeObject(sr.ReadToEnd());
                        }
                        // ToString gives "200" whether the status is the number 200 or the string
                        // "200".
                        if (json["status"].ToString() == "200")
                        {
                            // Only the shared list is emptied; tiles already in spMoban are not
                            // removed.
                            AppUtil.MeterialCourseTypeInfoList.Clear();
                            foreach (var item in json["data"]["result"].ToList())
                            {
                                MeterialTypeItem typeItem = null;
                                MeterialImageTypeInfo typeInfo = null;
                                // Only module "3" creates a tile and a list entry; modules "1",
                                // "2" and any other value are skipped.
                                switch (item["module"].ToString())
                                {
                                    case "1":   //课件
                                        break;
                                    case "2":   //专题库
                                        break;
                                    case "3":   //图片
                                        typeItem = new MeterialTypeItem();
                                        typeItem.MouseEnter += new MouseEventHandler(meterialTypeItem_MouseEnter);
                                        typeItem.MouseLeave += new MouseEventHandler(meterialTypeItem_MouseLeave);
                                        typeItem.MouseLeftButtonDown += new MouseButtonEventHandler(meterialTypeItem_MouseLeftButtonDown);
                                        // A missing field throws here and lands in the catch
                                        // below, leaving the tiles added before the bad item in
                                        // place.
                                        typeInfo = this.ConvertToMeterialCourseTypeInfo(item);
                                        typeItem.MeterialImageTypeInfo = typeInfo;
                                        typeItem.InitValue();
                                        this.spMoban.Children.Add(typeItem);
                                        AppUtil.MeterialCourseTypeInfoList.Add(typeInfo);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                        }
                    }
                    catch (Exception)
                    {
                        // Parse errors, missing keys and failed casts all show the same message as
                        // a non-200 status or a transport error.
                        System.Windows.MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                    }

                }
                else
                {
                    System.Windows.MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                }
            });
            wcDownload.OpenReadAsync(new Uri(url));
        }

        /// <summary>
        /// All four fields are required: a missing key gives null, and calling ToString on it
        /// throws.
        /// </summary>
        private MeterialImageTypeInfo ConvertToMeterialCourseTypeInfo(JToken item)
        {
            MeterialImageTypeInfo course = new MeterialImageTypeInfo()
            {
                Id = item["id"].ToString(),
                Name = item["name"].ToString(),
                Module = item["module"].ToString(),
                Code = item["code"].ToString()                
            };
            return course;
        }

        private void Mini_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Minimizes Application.Current.MainWindow, which is not necessarily this window.
            System.Windows.Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }
        private void Max_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles between maximized and a centered 1000x727 window. For example, on a
            // 1920x1080 primary screen a restore gives left 460 and top 176.5.
            if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                try
                {
                    // The offsets are worked out from the screen, which the maximized window
                    // fills; its Width and Height keep the restore size.
                    double left = (SystemParameters.PrimaryScreenWidth - 1000) / 2;
                    double top = (SystemParameters.PrimaryScreenHeight - 727) / 2;
                    System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;
                    System.Windows.Application.Current.MainWindow.Width = 1000;
                    System.Windows.Application.Current.MainWindow.Height = 727;
                    System.Windows.Application.Current.MainWindow.Left = left;
                    System.Windows.Application.Current.MainWindow.Top = top;
                }
                catch (Exception) { }
                // bdMax is shown while the window is normal and bdMaxfanhui while it is maximized.
                bdMaxfanhui.Visibility = System.Windows.Visibility.Collapsed;
                bdMax.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Maximized;
                bdMaxfanhui.Visibility = System.Windows.Visibility.Visible;
                bdMax.Visibility = System.Windows.Visibility.Collapsed;
            }

            bool maximized = System.Windows.Application.Current.MainWindow.WindowState == WindowState.Maximized;
            // Maximized, this records the primary screen size (1920x1080 in the example above);
            // restored, it records the window's Width and Height, which the restore branch sets to
            // 1000x727.
            AppUtil.AppWidth = maximized ? SystemParameters.PrimaryScreenWidth : System.Windows.Application.Current.MainWindow.Width;
            AppUtil.AppHeight = maximized ? SystemParameters.PrimaryScreenHeight : System.Windows.Application.Current.MainWindow.Height;
            imageWebControl.SetWpWidth();
        }
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Kill skips window closing events and application shutdown entirely.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
        private void OnMouseButtonDoubleClickTitleGrid(object o, MouseButtonEventArgs e)
        {
            Max_MouseLeftButtonDown(null, null);
        }


        /// <summary>
        /// Static, so the double-click timing is shared by every instance of the window.
        /// </summary>
        private static DateTime? _lastClickTime = null;
        private const Int32 MaxClickInterval = 400;
        /// <summary>
        /// Manual double-click detection. Clicks at 0 ms and 350 ms toggle maximize and clear the
        /// timestamp, so a third quick click starts a new pair. Clicks at 0 ms and 450 ms only
        /// restart the timing from the second click.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_lastClickTime.HasValue)
            {
                if ((DateTime.Now.Subtract(_lastClickTime.Value).TotalMilliseconds <= MaxClickInterval))
                {
                    Max_MouseLeftButtonDown(null, null);
                    _lastClickTime = null;
                    return;
                }
            }
            _lastClickTime = DateTime.Now;

        }
    }
}
