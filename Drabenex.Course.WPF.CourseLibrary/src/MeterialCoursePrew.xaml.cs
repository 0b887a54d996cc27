/*
 * A topmost modal window that previews one course tile's material. When it loads, it queues setup
 * of an embedded browser with the app's cache path and opens PrewUrl, draws a QR code for
 * TmplShutUrl and fills in the page count, usage counts, supplier, description, tag, date and
 * price label. The insert button hides the window and hands the tile to InsertImage, and the
 * restart button reopens PrewUrl. The go-back button disposes the browser, shows the main window
 * again and closes. All data is read from the shared tile's MaterialInfo, so the tile must stay
 * undisposed while this window is open.
 */
using Drabenex.Course.WPF.CourseLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ThoughtWorks.QRCode.Codec;
using System.Windows.Interop;
using System.Drawing.Imaging;
using Sashulin;

namespace Drabenex.Course.WPF.CourseLibrary
{
    public partial class MeterialCoursePrew : Window
    {
        private MeteriaCourseItem MeteriaCourseItem;

        public MeterialCoursePrew(MeteriaCourseItem meteriaCourseItem)
        {
            InitializeComponent();

            // Keeps the window above others and out of the taskbar while the main window is hidden
            // by the tile that opened it.
            ShowInTaskbar = false;
            Topmost = true;
            this.MeteriaCourseItem = meteriaCourseItem;
            Loaded += new RoutedEventHandler(MeterialCoursePrew_Loaded);
            MouseLeftButtonDown += new MouseButtonEventHandler(MeterialCoursePrew_MouseLeftButtonDown);
            goBack.MouseLeftButtonDown+=new MouseButtonEventHandler(goBack_MouseLeftButtonDown);
            this.bdInsert.MouseLeftButtonDown += new MouseButtonEventHandler(bdInsert_MouseLeftButtonDown);
            this.bdReStart.MouseLeftButtonDown += new MouseButtonEventHandler(bdReStart_MouseLeftButtonDown);
            // The border and its text share the same handlers, so the hover colour follows the
            // pointer over either element.
            this.bdInsert.MouseEnter+=new MouseEventHandler(bdInsert_MouseEnter);
            this.bdInsert.MouseLeave+=new MouseEventHandler(bdInsert_MouseLeave);
            this.txtInsert.MouseEnter += new MouseEventHandler(bdInsert_MouseEnter);
            this.txtInsert.MouseLeave += new MouseEventHandler(bdInsert_MouseLeave);
            this.bdReStart.MouseEnter += new MouseEventHandler(bdReStart_MouseEnter);
            this.bdReStart.MouseLeave += new MouseEventHandler(bdReStart_MouseLeave);
            this.txtReStart.MouseEnter += new MouseEventHandler(bdReStart_MouseEnter);
            this.txtReStart.MouseLeave += new MouseEventHandler(bdReStart_MouseLeave);
        }

        void bdReStart_MouseLeave(object sender, MouseEventArgs e)
        {
            // Both buttons use DefaultColor1 at rest and DefaultColor2 on hover.
            bdReStart.Background = Application.Current.Resources["DefaultColor1"] as Brush;
        }

        void bdReStart_MouseEnter(object sender, MouseEventArgs e)
        {
            bdReStart.Background = Application.Current.Resources["DefaultColor2"] as Brush;
        }

        void bdInsert_MouseLeave(object sender, MouseEventArgs e)
        {
            bdInsert.Background = Application.Current.Resources["DefaultColor1"] as Brush;
        }

        void bdInsert_MouseEnter(object sender, MouseEventArgs e)
        {
            bdInsert.Background = Application.Current.Resources["DefaultColor2"] as Brush;
        }

        private void bdReStart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reopens the preview URL, which returns the browser to the material's starting page.
            browser.OpenUrl(MeteriaCourseItem.MaterialInfo.PrewUrl);
        }

