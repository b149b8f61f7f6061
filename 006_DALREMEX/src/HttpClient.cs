/*
 * Wraps a native HTTP client library behind .NET properties and events, keeping request settings
 * in private fields and forwarding them to the library only while a client handle exists. A handle
 * equal to SOCKET_ERROR counts as "no client", and most getters then return cached or default
 * values instead of calling the library. The options bit mask in m_dwOptions is shared state:
 * Options, AutoRedirect, KeepAlive, Secure-related members, URL and ThreadModel each read or
 * change bits in it. Two callbacks turn library notifications into the public events, one for the
 * connection and one for background tasks tracked in m_listTasks.
 */
using System;
using System.Net;
using System.Text;
using System.Web;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Excel;
using Log4NetDaemon;
using Newtonsoft.Json;

namespace DALREMEX
{
    public partial class HttpClient : IDisposable
    {
        /// <summary>
        /// Turning this off also clears the m_dwOptions bit that the Options setter reads back into
        /// this flag. Turning it on only sets the flag, so the Options getter does not report the
        /// bit until Options itself is assigned.
        /// </summary>
        public bool AutoRedirect
        {
            set 
            { 
                m_bAutoRedirect = value;
                if (!m_bAutoRedirect)
                {
                    m_dwOptions &= ~0x4u;
                }
            }
            get { return m_bAutoRedirect; }
        }

        /// <summary>
        /// Read by the HostName and HostAddress setters to decide whether to do the extra forward
        /// or reverse lookup after a host is assigned.
        /// </summary>
        public bool AutoResolve
        {
            set { m_bAutoResolve = value; }
            get { return m_bAutoResolve; }
        }

