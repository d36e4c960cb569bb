# Stand-in for the exam server, which can't be had: serves the sample students, papers and
# media under stubs/exam/ and stores uploaded answers and recordings in stubs/exam/uploads/.
# Usage: python3 stubs/exam_server.py [port]   (default 8090, binds 127.0.0.1)
import json, mimetypes, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

DIR = os.path.join(os.path.dirname(os.path.abspath(__file__)), "exam")


def load(name):
    with open(os.path.join(DIR, name), encoding="utf-8") as f:
        return json.load(f)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def send(self, code, body, ctype):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def reply(self, ok, msg="", data=None):
        body = json.dumps({"Success": ok, "Message": msg, "Data": data}, ensure_ascii=False).encode()
        self.send(200, body, "application/json; charset=utf-8")

    def student(self, q):
        return next((s for s in load("students.json") if str(s["Id"]) == q.get("userId", [""])[0]), None)

    def do_GET(self):
        u = urlparse(self.path)
        q = parse_qs(u.query)
        if u.path.startswith("/media/"):
            f = os.path.join(DIR, "media", os.path.basename(u.path))
            if not os.path.isfile(f):
                return self.send(404, b"not found", "text/plain")
            with open(f, "rb") as fh:
                return self.send(200, fh.read(), mimetypes.guess_type(f)[0] or "application/octet-stream")
        if u.path == "/api/papers":
            return self.reply(True, "", load("papers.json"))
        if u.path == "/api/paper":
            s = self.student(q)
            p = s and next((p for p in load("papers.json") if p["Id"] == s["PaperId"]), None)
            return self.reply(True, "", p) if p else self.reply(False, "没有找到试卷")
        self.send(404, b"not found", "text/plain")

    def do_POST(self):
        u = urlparse(self.path)
        q = parse_qs(u.query)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if u.path == "/api/login":
            d = json.loads(body or b"{}")
            s = next((s for s in load("students.json")
                      if s["StudentNo"] == d.get("StudentNo") and s["Password"] == d.get("Password")), None)
            if not s:
                return self.reply(False, "学号或密码错误")
            return self.reply(True, "", {k: s[k] for k in ("Id", "GradeInfoName", "ClassNo", "StudentNo", "Name")})
        if u.path in ("/api/answers", "/api/voice"):
            os.makedirs(os.path.join(DIR, "uploads"), exist_ok=True)
            if u.path == "/api/answers":
                name = "%s_%s_answers.json" % (q["userId"][0], q["paperId"][0])
            else:
                name = os.path.basename(q["name"][0])
            with open(os.path.join(DIR, "uploads", name), "wb") as f:
                f.write(body)
            return self.reply(True, "上传成功")
        self.send(404, b"not found", "text/plain")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8090
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
