#!/usr/bin/env python3
"""Gives the native stand-in's operator new/delete exports their MSVC names.

The ELF linker reads '@' in a symbol name as a version, so winstandin.c defines them under same-length
placeholders (Q for '?' and '@'); this renames them in .dynstr and rebuilds the SysV .hash table
(link with -Wl,--hash-style=sysv). Usage: export_names.py LIBRARY
"""
import struct, sys

NAMES = ["??2@YAPEAX_K@Z", "??3@YAXPEAX@Z", "??_V@YAXPEAX@Z"]

def elf_hash(name):
    h = 0
    for c in name:
        h = ((h << 4) + c) & 0xffffffff
        g = h & 0xf0000000
        if g:
            h ^= g >> 24
        h &= ~g & 0xffffffff
    return h

def main(path):
    data = bytearray(open(path, "rb").read())
    shoff, = struct.unpack_from("<Q", data, 0x28)
    shentsize, shnum, shstrndx = struct.unpack_from("<HHH", data, 0x3a)
    sections = [struct.unpack_from("<IIQQQQIIQQ", data, shoff + i * shentsize) for i in range(shnum)]
    names_off = sections[shstrndx][4]
    def name(s):
        end = data.index(0, names_off + s[0])
        return data[names_off + s[0]:end].decode()
    by_name = {name(s): s for s in sections}
    dynsym, dynstr, hashsec = by_name[".dynsym"], by_name[".dynstr"], by_name[".hash"]
    for real in NAMES:
        placeholder = real.replace("?", "Q").replace("@", "Q").encode() + b"\0"
        at = data.index(placeholder, dynstr[4], dynstr[4] + dynstr[5])
        data[at:at + len(placeholder)] = real.encode() + b"\0"
    count = dynsym[5] // 24
    nbucket, nchain = struct.unpack_from("<II", data, hashsec[4])
    buckets = [0] * nbucket
    chains = [0] * nchain
    for i in range(1, count):
        st_name, = struct.unpack_from("<I", data, dynsym[4] + i * 24)
        end = data.index(0, dynstr[4] + st_name)
        b = elf_hash(data[dynstr[4] + st_name:end]) % nbucket
        chains[i] = buckets[b]
        buckets[b] = i
    struct.pack_into("<%dI" % (nbucket + nchain), data, hashsec[4] + 8, *(buckets + chains))
    open(path, "wb").write(data)

if __name__ == "__main__":
    main(sys.argv[1])
