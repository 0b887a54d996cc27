using System;

namespace Drabenex.Course.WPF.CourseTestLets
{
    /// <summary>
    /// 换页时传递的数据
    /// </summary>
    public class ChangePagedEventArgs : EventArgs
    {
        /// <summary>
        /// 页码
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 最大页码数
        /// </summary>
        public int PageMaxCount { get; set; }
    }
}
