using System.Windows;

namespace Drabenex.Course.WPF.CourseLibrary
{
    /// <summary>
    /// 课件库程序：读取皮肤与服务器设置后打开课件库主窗口
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            AppUtil.InitSkin();
            base.OnStartup(e);
            new MaterialMainWindow().Show();
        }
    }
}
