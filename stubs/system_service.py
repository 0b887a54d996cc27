#!/usr/bin/env python3
"""Stand-in for the system service behind QuavoNo's SystemServices reference (ISystemService),
which can't be had here.

Answers SOAP 1.1 over HTTP (WCF basicHttpBinding) on 127.0.0.1. SendErrorMail sends the mail by
writing it to the outbox folder, one file per mail: the title on the first line, a blank line, then
the message. The other operations of the contract are called by nothing in the app, so they answer
a SOAP fault. QuavoNo finds the service through the endpoint address in its
ServiceReferences.ClientConfig.

  python3 stubs/system_service.py --port 8731 --outbox /tmp/outbox
"""
import argparse, os, uuid
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from xml.etree import ElementTree as ET
from xml.sax.saxutils import escape

SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
TEMPURI = "http://tempuri.org/"
ENVELOPE = '<s:Envelope xmlns:s="%s"><s:Body>%%s</s:Body></s:Envelope>' % SOAP


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, status, body):
        data = (ENVELOPE % body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        request = ET.fromstring(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        call = request.find("{%s}Body" % SOAP)[0]
        if call.tag != "{%s}SendErrorMail" % TEMPURI:
            fault = "<s:Fault><faultcode>s:Client</faultcode><faultstring>%s is not served here</faultstring></s:Fault>"
            return self.reply(500, fault % escape(call.tag))
        title = call.findtext("{%s}title" % TEMPURI) or ""
        message = call.findtext("{%s}message" % TEMPURI) or ""
        with open(os.path.join(self.server.outbox, uuid.uuid4().hex + ".txt"), "w", encoding="utf-8") as mail:
            mail.write(title + "\n\n" + message)
        self.reply(200, '<SendErrorMailResponse xmlns="%s"/>' % TEMPURI)


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8731)
    parser.add_argument("--outbox", default="outbox")
    args = parser.parse_args()
    os.makedirs(args.outbox, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.outbox = args.outbox
    server.serve_forever()
