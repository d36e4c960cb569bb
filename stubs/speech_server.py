# Stand-in for Baidu's and Microsoft's online speech recognition services, which can't be used
# here: both APIs on one port, recognition done locally by Debian's pocketsphinx_continuous.
# Usage: python3 stubs/speech_server.py [port]   (default 8091, binds 127.0.0.1)
import base64, json, subprocess, sys, tempfile, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse

tokens = set()


def recognise(wav):
    with tempfile.NamedTemporaryFile(suffix=".wav") as f:
        f.write(wav)
        f.flush()
        out = subprocess.run(["pocketsphinx_continuous", "-infile", f.name, "-logfn", "/dev/null"],
                             capture_output=True, text=True).stdout
    return " ".join(out.split())


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def body(self):
        if "chunked" not in self.headers.get("Transfer-Encoding", "").lower():
            return self.rfile.read(int(self.headers.get("Content-Length") or 0))
        data = b""
        while True:
            size = int(self.rfile.readline().split(b";")[0].strip(), 16)
            if size == 0:
                while self.rfile.readline().strip():  # trailer lines up to the empty line
                    pass
                return data
            data += self.rfile.read(size)
            self.rfile.readline()

    def send(self, code, body=b"", ctype="application/json; charset=utf-8"):
        if not isinstance(body, bytes):
            body = json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        path = urlparse(self.path).path
        data = self.body()
        key = self.headers.get("Ocp-Apim-Subscription-Key")
        if path == "/oauth/2.0/token":
            t = uuid.uuid4().hex
            tokens.add(t)
            return self.send(200, {"access_token": t, "session_key": "", "scope": "audio_voice_assistant_get",
                                   "refresh_token": "", "session_secret": "", "expires_in": 2592000})
        if path == "/server_api":
            d = json.loads(data)
            r = {"corpus_no": str(uuid.uuid4().int)[:19], "sn": uuid.uuid4().hex}
            if d.get("token") not in tokens:
                return self.send(200, dict(r, err_no="3302", err_msg="authentication failed."))
            text = recognise(base64.b64decode(d.get("speech", "")))
            if not text:
                return self.send(200, dict(r, err_no="3301", err_msg="speech quality error."))
            return self.send(200, dict(r, err_no="0", err_msg="success.", result=[text]))
        if path == "/sts/v1.0/issueToken":
            return self.send(200, uuid.uuid4().hex.encode(), "text/plain") if key else self.send(401)
        if path == "/speech/recognition/conversation/cognitiveservices/v1":
            if not key:
                return self.send(401)
            text = recognise(data)
            if not text:
                return self.send(200, {"RecognitionStatus": "NoMatch"})
            return self.send(200, {"RecognitionStatus": "Success", "NBest": [{"Lexical": text.lower()}]})
        self.send(404)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8091
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
