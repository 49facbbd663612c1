#!/usr/bin/env python3
"""Stand-in for the SMS gateway, an outside HTTP service that can't be had here.

It answers the URLs that the program builds from the SMSAPI table:
    GET /credit?user=U&password=P                     -> 200 <credit>N</credit>
    GET /send?user=U&password=P&mobile=M&message=T    -> 200 Sent, one credit less
A wrong user or password is refused with 401, a send with no credit left with 402. The accounts
and what was sent live in one JSON file (--data), which tests write and read:
    {"accounts": {"U": {"password": "P", "credit": 10}}, "sent": [{"user", "mobile", "message"}]}

    python3 stubs/smsgateway/server.py --port 8808 --data /var/tmp/quicksms/smsgateway.json
"""
import argparse
import json
import os
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

LOCK = threading.Lock()


class Gateway(BaseHTTPRequestHandler):
    data_path = None

    def load(self):
        if not os.path.exists(self.data_path):
            return {'accounts': {}, 'sent': []}
        with open(self.data_path) as f:
            data = json.load(f)
        data.setdefault('accounts', {})
        data.setdefault('sent', [])
        return data

    def save(self, data):
        with open(self.data_path + '.new', 'w') as f:
            json.dump(data, f, indent=1)
        os.replace(self.data_path + '.new', self.data_path)

    def answer(self, status, text):
        body = text.encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlparse(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        with LOCK:
            data = self.load()
            account = data['accounts'].get(query.get('user', ''))
            if url.path not in ('/credit', '/send'):
                return self.answer(404, 'Unknown request')
            if account is None or account.get('password') != query.get('password'):
                return self.answer(401, 'Invalid user name or password')
            if url.path == '/credit':
                return self.answer(200, '<credit>%s</credit>' % account.get('credit', 0))
            if not query.get('mobile'):
                return self.answer(400, 'No mobile number')
            if account.get('credit', 0) <= 0:
                return self.answer(402, 'Insufficient credit')
            account['credit'] = account.get('credit', 0) - 1
            data['sent'].append({'user': query['user'], 'mobile': query['mobile'], 'message': query.get('message', '')})
            self.save(data)
            return self.answer(200, 'Sent')

    def log_message(self, fmt, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description='SMS gateway stand-in')
    parser.add_argument('--port', type=int, default=8808)
    parser.add_argument('--data', required=True, help='JSON file of the accounts and what was sent')
    args = parser.parse_args()
    Gateway.data_path = args.data
    server = ThreadingHTTPServer(('127.0.0.1', args.port), Gateway)
    print('SMS gateway stand-in on 127.0.0.1:%d' % args.port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
