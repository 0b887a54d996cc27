/*
 * Lists material images from a remote server in a wrap panel of 172-pixel tiles, with a detail
 * pane and an embedded browser preview for the selected tile. Each list request goes through
 * InitWebListData, reached from search, sort, tag, picture-search, page-control and mouse-wheel
 * handlers, or from the scroll handler, which appends the next page instead of replacing the list.
 * The fields isLoading, isScroll, isGoPage, currentPageNumber and listVersion tie those calls
 * together, and a response is dropped when a newer list has started meanwhile. Inserting downloads
 * the selected image, writes its JSON to a temporary file, hides the main window and kills the
 * process once that file is gone.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sashulin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Drabenex.Course.WPF.CourseTestLets;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    public partial class MeterialImageWebControl : UserControl
    {
        /// <summary>
        /// Static, so one mouse-wheel throttle is shared by every instance of this control.
        /// </summary>
        private static DateTime? _lastClickTime;
        private const int MaxClickInterval = 200;

        /// <summary>
        /// The tile shown in the detail pane; a null item passed to DownloadImageAsync falls back
        /// to it, and tbSearchByPic reads it without a null check.
        /// </summary>
        private MeterialImageItem CurrentMeterialImageItem;

        public string SearchTip { get; set; }
        public string SearchText { get; set; }
        public string PicId { get; set; }
        public bool IsSearchAll = false;
        /// <summary>
        /// Set by a picture-search click and cleared after the first response with status 200, so
        /// only the first request of such a list forces page 0.
        /// </summary>
        public bool IsSearchByPic = false;

        /// <summary>
        /// Sent as the sort parameter of every list request; the three sort labels switch it
        /// between postDate, usedNum and readNum.
        /// </summary>
        public string SortString = "postDate";
        /// <summary>
        /// Set by GotoPage and reset by the InitWebListData call it makes, so only lists opened
        /// through GotoPage keep SearchTip as their tag.
        /// </summary>
        private bool isGoPage = false;
        /// <summary>
        /// True from the start of a list request until its callback runs, so scroll events during a
        /// load cannot start another request.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// True only while svWP_ScrollChanged is running, which tells InitWebListData to append
        /// rather than start a new list.
        /// </summary>
        private bool isScroll = false;
        /// <summary>
        /// Number of the next page to request; InitWebListData resets it for a new list and
        /// increments it after every request.
        /// </summary>
        private int currentPageNumber = 0;
        /// <summary>
        /// 当前列表的每页个数：由窗口大小算出，滚动追加沿用
        /// </summary>
        private string listPageSize = "30";
        /// <summary>
        /// 当前列表打开时带的标签：滚动追加沿用
        /// </summary>
        private string listSearchTip = "";
        /// <summary>
        /// 当前列表的编号：每个新列表加一，旧列表的请求返回时不再加入
        /// </summary>
        private int listVersion = 0;
        /// <summary>
        /// Mirrors the tiles in wpList so DisposeWebListData can unhook and dispose each one.
        /// </summary>
        private List<MeterialImageItem> MeterialImageItemList = new List<MeterialImageItem>();

        /// <summary>
        /// 是否正在下载
        /// </summary>
        private bool isdownloading = false;

        #region 初始化
        public MeterialImageWebControl()
        {
            InitializeComponent();
            // Handlers are attached here rather than in markup; the search-box focus, key and
            // hover handlers further down are not attached in this constructor.
            this.Loaded += new RoutedEventHandler(MeterialImageWebControl_Loaded);

            this.MouseLeftButtonDown += new MouseButtonEventHandler(MeterialImageWebControl_MouseLeftButtonDown);
            this.bdInsert.MouseLeftButtonDown += new MouseButtonEventHandler(bdInsert_MouseLeftButtonDown);
            this.txtSearch.TextChanged += new TextChangedEventHandler(txtSearch_TextChanged);
            this.pageControl.OnGoToPage += new RoutedEventHandler(pageControl_OnGoToPage);

            this.tbSearch.MouseLeftButtonDown += new MouseButtonEventHandler(imgSearchButton_MouseLeftButtonDown);
            this.imgXiaLa.MouseLeftButtonDown += new MouseButtonEventHandler(imgXiaLa_MouseLeftButtonDown);
            this.tbSearchByPic.MouseLeftButtonDown += new MouseButtonEventHandler(tbSearchByPic_MouseLeftButtonDown);

            this.tbLiulanliang.MouseLeftButtonDown += new MouseButtonEventHandler(tbLiulanliang_MouseLeftButtonDown);
            this.tbShiyongliang.MouseLeftButtonDown += new MouseButtonEventHandler(tbShiyongliang_MouseLeftButtonDown);
            this.tbRiqi.MouseLeftButtonDown += new MouseButtonEventHandler(tbRiqi_MouseLeftButtonDown);

            // Scrolling the tile list appends pages, while the wheel over the page control changes
            // pages.
            this.svWP.ScrollChanged += new ScrollChangedEventHandler(svWP_ScrollChanged);
            this.pageControl.MouseWheel += new MouseWheelEventHandler(MeterialImageWebControl_MouseWheel);
        }

        /// <summary>
        /// Appends the next page when the user scrolls down to near the bottom, using the same
        /// filters the current list was opened with.
        /// </summary>
        void svWP_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (isLoading)
            {
                return;
            }
            isScroll = true;
            if (e.VerticalChange > 0)
            {
                // Fires once the visible bottom is within 50 pixels of the end of the content; for
                // example, extent 2000, viewport 600 and offset 1360 leave 40.
                if (e.ExtentHeight - e.ViewportHeight - e.VerticalOffset < 50)
                {
                    if (IsSearchByPic)
                    {
                        // The page number and page size given here are ignored, because with
                        // isScroll set InitWebListData uses currentPageNumber and listPageSize.
                        InitWebListData("0", "30", "", "", this.PicId);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(this.PicId))
                        {
                            InitWebListData("", "30", "", "", PicId);
                        }
                        else
                        {
                            string classType = "";
                            if (AppUtil.MaterialMainWindow.CurrentMeterialTypeItem != null)
                            {
                                classType = AppUtil.MaterialMainWindow.CurrentMeterialTypeItem.MeterialImageTypeInfo.Code;
                            }
                            InitWebListData("", "30", classType, this.SearchText, "");
                        }
                    }
                }
            }
            // Reset right after the synchronous call, so InitWebListData saw isScroll only while
            // deciding between appending and starting over.
            isScroll = false;
        }
        /// <summary>
        /// Turns each wheel notch (a Delta of 120) into a one-page step, clamped to the page range
        /// and throttled to one step per 200 ms.
        /// </summary>
        private void MeterialImageWebControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {

            // Events arriving within MaxClickInterval milliseconds of the last accepted one are
            // ignored.
            if (_lastClickTime.HasValue && DateTime.Now.Subtract(_lastClickTime.Value).TotalMilliseconds <= MaxClickInterval)
            {
                return;
            }

            _lastClickTime = DateTime.Now;

            // PageIndex is one-based and GotoPage takes a zero-based index; with PageIndex 3, a
            // downward notch (Delta -120) gives 3 - 1 + 1 = 3, the fourth page.
            int index = this.pageControl.PageIndex - 1 - e.Delta / 120;

            if (index >= this.pageControl.PageCount)
            {
                // Past the end: nothing to do when there are no pages or the last page is already
                // shown, otherwise jump to the last page.
                if (this.pageControl.PageCount == 0 || this.pageControl.PageCount == this.pageControl.PageIndex)
                    return;
                GotoPage(this.pageControl.PageCount - 1);
            }
            else if (index < 0)
            {
                // Before the start: stays put when already on the first page, otherwise jumps to
                // page 0.
                if (1 == this.pageControl.PageIndex)
                    return;
                GotoPage(0);
            }
            else
            {
                // Same page as now, so no request is made.
                if (index == this.pageControl.PageIndex - 1)
                    return;
                GotoPage(index);
            }
        }

        /// <summary>
        /// The three sort labels share one pattern: set SortString, highlight the chosen label with
        /// DefaultColor1 and the other two with TopXXColor1, then reload from page 0 with the
        /// current filters.
        /// </summary>
        private void tbRiqi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SortString = "postDate";
            this.tbLiulanliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.tbShiyongliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.tbRiqi.Foreground = Application.Current.Resources["DefaultColor1"] as Brush;
            GotoPage(0);
        }
        private void tbShiyongliang_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SortString = "usedNum";
            this.tbLiulanliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.tbShiyongliang.Foreground = Application.Current.Resources["DefaultColor1"] as Brush;
            this.tbRiqi.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            GotoPage(0);
        }
        private void tbLiulanliang_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SortString = "readNum";
            this.tbLiulanliang.Foreground = Application.Current.Resources["DefaultColor1"] as Brush;
            this.tbShiyongliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            this.tbRiqi.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            GotoPage(0);
        }

        /// <summary>
        /// Loads page index of the current filters. Clicking a package search always goes to page
        /// 0.
        /// </summary>
        private void GotoPage(int index = 0)
        {
            // Marks the request as a GotoPage one so InitWebListData keeps SearchTip as the list's
            // tag.
            isGoPage = true;
            if (IsSearchByPic)
            {
                // During the first load of a picture search the index is ignored and page 0 is
                // requested.
                InitWebListData("0", "30", "", "", this.PicId);
            }
            else
            {
                // After that first load, paging stays inside the picture's package through PicId.
                if (!string.IsNullOrEmpty(PicId))
                {
                    InitWebListData(index.ToString(), "30", "", "", PicId);
                }
                else
                {
                    string classType = "";
                    if (AppUtil.MaterialMainWindow.CurrentMeterialTypeItem != null)
                    {
                        classType = AppUtil.MaterialMainWindow.CurrentMeterialTypeItem.MeterialImageTypeInfo.Code;
                    }
                    // Without a picture filter, the list is filtered by the type selected in the
                    // main window and the search text.
                    InitWebListData(index.ToString(), "30", classType, this.SearchText, "");
                }
            }
        }

        /// <summary>
        /// Starts a list of the items that share the selected item's SucaibaoId, clearing the type
        /// selection and the search text first.
        /// </summary>
        private void tbSearchByPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsSearchByPic = true;
            PicId = this.CurrentMeterialImageItem.MaterialInfo.SucaibaoId;
            AppUtil.MaterialMainWindow.SetEmptyMeterialTypeItem();
            SetEmptySearchText();
            // Not routed through GotoPage, so isGoPage stays false and no tag is applied to this
            // list.
            InitWebListData("0", "60", "", "", PicId);
        }
        /// <summary>
        /// Switches the search mode to the whole library and runs the search at once; the two mode
        /// handlers differ only in the label text and IsSearchAll.
        /// </summary>
        private void dbQuanku_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tbSearch.Text = "搜全库";
            IsSearchAll = true;
            popSearch2.IsOpen = false;
            popSearch.IsOpen = false;
            popSearch.Visibility = System.Windows.Visibility.Hidden;
            popSearch2.Visibility = System.Windows.Visibility.Hidden;
            // Marking the event handled keeps it from bubbling to the control's own
            // MouseLeftButtonDown handler.
            e.Handled = true;
            imgSearchButton_MouseLeftButtonDown(null, null);
        }

        private void dbDangqian_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tbSearch.Text = "搜当前";
            IsSearchAll = false;
            popSearch2.IsOpen = false;
            popSearch.IsOpen = false;
            popSearch.Visibility = System.Windows.Visibility.Hidden;
            popSearch2.Visibility = System.Windows.Visibility.Hidden;
            e.Handled = true;
            imgSearchButton_MouseLeftButtonDown(null, null);
        }
        /// <summary>
        /// Opens the mode menu; popSearch is used in current-type mode and popSearch2 in
        /// whole-library mode.
        /// </summary>
        private void imgXiaLa_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsSearchAll)
            {
                popSearch.IsOpen = true;
            }
            else
            {
                popSearch2.IsOpen = true;
            }
            // Handled so the control-level handler, which closes both popups, does not run for
            // this same click.
            e.Handled = true;
        }

        /// <summary>
        /// Runs a text search from page 0; the sender and event args are never read, so callers
        /// pass null for both.
        /// </summary>
        private void imgSearchButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A text search drops any tag and picture filter left from earlier lists.
            this.SearchTip = "";
            SettxtSearch_LostFocus();
            IsSearchByPic = false;
            this.PicId = "";
            if (IsSearchAll)
            {
                // Whole-library mode clears the selected type, so the request has no typeCode.
                AppUtil.MaterialMainWindow.SetEmptyMeterialTypeItem();
                InitWebListData("0", "60", "", this.SearchText);
            }
            else
            {
                string classType = "";
                if (AppUtil.MaterialMainWindow.CurrentMeterialTypeItem != null)
                {
                    classType = AppUtil.MaterialMainWindow.CurrentMeterialTypeItem.MeterialImageTypeInfo.Code;
                }
                InitWebListData("0", "60", classType, this.SearchText);
            }
        }

        /// <summary>
        /// Shows text in the search box but searches with value, which defaults to text when empty.
        /// </summary>
        public void SetSearchText(string text, string value = "")
        {
            if (string.IsNullOrEmpty(value))
            {
                value = text;
            }
            this.txtSearch.Text = text;
            // Assigned after the Text change, because txtSearch_TextChanged has just set
            // SearchText to the shown text.
            this.SearchText = value;
            this.SettxtSearch_LostFocus();
        }

        /// <summary>
        /// Restores the placeholder; txtSearch_TextChanged turns that placeholder into an empty
        /// SearchText as well.
        /// </summary>
        public void SetEmptySearchText()
        {
            this.txtSearch.Text = "搜索";
            this.SearchText = "";
            this.SettxtSearch_LostFocus();
        }

        /// <summary>
        /// The page control passes the chosen page index as the sender itself, not as a control.
        /// </summary>
        private void pageControl_OnGoToPage(object sender, RoutedEventArgs e)
        {
            int pageIndex = System.Convert.ToInt32(sender);
            GotoPage(pageIndex);
        }

        /// <summary>
        /// Keeps SearchText in step with the box, treating the placeholder text as an empty search.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SearchText = this.txtSearch.Text;
            if (this.SearchText == "搜索")
            {
                this.SearchText = "";
            }
        }

        private void MeterialImageWebControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SettxtSearch_LostFocus();
        }

        /// <summary>
        /// Closes both search-mode popups and moves keyboard focus to txtLostFocus so the search
        /// box gives up focus.
        /// </summary>
        public void SettxtSearch_LostFocus()
        {
            popSearch.IsOpen = false;
            popSearch2.IsOpen = false;
            popSearch.Visibility = System.Windows.Visibility.Hidden;
            popSearch2.Visibility = System.Windows.Visibility.Hidden;
            txtLostFocus.Focus();
        }

        /// <summary>
        /// The initial label colours match the default postDate sort.
        /// </summary>
        void MeterialImageWebControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbLiulanliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            tbShiyongliang.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            tbRiqi.Foreground = Application.Current.Resources["DefaultColor1"] as Brush;

            // The preview browser is set up with the application's cache folder before any URL is
            // opened in it.
            CSharpBrowserSettings browserSetting = new CSharpBrowserSettings();
            browserSetting.CachePath = AppUtil.AppoobBrowserCachePath;
            this.browser.Initialize(browserSetting);
            this.browser.Validate();

            // The tile panel width is set once here; the page size in InitWebListData repeats the
            // same column calculation.
            SetWpWidth();
        }

        public void SetWpWidth()
        {
            // Column count is the width left after 20 + 165 + 254 pixels of other content, divided
            // by the 172-pixel tile width; for AppWidth 1400 that is 961 / 172 = 5 columns and a
            // width of 860.
            int columnNum = 0;
            //计算列数
            columnNum = System.Convert.ToInt32(AppUtil.AppWidth - 20 - 165 - 254) / 172;
            wpList.Width = columnNum * 172;
        }

        /// <summary>
        /// Shows the selected item's preview page in the embedded browser.
        /// </summary>
        private void SetPrewBrowser(string prewUrl)
        {
            this.browser.OpenUrl(prewUrl);
        }

        /// <summary>
        /// Clears the placeholder when the box gets focus, and txtSearch_LostFocus puts it back
        /// when the box is left empty.
        /// </summary>
        private void txtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtSearch.Text == "搜索")
            {
                txtSearch.Text = "";
            }
        }

        private void txtSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtSearch.Text == "")
            {
                txtSearch.Text = "搜索";
            }
        }
        #endregion

        #region 加载数据
        /// <summary>
        /// 清除数据
        /// </summary>
        public void DisposeWebListData()
        {
            // Empties the current list before a new one is loaded, hiding the detail pane until a
            // tile is selected again.
            this.svWP.ScrollToTop();
            this.gdRightContent.Visibility = System.Windows.Visibility.Hidden;
            wpList.Children.Clear();
            foreach (MeterialImageItem item in MeterialImageItemList)
            {
                // Unhooks the handlers attached in InitWebListData before each tile is disposed.
                item.MouseEnter -= new MouseEventHandler(meterialImageItem_MouseEnter);
                item.MouseLeave -= new MouseEventHandler(meterialImageItem_MouseLeave);
                item.MouseLeftButtonDown -= new MouseButtonEventHandler(meterialImageItem_MouseLeftButtonDown);
                item.Dispose();
            }
            MeterialImageItemList.Clear();
            // Forces a collection after the tiles are released.
            GC.Collect();
        }

        /// <summary>
        /// 获取素材列表
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <param name="classType"></param>
        public void InitWebListData(string pageNumber = "0", string pageSize = "30", string classType = "", string searchText = "", string picId = "")
        {
            // Set first, so the scroll events caused by ScrollToTop in DisposeWebListData are
            // ignored by svWP_ScrollChanged.
            isLoading = true;
            // Scrolling appends the next page in the same page size, so it keeps both the counter
            // and the current items. Every other caller starts over at the page it asks for.
            if (!isScroll)
            {
                // A new list starts at the requested page, and the old tiles are cleared before
                // the request goes out.
                currentPageNumber = System.Convert.ToInt32(pageNumber);
                DisposeWebListData();
                //计算页数
                int columnNum = 0;
                int rowNum = 0;
                columnNum = System.Convert.ToInt32(AppUtil.AppWidth - 20 - 165 - 254) / 172;
                rowNum = System.Convert.ToInt32(AppUtil.AppHeight - 40) / 172 + 1;
                // The pageSize argument is always replaced: rows are the usable height over 172
                // plus one spare row, so AppWidth 1400 and AppHeight 900 give 5 columns times (860
                // / 172 + 1) = 6 rows, a page of 30.
                pageSize = (columnNum * rowNum).ToString();
                listPageSize = pageSize;
                // The tag is kept only for lists opened through GotoPage; any other new list
                // carries no tag.
                listSearchTip = isGoPage ? this.SearchTip : "";
                // Each new list gets a new number, which the callback below compares against.
                listVersion++;
            }
            else
            {
                // Appended pages reuse the page size of the list they extend, so page numbers stay
                // aligned with the server's paging.
                pageSize = listPageSize;
            }
            string url = "http://" + AppUtil.AppRemoteServe + "/material/queryPage?pageNumber={0}&pageSize={1}&typeCode={2}&q={3}&isClient=true&isFlow=true";
            // The page number sent is currentPageNumber, not the pageNumber argument; only the
            // search text is URL-escaped.
            url = string.Format(url, currentPageNumber, pageSize, classType, Uri.EscapeDataString(searchText ?? ""));
            if (!string.IsNullOrEmpty(picId))
            {
                // Filters the list to one package when a picture id is set.
                url = url + "&pacId=" + picId;
            }
            if (AppUtil.notgif)
            {
                url += "&notgif=true";
            }
            // The tag filter (SearchTip) is taken by lists that are opened through GotoPage, and
            // scroll-appended pages of such a list carry the same tag.
            if (!string.IsNullOrEmpty(listSearchTip))
            {
                url = url + "&tip=" + Uri.EscapeDataString(listSearchTip);
            }
            // Consumed by this call, so the next request is not treated as a GotoPage one unless
            // GotoPage sets it again.
            isGoPage = false;
            // 是否排序
            url = url + "&sort=" + SortString;
            WebClient webclient = AppUtil.CreateWebClient();
            // Captures the list number at send time so a late response can tell whether its list
            // is still current.
            int version = listVersion;
            webclient.OpenReadCompleted += (s, args) =>
            {
                // A response for a list that a newer search has replaced is dropped.
                if (version != listVersion)
                {
                    return;
                }
                if (args.Error == null)
                {
                    JObject jObj = null;
                    try
                    {
                        // The whole body is read and parsed as a JObject; parse failures land in
                        // the catch below.
                        using (StreamReader reader = new StreamReader(args.Result))
                        {
                            var content = reader.ReadToEnd();
                            jObj = (JObject)(JsonConvert.DeserializeObject(content));
                        }
                        // Any non-200 status leaves the list unchanged and the progress bar
                        // visible. A malformed or missing field hides the bar and tells the user.
                        // isLoading is still cleared below.
                        if (jObj["status"].ToString() == "200")
                        {
                            this.psbar.Visibility = System.Windows.Visibility.Hidden;
                            // The result block gives the total count, the zero-based current page
                            // number and the page count for the page control.
                            this.tbSearchCount.Text = jObj["data"]["result"]["totalElements"].ToString();
                            //设置翻页控件
                            pageControl.SetPageButtonState(System.Convert.ToInt32(jObj["data"]["result"]["number"].ToString()), System.Convert.ToInt32(jObj["data"]["result"]["totalPages"].ToString()));
                            // Success is judged by the total count text, not by the length of
                            // content.
                            if (this.tbSearchCount.Text != "0")
                            {
                                this.tipImage.Visibility = System.Windows.Visibility.Hidden;
                                // Each item of the content array becomes a tile, hooked to the
                                // hover and click handlers, added to both wpList and
                                // MeterialImageItemList.
                                foreach (JToken obj in jObj["data"]["result"]["content"].ToList<JToken>())
                                {
                                    var materialInfo = ConvertToMaterialInfo(obj);

                                    MeterialImageItem meterialImageItem = new MeterialImageItem();
                                    //初始化素材列表事件
                                    meterialImageItem.MouseEnter += new MouseEventHandler(meterialImageItem_MouseEnter);
                                    meterialImageItem.MouseLeave += new MouseEventHandler(meterialImageItem_MouseLeave);
                                    meterialImageItem.MouseLeftButtonDown += new MouseButtonEventHandler(meterialImageItem_MouseLeftButtonDown);

                                    meterialImageItem.MaterialInfo = materialInfo;
                                    meterialImageItem.SetUrl(materialInfo.SuoluetuUrl);
                                    wpList.Children.Add(meterialImageItem);
                                    MeterialImageItemList.Add(meterialImageItem);
                                }
                                // Persists the id-to-Guid map, which ConvertToMaterialInfo may
                                // have grown while building the tiles.
                                AppUtil.SaveGuidDic();
                                // When a new list loads, its first item is selected so the
                                // right-hand preview is never blank. Appended pages keep the
                                // item the user selected.
                                if (!MeterialImageItemList.Contains(CurrentMeterialImageItem))
                                {
                                    meterialImageItem_MouseLeftButtonDown(MeterialImageItemList[0], null);
                                }
                            }
                            else
                            {
                                this.tipImage.Visibility = System.Windows.Visibility.Visible;
                            }
                            // Any successful response ends the page-0 lock of a picture search.
                            IsSearchByPic = false;
                        }
                    }
                    catch (Exception)
                    {
                        this.psbar.Visibility = System.Windows.Visibility.Hidden;
                        MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                    }
                }
                // Cleared on every path through the callback except the dropped-response return
                // above.
                isLoading = false;
            };
            // The request runs asynchronously; the counter is advanced right away, so after
            // requesting page 2 the next scroll asks for page 3.
            webclient.OpenReadAsync(new Uri(url));
            currentPageNumber++;
        }

        /// <summary>
        /// Selects a tile and fills the detail pane from its MaterialInfo; InitWebListData also
        /// calls it with null event args for the first tile.
        /// </summary>
        void meterialImageItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MeterialImageItem meterialImageItem = sender as MeterialImageItem;
            // Clicking the tile that is already selected does nothing.
            if (CurrentMeterialImageItem == meterialImageItem)
            {
                return;
            }
            // The previously selected tile is unselected first, even if it belongs to a list that
            // was disposed.
            if (CurrentMeterialImageItem != null)
            {
                CurrentMeterialImageItem.SetUnselected();
                CurrentMeterialImageItem.IsSelected = false;
            }
            if (!meterialImageItem.IsSelected)
            {
                gdRightContent.Visibility = System.Windows.Visibility.Visible;
                meterialImageItem.SetSelected();
                meterialImageItem.IsSelected = true;
                CurrentMeterialImageItem = meterialImageItem;
                // 是否为原稿
                if (!string.IsNullOrEmpty(meterialImageItem.MaterialInfo.SucaibaoId))
                {
                    this.bdDesc.Visibility = System.Windows.Visibility.Visible;
                    this.bdDesc2.Visibility = System.Windows.Visibility.Hidden;
                    this.runPicName.Text = meterialImageItem.MaterialInfo.SucaibaoName;
                    this.runOrgName.Text = meterialImageItem.MaterialInfo.Gongyingshang;
                }
                else
                {
                    this.bdDesc.Visibility = System.Windows.Visibility.Hidden;
                    this.bdDesc2.Visibility = System.Windows.Visibility.Visible;
                    this.runOrgName2.Text = meterialImageItem.MaterialInfo.Gongyingshang;
                }
                // Tags are rebuilt on every selection from the space-separated Biaoqian text, with
                // empty entries dropped.
                this.spTip.Children.Clear();
                if (!string.IsNullOrEmpty(meterialImageItem.MaterialInfo.Biaoqian))
                {
                    //标签列表
                    if (!string.IsNullOrEmpty(meterialImageItem.MaterialInfo.Biaoqian))
                    {
                        string[] tipStrings = meterialImageItem.MaterialInfo.Biaoqian.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < tipStrings.Length; i++)
                        {
                            TextBlock textBlock = new TextBlock();
                            textBlock.Text = tipStrings[i];
                            textBlock.Foreground = Application.Current.Resources["DefaultColor1"] as Brush;
                            textBlock.FontSize = 14;
                            textBlock.Cursor = Cursors.Hand;
                            textBlock.Margin = new Thickness(0, 0, 5, 0);
                            //初始化点击事件
                            textBlock.MouseLeftButtonDown += (object o, MouseButtonEventArgs oe) =>
                            {
                                SetEmptySearchText();
                                this.SearchTip = (o as TextBlock).Text;
                                GotoPage(0);
                            };
                            this.spTip.Children.Add(textBlock);
                        }

                    }
                }
                // Names longer than 20 characters are cut to 20, with the full name in the
                // tooltip.
                if (meterialImageItem.MaterialInfo.Name.Length > 20)
                {
                    tbName.Text = meterialImageItem.MaterialInfo.Name.Substring(0, 20);
                    tbName.ToolTip = meterialImageItem.MaterialInfo.Name;
                }
                else
                {
                    tbName.Text = meterialImageItem.MaterialInfo.Name;
                    tbName.ToolTip = null;
                }
                // Jiage is parsed as a number: any value above 0 shows the first label in red,
                // otherwise the second label in green.
                if (System.Convert.ToDouble(meterialImageItem.MaterialInfo.Jiage) > 0)
                {
                    this.txtPrice.Text = "收费";
                    this.txtPrice.Foreground = new SolidColorBrush(AppUtil.ToColor("#FFFF0000"));
                }
                else
                {
                    this.txtPrice.Text = "免费";
                    this.txtPrice.Foreground = new SolidColorBrush(AppUtil.ToColor("#FF339933"));
                }
                //初始化预览地址
                SetPrewBrowser(meterialImageItem.MaterialInfo.PrewUrl);
            }
        }

        /// <summary>
        /// Hover handlers forward enter and leave to the tile's own visual state methods.
        /// </summary>
        void meterialImageItem_MouseLeave(object sender, MouseEventArgs e)
        {
            MeterialImageItem meterialImageItem = sender as MeterialImageItem;
            meterialImageItem.SetMouseLeave();
        }
        void meterialImageItem_MouseEnter(object sender, MouseEventArgs e)
        {
            MeterialImageItem meterialImageItem = sender as MeterialImageItem;
            meterialImageItem.SetMouseEnter();
        }

        /// <summary>
        /// Builds a MeterialImageInfo from one content item and keeps a separate JObject copy, with
        /// a guid added, as JsonEntity.
        /// </summary>
        private MeterialImageInfo ConvertToMaterialInfo(JToken obj)
        {
            // Round-tripping through a string yields a new JObject, so the changes below leave the
            // response tree unchanged.
            JObject json = (JObject)(JsonConvert.DeserializeObject(obj.ToString()));
            var materialInfo = new MeterialImageInfo();
            //添加唯一Guid
            if (!AppUtil.AppGuidDic.ContainsKey(json["id"].ToString()))
            {
                string guid = Guid.NewGuid().ToString();
                AppUtil.AppGuidDic.Add(json["id"].ToString(), guid);
                materialInfo.Guid = guid;
            }
            else
            {
                materialInfo.Guid = AppUtil.AppGuidDic[json["id"].ToString()];
            }
            // The Guid is also written into the JSON that is later handed on to the insert
            // callback.
            json.Add("guid", AppUtil.AppGuidDic[json["id"].ToString()]);

            materialInfo.Id = json["id"].ToString();
            materialInfo.Name = json["name"].ToString();
            materialInfo.Jiage = json["price"].ToString();
            materialInfo.LeibieId = json["typeCode"].ToString();
            materialInfo.Leibie = json["typeName"].ToString();
            materialInfo.SearchWords = json["searchWords"].ToString();
            materialInfo.Biaoqian = json["tip"].ToString();

            // An empty smallUrl, linkUrl or url is replaced with a fixed default address before
            // the fields are read.
            if (json["smallUrl"].ToString() == "")
            {
                json["smallUrl"] = "http://" + AppUtil.PicUrl + "/works/14199/90798/sample/Course20150423093338/03645644-4b45-4711-8630-48d5670dbe5c.jpg";
            }
            if (json["linkUrl"].ToString() == "")
            {
                json["linkUrl"] = "http://" + AppUtil.WwwUrl + "/course/detail/5538ab680cf24331ca4e8743.html";
            }
            if (json["url"].ToString() == "")
            {
                json["url"] = "http://" + AppUtil.PicUrl + "/works/14255/33757/10000000000/Course20150421090948/1d64a61e-4afe-4776-b0c2-6b2426f027ad.png";
            }

            materialInfo.SuoluetuUrl = json["smallUrl"].ToString();
            materialInfo.PrewUrl = json["linkUrl"].ToString();
            materialInfo.EntityUrl = json["url"].ToString();
            materialInfo.JsonEntity = json;
            // File types are taken from the last dot onward; for a url ending in sample.jpg the
            // type is .jpg, which is later appended to the item id to form local file names.
            materialInfo.PrewFileType = materialInfo.PrewUrl.Substring(materialInfo.PrewUrl.LastIndexOf("."));
            materialInfo.SmallFileType = materialInfo.SuoluetuUrl.Substring(materialInfo.SuoluetuUrl.LastIndexOf("."));
            materialInfo.EntityFileType = materialInfo.EntityUrl.Substring(materialInfo.EntityUrl.LastIndexOf("."));
            materialInfo.SucaibaoId = json["pacId"].ToString();
            materialInfo.SucaibaoName = json["pacName"].ToString();
            materialInfo.Gongyingshang = json["orgName"].ToString();
            // Width and height must be integer text, or the conversion throws and the callback's
            // catch shows the error message.
            materialInfo.Width = System.Convert.ToInt32(json["width"].ToString());
            materialInfo.Height = System.Convert.ToInt32(json["height"].ToString());
            materialInfo.usedNum = json["usedNum"].ToString();
            return materialInfo;
        }

        /// <summary>
        /// 异步下载图片
        /// </summary>
        /// <param name="meterialImageItem"></param>
        public void DownloadImageAsync(MeterialImageItem meterialImageItem, RoutedEventHandler reh)
        {
            // Only one download runs at a time. Every early exit, the error callback and the
            // success callback clear isdownloading, or later inserts are silently ignored.
            if (isdownloading)
            {
                return;
            }
            // Set before any work so a second insert during the download returns at the check
            // above.
            isdownloading = true;
            JObject imageUrlObject = null;

            // A null argument means the item currently selected in the list. If nothing is
            // selected either, the method does nothing and clears isdownloading.
            MeterialImageItem DownloadMeterialImageItem = null;
            if (meterialImageItem != null)
            {
                DownloadMeterialImageItem = meterialImageItem;
            }
            else
            {
                DownloadMeterialImageItem = CurrentMeterialImageItem;
            }
            if (DownloadMeterialImageItem != null)
            {
                //创建素材存放目录
                if (!System.IO.Directory.Exists(AppUtil.AppoobImagePrewFolderPath))
                {
                    // The three image folders are created on demand before any file is written.
                    System.IO.Directory.CreateDirectory(AppUtil.AppoobImagePrewFolderPath);
                }
                if (!System.IO.Directory.Exists(AppUtil.AppoobImageEntityFolderPath))
                {
                    System.IO.Directory.CreateDirectory(AppUtil.AppoobImageEntityFolderPath);
                }
                if (!System.IO.Directory.Exists(AppUtil.AppoobImageSmallFolderPath))
                {
                    System.IO.Directory.CreateDirectory(AppUtil.AppoobImageSmallFolderPath);
                }

                // Local names are the item id followed by the file type, for example folder + id +
                // .png.
                string localEntityPath = AppUtil.AppoobImageEntityFolderPath + DownloadMeterialImageItem.MaterialInfo.Id + DownloadMeterialImageItem.MaterialInfo.EntityFileType;
                string localSmallPath = AppUtil.AppoobImageSmallFolderPath + DownloadMeterialImageItem.MaterialInfo.Id + DownloadMeterialImageItem.MaterialInfo.SmallFileType;
                // Both paths must resolve to a file under their folder, so an id or file type
                // containing .. or a rooted part is refused.
                if (!IsPathInsideFolder(AppUtil.AppoobImageEntityFolderPath, localEntityPath)
                    || !IsPathInsideFolder(AppUtil.AppoobImageSmallFolderPath, localSmallPath))
                {
                    MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                    isdownloading = false;
                    return;
                }

                bool smallSaved = false;
                try
                {
                    //先把小图片保存到本地
                    try
                    {
                        // A failed thumbnail download is ignored. The insert still goes ahead, and
                        // the JSON handed on below keeps the server's thumbnail address.
                        WebClient webclient = AppUtil.CreateWebClient();
                        webclient.DownloadFile(DownloadMeterialImageItem.MaterialInfo.SuoluetuUrl, localSmallPath);
                        smallSaved = true;
                    }
                    catch (Exception)
                    {
                    }

                    //发送使用记录
                    WebClient upusedwebclient = AppUtil.CreateWebClient();
                    // Records the use on the server synchronously; a status other than 200, or any
                    // failure here, stops the insert before the main download.
                    var jsonString = upusedwebclient.DownloadString("http://" + AppUtil.AppRemoteServe + "/material/addUsedNum?ids=" + DownloadMeterialImageItem.MaterialInfo.Id);
                    JObject jObj = (JObject)(JsonConvert.DeserializeObject(jsonString));
                    // 校验数据是否正确
                    if (jObj["status"].ToString() != "200")
                    {
                        MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                        isdownloading = false;
                        return;
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                    isdownloading = false;
                    return;
                }
                // A busy indicator in a popup at the main window's top-left corner shows the
                // download progress.
                var popup = new Popup();
                popup.HorizontalOffset = Application.Current.MainWindow.Left;
                popup.VerticalOffset = Application.Current.MainWindow.Top;
                popup.AllowsTransparency = true;
                BusyIndicator busyIndicator = new BusyIndicator();
                popup.Child = busyIndicator;
                WebClient downloadClient = AppUtil.CreateWebClient();
                // Progress events update the indicator's percentage as the file arrives.
                downloadClient.DownloadProgressChanged += (sender, args) =>
                    {
                        busyIndicator.SetProgressPercentage(args.ProgressPercentage);
                    };
                // Runs when the main file download ends; an error closes the popup, reports
                // failure and releases isdownloading.
                downloadClient.DownloadFileCompleted += (sender, args) =>
                {
                    if (args.Error != null)
                    {
                        popup.IsOpen = false;
                        MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                        isdownloading = false;
                    }
                    else
                    {
                        // The item's own JsonEntity is modified in place, so local paths stay in
                        // it for later uses of the same item.
                        imageUrlObject = DownloadMeterialImageItem.MaterialInfo.JsonEntity;
                        if (smallSaved)
                        {
                            imageUrlObject["smallUrl"] = localSmallPath;
                        }
                        imageUrlObject["url"] = localEntityPath;
                        popup.IsOpen = false;
                        isdownloading = false;
                        if (reh != null)
                        {
                            // The JSON is passed to the callback as its sender argument, with null
                            // event args.
                            reh(imageUrlObject, null);
                        }
                    }
                };
                // The download starts before the popup is set up, and completion is handled only
                // through the callback above.
                downloadClient.DownloadFileAsync(new Uri(DownloadMeterialImageItem.MaterialInfo.EntityUrl), localEntityPath);
                busyIndicator.SetProgressTitle("正在下载：" + DownloadMeterialImageItem.MaterialInfo.Name);
                busyIndicator.SetProgressPercentage(0);
                popup.IsOpen = true;
            }
            else
            {
                isdownloading = false;
            }
        }

        /// <summary>
        /// Checks that path, once made absolute, lies strictly inside folder, comparing
        /// case-insensitively.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            try
            {
                // An empty folder is read as the current directory.
                string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                // A trailing separator keeps a sibling such as C:\img2\a.png from matching the
                // folder C:\img.
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFull += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                // The length check rejects the folder itself; C:\img\..\x.png resolves to C:\x.png
                // and fails the prefix test.
                return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path error, such as invalid characters, counts as outside.
                return false;
            }
        }

        /// <summary>
        /// 插入图片
        /// </summary>
        public void InsertImage(MeterialImageItem meterialImageItem)
        {
            // Passing null inserts the currently selected tile.
            DownloadImageAsync(meterialImageItem, (e, __) =>
            {
                // The callback receives the item JSON, now holding local file paths, as its first
                // argument.
                JObject jObj = e as JObject;
                if (jObj != null)
                {
                    //创建文件夹
                    if (!System.IO.Directory.Exists(AppUtil.AppoobImageTempPath))
                    {
                        System.IO.Directory.CreateDirectory(AppUtil.AppoobImageTempPath);
                    }
                    //生成文件
                    string tempPath = AppUtil.AppoobImageTempPath + Guid.NewGuid();
                    // Writes the JSON to a file named by a new Guid with no extension in the temp
                    // folder.
                    using (StreamWriter writer = System.IO.File.CreateText(tempPath))
                    {
                        writer.Write(jObj.ToString());
                    }
                    //隐藏窗体
                    Application.Current.MainWindow.Hide();
                    //退出自己
                    HideMe(tempPath);
                }
            });
        }
        /// <summary>
        /// Polls for the temp file and kills the current process once it no longer exists.
        /// </summary>
        private void HideMe(string temppath)
        {
            DispatcherTimer t = new DispatcherTimer();
            t.Tick += (s, args) =>
                {
                    // Until the file is gone the timer keeps ticking and the process keeps running
                    // with its main window hidden.
                    if (!System.IO.File.Exists(temppath))
                    {
                        Process.GetCurrentProcess().Kill();
                    }
                };
            // The TimeSpan constructor with one long argument counts 100-nanosecond ticks, so 300
            // ticks is 30 microseconds.
            t.Interval = new TimeSpan(300);
            t.Start();
        }
        #endregion

        /// <summary>
        /// Inserts the selected tile; with nothing selected DownloadImageAsync does nothing.
        /// </summary>
        private void bdInsert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InsertImage(null);
        }

        /// <summary>
        /// Enter runs the same search as the search button.
        /// </summary>
        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                imgSearchButton_MouseLeftButtonDown(null, null);
            }
        }

        /// <summary>
        /// Hovering the search border switches both the border and the mode label to DefaultColor2,
        /// and leaving restores TopXXColor1.
        /// </summary>
        private void bdSearch_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = Application.Current.Resources["DefaultColor2"] as Brush;
            tbSearch.Foreground = Application.Current.Resources["DefaultColor2"] as Brush;
        }

        private void bdSearch_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = Application.Current.Resources["TopXXColor1"] as Brush;
            tbSearch.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
        }

    }
}
