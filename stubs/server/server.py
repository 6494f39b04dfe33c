#!/usr/bin/env python3
"""Stand-in for the servers at https://*.rentalor.example (POS API, VIP API, action logs, update
files): HTTPS on 127.0.0.1:443 for all their host names, working on a store folder.

Usage: server.py STORE CERTDIR (CERTDIR holds server.crt and server.key, made by ./setup).
The account is the token of the Authorization header ("Bearer <token>"). The store holds
  accounts/<token>/vscode           the verification code the account was sent
  accounts/<token>/pos/, vip/       the account's data on the POS and VIP servers
  accounts/<token>/updflg           the account's update folder under POS/
  accounts/<token>/pos/sales.json   the account's sales (each with sys_uid, sys_sid, sync_at, items)
  accounts/<token>/actionlog.jsonl  the action-log rows it was sent, one a line
  datadb/<sys_uid>.db               the data.db each user uploaded
  <host>/<path>                     any other GET/HEAD, e.g. www.rentalor.example/POS/ver2.xml
"""
import json, mimetypes, os, re, shutil, ssl, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

STORE = os.path.abspath(sys.argv[1])


def account(h):
    """The folder of the account named by the request's token."""
    token = re.fullmatch(r"Bearer (\w[\w.-]*)", h.headers.get("Authorization", ""))
    if not token:
        raise PermissionError("invalid token")
    folder = os.path.join(STORE, "accounts", token.group(1))
    os.makedirs(folder, exist_ok=True)
    return folder


def read(folder, name):
    path = os.path.join(folder, name)
    return open(path, encoding="utf-8").read().strip() if os.path.isfile(path) else ""


def empty(folder):
    """Removes everything in folder; returns how many files there were."""
    count = sum(len(files) for _, _, files in os.walk(folder))
    shutil.rmtree(folder, ignore_errors=True)
    return count


def clear_pos(h, body, query):
    folder = account(h)
    code = read(folder, "vscode")
    if not code or json.loads(body).get("vscode") != code:
        return {"code": 1, "message": "验证码错误"}
    return {"code": 0, "message": f"{empty(os.path.join(folder, 'pos'))} files cleared"}


def clear_vip(h, body, query):
    return {"code": 0, "message": f"{empty(os.path.join(account(h), 'vip'))} files cleared"}


def action_log(h, body, query):
    rows = json.loads(body)
    if not isinstance(rows, list):
        raise ValueError("rows expected")
    device = query.get("device", [""])[0]
    with open(os.path.join(account(h), "actionlog.jsonl"), "a", encoding="utf-8") as f:
        for row in rows:
            f.write(json.dumps(dict(row, device=device), ensure_ascii=False) + "\n")
    return {"code": 200, "message": f"{len(rows)} rows"}


def upload_datadb(h, body, query):
    uid = query["sys_uid"][0]
    if not re.fullmatch(r"\w+", uid):
        raise ValueError("invalid sys_uid")
    boundary = re.search(r'boundary="?([^";]+)', h.headers["Content-Type"]).group(1).encode()
    data = body.split(b"--" + boundary)[1].split(b"\r\n\r\n", 1)[1][:-2]
    os.makedirs(os.path.join(STORE, "datadb"), exist_ok=True)
    with open(os.path.join(STORE, "datadb", uid + ".db"), "wb") as f:
        f.write(data)
    return {"code": 0, "message": f"{len(data)} bytes"}


def sync_sales(h, body, query):
    """The page currentPage of the sales of sys_uid/sys_sid whose sync_at is in the window."""
    p = json.loads(body)
    path = os.path.join(account(h), "pos", "sales.json")
    sales = json.load(open(path, encoding="utf-8")) if os.path.isfile(path) else []
    rows = [s for s in sales if (s["sys_uid"], s["sys_sid"]) == (p["sys_uid"], p["sys_sid"])
            and (p["start_sync_at"] or "") < s["sync_at"] <= p["end_sync_at"]]
    first = (p["currentPage"] - 1) * p["pageSize"]
    return {"code": 0, "data": {"total": len(rows), "list": rows[first:first + p["pageSize"]]}}


def update_flag(h, body, query):
    return {"code": 0, "data": read(account(h), "updflg")}


# (method, path) -> function(handler, body, query) returning the JSON answer; the same on every host.
ROUTES = {
    ("POST", "/POSAPI/clear/data"): clear_pos,
    ("POST", "/VIPAPI/vip/clearData"): clear_vip,
    ("POST", "/jaldelix-logs/logs/action"): action_log,
    ("POST", "/POSAPI/upload/datadb"): upload_datadb,
    ("POST", "/POSAPI/upload/getUpdFlgByUid"): update_flag,
    ("POST", "/POSAPI/sync/down/sales"): sync_sales,
}


class Handler(BaseHTTPRequestHandler):
    def handle_any(self):
        url = urlsplit(self.path)
        route = ROUTES.get((self.command, url.path))
        if route is None:
            return self.static(unquote(url.path))
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        try:
            status, answer = 200, route(self, body, parse_qs(url.query))
        except PermissionError as e:
            status, answer = 401, {"code": 401, "message": str(e)}
        except (ValueError, KeyError, AttributeError, IndexError) as e:
            status, answer = 400, {"code": 400, "message": repr(e)}
        self.send(status, json.dumps(answer, ensure_ascii=False).encode(), "application/json; charset=utf-8")

    do_GET = do_HEAD = do_POST = handle_any

    def static(self, path):
        host = self.headers.get("Host", "").split(":")[0].lower()
        file = os.path.normpath(os.path.join(STORE, host, path.lstrip("/")))
        if self.command in ("GET", "HEAD") and file.startswith(STORE + os.sep) and os.path.isfile(file):
            with open(file, "rb") as f:
                data = f.read()
            start = re.match(r"bytes=(\d+)-$", self.headers.get("Range", ""))  # a resumed download
            self.send(206 if start else 200, data[int(start.group(1)):] if start else data,
                      mimetypes.guess_type(file)[0] or "application/octet-stream")
        else:
            self.send(404, b"not found", "text/plain")

    def send(self, status, data, ctype):
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(data)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", 443), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(sys.argv[2], "server.crt"), os.path.join(sys.argv[2], "server.key"))
    server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()
