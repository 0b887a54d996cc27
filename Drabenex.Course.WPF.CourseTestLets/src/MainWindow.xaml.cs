/*
 * Window holding the paging bar: every control reads the current page from pageIndex.Text and the
 * total from pageCount.Text, parsed on each use, and routes the move through
 * GoToMyMobileCoursespage. First and last go there unchecked, previous and next stay within 1 to
 * pageCount, and the jump box takes digit keys only, jumping on Enter or a click on the jump
 * image. Left-button presses that reach the window drag it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Drabenex.Course.WPF.CourseTestLets
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        int PageItemsCount = 12;

        bool isread = false;

        public MainWindow()
        {
            InitializeComponent();
            MouseLeftButtonDown += new MouseButtonEventHandler(MainWindow_MouseLeftButtonDown);
        }

        void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed) { this.DragMove(); }
        }

        #region 翻页控制
        private void imgFirstPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoToMyMobileCoursespage(1);
        }

        private void ImageLeft_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Page 3 goes to 2; page 1 does nothing.
            if (int.Parse(pageIndex.Text) > 1)
            {
                GoToMyMobileCoursespage(int.Parse(pageIndex.Text) - 1);
            }
        }

        private void ImageRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (int.Parse(pageIndex.Text) < int.Parse(pageCount.Text))
            {
                GoToMyMobileCoursespage(int.Parse(pageIndex.Text) + 1);
            }
        }

        private void imgLastPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoToMyMobileCoursespage(int.Parse(pageCount.Text));
        }
        private void tbJumpToPage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only top-row and keypad digit keys pass; every other key is marked handled.
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        private void tbJumpToPage_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter passes the same checks as the click handler except the zero test, then calls
            // that handler with nulls, which it does not read.
            if (e.Key == Key.Return && !string.IsNullOrEmpty(tbJumpToPage.Text) && tbJumpToPage.Text != this.pageIndex.Text && int.Parse(tbJumpToPage.Text) <= int.Parse(pageCount.Text))
            {
                this.imgJumpTo_MouseLeftButtonDown(null, null);
            }
        }
        private void imgJumpTo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With 5 pages on page 2: 4 jumps, while 2, 0, 00 and 7 do nothing.
            if (!string.IsNullOrEmpty(tbJumpToPage.Text) && int.Parse(tbJumpToPage.Text) != 0 && tbJumpToPage.Text != this.pageIndex.Text && int.Parse(tbJumpToPage.Text) <= int.Parse(pageCount.Text))
            {
                GoToMyMobileCoursespage(int.Parse(tbJumpToPage.Text));
            }
        }

        private void GoToMyMobileCoursespage(int pageindex)
        {
        }
        #endregion
    }
}
