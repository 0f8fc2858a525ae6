#!/usr/bin/env python3
"""Stand-in of the MAPS middleware server, for trying LaunchPad where no real server can be had.

It serves the calls that LaunchPad makes (GET, JSON replies {"valid": ..., "data": {...}}) from a
folder of sample data: each folder in it is an application, each folder inside that a version
holding the version's real files, and the application's versions.json gives each version's
ApplicationGuid, Execute name, Active flag and Description. File lists and CRC32 values are
computed from the files. setup.exe in the data folder is served as the launcher's installer.
With --https it serves HTTPS with a self-signed certificate, made with openssl on the first start
and kept beside this file.
"""
import argparse
import http.cookies
import http.server
import json
import os
import secrets
import ssl
import subprocess
import time
import urllib.parse
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))


class MapsHandler(http.server.BaseHTTPRequestHandler):
    data = os.path.join(HERE, "data")
    properties = {}

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        query = {k: v[0] for k, v in urllib.parse.parse_qs(url.query).items()}
        calls = {
            "/mw/Server.Properties.Get": lambda: {"Properties": self.properties},
            "/mw/Application.List": lambda: {"Applications": self.applications()},
            "/mw/Application.Version.List": lambda: {"Versions": self.versions(query["Name"], query.get("All") == "true")},
            "/mw/Application.Version.File.List": lambda: {"Content": self.files(self.version_folder(query))},
        }
        try:
            if url.path in calls:
                self.reply(json.dumps({"valid": True, "data": calls[url.path]()}).encode(), "application/json")
            elif url.path == "/mw/Application.Version.File.Get":
                self.send_file(self.inside(self.version_folder(query), query["File"]))
            elif url.path == "/fensania_application_launcher/setup.exe":
                self.send_file(os.path.join(self.data, "setup.exe"))
            else:
                self.send_error(404)
        except (KeyError, OSError):
            self.send_error(404)

    def applications(self):
        return sorted(d for d in os.listdir(self.data) if os.path.isdir(os.path.join(self.data, d)))

    def versions(self, name, show_all):
        with open(os.path.join(self.inside(self.data, name), "versions.json")) as f:
            versions = json.load(f)
        return [dict(info, Version=version) for version, info in versions.items() if show_all or info["Active"]]

    def version_folder(self, query):
        folder = self.inside(self.inside(self.data, query["Name"]), query["Version"])
        if not os.path.isdir(folder):
            raise KeyError(query["Version"])
        return folder

    @staticmethod
    def inside(folder, name):
        path = os.path.realpath(os.path.join(folder, name.replace("\\", "/")))
        if not path.startswith(os.path.realpath(folder) + os.sep):
            raise KeyError(name)
        return path

    @staticmethod
    def files(folder):
        content = []
        for root, _, names in os.walk(folder):
            for name in sorted(names):
                path = os.path.join(root, name)
                with open(path, "rb") as f:
                    crc = zlib.crc32(f.read())
                content.append({"Name": os.path.relpath(path, folder).replace(os.sep, "\\"), "Type": "file",
                                "Date": time.strftime("%Y-%m-%d %H:%M:%S", time.localtime(os.path.getmtime(path))),
                                "CRC32": crc})
        return content

    def send_file(self, path):
        with open(path, "rb") as f:
            self.reply(f.read(), "application/octet-stream")

    def reply(self, body, content_type):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        if "MAPSSESSION" not in http.cookies.SimpleCookie(self.headers.get("Cookie", "")):
            self.send_header("Set-Cookie", "MAPSSESSION=" + secrets.token_hex(16) + "; Path=/")
        self.end_headers()
        self.wfile.write(body)


def certificate():
    folder = os.path.join(HERE, "cert")
    cert, key = os.path.join(folder, "server.crt"), os.path.join(folder, "server.key")
    if not os.path.exists(cert):
        os.makedirs(folder, exist_ok=True)
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
                        "-subj", "/CN=127.0.0.1", "-keyout", key, "-out", cert], check=True, capture_output=True)
    return cert, key


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8090)
    parser.add_argument("--https", action="store_true", help="serve HTTPS with a self-signed certificate")
    parser.add_argument("--data", default=MapsHandler.data, help="folder of sample applications")
    parser.add_argument("--launchpad-version", default="", help="launcher version the server advertises")
    parser.add_argument("--win-app-directory", help="WinAppDirectory server property")
    args = parser.parse_args()
    MapsHandler.data = os.path.abspath(args.data)
    MapsHandler.properties = {"launchpad_version": args.launchpad_version}
    if args.win_app_directory:
        MapsHandler.properties["WinAppDirectory"] = args.win_app_directory
    server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), MapsHandler)
    if args.https:
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(*certificate())
        server.socket = context.wrap_socket(server.socket, server_side=True)
    print("MAPS stand-in serving %s on %s://127.0.0.1:%d" % (MapsHandler.data, "https" if args.https else "http", args.port), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
