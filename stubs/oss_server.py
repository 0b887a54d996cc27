#!/usr/bin/env python3
"""Stand-in for the Aliyun OSS server, which can't be had here.

Serves the calls of stubs/Aliyun.OSS from a local folder on 127.0.0.1: bucket listing by prefix,
put, get and delete of objects, and multipart upload (initiate, upload part, complete). Each object
is one file ROOT/bucket/<key percent-encoded>, so a key keeps every '/' as sent (a//b differs from
a/b); unfinished parts lie under ROOT/.uploads. With --access-id and --access-key
every request's HMAC-SHA1 signature is checked (AccessDenied); with --token the
x-oss-security-token header must match (InvalidSecurityToken); with --deny PREFIX writes to keys
under PREFIX are refused (AccessDenied), as a bucket policy would.

  python3 stubs/oss_server.py --port 9100 --root /tmp/oss [--access-id ID --access-key KEY] [--token T] [--deny PREFIX]
"""
import argparse, base64, hashlib, hmac, os, shutil, uuid
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs, quote, unquote
from xml.etree import ElementTree as ET
from xml.sax.saxutils import escape


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, status, body=b"", etag=None):
        self.send_response(status)
        if etag:
            self.send_header("ETag", etag)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def error(self, status, code, message):
        body = "<Error><Code>%s</Code><Message>%s</Message><RequestId>%s</RequestId><HostId>127.0.0.1</HostId></Error>" % (
            code, escape(message), uuid.uuid4().hex)
        self.reply(status, body.encode())

    def handle_any(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query, keep_blank_values=True)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        args = self.server.args
        if args.access_id:
            expected = base64.b64encode(hmac.new(args.access_key.encode(), (self.command + "\n" + url.path).encode(), hashlib.sha1).digest()).decode()
            if self.headers.get("Authorization") != "OSS %s:%s" % (args.access_id, expected):
                return self.error(403, "AccessDenied", "The request signature does not match.")
        if args.token and self.headers.get("x-oss-security-token") != args.token:
            return self.error(403, "InvalidSecurityToken", "The security token is not valid.")
        parts = unquote(url.path).lstrip("/").split("/", 1)
        bucket, key = parts[0], (parts[1] if len(parts) > 1 else "")
        if args.deny and self.command in ("PUT", "POST") and key.startswith(args.deny):
            return self.error(403, "AccessDenied", "The bucket policy denies writes to this key.")
        if not bucket or bucket.startswith("."):
            return self.error(400, "InvalidArgument", "Bad bucket name.")
        bucket_dir = os.path.join(args.root, bucket)
        path = os.path.join(bucket_dir, quote(key, safe=""))
        uploads = os.path.join(args.root, ".uploads")

        if self.command == "GET" and not key:
            prefix = query.get("prefix", [""])[0]
            max_keys = int(query.get("max-keys", ["1000"])[0])
            names = sorted(os.listdir(bucket_dir)) if os.path.isdir(bucket_dir) else []
            keys = [unquote(n) for n in names if unquote(n).startswith(prefix)]
            contents = "".join("<Contents><Key>%s</Key><Size>%d</Size><ETag>%s</ETag></Contents>" % (
                escape(k), os.path.getsize(os.path.join(bucket_dir, quote(k, safe=""))), md5_file(os.path.join(bucket_dir, quote(k, safe=""))))
                for k in sorted(keys)[:max_keys])
            return self.reply(200, ("<ListBucketResult><Name>%s</Name>%s</ListBucketResult>" % (escape(bucket), contents)).encode())
        if self.command == "GET":
            if not os.path.isfile(path):
                return self.error(404, "NoSuchKey", "The specified key does not exist.")
            with open(path, "rb") as f:
                return self.reply(200, f.read())
        if self.command == "DELETE":
            if os.path.isfile(path):
                os.remove(path)
            return self.reply(204)
        if self.command == "PUT" and "uploadId" in query:
            upload_dir = os.path.join(uploads, os.path.basename(query["uploadId"][0]))
            if not os.path.isdir(upload_dir):
                return self.error(404, "NoSuchUpload", "The specified upload does not exist.")
            with open(os.path.join(upload_dir, str(int(query["partNumber"][0]))), "wb") as f:
                f.write(body)
            return self.reply(200, etag=hashlib.md5(body).hexdigest().upper())
        if self.command == "PUT":
            write(path, body)
            return self.reply(200, etag=hashlib.md5(body).hexdigest().upper())
        if self.command == "POST" and "uploads" in query:
            upload_id = uuid.uuid4().hex
            os.makedirs(os.path.join(uploads, upload_id))
            return self.reply(200, ("<InitiateMultipartUploadResult><UploadId>%s</UploadId></InitiateMultipartUploadResult>" % upload_id).encode())
        if self.command == "POST" and "uploadId" in query:
            upload_dir = os.path.join(uploads, os.path.basename(query["uploadId"][0]))
            if not os.path.isdir(upload_dir):
                return self.error(404, "NoSuchUpload", "The specified upload does not exist.")
            data = b""
            last = 0
            for part in ET.fromstring(body).findall("Part"):
                number = int(part.findtext("PartNumber"))
                part_path = os.path.join(upload_dir, str(number))
                if number <= last or not os.path.isfile(part_path):
                    return self.error(400, "InvalidPart", "Part %d is missing or out of order." % number)
                with open(part_path, "rb") as f:
                    chunk = f.read()
                if hashlib.md5(chunk).hexdigest().upper() != part.findtext("ETag"):
                    return self.error(400, "InvalidPart", "Part %d has another ETag." % number)
                data += chunk
                last = number
            write(path, data)
            shutil.rmtree(upload_dir)
            return self.reply(200, b"<CompleteMultipartUploadResult/>")
        return self.error(405, "MethodNotAllowed", "Not supported.")

    do_GET = do_PUT = do_POST = do_DELETE = handle_any


def md5_file(path):
    with open(path, "rb") as f:
        return hashlib.md5(f.read()).hexdigest().upper()


def write(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data)


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=9100)
    parser.add_argument("--root", default="oss-data")
    parser.add_argument("--access-id")
    parser.add_argument("--access-key", default="")
    parser.add_argument("--token")
    parser.add_argument("--deny")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.args = args
    os.makedirs(server.args.root, exist_ok=True)
    server.serve_forever()