        /// <summary>
        /// With a live handle, false routes library events to a hidden message window and true
        /// detaches them. The flag is stored only after the native call succeeds, or directly when
        /// there is no handle. If the window cannot be created or the library call fails, Blocking
        /// keeps its old value.
        /// </summary>
        public bool Blocking
        {
            set 
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    IntPtr hWnd = IntPtr.Zero;
                    uint nMessage = 0;

                    if (value == false)
                    {
                        // The message window is created once and kept in m_hWnd, so switching
                        // between blocking and non-blocking several times reuses the same window.
                        if (m_hWnd == IntPtr.Zero)
                        {
                            m_hWnd = CreateMessageWindow();
                            if (m_hWnd == IntPtr.Zero)
                            {
                                return;
                            }
                        }
                        hWnd = m_hWnd;
                        nMessage = eventMessage;
                    }

                    // hWnd stays zero only when value is true, so this branch enables events for
                    // non-blocking mode and the else branch disables them for blocking mode.
                    if (hWnd != IntPtr.Zero)
                    {
                        if (HttpEnableEvents(m_hClient, hWnd, nMessage) == SOCKET_ERROR)
                        {
                            RaiseError();
                            return;
                        }
                    }
                    else
                    {
                        if (HttpDisableEvents(m_hClient) == SOCKET_ERROR)
                        {
                            RaiseError();
                            return;
                        }
                    }
                }
                m_bBlocking = value;
            }
            get { return m_bBlocking; }
        }

        /// <summary>
        /// Formats the expiry time from m_securityInfo, which HttpEventHandler fills when a
        /// connection succeeds. Without a handle this returns an empty string.
        /// </summary>
        public string CertificateExpires
        {
            get
            {
                string strBuffer = string.Empty;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    ConvertSystemTime(ref m_securityInfo.stCertExpires, ref strBuffer);
                }
                return strBuffer;
            }
        }

        public string CertificateIssued
        {
            get
            {
                string strBuffer = string.Empty;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    ConvertSystemTime(ref m_securityInfo.stCertIssued, ref strBuffer);
                }
                return strBuffer;
            }
        }

        /// <summary>
        /// The issuer is a native string pointer inside m_securityInfo. It is measured and then
        /// copied with one extra character for the terminator. Null, empty or no handle all give an
        /// empty string.
        /// </summary>
        public string CertificateIssuer
        {
            get
            {
                string strBuffer = string.Empty;
                if (m_hClient != (IntPtr)SOCKET_ERROR && m_securityInfo.lpszCertIssuer != IntPtr.Zero)
                {
                    int nLength = StringLength(m_securityInfo.lpszCertIssuer);
                    if (nLength > 0)
                    {
                        StringBuilder lpBuffer = new StringBuilder(nLength + 1);
                        CopyString(lpBuffer, m_securityInfo.lpszCertIssuer, nLength + 1);
                        strBuffer = lpBuffer.ToString();
                    }
                }
                return strBuffer;
            }
        }

        public string CertificateName
        {
            set { m_strCertName = value; }
            get { return m_strCertName; }
        }

        public string CertificatePassword
        {
            set { m_strCertPassword = value; }
            get { return m_strCertPassword; }
        }

        /// <summary>
        /// With no handle the status is 0 cast to the enum, not the status of any earlier
        /// connection.
        /// </summary>
        public SecurityCertificate CertificateStatus
        {
            get
            {
                int nStatus = 0;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    nStatus = (int)m_securityInfo.dwCertStatus;
                }
                return (SecurityCertificate)nStatus;
            }
        }
		
		/// <summary>
		/// Stored only here for later use by the connection code. No native call is made when it
		/// changes.
		/// </summary>
		public string CertificateStore
        {
            set { m_strCertStore = value; }
            get { return m_strCertStore; }
        }

        /// <summary>
        /// Works the same way as CertificateIssuer, but reads the subject pointer from the cached
        /// security information.
        /// </summary>
        public string CertificateSubject
        {
            get
            {
                string strBuffer = string.Empty;
                if (m_hClient != (IntPtr)SOCKET_ERROR && m_securityInfo.lpszCertSubject != IntPtr.Zero)
                {
                    int nLength = StringLength(m_securityInfo.lpszCertSubject);
                    if (nLength > 0)
                    {
                        StringBuilder lpBuffer = new StringBuilder(nLength + 1);
                        CopyString(lpBuffer, m_securityInfo.lpszCertSubject, nLength + 1);
                        strBuffer = lpBuffer.ToString();
                    }
                }
                return strBuffer;
            }
        }

        public string CertificateUser
        {
            set { m_strCertUser = value; }
            get { return m_strCertUser; }
        }

        /// <summary>
        /// The flag is stored even without a handle, and the native call's return value is not
        /// checked, so the getter reports the requested value whether or not the library accepted
        /// it.
        /// </summary>
        public bool Compression
        {
            set 
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    HttpEnableCompression(m_hClient, (value ? 1 : 0));
                }
                m_bCompression = value;
            }
            get { return m_bCompression; }
        }

        /// <summary>
        /// Cookies are enumerated again on every read, so the count reflects the library's current
        /// state rather than a cached number.
        /// </summary>
        public int CookieCount
        {
            get { return EnumCookies(); }
        }

        public int CipherStrength
        {
            get
            {
                int nStrength = 0;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    nStrength = (int)m_securityInfo.dwCipherStrength;
                }
                return nStrength;
            }
        }

        /// <summary>
        /// The value is kept in m_nEncodingType so it survives while there is no handle. It is
        /// pushed to the library immediately only when a handle exists.
        /// </summary>
        public HttpEncoding Encoding
        {
            set 
            {
                m_nEncodingType = (int)value;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    HttpSetEncodingType(m_hClient, m_nEncodingType);
                }
            }
            get { return (HttpEncoding)m_nEncodingType; }
        }

        /// <summary>
        /// When IsResourceUrl accepts the value, the current Resource is stored in its place. Set
        /// Resource first if the form action should take its value from it.
        /// </summary>
        public string FormAction
        {
            set
            {
                if (IsResourceUrl(value))
                {
                    m_strFormAction = m_strResource;
                }
                else m_strFormAction = value;
            }
            get { return m_strFormAction; }
        }

        public HttpFormMethod FormMethod
        {
            set { m_nFormMethod = (int)value; }
            get { return (HttpFormMethod)m_nFormMethod; }
        }

        public HttpFormType FormType
        {
            set { m_nFormType = (int)value; }
            get { return (HttpFormType)m_nFormType; }
        }

        public int Handle
        {
            get { return m_hClient.ToInt32(); }
        }

        public int HashStrength
        {
            get
            {
                int nStrength = 0;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    nStrength = (int)m_securityInfo.dwHashStrength;
                }
                return nStrength;
            }
        }

        /// <summary>
        /// Names the header that HeaderValue reads and writes. It must be set before HeaderValue is
        /// used.
        /// </summary>
        public string HeaderField
        {
            set { m_strHeaderField = value; }
            get { return m_strHeaderField; }
        }

        /// <summary>
        /// Both directions use the field name held in HeaderField. The getter returns an empty
        /// string if GetHeader leaves the buffer unchanged.
        /// </summary>
        public string HeaderValue
        {
            get
            {
                string strBuffer = string.Empty;
                GetHeader(m_strHeaderField, ref strBuffer);
                return strBuffer;
            }
            set { SetHeader(m_strHeaderField, value); }
        }

        /// <summary>
        /// The getter resolves and caches the address only when none is cached and a handle exists.
        /// After that it keeps returning the cached text until HostName or HostAddress replaces it.
        /// </summary>
        public string HostAddress
        {
            get
            {
                if (m_strHostAddress.Length == 0 && m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    InternetAddress send = new InternetAddress();
                    int nAddressFamily = 0;
                    // With the PreferIPv6 option set, lookups ask for the IPv6 family. Otherwise
                    // family 0 is passed to the library.
                    if ((m_dwOptions & httpOptionPreferIPv6) != 0)
                    {
                        nAddressFamily = addressIpv6;
                    }
                    // A failed lookup leaves m_strHostAddress empty, and the getter retries on the
                    // next read.
                    if (HttpGetHostAddress(m_strHostName, nAddressFamily, ref send) != SOCKET_ERROR)
                    {
                        StringBuilder strAddress = new StringBuilder(64);
                        HttpFormatAddress(ref send, strAddress, 64);
                        m_strHostAddress = strAddress.ToString();
                    }
                }
                return m_strHostAddress;
            }
            // The setter accepts only an address that HttpGetAddress can parse. An empty string
            // clears the address, and a parse failure raises an error and keeps the previous
            // values. A valid address clears HostName, which is refilled by a reverse lookup only
            // when AutoResolve is on.
            set
            {
                string strAddress = value.Trim();
                if (strAddress.Length == 0)
                {
                    m_strHostAddress = strAddress;
                }
                else
                {
                    InternetAddress send = new InternetAddress();
                    int nAddressFamily = 0;
                    if ((m_dwOptions & httpOptionPreferIPv6) != 0)
                    {
                        nAddressFamily = addressIpv6;
                    }
                    if (HttpGetAddress(strAddress, nAddressFamily, ref send) == SOCKET_ERROR)
                    {
                        RaiseError();
                    }
                    else
                    {
                        StringBuilder lpAddress = new StringBuilder(64);
                        HttpFormatAddress(ref send, lpAddress, 64);
                        m_strHostAddress = lpAddress.ToString();
                        m_strHostName = string.Empty;
                        if (m_bAutoResolve)
                        {
                            StringBuilder lpName = new StringBuilder(128);
                            HttpGetHostName(ref send, lpName, 128);
                            m_strHostName = FromUnicode(lpName.ToString());
                        }
                    }
                }
            }
        }

        public string HostName
        {
            set 
            {
                string strName = value.Trim();
                if (strName.Length == 0)
                {
                    m_strHostName = strName;
                }
                else
                {
                    InternetAddress send = new InternetAddress();
                    int nAddressFamily = 0;
                    if ((m_dwOptions & httpOptionPreferIPv6) != 0)
                    {
                        nAddressFamily = addressIpv6;
                    }
                    if (HttpGetAddress(strName, nAddressFamily, ref send) == SOCKET_ERROR)
                    {
                        m_strHostName = strName;
                        m_strHostAddress = string.Empty;
                        if (m_bAutoResolve)
                        {
                            // The name passes through ToUnicode before the lookup, matching the
                            // FromUnicode applied to names returned by the library elsewhere in
                            // this class.
                            if (HttpGetHostAddress(ToUnicode(m_strHostName), nAddressFamily, ref send) != SOCKET_ERROR)
                            {
                                StringBuilder strAddress = new StringBuilder(64);
                                HttpFormatAddress(ref send, strAddress, 64);
                                m_strHostAddress = strAddress.ToString();
                            }                            
                        }
                    }
                    else
                    {
                        StringBuilder strAddress = new StringBuilder(64);
                        HttpFormatAddress(ref send, strAddress, 64);
                        m_strHostAddress = strAddress.ToString(); ;
                        m_strHostName = string.Empty;
                        if (m_bAutoResolve)
                        {
                            StringBuilder lpName = new StringBuilder(128);
                            HttpGetHostName(ref send, lpName, 128);
                            m_strHostName = FromUnicode(lpName.ToString());
                        }
                    }
                }
            }
            get { return m_strHostName; }
        }
        
        /// <summary>
        /// Asks the library whether the handle is currently inside a blocking call. Without a
        /// handle this is false.
        /// </summary>
        public bool IsBlocked
        {
            get
            {
                bool bBlocked = false;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    bBlocked = (HttpIsBlocking(m_hClient) != 0);
                }
                return bBlocked;
            }
        }

        /// <summary>
        /// Set to true by the connect event in HttpEventHandler once the connection completes
        /// without an error.
        /// </summary>
        public bool IsConnected
        {
            get { return m_bConnected; }
        }

        public bool IsInitialized
        {
            get { return m_bInitialized; }
        }

        /// <summary>
        /// Polls the library with a zero argument and discards the size it reports. Without a
        /// handle this is false.
        /// </summary>
        public bool IsReadable
        {
            get
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    uint dwSize = 0;
                    return (HttpIsReadable(m_hClient, 0, ref dwSize) != 0);
                }
                return false;
            }
        }

        public bool IsWritable
        {
            get
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    return (HttpIsWritable(m_hClient, 0) != 0);
                }
                return false;
            }
        }

        /// <summary>
        /// Like AutoRedirect, turning this off clears the matching bit in m_dwOptions and turning
        /// it on does not set it. The new value is forwarded to the library only when a handle
        /// exists.
        /// </summary>
        public bool KeepAlive
        {
            get { return m_bKeepAlive; }
            set 
            {
                m_bKeepAlive = value;

                int nKeepAlive;
                if (m_bKeepAlive)
                {
                    nKeepAlive = 1;
                }
                else
                {
                    nKeepAlive = 0;
                    m_dwOptions &= ~0x2u;
                }
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    HttpSetOption(m_hClient, 2, nKeepAlive);
                }
            }
        }

        /// <summary>
        /// The setter passes the value through the library and reads it back, so the stored code is
        /// whatever the library reports. The getter keeps only the low 16 bits: 0x80042748 becomes
        /// 0x2748.
        /// </summary>
        public ErrorCode LastError
        {
            set
            {
                HttpSetLastError((uint)value);
                m_dwLastError = HttpGetLastError();
            }
            get { return (ErrorCode)(m_dwLastError & 0xFFFF); }
        }

        /// <summary>
        /// A library message is used if one fits in 128 characters. Otherwise the text shows the
        /// low 16 bits as a decimal number. The string is rebuilt on every read.
        /// </summary>
        public string LastErrorString
        {
            get
            {
                if (m_dwLastError == NO_ERROR)
                {
                    m_strLastError = string.Empty;
                }
                else
                {
                    StringBuilder strBuffer = new StringBuilder(128);
                    if (HttpGetErrorString(m_dwLastError, strBuffer, 128) > 0)
                    {
                        m_strLastError = strBuffer.ToString();
                    }
                    else
                    {
                        m_strLastError = string.Format("Unknown error {0}", (m_dwLastError & 0xFFFF));
                    }
                }
                return m_strLastError;
            }
        }

        /// <summary>
        /// The handle is not checked first, so the library call itself decides what happens without
        /// a connection. The returned length is not used.
        /// </summary>
        public string LocalAddress
        {
            get
            {
                InternetAddress address = new InternetAddress();
                int nAddressLength = 0;
                int nAddressFamily = 0;
                if ((m_dwOptions & httpOptionPreferIPv6) != 0)
                {
                    nAddressFamily = addressIpv6;
                }
                // On failure the error is raised, and if ThrowError is off an empty string is returned.
                if (HttpGetLocalAddress(m_hClient, nAddressFamily, ref address, ref nAddressLength) == SOCKET_ERROR)
                {
                    RaiseError();
                    return string.Empty;
                }
                StringBuilder strAddress = new StringBuilder(64);
                HttpFormatAddress(ref address, strAddress, 64);
                return strAddress.ToString();
            }
        }

        public bool Localize
        {
            get { return m_bLocalize; }
            set { m_bLocalize = value; }
        }

        /// <summary>
        /// Does not need a handle. On failure the error is raised, but the possibly empty buffer is
        /// still converted and returned.
        /// </summary>
        public string LocalName
        {
            get
            {
                StringBuilder strName = new StringBuilder(128);
                if (HttpGetLocalName(strName, 128) == SOCKET_ERROR)
                {
                    RaiseError();
                }
                return FromUnicode(strName.ToString());
            }
        }

        /// <summary>
        /// The port comes back through the fourth argument of HttpGetLocalAddress, the same slot
        /// LocalAddress reads into its length variable. Without a handle the result is 0.
        /// </summary>
        public int LocalPort
        {
            get
            {
                int nPort = 0;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    InternetAddress address = new InternetAddress();
                    int nAddressFamily = 0;
                    if ((m_dwOptions & httpOptionPreferIPv6) != 0)
                    {
                        nAddressFamily = addressIpv6;
                    }
                    if (HttpGetLocalAddress(m_hClient, nAddressFamily, ref address, ref nPort) == SOCKET_ERROR)
                    {
                        RaiseError();
                    }
                }
                return nPort;
            }
        }

        /// <summary>
        /// Assigning Options replaces the whole mask and re-derives AutoRedirect, KeepAlive, Secure
        /// and the threading model from it. Assigning it after those properties overwrites them.
        /// The getter returns the raw mask, including bits changed later by other setters.
        /// </summary>
        public HttpOptions Options
        {
            set 
            { 
                m_dwOptions = (uint)value;
                m_bAutoRedirect = ((m_dwOptions & 0x4u) != 0);
                m_bKeepAlive = ((m_dwOptions & 0x2u) != 0);
                m_bSecure = ((m_dwOptions & 0x1000u) != 0);
                // The thread model is chosen only by the httpOptionFreeThread bit, so any mask
                // without it means single-threaded.
                if ((m_dwOptions & httpOptionFreeThread) == 0)
                {
                    m_threadModel = ThreadingModel.modelSingleThread;
                }
                else m_threadModel = ThreadingModel.modelFreeThread;
            }
            get { return (HttpOptions)m_dwOptions; }
        }

        public string Password
        {
            set { m_strPassword = value; }
            get { return m_strPassword; }
        }

        /// <summary>
        /// The getter refreshes the cached priority from the library when a handle exists. The
        /// setter always stores the new value and raises an error only if the live handle rejects
        /// it.
        /// </summary>
        public HttpPriority Priority
        {
            get
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    m_nPriority = HttpGetPriority(m_hClient);
                }
                return (HttpPriority)m_nPriority;
            }
            set
            {
                m_nPriority = (int)value;
                if (m_hClient != (IntPtr)SOCKET_ERROR && HttpSetPriority(m_hClient, m_nPriority) == SOCKET_ERROR)
                {
                    RaiseError();
                }
            }
        }

        /// <summary>
        /// Stored only for later use. It is not sent to the library here.
        /// </summary>
        public HttpVersion ProtocolVersion
        {
            set { m_dwProtocolVersion = (uint)value; }
            get { return (HttpVersion)m_dwProtocolVersion; }
        }

        public string ProxyHost
        {
            set { m_strProxyHost = value; }
            get { return m_strProxyHost; }
        }

        public string ProxyPassword
        {
            set { m_strProxyPassword = value; }
            get { return m_strProxyPassword; }
        }
        public int ProxyPort
        {
            set { m_nProxyPort = value; }
            get { return m_nProxyPort; }
        }
        public HttpProxyType ProxyType
        {
            set { m_nProxyType = (int)value; }
            get { return (HttpProxyType)m_nProxyType; }
        }

        public string ProxyUser
        {
            set { m_strProxyUser = value; }
            get { return m_strProxyUser; }
        }
        /// <summary>
        /// The port cannot change while a handle exists, and values outside 0 to 65535 are
        /// rejected. Either way an error is raised and the old port is kept.
        /// </summary>
        public int RemotePort
        {
            set 
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    RaiseError(0x80042748u);
                }
                else if (value < 0 || value > 65535)
                {
                    RaiseError(0x80042EE6u);
                }
                else m_nRemotePort = value;
            }
            get { return m_nRemotePort; }
        }

        /// <summary>
        /// Maps a service name to its port through the library. Unlike RemotePort, this setter does
        /// not check for a live handle. The getter looks up a name only for ports 1 to 65535, so
        /// port 0 gives an empty string.
        /// </summary>
        public string RemoteService
        {
            set
            {
                int nPort = HttpGetServicePort(value);
                if (nPort == SOCKET_ERROR)
                {
                    RaiseError();
                    return;
                }
                m_nRemotePort = nPort;
            }
            get
            {
                string strBuffer = string.Empty;
                if (m_nRemotePort > 0 && m_nRemotePort < 0x10000)
                {
                    StringBuilder lpBuffer = new StringBuilder(128);
                    HttpGetServiceName(m_nRemotePort, lpBuffer, 128);
                    strBuffer = lpBuffer.ToString();
                }
                return strBuffer;
            }
        }

        public string Resource
        {
            set { m_strResource = value; }
            get { return m_strResource; }
        }

        /// <summary>
        /// Refreshed from the library while a handle exists. Afterwards it returns the last value
        /// read, or the one set by UpdateResultCode.
        /// </summary>
        public int ResultCode
        {
            get
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    m_nResult = HttpGetResultCode(m_hClient);
                }
                return m_nResult;
            }
        }

        /// <summary>
        /// The cached text is cleared before the query, so a reply with no text does not leave an
        /// older result string in place.
        /// </summary>
        public string ResultString
        {
            get
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    StringBuilder strBuffer = new StringBuilder(1024);
                    m_strResult = string.Empty;
                    if (HttpGetResultString(m_hClient, strBuffer, 1024) > 0)
                    {
                        m_strResult = FromUnicode(strBuffer.ToString());
                    }
                }
                return m_strResult;
            }
        }

        /// <summary>
        /// With a live handle, assigning the current value does nothing and a different value
        /// raises an error. Without a handle only the flag changes. The 0x1000 option bit is not
        /// touched here, unlike SecureProtocol and the URL setter.
        /// </summary>
        public bool Secure
        {
            set
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    if (m_bSecure == value) return;
                    RaiseError(0x80042748u);
                }
                else m_bSecure = value;
            }
            get { return m_bSecure; }
        }
        /// <summary>
        /// Like the other secure members, this reads from the security information captured at
        /// connect time, and gives 0 without a handle.
        /// </summary>
        public SecureCipherAlgorithm SecureCipher
        {
            get
            {
                int nCipher = 0;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    nCipher = (int)m_securityInfo.dwCipher;
                }
                return (SecureCipherAlgorithm)nCipher;
            }
        }
        public SecureHashAlgorithm SecureHash
        {
            get
            {
                int nHash = 0;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    nHash = (int)m_securityInfo.dwHash;
                }
                return (SecureHashAlgorithm)nHash;
            }
        }
        public SecureKeyAlgorithm SecureKeyExchange
        {
            get
            {
                int nKeyExchange = 0;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    nKeyExchange = (int)m_securityInfo.dwKeyExchange;
                }
                return (SecureKeyAlgorithm)nKeyExchange;
            }
        }

        /// <summary>
        /// With a handle this reports the protocol that was actually negotiated. Without one it
        /// reports the configured protocol, but only while the secure option bit is set, and 0
        /// otherwise.
        /// </summary>
        public SecurityProtocols SecureProtocol
        {
            get
            {
                uint dwProtocol = 0;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    dwProtocol = m_securityInfo.dwProtocol;
                }
                else if ((m_dwOptions & 0x1000u) != 0)
                {
                    dwProtocol = m_dwSecureProtocol;
                }
                return (SecurityProtocols)dwProtocol;
            }
            // Only allowed before a handle exists. protocolNone turns security off, and any other
            // value turns it on, keeping m_bSecure and the 0x1000 bit in step.
            set 
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    RaiseError(0x80042748u);
                }
                else
                {
                    m_dwSecureProtocol = (uint)value;
                    if (value == SecurityProtocols.protocolNone)
                    {
                        m_dwOptions &= ~0x1000u;
                        m_bSecure = false;
                        return;
                    }
                    m_dwOptions |= 0x1000u;
                    m_bSecure = true;
                }
            }
        }
        public HttpStatus Status
        {
            get
            {
                int nStatus = 0;
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    nStatus = HttpGetStatus(m_hClient);
                }
                return (HttpStatus)nStatus;
            }
        }

        /// <summary>
        /// Any value other than single-threaded is normalized to free-threaded. Single-threaded
        /// clears the 0x80000 bit, and free-threaded sets httpOptionFreeThread, which Options reads
        /// back.
        /// </summary>
        public ThreadingModel ThreadModel
        {
            set 
            {
                m_threadModel = value;
                if (m_threadModel != ThreadingModel.modelSingleThread)
                {
                    m_threadModel = ThreadingModel.modelFreeThread;
                }
                switch (m_threadModel)
                {
                    case ThreadingModel.modelSingleThread:
                        m_dwOptions &= ~0x80000u;
                        break;
                    case ThreadingModel.modelFreeThread:
                        m_dwOptions |= httpOptionFreeThread;
                        break;
                }
            }
            get { return m_threadModel; }
        }

        public bool ThrowError
        {
            set { m_bThrowError = value; }
            get { return m_bThrowError; }
        }

        /// <summary>
        /// Counts the task ids in m_listTasks, from which HttpAsyncHandler removes each task when
        /// it ends.
        /// </summary>
        public int TaskCount
        {
            get { return m_listTasks.Count; }
        }

        public int TaskId
        {
            get { return (int)m_nTaskId; }
        }

        /// <summary>
        /// Returns a read-only copy, so callers can enumerate it while the async handler removes
        /// entries from the live list.
        /// </summary>
        public ArrayList TaskList
        {
            get
            {
                ArrayList listReturn = (ArrayList)m_listTasks.Clone();
                return ArrayList.ReadOnly(listReturn);
            }
        }

        /// <summary>
        /// With a handle the library must accept the timeout before it is stored. A rejected value
        /// raises an error and the old timeout is kept.
        /// </summary>
        public int Timeout
        {
            set
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR && HttpSetTimeout(m_hClient, value) == SOCKET_ERROR)
                {
                    RaiseError();
                    return;
                }
                m_nTimeout = value;
            }
            get { return m_nTimeout; }
        }

        public int TimeZone
        {
            set { m_nTimeZone = value; }
            get { return m_nTimeZone; }
        }

        /// <summary>
        /// Before initialization only the flag is recorded. Once initialized, a failed
        /// HttpEnableTrace resets the flag to false, so the getter shows whether tracing really
        /// started.
        /// </summary>
        public bool Trace
        {
            set
            {
                m_bTrace = value;
                if (!m_bInitialized)
                {
                    return;
                }
                if (m_bTrace)
                {
                    if (HttpEnableTrace(m_strTraceFile, m_dwTraceFlags) == 0)
                    {
                        m_bTrace = false;
                    }
                }
                else
                {
                    HttpDisableTrace();
                }
            }
            get { return m_bTrace; }
        }

        /// <summary>
        /// If tracing is running, it is stopped and restarted so the new file takes effect at once.
        /// A failed restart turns Trace off.
        /// </summary>
        public string TraceFile
        {
            set
            {
                m_strTraceFile = value;
                if (!m_bInitialized || !m_bTrace)
                {
                    return;
                }
                HttpDisableTrace();
                if (HttpEnableTrace(m_strTraceFile, m_dwTraceFlags) == 0)
                {
                    m_bTrace = false;
                }
            }
            get { return m_strTraceFile; }
        }

        /// <summary>
        /// Restarts an active trace in the same way as TraceFile, so the new flags apply
        /// immediately.
        /// </summary>
        public TraceOptions TraceFlags
        {
            set
            {
                m_dwTraceFlags = (uint)value;
                if (!m_bInitialized || !m_bTrace)
                {
                    return;
                }
                HttpDisableTrace();
                if (HttpEnableTrace(m_strTraceFile, m_dwTraceFlags) == 0)
                {
                    m_bTrace = false;
                }
            }
            get { return (TraceOptions)m_dwTraceFlags; }
        }

        /// <summary>
        /// With a handle, this queries and caches the byte count. A failed query returns 0 without
        /// touching the cache. Without a handle the last cached count is returned.
        /// </summary>
        public long TransferBytes
        {
            get
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    HttpTransferStatusEx status = new HttpTransferStatusEx();
                    if (HttpGetTransferStatusEx(m_hClient, ref status) == SOCKET_ERROR)
                    {
                        RaiseError();
                        return 0;
                    }
                    m_ulTransferBytes = status.uiBytesCopied;
                }
                return (long)m_ulTransferBytes;
            }
        }

        /// <summary>
        /// Uses the same refresh and caching rules as TransferBytes, but for the bytes-per-second
        /// figure.
        /// </summary>
        public int TransferRate
        {
            get
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    HttpTransferStatusEx status = new HttpTransferStatusEx();
                    if (HttpGetTransferStatusEx(m_hClient, ref status) == SOCKET_ERROR)
                    {
                        RaiseError();
                        return 0;
                    }
                    m_dwTransferRate = status.dwBytesPerSecond;
                }
                return (int)m_dwTransferRate;
            }
        }

        /// <summary>
        /// Uses the same refresh and caching rules as TransferBytes, but for the elapsed-time
        /// figure.
        /// </summary>
        public int TransferTime
        {
            get
            {
                if (m_hClient != (IntPtr)SOCKET_ERROR)
                {
                    HttpTransferStatusEx status = new HttpTransferStatusEx();
                    if (HttpGetTransferStatusEx(m_hClient, ref status) == SOCKET_ERROR)
                    {
                        RaiseError();
                        return 0;
                    }
                    m_dwTransferTime = status.dwTimeElapsed;
                }
                return (int)m_dwTransferTime;
            }
        }

        public string URL
        {
            // A value starting with "/" replaces only Resource and keeps the host, port,
            // credentials and security. Anything else is parsed as a full URL and replaces all of
            // them.
            set
            {
                IntPtr lpUrl = IntPtr.Zero;
                string strHostName = string.Empty;
                string strResource = string.Empty;
                string strParameters = string.Empty;
                string strUserName = string.Empty;
                string strPassword = string.Empty;

                if (value.StartsWith("/"))
                {
                    m_strResource = value;
                    return;
                }
                // A zero result or a null pointer means the URL could not be parsed. The error is
                // raised and the current settings are left unchanged.
                int nResult = HttpParseUrl(ToUnicode(value), 4, ref lpUrl);
                if (nResult == 0 || lpUrl == IntPtr.Zero)
                {
                    RaiseError(0x8004271Eu);
                    return;
                }
                HttpUrl url = new HttpUrl();
                // The library returns a pointer to its own structure, which is copied into a
                // managed HttpUrl before its string pointers are read.
                CopyMemory(ref url, lpUrl, (IntPtr)Marshal.SizeOf(url));

                // A service type of 2 is treated as secure. Any other type clears both m_bSecure
                // and the 0x1000 option bit.
                if (url.nServiceType == 2)
                {
                    m_bSecure = true;
                    m_dwOptions |= 0x1000u;
                }
                else
                {
                    m_bSecure = false;
                    m_dwOptions &= ~0x1000u;
                }
                if (url.lpszHostName != IntPtr.Zero)
                {
                    // The StringBuilder capacity includes room for the terminator, so CopyString
                    // receives the full string.
                    int nLength = StringLength(url.lpszHostName) + 1;
                    StringBuilder lpHostName = new StringBuilder(nLength);
                    CopyString(lpHostName, url.lpszHostName, nLength);
                    strHostName = FromUnicode(lpHostName.ToString());
                }
                if (url.lpszResource != IntPtr.Zero)
                {
                    int nLength = StringLength(url.lpszResource) + 1;
                    StringBuilder lpResource = new StringBuilder(nLength);
                    CopyString(lpResource, url.lpszResource, nLength);
                    strResource = FromUnicode(lpResource.ToString());
                }
                if (url.lpszParameters != IntPtr.Zero)
                {
                    int nLength = StringLength(url.lpszParameters) + 1;
                    StringBuilder lpParameters = new StringBuilder(nLength);
                    CopyString(lpParameters, url.lpszParameters, nLength);
                    strParameters = FromUnicode(lpParameters.ToString());
                }
                if (url.lpszUserName != IntPtr.Zero)
                {
                    int nLength = StringLength(url.lpszUserName) + 1;
                    StringBuilder lpUserName = new StringBuilder(nLength);
                    CopyString(lpUserName, url.lpszUserName, nLength);
                    strUserName = FromUnicode(lpUserName.ToString());
                }
                if (url.lpszPassword != IntPtr.Zero)
                {
                    int nLength = StringLength(url.lpszPassword) + 1;
                    StringBuilder lpPassword = new StringBuilder(nLength);
                    CopyString(lpPassword, url.lpszPassword, nLength);
                    strPassword = FromUnicode(lpPassword.ToString());
                }
                // Going through the HostName property applies its parsing and AutoResolve rules. A
                // literal address in the URL therefore ends up in HostAddress.
                HostName = strHostName;
                // The parsed port is stored directly, skipping the live-handle and range checks in
                // RemotePort.
                m_nRemotePort = (int)url.nServicePort;
                // Without a user name in the URL, both credentials are cleared, so earlier
                // credentials are not sent to a new host.
                if (strUserName.Length > 0)
                {
                    m_strUserName = strUserName;
                    m_strPassword = strPassword;
                }
                else
                {
                    m_strUserName = string.Empty;
                    m_strPassword = string.Empty;
                }
                // The query is folded into Resource: a resource of "/a" with parameters "x=1"
                // becomes "/a?x=1".
                if (strParameters.Length == 0)
                {
                    m_strResource = strResource;
                }
                else
                {
                    m_strResource = strResource + "?" + strParameters;
                }
                // The parsed block is released only after every string has been copied out of it.
                // Moving this earlier would leave the copies reading freed memory.
                LocalFree(lpUrl);
            }
            // The getter uses the host name when there is one and falls back to the address. The
            // buffer gets 1024 characters of slack on top of the combined part lengths. The query
            // is not passed separately because Resource already contains it.
            get
            {
                HttpUrl url = new HttpUrl();
                string strHostName = string.Empty;
                string strResource = string.Empty;
                string strUserName = string.Empty;
                string strPassword = string.Empty;
             
                if (m_strHostName.Length > 0)
                {
                    strHostName = ToUnicode(m_strHostName);
                }
                else
                {
                     strHostName = m_strHostAddress;
                }
                if (m_strResource.Length > 0)
                {
                    strResource = ToUnicode(m_strResource);
                }
                if (m_strUserName.Length > 0)
                {
                    strUserName = ToUnicode(m_strUserName);
                }
                if (m_strPassword.Length > 0)
                {
                    strPassword = ToUnicode(m_strPassword);
                }
                int nLength = strHostName.Length + strResource.Length + strUserName.Length + strPassword.Length + 1024;

                if (m_bSecure)
                {
                    url.nServiceType = 2;
                }
                else
                {
                    url.nServiceType = 1;
                }
                url.nServicePort = (uint)m_nRemotePort;
                // These unmanaged copies exist only for the HttpCreateUrl call and are freed right
                // after it.
                url.lpszHostName = Marshal.StringToHGlobalAnsi(strHostName);
                url.lpszResource = Marshal.StringToHGlobalAnsi(strResource);
                url.lpszParameters = IntPtr.Zero;
                url.lpszUserName = Marshal.StringToHGlobalAnsi(strUserName);
                url.lpszPassword = Marshal.StringToHGlobalAnsi(strPassword);

                StringBuilder strBuffer = new StringBuilder(nLength);
                nLength = HttpCreateUrl(ref url, 4, strBuffer, (uint)nLength);
                Marshal.FreeHGlobal(url.lpszHostName);
                Marshal.FreeHGlobal(url.lpszResource);
                Marshal.FreeHGlobal(url.lpszUserName);
                Marshal.FreeHGlobal(url.lpszPassword);

                return FromUnicode(strBuffer.ToString());
            }
        }

        /// <summary>
        /// The user agent is kept as the "User-Agent" entry in the request header dictionary, so it
        /// is sent along with the other request headers.
        /// </summary>
        public string UserAgent
        {
            get
            {
                string strHeader = m_dictRequest["User-Agent"];
                if (strHeader == null)
                {
                    strHeader = string.Empty;
                }
                return strHeader;
            }
            set { m_dictRequest.Add("User-Agent", value); }
        }
        public string UserName
        {
            set { m_strUserName = value; }
            get { return m_strUserName; }
        }
        /// <summary>
        /// Read from the library the first time it succeeds and then cached. Until a read succeeds
        /// it stays empty, and each read retries.
        /// </summary>
        public string Version
        {
            get
            {
                if (m_strVersion.Length == 0)
                {
                    StringBuilder strBuffer = new StringBuilder(64);
                    if (HttpGetVersionString(strBuffer, 64) > 0)
                    {
                        m_strVersion = strBuffer.ToString();
                    }
                }
                return m_strVersion;
            }
        }

        public event EventHandler OnCancel;
        public event OnCommandEventHandler OnCommand;
        public event EventHandler OnConnect;

        public event EventHandler OnDisconnect;
        public event OnErrorEventHandler OnError;
        public event OnProgressEventHandler OnProgress;

        public event EventHandler OnRead;
        public event OnRedirectEventHandler OnRedirect;
        public event OnTaskBeginEventHandler OnTaskBegin;

        public event OnTaskEndEventHandler OnTaskEnd;
        public event OnTaskRunEventHandler OnTaskRun;
        public event EventHandler OnTimeout;

        public event EventHandler OnWrite;

        /// <summary>
        /// Dispatches connection notifications from the library by event id. Ids 1, 2, 4 and 8 are
        /// handled directly, and id 3 is ignored. Command, progress and redirect ids are compared
        /// against named constants in the default branch.
        /// </summary>
        private void HttpEventHandler(IntPtr hClient, uint nEventId, uint dwError, IntPtr dwParam)
        {
            switch (nEventId)
            {
                case 1:
                    // On success the security information is captured before OnConnect fires, so
                    // handlers can read the certificate and cipher properties. dwSize must be set
                    // first so the library knows the structure size. On failure the client
                    // disconnects and the error is reported.
                    if (dwError == NO_ERROR)
                    {
                        m_bConnected = true;
                        m_securityInfo = new SecurityInfo();
                        m_securityInfo.dwSize =(uint)Marshal.SizeOf(m_securityInfo);
                        HttpGetSecurityInformation(m_hClient, ref m_securityInfo);
                        Fire_OnConnect();
                    }
                    else
                    {
                        Disconnect();
                        Error(dwError, false, true);
                    }
                    return;

                case 2:
                    Fire_OnDisconnect();
                    return;

                case 3:
                    return;

                case 4:
                    Fire_OnRead();
                    return;

                case 8:
                    Fire_OnWrite();
                    return;

                default:
                    if (nEventId == httpEventCommand)
                    {
                        // The result code and text are refreshed first, so OnCommand receives the
                        // reply to the command that just completed.
                        UpdateResultCode();
                        Fire_OnCommand(m_nResult, m_strResult);
                    }
                    else if (nEventId == httpEventProgress)
                    {
                        HttpTransferStatusEx state = new HttpTransferStatusEx();
                        // If the transfer status cannot be read, no progress event is raised for
                        // this notification.
                        if (HttpGetTransferStatusEx(m_hClient, ref state) == SOCKET_ERROR)
                        {
                            return;
                        }
                        Fire_OnProgress(m_strTransferUrl, state.uiBytesTotal, state.uiBytesCopied);
                    }
                    else if (nEventId == httpEventRedirect)
                    {
                        Fire_OnRedirect();
                    }
                    return;
            }
        }

        /// <summary>
        /// Handles notifications for background tasks. dwParam carries the task id, which is passed
        /// to the begin, run and end events.
        /// </summary>
        private void HttpAsyncHandler(IntPtr hClient, uint nEventId, uint dwError, IntPtr dwParam)
        {
            uint Task = (uint)dwParam.ToInt32();
            switch (nEventId)
            {
                case 1:
                    Fire_OnTaskBegin(Task);
                    break;

                case 2:
                    uint dwCount = 0;
                    uint dwResult = 0;
                    // When a task ends, its byte count and result are read without waiting,
                    // OnTaskEnd fires, and only then is the id removed from m_listTasks. The lock
                    // guards the list against readers such as TaskList.
                    HttpTaskWait(Task, 0, 0, ref dwCount, ref dwResult);
                    Fire_OnTaskEnd(Task, dwCount, dwResult);
                    lock (m_listTasks.SyncRoot)
                    {
                        m_listTasks.Remove((int)Task);
                    }
                    break;

                default:
                    if (nEventId == httpEventProgress)
                    {
                        uint dwBytesRead = 0;
                        uint dwTotalBytes = 0;
                        // The values from HttpTaskWait go to OnTaskRun as the byte count, while
                        // the percentage comes from the task status read next.
                        HttpTaskWait(Task, 0, 0, ref dwBytesRead, ref dwTotalBytes);
                        HttpTransferStatusEx status = new HttpTransferStatusEx();
                        int nPercent = 0;
                        HttpGetTaskStatusEx(Task, 0, ref status);
                        // An unknown total with nothing copied counts as 100 percent, and an
                        // unknown total with data copied stays at 0. Otherwise the ratio is capped
                        // at 100: 750 of 1000 bytes gives 75.
                        if (status.uiBytesTotal == 0)
                        {
                            if(status.uiBytesCopied == 0)
                            {
                                nPercent = 100;
                            }
                        }
                        else
                        {
                            nPercent = (int)(100.0 * status.uiBytesCopied / status.uiBytesTotal);
                            if (nPercent > 100)
                            {
                                nPercent = 100;
                            }
                        }
                        Fire_OnTaskRun(Task, dwBytesRead, nPercent);
                    }
                    break;
            }
        }

    }
}
