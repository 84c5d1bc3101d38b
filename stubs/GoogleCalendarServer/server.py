#!/usr/bin/env python3
"""Stand-in for the Google Calendar API (v3): HTTP on 127.0.0.1.

It serves the calendar colour palette, the calendar list and each calendar's events from its
data file, the events filtered as the API filters them: those that end after timeMin and start
before timeMax. A request must carry the data file's access token as its bearer token.
The data file is JSON:
  {"token": "access token",
   "colors": {"1": {"background": "#ac725e", "foreground": "#1d1d1d"}},
   "calendars": [{"id": "work", "summary": "", "description": "", "colorId": "1",
                  "events": [{"id": "", "summary": "", "description": "", "location": "",
                              "start": {"dateTime": "2026-12-18T09:00:00+00:00"} or {"date": "2026-12-18"},
                              "end": {...}}]}]}
Usage: server.py DATA_FILE [--port N]; its first output line is its base address.
"""
import argparse, datetime, json, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlparse


def parse_time(text):
    value = datetime.datetime.fromisoformat(text.replace("Z", "+00:00"))
    return value if value.tzinfo else value.astimezone()


def event_time(value):
    return parse_time(value["dateTime"]) if "dateTime" in value else parse_time(value["date"] + "T00:00:00")


def events_between(events, time_min, time_max):
    return [e for e in events
            if (time_min is None or event_time(e["end"]) > time_min)
            and (time_max is None or event_time(e["start"]) < time_max)]


class Handler(BaseHTTPRequestHandler):
    data = None

    def do_GET(self):
        if self.headers.get("Authorization") != "Bearer " + self.data["token"]:
            return self.answer(401, {"error": {"code": 401, "message": "Invalid Credentials"}})
        url = urlparse(self.path)
        parts = [unquote(p) for p in url.path.strip("/").split("/")]
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        calendars = {c["id"]: c for c in self.data["calendars"]}
        if parts[-1] == "colors":
            return self.answer(200, {"kind": "calendar#colors", "calendar": self.data["colors"], "event": {}})
        if parts[-3:] == ["users", "me", "calendarList"]:
            items = [{k: v for k, v in c.items() if k != "events"} for c in self.data["calendars"]]
            return self.answer(200, {"kind": "calendar#calendarList", "items": items})
        if len(parts) >= 3 and parts[-3] == "calendars" and parts[-1] == "events" and parts[-2] in calendars:
            time_min = parse_time(query["timeMin"]) if "timeMin" in query else None
            time_max = parse_time(query["timeMax"]) if "timeMax" in query else None
            items = events_between(calendars[parts[-2]].get("events", []), time_min, time_max)
            return self.answer(200, {"kind": "calendar#events", "items": items})
        self.answer(404, {"error": {"code": 404, "message": "Not Found"}})

    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        sys.stderr.write("google stand-in: " + format % args + "\n")


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("data")
    parser.add_argument("--port", type=int, default=0)
    args = parser.parse_args()
    with open(args.data) as f:
        Handler.data = json.load(f)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("http://127.0.0.1:%d/calendar/v3/" % server.server_port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
