#!/usr/bin/env python3
"""Stand-in for an Exchange web service endpoint: HTTPS on 127.0.0.1.

It checks the basic credentials against the users of its data file and answers the calendar
client's GetCalendarItems request with the data file's items that overlap the requested range.
The data file is JSON:
  {"users": {"name": "password"},
   "items": [{"subject": "", "location": "", "start": "2026-12-18T09:00:00Z", "end": "...",
              "isAllDay": false, "requiredAttendees": ["..."]}]}
A self-signed certificate for 127.0.0.1 is made with openssl into the state folder when missing;
its path is printed so that a client can trust it.
Usage: server.py DATA_FILE [--port N] [--state FOLDER]
"""
import argparse, base64, datetime, json, os, ssl, subprocess, sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
MESSAGES = "http://schemas.microsoft.com/exchange/services/2006/messages"
TYPES = "http://schemas.microsoft.com/exchange/services/2006/types"


def parse_time(text):
    value = datetime.datetime.fromisoformat(text.replace("Z", "+00:00"))
    return value if value.tzinfo else value.astimezone()


def xml_time(value):
    return value.astimezone(datetime.timezone.utc).strftime("%Y-%m-%dT%H:%M:%SZ")


def find_text(root, name):
    for element in root.iter():
        if element.tag.split("}")[-1] == name:
            return element.text
    return None


def items_between(items, start, end):
    return [i for i in items if parse_time(i["start"]) < end and parse_time(i["end"]) > start]


def response_body(items):
    rows = []
    for item in items:
        attendees = "".join("<t:Attendee>%s</t:Attendee>" % escape(a) for a in item.get("requiredAttendees", []))
        rows.append(
            "<CalendarItemType><t:Subject>%s</t:Subject><t:Location>%s</t:Location><t:Start>%s</t:Start>"
            "<t:End>%s</t:End><t:IsAllDayEvent>%s</t:IsAllDayEvent><t:RequiredAttendees>%s</t:RequiredAttendees>"
            "</CalendarItemType>" % (
                escape(item.get("subject", "")), escape(item.get("location", "")),
                xml_time(parse_time(item["start"])), xml_time(parse_time(item["end"])),
                "true" if item.get("isAllDay") else "false", attendees))
    return ('<s:Envelope xmlns:s="%s"><s:Body><GetCalendarItemsResponse xmlns="%s" xmlns:t="%s">'
            "<GetCalendarItemsResult>%s</GetCalendarItemsResult></GetCalendarItemsResponse></s:Body></s:Envelope>"
            % (SOAP, MESSAGES, TYPES, "".join(rows)))


class Handler(BaseHTTPRequestHandler):
    data = None

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if not self.authorized():
            self.send_response(401)
            self.send_header("WWW-Authenticate", 'Basic realm="exchange"')
            self.send_header("Content-Length", "0")
            self.end_headers()
            return
        request = ET.fromstring(body)
        start, end = parse_time(find_text(request, "StartDate")), parse_time(find_text(request, "EndDate"))
        answer = response_body(items_between(self.data["items"], start, end)).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)

    def authorized(self):
        header = self.headers.get("Authorization", "")
        if not header.startswith("Basic "):
            return False
        user, _, password = base64.b64decode(header[6:]).decode().partition(":")
        return self.data["users"].get(user) == password

    def log_message(self, format, *args):
        sys.stderr.write("exchange stand-in: " + format % args + "\n")


def certificate(state):
    os.makedirs(state, exist_ok=True)
    cert, key = os.path.join(state, "cert.pem"), os.path.join(state, "key.pem")
    if not os.path.exists(cert):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "365",
                        "-subj", "/CN=127.0.0.1", "-keyout", key, "-out", cert], check=True, capture_output=True)
    return cert, key


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("data")
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--state", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), ".state"))
    args = parser.parse_args()
    with open(args.data) as f:
        Handler.data = json.load(f)
    cert, key = certificate(args.state)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("https://127.0.0.1:%d/EWS/Exchange.asmx %s" % (server.server_port, cert), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
