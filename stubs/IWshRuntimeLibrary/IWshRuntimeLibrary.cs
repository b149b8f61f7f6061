/*
 * Stand-in for IWshRuntimeLibrary, the COM interop assembly of the Windows Script Host (wshom.ocx):
 * WshShell.CreateShortcut and IWshShortcut.TargetPath, the target read from the .lnk file itself
 * (Shell Link binary format: LinkInfo's local base path and common path suffix).
 */
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        public string TargetPath { get; private set; }

        internal WshShortcut(string pathLink)
        {
            // As on Windows, a shortcut that does not exist yet, or points at no local path, has
            // an empty target.
            TargetPath = "";
            if (!File.Exists(pathLink)) return;
            byte[] b = File.ReadAllBytes(pathLink);
            int flags = BitConverter.ToInt32(b, 0x14);
            int pos = BitConverter.ToInt32(b, 0);                         // header size
            if ((flags & 0x1) != 0) pos += 2 + BitConverter.ToUInt16(b, pos); // HasLinkTargetIDList
            if ((flags & 0x2) == 0 || (BitConverter.ToInt32(b, pos + 8) & 0x1) == 0) return; // no local path
            if (BitConverter.ToInt32(b, pos + 4) >= 0x24)                  // LinkInfo with Unicode paths
                TargetPath = Text(b, pos + BitConverter.ToInt32(b, pos + 0x1C), Encoding.Unicode)
                    + Text(b, pos + BitConverter.ToInt32(b, pos + 0x20), Encoding.Unicode);
            else
                TargetPath = Text(b, pos + BitConverter.ToInt32(b, pos + 0x10), Encoding.Default)
                    + Text(b, pos + BitConverter.ToInt32(b, pos + 0x18), Encoding.Default);
        }

        /// <summary>The NUL-terminated string at <paramref name="at"/>.</summary>
        static string Text(byte[] b, int at, Encoding encoding)
        {
            int step = encoding == Encoding.Unicode ? 2 : 1, end = at;
            while (end + step <= b.Length && (b[end] != 0 || (step == 2 && b[end + 1] != 0))) end += step;
            return encoding.GetString(b, at, end - at);
        }
    }
}
