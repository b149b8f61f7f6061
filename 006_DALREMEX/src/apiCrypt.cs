/*
 * Calls a local HTTPS service for version, PIN check, certificate info, client hello, client auth
 * and signing. It posts form parameters through HttpService.KeyPost and reads the JSON reply into
 * ResponseInterfaceModel. Every method builds a parameter dictionary, posts it, and parses the
 * code field as an int. It returns that code with msg and, only when the code is 0, the one field
 * the endpoint fills. A WebException comes back as -2 and any other exception as -1, so failures
 * reach callers as codes rather than exceptions.
 */
using System;
using System.Collections.Generic;
using DALREMEX.Definition;
using Newtonsoft.Json;

namespace DALREMEX
{
    /// <summary>
    /// Static-only helper with no instance state, and each call makes its own HTTP request.
    /// </summary>
    class apiCrypt
    {
        /// <summary>
        /// Each URL_PATH constant is appended to this base with no separator, so every path must
        /// start with a slash.
        /// </summary>
        const string HOST = "https://127.0.0.1:28000";
        const string URL_PATH_API_GETVERSION = "/api/getVersion";
        const string URL_PATH_API_VERIFYPIN = "/api/verifyPin";
        const string URL_PATH_API_CLIENTHELLO = "/api/clientHello";
        const string URL_PATH_API_CLIENTAUTH = "/api/clientAuth";
        const string URL_PATH_API_SIGNDATA = "/api/signData";
        const string URL_PATH_API_READCERTINFO = "/api/readCertInfo";
        public static readonly string moduleName = "apiCrypt";

