/*
 * Provides the transfer, header, cookie and setup methods of HttpClient, each a thin wrapper over
 * a native HTTP client handle kept in m_hClient, where (IntPtr)(-1) means no session. Most
 * transfer methods follow one sequence: record the resource, run UpdateHeaders(0), open a session
 * through Connect when none exists, call the native routine, then call UpdateResultCode and
 * Disconnect if they opened the session themselves, and only after that check the result. Native
 * routines that return data hand back a global memory handle that the method locks, copies from,
 * unlocks and frees. Headers and cookies come from m_dictResponse and m_dictCookie, after
 * UpdateHeaders(1) whenever m_bUpdateHeaders is set. Transfer overloads that omit the resource
 * name pass m_strResource.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;

namespace SocketTools
{
	public partial class HttpClient : IDisposable
	{
		/// <summary>
		/// Ends the session and clears the connection state. It may be called with no session open,
		/// and then only the pending header step, the window cleanup and the field reset run. The
		/// statistics of the last transfer are read before the handle is closed, so
		/// m_ulTransferBytes, m_dwTransferRate and m_dwTransferTime keep their values after the
		/// disconnect.
		/// </summary>
		public void Disconnect()
		{
			// GetFileSize and GetFileTime set m_bUpdateHeaders after a request, so the pending
			// UpdateHeaders(1) has to run here while the handle still exists.
			if (m_bUpdateHeaders) UpdateHeaders(1);

			if (m_hClient != (IntPtr)(-1))
			{
				HttpAttachThread(m_hClient, 0);

				if (m_hClient != (IntPtr)(-1))
				{
					HttpTransferStatusEx statusEx = new HttpTransferStatusEx();

					// Statistics are copied only when the status query succeeds; otherwise the
					// values from the previous transfer remain.
					if (HttpGetTransferStatusEx(m_hClient, ref statusEx) != -1)
					{
						m_ulTransferBytes = statusEx.uiBytesCopied;
						m_dwTransferRate = statusEx.dwBytesPerSecond;
						m_dwTransferTime = statusEx.dwTimeElapsed;
					}
				}

				HttpDisconnect(m_hClient);
			}

			if (m_hWnd != IntPtr.Zero) DestroyMessageWindow(m_hWnd);

			// Every method in this class tests for (IntPtr)(-1), so after this reset the next
			// transfer opens a new connection through Connect.
			m_hClient = (IntPtr)(-1);
			m_hWnd = IntPtr.Zero;
			m_strTransferUrl = String.Empty;
			m_bConnected = false;
		}

		/// <summary>
		/// Asks the native client first for the value, path, domain, expiry and flags, and falls
		/// back to m_dictCookie when that lookup fails. Returns false only when both sources lack
		/// the cookie, and in that case cookieInfo is left untouched.
		/// </summary>
		public bool GetCookie(string cookieName, ref HttpCookie cookieInfo)
		{
			// The capacities given to the builders here (1024, maxCookiePath, 128) must match the
			// sizes passed to HttpGetCookie below, because the native side is told how much room
			// each builder has.
			StringBuilder strValue = new StringBuilder(1024);
			StringBuilder strPath = new StringBuilder(maxCookiePath);
			StringBuilder strDomain = new StringBuilder(128);
			SystemTime expires = new SystemTime();
			uint dwFlags = 0;

			if (m_bUpdateHeaders) UpdateHeaders(1);

			int iResult = HttpGetCookie(m_hClient, cookieName,
				strValue, 1024,
				strPath, maxCookiePath,
				strDomain, 128,
				ref expires, ref dwFlags);

			// A nonzero result means the native lookup found the cookie and filled all five
			// outputs.
			if (iResult != 0)
			{
				cookieInfo.Name = cookieName;
				cookieInfo.Value = strValue.ToString();
				cookieInfo.Path = strPath.ToString();
				cookieInfo.Domain = strDomain.ToString();
				ConvertSystemTime(ref expires, ref cookieInfo.Expires);
				cookieInfo.Flags = (CookieFlags)dwFlags;
			}
			else
			{
				// A null result from m_dictCookie means the name is not stored there either.
				string val = m_dictCookie[cookieName];

				if (val == null)
				{
					return false;
				}

				cookieInfo.Name = cookieName;
				cookieInfo.Value = val;
				cookieInfo.Path = String.Empty;
				cookieInfo.Domain = String.Empty;
				// The dictionary keeps only values, so path and domain are empty, and expiry and
				// flags get fixed values.
				cookieInfo.Expires = new DateTime(2029, 1, 1, 0, 0, 0);
				cookieInfo.Flags = CookieFlags.cookieDefault;
			}

			return true;
		}

		/// <summary>
		/// Checks the sources in the reverse order of the other overload: m_dictCookie first, and
		/// the native lookup only on a miss. The native call asks only for the value, in a
		/// 1024-character builder, and passes IntPtr.Zero for the other outputs. cookieValue
		/// becomes empty and the result is false only when both sources miss.
		/// </summary>
		public bool GetCookie(string cookieName, ref string cookieValue)
		{
			if (m_bUpdateHeaders) UpdateHeaders(1);

			cookieValue = m_dictCookie[cookieName];

			if (cookieValue == null)
			{
				StringBuilder strValue = new StringBuilder(1024);

				if (m_bUpdateHeaders) UpdateHeaders(1);

				if (HttpGetCookie(m_hClient, cookieName,
					strValue, 1024,
					IntPtr.Zero, 0,
					IntPtr.Zero, 0,
					IntPtr.Zero,
					IntPtr.Zero) == 0)
				{
					cookieValue = String.Empty;
					return false;
				}

				cookieValue = strValue.ToString();
			}

			return true;
		}

		/// <summary>
		/// Downloads into a caller-supplied array. On entry length is the requested byte count; on
		/// return it is the number of bytes received. It is zeroed before any work, so every false
		/// return reports 0.
		/// </summary>
		public bool GetData(string fileName, byte[] buffer, ref int length, HttpTransferOptions options)
		{
			uint dwLength = (uint)length;
			bool bDisconnect = false;

			// Clamps the request to the array size. A length of 8192 with a 4096-byte array asks
			// for 4096. A negative length such as -1 becomes 4294967295 as a uint and is clamped
			// the same way.
			if (dwLength > buffer.Length) dwLength = (uint)buffer.Length;
			length = 0;

			UpdateResource(fileName);
			UpdateHeaders(0);

			// With no open session, Connect is tried only after initialization. Its return value
			// decides whether this call closes the connection again afterwards, so a session the
			// caller opened earlier stays open.
			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				// When IsResourceUrl reports that fileName is a URL, m_strResource replaces it for
				// the native call.
				if (IsResourceUrl(fileName)) fileName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpGetData(m_hClient, ToUnicode(fileName),
				buffer, ref dwLength, (uint)options);

			// UpdateResultCode has to run before Disconnect, because Disconnect resets m_hClient
			// to (IntPtr)(-1).
			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			// The error check comes after the disconnect, so a failed transfer still closes a
			// session opened by this call.
			if (iResult == -1)
			{
				Error();
				return false;
			}

			length = (int)dwLength;
			return true;
		}

		public bool GetData(string fileName, byte[] buffer, ref int length)
		{
			return GetData(fileName, buffer, ref length,
				HttpTransferOptions.transferDefault);
		}

		/// <summary>
		/// The stream must be writable and seekable. It is truncated before the transfer, so it
		/// stays empty on failure or on an empty response, and it is rewound at the end so the
		/// caller reads from the start. memStream.GetBuffer throws UnauthorizedAccessException when
		/// the stream's buffer is not exposable, so such a stream cannot be used here.
		/// </summary>
		public bool GetData(string fileName, MemoryStream memStream, HttpTransferOptions options)
		{
			IntPtr hBufferHandle = IntPtr.Zero;
			uint dwLength = 0;
			bool bDisconnect = false;

			if (memStream == null) throw new ArgumentNullException();
			if (!memStream.CanWrite || !memStream.CanSeek) throw new NotSupportedException();

			memStream.SetLength(0);

			UpdateResource(fileName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(fileName)) fileName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpGetData(m_hClient, ToUnicode(fileName),
				ref hBufferHandle, ref dwLength, (uint)options);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			if (hBufferHandle != IntPtr.Zero)
			{
				IntPtr pBuffer = GlobalLock(hBufferHandle);

				if (dwLength != 0)
				{
					// SetLength has to come before GetBuffer so that the underlying array holds at
					// least dwLength bytes for CopyMemory.
					memStream.SetLength(dwLength);
					CopyMemory(memStream.GetBuffer(), pBuffer, (IntPtr)dwLength);
				}

				// This method frees the handle the native call returned, and it does so even when
				// the block was empty.
				GlobalUnlock(hBufferHandle);
				GlobalFree(hBufferHandle);
			}

			memStream.Seek(0, SeekOrigin.Begin);
			return true;
		}

		public bool GetData(string fileName, MemoryStream memStream)
		{
			return GetData(fileName, memStream,
				HttpTransferOptions.transferDefault);
		}

		public bool GetData(byte[] buffer, ref int length)
		{
			return GetData(m_strResource, buffer, ref length,
				HttpTransferOptions.transferDefault);
		}

		/// <summary>
		/// Returns the response as text by converting exactly dwLength bytes through the system
		/// ANSI code page. buffer is empty on failure or when no data arrives. The shorter
		/// overloads pass transferConvert, not transferDefault.
		/// </summary>
		public bool GetData(string fileName, ref string buffer, HttpTransferOptions options)
		{
			IntPtr hBufferHandle = IntPtr.Zero;
			uint dwLength = 0;
			bool bDisconnect = false;

			buffer = String.Empty;

			UpdateResource(fileName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(fileName)) fileName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpGetData(m_hClient, ToUnicode(fileName),
				ref hBufferHandle, ref dwLength, (uint)options);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			if (hBufferHandle != IntPtr.Zero)
			{
				IntPtr pBuffer = GlobalLock(hBufferHandle);

				if (dwLength != 0) buffer = Marshal.PtrToStringAnsi(pBuffer, (int)dwLength);

				GlobalUnlock(hBufferHandle);
				GlobalFree(hBufferHandle);
			}

			return true;
		}

		public bool GetData(string fileName, ref string buffer)
		{
			return GetData(fileName, ref buffer, HttpTransferOptions.transferConvert);
		}

		public bool GetData(ref string buffer)
		{
			return GetData(m_strResource, ref buffer,
				HttpTransferOptions.transferConvert);
		}

		/// <summary>
		/// Writes the remote resource to localFile. offset is passed as an unsigned 64-bit value.
		/// The shorter overloads start at offset 0 and fill in transferDefault or m_strResource.
		/// </summary>
		public bool GetFile(string localFile, string remoteFile, HttpTransferOptions options, long offset)
		{
			bool bDisconnect = false;

			UpdateResource(remoteFile);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(remoteFile)) remoteFile = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpGetFileEx(m_hClient, ToUnicode(localFile),
				ToUnicode(remoteFile), (uint)options, (ulong)offset);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			return true;
		}

		public bool GetFile(string localFile, string remoteFile, HttpTransferOptions options)
		{
			return GetFile(localFile, remoteFile, options, 0);
		}

		public bool GetFile(string localFile, HttpTransferOptions options)
		{
			return GetFile(localFile, m_strResource, options, 0);
		}

		public bool GetFile(string localFile, string remoteFile)
		{
			return GetFile(localFile, remoteFile, HttpTransferOptions.transferDefault, 0);
		}

		public bool GetFile(string localFile)
		{
			return GetFile(localFile, m_strResource, HttpTransferOptions.transferDefault, 0);
		}

		/// <summary>
		/// Unlike the transfer methods, it opens no session itself and passes m_hClient as it
		/// stands. After a successful query it sets m_bUpdateHeaders, so the next header or cookie
		/// read runs UpdateHeaders(1). It also disconnects when HttpIsConnected reports that the
		/// session has closed.
		/// </summary>
		public bool GetFileSize(string fileName, ref int fileSize)
		{
			ulong nSize = 0;

			fileSize = 0;

			UpdateResource(fileName);
			UpdateHeaders(0);

			if (HttpGetFileSizeEx(m_hClient, ToUnicode(fileName), ref nSize) == -1)
			{
				Error();
				return false;
			}

			m_bUpdateHeaders = true;

			if (HttpIsConnected(m_hClient) == 0) Disconnect();

			// This range check runs after the disconnect. A 3 GB resource reports 3221225472,
			// which is above int.MaxValue (2147483647), so the exception is thrown with fileSize
			// still 0. The long overload returns such sizes.
			if (nSize > int.MaxValue)
				throw new OverflowException("File size exceeds maximum value of a signed integer");

			fileSize = (int)nSize;
			return true;
		}

		/// <summary>
		/// Same steps as the int overload, but the unsigned size is cast to long without a range
		/// check.
		/// </summary>
		public bool GetFileSize(string fileName, ref long fileSize)
		{
			ulong nSize = 0;

			fileSize = 0;

			UpdateResource(fileName);
			UpdateHeaders(0);

			if (HttpGetFileSizeEx(m_hClient, ToUnicode(fileName), ref nSize) == -1)
			{
				Error();
				return false;
			}

			m_bUpdateHeaders = true;

			if (HttpIsConnected(m_hClient) == 0) Disconnect();

			fileSize = (long)nSize;
			return true;
		}

		/// <summary>
		/// localDate becomes the flag 1 or 0 for the native call. On failure fileDate is left
		/// unchanged. The same post-request steps as GetFileSize follow: the header update is
		/// marked pending and the session is closed if it has dropped.
		/// </summary>
		public bool GetFileTime(string fileName, ref DateTime fileDate, bool localDate)
		{
			SystemTime systemTime = new SystemTime();
			int localize = 0;

			UpdateResource(fileName);
			UpdateHeaders(0);

			if (localDate) localize = 1;

			if (HttpGetFileTime(m_hClient, ToUnicode(fileName),
				ref systemTime, localize) == -1)
			{
				Error();
				return false;
			}

			m_bUpdateHeaders = true;

			if (HttpIsConnected(m_hClient) == 0) Disconnect();

			ConvertSystemTime(ref systemTime, ref fileDate);
			return true;
		}

		public bool GetFileTime(string fileName, ref DateTime fileDate)
		{
			// Uses m_bLocalize as the default for whether the date is local time.
			return GetFileTime(fileName, ref fileDate, m_bLocalize);
		}

		public bool GetFirstHeader(ref string headerField, ref string headerValue)
		{
			// Clearing the stored enumerator makes GetNextHeader start a fresh walk from the first
			// entry.
			m_enumResponse = null;

			return GetNextHeader(ref headerField, ref headerValue);
		}

		public bool GetHeader(string headerName, ref string headerValue)
		{
			if (m_bUpdateHeaders) UpdateHeaders(1);

			headerValue = m_dictResponse[headerName];

			if (headerValue == null)
			{
				headerValue = String.Empty;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Walks m_dictResponse with a single enumerator that is kept in m_enumResponse between
		/// calls. Without a GetFirstHeader call, the walk continues from where the previous call
		/// stopped. Headers come in the order of the dictionary's enumerator. Once the end is
		/// reached the method returns false and leaves both outputs unchanged.
		/// </summary>
		public bool GetNextHeader(ref string headerField, ref string headerValue)
		{
			if (m_bUpdateHeaders) UpdateHeaders(1);

			if (m_enumResponse == null)
			{
				m_enumResponse = m_dictResponse.GetEnumerator();
				m_enumResponse.Reset();
			}

			if (m_enumResponse.MoveNext() && m_enumResponse.Current != null)
			{
				// The cast requires m_dictResponse to enumerate non-generic DictionaryEntry items
				// with string keys and values.
				DictionaryEntry dictEntry = (DictionaryEntry)m_enumResponse.Current;

				headerField = (string)dictEntry.Key;
				headerValue = (string)dictEntry.Value;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Throws once the object is disposed. A null key is treated as an empty one.
		/// </summary>
		public bool Initialize(string licenseKey)
		{
			if (m_bDisposed) throw new ObjectDisposedException(GetType().FullName);

			if (licenseKey == null) licenseKey = String.Empty;

			if (licenseKey.Length > 0)
			{
				uint dwLicenseType = 0;
				uint dwLicenseFlags = 0;

				// A non-empty key must pass ValidateLicense; otherwise the method reports the
				// fixed error code. An empty key skips validation and goes straight to
				// HttpInitializeClass.
				if (ValidateLicense(licenseKey, ref dwLicenseType, ref dwLicenseFlags) == 0)
				{
					Error(0x80042EE1);
					return false;
				}
			}

			// HttpInitializeClass runs once per object. Later calls skip it but still reach the
			// trace step below.
			if (!m_bInitialized)
			{
				if (HttpInitializeClass(licenseKey, 0) == 0)
				{
					Error();
					return false;
				}

				m_bInitialized = true;
			}

			// Tracing is attempted on every call while m_bTrace is set. A failure clears m_bTrace
			// so later calls stop trying, but it does not fail initialization.
			if (m_bTrace && HttpEnableTrace(m_strTraceFile, m_dwTraceFlags) == 0)
			{
				m_bTrace = false;
			}

			return m_bInitialized;
		}

		public bool Initialize()
		{
			if (m_bDisposed) throw new ObjectDisposedException(GetType().FullName);
			// The early return means a second call to this overload does not retry tracing.
			if (m_bInitialized) return true;

			// GetCallingAssembly returns the assembly of the method that called Initialize(), so
			// the RuntimeLicenseAttribute is read from the caller's assembly. When the attribute
			// is absent, an empty key is passed on.
			Assembly assembly = Assembly.GetCallingAssembly();

			RuntimeLicenseAttribute licenseAttrib = (RuntimeLicenseAttribute)
				Attribute.GetCustomAttribute(assembly, typeof(RuntimeLicenseAttribute));

			string licenseKey = String.Empty;

			if (licenseAttrib != null) licenseKey = licenseAttrib.LicenseKey;

			return Initialize(licenseKey);
		}

		/// <summary>
		/// Unlike the transfer methods, it fails when Connect fails and never disconnects
		/// afterwards. The session stays open, so Read can use the same m_hClient.
		/// </summary>
		public bool OpenFile(string fileName)
		{
			UpdateResource(fileName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(fileName)) fileName = m_strResource;
				if (!Connect()) return false;
			}

			if (HttpOpenFile(m_hClient, ToUnicode(fileName), 0) == -1)
			{
				Error();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sends patchData to the resource and returns the response as ANSI text of exactly
		/// dwBufferLength bytes. The shorter overloads pass patchConvert.
		/// </summary>
		public bool PatchData(string resourceName, string patchData, ref string outputBuffer, HttpPatchOptions options)
		{
			uint dwLength = (uint)patchData.Length;
			IntPtr hBufferHandle = IntPtr.Zero;
			uint dwBufferLength = 0;
			bool bDisconnect = false;

			outputBuffer = String.Empty;

			UpdateResource(resourceName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(resourceName)) resourceName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpPatchData(m_hClient, ToUnicode(resourceName),
				ToUnicode(patchData),
				ref hBufferHandle, ref dwBufferLength,
				(uint)options);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			if (hBufferHandle != IntPtr.Zero)
			{
				IntPtr pBuffer = GlobalLock(hBufferHandle);

				if (dwBufferLength != 0)
					outputBuffer = Marshal.PtrToStringAnsi(pBuffer, (int)dwBufferLength);

				GlobalUnlock(hBufferHandle);
				GlobalFree(hBufferHandle);
			}

			return true;
		}

		public bool PatchData(string resourceName, string patchData, ref string outputBuffer)
		{
			return PatchData(resourceName, patchData, ref outputBuffer,
				HttpPatchOptions.patchConvert);
		}

		public bool PatchData(string patchData, ref string outputBuffer)
		{
			return PatchData(m_strResource, patchData, ref outputBuffer,
				HttpPatchOptions.patchConvert);
		}

		/// <summary>
		/// On entry outputLength is the room in outputBuffer handed to the native call; on return
		/// it is the number of bytes received. It is unchanged when the method returns false.
		/// </summary>
		public bool PostData(string resourceName, byte[] inputBuffer, int inputLength,
			byte[] outputBuffer, ref int outputLength, HttpPostOptions options)
		{
			int dwOutputLength = outputLength;
			bool bDisconnect = false;

			UpdateResource(resourceName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(resourceName)) resourceName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpPostData(m_hClient, ToUnicode(resourceName),
				inputBuffer, (uint)inputLength,
				outputBuffer, ref dwOutputLength,
				(uint)options);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			outputLength = dwOutputLength;
			return true;
		}

		public bool PostData(string resourceName, byte[] inputBuffer, int inputLength,
			byte[] outputBuffer, ref int outputLength)
		{
			return PostData(resourceName, inputBuffer, inputLength, outputBuffer, ref outputLength,
				HttpPostOptions.postDefault);
		}

		public bool PostData(byte[] inputBuffer, int inputLength,
			byte[] outputBuffer, ref int outputLength)
		{
			return PostData(m_strResource, inputBuffer, inputLength, outputBuffer, ref outputLength,
				HttpPostOptions.postDefault);
		}

		/// <summary>
		/// The response is read as a NUL-terminated ANSI string, so dwOutputLength decides only
		/// whether any conversion happens, not how much is read. The text is then passed through
		/// FromUnicode.
		/// </summary>
		public bool PostData(string resourceName, string inputBuffer, ref string outputBuffer,
			HttpPostOptions options)
		{
			uint dwInputLength = (uint)inputBuffer.Length;
			IntPtr hOutputHandle = IntPtr.Zero;
			ulong dwOutputLength = 0;
			bool bDisconnect = false;

			outputBuffer = String.Empty;

			UpdateResource(resourceName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(resourceName)) resourceName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpPostData(m_hClient, ToUnicode(resourceName),
				inputBuffer, dwInputLength,
				ref hOutputHandle, ref dwOutputLength,
				(uint)options);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			if (hOutputHandle != IntPtr.Zero)
			{
				IntPtr pBuffer = GlobalLock(hOutputHandle);

				if (dwOutputLength != 0)
					outputBuffer = FromUnicode(Marshal.PtrToStringAnsi(pBuffer));

				GlobalUnlock(hOutputHandle);
				GlobalFree(hOutputHandle);
			}

			return true;
		}

		/// <summary>
		/// Sends the same request as PostData. The response is read as a NUL-terminated UTF-16
		/// string, and its UTF-16LE bytes are then decoded as UTF-8. Empty or whitespace-only text
		/// skips this second decoding.
		/// </summary>
		public bool PostData2(string resourceName, string inputBuffer, ref string outputBuffer,
			HttpPostOptions options)
		{
			uint dwInputLength = (uint)inputBuffer.Length;
			IntPtr hOutputHandle = IntPtr.Zero;
			ulong dwOutputLength = 0;
			bool bDisconnect = false;

			outputBuffer = String.Empty;

			UpdateResource(resourceName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(resourceName)) resourceName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpPostData(m_hClient, ToUnicode(resourceName),
				inputBuffer, dwInputLength,
				ref hOutputHandle, ref dwOutputLength,
				(uint)options);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			if (hOutputHandle != IntPtr.Zero)
			{
				IntPtr pBuffer = GlobalLock(hOutputHandle);

				if (dwOutputLength != 0)
				{
					outputBuffer = Marshal.PtrToStringUni(pBuffer);

					if (!String.IsNullOrWhiteSpace(outputBuffer))
					{
						byte[] outputBytes = System.Text.Encoding.Unicode.GetBytes(outputBuffer);
						outputBuffer = System.Text.Encoding.UTF8.GetString(outputBytes);
					}
				}

				GlobalUnlock(hOutputHandle);
				GlobalFree(hOutputHandle);
			}

			return true;
		}

		public bool PostData(string resourceName, string inputBuffer, ref string outputBuffer)
		{
			return PostData(resourceName, inputBuffer, ref outputBuffer,
				HttpPostOptions.postConvert);
		}

		public bool PostData(string inputBuffer, ref string outputBuffer)
		{
			return PostData(m_strResource, inputBuffer, ref outputBuffer,
				HttpPostOptions.postConvert);
		}

		public bool PostData2(string inputBuffer, ref string outputBuffer)
		{
			return PostData2(m_strResource, inputBuffer, ref outputBuffer,
				HttpPostOptions.postConvert);
		}

		/// <summary>
		/// Uploads the local file under the form field fieldName. The shorter overloads pass null
		/// for the field name, and the last two native arguments are always 0.
		/// </summary>
		public bool PostFile(string fileName, string resourceName, string fieldName)
		{
			bool bDisconnect = false;

			UpdateResource(resourceName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(resourceName)) resourceName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpPostFile(m_hClient, ToUnicode(fileName),
				ToUnicode(resourceName), fieldName, 0, 0);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			return true;
		}

		public bool PostFile(string fileName, string resourceName)
		{
			return PostFile(fileName, resourceName, null);
		}

		public bool PostFile(string fileName)
		{
			return PostFile(fileName, m_strResource, null);
		}

		/// <summary>
		/// Posts jsonData and returns the response as ANSI text of exactly dwBufferLength bytes. It
		/// is empty on failure or when no data arrives. The shorter overloads pass postConvert.
		/// </summary>
		public bool PostJson(string resourceName, string jsonData, ref string outputBuffer, HttpPostOptions options)
		{
			uint dwLength = (uint)jsonData.Length;
			IntPtr hBufferHandle = IntPtr.Zero;
			uint dwBufferLength = 0;
			bool bDisconnect = false;

			outputBuffer = String.Empty;

			UpdateResource(resourceName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(resourceName)) resourceName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpPostJson(m_hClient, ToUnicode(resourceName),
				ToUnicode(jsonData),
				ref hBufferHandle, ref dwBufferLength,
				(uint)options);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			if (hBufferHandle != IntPtr.Zero)
			{
				IntPtr pBuffer = GlobalLock(hBufferHandle);

				if (dwBufferLength != 0)
					outputBuffer = Marshal.PtrToStringAnsi(pBuffer, (int)dwBufferLength);

				GlobalUnlock(hBufferHandle);
				GlobalFree(hBufferHandle);
			}

			return true;
		}

		public bool PostJson(string resourceName, string jsonData, ref string outputBuffer)
		{
			return PostJson(resourceName, jsonData, ref outputBuffer,
				HttpPostOptions.postConvert);
		}

		public bool PostJson(string jsonData, ref string outputBuffer)
		{
			return PostJson(m_strResource, jsonData, ref outputBuffer,
				HttpPostOptions.postConvert);
		}

		/// <summary>
		/// Works like PostJson, but posts xmlData through HttpPostXml.
		/// </summary>
		public bool PostXml(string resourceName, string xmlData, ref string outputBuffer, HttpPostOptions options)
		{
			uint dwLength = (uint)xmlData.Length;
			IntPtr hBufferHandle = IntPtr.Zero;
			uint dwBufferLength = 0;
			bool bDisconnect = false;

			outputBuffer = String.Empty;

			UpdateResource(resourceName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(resourceName)) resourceName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpPostXml(m_hClient, ToUnicode(resourceName),
				ToUnicode(xmlData), ref hBufferHandle, ref dwBufferLength,
				(uint)options);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			if (hBufferHandle != IntPtr.Zero)
			{
				IntPtr pBuffer = GlobalLock(hBufferHandle);

				if (dwBufferLength != 0)
					outputBuffer = Marshal.PtrToStringAnsi(pBuffer, (int)dwBufferLength);

				GlobalUnlock(hBufferHandle);
				GlobalFree(hBufferHandle);
			}

			return true;
		}

		public bool PostXml(string resourceName, string xmlData, ref string outputBuffer)
		{
			return PostXml(resourceName, xmlData, ref outputBuffer,
				HttpPostOptions.postConvert);
		}

		public bool PostXml(string xmlData, ref string outputBuffer)
		{
			return PostXml(m_strResource, xmlData, ref outputBuffer,
				HttpPostOptions.postConvert);
		}

		/// <summary>
		/// length is cast to uint and sent as given.
		/// </summary>
		public bool PutData(string fileName, byte[] buffer, int length)
		{
			bool bDisconnect = false;

			UpdateResource(fileName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(fileName)) fileName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpPutData(m_hClient, ToUnicode(fileName), buffer, (uint)length, 0);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sends the whole content from index 0 to Length through GetBuffer, whatever the current
		/// Position. The two Seek calls change only Position: on success the stream ends at its
		/// end, as if it had been read, and after a failure Position stays at the start. The stream
		/// must be readable and seekable, and its buffer must be exposable.
		/// </summary>
		public bool PutData(string fileName, MemoryStream memStream)
		{
			bool bDisconnect = false;

			if (memStream == null) throw new ArgumentNullException();
			if (!memStream.CanRead || !memStream.CanSeek) throw new NotSupportedException();

			memStream.Seek(0, SeekOrigin.Begin);

			UpdateResource(fileName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(fileName)) fileName = m_strResource;
				bDisconnect = Connect();
			}

			int iResult = HttpPutData(m_hClient, ToUnicode(fileName),
				memStream.GetBuffer(), (uint)memStream.Length, 0);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			memStream.Seek(0, SeekOrigin.End);
			return true;
		}

		public bool PutData(byte[] buffer, int length)
		{
			return PutData(m_strResource, buffer, length);
		}

		public bool PutData(string fileName, string buffer, int length)
		{
			uint dwLength = (uint)length;
			bool bDisconnect = false;

			// Clamps length to the number of characters in buffer. PutData("a", "hello", 10) sends
			// 5. A negative length wraps to a large uint and is clamped to the full string.
			if (dwLength > buffer.Length) dwLength = (uint)buffer.Length;

			UpdateResource(fileName);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(fileName)) fileName = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpPutData(m_hClient, ToUnicode(fileName),
				buffer, dwLength, 0);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			return true;
		}

		public bool PutData(string fileName, string buffer)
		{
			return PutData(fileName, buffer, buffer.Length);
		}

		public bool PutData(string buffer)
		{
			return PutData(m_strResource, buffer, buffer.Length);
		}

		public bool PutFile(string localFile, string remoteFile, HttpTransferOptions options, long offset)
		{
			bool bDisconnect = false;

			UpdateResource(remoteFile);
			UpdateHeaders(0);

			if (m_hClient == (IntPtr)(-1))
			{
				if (!m_bInitialized)
				{
					Error(0x80042EE2);
					return false;
				}

				if (IsResourceUrl(remoteFile)) remoteFile = m_strResource;

				bDisconnect = Connect();
			}

			int iResult = HttpPutFileEx(m_hClient, ToUnicode(localFile),
				ToUnicode(remoteFile), (uint)options, (ulong)offset);

			if (bDisconnect)
			{
				UpdateResultCode();
				Disconnect();
			}

			if (iResult == -1)
			{
				Error();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Widens the int offset and forwards the call to the long overload.
		/// </summary>
		public bool PutFile(string localFile, string remoteFile, HttpTransferOptions options, int offset)
		{
			return PutFile(localFile, remoteFile, options, (long)offset);
		}

		public bool PutFile(string localFile, string remoteFile, HttpTransferOptions options)
		{
			return PutFile(localFile, remoteFile, options, 0);
		}

		public bool PutFile(string localFile, HttpTransferOptions options)
		{
			return PutFile(localFile, m_strResource, options, 0);
		}

		public bool PutFile(string localFile, string remoteFile)
		{
			return PutFile(localFile, remoteFile, HttpTransferOptions.transferDefault, 0);
		}

		public bool PutFile(string localFile)
		{
			return PutFile(localFile, m_strResource, HttpTransferOptions.transferDefault, 0);
		}

		/// <summary>
		/// Requires 1 ≤ length ≤ buffer.Length. For example, length 0, or 5000 with a 4096-byte
		/// array, fails with InvalidParameter and returns -1 without touching the handle. Otherwise
		/// it returns the native byte count, or -1 after Error. It reads from a session left open
		/// earlier, for example by OpenFile.
		/// </summary>
		public int Read(byte[] buffer, int length)
		{
			if (length < 1 || length > buffer.Length)
			{
				Error(LibraryError.InvalidParameter);
				return -1;
			}

			int iResult = HttpRead(m_hClient, buffer, length);

			if (iResult == -1) Error();
			return iResult;
		}

		public int Read(byte[] buffer)
		{
			return Read(buffer, buffer.Length);
		}

		/// <summary>
		/// Needs no upper bound check, because the array is sized to length. Only the iResult bytes
		/// actually read are decoded as UTF-8. A multi-byte character cut off at the end decodes to
		/// U+FFFD. buffer is unchanged on failure.
		/// </summary>
		public int Read(ref string buffer, int length)
		{
			if (length < 1)
			{
				Error(LibraryError.InvalidParameter);
				return -1;
			}

			byte[] bufferBytes = new byte[length];
			int iResult = HttpRead(m_hClient, bufferBytes, length);

			if (iResult == -1)
			{
				Error();
				return -1;
			}

			UTF8Encoding encoding = new UTF8Encoding();
			buffer = encoding.GetString(bufferBytes, 0, iResult);

			return iResult;
		}

		public int Read(ref string buffer)
		{
			// Reads up to defBufferSize bytes.
			return Read(ref buffer, defBufferSize);
		}

	}
}
