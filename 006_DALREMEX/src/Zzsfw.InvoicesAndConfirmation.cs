/*
 * Sends the invoice query, confirmation, download and statistics commands of the partial Zzsfw
 * class to endpoints that urlMaker supplies. Each reply becomes an integer code plus a text in
 * lastResult. The commands read the shared taxCode and token, and each one that sends its own
 * request copies the token returned in the reply back into token, so the next command goes out
 * with the newest one. Replies are kept in response or dataResponse, which GetKey can read back by
 * property name. Gxtj, Qrgx, Qrhz and Download first call QueryMM and run functions from
 * zzsfpV1.0.js to build ts, publickey or sign values. Qrhz stores a signature that Qrgx later
 * sends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using System.Dynamic;
using System.Data;
using DALREMEX.Definition;
using DALREMEX.WebUtils;
using NPOI.SS.Formula;
using System.Reflection;
using Microsoft.Win32;
using System.IO;
namespace DALREMEX
{
    /// <summary>
	/// The Zzsfw 
    /// </summary>
    public partial class Zzsfw : IZzsfw
    {
		/// <summary>
		/// The Go method do query
		/// </summary>
		/// <param name="ssq">税款所属期</param>
        /// <returns></returns>
        public int Qrxx(string ssq)
        {
            // Checks urlMaker first, then taxCode and token, and returns -1 with a fixed message
            // in lastResult if either check fails, so no request goes out without a URL or
            // credentials.
            try
            {
                Logger.Info("Enter Qrxx", moduleName);

                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);

                    lastResult = ERROR_URL;
                    return -1;
                }

                if (String.IsNullOrWhiteSpace(taxCode) || String.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);

                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
				
                string url = urlMaker.FPGXURL;
                Dictionary<string, string> reqParams = new Dictionary<string, string>
				{
					{ "id",   "queryqrxx"},						//查询确认信息
					{ "ssq",  ssq},
					{ "key1", taxCode},                       //ca的税号
					{ "key2", token},                         //访问ca服务器后得到的token
					{ "ymbb", GetBB() },  					//页面版本
					{ "_", CountNumber.Number.ToString()}
				};

                Logger.Info("Invoke SendPostRequest", moduleName);

                // The reply is read with the status code in key1 and the new token in key3.
                response = HttpHelper.SendRequest(url, reqParams, null, "GET");
                Logger.Info(string.Format("retCode: {0}", response.key1), moduleName);
                // The token is copied before the code is parsed, so a reply with a non-numeric
                // key1 still refreshes the token even though int.Parse then throws and the catch
                // returns -1.
                token = response.key3;

                int retCode = int.Parse(response.key1);
                // ErrorDispatcher runs for every parsed code, success or not, and the raw code is
                // returned unchanged.
                ErrorDispatcher(retCode);
                return retCode;
            }
            catch (Exception e)
            {
                // Any failure, including a network error or a non-numeric key1, ends here with the
                // message in lastResult and -1 as the result.
                Logger.Error(e, moduleName);

                lastResult = e.Message;
                return -1;
            }
        }

		/// <summary>
		/// The Go method getKey
		/// </summary>
		/// <param name="i">_description</param>
		/// <returns></returns>
        public string GetKey(int i)
        {
            // Reads the property named key plus the number from the last stored response, so
            // GetKey(3) returns response.key3 as a string; dataResponse is never read here.
            try
            {
                Logger.Info("Enter GetKey(" + i + ")", moduleName);

                Type type = this.response.GetType();
                string tName = string.Format("key{0}", i);
                // If no property has that name, GetProperty yields null and the GetValue call
                // throws; the catch then returns null, as it does when no response has been stored
                // yet.
                string value = Convert.ToString(type.GetProperty(tName).GetValue(this.response, null));
                Logger.Info("Value = " + value, moduleName);

                return value;
            }
            catch (Exception e)
            {
                Logger.Error(e, moduleName);
                lastResult = e.Message;
                return null;
            }
        }

		/// <summary>
		/// The Go method getVersion
		/// </summary>
        /// <returns></returns>
        public string GetVersion()
        {
            // Fetches cookies.js under urlBase and returns the text between the first and last
            // double quote in the part before the first semicolon; for a script starting with
            // x="ab"; the result is ab.
            try
            {
                WebClient webClient = new WebClient();
                string scriptUrl = string.Format("{0}/js/cookies.js", urlBase);
                string js = webClient.DownloadString(scriptUrl);
                // With no semicolon IndexOf gives -1 and Substring throws; with fewer than two
                // quotes the copy length is -1 and Substring throws too; either way the catch
                // returns an empty string.
                string paramQGF = js.Substring(0, js.IndexOf(";", StringComparison.Ordinal));
                int quotationPos1 = paramQGF.IndexOf("\"", StringComparison.Ordinal);
                int quotationPos2 = paramQGF.LastIndexOf("\"", StringComparison.Ordinal);
                int copyLen = quotationPos2 - quotationPos1 - 1;
                string result = paramQGF.Substring(quotationPos1 + 1, copyLen);
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Queries invoices through FPCXURL with a POST and flattens the returned table rows into
        /// lastResult; empty filter arguments are sent as empty values and cxfw defaults to 0.
        /// </summary>
        public int FpcxEx(string kprq_q = "", string kprq_z = "", string fphm = "", string fpdm = "",string cxfw="0")
        {
            try
            {
                Logger.Info("Enter Fpcx", moduleName);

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

                string url = urlMaker.FPCXURL;

                Dictionary<string, string> reqParams = new Dictionary<string, string>
    			{
    				{ "kprq_q",   kprq_q},   //开始日期                     
                    { "kprq_z",   kprq_z},  //结束日期
                    { "fphm",   fphm},    //发票号码
                    { "fpdm",   fpdm},    //发票代码
                    { "cxfw",   cxfw},    //查询范围
                    { "cert", taxCode }, //ca的税号
    				{ "token", token},   //访问ca服务器后得到的token
    				{ "ymbb", GetBB() },  //页面版本
    				{ "_", CountNumber.Number.ToString()}
    			};

                Logger.Info("Invoke SendPostRequest", moduleName);
                // The reply's key3 holds a table whose aaData rows are lists, key2 carries the new
                // token and key1 the status.
                dataResponse = HttpHelper.SendDataRequest(url, null, reqParams, "POST");
                StringBuilder dataResult = new StringBuilder();
                // Column 0 of each row is skipped, the remaining columns are joined with '=' and
                // rows with ';'. For rows [x,a,b] and [y,c] the text grows to a=b; then a=b;c; and
                // the final trim leaves a=b;c.
                foreach (var recordData in dataResponse.key3.aaData)
                {
                    for (int i = 1; i < recordData.Count; i++)
                    {
                        dataResult.AppendFormat("{0}=",recordData[i]);
                    }
                    // Removes the '=' after the last column before the row separator is appended.
                    dataResult.Remove(dataResult.Length - 1, 1);
                    dataResult.Append(";");
                }

                // Drops the trailing ';'; with no rows the builder is empty and the guard avoids
                // removing from an empty string.
                if (dataResult.Length > 0)
                    dataResult.Remove(dataResult.Length - 1, 1);
                Logger.Info("Convert raw data to : " + dataResult.ToString(), "");
                lastResult = dataResult.ToString();

                // The token is taken only after the rows are flattened, so an exception while
                // reading them leaves the old token in place.
                token = dataResponse.key2;

                int retCode;
                // TryParse is used instead of Parse: a non-numeric key1 is logged and yields -1
                // while lastResult keeps the flattened rows.
                bool convertRet = Int32.TryParse(dataResponse.key1, out retCode);
                if (convertRet)
                {
                    Logger.Info("retCode: " + retCode, moduleName);

                    // Unlike Qrxx, a numeric code is returned without going through
                    // ErrorDispatcher.
                    return retCode;
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse.key1), moduleName);

                    ErrorDispatcher(retCode);
                    return -1;
                }

            }
            catch (Exception e)
            {
                Logger.Error(e, moduleName);

                lastResult = e.Message;
                return -1;
            }
        }
        /// <summary>
        /// Fetches confirmation results for the state in qrzt from QRGXURL and flattens them like
        /// FpcxEx, except that rows are joined with '~'.
        /// </summary>
        public int Qrjg(int qrzt,string ssq)
        {
            try
            {
                Logger.Info("Enter Qrjg", moduleName);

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

                string url = urlMaker.QRGXURL;
                
                // InvariantCulture keeps qrzt's digits and any minus sign independent of the
                // machine's culture; aoData is a fixed, already percent-encoded value that does
                // not depend on any argument.
                Dictionary<string, string> reqParams = new Dictionary<string, string>
				{
					{ "id",   "queryqrjg"},						        //确认结果
                    { "qrzt",   qrzt.ToString(CultureInfo.InvariantCulture)},//确认结果
                    { "key1", taxCode},                                 //税控编码
					{ "key2", token},                                   //访问ca服务器后得到的token
					{ "ymbb", GetBB() },  					            //页面版本
                    { "aoData",                                         
                    "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22iColumns%22%2C%22value%22%3A11%7D%2C%7B%22name%22%3A%22sColumns%22%2C%22value%22%3A%22%2C%2C%2C%2C%2C%2C%2C%2C%2C%2C%22%7D%2C%7B%22name%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A5000%7D%2C%7B%22name%22%3A%22mDataProp_0%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22mDataProp_1%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22mDataProp_2%22%2C%22value%22%3A2%7D%2C%7B%22name%22%3A%22mDataProp_3%22%2C%22value%22%3A3%7D%2C%7B%22name%22%3A%22mDataProp_4%22%2C%22value%22%3A4%7D%2C%7B%22name%22%3A%22mDataProp_5%22%2C%22value%22%3A5%7D%2C%7B%22name%22%3A%22mDataProp_6%22%2C%22value%22%3A6%7D%2C%7B%22name%22%3A%22mDataProp_7%22%2C%22value%22%3A7%7D%2C%7B%22name%22%3A%22mDataProp_8%22%2C%22value%22%3A8%7D%2C%7B%22name%22%3A%22mDataProp_9%22%2C%22value%22%3A9%7D%2C%7B%22name%22%3A%22mDataProp_10%22%2C%22value%22%3A10%7D%5D"
                    },
					{ "_", CountNumber.Number.ToString()}
				};

                Logger.Info("Invoke SendPostRequest", moduleName);

                dataResponse = HttpHelper.SendDataRequest(url, null, reqParams, "POST");
                // Here the token is replaced before the rows are read, so it survives a failure
                // while flattening.
                token = dataResponse.key2;
                StringBuilder dataResult = new StringBuilder();
                foreach (var recordData in dataResponse.key3.aaData)
                {
                    for (int i = 1; i < recordData.Count; i++)
                    {
                        dataResult.AppendFormat("{0}=", recordData[i]);
                    }
                    dataResult.Remove(dataResult.Length - 1, 1);
                    // Rows are separated by '~' here but by ';' in FpcxEx, so callers must split
                    // each method's output by its own separator.
                    dataResult.Append("~");
                }
                if (dataResult.Length > 0)
                    dataResult.Remove(dataResult.Length - 1, 1);
                lastResult = dataResult.ToString();
                int retCode;
                bool convertRet = Int32.TryParse(dataResponse.key1, out retCode);
                if (convertRet)
                {
                    Logger.Info("retCode: " + retCode, moduleName);
                    return retCode;
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", dataResponse.key1), moduleName);
                    ErrorDispatcher(retCode);
                    return -1;
                }

            }
            catch (Exception e)
            {
                Logger.Error(e, moduleName);

                lastResult = e.Message;
                return -1;
            }
        }
		/// <summary>
		/// Lsqrxx
		/// </summary>
		/// <param name="ssq">税款所属期</param>
        public int Lsqrxx(string ssq)
		{
			// Same guards as Qrxx, then a GET to QRGYCXURL; key2 of the reply becomes lastResult
			// whether or not the code parses.
			try
			{
				Logger.Info("Enter Lsqrxx", moduleName);

				if (urlMaker == null)
				{
					Logger.Warning("urlMaker is null", moduleName);

					lastResult = ERROR_URL;
					return -1;
				}

				if (String.IsNullOrWhiteSpace(taxCode) || String.IsNullOrWhiteSpace(token))
				{
					Logger.Warning("taxCode or token is null or empty", moduleName);

					lastResult = ERROR_TAXCODE_TOKEN;
					return -1;
				}
				
				string url = urlMaker.QRGYCXURL;
				Dictionary<string, string> reqParams = new Dictionary<string, string>
				{
					{ "id",   "querylsqrxx"},						//查询流水确认信息
					{ "ssq",    ssq},
					{ "key1", taxCode},                       //ca的税号
					{ "key2", token},                         //访问ca服务器后得到的token
					{ "ymbb", GetBB() },  					//页面版本
					{ "_", CountNumber.Number.ToString()}
				};

                Logger.Info("Invoke SendPostRequest", moduleName);

                response = HttpHelper.SendRequest(url, reqParams, null, "GET");
                token = response.key3;
                lastResult = response.key2; //返回信息  
                int retCode;
                bool convertRet = Int32.TryParse(response.key1, out retCode);
                if (convertRet)
                {
                    Logger.Info("retCode: " + retCode, moduleName);

                    // A numeric code is returned as is, without ErrorDispatcher.
                    return retCode;
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);

                    ErrorDispatcher(retCode);
                    return -1;
                }
            }
            catch (Exception e)
			{
				Logger.Error(e, moduleName);

				lastResult = e.Message;
                return -1;
			}
        }

		/// <summary>
		/// Gxtj
		/// </summary>
		/// <param name="fpdm">发票代码</param>
		/// <param name="fphm">发票号码</param>		
		/// <param name="kprq">开票日期</param>
		/// <param name="zt">作废标识</param>
		/// <param name="yxse">金额</param>
        public int Gxtj(string fpdm, string fphm, string kprq, string zt, string yxse)
		{
			// Submits one invoice update: after the usual guards it may run Checkzcm, computes a
			// sign over the invoice fields, posts the form with headers from hebei_getheader and
			// maps the reply code.
			try
			{
				Logger.Info("Enter Gxtj", moduleName);

				if (urlMaker == null)
				{
					Logger.Warning("urlMaker is null", moduleName);

					lastResult = ERROR_URL;
					return -1;
				}

				if (String.IsNullOrWhiteSpace(taxCode) || String.IsNullOrWhiteSpace(token))
				{
					Logger.Warning("taxCode or token is null or empty", moduleName);

					lastResult = ERROR_TAXCODE_TOKEN;
					return -1;
				}

                /*加签*/
                if (0 == isCheck)
                {
                    // This step runs only when isCheck is 0; any nonzero result from Checkzcm ends
                    // the submission with -1 without this method setting lastResult.
                    if (0 != Checkzcm())
                    {
                        return -1;
                    }
                }
                string url = urlMaker.QUERYMMURL;
                string type = "02";
                Logger.Info("Invoke QueryMM", moduleName);
                // Type 02 is passed to QueryMM here, while Qrgx, Qrhz and Download pass 06; the
                // tuple's Item2 and Item3 feed the script call below.
                var res = QueryMM(url, type);
				var scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
				// The script is read from the application base directory on every call; a missing
				// file throws and the catch returns -1.
				var script_content = File.ReadAllText(scriptPath);

                if (res.Item3 != "")
                {
                    // checkInvConf runs only when QueryMM returned a non-empty Item3; its result
                    // is written to the log.
                    string key = ExecuteScript(string.Format("{0}({1},{2},{3},{4},{5})",
                     "checkInvConf",
                     ToScriptLiteral(taxCode),
                     ToScriptLiteral(token),
                     ToScriptLiteral(res.Item2),
                     ToScriptLiteral(""),
                     ToScriptLiteral(res.Item3)),
                     script_content);
                    Logger.Info("publickey:" + key, moduleName);
                }
                // The field order is fixed: code, number, date, flag, amount. With fpdm A1, fphm
                // B2, kprq C3, zt 0 and yxse 5 the text is A1B2C305, so any change in order or
                // formatting of these arguments changes sign.
                string sourceStr = fpdm + fphm + kprq + zt + yxse;//发票代码  发票号码 开票日期 作废标识 有效税额
                // jm_md5 from the script computes the sign value; ToScriptLiteral quotes and
                // escapes the text so quotes inside the arguments cannot break the call
                // expression.
                string sign = ExecuteScript(string.Format("{0}({1})", "jm_md5", ToScriptLiteral(sourceStr)), script_content);
                /*加签*/

                url = urlMaker.GXTJURL;
                 Dictionary<string, string> reqParams = new Dictionary<string, string>
				{
					{ "id",   "dkgxcommit"},						//信息更新数据提交
					{ "fphm", fphm},	//发票号码
					{ "fpdm", fpdm},	//发票代码
					{ "kprq", kprq},	//开票日期
					{ "zt", zt},		//作废标识
					{ "yxse", yxse},		//金额
					{ "cert", taxCode},                       //ca的税号
					{ "token", token},                         //访问ca服务器后得到的token
					{ "ymbb", GetBB() },  					//页面版本
                    { "sign", sign},
					{ "_", CountNumber.Number.ToString()}
				};
                Logger.Info("Invoke SendPostRequest", moduleName);
                // hebei_getheader must report 0 in Item1; any other value stops the submission
                // before anything is posted.
                var header = hebei_getheader(taxCode, token);
                if (header.Item1 != 0)
                {
                    lastResult = "服务返回header为空或格式不正确";
                    return -1;
                }
                // This request goes through HttpService with custom headers instead of HttpHelper,
                // so the raw text is normalised by ResponseHelper and deserialised here.
                string responseString = HttpService.GXCX_Post(url, reqParams, header.Item2);
                string formatStr = ResponseHelper.FormatMessage(responseString);

                #region org
                response = JsonConvert.DeserializeObject<ResponseModel>(formatStr);
				// In this reply key2 holds the token.
				token = response.key2;

				int retCode;
				bool convertRet = Int32.TryParse(response.key1, out retCode);
				if (convertRet)
				{
					Logger.Info("retCode: " + retCode, moduleName);
					// A code of 200 is mapped to 1 before ErrorDispatcher, so callers receive 1 in
					// place of 200.
					if (retCode == 200) //南宁流程
					{
						retCode = 1;
					}

					ErrorDispatcher(retCode);
					return retCode;
				}
				else
				{
					Logger.Error(string.Format("Convert error key1={0}",response.key1), moduleName);

					// Of the non-numeric codes only n4100004 gets its own handling: it becomes
					// -10000 and goes through ErrorDispatcher. Any other value leaves key2 in
					// lastResult and returns -1.
					if (response.key1 == "n4100004")
					{//有待写好的手工报送数据
						Logger.Info("retCode: " + response.key1, moduleName);
						retCode = -10000;
						ErrorDispatcher(retCode);
					}
					else
					{
						lastResult = response.key2;
						retCode = -1;
					}
					return retCode;
				}
				#endregion
				
            }
            catch (Exception e)
            {
                Logger.Error(e, moduleName);

                lastResult = e.Message;
				return -1;
            }
        }
		/// <summary>
		/// Hqssq
		/// </summary>
        public int Hqssq()
		{
			// Fetches the period value through HQSSQURL, sending only cert, token and ymbb,
			// posting via HttpService and parsing the normalised JSON here.
			try
			{
				Logger.Info("Enter Hqssq", moduleName);

				if (urlMaker == null)
				{
					Logger.Warning("urlMaker is null", moduleName);

					lastResult = ERROR_URL;
					return -1;
				}

				if (String.IsNullOrWhiteSpace(taxCode) || String.IsNullOrWhiteSpace(token))
				{
					Logger.Warning("taxCode or token is null or empty", moduleName);

					lastResult = ERROR_TAXCODE_TOKEN;
					return -1;
				}

				string url = urlMaker.HQSSQURL;
                Dictionary<string, string> reqParams = new Dictionary<string, string>()
                {
					{ "cert", taxCode},                       //ca的税号
					{ "token", token},                         //访问ca服务器后得到的token
					{ "ymbb", GetBB() },  					//页面版本
                };

                Logger.Info("Invoke SendPostRequest", moduleName);

                string responseString = HttpService.Post(url, reqParams);
                string formatStr = ResponseHelper.FormatMessage(responseString);
                response = JsonConvert.DeserializeObject<ResponseModel>(formatStr);
                token = response.key2;
                // key3 is the payload here, while key2 carries the token.
                lastResult = response.key3; //返回信息 
                int retCode;
                bool convertRet = Int32.TryParse(response.key1, out retCode);
                if (convertRet)
                {
                    Logger.Info("retCode: " + retCode, moduleName);
                    // As in Gxtj, 200 becomes 1 before ErrorDispatcher.
                    if (retCode == 200) //南宁流程
                    {
                        retCode = 1;
                    }
                    ErrorDispatcher(retCode);
                    return retCode;
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);

                    // For a non-numeric code, key1 and key2 are combined, so key1 E1 and key2 fail
                    // give 返回代码:E1,描述：fail.
                    lastResult = "返回代码:" + response.key1 + ",描述：" + response.key2;
                    retCode = -1;
                    return retCode;
                }
			}
			catch (Exception e)
			{
				Logger.Error(e, moduleName);

				lastResult = e.Message;
				return -1;
			}
		}

        /// <summary>
        /// Commits the confirmation by preparing ts and publickey and handing the parameters to the
        /// overload that takes a dictionary.
        /// </summary>
        public int Qrgx(string ssq, string ljhzxx, string bchzxx)
        {
            // Unlike the other commands, this method has no urlMaker or token guard of its own;
            // a failure before the dictionary overload (no urlMaker, no script file, a failed
            // key lookup) ends in the catch below with -1 and the message in lastResult.
            try
            {
                if (0 == isCheck)
                {
                    if (0 != Checkzcm())
                    {
                        return -1;
                    }
                }
                string url = urlMaker.QUERYMMURL;
                string type = "06";
                Logger.Info("Invoke QueryMM", moduleName);
                // Item2 of the QueryMM tuple is sent as ts and the ck result as publickey; if
                // Item3 is empty, ck is skipped and publickey is sent empty.
                var res = QueryMM(url, type);
                string key = "";
				var scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
				var script_content = File.ReadAllText(scriptPath);
				Logger.Info("path:" + scriptPath, moduleName);
				if (res.Item3 != "")
                {
                    // ck takes taxCode, ts, an empty string, Item3 and token in that order, unlike
                    // checkInvConf in Gxtj, which takes the token second.
                    key = ExecuteScript(string.Format("{0}({1},{2},{3},{4},{5})",
                     "ck",
                     ToScriptLiteral(taxCode),
                     ToScriptLiteral(res.Item2),
                     ToScriptLiteral(""),
                     ToScriptLiteral(res.Item3),
                     ToScriptLiteral(token)),
                     script_content);
                    Logger.Info("publickey:" + key, moduleName);
                }
                // signature is the shared field last set by Qrhz from its reply, so Qrhz has to
                // run first for this commit to carry a current value.
                Dictionary<string, string> reqParams = new Dictionary<string, string>
                {
                    { "id",   "commitqrxx"},						//确认结果
                    { "cert", taxCode},                       //ca的税号
                    { "token", token},                         //访问ca服务器后得到的token
                    { "signature", signature},                         //数据加密签名
                    { "ymbb", GetBB() },  					//页面版本
                    { "ts", res.Item2},
                    { "publickey", key},
                    { "_", CountNumber.Number.ToString()}
                };
                // The send itself is left to the dictionary overload, and its return value is
                // passed through unchanged.
                return Qrgx(reqParams);
            }
            catch (Exception e)
            {
                Logger.Error(e, moduleName);

                lastResult = e.Message;
                return -1;
            }
        }
        /// <summary>
        /// Qrhz
        /// </summary>
        /// <param name="ssq">税款所属期</param>
        public int Qrhz(string ssq)
        {
            // Queries the confirmation summary with the same guards and the same QueryMM type 06
            // and ck steps as Qrgx, then a POST to QRGXURL.
            try
            {
                Logger.Info("Enter Qrhz", moduleName);

                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);

                    lastResult = ERROR_URL;
                    return -1;
                }

                if (String.IsNullOrWhiteSpace(taxCode) || String.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);

                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }
                string query_url = urlMaker.QUERYMMURL;
                string type = "06";
                Logger.Info("Invoke QueryMM", moduleName);
                var res = QueryMM(query_url, type);
                string key = "";
                var scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
                var script_content = File.ReadAllText(scriptPath);
                Logger.Info("path:" + scriptPath, moduleName);
                if (res.Item3 != "")
                {
                    key = ExecuteScript(string.Format("{0}({1},{2},{3},{4},{5})",
                     "ck",
                     ToScriptLiteral(taxCode),
                     ToScriptLiteral(res.Item2),
                     ToScriptLiteral(""),
                     ToScriptLiteral(res.Item3),
                     ToScriptLiteral(token)),
                     script_content);
                    Logger.Info("publickey:" + key, moduleName);
                }
                string url = urlMaker.QRGXURL;

                Dictionary<string, string> reqParams = new Dictionary<string, string>
				{
					{ "id",   "queryqrhz"},						    //查询确认汇总

					{ "cert", taxCode},                                //ca的税号
					{ "token", token},                                 //访问ca服务器后得到的token
					{ "ymbb", GetBB() },  					            //页面版本
                    { "ts", res.Item2},
                    { "publickey", key},
					{ "_", CountNumber.Number.ToString()}
				};
                Logger.Info("Invoke SendPostRequest", moduleName);

                response = HttpHelper.SendRequest(url, null, reqParams, "POST");
                // The token comes from key3 in this reply.
                token = response.key3;

				string message = response.key2; //返回信息
				// key2 carries the message with the signature after a '*'; only the last part is
				// taken, so abc*d*XYZ sets signature to XYZ and lastResult to abc*d.
				string[] parts = message.Split(new char[]{'*'});
				// With no '*' the previous signature is kept, and the Replace removes text only if
				// that old value follows a '*' in the message; a null key2 makes Split throw,
				// which ends in the catch.
				if(parts.Length>1)
				{
					signature = parts[parts.Length-1];					//sign写入signature
				}
				lastResult = message.Replace("*"+signature,""); //返回信息 

                int retCode;
                bool convertRet = Int32.TryParse(response.key1, out retCode);
                if (convertRet)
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
            catch (Exception e)
            {
                Logger.Error(e, moduleName);

                lastResult = e.Message;
                return -1;
            }
        }

		/// <summary>
		/// Download
		/// </summary>
		/// <param name="kprq_q">开票日期起</param>
		/// <param name="kprq_z">开票日期止</param>
		/// <param name="xfsbh">销方识别号</param>
		/// <param name="gxzt">勾选状态</param>
        public int Download(string kprq_q, string kprq_z,string xfsbh = "",string gxzt = "0")
		{
			// Requests an invoice download in two steps: a HELLO request to DOWNLOADURL and, when
			// that returns 1, a second request that sends the returned key2 as randomKey.
			try
			{
				Logger.Info("Enter Download", moduleName);

				if (urlMaker == null)
				{
					Logger.Warning("urlMaker is null", moduleName);

					lastResult = ERROR_URL;
					return -1;
				}

				if (String.IsNullOrWhiteSpace(taxCode) || String.IsNullOrWhiteSpace(token))
				{
					Logger.Warning("taxCode or token is null or empty", moduleName);

					lastResult = ERROR_TAXCODE_TOKEN;
					return -1;
				}
                /*调用查密码调取key*/
                if (0 == isCheck)
                {
                    if (0 != Checkzcm())
                    {
                        return -1;
                    }
                }
                string url = urlMaker.QUERYMMURL;
                string type = "06";
                Logger.Info("Invoke QueryMM", moduleName);
                var res = QueryMM(url, type);
                string key = "";
				var scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
				var script_content = File.ReadAllText(scriptPath);
				Logger.Info("path:" + scriptPath, moduleName);
				if (res.Item3 != "")
                {
                    key = ExecuteScript(string.Format("{0}({1},{2},{3},{4},{5})",
                     "ck",
                     ToScriptLiteral(taxCode),
                     ToScriptLiteral(res.Item2),
                     ToScriptLiteral(""),
                     ToScriptLiteral(res.Item3),
                     ToScriptLiteral(token)),
                     script_content);
                    Logger.Info("publickey:" + key, moduleName);
                }

                url = urlMaker.DOWNLOADURL;
				// The dates depend on gxzt matching the exact text ('0') or ('1'). kprq_q and
				// kprq_z get the caller's dates only for ('0'), and hxrq_q and hxrq_z only for
				// ('1'). Every other case gets today's date as yyyy-MM-dd.
				Dictionary<string, string> reqParams = new Dictionary<string, string>
				{
                    { "cert",taxCode},
                    { "type","HELLO"},
					{ "token", token},                         //访问ca服务器后得到的token
                    { "kprq_q",   gxzt == "('0')"?kprq_q:DateTime.Now.ToString("yyyy-MM-dd")},      //开始日期
                    { "kprq_z",   gxzt == "('0')"?kprq_z:DateTime.Now.ToString("yyyy-MM-dd")},     //结束日期    
                    { "hxrq_q",   gxzt == "('1')"?kprq_q:DateTime.Now.ToString("yyyy-MM-dd")},      //开始日期
                    { "hxrq_z",   gxzt == "('1')"?kprq_z:DateTime.Now.ToString("yyyy-MM-dd")},     //结束日期 
                     { "xfsbh",   xfsbh},    //销方识别号
                    { "hxzt",   gxzt},    //勾选状态
					{ "ymbb", GetBB() },  	//页面版本
                    { "ts", res.Item2},
                    { "publickey", key},
					{ "_", CountNumber.Number.ToString()}
				};
                Logger.Info("Invoke SendPostRequest", moduleName);
                response =  HttpHelper.SendRequest(url, null, reqParams, "POST");
                token = response.key3;
                // lastResult keeps the first reply's key2 even after the second request runs.
                lastResult = response.key2; //返回信息  
                int retCode;
                bool convertRet = Int32.TryParse(response.key1, out retCode);
                if (convertRet)
                {
                    Logger.Info("retCode: " + retCode, moduleName);

                    // Only code 1 triggers the second request; its reply replaces response, but
                    // the first reply's code is returned, so the second reply can be read only
                    // through response, for example via GetKey.
                    if (retCode == 1)
                    {
                        string resString = response.key2;
                        reqParams = new Dictionary<string, string>
				         {
                            { "randomKey",resString},
					        { "token", token},                         //访问ca服务器后得到的token
                            { "kprq_q",   kprq_q},      //开始日期
                            { "kprq_z",   kprq_z},     //结束日期 
                            { "hxrq_q",   kprq_q},      //开始日期
                            { "hxrq_z",  kprq_z},     //结束日期
                            { "xfsbh",   xfsbh},    //销方识别号
                            { "hxzt",   gxzt},    //勾选状态
					        { "ymbb", GetBB() },  	//页面版本
                             { "ts", res.Item2},
                              { "publickey", key},
					        { "_", CountNumber.Number.ToString()}
				         };
                        Logger.Info("Invoke SendPostRequest","");
                        // ymbb and cert are appended directly to DOWNLOADURL_ALTER, so that base
                        // text has to end where ymbb= can follow, such as after a '?'.
                        string dataUrl = urlMaker.DOWNLOADURL_ALTER+"ymbb="+GetBB()+"&cert="+taxCode;
                        response = HttpHelper.SendRequest(dataUrl, reqParams, null, "POST","text/html, application/xhtml+xml, */*");
                    }

                    return retCode;
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);

                    ErrorDispatcher(retCode);
                    return -1;
                }
            }
            catch (Exception e)
			{
				Logger.Error(e, moduleName);

				lastResult = e.Message;
                return -1;
			}
        }
		/// <summary>
		/// 设置代理
		/// </summary>
		/// <param name="uri">代理服务器地址</param>
		/// <param name="port">端口</param>
		public void SetProxy(string uri, int port, string proxyUserName, string proxyPassword)
		{
			// Only the host and port are logged; the user name and password are forwarded to
			// HttpService without being written to the log.
			Logger.Info(string.Format("Set proxy to http://{0}:{1}", uri, port), moduleName);

			HttpService.SetProxy(uri, port, proxyUserName, proxyPassword);
		}

        /// <summary>
        /// 生成单引号包围并已转义的脚本字符串字面量
        /// </summary>
        private static string ToScriptLiteral(string value)
        {
            // JsonConvert.ToString with a single-quote delimiter wraps the value in single quotes
            // and escapes quotes and control characters, so ab'c becomes 'ab\'c' and can be placed
            // inside the script call text.
            return JsonConvert.ToString(value, '\'');
        }

        /// <summary>
        /// 代开票方发票查询
        /// </summary>
        /// <param name="ssq">税款所属期</param>
        public int Qrfpxx(string ssq)
        {
            // There are no guards and no try block here: the parameters, named key1 and key2, go
            // straight to the dictionary overload of Qrgx, and anything thrown while building them
            // reaches the caller.
            Dictionary<string, string> reqParams = new Dictionary<string, string>
				{
					{ "id",   "querysbzt"},						//待抄报统计
					{ "key1", taxCode},                       //ca的税号
					{ "key2", token},                         //访问ca服务器后得到的token
					{ "ymbb", GetBB() },  					//页面版本
					{ "_", CountNumber.Number.ToString()}
				};
            return Qrgx(reqParams);
        }

        /// <summary>
        /// Go方法- Dktjdq
        /// </summary>
        public int Dktjdq()
        {
            // Fetches the dktj statistics with the constant qt=dq through DKTJURL, posting via
            // HttpService and parsing the normalised JSON here.
            try
            {
                Logger.Info("Enter Dktjdq", moduleName);

                if (urlMaker == null)
                {
                    Logger.Warning("urlMaker is null", moduleName);

                    lastResult = ERROR_URL;
                    return -1;
                }

                if (String.IsNullOrWhiteSpace(taxCode) || String.IsNullOrWhiteSpace(token))
                {
                    Logger.Warning("taxCode or token is null or empty", moduleName);

                    lastResult = ERROR_TAXCODE_TOKEN;
                    return -1;
                }

                string url = urlMaker.DKTJURL;
                Dictionary<string, string> reqParams = new Dictionary<string, string>()
                {
                    { "id", "dktj" },  //退税勾选抵消统计
                    { "cert", taxCode},   //ca的税号
                    { "token", token },   //访问ca服务器后得到的token
                    { "ymbb", GetBB()},  //页面版本
                    { "qt","dq"},         //常量“dq”
                    { "_",  CountNumber.Number.ToString()}
                };

                Logger.Info("Invoke SendPostRequest", moduleName);

                string responseString = HttpService.Post(url, reqParams);
                string formatStr = ResponseHelper.FormatMessage(responseString);
                response = JsonConvert.DeserializeObject<ResponseModel>(formatStr);
                token = response.key2;
                // key4 is taken as the payload and key2 as the token in this reply.
                lastResult = response.key4;
                int retCode;
                bool convertRet = Int32.TryParse(response.key1, out retCode);
                if (convertRet)
                {
                    Logger.Info("retCode: " + response.key1, moduleName);

                    // Only the exact text 200 in key1 is remapped. With key3 equal to 22 the
                    // method returns -9000 with a no-records message and skips ErrorDispatcher;
                    // otherwise the code becomes 1.
                    if (response.key1 == "200") //南宁流程
                    {
                        if (response.key3 == "22") //没有记录
                        {
                            lastResult = "没有符合条件的记录！";
                            retCode = -9000;
                            return retCode;
                        }
                        retCode = 1;
                    }
                    ErrorDispatcher(retCode);
                    return retCode;
                }
                else
                {
                    Logger.Error(string.Format("Convert error key1={0}", response.key1), moduleName);

                    // A non-numeric code leaves key2 in lastResult and returns -1 without
                    // ErrorDispatcher.
                    lastResult = response.key2;
                    retCode = -1;
                    return retCode;
                }

            }
            catch (Exception e)
            {
                Logger.Error(e, moduleName);

                lastResult = e.Message;
                return -1;
            }
        }
    }
}
