/*
 * Sends a series of form POSTs for one Zzsfw instance. Each request is named by its "id" or
 * "method" value: qrsb, tsgxquery, tsgxcommit, fpqrhz, commitfpqrxx and tstj. Before posting, most
 * methods check urlMaker, taxCode and token, then build a parameter dictionary that always carries
 * cert, token and GetBB(). Each reply goes through HttpService.Post and
 * ResponseHelper.FormatMessage, then is deserialised into the shared response or dataResponse
 * field. Most methods replace token with a field of the reply, so calls on one instance must run
 * in sequence, each using the token left by the previous one. Where a request is signed, the
 * signature comes from the jm_md5 function of zzsfpV1.0.js, evaluated through ExecuteScript.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32.SafeHandles;
using System.Windows.Forms;
using DALREMEX.Definition;
using DALREMEX.WebUtils;

namespace DALREMEX
{
    public partial class Zzsfw : IZzsfw
    {
        /// <summary>
        /// Makes a two-step exchange with DKRZSBURL: a post with rtype 0 and, only if that answers
        /// key1 "200", a second post with rtype 1 that carries pw. The gates come first: Checkzcm
        /// when isCheck is 0, then urlMaker, taxCode/token, Dktjdq() returning 1 and GetKey(3)
        /// equal to "20". Any failed gate returns -1. Exceptions, including a missing script file,
        /// are logged and give -1 with the exception message in lastResult.
        /// </summary>
        public int Qrqm(string pw)
        {
            try
            {
                // Checkzcm runs first here when isCheck is 0. A nonzero result returns -1 before
                // urlMaker or the credentials are looked at.
                if (isCheck == 0)
                {
                    if (Checkzcm() != 0)
                        return -1;
                }
                string rtype;
                string mm;
                string tjsjstr;
                rtype = "0";
                mm = "";
                Logger.Info("Enter Qrqm", moduleName);
                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    lastResult = ERROR_URL;
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                // These two gates return -1 without writing lastResult in this method, unlike the
                // urlMaker and credential gates above.
                if (Dktjdq() != 1)
                {
                    return -1;
                }
                if (GetKey(3) != "20")
                {
                    return -1;
                }
                // GetKey(9) is kept raw in the local for the second signature and stored
                // URL-encoded in the field, which is sent as the tjsjstr parameter, the encoded
                // form the signature covers.
                tjsjstr = GetKey(9);
                this.tjsjstr = HttpUtility.UrlEncode(tjsjstr, Encoding.UTF8);
                string tjyf = GetKey(10);
                // The first signature covers only tjyf followed by rtype, so a tjyf of "X" is
                // signed as "X0".
                string signText = tjyf + rtype;
                // The script is read again from the application base directory on every call; if
                // the file is missing, ReadAllText throws and the catch block returns -1.
                var scriptFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                var script = File.ReadAllText(scriptFilePath);
                // Backslashes are doubled before quotes are escaped so the text fits inside a
                // single-quoted JavaScript literal. With the input a'b the call becomes
                // jm_md5('a\'b'). In the reverse order, the backslash just added before the quote
                // would itself be doubled, and the quote would end the literal.
                string sign = ExecuteScript(string.Format("{0}('{1}')", "jm_md5", signText.Replace("\\", "\\\\").Replace("'", "\\'")), script);
                Dictionary<string, string> param = new Dictionary<string, string>()
                {
                    { "id", "qrsb" },
                    { "cert", taxCode},
                    { "token", token},
                    { "tjyf",tjyf},
                    { "ymbb",GetBB()},
                    { "rtype", rtype},
                    { "sign", sign}
                };
                // Both posts go to the same URL with id qrsb; only rtype, the signature and the
                // extra fields of the second post tell them apart.
                var requestUrl = urlMaker.DKRZSBURL;
                Logger.Info("Invoke SendPostRequest", moduleName);
                var resultString = HttpService.Post(requestUrl, param);
                var result = ResponseHelper.FormatMessage(resultString);
                // response is a shared field, so after this method returns it holds the last reply
                // read here.
                response = JsonConvert.DeserializeObject<ResponseModel>(result);
                // Any key1 other than "200" on the first reply ends the method with -1 and no
                // lastResult change here. The password post is sent only after the first one is
                // accepted.
                if (response.key1 == "200")
                {
                    rtype = "1";
                    // The second signature covers tjyf, the URL-encoded mm, rtype "1" and the
                    // URL-encoded raw GetKey(9) value, in that order. The whole text is then
                    // upper-cased, which also raises the hex digits of escapes: HttpUtility gives
                    // "%2f" for "/", and the signed text carries "%2F".
                    signText = tjyf + HttpUtility.UrlEncode(mm, Encoding.UTF8) + rtype + HttpUtility.UrlEncode(tjsjstr, Encoding.UTF8);
                    signText = signText.ToUpper();
                    sign = ExecuteScript(string.Format("{0}('{1}')", "jm_md5", signText.Replace("\\", "\\\\").Replace("'", "\\'")), script);
                    var passw = HttpUtility.UrlEncode(mm, Encoding.UTF8);
                    // This post adds tjsjsign, the encoded tjsjstr field, pw and alg. pw goes into
                    // the dictionary unchanged, while mm and tjsjstr are URL-encoded here before
                    // being added.
                    param = new Dictionary<string, string>()
                    {
                        { "id", "qrsb" },
                        { "cert", taxCode},
                        { "token", token},
                        { "tjyf",tjyf},
                        { "tjsjsign", passw},
                        { "tjsjstr",this.tjsjstr},
                        { "password", pw },
                        { "ymbb", GetBB() },
                        { "rtype", rtype},
                        { "sign", sign},
                        { "alg", alg.ToString()},
                    };
                    Logger.Info("Invoke SendPostRequest", moduleName);
                    resultString = HttpService.Post(requestUrl, param);
                    result = ResponseHelper.FormatMessage(resultString);
                    response = JsonConvert.DeserializeObject<ResponseModel>(result);
                    // key4 "0" is checked before key1 and overrides it, returning -10002 with a
                    // fixed message saying the confirmation password was entered wrongly.
                    if (response.key4 == "0")
                    {
                        lastResult = "确认密码输入错误！";
                        return -10002;
                    }
                    int retCode;
                    if (int.TryParse(response.key1, out retCode))
                    {

                        Logger.Info("retCode: " + retCode, moduleName);
                        // On 200 the code is mapped to 1 and key3 becomes lastResult. Any other
                        // numeric code goes to ErrorDispatcher and is returned unchanged.
                        if (retCode == 200)
                        {
                            retCode = 1;
                            lastResult = response.key3;
                        }
                        ErrorDispatcher(retCode);
                    }
                    else
                    {
                        Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                        // A key1 that is not a number gives a text built from key1 and key2,
                        // labelled return code and description, and -1 without ErrorDispatcher.
                        lastResult = "返回代码：" + response.key1 + ",描述：" + response.key2;
                        retCode = -1;
                    }
                    return retCode;
                }
                else
                    return -1;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, moduleName);
                lastResult = exception.Message;
                return -1;
            }
        }

        /// <summary>
        /// Queries rows with id tsgxquery from TSGXCXURL, mcfp rows per request, and gathers them
        /// into lastResult with ',' between fields and ';' between rows. The filter arguments are
        /// sent as given, and the three int filters are formatted with the invariant culture,
        /// defaulting to -1. When iTotalRecords exceeds mcfp, further pages are fetched after the
        /// first. Returns 1 on full success and -1 on a gate or first-page failure. It returns
        /// 12321 when an exception happens after the page count is known, and lastResult then still
        /// receives the rows gathered so far.
        /// </summary>
        public int TsGxcx(string fpdm = "", string fphm = "", string kprq_q = "", string kprq_z = "", string xfsbh = "", int gxzt = -1, int fpzt = -1, int glzt = -1)
        {
            // fycount stays 0 until the first page is read. The catch block and the ending use it
            // to tell a failure before paging from one during paging.
            var fycount=0;
            StringBuilder fpsj = new StringBuilder();
            // Starts at 1 because a run with a nonzero fycount skips the ErrorDispatcher branch at
            // the end and returns this value unless the catch block changed it.
            int retCode =1 ;
            try
            {
                Logger.Info("Enter TsGxcx", moduleName);
                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    lastResult = ERROR_URL;
                    return -1;
                }

                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                // Unlike Qrqm, this method checks urlMaker and the credentials before Checkzcm.
                if (isCheck == 0)
                {
                    if (Checkzcm() != 0)
                        return -1;
                }
                var requestUrl = urlMaker.TSGXCXURL;

                // The percent-encoded literal is sent as is, apart from mcfp, which is spliced in
                // as the display length; this first request starts at offset 0.
                var aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A16%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(mcfp) + "%7D%2C%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22mDataProp_11%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22mDataProp_12%22%2C%22value%22%3A12%7D%2C%7B%22name%22%3A%22mDataProp_13%22%2C%22value%22%3A13%7D%2C%7B%22name%22%3A%22mDataProp_14%22%2C%22value%22%3A14%7D%2C%7B%22name%22%3A%22mDataProp_15%22%2C%22value%22%3A15%7D%5D";
                
                Dictionary<string, string> param = new Dictionary<string, string>()
                {
                    { "id", "tsgxquery" },
                    { "fpdm", fpdm },
                    { "fphm", fphm },
                    { "rq_q", kprq_q },
                    { "rq_z", kprq_z },
                    { "xfsbh", xfsbh },
                    { "qrzt", "0" },
                    { "gxzt", gxzt.ToString(CultureInfo.InvariantCulture) },
                    { "fpzt", fpzt.ToString(CultureInfo.InvariantCulture) },
                    { "glzt", glzt.ToString(CultureInfo.InvariantCulture) },
                    { "fplx","-1"},
                    { "cert", taxCode },
                    { "token", token},
                    { "ymbb",GetBB()},
                    { "aoData", aoData },
                    { "_", CountNumber.Number.ToString()}
                };
                Logger.Info("Invoke SendPostRequest", moduleName);
                var resultString = HttpService.Post(requestUrl, param);
                var result = ResponseHelper.FormatMessage(resultString);
                dataResponse = JsonConvert.DeserializeObject<ResponseDataModel>(result);
                // Only the first page's key1 is checked here. A non-200 code returns -1 with key2
                // as lastResult before any row is gathered.
                if (dataResponse.key1 != "200")
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse.key1), moduleName);
                    lastResult = dataResponse.key2;
                    return -1;
                }
                // Each row drops its first and last element. For a row a,b,c,d,e the inner loop
                // writes "b,c,d,", Remove cuts the trailing comma, and ";" closes the row, giving
                // "b,c,d;".
                foreach (var o in dataResponse.key3.aaData)
                {
                    for(int i=1;i<(o.Count()-1);i++)
                    fpsj.AppendFormat("{0},", o[i]);
                    fpsj.Remove(fpsj.Length - 1, 1);
                    fpsj.Append(";");
                }
                Logger.Info("totlaFP:" + dataResponse.key3.iTotalRecords, moduleName);
                // Integer division gives the number of further pages. With 250 records and mcfp
                // 100, fycount is 2: the first request covered offsets 0 to 99, and pages 1 and 2
                // start at 100 and 200.
                fycount = dataResponse.key3.iTotalRecords / mcfp;
                Logger.Info("fycount:" + fycount, moduleName);
                // When iTotalRecords is not greater than mcfp, no further request is made. When
                // they are equal, fycount is still 1, so the final ErrorDispatcher branch is
                // skipped and the method returns 1.
                if (dataResponse.key3.iTotalRecords > mcfp)
                {
                    for (int page = 1; page <=fycount; page++)
                    {
                        // Each page is requested with key2 of the previous reply as its token, so
                        // pages must be fetched in this order.
                        token = dataResponse.key2;
                        // The paged value differs from the first one in its echo value, 2*page+1,
                        // and its start offset, mcfp*page. Page 2 with mcfp 100 sends echo 5 and
                        // start 200.
                        aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A" + Convert.ToString(2*page+1) + "%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A16%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22";
                        aoData += "iDisplayStart%22%2C%22value%22%3A" + Convert.ToString((mcfp * page)) + "%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(mcfp) + "%7D%2C";
                        aoData += "%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22mDataProp_11%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22mDataProp_12%22%2C%22value%22%3A12%7D%2C%7B%22name%22%3A%22mDataProp_13%22%2C%22value%22%3A13%7D%2C%7B%22name%22%3A%22mDataProp_14%22%2C%22value%22%3A14%7D%2C%7B%22name%22%3A%22mDataProp_15%22%2C%22value%22%3A15%7D%5D";
                        Logger.Info("aodata:" + aoData, moduleName);
                        param = new Dictionary<string, string>()
                        {
                            { "id", "tsgxquery" },
                            { "fpdm", fpdm },
                            { "fphm", fphm },
                            { "rq_q", kprq_q },
                            { "rq_z", kprq_z },
                            { "xfsbh", xfsbh },
                            { "qrzt", "0" },
                            { "gxzt", gxzt.ToString(CultureInfo.InvariantCulture) },
                            { "fpzt", fpzt.ToString(CultureInfo.InvariantCulture) },
                            { "glzt", glzt.ToString(CultureInfo.InvariantCulture) },
                            { "fplx","-1"},
                            { "cert", taxCode },
                            { "token", token},
                            { "ymbb",GetBB()},
                            { "aoData", aoData },
                            { "_", CountNumber.Number.ToString()}
                        };
                        Logger.Info("Invoke SendPostRequest", moduleName);
                        requestUrl = urlMaker.TSGXCXURL;
                        resultString = HttpService.Post(requestUrl, param);
                        result = ResponseHelper.FormatMessage(resultString);
                        // Later pages are not checked for key1. A reply that fails to deserialise
                        // or lacks key3 throws and leads to the 12321 path in the catch block.
                        dataResponse = JsonConvert.DeserializeObject<ResponseDataModel>(result);
                        
                            foreach (var o in dataResponse.key3.aaData)
                            {
                                for (int i = 1; i < (o.Count() - 1); i++)
                                    fpsj.AppendFormat("{0},", o[i]);
                                fpsj.Remove(fpsj.Length - 1, 1);
                                fpsj.Append(";");
                            }
                        Logger.Info("page:" + page + " over", moduleName);
                    }
                }
            }
            catch (Exception exception)
            {
                // The message set here survives only when fycount is 0. Otherwise it is
                // overwritten below by the collected rows, and the method returns 12321 with
                // partial data.
                Logger.Error(exception, moduleName);
                lastResult = exception.Message;
                if (fycount == 0)
                    return -1;
                retCode = 12321;
            }
            // Removes the ';' left after the last row. With no rows nothing is removed and
            // lastResult becomes an empty text.
            if (fpsj.Length > 0)
                fpsj.Remove(fpsj.Length - 1, 1);
            lastResult = fpsj.ToString();
            Logger.Info(string.Format("retCode: {0}", dataResponse.key1), moduleName);
            // The next token is key2 of the last reply read, whether that came from the first page
            // or a later one.
            token = dataResponse.key2;
            // Only a run without further pages maps key1 through ErrorDispatcher. Since key1 was
            // already required to be "200" above, this path ends with retCode 1.
            if (fycount == 0)
            {
                if (!int.TryParse(dataResponse.key1, out retCode))
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse.key1), moduleName);
                    lastResult = dataResponse.key2;
                    return -1;
                }
                Logger.Info("retCode: " + retCode, moduleName);
                if (retCode == 200)
                    retCode = 1;
                ErrorDispatcher(retCode);
            }
            return retCode;
        }

        /// <summary>
        /// Commits one record with id tsgxcommit to TSGXURL, signed with jm_md5 over fpdm, fphm,
        /// kprq and zt joined in that order; "A", "B", "C", "1" are signed as "ABC1". The gates are
        /// urlMaker, then taxCode/token, then Checkzcm when isCheck is 0. The dictionary lists fphm
        /// before fpdm, but the signature depends only on the joined text.
        /// </summary>
        public int TsGxtj(string fpdm, string fphm, string kprq, string zt)
        {
            try
            {
                Logger.Info("Enter TsGxtj", moduleName);
                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    lastResult = ERROR_URL;
                    return -1;
                }

                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                if (isCheck == 0)
                {
                    if (Checkzcm() != 0)
                        return -1;
                }
                var requestUrl = urlMaker.TSGXURL;
                var scriptFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                var script = File.ReadAllText(scriptFilePath);
                var signText = fpdm + fphm + kprq + zt;
                // The same escaping as in Qrqm keeps quotes and backslashes in the arguments from
                // breaking the script literal.
                var sign = ExecuteScript(string.Format("{0}('{1}')", "jm_md5", signText.Replace("\\", "\\\\").Replace("'", "\\'")), script);
                Dictionary<string, string> param = new Dictionary<string, string>()
                {
                    { "id", "tsgxcommit" },
                    { "fphm", fphm },
                    { "fpdm", fpdm },
                    { "kprq",kprq },
                    { "zt",zt },
                    { "cert", taxCode},
                    { "token", token},
                    { "ymbb",GetBB()},
                    { "sign", sign},
                    { "_", CountNumber.Number.ToString()}
                };
                Logger.Info("Invoke SendPostRequest", moduleName);
                var resultString = HttpService.Post(requestUrl, param);
                var result = ResponseHelper.FormatMessage(resultString);
                response = JsonConvert.DeserializeObject<ResponseModel>(result);
                // key2 becomes the next token whatever the result code, so later calls use it even
                // after a failure. On a non-numeric key1, the same key2 is also copied to
                // lastResult.
                token = response.key2;
                int retCode;
                if (int.TryParse(response.key1, out retCode))
                {
                    Logger.Info("retCode: " + retCode, moduleName);
                    if (retCode == 200)
                        retCode = 1;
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
            catch (Exception exception)
            {
                Logger.Error(exception, moduleName);
                lastResult = exception.Message;
                return -1;
            }
        }

        /// <summary>
        /// Posts method fpqrhz to TSQRGXURL with no signature and no Checkzcm gate. It takes key3
        /// as the next token and splits key2 into a text for lastResult and a trailing signature.
        /// </summary>
        public int TsQrhz()
        {
            try
            {
                Logger.Info("Enter TsQrhz", moduleName);
                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    lastResult = ERROR_URL;
                    return -1;
                }

                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                var requestUrl = urlMaker.TSQRGXURL;
                Dictionary<string, string> param = new Dictionary<string, string>()
                {
                    { "method", "fpqrhz" },
                    { "cert", taxCode},
                    { "token", token},
                    { "ymbb",GetBB()},
                    { "_", CountNumber.Number.ToString()}
                };
                Logger.Info("Invoke SendPostRequest", moduleName);
                var resultString = HttpService.Post(requestUrl, param);
                var result = ResponseHelper.FormatMessage(resultString);
                response = JsonConvert.DeserializeObject<ResponseModel>(result);
                token = response.key3;
                var filePathOrMessage = response.key2;
                // key2 is split on '*', and when there is more than one segment the last one goes
                // into the signature field: "p*abc" gives signature "abc" and lastResult "p". With
                // no '*', the field keeps its value from an earlier call, and Replace strips "*"
                // plus that older value only if it appears. A null key2 throws, giving -1.
                var segments = filePathOrMessage.Split('*');
                var hasSignature = segments.Length > 1;
                if (hasSignature)
                {
                    signature = segments[segments.Length - 1];
                }
                lastResult = filePathOrMessage.Replace("*" + signature, "");
                int retCode;
                if (int.TryParse(response.key1, out retCode))
                {
                    Logger.Info("retCode: " + retCode, moduleName);
                    if (retCode == 200)
                        retCode = 1;
                    ErrorDispatcher(retCode);
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    // A non-numeric key1 replaces the stripped text with the full key2, signature
                    // part included.
                    lastResult = response.key2;
                    retCode = -1;
                }
                return retCode;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, moduleName);
                lastResult = exception.Message;
                return -1;
            }
        }

        /// <summary>
        /// Builds a commitfpqrxx request and hands it to the private overload, which checks
        /// urlMaker and the credentials and does the posting. Hqssq must return 1 first; any other
        /// value is returned unchanged, so callers can see its codes as well as this method's.
        /// </summary>
        public int TsQrgx()
        {
            try
            {
                var ssqCode = Hqssq();
                if (ssqCode != 1)
                {
                    return ssqCode;
                }
                // The first ';'-separated part of GetKey(3) is reshaped into a dashed form, so
                // "123456;x" becomes "1234-56". A part shorter than six characters makes Substring
                // throw, which returns -1.
                var rzyf = GetKey(3).Split(';')[0];
                rzyf = rzyf.Substring(0, 4) + "-" + rzyf.Substring(4, 2);
                var scriptFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                var script = File.ReadAllText(scriptFilePath);
                // The signature covers only the reshaped rzyf value.
                var sign = ExecuteScript(string.Format("{0}('{1}')", "jm_md5", rzyf.Replace("\\", "\\\\").Replace("'", "\\'")), script);
                Dictionary<string, string> param = new Dictionary<string, string>()
                {
                    { "method", "commitfpqrxx" },
                    { "cert", taxCode},
                    { "token", token},
                    { "rzyf",rzyf},
                    { "sign", sign},
                    { "ymbb",GetBB()},
                    { "_", CountNumber.Number.ToString()}
                };
                // The credential checks happen inside this call, after Hqssq, GetKey and the
                // script have already run.
                return TsQrgx(param);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, moduleName);
                lastResult = exception.Message;
                return -1;
            }
        }
        /// <summary>
        /// Posts a prepared parameter set to TSQRGXURL. key3 is stored as the next token and key2
        /// as lastResult before the code is examined, so a failing numeric code still leaves key2
        /// in lastResult.
        /// </summary>
        private int TsQrgx(IDictionary<string, string> param)
        {
            try
            {
                Logger.Info("Enter TsQrgx", moduleName);
                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    lastResult = ERROR_URL;
                    return -1;
                }

                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                var requestUrl = urlMaker.TSQRGXURL;
                Logger.Info("Invoke SendPostRequest", moduleName);
                var resultString = HttpService.Post(requestUrl, param);
                var result = ResponseHelper.FormatMessage(resultString);
                response = JsonConvert.DeserializeObject<ResponseModel>(result);
                token = response.key3;
                lastResult = response.key2;
                int retCode;
                if (int.TryParse(response.key1, out retCode))
                {
                    Logger.Info("retCode: " + retCode, moduleName);
                    if (retCode == 200)
                        retCode = 1;
                    ErrorDispatcher(retCode);
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    // The non-numeric case replaces the key2 already in lastResult with a text
                    // labelled error code and description, built from key1 and key2.
                    lastResult = "错误码：" + response.key1 + ",描述：" + response.key2;
                    retCode = -1;
                }
                return retCode;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, moduleName);
                lastResult = exception.Message;
                return -1;
            }
        }

        /// <summary>
        /// Asks TSTJURL (id tstj) for statistics on the period tjyf, with no signature and no
        /// Checkzcm gate. key2 becomes the next token and key4 the default lastResult.
        /// </summary>
        public int TsDktj(string tjyf)
        {
            try
            {
                Logger.Info("Enter Tsdktj", moduleName);
                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    lastResult = ERROR_URL;
                    return -1;
                }

                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                var requestUrl = urlMaker.TSTJURL;
                Dictionary<string, string> param = new Dictionary<string, string>()
                {
                    { "id", "tstj" },
                    { "cert", taxCode},
                    { "token", token},
                    { "tjyf",tjyf},
                    { "ymbb",GetBB()},
                    { "_", CountNumber.Number.ToString()}
                };
                Logger.Info("Invoke SendPostRequest", moduleName);
                var resultString = HttpService.Post(requestUrl, param);
                var result = ResponseHelper.FormatMessage(resultString);
                response = JsonConvert.DeserializeObject<ResponseModel>(result);
                token = response.key2;
                lastResult = response.key4;
                int retCode;
                if (int.TryParse(response.key1, out retCode))
                {
                    // A 200 reply is further sorted by key3. "22" returns -9000 (no matching
                    // records) and "21" returns -9001 (still counting, retry later), both without
                    // ErrorDispatcher. "20" maps to 1, and any other key3 leaves 200, which goes
                    // to ErrorDispatcher and is returned.
                    if (retCode == 200)
                    {
                        if (response.key3 == "22")
                        {
                            lastResult = "没有符合条件的记录！";
                            return -9000;
                        }
                        if (response.key3 == "21")
                        {
                            lastResult = "正在统计，请稍候重试！";
                            return -9001;
                        }
                        if (response.key3 == "20")
                            retCode = 1;
                    }
                    ErrorDispatcher(retCode);
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    // On a non-numeric key1, lastResult gets key2, the same value just stored as
                    // the token, instead of key4.
                    lastResult = response.key2;
                    retCode = -1;
                }
                return retCode;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, moduleName);
                lastResult = exception.Message;
                return -1;
            }
        }
    }
}
