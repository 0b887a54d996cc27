/*
 * Busy overlay sized to the main window's render size at construction, showing a title and a bar
 * whose width follows a percentage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Drabenex.Course.WPF.CourseLibrary
{
    public partial class BusyIndicator : UserControl
    {
        private int maxWidth = 400;
        public BusyIndicator()
        {
            InitializeComponent();
            this.LayoutRoot.Width = System.Windows.Application.Current.MainWindow.RenderSize.Width;
            this.LayoutRoot.Height = System.Windows.Application.Current.MainWindow.RenderSize.Height;
        }

        public void SetProgressPercentage(int value)
        {
            // Integer math on a 400-unit bar: 37 gives 148, and values above 100 make it wider
            // than 400.
            imgProValue.Width = (value * maxWidth) / 100;
        }

        public void SetProgressTitle(string value)
        {
            tbTitle.Text = value;
        }
    }
}