        private void bdInsert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window is hidden rather than closed, so the browser is not disposed here and the
            // main window is not reshown.
            Hide();
            AppUtil.MeterialCourseWebControl.InsertImage(MeteriaCourseItem);

        }


        void goBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The browser is disposed before Close. The main window, hidden before ShowDialog, is
            // restored here.
            browser.Dispose();
            AppUtil.MaterialMainWindow.Show();
            Close();
        }

        void MeterialCoursePrew_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on every left click in the window, before any drag starts.
            AppUtil.MeterialCourseWebControl.SettxtSearch_LostFocus();
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        void MeterialCoursePrew_Loaded(object sender, RoutedEventArgs e)
        {
            // These settings only take effect in the queued action below.
            var setting = new CSharpBrowserSettings();
            setting.CachePath = AppUtil.AppoobBrowserCachePath;
            browser.Refresh();
            // BeginInvoke queues Initialize, Validate and OpenUrl, in that order, to run after
            // this handler has finished, so the QR code and text fields are filled first.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                browser.Initialize(setting);
                browser.Validate();
                browser.OpenUrl(MeteriaCourseItem.MaterialInfo.PrewUrl);
            }));
            this.BuildQRCode();
            // The page count gets a "P" suffix, so "4" becomes "4P".
            txtPageCount.Text = MeteriaCourseItem.MaterialInfo.pages + "P";
            txtPrewCount.Text = MeteriaCourseItem.MaterialInfo.readNum;
            txtUsedCount.Text = MeteriaCourseItem.MaterialInfo.usedNum;
            runOrgName.Text = MeteriaCourseItem.MaterialInfo.Gongyingshang;
            // An empty or null description collapses both the description panel and its text. An
            // empty tag collapses only the tag text.
            if (String.IsNullOrEmpty(MeteriaCourseItem.MaterialInfo.desc))
            {
                spdesc.Visibility = System.Windows.Visibility.Collapsed;
                tbDesc.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                tbDesc.Text = MeteriaCourseItem.MaterialInfo.desc;
            }
            if (!String.IsNullOrEmpty(MeteriaCourseItem.MaterialInfo.Biaoqian))
                tbTip.Text = MeteriaCourseItem.MaterialInfo.Biaoqian;
            else
                tbTip.Visibility = System.Windows.Visibility.Collapsed;
            tbData.Text = MeteriaCourseItem.MaterialInfo.Fabushijian.ToString("yyyy-MM-dd");
            // Jiage is parsed as a double; any value above zero switches the label to red, and
            // zero or less leaves the XAML default.
            if (Convert.ToDouble(MeteriaCourseItem.MaterialInfo.Jiage) > 0)
            {
                txtPrice.Text = "收费模板";
                txtPrice.Foreground = new SolidColorBrush(AppUtil.ToColor("#FFFF0000"));
            }
        }

        public void BuildQRCode()
        {
            // Settings: byte mode, scale 30, version 5, error correction level H and a transparent
            // background.
            QRCodeEncoder qrCodeEncoder = new QRCodeEncoder();
            qrCodeEncoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            qrCodeEncoder.QRCodeScale = 30;
            qrCodeEncoder.QRCodeVersion = 5;
            qrCodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.H;
            qrCodeEncoder.QRCodeBackgroundColor = System.Drawing.Color.Transparent;
            System.Drawing.Bitmap image = qrCodeEncoder.Encode(MeteriaCourseItem.MaterialInfo.TmplShutUrl);  // 转换 

            System.Drawing.Bitmap pic = new System.Drawing.Bitmap(120, 120, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(pic);
            g.DrawImage(image, 0, 0, 120, 120);
            g.Dispose();
            pic.Dispose();

            // The bitmap source copies the pixels, so the GDI handle and the image are freed here.
            IntPtr hBitmap = image.GetHbitmap();
            imgQrCode.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero,
            System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            image.Dispose();
        }

        /// <summary>
        /// Releases the GDI object from GetHbitmap, which the garbage collector does not reclaim.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);


    }

}
