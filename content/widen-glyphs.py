#!/usr/bin/env python3
"""Widens every glyph of a built SpriteFont .xnb by N pixels (its right bearing), so the negative
Spacing that Fonts.AddFont sets for the game's original fonts still leaves readable text.
Usage: widen-glyphs.py FILE.xnb N"""
import struct, sys

def read7(b, i):
    value = shift = 0
    while True:
        byte = b[i]; i += 1
        value |= (byte & 0x7F) << shift
        shift += 7
        if byte < 0x80:
            return value, i

def main(path, extra):
    b = bytearray(open(path, 'rb').read())
    assert b[:3] == b'XNB' and not (b[5] & 0xC0), 'uncompressed XNB expected'
    i = 10
    readers, i = read7(b, i)
    for _ in range(readers):
        n, i = read7(b, i); i += n + 4
    _, i = read7(b, i)   # shared resources
    _, i = read7(b, i)   # SpriteFont
    _, i = read7(b, i)   # Texture2D
    _, w, h, mips = struct.unpack_from('<iIII', b, i); i += 16
    for _ in range(mips):
        size, = struct.unpack_from('<I', b, i); i += 4 + size
    _, i = read7(b, i)
    glyphs = i + 4          # glyph rectangles in the texture
    count, = struct.unpack_from('<I', b, i); i += 4 + 16 * count
    _, i = read7(b, i)      # cropping rectangles
    count, = struct.unpack_from('<I', b, i); i += 4 + 16 * count
    _, i = read7(b, i)
    count, = struct.unpack_from('<I', b, i); i += 4
    for k in range(count):  # characters, UTF-8
        first = b[i]
        size = 1 if first < 0x80 else 2 if first < 0xE0 else 3 if first < 0xF0 else 4
        if 0x80 <= ord(bytes(b[i:i + size]).decode('utf-8')) <= 0x8D:
            struct.pack_into('<ii', b, glyphs + 16 * k + 8, 0, 0)
        i += size
    i += 8                  # line spacing, spacing
    _, i = read7(b, i)
    count, = struct.unpack_from('<I', b, i); i += 4
    for k in range(count):  # kerning: left bearing, width, right bearing
        at = i + 12 * k + 8
        struct.pack_into('<f', b, at, struct.unpack_from('<f', b, at)[0] + extra)
    open(path, 'wb').write(b)

if __name__ == '__main__':
    main(sys.argv[1], float(sys.argv[2]))
