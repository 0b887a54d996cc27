#!/usr/bin/env python3
"""Stand-in for the course web service (the api, pic and www sites) that the material library (001),
course page library (002), course test-lets (003) and course library (005) read; the real one can't
be had here.

The parts build the site names from app.ini ([RemoteServe] PublicSite) and send every request through
AppUtil.CreateWebClient, which uses the proxy set in temp.ini ([Proxy] ProxyHost, ProxyPort). Point that
proxy at this server (ProxyHost=127.0.0.1, ProxyPort=PORT): it answers the requests itself, so the site
names need not resolve. Lists come from the data folder: material.json, template.json and review.json
hold arrays of items, types.json the type list; any other path is served as a file from that folder.

  python3 stubs/web_service.py --port 9200 --data /tmp/webdata
"""
import argparse, json, math, os
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs

LISTS = ("material", "template", "review")


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def send(self, code, data, kind="application/json; charset=utf-8"):
        self.send_response(code)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def answer(self, result):
        self.send(200, json.dumps({"status": "200", "data": {"result": result}}, ensure_ascii=False).encode("utf-8"))

    def do_GET(self):
        url = urlsplit(self.path)
        args = {k: v[0] for k, v in parse_qs(url.query).items()}
        parts = url.path.strip("/").split("/")
        if len(parts) == 2 and parts[0] in LISTS:
            items = load(parts[0])
            if parts[1] == "queryPage":
                return self.answer(page(items, args))
            if parts[1] in ("addUsedNum", "addReadNum"):
                field = "usedNum" if parts[1] == "addUsedNum" else "readNum"
                ids = args.get("ids", "").split(",")
                for item in items:
                    if str(item["id"]) in ids:
                        item[field] = str(int(item.get(field) or 0) + 1)
                save(parts[0], items)
                return self.answer(None)
        if url.path == "/typeAndOrg/infoList":
            return self.answer(load("types"))
        path = os.path.realpath(os.path.join(DATA, url.path.lstrip("/")))
        if path.startswith(DATA + os.sep) and os.path.isfile(path):
            with open(path, "rb") as f:
                return self.send(200, f.read(), "application/octet-stream")
        self.send(404, b"{}")


def page(items, args):
    """Filters by type, words, tag and package, sorts by the asked field, highest first, and cuts
    the page asked for; pages count from 0."""
    kind = args.get("typeCode") or args.get("questionType")
    words, tip, pac = args.get("q"), args.get("tip"), args.get("pacId")
    found = [i for i in items
             if (not kind or str(i.get("typeCode")) == kind)
             and (not words or words in i.get("name", "") + " " + i.get("searchWords", ""))
             and (not tip or tip in i.get("tip", ""))
             and (not pac or str(i.get("pacId")) == pac)
             and not (args.get("notgif") == "true" and i.get("url", "").lower().endswith(".gif"))]
    sort = args.get("sort")
    if sort:
        found.sort(key=lambda i: (int(i.get(sort) or 0) if sort != "postDate" else i.get(sort, "")), reverse=True)
    number, size = int(args.get("pageNumber") or 0), max(int(args.get("pageSize") or 1), 1)
    return {"totalElements": len(found), "number": number, "totalPages": math.ceil(len(found) / size),
            "content": found[number * size:(number + 1) * size]}


def load(name):
    path = os.path.join(DATA, name + ".json")
    if not os.path.exists(path):
        return []
    with open(path, encoding="utf-8") as f:
        return json.load(f)


def save(name, items):
    with open(os.path.join(DATA, name + ".json"), "w", encoding="utf-8") as f:
        json.dump(items, f, ensure_ascii=False)


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=9200)
    parser.add_argument("--data", required=True)
    options = parser.parse_args()
    DATA = os.path.realpath(options.data)
    ThreadingHTTPServer(("127.0.0.1", options.port), Handler).serve_forever()
