using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;

namespace SocketTools
{
    /// <summary>
    /// HttpClient's option and event constants, its remaining fields and event delegates, the
    /// connection and native-string helpers, and the native imports.
    /// </summary>
    public partial class HttpClient
    {
        private const uint httpOptionFreeThread = 0x00080000;
        private const uint httpOptionPreferIPv6 = 0x00100000;
        private const int addressIpv6 = 2;
        private const uint eventMessage = 0x8000 + 0x100;
        private const uint httpEventCommand = 0x10;
        private const uint httpEventProgress = 0x20;
        private const uint httpEventRedirect = 0x40;
        private const int maxHeaderValue = 4096;
        private const int maxCookiePath = 1024;
        private const int defBufferSize = 8192;

        private bool m_bInitialized;
        private bool m_bDisposed;
        private bool m_bConnected;
        private bool m_bUpdateHeaders;
        private bool m_bAutoRedirect;
        private bool m_bAutoResolve;
        private bool m_bKeepAlive;
        private bool m_bSecure;
        private bool m_bCompression;
        private bool m_bLocalize;
        private bool m_bThrowError;
        private bool m_bTrace;
        private uint m_dwOptions;
        private uint m_dwTraceFlags;
        private uint m_dwLastError;
        private uint m_dwSecureProtocol;
        private uint m_dwTransferRate;
        private uint m_dwTransferTime;
        private ulong m_ulTransferBytes;
        private int m_nTimeZone;
        private int m_nRemotePort;
        private int m_nProxyPort;
        private int m_nProxyType;
        private int m_nFormMethod;
        private int m_nFormType;
        private int m_nResult;
        private int m_nCookies;
        private uint m_nTaskId;
        private ThreadingModel m_threadModel = ThreadingModel.modelSingleThread;
        private IEnumerator m_enumResponse;
        private NativeWindow m_messageWindow;

        /// <summary>
        /// The library's event callback; the delegates are kept in fields while a client exists so
        /// that they are not collected.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void HttpEventProc(IntPtr hClient, uint nEventId, uint dwError, IntPtr dwParam);

        private HttpEventProc m_eventHandler;
        private HttpEventProc m_asyncHandler;

        private EventHandler m_delegateCancel;
        private OnCommandEventHandler m_delegateCommand;
        private EventHandler m_delegateConnect;
        private EventHandler m_delegateDisconnect;
        private OnErrorEventHandler m_delegateError;
        private OnProgressEventHandler m_delegateProgress;
        private EventHandler m_delegateRead;
        private OnRedirectEventHandler m_delegateRedirect;
        private OnTaskBeginEventHandler m_delegateTaskBegin;
        private OnTaskEndEventHandler m_delegateTaskEnd;
        private OnTaskRunEventHandler m_delegateTaskRun;
        private EventHandler m_delegateTimeout;
        private EventHandler m_delegateWrite;

        public CookieNameArray CookieName { get; private set; }

        public CookieValueArray CookieValue { get; private set; }

        public bool SetHeader(string headerName, string headerValue)
        {
            m_dictRequest[headerName] = headerValue;
            return true;
        }

        /// <summary>
        /// Opens the connection that a transfer uses, to the host and port set on the client.
        /// </summary>
        private bool Connect()
        {
            string hostName = m_strHostName.Length > 0 ? ToUnicode(m_strHostName) : m_strHostAddress;

            m_eventHandler = new HttpEventProc(HttpEventHandler);
            m_hClient = HttpConnect(hostName, m_nRemotePort, m_nTimeout, m_dwOptions, m_dwProtocolVersion, m_eventHandler, IntPtr.Zero);
            if (m_hClient == (IntPtr)(-1))
            {
                Error();
                return false;
            }
            return true;
        }

        /// <summary>
        /// The hidden window that the library posts its event messages to while not blocking.
        /// </summary>
        private IntPtr CreateMessageWindow()
        {
            m_messageWindow = new NativeWindow();
            m_messageWindow.CreateHandle(new CreateParams());
            return m_messageWindow.Handle;
        }

        private void DestroyMessageWindow(IntPtr hWnd)
        {
            if (m_messageWindow != null && m_messageWindow.Handle == hWnd)
            {
                m_messageWindow.DestroyHandle();
                m_messageWindow = null;
            }
        }

        /// <summary>
        /// The length in bytes of a native ANSI string, without its terminator.
        /// </summary>
        private int StringLength(IntPtr lpszString)
        {
            int nLength = 0;
            while (Marshal.ReadByte(lpszString, nLength) != 0)
                nLength++;
            return nLength;
        }

