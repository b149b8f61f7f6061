using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DALREMEX;
using Tests.Common;
using Xunit;

namespace DALREMEX.Tests
{
    /// <summary>
    /// Zzsfw's jobs against the platform stand-in (a fresh one for each test, with the taxpayers
    /// and invoices of stubs/Platform/invoices.json), logged in as the main program does.
    /// </summary>
    public partial class ZzsfwTests : IDisposable
    {
        const string A = "91130100MA0DEMO01X";   // period 202612 open for selection
        const string B = "91130100MA0DEMO02Y";   // period 202612 already confirmed
        /// <summary>
        /// A new instance, and so a new platform, per test, so selections and applications never
        /// carry over between tests.
        /// </summary>
        readonly Process platform;
        readonly string url;
        readonly Zzsfw c = new Zzsfw();

        public ZzsfwTests()
        {
            // Port 0 lets the system pick a free port. The address in use comes back in url.
            platform = Stub.StartServer("Platform/platform.py", "0", out url);
        }

        /// <summary>
        /// Stops this test's platform even when the test failed.
        /// </summary>
        public void Dispose() { Stub.Stop(platform); }

        /// <summary>Logs c in at the platform (url unless another is given) as taxCode, as the main program does.</summary>
        Zzsfw Login(string taxCode = A, string at = null)
        {
            at = at ?? url;
            // SetUrl gets a trailing slash and NokeyLoginAuth does not; both forms are accepted.
            c.SetUrl(at + "/");
            c.SetTaxCode(taxCode);
            // Any DZSWJ_TGC value gets in; 3 is a successful login.
            Assert.Equal(3, c.NokeyLoginAuth(at, new Dictionary<string, string> { { "DZSWJ_TGC", "TGC-" + taxCode } }).Item1);
            return c;
        }

        void Select(params string[] fphms)
        {
            foreach (var fphm in fphms)
                Assert.Equal(1, c.Dalremex(fphm == "00200001" ? "1300203130" : "1300201130", fphm, "", "1"));
        }

