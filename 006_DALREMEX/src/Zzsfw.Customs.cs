/*
 * These are network calls of the Zzsfw partial class: each makes one or more POST requests to URLs
 * taken from urlMaker, using the shared taxCode and token session fields. Every method runs the
 * same guards in the same order: urlMaker must be set, taxCode and token must not be blank, and
 * Checkzcm must pass when isCheck is 0. Each method then reads zzsfpV1.0.js from the application
 * base directory and runs a named function from it through ExecuteScript to build a sign or
 * publickey value. Caller and session values are escaped with EscapeScriptArg before they go into
 * the script. Replies pass through ResponseHelper.FormatMessage and are deserialized into the
 * shared response or dataResponse2 fields, and token is overwritten from the reply. The two query
 * methods gather rows into lastResult, while the submit methods map the reply code and hand it to
 * ErrorDispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Text;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using NPOI.XSSF.UserModel;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.Util;
using log4net;
using Newtonsoft.Json;
using System.Linq;
using DALREMEX.WebUtils;
using DALREMEX.Definition;
using System.Globalization;

namespace DALREMEX
{
    public partial class Zzsfw: IZzsfw
    {
        /// <summary>
        /// Returns 1 when the reply code is 200. Any other numeric code is returned unchanged after
        /// ErrorDispatcher sees it. It returns -1 when a guard fails, when the code is not numeric,
        /// or when any exception occurs; in those cases lastResult holds the reason.
        /// </summary>
        public int QhSsq()
        {
            try
            {
                Logger.Info("Enter QhSsq", moduleName);

                // Without urlMaker there is no endpoint, so the method stops before any script or
                // network work is done.
                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);

                    // 未设置URL
                    lastResult = ERROR_URL;
                    return -1;
                }

                // 验证税号和Token
                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);

                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                string qhssqurl = urlMaker.QHSSQURL;

                // 证书检查
                if (isCheck == 0)
                {
                    // The certificate check only runs when isCheck is 0. Any nonzero result from
                    // Checkzcm aborts with -1.
                    if (Checkzcm() != 0)
                    {
                        return -1;
                    }
                }


                // The same timeStamp string is both signed and sent as the timestamp parameter, so
                // the two must not be built separately.
                string timeStamp = GetTime() + "a";
                // The script is read from disk on every call. If the file is missing, the
                // exception lands in the catch below, which returns -1 with the exception message.
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                String tfm = System.IO.File.ReadAllText(path);
                // The signed text is taxCode, then token, then timeStamp, with no separators. It
                // is escaped so it can sit inside the single quotes of the generated jm_md5('...')
                // call.
                string scriptstr = taxCode + token + timeStamp;
                string sign = ExecuteScript(string.Format("{0}('{1}')", "jm_md5", EscapeScriptArg(scriptstr)), tfm);

                var parameters = new Dictionary<string, string>

                {
                    { "id", "qhssq" },
                    { "cert", taxCode },
                    { "token", token },
                    { "timestamp", timeStamp },
                    { "sign", sign },
                    { "ymbb", GetBB() }
                };

                Logger.Info("Invoke SendPostRequest", moduleName);

                // FormatMessage runs on the raw reply before JSON parsing. The parsed reply is
                // kept in the shared response field, where other members can read it.
                string rtn = HttpService.Post(qhssqurl, parameters);
                string rMsg = ResponseHelper.FormatMessage(rtn);
                response = JsonConvert.DeserializeObject<ResponseModel>(rMsg);
                // token is replaced with key2 before key1 is inspected, so this assignment also
                // happens on a failed switch.
                token = response.key2;

                int retCode;

                // A numeric key1 is treated as a status code. A non-numeric key1 is treated as an
                // error tag, with its text in key2.
                if (int.TryParse(response.key1, out retCode))
                {
                    Logger.Info("retCode: " + retCode, moduleName);

                    // The reply's 200 is translated to this library's success value 1 before
                    // dispatch. For example, key1 "200" returns 1, while key1 "500" is dispatched
                    // and returned as 500.
                    if (retCode == 200)
                    {
                        retCode = 1;
                    }

                    ErrorDispatcher(retCode);

                }
                else
                {
                    // This one non-numeric code gets a fixed message. Every other non-numeric code
                    // copies key2 into lastResult.
                    if (response.key1 == "n4100006")
                    {
                        lastResult = "属期切换失败，请先确认当前属期的发票！";
                    }
                    else
                    {
                        Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);

                        lastResult = response.key2;
                    }

                    retCode = -1;
                }
                return retCode;
            }
            catch (Exception exp)
            {
                Logger.Error(exp, moduleName);
                lastResult = exp.Message;

                return -1;
            }
        }

        /// <summary>
        /// Queries rows from JKSCXURL and pages through them. The rows end up in lastResult as
        /// comma-separated fields, with rows separated by semicolons. It returns -1 on guard
        /// failures, on a non-200 first page, or on an exception before paging was sized. It
        /// returns 12321 when an exception hits after sizing, in which case the rows collected so
        /// far are kept. If paging was sized and nothing failed, it returns 1. Otherwise it returns
        /// the mapped first-page code.
        /// </summary>
        public int JkscxDK(string jkshm = "", string rq_q = "", string rq_z = "",
            int glzt = -1, int gxzt = 0)
        {
            // Number of extra pages to fetch after the first one. After the catch, it also decides
            // whether a failure is total (still 0) or partial.
            int fycount = 0;
            // Collects rows from every page. Each row ends with ";" and the final ";" is trimmed
            // after the try.
            StringBuilder sbr = new StringBuilder();

            // This value is returned unchanged when paging was sized and no exception occurred,
            // because the fycount == 0 block at the end is skipped.
            int retCode = 1;
            try
            {
                Logger.Info("Enter JkscxDK", moduleName);

                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);

                    // 未设置URL
                    lastResult = ERROR_URL;
                    return -1;
                }

                // 验证税号和Token
                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);

                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                // 证书检查
                if (isCheck == 0)
                {
                    if (Checkzcm() != 0)
                    {
                        return -1;
                    }
                }

                string jkscxurl = urlMaker.JKSCXURL;
                string querymmurl = urlMaker.QUERYMMURL;
                string signType = "03";
                Logger.Info("Invoke QueryMM", moduleName);

                // QueryMM is called with sign type "03". Item2 is sent as ts and passed to the
                // script. A non-empty Item3 triggers the publickey computation; otherwise
                // publickey stays "" and is still sent. Item1 is not read here.
                Tuple<int, string, string> mcRtn = QueryMM(querymmurl, signType);
                string publickey = "";
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                String tfm = System.IO.File.ReadAllText(path);

                Logger.Info("path:" + path, moduleName);

                if (mcRtn.Item3 != "")
                {
                    // checkOneInv receives jkshm twice, then taxCode, token, Item2, a literal
                    // empty argument and Item3. Its return value is posted as publickey.
                    publickey = ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}','{6}','{7}')", "checkOneInv",
                  EscapeScriptArg(jkshm), EscapeScriptArg(jkshm), EscapeScriptArg(taxCode), EscapeScriptArg(token), EscapeScriptArg(mcRtn.Item2), "", EscapeScriptArg(mcRtn.Item3)), tfm);
                }

                Logger.Info("publickey:" + publickey, moduleName);


                // This first-page encoded block is fixed text with only mcfp spliced in. The paged
                // requests below rebuild it with page-dependent values.
                string aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(mcfp) + " %7D%2C%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%5D";

                // Both integer filters are formatted with the invariant culture, so the default
                // glzt of -1 is always sent as "-1" whatever the machine locale is. gxzt is sent
                // under the key rzzt.
                var parameters = new Dictionary<string, string>
                {
                    { "method", "query" },
                    { "jkshm",jkshm },
                    {"rq_q",rq_q},
                    {"rq_z",rq_z},
                    {"rzzt",gxzt.ToString(CultureInfo.InvariantCulture)},
                    {"glzt", glzt.ToString(CultureInfo.InvariantCulture) },
                    {"yqzt","-1"},
                    { "cert", taxCode },
                    { "token", token },
                    { "ymbb", GetBB() },
                    { "aoData", aoData },
                    { "ts", mcRtn.Item2 },
                    { "publickey", publickey }

                };

                Logger.Info("Invoke SendPostRequest", moduleName);

                string rtn = HttpService.Post(jkscxurl, parameters);
                string rMsg = ResponseHelper.FormatMessage(rtn);

                // The reply is kept in the shared dataResponse2 field. The code after the try
                // block reads it again for token and the status code.
                dataResponse2 = JsonConvert.DeserializeObject<ResponseDataModel_2>(rMsg);

                // Only the first page's status is checked. A non-200 reply returns -1 here, before
                // token is refreshed further down.
                if (dataResponse2.key1 != "200")
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse2.key1), moduleName);

                    lastResult = string.Concat(dataResponse2.key2);
                    return -1;
                }

                // Each row keeps the entries from index 1 up to Count - 3, so the first entry and
                // the last two are dropped. For example, [a, b, c, d, e, f] gives indexes 1 to 3,
                // which appends "b,c,d,". The trailing comma then becomes ";".
                foreach (List<string> item in dataResponse2.key2.aaData)
                {
                    for (int i = 1; i < item.Count - 2; i++)
                    {
                        sbr.AppendFormat("{0},", item[i]);
                    }
                    sbr.Remove(sbr.Length - 1, 1);
                    sbr.Append(";");
                }
                Logger.Info("totlaFP:" + dataResponse2.key2.iTotalRecords, moduleName);
                // Integer division decides how many extra pages to fetch. With mcfp 50: 120
                // records gives 2, 50 records gives 1 (but the check below skips paging), and 30
                // gives 0. An mcfp of 0 throws here while fycount is still 0, so the method
                // returns -1.
                fycount = dataResponse2.key2.iTotalRecords / mcfp;
                Logger.Info("fycount:" + fycount, moduleName);
                if (dataResponse2.key2.iTotalRecords > mcfp)
                {
                    for (int page = 1; page <= fycount; page++)
                    {
                        // Each page request uses the token returned by the previous reply, so the
                        // pages must be fetched in order.
                        token = dataResponse2.key3;
                        // Per-page values are spliced into the encoded block. With mcfp 50, page 1
                        // inserts 3, 50 and 50, and page 2 inserts 5, 100 and 50.
                        aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A" + Convert.ToString(2 * page + 1) + "%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22";
                        aoData += "iDisplayStart%22%2C%22value%22%3A" + Convert.ToString(mcfp * page) + "%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(mcfp) + "%7D%2C";
                        aoData += "%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%5D";
                        Logger.Info("aodata:" + aoData, moduleName);
                        querymmurl = urlMaker.QUERYMMURL;
                        Logger.Info("Invoke QueryMM", moduleName);
                        // Each page gets a fresh QueryMM result for ts. When Item3 comes back
                        // empty, publickey keeps the previous page's value because the variable is
                        // not reset.
                        mcRtn = QueryMM(querymmurl, signType);
                        Logger.Info("path:" + path, moduleName);
                        if (mcRtn.Item3 != "")
                        {
                            publickey = ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}','{6}','{7}')", "checkOneInv",
                          EscapeScriptArg(jkshm), EscapeScriptArg(jkshm), EscapeScriptArg(taxCode), EscapeScriptArg(token), EscapeScriptArg(mcRtn.Item2), "", EscapeScriptArg(mcRtn.Item3)), tfm);
                        }

                        Logger.Info("publickey:" + publickey, moduleName);

                        parameters = new Dictionary<string, string>
                        {
                            { "method", "query" },
                            {"jkshm",jkshm},
                            {"rq_q",rq_q},
                            {"rq_z",rq_z},
                            {"rzzt",gxzt.ToString(CultureInfo.InvariantCulture)},
                            {"glzt",glzt.ToString(CultureInfo.InvariantCulture) },
                            {"yqzt","-1"},
                            { "cert", taxCode },
                            { "token", token },
                            { "ymbb", GetBB() },
                            { "aoData", aoData },
                            { "ts", mcRtn.Item2 },
                            { "publickey", publickey }

                        };

                        Logger.Info("Invoke SendPostRequest", moduleName);

                        rtn = HttpService.Post(jkscxurl, parameters);
                        rMsg = ResponseHelper.FormatMessage(rtn);

                        // Later pages are parsed without a status check. If a reply has no data,
                        // the foreach throws and the catch below returns 12321 with the rows
                        // gathered so far.
                        dataResponse2 = JsonConvert.DeserializeObject<ResponseDataModel_2>(rMsg);
                        foreach (List<string> item in dataResponse2.key2.aaData)
                        {
                            for (int i = 1; i < item.Count - 2; i++)
                            {
                                sbr.AppendFormat("{0},", item[i]);
                            }
                            sbr.Remove(sbr.Length - 1, 1);
                            sbr.Append(";");
                        }
                        Logger.Info("page:" + page + " over", moduleName);
                    }
                }

            }
            catch (Exception er)
            {
                Logger.Error(er, moduleName);
                lastResult = er.Message;


                if (fycount == 0)
                {
                    return -1;
                }

                retCode = 12321;
            }

            // Drops the last row's ";". The check keeps an empty result from failing on Remove.
            if (sbr.Length > 0)
            {
                sbr.Remove(sbr.Length - 1, 1);
            }
            lastResult = sbr.ToString();

            // dataResponse2 here is the last reply that deserialized successfully. That may be an
            // earlier page if a later request threw.
            Logger.Info(string.Format("retCode: {0}", dataResponse2.key1), moduleName);
            token = dataResponse2.key3;

            // Only a single-page result maps its code and calls ErrorDispatcher. Multi-page
            // results return 1 or 12321 without dispatching.
            if (fycount == 0)
            {
                if (!int.TryParse(dataResponse2.key1, out retCode))
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse2.key1), moduleName);

                    lastResult = string.Concat(dataResponse2.key2);
                    return -1;
                }

                Logger.Info("retCode: " + retCode, moduleName);

                if (retCode == 200)
                {
                    retCode = 1;
                }
                ErrorDispatcher(retCode);
            }
            return retCode;
        }





        /// <summary>
        /// Submits one batch to JKSCXURL with method jksgx. The sign is built from the joined field
        /// strings, and num and gxzt are sent unsigned. A 200 reply with key2 "wsd" returns 1, one
        /// with "ysd" returns -10000, and any other 200 reply stays 200. Each of these goes through
        /// ErrorDispatcher. A non-numeric key1 returns -1 with key2 in lastResult.
        /// </summary>
        public int JksGxtjDK(string jkshm, string zt, string se,
                                string yxse, string tfrq, int num, int gxzt)
        {

            try
            {
                Logger.Info("Enter JksGxtjDK", moduleName);

                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);

                    // 未设置URL
                    lastResult = ERROR_URL;
                    return -1;
                }

                // 验证税号和Token
                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);

                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                // 证书检查
                if (isCheck == 0)
                {
                    if (Checkzcm() != 0)
                    {
                        return -1;
                    }
                }

                string url = urlMaker.QUERYMMURL;
                string signType = "02";
                Logger.Info("Invoke QueryMM", moduleName);

                // QueryMM is called with sign type "02", and its Item2 and Item3 feed
                // checkInvConf.
                Tuple<int, string, string> mcRtn = QueryMM(url, signType);
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                String tfm = System.IO.File.ReadAllText(path);
                if (mcRtn.Item3 != "")
                {
                    // This publickey is only logged and is not added to the request parameters.
                    string publickey = ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}')", "checkInvConf",

                  EscapeScriptArg(taxCode), EscapeScriptArg(token), EscapeScriptArg(mcRtn.Item2), "", EscapeScriptArg(mcRtn.Item3)), tfm);

                    Logger.Info("publickey:" + publickey, moduleName);
                }

                string jkshms = jkshm;
                string sess = se;
                string yxess = yxse;
                string zts = zt;
                string tfrqs = tfrq;

                // The signed text joins jkshm, se, yxse, zt and tfrq in that order, with no
                // separators. This order differs from the parameter order, so both must change
                // together if fields change.
                string signStr = jkshms + sess+ yxess+ zts + tfrqs ;
                string sign = ExecuteScript(string.Format("{0}('{1}')", "jm_md5", EscapeScriptArg(signStr)), tfm);
                string jkscxurl = urlMaker.JKSCXURL;
                // Fields are sent under plural keys (jkshms, ses, yxses, zts, tfrqs), with gxzt
                // again sent as rzzt.
                var parameters = new Dictionary<string, string>
                {
                    { "method", "jksgx" },
                    { "jkshms", jkshms },
                    {"ses",sess},
                    {"yxses",yxess},
                    {"num",num.ToString(CultureInfo.InvariantCulture)},
                    {"zts",zts },
                    {"tfrqs",tfrqs},
                    {"rzzt",gxzt.ToString(CultureInfo.InvariantCulture)},
                    { "cert", taxCode },
                    { "token", token },
                    { "ymbb", GetBB() },
                    { "sign", sign },
                    
                    
                    };


                Logger.Info("Invoke SendPostRequest", moduleName);

                string rtn = HttpService.Post(jkscxurl, parameters);
                string rMsg = ResponseHelper.FormatMessage(rtn);

                response = JsonConvert.DeserializeObject<ResponseModel>(rMsg);
                // The new token comes from key3 in this reply format, while key2 carries the
                // status word.
                token = response.key3;

                int retCode;

                if (int.TryParse(response.key1, out retCode))
                {
                    Logger.Info("retCode: " + retCode, moduleName);

                    // Both checks test the original 200, so at most one of them applies. Any other
                    // key2 with 200 leaves retCode at 200.
                    if (retCode == 200 && response.key2 == "wsd")
                    {
                        retCode = 1;
                    }

                    if (retCode == 200 && response.key2 == "ysd")
                    {
                        retCode = -10000;
                    }
                    ErrorDispatcher(retCode);

                }
                else
                {

                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);

                    lastResult = response.key2;
                    retCode = -1;
                }



                return retCode;
            }
            catch (Exception exp)
            {
                Logger.Error(exp, moduleName);
                lastResult = exp.Message;

                return -1;
            }
        }


        /// <summary>
        /// Does the same paging as JkscxDK, with the same return values and row format. The
        /// differences are that it posts to BDKGXCXURL with method jksquery, sends the dates as
        /// kprq_q and kprq_z, and uses a slightly different fixed encoded block.
        /// </summary>
        public int JkscxBDK(string jkshm = "", string rq_q = "", string rq_z = "",
            int glzt = -1, int gxzt = 0)
        {
            int fycount = 0;
            StringBuilder sbr = new StringBuilder();

            int retCode = 1;
            try
            {
                Logger.Info("Enter JkscxBDK", moduleName);

                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);

                    // 未设置URL
                    lastResult = ERROR_URL;
                    return -1;
                }

                // 验证税号和Token
                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);

                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                // 证书检查
                if (isCheck == 0)
                {
                    if (Checkzcm() != 0)
                    {
                        return -1;
                    }
                }

                string jkscxurl = urlMaker.BDKGXCXURL;
                string querymmurl = urlMaker.QUERYMMURL;
                string signType = "03";
                Logger.Info("Invoke QueryMM", moduleName);

                // The sign type is "03", as in JkscxDK. Item3 decides whether checkOneInv computes
                // a publickey or an empty one is sent.
                Tuple<int, string, string> mcRtn = QueryMM(querymmurl, signType);
                string publickey = "";
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                String tfm = System.IO.File.ReadAllText(path);

                Logger.Info("path:" + path, moduleName);

                if (mcRtn.Item3 != "")
                {
                    publickey = ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}','{6}','{7}')", "checkOneInv",
                  EscapeScriptArg(jkshm), EscapeScriptArg(jkshm), EscapeScriptArg(taxCode), EscapeScriptArg(token), EscapeScriptArg(mcRtn.Item2), "", EscapeScriptArg(mcRtn.Item3)), tfm);
                }

                Logger.Info("publickey:" + publickey, moduleName);


                // This fixed first-page block has mcfp spliced in as the only variable value.
                string aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(mcfp) + " %7D%2C%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%5D";

                var parameters = new Dictionary<string, string>
                {
                    { "method", "jksquery" },
                    { "jkshm",jkshm },
                    {"kprq_q",rq_q},
                    {"kprq_z",rq_z},
                    {"rzzt",gxzt.ToString(CultureInfo.InvariantCulture)},
                    {"glzt", glzt.ToString(CultureInfo.InvariantCulture) },
                    {"yqzt","-1"},
                    { "cert", taxCode },
                    { "token", token },
                    { "ymbb", GetBB() },
                    { "aoData", aoData },
                    { "ts", mcRtn.Item2 },
                    { "publickey", publickey }

                };

                Logger.Info("Invoke SendPostRequest", moduleName);

                string rtn = HttpService.Post(jkscxurl, parameters);
                string rMsg = ResponseHelper.FormatMessage(rtn);

                dataResponse2 = JsonConvert.DeserializeObject<ResponseDataModel_2>(rMsg);

                // As in JkscxDK, only the first page's status is checked. A failure returns -1
                // before token is refreshed.
                if (dataResponse2.key1 != "200")
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse2.key1), moduleName);

                    lastResult = string.Concat(dataResponse2.key2);
                    return -1;
                }

                // The first entry and the last two entries of each row are dropped, and the
                // remaining fields are comma-joined and closed with ";".
                foreach (List<string> item in dataResponse2.key2.aaData)
                {
                    for (int i = 1; i < item.Count - 2; i++)
                    {
                        sbr.AppendFormat("{0},", item[i]);
                    }
                    sbr.Remove(sbr.Length - 1, 1);
                    sbr.Append(";");
                }
                Logger.Info("totlaFP:" + dataResponse2.key2.iTotalRecords, moduleName);
                // Integer division by mcfp gives the extra page count. For example, 95 records
                // with mcfp 40 gives 2 extra pages starting at 40 and 80.
                fycount = dataResponse2.key2.iTotalRecords / mcfp;
                Logger.Info("fycount:" + fycount, moduleName);
                if (dataResponse2.key2.iTotalRecords > mcfp)
                {
                    for (int page = 1; page <= fycount; page++)
                    {
                        // The token from the previous page's reply authorizes this page's request.
                        token = dataResponse2.key3;
                        // On page 2 with mcfp 40, this inserts 5 as the first value, 80 as the
                        // start offset and 40 as the page length.
                        aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A" + Convert.ToString(2 * page + 1) + "%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22";
                        aoData += "iDisplayStart%22%2C%22value%22%3A" + Convert.ToString(mcfp * page) + "%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(mcfp) + "%7D%2C";
                        aoData += "%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%5D";
                        Logger.Info("aodata:" + aoData, moduleName);
                        querymmurl = urlMaker.QUERYMMURL;
                        Logger.Info("Invoke QueryMM", moduleName);
                        mcRtn = QueryMM(querymmurl, signType);
                        Logger.Info("path:" + path, moduleName);
                        if (mcRtn.Item3 != "")
                        {
                            publickey = ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}','{6}','{7}')", "checkOneInv",
                          EscapeScriptArg(jkshm), EscapeScriptArg(jkshm), EscapeScriptArg(taxCode), EscapeScriptArg(token), EscapeScriptArg(mcRtn.Item2), "", EscapeScriptArg(mcRtn.Item3)), tfm);
                        }

                        Logger.Info("publickey:" + publickey, moduleName);

                        parameters = new Dictionary<string, string>
                        {
                            { "method", "jksquery" },
                            {"jkshm",jkshm},
                            {"kprq_q",rq_q},
                            {"kprq_z",rq_z},
                            {"rzzt",gxzt.ToString(CultureInfo.InvariantCulture)},
                            {"glzt",glzt.ToString(CultureInfo.InvariantCulture) },
                            {"yqzt","-1"},
                            { "cert", taxCode },
                            { "token", token },
                            { "ymbb", GetBB() },
                            { "aoData", aoData },
                            { "ts", mcRtn.Item2 },
                            { "publickey", publickey }

                        };

                        Logger.Info("Invoke SendPostRequest", moduleName);

                        rtn = HttpService.Post(jkscxurl, parameters);
                        rMsg = ResponseHelper.FormatMessage(rtn);

                        // The code does not check the status of later pages. A failing page
                        // surfaces as an exception and yields 12321 with partial rows.
                        dataResponse2 = JsonConvert.DeserializeObject<ResponseDataModel_2>(rMsg);
                        foreach (List<string> item in dataResponse2.key2.aaData)
                        {
                            for (int i = 1; i < item.Count - 2; i++)
                            {
                                sbr.AppendFormat("{0},", item[i]);
                            }
                            sbr.Remove(sbr.Length - 1, 1);
                            sbr.Append(";");
                        }
                        Logger.Info("page:" + page + " over", moduleName);
                    }
                }

            }
            catch (Exception er)
            {
                Logger.Error(er, moduleName);
                lastResult = er.Message;


                if (fycount == 0)
                {
                    return -1;
                }

                retCode = 12321;
            }

            if (sbr.Length > 0)
            {
                sbr.Remove(sbr.Length - 1, 1);
            }
            lastResult = sbr.ToString();

            Logger.Info(string.Format("retCode: {0}", dataResponse2.key1), moduleName);
            token = dataResponse2.key3;

            // Single-page results are mapped from key1 and dispatched. Multi-page results return 1
            // or 12321 as they stand.
            if (fycount == 0)
            {
                if (!int.TryParse(dataResponse2.key1, out retCode))
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse2.key1), moduleName);

                    lastResult = string.Concat(dataResponse2.key2);
                    return -1;
                }

                Logger.Info("retCode: " + retCode, moduleName);

                if (retCode == 200)
                {
                    retCode = 1;
                }
                ErrorDispatcher(retCode);
            }
            return retCode;
        }


        /// <summary>
        /// Submits one batch to BDKGXTJURL with method jksbdk. This variant has no yxse input and
        /// always sends yxses as empty. Its sign includes num, unlike JksGxtjDK. The reply codes
        /// map the same way: "wsd" gives 1, "ysd" gives -10000, and a non-numeric key1 gives -1.
        /// </summary>
        public int JksGxtjBDK(string jkshm, string zt, string se,
                               string tfrq, int num, int gxzt)
        {

            try
            {
                Logger.Info("Enter JksGxtjBDK", moduleName);

                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);

                    // 未设置URL
                    lastResult = ERROR_URL;
                    return -1;
                }

                // 验证税号和Token
                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);

                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                // 证书检查
                if (isCheck == 0)
                {
                    if (Checkzcm() != 0)
                    {
                        return -1;
                    }
                }

                string url = urlMaker.QUERYMMURL;
                string signType = "02";
                Logger.Info("Invoke QueryMM", moduleName);

                Tuple<int, string, string> mcRtn = QueryMM(url, signType);
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                String tfm = System.IO.File.ReadAllText(path);
                if (mcRtn.Item3 != "")
                {
                    // checkInvConf runs only when Item3 is non-empty, and its result is logged but
                    // not sent.
                    string publickey = ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}')", "checkInvConf",

                  EscapeScriptArg(taxCode), EscapeScriptArg(token), EscapeScriptArg(mcRtn.Item2), "", EscapeScriptArg(mcRtn.Item3)), tfm);

                    Logger.Info("publickey:" + publickey, moduleName);
                }

                string jkshms = jkshm;
                string sess = se;              
                string zts = zt;
                string tfrqs = tfrq;

                // num is joined as text between se and zt. For example, jkshm "A", se "1.00", num
                // 2, zt "1" and tfrq "X" sign "A1.0021X".
                string signStr = jkshms + sess + num + zts + tfrqs;
                string sign = ExecuteScript(string.Format("{0}('{1}')", "jm_md5", EscapeScriptArg(signStr)), tfm);
                string jkscxurl = urlMaker.BDKGXTJURL;
                var parameters = new Dictionary<string, string>
                {
                    { "method", "jksbdk" },
                    { "jkshms", jkshms },
                    {"ses",sess},
                    {"yxses",""},
                    {"num",num.ToString(CultureInfo.InvariantCulture)},
                    {"zts",zts },
                    {"tfrqs",tfrqs},
                    {"rzzt",gxzt.ToString(CultureInfo.InvariantCulture)},
                    { "cert", taxCode },
                    { "token", token },
                    { "ymbb", GetBB() },
                    { "sign", sign },


                };


                Logger.Info("Invoke SendPostRequest", moduleName);

                string rtn = HttpService.Post(jkscxurl, parameters);
                string rMsg = ResponseHelper.FormatMessage(rtn);

                response = JsonConvert.DeserializeObject<ResponseModel>(rMsg);
                // token is taken from key3 before the code is checked, so it changes whenever a
                // reply deserializes.
                token = response.key3;

                int retCode;

                if (int.TryParse(response.key1, out retCode))
                {
                    Logger.Info("retCode: " + retCode, moduleName);

                    // The status word in key2 splits a 200 reply into 1 or -10000. Any other word
                    // leaves 200 for ErrorDispatcher.
                    if (retCode == 200 && response.key2 == "wsd")
                    {
                        retCode = 1;
                    }

                    if (retCode == 200 && response.key2 == "ysd")
                    {
                        retCode = -10000;
                    }
                    ErrorDispatcher(retCode);

                }
                else
                {

                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);

                    lastResult = response.key2;
                    retCode = -1;
                }



                return retCode;
            }
            catch (Exception exp)
            {
                Logger.Error(exp, moduleName);
                lastResult = exp.Message;

                return -1;
            }
        }

        /// <summary>
        /// Makes a value safe to place between single quotes in the script calls built above. null
        /// becomes "".
        /// </summary>
        private static string EscapeScriptArg(string value)
        {
            if (value == null)
            {
                return "";
            }
            // Backslashes are doubled first, so the backslashes added for quotes and line breaks
            // are not doubled again. For example, a'b\c becomes a\'b\\c. Reversing the order would
            // turn \' into \\', which would end the quoted string early.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
