/*
 * Parses one '|'-separated record into virtual name, real name, snapshot guid, guid and a type
 * code taken from the extension in the fifth field.
 */
using System;

namespace Drabenex.Course.WPF.MaterialLibrary
{
    public class IISDataItem
    {
        public IISDataItem(string iisStr)
        {
            // Field order is fixed, and a record with fewer than five fields throws an
            // IndexOutOfRangeException.
            string[] fields = iisStr.Split(new char[] { '|' });
            VirtualName = fields[0];
            RealName = fields[1];
            SnapshotGuid = fields[2];
            Guid = fields[3];
            // The extension check ignores case, so "a|b|c|d|.GIF" gives Type "2"; any other
            // extension gives "1".
            if (fields[4].ToLower() == ".gif")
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
