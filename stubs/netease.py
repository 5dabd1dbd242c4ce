# Stand-in for the Netease web API, on 127.0.0.1: python3 stubs/netease.py FOLDER PORT
import glob, json, os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse, parse_qs

os.chdir(sys.argv[1])


def lyric(path):
    return {'lyric': open(path, 'rb').read().decode()} if os.path.exists(path) else None


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        query = parse_qs(url.query)
        songs = sorted(name[:-4] for name in glob.glob('*.lrc'))
        if url.path == '/api/search/get':
            words = query['s'][0].lower().split()
            found = [{'id': i, 'name': song.split(' - ', 1)[-1]}
                     for i, song in enumerate(songs) if all(word in song.lower() for word in words)]
            answer = {'code': 200, 'result': {'songCount': len(found), 'songs': found}}
        else:
            song = songs[int(query['id'][0])]
            answer = {'code': 200, 'lrc': lyric(song + '.lrc'), 'tlyric': lyric(song + '.tlrc')}
        self.send_response(200)
        self.end_headers()
        self.wfile.write(json.dumps(answer).encode())


HTTPServer(('127.0.0.1', int(sys.argv[2])), Handler).serve_forever()
