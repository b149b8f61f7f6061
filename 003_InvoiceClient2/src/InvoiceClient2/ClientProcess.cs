/*
 * Answers numbered service requests from a caller; each InvokeService method takes an entry file
 * path and input text and reports back through three out strings: a code, an error message and a
 * result path. InvokeService0001 is the one that does real work. It creates an "inp_0001" folder
 * beside the loaded assembly and stores that location in the returnPath field. It then checks that
 * the entry file exists and, when PrinterInterface.isUseControl is "1", hands the input to
 * QueryInvoiceProperties, which saves the printing component's XML reply into that folder.
 * QueryInvoiceProperties relies on returnPath already being set, so it must run after that folder
 * step. Private helpers build JSON array text from invoice-volume and line-item lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using log4net;
using Aisino.Fwkp.Print.Model;
using Aisino.Framework.Plugin.Core;
using Aisino.Framework.MainForm.UpDown;
using Aisino.Framework.Plugin.Core.Network;
using Aisino.Fwkp.CommonLibrary;
using Aisino.Fwkp.Print.Template;
using System.Xml.XPath;
using Aisino.FTaxBase;

namespace InvoiceClient2
{
public class ClientProcess
{
    /// <summary>
    /// Set to a fixed label by InvokeService0001; returnPathLabel below is set alongside it.
    /// </summary>
    private string entryPointLabel;
    private string returnPathLabel;
    /// <summary>
    /// Holds the XML returned by the printing component in QueryInvoiceProperties; it is replaced
    /// on each query.
    /// </summary>
    private XmlDocument returnDomDocument;
    private PubService pubService;
    private TaxCard taxCard;
    private ILog log = LogManager.GetLogger(typeof(ClientProcess));
    private static bool ISDEBUG;

    /// <summary>
    /// 商品分类编码表
    /// </summary>
    public static ClientProcess.TaxCodeEntry GoodsTaxCode;

    private static string channelFlag;
    private static string deductionFlag;
    private static string reminderText;
    private List<int> WLZTBM;
    private bool is_getFPQJ;
    private bool FPQJ_success;
    /// <summary>
    /// Holds the directory of the entry file, not the file path that the service methods receive.
    /// </summary>
    private string entryPath;
    /// <summary>
    /// Folder where result files are written; InvokeService0001 sets it to "inp_0001" under
    /// GetWorkDirectory().
    /// </summary>
    private string returnPath;
    private bool is_updateFPQJ;
    private bool is_updateLxsj;

    /// <summary>
    /// Reads always give true, and an assigned value is discarded.
    /// </summary>
    public static bool ISHYSY
    {
        get { return true; }
        set { }
    }

    /// <summary>
    /// Reads always give null whatever was assigned; this holds for DeductionFlag and ReminderText
    /// as well.
    /// </summary>
    public static string ChannelFlag
    {
        get { return null; }
        set { }
    }

    public static string DeductionFlag
    {
        get { return null; }
        set { }
    }

    public static string ReminderText
    {
        get { return null; }
        set { }
    }

    /// <summary>
    /// Success and failure are reported through returnCode and returnError: "2000001" means the
    /// entry file is missing, "1000004" covers any other exception in the second block, "0000000"
    /// means success, and "-1" means the property query failed. When the directory step itself
    /// fails, the exception escapes instead.
    /// </summary>
    public void InvokeService0001(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        this.log.Info("税控采集开票数据开始");
        this.entryPointLabel = "ZHXT0001";
        this.returnPathLabel = "ZHXT0009";
        // Only the directory part of the incoming path is kept in the field; the full path is
        // still used for the existence check below.
        this.entryPath = Path.GetDirectoryName(entryPath);
        this.returnPath = Path.Combine(this.GetWorkDirectory(), "inp_0001");
        try
        {
            // Creating the folder before anything else ensures the XML file saved by
            // QueryInvoiceProperties has a place to go.
            DirectoryInfo directoryInfo = new DirectoryInfo(this.returnPath);
            if (!directoryInfo.Exists)
                directoryInfo.Create();
            this.log.Info("返回文件地址:" + this.returnPath);
            returnPath = this.returnPath;
        }
        catch (Exception ex)
        {
            this.log.Warn("创建返回路径失败：" + ex.Message);
            // Rethrowing means the caller gets the exception instead of a code, and the out
            // parameters are never assigned on this path.
            throw ex;
        }
        try
        {
            if (!File.Exists(entryPath))
            {
                this.log.Fatal("获取上送文件失败");
                returnCode = "2000001";
                returnError = "获取交互文件失败";
            }
            else
            {
                // When control use is off, the method reports success with an empty error without
                // reading the input.
                if (PrinterInterface.isUseControl == "1")
                {
                    string code;
                    string msg;
                    // QueryInvoiceProperties returns -1 for a null input or an exception, 0 when
                    // the reply document has no children, and 2 otherwise; each result is mapped
                    // to this method's own codes.
                    switch (this.QueryInvoiceProperties(input, out code, out msg))
                    {
                        case -1:
                            returnCode = "-1";
                            returnError = msg;
                            return;
                        case 0:
                            returnCode = "-1";
                            // The query's own message is appended after the fixed prefix, so the
                            // caller sees both.
                            returnError = "上送参数不能是空:" + msg;
                            return;
                        case 2:
                            // When the printing component reported success its code is null, and
                            // the caller receives "0000000".
                            returnCode = code ?? "0000000";
                            returnError = msg;
                            return;
                        default:
                            returnCode = "-1";
                            returnError = msg;
                            return;
                    }
                }
                else
                {
                    this.log.Info("返回为空");
                    returnCode = "0000000";
                    returnError = "";
                }
            }
        }
        catch (Exception ex)
        {
            this.log.Fatal("未知错误：", ex);
            returnCode = "1000004";
            returnError = "未知错误:" + ex.Message;
        }
    }

    /// <summary>
    /// Creates a new TaxCard and stores it in the field. An XmlException gives "1000003" and any
    /// other exception gives "1000004"; in both cases the message is copied into returnError and
    /// returnPath, while success returns "0000000" and a null path.
    /// </summary>
    public void InvokeService0100(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        try
        {
            this.log.Info("查询发票只能读写卡版本启动");
            this.taxCard = new TaxCard();
            returnCode = "0000000";
            returnError = "";
            returnPath = null;
        }
        catch (XmlException ex)
        {
            this.log.Error(ex.Message);
            returnCode = "1000003";
            returnError = ex.Message;
            returnPath = ex.Message;
        }
        catch (Exception ex)
        {
            this.log.Error(ex.Message);
            returnCode = "1000004";
            returnError = ex.Message;
            returnPath = ex.Message;
        }
    }

    /// <summary>
    /// Sets all three outputs to null; each service method from here through InvokeService1104
    /// behaves the same way, so a caller gets neither a code nor an error from them.
    /// </summary>
    public void InvokeService0101(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0102(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService01030(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0103(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0104(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService020X(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0302(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0301(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0300(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0400(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0500(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0801(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0802(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0901(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0902(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0903(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0904(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0905(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0906(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0907(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService0908(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService1001(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService1004(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService1005(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService1100(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService1101(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService1102(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService1103(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    public void InvokeService1104(string entryPath, string input, out string returnCode, out string returnError, out string returnPath)
    {
        returnCode = null;
        returnError = null;
        returnPath = null;
    }

    /// <summary>
    /// Returns the folder containing the file of the assembly that defines this class, so result
    /// folders sit next to the program's binaries.
    /// </summary>
    private string GetWorkDirectory()
    {
        return Path.GetDirectoryName(this.GetType().Assembly.Location);
    }

    /// <summary>
    /// The returned int tells InvokeService0001 which case happened; the component's code and
    /// message pass through unchanged unless this method replaces them.
    /// </summary>
    private int QueryInvoiceProperties(string xmlInParam, out string returnCode, out string returnError)
    {
        // A null input is refused before any printing component is created, giving code "90000007"
        // and result -1.
        if (xmlInParam == null)
        {
            returnError = "报文参数为空";
            returnCode = "90000007";
            return -1;
        }
        else
        {
            try
            {
                PrinterInterface printerInterface = new PrinterInterface();
                // Cleared first so that a null after the call means the component set no error
                // code.
                returnCode = null;
                this.returnDomDocument = printerInterface.Properties_GetProperty_1_16_newest(xmlInParam, out returnCode, out returnError);
                // Only a reply with no error code is inspected; when the component set a code, the
                // method still returns 2 and that code reaches the caller.
                if (returnCode == null)
                {
                    if (this.returnDomDocument.HasChildNodes)
                    {
                        // The file name is joined with a backslash, so the saved path follows
                        // Windows conventions. Each successful query writes over the previous
                        // RTN_1_16_3.xml in the same folder.
                        this.returnDomDocument.Save(this.returnPath + "\\RTN_1_16_3.xml");
                        this.log.Info(this.returnPath + "\\RTN_1_16_3.xml");
                    }
                    else
                    {
                        returnError = "返回信息为空";
                        returnCode = "90000007";
                        return 0;
                    }
                }
                return 2;
            }
            catch (Exception ex)
            {
                returnError = ex.Message;
                // Any exception raised by the component or by the save is turned into code
                // "11111111" with its message, and the method returns -1.
                returnCode = "11111111";
                this.log.Fatal("发生了不知道的错误", ex);
                return -1;
            }
        }
    }

    private string GetDriveRoot()
    {
        return null;
    }

    /// <summary>
    /// Logs the step, sets both out values to null and returns null.
    /// </summary>
    private List<InvVolumeApp> ParseVolumeApps(XmlDocument returnDomDocument, out InvVolumeApp Lastucifo, out InvVolumeApp Nextucifo)
    {
        this.log.Info("获取UCopper下所有发票领用信息");
        Lastucifo = null;
        Nextucifo = null;
        return null;
    }

    private bool CheckCardFlag(byte[] data)
    {
        return true;
    }

    /// <summary>
    /// Logs when there is no previous volume and clears is_updateFPQJ, then reports true for every
    /// input.
    /// </summary>
    private bool CheckVolumeContinuity(InvVolumeApp Lastucifo, InvVolumeApp Nextucifo)
    {
        if (Lastucifo == null)
            this.log.Info("用户上次没领用过发票");
        is_updateFPQJ = false;
        return true;
    }

    private void LoadVolumes()
    {
    }

    /// <summary>
    /// Builds the message for an invoice type that differs from the last request. Only the three
    /// types ZYFP, PTFP and DZFP add a type name; for any other value the fixed start and end are
    /// joined with no name between them.
    /// </summary>
    private string BuildTypeMismatchMessage(InvVolumeApp Lastucifo, InvVolumeApp Nextucifo, string InvType)
    {
        string returnError = "你本次上传的发票数据";
        if (InvType == FPZL.ZYFP)
            returnError += "增值税专用发票";
        else if (InvType == FPZL.PTFP)
            returnError += "增值税普通发票";
        else if (InvType == FPZL.DZFP)
            returnError += "增值税电子普通发票";
        return returnError + "与上次联网申请的发票票种不一致，请确认是否正确.";
    }

    private void ProcessVolumeResponse(XmlDocument returnDomDocument)
    {
    }

    private bool IsContinuous(int LastucifoEndNumber, int NextucifoStartNumber)
    {
        return true;
    }

    private string ProcessAuthorization(byte[] bytes)
    {
        return null;
    }

    private string LoadTaxCodeTable()
    {
        return null;
    }

    private string GetEncryptedCompanyInfo(TaxCard taxCard = null)
    {
        return null;
    }

    /// <summary>
    /// An empty or null list gives empty text rather than "[]". Each volume becomes one object with
    /// ten quoted string fields, and objects are separated by a comma and a newline.
    /// </summary>
    private string BuildVolumeJson(List<InvVolumeFace> list)
    {
        if (list == null || list.Count <= 0)
            return "";
        string json = "[";
        for (int index = 0; index < list.Count; ++index)
        {
            if (index != 0)
                json = json + "," + Environment.NewLine;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(Environment.NewLine);
            // This header line goes into a StringBuilder, so it does not appear in the returned
            // text; the name is cut to 12 characters, or padded with spaces up to 12.
            stringBuilder.Append("//" + list[index].KPDMC + " " + (list[index].LXLMC.Length > 12 ? list[index].LXLMC.Substring(0, 12) : list[index].LXLMC).PadRight(12, ' ') + " " + list[index].KPJH + Environment.NewLine + Environment.NewLine);
            string openedJson = json + "{";
            string kpdmsFormat = "\"kpdms\":\"{0}\",";
            string kpjhFormat = "\"kpjh\":\"{1}\",";
            string qshmFormat = "\"qshm\":\"{2}\",";
            string zzhmFormat = "\"zzhm\":\"{3}\",";
            string dqhmFormat = "\"dqhm\":\"{4}\",";
            string fpzsFormat = "\"fpzs\":\"{5}\",";
            string fplxdmFormat = "\"fplxdm\":\"{6}\",";
            string slvFormat = "\"slv\":\"{7}\",";
            string fpdmFormat = "\"fpdm\":\"{8}\",";
            string kprqFormat = "\"kprq\":\"{9}\"";
            string[] values = new string[10];
            values[0] = list[index].KPDDM;
            values[1] = list[index].KPJH;
            values[2] = list[index].QSHM;
            values[3] = list[index].ZZHM;
            // The current number (dqhm) is filled from the start number, not from a separate
            // field.
            values[4] = list[index].QSHM;
            // The count is end minus start plus one; for example a start of 101 and an end of 150
            // gives 50. Non-numeric or out-of-range numbers make Convert.ToInt32 throw, and that
            // exception leaves this method.
            values[5] = (Convert.ToInt32(list[index].ZZHM) - Convert.ToInt32(list[index].QSHM) + 1).ToString();
            // The volume's type value is converted through FPLX.ConvertFromMSSBToFWKP before it is
            // written as fplxdm.
            values[6] = new Aisino.Fwkp.BusinessObject.FPLX().ConvertFromMSSBToFWKP(list[index].JqbszHZFW_NO_NB).ToString();
            values[7] = list[index].SL.ToString();
            values[8] = list[index].FPDM;
            // The date is written as eight digits: year, then month, then day.
            values[9] = list[index].KPRQ.ToString("yyyyMMdd");
            string fields = string.Format(kpdmsFormat + kpjhFormat + qshmFormat + zzhmFormat + dqhmFormat + fpzsFormat + fplxdmFormat + slvFormat + fpdmFormat + kprqFormat, values);
            // The swaps run over the whole field text, not just slv. "0.17" is first hidden behind
            // the Ø mark, every "0.12" becomes "0", and the mark is turned back into "0.17" on the
            // next line. So a rate of "0.12" is written as "0" while "0.17" stays as it is.
            string withPlaceholder = openedJson + fields.Replace("0.17", "Ø").Replace("0.12", "0") + "}";
            // The restore runs over all text built so far, including earlier objects, so it also
            // affects any Ø already present in earlier values.
            json = withPlaceholder.Replace("Ø", "0.17");
        }
        return json + "]";
    }

    /// <summary>
    /// Like BuildVolumeJson, a null or empty list gives empty text. Each line item becomes one
    /// object, and objects are joined by a comma and a newline.
    /// </summary>
    private string BuildDetailJson(List<InvSimpleDetail> mxList)
    {
        if (mxList == null || mxList.Count <= 0)
            return "";
        string json = "[";
        for (int index = 0; index < mxList.Count; ++index)
        {
            if (index != 0)
                json = json + "," + Environment.NewLine;
            // Values are placed between quotes; quotes and backslashes in the name, unit and spec are
            // escaped. A null property comes out as empty text.
            json = json + "{\"xh\":\"" + mxList[index].Xh + "\"," + "\"mc\":\"" + EscapeJson(mxList[index].Mc) + "\"," + "\"je\":\"" + mxList[index].Je + "\"," + "\"sl\":\"" + mxList[index].Sl + "\"," + "\"se\":\"" + mxList[index].Se + "\"," + "\"dw\":\"" + EscapeJson(mxList[index].Dw) + "\"," + "\"ggxh\":\"" + EscapeJson(mxList[index].Ggxh) + "\"," + "\"spbm\":\"" + mxList[index].Spbm + "\"," + "\"zxbm\":\"" + mxList[index].Zxbm + "\"," + "\"qyzxbm\":\"" + mxList[index].Qyzxbm + "\"," + "\"jsje\":\"" + mxList[index].Jsje + "\"," + "\"hsbz\":\"" + mxList[index].Hsbz + "\"}";
        }
        return json + "]";
    }

    /// <summary>
    /// Escapes backslashes and quotes so the value can stand between JSON quotes; null stays null.
    /// </summary>
    private static string EscapeJson(string value)
    {
        return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    /// <summary>
    /// Starts the flag texts empty and debug mode off before any member of the class is used.
    /// </summary>
    static ClientProcess()
    {
        ClientProcess.ISDEBUG = false;
        ClientProcess.channelFlag = "";
        ClientProcess.deductionFlag = "";
        ClientProcess.reminderText = "";
    }

    /// <summary>
    /// One row of the goods tax-code table held in GoodsTaxCode. PreferentialFlag is the only
    /// numeric field; all other fields are text.
    /// </summary>
    public struct TaxCodeEntry
    {
        public string GoodsName;
        public string CodeVersion;
        public string TaxCode;
        public int PreferentialFlag;
        public string PreferentialDescription;
        public string ZeroTaxFlag;
        public string EnterpriseCode;
        public string taxDeduction;
        public string TaxCodeShortName;
    }
}
}
