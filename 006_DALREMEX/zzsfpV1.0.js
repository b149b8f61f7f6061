// The platform page's script, in the parts the client runs: jm_md5 signs request values, and
// ck, checkInvConf and checkOneInv derive the publickey from the key material that QueryMM gives.

// MD5 (RFC 1321) of the UTF-8 bytes of s, as 32 lower-case hex digits.
function jm_md5(s) {
    var bytes = unescape(encodeURIComponent(String(s)));
    var n = bytes.length, words = [], i;
    for (i = 0; i < ((n + 8) >> 6) * 16 + 16; i++) words[i] = 0;
    for (i = 0; i < n; i++) words[i >> 2] |= bytes.charCodeAt(i) << ((i % 4) * 8);
    words[n >> 2] |= 0x80 << ((n % 4) * 8);
    words[(((n + 8) >> 6) + 1) * 16 - 2] = n * 8;
    var S = [7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21], K = [];
    for (i = 0; i < 64; i++) K[i] = Math.floor(Math.abs(Math.sin(i + 1)) * 4294967296) | 0;
    var h = [0x67452301, 0xefcdab89 | 0, 0x98badcfe | 0, 0x10325476];
    for (var blk = 0; blk < words.length - 1; blk += 16) {
        var a = h[0], b = h[1], c = h[2], d = h[3];
        for (i = 0; i < 64; i++) {
            var f, g, r = i >> 4;
            if (r == 0) { f = (b & c) | (~b & d); g = i; }
            else if (r == 1) { f = (d & b) | (~d & c); g = (5 * i + 1) % 16; }
            else if (r == 2) { f = b ^ c ^ d; g = (3 * i + 5) % 16; }
            else { f = c ^ (b | ~d); g = (7 * i) % 16; }
            var t = d; d = c; c = b;
            var x = (a + f + K[i] + (words[blk + g] | 0)) | 0, sh = S[r * 4 + i % 4];
            b = (b + ((x << sh) | (x >>> (32 - sh)))) | 0;
            a = t;
        }
        h[0] = (h[0] + a) | 0; h[1] = (h[1] + b) | 0; h[2] = (h[2] + c) | 0; h[3] = (h[3] + d) | 0;
    }
    var hex = "";
    for (i = 0; i < 16; i++) hex += ((h[i >> 2] >>> ((i % 4) * 8)) & 255 | 256).toString(16).slice(1);
    return hex;
}

// Each publickey is the jm_md5 of its arguments joined in the order given.
function ck(nsrsbh, ts, a, key, token) { return jm_md5(nsrsbh + ts + a + key + token); }
function checkInvConf(nsrsbh, token, ts, a, key) { return jm_md5(nsrsbh + token + ts + a + key); }
function checkOneInv(a1, a2, a3, token, ts, a, key) { return jm_md5(a1 + a2 + a3 + token + ts + a + key); }