        /// <summary>
        /// Copies a native ANSI string into the buffer, at most nMaxLength - 1 bytes of it.
        /// </summary>
        private void CopyString(StringBuilder lpBuffer, IntPtr lpszString, int nMaxLength)
        {
            int nLength = Math.Min(StringLength(lpszString), nMaxLength - 1);
            byte[] arrBytes = new byte[nLength];
            Marshal.Copy(lpszString, arrBytes, 0, nLength);
            lpBuffer.Length = 0;
            lpBuffer.Append(System.Text.Encoding.Default.GetString(arrBytes));
        }

        /// <summary>
        /// The local time zone's offset from UTC, in minutes.
        /// </summary>
        private int GetTimeZoneOffset()
        {
            return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
        }

        private void Fire_OnTaskRun(uint nTaskId, uint dwElapsed, int nPercent)
        {
            if (m_delegateTaskRun != null)
            {
                TaskRunEventArgs e = new TaskRunEventArgs();

                e.m_nTaskId = nTaskId;
                e.m_dwElapsed = dwElapsed;
                e.m_nPercent = nPercent;

                m_delegateTaskRun(this, e);
            }
        }

        private void Fire_OnTimeout()
        {
            if (m_delegateTimeout != null)
                m_delegateTimeout(this, new EventArgs());
        }

        private void Fire_OnWrite()
        {
            if (m_delegateWrite != null)
                m_delegateWrite(this, new EventArgs());
        }

        // Memory blocks that the library hands back are Windows global/local memory.

        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(ref HttpUrl lpDestination, IntPtr lpSource, IntPtr nLength);

        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(byte[] lpDestination, IntPtr lpSource, IntPtr nLength);

        [DllImport("kernel32")]
        static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("kernel32")]
        static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32")]
        static extern int GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32")]
        static extern IntPtr GlobalFree(IntPtr hMem);

