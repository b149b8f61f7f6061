/*
 * Sends SOAP 1.1 requests over HTTP POST and returns the inner content of the reply's return
 * element as an XmlDocument wrapped in a single root element. The public static
 * QuerySoapWebService builds the envelope text and sends it through SetWebRequest and
 * WriteRequestData. ReadXmlResponse parses the reply, and AddDelaration stamps a UTF-8 declaration
 * onto the result. Separate static helpers flatten a Hashtable into XML or key=value strings.
 * Instance members dispatch reflective calls by name on the object held in agent, using agentType.
 */
namespace DALREMEX {
	using System;
	using System.Net;
	using System.Net.Security;
	using System.Xml;
	using System.Text;
	using System.Collections;
	using System.Reflection;
	using System.Security;
	using System.IO;
	using System.Xml.Serialization;
	using System.CodeDom.Compiler;
	using Microsoft.CSharp;

	internal class WebServiceBase  {
		#region 属性&构造函数

		private  object agent;
		private  Type agentType;
		private const string CODE_NAMESPACE = "Quanoto.WebServiceAgent.Dynamic";
		private const string nameSpace = "http://service.webservice.finance.dalrono.com";
		/// <summary>
		/// 1000*60*60 ms is one hour, applied by SetWebRequest as the timeout of every request
		/// built here.
		/// </summary>
		private static int TIMEOUT=1000*60*60;
		public WebServiceBase() {
		}

		public WebServiceBase(string url) {

		}

		#endregion

		#region 公共方法
		/// <summary>
		/// Type.GetMethod throws AmbiguousMatchException when the name is overloaded, and gives
		/// null when no public method matches, so the next call then throws NullReferenceException.
		/// </summary>
		public  object Invoke(string methodName, params object[] args) {
			MethodInfo method = agentType.GetMethod(methodName);
			return Invoke(method,args);
		}

        public  object Invoke(MethodInfo method, params object[] args) {
			// Exceptions raised inside the target method arrive wrapped in
			// TargetInvocationException.
			return method.Invoke(agent,args);
		}
	

		/// <summary>
		/// Lists only public methods, including those inherited from object.
		/// </summary>
		public  MethodInfo[] Methods {
			get {
				return agentType.GetMethods();
			}
		}

		#endregion

		#region 调用Soap服务

		/// <summary>
		/// 快速调用服务器端的webSOAP web服务
		/// </summary>
		/// <param name="Url">WEBSERVICE的URL地址</param>
		/// <param name="MethodName">调用的方法名称</param>
		/// <param name="Pars">调用的参数对</param>
		public static XmlDocument QuerySoapWebService(string URL,string MethodName,Hashtable Pars)
		{
			// The public overload always passes the class's constant namespace, so callers cannot
			// choose one.
			return QuerySoapWebService(URL,MethodName,Pars,nameSpace);
		}

