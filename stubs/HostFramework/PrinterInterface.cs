// Stand-in for the invoicing host's printing interface (Aisino.Fwkp.Print.Template.PrinterInterface),
// which the host program holds and 003_InvoiceClient2 asks for invoice properties. The host cannot be
// had: this one builds its reply from the request it gets.
using System.Xml;

namespace Aisino.Fwkp.Print.Template
{
    public class PrinterInterface
    {
        /// <summary>
        /// The host's setting: "1" lets the plug-in ask this interface for the invoice properties.
        /// </summary>
        public static string isUseControl = "0";

        /// <summary>
        /// Answers each element under the request's root, copied under PROPERTIES with their count. A
        /// null code means success; a request with no elements gets an empty document, one that is not
        /// XML gets the host's error code and message and no document.
        /// </summary>
        public XmlDocument Properties_GetProperty_1_16_newest(string xmlInParam, out string returnCode, out string returnError)
        {
            returnCode = null;
            returnError = null;
            XmlDocument request = new XmlDocument();
            try
            {
                request.LoadXml(xmlInParam);
            }
            catch (XmlException ex)
            {
                returnCode = "1016001";
                returnError = "报文格式错误:" + ex.Message;
                return null;
            }
            XmlDocument reply = new XmlDocument();
            XmlNodeList items = request.DocumentElement.SelectNodes("*");
            if (items.Count == 0)
                return reply;
            XmlElement root = reply.CreateElement("PROPERTIES");
            root.SetAttribute("COUNT", items.Count.ToString());
            foreach (XmlNode item in items)
                root.AppendChild(reply.ImportNode(item, true));
            reply.AppendChild(root);
            return reply;
        }
    }
}
