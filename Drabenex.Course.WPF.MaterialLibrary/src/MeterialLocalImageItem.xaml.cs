/*
 * The owner assigns MaterialInfo, calls SetUrl, and drives the highlight through SetSelected,
 * SetMouseEnter and SetMouseLeave. The insert text and a double-click both pass the tile itself to
 * AppUtil.MeterialImageLocalControl.InsertImage, which must be set before either is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Drabenex.Course.WPF.CourseTestLets;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    /// <summary>
    /// 本地图库中一张图片的方块：悬停显示插入，插入或双击交给本地图库控件
    /// </summary>
    public partial class MeterialLocalImageItem : UserControl, IDisposable
    {
        public MeterialImageInfo MaterialInfo { get; set; }
        /// <summary>
        /// A plain field that nothing here sets; SetMouseLeave reads it, so the owner must set it
        /// for a selected tile to keep its highlight.
        /// </summary>
        public bool IsSelected = false;

        public MeterialLocalImageItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 显示图片；无法读取的图片留空
        /// </summary>
        public void SetUrl(string suoluetuUrl)
        {
            try
            {
                // new Uri throws on relative or malformed paths, and the catch then skips the
                // assignment, so any earlier image stays.
                ibUrl.ImageSource = new BitmapImage(new Uri(suoluetuUrl));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows only the selection border; border1 stays as it was.
        /// </summary>
        public void SetSelected()
        {
            borderSelected.Visibility = Visibility.Visible;
        }

        public void SetUnselected()
        {
            borderSelected.Visibility = Visibility.Hidden;
            border1.Visibility = Visibility.Hidden;
        }

        public void SetMouseEnter()
        {
            borderSelected.Visibility = Visibility.Visible;
            border1.Visibility = Visibility.Visible;
        }

        public void SetMouseLeave()
        {
            if (!IsSelected)
            {
                SetUnselected();
            }
        }

        public void Dispose()
        {
            ibUrl.ImageSource = null;
            MaterialInfo = null;
        }

        private void tbInsert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppUtil.MeterialImageLocalControl.InsertImage(this);
        }

        private void gd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                AppUtil.MeterialImageLocalControl.InsertImage(this);
            }
        }
    }
}
