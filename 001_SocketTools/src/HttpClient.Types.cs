using System;
using System.Runtime.InteropServices;

namespace SocketTools
{
    /// <summary>
    /// HttpClient's nested types: error codes, option enums, the cookie, URL, transfer-status and
    /// address structures, the event delegates and argument classes, and the cookie indexers.
    /// </summary>
    public partial class HttpClient
    {
        /// <summary>
        /// Error codes: the low 16 bits of the library's 0x8004xxxx values (see LibraryError).
        /// </summary>
        public enum ErrorCode
        {
            errorNone               = 0,
            errorInvalidParameter   = 0x271E,
            errorInvalidHandle      = 0x2736,
            errorAlreadyConnected   = 0x2748,
            errorNotConnected       = 0x2749,
            errorInvalidLicense     = 0x2EE1,
            errorProductNotLicensed = 0x2EE2,
            errorInvalidHostAddress = 0x2EE5,
            errorInvalidServicePort = 0x2EE6,
            errorInvalidServiceName = 0x2EE7
        }

        /// <summary>
        /// Option bits; the Options setter derives AutoRedirect, KeepAlive, Secure and ThreadModel
        /// from them.
        /// </summary>
        [Flags]
        public enum HttpOptions : uint
        {
            optionNone       = 0x00000000,
            optionKeepAlive  = 0x00000002,
            optionRedirect   = 0x00000004,
            optionSecure     = 0x00001000,
            optionFreeThread = httpOptionFreeThread,
            optionPreferIPv6 = httpOptionPreferIPv6
        }

        public enum HttpTransferOptions { transferDefault = 0, transferConvert = 1 }

        public enum HttpPostOptions { postDefault = 0, postConvert = 1 }

        public enum HttpPatchOptions { patchDefault = 0, patchConvert = 1 }

        /// <summary>
        /// Major version in the high word, minor in the low word.
        /// </summary>
        public enum HttpVersion { version10 = 0x00010000, version11 = 0x00010001 }

        public enum HttpStatus { statusUnused = 0 }

        public enum HttpProxyType { proxyNone = 0 }

        public enum HttpPriority { priorityNormal = 2 }

        public enum HttpEncoding { encodingNone = 0, encodingUrl = 1 }

        public enum HttpFormMethod { methodGet = 0, methodPost = 1 }

        public enum HttpFormType { formDefault = 0 }

        [Flags]
        public enum CookieFlags { cookieDefault = 0 }

        public struct HttpCookie
        {
            public string Name;
            public string Value;
            public string Path;
            public string Domain;
            public DateTime Expires;
            public CookieFlags Flags;
        }

        /// <summary>
        /// A URL in parts, as the native library parses and builds it. Service type 1 is http, 2
        /// is https. The strings are native ANSI pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct HttpUrl
        {
            public int nServiceType;
            public uint nServicePort;
            public IntPtr lpszHostName;
            public IntPtr lpszResource;
            public IntPtr lpszParameters;
            public IntPtr lpszUserName;
            public IntPtr lpszPassword;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct HttpTransferStatusEx
        {
            public ulong uiBytesTotal;
            public ulong uiBytesCopied;
            public uint dwBytesPerSecond;
            public uint dwTimeElapsed;
        }

        /// <summary>
        /// An IPv4 or IPv6 address: nFamily is 1 (IPv4) or addressIpv6, followed by the 16
        /// address bytes in network order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct InternetAddress
        {
            public int nFamily;
            public uint dwAddress0;
            public uint dwAddress1;
            public uint dwAddress2;
            public uint dwAddress3;
        }

        public delegate void OnCommandEventHandler(object sender, CommandEventArgs e);
        public delegate void OnErrorEventHandler(object sender, ErrorEventArgs e);
        public delegate void OnProgressEventHandler(object sender, ProgressEventArgs e);
        public delegate void OnRedirectEventHandler(object sender, RedirectEventArgs e);
        public delegate void OnTaskBeginEventHandler(object sender, TaskBeginEventArgs e);
        public delegate void OnTaskEndEventHandler(object sender, TaskEndEventArgs e);
        public delegate void OnTaskRunEventHandler(object sender, TaskRunEventArgs e);

        public class CommandEventArgs : EventArgs
        {
            internal int m_nResult;
            internal string m_strResult;
        }

        public class ErrorEventArgs : EventArgs
        {
            internal int m_nErrorCode;
            internal string m_strDescription;

            public ErrorCode Error { get { return (ErrorCode)m_nErrorCode; } }

            public string Description { get { return m_strDescription; } }
        }

        public class ProgressEventArgs : EventArgs
        {
            internal string m_strResource;
            internal ulong m_nBytesTotal;
            internal ulong m_nBytesCopied;
            internal int m_nPercent;
        }

        public class RedirectEventArgs : EventArgs
        {
            internal string m_strLocation = string.Empty;
        }

        public class TaskBeginEventArgs : EventArgs
        {
            internal uint m_nTaskId;
        }

        public class TaskEndEventArgs : EventArgs
        {
            internal uint m_nTaskId;
            internal uint m_dwElapsed;
            internal uint m_dwError;
        }

        public class TaskRunEventArgs : EventArgs
        {
            internal uint m_nTaskId;
            internal uint m_dwElapsed;
            internal int m_nPercent;
        }

        /// <summary>
        /// The names of the cookies that CookieCount last enumerated, by index.
        /// </summary>
        public class CookieNameArray
        {
            private HttpClient m_client;

            internal CookieNameArray(HttpClient client) { m_client = client; }

            public string this[int index] { get { return m_client.m_strCookieNames[index]; } }
        }

        public class CookieValueArray
        {
            private HttpClient m_client;

            internal CookieValueArray(HttpClient client) { m_client = client; }

            public string this[int index] { get { return m_client.m_strCookieValues[index]; } }
        }
    }

    /// <summary>
    /// The runtime licence key, read by HttpClient from the assembly that creates it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class RuntimeLicenseAttribute : Attribute
    {
        public RuntimeLicenseAttribute(string licenseKey) { LicenseKey = licenseKey; }

        public string LicenseKey { get; private set; }
    }

    /// <summary>
    /// The threading model for every HttpClient that the assembly creates.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ThreadModelAttribute : Attribute
    {
        public ThreadModelAttribute(HttpClient.ThreadingModel threadModel) { ThreadModel = threadModel; }

        public HttpClient.ThreadingModel ThreadModel { get; private set; }
    }
}
