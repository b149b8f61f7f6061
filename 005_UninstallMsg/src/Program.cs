/*
 * Console entry point that runs only when the first argument is RZ and UserBin.dll holds a service
 * URL. It first checks that the service answers, then gathers company, device, version and timing
 * values from Config.ini and UserBin.dll. It reports them through
 * WebserviceHelper.updateClientInfo with a fixed state and memo; with no URL it prints a message
 * instead.
 */
using System;
using System.Net;

namespace UninstallMsg
{
    class Program
    {
        static void Main(string[] args)
        {
            UserBinUtil ini = new UserBinUtil();
            string _url = ini.Read("系统", "接口地址", "");
            // Read never returns null, so the empty check is the one that matters: an absent key
            // gives back the empty default.
            if (_url != null && !_url.Equals(string.Empty))
            {
                if (args != null && args.Length>0 && "RZ".Equals(args[0])) 
                {
                    // Returns quietly when the WSDL cannot be fetched within three seconds, so
                    // nothing is gathered or sent.
                    bool b = CheckUrlVisit(_url);
                    if (!b)
                    {
                        return;
                    }
                    ConfigUtil config = new ConfigUtil();
                    string company = config.Read("设置", "企业名称", "");
                    string ctaxno = config.Read("设置", "税号", "");
                    string deviceno = config.Read("设置", "开票机号", "");
                    string clientversion = ini.Read("系统", "程序版本", "1.0.0");
                    string clientstate = "2";
                    string autogather = ini.Read("采集规则", "是否自动采集", "1");
                    string lastsenddate = config.Read("系统", "上次发送数据时间", "");
                    string gathermemo = "程序卸载";
                    string bcode = ini.Read("系统", "企业编号", "");
                    WebserviceHelper.updateClientInfo(bcode, company, ctaxno, deviceno, clientversion, clientstate, autogather, lastsenddate, gathermemo);
                }
            }
            else
            {
                Console.WriteLine("url 为空");
            }
        }
        public static bool CheckUrlVisit(string url)
        {
            try
            {
                // Probes the service by fetching url?WSDL with a 3000 ms timeout; only a 200
                // counts, and any exception, including the WebException GetResponse throws for
                // error statuses, gives false.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "?WSDL");
                request.Timeout=3000;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    response.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
    }

    enum WebserviceType {
        Client=0,
        Http=1 
    }
}
