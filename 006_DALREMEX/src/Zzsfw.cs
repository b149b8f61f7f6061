/*
 * Implements a client for a remote service that sends form-field dictionaries and reads replies
 * whose key1 holds a numeric status. Most request methods first require a URL builder from SetUrl,
 * a tax code from SetTaxCode and a token, and most replace that token from their reply, so calls
 * must run in sequence and reuse the latest value. The reply field that holds the next token
 * differs by endpoint. Status comes back as an int, while data or error text is left in lastResult
 * for GetLastResult. Gxcx also runs a local authorisation-file check the first time it is called.
 */
namespace DALREMEX
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using DALREMEX.Definition;
    using DALREMEX.WebUtils;
    using Newtonsoft.Json;
    using System.Web.Script.Serialization;
    using System.Collections.Generic;

    public partial class Zzsfw : IZzsfw
    {
        /// <summary>
        /// Posts cert, token and a CountNumber value to the quit URL without changing the token. A
        /// numeric key1 is returned, with 200 mapped to 1, and is passed to ErrorDispatcher. A
        /// non-numeric key1 gives -1 with the code and description in lastResult. A WebException
        /// gives -2 and any other exception -1; this includes the exception raised when urlMaker is
        /// still null.
        /// </summary>
        public int Quit()
        {
            int ret;

            try
            {

                Logger.Info("Enter Quit", moduleName);
                string url = urlMaker.QuitURL;
                var postdata = new Dictionary<string, string>()
                {
                    { "cert", taxCode }, { "token", token },
                    { "_", CountNumber.Number.ToString() }
                };
                this.response = HttpHelper.SendRequest(url, null, postdata, "POST");
                int retCode;
                if (int.TryParse(this.response.key1, out retCode))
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
                    Logger.Error(string.Format("Convert error key1={0}", this.response.key1), moduleName);
                    this.lastResult = "返回代码：" + this.response.key1 + "，描述：" + this.response.key2;
                    retCode = -1;
                }
                ret = retCode;
            }
            catch (WebException ex)
            {
                Logger.Error(ex, moduleName);
                ret = -2;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                ret = -1;
            }

            return ret;
        }

        /// <summary>
        /// Sends a probe to the TEST URL and ignores the reply. It returns 0 when the request
        /// completed, -2 on a WebException and -1 on any other exception.
        /// </summary>
        private int DetectWebsite()
        {
            int ret;

            try
            {
                Logger.Info("Enter DetectWebsite", moduleName);
                string url = urlMaker.TEST;
                var postdata = new Dictionary<string, string>()
                {
                    { "ymbb", GetBB() }, { "_", CountNumber.Number.ToString() }
                };
                HttpHelper.SendRequest(url, null, postdata, "POST");

                ret = 0;
            }
            catch (WebException ex)
            {
                Logger.Error(ex, moduleName);
                ret = -2;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                ret = -1;
            }

            return ret;
        }

        public int Fpcx(string kprq_q = "", string kprq_z = "", string fphm = "", string fpdm = "", string xfsbh = "", string fpzt = "(0)", string hxzt = "('0')", string isqr = "N")
        {
            return -1;
        }

        /// <summary>
        /// Sends the invoice code, number and status by GET and returns key1 as it is, so unlike
        /// Quit a 200 reply stays 200.
        /// </summary>
        public int Dalremex(string fpdm, string fphm, string kprq, string zt)
        {
            try
            {
                Logger.Info("Enter Dalremex", moduleName);

                if (this.urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    this.lastResult = ERROR_URL;
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(this.taxCode) || string.IsNullOrWhiteSpace(this.token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);
                    this.lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                string url = urlMaker.FPGXURL;

                var postdata = new Dictionary<string, string>()
                {
                    { "fpdm", fpdm },
                    { "fphm", fphm },
                    { "zt", zt },
                    { "cert", this.taxCode },
                    { "token", this.token },
                    { "ymbb",GetBB() },
                    { "_",CountNumber.Number.ToString()}
                };
                Logger.Info("Invoke SendGetRequest", moduleName);
                this.response = HttpHelper.SendRequest(url, postdata, null, "GET");
                Logger.Info(string.Format("retCode: {0}", response.key1), moduleName);
                // The token is replaced before key1 is parsed, so it advances even when key1 is
                // not numeric. int.Parse then throws, and the catch returns -1 with the exception
                // message in lastResult.
                this.token = response.key2;
                var retCode = int.Parse(response.key1);
                return retCode;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                this.lastResult = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Stores the code on this instance and in BaseParam.taxcode, and echoes it in lastResult.
        /// Nothing is validated here; the request methods and Checkzcm reject an empty code.
        /// </summary>
        public void SetTaxCode(string code)
        {
            Logger.Info("Enter SetTaxCode", moduleName);

            Logger.Info("Set taxcode to " + code, moduleName);
            this.taxCode = code;
            BaseParam.taxcode = code;
            this.lastResult = this.taxCode;
        }

        public void SetPassword(string psw)
        {
            Logger.Info("Enter SetPassword", moduleName);

            Logger.Info("Set password", moduleName);
            this.password = psw;
        }

        public void SetPlatformPassword(string psw)
        {
            Logger.Info("Enter SetPlatformPassword", moduleName);

            Logger.Info("Set platform password", moduleName);
            this.platformPassword = psw;
        }

        public string GetLastResult()
        {
            Logger.Info("Enter GetLastResult", moduleName);
            return this.lastResult;
        }
        /// <summary>
        /// Reads the date and time from fixed character positions, as in "yyyy-MM-dd HH:mm:ss", and
        /// sets the machine clock from them. It returns true only when SetLocalTime reports
        /// success.
        /// </summary>
        public static bool SetLocalTimeByStr(string timestr)
        {
            bool rs = false;
            SystemTime systime = new SystemTime();
            string strTime = timestr.Trim();
            // Only the digit positions are read, so the separators may be any character, but the
            // trimmed text needs at least 19 characters. Shorter or non-numeric text throws here,
            // outside the try, and the exception reaches the caller.
            systime.wYear = System.Convert.ToUInt16(strTime.Substring(0, 4));
            systime.wMonth = System.Convert.ToUInt16(strTime.Substring(5, 2));
            systime.wDay = System.Convert.ToUInt16(strTime.Substring(8, 2));
            systime.wHour = System.Convert.ToUInt16(strTime.Substring(11, 2));
            systime.wMinute = System.Convert.ToUInt16(strTime.Substring(14, 2));
            systime.wSecond = System.Convert.ToUInt16(strTime.Substring(17, 2));
            try
            {
                // Only the SetLocalTime call is guarded; an exception from it is logged and
                // reported as false.
                rs = SetLocalTime(ref systime);
            }
            catch (Exception ex)
            {
                Logger.Error("SetLocalTime函数执行异常" + ex.Message, moduleName);
            }
            return rs;
        }
        /// <summary>
        /// Gets the server date through ZcQueryJc with empty arguments and keeps it in srvdate. On
        /// success this also moves the machine clock to the server time, which checkMiWen relies on
        /// when it judges expiry.
        /// </summary>
        public string Getdate()
        {
            Logger.Info("Enter Getdate", moduleName);
            StringBuilder rtnss = new StringBuilder();
            rtnss.Capacity = 256;
            // ZcQueryJc writes its reply into rtnss, so the builder's capacity is set before the
            // call.
            int ret = ZcQueryJc("", "", rtnss);
            Logger.Info("ZcQueryJc返回=" + ret + ",Srvdate=" + rtnss, moduleName);
            if (ret == 0)
            {
                srvdate = rtnss.ToString();
                int j = srvdate.IndexOf(" ");
                // Keeps only the text before the first space, so "yyyy-MM-dd HH:mm:ss" becomes its
                // yyyy-MM-dd part. The full string is still used to set the clock.
                srvdate = srvdate.Substring(0, j);
                SetLocalTimeByStr(rtnss.ToString());
            }
            else
            {
                // When the query fails, the local date is returned in the same yyyy-MM-dd form, so
                // callers can still parse it with Convert.ToDateTime.
                srvdate = DateTime.Now.ToString("yyyy-MM-dd");
            }
            Logger.Info("Finish Getdate", moduleName);
            return srvdate;
        }


        /// <summary>
        /// Reads the whole file as ciphertext, decrypts it with DecryptSQ into a 256-capacity
        /// builder, then caches the plaintext in jzrqdate and returns it. A missing file makes
        /// File.ReadAllText throw.
        /// </summary>
        public string decryptZCM(string filename)
        {
            StringBuilder rtn = new StringBuilder();
            string miwen = File.ReadAllText(filename);
            rtn.Capacity = 256;
            DecryptSQ(miwen, rtn);
            jzrqdate = rtn.ToString();
            return jzrqdate;
        }
        /// <summary>
        /// Asks ZcQueryJc for authorisation data of type "05" for the current tax code. On a zero
        /// return the reply is kept in ZCM for Checkzcm and the method returns true. Any other
        /// return puts the reply text in lastResult and gives false, as does any exception.
        /// </summary>
        public bool GetZCM()
        {
            try
            {
                Logger.Info("Enter GetZCM", moduleName);
                StringBuilder rtnss = new StringBuilder();
                rtnss.Capacity = 256;
                string type = "05";
                int ret = ZcQueryJc(taxCode, type, rtnss);
                Logger.Info("ZcQueryJc输入税号：" + taxCode + "；类型：" + type, moduleName);
                Logger.Info("ZcQueryJc返回码: ret:" + ret.ToString(), moduleName);
                if (ret != 0)
                {
                    lastResult = rtnss.ToString();
                    return false;
                }
                else
                {
                    ZCM = rtnss.ToString();
                    return true;
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Checks a decrypted authorisation file made of the tax code, then a 2-character type,
        /// then an expiry date. It returns 0 when the file is valid, -1 when the tax code differs,
        /// -2 when the date has expired and -3 when the file is missing. On -1 and -2 the file is
        /// deleted, so a later Checkzcm will not select it again.
        /// </summary>
        public int checkMiWen(string filename)
        {
            if (File.Exists(filename))
            {
                Logger.Info("Enter checkMiWen", moduleName);

                string jzrqdate = decryptZCM(filename);
                int lzrqdatelen = jzrqdate.Length;//总长度 

                int nsrsbhlen = taxCode.Length;//税号长度
                // The split uses the length of the current tax code. For example, with an
                // 18-character code and 30 characters of plaintext, characters 0 to 17 are the
                // code, 18 and 19 the type, and 20 to 29 the date.
                string qzsh = jzrqdate.Substring(0, nsrsbhlen);//取真实授权税号
                string glxgs = jzrqdate.Substring(nsrsbhlen, 2);// 取加密类型
                string jzrq = jzrqdate.Substring(nsrsbhlen + 2, lzrqdatelen - nsrsbhlen - 2);//取加密的截止日期   
                if (qzsh != taxCode)
                {
                    Logger.Warning("授权税号不一致，登陆税号：" + taxCode + ",授权税号：" + qzsh, moduleName);
                    lastResult = "登陆税号与授权税号不一致，请联系服务单位处理";
                    File.Delete(filename);
                    return -1;
                }
                // Compares against the server date from Getdate, which may also reset the clock.
                // An expiry equal to today still passes because the test is strictly less-than.
                // Both strings are parsed with the current culture, and a parse error is not
                // caught here.
                if (System.Convert.ToDateTime(jzrq) < System.Convert.ToDateTime(Getdate()))
                {
                    Logger.Warning("授权超期", moduleName);
                    lastResult = "您的授权已过期，请联系服务单位授权后继续使用";
                    File.Delete(filename);
                    return -2;
                }
                else
                {
                    Logger.Info("success checkMiWen", moduleName);
                    return 0;
                }
            }
            else
            {
                Logger.Warning("不存在授权文件：" + filename, moduleName);
                lastResult = "不存在授权文件：" + filename;
                return -3;
            }
        }
        /// <summary>
        /// Makes sure a valid authorisation file exists for the tax code, downloading one when the
        /// local file is missing or expired. It returns 0 on success, -1 with no tax code, -2 when
        /// the download fails, -3 on a tax-code mismatch and -4 when the fresh file has also
        /// expired. Success sets isCheck to 1.
        /// </summary>
        public int Checkzcm()
        {
            Logger.Info("Enter Checkzcm", moduleName);
            if (string.IsNullOrWhiteSpace(this.taxCode))
            {
                Logger.Warning("taxCode or passowrd is null or empty", moduleName);
                this.lastResult = "未登录，税号为空";
                return -1;
            }

                string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, taxCode, "zcm_GXRZ");
                string filename1 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, taxCode, "zcm_TSGX");
                string filename2 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, taxCode, "zcm_SQ");
                string sqfile;

            // The first existing file wins, in the order GXRZ, TSGX, SQ. zcm_SQ is chosen even
            // when it is absent, so checkMiWen returns -3 and the default branch downloads a new
            // file.
            if(File.Exists(filename))
            {
                sqfile = filename;
            }
            else if(File.Exists(filename1))
            {
                sqfile = filename1;
            }
            else
            {
                sqfile = filename2;
            }
            var ret = checkMiWen(sqfile);
            switch (ret)
            {
                case -1:
                    return -3;
                case 0:
                    isCheck = 1;
                    return 0;
                // Reached on -2 (expired) or -3 (missing), which both trigger a fresh download
                // through GetZCM.
                default:
                    if (!GetZCM())
                    {
                        return -2;
                    }
                    int lMiWen = ZCM.Length;
                    int InputLen = taxCode.Length;
                    // Drops the tax code and 12 more leading characters and keeps the rest as
                    // ciphertext. For example, with an 18-character tax code and a 60-character
                    // ZCM, characters 30 to 59 are saved.
                    string sMiWen = ZCM.Substring(InputLen + 12, lMiWen - InputLen - 12);
                    string strDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, taxCode);
                    // The download always goes to zcm_SQ, which the file order above uses only
                    // when zcm_GXRZ and zcm_TSGX are both absent.
                    string filename3 = strDir + "\\zcm_SQ";
                    if (!Directory.Exists(strDir))
                    {
                        Directory.CreateDirectory(strDir);
                    }
                    File.WriteAllText(filename3, sMiWen);
                    Logger.Info("success GetZCM", moduleName);
                    ret = checkMiWen(filename3);
                    // After the download, -2 maps to -4 and -1 to -3, and any other result counts
                    // as success.
                    switch (ret)
                    {
                        case -2:
                            return -4;
                        case -1:
                            return -3;
                        default:
                            // With isCheck set to 1, Gxcx skips Checkzcm on later calls.
                            isCheck = 1;
                            return 0;
                    }
            }

        }

        /// <summary>
        /// Posts a query through HttpService.Post and deserialises the formatted reply. Like Quit,
        /// it maps a numeric 200 to 1 and passes the code to ErrorDispatcher. Unlike Quit, a failed
        /// precondition or any exception gives -1 with its text in lastResult.
        /// </summary>
        public int Nsrcx()
        {
            try
            {
                if (this.urlMaker == null)
                {
                    this.lastResult = ERROR_URL;
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(this.taxCode) || string.IsNullOrWhiteSpace(this.token))
                {
                    this.lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                string url = urlMaker.NSRCXURL;
                var postdata = new Dictionary<string, string>()
                {
                    {"id","nsrcx"},
                    { "cert", this.taxCode },
                    { "token", this.token },
                    { "ymbb", GetBB() },
                };
                Logger.Info("Invoke SendPostRequest", moduleName);
                string rb = HttpService.Post(url, postdata);
                string json = ResponseHelper.FormatMessage(rb);
                this.response = JsonConvert.DeserializeObject<ResponseModel>(json);
                // For this endpoint the next token is in key3 and the message is in key2.
                this.token = this.response.key3;
                this.lastResult = this.response.key2;
                int retCode;
                if (int.TryParse(this.response.key1, out retCode))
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
                    Logger.Error(string.Format("Convert error key1={0}", this.response.key1), moduleName);
                    this.lastResult = "返回代码:" + this.response.key1 + ",描述：" + this.response.key2;
                    retCode = -1;
                }

                return retCode;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                this.lastResult = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Sends contact details by GET and returns key1 as it is. The token comes from key3 and
        /// the message from key2, and a non-numeric key1 gives -1 with ERROR_CONVERT_FAIL. Nothing
        /// is caught here, so request or network exceptions reach the caller.
        /// </summary>
        public int Nsrtj(string name = "", string mail = "", string tel = "", string addr = "", string zipCode = "", string password = "")
        {
            if (this.urlMaker == null)
            {
                this.lastResult = ERROR_URL;
                return -1;
            }
            if (string.IsNullOrWhiteSpace(this.taxCode) || string.IsNullOrWhiteSpace(this.token))
            {
                this.lastResult = ERROR_TAXCODE_TOKEN;
                return -1;
            }

            string url = urlMaker.FPCXURL;
            var postdata = new Dictionary<string, string>()
                            {
                                { "name",Uri.EscapeDataString(Uri.EscapeDataString(name))},
                                { "mail", Uri.EscapeDataString(mail)},
                                { "tel", tel },
                                { "addr", Uri.EscapeDataString(Uri.EscapeDataString(addr))},
                                { "zipcode", zipCode },
                                { "cert", this.taxCode },
                                { "token", this.token },
                                { "password", password },
                                { "qybz", string.IsNullOrEmpty(password)?"0":"1"},
                                { "xgbz","1"},
								{ "ymbb", GetBB() },
								{ "_",CountNumber.Number.ToString()}
							};
            this.response = HttpHelper.SendRequest(url, postdata, null, "GET");

            this.token = this.response.key3;
            this.lastResult = this.response.key2;

            int ret = 0;
            if (int.TryParse(this.response.key1, out ret))
            {
                return ret;
            }
            else
            {
                this.lastResult = ERROR_CONVERT_FAIL;
                return -1;
            }
        }

        public int Sbqrxx()
        {
            return -1;
        }

        /// <summary>
        /// Removes one trailing slash, so "base/" becomes "base" but "base//" keeps one. It then
        /// rebuilds urlMaker and copies the base into BaseParam.gxurl. A null url throws.
        /// </summary>
        public void SetUrl(string url)
        {
            Logger.Info(string.Format("Enter SetUrl"), moduleName);
            Logger.Info(string.Format("Set url to: {0}", url), moduleName);

            this.urlBase = url.EndsWith("/") ? url.Substring(0, url.Length - 1) : url;
            BaseParam.gxurl = urlBase;
            this.urlMaker = new URLMaker(urlBase);
        }

        /// <summary>
        /// Sends cert, token, ymbb and a counter by GET. The token comes from key4 and lastResult
        /// from key2, and key1 is returned unmapped. A non-numeric key1 gives -1 with
        /// ERROR_CONVERT_FAIL. There is no catch, so exceptions propagate.
        /// </summary>
        public int Sbqrxxcx()
        {
            if (this.urlMaker == null)
            {
                this.lastResult = ERROR_URL;
                return -1;
            }
            if (string.IsNullOrWhiteSpace(this.taxCode) || string.IsNullOrWhiteSpace(this.token))
            {
                this.lastResult = ERROR_TAXCODE_TOKEN;
                return -1;
            }

            string url = urlMaker.SBQRXXCXURL;
            var postdata = new Dictionary<string, string>()
							{
								{ "cert", this.taxCode },
								{ "token", this.token },
								{ "ymbb", GetBB() },
								{ "_",CountNumber.Number.ToString()}
							};
            this.response = HttpHelper.SendRequest(url, postdata, null, "GET");
            this.token = this.response.key4;
            this.lastResult = this.response.key2;

            int ret = 0;
            if (int.TryParse(this.response.key1, out ret))
            {
                return ret;
            }
            else
            {
                this.lastResult = ERROR_CONVERT_FAIL;
                return -1;
            }

            
        }

       
        /// <summary>
        /// Calls QrgycxOld up to three times and stops at the first result of 1. Otherwise it
        /// returns the last attempt's code; for example, results -1, -1, 1 return 1 after the third
        /// call, and three -1 results return -1.
        /// </summary>
        public int Qrgycx()
        {
            try
            {
                int rc = -1;
                Logger.Info("Qrgycx开始", moduleName);

                // Each attempt reuses whatever token the previous attempt stored, since QrgycxOld
                // replaces it from each reply.
                for (int i = 0; i < 3; i++)
                {
                    Logger.Info(string.Format("QrgycxTest - try Qrgycx i={0} time", i), moduleName);
                    rc =  QrgycxOld();

                    if (rc == 1)
                    {
                        Logger.Info("Qrgycx结束 正常", moduleName);

                        return rc;
                    }
                }

                Logger.Info("Qrgycx结束 -1", moduleName);
                return rc;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                this.lastResult = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Makes one query attempt for Qrgycx. It maps a numeric 200 to 1 and passes the code to
        /// ErrorDispatcher. A failed precondition, a non-numeric key1 or any exception gives -1.
        /// </summary>
        private int QrgycxOld()
        {
            try
            {
                if (this.urlMaker == null)
                {
                    this.lastResult = ERROR_URL;
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(this.taxCode) || string.IsNullOrWhiteSpace(this.token))
                {
                    this.lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                string url = urlMaker.QRGYCXURL;
                var postdata = new Dictionary<string, string>()
                {
                    { "cert", this.taxCode },
                    { "token", this.token },
                    { "ymbb", GetBB() },
                    { "rznf", "" },
                    {"id","qrgycx"}
							};
                Logger.Info("Invoke SendPostRequest", moduleName);
                string rb = HttpService.Post(url, postdata);
                string json = ResponseHelper.FormatMessage(rb);
                this.response = JsonConvert.DeserializeObject<ResponseModel>(json);
                // For this endpoint the token is in key4 and the message in key3. Only the
                // parse-failure text uses key2.
                this.token = this.response.key4;
                this.lastResult = this.response.key3;

                int retCode;
                if (int.TryParse(this.response.key1, out retCode))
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
                    Logger.Error(string.Format("Convert error key1={0}", this.response.key1), moduleName);
                    this.lastResult = "返回代码:" + this.response.key1 + ",描述：" + this.response.key2;
                    retCode = -1;
                }

                return retCode;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                this.lastResult = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Collects the invoice rows matching the filters into lastResult, rows separated by ';'
        /// and fields by ','. It fetches the first page, then one request per further page, each
        /// with a fresh header and the token from the previous reply. It returns 1 on success and
        /// -1 on failure. If at least one page was read and a later step throws, it returns 12321
        /// with the rows gathered so far.
        /// </summary>
        public int Gxcx(string fpdm = "", string fphm = "", string kprq_q = "", string kprq_z = "", string xfsbh = "",
            int glzt = -1, int gxzt = 0, int fpzt = -1, int fplx = -1)
        {
            int pageCount = 0;
            StringBuilder sbInvoice = new StringBuilder();
            int rc = 1;
            try
            {

                Logger.Info("Enter Gxcx", moduleName);
 
                if (this.urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);
                    this.lastResult = ERROR_URL;
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(this.taxCode) || string.IsNullOrWhiteSpace(this.token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);
                    this.lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                // The authorisation check runs once per instance; any failure of Checkzcm stops
                // the query with -1, and its specific reason is left in lastResult.
                if (isCheck == 0)
                {
                    if (Checkzcm() != 0)
                        return -1;
                }
				// Types 1 to 9 are sent with two digits, so 3 becomes "03". The default -1 and
				// values of 10 or more go unchanged.
				string fplxParam = fplx.ToString();
                if (fplx > 0 && fplx < 10)
                    fplxParam = "0" + fplx;
 
                string url = urlMaker.GXCXURL;
                // An encoded paging block sent as it stands. Only mcfp is spliced in, as the
                // iDisplayLength value, so the first request asks for pages of mcfp rows.
                string aoDataString = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A15%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A"+System.Convert.ToString(mcfp)+"%7D%2C%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22mDataProp_11%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22mDataProp_12%22%2C%22value%22%3A12%7D%2C%7B%22name%22%3A%22mDataProp_13%22%2C%22value%22%3A13%7D%2C%7B%22name%22%3A%22mDataProp_14%22%2C%22value%22%3A14%7D%5D";

                var postdata = new Dictionary<string, string>()
                {
                    {"id","dkgxquery"},
                    { "fpdm", fpdm },
                    { "fphm", fphm },
                    { "rq_q", kprq_q },
                    { "rq_z", kprq_z },
                    { "xfsbh", xfsbh },
                    { "rzzt", gxzt.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                    { "glzt", glzt.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                    { "fpzt", fpzt.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                    { "fplx", fplxParam},
                    { "cert", this.taxCode },
                    { "token", this.token },
                    { "ymbb",GetBB() },
                    { "aoData",aoDataString}
                };
                Logger.Info("Invoke SendPostRequest", moduleName);
                //调用并返回
                var header = hebei_getheader(taxCode, token);
                if (header.Item1 != 0)
                {
                    lastResult = "服务返回header为空或格式不正确";
                    return -1;
                }
                string rb = HttpService.GXCX_Post(url, postdata, header.Item2);
                string json = ResponseHelper.FormatMessage(rb);
                this.dataResponse = JsonConvert.DeserializeObject<ResponseDataModel>(json);
                // Only the first page is checked for a "200" key1. Any other value returns -1 with
                // key2 as the message.
                if (dataResponse.key1 != "200")
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse.key1), moduleName);
                    this.lastResult = dataResponse.key2;
                    return -1;
                }
                foreach (var ItemFp in dataResponse.key3.aaData)
                {
                    


                    // Skips the first column and the last two of each row. For example, a row of 6
                    // values [a,b,c,d,e,f] yields "b,c,d;" once the trailing comma is swapped for
                    // ';'.
                    for(int ii=1;ii<ItemFp.Count-2;ii++)
                    {
                        sbInvoice.AppendFormat("{0},", ItemFp[ii]);

                    }
                    sbInvoice.Remove(sbInvoice.Length - 1, 1);
                    sbInvoice.Append(";");
                }

                Logger.Info("totlaFP:" + dataResponse.key3.iTotalRecords, moduleName);

                // Integer division gives the number of further pages. For example, 25 records with
                // mcfp 10 give pageCount 2, and 5 records give 0, so no paging loop runs.
                pageCount = dataResponse.key3.iTotalRecords / mcfp;

                Logger.Info("fycount:" + pageCount, moduleName);

                if (dataResponse.key3.iTotalRecords > mcfp)
                {
                    for (int requestPage = 1; requestPage <= pageCount; requestPage++)
                    {
                        // Each page request uses the token from the previous reply's key2.
                        this.token = this.dataResponse.key2;
                        // Rebuilds the paging block with sEcho 2*requestPage+1, iDisplayStart
                        // mcfp*requestPage and iDisplayLength mcfp. For example, with mcfp 10,
                        // page 2 sends 5, 20 and 10.
                        aoDataString = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A"+System.Convert.ToString(2*requestPage+1)+"%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A15%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22";
                        aoDataString=aoDataString+ "iDisplayStart%22%2C%22value%22%3A" + System.Convert.ToString(mcfp * requestPage) + "%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A" + System.Convert.ToString(mcfp) + "%7D%2C";
                        aoDataString += "%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%2C%7B%22name%22%3A%22mDataProp_11%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22mDataProp_12%22%2C%22value%22%3A12%7D%2C%7B%22name%22%3A%22mDataProp_13%22%2C%22value%22%3A13%7D%2C%7B%22name%22%3A%22mDataProp_14%22%2C%22value%22%3A14%7D%5D";
                        Logger.Info("aodata:" + aoDataString, moduleName); 
                        postdata = new Dictionary<string, string>()
                        {
                              {"id","dkgxquery"},
                                { "fpdm", fpdm },
                            { "fphm", fphm },
                            { "rq_q", kprq_q },
                            { "rq_z", kprq_z },
                            { "xfsbh", xfsbh },
                            { "rzzt", gxzt.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                            { "glzt", glzt.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                            { "fpzt", fpzt.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                            { "fplx", fplxParam },
                            { "cert", this.taxCode },
                            { "token", this.token },
                            { "ymbb",GetBB() },
                            { "aoData",aoDataString}
                        };
                        Logger.Info("Invoke SendPostRequest", moduleName);
                        url = urlMaker.GXCXURL;
                        header = hebei_getheader(taxCode, token);
                        if (header.Item1 != 0)
                        {
                            lastResult = "服务返回header为空或格式不正确";
                            return -1;
                        }
                        rb =  HttpService.GXCX_Post(url, postdata, header.Item2);

                        json = ResponseHelper.FormatMessage(rb);
                        // Later pages are not checked for key1 "200"; their rows are appended as
                        // they arrive.
                        this.dataResponse = JsonConvert.DeserializeObject<ResponseDataModel>(json);

                        foreach (var ItemFp in dataResponse.key3.aaData)
                        {

                            
                            for (int ji = 1; ji < ItemFp.Count - 2; ji++)
                            {
                                sbInvoice.AppendFormat("{0},", ItemFp[ji]);

                            }
                            sbInvoice.Remove(sbInvoice.Length - 1, 1);
                            sbInvoice.Append(";");
                        }
                        Logger.Info("page:" + requestPage + " over", moduleName);
                    }
                }
                

            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                this.lastResult = ex.Message;
                // When pageCount is still 0 the failure came before any paging, so -1 is returned.
                // Otherwise rc becomes 12321 and the rows gathered so far are still published
                // below.
                if ( pageCount == 0)
                {
                    return -1;
                }
                else
                    // 查询有记录返回，但是后面查询过程中异常，返回正常数据
                    rc = 12321;

            }

            // Removes the ';' after the last row, so "b,c,d;x,y;" becomes "b,c,d;x,y".
            if (sbInvoice.Length > 0)
            {
                sbInvoice.Remove(sbInvoice.Length - 1, 1);
            }
            lastResult = sbInvoice.ToString();
            Logger.Info(string.Format("retCode: {0}", dataResponse.key1), moduleName);
            // The final token is taken from the last reply that was successfully deserialised.
            this.token = this.dataResponse.key2;
            // With a single page, the status is taken from key1, which is "200" at this point,
            // mapped to 1 and sent to ErrorDispatcher. The multi-page path keeps rc as 1, or 12321
            // after an exception.
            if (pageCount == 0)
            {
                if (!int.TryParse(this.dataResponse.key1, out rc))
                {
                    Logger.Error(string.Format("Convert error key1={0}", this.dataResponse.key1), moduleName);
                    this.lastResult = dataResponse.key2;
                    return -1;
                }
                Logger.Info("retCode: " + rc, moduleName);

                if (rc == 200)
                {
                    rc = 1;
                }

                ErrorDispatcher(rc);

            }

            return rc;
        }
 
    }
}
