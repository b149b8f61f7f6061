/*
 * Part of the Zzsfw class that talks to a tax service over HTTP. It pages through customs payment
 * certificate details, manages a confirmation password, and performs password-free logins using
 * cookies from a native library or from an external Java command. JksDktjmx and the
 * confirmation-password methods share one pattern: check urlMaker, taxCode and token, post a form
 * dictionary, normalise the reply with ResponseHelper.FormatMessage, deserialize it, then store
 * the reply's key2 in token so the next request uses the new value. Results leave through two
 * channels: the returned int status and the text in lastResult, which holds either data or an
 * error message. DZSWJLogin stores glpzhm, which getCookiefromDZSWJ later sends, so that login has
 * to run before NokeyLoginEx for the value to be set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using DALREMEX.Definition;
using DALREMEX.WebUtils;
using System.IO;

namespace DALREMEX
{

    public partial class Zzsfw : IZzsfw
    {
        /// <summary>
        /// 查询海关缴款书认证明细
        /// </summary>
        /// <param name="zt">0：当次|1：往期</param>
        /// <param name="tjyf">所属统计月份，当zt==1时有效</param>
        /// <returns>-9000，未登陆 ， -1 ，失败 ， 1  ， 成功   -9999，未授权 -9998,锁死 </returns> 
        public int JksDktjmx(string zt, string tjyf = "")
        {
            //本期查询；往期查询
            string qt = string.Empty;
            //预设认证的查询月份
            string yf = string.Empty;
            //发票总页数
            int fycount = 0;
            // Collects the result rows: each row's columns are joined by commas and each row ends
            // with ';'. The final ';' is trimmed before the text becomes lastResult.
            StringBuilder idList = new StringBuilder();
            // Stays 1 unless a later page fails, which sets 12321, or unless the single-page path
            // below replaces it with the parsed key1.
            int retValue = 1;//设置预设成功的初始值
            try
            {
                Logger.Info("Enter JksDktjmx", moduleName);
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
                // When isCheck is 0, a nonzero result from Checkzcm stops the query with -1 before
                // any request is sent.
                if (isCheck == 0) {
                    if (Checkzcm()!=0) {
                        return -1;
                    }
                }

                // For zt "0", Dktjdq runs first: -9000 is passed through, any other value but 1
                // gives -1, and the month is then read from GetKey(10) after Dktjdq has run.
                if (zt == "0")
                {
                    qt = "dq";
                    int ret_dq = Dktjdq();
                    if (ret_dq == -9000) {
                        return -9000;
                    }
                    if (ret_dq != 1) {
                        return -1;
                    }
                    yf = GetKey(10);
                }
                else if (zt == "1" && tjyf != "")
                {
                    // For zt "1", the caller's tjyf is used directly as the month; an empty tjyf
                    // falls through to the parameter-error branch.
                    qt = "wq";
                    yf = tjyf;
                    int ret_wq = Dktjwq(tjyf);
                    // The n4501111 check runs before Dktjwq's own return is looked at, so this
                    // code wins as -9998, with GetKey(2) as the message, even if ret_wq is -9000.
                    if (GetKey(1) == "n4501111") {
                        lastResult = GetKey(2);
                        return -9998;
                    }
                    if (ret_wq == -9000) {
                        return -9000;
                    }
                    if (ret_wq != 1) {
                        return -1;
                    }
                }
                else
                {
                    // Reached for any zt other than "0" or "1", and for zt "1" with an empty tjyf.
                    Logger.Warning("查询已认证数据输入参数有误", moduleName);
                    lastResult = "查询已认证数据输入参数有误";
                    return -1;
                }

                string URL = urlMaker.DKTJURL;
                // Percent-encoded paging descriptor for the first page. mcfp is spliced in as the
                // page length, so the first request asks for rows starting at 0, up to mcfp of
                // them.
                string aoData = ("%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22va" +
                    "lue%22%3A9%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name" +
                    "%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(mcfp) + "%7D%2C%7B%22na" +
                    "me%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%" +
                    "7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3" +
                    "%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value" +
                    "%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%2" +
                    "2value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%5D");

                // The fixed id hgjksmx selects the query, qt carries dq or wq, and tjyf carries
                // the month chosen above; the date and number filters are sent empty.
                var postData = new Dictionary<string, string>{
                    {"id", "hgjksmx"},
                    {"cert",taxCode},
                    {"token",token },
                    {"tjyf",yf  },
                    { "hgjkshm", ""},
                    {"tfrq_q", "" },
                    {"tfrq_z", ""},
                    {"fply", "0"},
                    {"aoData", aoData},
                    {"ymbb",GetBB() },
                    {"qt",qt }
               };
                //发请求
                string res = HttpService.Post(URL, postData);
                // The raw reply is normalised before Json.NET parses it into ResponseDataModel,
                // whose key3 holds aaData rows and iTotalRecords.
                string json = ResponseHelper.FormatMessage(res);
                //返回结果
                dataResponse = JsonConvert.DeserializeObject<DALREMEX.Definition.ResponseDataModel>(json);

                // Only the current-period query maps n4501122 to -9999; for zt "1" the same code
                // falls into the generic -1 branch below.
                if (zt == "0" && dataResponse.key1 == "n4501122")
                {//未授权
                    lastResult = dataResponse.key2;
                    return -9999;
                }
                if (dataResponse.key1 != "200")
                {
                    lastResult = dataResponse.key2;
                    return -1;
                }
                // Every column of a row except the last is appended followed by a comma. For
                // example, the row ["a","b","c"] adds "a,b,".
                foreach (List<string> itemlist in dataResponse.key3.aaData)
                {
                    for (int i = 0; i < itemlist.Count - 1; i++)
                    {
                        idList.AppendFormat("{0},", itemlist[i]);
                    }
                    // Removes the comma after the last kept column, so the example row becomes
                    // "a,b;" once ';' is appended.
                    idList.Remove(idList.Length - 1, 1);
                    idList.Append(";");
                }

                Logger.Info("totlaFP:" + dataResponse.key3.iTotalRecords, moduleName);
                // Integer division gives the number of extra pages. With 250 records and mcfp 100,
                // fycount is 2 and the loop requests offsets 100 and 200. With 80 records, fycount
                // is 0 and no extra request is made.
                fycount = dataResponse.key3.iTotalRecords / mcfp;
                Logger.Info("fycount:" + fycount, moduleName);
                // Extra pages are fetched only when the total exceeds one page.
                if (dataResponse.key3.iTotalRecords > mcfp)
                {
                    for (int k = 1; k <= fycount; k++)
                    {
                        // Each page request uses the token returned by the previous reply.
                        token = dataResponse.key2;
                        // Rebuilds the descriptor for page k: the echo value is 2*k+1 and the
                        // start offset is mcfp*k, so page k=1 with mcfp 100 sends echo 3 and start
                        // 100.
                        aoData = ("%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A" + Convert.ToString(2 * k + 1) + "%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22va" +
                        "lue%22%3A9%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name" +
                        "%22%3A%22");
                        aoData += ("iDisplayStart%22%2C%22value%22%3A" + Convert.ToString(mcfp * k) + "%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + Convert.ToString(mcfp) + "%7D%2C");
                        aoData += ("%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%" +
                        "7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3" +
                        "%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value" +
                        "%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%2" +
                        "2value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%5D");
                        Logger.Info("aodata:" + aoData, moduleName);
                        // The form is identical to the first request except for the rotated token
                        // and the new aoData.
                        postData = new Dictionary<string, string>{
                        {"id", "hgjksmx"},
                        {"cert",taxCode},
                        {"token",token },
                        {"tjyf",yf  },
                        { "hgjkshm", ""},
                        {"tfrq_q", "" },
                        {"tfrq_z", ""},
                        {"fply", "0"},
                        {"aoData", aoData},
                        {"ymbb",GetBB() },
                        {"qt",qt }
                        };
                        //发请求
                        Logger.Info("Invoke SendPostRequest", moduleName);
                        res = HttpService.Post(URL, postData);
                        json = ResponseHelper.FormatMessage(res);
                        // Replaces dataResponse, so after the loop, key1 and key2 come from the
                        // last page fetched.
                        dataResponse = JsonConvert.DeserializeObject<DALREMEX.Definition.ResponseDataModel>(json);
                        foreach (List<string> itemlist in dataResponse.key3.aaData)
                        {
                            for (int i = 0; i < itemlist.Count - 1; i++)
                            {
                                idList.AppendFormat("{0},", itemlist[i]);
                            }
                            idList.Remove(idList.Length - 1, 1);
                            idList.Append(";");
                        }

                        Logger.Info("page:" + k + " over", moduleName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                // An exception before fycount is computed returns -1. Once fycount is nonzero, the
                // rows already collected are kept and the method reports 12321 instead.
                if (fycount == 0)
                {
                    return -1;
                }
                else
                {
                    retValue = 12321;
                }
            }

            // Drops the trailing ';' left by the last row.
            if (idList.Length > 0)
            {
                idList.Remove(idList.Length - 1, 1);
            }
            // On the normal path, lastResult carries the row data rather than a message.
            lastResult = idList.ToString();

            Logger.Info(string.Format("retCode: {0}", dataResponse.key1), moduleName);
            // token is rotated from whichever reply dataResponse last held.
            token = dataResponse.key2;
            // Reaching this point with fycount 0 means key1 was already "200", so retValue becomes
            // 1 before ErrorDispatcher sees it. For multi-page results, retValue stays 1 or 12321
            // and ErrorDispatcher is not called.
            if (fycount == 0)
            {
                if (!int.TryParse(dataResponse.key1, out retValue))
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse.key1), moduleName);
                    lastResult = dataResponse.key2;
                    return -1;
                }
                Logger.Info("retCode: " + retValue, moduleName);
                if (retValue == 200) retValue = 1;
                ErrorDispatcher(retValue);
            }
            return retValue;
        }

        /// <summary>
        /// 设置确认密码
        /// </summary>
        /// <param name="ypassword"></param>
        /// <param name="xpassword"></param>
        /// <param name="qrpassword"></param>
        /// <param name="confirpassword"></param>
        /// <param name="question"></param>
        /// <param name="answer"></param>
        /// <returns></returns>
        public int Szqrmm(string ypassword, string xpassword, string qrpassword, string confirpassword, string question, string answer)
        {
            try
            {
                Logger.Info("Enter Szqrmm", moduleName);
                if (urlMaker == null)
                {
                    lastResult = ERROR_URL;
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                // GetKey(6) is read after Nsrcx has run: an empty or "0" value selects commitqrmm,
                // any other value selects updateqrmm.
                int resultCode = Nsrcx();
                string id;
                if (GetKey(6) == "" || GetKey(6) == "0")
                {
                    id = "commitqrmm";
                }
                else {
                    id = "updateqrmm";
                }
                string url = urlMaker.SZQRMMURL;
                // Question and answer are URL-encoded as UTF-8 once, and the same encoded strings
                // go into both the signature input and the form.
                string encodedQuestion = HttpUtility.UrlEncode(question, Encoding.UTF8);
                string encodedAnswer = HttpUtility.UrlEncode(answer, Encoding.UTF8);
                // The script file is read from the application base directory on every call; a
                // missing file throws and ends in the catch with -1.
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                string jsc = File.ReadAllText(path);
                // The signature input is the plain concatenation, in this order, of the four
                // password arguments, the encoded question and the encoded answer. The script's
                // jm_md5 function runs over it, and its result is sent as sign.
                string md5str = ypassword + xpassword + qrpassword + confirpassword + encodedQuestion + encodedAnswer;
                // EscapeScriptArg is applied to the text before it is embedded inside single
                // quotes in the script call.
                string value = ExecuteScript(String.Format("{0}('{1}')", "jm_md5", EscapeScriptArg(md5str)), jsc);

                var postData = new Dictionary<string, string>
{
                    {"id", id },
                    {"cert", taxCode },
                    {"ypassword",ypassword },
                    {"xpassword",xpassword },
                    {"qrpassword", qrpassword },
                    {"confirpassword", confirpassword },
                    {"question", encodedQuestion},
                    {"answer", encodedAnswer},
                    {"token",token },
                    {"ymbb", GetBB()},
                    {"sign", value },

};
                //发请求
                Logger.Info("Invoke SendPostRequest", moduleName);
                string res = HttpService.Post(url, postData);
                string json = ResponseHelper.FormatMessage(res);
                //返回结果
                response = JsonConvert.DeserializeObject<ResponseModel>(json);
                // token is replaced from key2 before the outcome is checked, so it changes on
                // failures too.
                token = response.key2;
                if (response.key1 == "200")
                {
                    return 1;
                }
                else {
                    // n4430188 is returned as the positive number 4430188 with a fixed message.
                    // Any other non-200 code gives -1, with the code and key2 in lastResult.
                    if (response.key1 == "n4430188") {
                        lastResult = "确认密码保存失败，原密码输入错误！";
                        return 4430188;

                    }
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    lastResult = "返回代码:" + response.key1 + ",描述：" + response.key2;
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
        /// 查询确认密码保存标志
        /// </summary>
        /// <returns></returns>
        public int Cxqrmmbz()
        {
            try
            {
                Logger.Info("Enter Cxqrmmbz", moduleName);
                if (urlMaker == null)
                {
                    lastResult = ERROR_URL;
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                // Uses the same endpoint as Szqrmm; the id cxqrmmbz selects the flag query.
                string url = urlMaker.SZQRMMURL;
                var postData = new Dictionary<string, string>
{
                    {"id", "cxqrmmbz"},
                    {"cert", taxCode },
                    {"token",token },
                    {"ymbb", GetBB()},

};
                //发请求
                Logger.Info("Invoke SendPostRequest", moduleName);
                string res = HttpService.Post(url, postData);
                string json = ResponseHelper.FormatMessage(res);
                //返回结果
                response = JsonConvert.DeserializeObject<ResponseModel>(json);
                token = response.key2;
                if (response.key1 == "200")
                {
                    // When key1 is 200, a key3 of "0" means no confirmation password is set and
                    // gives -10001. Otherwise key4 becomes lastResult and the method returns 1.
                    if (response.key3 == "0")
                    {
                        lastResult = "您还未设置确认密码，是否现在前往设置确认密码！";
                        return -10001;
                    }
                    lastResult = response.key4;
                    return 1;
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    lastResult = "返回代码:" + response.key1 + ",描述：" + response.key2;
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
        /// Sends the given confirmation password with id cxqrmm to the SZQRMMURL endpoint. If key1
        /// is 200, a key3 of "0" gives -10002 and any other key3 gives 1; a non-200 key1 gives -1.
        /// </summary>
        public int Jyqrmm(string qrpassword)
        {
            try
            {
                Logger.Info("Enter Jyqrmm", moduleName);
                if (urlMaker == null)
                {
                    lastResult = ERROR_URL;
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                string url = urlMaker.SZQRMMURL;
                var postData = new Dictionary<string, string>
{
                    {"id", "cxqrmm"},
                    {"cert", taxCode },
                    {"password", qrpassword },
                    {"token",token },
                    {"ymbb", GetBB()},

};
                //发请求
                Logger.Info("Invoke SendPostRequest", moduleName);
                string res = HttpService.Post(url, postData);
                string json = ResponseHelper.FormatMessage(res);
                //返回结果
                response = JsonConvert.DeserializeObject<ResponseModel>(json);
                token = response.key2;
                if (response.key1 == "200")
                {
                    if (response.key3 == "0")
                    {
                        lastResult = "确认密码输入错误！";
                        return -10002;
                    }
                    return 1;
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    lastResult = "返回代码:" + response.key1 + ",描述：" + response.key2;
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
        /// Posts the answer with id wjmm plus a jm_md5 signature computed over taxCode followed by
        /// the URL-encoded answer.
        /// </summary>
        public int Qrwjmm(string answer)
        {
            try
            {
                Logger.Info("Enter Qrwjmm", moduleName);
                if (urlMaker == null)
                {
                    lastResult = ERROR_URL;
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
                {
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                string url = urlMaker.SZQRMMURL;
                // The encoded answer is used only in the signature input; the form field answer
                // carries the string as passed in.
                string encodedAnswer = HttpUtility.UrlEncode(answer, Encoding.UTF8);
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                string jsc = File.ReadAllText(path);
                string md5str = taxCode + encodedAnswer;
                string value = ExecuteScript(String.Format("{0}('{1}')", "jm_md5", md5str), jsc);
                var postData = new Dictionary<string, string>
{
                    {"id", "wjmm"},
                    {"cert",taxCode },
                    {"token",token },
                    {"ymbb",GetBB() },
                    {"answer",answer },
                    {"sign",value },


};
                //发请求
                Logger.Info("Invoke SendPostRequest", moduleName);
                string res = HttpService.Post(url, postData);
                string json = ResponseHelper.FormatMessage(res);
                //返回结果
                response = JsonConvert.DeserializeObject<ResponseModel>(json);
                token = response.key2;
                if (response.key1 == "200")
                {
                    // When key1 is 200, a key3 of "0" gives -10003. Any other key3 counts as a
                    // successful reset and returns 1 with a prompt in lastResult.
                    if (response.key3 == "0")
                    {
                        lastResult = "提示问题答案输入错误！";
                        return -10003;
                    }
                    lastResult = "密码重置成功，是否现在前往重新设置确认密码！";
                    return 1;
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);
                    // Unlike the sibling methods, this branch puts only key2 into lastResult,
                    // without the code.
                    lastResult = response.key2;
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
        /// 河北省无密码登录 内蒙调用
        /// </summary>
        /// <param name="username"></param>
        /// <param name="dzswj_password"></param>
        /// <returns></returns>
        public int NokeyLogin_hebei(string etaxURL, string username, string dzswj_password) {
            try
            {
                Logger.Info("Enter NokeyLogin_hebei", moduleName);
                Logger.Info("etaxURL=" + etaxURL + ",username=" + username, moduleName);
                if (urlMaker == null)
                {
                    lastResult = ERROR_URL;
                    return -1;
                }
                // Only taxCode is required here; token is not checked, and NokeyLoginAuth may set
                // a new one.
                if (string.IsNullOrWhiteSpace(taxCode))
                {
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                //1.调用接口获取cookies，保存在cookie.txt
                HebeiCookieRequest<string, string, string> post = new HebeiCookieRequest<string, string, string>(taxCode, username, dzswj_password);
                var serJson = JsonConvert.SerializeObject(post);
                IntPtr ptr = hebEnuoApi_getCookiesInfo(serJson);
                var returnString = Marshal.PtrToStringAnsi(ptr);
                if (returnString != "0")
                {
                    lastResult = "获取cookie失败，接口返回值=" + returnString;
                    return -1;
                }
                // The cookies are read afterwards from HebEnuoApi.txt in the application base
                // directory. A missing file, or content not starting with '{' and ending with '}',
                // ends with -1.
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HebEnuoApi.txt");
                if (!File.Exists(file))
                {
                    lastResult = "未找到HebEnuoApi.txt文件！";
                    return -1;
                }
                //2.读取cookies
                var cookie = File.ReadAllText(file);
                if(!cookie.StartsWith("{") || !cookie.EndsWith("}"))
                {
                    lastResult = "HebEnuoApi.txt文件内容错误！";
                    return -1;
                }
                Logger.Info("cookie=" + cookie, moduleName);

                JsonSerializerSettings nullListSer = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                // Null JSON values are ignored during deserialization. Only
                // data.content.cookiesMap.DZSWJ_TGC is used, and a missing level throws into the
                // catch.
                ResponseHebeidllModel deserializeObject = JsonConvert.DeserializeObject<ResponseHebeidllModel>(cookie, nullListSer);
                string dzswj_tgc = deserializeObject.data.content.cookiesMap.DZSWJ_TGC;
                Logger.Info("DZSWJ_TGC=" + dzswj_tgc, moduleName);
                //3.调用内蒙扩展接口
                Tuple<int,string,string,string> result = NokeyLoginAuth(etaxURL, new Dictionary<string, string> { { "DZSWJ_TGC", dzswj_tgc } });
                //4.处理错误并返回结果
                Logger.Info("Invoke ErrorDispatcher", moduleName);
                // ErrorDispatcher2 receives the whole tuple, and the tuple's first item becomes
                // this method's status.
                ErrorDispatcher2(result);
                return result.Item1;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                return -1;
            }
        }
        /// <summary>
        /// 无密码登录认证
        /// </summary>
        /// <param name="etaxURL">系统地址</param>
        /// <param name="cookies_dic">cookies_dic"(键值对：key:"DZSWJ_TGC" value:cookie实际值)</param>
        /// <returns></returns>
        public Tuple<int,string,string, string> NokeyLoginAuth(string etaxURL, Dictionary<string,string> cookies_dic) {
            try
            {
                Logger.Info("Enter NokeyLoginAuth", moduleName);
                if (urlMaker == null)
                {
                    lastResult = ERROR_URL;
                    return new Tuple<int, string, string, string>(-1, lastResult, "","");
                }
                // Two requests follow: a GET to NokeyLoginFirstURL carrying the cookies, then a
                // POST to NokeyLoginSecondURL carrying an id taken from where the GET ended.
                string url = urlMaker.NokeyLoginFirstURL;

                //根据传递的url获取需要的电子税务局baseUrl
                urlBase = etaxURL.EndsWith("/") ? etaxURL.Substring(0, etaxURL.Length - 1) : etaxURL;
                // urlBase, set on the line above to etaxURL without one trailing slash, is kept in
                // the shared field. Its last path segment becomes HashLocation: an etaxURL ending
                // in /abc/ gives a urlBase ending in /abc and a HashLocation of abc. With no slash
                // at all, LastIndexOf returns -1 and the whole string is used.
                string HashLocation = urlBase.Substring(urlBase.LastIndexOf('/') + 1);

                HttpWebResponse response1 = HttpService.HttpGet(url, cookies_dic, HashLocation);
                // The id is the query string of the URI the response ended at, minus the leading
                // '?'. With no query string, Substring(1) throws and the catch returns -1 with the
                // exception message.
                string id = response1.ResponseUri.Query.Substring(1);
                // The response is closed right after the id is read, before the second request is
                // made.
                response1.Close();

                //第二次发送请求
                url = urlMaker.NokeyLoginSecondURL;
                var postData = new Dictionary<string, string> {
                    { "id", id},
                    { "ymbb", "4.0.02"},
                };
                string res = HttpService.Post(url, postData);
                string json = ResponseHelper.FormatMessage(res);
                //返回结果
                ResponseModel serJson = JsonConvert.DeserializeObject<ResponseModel>(json);
                int key1;
                // A non-numeric key1 returns -40000 with key1 and key2 as the texts. A numeric
                // key1 is returned as is with key2 to key4, and only key1 3 also stores key2 as
                // the new token.
                if (!Int32.TryParse(serJson.key1, out key1))
                {
                    return new Tuple<int, string, string, string>(-40000, serJson.key1, serJson.key2, "");
                }
                else
                {
                    if (key1 != 3)
                    {
                        return new Tuple<int, string, string, string>(key1, serJson.key2, serJson.key3, serJson.key4);
                    }
                    else
                    {
                        token = serJson.key2;
                        return new Tuple<int,string, string, string>(key1, token,serJson.key3, serJson.key4);
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                // Exceptions map to -1, with the message both in lastResult and in Item2.
                return new Tuple<int, string, string, string>(-1, ex.Message, "", "");
            }
        }
        /// <summary>
        /// 无密码登录通用接口
        /// </summary>
        /// <param name="dqdm"></param>
        /// <param name="systemId"></param>
        /// <param name="etaxUrl"></param>
        /// <param name="channelUrl"></param>
        /// <returns></returns>
        public int NokeyLoginEx(string dqdm,string systemId,string etaxUrl,string channelUrl)
        {
            try
            {
                Logger.Info("Enter NokeyLoginEx", moduleName);

                // getCookiefromDZSWJ returns "code;body" for code 0000, "code;message" for other
                // codes, "-1;message" on an exception, and "" when the tool printed null. Only the
                // empty string is handled here; every other shape goes to the prefix check.
                string cookievalue = getCookiefromDZSWJ(dqdm, systemId, channelUrl);
                if (cookievalue == "")
                {
                    lastResult = "cookie为空";
                    return -1;
                }
                // A reply with no ';' gives index -1, so Substring(0, -1) throws and the catch
                // returns -1.
                int index = cookievalue.IndexOf(';');
                if (cookievalue.Substring(0, index) == "0000")
                {
                    // With the prefix "0000", the ';' sits at index 4, so the body starts at 5 and
                    // Length - 5 takes everything after it: "0000;XYZ" yields "XYZ".
                    string base64str = cookievalue.Substring(index + 1, cookievalue.Length - 5);
                    Logger.Info("base64str=" + base64str, moduleName);
                    // The body passes through ZipUtil.ZipDecompress, then ZipUtil.Xml, then
                    // ZipDecompress again. ZipUtil.GetCookie then turns the final text into the
                    // cookie dictionary handed to NokeyLoginAuth.
                    string postdata = ZipUtil.ZipDecompress(base64str);
                    Logger.Info("xml=" + postdata, moduleName);
                    string xml = ZipUtil.Xml(postdata);
                    string cookie = ZipUtil.ZipDecompress(xml);
                    Logger.Info("cookie="+cookie, moduleName);
                    Dictionary<string,string> cookieColl = ZipUtil.GetCookie(cookie);
                    Tuple<int, string, string, string> result = NokeyLoginAuth(etaxUrl, cookieColl);
                    Logger.Info("Invoke ErrorDispatcher", moduleName);
                    ErrorDispatcher2(result);
                    return result.Item1;
                }
                else
                {
                    // Any reply not starting with 0000, including the "-1;..." exception form, is
                    // passed through whole as lastResult.
                    lastResult = cookievalue ;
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
        /// Logs in through an external Java client: the request JSON is base64-encoded and passed
        /// on a command line together with the endpoint URL. The tool's printed JSON supplies code,
        /// message and glpzhm.
        /// </summary>
        public int DZSWJLogin(string dqdm,string systemId, string username, string dzswj_password,string channelUrl)
        {
            try
            {
                Logger.Info("Enter DZSWJLogin", moduleName);
                if (urlMaker == null)
                {
                    lastResult = ERROR_URL;
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(taxCode))
                {
                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                
                // The JSON is assembled by hand. JsonConvert.ToString writes each value as a
                // quoted, escaped JSON string literal, so the surrounding braces and keys keep
                // their shape whatever the values contain.
                string sendstr = "{\"baseInfo\":{\"backUrl\":\"-1\",\"dqdm\":" + JsonConvert.ToString(dqdm) + ",\"systemId\":" + JsonConvert.ToString(systemId) + ",\"tranId\":\"ALRITEC.ASBC.LG.ZHDLDZSWJ\"},\"bizData\":{\"nsrsbh\":" + JsonConvert.ToString(taxCode) + "},\"identityData\":{\"paramMap\":{},\"password\":" + JsonConvert.ToString(dzswj_password) + ",\"username\":" + JsonConvert.ToString(username) + "}}";

                string encodedRequest = ZipUtil.EncodeBase64("utf-8", sendstr);

                // One trailing slash is trimmed so that appending /asbcSer/dldzswj yields a single
                // slash between the parts.
                channelUrl = channelUrl.EndsWith("/") ? channelUrl.Substring(0, channelUrl.Length - 1) : channelUrl;
                string url = channelUrl + "/asbcSer/dldzswj";
                Logger.Info("url=" + url, moduleName);
                // The arguments are the base64 text, a space, then the URL in double quotes with
                // any embedded quotes removed.
                string args = encodedRequest + " \"" + url.Replace("\"", "") + "\"";

                string iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");
                // The command prefix comes from key args in section CMDEXCUTE of config.ini in the
                // base directory. The third argument is the java -jar default given to
                // ReadIniData.
                string jarPath = ReadIniData("CMDEXCUTE", "args", "java -jar C:/DALREMEX/asbc-httpclient.jar", iniPath);
                Logger.Info("jar=" + jarPath, moduleName);
                string value = ZipUtil.RunCmdAndGet(jarPath+" " + args);
                Logger.Info("从java包得到的数据是:" + value, moduleName);

                //返回结果
                JsonSerializerSettings nullListSer = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                channeldataResponse = JsonConvert.DeserializeObject<ResponseChannelModel>(value, nullListSer);
                // glpzhm is stored in the shared field, and getCookiefromDZSWJ sends it later, so
                // this call has to run first.
                glpzhm = channeldataResponse.glpzhm;
                string code = channeldataResponse.code;
                string msg = channeldataResponse.message;
                string appFailedConstant = "1012";
                // For code 1012, the message is treated as a link. Only an absolute http or https
                // URI is opened with Process.Start; any other message is just returned in
                // lastResult.
                if (code == appFailedConstant)
                {
                      Uri appUri;
                      if (Uri.TryCreate(msg, UriKind.Absolute, out appUri)
                          && (appUri.Scheme == Uri.UriSchemeHttp || appUri.Scheme == Uri.UriSchemeHttps))
                      {
                          System.Diagnostics.Process.Start(appUri.AbsoluteUri);
                      }
                }
                lastResult = msg;
                // The code string becomes the return value. A null code converts to 0, and a
                // non-numeric code makes Convert.ToInt32 throw, which the catch turns into -1.
                return Convert.ToInt32(code);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Queries the login result with the same command-line tool, sending the glpzhm saved by
        /// DZSWJLogin. It packs the reply as "code;body" or "code;message" for NokeyLoginEx to
        /// split at the first ';'.
        /// </summary>
        public string getCookiefromDZSWJ(string dqdm,string systemId, string channelUrl)
        {
            try
            {
                Logger.Info("Enter getCookiefromDZSWJ", moduleName);
                var responsemodel = new ResponseChannelModel()
                {
                    systemId = systemId,
                    nsrsbh = taxCode,
                    tranId = "ALRITEC.ASBC.LG.ZHDLDZSWJ",
                    glpzhm = glpzhm,
                    dqdm = dqdm
                };
                // Null properties are left out of the indented JSON, so unset fields of
                // ResponseChannelModel are not sent.
                string sendstr = JsonConvert.SerializeObject(responsemodel, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                Logger.Info(sendstr, moduleName);
                string encodedRequest = ZipUtil.EncodeBase64("utf-8", sendstr);

                channelUrl = channelUrl.EndsWith("/") ? channelUrl.Substring(0, channelUrl.Length - 1) : channelUrl;
                string url = channelUrl + "/asbcSer/queryresult";
                Logger.Info("url=" + url, moduleName);
                string args = encodedRequest + " \"" + url.Replace("\"", "") + "\"";

                string iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");
                string jarPath = ReadIniData("CMDEXCUTE", "args", "java -jar C:/DALREMEX/asbc-httpclient.jar", iniPath);
                string value = ZipUtil.RunCmdAndGet(jarPath + " " + args);
                // Tool output of exactly "null" followed by CRLF counts as no result and returns
                // the empty string, which NokeyLoginEx reports as an empty cookie.
                if (value == "null\r\n")
                {
                    Logger.Info("调用查询结果接口返回为空！", moduleName);
                    return "";
                }

                Logger.Info("调用查询结果接口返回为："+value, moduleName);
                JsonSerializerSettings nullListSer = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                channeldataResponse = JsonConvert.DeserializeObject<ResponseChannelModel>(value, nullListSer);
                string code = channeldataResponse.code;
                string message = channeldataResponse.message;
                string msg;
                // Only code 0000 reads data.body; other codes carry the message text instead.
                if (code == "0000")
                {
                    string body = channeldataResponse.data.body;
                    msg =code + ";" + body;
                    Logger.Info("msg:" + msg, moduleName);
                }
                else
                {
                    msg = code + ";"+ message;
                }
                return msg;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                // Exceptions are recorded in lastResult and also returned with the -1 prefix, so
                // NokeyLoginEx passes the whole string on as its own lastResult.
                return "-1;" + ex.Message;
            }
        }

    }
}