        // The native library, one import per entry point called.

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int ValidateLicense(string lpszLicenseKey, ref uint dwLicenseType, ref uint dwLicenseFlags);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpInitializeClass(string lpszLicenseKey, uint dwReserved);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpUninitializeClass();

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetErrorString(uint dwError, [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpszError, int nMaxLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern uint HttpGetLastError();

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern void HttpSetLastError(uint dwError);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetVersionString(StringBuilder lpszVersion, int nMaxLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpEnableTrace(string lpszTraceFile, uint dwTraceFlags);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpDisableTrace();

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpParseUrl(string lpszUrl, int nFlags, ref IntPtr lpUrl);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpCreateUrl(ref HttpUrl lpUrl, int nFlags, StringBuilder lpszUrl, uint nMaxLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetAddress(string lpszAddress, int nAddressFamily, ref InternetAddress lpAddress);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpFormatAddress(ref InternetAddress lpAddress, StringBuilder lpszAddress, int nMaxLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetHostAddress(string lpszHostName, int nAddressFamily, ref InternetAddress lpAddress);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetHostName(ref InternetAddress lpAddress, StringBuilder lpszHostName, int nMaxLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetLocalName(StringBuilder lpszHostName, int nMaxLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetServicePort(string lpszServiceName);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetServiceName(int nPort, StringBuilder lpszServiceName, int nMaxLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr HttpConnect(string lpszHostName, int nHostPort, int nTimeout, uint dwOptions, uint dwVersion, HttpEventProc lpEventProc, IntPtr dwParam);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpDisconnect(IntPtr hClient);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpAttachThread(IntPtr hClient, uint dwFlags);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpIsConnected(IntPtr hClient);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpIsBlocking(IntPtr hClient);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpIsReadable(IntPtr hClient, int nTimeout, ref uint dwAvailable);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpIsWritable(IntPtr hClient, int nTimeout);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpEnableEvents(IntPtr hClient, IntPtr hWnd, uint uMsg);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpDisableEvents(IntPtr hClient);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpEnableCompression(IntPtr hClient, int bEnable);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpSetEncodingType(IntPtr hClient, int nEncodingType);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpSetOption(IntPtr hClient, int nOption, int nValue);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpSetTimeout(IntPtr hClient, int nTimeout);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetPriority(IntPtr hClient);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpSetPriority(IntPtr hClient, int nPriority);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetStatus(IntPtr hClient);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetResultCode(IntPtr hClient);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetResultString(IntPtr hClient, StringBuilder lpszResult, int nMaxLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetSecurityInformation(IntPtr hClient, ref SecurityInfo lpSecurityInfo);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetLocalAddress(IntPtr hClient, int nAddressFamily, ref InternetAddress lpAddress, ref int nPort);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetTransferStatusEx(IntPtr hClient, ref HttpTransferStatusEx lpStatus);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpDeleteHeaders(IntPtr hClient, int nHeaderType);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpSetRequestHeader(IntPtr hClient, string lpszHeader, string lpszValue);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetFirstHeader(IntPtr hClient, int nHeaderType, StringBuilder lpszHeader, ref int nHeaderLength, StringBuilder lpszValue, ref int nValueLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetNextHeader(IntPtr hClient, int nHeaderType, StringBuilder lpszHeader, ref int nHeaderLength, StringBuilder lpszValue, ref int nValueLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpSetCookie(IntPtr hClient, string lpszName, string lpszValue);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetCookie(IntPtr hClient, string lpszName, StringBuilder lpszValue, int nValueLength, StringBuilder lpszPath, int nPathLength, StringBuilder lpszDomain, int nDomainLength, ref SystemTime lpExpires, ref uint dwFlags);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetCookie(IntPtr hClient, string lpszName, StringBuilder lpszValue, int nValueLength, IntPtr lpszPath, int nPathLength, IntPtr lpszDomain, int nDomainLength, IntPtr lpExpires, IntPtr lpdwFlags);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern uint HttpGetFirstCookie(IntPtr hClient, StringBuilder lpszName, ref int nNameLength, StringBuilder lpszValue, ref int nValueLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern uint HttpGetNextCookie(IntPtr hClient, uint dwCookieId, StringBuilder lpszName, ref int nNameLength, StringBuilder lpszValue, ref int nValueLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpAuthenticate(IntPtr hClient, int nAuthType, string lpszUserName, string lpszPassword);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpDestroyForm(IntPtr hForm);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetData(IntPtr hClient, string lpszResource, byte[] lpBuffer, ref uint dwLength, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetData(IntPtr hClient, string lpszResource, ref IntPtr hBuffer, ref uint dwLength, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetFileEx(IntPtr hClient, string lpszLocalFile, string lpszRemoteFile, uint dwOptions, ulong dwOffset);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetFileSizeEx(IntPtr hClient, string lpszFileName, ref ulong dwFileSize);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetFileTime(IntPtr hClient, string lpszFileName, ref SystemTime lpFileTime, int bLocalize);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpOpenFile(IntPtr hClient, string lpszFileName, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpRead(IntPtr hClient, byte[] lpBuffer, int nLength);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpPatchData(IntPtr hClient, string lpszResource, string lpszData, ref IntPtr hBuffer, ref uint dwLength, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpPostData(IntPtr hClient, string lpszResource, byte[] lpInput, uint dwInputLength, byte[] lpOutput, ref int dwOutputLength, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpPostData(IntPtr hClient, string lpszResource, string lpszInput, uint dwInputLength, ref IntPtr hOutput, ref ulong dwOutputLength, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpPostFile(IntPtr hClient, string lpszFileName, string lpszResource, string lpszFieldName, uint dwOffset, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpPostJson(IntPtr hClient, string lpszResource, string lpszJson, ref IntPtr hBuffer, ref uint dwLength, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpPostXml(IntPtr hClient, string lpszResource, string lpszXml, ref IntPtr hBuffer, ref uint dwLength, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpPutData(IntPtr hClient, string lpszResource, byte[] lpBuffer, uint dwLength, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpPutData(IntPtr hClient, string lpszResource, string lpszBuffer, uint dwLength, uint dwOptions);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpPutFileEx(IntPtr hClient, string lpszLocalFile, string lpszRemoteFile, uint dwOptions, ulong dwOffset);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern uint HttpGetTaskError(uint nTaskId);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpGetTaskStatusEx(uint nTaskId, uint dwReserved, ref HttpTransferStatusEx lpStatus);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpTaskAbort(uint nTaskId, uint dwDelay);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpTaskWait(uint nTaskId, uint dwTimeout, uint dwReserved, ref uint dwElapsed, ref uint dwResult);

        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", CharSet = CharSet.Ansi)]
        static extern int HttpTaskWaitAll(uint[] arrTaskIds, int nTasks, uint dwTimeout, uint dwReserved);
    }
}
