using System;

namespace Drabenex.Course.WPF.CourseLibrary
{
    public class IISDataItem
    {
        /// <summary>
        /// Expects "VirtualName|RealName|SnapshotGuid|Guid". Fewer than four fields throws
        /// IndexOutOfRangeException, and extra fields are ignored.
        /// </summary>
        public IISDataItem(string iisStr)
        {
            string[] fields = iisStr.Split('|');
            this.VirtualName=fields[0];
            this.RealName = fields[1];
            this.SnapshotGuid=fields[2];
            this.Guid=fields[3];
        }

        /// <summary>
        /// 获取或设置 snapshot guid
        /// </summary>
        public string SnapshotGuid { get; set; }

        /// <summary>
        /// 获取或设置 虚拟名称
        /// </summary>
        public string VirtualName { get; set; }

        /// <summary>
        /// 获取或设置 真实路径
        /// </summary>
        public string RealName { get; set; }

        /// <summary>
        /// 获取或设置 课件guid
        /// </summary>
        public string Guid { get; set; }
    }
}
