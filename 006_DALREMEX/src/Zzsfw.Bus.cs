using System;
using System.Collections.Generic;
using System.IO;
using DALREMEX.Definition;
using DALREMEX.WebUtils;
using Newtonsoft.Json;

namespace DALREMEX
{
    /// <summary>
    /// The members that answer with a string (IZzsfw from WrzCx on), and Hqbcsq and Czqrmm.
    /// A string form runs the same requests as its int sibling (behind the licence check where the
    /// sibling is) and answers with the platform's reply as JSON, keys as the platform sent them;
    /// a table's reply carries in key3 the rows as the int form leaves them in lastResult. When the
    /// job fails, the answer is {"key1": the int form's code, "key2": its lastResult}.
    /// </summary>
    public partial class Zzsfw
    {
        /// <summary>
        /// 未认证发票查询: Gxcx's query (认证状态 0) of the invoices issued from kprq_q to kprq_z.
        /// </summary>
        public string WrzCx(string kprq_q = "", string kprq_z = "")
        {
            Logger.Info("Enter WrzCx", moduleName);
            return Reply(() => Gxcx(kprq_q: kprq_q, kprq_z: kprq_z));
        }

        /// <summary>
        /// 已认证发票查询: Dktjmx's detail of the invoices certified in the month cxyf.
        /// </summary>
        public string YrzCx(string cxyf)
        {
            Logger.Info("Enter YrzCx", moduleName);
            return Reply(() => Dktjmx("1", cxyf));
        }

        public string WrzCxBus(string fpdm = "", string fphm = "", string kprq_q = "", string kprq_z = "", string xfsh = "", int gxzt = 0, int fplx = -1)
        {
            Logger.Info("Enter WrzCxBus", moduleName);
            return Reply(() => Gxcx(fpdm, fphm, kprq_q, kprq_z, xfsh, gxzt: gxzt, fplx: fplx));
        }

        public string DalremexBus(string fpdm, string fphm, string kprq, string yxse, string gxzt)
        {
            Logger.Info("Enter DalremexBus", moduleName);
            return Reply(() => Gxtj(fpdm, fphm, kprq, gxzt, yxse));
        }

        public string SqtjBus()
        {
            Logger.Info("Enter SqtjBus", moduleName);
            return Reply(Sqtj);
        }

        public string CxtjBus()
        {
            Logger.Info("Enter CxtjBus", moduleName);
            return Reply(Cxtj);
        }

        /// <summary>
        /// Qrqm's qrsb step without the password: the confirmation's pre-check (rtype 0) for the
        /// month Dktjdq reports, signed over tjyf + "0".
        /// </summary>
        public string QrsbBus()
        {
            Logger.Info("Enter QrsbBus", moduleName);
            return Reply(() =>
            {
                if (isCheck == 0 && Checkzcm() != 0)
                    return -1;
                if (Dktjdq() != 1 || GetKey(3) != "20")
                    return -1;
                string tjyf = GetKey(10);
                string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js"));
                string sign = ExecuteScript(string.Format("{0}('{1}')", "jm_md5", EscapeJsArgument(tjyf + "0")), script);
                return PostQuery(urlMaker.DKRZSBURL, new Dictionary<string, string>
                {
                    { "id", "qrsb" }, { "tjyf", tjyf }, { "rtype", "0" }, { "sign", sign }
                });
            });
        }

        /// <summary>
        /// 发票下载: one page (counted from 1, mcfp invoices a page) of the invoices bought (sjlx
        /// 进项票) or sold (any other sjlx) of the type named by fplx (all when the name is not
        /// known) issued from kprq_q to kprq_z. key3: fpdm,fphm,kprq,fplx,xfsbh,xfmc,je,se;…
        /// key4: how many there are in all.
        /// </summary>
        public string Fpxz(string sjlx, string fplx, string kprq_q, string kprq_z, int page)
        {
            Logger.Info("Enter Fpxz", moduleName);
            return Reply(() => !LoggedIn() ? -1 : PostQuery(urlMaker.FPXZURL, new Dictionary<string, string>
            {
                { "sjlx", Tools.getSjlx(sjlx) },
                { "fplx", Tools.getConverFplx(Tools.getFplx(fplx)) },
                { "kprq_q", kprq_q },
                { "kprq_z", kprq_z },
                { "page", page.ToString() },
                { "pagesize", mcfp.ToString() }
            }));
        }

        /// <summary>
        /// 发票查验: the platform checks the invoice bought (sjlx 进项票) or sold against its type
        /// and date. key3: fpdm,fphm,kprq,xfsbh,je,se,勾选状态.
        /// </summary>
        public string Fpcy(string sjlx, string fplx, string fpdm, string fphm, string kprq)
        {
            Logger.Info("Enter Fpcy", moduleName);
            return Reply(() =>
            {
                if (!LoggedIn())
                    return -1;
                var param = OneInvoice(fplx, fpdm, fphm, kprq);
                param.Add("sjlx", Tools.getSjlx(sjlx));
                return PostQuery(urlMaker.FPCYURL, param);
            });
        }

