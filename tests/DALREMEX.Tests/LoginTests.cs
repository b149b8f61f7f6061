using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Tests.Common;
using Xunit;

namespace DALREMEX.Tests
{
    /// <summary>
    /// The logins: with the USB key (through the signing service stand-in on its fixed port 28000,
    /// or the COM control's stand-in), through HebEnuoApi, and through the tax bureau channel's
    /// command; each then used by a job. The key is UsbKey.txt in the test's folder.
    /// </summary>
    public partial class ZzsfwTests
    {
        /// <summary>
        /// Written into UsbKey.txt. Any other PIN is refused by the key.
        /// </summary>
        const string Pin = "12345678";
        const string Channel = "http://channel.test/";
        static readonly string UsbKey = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UsbKey.txt");

        /// <summary>Plugs in a key for the tax number and runs the test with the signing service
        /// on it (when asked), then unplugs the key.</summary>
        static void WithKey(Action test, string nsrsbh = A, string alg = "0", bool service = true)
        {
            // One name=value pair per line. alg 1 makes the key SM2, the other tests use 0.
            File.WriteAllText(UsbKey, "nsrsbh=" + nsrsbh + "\npin=" + Pin + "\nalg=" + alg + "\n");
            string first;
            // The port is fixed, so each test's service must be stopped before the next one
            // starts.
            Process signing = service ? Stub.StartServer("SigningService/service.py", "28000 \"" + UsbKey + "\"", out first) : null;
            try
            {
                test();
            }
            finally
            {
                // In finally, so a failed assertion still frees port 28000 and unplugs the key for
                // the next test.
                if (signing != null) Stub.Stop(signing);
                File.Delete(UsbKey);
            }
        }

        static void KeyAnswers(string code, string value, string answer)
        {
            // Compared as an exact string, so field order and any extra field matter.
            Assert.Equal("{\"code\":\"" + code + "\",\"value\":\"" + value + "\"}", answer);
        }

        [Fact]
        public void KeyLogin_ThroughTheSigningService_GivesTheTokenTheJobsUse()
        {
            WithKey(() =>
            {
                // The trailing slash given to LoginInit is dropped in the URL it answers with.
                KeyAnswers("0", url, c.LoginInit(url + "/", "0", A, Pin));
                KeyAnswers("0", "1.0.0", c.CheckDeviceIsExist());
                KeyAnswers("0", A, c.ReadTaxInfo());
                KeyAnswers("0", A, c.CheckDeviceLogin(Pin));
                // Loadtoken returns 3 on a successful login.
                Expect(3, c.Loadtoken(), "登录成功");
                Assert.Equal(1, c.Nsrcx());
            });
        }

        [Fact]
        public void KeyLogin_ThroughTheComControl_GivesTheTokenTheJobsUse()
        {
            WithKey(() =>
            {
                // Version 2 goes through the COM control, so no signing service is started.
                c.LoginInit(url, "2", A, Pin);
                KeyAnswers("0", "成功", c.CheckDeviceIsExist());
                KeyAnswers("0", A, c.CheckDeviceLogin(Pin));
                Expect(3, c.Loadtoken(), "登录成功");
                Assert.Equal(1, c.Nsrcx());
            }, service: false);
        }

        [Fact]
        public void KeyLogin_AnSm2KeyIsReachedAsSm2Only()
        {
            WithKey(() =>
            {
                c.LoginInit(url, "0", A, Pin);
                // Through version 0 the SM2 key is not found (1168). Version 1 reaches it.
                KeyAnswers("1168", "未找到证书设备", c.ReadTaxInfo());
                c.LoginInit(url, "1", A, Pin);
                Expect(3, c.Loadtoken(), "登录成功");
            }, alg: "1");
        }

        [Fact]
        public void KeyLogin_AWrongPin_IsRefusedByTheKey()
        {
            WithKey(() =>
            {
                c.LoginInit(url, "0", A, "1111");
                // The same wrong PIN gives -1 at the key check through version 0, but 1326 through
                // version 2. Loadtoken reports 1326 either way.
                KeyAnswers("-1", "设备口令验证失败，返回值=-1", c.CheckDeviceLogin("1111"));
                Expect(1326, c.Loadtoken(), "证书口令错误");
                c.LoginInit(url, "2", A, "1111");
                KeyAnswers("1326", "证书口令错误", c.CheckDeviceIsExist());
                KeyAnswers("1326", "设备口令验证失败，返回值=1326", c.CheckDeviceLogin("1111"));
                Expect(1326, c.Loadtoken(), "证书口令错误");
            });
        }

