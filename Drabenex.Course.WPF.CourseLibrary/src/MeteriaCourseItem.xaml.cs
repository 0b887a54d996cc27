/*
 * A tile for one course material. When it loads, it sizes itself for the layout orientation and
 * shows the read and use counts from MaterialInfo. It swaps brushes as the pointer moves over its
 * two areas, a preview area and a use area. Clicking the preview area reports a read to the remote
 * server, raises the local count, hides the main window and opens a modal MeterialCoursePrew for
 * this tile. Clicking the use area passes the tile to the web control's InsertImage. MaterialInfo
 * must be set before the tile loads and before SetUrl, because both read it directly.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Drabenex.Course.WPF.CourseLibrary
{
    public partial class MeteriaCourseItem : UserControl, IDisposable
    {
        /// <summary>
        /// Holds the thumbnail loaded by SetUrl so that Dispose can drop it.
        /// </summary>
        private BitmapImage BitmapImage;

        public bool IsSelected;

        /// <summary>
        /// Shared with the preview window, which reads this same object through the tile while it
        /// is open.
        /// </summary>
        public MeterialCourseInfo MaterialInfo { get; set; }

        public MeteriaCourseItem()
        {
            InitializeComponent();

            this.gdPrew.MouseLeftButtonDown += new MouseButtonEventHandler(tbPrew_MouseLeftButtonDown);
            this.gdUse.MouseLeftButtonDown += new MouseButtonEventHandler(tbInsert_MouseLeftButtonDown);

            this.gdPrew.MouseEnter += new MouseEventHandler(gdPrew_MouseEnter);
            this.gdPrew.MouseLeave += new MouseEventHandler(gdPrew_MouseLeave);

            this.gdUse.MouseEnter += new MouseEventHandler(gdUse_MouseEnter);
            this.gdUse.MouseLeave += new MouseEventHandler(gdUse_MouseLeave);
            // Sizing and the count text wait for Loaded, so a MaterialInfo assigned after
            // construction is still used.
            Loaded += new RoutedEventHandler(MeteriaCourseItem_Loaded);
        }

        private void InitUI()
        {
            // Each count is wrapped in parentheses, so a readNum of "12" shows as "(12)".
            tbPrewCount.Text = "(" + MaterialInfo.readNum + ")";
            tbInsertCount.Text = "(" + MaterialInfo.usedNum + ")";
        }

        void MeteriaCourseItem_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is wide and short when AppUtil.IsHorizontal is true, and narrow and tall
            // otherwise.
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
            InitUI();
        }

        void gdUse_MouseLeave(object sender, MouseEventArgs e)
        {
            // The use area goes back to gray on leave, while the preview area goes back to the
            // XXBackColor1 resource; both use DefaultColor1 on hover.
            rtUse.Fill = new SolidColorBrush(Colors.Gray);
        }

        void gdUse_MouseEnter(object sender, MouseEventArgs e)
        {
            rtUse.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
        }

        void gdPrew_MouseLeave(object sender, MouseEventArgs e)
        {
            rtPrew.Fill = Application.Current.Resources["XXBackColor1"] as Brush;
        }

        void gdPrew_MouseEnter(object sender, MouseEventArgs e)
        {
            rtPrew.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
        }

        void tbInsert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the routed event from reaching ordinary handlers on
            // parent elements.
            e.Handled = true;
            AppUtil.MeterialCourseWebControl.InsertImage(this);
        }

        void tbPrew_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any exception from the request, the JSON parse or opening the preview ends the click
            // with no message.
            try
            {
                var client = AppUtil.CreateWebClient();
                string vurl = "http://" + AppUtil.AppRemoteServe + "/template/addReadNum?ids=" + MaterialInfo.Id;
                // The reply must be JSON whose "status" is "200". Anything else shows a message
                // box and skips the preview, and the local count is left unchanged.
                if (JObject.Parse(client.DownloadString(vurl))["status"].ToString() != "200")
                {
                    MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                    return;
                }
                // readNum is stored as a string, so it is parsed, incremented and stored back: "7"
                // becomes "8". InitUI then refreshes the label.
                MaterialInfo.readNum = (Convert.ToInt32(MaterialInfo.readNum) + 1).ToString();
                InitUI();
                // The preview's go-back handler shows the main window again, and ShowDialog blocks
                // here until the preview closes.
                AppUtil.MaterialMainWindow.Hide();
                MeterialCoursePrew mcp = new MeterialCoursePrew(this);
                mcp.ShowDialog();
            }
            catch
            {
                return;
            }
        }

        public void SetUrl(string suoluetuUrl)
        {
            try
            {
                SuoluetuUrl = suoluetuUrl;
                BitmapImage = new BitmapImage(new Uri(SuoluetuUrl));
                ibUrl.ImageSource = BitmapImage;
                // If either dimension is above 158, the image is scaled to fit; otherwise it is
                // drawn at natural size. For example, 200x100 gives Uniform and 120x80 gives None.
                if (MaterialInfo.Height > 158 || MaterialInfo.Width > 158)
                {
                    ibUrl.Stretch = Stretch.Uniform;
                }
                else
                {
                    ibUrl.Stretch = Stretch.None;
                }

                // A zero in either dimension overrides the choice above, so 0x100 also gets
                // Uniform.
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
        }

        public void SetUnselected()
        {
        }

        public void SetMouseEnter()
        {
            borderSelected.Visibility = System.Windows.Visibility.Visible;
            border1.Visibility = System.Windows.Visibility.Visible;
            // The multi-page marker appears only when pages parses above 1: "3" shows it and "1"
            // does not.
            if (Convert.ToInt32(MaterialInfo.pages) > 1)
            {
                imgDuoye.Visibility = System.Windows.Visibility.Visible;
            }
        }

        public void SetMouseLeave()
        {
            imgDuoye.Visibility = System.Windows.Visibility.Collapsed;
            borderSelected.Visibility = System.Windows.Visibility.Collapsed;
            border1.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// After this, MaterialInfo is null, so no member that reads it may be called on the tile
        /// again.
        /// </summary>
        public void Dispose()
        {
            ibUrl.ImageSource = null;
            MaterialInfo = null;
            BitmapImage = null;
        }
    }
}
