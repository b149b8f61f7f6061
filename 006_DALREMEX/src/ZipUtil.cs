using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace DALREMEX
{
    /// <summary>
    /// The tax bureau channel's encodings and command, used by the logins (NokeyLoginEx,
    /// DZSWJLogin, getCookiefromDZSWJ).
    /// </summary>
    public static class ZipUtil
    {
        public static string EncodeBase64(string encoding, string text)
        {
            return Convert.ToBase64String(Encoding.GetEncoding(encoding).GetBytes(text));
        }

        /// <summary>
        /// Base64 of gzip-compressed UTF-8 text, back to the text.
        /// </summary>
        public static string ZipDecompress(string base64)
        {
            using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The text the channel's XML answer carries (its root element's text).
        /// </summary>
        public static string Xml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement.InnerText;
        }

        /// <summary>
        /// A cookie header ("name=value; name2=value2") as name → value.
        /// </summary>
        public static Dictionary<string, string> GetCookie(string cookie)
        {
            var cookies = new Dictionary<string, string>();
            foreach (string pair in cookie.Split(';'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    cookies[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
            }
            return cookies;
        }

        /// <summary>
        /// Runs the command line (program, then its arguments) in the application's folder and
        /// gives what it printed.
        /// </summary>
        public static string RunCmdAndGet(string command)
        {
            int space = command.IndexOf(' ');
            var info = new ProcessStartInfo(command.Substring(0, space), command.Substring(space + 1))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
