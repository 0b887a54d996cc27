/*
 * Event data carrying a page index and the page count.
 */
using System;

namespace Drabenex.Course.WPF.CourseLibrary
{
    public class ChangePagedEventArgs : EventArgs
    {
        public int PageIndex { get; set; }

        public int PageMaxCount { get; set; }
    }
}
