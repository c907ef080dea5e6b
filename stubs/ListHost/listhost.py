"""Stand-in for the Pelravex list hosts (static.webcams.example, static.test.webcams.example),
which can't be reached from here. A static-file server on 127.0.0.1 that the program reaches as
its HTTP proxy (http_proxy): a request for http://HOST/PATH is answered with the file
www/HOST/PATH beside this script, or 404.
Usage: python3 listhost.py [port, default 8181]"""
import http.server
import os
import sys
import urllib.parse

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "www")


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        url = urllib.parse.urlsplit(path)
        host = url.hostname or self.headers.get("Host", "").split(":")[0]
        parts = [p for p in urllib.parse.unquote(url.path).split("/") if p not in ("", ".", "..")]
        return os.path.join(ROOT, host, *parts)


port = int(sys.argv[1]) if len(sys.argv) > 1 else 8181
http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
