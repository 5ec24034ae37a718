#!/usr/bin/env python3
"""替身服务器：代替程序用到的远程服务器，只监听 127.0.0.1。

  GET  /update/update.json          程序更新信息（版本比程序新），DownloadUrl 指向 /update/<文件名>
  GET  /update/<文件名>              新的主程序（--update-file 指定的文件）
用法：server.py --port 8765 --update-file X.exe --update-version 9.9.9
"""
import argparse, json, os, sys, threading
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler

args = None


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *a):
        pass

    def base(self):
        return f"http://127.0.0.1:{args.port}"

    def send(self, body, ctype="application/octet-stream", code=200):
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path = self.path.split("?")[0]
        if path == "/update/update.json":
            name = os.path.basename(args.update_file)
            return self.send(json.dumps({
                "LatestVersion": args.update_version,
                "DownloadUrl": f"{self.base()}/update/{name}",
                "ReleaseNotes": "替身服务器提供的测试版本",
                "FileSize": os.path.getsize(args.update_file),
                "ReleaseDate": "2026-12-01",
            }, ensure_ascii=False), "application/json; charset=utf-8")
        if path == "/update/" + os.path.basename(args.update_file):
            with open(args.update_file, "rb") as f:
                return self.send(f.read())
        self.send("not found", "text/plain", 404)


def main():
    global args
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8765)
    p.add_argument("--update-file", required=True)
    p.add_argument("--update-version", default="9.9.9")
    args = p.parse_args()
    httpd = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print(f"stub server on 127.0.0.1:{args.port}", flush=True)
    httpd.serve_forever()


if __name__ == "__main__":
    main()
