/*
 * Builds a JSON request from taxcode and logintoken and passes it to a native function in
 * GXRZ\HebEnuoApi.dll. Unless that function answers "0", it reads the result from
 * GXRZ\HebEnuoApi2.txt under the application base directory, so the native call must run before
 * the file is read. The file is parsed into hebeiHeaderData, and the method returns a JSON object
 * whose code is "0" only when succ is "true"; otherwise code is "-1" and value holds a message.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace GetHeader
{
    /// <summary>
    /// Target for the JSON read from HebEnuoApi2.txt; getHeaderValue reads only succ and v.
    /// </summary>
    public class hebeiHeaderData
    {
        private string _succ;
        private string _msg;
        private string _t;
        private string _v;
        private string _k;
        public string succ
        {
            get { return _succ; }
            set { _succ = value; }
        }
        public string msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
        public string t
        {
            get { return _t; }
            set { _t = value; }
        }
        public string v
        {
            get { return _v; }
            set { _v = value; }
        }
        public string k
        {
            get { return _k; }
            set { _k = value; }
        }


    }

    public interface GetHeaderInterface
    {
        string getHeaderValue(string taxcode, string logintoken); //获取头部加密数据
    }

    /// <summary>
    /// With no class interface, COM clients reach this class through GetHeaderInterface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class GetHeaderInterfaceImpl : GetHeaderInterface
    {
        [DllImport(@"GXRZ\HebEnuoApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "hebEnuoApi_get985689fk3Ku")]
        static extern IntPtr hebEnuoApi_get985689fk3Ku(string pMW);
        


        public string getHeaderValue(string taxcode, string logintoken)
        {
            // Every error path leaves code at -1; only the success branch sets it to 0.
            int code = -1;
            string value = "";

            string requestJson = Newtonsoft.Json.JsonConvert.SerializeObject(new { mw = "", taxcode = taxcode, logintoken = logintoken });

            IntPtr ptr = hebEnuoApi_get985689fk3Ku(requestJson);

            // A null pointer gives null here, which is not "0", so the code goes on to read the
            // file.
            string answer = Marshal.PtrToStringAnsi(ptr);
            if (answer == "0") 
            {
                value = "获取加密串失败，接口返回值=" + answer;
            }
            else
            {
                string resultFile = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory + @"\GXRZ\", "HebEnuoApi2.txt");
                if (!System.IO.File.Exists(resultFile))
                {
                    value = "未找到HebEnuoApi2.txt文件！";
                }
                else
                {
                    string resultText = System.IO.File.ReadAllText(resultFile, Encoding.Default);
                    // The match is exact, so leading whitespace or a trailing newline fails this
                    // check.
                    if (!(resultText.StartsWith("{") && resultText.EndsWith("}")))
                    {
                        value = "HebEnuoApi2.txt文件内容错误！";
                    }
                    else
                    {
                        Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                        };

                        hebeiHeaderData headerData = Newtonsoft.Json.JsonConvert.DeserializeObject<hebeiHeaderData>(resultText, settings);
                        string succ = headerData.succ;
                        // The comparison is case-sensitive, so "True" or a missing succ takes the
                        // format-error branch.
                        if (succ == "false")
                        {
                            value = "转发请求获取加密返回为false";
                        }
                        else if (succ == "true")
                        {
                            // If v is absent, the result still has code 0 and value null.
                            value = headerData.v;
                            code = 0;
                        }
                        else
                        {
                            value = "获取请求加密串格式有误";
                        }
                    }
                }
            }
            // For example, succ "true" and v "abc" give {"code":"0","value":"abc"}.
            return Newtonsoft.Json.JsonConvert.SerializeObject(new { code = code.ToString(), value = value });


        }

        
    }
}
