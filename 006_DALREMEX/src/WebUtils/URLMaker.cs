/*
 * Maps each platform handler to a fixed path under one base address. Each property joins the base
 * and its path every time it is read; for a base "B", FPCXURL gives "B/fpcx".
 */
namespace DALREMEX.WebUtils
{
    /// <summary>
    /// The platform's handler addresses under the base address given to SetUrl. The *_ALTER
    /// forms end in '?' because the callers append query parameters to them.
    /// </summary>
    public class URLMaker
    {
        /// <summary>
        /// Set once in the constructor and never changed. A null base gives paths such as "/fpcx",
        /// because string concatenation treats null as empty.
        /// </summary>
        private readonly string urlBase;

        public URLMaker(string urlBase)
        {
            this.urlBase = urlBase;
        }

        /// <summary>
        /// Nothing is cached. A base that ends in a slash gives a doubled slash, such as "B//test".
        /// </summary>
        public string TEST { get { return urlBase + "/test"; } }
        public string QuitURL { get { return urlBase + "/quit"; } }
        public string NokeyLoginFirstURL { get { return urlBase + "/nokeylogin"; } }
        public string NokeyLoginSecondURL { get { return urlBase + "/login"; } }
        public string LOGINURL { get { return urlBase + "/keylogin"; } }
        public string NSRCXURL { get { return urlBase + "/nsrcx"; } }
        public string SBQRXXCXURL { get { return urlBase + "/sbqrxxcx"; } }
        public string FPCXURL { get { return urlBase + "/fpcx"; } }
        public string FPGXURL { get { return urlBase + "/fpgx"; } }
        public string GXCXURL { get { return urlBase + "/gxcx"; } }
        public string GXTJURL { get { return urlBase + "/gxtj"; } }
        public string BDKGXCXURL { get { return urlBase + "/bdkgxcx"; } }
        public string BDKGXTJURL { get { return urlBase + "/bdkgxtj"; } }
        public string DPCXURL { get { return urlBase + "/dpcx"; } }
        public string JKSCXURL { get { return urlBase + "/jkscx"; } }
        public string QUERYMMURL { get { return urlBase + "/querymm"; } }
        public string HQSSQURL { get { return urlBase + "/hqssq"; } }
        public string QHSSQURL { get { return urlBase + "/qhssq"; } }
        public string QRGYCXURL { get { return urlBase + "/qrgycx"; } }
        public string QRGXURL { get { return urlBase + "/qrgx"; } }
        public string DKTJURL { get { return urlBase + "/dktj"; } }
        public string DKRZSBURL { get { return urlBase + "/dkrzsb"; } }
        public string TSGXCXURL { get { return urlBase + "/tsgxcx"; } }
        public string TSGXURL { get { return urlBase + "/tsgx"; } }
        public string TSQRGXURL { get { return urlBase + "/tsqrgx"; } }
        public string TSTJURL { get { return urlBase + "/tstj"; } }
        public string SZQRMMURL { get { return urlBase + "/szqrmm"; } }
        public string DOWNLOADURL { get { return urlBase + "/download"; } }
        /// <summary>
        /// HttpHelper.Send sees the '?' already in these forms and appends "&amp;" followed by the
        /// joined parameters.
        /// </summary>
        public string DOWNLOADURL_ALTER { get { return urlBase + "/download?"; } }
        public string DOWNLOADTJSJ { get { return urlBase + "/downloadtjsj"; } }
        public string DOWNLOADTJSJ_ALTER { get { return urlBase + "/downloadtjsj?"; } }
        public string DOWNLOADTS { get { return urlBase + "/downloadts"; } }
        public string DOWNLOADTS_ALTER { get { return urlBase + "/downloadts?"; } }
        public string FPXZURL { get { return urlBase + "/fpxz"; } }
        public string FPCYURL { get { return urlBase + "/fpcy"; } }
        public string FPMXURL { get { return urlBase + "/fpmx"; } }
    }
}
