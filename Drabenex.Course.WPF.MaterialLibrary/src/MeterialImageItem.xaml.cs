/*
 * Shows one material image as a tile: SetUrl loads the thumbnail from a URI and picks a stretch
 * mode from MaterialInfo's size, and the selection and hover methods show or hide the
 * borderSelected and border1 outlines. SetMouseLeave reads the public IsSelected field, so a
 * selected tile keeps its outline when the pointer leaves. MaterialInfo must be assigned before
 * the control is loaded, because the Loaded handler reads its usedNum. The download and insert
 * clicks, and a double-click on the grid, pass the tile to AppUtil.MeterialImageWebControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Drabenex.Course.WPF.CourseTestLets;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    /// <summary>
    /// MeterialImageItem.xaml 的交互逻辑
    /// </summary>
    public partial class MeterialImageItem : UserControl, IDisposable
    {
        /// <summary>
        /// Keeps the loaded thumbnail so Dispose can drop the reference along with the brush's
        /// ImageSource.
        /// </summary>
        private BitmapImage BitmapImage;
        public MeterialImageInfo MaterialInfo { get; set; }
        public bool IsSelected = false;

        public MeterialImageItem()
        {
            this.InitializeComponent();
            this.Loaded += MeterialImageItem_Loaded;
        }

        void MeterialImageItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Needs MaterialInfo to be set already; a usedNum of 3 shows as "(3)".
            tbInsertCount.Text = "("+MaterialInfo.usedNum+")";
        }


        /// <summary>
        /// 显示图片
        /// </summary>
        /// <param name="suoluetuUrl"></param>
        public void SetUrl(string suoluetuUrl)
        {
            try
            {
                // Stored before the Uri is built, so the property keeps the string even when the
                // Uri constructor throws.
                SuoluetuUrl = suoluetuUrl;
                BitmapImage = new BitmapImage(new Uri(SuoluetuUrl));
                ibUrl.ImageSource = BitmapImage;

                // For example, a 200x100 image is scaled down to fit with Uniform, while a 100x100
                // image is drawn at its own size with None.
                if (MaterialInfo.Height > 158 || MaterialInfo.Width > 158)
                {
                    ibUrl.Stretch = Stretch.Uniform;
                }
                else
                {
                    ibUrl.Stretch = Stretch.None;
                }
                // A missing size of 0 overrides the choice above and falls back to Uniform.
                if (MaterialInfo.Height == 0 || MaterialInfo.Width == 0)
                {
                    ibUrl.Stretch = Stretch.Uniform;
                }
            }
            catch (Exception)
            {

            }
        }

        public string SuoluetuUrl { get; set; }

        public void SetSelected()
        {
            borderSelected.Visibility = System.Windows.Visibility.Visible;
        }

        public void SetUnselected()
        {
            borderSelected.Visibility = System.Windows.Visibility.Hidden;
            border1.Visibility = System.Windows.Visibility.Hidden;
        }

        public void SetMouseEnter()
        {
            borderSelected.Visibility = System.Windows.Visibility.Visible;
            border1.Visibility = System.Windows.Visibility.Visible;
        }

        public void SetMouseLeave()
        {
            // A selected tile keeps both outlines; only an unselected one hides them when the
            // pointer leaves.
            if (IsSelected)
            {
                
            }
            else
            {
                borderSelected.Visibility = System.Windows.Visibility.Hidden;
                border1.Visibility = System.Windows.Visibility.Hidden;
            }

            

        }

        public void Dispose()
        {
            // Clears the brush's source first, so the control no longer draws the bitmap before
            // the references are released.
            ibUrl.ImageSource = null;
            MaterialInfo = null;
            BitmapImage = null;
        }

        private void tbDownload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppUtil.MeterialImageWebControl.DownloadImageAsync(this,null);
        }

        private void tbInsert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppUtil.MeterialImageWebControl.InsertImage(this);
        }

        private void gd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click inserts; a single click does nothing here.
            if (e.ClickCount == 2)
            {
                AppUtil.MeterialImageWebControl.InsertImage(this);
            }
        }

        private void gdUse_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering the usage area swaps the two stack panels, and leaving swaps them back.
            spUse1.Visibility = System.Windows.Visibility.Hidden;
            spUse2.Visibility = System.Windows.Visibility.Visible;
        }

        private void gdUse_MouseLeave(object sender, MouseEventArgs e)
        {
            spUse1.Visibility = System.Windows.Visibility.Visible;
            spUse2.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
