/*
 * Code-behind for the template picker window. On load it maximizes itself and shows the local-file
 * button when app.ini's cms/owner is "true". It titles itself by AppUtil.ApImageChooseType,
 * registers itself and its image list control in AppUtil, and loads the list and the GUID
 * dictionary. Choosing a local template writes its path into a GUID-named temp file, hides the
 * main window and polls until that file disappears, then kills the process; the close buttons kill
 * it at once. A title-bar double click, or two clicks within 400 ms, toggles between maximized and
 * a centred size.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Drabenex.Course.WPF.MaterialLibrary;

namespace Drabenex.Course.WPF.CourseTestLets
{
    public partial class MaterialMainWindow
    {
        /// <summary>
        /// Item whose list is shown; at most one is selected, and SetEmptyMeterialTypeItem or a
        /// click on another item clears it.
        /// </summary>
        public MeterialTypeItem CurrentMeterialTypeItem;

        /// <summary>
        /// Static, so the double-click timing in StackPanel_MouseLeftButtonDown is shared by every
        /// instance of this window.
        /// </summary>
        private static DateTime? _lastClickTime = null;
        private const int MaxClickInterval = 400;

        private bool isLocal = false;
        private bool IsCloseApplication = false;
        public MaterialMainWindow()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += MainWindow_MouseLeftButtonDown;
            this.Loaded += MaterialMainWindow_Loaded;
            tbChooseLocal.MouseLeftButtonDown += tbChooseLocal_MouseLeftButtonDown;
        }

        /// <summary>
        /// Saves the chosen .ostl path in a new temp file as "LocalCourse|&lt;path&gt;", then hides
        /// the window. The using block closes the file before HideMe starts watching it.
        /// </summary>
        void tbChooseLocal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog { Multiselect = false };
            dlg.Filter = "题组模版(*.ostl)|*.ostl";
            if (dlg.ShowDialog() == true)
            {
                if (!Directory.Exists(AppUtil.AppoobImageTempPath))
                {
                    Directory.CreateDirectory(AppUtil.AppoobImageTempPath);
                }
                string tempFilePath = AppUtil.AppoobImageTempPath + Guid.NewGuid().ToString();
                using (StreamWriter outputFile = File.CreateText(tempFilePath))
                {
                    outputFile.Write("LocalCourse" + "|" + dlg.FileName);
                }
                Application.Current.MainWindow.Hide();
                HideMe(tempFilePath);
            }
        }
        /// <summary>
        /// Polls for the handoff file and kills the process once it is gone, so whatever deletes
        /// the file ends this program. new TimeSpan(300) is 300 ticks, 30 microseconds, so the
        /// check runs as often as the dispatcher allows.
        /// </summary>
        void HideMe(string temppath)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (object s, EventArgs args) =>
            {
                if (!File.Exists(temppath))
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            };
            timer.Interval = new TimeSpan(300);
            timer.Start();
        }

        void MaterialMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Application.Current.MainWindow.Topmost = true;
            this.ShowInTaskbar = false;

            // Toggles the current state, so a window that opens normal becomes maximized;
            // AppUtil.AppWidth and AppHeight are set either way.
            Max_MouseLeftButtonDown(null, null);

            // Compared case-insensitively, so "True" also shows the button; any other value leaves
            // its XAML visibility.
            if (AppUtil.Owner.ToLower() == "true")
            {
                tbChooseLocal.Visibility = Visibility.Visible;
            } 
            
            // Any other choose type keeps the XAML title.
            if (AppUtil.ApImageChooseType == "Danxuan")
            {
                this.title.Text = "单选题模板助手";
            }
            else if (AppUtil.ApImageChooseType == "Duoxuan")
            {
                this.title.Text = "多选题模板助手";
            } else if (AppUtil.ApImageChooseType == "ResultPage")
            {
                this.title.Text = "结果页模板助手";
            }

            // Must come before InitWebListData, which reaches the list control through
            // AppUtil.MeterialImageWebControl.
            AppUtil.MaterialMainWindow = this;
            AppUtil.MeterialImageWebControl = this.imageWebControl;
            InitWebListData();
            // LoadGuidDic adds without clearing, so loading again in the same process throws on
            // keys already present.
            AppUtil.LoadGuidDic();
        }

        public void SetEmptyMeterialTypeItem()
        {
            if (CurrentMeterialTypeItem != null)
            {
                this.CurrentMeterialTypeItem.SetUnselected();
                CurrentMeterialTypeItem.IsSelected = false;
                CurrentMeterialTypeItem = null;
            }
        }

        #region 鼠标事件


        /// <summary>
        /// Clicking the current item returns early after making the list visible, without reloading
        /// it.
        /// </summary>
        private void meterialTypeItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.isLocal = false;
            imageWebControl.Visibility = Visibility.Visible;
            MeterialTypeItem meterialTypeItem = sender as MeterialTypeItem;
            if (CurrentMeterialTypeItem == meterialTypeItem)
                return;

            if (CurrentMeterialTypeItem != null)
            {
                this.CurrentMeterialTypeItem.SetUnselected();
                CurrentMeterialTypeItem.IsSelected = false;
            }
            // The previous item is unselected above, so this only skips a sender whose IsSelected
            // flag is already true without it being the current item.
            if (meterialTypeItem.IsSelected == false)
            {
                meterialTypeItem.SetSelected();
                meterialTypeItem.IsSelected = true;
                CurrentMeterialTypeItem = meterialTypeItem;
                InitWebListData();
            }
        }

        private void meterialTypeItem_MouseLeave(object sender, MouseEventArgs e)
        {
            MeterialTypeItem meterialTypeItem = sender as MeterialTypeItem;
            meterialTypeItem.SetMouseLeave();
        }

        private void meterialTypeItem_MouseEnter(object sender, MouseEventArgs e)
        {
            MeterialTypeItem meterialTypeItem = sender as MeterialTypeItem;
            meterialTypeItem.SetMouseEnter();
        }
        #endregion

        /// <summary>
        /// The handler is on the window itself, so dragging anywhere on it moves the window.
        /// </summary>
        private void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void InitWebListData()
        {
            AppUtil.MeterialImageWebControl.InitWebListData();
        }

        #region 关闭和最大化
        /// <summary>
        /// Kills the process immediately, so Closing and Exit handlers do not run and SaveGuidDic
        /// is not called.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Copies id, name, module and code as strings; a missing key gives a null token and throws
        /// NullReferenceException.
        /// </summary>
        private MeterialImageTypeInfo ConvertToMeterialImageTypeInfo(JToken item)
        {
            MeterialImageTypeInfo meterialImageTypeInfo = new MeterialImageTypeInfo();
            meterialImageTypeInfo.Id = item["id"].ToString();
            meterialImageTypeInfo.Name = item["name"].ToString();
            meterialImageTypeInfo.Module = item["module"].ToString();
            meterialImageTypeInfo.Code = item["code"].ToString();
            return meterialImageTypeInfo;
        }

        private void Mini_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Toggles between maximized and a centred 958×727 window. The offsets are taken from the
        /// screen, which the maximized window fills, so a width of 1920 gives Left (1920 − 958) / 2
        /// = 481. Errors while
        /// restoring are swallowed so the button swap below still happens.
        /// </summary>
        private void Max_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                try
                {
                    double left = (SystemParameters.PrimaryScreenWidth - 958) / 2;
                    double top = (SystemParameters.PrimaryScreenHeight - 727) / 2;
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    Application.Current.MainWindow.Width = 958;
                    Application.Current.MainWindow.Height = 727;
                    Application.Current.MainWindow.Left = left;
                    Application.Current.MainWindow.Top = top;
                }
                catch (Exception ex)
                {
                }
                bdMaxfanhui.Visibility = Visibility.Collapsed;
                bdMax.Visibility = Visibility.Visible;
            }
            else
            {
                Application.Current.MainWindow.WindowState = WindowState.Maximized;
                bdMaxfanhui.Visibility = Visibility.Visible;
                bdMax.Visibility = Visibility.Collapsed;
            }

            // The recorded size is the primary screen when maximized and the window's own 958×727
            // otherwise; SetWpWidth is called only after both are set.
            bool maximized = Application.Current.MainWindow.WindowState == WindowState.Maximized;
            AppUtil.AppWidth = maximized ? SystemParameters.PrimaryScreenWidth : Application.Current.MainWindow.Width;
            AppUtil.AppHeight = maximized ? SystemParameters.PrimaryScreenHeight : Application.Current.MainWindow.Height;


            imageWebControl.SetWpWidth();
        }
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        private void OnMouseButtonDoubleClickTitleGrid(object o, MouseButtonEventArgs e)
        {
            Max_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Clicks at 0 and 350 ms toggle, while clicks at 0 and 450 ms only restart timing from the
        /// second click. Clearing the time after a toggle means a third quick click starts a new
        /// pair.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_lastClickTime.HasValue &&
             (DateTime.Now.Subtract(_lastClickTime.Value).TotalMilliseconds <= MaxClickInterval))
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
