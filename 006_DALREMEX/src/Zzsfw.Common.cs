using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using DALREMEX.Definition;
using DALREMEX.WebUtils;
using Newtonsoft.Json;

namespace DALREMEX
{
    /// <summary>
    /// The state, constants, native imports and helpers that the Zzsfw files share.
    /// </summary>
    public partial class Zzsfw
    {
        private const string ERROR_URL = "未设置平台地址，请先调用SetUrl";
        private const string ERROR_TAXCODE_TOKEN = "税号或token为空，请先设置税号并登录";
        private const string ERROR_CONVERT_FAIL = "返回代码转换失败";

        private static readonly string moduleName = "Zzsfw";

        private string urlBase;
        private URLMaker urlMaker;
        private string taxCode;
        private string password;
        private string platformPassword;
        private string token;
        private string lastResult;
        private ResponseModel response;
        private ResponseDataModel dataResponse;
        private ResponseDataModel_2 dataResponse2;
        private ResponseChannelModel channeldataResponse;
        private string signature = "";
        private string tjsjstr;
        private string glpzhm;
        private string srvdate;
        private string jzrqdate;
        private string ZCM;
        private int isCheck = 0;
        private int cryptType;
        private int alg;
        /// <summary>Rows asked for on each page of a table query.</summary>
        private int mcfp = 100;
        /// <summary>The first page's request of the customs-certificate tables.</summary>
        private string aoData = "%5B%7B%22name%22%3A%22sEcho%22%2C%22value%22%3A1%7D%2C%7B%22name%22%3A%22iDisplayStart%22%2C%22value%22%3A0%7D%2C%7B%22name%22%3A%22iDisplayLength%22%2C%22value%22%3A100%7D%5D";

        [DllImport("ZcmQuery.dll")]
        private static extern int ZcQueryJc(string nsrsbh, string type, StringBuilder rtn);

        [DllImport("ZcmQuery.dll")]
        private static extern int DecryptSQ(string miwen, StringBuilder rtn);

        [DllImport("kernel32")]
        private static extern bool SetLocalTime(ref SystemTime time);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport(@"GXRZ\HebEnuoApi.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr hebEnuoApi_getCookiesInfo(string json);

        /// <summary>页面版本 sent as ymbb with each request.</summary>
        private string GetBB()
        {
            return "4.0.02";
        }

        private static string GetTime()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Puts the text of a return code that has one into lastResult; other codes leave the
        /// message the caller has already set.
        /// </summary>
        private void ErrorDispatcher(int retCode)
        {
            switch (retCode)
            {
                case 0:
                    lastResult = ERROR_CONVERT_FAIL;
                    break;
                case -10000:
                    lastResult = "有待写好的手工报送数据，请先处理";
                    break;
            }
        }

        /// <summary>
        /// Login results: 3 is success (message in Item3), -40000 a code that is not a number.
        /// </summary>
        private void ErrorDispatcher2(Tuple<int, string, string, string> result)
        {
            if (result.Item1 == 3)
                lastResult = result.Item3;
            else if (result.Item1 == -40000)
                lastResult = "返回代码：" + result.Item2 + "，描述：" + result.Item3;
            else
                lastResult = result.Item2;
        }

        /// <summary>
        /// Asks the platform for a timestamp (Item2) and key material (Item3) for the given sign
        /// type; Item1 is 0, or -1 with empty items when the platform refuses.
        /// </summary>
        private Tuple<int, string, string> QueryMM(string url, string type)
        {
            var param = new Dictionary<string, string>
            {
                { "cert", taxCode },
                { "type", type },
                { "ymbb", GetBB() },
                { "_", CountNumber.Number.ToString() }
            };
            var mm = JsonConvert.DeserializeObject<ResponseModel>(ResponseHelper.FormatMessage(HttpService.Post(url, param)));
            if (mm.key1 != "200")
            {
                Logger.Warning("QueryMM key1=" + mm.key1 + " " + mm.key2, moduleName);
                return new Tuple<int, string, string>(-1, "", "");
            }
            return new Tuple<int, string, string>(0, mm.key2, mm.key3);
        }

        /// <summary>
        /// Runs the page script and gives the value of expr as text.
        /// </summary>
        private string ExecuteScript(string expr, string script)
        {
            var engine = new Jint.Engine();
            engine.Execute(script);
            return engine.Evaluate(expr).ToString();
        }

        /// <summary>
        /// The header value for this tax number and token from GetHeader: (code, value).
        /// </summary>
        private Tuple<int, string> hebei_getheader(string taxcode, string logintoken)
        {
            string rtn = new GetHeader.GetHeaderInterfaceImpl().getHeaderValue(taxcode, logintoken);
            Logger.Info("getHeaderValue=" + rtn, moduleName);
            var header = JsonConvert.DeserializeObject<Dictionary<string, string>>(rtn);
            return new Tuple<int, string>(int.Parse(header["code"]), header["value"]);
        }

        private string ReadIniData(string section, string key, string noText, string iniFilePath)
        {
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(section, key, noText, temp, 1024, iniFilePath);
            return temp.ToString();
        }
    }

    /// <summary>
    /// Windows' SYSTEMTIME, for SetLocalTime.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemTime
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }
}
