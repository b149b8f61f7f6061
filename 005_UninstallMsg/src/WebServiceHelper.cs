/*
 * Reports client details to the service: updateClientInfo packs nine values into escaped XML,
 * sends that text as the single xml parameter through QuerySoapWebService and ignores the reply.
 * Static setup reads the URL from UserBin.dll and builds ws, which downloads and compiles the
 * WSDL, before updateClientInfo first runs; a failure there surfaces as
 * TypeInitializationException.
 */
using System.Collections;
using System.Xml;

namespace UninstallMsg
{
    class WebserviceHelper : WebServiceBase
    {
        /// <summary>
        /// The status the service answers on success.
        /// </summary>
        private const string SUCCESS_CODE = "200";

        private static string _URL = new UserBinUtil().Read("系统", "接口地址", "");

        public static void updateClientInfo(string bcode,string company, string ctaxno, string deviceno, string clientversion, string clientstate, string autogather, string lastsenddate, string gathermemo)
        {
            Hashtable pars = new Hashtable();
            pars.Add("company", company);
            pars.Add("ctaxno", ctaxno);
            pars.Add("bcode", bcode);
            pars.Add("deviceno", deviceno);
            pars.Add("clientversion", clientversion);
            pars.Add("clientstate", clientstate);
            pars.Add("autogather", autogather);
            pars.Add("lastsenddate", lastsenddate);
            pars.Add("gathermemo", gathermemo);
            string xml = hashtableToSoapXml(pars);
            // The table is reused: after Clear only the xml key remains, the one
            // QuerySoapWebService reads.
            pars.Clear();
            pars.Add("xml", xml);
            QuerySoapWebService(_URL, "updateClientInfo", pars);
        }
        /// <summary>
        /// Must stay below _URL: static initializers run in textual order, so placed above it, _URL
        /// would still be null and the WSDL address would become ?wsdl.
        /// </summary>
        private static WebServiceBase ws = new WebServiceBase(_URL);
        /// <summary>
        /// 通用返回结果解析 作用：1.去掉最外层的root节点,2.根据HTTP方式修改格式
        /// </summary>
        /// <param name="doc">待解析的返回结果</param>
        /// <param name="webserviceType">WEBSERVICE方式</param>
        /// <returns></returns>
        private static Hashtable ReadDalronoXml(XmlDocument doc,WebserviceType webserviceType)
        {
            XmlDocument retDoc = new XmlDocument();
            if (webserviceType == WebserviceType.Http)
            {
                retDoc.XmlResolver = null;
                // Http replies carry the result XML as escaped text, so InnerText unescapes it and
                // it is parsed again; Client replies are used as they are.
                retDoc.LoadXml(doc.InnerText);
            } else {
                retDoc = doc;
            }
            Hashtable retHash = new Hashtable();
            // Expects root/header/status and root/header/message; a missing node makes InnerText
            // throw NullReferenceException.
            string retStatus = retDoc.SelectSingleNode("//root/header/status").InnerText;
            string retMessage = retDoc.SelectSingleNode("//root/header/message").InnerText;
            retHash.Add("status", retStatus);
            retHash.Add("message", retMessage);
            return retHash;
        }
    }
}
