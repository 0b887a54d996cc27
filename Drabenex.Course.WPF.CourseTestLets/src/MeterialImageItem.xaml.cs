/*
 * Code-behind for one material thumbnail card. When loaded it sizes itself by AppUtil.IsHorizontal
 * and shows the used count from MaterialInfo. It loads the thumbnail from a URL and swaps hover
 * borders and the use button's fill between two skin brushes. Insert and download clicks pass this
 * card to the shared AppUtil.MeterialImageWebControl, and MaterialInfo must be set before the card
 * loads or SetUrl runs, since both read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Drabenex.Course.WPF.CourseTestLets
{
    public partial class MeterialImageItem : IDisposable
    {
        private BitmapImage BitmapImage;

        public MeterialImageInfo MaterialInfo { get; set; }
        public bool IsSelected = false;

        public MeterialImageItem()
        {
            InitializeComponent();

            gdUse.MouseLeftButtonDown += new MouseButtonEventHandler(tbInsert_MouseLeftButtonDown);
            Loaded += new RoutedEventHandler(MeterialImageItem_Loaded);
        }

        void MeterialImageItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the XXBackColor1 brush that AppUtil.InitSkin stores in application resources.
            rtUse.Fill = Application.Current.Resources["XXBackColor1"] as Brush;
            tbInsertCount.Text = "(" + this.MaterialInfo.usedNum + ")";
            if (AppUtil.IsHorizontal)
            {
                gd.Width = 290;
                gd.Height = 135;
            }
            else
            {
                gd.Width = 185;
                gd.Height = 290;
            }
        }

        /// <summary>
        /// If either side is over 158 the thumbnail scales uniformly to fit, smaller images keep
        /// their natural size, and a zero size always scales. For example, 200×100 gives Uniform,
        /// 100×100 None and 0×100 Uniform. Any failure, such as a malformed URL, is swallowed and
        /// leaves the previous image source.
        /// </summary>
        public void SetUrl(string suoluetuUrl)
        {
            try
            {
                this.SuoluetuUrl = suoluetuUrl;
                BitmapImage = new BitmapImage(new Uri(this.SuoluetuUrl));
                ibUrl.ImageSource = BitmapImage;

                if (MaterialInfo.Height > 158 || MaterialInfo.Width > 158)
                {
                    this.ibUrl.Stretch = System.Windows.Media.Stretch.Uniform;
                }
                else
                {
                    this.ibUrl.Stretch = System.Windows.Media.Stretch.None;
                }

                if (MaterialInfo.Height == 0 || MaterialInfo.Width == 0)
                {
                    this.ibUrl.Stretch = System.Windows.Media.Stretch.Uniform;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public String SuoluetuUrl { get; set; }

        public void SetSelected()
        {
        }

        public void SetUnselected()
        {
        }

        public void SetMouseEnter()
        {
            borderSelected.Visibility = System.Windows.Visibility.Visible;
            border1.Visibility = System.Windows.Visibility.Visible;
        }

        public void SetMouseLeave()
        {
            borderSelected.Visibility = System.Windows.Visibility.Collapsed;
            border1.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Drops the image and info references; MaterialInfo is null afterwards, so Loaded or
        /// SetUrl must not run on a disposed card.
        /// </summary>
        public void Dispose()
        {
            ibUrl.ImageSource = null;
            MaterialInfo = null;
            BitmapImage = null;
        }

        /// <summary>
        /// Marked handled so the click does not bubble on to parent elements.
        /// </summary>
        private void tbDownload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            AppUtil.MeterialImageWebControl.DownloadImageAsync(this, null);
        }

        private void tbInsert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            AppUtil.MeterialImageWebControl.InsertImage(this);
        }

        /// <summary>
        /// Only a double click inserts; single clicks on the card do nothing here.
        /// </summary>
        private void gd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                AppUtil.MeterialImageWebControl.InsertImage(this);
            }
        }

        /// <summary>
        /// Hovering swaps the use button's fill between the DefaultColor2 and XXBackColor1 skin
        /// brushes.
        /// </summary>
        private void gdUse_MouseEnter(object sender, MouseEventArgs e)
        {
            rtUse.Fill = Application.Current.Resources["DefaultColor2"] as Brush;
        }

        private void gdUse_MouseLeave(object sender, MouseEventArgs e)
        {
            rtUse.Fill = Application.Current.Resources["XXBackColor1"] as Brush;
        }
    }
}
