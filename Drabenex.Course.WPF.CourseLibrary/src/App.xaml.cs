/*
 * Fills the AppUtil page settings from the arguments before InitSkin runs and before the main
 * window is constructed, so both already see them; with no arguments those settings keep whatever
 * AppUtil holds by default.
 */
using System;
using System.Windows;

namespace Drabenex.Course.WPF.CourseLibrary
{
    /// <summary>
    /// 课件库程序：读取启动参数、皮肤与服务器设置后打开课件库主窗口。参数以空格重新连起，按 '|' 分为：
    /// 页宽|页高|IsShowOnLoad（true 时显示加载时打开的选项）；宽大于高为横版
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                string[] paraArr = string.Join(" ", e.Args).Split('|');
                AppUtil.PageWidth = paraArr[0];
                AppUtil.PageHeight = paraArr[1];
                if (paraArr.Length > 2)
                {
                    AppUtil.IsShowOnLoad = paraArr[2] == "true";
                }
                // Example: 1024|768 gives IsHorizontal true, and equal or taller sizes give false.
                AppUtil.IsHorizontal = Convert.ToInt32(AppUtil.PageWidth) > Convert.ToInt32(AppUtil.PageHeight);
            }
            AppUtil.InitSkin();
            base.OnStartup(e);
            new MaterialMainWindow().Show();
        }
    }
}