        /// <summary>Runs job against a second platform stand-in loaded from this data (invoices.json's form).</summary>
        static void WithPlatform(string json, Action<string> job)
        {
            // A unique file per run, deleted in finally, so runs never read each other's data.
            var data = Path.Combine(Path.GetTempPath(), "platform-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(data, json);
            string at;
            var other = Stub.StartServer("Platform/platform.py", "0 \"" + data + "\"", out at);
            try { job(at); }
            finally
            {
                Stub.Stop(other);
                File.Delete(data);
            }
        }

        /// <summary>
        /// Checks both the return code and the text left in GetLastResult.
        /// </summary>
        void Expect(int code, int ret, string lastResult)
        {
            Assert.Equal(code, ret);
            Assert.Equal(lastResult, c.GetLastResult());
        }

        [Fact]
        public void GetVersion_ReadsThePlatformsPageVersion()
        {
            // A platform whose page is newer than the version this client sends (GetBB).
            WithPlatform("{\"ymbb\":\"4.1.07\",\"ssq\":\"202612\",\"taxpayers\":[],\"invoices\":[]}", newerUrl =>
            {
                c.SetUrl(newerUrl + "/");
                Assert.Equal("4.1.07", c.GetVersion());
            });
        }

        [Fact]
        public void SetProxy_SendsTheRequestsThroughTheProxy()
        {
            // The proxy is the platform's own port, so platform.test needs no name lookup and is
            // reached only through the proxy.
            c.SetProxy("127.0.0.1", new Uri(url).Port, "", "");
            c.SetUrl("http://platform.test");
            c.SetTaxCode(A);
            Assert.Equal(3, c.NokeyLoginAuth("http://platform.test", new Dictionary<string, string> { { "DZSWJ_TGC", "x" } }).Item1);
            Assert.Equal(1, c.Nsrcx());
        }

        [Fact]
        public void Nsrcx_GivesTheTaxpayerAndGetKeyItsOtherKeys()
        {
            Login();
            // GetKey(6) holds "0", and an index past the kept keys gives null.
            Expect(1, c.Nsrcx(), "河北示例商贸有限公司,caiwu@example.com,0311-80000001,石家庄市长安区示例路1号,050000");
            Assert.Equal("0", c.GetKey(6));
            Assert.Null(c.GetKey(11));
        }

        [Fact]
        public void Nsrtj_SavesTheTaxpayersDetails()
        {
            Login();
            // The space and the plus must arrive unchanged in the saved details.
            Expect(1, c.Nsrtj("新名称 有限公司", "a+b@example.com", "13800000000", "保定市一号", "071000", ""), "纳税人信息保存成功");
            Expect(1, c.Nsrcx(), "新名称 有限公司,a+b@example.com,13800000000,保定市一号,071000");
        }

        [Fact]
        public void Quit_EndsTheSessionSoTheTokenIsRefused()
        {
            Login();
            Assert.Equal(1, c.Quit());
            Expect(-1, c.Nsrcx(), "返回代码:n4000001,描述：token无效或已过期，请重新登录");
        }

        [Fact]
        public void FpcxEx_ListsInvoicesByDateAndSelection()
        {
            Login();
            // Fields are split by '=' and records by ';'. The last field is the confirmation
            // period, empty while unconfirmed. "0" lists unselected invoices, "2" selected ones
            // including those confirmed in 202611.
            Expect(1, c.FpcxEx("2026-12-01", "2026-12-05", "", "", "0"),
                "1300201130=00100001=2026-12-02=91110108MA0SELL01A=北京销方一有限公司=1000.00=130.00=0=;" +
                "1300201130=00100002=2026-12-05=91110108MA0SELL01A=北京销方一有限公司=2000.00=260.00=0=");
            Select("00100002");
            Expect(1, c.FpcxEx("", "", "", "", "2"), "1300201130=00100002=2026-12-05=91110108MA0SELL01A=北京销方一有限公司=2000.00=260.00=1=;" +
                "1300201130=00090001=2026-11-08=91110108MA0SELL01A=北京销方一有限公司=1500.00=195.00=1=202611;" +
                "1300201130=00090002=2026-11-20=91120116MA0SELL02B=天津销方二有限公司=400.00=52.00=1=202611");
        }

        [Fact]
        public void Dalremex_SelectsAndUnselectsOnlyWhatMayChange()
        {
            Login();
            Select("00100001");
            Assert.Equal(1, c.Dalremex("1300201130", "00100001", "", "0"));
            // Once unselected, 00100001 no longer appears among the selected.
            Expect(1, c.FpcxEx("", "", "00100001", "", "2"), "");
            Assert.Equal(-1, c.Dalremex("1300201130", "00090001", "", "0"));   // confirmed in 202611: refused
        }

        [Fact]
        public void Hqssq_And_Hqhtyf_GiveThePeriod()
        {
            Login();
            Expect(1, c.Hqssq(), "202612;2027-01-15");
            Expect(1, c.Hqhtyf(), "202612");
            Login(B);
            // B's period is already confirmed, so nothing is given.
            Expect(1, c.Hqhtyf(), "");
        }

        [Fact]
        public void Sqtj_Dktjdq_Cxtj_ApplyCountAndCancelTheStatistics()
        {
            Login();
            Expect(-9000, c.Dktjdq(), "没有符合条件的记录！");
            Select("00100001", "00100002", "00200001");
            // 3 invoices with tax 130.00 + 260.00 + 65.00 = 455.00.
            Expect(1, c.Sqtj(), "202612申请统计成功：3份，税额455.00");
            // Grouped by type: 01 is 1000.00 + 2000.00 = 3000.00 with tax 390.00, and 03 is 500.00
            // with tax 65.00.
            Expect(1, c.Dktjdq(), "01,2,3000.00,390.00;03,1,500.00,65.00");
            Assert.Equal("3;3500.00;455.00", c.GetKey(9));
            Assert.Equal(-1, c.Dalremex("1300201130", "00100004", "", "1"));   // frozen while applied for
            Login();
            Expect(-1, c.Sqtj(), "返回代码：n4000005,描述：当前属期已申请统计，不能申请统计");
            // The refusal replaced the token, so log in again before cancelling.
            Login();
            Assert.Equal(1, c.Cxtj());
            Assert.Equal(-9000, c.Dktjdq());
        }

        [Fact]
        public void Dktjwq_CountsAPastPeriod()
        {
            Login();
            // 1500.00 + 400.00 = 1900.00, with tax 195.00 + 52.00 = 247.00.
            Expect(1, c.Dktjwq("202611"), "01,2,1900.00,247.00");
            Expect(-9000, c.Dktjwq("202610"), "没有符合条件的记录！");
        }

        [Fact]
        public void Sbqrxxcx_Sbzt_Qrfpxx_GiveTheDeclarationState()
        {
            Login();
            Select("00100001");
            Expect(1, c.Sbqrxxcx(), "202612,1,130.00,勾选中");
            Expect(1, c.Sbzt(), "202612,勾选中");
            Expect(1, c.Qrfpxx("202612"), "202612,勾选中");
        }

        [Fact]
        public void Qrgycx_ListsThePeriodsAndTheirConfirmation()
        {
            Login();
            Select("00100001");
            // Each record is period=count=amount=tax=confirmed flag.
            Expect(1, c.Qrgycx(), "202612=1=1000.00=130.00=0;202611=2=1900.00=247.00=1");
        }

        [Fact]
        public void Qrxx_And_QueryQrxx_SummariseAPeriod()
        {
            Login();
            Assert.Equal(1, c.Qrxx("202611"));
            // Qrxx leaves its summary in GetKey(2), not in GetLastResult.
            Assert.Equal("202611,2,1900.00,247.00,已确认", c.GetKey(2));
            Select("00100003");
            Expect(1, c.QueryQrxx(), "202612,1,800.00,104.00,未确认");
        }

        [Fact]
        public void Lsqrxx_ListsAPeriodsConfirmedInvoices()
        {
            Login();
            Expect(1, c.Lsqrxx("202611"), "1300201130,00090001,2026-11-08,195.00;1300201130,00090002,2026-11-20,52.00");
        }

        [Fact]
        public void Qrjg_ListsTheSelectedOrConfirmedInvoices()
        {
            Login();
            Select("00100001", "00100002");
            // Records here are split by '~'. Mode 0 lists the selected invoices with an empty
            // period, mode 1 the confirmed ones with theirs.
            Expect(1, c.Qrjg(0, "202612"), "1300201130=00100001=2026-12-02=91110108MA0SELL01A=1000.00=130.00=~" +
                "1300201130=00100002=2026-12-05=91110108MA0SELL01A=2000.00=260.00=");
            Login(B);
            Expect(1, c.Qrjg(1, "202612"), "1300201130=00300001=2026-12-01=91110108MA0SELL01A=600.00=78.00=202612");
        }

        [Fact]
        public void Qrhz_SummarisesWhatAConfirmationTakes()
        {
            Login();
            Expect(-1, c.Qrhz("202612"), "返回代码转换失败");   // nothing selected: refused
            // The refusal cost the token, so log in again.
            Login();
            Select("00100001", "00200001");
            Expect(1, c.Qrhz("202612"), "01=1=1000.00=130.00;03=1=500.00=65.00");
        }

        [Fact]
        public void Rollback_UndoesAConfirmation()
        {
            Login(B);
            Expect(1, c.Rollback(), "已回退202612的确认");
            Expect(1, c.Sbzt(), "202612,已申请统计");
            // With the confirmation already rolled back, a second Rollback is refused.
            Assert.Equal(-1, c.Rollback());
        }

        [Fact]
        public void TsQrhz_TsQrgx_TsDktj_Tstjmx_DownloadTs_ConfirmAndCountTheRefundSelection()
        {
            Login();
            Expect(-9000, c.TsDktj("202612"), "没有符合条件的记录！");
            // 800.00 + 300.00 = 1100.00, with tax 104.00 + 39.00 = 143.00.
            Expect(1, c.TsQrhz(), "2=1100.00=143.00");
            Expect(1, c.TsQrgx(), "已确认2份退税勾选发票");
            Expect(-1, c.TsQrgx(), "错误码：n4000005,描述：没有待确认的退税勾选发票");
            Login();
            Expect(1, c.TsDktj("202612"), "01,2,1100.00,143.00");
            Expect(1, c.Tstjmx("202612"), "1300201130,00100003,2026-12-15,91120116MA0SELL02B,800.00,104.00,2026-12;" +
                "1300201130,00100004,2026-12-18,91110108MA0SELL01A,300.00,39.00,2026-12");
            // DownloadTs leaves GetLastResult empty and puts the count in GetKey(2) and the table
            // in GetKey(3).
            Expect(1, c.DownloadTs("202612"), "");
            Assert.Equal("2", c.GetKey(2));
            Assert.Equal(3, c.GetKey(3).Split('\n').Length);
        }

        [Fact]
        public void Tstjmx_ReadsEveryPageOfALongTableAndKeepsTheSession()
        {
            // {0} is filled with Replace, since string.Format would choke on the JSON braces.
            var invoice = "{\"gfsbh\":\"" + A + "\",\"fpdm\":\"1300201130\",\"fphm\":\"{0}\",\"kprq\":\"2026-12-01\",\"xfsbh\":\"S\"," +
                "\"xfmc\":\"X\",\"je\":\"1.00\",\"se\":\"0.13\",\"fplx\":\"01\",\"gxzt\":\"0\",\"qrssq\":\"\",\"tsgxzt\":\"1\",\"tsqryf\":\"2026-12\"}";
            WithPlatform("{\"ymbb\":\"4.0.02\",\"ssq\":\"202612\",\"taxpayers\":[{\"nsrsbh\":\"" + A + "\",\"name\":\"n\"," +
                "\"mail\":\"\",\"tel\":\"\",\"addr\":\"\",\"zipcode\":\"\",\"state\":\"gx\"}],\"invoices\":[" +
                string.Join(",", Enumerable.Range(0, 250).Select(n => invoice.Replace("{0}", n.ToString("D8")))) + "]}", longUrl =>
            {
                Login(A, longUrl);
                Assert.Equal(1, c.Tstjmx("202612"));
                var rows = c.GetLastResult().Split(';');
                // 250 distinct rows show no page was repeated or skipped. Row 249 checks the
                // order.
                Assert.Equal(250, rows.Distinct().Count());
                Assert.StartsWith("1300201130,00000249,", rows[249]);
                // The token still works after all the paging.
                Assert.Equal(1, c.Nsrcx());
            });
        }

        [Fact]
        public void Szqrmm_Cxqrmmbz_Jyqrmm_SetAndCheckTheConfirmationPassword()
        {
            Login();
            Expect(-10001, c.Cxqrmmbz(), "您还未设置确认密码，是否现在前往设置确认密码！");
            Assert.Equal(1, c.Szqrmm("", "", "pw1", "pw1", "母亲的名字？", "王 芳"));
            Expect(1, c.Cxqrmmbz(), "母亲的名字？");
            Assert.Equal(1, c.Jyqrmm("pw1"));
            Expect(-10002, c.Jyqrmm("pw2"), "确认密码输入错误！");
            // A wrong old password gives 4430188.
            Expect(4430188, c.Szqrmm("bad", "pw2", "", "pw2", "q", "a"), "确认密码保存失败，原密码输入错误！");
            Login();   // a refusal carries its message where the token was
            Assert.Equal(1, c.Szqrmm("pw1", "pw2", "", "pw2", "q", "a"));
            Assert.Equal(1, c.Jyqrmm("pw2"));
            Assert.Equal(1, c.Szqrmm("pw2", "it's\\", "", "it's\\", "q", "a"));   // quote and backslash
            Assert.Equal(1, c.Jyqrmm("it's\\"));
        }

        [Fact]
        public void Qrwjmm_ResetsTheConfirmationPasswordOnTheRightAnswer()
        {
            Login();
            Assert.Equal(1, c.Szqrmm("", "", "pw1", "pw1", "城市？", "石家庄"));
            Expect(-10003, c.Qrwjmm("保定"), "提示问题答案输入错误！");
            Expect(1, c.Qrwjmm("石家庄"), "密码重置成功，是否现在前往重新设置确认密码！");
            Assert.Equal(-10001, c.Cxqrmmbz());
        }

        [Theory]
        [InlineData("Gxcx")] [InlineData("BdkGxcx")] [InlineData("Dpcx")] [InlineData("Gxtj")] [InlineData("BdkGxtj")]
        [InlineData("JkscxDK")] [InlineData("JksGxtjDK")] [InlineData("JkscxBDK")] [InlineData("JksGxtjBDK")]
        [InlineData("JksDktjmx")] [InlineData("QhSsq")] [InlineData("Htssq")] [InlineData("Dktjmx")] [InlineData("Qrgx")]
        [InlineData("Qrqm")] [InlineData("TsGxcx")] [InlineData("TsGxtj")] [InlineData("Download")] [InlineData("DownloadDktj")]
        public void LicensedJobs_StopAtTheLicenceRefusal(string job)
        {
            Login();
            var jobs = new Dictionary<string, Func<int>>
            {
                { "Gxcx", () => c.Gxcx() }, { "BdkGxcx", () => c.BdkGxcx() }, { "Dpcx", () => c.Dpcx("1300201130", "00100001") },
                { "Gxtj", () => c.Gxtj("1300201130", "00100001", "2026-12-02", "1", "130.00") },
                { "BdkGxtj", () => c.BdkGxtj("1300201130", "00100001", "2026-12-02", "1", "130.00") },
                { "JkscxDK", () => c.JkscxDK() }, { "JksGxtjDK", () => c.JksGxtjDK("1", "1", "1", "1", "2026-12-01", 1, 1) },
                { "JkscxBDK", () => c.JkscxBDK() }, { "JksGxtjBDK", () => c.JksGxtjBDK("1", "1", "1", "2026-12-01", 1, 1) },
                { "JksDktjmx", () => c.JksDktjmx("0") }, { "QhSsq", () => c.QhSsq() }, { "Htssq", () => c.Htssq() },
                { "Dktjmx", () => c.Dktjmx("0") }, { "Qrgx", () => c.Qrgx("202612", "", "") }, { "Qrqm", () => c.Qrqm("pw") },
                { "TsGxcx", () => c.TsGxcx() }, { "TsGxtj", () => c.TsGxtj("1300201130", "00100001", "2026-12-02", "1") },
                { "Download", () => c.Download("2026-12-01", "2026-12-31") }, { "DownloadDktj", () => c.DownloadDktj("0", "") },
            };
            // Every job listed here stops at the licence check with -1 before doing anything.
            Expect(-1, jobs[job](), "未授权：税号" + A + "没有有效的注册码（类型05），请联系服务单位授权");
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, A, "zcm_SQ")));
        }

        [Fact]
        public void Getdate_FallsBackToTodayWhenTheLicenceIsRefused()
        {
            // Without a login or licence, Getdate gives today's local date as yyyy-MM-dd.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), c.Getdate());
        }

        [Fact]
        public void NoUrl_NoToken_ServerDown_AreReported()
        {
            // Without a URL, jobs return -1 with this message.
            Expect(-1, c.Nsrcx(), "未设置平台地址，请先调用SetUrl");
            Assert.Equal(-1, c.Sbzt());
            c.SetUrl(url);
            c.SetTaxCode(A);
            Expect(-1, c.Hqssq(), "税号或token为空，请先设置税号并登录");
            platform.Kill();
            platform.WaitForExit();
            // An unreachable platform gives -2, apart from the -1 of refusals.
            Assert.Equal(-2, c.Quit());
        }

        [Fact]
        public void AWrongSign_IsRefused()
        {
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zzsfpV1.0.js");
            var text = File.ReadAllText(script);
            Login();
            try
            {
                // The signature keeps its length but changes its digits, so the platform refuses
                // it as n4000003.
                File.WriteAllText(script, text.Replace("return hex;", "return hex.substring(1) + '0';"));
                Expect(-1, c.Sqtj(), "返回代码：n4000003,描述：签名校验失败");
            }
            finally
            {
                // Restores the script so later tests sign correctly.
                File.WriteAllText(script, text);
            }
        }
    }
}
