/*
 * Calls SOAP web services in two ways. The url constructor downloads the WSDL, compiles a proxy
 * assembly in memory and keeps one proxy instance, so Invoke can call operations by name through
 * reflection. The static QuerySoapWebService path builds a SOAP 1.1 envelope by hand around a
 * single xml parameter, posts it with SetWebRequest and WriteRequestData, and unwraps the reply
 * into a document rooted at root. Hashtable helpers turn key/value tables into XML text for that
 * parameter; static state is a fixed namespace, a one-hour timeout and a per-URL namespace cache.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.CodeDom;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using System.Collections;

namespace UninstallMsg
{
    class WebServiceBase
    {
        /// <summary>
        /// Namespace given to the generated proxy code; the proxy type is later found by its base
        /// class, not by this name.
        /// </summary>
        const string CODE_NAMESPACE = "Quanoto.WebServiceAgent.Dynamic";
        /// <summary>
        /// 代理类对象
        /// </summary>
        private object agent;

        /// <summary>
        /// 代理类类型
        /// </summary>
        private Type agentType;

        /// <summary>
        /// 不带参数的构造函数
        /// </summary>
        public WebServiceBase()
        {
        }

        /// <summary>
        /// 带参数的构造函数
        /// </summary>
        /// <param name="url"></param>
        public WebServiceBase(string url)
        {
            //获取WSDL
            XmlTextReader reader = new XmlTextReader(url + "?wsdl");
            ServiceDescription sd = ServiceDescription.Read(reader);
            reader.Close();
            ServiceDescriptionImporter sdi = new ServiceDescriptionImporter();
            sdi.AddServiceDescription(sd, null, null);

            //生成WebService访问类
            CodeNamespace namespace_ = new CodeNamespace(CODE_NAMESPACE);
            CodeCompileUnit compileUnit = new CodeCompileUnit();
            compileUnit.Namespaces.Add(namespace_);
            // Import fills namespace_ with the proxy class and the data types the WSDL declares;
            // the compile unit already holds namespace_, so compiling the unit compiles them.
            sdi.Import(namespace_, compileUnit);
            CSharpCodeProvider provider = new CSharpCodeProvider();
            CompilerParameters param = new CompilerParameters();
            // Generated proxies need these three assemblies; without System.Web.Services.dll their
            // protocol base class would not resolve.
            param.ReferencedAssemblies.Add("System.dll");
            param.ReferencedAssemblies.Add("System.Xml.dll");
            param.ReferencedAssemblies.Add("System.Web.Services.dll");

            //编译代理类
            CompilerResults result = provider.CompileAssemblyFromDom(param, compileUnit);
            if (result.Errors.HasErrors)
            {
                // All compiler messages are joined, one per line, into a single exception: two
                // errors give a two-line message.
                throw new Exception(string.Join(Environment.NewLine, result.Errors.Cast<CompilerError>().Select(e => e.ToString())));
            }
            // The proxy is the type deriving from the web-service client protocol; data classes
            // and enums that the WSDL also produces are passed over.
            agentType = result.CompiledAssembly.GetTypes().First(t => t.IsSubclassOf(typeof(System.Web.Services.Protocols.WebClientProtocol)));
            // Uses the proxy's public parameterless constructor, which takes its Url from the
            // service address written in the WSDL.
            agent = Activator.CreateInstance(agentType);
        }

        /// <summary>
        /// 为代理类指定参数
        /// </summary>
        /// <param name="args"></param>
        public object Invoke(string methodName, params object[] args)
        {
            // GetMethod matches by name only: an unknown name returns null and the next Invoke
            // then throws NullReferenceException, and an overloaded name throws
            // AmbiguousMatchException. After the parameterless constructor agentType is null and
            // this line throws.
            MethodInfo mi = agentType.GetMethod(methodName);
            return Invoke(mi, args);
        }

        /// <summary>
        /// 调用代理类指定的方法
        /// </summary>
        /// <param name="args"></param>
        public object Invoke(MethodInfo method, params object[] args)
        {
            return method.Invoke(agent, args);
        }

        /// <summary>
        /// 读取代理类的所有方法
        /// </summary>
        /// <returns></returns>
        public MethodInfo[] Methods
        {
            get { return agentType.GetMethods(); }
        }
        public static XmlDocument QuerySoapWebService(string URL, string MethodName, Hashtable Pars)
        {
            // Passes the fixed nameSpace rather than looking it up, so this overload never takes
            // the null-namespace exit.
            return QuerySoapWebService(URL, MethodName, Pars, nameSpace);
        }


        public static XmlDocument QuerySoapWebService3(string URL, string MethodName, Hashtable Pars)
        {

            // Only Pars["xml"] is sent, inside a CDATA section, so other keys are ignored and the
            // value must not contain ]]>, which would end the section early; a missing key sends
            // an empty element.
            string paramsXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                                "<soap:Body>" +
                                "<fun:" + MethodName + " xmlns:fun='http://service.webservice.finance.dalrono.com'>" +
                                "<xml><![CDATA[" + Pars["xml"] + "]]></xml>" +
                                "</fun:" + MethodName + ">" +
                                "</soap:Body>" +
                                "</soap:Envelope>";
            byte[] inData = Encoding.UTF8.GetBytes(paramsXml);
            WebClient myWebClient = new WebClient();
            myWebClient.Headers.Add("Content-Type", "text/xml; charset=utf-8");
            myWebClient.Headers.Add("SOAPAction", "");
            Console.WriteLine("开始连接webservice.时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Console.WriteLine("线程ID:" + System.Threading.Thread.CurrentThread.ManagedThreadId);
            System.Threading.Thread.Sleep(3000);
            byte[] responseArray = myWebClient.UploadData(URL, "POST", inData);
            string result = Encoding.UTF8.GetString(responseArray);
            Console.WriteLine("线程[{0}]返回值：{1}", System.Threading.Thread.CurrentThread.ManagedThreadId, result);
            return null;
        }

        private static XmlDocument QuerySoapWebService(string URL, string MethodName, Hashtable Pars, string XmlNs)
        {
            if (XmlNs == null)
            {
                return null;
            }

            _xmlNamespaces[URL] = XmlNs;//加入Hashtable,以便在回应时加入命名空间前辍而能索引到节点.
            // Nothing before the try block is guarded: a null or malformed URL throws from the Uri
            // constructor to the caller instead of giving null.
            HttpWebRequest Soapreq = (HttpWebRequest)HttpWebRequest.Create(new Uri(URL));
            Soapreq.Method = "POST";
            Soapreq.ContentType = "text/xml; charset=utf-8";
            Soapreq.Headers.Add("SOAPAction", "");

             // Same envelope shape as QuerySoapWebService3, with the same rule that the xml value
             // must not contain ]]>.
             string paramsXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                                "<soap:Body>" +
                                "<fun:" + MethodName + " xmlns:fun='http://service.webservice.finance.dalrono.com'>" +
                                "<xml><![CDATA[" + Pars["xml"] + "]]></xml>" +
                                "</fun:" + MethodName + ">" +
                                "</soap:Body>" +
                                "</soap:Envelope>";
             byte[] btSoapEnvelop = Encoding.UTF8.GetBytes(paramsXml);
             XmlDocument doc = new XmlDocument();
             XmlDocument xmlReturn = new XmlDocument();
             // Any failure in sending the body or reading the response turns into a null return.
             try
             {
                 // Order matters: timeout and credentials are set, and WriteRequestData sets
                 // ContentLength, before the request stream is opened.
                 SetWebRequest(Soapreq);
                 WriteRequestData(Soapreq, btSoapEnvelop);
                 //获取返回数据
                 WebResponse soapresp = Soapreq.GetResponse();
                 // A SOAP fault arrives with an error status, so GetResponse throws WebException
                 // and the method returns null like any other failure; a non-XML body fails in
                 // LoadXml the same way.
                 doc = ReadXmlResponse(soapresp);
            }
            catch (Exception e)
            {
                return null;
            }

            //去掉返回XML结果集中的SOAP框架
            XmlNamespaceManager xnm = new XmlNamespaceManager(doc.NameTable);
            // The XPath below uses the soap prefix, which must be registered here or
            // SelectSingleNode throws.
            xnm.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            // Selects the first child of the method's response element, i.e. the return value, and
            // keeps its inner XML; a response element with no child (a void result) gives an
            // empty root.
            string reXMLStr = doc.SelectSingleNode("//soap:Body/*/*", xnm)?.InnerXml;
            // Worked case: a return element holding <a>1</a> gives <root><a>1</a></root>, while
            // escaped text such as &lt;a&gt; stays a text node under root.
            xmlReturn.LoadXml("<root>" + reXMLStr + "</root>");
            AddDelaration(xmlReturn);

            return xmlReturn;
        }

        /// <summary>
        /// 从URL里获取命名空间
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string GetNamespace(string URL)
        {
            string nsDoc;
            try
            {
                HttpWebRequest hwr = (HttpWebRequest)HttpWebRequest.Create(URL + "?WSDL");
                SetWebRequest(hwr);
                WebResponse wr = hwr.GetResponse();
                StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.UTF8);
                XmlDocument doc = new XmlDocument();
                // With no resolver, DTDs or external references in the reply are not fetched while
                // loading.
                doc.XmlResolver = null;
                doc.LoadXml(sr.ReadToEnd());
                sr.Close();
                // Takes the first targetNamespace attribute anywhere in the document; if there is
                // none, .Value on null throws and the catch turns it into a null result.
                nsDoc = doc.SelectSingleNode("//@targetNamespace").Value;

            }
            catch
            {
                nsDoc = null;
            }
            return nsDoc;

        }

        /// <summary>
        /// 创建SOAP请求数据
        /// </summary>
        /// <param name="Pars"></param>
        /// <param name="XmlNs"></param>
        /// <param name="MethodName"></param>
        /// <returns></returns>
        private static byte[] EncodeParsToSoap(Hashtable Pars, string XmlNs, string MethodName)
        {
            string prefix4xsd = "fun";
            XmlDocument soapReqDoc = new XmlDocument();
            soapReqDoc.LoadXml("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"></soap:Envelope>");
            AddDelaration(soapReqDoc);//添加XML头

            XmlElement soapBody = soapReqDoc.CreateElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
            // The method element is fun:MethodName in the service namespace.
            XmlElement soapMethod = soapReqDoc.CreateElement(prefix4xsd, MethodName, XmlNs);
            soapMethod.SetAttribute("xmlns:" + prefix4xsd, XmlNs);

            //将方法的参数名称和参数值写入XML
            foreach (string k in Pars.Keys)
            {
                // Parameter elements get no namespace, so they serialize unqualified under
                // fun:MethodName, in Hashtable order rather than insertion order.
                XmlElement soapPar = soapReqDoc.CreateElement(k);
                // A string value becomes escaped text, e.g. a<b turns into a&lt;b; a class value
                // becomes its property elements.
                soapPar.InnerXml = ObjectToSoapXml(Pars[k]);
                soapMethod.AppendChild(soapPar);
            }

            soapBody.AppendChild(soapMethod);
            soapReqDoc.DocumentElement.AppendChild(soapBody);
            return Encoding.UTF8.GetBytes(soapReqDoc.OuterXml);
        }

        /// <summary>
        /// 将一个对象序列化为XMLAttribute
        /// </summary>
        /// <param name="o">要序列化的对象</param>
        /// <returns>序列化产生的XML</returns>
        private static string ObjectToSoapXml(object o)
        {
            XmlSerializer mySerializer = new XmlSerializer(o.GetType());
            MemoryStream ms = new MemoryStream();
            mySerializer.Serialize(ms, o);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(ms.ToArray()));
            if (doc.DocumentElement != null)
            {
                // Strips the outer element named after the type: an object with Id = 5 yields
                // <Id>5</Id>, and a string yields its escaped text.
                return doc.DocumentElement.InnerXml;
            }
            else
            {
                return o.ToString();
            }
        }


		public static string hashtableToSoapXml(Hashtable table)
        {
            if (table != null)
            {
                // Builds a whole document of declaration, root and one child per key: {a: "x&y"}
                // gives <root><a>x&amp;y</a></root> after the declaration. A null value becomes an
                // empty element through Convert.ToString; a null table returns null.
                string result = "<?xml version='1.0' encoding='utf-8'?><root>";
                foreach (String key in table.Keys)
                {
                    // Keys are inserted as they are, so they must be valid element names; values
                    // are escaped.
                    result += "<" + key + ">" + System.Security.SecurityElement.Escape(Convert.ToString(table[key])) + "</" + key + ">";
                }
                result += "</root>";
                return result;
            }
            else
                return null;

        }

        private static string hashtableToSendXml(Hashtable table)
        {
            if (table != null)
            {
                string result = "<?xml version='1.0' encoding='utf-8'?><root>";
                foreach (String key in table.Keys)
                {
                    // Unlike hashtableToSoapXml, values go in unescaped, so they must already be
                    // valid XML content; an & or < in a value makes the result malformed.
                    result += "<" + key + ">" + table[key] + "</" + key + ">";
                }
                result += "</root>";
                return result;
            }
            else
                return null;

        }
        public static String hashtableToXml(Hashtable table)
        {
            if (table != null)
            {
                // Produces a bare run of elements with no declaration or root, for placing inside
                // a larger document; element order follows the Hashtable.
                String result = "";
                foreach (String key in table.Keys)
                {
                    if ("ciphertext".Equals(key) || "mainwaresname".Equals(key))
                    {
                        // These two values are wrapped in CDATA, so they may carry markup.
                        result += "<" + key + ">" + "<![CDATA[" + table[key] + "]]></" + key + ">";
                    }
                    else
                    {
                        result += "<" + key + ">" + table[key] + "</" + key + ">";
                    }
                }
                table = null;
                return result;
            }
            else
                return null;
        }
        /// <summary>
        /// Used by the public QuerySoapWebService overload; static initializers run before any
        /// static method, so it is set whenever it is read.
        /// </summary>
        private static string nameSpace = "http://service.webservice.finance.dalrono.com";
        /// <summary>
        /// Milliseconds: 3,600,000 ms is one hour, applied by SetWebRequest to each request it
        /// prepares.
        /// </summary>
        private static int TIMEOUT = 3600000;
        /// <summary>
        /// 创建HTTP请求
        /// </summary>
        /// <param name="request"></param>
        private static void SetWebRequest(HttpWebRequest request)
        {
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Timeout = TIMEOUT;
        }

        /// <summary>
        /// 数据转换成二进制并发送数据
        /// </summary>
        private static void WriteRequestData(HttpWebRequest request, byte[] data)
        {
            // ContentLength must be set before GetRequestStream, and writing fewer or more bytes
            // than declared makes the request fail.
            request.ContentLength = data.Length;
            using (Stream writer = request.GetRequestStream())
            {
                writer.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// 编码Pars为UTF8
        /// </summary>
        /// <param name="Pars"></param>
        /// <returns></returns>
        private static byte[] EncodePars(Hashtable Pars)
        {
            return Encoding.UTF8.GetBytes(ParsToString(Pars));
        }

        /// <summary>
        /// 生成字符串的Pars参数字符串
        /// </summary>
        /// <param name="Pars"></param>
        /// <returns></returns>
        private static string ParsToString(Hashtable Pars)
        {
            StringBuilder sb = new StringBuilder();
            // Joins key=value pairs with & and no URL encoding: {a:1, b:2} gives a=1&b=2 or
            // b=2&a=1 by Hashtable order; a null value throws on ToString.
            foreach (string k in Pars.Keys)
            {
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }
                sb.Append(k + "=" + Pars[k].ToString());
            }
            return sb.ToString();
        }


        /// <summary>
        /// 读取返回的XML数据
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private static XmlDocument ReadXmlResponse(WebResponse response)
        {
            StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            String retXml = sr.ReadToEnd();
            sr.Close();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(retXml);
            return doc;
        }

        /// <summary>
        /// 添加XML头
        /// </summary>
        /// <param name="doc"></param>
        public static void AddDelaration(XmlDocument doc)
        {
            XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            // Placed before the root element so it becomes the first node and OuterXml starts with
            // the utf-8 declaration.
            doc.InsertBefore(decl, doc.DocumentElement);
        }

        /// <summary>
        /// Maps a service URL to its namespace; QuerySoapWebService writes it, and the synchronized
        /// wrapper serializes writes from concurrent callers.
        /// </summary>
        static Hashtable _xmlNamespaces = Hashtable.Synchronized(new Hashtable());//namespace cache



    }
}
