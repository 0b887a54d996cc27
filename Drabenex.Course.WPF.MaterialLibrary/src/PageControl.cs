/*
 * SetPageButtonState must run after each server reply, because only it updates PageIndex,
 * PageCount, the label and which buttons are enabled. The click handlers turn the current page
 * into a zero-based target. GoToPage raises OnGoToPage only when that target is in range and there
 * is a subscriber.
 */
using System.Windows;
using System.Windows.Controls;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    /// <summary>
    /// 翻页控件：PageIndex 从 1 起，翻页时以目标页（从 0 起）为 sender 触发 OnGoToPage
    /// </summary>
    public class PageControl : StackPanel
    {
        private readonly Button btnPrev = new Button { Content = "上一页", Margin = new Thickness(4, 0, 4, 0) };
        private readonly Button btnNext = new Button { Content = "下一页", Margin = new Thickness(4, 0, 4, 0) };
        private readonly TextBlock txtPage = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

        public event RoutedEventHandler OnGoToPage;

        public int PageIndex { get; set; }
        public int PageCount { get; set; }

        public PageControl()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(btnPrev);
            Children.Add(txtPage);
            Children.Add(btnNext);
            // PageIndex is one-based, so on page 3 of 5 the previous button requests index 1 and
            // the next button requests index 3.
            btnPrev.Click += (s, e) => GoToPage(PageIndex - 2);
            btnNext.Click += (s, e) => GoToPage(PageIndex);
        }

        /// <summary>
        /// 按服务端返回的页号（从 0 起）和总页数设置当前页和按钮状态
        /// </summary>
        public void SetPageButtonState(int pageNumber, int pageCount)
        {
            PageIndex = pageNumber + 1;
            PageCount = pageCount;
            txtPage.Text = PageIndex + "/" + PageCount;
            btnPrev.IsEnabled = PageIndex > 1;
            btnNext.IsEnabled = PageIndex < PageCount;
        }

        private void GoToPage(int index)
        {
            if (index >= 0 && index < PageCount && OnGoToPage != null)
            {
                // The index is boxed as sender, so handlers must unbox it as int.
                OnGoToPage(index, new RoutedEventArgs());
            }
        }
    }
}
