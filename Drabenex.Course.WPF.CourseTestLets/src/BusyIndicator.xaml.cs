/*
 * Full-window busy overlay that takes the main window's rendered size when constructed and shows a
 * title and a bar whose width follows a percentage.
 */
using System.Windows;
using System.Windows.Controls;

namespace Drabenex.Course.WPF.CourseTestLets
{
    public partial class BusyIndicator : UserControl
    {
        public BusyIndicator()
        {
            InitializeComponent();
            LayoutRoot.Width = Application.Current.MainWindow.RenderSize.Width;
            LayoutRoot.Height = Application.Current.MainWindow.RenderSize.Height;
        }

        private int maxWidth = 400;
        /// <summary>
        /// Width is value × 400 / 100 in integer arithmetic, so 37 gives 148; values are not
        /// clamped to 0–100.
        /// </summary>
        public void SetProgressPercentage(int value)
        {
            imgProValue.Width = value * maxWidth / 100;
        }
        public void SetProgressTitle(string value)
        {
            tbTitle.Text = value;
        }
    }
}
