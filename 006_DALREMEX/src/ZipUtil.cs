using System;
using System.Collections.Generic;

namespace DALREMEX
{
    /// <summary>
    /// The tax bureau channel's encodings and command, used by the logins (NokeyLoginEx,
    /// DZSWJLogin, getCookiefromDZSWJ) only; they are written with the channel's stand-in and
    /// throw until then.
    /// </summary>
    public static class ZipUtil
    {
        public static string EncodeBase64(string encoding, string text) { throw new NotImplementedException(); }
        public static string ZipDecompress(string base64) { throw new NotImplementedException(); }
        public static string Xml(string xml) { throw new NotImplementedException(); }
        public static Dictionary<string, string> GetCookie(string cookie) { throw new NotImplementedException(); }
        public static string RunCmdAndGet(string command) { throw new NotImplementedException(); }
    }
}
