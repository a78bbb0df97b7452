#!/usr/bin/env python3
"""Stand-in for the BioRhythm update server (UpdateService.ManifestUrl, DownloadService.DownloadAsync).
Usage: python3 update_server.py PORT RELEASES_DIR   (then BIORHYTHM_UPDATE_URL=http://127.0.0.1:PORT/latest.json)
RELEASES_DIR holds <version>/notes.txt and <version>/<rid>/<file>, rid as UpdateService.GetRid makes it
(linux-x64, linux-arm64, win-x64, macos-arm64, ...). GET /latest.json gives {"version", "notes",
"assets": {rid: url}} for the highest version; GET /<version>/<rid>/<file> gives the file with Content-Length."""
import json, os, sys, urllib.parse
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

port, root = int(sys.argv[1]), os.path.abspath(sys.argv[2])

def vkey(name):  # as UpdateService.TryParseVersion: the part before '-'/'+', 2-4 numeric parts
    core = name.replace('+', '-').split('-')[0].split('.')
    return tuple(map(int, core)) if 2 <= len(core) <= 4 and all(p.isdigit() for p in core) else None

def manifest(host):
    vers = [d for d in os.listdir(root) if vkey(d) and os.path.isdir(os.path.join(root, d))]
    if not vers:
        return {}
    ver = max(vers, key=vkey)
    vdir = os.path.join(root, ver)
    notes = os.path.join(vdir, 'notes.txt')
    assets = {}
    for rid in sorted(os.listdir(vdir)):
        rdir = os.path.join(vdir, rid)
        files = sorted(f for f in os.listdir(rdir) if os.path.isfile(os.path.join(rdir, f))) if os.path.isdir(rdir) else []
        if files:
            assets[rid] = f'http://{host}/' + urllib.parse.quote(f'{ver}/{rid}/{files[0]}')
    return {'version': ver, 'notes': open(notes, encoding='utf-8').read().strip() if os.path.isfile(notes) else '',
            'assets': assets}

class Handler(SimpleHTTPRequestHandler):
    def do_GET(self):
        if self.path.split('?')[0] != '/latest.json':
            return super().do_GET()  # release files, with Content-Length
        body = json.dumps(manifest(self.headers.get('Host') or f'127.0.0.1:{port}'), ensure_ascii=False).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

ThreadingHTTPServer(('127.0.0.1', port), partial(Handler, directory=root)).serve_forever()
