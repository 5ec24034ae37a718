#!/usr/bin/env python3
"""替身服务器：代替程序用到的远程服务器，只监听 127.0.0.1。

  GET  /catalog/<文件>               第三方软件目录（stubs/catalog/，{base} 换成本服务器地址）
  GET  /packages/<软件Id>.zip        软件包：目录中该软件的 ExecutablePath 处放一个小程序（--tiny 指定）
  GET  /packages/broken.zip          不是有效压缩包的数据
  GET  /update/update.json          程序更新信息（版本比程序新），DownloadUrl 指向 /update/<文件名>
  GET  /update/<文件名>              新的主程序（--update-file 指定的文件）
用法：server.py --port 8765 --tiny TinyTool.exe --update-file X.exe --update-version 9.9.9
"""
import argparse, glob, io, json, os, zipfile
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler

args = None
CATALOG = os.path.join(os.path.dirname(os.path.abspath(__file__)), "catalog")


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

    def catalog_file(self, name):
        with open(os.path.join(CATALOG, name), encoding="utf-8") as f:
            return f.read().replace("{base}", self.base())

    def package(self, software_id):
        """软件包：软件列表中该软件的 ExecutablePath 处放小程序"""
        for path in glob.glob(os.path.join(CATALOG, "*.json")):
            for software in json.loads(self.catalog_file(os.path.basename(path))):
                if software["Id"] == software_id:
                    data = io.BytesIO()
                    with zipfile.ZipFile(data, "w") as z:
                        z.write(args.tiny, software["ExecutablePath"].replace("\\", "/"))
                    return data.getvalue()
        return None

    def do_GET(self):
        path = self.path.split("?")[0]
        if path.startswith("/catalog/") and os.path.isfile(os.path.join(CATALOG, os.path.basename(path))):
            return self.send(self.catalog_file(os.path.basename(path)), "application/json; charset=utf-8")
        if path == "/packages/broken.zip":
            return self.send(b"PK\x03\x04 not really a zip archive")
        if path.startswith("/packages/") and path.endswith(".zip"):
            data = self.package(os.path.basename(path)[:-4])
            if data:
                return self.send(data, "application/zip")
        if path == "/update/update.json":
            name = os.path.basename(args.update_file)
            return self.send(json.dumps({
                "LatestVersion": args.update_version,
                "DownloadUrl": f"{self.base()}/update/{name}",
                "ReleaseNotes": "替身服务器提供的测试版本",
                "FileSize": os.path.getsize(args.update_file),
                "ReleaseDate": "/Date(1764547200000)/",
            }, ensure_ascii=False).replace("/Date(", "\\/Date(").replace(")/", ")\\/"), "application/json; charset=utf-8")
        if path == "/update/" + os.path.basename(args.update_file):
            with open(args.update_file, "rb") as f:
                return self.send(f.read())
        self.send("not found", "text/plain", 404)


def main():
    global args
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8765)
    p.add_argument("--tiny", required=True)
    p.add_argument("--update-file", required=True)
    p.add_argument("--update-version", default="9.9.9")
    args = p.parse_args()
    httpd = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print(f"stub server on 127.0.0.1:{args.port}", flush=True)
    httpd.serve_forever()


if __name__ == "__main__":
    main()
