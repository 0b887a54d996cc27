/*
 * Shows a paged grid of image materials fetched from a remote server, filtered by a tag, and lets
 * the user pick one to download and pass on. InitWebListData builds a query URL from AppUtil
 * settings and fetches one page asynchronously. Each JSON entry goes through ConvertToMaterialInfo
 * and becomes a MeterialImageItem in both wpList and MeterialImageItemList. Scrolling near the
 * bottom appends the next page, while a tag click resets pageNumber, disposes the items and starts
 * a new list, with listVersion dropping late replies for a replaced list. InsertImage chains
 * DownloadImageAsync, a temp JSON file, hiding the main window and a timer that ends the process
 * once that file is gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

using System.Windows.Media;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
namespace Drabenex.Course.WPF.CourseTestLets
{
    /// <summary>
    /// 图片素材列表WEB用控件
    /// </summary>
    public partial class MeterialImageWebControl : UserControl
    {
        /// <summary>
        /// 当前的seclectedItem.
        /// </summary>
        private MeterialImageItem CurrentMeterialImageItem = null;
        /// <summary>
        /// Items in the same order as wpList.Children; it is kept so DisposeWebListData can detach
        /// handlers and dispose every item, and so a page reply can tell whether the current
        /// selection belongs to the list on screen.
        /// </summary>
        List<MeterialImageItem> MeterialImageItemList = new List<MeterialImageItem>();
        /// <summary>
        /// 指示是否正在加载数据.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// 是否为滚动.
        /// </summary>
        private bool isScroll = false;
        /// <summary>
        /// 页面加载计数器
        /// </summary>
        private int pageNumber = 0;
        /// <summary>
        /// 当前列表的每页个数：由窗口大小算出，滚动追加沿用
        /// </summary>
        private string listPageSize = "16";
        /// <summary>
        /// 当前列表的编号：每个新列表加一，旧列表的请求返回时不再加入
        /// </summary>
        private int listVersion = 0;
        /// <summary>
        /// The constructor only wires events; no request is made until InitWebListData runs.
        /// </summary>
        public MeterialImageWebControl()
        {
            // Must come first, because the named XAML elements (svWP, the tag rectangles and
            // texts) are null until the component is initialized.
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(MeterialImageWebControl_Loaded);
            //加载滚动条加载时间
            svWP.ScrollChanged += new ScrollChangedEventHandler(svWP_ScrollChanged);
            //分类标签悬停事件
            InitEvent();
        }
        /// <summary>
        /// Every tag's Rectangle and TextBlock share the same four hover handlers, which tell the
        /// tags apart only by the rectangle's Name, so each pair must sit in one Grid with the
        /// Rectangle at Children[0] and the TextBlock at Children[1].
        /// </summary>
        private void InitEvent()
        {
            AllTypeRe.MouseEnter += new MouseEventHandler(AllTypeRe_MouseEnter);
            AllTypeRe.MouseLeave += new MouseEventHandler(AllTypeRe_MouseLeave);
            AllTypeTxt.MouseEnter += new MouseEventHandler(AllTypeTxt_MouseEnter);
            AllTypeTxt.MouseLeave += new MouseEventHandler(AllTypeTxt_MouseLeave);

            SimpleTypeRe.MouseEnter += new MouseEventHandler(AllTypeRe_MouseEnter);
            SimpleTypeRe.MouseLeave += new MouseEventHandler(AllTypeRe_MouseLeave);
            SimpleTypeTxt.MouseEnter += new MouseEventHandler(AllTypeTxt_MouseEnter);
            SimpleTypeTxt.MouseLeave += new MouseEventHandler(AllTypeTxt_MouseLeave);

            CartoonTypeRe.MouseEnter += new MouseEventHandler(AllTypeRe_MouseEnter);
            CartoonTypeRe.MouseLeave += new MouseEventHandler(AllTypeRe_MouseLeave);
            CartoonTypeTxt.MouseEnter += new MouseEventHandler(AllTypeTxt_MouseEnter);
            CartoonTypeTxt.MouseLeave += new MouseEventHandler(AllTypeTxt_MouseLeave);

            HandDrawnTypeRe.MouseEnter += new MouseEventHandler(AllTypeRe_MouseEnter);
            HandDrawnTypeRe.MouseLeave += new MouseEventHandler(AllTypeRe_MouseLeave);
            HandDrawnTypeTxt.MouseEnter += new MouseEventHandler(AllTypeTxt_MouseEnter);
            HandDrawnTypeTxt.MouseLeave += new MouseEventHandler(AllTypeTxt_MouseLeave);

            CampusTypeRe.MouseEnter += new MouseEventHandler(AllTypeRe_MouseEnter);
            CampusTypeRe.MouseLeave += new MouseEventHandler(AllTypeRe_MouseLeave);
            CampusTypeTxt.MouseEnter += new MouseEventHandler(AllTypeTxt_MouseEnter);
            CampusTypeTxt.MouseLeave += new MouseEventHandler(AllTypeTxt_MouseLeave);

            LandscapeTypeRe.MouseEnter += new MouseEventHandler(AllTypeRe_MouseEnter);
            LandscapeTypeRe.MouseLeave += new MouseEventHandler(AllTypeRe_MouseLeave);
            LandscapeTypeTxt.MouseEnter += new MouseEventHandler(AllTypeTxt_MouseEnter);
            LandscapeTypeTxt.MouseLeave += new MouseEventHandler(AllTypeTxt_MouseLeave);

            HotDTypeRe.MouseEnter += new MouseEventHandler(AllTypeRe_MouseEnter);
            HotDTypeRe.MouseLeave += new MouseEventHandler(AllTypeRe_MouseLeave);
            HotDTypeTxt.MouseEnter += new MouseEventHandler(AllTypeTxt_MouseEnter);
            HotDTypeTxt.MouseLeave += new MouseEventHandler(AllTypeTxt_MouseLeave);
        }
        /// <summary>
        /// Reaches the sibling rectangle through the parent Grid, maps its Name to the tag string
        /// the list filters on, and restores the normal colors unless that tag is the one held in
        /// AppUtil.ApImageTip, so the selected tag keeps its highlight.
        /// </summary>
        void AllTypeTxt_MouseLeave(object sender, MouseEventArgs e)
        {
            // The cast chain throws if the sender is not a TextBlock inside a Grid whose first
            // child is a Rectangle.
            string nametemp = (((sender as TextBlock).Parent as Grid).Children[0] as Rectangle).Name;
            // A name not in the switch leaves the empty string, which is the same value the
            // all-types tag uses.
            string selectedType = "";
            switch (nametemp)
            {
                case "AllTypeRe":
                    selectedType = "";
                    break;
                case "LandscapeTypeRe":
                    selectedType = "山水";
                    break;
                case "SimpleTypeRe":
                    selectedType = "简单";
                    break;
                case "CartoonTypeRe":
                    selectedType = "卡通";
                    break;
                case "HandDrawnTypeRe":
                    selectedType = "手绘";
                    break;
                case "CampusTypeRe":
                    selectedType = "校园";
                    break;
                case "HotDTypeRe":
                    selectedType = "热点";
                    break;
            }
            // For example, with ApImageTip set to "卡通", leaving the cartoon text changes nothing,
            // while leaving the landscape text resets it to TopBGColor and TopXXColor1.
            if (selectedType != AppUtil.ApImageTip)
            {
                (((sender as TextBlock).Parent as Grid).Children[0] as Rectangle).Fill = Application.Current.Resources["TopBGColor"] as Brush;
                (sender as TextBlock).Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            }
        }
        /// <summary>
        /// Hover counterpart of the handler above: same name lookup, but it applies DefaultColor2
        /// and TopXXColor2 instead.
        /// </summary>
        void AllTypeTxt_MouseEnter(object sender, MouseEventArgs e)
        {
            string nametemp = (((sender as TextBlock).Parent as Grid).Children[0] as Rectangle).Name;
            string selectedType = "";
            switch (nametemp)
            {
                case "AllTypeRe":
                    selectedType = "";
                    break;
                case "LandscapeTypeRe":
                    selectedType = "山水";
                    break;
                case "SimpleTypeRe":
                    selectedType = "简单";
                    break;
                case "CartoonTypeRe":
                    selectedType = "卡通";
                    break;
                case "HandDrawnTypeRe":
                    selectedType = "手绘";
                    break;
                case "CampusTypeRe":
                    selectedType = "校园";
                    break;
                case "HotDTypeRe":
                    selectedType = "热点";
                    break;
            }
            // The selected tag is skipped, so its DefaultColor1 highlight is not replaced by the
            // hover color.
            if (selectedType != AppUtil.ApImageTip)
            {
                (((sender as TextBlock).Parent as Grid).Children[0] as Rectangle).Fill = Application.Current.Resources["DefaultColor2"] as Brush;
                (sender as TextBlock).Foreground = Application.Current.Resources["TopXXColor2"] as Brush;
            }
        }

        /// <summary>
        /// Same rule as the text handler, but the sender is the Rectangle itself and its TextBlock
        /// is found at Children[1] of the parent Grid.
        /// </summary>
        void AllTypeRe_MouseLeave(object sender, MouseEventArgs e)
        {
            string nametemp = (sender as Rectangle).Name;
            string selectedType = "";
            switch (nametemp)
            {
                case "AllTypeRe":
                    selectedType = "";
                    break;
                case "LandscapeTypeRe":
                    selectedType = "山水";
                    break;
                case "SimpleTypeRe":
                    selectedType = "简单";
                    break;
                case "CartoonTypeRe":
                    selectedType = "卡通";
                    break;
                case "HandDrawnTypeRe":
                    selectedType = "手绘";
                    break;
                case "CampusTypeRe":
                    selectedType = "校园";
                    break;
                case "HotDTypeRe":
                    selectedType = "热点";
                    break;
            }
            // Restores normal colors only for tags other than the selected one.
            if (selectedType != AppUtil.ApImageTip)
            {
                (sender as Rectangle).Fill = Application.Current.Resources["TopBGColor"] as Brush;
                ((((sender as Rectangle).Parent as Grid).Children[1] as TextBlock)).Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            }
        }
        /// <summary>
        /// Rectangle version of the hover-enter handler; it applies DefaultColor2 and TopXXColor2
        /// to the rectangle and its text.
        /// </summary>
        void AllTypeRe_MouseEnter(object sender, MouseEventArgs e)
        {
            string nametemp = (sender as Rectangle).Name;
            string selectedType = "";
            switch (nametemp)
            {
                case "AllTypeRe":
                    selectedType = "";
                    break;
                case "LandscapeTypeRe":
                    selectedType = "山水";
                    break;
                case "SimpleTypeRe":
                    selectedType = "简单";
                    break;
                case "CartoonTypeRe":
                    selectedType = "卡通";
                    break;
                case "HandDrawnTypeRe":
                    selectedType = "手绘";
                    break;
                case "CampusTypeRe":
                    selectedType = "校园";
                    break;
                case "HotDTypeRe":
                    selectedType = "热点";
                    break;
            }
            if (selectedType != AppUtil.ApImageTip)
            {
                (sender as Rectangle).Fill = Application.Current.Resources["DefaultColor2"] as Brush;
                ((((sender as Rectangle).Parent as Grid).Children[1] as TextBlock)).Foreground = Application.Current.Resources["TopXXColor2"] as Brush;
            }
        }
        #region Proerties
        #endregion

        #region Events
        /// <summary>
        /// 滚动时间.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void svWP_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged fires many times during one scroll, so this guard keeps a second page
            // request from starting while one is still in flight.
            if (isLoading)
            {
                return;
            }
            // Only downward scrolling loads more; appending items changes the extent with a zero
            // VerticalChange, and ScrollToTop gives a negative change, so neither starts a request
            // by itself.
            if (e.VerticalChange > 0)
            {
                // Triggers when less than 50 units remain below the viewport: with an extent of
                // 2000, a viewport of 600 and an offset of 1360, the remainder is 40 and the next
                // page is requested.
                if (e.ExtentHeight - e.ViewportHeight - e.VerticalOffset < 50)
                {
                    // isScroll makes InitWebListData reuse listPageSize and keep listVersion, so
                    // the reply appends to the current list; it can be reset right after the call,
                    // because the request is started asynchronously and the call returns at once.
                    isScroll = true;
                    InitWebListData();
                    isScroll = false;
                }
            }
        }
        void MeterialImageWebControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Highlights the tag held in AppUtil.ApImageTip; the tag values are distinct, so at
            // most one of these branches matches even though the first two are separate ifs.
            if (AppUtil.ApImageTip == "")
            {
                AllTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
                AllTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;
            }
            if (AppUtil.ApImageTip == "山水")
            {
                LandscapeTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
                LandscapeTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;
            }
            if (AppUtil.ApImageTip == "简单")
            {
                SimpleTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
                SimpleTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;
            }
            else if (AppUtil.ApImageTip == "卡通")
            {
                CartoonTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
                CartoonTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;
            }
            else if (AppUtil.ApImageTip == "手绘")
            {
                HandDrawnTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
                HandDrawnTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;
            }
            else if (AppUtil.ApImageTip == "校园")
            {
                CampusTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
                CampusTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;
            }
            else if (AppUtil.ApImageTip == "热点")
            {
                HotDTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
                HotDTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;
            }
            // For the "Pipei" choose type, hotdot is collapsed.
            if (AppUtil.ApImageChooseType == "Pipei")
            {
                hotdot.Visibility = Visibility.Collapsed;
            }

            // Sizes the panel once the control is loaded so the grid shows whole columns only.
            SetWpWidth();
        }
        /// <summary>
        /// Sets the panel width to a whole number of card slots, after a 20-unit margin: 320 per
        /// slot (296 + 24) in horizontal mode and 215 (200 + 15) otherwise. For an AppWidth of
        /// 1300, horizontal gives 1280 / 320 = 4 columns and a width of 1280, and vertical gives
        /// 1280 / 215 = 5 columns and a width of 1075.
        /// </summary>
        public void SetWpWidth()
        {
            int columnNum = 0;
            if (AppUtil.IsHorizontal)
            {
                // Integer division drops the partial column; a width below 340 horizontal or 235
                // vertical gives 0 columns and a zero panel width.
                columnNum = Convert.ToInt32(AppUtil.AppWidth - 20) / (296 + 24);
                this.wpList.Width = columnNum * (296 + 24);
            }
            else
            {
                columnNum = Convert.ToInt32(AppUtil.AppWidth - 20) / (200 + 15);
                this.wpList.Width = columnNum * (200 + 15);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// 释放资源
        /// </summary>
        public void DisposeWebListData()
        {
            // The visual children are removed first, then each item's three handlers are detached
            // so the items no longer hold delegates back to this control, and each item is
            // disposed.
            wpList.Children.Clear();
            foreach (var mi in MeterialImageItemList)
            {
                mi.MouseEnter -= new MouseEventHandler(meterialImageItem_MouseEnter);
                mi.MouseLeave -= new MouseEventHandler(meterialImageItem_MouseLeave);
                mi.MouseLeftButtonDown -= new MouseButtonEventHandler(meterialImageItem_MouseLeftButtonDown);
                mi.Dispose();
            }
            // CurrentMeterialImageItem is not cleared here; because it is then no longer in the
            // emptied list, the next page reply treats the list as new and selects its first item.
            MeterialImageItemList.Clear();
            // Forces a full collection so the released items and their images are reclaimed right
            // away.
            GC.Collect();//强制强制回收垃圾
        }
        /// <summary>
        /// 初始化列表数据.
        /// </summary>
        public void InitWebListData()
        {
            // Used only if neither branch below replaces it.
            string pageSize = "16";
            // A new list computes its page size from the window; a scroll append keeps the size
            // already in use so every page of one list is requested with the same size.
            if (!isScroll)
            {
                int columnNum = 0, rowNum = 0;
                if (AppUtil.IsHorizontal)
                {
                    columnNum = Convert.ToInt32(AppUtil.AppWidth - 20) / (296 + 24);
                    // One row more than fits is requested. With AppWidth 1300 and AppHeight 800 in
                    // horizontal mode: columns = 1280 / 320 = 4 and rows = 740 / 215 + 1 = 4, so
                    // the page size is 16.
                    rowNum = Convert.ToInt32(AppUtil.AppHeight - 60) / (200 + 15) + 1;
                }
                else
                {
                    columnNum = Convert.ToInt32(AppUtil.AppWidth - 20) / (200 + 15);
                    // The vertical layout swaps the slot sizes: 215 across and 320 (298 + 22)
                    // down.
                    rowNum = Convert.ToInt32(AppUtil.AppHeight - 60) / (298 + 22) + 1;
                }
                pageSize = (columnNum * rowNum).ToString();
                listPageSize = pageSize;
                // Bumping the version marks every reply still pending for an older list as stale,
                // so its callback drops it.
                listVersion++;
            }
            else
            {
                pageSize = listPageSize;
            }
            // Cleared in the callback below on every path except the stale one, which leaves the
            // flag to the newer request that set it and clears it in its own callback.
            isLoading = true;

            // pageNumber and pageSize are joined in directly, while the choose type and tag fill
            // the {0} and {1} slots on the next line.
            string queryUrl = "http://" + AppUtil.AppRemoteServe + "/review/queryPage?pageNumber=" + pageNumber + "&pageSize=" + pageSize + "&questionType={0}&tip={1}&isFlow=true";
            queryUrl = string.Format(queryUrl, AppUtil.ApImageChooseType, AppUtil.ApImageTip);
            // Width and height are sent together, but only when PageWidth is non-empty.
            if (!string.IsNullOrEmpty(AppUtil.PageWidth))
            {
                queryUrl += "&width=" + AppUtil.PageWidth;
                queryUrl += "&height=" + AppUtil.PageHeight;
            }
            var wc = AppUtil.CreateWebClient();
            // Captures the list version at request time; the callback compares it with listVersion
            // to find out whether a tag switch happened meanwhile.
            int version = listVersion;
            // The event-based WebClient raises this on the context the request was started on, so
            // when InitWebListData is called from the UI thread, wpList and the flags are changed
            // on that thread.
            wc.OpenReadCompleted += (s, args) =>
            {
                // 已被新列表取代的请求不再加入
                if (version != listVersion)
                {
                    return;
                }
                // When the request itself fails, no message is shown and only isLoading is
                // cleared, so the list stays as it was.
                if (args.Error == null)
                {
                    JObject json = null;
                    try
                    {
                        // The using block also closes the response stream held by args.Result.
                        using (StreamReader sr = new StreamReader(args.Result))
                        {
                            var content = sr.ReadToEnd();
                            // The cast throws if the body is not a JSON object; the catch below
                            // turns that into the connection message.
                            json = (JObject)JsonConvert.DeserializeObject(content);
                        }
                        // Status is compared as text, so only a status that prints as "200" counts
                        // as success.
                        if (json["status"].ToString() == "200")
                        {
                            psbar.Visibility = Visibility.Collapsed;

                            // totalElements is the total for the whole query; "0" means nothing
                            // matches at all, which shows tipImg instead of adding items.
                            var count = json["data"]["result"]["totalElements"].ToString();
                            if (count != "0")
                            {
                                // Items are added in the order the server returns them, to both
                                // the panel and the list, so the two stay parallel.
                                foreach (var token in (json["data"]["result"]["content"]).ToList())
                                {
                                    var mi = ConvertToMaterialInfo(token);
                                    MeterialImageItem meterialImageItem = new MeterialImageItem();
                                    meterialImageItem.MouseEnter += new MouseEventHandler(meterialImageItem_MouseEnter);
                                    meterialImageItem.MouseLeave += new MouseEventHandler(meterialImageItem_MouseLeave);
                                    meterialImageItem.MouseLeftButtonDown += new MouseButtonEventHandler(meterialImageItem_MouseLeftButtonDown);
                                    meterialImageItem.MaterialInfo = mi;
                                    meterialImageItem.SetUrl(mi.SuoluetuUrl);
                                    wpList.Children.Add(meterialImageItem);
                                    MeterialImageItemList.Add(meterialImageItem);
                                }
                                // Persists AppGuidDic after ConvertToMaterialInfo may have added
                                // new id-to-GUID entries for this page.
                                AppUtil.SaveGuidDic();
                                // 新列表选中第一项，滚动追加保留用户的选择
                                if (!MeterialImageItemList.Contains(CurrentMeterialImageItem))
                                {
                                    // Reuses the click handler to select the first item; it reads
                                    // only the sender, so null event args are accepted.
                                    meterialImageItem_MouseLeftButtonDown(MeterialImageItemList[0], null);
                                }
                                tipImg.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                tipImg.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        psbar.Visibility = Visibility.Collapsed;
                        MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                    }
                }
                isLoading = false;
            };
            // Starts the request without blocking; the callback above runs later.
            wc.OpenReadAsync(new Uri(queryUrl));
            // Advanced as soon as the request starts, not when it succeeds, so the next scroll
            // asks for the following page even if this one failed; tag clicks reset it to 0 before
            // calling this method.
            pageNumber++;
        }

        private void meterialImageItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the item that is already current does nothing, so its selected look is not
            // reset.
            var mi = sender as MeterialImageItem;
            if (CurrentMeterialImageItem == mi)
            {
                return;
            }
            // The old item is deselected before the new one is marked, so at most one item shows
            // as selected.
            if (CurrentMeterialImageItem != null)
            {
                CurrentMeterialImageItem.SetUnselected();
                CurrentMeterialImageItem.IsSelected = false;
            }
            // CurrentMeterialImageItem changes only when the clicked item was not already flagged
            // as selected.
            if (!mi.IsSelected)
            {
                mi.SetSelected();
                mi.IsSelected = true;
                CurrentMeterialImageItem = mi;
            }
        }
        /// <summary>
        /// Delegates the hover-leave look to the item itself.
        /// </summary>
        private void meterialImageItem_MouseLeave(object sender, MouseEventArgs e)
        {
            var mi = sender as MeterialImageItem;
            mi.SetMouseLeave();
        }
        /// <summary>
        /// Delegates the hover-enter look to the item itself.
        /// </summary>
        private void meterialImageItem_MouseEnter(object sender, MouseEventArgs e)
        {
            var mi = sender as MeterialImageItem;
            mi.SetMouseEnter();
        }



        /// <summary>
        /// 转换为素材信息.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private MeterialImageInfo ConvertToMaterialInfo(JToken obj)
        {
            // Round-trips the token through its string form to get a separate JObject, so adding
            // "guid" and replacing empty URLs below leaves the response tree untouched.
            JObject json = (JObject)JsonConvert.DeserializeObject(obj.ToString());
            MeterialImageInfo materialImageInfo = new MeterialImageInfo();
            // AppGuidDic gives each server id one GUID, created the first time the id is seen, so
            // the same material keeps the same GUID across pages and lists.
            if (!AppUtil.AppGuidDic.ContainsKey(json["id"].ToString()))
            {
                string guid = Guid.NewGuid().ToString();
                AppUtil.AppGuidDic.Add(json["id"].ToString(), guid);
                materialImageInfo.Guid = guid;
            }
            else
            {
                materialImageInfo.Guid = AppUtil.AppGuidDic[json["id"].ToString()];
            }
            // JObject.Add throws if the entry already has a "guid" property; the exception reaches
            // the catch in the InitWebListData callback.
            json.Add("guid", AppUtil.AppGuidDic[json["id"].ToString()]);
            // Each field is read with ToString on the indexer result, so a missing property gives
            // a null token and throws.
            materialImageInfo.Id = (json["id"]).ToString();
            materialImageInfo.Name = (json["name"]).ToString();
            materialImageInfo.Biaoqian = (json["tip"]).ToString();
            materialImageInfo.Gongyingshang = (json["orgName"]).ToString();
            materialImageInfo.Jiage = (json["price"]).ToString();
            // Convert.ToInt32 on the text throws for values that are not whole numbers, such as
            // "12.5".
            materialImageInfo.Width = Convert.ToInt32((json["width"]).ToString());
            materialImageInfo.Height = Convert.ToInt32((json["height"]).ToString());
            materialImageInfo.LeibieId = (json["typeCode"]).ToString();
            materialImageInfo.Leibie = (json["typeName"]).ToString();
            materialImageInfo.Biaoqian = (json["tip"]).ToString();
            // The publish time is set only when postDate is non-empty; DateTime.Parse reads it
            // with the current culture.
            if (!string.IsNullOrEmpty((json["postDate"]).ToString()))
            {
                materialImageInfo.Fabushijian = DateTime.Parse((json["postDate"]).ToString());
            }
            materialImageInfo.usedNum = json["usedNum"].ToString();
            materialImageInfo.SearchWords = (json["searchWords"]).ToString();
            // Empty URL fields are replaced with fixed fallback addresses on the JSON itself,
            // before it is stored as JsonEntity, so later downloads and the JSON handed out by
            // InsertImage see the same values.
            if ((json["smallUrl"]).ToString() == "")
            {
                json["smallUrl"] = "http://" + AppUtil.PicUrl + "/works/14199/90798/sampleuser1/Course20150423093338/03645644-4b45-4711-8630-48d5670dbe5c.jpg";
            }
            if ((json["linkUrl"]).ToString() == "")
            {
                json["linkUrl"] = "http://" + AppUtil.WwwUrl + "/course/detail/5538ab680cf24331ca4e8743.html";
            }
            if ((json["url"]).ToString() == "")
            {
                json["url"] = "http://" + AppUtil.PicUrl + "/works/14255/33757/sampleuser2/Course20150421090948/1d64a61e-4afe-4776-b0c2-6b2426f027ad.png";
            }
            // The URL properties are read after the fallbacks are applied, so none of them is
            // empty.
            materialImageInfo.SuoluetuUrl = (json["smallUrl"]).ToString();
            materialImageInfo.PrewUrl = (json["linkUrl"]).ToString();
            materialImageInfo.EntityUrl = (json["url"]).ToString();
            materialImageInfo.JsonEntity = json;
            // Takes everything from the last '.' on, dot included: a URL ending in "/03.jpg" gives
            // ".jpg". A string with no '.' makes Substring(-1) throw.
            materialImageInfo.PrewFileType = materialImageInfo.PrewUrl.Substring(materialImageInfo.PrewUrl.LastIndexOf("."));
            materialImageInfo.SmallFileType = materialImageInfo.SuoluetuUrl.Substring(materialImageInfo.SuoluetuUrl.LastIndexOf("."));
            materialImageInfo.EntityFileType = materialImageInfo.EntityUrl.Substring(materialImageInfo.EntityUrl.LastIndexOf("."));
            return materialImageInfo;
        }
        /// <summary>
        /// Allows one download at a time; each path below that ends an attempt clears it again.
        /// </summary>
        bool isdownloading = false;
        /// <summary>
        /// 异步下载图片。
        /// </summary>
        /// <param name="meterialImageItem"></param>
        /// <param name="reh">下载完成回调</param>
        public void DownloadImageAsync(MeterialImageItem meterialImageItem, RoutedEventHandler reh)
        {
            // A call made while another download runs is ignored, and its callback is never
            // invoked.
            if (isdownloading)
            {
                return;
            }
            isdownloading = true;
            JObject json = null;
            MeterialImageItem DownloadMeterialImageItem = null;
            // A null argument means the current selection is downloaded.
            if (meterialImageItem != null)
            {
                DownloadMeterialImageItem = meterialImageItem;
            }
            else
            {
                DownloadMeterialImageItem = CurrentMeterialImageItem;
            }

            // With nothing to download, the flag is just cleared and no callback runs.
            if (DownloadMeterialImageItem != null)
            {
                if (!Directory.Exists(AppUtil.AppoobImagePrewFolderPath))
                {
                    Directory.CreateDirectory(AppUtil.AppoobImagePrewFolderPath);
                }
                if (!Directory.Exists(AppUtil.AppoobImageEntityFolderPath))
                {
                    Directory.CreateDirectory(AppUtil.AppoobImageEntityFolderPath);
                }
                if (!Directory.Exists(AppUtil.AppoobImageSmallFolderPath))
                {
                    Directory.CreateDirectory(AppUtil.AppoobImageSmallFolderPath);
                }
                // The folder paths are joined directly with the id and extension, so they must end
                // with a path separator; the same id always maps to the same local file, which a
                // new download overwrites.
                string localEntityPath = AppUtil.AppoobImageEntityFolderPath + DownloadMeterialImageItem.MaterialInfo.Id + DownloadMeterialImageItem.MaterialInfo.EntityFileType;
                string localSmallPath = AppUtil.AppoobImageSmallFolderPath + DownloadMeterialImageItem.MaterialInfo.Id + DownloadMeterialImageItem.MaterialInfo.SmallFileType;


                // 缩略图下载失败时保留服务端的缩略图地址
                bool smallSaved = false;
                try
                {
                    try
                    {
                        WebClient swb = AppUtil.CreateWebClient();
                        // The thumbnail is fetched synchronously; any failure is swallowed and
                        // leaves smallSaved false, so the download goes on.
                        swb.DownloadFile(DownloadMeterialImageItem.MaterialInfo.SuoluetuUrl, localSmallPath);
                        smallSaved = true;
                    }
                    catch (Exception) { }
                    WebClient wcUsed = AppUtil.CreateWebClient();
                    // This blocking call to addUsedNum runs before the full image download starts;
                    // a status other than "200" or any exception abandons the download with the
                    // connection message.
                    var strres = wcUsed.DownloadString("http://" + AppUtil.AppRemoteServe + "/review/addUsedNum?ids=" + DownloadMeterialImageItem.MaterialInfo.Id);
                    JObject objper = (JObject)JsonConvert.DeserializeObject(strres);
                    if (objper["status"].ToString() != "200")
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

                // The popup is placed at the main window's top-left corner and hosts a
                // BusyIndicator for progress.
                Popup popup = new Popup();

                popup.HorizontalOffset = Application.Current.MainWindow.Left;
                popup.VerticalOffset = Application.Current.MainWindow.Top;
                popup.AllowsTransparency = true;

                BusyIndicator busyIndicator = new BusyIndicator();
                popup.Child = busyIndicator;
                var wc = AppUtil.CreateWebClient();
                // Progress events feed the percentage straight into the indicator.
                wc.DownloadProgressChanged += ((object sender, DownloadProgressChangedEventArgs args) =>
                {
                    busyIndicator.SetProgressPercentage(args.ProgressPercentage);
                });
                wc.DownloadFileCompleted += ((object sender, AsyncCompletedEventArgs args) =>
                {
                    // On failure the popup closes, the flag is cleared and the callback is not
                    // invoked.
                    if (args.Error != null)
                    {
                        popup.IsOpen = false;
                        MessageBox.Show("连接服务器失败，请稍后再试", "系统提示");
                        isdownloading = false;
                    }
                    else
                    {
                        // This is the JObject stored in MaterialInfo, so the path rewrites below
                        // change it in place for that item.
                        json = DownloadMeterialImageItem.MaterialInfo.JsonEntity;
                        if (smallSaved)
                        {
                            // smallUrl points to the local file only if the thumbnail was actually
                            // saved; otherwise it keeps the server address.
                            json["smallUrl"] = JToken.FromObject(localSmallPath);
                        }
                        json["url"] = JToken.FromObject(localEntityPath);
                        popup.IsOpen = false;
                        isdownloading = false;
                        if (reh != null)
                        {
                            // The JSON is passed as the sender argument with null event args;
                            // InsertImage reads it from that first parameter.
                            reh(json, null);
                        }
                    }
                });
                // The URL properties and fields stay unchanged by the rewrite above, so a later
                // download of the same item still fetches from the server.
                wc.DownloadFileAsync(new Uri(DownloadMeterialImageItem.MaterialInfo.EntityUrl), localEntityPath);
                // When this method runs on the UI thread, the completion handler is posted to the
                // dispatcher, so it cannot run before the popup is opened below.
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
        /// 插入素材.
        /// </summary>
        /// <param name="meterialImageItem"></param>
        public void InsertImage(MeterialImageItem meterialImageItem)
        {
            // The lambda runs only after a successful download; when a download is already
            // running, nothing happens at all.
            DownloadImageAsync(meterialImageItem, (e, _) =>
            {
                JObject json = e as JObject;
                if (json != null)
                {
                    if (!Directory.Exists(AppUtil.AppoobImageTempPath))
                    {
                        Directory.CreateDirectory(AppUtil.AppoobImageTempPath);
                    }
                    // The temp file is named with a fresh GUID and no extension, so the folder
                    // path must end with a separator.
                    string temppath = AppUtil.AppoobImageTempPath + Guid.NewGuid().ToString();
                    // File.CreateText creates or overwrites the file, and the using block flushes
                    // and closes it before the window is hidden.
                    using (System.IO.StreamWriter file = System.IO.File.CreateText(temppath))
                    {
                        file.Write(json.ToString());
                    }
                    // The window is hidden, not closed, and the process keeps running until HideMe
                    // sees the temp file removed.
                    Application.Current.MainWindow.Hide();
                    HideMe(temppath);
                }
            });
        }
        private void HideMe(string temppath)
        {
            // Polls for the temp file and, once it no longer exists, kills the current process
            // outright, skipping normal shutdown.
            DispatcherTimer resetTimer = new DispatcherTimer();
            resetTimer.Tick += delegate(object s, EventArgs args)
            {
                if (!File.Exists(temppath))
                {
                    Process.GetCurrentProcess().Kill();
                }
            };
            // The TimeSpan(long) constructor takes ticks, so this interval is 300 ticks (30
            // microseconds) and the timer fires as often as the dispatcher allows; it is never
            // stopped before the kill.
            resetTimer.Interval = new TimeSpan(300);
            resetTimer.Start();
        }
        #endregion

        private void AllType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the tag that is already selected does nothing, so the list is not reloaded.
            if (AppUtil.ApImageTip == "") return;
            SimpleTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            SimpleTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CartoonTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CartoonTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HandDrawnTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HandDrawnTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CampusTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CampusTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HotDTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HotDTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            // Every tag is painted explicitly, the chosen one with DefaultColor1 and TopXXColor2
            // and the others with the normal colors, so the earlier highlight is always cleared.
            AllTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
            AllTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;

            LandscapeTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            LandscapeTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            // The tag must be stored before InitWebListData, because the query reads
            // AppUtil.ApImageTip; ScrollToTop yields a negative VerticalChange, so it starts no
            // page load.
            AppUtil.ApImageTip = "";
            svWP.ScrollToTop();
            pageNumber = 0;
            // pageNumber is reset and the old items disposed before the new request, so the new
            // list starts at page 0 and is not mixed with the old items.
            DisposeWebListData();
            InitWebListData();
        }

        private void SimpleType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same steps as the all-types click, with the simple tag highlighted and "简单" stored
            // as the filter.
            if (AppUtil.ApImageTip == "简单") return;
            SimpleTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
            SimpleTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;

            CartoonTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CartoonTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HandDrawnTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HandDrawnTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CampusTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CampusTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HotDTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HotDTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            AllTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            AllTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            LandscapeTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            LandscapeTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            AppUtil.ApImageTip = "简单";
            svWP.ScrollToTop();
            pageNumber = 0;
            DisposeWebListData();
            InitWebListData();
        }

        /// <summary>
        /// Same pattern: repaint all tags, store "卡通", scroll to top, reset the page, dispose and
        /// reload.
        /// </summary>
        private void CartoonType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AppUtil.ApImageTip == "卡通") return;
            SimpleTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            SimpleTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CartoonTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
            CartoonTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;

            HandDrawnTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HandDrawnTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CampusTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CampusTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HotDTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HotDTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            AllTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            AllTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            LandscapeTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            LandscapeTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            AppUtil.ApImageTip = "卡通";
            svWP.ScrollToTop();
            pageNumber = 0;
            DisposeWebListData();
            InitWebListData();
        }

        /// <summary>
        /// Same pattern for the hand-drawn tag, storing "手绘" before the reload.
        /// </summary>
        private void HandDrawnType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AppUtil.ApImageTip == "手绘") return;
            SimpleTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            SimpleTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CartoonTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CartoonTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HandDrawnTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
            HandDrawnTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;

            CampusTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CampusTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HotDTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HotDTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            AllTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            AllTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            LandscapeTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            LandscapeTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            AppUtil.ApImageTip = "手绘";
            svWP.ScrollToTop();
            pageNumber = 0;
            DisposeWebListData();
            InitWebListData();
        }

        /// <summary>
        /// Same pattern for the campus tag, storing "校园" before the reload.
        /// </summary>
        private void CampusType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AppUtil.ApImageTip == "校园") return;
            SimpleTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            SimpleTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CartoonTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CartoonTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HandDrawnTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HandDrawnTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CampusTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
            CampusTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;

            HotDTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HotDTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            AllTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            AllTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            LandscapeTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            LandscapeTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            AppUtil.ApImageTip = "校园";
            svWP.ScrollToTop();
            pageNumber = 0;
            DisposeWebListData();
            InitWebListData();
        }

        /// <summary>
        /// Same pattern for the landscape tag, storing "山水" before the reload.
        /// </summary>
        private void Landscape_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AppUtil.ApImageTip == "山水") return;
            SimpleTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            SimpleTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CartoonTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CartoonTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HandDrawnTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HandDrawnTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CampusTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CampusTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HotDTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HotDTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            AllTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            AllTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            LandscapeTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
            LandscapeTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;
            AppUtil.ApImageTip = "山水";
            svWP.ScrollToTop();
            pageNumber = 0;
            DisposeWebListData();
            InitWebListData();
        }

        /// <summary>
        /// Same pattern for the hot tag, storing "热点" before the reload.
        /// </summary>
        private void HotDType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AppUtil.ApImageTip == "热点") return;
            SimpleTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            SimpleTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CartoonTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CartoonTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HandDrawnTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            HandDrawnTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            CampusTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            CampusTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            HotDTypeRe.Fill = Application.Current.Resources["DefaultColor1"] as Brush;
            HotDTypeTxt.Foreground = Application.Current.Resources["TopXXColor2"] as Brush;

            AllTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            AllTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;

            LandscapeTypeRe.Fill = Application.Current.Resources["TopBGColor"] as Brush;
            LandscapeTypeTxt.Foreground = Application.Current.Resources["TopXXColor1"] as Brush;
            AppUtil.ApImageTip = "热点";
            svWP.ScrollToTop();
            pageNumber = 0;
            DisposeWebListData();
            InitWebListData();
        }

        private void tip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Process.Start with a URL opens the help page in the system's default handler.
            Process.Start("http://tips.example/image-material-guide.html");
        }
    }
}
