// 由 App.xaml 生成的部分（Silverlight 编译时生成；这里的构建不编译 XAML）
namespace QuavoNo
{
    public partial class App : System.Windows.Application
    {
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/QuavoNo;component/App.xaml", System.UriKind.Relative));
        }
    }
}
