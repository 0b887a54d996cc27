/*
 * Parses one pipe-separated record into virtual name, real name, snapshot GUID and GUID, setting
 * Type "2" when the fifth field is ".gif" in any letter case and "1" otherwise.
 */
using System;

namespace Drabenex.Course.WPF.CourseTestLets
{
    public class IISDataItem
    {
        public IISDataItem(string iisStr)
        {
            // Fewer than five fields throws IndexOutOfRangeException; extra fields are ignored.
            string[] fields = iisStr.Split('|');
            VirtualName = fields[0];
            RealName = fields[1];
            SnapshotGuid = fields[2];
            Guid = fields[3];
            if (fields[4].ToLower() == ".gif")
            {
                Type = "2";
            }
            else
            {
                Type = "1";
            }
        }

        public string SnapshotGuid { get; set; }
        public string VirtualName { get; set; }
        public string RealName { get; set; }
        public string Guid { get; set; }
        public string Type { get; set; }
    }
}
