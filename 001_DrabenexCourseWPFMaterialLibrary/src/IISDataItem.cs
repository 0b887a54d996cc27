using System;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    public class IISDataItem
    {
        /// <summary>
        /// Expects "virtual|real|snapshot|guid|extension". Fewer than five fields throws
        /// IndexOutOfRangeException.
        /// </summary>
        public IISDataItem(string iisStr)
        {
            string[] tmp1 = iisStr.Split(new char[] { '|' });
            VirtualName = tmp1[0];
            RealName = tmp1[1];
            SnapshotGuid = tmp1[2];
            Guid = tmp1[3];
            // A case-insensitive ".gif" gives type "2", and every other extension gives "1".
            if (tmp1[4].ToLower() == ".gif")
            {
                Type = "2";
            }
            else
            {
                Type = "1";
            }
        }
        public string SnapshotGuid
        {
            get;
            set;
        }
        public string VirtualName
        {
            get;
            set;
        }
        public string RealName
        {
            get;
            set;
        }
        public string Guid
        {
            get;
            set;
        }
        public string Type
        {
            get;
            set;
        }
    }
}