        [Fact]
        public void KeyLogin_NoServiceNoKeyNoPlatform_AreReported()
        {
            // In {"code":"-2",... the prefix {"code":" is 9 characters, so Substring(9, 2) is the
            // code.
            Assert.Equal("-2", c.LoginInit("http://127.0.0.1:1", "0", A, Pin).Substring(9, 2));
            c.LoginInit(url, "0", A, Pin);
            Assert.StartsWith("{\"code\":\"-2\"", c.CheckDeviceIsExist());
            KeyAnswers("-1", "设备口令验证失败，返回值=-1", c.CheckDeviceLogin(Pin));
            // With no signing service running, Loadtoken fails with -2.
            Assert.Equal(-2, c.Loadtoken());
            c.LoginInit(url, "2", A, Pin);
            KeyAnswers("1168", "未找到证书设备", c.CheckDeviceIsExist());
            Expect(1168, c.Loadtoken(), "未找到证书设备");
        }

        [Fact]
        public void KeyLogin_TheKeyOfAnotherTaxNumber_IsRefusedByThePlatform()
        {
            WithKey(() =>
            {
                c.LoginInit(url, "0", A, Pin);
                KeyAnswers("0", B, c.ReadTaxInfo());
                // The platform refuses a key of another tax number with -40000, and no token is
                // kept.
                Expect(-40000, c.Loadtoken(), "返回代码：n4000009，描述：登录税号" + A + "与证书税号" + B + "不一致");
                Expect(-1, c.Nsrcx(), "税号或token为空，请先设置税号并登录");
            }, nsrsbh: B);
        }

        [Fact]
        public void NokeyLogin_hebei_LogsInWithTheCookieHebEnuoApiGives()
        {
            c.SetUrl(url);
            c.SetTaxCode(A);
            // An empty password gets no cookie.
            Expect(-1, c.NokeyLogin_hebei(url, "user", ""), "获取cookie失败，接口返回值=1");
            Expect(3, c.NokeyLogin_hebei(url, "user", "pw"), "登录成功");
            Assert.Equal(1, c.Nsrcx());
        }

        [Fact]
        public void DZSWJLogin_Then_NokeyLoginEx_LogInThroughTheChannel()
        {
            c.SetUrl(url);
            c.SetTaxCode(A);
            // No cookie exists before DZSWJLogin has run.
            Expect(-1, c.NokeyLoginEx("13", "sys", url, Channel), "cookie为空");   // no channel login yet
            Expect(0, c.DZSWJLogin("13", "sys", "user", "p\"w\\", Channel), "登录成功");   // quote and backslash
            Expect(0, c.DZSWJLogin("13", "sys", "user", "pw", Channel), "登录成功");
            // The cookie string begins with the result code 0000.
            Assert.StartsWith("0000;", c.getCookiefromDZSWJ("13", "sys", Channel));
            Expect(3, c.NokeyLoginEx("13", "sys", url, Channel), "登录成功");
            Assert.Equal(1, c.Nsrcx());
        }

        [Fact]
        public void ChannelAndNokeyLogins_Refused_AreReported()
        {
            c.SetUrl(url);
            c.SetTaxCode(A);
            Expect(1001, c.DZSWJLogin("13", "sys", "user", "", Channel), "用户名、密码或纳税人识别号为空，登录失败");
            c.DZSWJLogin("13", "sys", "user", "pw", Channel);
            c.SetTaxCode(B);   // the voucher was made for A
            Assert.Equal(-1, c.NokeyLoginEx("13", "sys", url, Channel));
            // 1002 marks the voucher made for A as invalid under B.
            Assert.Matches("^1002;关联凭证号码.*无效$", c.GetLastResult());
            // Without a DZSWJ_TGC entry, Item1 is -1.
            Assert.Equal(-1, c.NokeyLoginAuth(url, new Dictionary<string, string>()).Item1);   // no DZSWJ_TGC
        }
    }
}
