#!/usr/bin/env python3
"""Stand-in for the sensor, a device with a web server, so the program's jobs can be tried on this
machine. Serves the sensor's pages on 127.0.0.1 only: every page but Logs.html, which asks for HTTP
Basic instead, redirects to login.html until logged in (session cookie); a login lands on
index.html. What the pages show is kept and computed here."""
import argparse, base64, html, random, secrets, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

PAGES = ["index.html", "Info.html", "Network.html", "Configuration.html", "Recordings.html",
         "Factory.html", "LiveData.html", "Logs.html"]
state = {"name": "Sensor", "started": time.time(), "sessions": set(), "readings": [], "log": []}


def log(text):
    state["log"].append(time.strftime("%H:%M:%S ") + text)


def button(label, action=""):
    return f'<form method="post"><input type="hidden" name="action" value="{action}"><input type="submit" value="{label}"></form>'


def body(page, server):
    if page == "Info.html":
        return f"<p>Device name: {html.escape(state['name'])}</p><p>Uptime: {int(time.time() - state['started'])} s</p>"
    if page == "Network.html":
        return "<p>Address: %s</p><p>Port: %d</p>" % server.server_address
    if page == "Configuration.html":
        return ('<form method="post">Device name <input type="text" name="name" value="%s">'
                '<input type="submit" value="Update &amp; Reset"></form>' % html.escape(state["name"], True))
    if page == "Factory.html":
        return button("Update &amp; Reset", "reset") + button("Restart device", "restart")
    if page == "LiveData.html":
        reading = "%d: %.2f °C" % (len(state["readings"]) + 1, 20 + random.random() * 5)
        state["readings"].append(time.strftime("%H:%M:%S ") + reading)
        return f"<p>Reading {reading}</p>"
    lines = {"Recordings.html": state["readings"], "Logs.html": state["log"]}.get(page)
    return "<ul>%s</ul>" % "".join(f"<li>{html.escape(l)}</li>" for l in lines) if lines is not None else ""


class Sensor(BaseHTTPRequestHandler):
    def page(self):
        page = self.path.split("?")[0].lstrip("/") or "index.html"
        return page if page in PAGES + ["login.html"] else None

    def send(self, status, text, headers=()):
        data = text.encode()
        self.send_response(status)
        for h in [("Content-Type", "text/html; charset=utf-8"), ("Content-Length", str(len(data)))] + list(headers):
            self.send_header(*h)
        self.end_headers()
        self.wfile.write(data)

    def show(self, page, content):
        links = " | ".join(f'<a href="/{p}">{p[:-5]}</a>' for p in PAGES)
        self.send(200, f"<html><head><title>{page}</title></head><body><nav>{links}</nav><h1>{page[:-5]}</h1>{content}</body></html>")

    def logged_in(self):
        cookies = dict(c.strip().split("=", 1) for c in self.headers.get("Cookie", "").split(";") if "=" in c)
        return cookies.get("session") in state["sessions"]

    def login_form(self, page, message=""):
        self.show(page, f'<p>{message}</p><form method="post"><input type="text" name="username"> '
                        '<input type="password" name="password"> <button type="submit">Log in</button></form>')

    def basic_ok(self):
        expected = base64.b64encode(f"{args.user}:{args.password}".encode()).decode()
        return self.headers.get("Authorization", "") == "Basic " + expected

    def do_GET(self):
        page = self.page()
        if page is None:
            return self.send(404, "Not found")
        if page == "Logs.html":
            if not self.basic_ok():
                if "Authorization" in self.headers:
                    log("failed login (basic)")
                return self.send(401, "Unauthorized", [("WWW-Authenticate", 'Basic realm="sensor"')])
        elif page == "login.html":
            return self.login_form(page)
        elif not self.logged_in():
            return self.send(303, "", [("Location", "/login.html")])
        self.show(page, body(page, self.server))

    def do_POST(self):
        page = self.page()
        if page is None or page == "Logs.html":
            return self.send(404, "Not found")
        form = {k: v[0] for k, v in parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()).items()}
        headers = [("Location", "/" + page)]
        if not self.logged_in():
            if form.get("username") != args.user or form.get("password", "") != args.password:
                log("failed login")
                return self.login_form(page, "Wrong user name or password")
            session = secrets.token_hex(16)
            state["sessions"].add(session)
            headers = [("Location", "/index.html"), ("Set-Cookie", f"session={session}; Path=/")]
            log("login")
        elif "name" in form:
            state["name"] = form["name"]
            log("update & reset: device name " + form["name"])
        elif form.get("action") == "reset":
            log("update & reset")
        elif form.get("action") == "restart":
            log("restart device")
        self.send(303, "", headers)


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description=__doc__)
    parser.add_argument("--port", type=int, default=8080)
    parser.add_argument("--user", default="admin")
    parser.add_argument("--password", default="admin")
    args = parser.parse_args()
    ThreadingHTTPServer(("127.0.0.1", args.port), Sensor).serve_forever()
