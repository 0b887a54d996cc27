/*
 * Shows a paged grid of course items fetched as JSON from the remote server, with text, category
 * and material-package search and three sort orders. A new list goes through DisposeWebListData
 * and then InitWebListData, which sizes the page from the window, bumps listVersion and sends an
 * asynchronous queryPage request; scrolling near the bottom reuses that size and version to append
 * the next page. ConvertToMaterialInfo turns each record into the data of a MeteriaCourseItem.
 * DownloadImageAsync saves the chosen item's files locally and records it in AppUtil.LocalJObjects
 * and a list file. InsertImage then hands the record over through a temp file and ends the process
 * once that file is gone.
 */
namespace Drabenex.Course.WPF.CoursePageLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Drabenex.Course.WPF.CourseLibrary;

    /// <summary>
    ///     MeterialCourseWebControl.xaml 的交互逻辑
    /// </summary>
    public partial class MeterialCourseWebControl
    {
        /// <summary>
        ///     全库搜索标记
        /// </summary>
        public bool IsSearchAll = false;

        /// <summary>
        ///     以图搜图标记
        /// </summary>
        public bool IsSearchByPic = false;

        /// <summary>
        ///     加载锁
        /// </summary>
        private bool isLoading = false;

        /// <summary>
        ///     快速点击判断    
        /// </summary>
        private static DateTime? _lastClickTime = null;

        /// <summary>
        ///     鼠标快速滚动判断    
        /// </summary>
        private const int MaxClickInterval = 200;

        /// <summary>
        ///     是否作用于其他组件
        ///     用于判断以前或以后滚动优化用
        /// </summary>
        private bool isScroll = false;

        /// <summary>
        ///     当前搜索页码
        /// </summary>
        private int currentPageNumber = 0;

        /// <summary>
        ///     当前列表的每页个数：由窗口大小算出，滚动追加沿用
        /// </summary>
        private string listPageSize = "30";

        /// <summary>
        ///     当前列表的编号：每个新列表加一，旧列表的请求返回时不再加入
        /// </summary>
        private int listVersion = 0;

        /// <summary>
        ///     根据图片搜索
        /// </summary>
        public string PicId { get; set; }

        /// <summary>
        ///     排序
        /// </summary>
        public string SortString = "postDate";

        /// <summary>
        ///     素材ItemList集合
        /// </summary>
        private List<MeteriaCourseItem> MeteriaCourseItemList = new List<MeteriaCourseItem>();

        /// <summary>
        ///     当前选中文件
        /// </summary>
        private MeteriaCourseItem CurrentMeteriaCourseItem;

        /// <summary>
        ///     防止重复下载
        /// </summary>
        private bool isdownloading = false;

        /// <summary>
        ///     搜索文本
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        ///     构造函数
        /// </summary>
        public MeterialCourseWebControl()
        {
            // InitializeComponent must run first, because every handler below is attached to
            // elements it creates from the XAML.
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(this.MeterialCourseWebControl_Loaded);
            // A left click anywhere in the control closes the search popups and pulls focus off
            // the search box. Child handlers that set e.Handled, such as imgXiaLa, keep this
            // handler from undoing what they just opened.
            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.MeterialCourseWebControl_MouseLeftButtonDown);

            //搜索事件绑定
            this.txtSearch.TextChanged += new TextChangedEventHandler(this.txtSearch_TextChanged);
            // Clicking the search label runs a search with the current text in the current mode,
            // either the whole library or the current category.
            this.tbSearch.MouseLeftButtonDown += new MouseButtonEventHandler(this.imgSearchButton_MouseLeftButtonDown);
            this.imgXiaLa.MouseLeftButtonDown += new MouseButtonEventHandler(this.imgXiaLa_MouseLeftButtonDown);

            //分页事件绑定
            this.pageControl.OnGoToPage += new RoutedEventHandler(this.pageControl_OnGoToPage);

            //搜索排序
            this.tbLiulanliang.MouseLeftButtonDown += new MouseButtonEventHandler(this.tbLiulanliang_MouseLeftButtonDown);
            this.tbShiyongliang.MouseLeftButtonDown += new MouseButtonEventHandler(this.tbShiyongliang_MouseLeftButtonDown);
            this.tbRiqi.MouseLeftButtonDown += new MouseButtonEventHandler(this.tbRiqi_MouseLeftButtonDown);

            // Appends the next page when the list is scrolled close to its bottom.
            this.svWP.ScrollChanged += new ScrollChangedEventHandler(this.svWP_ScrollChanged);
            // Wheel turns over the page control switch whole pages instead of scrolling the list.
            this.pageControl.MouseWheel += new MouseWheelEventHandler(this.MeterialCourseWebControl_MouseWheel);

            Application.Current.MainWindow.SizeChanged += new SizeChangedEventHandler(this.MainWindow_SizeChanged);
        }

        /// <summary>
        ///     窗体大小变化
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the maximized state shows the right-hand search panel; normal and minimized
            // both collapse it.
            if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                spRightSearch.Visibility = Visibility.Visible;
            }
            else
            {
                spRightSearch.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        ///     ScrollChanged
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void svWP_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // While a request is in flight, further scroll events are ignored, so reaching the
            // bottom once sends at most one append request.
            if (this.isLoading)
            {
                return;
            }

            // Fires only on a downward scroll that leaves less than 50 units below the viewport.
            // For example, extent 2000, viewport 600 and offset 1360 leave 40, which loads the
            // next page.
            if (e.VerticalChange > 0 && (e.ExtentHeight - e.ViewportHeight - e.VerticalOffset) < 50)
            {
                // isScroll tells InitWebListData to append. It then keeps listPageSize,
                // listVersion and currentPageNumber instead of starting a new list, so the "0" and
                // "30" arguments below are ignored.
                this.isScroll = true;
                string classType = string.Empty;
                // With no category selected, an empty type code is sent.
                if (AppUtil.MaterialMainWindow.CurrentMeterialTypeItem != null)
                {
                    classType = AppUtil.MaterialMainWindow.CurrentMeterialTypeItem.MeterialImageTypeInfo.Code;
                }

                // The page number comes from currentPageNumber, which InitWebListData advanced
                // after the previous request. No DisposeWebListData runs, so the new items are
                // added after the existing ones.
                this.InitWebListData("0", "30", classType, this.SearchText, this.PicId);
                // The flag can be reset straight after the call because InitWebListData reads it
                // synchronously, before the request is sent.
                this.isScroll = false;
            }
        }

        /// <summary>
        ///     MouseWheel
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void MeterialCourseWebControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // 判断鼠标滚动速度
            if (_lastClickTime != null)
            {
                // _lastClickTime is static, so the 200 ms throttle is shared by every instance of
                // this control. A wheel event within 200 ms of the last accepted one is dropped.
                if (DateTime.Now.Subtract(_lastClickTime.Value).TotalMilliseconds <= MaxClickInterval)
                {
                    return;
                }
            }

            _lastClickTime = DateTime.Now;

            // PageIndex is one-based and GotoPage takes a zero-based index, and each 120-unit
            // notch moves one page, with negative Delta going to later pages. For example,
            // PageIndex 3 and Delta -120 give 3 - 1 + 1 = 3, the fourth page; Delta 240 gives 3 -
            // 1 - 2 = 0, the first page.
            int index = this.pageControl.PageIndex - 1 - e.Delta / 120;
            // Past the end, the index is clamped to the last page, unless that page is already
            // shown.
            if (index >= this.pageControl.PageCount)
            {
                if (this.pageControl.PageCount == this.pageControl.PageIndex)
                {
                    return;
                }

                this.GotoPage(this.pageControl.PageCount - 1);
            }
            else if (index < 0)
            {
                // Before the start, the index is clamped to the first page, unless that page is
                // already shown.
                if (1 == this.pageControl.PageIndex)
                {
                    return;
                }

                this.GotoPage(0);
            }
            else
            {
                // A delta under 120, such as 60, divides to zero and lands on the current page,
                // which is not reloaded.
                if (index == this.pageControl.PageIndex - 1)
                {
                    return;
                }

                this.GotoPage(index);
            }
        }

        /// <summary>
        ///     按照时间排序
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void tbRiqi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each sort handler stores the server sort key, highlights its own label with
            // DefaultColor1 and greys the other two with TopXXColor1. It then reloads from the
            // first page; InitWebListData reads SortString when it builds the request.
            this.SortString = "postDate";
            this.tbLiulanliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.tbShiyongliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.tbRiqi.Foreground = Application.Current.Resources["DefaultColor1"] as Brush;
            this.GotoPage();
        }

        /// <summary>
        ///     按照使用量排序
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void tbShiyongliang_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // usedNum sorts by use count; the steps are the same as for the date sort.
            this.SortString = "usedNum";
            this.tbLiulanliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.tbShiyongliang.Foreground = Application.Current.Resources["DefaultColor1"] as Brush;
            this.tbRiqi.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.GotoPage();
        }

        /// <summary>
        ///     按照浏览量排序
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void tbLiulanliang_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // readNum sorts by read count; the steps are the same as for the date sort.
            this.SortString = "readNum";
            this.tbLiulanliang.Foreground = Application.Current.Resources["DefaultColor1"] as Brush;
            this.tbShiyongliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.tbRiqi.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.GotoPage();
        }

        /// <summary>
        ///     跳转到指定页
        /// </summary>
        /// <param name="index">索引</param>
        private void GotoPage(int index = 0)
        {
            //以图搜图
            if (this.IsSearchByPic)
            {
                // In picture-search mode the requested index is ignored, and the list always
                // restarts at page 0 of the package in PicId, with no category or text filter.
                this.svWP.ScrollToTop();
                this.currentPageNumber = 0;
                this.DisposeWebListData();
                this.InitWebListData("0", "30", string.Empty, string.Empty, this.PicId);
                return;
            }

            // A PicId set without IsSearchByPic still filters by package, but this branch honours
            // the requested page index.
            if (!string.IsNullOrEmpty(this.PicId))
            {
                this.svWP.ScrollToTop();
                this.currentPageNumber = 0;
                this.DisposeWebListData();
                this.InitWebListData(index.ToString(), "30", string.Empty, string.Empty, this.PicId);
                return;
            }

            // Plain search uses the code of the selected type, or empty for no filter, together
            // with the current search text.
            string classType = string.Empty;

            if (AppUtil.MaterialMainWindow.CurrentMeterialTypeItem != null)
            {
                classType = AppUtil.MaterialMainWindow.CurrentMeterialTypeItem.MeterialImageTypeInfo.Code;
            }

            this.svWP.ScrollToTop();
            this.currentPageNumber = 0;
            // The list must be cleared first because InitWebListData adds to wpList; otherwise the
            // old items would stay ahead of the new page.
            this.DisposeWebListData();
            // The "30" is replaced inside InitWebListData by the size computed from the window,
            // because isScroll is false here.
            this.InitWebListData(index.ToString(), "30", classType, this.SearchText);
        }

        /// <summary>
        ///     分页控件跳转事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void pageControl_OnGoToPage(object sender, RoutedEventArgs e)
        {
            // The page control passes the target page index in sender rather than in the event
            // data.
            int index = Convert.ToInt32(sender);
            this.GotoPage(index);
        }

        /// <summary>
        ///     以图搜图
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void tbSearchByPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.IsSearchByPic = true;
            // A current item is required here: its package id becomes PicId, and later GotoPage
            // calls keep using it.
            this.PicId = this.CurrentMeteriaCourseItem.MaterialInfo.SucaibaoId;
            // The category and text filters are cleared so the result is the whole package.
            // IsSearchByPic stays set until a text search through imgSearchButton resets it.
            AppUtil.MaterialMainWindow.SetEmptyMeterialTypeItem();
            this.SetEmptySearchText();
            this.svWP.ScrollToTop();
            this.currentPageNumber = 0;
            this.DisposeWebListData();
            // The "60" is overwritten with the window-based size, as in every load that is not a
            // scroll append.
            this.InitWebListData("0", "60", string.Empty, string.Empty, this.PicId);
        }

        /// <summary>
        ///     搜索全库
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void dbQuanku_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The label shows the chosen mode. IsSearchAll makes imgSearchButton clear the
            // category and search the whole library.
            this.tbSearch.Text = "搜全库";

            //搜索全库
            this.IsSearchAll = true;

            //关闭popup
            this.popSearch2.IsOpen = false;
            this.popSearch.IsOpen = false;

            //收起combox纠正用popup
            this.popSearch.Visibility = Visibility.Collapsed;
            // Both popups are closed and collapsed, whichever one was open. Marking the event
            // handled keeps it from reaching this control's own MouseLeftButtonDown handler.
            this.popSearch2.Visibility = Visibility.Collapsed;

            //防止冒泡
            e.Handled = true;

            //执行搜索
            this.imgSearchButton_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        ///     搜索当前
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void dbDangqian_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This works like dbQuanku, but setting IsSearchAll to false keeps the search inside
            // the selected category.
            this.tbSearch.Text = "搜当前";

            //搜索当前
            this.IsSearchAll = false;

            //关闭popup
            this.popSearch2.IsOpen = false;
            this.popSearch.IsOpen = false;

            //收起combox纠正用popup
            this.popSearch.Visibility = Visibility.Collapsed;
            this.popSearch2.Visibility = Visibility.Collapsed;

            //防止冒泡
            e.Handled = true;

            //执行搜索
            this.imgSearchButton_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        ///     下拉combox展开
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void imgXiaLa_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each mode has its own popup: popSearch while the current category is searched,
            // popSearch2 while the whole library is searched.
            if (!this.IsSearchAll)
            {
                this.popSearch.IsOpen = true;
            }
            else
            {
                this.popSearch2.IsOpen = true;
            }

            // Handled stops the click from bubbling to this control, whose MouseLeftButtonDown
            // would call SettxtSearch_LostFocus and close the popup just opened.
            e.Handled = true;
        }

        /// <summary>
        ///     搜索图片
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void imgSearchButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This handler is also called with null arguments by the mode popups and the Enter
            // key, which works because neither sender nor e is read.
            this.SettxtSearch_LostFocus();
            // A text search always leaves picture-search mode, so GotoPage uses the text branch
            // afterwards.
            this.IsSearchByPic = false;
            this.PicId = string.Empty;
            if (this.IsSearchAll)
            {
                // Searching the whole library clears the category selection in the main window and
                // sends no type code.
                AppUtil.MaterialMainWindow.SetEmptyMeterialTypeItem();
                this.svWP.ScrollToTop();
                this.currentPageNumber = 0;
                this.DisposeWebListData();
                this.InitWebListData("0", "60", string.Empty, this.SearchText);
            }
            else
            {
                string classType = string.Empty;

                if (AppUtil.MaterialMainWindow.CurrentMeterialTypeItem != null)
                {
                    classType = AppUtil.MaterialMainWindow.CurrentMeterialTypeItem.MeterialImageTypeInfo.Code;
                }

                this.svWP.ScrollToTop();
                this.currentPageNumber = 0;
                this.DisposeWebListData();
                this.InitWebListData("0", "60", classType, this.SearchText);
            }
        }

        /// <summary>
        ///     搜索
        /// </summary>
        public void SetEmptySearchText()
        {
            // Putting the placeholder back fires txtSearch_TextChanged, which already maps it to
            // an empty SearchText. The explicit reset below keeps SearchText empty in any case.
            this.txtSearch.Text = "搜索";
            this.SearchText = string.Empty;
            this.SettxtSearch_LostFocus();
        }

        /// <summary>
        ///     搜索
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // SearchText mirrors the box, except that the placeholder counts as empty, so a search
            // with the placeholder showing sends no query.
            this.SearchText = this.txtSearch.Text;
            if (this.SearchText == "搜索")
            {
                this.SearchText = string.Empty;
            }
        }

        /// <summary>
        ///     焦点控制
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void MeterialCourseWebControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SettxtSearch_LostFocus();
        }

        /// <summary>
        ///     纠正combox
        /// </summary>
        public void SettxtSearch_LostFocus()
        {
            this.popSearch.IsOpen = false;
            this.popSearch2.IsOpen = false;

            //收起combox纠正用popup
            this.popSearch.Visibility = Visibility.Collapsed;
            this.popSearch2.Visibility = Visibility.Collapsed;

            // Moving focus to txtLostFocus takes it off the search box, so txtSearch_LostFocus can
            // restore the placeholder when the box is empty.
            this.txtLostFocus.Focus();
        }

        /// <summary>
        ///     加载完成
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void MeterialCourseWebControl_Loaded(object sender, EventArgs e)
        {
            // Date sorting is highlighted at load because SortString starts as postDate.
            this.tbLiulanliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.tbShiyongliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.tbRiqi.Foreground = Application.Current.Resources["DefaultColor1"] as Brush;
            this.SetWpWidth();
        }

        /// <summary>
        ///     SetWpWidth
        /// </summary>
        public void SetWpWidth()
        {
            int width = 0;

            //横版
            if (AppUtil.IsHorizontal)
            {
                // The panel width is snapped to a multiple of 320 in landscape. For example,
                // AppWidth 1000 gives 3 steps and a width of 960.
                width = Convert.ToInt32(AppUtil.AppWidth) / 320;
                this.wpList.Width = width * 320;
            }
            else
            {
                // Portrait uses 215-wide steps, so AppWidth 1000 gives 4 steps and a width of 860.
                width = Convert.ToInt32(AppUtil.AppWidth) / 215;
                this.wpList.Width = width * 215;
            }
        }

        /// <summary>
        ///     获取焦点
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void txtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            // Entering the box removes the placeholder so typing starts from empty.
            if (this.txtSearch.Text == "搜索")
            {
                this.txtSearch.Text = string.Empty;
            }
        }

        /// <summary>
        ///     失去焦点
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void txtSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving an empty box puts the placeholder back.
            if (this.txtSearch.Text == string.Empty)
            {
                this.txtSearch.Text = "搜索";
            }
        }

        /// <summary>
        ///     释放空间
        /// </summary>
        public void DisposeWebListData()
        {
            // This resets the scroll position and page counter and empties both wpList and
            // MeteriaCourseItemList, which hold the same items in the same order.
            this.svWP.ScrollToTop();
            this.currentPageNumber = 0;
            this.wpList.Children.Clear();
            foreach (MeteriaCourseItem info in this.MeteriaCourseItemList)
            {
                // It detaches exactly the three handlers that InitWebListData attached to each
                // item, and then disposes the item.
                info.MouseEnter -= new MouseEventHandler(this.MeteriaCourseItem_MouseEnter);
                info.MouseLeave -= new MouseEventHandler(this.MeteriaCourseItem_MouseLeave);
                info.MouseLeftButtonDown -= new MouseButtonEventHandler(this.MeteriaCourseItem_MouseLeftButtonDown);

                info.Dispose();
            }

            this.MeteriaCourseItemList.Clear();
            GC.Collect();
        }

        /// <summary>
        ///     初始化数据集合
        /// </summary>
        /// <param name="pageNumber">页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="classType">类型</param>
        /// <param name="searchText">搜索文本</param>
        /// <param name="picId">素材包Id</param>
        public void InitWebListData(string pageNumber = "0", string pageSize = "30", string classType = "", string searchText = "", string picId = "")
        {
            // A new list, as opposed to a scroll append, computes the page size from the window,
            // starts a new listVersion and sets the page counter from pageNumber. The pageSize
            // argument is always overwritten in this branch.
            if (!this.isScroll)
            {
                int columnNum = 0, rowNum = 0;

                // 横版
                if (AppUtil.IsHorizontal)
                {
                    // Landscape uses columns of 320 across the width less 20 and rows of 215 down
                    // the height less 60, plus one extra row. For example, AppWidth 1300 and
                    // AppHeight 800 give 1280 / 320 = 4 columns and 740 / 215 + 1 = 4 rows, so 16
                    // items per page.
                    columnNum = Convert.ToInt32((AppUtil.AppWidth - 20)) / 320;
                    rowNum = Convert.ToInt32((AppUtil.AppHeight - 60)) / 215 + 1;
                }
                else
                {
                    // Portrait swaps the two sizes: the same window gives 1280 / 215 = 5 columns
                    // and 740 / 320 + 1 = 3 rows, so 15 items.
                    columnNum = Convert.ToInt32((AppUtil.AppWidth - 20)) / 215;
                    rowNum = Convert.ToInt32((AppUtil.AppHeight - 60)) / 320 + 1;
                }

                pageSize = (columnNum * rowNum).ToString();
                this.listPageSize = pageSize;
                // Bumping the version makes any response still pending for an older list drop
                // itself in the completion handler.
                this.listVersion++;
                this.currentPageNumber = Convert.ToInt32(pageNumber);
            }
            else
            {
                // Appends reuse the size stored when the list was started, so every page of one
                // list is requested with the same size.
                pageSize = this.listPageSize;
            }

            // isLoading is cleared only in the completion handler, so the scroll handler stays
            // quiet until this response is handled.
            this.isLoading = true;
            string url = "http://" + AppUtil.AppRemoteServe + "/template/queryPage?pageNumber={0}&pageSize={1}&typeCode={2}&q={3}&isClient=true&isFlow=true";
            // The page number sent is currentPageNumber, not the pageNumber argument. The search
            // text is URL-escaped, and null is sent as an empty q.
            url = string.Format(url, this.currentPageNumber, pageSize, classType, Uri.EscapeDataString(searchText ?? string.Empty));

            if (!string.IsNullOrEmpty(picId))
            {
                // A package filter is added only for a non-empty picId.
                url = url + "&pacId=" + picId;
            }

            // Width and height are sent together, and only when PageWidth is set.
            if (!string.IsNullOrEmpty(AppUtil.PageWidth))
            {
                url = url + "&width=" + AppUtil.PageWidth;
                url = url + "&height=" + AppUtil.PageHeight;
            }

            url = url + "&minicoursepagecount=1";

            //排序
            url = url + "&sort=" + this.SortString;

            WebClient client = AppUtil.CreateWebClient();
            // The version is captured for this request, and the handler compares it with the live
            // listVersion.
            int version = this.listVersion;

            // WebClient raises this event through the synchronization context of the thread that
            // started the call. On the WPF UI thread that means the handler can touch the controls
            // directly.
            client.OpenReadCompleted += delegate(object o, OpenReadCompletedEventArgs e)
            {
                // 已被新列表取代的请求不再加入
                if (version != this.listVersion)
                {
                    // A stale response returns before it touches isLoading, which the newer
                    // request still owns.
                    return;
                }

                // A failed request adds nothing and shows no message; only isLoading is reset.
                if (e.Error == null)
                {
                    JObject json = null;
                    try
                    {
                        using (StreamReader sr = new StreamReader(e.Result))
                        {
                            json = JsonConvert.DeserializeObject(sr.ReadToEnd()) as JObject;
                        }

                        // The status is compared as text. Any other status leaves the list and the
                        // counters unchanged.
                        if (json["status"].ToString() == "200")
                        {
                            this.psbar.Visibility = Visibility.Collapsed;
                            // The total match count is shown as text and reused below to tell an
                            // empty result from a non-empty one.
                            this.tbSearchCount.Text = json["data"]["result"]["totalElements"].ToString();

                            //分页
                            this.pageControl.SetPageButtonState(Convert.ToInt32(json["data"]["result"]["number"].ToString()), Convert.ToInt32(json["data"]["result"]["totalPages"].ToString()));
                            // Zero matches show tipImage. Otherwise each returned record becomes a
                            // MeteriaCourseItem, appended to both wpList and
                            // MeteriaCourseItemList.
                            if (this.tbSearchCount.Text != "0")
                            {
                                this.tipImage.Visibility = Visibility.Collapsed;
                                var content = json["data"]["result"]["content"].ToList();
                                foreach (var obj in content)
                                {
                                    // ConvertToMaterialInfo throws on a record with a missing
                                    // field. The catch below then reports a connection failure,
                                    // and items already added from this page stay in the list.
                                    MeterialCourseInfo info = this.ConvertToMaterialInfo(obj);
                                    MeteriaCourseItem courseItem = new MeteriaCourseItem();

                                    courseItem.MouseEnter += new MouseEventHandler(this.MeteriaCourseItem_MouseEnter);
                                    courseItem.MouseLeave += new MouseEventHandler(this.MeteriaCourseItem_MouseLeave);
                                    // These three subscriptions are the ones DisposeWebListData
                                    // removes.
                                    courseItem.MouseLeftButtonDown += new MouseButtonEventHandler(this.MeteriaCourseItem_MouseLeftButtonDown);

                                    courseItem.MaterialInfo = info;
                                    // The card loads its thumbnail from the server URL, or from
                                    // the fallback that ConvertToMaterialInfo puts in when the
                                    // record has none.
                                    courseItem.SetUrl(info.SuoluetuUrl);
                                    this.wpList.Children.Add(courseItem);
                                    this.MeteriaCourseItemList.Add(courseItem);
                                }

                                // 新列表选中第一项，滚动追加保留用户的选择
                                if (!this.MeteriaCourseItemList.Contains(this.CurrentMeteriaCourseItem))
                                {
                                    // After DisposeWebListData the old selection is no longer in
                                    // the list, so the first item gets selected; on a scroll
                                    // append it is still there and stays selected. The null event
                                    // argument is fine because the handler only reads sender.
                                    this.MeteriaCourseItem_MouseLeftButtonDown(this.MeteriaCourseItemList[0], null);
                                }
                            }
                            else
                            {
                                this.tipImage.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        // Any exception while reading or parsing the response, or while building
                        // items, ends up here.
                        this.psbar.Visibility = Visibility.Collapsed;
                        MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                    }
                }

                // This line is reached for successful, failed and non-200 responses alike, which
                // re-enables scroll appends.
                this.isLoading = false;
            };

            // The request is asynchronous, so the counter below is advanced before the response
            // arrives.
            client.OpenReadAsync(new Uri(url));
            // The counter now names the page the next scroll append will ask for. For example,
            // GotoPage(2) requests page 2 and leaves 3 for the next append.
            this.currentPageNumber = this.currentPageNumber + 1;
        }

        /// <summary>
        ///     MeteriaCourseItem_MouseLeftButtonDown
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void MeteriaCourseItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This handler is also called directly with a null event after a load.
            MeteriaCourseItem info = sender as MeteriaCourseItem;
            // Clicking the selected item again changes nothing.
            if (this.CurrentMeteriaCourseItem == info)
            {
                return;
            }

            if (this.CurrentMeteriaCourseItem != null)
            {
                // SetUnselected and the IsSelected flag are updated together, so the flag matches
                // what the item shows.
                this.CurrentMeteriaCourseItem.SetUnselected();
                this.CurrentMeteriaCourseItem.IsSelected = false;
            }

            if (!info.IsSelected)
            {
                info.SetSelected();
                info.IsSelected = true;
                this.CurrentMeteriaCourseItem = info;
            }
        }

        /// <summary>
        ///     鼠标离开
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void MeteriaCourseItem_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as MeteriaCourseItem).SetMouseLeave();
        }

        /// <summary>
        ///     鼠标进入
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void MeteriaCourseItem_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as MeteriaCourseItem).SetMouseEnter();
        }

        /// <summary>
        ///     转化为素材信息实体类
        /// </summary>
        /// <param name="obj">json对象</param>
        /// <returns>素材信息实体类</returns>
        private MeterialCourseInfo ConvertToMaterialInfo(JToken obj)
        {
            // Parsing the token's text gives an independent JObject, so the URL defaults written
            // below do not change the response tree. Neither do the local paths that
            // DownloadImageAsync writes later.
            JObject json = JsonConvert.DeserializeObject(obj.ToString()) as JObject;

            MeterialCourseInfo info = new MeterialCourseInfo();
            // Every field is read by calling ToString on the indexer, so each listed key must
            // exist; a missing one throws.
            info.Id = json["id"].ToString();
            info.Name = json["name"].ToString();
            info.Jiage = json["price"].ToString();

            // 类型
            info.LeibieId = json["typeCode"].ToString();
            info.Leibie = json["typeName"].ToString();
            info.SearchWords = json["searchWords"].ToString();
            info.Biaoqian = json["tip"].ToString();

            // Empty URLs are replaced with fixed fallback addresses on the picture and web hosts,
            // both in info and in the stored JsonEntity.
            if (json["smallUrl"].ToString() == string.Empty)
            {
                json["smallUrl"] = "http://" + AppUtil.PicUrl + "/works/14199/90798/sampleuser/Course20150423093338/03645644-4b45-4711-8630-48d5670dbe5c.jpg";
            }

            if (json["linkUrl"].ToString() == string.Empty)
            {
                json["linkUrl"] = "http://" + AppUtil.WwwUrl + "/course/detail/5538ab680cf24331ca4e8743.html";
            }

            if (json["url"].ToString() == string.Empty)
            {
                json["url"] = "http://" + AppUtil.PicUrl + "/works/14255/33757/00000000000/Course20150421090948/1d64a61e-4afe-4776-b0c2-6b2426f027ad.png";
            }

            //缩略图预览 实体图
            info.SuoluetuUrl = json["smallUrl"].ToString();
            info.PrewUrl = json["linkUrl"].ToString();
            info.EntityUrl = json["url"].ToString();

            //微课模型素材缩略图URL
            info.TmplShutUrl = json["linkShortUrl"].ToString();

            // JsonEntity is the same object that DownloadImageAsync later rewrites with local
            // paths and saves.
            info.JsonEntity = json;

            //预览图片类型
            info.PrewFileType = info.PrewUrl.Substring(info.PrewUrl.LastIndexOf("."));

            //缩略图片类型
            info.SmallFileType = info.SuoluetuUrl.Substring(info.SuoluetuUrl.LastIndexOf("."));

            //实体图片类型
            info.EntityFileType = info.EntityUrl.Substring(info.EntityUrl.LastIndexOf("."));
            info.SucaibaoId = json["pacId"].ToString();
            info.SucaibaoName = json["pacName"].ToString();

            info.Gongyingshang = json["orgName"].ToString();
            // Width and height must be integer strings, or Convert.ToInt32 throws.
            info.Width = Convert.ToInt32(json["width"].ToString());
            info.Height = Convert.ToInt32(json["height"].ToString());

            info.pages = json["pages"].ToString();
            info.usedNum = json["usedNum"].ToString();
            info.readNum = json["readNum"].ToString();
            info.desc = json["desc"].ToString();

            // 日期转换
            if (!string.IsNullOrEmpty(json["postDate"].ToString()))
            {
                info.Fabushijian = DateTime.Parse(json["postDate"].ToString());
            }

            return info;
        }

        /// <summary>
        ///     DownloadImageAsync
        /// </summary>
        /// <param name="courseItem">courseItem</param>
        /// <param name="reh">reh</param>
        public void DownloadImageAsync(MeteriaCourseItem courseItem, RoutedEventHandler reh)
        {
            // isdownloading allows one download at a time, and a call made while one runs is
            // ignored. Each handled outcome below clears the flag again.
            if (this.isdownloading)
            {
                return;
            }

            this.isdownloading = true;

            JObject json = null;

            // 下载素材
            MeteriaCourseItem DownloadMeteriaCourseItem = null;

            // 判断是否存在指定下载素材
            if (courseItem != null)
            {
                // An explicit item wins; otherwise the current selection is downloaded.
                DownloadMeteriaCourseItem = courseItem;
            }
            else
            {
                DownloadMeteriaCourseItem = this.CurrentMeteriaCourseItem;
            }

            if (DownloadMeteriaCourseItem != null)
            {
                // 本地目录
                if (!Directory.Exists(AppUtil.AppoobCoursePrewFolderPath))
                {
                    Directory.CreateDirectory(AppUtil.AppoobCoursePrewFolderPath);
                }

                if (!Directory.Exists(AppUtil.AppoobCourseEntityFolderPath))
                {
                    Directory.CreateDirectory(AppUtil.AppoobCourseEntityFolderPath);
                }

                if (!Directory.Exists(AppUtil.AppoobCourseSmallFolderPath))
                {
                    Directory.CreateDirectory(AppUtil.AppoobCourseSmallFolderPath);
                }

                // 文件目录
                string localEntityPath = AppUtil.AppoobCourseEntityFolderPath + DownloadMeteriaCourseItem.MaterialInfo.Id + DownloadMeteriaCourseItem.MaterialInfo.EntityFileType;
                string localSmallPath = AppUtil.AppoobCourseSmallFolderPath + DownloadMeteriaCourseItem.MaterialInfo.Id + DownloadMeteriaCourseItem.MaterialInfo.SmallFileType;

                // 下载缩略图；下载失败时记录保留服务端的缩略图地址
                bool smallSaved = false;
                try
                {
                    WebClient smallClient = AppUtil.CreateWebClient();
                    // This runs synchronously on the UI thread. Any failure is swallowed and
                    // smallSaved stays false, so the saved JSON keeps the server thumbnail URL.
                    smallClient.DownloadFile(DownloadMeteriaCourseItem.MaterialInfo.SuoluetuUrl, localSmallPath);
                    smallSaved = true;
                }
                catch (System.Exception)
                {
                }

                try
                {
                    WebClient usedClient = AppUtil.CreateWebClient();
                    // The use count is raised on the server before the main file is fetched. If
                    // that call fails or returns another status, nothing more is downloaded.
                    string res = usedClient.DownloadString("http://" + AppUtil.AppRemoteServe + "/template/addUsedNum?ids=" + DownloadMeteriaCourseItem.MaterialInfo.Id);
                    JObject reobj = JsonConvert.DeserializeObject(res) as JObject;
                    if (reobj["status"].ToString() != "200")
                    {
                        MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                        this.isdownloading = false;
                        return;
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                    this.isdownloading = false;
                    return;
                }

                // 下载实体图
                Popup popup = new Popup();
                popup.HorizontalOffset = Application.Current.MainWindow.Left;
                popup.VerticalOffset = Application.Current.MainWindow.Top;
                popup.AllowsTransparency = true;
                BusyIndicator busyIndicator = new BusyIndicator();
                popup.Child = busyIndicator;

                WebClient wc = AppUtil.CreateWebClient();
                // Progress and completion events are raised on the UI thread that started the
                // download, so the indicator and popup can be updated directly.
                wc.DownloadProgressChanged += (sender, args) =>
                {
                    busyIndicator.SetProgressPercentage(args.ProgressPercentage);
                };

                wc.DownloadFileCompleted += (sender, args) =>
                {
                    if (args.Error != null)
                    {
                        popup.IsOpen = false;
                        MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                        this.isdownloading = false;
                        return;
                    }
                    else
                    {
                        // This is the item's own JsonEntity, so the local paths written next also
                        // change the item in memory.
                        json = DownloadMeteriaCourseItem.MaterialInfo.JsonEntity;

                        // 添加路径
                        if (smallSaved)
                        {
                            // The thumbnail path is switched only when that file was saved; the
                            // main file path is always switched.
                            json["smallUrl"] = localSmallPath;
                        }
                        json["url"] = localEntityPath;

                        // LocalJObjects holds one entry per id. A new id is appended to the list
                        // file; a known id has its entry replaced and moved to the end, and the
                        // whole file is rewritten from the collection. Each record is written
                        // followed by ^^^^^ and a line break.
                        JObject data = AppUtil.LocalJObjects.FirstOrDefault(k => k["id"].ToString() == json["id"].ToString());
                        if (data == null)
                        {
                            AppUtil.LocalJObjects.Add(json);
                            using (StreamWriter sw = new StreamWriter(File.Open(AppUtil.AppoobCourseListInfoPath, FileMode.Append)))
                            {
                                sw.WriteLine(json.ToString() + "^^^^^");
                            }
                        }
                        else
                        {
                            AppUtil.LocalJObjects.Remove(data);
                            AppUtil.LocalJObjects.Add(json);
                            using (StreamWriter sw = new StreamWriter(File.Open(AppUtil.AppoobCourseListInfoPath, FileMode.Create)))
                            {
                                foreach (JObject item in AppUtil.LocalJObjects)
                                {
                                    sw.WriteLine(item.ToString() + "^^^^^");
                                }
                            }
                        }

                        popup.IsOpen = false;
                        this.isdownloading = false;
                        if (reh != null)
                        {
                            // The caller gets the updated JObject as sender and a null event
                            // argument.
                            reh(json, null);
                        }
                    }
                };

                // The main download starts asynchronously. The title, the zero progress and the
                // popup are set right after, before any progress event can run on this thread.
                wc.DownloadFileAsync(new Uri(DownloadMeteriaCourseItem.MaterialInfo.EntityUrl), localEntityPath);
                busyIndicator.SetProgressTitle("正在下载：" + DownloadMeteriaCourseItem.MaterialInfo.Name);
                busyIndicator.SetProgressPercentage(0);
                popup.IsOpen = true;
            }
            else
            {
                // There is no explicit item and no selection, so there is nothing to download.
                this.isdownloading = false;
            }
        }

        /// <summary>
        ///     插入
        /// </summary>
        /// <param name="courseItem">MeteriaCourseItem</param>
        public void InsertImage(MeteriaCourseItem courseItem)
        {
            // 下载到本地
            this.DownloadImageAsync(courseItem, delegate(object e, RoutedEventArgs reg)
            {
                // This callback runs only after a successful download and receives the saved
                // JObject as sender.
                JObject json = e as JObject;
                if (json != null)
                {
                    // 本地目录
                    if (!Directory.Exists(AppUtil.AppoobCourseTempPath))
                    {
                        Directory.CreateDirectory(AppUtil.AppoobCourseTempPath);
                    }

                    // 生成临时文件
                    string tempPathName = AppUtil.AppoobCourseTempPath + Guid.NewGuid().ToString();

                    using (StreamWriter sw = File.CreateText(tempPathName))
                    {
                        // The temp file holds the full record, including the local file paths.
                        sw.Write(json.ToString());
                    }

                    // 程序关闭
                    Application.Current.MainWindow.Hide();
                    // The window is hidden, not closed; HideMe keeps the process alive until the
                    // temp file disappears.
                    this.HideMe(tempPathName);
                }
            });
        }

        /// <summary>
        ///     隐藏
        /// </summary>
        /// <param name="temppath">临时文件路径</param>
        private void HideMe(string temppath)
        {
            // The timer polls for the temp file and kills the current process once the file no
            // longer exists; nothing stops the timer before that.
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += delegate(object s, EventArgs args)
            {
                if (!File.Exists(temppath))
                {
                    Process.GetCurrentProcess().Kill();
                }
            };

            // TimeSpan(long) counts 100-nanosecond ticks, so this interval is 300 ticks.
            dispatcherTimer.Interval = new TimeSpan(300);
            dispatcherTimer.Start();
        }

        /// <summary>
        ///     回车搜索
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter runs the same search as the search label, in the current mode.
                this.imgSearchButton_MouseLeftButtonDown(null, null);
            }
        }

        /// <summary>
        ///     鼠标进入
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void bdSearch_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = Application.Current.Resources["DefaultColor2"] as Brush;
            // Hovering colours the search border and the mode label with DefaultColor2.
            this.tbSearch.Foreground = Application.Current.Resources["DefaultColor2"] as Brush;
        }

        /// <summary>
        ///     鼠标离开
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void bdSearch_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = Application.Current.Resources["XXBackColor1"] as Brush;
            // Leaving restores both to XXBackColor1.
            this.tbSearch.Foreground = Application.Current.Resources["XXBackColor1"] as Brush;
        }
    }
}