		/// <summary>
		/// 快速调用服务器端的webService web服务
		/// </summary>
		/// <param name="Url">WEBSERVICE的URL地址</param>
		/// <param name="MethodName">调用的方法名称</param>
		/// <param name="Pars">调用的参数对</param>
		/// <param name="XmlNs">服务WSDL的命名空间 可以通过http://[服务地址]?wsdl查看</param>
		/// <returns>返回的XmlDocument</returns>
		private static XmlDocument QuerySoapWebService(String URL,String MethodName,Hashtable Pars,String XmlNs) 
		{
			// A null namespace or a null or empty URL makes the call return null before any
			// network activity.
			if(XmlNs==null) 
				return null;
			if((URL==null)||(URL.Equals(string.Empty))==true) 
				return null;
			// This callback is process-wide, so it affects every later HTTPS request in the
			// AppDomain. It accepts a server certificate only when there are no SSL policy errors.
			ServicePointManager.ServerCertificateValidationCallback =new RemoteCertificateValidationCallback(
                 (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
             );
			
				HttpWebRequest Http=(HttpWebRequest)WebRequest.Create(new Uri(URL));
				Http.Method="POST";
				Http.ContentType="text/xml; charset=utf-8";
				Http.Headers.Add("SOAPAction","");
				StringBuilder requestBody=new StringBuilder();
				// Only the "xml" entry of Pars is sent, inside a CDATA section within an <xml>
				// element, and other keys are ignored. A missing key concatenates as empty text,
				// and MethodName is inserted verbatim as the element name.
				requestBody.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><fun:"+MethodName+" xmlns:fun='"+nameSpace+"'><xml><![CDATA["+Pars["xml"]+"]]></xml></fun:"+MethodName+"></soap:Body></soap:Envelope>");
				byte[] data = Encoding.UTF8.GetBytes(requestBody.ToString()); 

                XmlDocument rspXmlDoc = new XmlDocument();
                XmlDocument returnDoc = new XmlDocument();
                returnDoc.XmlResolver = null;
				// Any exception while sending, receiving (a non-success HTTP status raises
				// WebException) or parsing the reply makes the method return null.
				try {
                    SetWebRequest(Http);
                    WriteRequestData(Http, data);
                    WebResponse rsp = Http.GetResponse();

                    rspXmlDoc=ReadXmlResponse(rsp);
				}
				catch(Exception e) {
					 return null;
				}
				XmlNamespaceManager Nsmag=new XmlNamespaceManager(rspXmlDoc.NameTable);
				Nsmag.AddNamespace("soap","http://schemas.xmlsoap.org/soap/envelope/");
				// Takes the first grandchild of soap:Body, i.e. the return element inside the
				// method response wrapper. If the service answers with no such node (for example a
				// fault shaped differently), null is returned as for the failures above.
				XmlNode retNode=rspXmlDoc.SelectSingleNode("//soap:Body/*/*",Nsmag);
				if(retNode==null)
					return null;
				string val=retNode.InnerXml;
				// InnerXml can hold several sibling nodes or bare text, so wrapping it gives one
				// document element; for example "<a>1</a><b>2</b>" becomes
				// "<root><a>1</a><b>2</b></root>".
				returnDoc.LoadXml("<root>"+val+"</root>");
				// Safe to add here because returnDoc was loaded without a declaration.
				AddDelaration(returnDoc);                
				return returnDoc;
		}
	
		
		

		/// <summary>
		/// 提取服务的WSDL命名空间字符串
		/// </summary>
		/// <param name="URL">服务URL地址</param>
		/// <returns>返回命名空间字符串</returns>
		private static string GetNamespace(string URL) {
            try
            {
                // Requests URL + "?WSDL" and returns the first targetNamespace attribute found
                // anywhere in it. If there is none, .Value throws on null, and that failure, like
                // any other, becomes a null result.
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(URL + "?WSDL");
                SetWebRequest(myHttpWebRequest);
                WebResponse myWebResponse = myHttpWebRequest.GetResponse();
                StreamReader sr = new StreamReader(myWebResponse.GetResponseStream(), Encoding.UTF8);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(sr.ReadToEnd());
                sr.Close();
                return xmlDoc.SelectSingleNode("//@targetNamespace").Value;
            }
            catch (Exception) {
                return null;
            }
		}

		/// <summary>
		/// 将哈希表中的键名进行XML转义,格式为
		///	<name>
		///		<parName value = xxx type = 'System.String' />
		///	<name/>
		/// </summary>
		/// <param name="Pars">转义的Hashtable</param>
		/// <param name="XmlNs">XML命名控件</param>
		/// <param name="MethodName">SOAP调用的方法名称</param>
		/// <returns>返回转换好的二进制数据</returns>
		private static byte[] EncodeParsToSoap(Hashtable Pars,string XmlNs,string MethodName) {
		    string htmPrefix = "fun";


		    XmlDocument SoapXmlDoc = new XmlDocument();
		    SoapXmlDoc.LoadXml("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +

		                       "</soap:Envelope>");
		    AddDelaration(SoapXmlDoc);

		    XmlElement soapBody = SoapXmlDoc.CreateElement("soap","Body","http://schemas.xmlsoap.org/soap/envelope/");

		    // This yields the element "fun:Method" in the XmlNs namespace.
		    XmlElement soapMethod = SoapXmlDoc.CreateElement(htmPrefix, MethodName, XmlNs);
		    // The explicit xmlns attribute makes the prefix declaration appear on the method
		    // element in OuterXml.
		    soapMethod.SetAttribute("xmlns:" + htmPrefix, XmlNs);
		    // Each key becomes an unqualified child element holding the serialized value. A key
		    // that is not a valid XML name makes CreateElement throw.
		    foreach(string k in Pars.Keys) {
		        XmlElement soapPar = SoapXmlDoc.CreateElement(k);
		        soapPar.InnerXml = ObjectToSoapXml(Pars[k]);
		        soapMethod.AppendChild(soapPar);//添加参数   
		    }

		    soapBody.AppendChild(soapMethod);//添加方法
		    SoapXmlDoc.DocumentElement.AppendChild(soapBody);//添加Body
		    // OuterXml includes the declaration inserted at the start.
		    return Encoding.UTF8.GetBytes(SoapXmlDoc.OuterXml);
		}

		/// <summary>
		/// 将Object序列化为SoapXml的内容
		/// </summary>
		/// <param name="o">对象</param>
		/// <returns>返回序列化过的对象的SoapXml</returns>
		private static string ObjectToSoapXml(object o) {
		    // Uses the value's runtime type, so a null value throws here. The result is the inner
		    // XML of the serializer's root element, so only the content travels, not the type
		    // wrapper.
		    XmlSerializer mySerializer = new XmlSerializer(o.GetType());
		    MemoryStream ms = new MemoryStream();
		    mySerializer.Serialize(ms, o);
		    XmlDocument doc = new XmlDocument();
		    doc.XmlResolver = null;
		    doc.LoadXml(Encoding.UTF8.GetString(ms.ToArray()));
		    if (doc.DocumentElement != null) return doc.DocumentElement.InnerXml;
		    // Reached only when the parsed document has no element, returning the plain string
		    // form instead.
		    return o.ToString();
		}

		#endregion

		#region "传统处理方式Hashtabel转换成Xml"
		/// <summary>
		/// Element order follows Hashtable enumeration, not insertion order; for example
		/// {"a":"x&lt;y"} gives "&lt;?xml
		/// ...?&gt;&lt;root&gt;&lt;a&gt;x&amp;lt;y&lt;/a&gt;&lt;/root&gt;". A null table returns
		/// null.
		/// </summary>
		public static string hashtableToSoapXml(Hashtable table){			
			if(table != null){
				string strXML = "<?xml version='1.0' encoding='utf-8'?><root>";
				foreach (string key in table.Keys){						
					// Values are escaped as XML text, so a value may contain < or &.
					strXML = strXML +"<"+ key +">"+ SecurityElement.Escape(Convert.ToString(table[key])) +"</"+ key +">";					
				}
				strXML = strXML + "</root>";
				return strXML;
			}
			return null ;
		}
		/// <summary>
		/// Produces exactly the same text as hashtableToSoapXml.
		/// </summary>
		private static  string hashtableToSendXml(Hashtable table){			
			if(table != null){
				string strXML = "<?xml version='1.0' encoding='utf-8'?><root>";
				foreach (string key in table.Keys){						
					strXML = strXML +"<"+ key +">"+ SecurityElement.Escape(Convert.ToString(table[key])) +"</"+ key +">";					
				}
				strXML = strXML + "</root>";
				return strXML;
			}
			return null ;
		}

		/// <summary>
		/// Returns a bare fragment with no declaration or root, so an empty table gives "" and a
		/// null table gives null.
		/// </summary>
		public static string hashtableToXml(Hashtable table){			
			if(table != null){
				string strXML = "";
				foreach (string key in table.Keys){
					// Each value goes in its own CDATA section. Keys are not escaped and must
					// already be valid element names.
					strXML = strXML +"<"+ key +"><![CDATA["+ table[key] +"]]></"+ key +">";
				}
				// This only clears the local parameter; the caller's table is untouched.
				table = null;
				return strXML;
			}
			return null ;
		}
		#endregion
		#region // 处理HTTP请求
		
		/// <summary>
		/// 对HTTP请求进行格式化
		/// </summary>
		/// <param name="request">HTTP请求</param>
		private static void SetWebRequest(HttpWebRequest request) 
		{
			// Sends the credentials of the current security context, such as Windows
			// authentication.
			request.Credentials = CredentialCache.DefaultCredentials;
			request.Timeout=TIMEOUT;
		}
		
		/// <summary>
		/// 向服务器输出构造好的二进制数据
		/// </summary>
		private static void WriteRequestData(HttpWebRequest request, byte[] data) 
		{
			try 
			{
				// ContentLength has to be set before GetRequestStream is opened. Exceptions while
				// writing are caught here and not rethrown.
				request.ContentLength  = data.Length;
				Stream writer = request.GetRequestStream();
				writer.Write(data, 0, data.Length);
				writer.Close();
			} catch (System.Exception e) {
            }
		}
		/// <summary>
		/// 编码请求的数据（Pars）
		/// </summary>
		/// <param name="Pars">包含数据的Hashtable</param>
		/// <returns>返回生成好的二进制数组</returns>
		private static byte[] EncodePars(Hashtable Pars) {
			// UTF-8 bytes of the key=value string from ParsToString.
			return Encoding.UTF8.GetBytes(ParsToString(Pars));
		}		
		
		/// <summary>
		/// 将HashTable拼装成一个字符串（Pars）
		/// </summary>
		/// <param name="Pars">包含数据的Hashtable</param>
		private static string ParsToString(Hashtable Pars) {
			StringBuilder UrlEncoded = new StringBuilder();
			// Joins entries as k=v with "&", with no URL encoding; for example {a:1, b:2} gives
			// "a=1&b=2" in Hashtable order. A null value throws on ToString.
			foreach(string k in Pars.Keys) {
				if(UrlEncoded.Length>0) {
					UrlEncoded.Append("&");
				}
				UrlEncoded.Append(k+"="+Pars[k].ToString());
			}
			return UrlEncoded.ToString();
		}
		
		/// <summary>
		/// 读取服务器返回的XML数据
		/// </summary>
		/// <param name="response">HTTP响应</param>
		/// <returns>返回一整个XML文档</returns>
		private static XmlDocument ReadXmlResponse(WebResponse response) {
			// The body is always decoded as UTF-8 whatever charset the response declares.
			// Malformed XML makes LoadXml throw, which QuerySoapWebService turns into null.
			StreamReader sr = new StreamReader(response.GetResponseStream(),System.Text.Encoding.UTF8);
			string txt=sr.ReadToEnd();
			sr.Close();
			XmlDocument doc=new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(txt);
			return doc;
		}
		
		public static void AddDelaration(XmlDocument doc) {
			XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
			// Places the declaration before the root element. Callers here pass documents that
			// have none yet.
			doc.InsertBefore(decl, doc.DocumentElement);
		}
		#endregion
	}
}