        /// <summary>
        /// 发票明细 of an invoice the taxpayer bought or sold, checked against its type and date.
        /// key3: fpdm,fphm,kprq,fplx,xfsbh,xfmc,gfsbh,je,se,价税合计.
        /// </summary>
        public string GetFpmx(string fplx, string fpdm, string fphm, string kprq)
        {
            Logger.Info("Enter GetFpmx", moduleName);
            return Reply(() => !LoggedIn() ? -1 : PostQuery(urlMaker.FPMXURL, OneInvoice(fplx, fpdm, fphm, kprq)));
        }

        public string TsGxCxBus(string fpdm = "", string fphm = "", string kprq_q = "", string kprq_z = "", string xfsh = "", int gxzt = 0)
        {
            Logger.Info("Enter TsGxCxBus", moduleName);
            return Reply(() => TsGxcx(fpdm, fphm, kprq_q, kprq_z, xfsh, gxzt));
        }

        public string TsgxBus(string fpdm, string fphm, string kprq, string gxzt)
        {
            Logger.Info("Enter TsgxBus", moduleName);
            return Reply(() => TsGxtj(fpdm, fphm, kprq, gxzt));
        }

        public string TsQrgxBus()
        {
            Logger.Info("Enter TsQrgxBus", moduleName);
            return Reply(TsQrgx);
        }

        /// <summary>
        /// The current tax period as Hqssq reads it, or "" when Hqssq fails (lastResult says why).
        /// </summary>
        public string GetSsq()
        {
            Logger.Info("Enter GetSsq", moduleName);
            return Hqbcsq() == 1 ? lastResult : "";
        }

        /// <summary>
        /// 获取本次属期: Hqssq, with only the period (the first field of its key3) in lastResult.
        /// </summary>
        public int Hqbcsq()
        {
            Logger.Info("Enter Hqbcsq", moduleName);
            int retCode = Hqssq();
            if (retCode == 1)
            {
                lastResult = GetKey(3).Split(';')[0];
            }
            return retCode;
        }

        /// <summary>
        /// 重置确认密码: the platform clears the confirmation password, which Szqrmm then sets anew.
        /// -10001 when none was set.
        /// </summary>
        public int Czqrmm()
        {
            try
            {
                Logger.Info("Enter Czqrmm", moduleName);
                if (!LoggedIn())
                    return -1;
                int retCode = PostQuery(urlMaker.SZQRMMURL, new Dictionary<string, string> { { "id", "czqrmm" } });
                if (retCode == 1 && response.key3 == "0")
                {
                    lastResult = "您还未设置确认密码，是否现在前往设置确认密码！";
                    return -10001;
                }
                if (retCode == 1)
                {
                    lastResult = "密码重置成功，是否现在前往重新设置确认密码！";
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
        /// Runs a job and answers as the string forms do (see the class).
        /// </summary>
        private string Reply(Func<int> job)
        {
            int retCode;
            dataResponse = null;
            try
            {
                retCode = job();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, moduleName);
                lastResult = ex.Message;
                retCode = -1;
            }
            ResponseModel reply = new ResponseModel { key1 = retCode.ToString(), key2 = lastResult };
            // 12321: a table whose later pages failed still gives the rows it read.
            if (retCode == 1 || retCode == 12321)
            {
                reply = dataResponse == null ? response
                    : new ResponseModel { key1 = dataResponse.key1, key2 = dataResponse.key2, key3 = lastResult };
            }
            return JsonConvert.SerializeObject(reply, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        private bool LoggedIn()
        {
            if (urlMaker == null)
            {
                Logger.Warning("urlMaker is null", moduleName);
                lastResult = ERROR_URL;
                return false;
            }
            if (string.IsNullOrWhiteSpace(taxCode) || string.IsNullOrWhiteSpace(token))
            {
                Logger.Warning("taxCode or token is null or empty", moduleName);
                lastResult = ERROR_TAXCODE_TOKEN;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Posts a request with the session's cert, token and page version and reads the reply:
        /// the next token in key2, the result in key3 (lastResult); 200 is 1, a code that is not a
        /// number -1 with its description.
        /// </summary>
        private int PostQuery(string url, IDictionary<string, string> param)
        {
            param.Add("cert", taxCode);
            param.Add("token", token);
            param.Add("ymbb", GetBB());
            param.Add("_", CountNumber.Number.ToString());
            Logger.Info("Invoke SendPostRequest", moduleName);
            response = JsonConvert.DeserializeObject<ResponseModel>(ResponseHelper.FormatMessage(HttpService.Post(url, param)));
            token = response.key2;
            lastResult = response.key3;
            int retCode;
            if (int.TryParse(response.key1, out retCode))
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
                lastResult = "返回代码：" + response.key1 + ",描述：" + response.key2;
                retCode = -1;
            }
            return retCode;
        }

        /// <summary>
        /// The invoice Fpcy and GetFpmx ask for, its type named as the platform names it.
        /// </summary>
        private static Dictionary<string, string> OneInvoice(string fplx, string fpdm, string fphm, string kprq)
        {
            return new Dictionary<string, string>
            {
                { "fplx", Tools.getConverFplx(Tools.getFplx(fplx)) }, { "fpdm", fpdm }, { "fphm", fphm }, { "kprq", kprq }
            };
        }
    }
}
