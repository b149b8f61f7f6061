using System;
using System.Collections.Generic;
using DALREMEX.Definition;
using DALREMEX.WebUtils;
using Newtonsoft.Json;

namespace DALREMEX
{
    /// <summary>
    /// The login with the taxpayer's key (USB key). LoginInit sets it up; CheckDeviceIsExist,
    /// ReadTaxInfo and CheckDeviceLogin ask the key; Loadtoken logs in to the platform with it
    /// (client hello, client auth and a signature of the server's random) and keeps the token the
    /// other jobs use. The key is reached through the local signing service (apiCrypt) when
    /// cryptType is 0, else through its COM control (FPDKCrypt, AuthMaker). The string members
    /// answer {"code":"0","value":…}; on failure code is the key's or the platform's code and
    /// value its message.
    /// </summary>
    public partial class Zzsfw
    {
        private static string KeyResult(int code, string value)
        {
            return JsonConvert.SerializeObject(new Dictionary<string, string> { { "code", code.ToString() }, { "value", value } });
        }

        /// <summary>
        /// An apiCrypt answer as (code, value): the value on success, else the message.
        /// </summary>
        private static Tuple<int, string> KeyAnswer(Tuple<int, string, string> answer)
        {
            return new Tuple<int, string>(answer.Item1, answer.Item1 == 0 ? answer.Item3 : answer.Item2);
        }

        /// <summary>
        /// version: 0 the signing service with an RSA key, 1 the signing service with an SM2 key,
        /// 2 the key's COM control. pwd is the key's PIN. Checks that the platform answers.
        /// </summary>
        public string LoginInit(string url, string version, string taxCode, string pwd)
        {
            Logger.Info("Enter LoginInit", moduleName);
            SetUrl(url);
            SetTaxCode(taxCode);
            SetPassword(pwd);
            cryptType = version == "2" ? 1 : 0;
            alg = version == "1" ? 1 : 0;
            int ret = DetectWebsite();
            return KeyResult(ret, ret == 0 ? urlBase : "平台连接失败，返回值=" + ret);
        }

        /// <summary>
        /// The signing service's version, or whether the COM control opens the key with the PIN.
        /// </summary>
        public string CheckDeviceIsExist()
        {
            Logger.Info("Enter CheckDeviceIsExist", moduleName);
            if (cryptType == 0)
            {
                Tuple<int, string> version = KeyAnswer(apiCrypt.GetVersionApi());
                return KeyResult(version.Item1, version.Item2);
            }
            int ret = FPDKCrypt.OpenDevice(password);
            return KeyResult(ret, FPDKCrypt.ErrorMsg);
        }

        /// <summary>
        /// The tax number in the key's certificate (field 71), read through the signing service, the
        /// one piece that reads it.
        /// </summary>
        public string ReadTaxInfo()
        {
            Logger.Info("Enter ReadTaxInfo", moduleName);
            Tuple<int, string> cert = KeyAnswer(apiCrypt.readCertInfoApi(alg));
            return KeyResult(cert.Item1, cert.Item2);
        }

        /// <summary>
        /// Checks the PIN on the key; a good one is kept for Loadtoken.
        /// </summary>
        public string CheckDeviceLogin(string pwd)
        {
            Logger.Info("Enter CheckDeviceLogin", moduleName);
            int ret = dkopenThisDevice(pwd);
            if (ret != 1)
            {
                return KeyResult(ret, "设备口令验证失败，返回值=" + ret);
            }
            password = pwd;
            return KeyResult(0, taxCode);
        }

        /// <summary>
        /// Logs in with the key: 3 and the token on success (the message in lastResult), else the
        /// key's code, or the platform's as the other logins give it.
        /// </summary>
        public int Loadtoken()
        {
            try
            {
                Logger.Info("Enter Loadtoken", moduleName);
                if (urlMaker == null)
                {
                    lastResult = ERROR_URL;
                    return -1;
                }
                Tuple<int, string> hello = cryptType == 0 ? KeyAnswer(apiCrypt.ClientHelloApi(alg)) : AuthMaker.MakeHello(password);
                if (hello.Item1 != 0)
                {
                    lastResult = hello.Item2;
                    return hello.Item1;
                }
                Tuple<int, string, string, string> result = KeyLoginPost(new Dictionary<string, string> { { "type", "CLIENT-HELLO" }, { "clientHello", hello.Item2 } });
                if (result.Item1 != 200)
                {
                    ErrorDispatcher2(result);
                    return result.Item1;
                }
                string serverHello = result.Item2, serverRandom = result.Item3;
                Tuple<int, string> auth, sign;
                if (cryptType == 0)
                {
                    auth = KeyAnswer(apiCrypt.ClientAuthApi(password, serverHello, alg));
                    sign = auth.Item1 != 0 ? auth : KeyAnswer(apiCrypt.SignDataApi(password, serverRandom, alg));
                }
                else
                {
                    FPDKCrypt.UserPin = password;
                    string clientAuth = AuthMaker.MakeAuth(serverHello);
                    auth = new Tuple<int, string>(clientAuth == "" ? FPDKCrypt.ErrorCode : 0, clientAuth == "" ? FPDKCrypt.ErrorMsg : clientAuth);
                    int ret = auth.Item1 != 0 ? auth.Item1 : FPDKCrypt.SignData(serverRandom, GetTime());
                    sign = new Tuple<int, string>(ret, ret == 0 ? FPDKCrypt.SignCode : FPDKCrypt.ErrorMsg);
                }
                if (sign.Item1 != 0)
                {
                    lastResult = sign.Item2;
                    return sign.Item1;
                }
                result = KeyLoginPost(new Dictionary<string, string>
                {
                    { "type", "CLIENT-AUTH" },
                    { "clientAuthCode", auth.Item2 },
                    { "serverRandom", serverRandom },
                    { "signature", sign.Item2 },
                    { "cert", taxCode },
                    { "alg", alg.ToString() }
                });
                if (result.Item1 == 3)
                {
                    token = result.Item2;
                }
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
        /// A post to the platform's login: (key1, key2, key3, key4), or -40000 with key1 and
        /// key2 when key1 is not a number (a refusal).
        /// </summary>
        private Tuple<int, string, string, string> KeyLoginPost(Dictionary<string, string> param)
        {
            param.Add("ymbb", GetBB());
            response = JsonConvert.DeserializeObject<ResponseModel>(ResponseHelper.FormatMessage(HttpService.Post(urlMaker.LOGINURL, param)));
            int key1;
            if (!int.TryParse(response.key1, out key1))
            {
                return new Tuple<int, string, string, string>(-40000, response.key1, response.key2, "");
            }
            return new Tuple<int, string, string, string>(key1, response.key2, response.key3, response.key4);
        }
    }
}
