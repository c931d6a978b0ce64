#!/usr/bin/env python3
"""Builds the encrypted string table that StringResources.GetResourceString reads, from StringTable.txt.

The layout is the one GetResourceString decodes (its constants are recomputed here as it computes them):
an int16 key length and the shared key, then for each id a redirect slot at (id ^ K) << 2 that points to
the entry (header: length and the compressed/ANSI flags, then the key-XORed bytes) in the data area.
Usage: make_string_table.py StringTable.txt output.bin
"""
import hashlib, sys

def w(x):
    x &= 0xffffffff
    return x - (1 << 32) if x & 0x80000000 else x

def constants():
    seed = 1018058841; mix = w(seed ^ 1457699170)
    seed_sum = w(-~-~-~~-~(w(seed ^ 210637693) - mix))
    seed = -1394332886; mix = w(1449780822 - seed)
    h = w(w(seed_sum ^ w(w(seed ^ -1431493481) - mix)) ^ w(1128076991 + seed ^ mix))
    acc = h; rnd = w(56520819 - seed + mix); x = h & 0xffffffff
    for _ in range(2821):  # SequenceGenerators.TransformSequence.Length
        x = (x * 1664525 + 1013904223) & 0xffffffff
        acc = w(acc ^ w(w(x) - rnd)); rnd = w(rnd - (w(3 + acc) >> 8))
    factor = w(acc ^ w((-1319693698 ^ seed) - mix))
    m1 = w(56525995 - seed + mix); m2 = w(w(130622003 ^ seed) - mix)
    prod = w(factor * m1)
    mixed = (abs(prod) % m2) * (1 if prod >= 0 else -1)
    h = w(h ^ w(-1449065764 + seed + mix + -~~-(-~-~~(w(1449780517 - seed - mix)))))
    h = w(h ^ -~-~~-(-~~(w(-1385465007 ^ seed ^ mix))))
    h = w(h + mixed)
    return {
        'hash': h,
        'k': w(w(-766910292 + seed - mix) ^ h ^ w((seed ^ -239466579) + mix)),
        'first_key_xor': -~~-(-~-~~(w(seed + -56515750 ^ mix))),
        'header_xor': w(-~~-~-(-~-~~(w(1264696666 + seed ^ mix)))),
        'redirect': w(56520700 - seed | mix),
        'redirect_id': w(1473627650 + seed + mix),
        'compressed': 0x40000000, 'ansi': -0x80000000,
    }

def compress(data):
    """LZ77 as StringResources.Decompress reads it: a control byte per 8 items, a set bit is a
    2-byte match (length 3..66, distance 1..1023), a clear bit a literal byte."""
    out = bytearray(); i = 0
    while i < len(data):
        control_at = len(out); out.append(0)
        for bit in range(8):
            if i >= len(data):
                break
            best_len, best_dist = 0, 0
            for start in range(max(0, i - 1023), i):
                n = 0
                while n < 66 and i + n < len(data) and data[start + n] == data[i + n]:
                    n += 1
                if n > best_len:
                    best_len, best_dist = n, i - start
            if best_len >= 3:
                out[control_at] |= 1 << bit
                word = (best_len - 3) << 10 | best_dist
                out += bytes([word >> 8, word & 0xff]); i += best_len
            else:
                out.append(data[i]); i += 1
    return bytes(out)

def unescape(text):
    result, i = [], 0
    while i < len(text):
        if text[i] == '\\' and i + 1 < len(text) and text[i + 1] in 'nrt\\':
            result.append({'n': '\n', 'r': '\r', 't': '\t', '\\': '\\'}[text[i + 1]]); i += 2
        else:
            result.append(text[i]); i += 1
    return ''.join(result)

def build(table_path, out_path):
    c = constants()
    entries = []
    for line in open(table_path, encoding='utf-8'):
        line = line.rstrip('\n')
        if line.startswith('#') or not line.strip():
            continue
        ident, _, text = line.partition('\t')
        entries.append((int(ident), unescape(text)))
    key = hashlib.sha256(open(table_path, 'rb').read()).digest()[:16]
    slots = {}
    for ident, _ in entries:
        offset = w(ident ^ c['k']) << 2
        assert offset >= 18, 'slot overlaps the key'
        slots[ident] = offset
    ordered = sorted(slots.values())
    assert all(b - a >= 8 for a, b in zip(ordered, ordered[1:])), 'slots overlap'
    blob = bytearray(ordered[-1] + 8)
    blob[0:2] = (w(len(key) ^ c['first_key_xor']) & 0xffff).to_bytes(2, 'little')
    blob[2:18] = key
    for ident, text in entries:
        ansi = all(ord(ch) < 256 for ch in text)
        plain = text.encode('latin-1') if ansi else text.encode('utf-16-le')
        flags = c['ansi'] if ansi else 0
        if len(plain) >= 40:
            packed = compress(plain)
            n = len(plain)
            plain = bytes([(n >> 16) & 0xff, (n >> 24) & 0xff, n & 0xff, (n >> 8) & 0xff]) + packed
            flags |= c['compressed']
        data = bytes(b ^ key[i % len(key)] for i, b in enumerate(plain))
        while len(blob) % 4:
            blob.append(0)
        entry = len(blob)
        header = w((len(data) | flags) ^ entry ^ c['header_xor'] ^ c['hash'])
        blob += header.to_bytes(4, 'little', signed=True) + data
        # the redirect slot of the id points to the entry's id (the id whose slot the entry is)
        slot = slots[ident]
        target = w((entry >> 2) ^ c['k'])
        r = w(target ^ -w(c['redirect_id'] ^ c['hash'])) & 0xffffffff
        blob[slot:slot + 4] = w(c['redirect'] ^ slot ^ c['header_xor'] ^ c['hash']).to_bytes(4, 'little', signed=True)
        blob[slot + 4:slot + 8] = bytes([(r >> 8) & 0xff, (r >> 24) & 0xff, r & 0xff, (r >> 16) & 0xff])
    open(out_path, 'wb').write(bytes(blob))

if __name__ == '__main__':
    build(sys.argv[1], sys.argv[2])
