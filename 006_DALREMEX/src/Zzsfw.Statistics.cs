/*
 * Automates the deduction-statistics and confirmation actions of the VAT invoice platform by
 * posting forms to URLs supplied by urlMaker. Most requests send taxCode as cert, the current
 * token, the GetBB() value and a CountNumber counter. Each reply is parsed into the shared
 * response or dataResponse field, and most methods take the next token from it and leave either
 * data or a message in lastResult. Dktjmx and DownloadDktj first run Dktjdq or Dktjwq for the
 * chosen period and only then list or download its rows; Sbzt, Rollback and Htssq add a
 * script-computed publickey and go through Qrgx; Sqtj and Cxtj sign the period from Hqssq with the
 * same script. These calls overwrite token, lastResult and response, so a caller makes them one at
 * a time and reads lastResult before the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using DALREMEX.Definition;
using DALREMEX.WebUtils;

namespace DALREMEX
{
    /// <summary>
    /// 完成增值税发票相关操作
    /// </summary>
    public partial class Zzsfw : IZzsfw
    {
        #region IZzsfw 成员

        /// <summary>
        /// Requests the statistics for a past month tjyf with qt "wq". Returns 1 when key1 is 200
        /// and key3 is "20", and -9000 with a no-record message when key3 is "21" or "22".
        /// Otherwise it returns the parsed key1 itself after ErrorDispatcher, so key1 200 with any
        /// other key3 returns 200. It returns -1 when key1 is not numeric and on any exception.
        /// </summary>
        public int Dktjwq(string tjyf)
        {
            try
            {
                Logger.Info("Enter Dktjwq", moduleName);
                // Both guards run before any request, so a missing URL builder or an empty taxCode
                // or token returns -1 with a fixed message in lastResult and sends nothing.
                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    lastResult = ERROR_URL;
                    return -1;
                }

                if (string.IsNullOrWhiteSpace(this.taxCode) || string.IsNullOrWhiteSpace(this.token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                string strSendURL = urlMaker.DKTJURL;

                // qt "wq" here matches the "wq" qt that Dktjmx and DownloadDktj send for the same
                // past-month case, against "dq" for the current period.
                IDictionary<string, string> strPara = new Dictionary<string, string>
                {
                    {"id", "wqdktj"},
                    {"cert", taxCode},
                    {"token", token},
                    {"tjyf", tjyf},
                    {"ymbb", GetBB()},
                    {"qt", "wq"},
                    {"_", CountNumber.Number.ToString()}
                };
                Logger.Info("Invoke SendPostRequest", moduleName);
                String strResult = HttpService.Post(strSendURL, strPara);
                String strResJSON = ResponseHelper.FormatMessage(strResult);

                response = JsonConvert.DeserializeObject<ResponseModel>(strResJSON);
                // The token is replaced before the result is examined, so even a failed reply
                // moves the session to the new token. key4 becomes the default message, which the
                // branches below may overwrite.
                this.token = response.key2;
                this.lastResult = response.key4;

                int retCode;

                // Trace: key1 "200" with key3 "20" gives retCode 1 and calls ErrorDispatcher(1).
                // key1 "200" with key3 "21" returns -9000 at once, without calling
                // ErrorDispatcher.
                if (int.TryParse(response.key1, out retCode))
                {
                    if (retCode == 200)
                    {
                        if (response.key3 == "20")
                        {
                            retCode = 1;
                        }
                        else if (response.key3 == "21" || response.key3 == "22")
                        {
                            retCode = -9000;
                            lastResult = "没有符合条件的记录！";
                            return retCode;
                        }
                    }
                    ErrorDispatcher(retCode);
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    // On a non-numeric key1 the message is taken from key2, the same field just
                    // stored as the token.
                    lastResult = response.key2;
                    retCode = -1;
                }
                return retCode;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Lists the deduction statistics rows of a period. zt "0" runs Dktjdq and uses the month
        /// from GetKey(10); zt "1" needs a non-empty tjyf and runs Dktjwq first. The rows end up in
        /// lastResult, with columns joined by ',' and rows by ';'. Returns 1 on success and -1 on
        /// failure, and -9000 when the preceding statistics call found no records. -9998 and -9999
        /// map two server codes, and 12321 means a later page failed after rows were already
        /// collected.
        /// </summary>
        public int Dktjmx(string zt, string tjyf = "")
        {
            string qt = string.Empty;
            string _tjyf = string.Empty;
            // fycount stays 0 until it is computed from the first page. The catch block and the
            // tail use it to tell a failure before any paging from one that happens during later
            // pages.
            int fycount = 0;
            StringBuilder plstrResult = new StringBuilder();
            // retCode starts at 1 because the paged path never re-derives it from a reply.
            int retCode = 1;

            try
            {
                // url要检查，token也要检查
                Logger.Info("Enter Dktjmx", moduleName);
                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    lastResult = ERROR_URL;
                    return -1;
                }

                if (string.IsNullOrWhiteSpace(this.taxCode) || string.IsNullOrWhiteSpace(this.token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                // When isCheck is 0, Checkzcm must return 0 or the method stops with -1; any other
                // isCheck value skips the check.
                if (this.isCheck == 0)
                {
                    if (Checkzcm() != 0) return -1;
                }

                // 根据是否传入统计月份进行不同的处理 
                if (zt == "0")
                {
                    // 查询当前所属期申报期的认证结果
                    qt = "dq";
                    int result = Dktjdq();
                    // -9000 from the statistics call is passed through unchanged so callers can
                    // tell "no records" apart from a failure, which becomes -1.
                    if (result == -9000)
                    {
                        return -9000;
                    }
                    if (result != 1)
                    {
                        return -1;
                    }

                    // The month is taken from GetKey(10) only after Dktjdq returned 1.
                    _tjyf = GetKey(10);
                }
                else if (zt == "1" && tjyf != "")
                {
                    qt = "wq";
                    _tjyf = tjyf;
                    // 由于接口不返回司法冻结信息，因此需要进行二次查询
                    int result = Dktjwq(tjyf);
                    // This check runs before result is examined. It therefore returns -9998 with
                    // GetKey(2) as the message even when Dktjwq itself returned -1 or -9000.
                    if (GetKey(1) == "n4501111")
                    {
                        lastResult = GetKey(2);
                        return -9998;
                    }
                    if (result == -9000)
                    {
                        return -9000;
                    }
                    if (result != 1)
                    {
                        return -1;
                    }
                }
                else
                {
                    // Any other zt, or zt "1" with the default empty tjyf, is rejected before any
                    // request is sent.
                    Logger.Warning("查询已认证数据输入参数有误", moduleName);
                    lastResult = "查询已认证数据输入参数有误";
                    return -1;
                }
                
                string strSendURL = urlMaker.DKTJURL;
                // aoData is the URL-encoded list of table parameters for the first page. The only
                // value inserted is mcfp as the page length, and the start offset is fixed at 0,
                // so this request covers rows 0 to mcfp-1.
                string strParaAo = @"%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A14%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" 
                    + Convert.ToString(mcfp)
                    + @"%7D%2C%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22mDataProp_11%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22mDataProp_12%22%2C%22value%22%3A12%7D%2C%7B%22name%22%3A%22mDataProp_13%22%2C%22value%22%3A13%7D%5D";
                

                IDictionary<string, string> strPara = new Dictionary<string, string>
                {
                    {"id", "dkmx"},
                    {"cert", taxCode},
                    {"token", token},
                    {"tjyf", _tjyf},
                    {"fpdm", ""},
                    {"fphm", ""},
                    {"xfsbh", ""},
                    {"qrrzrq_q", ""},
                    {"qrrzrq_z", ""},
                    {"fply", "0"},
                    {"aoData", strParaAo},
                    {"ymbb", GetBB()},
                    {"qt", qt},
                    {"_", CountNumber.Number.ToString()}
                };
                // The first page is sent with the token as it stood after Dktjdq or Dktjwq; the
                // paging loop below switches to the token from each reply.
                String strResult = HttpService.Post(strSendURL, strPara);
                String strResJSON = ResponseHelper.FormatMessage(strResult);
                dataResponse = JsonConvert.DeserializeObject<ResponseDataModel>(strResJSON);
                // n4501122 becomes -9999 only in the current-period case; for zt "1" the same code
                // falls through to the generic -1 below.
                if (zt == "0" && dataResponse.key1 == "n4501122")
                {
                    lastResult = dataResponse.key2;
                    return -9999;
                }

                // On the first page, any key1 other than "200" returns -1 with the server's key2
                // text in lastResult, and no rows are collected.
                if (dataResponse.key1 != "200")
                {
                    lastResult = dataResponse.key2;
                    return -1;
                }

                // Each row contributes every column except its last, followed by ';'. Example: for
                // row ["a","b","c"] the loop appends "a,b,", the trailing comma is dropped and ';'
                // is added, giving "a,b;".
                foreach (List<string> chancount in dataResponse.key3.aaData)
                {
                    for (int j = 0; j < chancount.Count - 1; j++)
                    {
                        plstrResult.AppendFormat("{0},", chancount[j]);
                    }
                    plstrResult.Remove(plstrResult.Length - 1, 1);
                    plstrResult.Append(";");
                }
                Logger.Info("totlaFP:" + dataResponse.key3.iTotalRecords, moduleName);
                // Integer division gives the number of extra pages. Example with mcfp 100: 250
                // records give fycount 2, and the loop fetches offsets 100 and 200 after the first
                // page covered 0 to 99. With 100 records fycount is 1, but the guard skips paging
                // because 100 is not greater than mcfp.
                fycount = dataResponse.key3.iTotalRecords / mcfp;
                Logger.Info("fycount:" + fycount, moduleName);
                if (dataResponse.key3.iTotalRecords > mcfp)
                {
                    for (int fypage = 1; fypage <= fycount; fypage++)
                    {
                        // Each page is sent with the token returned by the previous reply, so the
                        // page requests run strictly one after another.
                        token = dataResponse.key2;
                        // Only three values change from page to page. The echo counter is
                        // 2*fypage+1 (3 for page 1, 5 for page 2), the start offset is mcfp*fypage
                        // and the length stays mcfp. The column part appended next is identical to
                        // the one in the first request.
                        strParaAo = ("%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A" + Convert.ToString(2 * fypage + 1) + "%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A14%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22") +
                                    "iDisplayStart%22%2C%22value%22%3A" + Convert.ToString(mcfp * fypage) + "%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(mcfp) + @"%7D%2C";
                        strParaAo = strParaAo + @"%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22mDataProp_11%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22mDataProp_12%22%2C%22value%22%3A12%7D%2C%7B%22name%22%3A%22mDataProp_13%22%2C%22value%22%3A13%7D%5D";
                        Logger.Info("aodata:" + strParaAo, moduleName);

                        strPara = new Dictionary<string, string>
                        {
                            {"id", "dkmx"},
                            {"cert", taxCode},
                            {"token", token},
                            {"tjyf", _tjyf},
                            {"fpdm", ""},
                            {"fphm", ""},
                            {"xfsbh", ""},
                            {"qrrzrq_q", ""},
                            {"qrrzrq_z", ""},
                            {"fply", "0"},
                            {"aoData", strParaAo},
                            {"ymbb", GetBB()},
                            {"qt", qt},
                            {"_", CountNumber.Number.ToString()}
                        };
                        Logger.Info("Invoke SendPostRequest", moduleName);
                        strResult = HttpService.Post(strSendURL, strPara);
                        strResJSON = ResponseHelper.FormatMessage(strResult);
                        dataResponse = JsonConvert.DeserializeObject<ResponseDataModel>(strResJSON);

                        // Later pages use the same row joining as the first and append to the same
                        // builder, so all pages form one ';'-separated list.
                        foreach (List<string> chancount in dataResponse.key3.aaData)
                        {
                            for (int j = 0; j < chancount.Count - 1; j++)
                            {
                                plstrResult.AppendFormat("{0},", chancount[j]);
                            }
                            plstrResult.Remove(plstrResult.Length - 1, 1);
                            plstrResult.Append(";");
                        }
                        Logger.Info("page:" + fypage + " over", moduleName);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure before fycount is set returns -1. After that, the rows already
                // gathered are kept and 12321 is returned, and lastResult is overwritten below by
                // those rows instead of the exception message.
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                if (fycount == 0)
                {
                    return -1;
                }

                retCode = 12321;
            }

            // Drops the final ';' so lastResult holds rows separated, not terminated, by ';'. An
            // empty result stays empty.
            if (plstrResult.Length > 0)
            {
                plstrResult.Remove(plstrResult.Length - 1, 1);
            }
            lastResult = plstrResult.ToString();

            Logger.Info(string.Format("retCode: {0}", dataResponse.key1), moduleName);
            // The token is rolled forward from the last reply in both the single-page and the
            // paged case.
            this.token = dataResponse.key2;
            // Only a single-page result re-derives retCode from key1, where "200" becomes 1. With
            // pages, retCode keeps 1 or 12321 and ErrorDispatcher is not called.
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
                {
                    retCode = 1;
                }
                ErrorDispatcher(retCode);
            }
            return retCode;
        }

        /// <summary>
        /// Asks the server for a download of the period's statistics rows in three posts. A HELLO
        /// exchange comes first, then a dkfpmxxzsl request whose key3 tells whether records exist,
        /// and, when key3 is "1", a post to DOWNLOADTJSJ_ALTER. Returns 1 with lastResult emptied,
        /// or 0 when key3 is "0". Other results are -9001, plus the -9000, -9998, -9999 and -1
        /// cases it shares with Dktjmx. urlMaker, taxCode and token are not checked first; if a
        /// null urlMaker is reached, the exception ends in the catch with -1.
        /// </summary>
        public int DownloadDktj(string zt, string tjyf)
        {
            try
            {
                Logger.Info("Enter DownloadDktj", moduleName);
                if (isCheck == 0)
                {
                    if (Checkzcm() != 0) return -1;
                }

                // qt and _tjyf are chosen exactly as in Dktjmx: "dq" with the month from
                // GetKey(10), or "wq" with the caller's tjyf.
                string qt, _tjyf;

                if (zt == "0")
                {
                    qt = "dq";
                    int result = Dktjdq();
                    if (result == -9000)
                    {
                        return -9000;
                    }
                    // A successful Dktjdq with GetKey(3) equal to "21" is reported separately as
                    // -9001 rather than as success.
                    if (result == 1 && GetKey(3) == "21")
                    {
                        return -9001;
                    }
                    if (result != 1)
                    {
                        return -1;
                    }
                    _tjyf = GetKey(10);
                }
                else if (zt == "1" && tjyf != "")
                {
                    qt = "wq";
                    _tjyf = tjyf;
                    int result = Dktjwq(tjyf);
                    if (GetKey(1) == "n4501111")
                    {
                        lastResult = GetKey(2);
                        return -9998;
                    }
                    if (result == -9000)
                    {
                        return -9000;
                    }
                    if (result != 1)
                    {
                        return -1;
                    }
                }
                else
                {
                    Logger.Warning("查询已认证数据输入参数有误", moduleName);
                    lastResult = "查询已认证数据输入参数有误";
                    return -1;
                }


                string dksbHandleURL = urlMaker.DOWNLOADTJSJ;

                // The token is never updated from these replies, so all three posts carry the same
                // token.
                IDictionary<string, string> strPara = new Dictionary<string, string>
                {
                    {"cert", taxCode},
                    {"type", "HELLO"},
                    {"token", token},
                    {"ymbb", GetBB()}
                };
                String strResult = HttpService.Post(dksbHandleURL, strPara);
                String strResJSON = ResponseHelper.FormatMessage(strResult);

                response = JsonConvert.DeserializeObject<ResponseModel>(strResJSON);

                // A failed HELLO returns -1 without setting lastResult, which keeps whatever the
                // earlier statistics call left there.
                if (response.key1 != "200")
                {
                    return -1;
                }

                strPara = new Dictionary<string, string>
                {
                    {"id", "dkfpmxxzsl"},
                    {"cert", taxCode},
                    {"token", token},
                    {"tjyf", _tjyf},
                    {"fpdm", ""},
                    {"fphm", ""},
                    {"xfsbh", ""},
                    {"fply", "0"},
                    {"qrrzrq_q", ""},
                    {"qrrzrq_z", ""},
                    {"ymbb", GetBB()},
                    {"qt", qt}
                };

                strResult = HttpService.Post(dksbHandleURL, strPara);
                strResJSON = ResponseHelper.FormatMessage(strResult);

                response = JsonConvert.DeserializeObject<ResponseModel>(strResJSON);
                // As in Dktjmx, n4501122 is mapped to -9999 only for zt "0".
                if (zt == "0" && response.key1 == "n4501122")
                {
                    lastResult = response.key2;
                    return -9999;
                }
                if (response.key1 != "200")
                {
                    lastResult = response.key2;
                    return -1;
                }

                // key3 "0" means there are no rows, and 0 is returned, distinct from the -1
                // failures. Any key3 other than "0" or "1" drops out of the try and reaches the
                // final -1.
                if (response.key3 == "0")
                {
                    lastResult = "没有符合条件的记录!";
                    return 0;
                }

                if (response.key1 == "200" && response.key3 == "1")
                {
                    // This request puts qt and ymbb in the query string instead of the form body,
                    // and sends randomKey and num fixed at "1".
                    string strSendURL = urlMaker.DOWNLOADTJSJ_ALTER + "qt=" + qt + "&ymbb=" + GetBB();

                    strPara = new Dictionary<string, string>
                    {
                        {"randomKey", "1"},
                        {"token", token},
                        {"tjyf", _tjyf},
                        {"fpdm", ""},
                        {"fphm", ""},
                        {"fply", "0"},
                        {"qrrzrq_q", ""},
                        {"qrrzrq_z", ""},
                        {"xfsbh", ""},
                        {"cert", taxCode},
                        {"num", "1"}
                    };

                    strResult = HttpService.Post(strSendURL, strPara);
                    strResJSON = ResponseHelper.FormatMessage(strResult);

                    // Whatever this reply holds, reaching this point returns 1 with lastResult
                    // emptied.
                    response = JsonConvert.DeserializeObject<ResponseModel>(strResJSON);
                    lastResult = "";
                    return 1;
                }

            }
            catch (Exception ex)
            {
                // This catch does not log; it only copies the exception message into lastResult.
                lastResult = ex.Message;
                return -1;
            }

            return -1;
        }

        /// <summary>
        /// Here taxCode and token travel under the names key1 and key2 rather than cert and token.
        /// The URL, the session checks and the reply handling all come from Qrgx.
        /// </summary>
        public int QueryQrxx()
        {
            IDictionary<string, string> strPara = new Dictionary<string, string>
            {
                {"id", "queryqrxx"},
                {"key1", taxCode},
                {"key2", token},
                {"ymbb", GetBB()},
                {"_", CountNumber.Number.ToString()}
            };
            return Qrgx(strPara);
        }

        /// <summary>
        /// Posts a prepared parameter set to QRGXURL through HttpHelper.SendRequest, which yields
        /// the typed reply directly instead of the Post, FormatMessage and deserialize chain used
        /// elsewhere. The next token is taken from key3 and the message from key2, the reverse of
        /// Dktjwq and Sqtj. A numeric key1 is returned as it is, without the 200-to-1 mapping, so
        /// callers of QueryQrxx, Sbzt, Rollback and Htssq see the raw server code.
        /// </summary>
        private int Qrgx(IDictionary<string, string> param)
        {
            try
            {
                Logger.Info("Enter Qrgx", moduleName);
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

                string strSendURL = urlMaker.QRGXURL;

                Logger.Info("Invoke SendPostRequest", moduleName);
                response = HttpHelper.SendRequest(strSendURL,
                                                  null,
                                                  param,
                                                  "POST",
                                                  "application/x-www-form-urlencoded;charset=UTF-8",
                                                  30000,
                                                  "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/61.0.3163.79 Safari/537.36",
                                                  "",
                                                  "text/javascript, application/javascript, application/ecmascript, application/x-ecmascript, */*; q=0.01",
                                                  null);
                this.token = response.key3;
                this.lastResult = response.key2;

                // When TryParse fails it sets retCode to 0, so ErrorDispatcher receives 0 before
                // -1 is returned.
                if (int.TryParse(response.key1, out int retCode))
                {
                    Logger.Info("retCode: " + retCode, moduleName);
                    return retCode;
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    ErrorDispatcher(retCode);
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Sbzt, Rollback and Htssq differ only in the request id. A failure in QueryMM, in
        /// reading the script file or in running the script (or no urlMaker) returns -1 with the
        /// message in lastResult.
        /// </summary>
        public int Sbzt()
        {
            try
            {
                string strSendURL = urlMaker.QUERYMMURL;
                string qt = "06";
                Logger.Info("Invoke QueryMM", moduleName);

                // Item2 of the QueryMM result is sent as ts and is also passed to the script.
                // Item3 decides whether a publickey is computed at all; when it is empty,
                // publickey is sent as an empty string.
                Tuple<int, string, string> tuple = QueryMM(strSendURL, qt);
                string publickey = "";
                // The script file is read from the application's base directory on every call,
                // even when Item3 is empty, so a missing file fails the call with -1 either way.
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                string jstrFunction = File.ReadAllText(path);
                Logger.Info("path:" + path, moduleName);
                if (tuple.Item3 != "")
                {
                    // The script function ck receives taxCode, Item2, an empty string, Item3 and
                    // token, in that order, each placed between single quotes in the expression
                    // text.
                    publickey = ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}')", "ck", taxCode, tuple.Item2, "", tuple.Item3, token), jstrFunction);
                    Logger.Info("publickey:" + publickey, moduleName);
                }
                IDictionary<string, string> strPara = new Dictionary<string, string>
                {
                    {"id", "querysbzt"},
                    {"cert", taxCode},
                    {"token", token},
                    {"ymbb", GetBB()},
                    {"ts", tuple.Item2},
                    {"publickey", publickey},
                    {"_", CountNumber.Number.ToString()}
                };
                return Qrgx(strPara);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                return -1;
            }
        }

        public int Rollback()
        {
            try
            {
                string strSendURL = urlMaker.QUERYMMURL;
                string qt = "06";
                Logger.Info("Invoke QueryMM", moduleName);

                // QueryMM is called with the same URL and qt "06" as in Sbzt and Htssq.
                Tuple<int, string, string> tuple = QueryMM(strSendURL, qt);
                string publickey = "";
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                string jstrFunction = File.ReadAllText(path);
                Logger.Info("path:" + path, moduleName);
                if (tuple.Item3 != "")
                {
                    // publickey uses the token as it stands before the request; Qrgx replaces the
                    // token from its reply afterwards.
                    publickey = ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}')", "ck", taxCode, tuple.Item2, "", tuple.Item3, token), jstrFunction);
                    Logger.Info("publickey:" + publickey, moduleName);
                }
                IDictionary<string, string> strPara = new Dictionary<string, string>
                {
                    {"id", "rollback"},
                    {"cert", taxCode},
                    {"token", token},
                    {"ymbb", GetBB()},
                    {"ts", tuple.Item2},
                    {"publickey", publickey},
                    {"_", CountNumber.Number.ToString()}
                };
                return Qrgx(strPara);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                return -1;
            }
        }

        public int Htssq()
        {
            try
            {
                // Of the three methods, only Htssq requires Checkzcm to pass (when isCheck is 0)
                // before QueryMM is called.
                if (isCheck == 0)
                {
                    if (Checkzcm() != 0) return -1;
                }

                string strSendURL = urlMaker.QUERYMMURL;
                string qt = "06";
                Logger.Info("Invoke QueryMM", moduleName);

                Tuple<int, string, string> tuple = QueryMM(strSendURL, qt);
                string publickey = "";
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                string jstrFunction = File.ReadAllText(path);
                Logger.Info("path:" + path, moduleName);
                if (tuple.Item3 != "")
                {
                    publickey = ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}')", "ck", taxCode, tuple.Item2, "", tuple.Item3, token), jstrFunction);
                    Logger.Info("publickey:" + publickey, moduleName);
                }
                IDictionary<string, string> strPara = new Dictionary<string, string>
                {
                    {"id", "htssq"},
                    {"cert", taxCode},
                    {"token", token},
                    {"ymbb", GetBB()},
                    {"ts", tuple.Item2},
                    {"publickey", publickey},
                    {"_", CountNumber.Number.ToString()}
                };
                return Qrgx(strPara);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Runs QrgycxOld and, on success, reduces its ';'-separated lastResult to one value. It
        /// keeps rows whose first six characters equal the first ';' part of GetKey(5). A kept row
        /// that splits on '=' into exactly five cells, with "0" as the fifth, supplies its first
        /// cell. Later matches overwrite earlier ones, and no match leaves lastResult empty while
        /// still returning 1. Example: GLYF "123456" with row "123456=a=b=c=0" gives lastResult
        /// "123456".
        /// </summary>
        public int Hqhtyf()
        {
            int tmp = QrgycxOld();
            string strYearMonth = "";
            // Any result other than 1 from QrgycxOld is returned unchanged, and lastResult is left
            // as that call set it.
            if (tmp != 1) return tmp;

            string valNew = lastResult;
            string[] jarryResult = valNew.Split(';');
            string GLYF = GetKey(5).Split(';')[0];
            foreach (string jstrRow in jarryResult)
            {
                // Substring(0, 6) throws for a row shorter than six characters, including the
                // single empty row that an empty lastResult splits into. Nothing in this method
                // catches that exception.
                if (GLYF == jstrRow.Substring(0, 6))
                {
                    string[] jstrcell = jstrRow.Split('=');

                    if (jstrcell.Length == 5 && jstrcell[4] == "0")
                    {
                        strYearMonth = jstrcell[0];
                    }
                }
            }
            lastResult = strYearMonth;
            return tmp;
        }

        /// <summary>
        /// Submits the statistics for the period taken from Hqssq, with id sqscdktjbb; Cxtj below
        /// sends the same request with id qxsb. Returns 1 for key1 200, the dispatched numeric key1
        /// otherwise, and -1 for a non-numeric key1 or an exception.
        /// </summary>
        public int Sqtj()
        {
            try
            {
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

                // A result other than 1 from Hqssq is passed back unchanged, so callers can
                // receive codes other than 1 and -1 here.
                int result = Hqssq();
                if (result != 1) return result;

                // Only the text before the first ';' of GetKey(3) is used as the period; with no
                // ';' the whole value is taken.
                string strDKTJYF = GetKey(3).Split(';')[0];

                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                string jstrFunction = File.ReadAllText(path);
                // sign is the result of jm_md5 from the bundled zzsfpV1.0.js applied to the
                // period, so the same period text feeds both tjyf and sign.
                string strsign = ExecuteScript(string.Format("{0}('{1}')", "jm_md5", strDKTJYF), jstrFunction);


                string strSendURL = urlMaker.DKRZSBURL;
                IDictionary<string, string> strPara = new Dictionary<string, string>
                {
                    {"id", "sqscdktjbb"},
                    {"cert", taxCode},
                    {"token", token},
                    {"tjyf", strDKTJYF},
                    {"ymbb", GetBB()},
                    {"sign", strsign},
                    {"_", CountNumber.Number.ToString()}
                };
                Logger.Info("Invoke SendPostRequest", moduleName);
                String strResult = HttpService.Post(strSendURL, strPara);
                String strResJSON = ResponseHelper.FormatMessage(strResult);

                response = JsonConvert.DeserializeObject<ResponseModel>(strResJSON);
                this.token = response.key2;
                this.lastResult = response.key3;

                if (int.TryParse(response.key1, out int retCode))
                {
                    Logger.Info("retCode: " + retCode, moduleName);
                    if (retCode == 200)
                    {
                        retCode = 1;
                    }
                    ErrorDispatcher(retCode);
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    // For a non-numeric key1, lastResult combines key1 and key2 as code and
                    // description, replacing the key3 value set above.
                    lastResult = "返回代码：" + response.key1 + ",描述：" + response.key2;
                    retCode = -1;
                }
                return retCode;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Differs from Sqtj in the request id qxsb and in how it uses lastResult. Here lastResult
        /// is only set when key1 is not numeric, by a guard, or on an exception.
        /// </summary>
        public int Cxtj()
        {
            try
            {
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

                int result = Hqssq();
                if (result != 1) return result;

                string strDKTJYF = GetKey(3).Split(';')[0];

                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                string jstrFunction = File.ReadAllText(path);
                string sign = ExecuteScript(string.Format("{0}('{1}')", "jm_md5", strDKTJYF), jstrFunction);

                string strSendURL = urlMaker.DKRZSBURL;
                IDictionary<string, string> strPara = new Dictionary<string, string>
                {
                    {"id", "qxsb"},
                    {"cert", taxCode},
                    {"token", token},
                    {"tjyf", strDKTJYF},
                    {"ymbb", GetBB()},
                    {"sign", sign},
                    {"_", CountNumber.Number.ToString()}
                };
                Logger.Info("Invoke SendPostRequest", moduleName);
                String strResult = HttpService.Post(strSendURL, strPara);
                String strResJSON = ResponseHelper.FormatMessage(strResult);

                response = JsonConvert.DeserializeObject<ResponseModel>(strResJSON);
                // The token rolls forward from key2 as in Sqtj, but key3 is not copied into
                // lastResult.
                this.token = response.key2;

                if (int.TryParse(response.key1, out int retCode))
                {
                    Logger.Info("retCode: " + retCode, moduleName);
                    if (retCode == 200)
                    {
                        retCode = 1;
                    }
                    ErrorDispatcher(retCode);
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    lastResult = "返回代码：" + response.key1 + ",描述" + response.key2;
                    retCode = -1;
                }
                return retCode;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Passes userPin to one of two back ends chosen by cryptType: 0 uses apiCrypt.verifyPinApi
        /// with alg, and any other value uses FPDKCrypt.OpenDevice. Both return 1 on success.
        /// Failure gives -1 in the first case and FPDKCrypt.ErrorCode in the second. There is no
        /// try block, so exceptions from either back end reach the caller, and token, lastResult
        /// and response are left untouched.
        /// </summary>
        public int dkopenThisDevice(string userPin)
        {
            if (cryptType == 0)
            {
                Tuple<int, string> verifyPin = apiCrypt.verifyPinApi(userPin, alg);
                if (verifyPin.Item1 != 0)
                {
                    return -1;
                }
                return 1;
            }
            else
            {
                int result = FPDKCrypt.OpenDevice(userPin);
                if (result != 0)
                {
                    return FPDKCrypt.ErrorCode;
                }
                return 1;
            }
        }
        #endregion
    }
}
