/*
 * Browses local image files as pages of tiles and shows the selected one in a detail panel with a
 * browser preview. Each way of loading (the search button or Enter key, the scope popups, the page
 * control, the mouse wheel over the page control, and scrolling near the bottom of svWP) ends in
 * InitLocalListData, which filters AppUtil.LocalFiles by file-name text and folder prefix. The
 * isScroll flag is set only around the scroll handler's call, and it makes that method append the
 * page at currentPageNumber instead of clearing the list. Inserting writes a tagged temp file,
 * hides the main window and polls until that file is gone, then ends the process.
 */
using Sashulin;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using Grid = System.Windows.Controls.Grid;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using System.IO;
using CSharpBrowserSettings = Sashulin.CSharpBrowserSettings;
using Border = System.Windows.Controls.Border;
using Image = System.Windows.Controls.Image;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Drabenex.Course.WPF.CourseTestLets;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    /// <summary>
    /// MeterialImageLocalControl.xaml 的交互逻辑
    /// </summary>
    public partial class MeterialImageLocalControl : UserControl
    {
        /// <summary>
        /// Static, so the 200 ms wheel throttle is shared by every instance of this control.
        /// </summary>
        private static DateTime? _lastClickTime=null;
        private const int MaxClickInterval = 200; //最大点击间距，单位毫秒
        public string SearchText { get; set; }

        /// <summary>
        /// The selected tile. InitLocalListData checks whether it is still in the list to decide
        /// whether to auto-select the first tile, and the insert button acts on it.
        /// </summary>
        private MeterialLocalImageItem CurrentMeterialLocalImageItem;

        public string PicId { get; set; }

        /// <summary>
        /// Set by the scope popups. When true, a search clears the category selection and passes no
        /// folder filter.
        /// </summary>
        public bool IsSearchAll = false;

        /// <summary>
        /// When true, a scroll load passes no folder and no search text.
        /// </summary>
        public bool IsSearchByPic = false;

        bool isLoading = false;

        /// <summary>
        /// True only while svWP_ScrollChanged runs its synchronous load, so InitLocalListData
        /// appends instead of clearing.
        /// </summary>
        bool isScroll = false;

        /// <summary>
        /// Zero-based index of the next page to load. A fresh load sets it from the pageNumber
        /// argument, and each page that is added increments it.
        /// </summary>
        int currentPageNumber = 0;

        /// <summary>
        /// Tracks the shown tiles so DisposeLocalListData can detach their handlers and dispose
        /// them.
        /// </summary>
        List<MeterialLocalImageItem> MeterialLocalImageItemList = new List<MeterialLocalImageItem>();

        /// <summary>
        /// 承载本控件的本地图库窗口；在素材库主窗口中为 null
        /// </summary>
        private MaterialLocalMainWindow LocalMainWindow
        {
            get { return Window.GetWindow(this) as MaterialLocalMainWindow; }
        }

        /// <summary>
        /// 当前选中的本地分类：本地图库窗口或素材库主窗口中的
        /// </summary>
        private MeterialTypeItem CurrentLocalTypeItem
        {
            get { return LocalMainWindow != null ? LocalMainWindow.CurrentMeterialTypeItem : AppUtil.MaterialMainWindow.CurrentLocalMeterialTypeItem; }
        }

        /// <summary>
        /// 当前列表的每页个数：第 0 页的新列表定下它，翻页与滚动追加沿用
        /// </summary>
        private string listPageSize = "30";

        public MeterialImageLocalControl()
        {
            this.InitializeComponent();
            this.Loaded += MeterialImageLocalControl_Loaded;
            this.MouseLeftButtonDown += MeterialImageLocalControl_MouseLeftButtonDown;
            this.bdInsert.MouseLeftButtonDown += bdInsert_MouseLeftButtonDown;
            this.txtSearch.TextChanged += txtSearch_TextChanged;
            this.pageControl.OnGoToPage += pageControl_OnGoToPage;
            tbSearch.MouseLeftButtonDown += imgSearchButton_MouseLeftButtonDown;
            imgXiaLa.MouseLeftButtonDown += imgXiaLa_MouseLeftButtonDown;
            svWP.ScrollChanged += svWP_ScrollChanged;
            // Wheel paging listens only on the page control, so wheel turns over the tile list
            // scroll svWP normally.
            pageControl.MouseWheel += MeterialImageLocalControl_MouseWheel;
            
        }

        /// <summary>
        /// Loads the next page when the user scrolls down to within 50 pixels of the bottom.
        /// The branch picks the filter: picture search, a set PicId, or the current folder plus the
        /// search text.
        /// </summary>
        void svWP_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Stays set for the whole call, so InitLocalListData ignores its pageNumber and
            // pageSize arguments and appends the page at currentPageNumber; only the folder and
            // text arguments matter here.
            isScroll = true;
            if (e.VerticalChange > 0d)
            {
               
                // For example, an extent of 1000, a viewport of 400 and an offset of 560 leave 40
                // pixels below the view, which triggers a load.
                if (e.ExtentHeight - e.ViewportHeight - e.VerticalOffset < 50.0d)
                {
                    if (IsSearchByPic)
                    {
                        InitLocalListData("0", "30", "", "");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(PicId))
                        {
                            InitLocalListData("", "30", "", "");
                        }
                        else
                        {
                            string code = "";
                            if (CurrentLocalTypeItem != null)
                            {
                                code = CurrentLocalTypeItem.MeterialImageTypeInfo.Code;
                            }

                            InitLocalListData("", "30", code, SearchText);
                        }
                    }
                }
            }
            isScroll = false;
        }

        void MeterialImageLocalControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_lastClickTime != null &&
             DateTime.Now.Subtract((DateTime)_lastClickTime).TotalMilliseconds <= MaxClickInterval)
            {
                //间隔内不重复翻页
            }
            else
            {
                _lastClickTime = DateTime.Now;
                // PageIndex is one-based here and i is the zero-based target. With PageIndex 3,
                // one notch down (Delta -120) gives i = 3, the fourth page, and one notch up gives
                // i = 1. Integer division turns a delta under 120 into 0, so i equals PageIndex -
                // 1 and nothing loads.
                int i = pageControl.PageIndex - 1 - (e.Delta / 120);
                // Past the end jumps to PageCount - 1 and below zero jumps to 0. No load is made
                // when PageIndex already matches the target.
                if (i >= pageControl.PageCount)
                {
                    // A PageCount of 0 means nothing is listed, and PageIndex equal to PageCount
                    // means the last page is already shown.
                    if(pageControl.PageCount==0 || pageControl.PageCount==pageControl.PageIndex)
                        return;
                    GotoPage(pageControl.PageCount - 1);
                }
                else if (i < 0)
                {
                    if (1 == pageControl.PageIndex)
                        return;
                    GotoPage(0);
                }
                else
                {
                    if (i == pageControl.PageIndex - 1)
                        return;
                    GotoPage(i);
                }
            }
        }

        /// <summary>
        /// Reloads with the current category's folder and the current search text. Because this is
        /// not a scroll, the list is cleared first.
        /// </summary>
        void GotoPage(int index=0)
        {
            string code = "";
            if (CurrentLocalTypeItem != null)
            {
                code = CurrentLocalTypeItem.MeterialImageTypeInfo.Code;
            }
            InitLocalListData(index.ToString(), "30", code, SearchText);
        }

        /// <summary>
        /// Switches to whole-library scope and searches again. Marking the event handled keeps the
        /// control's own click handler from running as the event bubbles up.
        /// </summary>
        void dbQuanku_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tbSearch.Text = "搜全库";   
            IsSearchAll = true;
            popSearch2.IsOpen = false;
            popSearch.IsOpen = false;
            popSearch.Visibility = System.Windows.Visibility.Hidden;
            popSearch2.Visibility = System.Windows.Visibility.Hidden;
            e.Handled = true;
            imgSearchButton_MouseLeftButtonDown(null, null);
        }

        void dbDangqian_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tbSearch.Text = "搜当前";
            IsSearchAll = false;
            popSearch2.IsOpen = false;
            popSearch.IsOpen = false;
            popSearch.Visibility=System.Windows.Visibility.Hidden;
            popSearch2.Visibility = System.Windows.Visibility.Hidden;
            e.Handled = true;
            imgSearchButton_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Opens the popup that matches the current scope. Handled stops the click from bubbling to
        /// MeterialImageLocalControl_MouseLeftButtonDown, which would close the popup again at
        /// once.
        /// </summary>
        void imgXiaLa_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            
                if (!IsSearchAll)
                {
                    popSearch.IsOpen = true;
                }
                else
                {
                    popSearch2.IsOpen = true;
                }

                e.Handled = true;
           
        }

        /// <summary>
        /// Leaves picture mode and clears PicId before loading page 0. In whole-library mode the
        /// category selection is cleared in whichever window hosts the control; otherwise the
        /// current category's code is the folder filter.
        /// </summary>
        private void imgSearchButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
     
        {
                SettxtSearch_LostFocus();
                IsSearchByPic = false;
            PicId = "";
            if (IsSearchAll)
                {
                    if (LocalMainWindow != null)
                    {
                        LocalMainWindow.SetEmptyMeterialTypeItem();
                    }
                    else
                    {
                        AppUtil.MaterialMainWindow.SetEmptyMeterialLocalTypeItem();
                    }
                    InitLocalListData("0","30", "", SearchText);
                }
                else
                {
                    string code = "";
                    if (CurrentLocalTypeItem != null)
                    {
                        code = CurrentLocalTypeItem.MeterialImageTypeInfo.Code;
                    }
                    InitLocalListData("0","30", code, SearchText);
                }
           
        }

        /// <summary>
        /// Sets SearchText directly as well; the TextChanged handler also sets it from the box.
        /// </summary>
        public void SetSearchText(string text)
        {
            txtSearch.Text = text;
            SearchText = text;
            SettxtSearch_LostFocus();
        }

        public void SetEmptySearchText()
        {
            // Puts the placeholder back; txtSearch_TextChanged maps it to an empty SearchText.
            txtSearch.Text = "搜索";
            SearchText = "";
            SettxtSearch_LostFocus();
        }


        private void pageControl_OnGoToPage(object sender, RoutedEventArgs e)
        {
            // The page control passes the page index as the sender; it is used as the zero-based
            // page for a fresh load.
            int k = Convert.ToInt32(sender);
            string forderPath = "";
            if (CurrentLocalTypeItem != null)
            {
                forderPath = CurrentLocalTypeItem.MeterialImageTypeInfo.Code;
            }
            InitLocalListData(k.ToString(), "30", forderPath, SearchText);
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchText = txtSearch.Text;
            // Text equal to the placeholder is treated as no search, so typing that exact word
            // searches everything.
            if (SearchText == "搜索")
            {
                SearchText = "";
            }
        }


        private void MeterialImageLocalControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
               // A click anywhere that no child marks handled closes the scope popups and takes
               // focus off the search box.
               SettxtSearch_LostFocus();
        }

       
        /// <summary>
        /// 设置失去焦点
        /// </summary>
        public void SettxtSearch_LostFocus()
        {
            // Closes both scope popups and moves focus to the zero-size txtLostFocus. That takes
            // focus off txtSearch, so its placeholder comes back if the box is empty.
            popSearch.IsOpen = false;
            popSearch2.IsOpen = false;
            popSearch.Visibility = System.Windows.Visibility.Hidden;
            popSearch2.Visibility = System.Windows.Visibility.Hidden;
            txtLostFocus.Focus();
        }

        private void MeterialImageLocalControl_Loaded(object sender, RoutedEventArgs e)
        {
            CSharpBrowserSettings browserSettings = new CSharpBrowserSettings();
            browserSettings.CachePath = AppUtil.AppoobBrowserCachePath;

            // The preview browser gets AppUtil's cache path before it is initialized and
            // validated.
            browser.Initialize(browserSettings);
            browser.Validate();
           
            SetWpWidth();
        }

        /// <summary>
        /// 设置wp宽度172x试图宽度
        /// </summary>
        public void SetWpWidth()
        {
            //试图宽度-20-165-254
            int x = 0;
            // For example, an AppWidth of 1200 leaves 1200 - 20 - 165 - 254 = 761, and 761 / 172 =
            // 4 by integer division, so wpList is 688 wide, a whole multiple of 172.
            x = Convert.ToInt32(AppUtil.AppWidth - 20.0f - 165.0f - 254) / 172;
            wpList.Width = x * 172;
        }

        private void SetPrewBrowser(string prewUrl)
        {
            browser.OpenUrl(prewUrl);
        }

       



        private void txtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the placeholder on focus so the user starts from an empty box;
            // txtSearch_LostFocus puts it back when the box is left empty.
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

       

        public  void DisposeLocalListData()
        {
            // Clears the panel for a fresh load: back to the top, detail panel hidden, all tiles
            // removed.
            svWP.ScrollToTop();
            gdRightContent.Visibility = System.Windows.Visibility.Hidden;
            wpList.Children.Clear();

            
            // Detaching the handlers stops the removed tiles from calling back into this control.
            // CurrentMeterialLocalImageItem is not cleared, so after a fresh load it is missing
            // from the new list and the first tile gets selected.
            foreach (var obj in MeterialLocalImageItemList)
            {
                obj.MouseEnter -= MeterialLocalImageItem_MouseEnter;
                obj.MouseLeave -= MeterialLocalImageItem_MouseLeave;
                obj.MouseLeftButtonDown -= MeterialLocalImageItem_MouseLeftButtonDown;
                obj.Dispose();               
            }
            MeterialLocalImageItemList.Clear();
            GC.Collect();
        }

        /// <summary>
        /// Builds one page of tiles from AppUtil.LocalFiles. A call made outside a scroll clears the
        /// list and loads the pageNumber argument; a scroll appends page currentPageNumber. The page size
        /// is the one given with page 0 of the listing.
        /// </summary>
        public void InitLocalListData(string pageNumber = "0",string pageSize="30",string forderPath="",string searchText="")
        {
            isLoading = true;
            
            // Only a non-scroll call for page 0 can change the page size; every other call has its
            // pageSize argument replaced by listPageSize.
            if (pageNumber == "0" && !isScroll)
            {
                listPageSize = pageSize;
            }
            pageSize = listPageSize;
            // A fresh load jumps to the requested page and clears the tiles. A scroll keeps
            // currentPageNumber, which already points past the last page added.
            if(!isScroll)
            {
                currentPageNumber = Convert.ToInt32(pageNumber);
                DisposeLocalListData();
            }

            List<string> list = null;

            int pageNumberInt = Convert.ToInt32(currentPageNumber);
            
            int pageSizeInt = Convert.ToInt32(pageSize);

            // With no text, every path is kept. Otherwise the match is an ordinal, case-sensitive
            // test on the file name only, not on its folder.
            if (string.IsNullOrEmpty(searchText))
            {
                list = AppUtil.LocalFiles.FindAll(delegate(string itx)
                    {
                        return true;
                });
            }
            else
            {
                list = AppUtil.LocalFiles.FindAll(delegate(string itx)
                {
                    FileInfo fileInfo = new FileInfo(itx);
                    if (fileInfo.Name.Contains(searchText))
                    {
                        return true;
                    }

                    return false;
                });
                
            }

            // A folder filter keeps only the paths under the folder, so a sibling folder whose
            // name starts with this one's does not match.
            if (!string.IsNullOrEmpty(forderPath))
            {
                list = list.FindAll(delegate(string itx)
                                        {
                                            // For example, folder C:\img keeps C:\img\a.png but
                                            // not C:\images\b.png, and a Code ending in a
                                            // separator is trimmed first, so C:\img\ behaves the
                                            // same.
                                            return itx.StartsWith(forderPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
                                        });
            }


            // Shows the filtered total, not the number of tiles on the page.
            tbSearchCount.Text = list.Count.ToString();
            // Rounding and then bumping when the quotient is larger gives the ceiling. 65/30 =
            // 2.17 rounds to 2 and bumps to 3; 75/30 = 2.5 rounds to 2 (banker's rounding) and
            // bumps to 3; 80/30 = 2.67 rounds to 3 and stays 3.
            double pageNumbera = list.Count / Convert.ToDouble(pageSize);
            int pageCount = Convert.ToInt32(pageNumbera);
            if (pageNumbera > pageCount)
            {
                pageCount++;
            }
            // The page control gets the real count, 0 for an empty list, before the bump below.
            pageControl.SetPageButtonState(pageNumberInt, pageCount);

            if (pageCount == 0)
            {
                // Raising an empty list to one page lets page 0 reach the copy with pageSizex = 0
                // - 0 = 0, so no tiles are made and tipImage is shown.
                pageCount++;
            }
            int pageSizex = pageSizeInt;
            if (pageNumberInt + 1 == pageCount)
            {
                // The last page holds only the remainder; 65 paths on page 2 of size 30 gives 65 -
                // 60 = 5 tiles.
                pageSizex = list.Count - pageNumberInt * pageSizeInt;
            }

            // A page past the end adds nothing and leaves currentPageNumber unchanged.
            if (pageNumberInt + 1 > pageCount)
            {
            }
            else
            {
                string[] newList=new string[pageSizex];
                // Copies the slice that starts at pageNumberInt * pageSizeInt; pageSizex is never
                // larger than what remains.
                list.CopyTo(pageNumberInt * pageSizeInt, newList, 0, pageSizex);
                foreach (var itx in newList)
                {



                    FileInfo fileInfo = new FileInfo(itx);
                    MeterialImageInfo meterialImageInfo = ConvertToMaterialInfo(fileInfo);
                    // Each tile gets hover and click handlers and is recorded in
                    // MeterialLocalImageItemList so DisposeLocalListData can detach them later.
                    MeterialLocalImageItem meterialImageItem = new MeterialLocalImageItem();
                    meterialImageItem.MouseEnter += MeterialLocalImageItem_MouseEnter;
                    meterialImageItem.MouseLeave += MeterialLocalImageItem_MouseLeave;
                    meterialImageItem.MouseLeftButtonDown += MeterialLocalImageItem_MouseLeftButtonDown;
                    meterialImageItem.MaterialInfo = meterialImageInfo;
                    meterialImageItem.SetUrl(meterialImageInfo.SuoluetuUrl);
                    wpList.Children.Add(meterialImageItem);
                    MeterialLocalImageItemList.Add(meterialImageItem);
                    
                }


                // Called after this page's paths have gone through ConvertToMaterialInfo, which
                // can add keys to AppUtil.AppGuidDic.
                AppUtil.SaveGuidDic();


              
                // Selecting the first tile of a new list fills the preview panel. A scroll append
                // keeps the tile the user selected.
                if (MeterialLocalImageItemList.Count > 0)
                {
                    tipImage.Visibility = Visibility.Hidden;
                    if (!MeterialLocalImageItemList.Contains(CurrentMeterialLocalImageItem))
                    {
                        MeterialLocalImageItem_MouseLeftButtonDown(MeterialLocalImageItemList[0], null);
                    }
                }
                else
                {
                    tipImage.Visibility = Visibility.Visible;
                }
                // Moves on so the next scroll append loads the following page; a fresh load of
                // page 0 leaves it at 1.
                currentPageNumber++;
                isLoading = false;
                
            }

        }

        /// <summary>
        /// Also called directly with a null event to select the first tile. Clicking the tile that
        /// is already selected does nothing.
        /// </summary>
        private void MeterialLocalImageItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MeterialLocalImageItem meterialLocalImageItem = sender as MeterialLocalImageItem;
            if (CurrentMeterialLocalImageItem == meterialLocalImageItem)
            {
                return;
            }
            if (CurrentMeterialLocalImageItem != null)
            {
                CurrentMeterialLocalImageItem.SetUnselected();
                CurrentMeterialLocalImageItem.IsSelected = false;
            }
            if (!meterialLocalImageItem.IsSelected)
            {
                gdRightContent.Visibility = System.Windows.Visibility.Visible;
                meterialLocalImageItem.SetSelected();
                meterialLocalImageItem.IsSelected = true;
                CurrentMeterialLocalImageItem = meterialLocalImageItem;

                // A Jiage above 0 shows the red paid label; anything else shows the green free
                // label.
                if (Convert.ToDouble(meterialLocalImageItem.MaterialInfo.Jiage) > 0)
                {
                    txtPrice.Text = "收费";
                    txtPrice.Foreground = new SolidColorBrush(AppUtil.ToColor("#FFFF0000"));
                }
                else
                {
                    txtPrice.Text = "免费";
                    txtPrice.Foreground = new SolidColorBrush(AppUtil.ToColor("#FF339933"));
                }
                // Names over 20 characters are cut to the first 20, and the full name goes into
                // the tooltip; a shorter name clears the tooltip.
                if (meterialLocalImageItem.MaterialInfo.Name.Length > 20)
                {
                    tbName.Text = meterialLocalImageItem.MaterialInfo.Name.Substring(0, 20);
                    tbName.ToolTip = meterialLocalImageItem.MaterialInfo.Name;
                }
                else
                {
                    tbName.Text = meterialLocalImageItem.MaterialInfo.Name;
                    tbName.ToolTip = null;
                }
                tbDesc.Text = "该素材来自于本地素材库"; 
                
                // The default description is replaced for the common-material folder, or for a
                // category whose Code lies outside AppUtil.ApplocalImagePath.
                if (CurrentLocalTypeItem!=null)
                {
                    if (AppUtil.CommonSucaiPath == CurrentLocalTypeItem.MeterialImageTypeInfo.Code)
                    {
                        tbDesc.Text = "该素材来自于临时的常用素材";
                    }
                    else if (!CurrentLocalTypeItem.MeterialImageTypeInfo.Code.StartsWith(AppUtil.ApplocalImagePath)) //存储目录外部的
                    {
                        tbDesc.Text = AppUtil.AppImageLocalDesc;
                    }
                }

                SetPrewBrowser(meterialLocalImageItem.MaterialInfo.PrewUrl);
            }
        }

        private void MeterialLocalImageItem_MouseLeave(object sender, MouseEventArgs e)
        {
            MeterialLocalImageItem meterialLocalImageItem = sender as MeterialLocalImageItem;
            meterialLocalImageItem.SetMouseLeave();
        }

        private void MeterialLocalImageItem_MouseEnter(object sender, MouseEventArgs e)
        {
            MeterialLocalImageItem meterialLocalImageItem = sender as MeterialLocalImageItem;
            meterialLocalImageItem.SetMouseEnter();
        }

        /// <summary>
        /// Builds the info from the file alone: Id and Name are the file name, EntityUrl and
        /// SuoluetuUrl are the full path. PrewUrl is set only when the path lies under one of three
        /// roots, and a later root that matches overwrites an earlier one. For example, a root
        /// D:\lib and a file D:\lib\cat\a.png give D:\lib\imageplayer.html?imgurl=cat\a.png.
        /// </summary>
        private MeterialImageInfo ConvertToMaterialInfo(FileInfo obj)
        {

            MeterialImageInfo meterialLocalInfo=new MeterialImageInfo();
            meterialLocalInfo.Id = obj.Name;
            meterialLocalInfo.Name = obj.Name;

            string suoluetuUrl = obj.FullName;

            if(!string.IsNullOrEmpty(AppUtil.ApImageLocalPath))
            {
                // AppUtil.ApImageLocalPath names a file; its directory is the root that is
                // matched.
                FileInfo ApImageLocalPath = new FileInfo(AppUtil.ApImageLocalPath);
                string fileDirectory = ApImageLocalPath.DirectoryName;
                if(obj.FullName.StartsWith(fileDirectory))
                {
                    FileInfo apFileInfo=new FileInfo(AppUtil.ApImageLocalPath);
                    string shortname=obj.FullName.Replace(apFileInfo.DirectoryName+"\\","");
                    suoluetuUrl = apFileInfo.DirectoryName + "\\imageplayer.html?imgurl=" + shortname;
                    meterialLocalInfo.PrewUrl = suoluetuUrl;
                }
                
            }
            if (!string.IsNullOrEmpty(AppUtil.ApplocalImagePath))
            {
                if (obj.FullName.StartsWith(AppUtil.ApplocalImagePath))
                {
                    string shortname = obj.FullName.Replace(AppUtil.ApplocalImagePath + "\\", "");
                    suoluetuUrl = AppUtil.ApplocalImagePath + "\\imageplayer.html?imgurl=" + shortname;
                    meterialLocalInfo.PrewUrl = suoluetuUrl;
                }
            }
            if (!string.IsNullOrEmpty(AppUtil.CommonSucaiPath))
            {
                if (obj.FullName.StartsWith(AppUtil.CommonSucaiPath))
                {
                    string shortname = obj.FullName.Replace(AppUtil.CommonSucaiPath + "\\", "");
                    suoluetuUrl = AppUtil.CommonSucaiPath + "\\imageplayer.html?imgurl=" + shortname;
                    meterialLocalInfo.PrewUrl = suoluetuUrl;
                }
            }

            string newGuid = "";
            // The key joins the full path and the creation time of day, so the same file maps to
            // the same Guid across listings.
            newGuid = obj.FullName + "?" + obj.CreationTime.ToLongTimeString();


            meterialLocalInfo.EntityUrl = obj.FullName;
            meterialLocalInfo.SuoluetuUrl = obj.FullName;

            // An unseen key gets a fresh Guid that is stored in the shared dictionary; a known key
            // reuses its stored Guid.
            if (!AppUtil.AppGuidDic.ContainsKey(newGuid))
            {
                string gid = Guid.NewGuid().ToString();
                AppUtil.AppGuidDic.Add(newGuid, gid);
                meterialLocalInfo.Guid = gid;
            }
            else
            {
                meterialLocalInfo.Guid = AppUtil.AppGuidDic[newGuid];
            }

            return meterialLocalInfo;
        }

        public void InsertImage(MeterialLocalImageItem MeterialLocalImageItem)
        {

            if (!Directory.Exists(AppUtil.AppoobImageTempPath))
            {
                Directory.CreateDirectory(AppUtil.AppoobImageTempPath);
            }

            // The Guid is appended with no separator, so the file lands inside the folder only
            // when AppUtil.AppoobImageTempPath ends with one.
            string tempPath = AppUtil.AppoobImageTempPath + Guid.NewGuid().ToString();

            using (var sw = File.CreateText(tempPath))
            {
                // The file holds one line: LocalImage, the full file path and the tile's Guid,
                // joined by "|".
                sw.Write("LocalImage|" + MeterialLocalImageItem.MaterialInfo.EntityUrl + "|" + MeterialLocalImageItem.MaterialInfo.Guid);
            }

            

            // The window is hidden first, and HideMe then waits for the temp file to disappear.
            Application.Current.MainWindow.Hide();
            HideMe(tempPath);
        }

        private void HideMe(string temppath)
        {
            // Polls on the UI thread and ends the current process once the temp file no longer
            // exists.
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += delegate(object s, EventArgs args)
                                        {
                                            if (!File.Exists(temppath))
                                            {
                                                Process.GetCurrentProcess().Kill();
                                            }
                                        };
            // The TimeSpan(long) constructor takes ticks, so this is 300 ticks of 100 ns each and
            // the timer fires as often as the dispatcher allows.
            dispatcherTimer.Interval = new TimeSpan(300);
            dispatcherTimer.Start();
        }

        private void bdInsert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Inserts whichever tile is currently selected.
            InsertImage(CurrentMeterialLocalImageItem);
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same search as the search button.
            if (e.Key == Key.Return)
            {
                imgSearchButton_MouseLeftButtonDown(null, null);
            }
        }

       

        private void bdSearch_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = Application.Current.Resources["DefaultColor2"] as Brush;
            // Hover styling uses application resources, and MouseLeave restores the other resource
            // color.
            tbSearch.Foreground = Application.Current.Resources["DefaultColor2"] as Brush;
        }

        private void bdSearch_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = Application.Current.Resources["XXBackColor1"] as Brush;
            tbSearch.Foreground = Application.Current.Resources["XXBackColor1"] as Brush;
        }
    }
}
