/*
 * Stand-in for the Aliyun OSS SDK client, which no package registry here serves. It holds only
 * the members ZAliyunTool calls and sends them over HTTP to the endpoint it is given: locally the
 * OSS stand-in server stubs/oss_server.py. Requests are signed with HMAC-SHA1 of the method and
 * the resource path under the access key; server errors arrive as <Error> XML and are raised as
 * OssException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Aliyun.OSS.Common;

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string errorCode, string message, string requestId, string hostId) : base(message)
        {
            ErrorCode = errorCode;
            RequestId = requestId;
            HostId = hostId;
        }

        public string ErrorCode { get; private set; }
        public string RequestId { get; private set; }
        public string HostId { get; private set; }
    }
}

namespace Aliyun.OSS
{
    public class ClientConfiguration
    {
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        public string ProxyDomain { get; set; }
        /// <summary>毫秒，-1 为不限时</summary>
        public int ConnectionTimeout { get; set; } = 50000;
    }

    public class ObjectMetadata
    {
        public string ContentType { get; set; }
        public string CacheControl { get; set; }
    }

    public class OssObjectSummary
    {
        public string Key { get; set; }
    }

    public class ObjectListing
    {
        public IEnumerable<OssObjectSummary> ObjectSummaries { get; internal set; }
    }

    public class ListObjectsRequest
    {
        public ListObjectsRequest(string bucketName) { BucketName = bucketName; }
        public string BucketName { get; private set; }
        public string Prefix { get; set; }
        public int? MaxKeys { get; set; }
    }

    public class PartETag
    {
        public PartETag(int partNumber, string eTag) { PartNumber = partNumber; ETag = eTag; }
        public int PartNumber { get; set; }
        public string ETag { get; set; }
    }

    public class InitiateMultipartUploadRequest
    {
        public InitiateMultipartUploadRequest(string bucketName, string key, ObjectMetadata objectMetadata)
        {
            BucketName = bucketName; Key = key; ObjectMetadata = objectMetadata;
        }
        public string BucketName { get; private set; }
        public string Key { get; private set; }
        public ObjectMetadata ObjectMetadata { get; private set; }
    }

    public class InitiateMultipartUploadResult
    {
        public string UploadId { get; internal set; }
    }

    public class UploadPartRequest
    {
        public UploadPartRequest(string bucketName, string key, string uploadId)
        {
            BucketName = bucketName; Key = key; UploadId = uploadId;
        }
        public string BucketName { get; private set; }
        public string Key { get; private set; }
        public string UploadId { get; private set; }
        public Stream InputStream { get; set; }
        public long? PartSize { get; set; }
        public int? PartNumber { get; set; }
    }

    public class UploadPartResult
    {
        public int PartNumber { get; internal set; }
        public string ETag { get; internal set; }
        public PartETag PartETag { get { return new PartETag(PartNumber, ETag); } }
    }

    public class CompleteMultipartUploadRequest
    {
        public CompleteMultipartUploadRequest(string bucketName, string key, string uploadId)
        {
            BucketName = bucketName; Key = key; UploadId = uploadId;
        }
        public string BucketName { get; private set; }
        public string Key { get; private set; }
        public string UploadId { get; private set; }
        public IList<PartETag> PartETags { get; } = new List<PartETag>();
    }

    public class OssClient
    {
        private readonly Uri endpoint;
        private readonly string accessId;
        private readonly string accessKey;
        private readonly string securityToken;
        private readonly ClientConfiguration conf;

        public OssClient(Uri endpoint, string accessKeyId, string accessKeySecret, ClientConfiguration configuration)
            : this(endpoint, accessKeyId, accessKeySecret, null, configuration)
        {
        }

        public OssClient(Uri endpoint, string accessKeyId, string accessKeySecret, string securityToken, ClientConfiguration configuration)
        {
            this.endpoint = endpoint;
            this.accessId = accessKeyId;
            this.accessKey = accessKeySecret;
            this.securityToken = securityToken;
            this.conf = configuration ?? new ClientConfiguration();
        }

        public ObjectListing ListObjects(ListObjectsRequest request)
        {
            string query = "?prefix=" + Uri.EscapeDataString(request.Prefix ?? "") + (request.MaxKeys.HasValue ? "&max-keys=" + request.MaxKeys : "");
            // Only each object's Key is read, while the real ObjectListing also carries fields
            // such as IsTruncated, NextMarker and CommonPrefixes, so this stub cannot page through
            // long listings.
            var xml = XDocument.Parse(Encoding.UTF8.GetString(Send("GET", request.BucketName, null, query, null, null, out _)));
            return new ObjectListing
            {
                ObjectSummaries = xml.Root.Elements("Contents").Select(c => new OssObjectSummary { Key = (string)c.Element("Key") }).ToList()
            };
        }

        public void DeleteObject(string bucketName, string key)
        {
            Send("DELETE", bucketName, key, "", null, null, out _);
        }

        /// <summary>
        /// Returns nothing, where the real PutObject returns a PutObjectResult carrying the ETag.
        /// </summary>
        public void PutObject(string bucketName, string key, Stream content, ObjectMetadata metadata)
        {
            Send("PUT", bucketName, key, "", content, metadata, out _);
        }

        public IAsyncResult BeginPutObject(string bucketName, string key, Stream content, ObjectMetadata metadata, AsyncCallback callback, object state)
        {
            var task = new TaskCompletionSource<object>(state);
            Task.Run(() => PutObject(bucketName, key, content, metadata)).ContinueWith(t =>
            {
                if (t.IsFaulted) task.SetException(t.Exception.InnerException); else task.SetResult(null);
                if (callback != null) callback(task.Task);
            });
            return task.Task;
        }

        /// <summary>
        /// Returns void, unlike the real EndPutObject, which returns a PutObjectResult.
        /// </summary>
        public void EndPutObject(IAsyncResult asyncResult)
        {
            ((Task<object>)asyncResult).GetAwaiter().GetResult();
        }

        public InitiateMultipartUploadResult InitiateMultipartUpload(InitiateMultipartUploadRequest request)
        {
            var xml = XDocument.Parse(Encoding.UTF8.GetString(Send("POST", request.BucketName, request.Key, "?uploads", null, request.ObjectMetadata, out _)));
            return new InitiateMultipartUploadResult { UploadId = (string)xml.Root.Element("UploadId") };
        }

        public UploadPartResult UploadPart(UploadPartRequest request)
        {
            var part = new MemoryStream();
            var buffer = new byte[81920];
            long left = request.PartSize ?? long.MaxValue;
            int read;
            while (left > 0 && (read = request.InputStream.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
            {
                part.Write(buffer, 0, read);
                left -= read;
            }
            part.Position = 0;
            string query = "?partNumber=" + request.PartNumber + "&uploadId=" + Uri.EscapeDataString(request.UploadId);
            Send("PUT", request.BucketName, request.Key, query, part, null, out string eTag);
            return new UploadPartResult { PartNumber = request.PartNumber ?? 0, ETag = eTag };
        }

        /// <summary>
        /// Returns nothing, where the real call returns a CompleteMultipartUploadResult.
        /// </summary>
        public void CompleteMultipartUpload(CompleteMultipartUploadRequest request)
        {
            var body = new XElement("CompleteMultipartUpload", request.PartETags.Select(p =>
                new XElement("Part", new XElement("PartNumber", p.PartNumber), new XElement("ETag", p.ETag))));
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(body.ToString()));
            Send("POST", request.BucketName, request.Key, "?uploadId=" + Uri.EscapeDataString(request.UploadId), stream, null, out _);
        }

        private byte[] Send(string method, string bucketName, string key, string query, Stream content, ObjectMetadata metadata, out string eTag)
        {
            // Builds a path-style URL, /bucket/key under the endpoint, while the real SDK by
            // default addresses the bucket as a subdomain of the endpoint.
            string resource = "/" + bucketName + (key == null ? "" : "/" + string.Join("/", key.Split('/').Select(Uri.EscapeDataString)));
            var request = (HttpWebRequest)WebRequest.Create(new Uri(endpoint, resource + query));
            request.Method = method;
            request.Timeout = conf.ConnectionTimeout;
            request.ReadWriteTimeout = conf.ConnectionTimeout;
            if (!string.IsNullOrEmpty(conf.ProxyHost))
            {
                request.Proxy = new WebProxy(conf.ProxyHost, conf.ProxyPort)
                {
                    Credentials = new NetworkCredential(conf.ProxyUserName, conf.ProxyPassword, conf.ProxyDomain)
                };
            }
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(accessKey ?? "")))
            {
                // Signs only the method and resource path and sends no Date header. The real SDK's
                // signature also covers Content-MD5, Content-Type, Date and x-oss headers, and it
                // puts subresources such as uploadId into the signed resource, so a real OSS
                // server would reject these signatures.
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(method + "\n" + resource)));
                request.Headers["Authorization"] = "OSS " + accessId + ":" + signature;
            }
            if (!string.IsNullOrEmpty(securityToken))
            {
                request.Headers["x-oss-security-token"] = securityToken;
            }
            if (metadata != null)
            {
                request.ContentType = metadata.ContentType;
                if (metadata.CacheControl != null) request.Headers["Cache-Control"] = metadata.CacheControl;
            }
            if (content != null)
            {
                request.AllowWriteStreamBuffering = false;
                request.ContentLength = content.Length - content.Position;
                using (var body = request.GetRequestStream())
                {
                    content.CopyTo(body);
                }
            }
            else if (method != "GET")
            {
                request.ContentLength = 0;
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    eTag = response.Headers["ETag"];
                    return ReadAll(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)ex.Response)
                {
                    var error = XDocument.Parse(Encoding.UTF8.GetString(ReadAll(response))).Root;
                    throw new OssException((string)error.Element("Code"), (string)error.Element("Message"),
                        (string)error.Element("RequestId"), (string)error.Element("HostId"));
                }
            }
        }

        private static byte[] ReadAll(WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
