/*
 * Exposes the public surface of an HTTP client built around a native handle, m_hClient, where
 * (IntPtr)(-1) means no handle is open. Event accessors add and remove subscribers on backing
 * delegate fields with a lock-free compare-and-swap loop. Properties either cache plain settings
 * in fields or, when a handle exists, push changes to and read live values from native Http*
 * functions, reporting native failures through RaiseError. Several setters keep boolean flags and
 * the m_dwOptions bit mask in step. The certificate and cipher properties read the m_securityInfo
 * structure only while a handle is open.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;

namespace SocketTools
{
    public partial class HttpClient : IDisposable
    {
        /// <summary>
        /// Subscribers are held in m_delegateCancel. Both accessors update it without a lock, so
        /// handlers can be added or removed from several threads at once without losing an update.
        /// </summary>
        public event EventHandler OnCancel
        {
            add
            {
                // Snapshot of the current delegate, used as the expected value for the first
                // compare-and-swap attempt.
                EventHandler eventHandler = this.m_delegateCancel;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    // Delegates are immutable, so comparand + value builds a new combined
                    // delegate, or just value when comparand is null. CompareExchange stores it
                    // only if the field still holds comparand, and returns what the field held. A
                    // different result means another thread changed the field in between, so the
                    // loop retries with that newer value instead of overwriting the other thread's
                    // change.
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateCancel, comparand + value, comparand);
                }
                while (eventHandler != comparand);
            }

            // Removal uses the same retry loop as add, with subtraction in place of combination.
            remove
            {
                EventHandler eventHandler = this.m_delegateCancel;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    // comparand - value drops the last matching occurrence of value from the
                    // invocation list. Removing a handler that was never added leaves the list as
                    // it was, so the swap succeeds on the first pass. Removing the only handler
                    // yields null, which means no subscribers.
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateCancel, comparand - value, comparand);
                }
                while (eventHandler != comparand);
            }
        }

        /// <summary>
        /// OnCommandEventHandler subscribers live in m_delegateCommand and use the same lock-free
        /// add and remove loop as OnCancel.
        /// </summary>
        public event OnCommandEventHandler OnCommand
        {
            add
            {
                OnCommandEventHandler onCommandEventHandler = this.m_delegateCommand;
                OnCommandEventHandler comparand;
                do
                {
                    comparand = onCommandEventHandler;
                    onCommandEventHandler = Interlocked.CompareExchange<OnCommandEventHandler>(ref this.m_delegateCommand, comparand + value, comparand);
                }
                while (onCommandEventHandler != comparand);
            }

            remove
            {
                OnCommandEventHandler onCommandEventHandler = this.m_delegateCommand;
                OnCommandEventHandler comparand;
                do
                {
                    comparand = onCommandEventHandler;
                    onCommandEventHandler = Interlocked.CompareExchange<OnCommandEventHandler>(ref this.m_delegateCommand, comparand - value, comparand);
                }
                while (onCommandEventHandler != comparand);
            }
        }

        /// <summary>
        /// m_delegateConnect backs this event. Concurrent subscriptions are merged through the same
        /// compare-and-swap retry.
        /// </summary>
        public event EventHandler OnConnect
        {
            add
            {
                EventHandler eventHandler = this.m_delegateConnect;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateConnect, comparand + value, comparand);
                }
                while (eventHandler != comparand);
            }

            remove
            {
                EventHandler eventHandler = this.m_delegateConnect;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateConnect, comparand - value, comparand);
                }
                while (eventHandler != comparand);
            }
        }

        /// <summary>
        /// m_delegateDisconnect backs this event. Add and remove retry until no other thread has
        /// changed the field between read and swap.
        /// </summary>
        public event EventHandler OnDisconnect
        {
            add
            {
                EventHandler eventHandler = this.m_delegateDisconnect;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateDisconnect, comparand + value, comparand);
                }
                while (eventHandler != comparand);
            }

            remove
            {
                EventHandler eventHandler = this.m_delegateDisconnect;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateDisconnect, comparand - value, comparand);
                }
                while (eventHandler != comparand);
            }
        }

        /// <summary>
        /// OnErrorEventHandler subscribers are kept in m_delegateError and updated with the same
        /// lock-free loop.
        /// </summary>
        public event OnErrorEventHandler OnError
        {
            add
            {
                OnErrorEventHandler onErrorEventHandler = this.m_delegateError;
                OnErrorEventHandler comparand;
                do
                {
                    comparand = onErrorEventHandler;
                    onErrorEventHandler = Interlocked.CompareExchange<OnErrorEventHandler>(ref this.m_delegateError, comparand + value, comparand);
                }
                while (onErrorEventHandler != comparand);
            }

            remove
            {
                OnErrorEventHandler onErrorEventHandler = this.m_delegateError;
                OnErrorEventHandler comparand;
                do
                {
                    comparand = onErrorEventHandler;
                    onErrorEventHandler = Interlocked.CompareExchange<OnErrorEventHandler>(ref this.m_delegateError, comparand - value, comparand);
                }
                while (onErrorEventHandler != comparand);
            }
        }

        /// <summary>
        /// m_delegateProgress holds OnProgressEventHandler subscribers. Each accessor retries its
        /// swap until it wins against concurrent changes.
        /// </summary>
        public event OnProgressEventHandler OnProgress
        {
            add
            {
                OnProgressEventHandler onProgressEventHandler = this.m_delegateProgress;
                OnProgressEventHandler comparand;
                do
                {
                    comparand = onProgressEventHandler;
                    onProgressEventHandler = Interlocked.CompareExchange<OnProgressEventHandler>(ref this.m_delegateProgress, comparand + value, comparand);
                }
                while (onProgressEventHandler != comparand);
            }

            remove
            {
                OnProgressEventHandler onProgressEventHandler = this.m_delegateProgress;
                OnProgressEventHandler comparand;
                do
                {
                    comparand = onProgressEventHandler;
                    onProgressEventHandler = Interlocked.CompareExchange<OnProgressEventHandler>(ref this.m_delegateProgress, comparand - value, comparand);
                }
                while (onProgressEventHandler != comparand);
            }
        }

        /// <summary>
        /// m_delegateRead backs this event with the same compare-and-swap add and remove.
        /// </summary>
        public event EventHandler OnRead
        {
            add
            {
                EventHandler eventHandler = this.m_delegateRead;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateRead, comparand + value, comparand);
                }
                while (eventHandler != comparand);
            }

            remove
            {
                EventHandler eventHandler = this.m_delegateRead;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateRead, comparand - value, comparand);
                }
                while (eventHandler != comparand);
            }
        }

        /// <summary>
        /// OnRedirectEventHandler subscribers are stored in m_delegateRedirect using the lock-free
        /// retry pattern.
        /// </summary>
        public event OnRedirectEventHandler OnRedirect
        {
            add
            {
                OnRedirectEventHandler onRedirectEventHandler = this.m_delegateRedirect;
                OnRedirectEventHandler comparand;
                do
                {
                    comparand = onRedirectEventHandler;
                    onRedirectEventHandler = Interlocked.CompareExchange<OnRedirectEventHandler>(ref this.m_delegateRedirect, comparand + value, comparand);
                }
                while (onRedirectEventHandler != comparand);
            }

            remove
            {
                OnRedirectEventHandler onRedirectEventHandler = this.m_delegateRedirect;
                OnRedirectEventHandler comparand;
                do
                {
                    comparand = onRedirectEventHandler;
                    onRedirectEventHandler = Interlocked.CompareExchange<OnRedirectEventHandler>(ref this.m_delegateRedirect, comparand - value, comparand);
                }
                while (onRedirectEventHandler != comparand);
            }
        }

        /// <summary>
        /// m_delegateTaskBegin holds OnTaskBeginEventHandler subscribers. Updates retry whenever
        /// another thread changed the field first.
        /// </summary>
        public event OnTaskBeginEventHandler OnTaskBegin
        {
            add
            {
                OnTaskBeginEventHandler onTaskBeginEventHandler = this.m_delegateTaskBegin;
                OnTaskBeginEventHandler comparand;
                do
                {
                    comparand = onTaskBeginEventHandler;
                    onTaskBeginEventHandler = Interlocked.CompareExchange<OnTaskBeginEventHandler>(ref this.m_delegateTaskBegin, comparand + value, comparand);
                }
                while (onTaskBeginEventHandler != comparand);
            }

            remove
            {
                OnTaskBeginEventHandler onTaskBeginEventHandler = this.m_delegateTaskBegin;
                OnTaskBeginEventHandler comparand;
                do
                {
                    comparand = onTaskBeginEventHandler;
                    onTaskBeginEventHandler = Interlocked.CompareExchange<OnTaskBeginEventHandler>(ref this.m_delegateTaskBegin, comparand - value, comparand);
                }
                while (onTaskBeginEventHandler != comparand);
            }
        }

        /// <summary>
        /// OnTaskEndEventHandler subscribers live in m_delegateTaskEnd with the same lock-free
        /// accessors.
        /// </summary>
        public event OnTaskEndEventHandler OnTaskEnd
        {
            add
            {
                OnTaskEndEventHandler onTaskEndEventHandler = this.m_delegateTaskEnd;
                OnTaskEndEventHandler comparand;
                do
                {
                    comparand = onTaskEndEventHandler;
                    onTaskEndEventHandler = Interlocked.CompareExchange<OnTaskEndEventHandler>(ref this.m_delegateTaskEnd, comparand + value, comparand);
                }
                while (onTaskEndEventHandler != comparand);
            }

            remove
            {
                OnTaskEndEventHandler onTaskEndEventHandler = this.m_delegateTaskEnd;
                OnTaskEndEventHandler comparand;
                do
                {
                    comparand = onTaskEndEventHandler;
                    onTaskEndEventHandler = Interlocked.CompareExchange<OnTaskEndEventHandler>(ref this.m_delegateTaskEnd, comparand - value, comparand);
                }
                while (onTaskEndEventHandler != comparand);
            }
        }

        /// <summary>
        /// m_delegateTaskRun backs this event. Combination and removal go through the
        /// compare-and-swap loop.
        /// </summary>
        public event OnTaskRunEventHandler OnTaskRun
        {
            add
            {
                OnTaskRunEventHandler onTaskRunEventHandler = this.m_delegateTaskRun;
                OnTaskRunEventHandler comparand;
                do
                {
                    comparand = onTaskRunEventHandler;
                    onTaskRunEventHandler = Interlocked.CompareExchange<OnTaskRunEventHandler>(ref this.m_delegateTaskRun, comparand + value, comparand);
                }
                while (onTaskRunEventHandler != comparand);
            }

            remove
            {
                OnTaskRunEventHandler onTaskRunEventHandler = this.m_delegateTaskRun;
                OnTaskRunEventHandler comparand;
                do
                {
                    comparand = onTaskRunEventHandler;
                    onTaskRunEventHandler = Interlocked.CompareExchange<OnTaskRunEventHandler>(ref this.m_delegateTaskRun, comparand - value, comparand);
                }
                while (onTaskRunEventHandler != comparand);
            }
        }

        /// <summary>
        /// m_delegateTimeout holds this event's subscribers, updated without a lock as in the other
        /// events.
        /// </summary>
        public event EventHandler OnTimeout
        {
            add
            {
                EventHandler eventHandler = this.m_delegateTimeout;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateTimeout, comparand + value, comparand);
                }
                while (eventHandler != comparand);
            }

            remove
            {
                EventHandler eventHandler = this.m_delegateTimeout;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateTimeout, comparand - value, comparand);
                }
                while (eventHandler != comparand);
            }
        }

        /// <summary>
        /// m_delegateWrite backs this event with the same retrying add and remove.
        /// </summary>
        public event EventHandler OnWrite
        {
            add
            {
                EventHandler eventHandler = this.m_delegateWrite;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateWrite, comparand + value, comparand);
                }
                while (eventHandler != comparand);
            }

            remove
            {
                EventHandler eventHandler = this.m_delegateWrite;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.m_delegateWrite, comparand - value, comparand);
                }
                while (eventHandler != comparand);
            }
        }

        /// <summary>
        /// Turning redirects off also clears optionRedirect in m_dwOptions. Turning them on only
        /// sets the flag and leaves the mask as it is.
        /// </summary>
        public bool AutoRedirect
        {
            get
            {
                return this.m_bAutoRedirect;
            }

            set
            {
                this.m_bAutoRedirect = value;
                if (!this.m_bAutoRedirect)
                {
                    this.m_dwOptions &= ~(uint)HttpOptions.optionRedirect;
                }
            }
        }

        /// <summary>
        /// Read by the HostAddress and HostName setters to decide whether an assignment is followed
        /// by a forward or reverse name lookup.
        /// </summary>
        public bool AutoResolve
        {
            get
            {
                return this.m_bAutoResolve;
            }

            set
            {
                this.m_bAutoResolve = value;
            }
        }

        /// <summary>
        /// Without a handle only the flag is stored. With a handle, switching to non-blocking
        /// routes native event notifications to a message window, and switching to blocking turns
        /// those notifications off. m_bBlocking changes only after that native step succeeds.
        /// </summary>
        public bool Blocking
        {
            get
            {
                return this.m_bBlocking;
            }

            set
            {
                if (this.m_hClient != (IntPtr)(-1))
                {
                    IntPtr hWndNotify = IntPtr.Zero;
                    uint uMsg = 0;
                    if (!value)
                    {
                        // The message window is created on first use and reused afterwards. If
                        // creation fails, the setter returns before m_bBlocking is changed.
                        if ((this.m_hWnd == IntPtr.Zero) && ((this.m_hWnd = this.CreateMessageWindow()) == IntPtr.Zero))
                        {
                            return;
                        }
                        hWndNotify = this.m_hWnd;
                        uMsg = HttpClient.eventMessage;
                    }
                    // hWndNotify is non-zero only in the non-blocking case. So this branch enables
                    // events, and the else branch disables them when value is true.
                    if (hWndNotify != IntPtr.Zero)
                    {
                        if (HttpEnableEvents(this.m_hClient, hWndNotify, uMsg) == -1)
                        {
                            // On a native failure the error is reported and m_bBlocking keeps its
                            // previous value.
                            this.RaiseError();
                            return;
                        }
                    }
                    else if (HttpDisableEvents(this.m_hClient) == -1)
                    {
                        this.RaiseError();
                        return;
                    }
                }
                this.m_bBlocking = value;
            }
        }

        /// <summary>
        /// Returns an empty string while no handle is open. Otherwise ConvertSystemTime formats the
        /// expiry time held in m_securityInfo into strBuffer.
        /// </summary>
        public string CertificateExpires
        {
            get
            {
                string strBuffer = string.Empty;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    this.ConvertSystemTime(ref this.m_securityInfo.stCertExpires, ref strBuffer);
                }
                return strBuffer;
            }
        }

        /// <summary>
        /// Works like CertificateExpires, but reads the issue time from m_securityInfo.
        /// </summary>
        public string CertificateIssued
        {
            get
            {
                string strBuffer = string.Empty;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    this.ConvertSystemTime(ref this.m_securityInfo.stCertIssued, ref strBuffer);
                }
                return strBuffer;
            }
        }

        /// <summary>
        /// The issuer text is a native string pointer inside m_securityInfo. A null pointer or no
        /// handle yields an empty string.
        /// </summary>
        public string CertificateIssuer
        {
            get
            {
                string strBuffer = string.Empty;
                if ((this.m_hClient != (IntPtr)(-1)) && (this.m_securityInfo.lpszCertIssuer != IntPtr.Zero))
                {
                    // The measured length excludes the terminator, so the buffer and copy size get
                    // one extra slot; an issuer of 20 characters is copied with a size of 21. A
                    // zero length skips the copy and leaves the result empty.
                    int nLength = this.StringLength(this.m_securityInfo.lpszCertIssuer);
                    if (nLength > 0)
                    {
                        StringBuilder stringBuffer = new StringBuilder(nLength + 1);
                        this.CopyString(stringBuffer, this.m_securityInfo.lpszCertIssuer, nLength + 1);
                        strBuffer = stringBuffer.ToString();
                    }
                }
                return strBuffer;
            }
        }

        public string CertificateName
        {
            get
            {
                return this.m_strCertName;
            }

            set
            {
                this.m_strCertName = value;
            }
        }

        public string CertificatePassword
        {
            get
            {
                return this.m_strCertPassword;
            }

            set
            {
                this.m_strCertPassword = value;
            }
        }

        /// <summary>
        /// The raw dwCertStatus value is cast to SecurityCertificate. With no handle, the result is
        /// the enum value for zero.
        /// </summary>
        public SecurityCertificate CertificateStatus
        {
            get
            {
                int nStatus = 0;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    nStatus = (int)this.m_securityInfo.dwCertStatus;
                }
                return (SecurityCertificate)nStatus;
            }
        }

        public string CertificateStore
        {
            get
            {
                return this.m_strCertStore;
            }

            set
            {
                this.m_strCertStore = value;
            }
        }

        /// <summary>
        /// Reads the subject the way CertificateIssuer reads the issuer: measure the native string
        /// and copy length plus one. The result is empty for a null pointer, a zero length or no
        /// handle.
        /// </summary>
        public string CertificateSubject
        {
            get
            {
                string strBuffer = string.Empty;
                if ((this.m_hClient != (IntPtr)(-1)) && (this.m_securityInfo.lpszCertSubject != IntPtr.Zero))
                {
                    int nLength = this.StringLength(this.m_securityInfo.lpszCertSubject);
                    if (nLength > 0)
                    {
                        StringBuilder stringBuffer = new StringBuilder(nLength + 1);
                        this.CopyString(stringBuffer, this.m_securityInfo.lpszCertSubject, nLength + 1);
                        strBuffer = stringBuffer.ToString();
                    }
                }
                return strBuffer;
            }
        }

        public string CertificateUser
        {
            get
            {
                return this.m_strCertUser;
            }

            set
            {
                this.m_strCertUser = value;
            }
        }

        /// <summary>
        /// The cached flag is updated whether or not a handle exists. With a handle, the native
        /// call receives 1 or 0 and its return value is not checked.
        /// </summary>
        public bool Compression
        {
            get
            {
                return this.m_bCompression;
            }

            set
            {
                if (this.m_hClient != (IntPtr)(-1))
                {
                    HttpEnableCompression(this.m_hClient, value ? 1 : 0);
                }
                this.m_bCompression = value;
            }
        }

        /// <summary>
        /// Not cached: each read calls EnumCookies, so the count reflects the cookies present at
        /// the moment of the read.
        /// </summary>
        public int CookieCount
        {
            get
            {
                return this.EnumCookies();
            }
        }

        /// <summary>
        /// Zero when no handle is open; otherwise the cipher strength recorded in m_securityInfo.
        /// </summary>
        public int CipherStrength
        {
            get
            {
                int nStrength = 0;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    nStrength = (int)this.m_securityInfo.dwCipherStrength;
                }
                return nStrength;
            }
        }

        /// <summary>
        /// The setter stores the value first and pushes it to the native layer only while a handle
        /// is open, so an assignment made without a handle is still kept.
        /// </summary>
        public HttpEncoding Encoding
        {
            get
            {
                return (HttpEncoding)this.m_nEncodingType;
            }

            set
            {
                this.m_nEncodingType = (int)value;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    HttpSetEncodingType(this.m_hClient, this.m_nEncodingType);
                }
            }
        }

        /// <summary>
        /// When IsResourceUrl accepts the given value, the stored action is the current Resource
        /// string rather than value itself. The result therefore depends on what Resource holds at
        /// the time of assignment.
        /// </summary>
        public string FormAction
        {
            get
            {
                return this.m_strFormAction;
            }

            set
            {
                if (this.IsResourceUrl(value))
                {
                    this.m_strFormAction = this.m_strResource;
                }
                else
                {
                    this.m_strFormAction = value;
                }
            }
        }

        public HttpFormMethod FormMethod
        {
            get
            {
                return (HttpFormMethod)this.m_nFormMethod;
            }

            set
            {
                this.m_nFormMethod = (int)value;
            }
        }

        public HttpFormType FormType
        {
            get
            {
                return (HttpFormType)this.m_nFormType;
            }

            set
            {
                this.m_nFormType = (int)value;
            }
        }

        /// <summary>
        /// Exposes the native handle as an int; it reads -1 while no handle is open.
        /// </summary>
        public int Handle
        {
            get
            {
                return (int)this.m_hClient;
            }
        }

        /// <summary>
        /// Zero without a handle; otherwise the hash strength recorded in m_securityInfo.
        /// </summary>
        public int HashStrength
        {
            get
            {
                int nStrength = 0;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    nStrength = (int)this.m_securityInfo.dwHashStrength;
                }
                return nStrength;
            }
        }

        /// <summary>
        /// Names the header that HeaderValue reads and writes, so it has to be set before
        /// HeaderValue is used.
        /// </summary>
        public string HeaderField
        {
            get
            {
                return this.m_strHeaderField;
            }

            set
            {
                this.m_strHeaderField = value;
            }
        }

        /// <summary>
        /// Not cached: the getter looks up the header named by HeaderField through GetHeader on
        /// each read, and the setter writes through SetHeader. Changing HeaderField changes which
        /// header both sides touch.
        /// </summary>
        public string HeaderValue
        {
            get
            {
                string strBuffer = string.Empty;
                this.GetHeader(this.m_strHeaderField, ref strBuffer);
                return strBuffer;
            }

            set
            {
                this.SetHeader(this.m_strHeaderField, value);
            }
        }

        public string HostAddress
        {
            get
            {
                // Resolves on demand. The host name is looked up only when no address is cached
                // and a handle exists, and a successful result is cached so later reads skip the
                // lookup. A failed lookup returns the empty string and raises no error here.
                if ((this.m_strHostAddress.Length == 0) && (this.m_hClient != (IntPtr)(-1)))
                {
                    InternetAddress address = new InternetAddress();
                    int nAddressFamily = 0;
                    // The address family argument stays 0 unless the prefer-IPv6 bit is set in
                    // m_dwOptions, in which case it is addressIpv6. Every address lookup in this
                    // class makes the same choice.
                    if ((this.m_dwOptions & HttpClient.httpOptionPreferIPv6) != 0)
                    {
                        nAddressFamily = HttpClient.addressIpv6;
                    }
                    if (HttpGetHostAddress(this.m_strHostName, nAddressFamily, ref address) != -1)
                    {
                        // Formatted addresses are written into a 64-character buffer.
                        StringBuilder stringBuffer = new StringBuilder(0x40);
                        HttpFormatAddress(ref address, stringBuffer, 0x40);
                        this.m_strHostAddress = stringBuffer.ToString();
                    }
                }
                return this.m_strHostAddress;
            }

            set
            {
                // Input is trimmed. An empty result clears the cached address but leaves HostName
                // as it is.
                string strAddress = value.Trim();
                if (strAddress.Length == 0)
                {
                    this.m_strHostAddress = strAddress;
                }
                else
                {
                    InternetAddress address = new InternetAddress();
                    int nAddressFamily = 0;
                    if ((this.m_dwOptions & HttpClient.httpOptionPreferIPv6) != 0)
                    {
                        nAddressFamily = HttpClient.addressIpv6;
                    }
                    // The text has to parse as a numeric address. If it does not, the error is
                    // raised and both cached fields stay unchanged.
                    if (HttpGetAddress(strAddress, nAddressFamily, ref address) == -1)
                    {
                        this.RaiseError();
                    }
                    else
                    {
                        // The stored address is the formatted form of the parsed value, not the
                        // caller's text. The host name is cleared so a name left from an earlier
                        // assignment is not kept alongside the new address.
                        StringBuilder stringBuffer = new StringBuilder(0x40);
                        HttpFormatAddress(ref address, stringBuffer, 0x40);
                        this.m_strHostAddress = stringBuffer.ToString();
                        this.m_strHostName = string.Empty;
                        // With AutoResolve on, a reverse lookup fills HostName from a
                        // 128-character buffer. The lookup's return value is not checked before
                        // the buffer is used.
                        if (this.m_bAutoResolve)
                        {
                            StringBuilder lpName = new StringBuilder(0x80);
                            HttpGetHostName(ref address, lpName, 0x80);
                            this.m_strHostName = this.FromUnicode(lpName.ToString());
                        }
                    }
                }
            }
        }

        public string HostName
        {
            get
            {
                return this.m_strHostName;
            }

            set
            {
                // As with HostAddress, the value is trimmed, and an empty result clears only
                // HostName.
                string strName = value.Trim();
                if (strName.Length == 0)
                {
                    this.m_strHostName = strName;
                }
                else
                {
                    InternetAddress address = new InternetAddress();
                    int nAddressFamily = 0;
                    if ((this.m_dwOptions & HttpClient.httpOptionPreferIPv6) != 0)
                    {
                        nAddressFamily = HttpClient.addressIpv6;
                    }
                    // A value that parses as a numeric address is handled like an assignment to
                    // HostAddress. Anything else is kept as a name.
                    if (HttpGetAddress(strName, nAddressFamily, ref address) == -1)
                    {
                        // For a name, the old address is cleared first. With AutoResolve on, a
                        // forward lookup on the ToUnicode form of the name refills it. A failed
                        // lookup leaves HostAddress empty, so the getter retries once a handle
                        // exists.
                        this.m_strHostName = strName;
                        this.m_strHostAddress = string.Empty;
                        if (this.m_bAutoResolve && (HttpGetHostAddress(this.ToUnicode(this.m_strHostName), nAddressFamily, ref address) != -1))
                        {
                            StringBuilder stringBuffer = new StringBuilder(0x40);
                            HttpFormatAddress(ref address, stringBuffer, 0x40);
                            this.m_strHostAddress = stringBuffer.ToString();
                        }
                    }
                    else
                    {
                        // Same steps as the HostAddress setter: store the formatted address, drop
                        // the name, and reverse-resolve it when AutoResolve is on.
                        StringBuilder stringBuffer = new StringBuilder(0x40);
                        HttpFormatAddress(ref address, stringBuffer, 0x40);
                        this.m_strHostAddress = stringBuffer.ToString();
                        this.m_strHostName = string.Empty;
                        if (this.m_bAutoResolve)
                        {
                            StringBuilder lpName = new StringBuilder(0x80);
                            HttpGetHostName(ref address, lpName, 0x80);
                            this.m_strHostName = this.FromUnicode(lpName.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// False without a handle; otherwise true when HttpIsBlocking reports a non-zero value for
        /// the handle.
        /// </summary>
        public bool IsBlocked
        {
            get
            {
                return ((this.m_hClient != (IntPtr)(-1)) && (HttpIsBlocking(this.m_hClient) != 0));
            }
        }

        public bool IsConnected
        {
            get
            {
                return this.m_bConnected;
            }
        }

        public bool IsInitialized
        {
            get
            {
                return this.m_bInitialized;
            }
        }

        /// <summary>
        /// False without a handle. With one, true when HttpIsReadable returns non-zero; the
        /// available count it writes to pdwAvailable is discarded.
        /// </summary>
        public bool IsReadable
        {
            get
            {
                if (this.m_hClient != (IntPtr)(-1))
                {
                    uint pdwAvailable = 0;
                    return (HttpIsReadable(this.m_hClient, 0, ref pdwAvailable) != 0);
                }
                return false;
            }
        }

        /// <summary>
        /// False without a handle; otherwise true when HttpIsWritable returns non-zero.
        /// </summary>
        public bool IsWritable
        {
            get
            {
                return ((this.m_hClient != (IntPtr)(-1)) && (HttpIsWritable(this.m_hClient, 0) != 0));
            }
        }

        /// <summary>
        /// Disabling also clears optionKeepAlive in m_dwOptions; enabling does not set that bit.
        /// With a handle, the flag is pushed as 1 or 0 through HttpSetOption, and the result is
        /// ignored.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return this.m_bKeepAlive;
            }

            set
            {
                this.m_bKeepAlive = value;
                int dwOptionValue = 0;
                if (this.m_bKeepAlive)
                {
                    dwOptionValue = 1;
                }
                else
                {
                    this.m_dwOptions &= ~(uint)HttpOptions.optionKeepAlive;
                }
                if (this.m_hClient != (IntPtr)(-1))
                {
                    HttpSetOption(this.m_hClient, 2, dwOptionValue);
                }
            }
        }

        /// <summary>
        /// Only the low 16 bits of the stored error are exposed; a stored value of 0x00050010 reads
        /// as 0x0010.
        /// </summary>
        public ErrorCode LastError
        {
            get
            {
                return (ErrorCode)(this.m_dwLastError & 0xffff);
            }

            set
            {
                // The setter hands the code to the native layer and reads it back. The cached
                // value is therefore what the native side reports, not the raw argument.
                HttpSetLastError((uint)value);
                this.m_dwLastError = HttpGetLastError();
            }
        }

        public string LastErrorString
        {
            get
            {
                // Zero means no error and gives an empty string. Otherwise the text is rebuilt on
                // every read and cached in m_strLastError.
                if (this.m_dwLastError == 0)
                {
                    this.m_strLastError = string.Empty;
                }
                else
                {
                    StringBuilder stringBuffer = new StringBuilder(0x80);
                    // Native text is limited to a 128-character buffer. When the native call
                    // returns no characters, a generic message is built from the low 16 bits, for
                    // example Unknown error 16 for a stored 0x00050010.
                    if (HttpGetErrorString(this.m_dwLastError, stringBuffer, 0x80) > 0)
                    {
                        this.m_strLastError = stringBuffer.ToString();
                    }
                    else
                    {
                        this.m_strLastError = string.Format("Unknown error {0}", this.m_dwLastError & 0xffff);
                    }
                }
                return this.m_strLastError;
            }
        }

        public string LocalAddress
        {
            get
            {
                InternetAddress address = new InternetAddress();
                int nPort = 0;
                int nAddressFamily = 0;
                if ((this.m_dwOptions & HttpClient.httpOptionPreferIPv6) != 0)
                {
                    nAddressFamily = HttpClient.addressIpv6;
                }
                // There is no handle check here; the native call gets whatever m_hClient holds. A
                // failure raises the error and returns an empty string.
                if (HttpGetLocalAddress(this.m_hClient, nAddressFamily, ref address, ref nPort) == -1)
                {
                    this.RaiseError();
                    return string.Empty;
                }
                StringBuilder stringBuffer = new StringBuilder(0x40);
                HttpFormatAddress(ref address, stringBuffer, 0x40);
                return stringBuffer.ToString();
            }
        }

        public bool Localize
        {
            get
            {
                return this.m_bLocalize;
            }

            set
            {
                this.m_bLocalize = value;
            }
        }

        public string LocalName
        {
            get
            {
                // The local machine name is read into a 128-character buffer. On failure the error
                // is raised, but the buffer contents are still converted and returned.
                StringBuilder pszHostName = new StringBuilder(0x80);
                if (HttpGetLocalName(pszHostName, 0x80) == -1)
                {
                    this.RaiseError();
                }
                return this.FromUnicode(pszHostName.ToString());
            }
        }

        /// <summary>
        /// Returns 0 without a handle. With one, the port comes from the same local-address query
        /// as LocalAddress; a failure raises the error and returns nPort as the call left it.
        /// </summary>
        public int LocalPort
        {
            get
            {
                int nPort = 0;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    InternetAddress address = new InternetAddress();
                    int nAddressFamily = 0;
                    if ((this.m_dwOptions & HttpClient.httpOptionPreferIPv6) != 0)
                    {
                        nAddressFamily = HttpClient.addressIpv6;
                    }
                    if (HttpGetLocalAddress(this.m_hClient, nAddressFamily, ref address, ref nPort) == -1)
                    {
                        this.RaiseError();
                    }
                }
                return nPort;
            }
        }

        /// <summary>
        /// Assigning the whole mask re-derives AutoRedirect, KeepAlive, Secure and ThreadModel from
        /// its bits so those fields agree with it. Nothing is sent to the native layer here, even
        /// while a handle is open.
        /// </summary>
        public HttpOptions Options
        {
            get
            {
                return (HttpOptions)this.m_dwOptions;
            }

            set
            {
                this.m_dwOptions = (uint)value;
                this.m_bAutoRedirect = (this.m_dwOptions & (uint)HttpOptions.optionRedirect) != 0;
                this.m_bKeepAlive = (this.m_dwOptions & (uint)HttpOptions.optionKeepAlive) != 0;
                this.m_bSecure = (this.m_dwOptions & (uint)HttpOptions.optionSecure) != 0;
                // The free-thread bit alone decides the model: clear gives modelSingleThread, set
                // gives modelFreeThread.
                if ((this.m_dwOptions & HttpClient.httpOptionFreeThread) == 0)
                {
                    this.m_threadModel = ThreadingModel.modelSingleThread;
                }
                else
                {
                    this.m_threadModel = ThreadingModel.modelFreeThread;
                }
            }
        }

        public string Password
        {
            get
            {
                return this.m_strPassword;
            }

            set
            {
                this.m_strPassword = value;
            }
        }

        public HttpPriority Priority
        {
            get
            {
                // While a handle exists, the cached priority is refreshed from it so reads give
                // the live value. Without a handle, the last value set is returned.
                if (this.m_hClient != (IntPtr)(-1))
                {
                    this.m_nPriority = HttpGetPriority(this.m_hClient);
                }
                return (HttpPriority)this.m_nPriority;
            }

            set
            {
                this.m_nPriority = (int)value;
                // The new value is cached before the native call. After a failure, the cache and
                // the handle's actual priority can differ until the next read refreshes it.
                if ((this.m_hClient != (IntPtr)(-1)) && (HttpSetPriority(this.m_hClient, this.m_nPriority) == -1))
                {
                    this.RaiseError();
                }
            }
        }

        public HttpVersion ProtocolVersion
        {
            get
            {
                return (HttpVersion)this.m_dwProtocolVersion;
            }

            set
            {
                this.m_dwProtocolVersion = (uint)value;
            }
        }

        public string ProxyHost
        {
            get
            {
                return this.m_strProxyHost;
            }

            set
            {
                this.m_strProxyHost = value;
            }
        }

        public string ProxyPassword
        {
            get
            {
                return this.m_strProxyPassword;
            }

            set
            {
                this.m_strProxyPassword = value;
            }
        }

        public int ProxyPort
        {
            get
            {
                return this.m_nProxyPort;
            }

            set
            {
                this.m_nProxyPort = value;
            }
        }

        public HttpProxyType ProxyType
        {
            get
            {
                return (HttpProxyType)this.m_nProxyType;
            }

            set
            {
                this.m_nProxyType = (int)value;
            }
        }

        public string ProxyUser
        {
            get
            {
                return this.m_strProxyUser;
            }

            set
            {
                this.m_strProxyUser = value;
            }
        }

        public int RemotePort
        {
            get
            {
                return this.m_nRemotePort;
            }

            set
            {
                // The port can change only while no handle exists; otherwise AlreadyConnected is
                // raised. Values 0 through 65535 are accepted, so 0 passes, while 65536 or a
                // negative value raises InvalidServicePort and keeps the old port.
                if (this.m_hClient == (IntPtr)(-1))
                {
                    if (value < 0 || value > 0xffff)
                    {
                        this.RaiseError(LibraryError.InvalidServicePort);
                    }
                    else
                    {
                        this.m_nRemotePort = value;
                    }
                }
                else
                {
                    this.RaiseError(LibraryError.AlreadyConnected);
                }
            }
        }

        public string RemoteService
        {
            get
            {
                string strBuffer = string.Empty;
                // Only ports 1 through 65535 are looked up, so port 0 gives an empty string. The
                // service name is read into a 128-character buffer.
                if ((this.m_nRemotePort > 0) && (this.m_nRemotePort < 0x10000))
                {
                    StringBuilder stringBuffer = new StringBuilder(0x80);
                    HttpGetServiceName(this.m_nRemotePort, stringBuffer, 0x80);
                    strBuffer = stringBuffer.ToString();
                }
                return strBuffer;
            }

            set
            {
                // Maps a service name to its port. A result of -1 raises the error and leaves the
                // port unchanged. Unlike RemotePort, this setter checks neither for an open handle
                // nor the range.
                int nPort = HttpGetServicePort(value);
                if (nPort == -1)
                {
                    this.RaiseError();
                }
                else
                {
                    this.m_nRemotePort = nPort;
                }
            }
        }

        public string Resource
        {
            get
            {
                return this.m_strResource;
            }

            set
            {
                this.m_strResource = value;
            }
        }

        public int ResultCode
        {
            get
            {
                // Refreshed from the handle on each read while one exists; otherwise the last code
                // fetched is returned.
                if (this.m_hClient != (IntPtr)(-1))
                {
                    this.m_nResult = HttpGetResultCode(this.m_hClient);
                }
                return this.m_nResult;
            }
        }

        public string ResultString
        {
            get
            {
                if (this.m_hClient != (IntPtr)(-1))
                {
                    StringBuilder stringBuffer = new StringBuilder(0x400);
                    // The cached text is cleared before the query, so a failed or empty native
                    // result gives an empty string rather than the previous response. Up to 1024
                    // characters are read.
                    this.m_strResult = string.Empty;
                    if (HttpGetResultString(this.m_hClient, stringBuffer, 0x400) > 0)
                    {
                        this.m_strResult = this.FromUnicode(stringBuffer.ToString());
                    }
                }
                return this.m_strResult;
            }
        }

        public bool Secure
        {
            get
            {
                return this.m_bSecure;
            }

            set
            {
                // With no handle the flag is simply stored. With a handle, assigning the current
                // value does nothing and any change raises AlreadyConnected. This setter does not
                // touch optionSecure in m_dwOptions, whereas SecureProtocol does.
                if (this.m_hClient == (IntPtr)(-1))
                {
                    this.m_bSecure = value;
                }
                else if (this.m_bSecure != value)
                {
                    this.RaiseError(LibraryError.AlreadyConnected);
                }
            }
        }

        /// <summary>
        /// Zero, cast to the enum, when no handle is open; otherwise the cipher value recorded in
        /// m_securityInfo. SecureHash and SecureKeyExchange follow the same rule for their fields.
        /// </summary>
        public SecureCipherAlgorithm SecureCipher
        {
            get
            {
                int nCipher = 0;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    nCipher = (int)this.m_securityInfo.dwCipher;
                }
                return (SecureCipherAlgorithm)nCipher;
            }
        }

        public SecureHashAlgorithm SecureHash
        {
            get
            {
                int nHash = 0;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    nHash = (int)this.m_securityInfo.dwHash;
                }
                return (SecureHashAlgorithm)nHash;
            }
        }

        public SecureKeyAlgorithm SecureKeyExchange
        {
            get
            {
                int nKeyExchange = 0;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    nKeyExchange = (int)this.m_securityInfo.dwKeyExchange;
                }
                return (SecureKeyAlgorithm)nKeyExchange;
            }
        }

        public SecurityProtocols SecureProtocol
        {
            get
            {
                // Three cases: with a handle, the protocol from m_securityInfo; without one, the
                // configured m_dwSecureProtocol, but only if optionSecure is set; otherwise 0.
                uint dwProtocol = 0;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    dwProtocol = this.m_securityInfo.dwProtocol;
                }
                else if ((this.m_dwOptions & (uint)HttpOptions.optionSecure) != 0)
                {
                    dwProtocol = this.m_dwSecureProtocol;
                }
                return (SecurityProtocols)dwProtocol;
            }

            set
            {
                // The protocol can be chosen only before a handle exists; afterwards
                // AlreadyConnected is raised and nothing changes.
                if (this.m_hClient != (IntPtr)(-1))
                {
                    this.RaiseError(LibraryError.AlreadyConnected);
                }
                else
                {
                    this.m_dwSecureProtocol = (uint)value;
                    // protocolNone turns security off in both the option mask and m_bSecure. Any
                    // other value turns both on, which keeps the two in agreement.
                    if (value == SecurityProtocols.protocolNone)
                    {
                        this.m_dwOptions &= ~(uint)HttpOptions.optionSecure;
                        this.m_bSecure = false;
                    }
                    else
                    {
                        this.m_dwOptions |= (uint)HttpOptions.optionSecure;
                        this.m_bSecure = true;
                    }
                }
            }
        }

        public HttpStatus Status
        {
            get
            {
                int nStatus = 0;
                if (this.m_hClient != (IntPtr)(-1))
                {
                    // Read live from HttpGetStatus and not cached; zero without a handle.
                    nStatus = HttpGetStatus(this.m_hClient);
                }
                return (HttpStatus)nStatus;
            }
        }

        public ThreadingModel ThreadModel
        {
            get
            {
                return this.m_threadModel;
            }

            set
            {
                // Any value other than modelSingleThread is normalized to modelFreeThread, so only
                // those two models are stored. The free-thread option bit is then set or cleared
                // to match, mirroring how the Options setter derives the model from that bit.
                this.m_threadModel = value;
                if (this.m_threadModel != ThreadingModel.modelSingleThread)
                {
                    this.m_threadModel = ThreadingModel.modelFreeThread;
                }
                switch (this.m_threadModel)
                {
                    case ThreadingModel.modelSingleThread:
                        this.m_dwOptions &= ~HttpClient.httpOptionFreeThread;
                        return;

                    case ThreadingModel.modelFreeThread:
                        this.m_dwOptions |= HttpClient.httpOptionFreeThread;
                        return;

                    default:
                        return;
                }
            }
        }

        public bool ThrowError
        {
            get
            {
                return this.m_bThrowError;
            }

            set
            {
                this.m_bThrowError = value;
            }
        }

        public int TaskCount
        {
            get
            {
                // Counts the entries in m_listTasks at the moment of the read.
                return this.m_listTasks.Count;
            }
        }

        public int TaskId
        {
            get
            {
                return (int)this.m_nTaskId;
            }
        }

        public ArrayList TaskList
        {
            get
            {
                // Returns a read-only wrapper around a shallow copy of m_listTasks. Callers cannot
                // add or remove tasks through it, and later changes to the internal list do not
                // appear in the snapshot, although the task objects themselves are shared.
                ArrayList list = (ArrayList)this.m_listTasks.Clone();
                return ArrayList.ReadOnly(list);
            }
        }
    }
}
