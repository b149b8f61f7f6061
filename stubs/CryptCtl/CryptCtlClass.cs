/*
 * Stand-in for the USB key's COM control Cryp_Ctl.CryptCtl (CLSID 3C474273-7F8B-4690-8C34-855C4528658D),
 * which cannot be had here. The key is the file UsbKey.txt beside this assembly ("plugged in"
 * while it exists), lines name=value: nsrsbh (the certificate's tax number) and pin.
 * OpenDeviceEx checks the PIN; ClientHello gives "nsrsbh:random", ClientAuth md5(serverHello +
 * ":" + nsrsbh), SignData md5(data + ":" + nsrsbh) (hex), which the platform stand-in checks.
 * Errors as Windows codes: 1168 no key, 1326 wrong PIN, 21 device not open, 87 bad argument,
 * 1223 for ChangePinEx (its PIN dialog cannot be shown here, so it ends as cancelled).
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Cryp_Ctl
{
    public class CryptCtlClass : CryptCtl
    {
        private string nsrsbh;   // the open key's tax number; null while closed

        public string strResult { get; set; }
        public int ErrCode { get; set; }
        public string ErrMsg { get; set; }

        private bool Answer(int code, string msg)
        {
            ErrCode = code;
            ErrMsg = msg;
            return code == 0;
        }

        private bool Opened()
        {
            return nsrsbh != null || Answer(21, "设备未打开");
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        public void OpenDeviceEx(string Passwd = "")
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(CryptCtlClass).Assembly.Location), "UsbKey.txt");
            if (!File.Exists(file))
            {
                Answer(1168, "未找到证书设备");
                return;
            }
            var key = File.ReadAllLines(file).Where(l => l.Contains("=")).ToDictionary(l => l.Split('=')[0].Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
            if (key["pin"] != Passwd)
            {
                Answer(1326, "证书口令错误");
                return;
            }
            nsrsbh = key["nsrsbh"];
            Answer(0, "成功");
        }

        public void CloseDevice()
        {
            nsrsbh = null;
            Answer(0, "成功");
        }

        public int IsDeviceOpened()
        {
            return nsrsbh == null ? 0 : 1;
        }

        public void SignData(string strData, int lenData = 0, string strSignAlgId = "", string strTime = "", int flags = 0)
        {
            if (Opened() && Answer(0, "成功"))
                strResult = Md5(strData.Substring(0, Math.Min(lenData, strData.Length)) + ":" + nsrsbh);
        }

        public void ClientHello(int dwFlags)
        {
            if (Opened() && Answer(0, "成功"))
                strResult = nsrsbh + ":" + Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        public void ClientAuth(string strServerHello)
        {
            if (!Opened())
                return;
            if (string.IsNullOrEmpty(strServerHello))
                Answer(87, "参数错误");
            else if (Answer(0, "成功"))
                strResult = Md5(strServerHello + ":" + nsrsbh);
        }

        public void ChangePinEx()
        {
            if (Opened())
                Answer(1223, "用户取消了操作");
        }

        void _CryptCtl._VtblGap1_482() { }
        void _CryptCtl._VtblGap2_2() { }
        void _CryptCtl._VtblGap3_1() { }
        void _CryptCtl._VtblGap4_10() { }
        void _CryptCtl._VtblGap5_9() { }
        void _CryptCtl._VtblGap6_1() { }
        void _CryptCtl._VtblGap7_7() { }
    }
}
