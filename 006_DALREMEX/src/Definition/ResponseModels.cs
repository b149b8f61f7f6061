using System.Collections.Generic;

namespace DALREMEX.Definition
{
    /// <summary>
    /// The platform's plain answer: key1 is the return code, the other keys carry the token,
    /// the message and the data, in places that differ from request to request. GetKey reads
    /// them by reflection, so they are properties.
    /// </summary>
    public class ResponseModel
    {
        public string key1 { get; set; }
        public string key2 { get; set; }
        public string key3 { get; set; }
        public string key4 { get; set; }
        public string key5 { get; set; }
        public string key6 { get; set; }
        public string key7 { get; set; }
        public string key8 { get; set; }
        public string key9 { get; set; }
        public string key10 { get; set; }
    }

    /// <summary>
    /// One page of a DataTables query: the rows of this page and the count of all rows.
    /// </summary>
    public class ResponseTableModel
    {
        public List<List<string>> aaData { get; set; }
        public int iTotalRecords { get; set; }
    }

    /// <summary>
    /// A table answer: key1 the return code, key2 the token (or the message), key3 the page.
    /// </summary>
    public class ResponseDataModel
    {
        public string key1 { get; set; }
        public string key2 { get; set; }
        public ResponseTableModel key3 { get; set; }
    }

    /// <summary>
    /// The customs-certificate table answer: the page in key2 and the token in key3.
    /// </summary>
    public class ResponseDataModel_2
    {
        public string key1 { get; set; }
        public ResponseTableModel key2 { get; set; }
        public string key3 { get; set; }
    }

    /// <summary>
    /// The local signing service's answer.
    /// </summary>
    public class ResponseInterfaceModel
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string version { get; set; }
        public string certInfo { get; set; }
        public string clientHello { get; set; }
        public string clientAuth { get; set; }
        public string p7Signature { get; set; }
    }

    /// <summary>
    /// The tax bureau channel's request (systemId … dqdm) and answer (code, message, data).
    /// </summary>
    public class ResponseChannelModel
    {
        public string systemId { get; set; }
        public string nsrsbh { get; set; }
        public string tranId { get; set; }
        public string glpzhm { get; set; }
        public string dqdm { get; set; }
        public string code { get; set; }
        public string message { get; set; }
        public ChannelData data { get; set; }

        public class ChannelData
        {
            public string body { get; set; }
        }
    }

    /// <summary>
    /// HebEnuoApi.txt as hebEnuoApi_getCookiesInfo writes it: data.content.cookiesMap.DZSWJ_TGC.
    /// </summary>
    public class ResponseHebeidllModel
    {
        public HebeiData data { get; set; }

        public class HebeiData
        {
            public HebeiContent content { get; set; }
        }

        public class HebeiContent
        {
            public HebeiCookies cookiesMap { get; set; }
        }

        public class HebeiCookies
        {
            public string DZSWJ_TGC { get; set; }
        }
    }

    /// <summary>
    /// What hebEnuoApi_getCookiesInfo is given: tax number, user name and password.
    /// </summary>
    public class HebeiCookieRequest<TTaxcode, TUsername, TPassword>
    {
        public HebeiCookieRequest(TTaxcode taxcode, TUsername username, TPassword password)
        {
            this.taxcode = taxcode;
            this.username = username;
            this.password = password;
        }

        public TTaxcode taxcode { get; set; }
        public TUsername username { get; set; }
        public TPassword password { get; set; }
    }
}
