/*
 * Copies the ten '|' fields into AppUtil before the skin is applied and before any window exists.
 * It then opens the web main window only when the web flag is exactly "true". Any other value,
 * including an empty field or whatever AppUtil holds when no arguments are given, opens the local
 * gallery window.
 */
using System.Linq;
using System.Windows;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    /// <summary>
    /// 素材库程序：读取启动参数、皮肤与服务器设置后打开素材库主窗口。参数以空格重新连起，按 '|' 分为：
    /// 选图类型|页宽|页高|提示|是否连接web|分类编码|提示搜索词|本地图片路径|公共区素材路径|notgif，缺的为空
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                // Appending ten empty strings keeps indexes 0 to 9 valid for short input:
                // "1|800|600" leaves paraArr[3] to paraArr[9] empty.
                string[] paraArr = string.Join(" ", e.Args).Split('|').Concat(Enumerable.Repeat("", 10)).ToArray();
                AppUtil.ApImageChooseType = paraArr[0];
                AppUtil.PageWidth = paraArr[1];
                AppUtil.PageHeight = paraArr[2];
                AppUtil.ApImageTip = paraArr[3];
                AppUtil.IsConnectWeb = paraArr[4];
                AppUtil.ApImageClassCode = paraArr[5];
                AppUtil.ApImageTipSearch = paraArr[6];
                AppUtil.ApImageLocalPath = paraArr[7];
                AppUtil.CommonSucaiPath = paraArr[8];
                // Only the lowercase text true sets notgif.
                AppUtil.notgif = paraArr[9] == "true";
            }
            AppUtil.InitSkin();
            base.OnStartup(e);
            // 不连接 web 时打开本地图库窗口，它可切换到素材库主窗口
            if (AppUtil.IsConnectWeb == "true")
            {
                new MaterialMainWindow().Show();
            }
            else
            {
                new MaterialLocalMainWindow().Show();
            }
        }
    }
}
