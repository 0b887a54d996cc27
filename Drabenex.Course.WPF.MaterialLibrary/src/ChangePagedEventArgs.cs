/*
 * Event data carrying a page index and a page count, both plain settable integers.
 */
using System;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    public class ChangePagedEventArgs : EventArgs
    {
        public int PageIndex
        {
            get;
            set;
        }
        public int PageMaxCount
        {
            get;
            set;
        }
    }
}
