/*
 * A full-window busy overlay with a title and a progress bar whose width follows a percentage. The
 * constructor sizes it to the main window's rendered size at construction time, so it needs a main
 * window and does not follow later resizes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    public partial class BusyIndicator : UserControl
    {
        private int maxWidth = 400;
        public BusyIndicator()
        {
            InitializeComponent();
            LayoutRoot.Width = Application.Current.MainWindow.RenderSize.Width;
            LayoutRoot.Height = Application.Current.MainWindow.RenderSize.Height;

        }
        public void SetProgressPercentage(int value)
        {
            // Integer arithmetic maps the percentage onto 400 pixels before the cast, e.g. 37
            // gives 37*400/100 = 148.
            imgProValue.Width = (double)(value * maxWidth / 100);
        }
        public void SetProgressTitle(string value)
        {
            tbTitle.Text = value;
        }
    }
}
