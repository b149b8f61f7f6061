/*
 * Part of Zzsfw that posts forms to endpoints taken from urlMaker, runs each reply through
 * ResponseHelper.FormatMessage, deserializes it into ResponseModel or ResponseDataModel and
 * reports through an int return code plus text in lastResult. Tstjmx and BdkGxcx fetch a paged
 * table and flatten its rows into "col,col;col,col" text. DownloadTs chains three posts. BdkGxtj
 * and Dpcx first call QueryMM and run functions from the script file zzsfpV1.0.js, with arguments
 * passed through EscapeJsArgument. The methods share instance state: taxCode, token, mcfp,
 * isCheck, response and dataResponse. Every method except DownloadTs writes a value from the reply
 * back into token, so later calls use the refreshed one.
 */
using Newtonsoft.Json;
using DALREMEX.Definition;
using DALREMEX.WebUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web;

namespace DALREMEX
{
    public partial class Zzsfw : IZzsfw
    {
        /// <summary>
        /// Fetches the rows for month tjyf with id "tsmx" and joins them into lastResult. Returns 1
        /// after a clean multi-page fetch, TsDktj's -9000 or -9001 unchanged, -1 on a failed guard
        /// or first reply, and 12321 when an exception strikes after paging began. For a single
        /// page it returns the parsed reply code (200 mapped to 1) after passing it to
        /// ErrorDispatcher.
        /// </summary>
        public int Tstjmx(string tjyf)
        {
            #region initial
            // Holds the number of extra pages. It also decides, in both the catch block and the
            // tail, whether the single-page or multi-page return path is taken. It is declared
            // before the try so the catch can read it.
            int fycount = 0;
            // Collects rows from every page. It lives outside the try, so rows gathered before an
            // exception still end up in lastResult.
            StringBuilder sb = new StringBuilder();
            // Starts at 1, and the multi-page path returns it untouched when no exception occurs.
            int result = 1;
            #endregion

            try
            {
                Logger.Info("Enter Tstjmx", moduleName);
                // Guard returns inside the try leave right away and skip the tail below, so token
                // and dataResponse stay as they were.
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

                #region parameter check
                // TsDktj runs with the same month before any query is sent. Only its code 1 lets
                // the query go ahead; -9000 and -9001 pass out as they are, and every other code
                // becomes -1.
                int tsDktjCode = this.TsDktj(tjyf);
                if (tsDktjCode == -9000)
                {
                    result = -9000;
                    return result;
                }
                if (tsDktjCode == -9001)
                {
                    result = -9001;
                    return result;
                }
                if (tsDktjCode != 1)
                {
                    result = -1;
                    return result;
                }
                #endregion

                #region query
                string tstjurl = this.urlMaker.TSTJURL;
                // First page request: this.mcfp is spliced in as the page length, so the first
                // reply holds at most mcfp rows.
                string aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A13%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(this.mcfp) + "%7D%2C%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22mDataProp_11%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22mDataProp_12%22%2C%22value%22%3A12%7D%5D";
                // Form fields for the post. The invoice filters and the date range go out empty,
                // so only tjyf narrows the result. The "_" field takes CountNumber.Number at the
                // moment the dictionary is built.
                Dictionary<string, string> keys = new Dictionary<string, string>
                {
                    { "id", "tsmx" },
                    { "cert", this.taxCode },
                    { "token", this.token },
                    { "tjyf", tjyf },
                    { "fpdm", "" },
                    { "fphm", "" },
                    { "xfsbh", "" },
                    { "qrrzrq_q", "" },
                    { "qrrzrq_z", "" },
                    { "aoData", aoData },
                    { "ymbb", this.GetBB() },
                    {
                        "_",
                        CountNumber.Number.ToString()
                    }
                };

                Logger.Info("Invoke SendGetRequest", moduleName);
                string responseStr = HttpService.Post(tstjurl, keys);

                // The raw reply goes through FormatMessage before JSON parsing, and the parsed
                // object goes into the dataResponse field, which the code after the catch reads.
                string json = ResponseHelper.FormatMessage(responseStr);
                this.dataResponse = JsonConvert.DeserializeObject<ResponseDataModel>(json);
                // A first reply other than "200" puts key2 into lastResult and returns -1
                // directly. The tail is skipped, so token is not refreshed.
                if (this.dataResponse.key1 != "200")
                {
                    this.lastResult = this.dataResponse.key2;
                    return -1;
                }
                // Each row adds its columns except the last one, separated by commas, and ends
                // with ';'. The Remove drops the comma the loop leaves behind. Example: row
                // ["a","b","c"] adds "a,b;".
                foreach (List<string> current in this.dataResponse.key3.aaData)
                {
                    for (int i = 0; i < current.Count - 1; i++)
                    {
                        sb.AppendFormat("{0},", current[i]);
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(";");
                }
                Logger.Info("totlaFP:" + this.dataResponse.key3.iTotalRecords, moduleName);
                // Integer division gives the number of further requests. Example: iTotalRecords
                // 120 with mcfp 50 gives fycount 2. The loop then requests pages starting at 50
                // and at 100, which together with the first page covers all 120 rows.
                fycount = this.dataResponse.key3.iTotalRecords / this.mcfp;
                Logger.Info("fycount:" + fycount, moduleName);
                // The loop only runs when the total exceeds one page. With total 50 and mcfp 50,
                // fycount is 1 but no extra request is made, and the method still takes the
                // multi-page path at the end and returns 1.
                if (this.dataResponse.key3.iTotalRecords > this.mcfp)
                {
                    for (int i = 1; i <= fycount; i++)
                    {
                        // Before each page, the token from the previous reply's key2 is copied
                        // into token, so every request carries the token the last reply handed
                        // back.
                        this.token = this.dataResponse.key2;
                        // The rebuilt aoData puts 2*i+1 after sEcho (3 for i=1, 5 for i=2) and
                        // mcfp*i as the start offset (100 for i=2 with mcfp 50). The page length
                        // stays mcfp.
                        aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A" + Convert.ToString((2 * i + 1)) + "%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A13%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22";
                        aoData = aoData + "iDisplayStart%22%2C%22value%22%3A" + Convert.ToString(this.mcfp * i) + "%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(this.mcfp) + "%7D%2C";
                        aoData += "%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22mDataProp_11%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22mDataProp_12%22%2C%22value%22%3A12%7D%5D";
                        Logger.Info("aodata:" + aoData, moduleName);
                        keys = new Dictionary<string, string>
                        {
                            { "id", "tsmx" },
                            { "cert", this.taxCode },
                            { "token", this.token },
                            { "tjyf", tjyf },
                            { "fpdm", "" },
                            { "fphm", "" },
                            { "xfsbh", "" },
                            { "qrrzrq_q", "" },
                            { "qrrzrq_z", "" },
                            { "aoData", aoData },
                            { "ymbb", this.GetBB() },
                            {
                                "_",
                                CountNumber.Number.ToString()
                            }
                        };
                        Logger.Info("Invoke SendPostRequest", moduleName);
                        // Later pages do not check key1. Whatever comes back is parsed and its
                        // rows appended. A failure here lands in the catch with fycount already
                        // above 0.
                        responseStr = HttpService.Post(tstjurl, keys);
                        json = ResponseHelper.FormatMessage(responseStr);
                        this.dataResponse = JsonConvert.DeserializeObject<ResponseDataModel>(json);
                        // Same flattening as the first page: all columns but the last, with commas
                        // between them and a ';' after each row.
                        foreach (List<string> current in this.dataResponse.key3.aaData)
                        {
                            for (int j = 0; j < current.Count - 1; j++)
                            {
                                sb.AppendFormat("{0},", current[j]);
                            }
                            sb.Remove(sb.Length - 1, 1);
                            sb.Append(";");
                        }
                        Logger.Info("page:" + i + " over", moduleName);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // An exception before fycount is set (fycount 0) returns -1 with the message in
                // lastResult. After that point, result becomes 12321 and control falls through, so
                // the rows gathered so far still reach lastResult and replace ex.Message there.
                Logger.Error(ex, moduleName);
                this.lastResult = ex.Message;
                if (fycount == 0)
                {
                    result = -1;
                    return result;
                }
                result = 12321;
            }

            // Drops the final ';'. Example: "a,b;c,d;" becomes "a,b;c,d". Empty output stays
            // empty.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            this.lastResult = sb.ToString();
            // dataResponse here is the last reply that parsed successfully. Its key2 becomes the
            // stored token even on the multi-page path.
            Logger.Info(string.Format("retCode: {0}", this.dataResponse.key1), moduleName);
            this.token = this.dataResponse.key2;
            // Single-page path: the reply code is parsed as the result. 200 maps to 1; any other
            // numeric code is passed to ErrorDispatcher and returned as is. A non-numeric key1
            // replaces the row text in lastResult with key2 and returns -1.
            if (fycount == 0)
            {
                if (!int.TryParse(dataResponse.key1, out result))
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse.key1), moduleName);
                    lastResult = this.dataResponse.key2;
                    result = -1;
                    return result;
                }
                Logger.Info("retCode: " + result, moduleName);
                if (result == 200)
                {
                    result = 1;
                }
                this.ErrorDispatcher(result);
            }
            return result;
        }
        /// <summary>
        /// Runs three chained posts for month tjyf. Returns 1 when the third post is made, 0 when
        /// the second reply reports "0", -9998 when GetKey(1) matches the fixed code, TsDktj's
        /// -9000 or -9001, and -1 otherwise. Unlike the other methods, it never writes a reply
        /// value back into token.
        /// </summary>
        public int DownloadTs(string tjyf)
        {
            int result;
            try
            {
                // TsDktj is called before GetKey(1) is read. The GetKey(1) comparison is checked
                // first, so it overrides whatever code TsDktj returned.
                int tsDktjCode = this.TsDktj(tjyf);
                // When GetKey(1) equals the fixed code, GetKey(2) becomes lastResult and -9998 is
                // returned without any post.
                if (this.GetKey(1) == "n4502111")
                {
                    this.lastResult = this.GetKey(2);
                    result = -9998;
                }
                else
                {
                    if (tsDktjCode == -9000)
                    {
                        result = -9000;
                    }
                    else
                    {
                        if (tsDktjCode == -9001)
                        {
                            result = -9001;
                        }
                        else
                        {
                            if (tsDktjCode != 1)
                            {
                                result = -1;
                            }
                            else
                            {
                                // First post to DOWNLOADTS with type "HELLO". A reply other than
                                // "200" returns -1 and leaves lastResult as it was.
                                string downloadTS = this.urlMaker.DOWNLOADTS;
                                Dictionary<string, string> keys = new Dictionary<string, string>
                                {
                                    {
                                        "cert",
                                        this.taxCode
                                    },
                                    {
                                        "type",
                                        "HELLO"
                                    },
                                    {
                                        "token",
                                        this.token
                                    },
                                    {
                                        "ymbb",
                                        this.GetBB()
                                    }
                                };
                                string responseStr = HttpService.Post(downloadTS, keys);
                                string json = ResponseHelper.FormatMessage(responseStr);
                                this.response = JsonConvert.DeserializeObject<ResponseModel>(json);
                                if (this.response.key1 != "200")
                                {
                                    result = -1;
                                }
                                else
                                {
                                    // Second post to the same URL with id "tsfpmxxzsl" and empty
                                    // filters. Its key3 picks the outcome: "0" means no records,
                                    // "1" leads to the third post, and any other value returns -1.
                                    keys = new Dictionary<string, string>
                                    {
                                        {
                                            "id",
                                            "tsfpmxxzsl"
                                        },
                                        {
                                            "cert",
                                            this.taxCode
                                        },
                                        {
                                            "token",
                                            this.token
                                        },
                                        {
                                            "tjyf",
                                            tjyf
                                        },
                                        {
                                            "fpdm",
                                            ""
                                        },
                                        {
                                            "fphm",
                                            ""
                                        },
                                        {
                                            "xfsbh",
                                            ""
                                        },
                                        {
                                            "qrrzrq_q",
                                            ""
                                        },
                                        {
                                            "qrrzrq_z",
                                            ""
                                        },
                                        {
                                            "ymbb",
                                            this.GetBB()
                                        }
                                    };
                                    responseStr = HttpService.Post(downloadTS, keys);
                                    json = ResponseHelper.FormatMessage(responseStr);
                                    this.response = JsonConvert.DeserializeObject<ResponseModel>(json);
                                    // A non-"200" second reply puts key2 into lastResult and
                                    // returns -1.
                                    if (this.response.key1 != "200")
                                    {
                                        this.lastResult = this.response.key2;
                                        result = -1;
                                    }
                                    else
                                    {
                                        if (this.response.key3 == "0")
                                        {
                                            // No matching records: lastResult gets the fixed
                                            // no-records message and the method returns 0, which
                                            // callers can tell apart from -1 failures.
                                            this.lastResult = "没有符合条件的记录!";
                                            result = 0;
                                        }
                                        else
                                        {
                                            if (this.response.key1 == "200" && this.response.key3 == "1")
                                            {
                                                // Third post to DOWNLOADTS_ALTER. ymbb goes in the
                                                // query string rather than the form, and the form
                                                // carries randomKey and num as "1".
                                                string url = this.urlMaker.DOWNLOADTS_ALTER + "ymbb=" + this.GetBB();
                                                keys = new Dictionary<string, string>
                                                {
                                                    {
                                                        "randomKey",
                                                        "1"
                                                    },
                                                    {
                                                        "token",
                                                        this.token
                                                    },
                                                    {
                                                        "tjyf",
                                                        tjyf
                                                    },
                                                    {
                                                        "fpdm",
                                                        ""
                                                    },
                                                    {
                                                        "fphm",
                                                        ""
                                                    },
                                                    {
                                                        "qrrzrq_q",
                                                        ""
                                                    },
                                                    {
                                                        "qrrzrq_z",
                                                        ""
                                                    },
                                                    {
                                                        "xfsbh",
                                                        ""
                                                    },
                                                    {
                                                        "cert",
                                                        this.taxCode
                                                    },
                                                    {
                                                        "num",
                                                        "1"
                                                    }
                                                };
                                                responseStr = HttpService.Post(url, keys);
                                                json = ResponseHelper.FormatMessage(responseStr);
                                                // The third reply is parsed into response but not
                                                // inspected. lastResult is cleared and 1 is returned
                                                // whatever its key1 holds.
                                                this.response = JsonConvert.DeserializeObject<ResponseModel>(json);
                                                this.lastResult = "";
                                                result = 1;
                                            }
                                            else
                                            {
                                                result = -1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from HTTP, JSON parsing or a null member, ends here with
                // ex.Message in lastResult and -1. Nothing is logged in this method.
                this.lastResult = ex.Message;
                result = -1;
            }
            return result;
        }
        /// <summary>
        /// Queries rows with optional filters: empty strings by default, glzt and gxzt 0, fplx -1.
        /// It returns the same codes as Tstjmx, but skips the TsDktj step and runs the Checkzcm
        /// step.
        /// </summary>
        public int BdkGxcx(string fpdm = "", string fphm = "", string kprq_q = "", string kprq_z = "", string xfsbh = "", int glzt = 0, int gxzt = 0, int fplx = -1)
        {
            #region initial
            int fycount = 0;
            StringBuilder sb = new StringBuilder();
            int result = 1;
            #endregion

            try
            {
                Logger.Info("Enter bdkGxcx", moduleName);

                #region validation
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
                // Checkzcm runs only when isCheck is 0. A nonzero result returns -1 without
                // setting lastResult in this method.
                if (isCheck == 0 && Checkzcm() != 0)
                {
                    return -1;
                }
                #endregion

                #region query
                string bdkgUrl = urlMaker.BDKGXCXURL;
                // The page request matches Tstjmx's form, with one more column entry, and mcfp
                // spliced in as the page length.
                string aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A14%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(this.mcfp) + "%7D%2C%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22mDataProp_11%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22mDataProp_12%22%2C%22value%22%3A12%7D%2C%7B%22name%22%3A%22mDataProp_13%22%2C%22value%22%3A13%7D%5D";
                // gxzt is sent under the name "rzzt". The ints are formatted with
                // InvariantCulture, so fplx -1 is always sent as "-1" whatever the thread's
                // culture.
                Dictionary<string, string> keys = new Dictionary<string, string>
                {
                    { "method", "fpquery" },
                    { "fpdm", fpdm },
                    {"fphm", fphm },
                    {"rq_q", kprq_q },
                    {"rq_z", kprq_z },
                    {"xfsbh", xfsbh },
                    {"rzzt", gxzt.ToString(CultureInfo.InvariantCulture) },
                    {"glzt", glzt.ToString(CultureInfo.InvariantCulture) },
                    {"fplx", fplx.ToString(CultureInfo.InvariantCulture) },
                    { "cert", this.taxCode },
                    { "token", this.token },
                    { "ymbb", this.GetBB() },
                    { "aoData", aoData },
                    {
                        "_",
                        CountNumber.Number.ToString()
                    }
                };

                Logger.Info("Invoke SendPostRequest", moduleName);
                string responseStr = HttpService.Post(bdkgUrl, keys);
                string json = ResponseHelper.FormatMessage(responseStr);
                this.dataResponse = JsonConvert.DeserializeObject<ResponseDataModel>(json);
                // A first reply other than "200" is logged, its key2 goes into lastResult, and -1
                // is returned before token is refreshed.
                if (this.dataResponse.key1 != "200")
                { 
                    Logger.Error(string.Format("Convert error key1={0}", this.dataResponse.key1), moduleName);
                    this.lastResult = this.dataResponse.key2;
                    return -1;
                }
                // The loop starts at index 1, so both the first and the last column of each row
                // are dropped. Example: ["x","a","b","y"] adds "a,b;".
                foreach (List<string> current in this.dataResponse.key3.aaData)
                {
                    for (int i = 1; i < current.Count - 1; i++)
                    {
                        sb.AppendFormat("{0},", current[i]);
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(";");
                }
                Logger.Info("totlaFP:" + this.dataResponse.key3.iTotalRecords, moduleName);
                // Same paging arithmetic as Tstjmx. Total 120 with mcfp 50 gives fycount 2, with
                // pages starting at 50 and 100.
                fycount = this.dataResponse.key3.iTotalRecords / this.mcfp;
                Logger.Info("fycount:" + fycount, moduleName);
                if (this.dataResponse.key3.iTotalRecords > this.mcfp)
                {
                    for (int i = 1; i <= fycount; i++)
                    {
                        // Each page request carries the token from the previous reply's key2.
                        this.token = this.dataResponse.key2;
                        aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A" + Convert.ToString((2 * i + 1)) + "%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A14%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22";
                        aoData = aoData + "iDisplayStart%22%2C%22value%22%3A" + Convert.ToString(this.mcfp * i) + "%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(this.mcfp) + "%7D%2C";
                        aoData += "%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22mDataProp_11%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22mDataProp_12%22%2C%22value%22%3A12%7D%2C%7B%22name%22%3A%22mDataProp_13%22%2C%22value%22%3A13%7D%5D";
                        Logger.Info("aodata:" + aoData, moduleName);
                        keys = new Dictionary<string, string>
                        {
                            { "method", "fpquery" },
                            { "fpdm", fpdm },
                            {"fphm", fphm },
                            {"rq_q", kprq_q },
                            {"rq_z", kprq_z },
                            {"xfsbh", xfsbh },
                            {"rzzt", gxzt.ToString(CultureInfo.InvariantCulture) },
                            {"glzt", glzt.ToString(CultureInfo.InvariantCulture) },
                            {"fplx", fplx.ToString(CultureInfo.InvariantCulture) },
                            { "cert", this.taxCode },
                            { "token", this.token },
                            { "ymbb", this.GetBB() },
                            { "aoData", aoData },
                            {
                                "_",
                                CountNumber.Number.ToString()
                            }
                        };
                        Logger.Info("Invoke SendPostRequest", moduleName);
                        // The URL is read from urlMaker again for each page before the post.
                        bdkgUrl = urlMaker.BDKGXCXURL;
                        responseStr = HttpService.Post(bdkgUrl, keys);
                        json = ResponseHelper.FormatMessage(responseStr);
                        this.dataResponse = JsonConvert.DeserializeObject<ResponseDataModel>(json);
                        // Later pages are appended without checking key1, using the same
                        // skip-first-and-last-column flattening.
                        foreach (List<string> current in this.dataResponse.key3.aaData)
                        {
                            for (int j = 1; j < current.Count - 1; j++)
                            {
                                sb.AppendFormat("{0},", current[j]);
                            }
                            sb.Remove(sb.Length - 1, 1);
                            sb.Append(";");
                        }
                        Logger.Info("page:" + i + " over", moduleName);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Same split as Tstjmx: -1 if nothing was paged yet, otherwise 12321, with the
                // gathered rows replacing the message in lastResult.
                Logger.Error(ex, moduleName);
                this.lastResult = ex.Message;
                if (fycount == 0)
                {
                    result = -1;
                    return result;
                }
                result = 12321;
            }

            // Trailing ';' removed, then the last parsed reply supplies the stored token.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            this.lastResult = sb.ToString();
            Logger.Info("retCode: " + this.dataResponse.key1, moduleName);
            token = this.dataResponse.key2;
            // On the single-page path key1 becomes the result, with 200 mapped to 1 and then
            // passed to ErrorDispatcher. A non-numeric key1 returns -1 with key2 in lastResult.
            if (fycount == 0)
            {
                if (!int.TryParse(dataResponse.key1, out result))
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse.key1), moduleName);
                    lastResult = this.dataResponse.key2;
                    result = -1;
                    return result;
                }
                Logger.Info("retCode: " + result, moduleName);
                if (result == 200)
                {
                    result = 1;
                }
                this.ErrorDispatcher(result);
            }
            return result;
        }

        /// <summary>
        /// Submits one invoice's state change with a script-computed sign. Returns 1 for reply 200
        /// with key3 "wsd" and -10000 for 200 with "ysd". A 200 with any other key3 stays 200,
        /// other numeric codes are returned as is, and failures give -1.
        /// </summary>
        public int BdkGxtj(string fpdm, string fphm, string kprq, string zt, string se)
        {
            int num;
            try
            {
                Logger.Info("Enter BdkGxtj", moduleName);
                if (this.urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    this.lastResult = ERROR_URL;
                    num = -1;
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(this.taxCode) || string.IsNullOrWhiteSpace(this.token))
                    {
                        Logger.Warning("taxCode or token is null or empty", moduleName);
                        this.lastResult = ERROR_TAXCODE_TOKEN;
                        num = -1;
                    }
                    else
                    {
                        bool flag3 = this.isCheck == 0;
                        string bdkgxtjurl;
                        string text;
                        Dictionary<string, string> keys;
                        int retCode;
                        // As in BdkGxcx, the Checkzcm check runs only when isCheck is 0, and a
                        // nonzero result returns -1 at once.
                        if (flag3)
                        {
                            bool flag4 = Checkzcm() != 0;
                            if (flag4)
                            {
                                num = -1;
                                return num;
                            }
                        }

                        bdkgxtjurl = urlMaker.QUERYMMURL;
                        string publickey = "";
                        text = "02";
                        Logger.Info("Invoke QueryMM", moduleName);
                        // QueryMM is called with QUERYMMURL and type "02". Its Item2 and Item3
                        // feed the script call below.
                        Tuple<int, string, string> queryMMResult = this.QueryMM(bdkgxtjurl, text);
                        // The script file is read from the application base directory on every
                        // call. A missing file makes File.ReadAllText throw, which the catch turns
                        // into -1 with the message.
                        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                        string script = File.ReadAllText(path);
                        // checkInvConf runs only when Item3 is not empty. Each argument is escaped
                        // because it is placed inside a single-quoted JavaScript literal, and the
                        // fourth argument is passed empty.
                        if (queryMMResult.Item3 != "")
                        {

                            publickey = this.ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}')", new object[]
                            {
                                "checkInvConf",
                                EscapeJsArgument(this.taxCode),
                                EscapeJsArgument(this.token),
                                EscapeJsArgument(queryMMResult.Item2),
                                "",
                                EscapeJsArgument(queryMMResult.Item3)
                            }), script);
                            Logger.Info("publickey:" + publickey, moduleName);

                        }
                        // The sign input is fpdm, fphm, kprq and zt joined in that order with no
                        // separator; se is left out. Example: "A","B","C","D" gives "ABCD", which
                        // jm_md5 in the script then processes.
                        string secretkey = fpdm + fphm + kprq + zt;
                        string sign = this.ExecuteScript(string.Format("{0}('{1}')", "jm_md5", EscapeJsArgument(secretkey)), script);
                        bdkgxtjurl = urlMaker.BDKGXTJURL;
                        keys = new Dictionary<string, string>
                        {
                            { "method", "bdkgxcommit" },
                            {"fphm", fphm },
                            {"fpdm", fpdm },
                            {"kprq", kprq },
                            {"zt", zt },
                            {"se", se },
                            { "cert", this.taxCode },
                            { "token", this.token },
                            { "ymbb", this.GetBB() },
                            {"sign", sign },
                            {
                                "_",
                                CountNumber.Number.ToString()
                            }
                        };
                        Logger.Info("Invoke SendPostRequest", moduleName);
                        string responseStr = HttpService.Post(bdkgxtjurl, keys);
                        string json = ResponseHelper.FormatMessage(responseStr);
                        this.response = JsonConvert.DeserializeObject<ResponseModel>(json);
                        // token is replaced from key2 before key1 is checked, so a reply with a
                        // failing code still changes the stored token.
                        this.token = this.response.key2;
                        // A non-numeric key1 puts key2 into lastResult and gives -1 without
                        // calling ErrorDispatcher.
                        if (!int.TryParse(response.key1, out retCode))
                        {
                            Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                            this.lastResult = this.response.key2;
                            retCode = -1;
                        }
                        else
                        {
                            Logger.Info("retCode: " + retCode, moduleName);
                            // A 200 reply is split by key3: "wsd" becomes 1 and "ysd" becomes
                            // -10000. ErrorDispatcher then receives the mapped code.
                            if (retCode == 200 && this.response.key3 == "wsd")
                            {
                                retCode = 1;
                            }
                            if (retCode == 200 && this.response.key3 == "ysd")
                            {
                                retCode = -10000;
                            }
                            this.ErrorDispatcher(retCode);
                        }
                        num = retCode;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                num = -1;
            }

            return num;

        }
        /// <summary>
        /// Looks up one invoice by fpdm and fphm. Returns 1 for reply 200, any other numeric key1
        /// as is, Hqssq's code when it is not 1, and -1 on guard, header or parse failures. This
        /// method does not call ErrorDispatcher.
        /// </summary>
        public int Dpcx(string fpdm, string fphm)
        {
            int result;
            try
            {
                Logger.Info("Enter Dpcx", moduleName);
                if (this.urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    this.lastResult = ERROR_URL;
                    result = -1;
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(this.taxCode) || string.IsNullOrWhiteSpace(this.token))
                    {
                        Logger.Warning("taxCode or token is null or empty", moduleName);
                        this.lastResult = ERROR_TAXCODE_TOKEN;
                        result = -1;
                    }
                    else
                    {
                        bool flag3 = this.isCheck == 0;
                        if (flag3)
                        {
                            bool flag4 = Checkzcm() != 0;
                            if (flag4)
                            {
                                result = -1;
                                return result;
                            }
                        }

                        // Hqssq must return 1 before anything else runs. Any other code it returns
                        // becomes this method's result unchanged.
                        int ssqCode = this.Hqssq();
                        if (ssqCode != 1)
                        {
                            result = ssqCode;
                        }
                        else
                        {
                            // ssq is the part of GetKey(3) before the first ';'. Example: "A;B"
                            // gives "A", and a value with no ';' is used whole.
                            string ssq = this.GetKey(3).Split(new char[]
                            {
                                ';'
                            })[0];
                            string url = this.urlMaker.QUERYMMURL;
                            string queryType = "03";
                            Logger.Info("Invoke QueryMM", moduleName);
                            // QueryMM is called here with type "03". Its Item2 is also sent as
                            // "ts" in the form below.
                            Tuple<int, string, string> queryMMResult = this.QueryMM(url, queryType);
                            string publickey = string.Empty;
                            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                            string script = File.ReadAllText(path);
                            if (queryMMResult.Item3 != "")
                            {
                                // checkOneInv runs only when Item3 is not empty, with taxCode,
                                // fpdm, fphm and token escaped for single-quoted literals.
                                // Otherwise publickey stays empty and is sent empty.
                                publickey = this.ExecuteScript(string.Format("{0}('{1}','{2}','{3}','{4}','{5}','{6}','{7}')", new object[]
                                {
                                    "checkOneInv",
                                    EscapeJsArgument(this.taxCode),
                                    EscapeJsArgument(fpdm),
                                    EscapeJsArgument(fphm),
                                    EscapeJsArgument(this.token),
                                    EscapeJsArgument(queryMMResult.Item2),

                                    "",
                                    EscapeJsArgument(queryMMResult.Item3)
                                }), script);
                                Logger.Info("publickey:" + publickey,moduleName);
                            }
                            url = urlMaker.DPCXURL;
                            // Unlike the paged queries, aoData here is fixed and does not use
                            // mcfp, and cxfw is always "0".
                            Dictionary<string, string> keys = new Dictionary<string, string>
                            {
                                { "fphm", fphm },
                                { "fpdm", fpdm },
                                {"cxfw", "0" },
                                {"cert", taxCode },
                                {"token", token },
                                {
                                    "ssq",
                                    ssq
                                },
                                {
                                    "aoData",
                                    "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A50%7D%2C%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%5D"
                                },
                                { "ymbb", this.GetBB() },
                                {
                                    "ts",
                                    queryMMResult.Item2
                                },
                                {
                                    "publickey",
                                    publickey
                                }
                            };
                            Logger.Info("Invoke SendPostRequest", moduleName);
                            // The extra header comes from hebei_getheader. A nonzero Item1 sets a
                            // fixed message saying the service header was empty or malformed, and
                            // returns -1 before any post.
                            Tuple<int, string> header = hebei_getheader(this.taxCode, this.token);
                            if (header.Item1 != 0)
                            {
                                this.lastResult = "服务返回header为空或格式不正确";
                                result = -1;
                                return result;
                            }
                            // GXCX_Post sends the form together with the header text from Item2.
                            string responseStr = HttpService.GXCX_Post(url, keys, header.Item2);
                            string json = ResponseHelper.FormatMessage(responseStr);
                            this.response = JsonConvert.DeserializeObject<ResponseModel>(json);
                            // Here token is taken from key3 rather than key2, and lastResult is
                            // set to key2 before the code is checked, so even a successful call
                            // leaves key2's text in lastResult.
                            token = this.response.key3;
                            lastResult = this.response.key2;

                            int intResult;
                            if (!int.TryParse(response.key1, out intResult))
                            {
                                Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                                lastResult = this.response.key2;
                                intResult = -1;
                            }
                            else
                            {
                                Logger.Info("retCode: " + intResult, moduleName);
                                // Reply code 200 maps to 1; other numeric codes are returned as
                                // they are.
                                if (intResult == 200)
                                {
                                    intResult = 1;
                                }
                            }
                            result = intResult;



                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Makes a value safe to place inside a single-quoted JavaScript string built with
        /// string.Format. Null and empty values come back unchanged, and string.Format renders a
        /// null as nothing, so the script sees ''.
        /// </summary>
        private static string EscapeJsArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Backslashes are doubled first, so the backslashes added for quotes and line breaks
            // are not doubled again. Example: it's becomes it\'s, and a\b becomes a\\b.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
