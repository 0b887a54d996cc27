using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Drabenex.Tests
{
    /// <summary>
    /// 以 mono 启动 ZAliyunTool.exe，把本地文件夹上传到 OSS 替身服务器
    /// </summary>
    [Collection("Processes")]
    public class ZAliyunToolTests
    {
        private readonly string work = StubServer.NewTempDir();

        private string Local(string relative, string content)
        {
            var path = Path.Combine(work, "local", relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        private string Remote(string key)
        {
            var path = Path.Combine(work, "oss", "bk", Uri.EscapeDataString(key));
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// 运行上传工具，返回它写下的状态码
        /// </summary>
        private string Run(int port, string key = "k1", string token = "")
        {
            var app = Path.Combine(work, "app");
            Directory.CreateDirectory(app);
            foreach (var file in new[] { "ZAliyunTool.exe", "Aliyun.OSS.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(app, file));
            Directory.CreateDirectory(Path.Combine(work, "skin"));
            File.Copy(Path.Combine(StubServer.RepoRoot, "004_ZAliyunTool", "skin", "default.ini"), Path.Combine(work, "skin", "default.ini"));
            var info = new ProcessStartInfo("mono", "ZAliyunTool.exe \"" + Path.Combine(work, "local") + "|pre/c1|bk|id1|" + key + "|127.0.0.1:" + port + "||||||" + token + "\"")
            {
                WorkingDirectory = app,
                UseShellExecute = false
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                Assert.True(process.WaitForExit(90000), "ZAliyunTool did not finish");
            }
            return File.ReadAllText(Path.Combine(app, "ZAliyunToolInfo.txt"));
        }

        [Fact]
        public void UploadsTopLevelAndSubfolderFilesInPartsWhenLarge()
        {
            Local("a.txt", "hello");
            Local("PageGuids.txt", "bookkeeping");
            Local(Path.Combine("img", "b.css"), "body{}");
            var big = new string('x', 1100 * 1024) + "end";
            Local(Path.Combine("img", "big.js"), big);
            using (var oss = new StubServer("oss_server.py", "--root \"" + Path.Combine(work, "oss") + "\" --access-id id1 --access-key k1"))
            {
                Assert.Equal("1", Run(oss.Port));
            }
            Assert.Equal("hello", Remote("pre/c1/a.txt"));
            Assert.Equal("body{}", Remote("pre/c1/img/b.css"));
            Assert.Equal(big, Remote("pre/c1/img/big.js"));
            Assert.Null(Remote("pre/c1/PageGuids.txt"));
            Assert.Equal("<ArrayOfUploadedUploadPartFile />", Regex.Replace(File.ReadAllText(Path.Combine(work, "app", "UploadedUploadPartFiles.txt")), "<\\?xml.*?\\?>|\\s+xmlns:\\w+=\"[^\"]*\"|\\r?\\n", ""));
        }

        [Fact]
        public void SkipsExistingKeysUnlessListedForReupload()
        {
            Local("keep.txt", "new keep");
            Local("redo.txt", "new redo");
            Local("NeedReUploadFiles.txt", "redo.txt|");
            Directory.CreateDirectory(Path.Combine(work, "oss", "bk"));
            File.WriteAllText(Path.Combine(work, "oss", "bk", Uri.EscapeDataString("pre/c1/keep.txt")), "old keep");
            File.WriteAllText(Path.Combine(work, "oss", "bk", Uri.EscapeDataString("pre/c1/redo.txt")), "old redo");
            using (var oss = new StubServer("oss_server.py", "--root \"" + Path.Combine(work, "oss") + "\""))
            {
                Assert.Equal("1", Run(oss.Port));
            }
            Assert.Equal("old keep", Remote("pre/c1/keep.txt"));
            Assert.Equal("new redo", Remote("pre/c1/redo.txt"));
        }

        [Fact]
        public void ResumesAMultipartUploadFromItsRecord()
        {
            var big = new string('r', 700 * 1024) + new string('s', 400 * 1024);
            Local("big.js", big);
            using (var oss = new StubServer("oss_server.py", "--root \"" + Path.Combine(work, "oss") + "\""))
            {
                var web = new WebClient();
                var uploadId = Regex.Match(web.UploadString("http://127.0.0.1:" + oss.Port + "/bk/pre/c1/big.js?uploads", ""), "<UploadId>(.*)</UploadId>").Groups[1].Value;
                web.UploadData("http://127.0.0.1:" + oss.Port + "/bk/pre/c1/big.js?partNumber=1&uploadId=" + uploadId, "PUT", System.Text.Encoding.ASCII.GetBytes(big.Substring(0, 314 * 1024)));
                var eTag = web.ResponseHeaders["ETag"];
                Directory.CreateDirectory(Path.Combine(work, "app"));
                File.WriteAllText(Path.Combine(work, "app", "UploadedUploadPartFiles.txt"),
                    "<ArrayOfUploadedUploadPartFile><UploadedUploadPartFile><ServerFileName>pre/c1/big.js</ServerFileName><UploadId>" + uploadId +
                    "</UploadId><PartNumber>1</PartNumber><PartETags><PartETagInfo><PartNumber>1</PartNumber><ETag>" + eTag +
                    "</ETag></PartETagInfo></PartETags></UploadedUploadPartFile></ArrayOfUploadedUploadPartFile>");
                Assert.Equal("1", Run(oss.Port));
                Assert.False(Directory.Exists(Path.Combine(work, "oss", ".uploads", uploadId)));
            }
            Assert.Equal(big, Remote("pre/c1/big.js"));
        }

        [Theory]
        [InlineData("wrong", "", "6")]
        [InlineData("k1", "stale", "5")]
        public void RefusedCredentialsEndWithTheirStatus(string key, string token, string status)
        {
            Local("a.txt", "hello");
            using (var oss = new StubServer("oss_server.py", "--root \"" + Path.Combine(work, "oss") + "\" --access-id id1 --access-key k1 --token good"))
            {
                Assert.Equal(status, Run(oss.Port, key, token));
            }
            Assert.Null(Remote("pre/c1/a.txt"));
        }

        [Fact]
        public void GivesUpWithStatus4WhenTheServerStaysAway()
        {
            Local("a.txt", "hello");
            int port;
            using (var oss = new StubServer("oss_server.py", "--root \"" + Path.Combine(work, "oss") + "\"")) port = oss.Port;
            Assert.Equal("4", Run(port));
        }
    }
}