        /// <summary>
        /// 获取SM2控件版本信息
        /// </summary>
        /// <returns>retCode-错误结果，errInfo-错误信息，version-版本号</returns>
        public static Tuple<int, string, string> GetVersionApi()
        {
            Logger.Info("Enter GetVersionApi", moduleName);
            try
            {
                string url = HOST + URL_PATH_API_GETVERSION;
                Dictionary<string, string> param = new Dictionary<string, string>();
                // The version call sends only crosFlag, as the string "0".
                param.Add("crosFlag", "0");

                string body = HttpService.KeyPost(url, param);
                // A null or empty body ends in the generic catch with -1, thrown either here or
                // when the next line reads the model.
                ResponseInterfaceModel responseInterfaceModel = JsonConvert.DeserializeObject<ResponseInterfaceModel>(body);
                // The code arrives as a string: "0" parses to 0 and takes the success branch,
                // while "abc" throws FormatException and returns -1 with the parser's message.
                int retCode = Int32.Parse(responseInterfaceModel.code);
                Logger.Info("retCode=" + retCode, moduleName);
                if (retCode != 0)
                {
                    // On a nonzero code the third item is null, so callers must check the first
                    // item before using it.
                    return new Tuple<int, string, string>(retCode, responseInterfaceModel.msg, null);
                }
                else
                {
                    return new Tuple<int, string, string>(retCode, responseInterfaceModel.msg,
                        responseInterfaceModel.version);
                }
            }
            catch (System.Net.WebException webEx)
            {
                Logger.Error(webEx, moduleName);
                // -2 marks a WebException, and the second item is then the exception text, not the
                // service's msg.
                return new Tuple<int, string, string>(-2, webEx.Message, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                // -1 covers parse failures, a null reply and anything else thrown, including from
                // KeyPost itself.
                return new Tuple<int, string, string>(-1, ex.Message, null);
            }
        }

        /// <summary>
        /// Returns the service code and message only. An alg of 0 selects provider type 1; any other
        /// value selects provider type 2050 with the fixed SM2 container path.
        /// </summary>
        public static Tuple<int, string> verifyPinApi(string userPin, int alg)
        {
            Logger.Info("Enter verifyPinApi", moduleName);
            try
            {
                string url = HOST + URL_PATH_API_VERIFYPIN;
                Dictionary<string, string> param = new Dictionary<string, string>();
                // alg 0 and a nonzero alg differ only in provider type and container, and the
                // same split repeats in every method below, so a change to one branch usually
                // belongs in all of them.
                if (alg == 0)
                {
                    // The PIN is sent as given here, unlike ClientAuthApi, which escapes it first.
                    param.Add("password", userPin);
                    param.Add("dwProvType", "1");
                }
                else
                {
                    param.Add("password", userPin);
                    param.Add("dwProvType", "2050");
                    param.Add("strContainer", "//SM2/SM2CONTAINER0002");
                }

                // Each branch adds every key once. Adding a key twice in an edit would make
                // Dictionary.Add throw, which surfaces as -1.
                string body = HttpService.KeyPost(url, param);
                ResponseInterfaceModel responseInterfaceModel = JsonConvert.DeserializeObject<ResponseInterfaceModel>(body);
                int retCode = Int32.Parse(responseInterfaceModel.code);
                Logger.Info("retCode=" + retCode, moduleName);
                return new Tuple<int, string>(retCode, responseInterfaceModel.msg);
            }
            catch (System.Net.WebException webEx)
            {
                Logger.Error(webEx, moduleName);
                return new Tuple<int, string>(-2, webEx.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                return new Tuple<int, string>(-1, ex.Message);
            }
        }

        /// <summary>
        /// Requests certificate item "71" and returns the certInfo field as the third item when the
        /// code is 0.
        /// </summary>
        public static Tuple<int, string, string> readCertInfoApi(int alg)
        {
            Logger.Info("Enter readCertInfoApi", moduleName);
            try
            {
                string url = HOST + URL_PATH_API_READCERTINFO;
                Dictionary<string, string> param = new Dictionary<string, string>();
                if (alg == 0)
                {
                    // The same item number is sent for both providers, and only the provider type
                    // and container differ.
                    param.Add("certInfoNo", "71");
                    param.Add("dwProvType", "1");
                }
                else
                {
                    param.Add("certInfoNo", "71");
                    param.Add("dwProvType", "2050");
                    param.Add("strContainer", "//SM2/SM2CONTAINER0002");
                }

                string body = HttpService.KeyPost(url, param);
                ResponseInterfaceModel responseInterfaceModel = JsonConvert.DeserializeObject<ResponseInterfaceModel>(body);
                int retCode = Int32.Parse(responseInterfaceModel.code);
                Logger.Info("retCode=" + retCode, moduleName);
                if (retCode != 0)
                {
                    return new Tuple<int, string, string>(retCode, responseInterfaceModel.msg, null);
                }
                else
                {
                    return new Tuple<int, string, string>(retCode, responseInterfaceModel.msg,
                        responseInterfaceModel.certInfo);
                }
            }
            catch (System.Net.WebException webEx)
            {
                Logger.Error(webEx, moduleName);
                return new Tuple<int, string, string>(-2, webEx.Message, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                return new Tuple<int, string, string>(-1, ex.Message, null);
            }
        }

        /// <summary>
        /// Both branches send authType "0". On success the third item is the clientHello field, and
        /// on any failure it is null.
        /// </summary>
        public static Tuple<int, string, string> ClientHelloApi(int alg)
        {
            Logger.Info("Enter ClientHelloApi", moduleName);
            try
            {
                string url = HOST + URL_PATH_API_CLIENTHELLO;
                Dictionary<string, string> param = new Dictionary<string, string>();
                if (alg == 0)
                {
                    param.Add("authType", "0");
                    param.Add("dwProvType", "1");
                }
                else
                {
                    param.Add("authType", "0");
                    param.Add("dwProvType", "2050");
                    param.Add("strContainer", "//SM2/SM2CONTAINER0002");
                }

                string body = HttpService.KeyPost(url, param);
                ResponseInterfaceModel responseInterfaceModel = JsonConvert.DeserializeObject<ResponseInterfaceModel>(body);
                int retCode = Int32.Parse(responseInterfaceModel.code);
                Logger.Info("retCode=" + retCode, moduleName);
                if (retCode != 0)
                {
                    return new Tuple<int, string, string>(retCode, responseInterfaceModel.msg, null);
                }
                else
                {
                    return new Tuple<int, string, string>(retCode, responseInterfaceModel.msg,
                        responseInterfaceModel.clientHello);
                }
            }
            catch (System.Net.WebException webEx)
            {
                Logger.Error(webEx, moduleName);
                return new Tuple<int, string, string>(-2, webEx.Message, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                return new Tuple<int, string, string>(-1, ex.Message, null);
            }
        }

        /// <summary>
        /// Sends the password, the server hello string and the provider settings. The third item on
        /// success is the clientAuth field.
        /// </summary>
        public static Tuple<int, string, string> ClientAuthApi(string certpassword, string serverpacket, int alg)
        {
            Logger.Info("Enter ClientAuthApi", moduleName);
            try
            {
                string url = HOST + URL_PATH_API_CLIENTAUTH;
                // EscapeUriString percent-encodes characters such as spaces, so "a b" is sent as
                // "a%20b". Reserved characters such as & and = stay as they are, and a null
                // password throws and returns -1.
                string certpassword_en = Uri.EscapeUriString(certpassword);
                Dictionary<string, string> param = new Dictionary<string, string>();
                if (alg == 0)
                {
                    param.Add("password", certpassword_en);
                    // The server packet is passed on unescaped, exactly as received by this
                    // method.
                    param.Add("serverHello", serverpacket);
                    param.Add("dwProvType", "1");
                }
                else
                {
                    param.Add("password", certpassword_en);
                    param.Add("serverHello", serverpacket);
                    param.Add("dwProvType", "2050");
                    param.Add("strContainer", "//SM2/SM2CONTAINER0002");
                }

                string body = HttpService.KeyPost(url, param);
                ResponseInterfaceModel responseInterfaceModel = JsonConvert.DeserializeObject<ResponseInterfaceModel>(body);
                int retCode = Int32.Parse(responseInterfaceModel.code);
                Logger.Info("retCode=" + retCode, moduleName);
                if (retCode != 0)
                {
                    return new Tuple<int, string, string>(retCode, responseInterfaceModel.msg, null);
                }
                else
                {
                    // The third item is null whenever the code is nonzero, so a caller checking
                    // only for null still sees every failure.
                    return new Tuple<int, string, string>(retCode, responseInterfaceModel.msg,
                        responseInterfaceModel.clientAuth);
                }
            }
            catch (System.Net.WebException webEx)
            {
                Logger.Error(webEx, moduleName);
                return new Tuple<int, string, string>(-2, webEx.Message, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                return new Tuple<int, string, string>(-1, ex.Message, null);
            }
        }

        /// <summary>
        /// The signature algorithm follows alg: SHA1withRSA for provider type 1, GBECSM3 for
        /// type 2050. The third item is the p7Signature field.
        /// </summary>
        public static Tuple<int, string, string> SignDataApi(string certPass, string data, int alg)
        {
            Logger.Info("Enter SignDataApi", moduleName);
            try
            {
                string url = HOST + URL_PATH_API_SIGNDATA;
                Dictionary<string, string> param = new Dictionary<string, string>();
                if (alg == 0)
                {
                    // Unlike ClientAuthApi, the password here is sent without escaping.
                    param.Add("password", certPass);
                    param.Add("data", data);
                    param.Add("signAlgId", "SHA1withRSA");
                    // dwFlag is sent as a hexadecimal string, and its value is the same for both
                    // providers.
                    param.Add("dwFlag", "0x400000");
                    param.Add("dwProvType", "1");
                }
                else
                {
                    param.Add("password", certPass);
                    param.Add("data", data);
                    param.Add("signAlgId", "GBECSM3");
                    param.Add("dwFlag", "0x400000");
                    param.Add("dwProvType", "2050");
                    param.Add("strContainer", "//SM2/SM2CONTAINER0002");
                }
                // The signed result comes back in the reply rather than through any static state,
                // so concurrent calls do not share outputs here.
                string body = HttpService.KeyPost(url, param);
                ResponseInterfaceModel responseInterfaceModel = JsonConvert.DeserializeObject<ResponseInterfaceModel>(body);
                int retCode = Int32.Parse(responseInterfaceModel.code);
                Logger.Info("retCode=" + retCode, moduleName);
                if (retCode != 0)
                {
                    return new Tuple<int, string, string>(retCode, responseInterfaceModel.msg, null);
                }
                else
                {
                    // On success the third item is p7Signature as the service returned it, without
                    // decoding or checks.
                    return new Tuple<int, string, string>(retCode, responseInterfaceModel.msg,
                        responseInterfaceModel.p7Signature);
                }
            }
            catch (System.Net.WebException webEx)
            {
                Logger.Error(webEx, moduleName);
                return new Tuple<int, string, string>(-2, webEx.Message, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                return new Tuple<int, string, string>(-1, ex.Message, null);
            }
        }
    }
}
