#!/usr/bin/env python3
"""替身服务器：代替程序用到的远程服务器，只监听 127.0.0.1。

  GET  /catalog/<文件>               第三方软件目录（stubs/catalog/，{base} 换成本服务器地址）
  GET  /packages/<软件Id>.zip        软件包：目录中该软件的 ExecutablePath 处放一个小程序（--tiny 指定）
  GET  /packages/broken.zip          不是有效压缩包的数据
  GET  /update/update.json          程序更新信息（版本比程序新），DownloadUrl 指向 /update/<文件名>
  GET  /update/<文件名>              新的主程序（--update-file 指定的文件）
  POST /ai/chat/completions         对话：回复由请求中的整段对话生成（需要 Bearer 密钥）
  POST /ai/images/generations       图片：返回 n 个 /ai/images/<尺寸>/<序号>/<提示>.png 地址
  GET  /ai/images/...               按尺寸和提示画出的 PNG
  UDP  127.0.0.1:123                SNTP：回答本机的时间
用法：server.py --port 8765 --tiny TinyTool.exe --update-file X.exe --update-version 9.9.9
"""
import argparse, glob, hashlib, io, json, os, socket, struct, threading, time, urllib.parse, zipfile, zlib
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
        if path.startswith("/ai/images/"):
            size, index, prompt = path[len("/ai/images/"):].split("/", 2)
            width, height = (int(v) for v in size.split("x"))
            return self.send(draw_png(width, height, urllib.parse.unquote(prompt[:-4]) + index), "image/png")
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


    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        if not self.headers.get("Authorization", "").startswith("Bearer "):
            return self.send(json.dumps({"error": {"message": "缺少 API 密钥"}}), "application/json", 401)
        if self.path == "/ai/chat/completions":
            questions = [m["content"] for m in body.get("messages", []) if m.get("role") == "user"]
            earlier = "；之前问过：" + " / ".join(questions[:-1]) if len(questions) > 1 else ""
            reply = f"（{body.get('model')}）第 {len(questions)} 个问题是：{questions[-1] if questions else ''}{earlier}"
            return self.send(json.dumps({"choices": [{"message": {"role": "assistant", "content": reply}}]}, ensure_ascii=False),
                             "application/json; charset=utf-8")
        if self.path == "/ai/images/generations":
            prompt = urllib.parse.quote(body.get("prompt", ""), safe="")
            urls = [f"{self.base()}/ai/images/{body.get('size', '256x256')}/{i}/{prompt}.png" for i in range(int(body.get("n", 1)))]
            return self.send(json.dumps({"data": [{"url": u} for u in urls]}), "application/json")
        self.send("not found", "text/plain", 404)


def draw_png(width, height, text):
    """按文字的散列值画出横条纹的 PNG"""
    digest = hashlib.sha256(text.encode("utf-8")).digest()
    colors = [digest[i:i + 3] for i in range(0, 24, 3)]
    rows = b"".join(b"\0" + colors[(y * 8) // height] * width for y in range(height))
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b""))


def serve_sntp():
    """SNTP：把客户端的发送时间放进 originate，接收和发送时间为本机的时间"""
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind(("127.0.0.1", 123))
    while True:
        request, client = sock.recvfrom(512)
        now = time.time() + 2208988800
        stamp = struct.pack(">II", int(now), int((now % 1) * 2 ** 32))
        version = (request[0] >> 3) & 7 if request else 4
        reply = bytes([(version << 3) | 4, 1, 0, 0xEC]) + bytes(8) + b"LOCL" + stamp + request[40:48].ljust(8, b"\0") + stamp + stamp
        sock.sendto(reply, client)


def main():
    global args
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8765)
    p.add_argument("--tiny", required=True)
    p.add_argument("--update-file", required=True)
    p.add_argument("--update-version", default="9.9.9")
    args = p.parse_args()
    threading.Thread(target=serve_sntp, daemon=True).start()
    httpd = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print(f"stub server on 127.0.0.1:{args.port}", flush=True)
    httpd.serve_forever()


if __name__ == "__main__":
    main()
