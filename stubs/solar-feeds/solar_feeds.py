#!/usr/bin/env python3
"""Stand-in for the solar feeds SolarWeatherService.cs and SolarPanel.axaml.cs read: NOAA SWPC
(services.swpc.noaa.gov) and XRAS (xras.ru), both on one port, rendered from one observations file.
Usage: python3 solar_feeds.py PORT OBSERVATIONS.json
  then BIORHYTHM_NOAA_URL=http://127.0.0.1:PORT BIORHYTHM_XRAS_URL=http://127.0.0.1:PORT
Observations (re-read on every request; see example-observations.json):
  "kp", "forecast": {"YYYY-MM-DD": [8 Kp values for 00,03,...,21 UTC, null = none]}  observed / predicted
  "plasma": [["ISO UTC time", proton density, wind speed km/s, temperature K (optional)]]
  "flares": [["class, e.g. M2.3", "begin", "peak", "end" (ISO UTC)]]
  "anchor": "YYYY-MM-DD" (optional): all dates move by whole days so that the anchor day is today (UTC).
Observed Kp, plasma and flares are served up to now only; the app keeps forecast points in the next 24 h."""
import json, sys
from datetime import datetime, timedelta, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

port, path = int(sys.argv[1]), sys.argv[2]
UTC, MSK, H3 = timezone.utc, timedelta(hours=3), timedelta(hours=3)
AP = [0, 2, 3, 4, 5, 6, 7, 9, 12, 15, 18, 22, 27, 32, 39, 48, 56, 67, 80, 94, 111, 132, 154, 179, 207, 236, 300, 400]
ap = lambda k: AP[min(27, round(k * 3))]
f2 = lambda k: '' if k is None else f'{k:.2f}'

def by_msk_day(slots):  # XRAS rows: Moscow dates, 3-hour slots starting 00, 03, ..., 21 MSK
    days = {}
    for t, k in slots:
        m = t + MSK
        days.setdefault(m.date(), [None] * 8)[m.hour // 3] = k
    return sorted(days.items())

def row(d, v, tail=()):  # date|day of year|Ap|<tail columns>|8 slots
    ks = [k for k in v if k is not None]
    return '|'.join([str(d), str(d.timetuple().tm_yday), str(round(sum(map(ap, ks)) / len(ks)))] + list(tail) + [f2(k) for k in v])

def render(p):
    obs = json.load(open(path, encoding='utf-8'))
    now = datetime.now(UTC)
    shift = timedelta(days=(now.date() - datetime.strptime(obs['anchor'], '%Y-%m-%d').date()).days) if obs.get('anchor') else timedelta()
    def tm(s):
        t = datetime.fromisoformat(s.replace('Z', '+00:00'))
        return (t if t.tzinfo else t.replace(tzinfo=UTC)).astimezone(UTC) + shift
    slots = lambda key: sorted((datetime.strptime(d, '%Y-%m-%d').replace(tzinfo=UTC) + shift + i * H3, k)
                               for d, ks in obs.get(key, {}).items() for i, k in enumerate(ks) if k is not None)
    kp, fc = [s for s in slots('kp') if s[0] <= now], slots('forecast')
    noaa = lambda t: t.strftime('%Y-%m-%d %H:%M:%S.000')
    iso = lambda t: t.strftime('%Y-%m-%dT%H:%M:%SZ')
    if p == '/products/noaa-planetary-k-index.json':
        return [['time_tag', 'Kp', 'a_running', 'station_count']] + [[noaa(t), f2(k), str(ap(k)), '8'] for t, k in kp]
    if p == '/products/solar-wind/plasma-1-day.json':
        rows = sorted((tm(r[0]), r[1:]) for r in obs.get('plasma', []))
        return [['time_tag', 'density', 'speed', 'temperature']] + [[noaa(t)] + [str(x) for x in (v + [100000])[:3]] for t, v in rows if now - timedelta(days=1) <= t <= now]
    if p == '/json/goes/primary/xray-flares-latest.json':
        fl = sorted(((tm(b), c, tm(m), tm(e)) for c, b, m, e in obs.get('flares', [])), reverse=True)
        return [{'time_tag': iso(b), 'begin_time': iso(b), 'max_time': iso(m), 'end_time': iso(e), 'max_class': c}
                for b, c, m, e in fl if b <= now]
    if p in ('/json/wingkp/wingkp_latest.json', '/json/wingkp/wingkp_1m.json'):
        return [{'time_tag': iso(t), 'kp': k} for t, k in fc]
    if p in ('/txt/kpm_RAL5.txt', '/txt/kpf_RAL5.txt'):  # the app reads kpm column 4, kpf columns 3 and 4-11
        out = ('# date|doy|Ap|Kp sum|Kp max|Kp 00-03 ... 21-24 MSK\n' if 'kpm' in p else
               '# date|doy|Ap|Kp max|Kp 00-03 ... 21-24 MSK|Kp sum|Kp min|Ap max|F=forecast\n')
        for d, v in by_msk_day(kp if 'kpm' in p else fc):
            ks = [k for k in v if k is not None]
            out += (row(d, v, [f2(sum(ks)), f2(max(ks))]) if 'kpm' in p else
                    row(d, v, [f2(max(ks))]) + f'|{f2(sum(ks))}|{f2(min(ks))}|{ap(max(ks))}|F') + '\n'
        return out
    if p == '/forecast_activity.html':
        trs = ''.join(f'<tr><td>{t + MSK:%H:%M}</td><td>Kp {k:.1f}</td></tr>\n' for t, k in fc if now < t <= now + timedelta(hours=24))
        return ('<!DOCTYPE html><html><head><meta charset="utf-8"><title>Прогноз геомагнитной активности</title></head><body>\n'
                f'<p>Время московское (UTC+3)</p>\n<table>\n{trs}</table>\n</body></html>\n')

class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        p = self.path.split('?')[0]
        body = render(p)
        if body is None:
            return self.send_error(404)
        ctype = 'text/html' if p.endswith('.html') else 'text/plain' if p.endswith('.txt') else 'application/json'
        data = (body if isinstance(body, str) else json.dumps(body)).encode()
        self.send_response(200)
        self.send_header('Content-Type', ctype + '; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
