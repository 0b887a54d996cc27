/*
 * Plain data with no logic. PartETagInfo mirrors the OSS PartETag pair but has a parameterless
 * constructor and settable properties, which XmlSerializer needs to store the resume record.
 */
using System.Collections.Generic;
using System.IO;

namespace ZAliyunTool
{
    /// <summary>
    /// 待上传的文件：服务端文件名、显示名和本地文件
    /// </summary>
    public class UploadFileInfo
    {
        public string ServerFileName { get; set; }
        public string PurenessServerFileName { get; set; }
        public FileInfo FileInfo { get; set; }
    }

    /// <summary>
    /// 分块上传的断点续传记录，以 XML 存入 UploadedUploadPartFiles.txt
    /// </summary>
    public class UploadedUploadPartFile
    {
        public string ServerFileName { get; set; }
        public string UploadId { get; set; }
        public int PartNumber { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new record can take parts without a null check.
        /// </summary>
        public List<PartETagInfo> PartETags { get; set; } = new List<PartETagInfo>();
    }

    /// <summary>
    /// 已上传块的编号和 ETag
    /// </summary>
    public class PartETagInfo
    {
        public int PartNumber { get; set; }
        public string ETag { get; set; }
    }
}
