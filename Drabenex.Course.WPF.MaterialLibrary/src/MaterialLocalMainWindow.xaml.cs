/*
 * Shows the local material library. On load it turns each subfolder of the resource folder named
 * in Resource.ini into a clickable category item, then asks the shared image control to list
 * items. Clicking a category makes it the single selected item, clears the search text and reloads
 * the list for that folder. The image control is shared through AppUtil.MeterialImageLocalControl,
 * which this window sets on load and which its handlers then rely on. Other handlers switch to the
 * web library window, drag the window, or end the process.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.IO;
using cwber;
using Newtonsoft.Json;
using Drabenex.Course.WPF.CourseTestLets;
using Drabenex.Course.WPF.CourseLibrary.tools;
namespace Drabenex.Course.WPF.MaterialLibrary
{
    public partial class MaterialLocalMainWindow : Window
    {
        public MeterialTypeItem CurrentMeterialTypeItem;
        public MaterialLocalMainWindow()
        {
            InitializeComponent();
            // These settings apply to Application.Current.MainWindow, which need not be this
            // window.
            Application.Current.MainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Application.Current.MainWindow.Topmost = true;
            this.ShowInTaskbar = false;
            this.MouseLeftButtonDown += new MouseButtonEventHandler(MainWindow_MouseLeftButtonDown);
            this.tbQiehuan.MouseLeftButtonDown += new MouseButtonEventHandler(tbQiehuan_MouseLeftButtonDown);
            this.Loaded += new RoutedEventHandler(MaterialLocalMainWindow_Loaded);
        }

        void MaterialLocalMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Set first because InitImageTypeList's click handlers, the list loading below and the
            // drag handler all reach the control through AppUtil.
            AppUtil.MeterialImageLocalControl = imageLocalControl;
                InitImageTypeList();
            
                // Runs whether or not any categories were found, with an empty category and "30"
                // where category clicks pass the folder path and "12".
                AppUtil.MeterialImageLocalControl.InitLocalListData("0", "30", "", "");
            
        }
        /// <summary>
        /// 初始化图片分类列表
        /// </summary>
        private void InitImageTypeList()
        {
            // Without a local library file path, no category items are built.
            if (string.IsNullOrEmpty(AppUtil.ApImageLocalPath))
            {
                return;
            }
            var localImageFile = new FileInfo(AppUtil.ApImageLocalPath);
            // Resource.ini sits next to the library file and has a section named after that file;
            // its ResourcePath is appended directly to the directory name, so a directory D:\Lib
            // with ResourcePath "\Res" gives D:\Lib\Res.
            string resourceIni = localImageFile.DirectoryName + "\\Resource.ini";
            IniReader resourceIniReader = new IniReader(resourceIni);
            string resourcepath = resourceIniReader.IniReadValue(localImageFile.Name, "ResourcePath");
            var paths = Directory.EnumerateDirectories(localImageFile.DirectoryName + resourcepath).ToList();
            AppUtil.ApImageLocalResourceBasePath = resourcepath;
            AppUtil.AppImageLocalDesc = resourceIniReader.IniReadValue(localImageFile.Name, "Des");
            foreach (var item in paths)
            {
                var directory = new DirectoryInfo(item);
                MeterialTypeItem typeItem = new MeterialTypeItem();
                typeItem.MouseEnter += meterialTypeItem_MouseEnter;
                typeItem.MouseLeave += new MouseEventHandler(meterialTypeItem_MouseLeave);
                typeItem.MouseLeftButtonDown += meterialTypeItem_MouseLeftButtonDown;
                // Code and Path both hold the folder's full path, and the click handler passes
                // Code to the image control as the category.
                var typeInfo = new MeterialImageTypeInfo() { Name = directory.Name, Code = directory.FullName, Path = directory.FullName };
                typeItem.MeterialImageTypeInfo = typeInfo;
                typeItem.InitValue();
                spJingtaiSucai.Children.Add(typeItem);
                // Only files directly inside each category folder are collected, and LocalFiles is
                // appended to without being cleared, so running this again adds duplicates.
                List<string> files = Directory.EnumerateFiles(item).ToList();
                AppUtil.LocalFiles.AddRange(files);

            }
        }




        void meterialTypeItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MeterialTypeItem item = sender as MeterialTypeItem;
            // Clicking the item that is already selected does nothing, so its list is not
            // reloaded.
            if (CurrentMeterialTypeItem == item) { }
            else
            {
                if (CurrentMeterialTypeItem != null)
                {
                    CurrentMeterialTypeItem.SetUnselected();
                    CurrentMeterialTypeItem.IsSelected = false;
                }
                if (!item.IsSelected)
                {
                    item.SetSelected();
                    item.IsSelected = true;
                    CurrentMeterialTypeItem = item;

                    AppUtil.MeterialImageLocalControl.SetEmptySearchText();
                    AppUtil.MeterialImageLocalControl.InitLocalListData("0", "12", CurrentMeterialTypeItem.MeterialImageTypeInfo.Code, "");
                }

            }
        }
        /// <summary>
        /// 设置类型为空
        /// </summary>
        public void SetEmptyMeterialTypeItem()
        {
            // Once no item is current, the next click on any category, including the one just
            // cleared, reloads its list.
            if (CurrentMeterialTypeItem != null)
            {
                CurrentMeterialTypeItem.SetUnselected();
                CurrentMeterialTypeItem.IsSelected = false;
                CurrentMeterialTypeItem = null;
            }
        }
        void meterialTypeItem_MouseLeave(object sender, MouseEventArgs e)
        {
            MeterialTypeItem item = sender as MeterialTypeItem;
            item.SetMouseLeave();
        }

        void meterialTypeItem_MouseEnter(object sender, MouseEventArgs e)
        {
            MeterialTypeItem item = sender as MeterialTypeItem;
            item.SetMouseEnter();
        }
        /// <summary>
        /// 切换到web资料库
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tbQiehuan_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A new web library window is created on every switch, while this window is only
            // hidden and stays alive.
            MaterialMainWindow mainWindow = new MaterialMainWindow();
            mainWindow.Show();
            this.Hide();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Kills the process at once, so no window-closing or application-exit handlers run.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on every left click inside the window, before any drag, and needs
            // AppUtil.MeterialImageLocalControl, which the Loaded handler sets.
            AppUtil.MeterialImageLocalControl.SettxtSearch_LostFocus();
            // DragMove throws an InvalidOperationException when the left button is not down, so it
            // is only called while the button is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
