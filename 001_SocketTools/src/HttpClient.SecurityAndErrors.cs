/*
 * Declares the flag and value enumerations and native-layout structures HttpClient uses to
 * describe secure connections and tracing, plus an exception type, a string dictionary and an
 * error-code table. HttpClientException turns a native error number into a full code by OR-ing its
 * low 16 bits with 0x80040000. It stores that code as the HResult and asks the native library for
 * matching text through HttpGetErrorString. The parameterless and message constructors first fetch
 * the number with HttpGetLastError. The LibraryError constants share the same 0x8004 layout, so
 * their low 16 bits equal the exception's Number. HttpDictionary keeps string pairs in which an
 * empty value means the key is absent.
 */
using System;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace SocketTools
{
    /// <summary>
    /// HTTP Client Component Class.
    /// </summary>
    public partial class HttpClient : IDisposable
    {
        /// <summary>
        /// Security Protocols
        /// </summary>
        [Flags]
        public enum SecurityProtocols
        {
            /// <summary>
            /// Each single protocol occupies its own bit, so values can be OR-ed together. The
            /// combined members below are sums of these bits.
            /// </summary>
            protocolNone    = 0x00000000, // No protocol
            protocolSSL2    = 0x00000001, // Secure Socket Layer 2.0
            protocolSSL3    = 0x00000002, // Secure Socket Layer 3.0
            protocolTLS10   = 0x00000004, // Transport Layer Security 1.0
            protocolTLS11   = 0x00000008, // Transport Layer Security 1.1
            protocolTLS12   = 0x00000010, // Transport Layer Security 1.2
            protocolTLS13   = 0x00000020, // Transport Layer Security 1.3
            /// <summary>
            /// 0x03 is protocolSSL2 | protocolSSL3 (0x01 + 0x02).
            /// </summary>
            protocolSSL     = 0x00000003, // SSL 2.0 or SSL 3.0
            /// <summary>
            /// 0x1C is 0x04 + 0x08 + 0x10, that is TLS 1.0, 1.1 and 1.2. protocolTLS13 (0x20) is
            /// not included. protocolTLS1 has the identical value, so the two names cannot be told
            /// apart at run time.
            /// </summary>
            protocolTLS     = 0x0000001C, // TLS 1.0 or TLS 1.1 or TLS 1.2
            protocolTLS1    = 0x0000001C, // TLS 1.0 or TLS 1.1 or TLS 1.2
            /// <summary>
            /// Same value as protocolTLS12 (0x10), so 0x10 compares equal to both names and Enum
            /// formatting may show either one.
            /// </summary>
            protocolDefault = 0x00000010, // Highest supported protocol
            /// <summary>
            /// Sits far above every other bit here, so testing it with &amp; never overlaps a real
            /// protocol flag.
            /// </summary>
            protocolUnknown = 0x00001000  // Unknown protocol
        }

        /// <summary>
        /// Secure Cipher Algorithms
        /// </summary>
        [Flags]
        public enum SecureCipherAlgorithm
        {
            /// <summary>
            /// Each cipher is one bit, so a mask can name several algorithms. cipherNone is the
            /// empty mask and matches no flag test.
            /// </summary>
            cipherNone    = 0x00000000, // No cipher algorithm
            cipherRC2     = 0x00000001, // RC2 block cipher algorithm
            cipherRC4     = 0x00000002, // RC4 streaming cipher algorithm
            cipherRC5     = 0x00000004, // RC5 block cipher algorithm
            cipherDES     = 0x00000008, // DES block cipher algorithm
            cipherDES3    = 0x00000010, // Triple DES block cipher algorithm
            cipherDESX    = 0x00000020, // DESX block cipher algorithm
            cipherAES     = 0x00000040, // Rijndael (AES) block cipher algorithm
            cipherSkipjack = 0x00000080  // Skipjack block cipher algorithm
        }

        /// <summary>
        /// Secure Hashing Algorithms
        /// </summary>
        [Flags]
        public enum SecureHashAlgorithm
        {
            /// <summary>
            /// One bit per digest algorithm, so several can be OR-ed together. hashNone (0) is the
            /// empty mask.
            /// </summary>
            hashNone   = 0x00000000, // No hashing algorithm
            hashMD5    = 0x00000001, // MD5 128-bit message digest, RFC 1321
            hashSHA    = 0x00000002, // SHA 160-bit message digest
            hashSHA256 = 0x00000004, // SHA-2 256-bit message digest, FIPS PUB 180-2
            hashSHA384 = 0x00000008, // SHA-2 384-bit message digest, FIPS PUB 180-2
            hashSHA512 = 0x00000010  // SHA-2 512-bit message digest, FIPS PUB 180-2
        }

        /// <summary>
        /// Secure Key Exchange Algorithms
        /// </summary>
        [Flags]
        public enum SecureKeyAlgorithm
        {
            keyExchangeNone  = 0x00000000, // No key exchange algorithm
            keyExchangeRSA   = 0x00000001, // RSA key exchange algorithm
            /// <summary>
            /// keyExchangeKEA (0x02) and keyExchangeDH (0x04) are separate bits despite their
            /// matching comments. Each must be tested by its own value.
            /// </summary>
            keyExchangeKEA   = 0x00000002, // Diffie-Helman key exchange algorithm
            keyExchangeDH    = 0x00000004, // Diffie-Helman key exchange algorithm
            keyExchangeECDH  = 0x00000008  // Elliptic Curve Diffie-Hellman algorithm
        }

        /// <summary>
        /// Secure Credentials Threading Models
        /// </summary>
        public enum ThreadingModel
        {
            /// <summary>
            /// Not flags: exactly one model is chosen, 0 for single-thread and 1 for free-thread.
            /// </summary>
            modelSingleThread = 0, // User interface thread (default)
            modelFreeThread   = 1  // Worker thread
        }

        /// <summary>
        /// Trace options
        /// </summary>
        [Flags]
        public enum TraceOptions
        {
            /// <summary>
            /// traceDefault and traceInfo are both 0, so OR-ing traceInfo into a mask adds nothing.
            /// The info level is simply the absence of the error and warning bits.
            /// </summary>
            traceDefault   = 0x00000000,  // Default information level
            traceInfo      = 0x00000000,  // Trace function calls, parameter values and return codes
            traceError     = 0x00000001,  // Trace only those function calls which returned an error
            traceWarning   = 0x00000002,  // Trace only non-fatal warnings and errors
            /// <summary>
            /// traceHexDump and traceProcess are separate bits that combine with a level. For
            /// example, traceError | traceProcess = 0x1001.
            /// </summary>
            traceHexDump   = 0x00000004,  // Trace all network I/O, include a hexadecimal dump
            traceProcess   = 0x00001000,  // Prefix the name of the current process in the trace output
        }

        /// <summary>
        /// Security Certificates
        /// </summary>
        public enum SecurityCertificate
        {
            /// <summary>
            /// Not flags: a certificate status is exactly one of these seven sequential values.
            /// certificateNone (0) is a distinct value from certificateInvalid (6).
            /// </summary>
            certificateNone      = 0, // Null certificate
            certificateValid     = 1, // Certificate is valid
            certificateNoMatch   = 2, // Certificate does not match
            certificateExpired   = 3, // Certificate has expired
            certificateRevoked   = 4, // Certificate is revoked
            certificateUntrusted = 5, // Signing authority is not trusted
            certificateInvalid   = 6  // Certificate is invalid
        }

        /// <summary>
        /// Contains system date and time information
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SystemTime
        {
            /// <summary>
            /// Eight UInt16 fields in sequential order, 16 bytes in all, matching the Win32
            /// SYSTEMTIME layout so the struct can sit inside SecurityInfo for native calls.
            /// </summary>
            public UInt16 wYear;         // Current year (four digits)
            public UInt16 wMonth;        // Current month (January=1)
            public UInt16 wDayOfWeek;    // Current day of week (Sunday=0)
            public UInt16 wDay;          // Current day of month
            public UInt16 wHour;         // Current hour
            public UInt16 wMinute;       // Current minute
            public UInt16 wSecond;       // Current second
            public UInt16 wMilliseconds; // Current millisecond
        }

        /// <summary>
        /// Secure Credentials Security Information
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SecurityInfo
        {
            /// <summary>
            /// Sequential layout lets the native library read and fill this block directly, so
            /// field order and types must not change. dwSize comes first so the block can state its
            /// own byte size.
            /// </summary>
            public UInt32 dwSize;             // Size of structure
            public UInt32 dwProtocol;         // Protocol version
            public UInt32 dwCipher;           // Cipher algorithm
            public UInt32 dwCipherStrength;   // Cipher key length
            public UInt32 dwHash;             // Hashing algorithm
            public UInt32 dwHashStrength;     // Hashing key length
            public UInt32 dwKeyExchange;      // Key exchange algorithm
            public UInt32 dwCertStatus;       // Certificate status
            /// <summary>
            /// The two SystemTime values are embedded inline, 16 bytes each, not referenced through
            /// pointers.
            /// </summary>
            public SystemTime stCertIssued;   // Date certificate issued
            public SystemTime stCertExpires;  // Date certificate expires
            /// <summary>
            /// The three text fields are raw IntPtr values, so marshaling does not turn them into
            /// strings. Whoever reads them has to convert the pointed-to text itself.
            /// </summary>
            public IntPtr lpszCertIssuer;     // Certificate issuer string
            public IntPtr lpszCertSubject;    // Certificate subject string
            public IntPtr lpszFingerprint;    // Certificate fingerprint string
        }
    }

    /// <summary>
    /// HTTP Client Exception Class
    /// </summary>
    public class HttpClientException : ApplicationException
    {
        /// <summary>
        /// Used both as the StringBuilder capacity and as the maximum length passed to
        /// HttpGetErrorString. The native call is therefore told the buffer holds 128 characters.
        /// </summary>
        private const int maxErrorString = 128;
        /// <summary>
        /// Full 32-bit code with 0x8004 in the high half, or 0 when there is no error.
        /// </summary>
        private UInt32 m_dwError;
        /// <summary>
        /// Native description of m_dwError. It stays empty when the code is 0 or when the native
        /// lookup returns 0.
        /// </summary>
        private String m_strError = String.Empty;

        /// <summary>
        /// Imported by ordinal with ANSI marshaling. The caller supplies a StringBuilder and its
        /// capacity, and UpdateError treats a 0 return as "no text".
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", EntryPoint = "#5", CharSet = CharSet.Ansi)]
        static extern int HttpGetErrorString(UInt32 dwError, [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpszError, int nMaxLength);

        /// <summary>
        /// Imported by ordinal. UpdateError() keeps only the low 16 bits of what this returns.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [DllImportAttribute("SocketTools10.Interop.dll", EntryPoint = "#425", CharSet = CharSet.Ansi)]
        static extern UInt32 HttpGetLastError();

        /// <summary>
        /// Creates a new instance of the HttpClientException class.
        /// </summary>
        /// <returns>None</returns>
        public HttpClientException() : base()
        {
            // The code comes from HttpGetLastError at construction time, so it reflects whatever
            // error the library had last recorded when the exception was created.
            this.UpdateError();
        }

        /// <summary>
        /// Creates a new instance of the HttpClientException class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <returns>None</returns>
        public HttpClientException(string message) : base(message)
        {
            // The message goes to the base class, but Message is overridden to return the native
            // description. This text therefore does not appear through Message or ToString.
            this.UpdateError();
        }

        /// <summary>
        /// Creates a new instance of the HttpClientException class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        /// <returns>None</returns>
        public HttpClientException(string message, Exception innerException) : base(message, innerException)
        {
            // As with the message-only constructor, the supplied text and inner exception go to
            // the base, while Message reports the native text for the last error.
            this.UpdateError();
        }

        /// <summary>
        /// Creates a new instance of the HttpClientException class.
        /// </summary>
        /// <param name="code">An error code supplied to the object.</param>
        /// <returns>None</returns>
        public HttpClientException(int code)
        {
            // Uses the supplied code instead of HttpGetLastError. base() runs implicitly, so the
            // base class receives no message.
            this.UpdateError(code);
        }

        /// <summary>
        /// Gets the last error code returned by the object.
        /// </summary>
        /// <value>An ErrorCode.</value>
        public HttpClient.ErrorCode ErrorCode
        {
            get {
                // Keeps the low 16 bits before casting to HttpClient.ErrorCode. For example,
                // 0x80042711 gives 0x2711.
                return (HttpClient.ErrorCode)(m_dwError & 0x0000FFFF);
            }
        }

        /// <summary>
        /// Gets a message that describes the error.
        /// </summary>
        /// <value>A string which describes the error.</value>
        public override string Message
        {
            get {
                // Returns the text produced by UpdateError. It is String.Empty when the code is 0
                // or no text was found.
                return m_strError;
            }
        }

        /// <summary>
        /// Gets the error number returned by the object.
        /// </summary>
        /// <value>An integer value.</value>
        public int Number
        {
            get {
                // Same low 16 bits as ErrorCode, returned as an int. For example, 0x8004274C gives
                // 0x274C, which is 10060.
                return (int)(m_dwError & 0x0000FFFF);
            }
        }

        /// <summary>
        /// Returns a description of the HttpClientException.
        /// </summary>
        /// <returns>A string containing the error code and description.</returns>
        public override String ToString()
        {
            // Prints the masked code in decimal. For example, 0x80042711 becomes "Error 10001: "
            // followed by the native text.
            return String.Format("Error {0}: {1}", m_dwError & 0x0000FFFF, m_strError);
        }

        /// <param name="code">An error code supplied to the object.</param>
        /// <returns>None</returns>
        private void UpdateError(int code)
        {
            // Zero stays zero so the empty-string branch runs. Any other value keeps its low 16
            // bits and gains 0x8004 in the high half: 0x2711 becomes 0x80042711, and so does
            // 0x12711.
            if (code == 0)
                m_dwError = 0;
            else
                m_dwError = (UInt32)(0x80040000 | (code & 0x0000FFFF));

            if (m_dwError == 0)
            {
                // HResult is not assigned on this path, so for code 0 it keeps the value set by
                // the base constructor.
                m_strError = String.Empty;
            }
            else
            {
                // A fresh buffer of maxErrorString capacity receives the native text for this
                // code.
                StringBuilder strError = new StringBuilder(maxErrorString);
                // HResult holds the full code as a signed int, so 0x80042711 reads as a negative
                // number there.
                this.HResult = (int)m_dwError;
                // A 0 return from the native lookup leaves m_strError empty instead of taking the
                // buffer's contents.
                if (HttpGetErrorString(m_dwError, strError, maxErrorString) == 0)
                    m_strError = String.Empty;
                else
                    m_strError = strError.ToString();
            }
        }

        /// <returns>None</returns>
        private void UpdateError()
        {
            // The native value may carry any high bits. Masking here, and again inside
            // UpdateError(int), means only its low 16 bits survive, re-prefixed with 0x8004.
            UInt32 code = HttpGetLastError();
            UpdateError((int)code & 0x0000FFFF);
        }
    }

    /// <summary>
    /// Maps string keys to string values on top of DictionaryBase, whose inner Hashtable compares
    /// keys case-sensitively by default. Add and the setter never store an empty value; writing one
    /// removes the key instead. As a result, Contains tells whether a key currently has a non-empty
    /// value.
    /// </summary>
    internal class HttpDictionary : DictionaryBase
    {
        public string this[string key]  
        {
            get
            {  
                // A missing key yields null, because the inner Hashtable returns null rather than
                // throwing.
                return (string)Dictionary[key];  
            }
            set
            {  
                // The value must not be null, since its Length is read. An empty string deletes
                // the key. Unlike Add, this setter does not skip an empty key, so one can be
                // stored here.
                if (value.Length > 0)
                {
                    Dictionary[key] = value;
                }
                else if (Dictionary.Contains(key))
                {
                    Dictionary.Remove(key);
                }
            } 
        }

        /// <summary>
        /// Key view of the inner Hashtable, in hash order rather than insertion order.
        /// </summary>
        public ICollection Keys
        {
            get
            {
                return (Dictionary.Keys);
            }
        }

        public ICollection Values
        {
            get
            {
                return (Dictionary.Values);
            }
        }

        /// <summary>
        /// An empty key is ignored. An existing key is removed first, so the call replaces the
        /// entry instead of throwing as Hashtable.Add would on a duplicate. An empty value then
        /// leaves the key absent: Add("a","x") followed by Add("a","") leaves no "a".
        /// </summary>
        public void Add(string key, string value)
        {  
            if (key.Length == 0)
                return;
            if (Dictionary.Contains(key))
            {
                Dictionary.Remove(key);
            }

            if (value.Length > 0)
            {
                Dictionary.Add(key, value);
            }
        }

        public bool Contains(string key)
        {
            // An empty key is reported absent without a lookup. A null key throws on Length.
            if (key.Length == 0)
                return false;

            return Dictionary.Contains(key);
        }

        public void Remove(string key)
        {
            // Empty keys and keys that are not present are both no-ops.
            if (key.Length == 0)
                return;

            if (Dictionary.Contains(key))
            {
                Dictionary.Remove(key);
            }
        }
    }

    /// <summary>
    /// Full 32-bit error codes with 0x8004 in the high half, the same form UpdateError builds. An
    /// exception matches one of these when its HResult, read as uint, equals the constant, or when
    /// its Number equals the constant's low 16 bits. The codes come in ascending blocks with gaps.
    /// </summary>
    internal class LibraryError
    {
        public const uint NotHandleOwner        = 0x80042711;
        public const uint FileNotFound          = 0x80042712;
        public const uint FileNotCreated        = 0x80042713;
        public const uint OperationCanceled     = 0x80042714;
        public const uint InvalidFileType       = 0x80042715;
        public const uint InvalidDevice         = 0x80042716;
        public const uint TooManyParameters     = 0x80042717;
        public const uint InvalidFileName       = 0x80042718;
        public const uint InvalidFileHandle     = 0x80042719;
        public const uint FileReadFailed        = 0x8004271A;
        public const uint FileWriteFailed       = 0x8004271B;
        public const uint OutOfMemory           = 0x8004271C;
        public const uint AccessDenied          = 0x8004271D;
        public const uint InvalidParameter      = 0x8004271E;
        public const uint ClipboardUnavailable  = 0x8004271F;
        public const uint ClipboardEmpty        = 0x80042720;
        public const uint FileEmpty             = 0x80042721;
        public const uint FileExists            = 0x80042722;
        public const uint EndOfFile             = 0x80042723;
        public const uint DeviceNotFound        = 0x80042724;
        public const uint DirectoryNotFound     = 0x80042725;
        public const uint InvalidBuffer         = 0x80042726;
        public const uint BufferTooSmall        = 0x80042727;
        public const uint NoHandles             = 0x80042728;
        /// <summary>
        /// The sequence jumps here from 0x80042728 to 0x80042733, so neighbouring names do not
        /// differ by one across this gap.
        /// </summary>
        public const uint OperationWouldBlock   = 0x80042733;
        public const uint OperationInProgress   = 0x80042734;
        public const uint AlreadyInProgress     = 0x80042735;
        public const uint InvalidHandle         = 0x80042736;
        public const uint InvalidAddress        = 0x80042737;
        public const uint InvalidSize           = 0x80042738;
        public const uint InvalidProtocol       = 0x80042739;
        public const uint ProtocolNotAvailable  = 0x8004273A;
        public const uint ProtocolNotSupported  = 0x8004273B;
        public const uint SocketNotSupported    = 0x8004273C;
        public const uint InvalidOption         = 0x8004273D;
        public const uint ProtocolFamily        = 0x8004273E;
        public const uint ProtocolAddress       = 0x8004273F;
        public const uint AddressInUse          = 0x80042740;
        public const uint AddressUnavailable    = 0x80042741;
        public const uint NetworkUnavailable    = 0x80042742;
        public const uint NetworkUnreachable    = 0x80042743;
        public const uint NetworkReset          = 0x80042744;
        public const uint ConnectionAborted     = 0x80042745;
        public const uint ConnectionReset       = 0x80042746;
        public const uint OutOfBuffers          = 0x80042747;
        public const uint AlreadyConnected      = 0x80042748;
        public const uint NotConnected          = 0x80042749;
        public const uint ConnectionShutdown    = 0x8004274A;
        public const uint OperationTimeout      = 0x8004274C;
        public const uint ConnectionRefused     = 0x8004274D;
        public const uint HostUnavailable       = 0x80042750;
        public const uint HostUnreachable       = 0x80042751;
        public const uint TooManyProcesses      = 0x80042753;
        public const uint TooManyThreads        = 0x80042755;
        public const uint TooManySessions       = 0x80042756;
        public const uint InternalFailure       = 0x80042762;
        public const uint NetworkNotReady       = 0x8004276B;
        public const uint InvalidVersion        = 0x8004276C;
        public const uint NetworkNotInitialized = 0x8004276D;
        public const uint RemoteShutdown        = 0x80042775;
        public const uint InvalidHostName       = 0x80042AF9;
        public const uint HostnameNotFound      = 0x80042AFA;
        public const uint HostnameRefused       = 0x80042AFB;
        public const uint HostnameNotResolved   = 0x80042AFC;
        public const uint InvalidLicense        = 0x80042EE1;
        public const uint ProductNotLicensed    = 0x80042EE2;
        public const uint NotImplemented        = 0x80042EE3;
        public const uint UnknownLocalHost      = 0x80042EE4;
        public const uint InvalidHostAddress    = 0x80042EE5;
        public const uint InvalidServicePort    = 0x80042EE6;
        public const uint InvalidServiceName    = 0x80042EE7;
        public const uint InvalidEventId        = 0x80042EE8;
        public const uint OperationNotBlocking  = 0x80042EE9;
        public const uint SecurityNotInitialized = 0x80042F45;
        public const uint SecurityContext       = 0x80042F46;
        public const uint SecurityCredentials   = 0x80042F47;
        public const uint SecurityCertificate   = 0x80042F48;
        public const uint SecurityDecryption    = 0x80042F49;
        public const uint SecurityEncryption    = 0x80042F4A;
        /// <summary>
        /// From here the codes run contiguously up to 0x80042FC6 and then resume at 0x80042FDB.
        /// They continue without gaps to TaskFinished (0x80043072).
        /// </summary>
        public const uint OperationNotSupported = 0x80042FA9;
        public const uint InvalidProtocolVersion = 0x80042FAA;
        public const uint NoServerResponse      = 0x80042FAB;
        public const uint InvalidServerResponse = 0x80042FAC;
        public const uint UnexpectedServerResponse = 0x80042FAD;
        public const uint ServerTransactionFailed = 0x80042FAE;
        public const uint ServiceUnavailable    = 0x80042FAF;
        public const uint ServiceNotReady       = 0x80042FB0;
        public const uint ServerResyncFailed    = 0x80042FB1;
        public const uint InvalidProxyType      = 0x80042FB2;
        public const uint ProxyRequired         = 0x80042FB3;
        public const uint InvalidProxyLogin     = 0x80042FB4;
        public const uint ProxyResyncFailed     = 0x80042FB5;
        public const uint InvalidCommand        = 0x80042FB6;
        public const uint InvalidCommandParameter = 0x80042FB7;
        public const uint InvalidCommandSequence = 0x80042FB8;
        public const uint CommandNotImplemented = 0x80042FB9;
        public const uint CommandNotAuthorized  = 0x80042FBA;
        public const uint CommandAborted        = 0x80042FBB;
        public const uint OptionNotSupported    = 0x80042FBC;
        public const uint RequestNotCompleted   = 0x80042FBD;
        public const uint InvalidUsername       = 0x80042FBE;
        public const uint InvalidPassword       = 0x80042FBF;
        public const uint InvalidAccount        = 0x80042FC0;
        public const uint AccountRequired       = 0x80042FC1;
        public const uint InvalidAuthenticationType = 0x80042FC2;
        public const uint AuthenticationRequired = 0x80042FC3;
        public const uint ProxyAuthenticationRequired = 0x80042FC4;
        public const uint AlreadyAuthenticated  = 0x80042FC5;
        public const uint AuthenticationFailed  = 0x80042FC6;
        public const uint NetworkAdapter        = 0x80042FDB;
        public const uint InvalidRecordType     = 0x80042FDC;
        public const uint InvalidRecordName     = 0x80042FDD;
        public const uint InvalidRecordData     = 0x80042FDE;
        public const uint ConnectionOpen        = 0x80042FDF;
        public const uint ConnectionClosed      = 0x80042FE0;
        public const uint ConnectionPassive     = 0x80042FE1;
        public const uint ConnectionFailed      = 0x80042FE2;
        public const uint InvalidSecurityLevel  = 0x80042FE3;
        public const uint CachedTlsRequired     = 0x80042FE4;
        public const uint DataReadOnly          = 0x80042FE5;
        public const uint DataWriteOnly         = 0x80042FE6;
        public const uint EndOfData             = 0x80042FE7;
        public const uint RemoteFileUnavailable = 0x80042FE8;
        public const uint InsufficientStorage   = 0x80042FE9;
        public const uint StorageAllocation     = 0x80042FEA;
        public const uint DirectoryExists       = 0x80042FEB;
        public const uint DirectoryEmpty        = 0x80042FEC;
        public const uint EndOfDirectory        = 0x80042FED;
        public const uint UnknownDirectoryFormat = 0x80042FEE;
        public const uint InvalidResource       = 0x80042FEF;
        public const uint ResourceRedirected    = 0x80042FF0;
        public const uint ResourceRestricted    = 0x80042FF1;
        public const uint ResourceNotModified   = 0x80042FF2;
        public const uint ResourceNotFound      = 0x80042FF3;
        public const uint ResourceConflict      = 0x80042FF4;
        public const uint ResourceRemoved       = 0x80042FF5;
        public const uint ContentLengthRequired = 0x80042FF6;
        public const uint RequestPrecondition   = 0x80042FF7;
        public const uint UnsupportedMediaType  = 0x80042FF8;
        public const uint InvalidContentRange   = 0x80042FF9;
        public const uint InvalidMessagePart    = 0x80042FFA;
        public const uint InvalidMessageHeader  = 0x80042FFB;
        public const uint InvalidMessageBoundary = 0x80042FFC;
        public const uint NoFileAttachment      = 0x80042FFD;
        public const uint UnknownFileType       = 0x80042FFE;
        public const uint DataNotEncoded        = 0x80042FFF;
        public const uint DataNotDecoded        = 0x80043000;
        public const uint FileNotEncoded        = 0x80043001;
        public const uint FileNotDecoded        = 0x80043002;
        public const uint NoMessageText         = 0x80043003;
        public const uint InvalidCharacterSet   = 0x80043004;
        public const uint InvalidEncodingType   = 0x80043005;
        public const uint InvalidMessageNumber  = 0x80043006;
        public const uint NoReturnAddress       = 0x80043007;
        public const uint NoValidRecipients     = 0x80043008;
        public const uint InvalidRecipient      = 0x80043009;
        public const uint RelayNotAuthorized    = 0x8004300A;
        public const uint MailboxUnavailable    = 0x8004300B;
        public const uint MailboxReadOnly       = 0x8004300C;
        public const uint MailboxNotSelected    = 0x8004300D;
        public const uint InvalidMailbox        = 0x8004300E;
        public const uint InvalidDomain         = 0x8004300F;
        public const uint InvalidSender         = 0x80043010;
        public const uint MessageNotDelivered   = 0x80043011;
        public const uint EndOfMessageData      = 0x80043012;
        public const uint InvalidMessageSize    = 0x80043013;
        public const uint MessageNotCreated     = 0x80043014;
        public const uint NoMoreMailboxes       = 0x80043015;
        public const uint InvalidEmulationType  = 0x80043016;
        public const uint InvalidFontHandle     = 0x80043017;
        public const uint InvalidFontName       = 0x80043018;
        public const uint InvalidPacketSize     = 0x80043019;
        public const uint InvalidPacketData     = 0x8004301A;
        public const uint InvalidPacketId       = 0x8004301B;
        public const uint PacketTtlExpired      = 0x8004301C;
        public const uint InvalidNewsgroup      = 0x8004301D;
        public const uint NoNewsgroupSelected   = 0x8004301E;
        public const uint EmptyNewsgroup        = 0x8004301F;
        public const uint InvalidArticle        = 0x80043020;
        public const uint NoArticleSelected     = 0x80043021;
        public const uint FirstArticle          = 0x80043022;
        public const uint LastArticle           = 0x80043023;
        public const uint ArticleExists         = 0x80043024;
        public const uint ArticleRejected       = 0x80043025;
        public const uint ArticleTransferFailed = 0x80043026;
        public const uint ArticlePostingDenied  = 0x80043027;
        public const uint ArticlePostingFailed  = 0x80043028;
        public const uint InvalidDateFormat     = 0x80043029;
        public const uint FeatureNotSupported   = 0x8004302A;
        public const uint InvalidFormHandle     = 0x8004302B;
        public const uint InvalidFormAction     = 0x8004302C;
        public const uint InvalidFormMethod     = 0x8004302D;
        public const uint InvalidFormType       = 0x8004302E;
        public const uint InvalidFormField      = 0x8004302F;
        public const uint EmptyForm             = 0x80043030;
        public const uint MaximumConnections    = 0x80043031;
        public const uint ThreadCreationFailed  = 0x80043032;
        public const uint InvalidThreadHandle   = 0x80043033;
        public const uint ThreadTerminated      = 0x80043034;
        public const uint ThreadDeadlock        = 0x80043035;
        public const uint InvalidClientMoniker  = 0x80043036;
        public const uint ClientMonikerExists   = 0x80043037;
        public const uint ServerInactive        = 0x80043038;
        public const uint ServerSuspended       = 0x80043039;
        public const uint NoMessageStore        = 0x8004303A;
        public const uint MessageStoreChanged   = 0x8004303B;
        public const uint MessageNotFound       = 0x8004303C;
        public const uint MessageDeleted        = 0x8004303D;
        public const uint FileChecksumMismatch  = 0x8004303E;
        public const uint FileSizeMismatch      = 0x8004303F;
        public const uint InvalidFeedUrl        = 0x80043040;
        public const uint InvalidFeedFormat     = 0x80043041;
        public const uint InvalidFeedVersion    = 0x80043042;
        public const uint ChannelEmpty          = 0x80043043;
        public const uint InvalidItemNumber     = 0x80043044;
        public const uint ItemNotFound          = 0x80043045;
        public const uint ItemEmpty             = 0x80043046;
        public const uint InvalidItemProperty   = 0x80043047;
        public const uint ItemPropertyNotFound  = 0x80043048;
        public const uint InvalidChannelTitle   = 0x80043049;
        public const uint InvalidChannelLink    = 0x8004304A;
        public const uint InvalidChannelDescription = 0x8004304B;
        public const uint InvalidItemText       = 0x8004304C;
        public const uint InvalidItemLink       = 0x8004304D;
        public const uint InvalidServiceType    = 0x8004304E;
        public const uint ServiceSuspended      = 0x8004304F;
        public const uint ServiceRestricted     = 0x80043050;
        public const uint InvalidProviderName   = 0x80043051;
        public const uint InvalidPhoneNumber    = 0x80043052;
        public const uint GatewayNotFound       = 0x80043053;
        public const uint MessageTooLong        = 0x80043054;
        public const uint InvalidProviderData   = 0x80043055;
        public const uint InvalidGatewayData    = 0x80043056;
        public const uint MultipleProviders     = 0x80043057;
        public const uint ProviderNotFound      = 0x80043058;
        public const uint InvalidMessageService = 0x80043059;
        public const uint InvalidMessageFormat  = 0x8004305A;
        public const uint InvalidConfiguration  = 0x8004305B;
        public const uint ServerActive          = 0x8004305C;
        public const uint ServerPortBound       = 0x8004305D;
        public const uint InvalidClientSession  = 0x8004305E;
        public const uint ClientNotIdentified   = 0x8004305F;
        public const uint InvalidClientState    = 0x80043060;
        public const uint InvalidResultCode     = 0x80043061;
        public const uint CommandRequired       = 0x80043062;
        public const uint CommandDisabled       = 0x80043063;
        public const uint CommandSequence       = 0x80043064;
        public const uint CommandCompleted      = 0x80043065;
        public const uint InvalidProgramName    = 0x80043066;
        public const uint InvalidRequestHeader  = 0x80043067;
        public const uint InvalidVirtualHost    = 0x80043068;
        public const uint VirtualHostNotFound   = 0x80043069;
        public const uint TooManyVirtualHosts   = 0x8004306A;
        public const uint InvalidVirtualPath    = 0x8004306B;
        public const uint VirtualPathNotFound   = 0x8004306C;
        public const uint TooManyVirtualPaths   = 0x8004306D;
        public const uint InvalidTask           = 0x8004306E;
        public const uint TaskActive            = 0x8004306F;
        public const uint TaskQueued            = 0x80043070;
        public const uint TaskSuspended         = 0x80043071;
        public const uint TaskFinished          = 0x80043072;
    }
}
