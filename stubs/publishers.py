"""Stand-in for the publishers' download servers (download.sysinternals.com, download.ericzimmermanstools.com).
An HTTP proxy on 127.0.0.1 that accepts CONNECT host:443, answers TLS with a certificate for that host issued
by a CA made for this run, and serves GET requests from FOLDER/HOST/PATH (404 where there is no such file).
Usage: publishers.py FOLDER WORK; it writes WORK/ca.pem, then WORK/port once it listens."""
import http.server, mimetypes, os, shutil, ssl, subprocess, sys, threading, urllib.parse

folder, work = sys.argv[1], sys.argv[2]
contexts, lock = {}, threading.Lock()

def openssl(*args):
    subprocess.run(["openssl", *args], cwd=work, check=True, capture_output=True)

def context(host):
    with lock:
        if host not in contexts:
            openssl("req", "-x509", "-new", "-key", "host.key", "-subj", "/CN=" + host, "-addext", "subjectAltName=DNS:" + host,
                    "-addext", "basicConstraints=CA:FALSE", "-CA", "ca.pem", "-CAkey", "ca.key", "-days", "2", "-out", host + ".pem")
            contexts[host] = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
            contexts[host].load_cert_chain(os.path.join(work, host + ".pem"), os.path.join(work, "host.key"))
        return contexts[host]

class Proxy(http.server.BaseHTTPRequestHandler):
    protocol_version, host = "HTTP/1.1", ""

    def do_CONNECT(self):
        host, _, port = self.path.rpartition(":")
        if port != "443":
            return self.send_error(403)
        self.send_response(200, "Connection established")
        self.end_headers()
        self.connection = context(host).wrap_socket(self.connection, server_side=True)
        self.rfile, self.wfile = self.connection.makefile("rb"), self.connection.makefile("wb")
        self.host, self.close_connection = host, False

    def do_GET(self):
        path = os.path.join(folder, self.host, urllib.parse.unquote(urllib.parse.urlsplit(self.path).path).lstrip("/"))
        if not os.path.isfile(path):
            return self.send_error(404)
        self.send_response(200)
        self.send_header("Content-Type", mimetypes.guess_type(path)[0] or "application/octet-stream")
        self.send_header("Content-Length", str(os.path.getsize(path)))
        self.end_headers()
        with open(path, "rb") as f:
            shutil.copyfileobj(f, self.wfile)

    def log_message(self, *args):
        pass

openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-subj", "/CN=Dorrovia stand-in publishers CA", "-days", "2", "-keyout", "ca.key", "-out", "ca.pem")
openssl("genrsa", "-out", "host.key", "2048")
server = http.server.ThreadingHTTPServer(("127.0.0.1", 0), Proxy)
with open(os.path.join(work, "port.new"), "w") as f:
    f.write(str(server.server_address[1]))
os.rename(os.path.join(work, "port.new"), os.path.join(work, "port"))
server.serve_forever()
