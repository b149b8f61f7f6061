/*
 * Manages an HTTP client session held by a native library handle. Properties either store settings
 * or pass them to the live session and cache the result, and the handle value -1 means no session,
 * in which case they fall back to cached fields. All error reporting goes through one Error
 * method, which records the code, can fire events and can throw. Two callback handlers turn native
 * notifications into .NET events. Asynchronous task IDs sit in a synchronized list that the async
 * handler, UpdateTasks and AbortTasks all edit under its SyncRoot lock.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using System.Collections;
using System.Globalization;
using System.Security;
using System.IO;
using System.Web;

namespace SocketTools
{
	public partial class HttpClient : IDisposable
	{
		public int Timeout 
		{ 
			get { return m_nTimeout; }
			set
			{
				// The handle value -1 means no client session; the timeout is then only stored. With
				// a session, the cached value changes only after the native call succeeds.
				if (m_hClient != (IntPtr)(-1) && HttpSetTimeout(m_hClient, value) == -1)
					RaiseError();
				else
					m_nTimeout = value;
			}
		}

		public int TimeZone 
		{ 
			get { return m_nTimeZone; }
			set { m_nTimeZone = value; }
		}

		/// <summary>
		/// Native tracing is touched only after class initialization. If enabling fails, the flag
		/// drops back to false, so reading Trace shows whether tracing really started.
		/// </summary>
		public bool Trace 
		{ 
			get { return m_bTrace; }
			set
			{ 
				m_bTrace = value;
				if (m_bInitialized)
				{
					if (m_bTrace)
					{
						if (HttpEnableTrace(m_strTraceFile, m_dwTraceFlags) == 0)
							m_bTrace = false;
					}
					else
					{
						HttpDisableTrace();
					}
				}
			}
		}

		public string TraceFile 
		{ 
			get { return m_strTraceFile; } 
			// Changing the file while tracing restarts tracing: it is disabled, then enabled again
			// with the new file and the current flags. A failed restart leaves Trace false.
			set 
			{ 
				m_strTraceFile = value; 
				if (m_bInitialized && m_bTrace)
				{
					HttpDisableTrace();
					if (HttpEnableTrace(m_strTraceFile, m_dwTraceFlags) == 0)
						m_bTrace = false;
				}
			}
		}

        public HttpClient.TraceOptions TraceFlags
        {
            get { return((HttpClient.TraceOptions)m_dwTraceFlags); }
            // Same restart rule as TraceFile, applied with the new flag bits.
            set
            {
                m_dwTraceFlags = (uint)value;
                if (m_bInitialized && m_bTrace)
                {
                    HttpDisableTrace();
                    if (HttpEnableTrace(m_strTraceFile, m_dwTraceFlags) == 0)
                        m_bTrace = false;
                }
            }
        }

		public long TransferBytes
		{
			// With a session, the count is read live from the native transfer status and cached.
			// Without one, the last cached count is returned. A failed query throws through
			// RaiseError, and the return of 0 is reached only if the resolved error code is zero.
			get
			{
				if (m_hClient != (IntPtr)(-1))
				{
					HttpClient.HttpTransferStatusEx httpStatus = new HttpClient.HttpTransferStatusEx();
					if (HttpGetTransferStatusEx(m_hClient, ref httpStatus) == -1)
					{
						RaiseError();
						return 0;
					}

					m_ulTransferBytes = httpStatus.uiBytesCopied;
				}
				return (long)m_ulTransferBytes;
			}
		}

		public int TransferRate
		{
			// Same live-or-cached pattern as TransferBytes, using the bytes-per-second field.
			get
			{
				if (m_hClient != (IntPtr)(-1))
				{
					HttpClient.HttpTransferStatusEx httpStatus = new HttpClient.HttpTransferStatusEx();
					if (HttpGetTransferStatusEx(m_hClient, ref httpStatus) == -1)
					{
						RaiseError();
						return 0;
					}

					m_dwTransferRate = httpStatus.dwBytesPerSecond;
				}
				return (int)m_dwTransferRate;
			}
		}

		public int TransferTime
		{
			// Same live-or-cached pattern as TransferBytes, using the elapsed-time field.
			get
			{
				if (m_hClient != (IntPtr)(-1))
				{
					HttpClient.HttpTransferStatusEx httpStatus = new HttpClient.HttpTransferStatusEx();
					if (HttpGetTransferStatusEx(m_hClient, ref httpStatus) == -1)
					{
						RaiseError();
						return 0;
					}

					m_dwTransferTime = httpStatus.dwTimeElapsed;
				}
				return (int)m_dwTransferTime;
			}
		}

		public string URL
		{
			// Rebuilds the full URL from the stored host, port, resource and credentials through
			// the native URL builder. The string parts are copied into unmanaged ANSI memory only
			// for the length of that call.
			get
			{
				HttpClient.HttpUrl url = new HttpClient.HttpUrl();
				string hostName = string.Empty;
				string resource = string.Empty;
				string userName = string.Empty;
				string password = string.Empty;
				int nUrlSize;
                StringBuilder strUrl;

				// The host name is used in preference to the numeric address, and only the name
				// goes through ToUnicode.
				if (m_strHostName.Length > 0)
					hostName = ToUnicode(m_strHostName);
				else
					hostName = m_strHostAddress;

				if (m_strResource.Length > 0)
					resource = ToUnicode(m_strResource);

				if (m_strUserName.Length > 0)
					userName = ToUnicode(m_strUserName);

				if (m_strPassword.Length > 0)
					password = ToUnicode(m_strPassword);

                // The buffer size is the sum of the four parts plus 1024 spare. For example, an
                // 11-char host and a 10-char resource with no credentials give 1045.
                nUrlSize = hostName.Length + resource.Length + userName.Length + password.Length + 1024;

				// Service type 2 is chosen for secure sessions and 1 otherwise; the URL setter
				// maps the same values back.
				if (m_bSecure)
					url.nServiceType = 2;
				else
					url.nServiceType = 1;

				url.nServicePort = (uint)m_nRemotePort;
				url.lpszHostName = Marshal.StringToHGlobalAnsi(hostName);
				url.lpszResource = Marshal.StringToHGlobalAnsi(resource);
				// No separate parameters are passed, because any query string is already part of
				// the stored resource.
				url.lpszParameters = IntPtr.Zero;
				url.lpszUserName = Marshal.StringToHGlobalAnsi(userName);
				url.lpszPassword = Marshal.StringToHGlobalAnsi(password);

                strUrl = new StringBuilder(nUrlSize);
                nUrlSize = HttpCreateUrl(ref url, 4, strUrl, (uint)nUrlSize);

                // The HGlobal copies made above are freed once the native call has written the
                // URL.
                Marshal.FreeHGlobal(url.lpszHostName);
                Marshal.FreeHGlobal(url.lpszResource);
                Marshal.FreeHGlobal(url.lpszUserName);
                Marshal.FreeHGlobal(url.lpszPassword);

                // The native result is turned back into an ordinary .NET string by FromUnicode.
                return FromUnicode(strUrl.ToString());
			}

			set
			{
				IntPtr lpUrl = IntPtr.Zero;

				string hostName = string.Empty;
				string resource = string.Empty;
				string parameters = string.Empty;
				string userName = string.Empty;
				string password = string.Empty;

				int nResult;
                string utfUrl;

                // Check for a relative URL
				if (value.StartsWith("/"))
				{
					// A path starting with '/' replaces only the resource. Host, port, security
					// and credentials keep their current values.
					m_strResource = value;
					return;
				}

                // The value is converted by ToUnicode before parsing. A zero result or a null
                // block throws through RaiseError with InvalidParameter.
                utfUrl = ToUnicode(value);
                nResult = HttpParseUrl(utfUrl, 4, ref lpUrl);
				if (nResult == 0 || lpUrl == IntPtr.Zero)
				{
					RaiseError(LibraryError.InvalidParameter);
					return;
				}

				HttpClient.HttpUrl url = new HttpClient.HttpUrl();
                // The parsed structure is copied out of native memory into a managed HttpUrl,
                // whose string fields are then read as native pointers below.
                CopyMemory(ref url, lpUrl, (IntPtr)Marshal.SizeOf(url));

				// Service type 2 turns on both the secure flag and the secure option bit; any
				// other type clears both.
				if (url.nServiceType == 2)
				{
					m_bSecure = true;
					m_dwOptions |= (uint)HttpOptions.optionSecure;
				}
				else
				{
					m_bSecure = false;
					m_dwOptions &= ~(uint)HttpOptions.optionSecure;
				}

				if (url.lpszHostName != IntPtr.Zero)
				{
					// Each string field is copied with room for its terminator (length + 1) and
					// then decoded by FromUnicode. Fields whose pointer is null stay empty.
					int nHostName = StringLength(url.lpszHostName) + 1;
					StringBuilder sb = new StringBuilder(nHostName);
					CopyString(sb, url.lpszHostName, nHostName);
					hostName = FromUnicode(sb.ToString());
				}

				if (url.lpszResource != IntPtr.Zero)
				{
					int nResource = StringLength(url.lpszResource) + 1;
					StringBuilder sb = new StringBuilder(nResource);
					CopyString(sb, url.lpszResource, nResource);
					resource = FromUnicode(sb.ToString());
				}

				if (url.lpszParameters != IntPtr.Zero)
				{
					int nParams = StringLength(url.lpszParameters) + 1;
					StringBuilder sb = new StringBuilder(nParams);
					CopyString(sb, url.lpszParameters, nParams);
					parameters = FromUnicode(sb.ToString());
				}

				if (url.lpszUserName != IntPtr.Zero)
				{
					int nUserName = StringLength(url.lpszUserName) + 1;
					StringBuilder sb = new StringBuilder(nUserName);
					CopyString(sb, url.lpszUserName, nUserName);
					userName = FromUnicode(sb.ToString());
				}

				if (url.lpszPassword != IntPtr.Zero)
				{
					int nPassword = StringLength(url.lpszPassword) + 1;
					StringBuilder sb = new StringBuilder(nPassword);
					CopyString(sb, url.lpszPassword, nPassword);
					password = FromUnicode(sb.ToString());
				}

				// The host name goes through the HostName property rather than straight into the
				// field.
				HostName = hostName;
				m_nRemotePort = (int)url.nServicePort;

				// Credentials are kept only when the URL has a user name. A password without a
				// user name is dropped, and both fields are cleared.
				if (userName.Length > 0)
				{
					m_strUserName = userName;
					m_strPassword = password;
				}
				else
				{
					m_strUserName = string.Empty;
					m_strPassword = string.Empty;
				}

				// The query is joined back onto the resource. For example, resource '/a' with
				// parameters 'x=1' gives '/a?x=1'.
				if (parameters.Length == 0)
				{
					m_strResource = resource;
				}
				else
				{
					m_strResource = resource + "?" + parameters;
				}

				// The native URL block is released only after every field has been copied out of
				// it.
				LocalFree(lpUrl);
			}
		}

		public string UserAgent
		{
            get
            {
                // A missing header comes back as null and is reported as an empty string.
                string strUserAgent = m_dictRequest["User-Agent"];
                if (strUserAgent == null)
                    return string.Empty;
                return strUserAgent;
            }
            set { m_dictRequest.Add("User-Agent", value); }
		}

		public string UserName 
		{ 
			get { return m_strUserName; } 
			set { m_strUserName = value; } 
		}

		public string Version
		{ 
			get 
			{ 
				// The version string is cached after the first successful read into a 64-char
				// buffer. If the native call returns 0, it stays empty and is queried again on the
				// next read.
				if (m_strVersion.Length == 0)
				{
					StringBuilder sb = new StringBuilder(64);
					if (HttpGetVersionString(sb, 64) > 0)
						m_strVersion = sb.ToString();
				}
				return m_strVersion; 
			}
		}

		/// <summary>
		/// The value -1 marks that no client session exists; members test for it before any native
		/// call on the session.
		/// </summary>
		private IntPtr m_hClient = (IntPtr)(-1);
		/// <summary>
		/// -1 likewise marks no form handle, and a zero window handle means no message window.
		/// Dispose releases each one only when it differs from these values.
		/// </summary>
		private IntPtr m_hForm = (IntPtr)(-1);
		private IntPtr m_hWnd = IntPtr.Zero;
		private bool m_bBlocking = true;

		private string m_strCertName = string.Empty;
		private string m_strCertPassword = string.Empty;
		private string m_strCertStore = string.Empty;
		private string m_strCertUser = string.Empty;
		/// <summary>
		/// Both cookie arrays hold 33 entries, which caps how many cookies EnumCookies records.
		/// </summary>
		private string[] m_strCookieNames = new string[33];
		private string[] m_strCookieValues = new string[33];
		private int m_nEncodingType = 1;
		private string m_strFormAction = string.Empty;
		private string m_strHeaderField = string.Empty;
		private string m_strHostAddress = string.Empty;
        private string m_strHostName = string.Empty;
		private string m_strLastError = string.Empty;
		private string m_strPassword = string.Empty;
		private int m_nPriority = 2;
		private uint m_dwProtocolVersion = 65536u;
		private string m_strProxyHost = string.Empty;
		private string m_strProxyPassword = string.Empty;
		private string m_strProxyUser = string.Empty;
		private string m_strResource = string.Empty;
		private string m_strResult = string.Empty;
		private int m_nTimeout = 20;
		private string m_strTraceFile = string.Empty;
		private string m_strTransferUrl = string.Empty;
		private string m_strUserName = string.Empty;
		private string m_strVersion = string.Empty;

		/// <summary>
		/// The request and cookie dictionaries are pushed to the session by UpdateHeaders type 0,
		/// and the response dictionary is refilled by type 1.
		/// </summary>
		private HttpDictionary m_dictRequest = new HttpDictionary();
		private HttpDictionary m_dictResponse = new HttpDictionary();
		private HttpDictionary m_dictCookie = new HttpDictionary();
		private HttpClient.SecurityInfo m_securityInfo = new HttpClient.SecurityInfo();

		/// <summary>
		/// Task IDs are stored as int. The list is shared with HttpAsyncHandler, so any edit
		/// spanning more than one call takes its SyncRoot lock.
		/// </summary>
		private ArrayList m_listTasks = ArrayList.Synchronized(new ArrayList());

        // Public constructor and destructor

        public HttpClient()
        {
            // The handle fields are set to their no-session values before any step that can throw.
            m_hClient = (IntPtr)(-1);
            m_hForm = (IntPtr)(-1);
            m_hWnd = (IntPtr)0;
            m_bInitialized = false;

            m_nTimeZone = GetTimeZoneOffset();
            CookieName = new HttpClient.CookieNameArray(this);
            CookieValue = new HttpClient.CookieValueArray(this);

            // The license and threading attributes are read from the assembly that called the
            // constructor, not from this one.
            Assembly assembly = Assembly.GetCallingAssembly();
            RuntimeLicenseAttribute licenseAttribute = (RuntimeLicenseAttribute)Attribute.GetCustomAttribute(assembly, typeof(RuntimeLicenseAttribute));

            string strLicenseKey = string.Empty;
            if (licenseAttribute != null)
            {
                strLicenseKey = licenseAttribute.LicenseKey;
                // A non-empty key is validated first, and a failed validation throws. An empty or
                // absent key goes straight to class initialization.
                if (strLicenseKey.Length > 0)
                {
                    uint dwAvail = 0, dwType = 0;
                    if (ValidateLicense(strLicenseKey, ref dwAvail, ref dwType) == 0)
                        RaiseError(2147757793u);
                }
            }

            // A failed initialization does not throw. It only leaves m_bInitialized false, which
            // stops trace changes from reaching the native library.
            if (HttpInitializeClass(strLicenseKey, 0) != 0)
                m_bInitialized = true;

            ThreadModelAttribute modelAttribute = (ThreadModelAttribute)Attribute.GetCustomAttribute(assembly, typeof(ThreadModelAttribute));
            if (modelAttribute != null)
                m_threadModel = modelAttribute.ThreadModel;

            // The free-thread model adds its option bit to m_dwOptions.
            if (m_threadModel == ThreadingModel.modelFreeThread)
                m_dwOptions |= httpOptionFreeThread;
        }

        ~HttpClient()
        {
            // Runs only the unmanaged part of cleanup; managed references are left untouched.
            Dispose(false);
        }

        /// <summary>
        /// Tasks are aborted first, before the session and library are torn down, and this runs on
        /// every call, including from the finalizer. Only the disposing path clears dictionaries
        /// and handlers, while the native release below runs once, guarded by m_bDisposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Ensure that any active tasks are stopped
            AbortTasks();

            if (disposing)
            {
                // When called from Dispose, ensure that references to other managed
                // objects are released right away (typically this would include object references,
                // delegate instances and the like).

                m_dictRequest.Clear();
                m_dictResponse.Clear();
                m_dictCookie.Clear();
                m_enumResponse = null;
                m_eventHandler = null;
                m_asyncHandler = null;
            }

            if (m_bDisposed == false)
            {
                if (m_hClient != (IntPtr)(-1))
                {
                    // The session is detached from the thread before disconnecting. The handle is
                    // then reset to -1 so later members see no session.
                    HttpAttachThread(m_hClient, 0);
                    HttpDisconnect(m_hClient);
                    m_hClient = (IntPtr)(-1);
                }

                if (m_hForm != (IntPtr)(-1))
                {
                    HttpDestroyForm(m_hForm);
                    m_hForm = (IntPtr)(-1);
                }

                if (m_hWnd != (IntPtr)0)
                {
                    DestroyMessageWindow(m_hWnd);
                    m_hWnd = (IntPtr)0;
                }

                if (m_bTrace == true)
                {
                    HttpDisableTrace();
                    m_bTrace = false;
                }

                // Class uninitialization comes last, after every handle that depends on it has
                // been released.
                if (m_bInitialized == true)
                {
                    HttpUninitializeClass();
                    m_bInitialized = false;
                }

                m_dwLastError = 0;
                m_bDisposed = true;
            }
        }

        // User-callable version of Dispose
        public void Dispose()
        {
            Dispose(true);
            // Remove me from the Finalization queue 
            GC.SuppressFinalize(this);
        }

		// Private methods

		private void Error(uint dwError, bool bThrowError, bool bFireEvent)
		{
			// A zero dwError means the code is taken from the library's last error instead.
			if (dwError != 0)
				m_dwLastError = dwError;
			else
				m_dwLastError = HttpGetLastError();

			// An invalid-handle error while no session exists is reported as NotConnected.
			if (m_dwLastError == LibraryError.InvalidHandle && m_hClient == (IntPtr)(-1))
				m_dwLastError = LibraryError.NotConnected;

			// Cancel and timeout codes fire their own events instead of OnError. Any other code
			// fetches a message of up to 256 chars for OnError.
			if (bFireEvent && m_dwLastError != 0)
			{
				switch(m_dwLastError)
				{
					case LibraryError.OperationCanceled:
						Fire_OnCancel();
						break;

					case LibraryError.OperationTimeout:
						Fire_OnTimeout();
						break;

					default:
						StringBuilder lpszMessage = new StringBuilder(256);
						HttpGetErrorString(m_dwLastError, lpszMessage, 256);
						Fire_OnError(m_dwLastError, lpszMessage.ToString());
						break;
				}
			}
			
			// Nothing is thrown when the resolved code is zero, even if bThrowError is set.
			if (m_dwLastError != 0 && bThrowError)
				throw new HttpClientException((int)m_dwLastError);
		}

		/// <summary>
		/// These two overloads always fire events and throw only when m_bThrowError is set.
		/// </summary>
		private void Error(uint dwError)
		{
			Error(dwError, m_bThrowError, true);
		}

		private void Error()
		{
			Error(0, m_bThrowError, true);
		}

		/// <summary>
		/// RaiseError throws for any non-zero code and never fires events.
		/// </summary>
		private void RaiseError(uint dwError)
		{
			Error(dwError, true, false);
		}

		private void RaiseError()
		{
			Error(0, true, false);
		}

        /// <summary>
        /// Encodes the text as UTF-8 and reads those bytes back with the default encoding. When
        /// that encoding is a single-byte code page, each UTF-8 byte becomes one char, so later
        /// ANSI marshalling hands the native side UTF-8 bytes. Null or empty input gives an empty
        /// string.
        /// </summary>
        private string ToUnicode(string utf16String)
        {
            if (utf16String == null)
                return string.Empty;

            if (utf16String.Length > 0)
            {
                byte[] arrBytes = System.Text.Encoding.Unicode.GetBytes(utf16String);
                byte[] mBytes = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.UTF8, arrBytes);
                return (System.Text.Encoding.Default.GetString(mBytes));
            }

            return string.Empty;
        }

        /// <summary>
        /// Reverses ToUnicode: the chars are encoded with the default encoding and those bytes are
        /// decoded as UTF-8. Null or empty input gives an empty string.
        /// </summary>
        private string FromUnicode(string utf8String)
        {
            if (utf8String == null)
                return string.Empty;

            if (utf8String.Length > 0)
            {
                byte[] arrBytes = System.Text.Encoding.Default.GetBytes(utf8String);
                return (System.Text.Encoding.UTF8.GetString(arrBytes));
            }

            return string.Empty;
        }

		/// <summary>
		/// Returns false without touching dateTime when the year, month or day is zero. Otherwise
		/// it builds the DateTime from every field, including milliseconds.
		/// </summary>
		private bool ConvertSystemTime(ref HttpClient.SystemTime sysTime, ref DateTime dateTime)
		{
			if (sysTime.wYear == 0 ||
				sysTime.wMonth == 0 ||
				sysTime.wDay == 0)
			{
				return false;
			}

			dateTime = new DateTime(sysTime.wYear,
									sysTime.wMonth,
									sysTime.wDay,
									sysTime.wHour,
									sysTime.wMinute,
									sysTime.wSecond,
									sysTime.wMilliseconds);

			return true;
		}

		/// <summary>
		/// Same zero check as above. The result is formatted with the general 'G' pattern of the
		/// current culture.
		/// </summary>
		private bool ConvertSystemTime(ref HttpClient.SystemTime sysTime, ref string strTime)
		{
			if (sysTime.wYear == 0 ||
				sysTime.wMonth == 0 ||
				sysTime.wDay == 0)
			{
				return false;
			}

			DateTime dtDateTime = new DateTime(sysTime.wYear,
											   sysTime.wMonth,
											   sysTime.wDay,
											   sysTime.wHour,
											   sysTime.wMinute,
											   sysTime.wSecond,
											   sysTime.wMilliseconds);

			strTime = dtDateTime.ToString("G");
			return true;
		}

		private bool IsResourceUrl(string strFileName)
		{
			if (strFileName == null || strFileName.Length == 0)
				return false;

			if (string.Compare(strFileName, 0, "http://", 0, 7, true, CultureInfo.InvariantCulture) != 0 && 
				string.Compare(strFileName, 0, "https://", 0, 8, true, CultureInfo.InvariantCulture) != 0)
			{
				return false;
			}

			// Assigning URL is a side effect: a matching name replaces the client's host, port,
			// resource, security and credentials. A parse failure throws inside the setter and is
			// turned into false here.
			try
			{
				URL = strFileName;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Walks the session's cookies with first/next calls, copying each name and value into the
		/// two arrays and counting them in m_nCookies. The count is reset to 0 before the walk
		/// starts.
		/// </summary>
		private int EnumCookies()
		{
            StringBuilder strName = new StringBuilder(256);
            StringBuilder strValue = new StringBuilder(1024);
            int cchNameLength = 256;
            int cchValueLength = 1024;

			m_nCookies = 0;
            uint dwCookieId = HttpGetFirstCookie(m_hClient, strName, ref cchNameLength, strValue, ref cchValueLength);
			if (dwCookieId == 0)
				return 0;

			// The walk stops when the 33-entry arrays are full.
			while (dwCookieId != 0 && m_nCookies < m_strCookieNames.Length)
			{
				m_strCookieNames[m_nCookies] = strName.ToString();
				m_strCookieValues[m_nCookies] = strValue.ToString();
				m_nCookies++;

                // The lengths are passed by reference, so they are reset to the full buffer sizes
                // before each next call.
                cchNameLength = 256;
                cchValueLength = 1024;
                dwCookieId = HttpGetNextCookie(m_hClient, dwCookieId, strName, ref cchNameLength, strValue, ref cchValueLength);
			}
			
			return m_nCookies;
		}

		/// <summary>
		/// Refreshes the numeric result and its text; the text stays empty if the native call
		/// returns 0 or less. Without a session, nothing changes.
		/// </summary>
		private void UpdateResultCode()
		{
			if (m_hClient == (IntPtr)(-1))
				return;

			m_nResult = HttpGetResultCode(m_hClient);
			m_strResult = string.Empty;

			StringBuilder strResultString = new StringBuilder(1024);
			if (HttpGetResultString(m_hClient, strResultString, 1024) > 0)
				m_strResult = strResultString.ToString();
		}

		private void UpdateHeaders(uint nHeaderType)
		{
			if (m_hClient == (IntPtr)(-1))
				return;

            // Type 0 runs before a request. Both header sets are cleared and rebuilt from the
            // request and cookie dictionaries, credentials are applied, old response headers are
            // dropped, and m_bUpdateHeaders is set.
            switch (nHeaderType)
            {
                case 0:
                    HttpDeleteHeaders(m_hClient, 0);
                    HttpDeleteHeaders(m_hClient, 1);

                    foreach (DictionaryEntry dictItem in m_dictRequest)
                        HttpSetRequestHeader(m_hClient, (string)dictItem.Key, (string)dictItem.Value);

                    foreach (DictionaryEntry dictItem in m_dictCookie)
                        HttpSetCookie(m_hClient, (string)dictItem.Key, (string)dictItem.Value);

                    HttpAuthenticate(m_hClient, 1, m_strUserName, m_strPassword);

                    m_dictResponse.Clear();
                    m_bUpdateHeaders = true;
                    break;

                // Type 1 reads response headers until the native call returns non-zero, and a
                // repeated name keeps its last value. Any other type value does nothing.
                case 1:
                    StringBuilder strHeaderName = new StringBuilder(256);
                    StringBuilder strHeaderValue = new StringBuilder(maxHeaderValue);
                    int cchHeaderName = 256;
                    int cchHeaderValue = maxHeaderValue;

                    m_dictResponse.Clear();

                    int nResult = HttpGetFirstHeader(m_hClient, 1, strHeaderName, ref cchHeaderName, strHeaderValue, ref cchHeaderValue);
                    while (nResult == 0)
                    {
                        m_dictResponse[strHeaderName.ToString()] = strHeaderValue.ToString();

                        // The lengths are passed by reference, so they are reset to the full
                        // buffer sizes before each next call.
                        cchHeaderName = 256;
                        cchHeaderValue = maxHeaderValue;
                        nResult = HttpGetNextHeader(m_hClient, 1, strHeaderName, ref cchHeaderName, strHeaderValue, ref cchHeaderValue);
                    }
                    m_bUpdateHeaders = false;
                    break;
            }
		}

		/// <summary>
		/// An empty name clears only m_strTransferUrl and keeps the stored resource. Otherwise the
		/// resource is stored and the full transfer URL is rebuilt for progress events.
		/// </summary>
		private void UpdateResource(string resourceName)
		{
			if (resourceName == null || resourceName.Length == 0)
			{
				m_strTransferUrl = string.Empty;
				return;
			}

			m_strResource = resourceName;

			HttpClient.HttpUrl url = new HttpClient.HttpUrl();
			// The buffer is the sum of the four lengths plus 1024. For example, a 9-char host and
			// a 12-char resource with no credentials give 1045.
			int nUrlSize = m_strHostName.Length + m_strResource.Length + m_strUserName.Length + m_strPassword.Length + 1024;
			
			if (m_bSecure)
				url.nServiceType = 2;
			else
				url.nServiceType = 1;

			url.nServicePort = (uint)m_nRemotePort;
			// Unlike the URL getter, these fields are marshalled as they are, without ToUnicode.
			url.lpszHostName = Marshal.StringToHGlobalAnsi(m_strHostName);
			url.lpszResource = Marshal.StringToHGlobalAnsi(m_strResource);
			url.lpszParameters = IntPtr.Zero;
			url.lpszUserName = Marshal.StringToHGlobalAnsi(m_strUserName);
			url.lpszPassword = Marshal.StringToHGlobalAnsi(m_strPassword);
            
            StringBuilder strUrl = new StringBuilder(nUrlSize);
			nUrlSize = HttpCreateUrl(ref url, 4, strUrl, (uint)nUrlSize);

			Marshal.FreeHGlobal(url.lpszHostName);
			Marshal.FreeHGlobal(url.lpszResource);
			Marshal.FreeHGlobal(url.lpszUserName);
			Marshal.FreeHGlobal(url.lpszPassword);

			m_strTransferUrl = strUrl.ToString();
		}

		/// <summary>
		/// Keeps only tasks whose error state is active or suspended and drops the rest. The array
		/// has one spare slot, so it is never zero-length.
		/// </summary>
		private void UpdateTasks()
		{
			lock (m_listTasks.SyncRoot)
			{
				uint[] arrTasks = new uint[m_listTasks.Count + 1];

				int nTasks = 0;
				foreach (int nTaskId in m_listTasks)
				{
					uint dwError = HttpGetTaskError((uint)nTaskId);
					if (dwError == LibraryError.TaskActive ||
						dwError == LibraryError.TaskSuspended)
					{
						arrTasks[nTasks++] = (uint)nTaskId;
					}
				}

				m_listTasks.Clear();

				for (int nIndex = 0; nIndex < nTasks; nIndex++)
					m_listTasks.Add((int)arrTasks[nIndex]);
			}
		}

		/// <summary>
		/// Aborts every listed task and empties the list inside the lock, then waits for the
		/// aborted tasks with 10000 passed as the wait limit.
		/// </summary>
		private void AbortTasks()
		{
			uint[] arrTasks = null;
			int nTasks = 0;

			lock (m_listTasks.SyncRoot)
			{
				arrTasks = new uint[m_listTasks.Count + 1];

				foreach (int nTaskId in m_listTasks)
				{
					arrTasks[nTasks++] = (uint)nTaskId;
					HttpTaskAbort((uint)nTaskId, 0);
				}

				m_listTasks.Clear();
			}

			// The wait runs after the lock is released, so HttpAsyncHandler, which takes the same
			// lock to remove ended tasks, is not held off during it.
			if (nTasks > 0)
			{
				HttpTaskWaitAll(arrTasks, nTasks, 10000, 0);
			}
		}

        // Event helper functions

		private void Fire_OnCancel()
		{
			if (m_delegateCancel != null)
				m_delegateCancel(this, new EventArgs());
		}

		private void Fire_OnConnect()
		{
			if (m_delegateConnect != null)
				m_delegateConnect(this, new EventArgs());
		}

		private void Fire_OnDisconnect()
		{
			if (m_delegateDisconnect != null)
				m_delegateDisconnect(this, new EventArgs());
		}

		private void Fire_OnCommand(int nResult, string strResult)
		{
			if (m_delegateCommand != null)
			{
				CommandEventArgs e = new CommandEventArgs();

				e.m_nResult = nResult;
				e.m_strResult = strResult;

				m_delegateCommand(this, e);
			}
		}

		private void Fire_OnError(uint dwError, string strDescription)
		{
			if (m_delegateError != null)
			{
				ErrorEventArgs e = new ErrorEventArgs();

				// Only the low 16 bits of the code reach the event. For example, 0x80071234
				// becomes 0x1234.
				e.m_nErrorCode = (int)dwError & 0xFFFF;
				e.m_strDescription = strDescription;

				m_delegateError(this, e);
			}
		}

		private void Fire_OnProgress(string strResource, ulong nBytesTotal, ulong nBytesCopied)
		{
			// Percent is copied over total, capped at 100; for example, 500 of 2000 gives 25. A
			// zero total gives 100 when nothing was copied and 0 otherwise.
			int nPercentComplete = 0;

			if (nBytesTotal == 0)
			{
				if (nBytesCopied == 0)
					nPercentComplete = 100;
			}
			else
			{
				nPercentComplete = (int)((100.0 * nBytesCopied) / nBytesTotal);
				if (nPercentComplete > 100)
					nPercentComplete = 100;
			}

			if (m_delegateProgress != null)
			{
				ProgressEventArgs e = new ProgressEventArgs();

				// The event carries m_strTransferUrl as its resource.
				e.m_strResource = m_strTransferUrl;
				e.m_nBytesTotal = nBytesTotal;
				e.m_nBytesCopied = nBytesCopied;
				e.m_nPercent = nPercentComplete;

				m_delegateProgress(this, e);
			}
		}

		private void Fire_OnRead()
		{
			if (m_delegateRead != null)
				m_delegateRead(this, new EventArgs());
		}

		private void Fire_OnRedirect()
		{
			if (m_delegateRedirect != null)
			{
				RedirectEventArgs e = new RedirectEventArgs();

				// The redirect target is read from the response's Location header.
				GetHeader("Location", ref e.m_strLocation);

				m_delegateRedirect(this, e);
			}
		}

		private void Fire_OnTaskBegin(uint nTaskId)
		{
			if (m_delegateTaskBegin != null)
			{
				TaskBeginEventArgs e = new TaskBeginEventArgs();

				e.m_nTaskId = nTaskId;

				m_delegateTaskBegin(this, e);
			}
		}

		private void Fire_OnTaskEnd(uint nTaskId, uint dwElapsed, uint dwError)
		{
			if (m_delegateTaskEnd != null)
			{
				TaskEndEventArgs e = new TaskEndEventArgs();

				e.m_nTaskId = nTaskId;
				e.m_dwElapsed = dwElapsed;
				e.m_dwError = dwError;

				m_delegateTaskEnd(this, e);
			}

		}

		/// <summary>
		/// Maps session notifications to events. Event 1 is the connect result, 2 fires
		/// OnDisconnect, 4 fires OnRead and 8 fires OnWrite.
		/// </summary>
		private void HttpEventHandler(IntPtr hClient, uint nEventId, uint dwError, IntPtr dwParam)
		{
			switch(nEventId)
			{
				case 1:
					if (dwError == 0)
					{
						m_bConnected = true;
						
						// A fresh structure with dwSize set to its own size is passed to the
						// security query.
						m_securityInfo = new SecurityInfo();
						m_securityInfo.dwSize = (uint)Marshal.SizeOf(m_securityInfo);
						HttpGetSecurityInformation(m_hClient, ref m_securityInfo);

						Fire_OnConnect();
					}
					else
					{
						// A failed connect disconnects first, then reports the error by firing
						// events without throwing.
						Disconnect();
						Error(dwError, false, true);
					}
					break;

				case 2:
					Fire_OnDisconnect();
					break;

				// Event 3 is ignored.
				case 3:
					break;

				case 4:
					Fire_OnRead();
					break;

				case 8:
					Fire_OnWrite();
					break;

				default:
					// Command, progress and redirect IDs are compared against their named values
					// in the default branch.
					if (nEventId == httpEventCommand)
					{
						UpdateResultCode();
						Fire_OnCommand(m_nResult, m_strResult);
					}
					else if (nEventId == httpEventProgress)
					{
						HttpClient.HttpTransferStatusEx httpStatus = new HttpClient.HttpTransferStatusEx();

						// If the status query fails, no progress event fires.
						if (HttpGetTransferStatusEx(m_hClient, ref httpStatus) == -1)
							return;

						Fire_OnProgress(m_strTransferUrl, httpStatus.uiBytesTotal, httpStatus.uiBytesCopied);
					}
					else if (nEventId == httpEventRedirect)
					{
						Fire_OnRedirect();
					}
					break;
			}
		}

		private void HttpAsyncHandler(IntPtr hClient, uint nEventId, uint dwError, IntPtr dwParam)
		{
			// The task ID arrives in dwParam.
			uint nTaskId = (uint)dwParam.ToInt32();

			switch(nEventId)
			{
				case 1:
					Fire_OnTaskBegin(nTaskId);
					break;

				case 2:
					uint dwElapsed, dwResult;
				
					dwElapsed = dwResult = 0;
					// A wait with zero limits collects the ended task's elapsed time and result
					// before the event fires. The task is then removed from the list under the
					// same lock that AbortTasks and UpdateTasks use.
					HttpTaskWait(nTaskId, 0, 0, ref dwElapsed, ref dwResult);

					Fire_OnTaskEnd(nTaskId, dwElapsed, dwResult);

					lock (m_listTasks.SyncRoot)
						m_listTasks.Remove((int)nTaskId);

					break;

				default:
					// Only progress events are handled here. The percent follows the same rule as
					// Fire_OnProgress but is read from the task's own status.
					if (nEventId != httpEventProgress)
						break;

					dwElapsed = dwResult = 0;
					HttpTaskWait(nTaskId, 0, 0, ref dwElapsed, ref dwResult);

					HttpClient.HttpTransferStatusEx httpStatus = new HttpClient.HttpTransferStatusEx();
                    int nPercentComplete = 0;

					HttpGetTaskStatusEx(nTaskId, 0, ref httpStatus);
                    if (httpStatus.uiBytesTotal == 0)
                    {
                        if (httpStatus.uiBytesCopied == 0)
                            nPercentComplete = 100;
                    }
                    else
                    {
                        nPercentComplete = (int)((100.0 * httpStatus.uiBytesCopied) / httpStatus.uiBytesTotal);
                        if (nPercentComplete > 100)
                            nPercentComplete = 100;
                    }

					Fire_OnTaskRun(nTaskId, dwElapsed, nPercentComplete);
					break;
			}
		}
	}
}
