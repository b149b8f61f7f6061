using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using Tests.Common;
using Xunit;

namespace DALREMEX.Tests
{
    /// <summary>
    /// The string forms, Hqbcsq and Czqrmm, logged in as taxpayer A.
    /// </summary>
    public partial class ZzsfwTests
    {
        /// <summary>
        /// The whole reply a string form gives when A has no registration code of type 05. It
        /// carries the same text the int forms leave in GetLastResult.
        /// </summary>
        const string Unlicensed = "{\"key1\":\"-1\",\"key2\":\"未授权：税号" + A + "没有有效的注册码（类型05），请联系服务单位授权\"}";

        /// <summary>
        /// Checks only key1 and the one named key. Other keys in the reply are not compared.
        /// </summary>
        static void Reply(string code, string key, string value, string reply)
        {
            var json = JObject.Parse(reply);
            Assert.Equal(code, (string)json["key1"]);
            Assert.Equal(value, (string)json[key]);
        }

        [Fact]
        public void SqtjBus_CxtjBus_AnswerWithThePlatformsReply()
        {
            Login();
            Select("00100001", "00200001");
            // The two invoices carry tax 130.00 + 65.00 = 195.00.
            Reply("200", "key3", "202612申请统计成功：2份，税额195.00", c.SqtjBus());
            Login();
            // Applying a second time in the same period is refused with n4000005.
            Assert.Equal("{\"key1\":\"-1\",\"key2\":\"返回代码：n4000005,描述：当前属期已申请统计，不能申请统计\"}", c.SqtjBus());
            Login();
            Reply("200", "key3", "202612撤销统计成功", c.CxtjBus());
        }

        [Fact]
        public void TsQrgxBus_ConfirmsTheRefundSelection()
        {
            Login();
            Reply("200", "key2", "已确认2份退税勾选发票", c.TsQrgxBus());
        }

        [Fact]
        public void Fpxz_GivesAPageOfTheInvoicesOfOneKindAndType()
        {
            Login();
            var page = c.Fpxz("进项票", "机动车销售统一发票", "2026-12-01", "2026-12-31", 1);
            Reply("200", "key3", "1300203130,00200001,2026-12-09,2,91120116MA0SELL02B,天津销方二有限公司,500.00,65.00", page);
            Reply("200", "key4", "1", page);
            // Page 2 of a one-invoice listing has an empty key3.
            Reply("200", "key3", "", c.Fpxz("进项票", "", "", "", 2));
            Reply("200", "key4", "0", c.Fpxz("销项票", "", "", "", 1));
        }

        [Fact]
        public void Fpcy_ChecksAnInvoiceAgainstItsTypeAndDate()
        {
            Login();
            Reply("200", "key3", "1300201130,00090001,2026-11-08,91110108MA0SELL01A,1500.00,195.00,已确认",
                c.Fpcy("进项票", "增值税专用发票", "1300201130", "00090001", "2026-11-08"));
            // 00100001 was issued on 2026-12-02, so giving 2026-12-03 is refused as n4000008.
            Assert.Equal("{\"key1\":\"-1\",\"key2\":\"返回代码：n4000008,描述：发票信息不一致：开票日期\"}",
                c.Fpcy("进项票", "增值税专用发票", "1300201130", "00100001", "2026-12-03"));
        }

        [Fact]
        public void GetFpmx_GivesAnInvoicesDetail()
        {
            Login();
            Reply("200", "key3", "1300203130,00200001,2026-12-09,2,91120116MA0SELL02B,天津销方二有限公司," + A + ",500.00,65.00,565.00",
                c.GetFpmx("机动车销售统一发票", "1300203130", "00200001", "2026-12-09"));
        }

        [Fact]
        public void GetSsq_And_Hqbcsq_GiveTheCurrentPeriod()
        {
            Login();
            Assert.Equal("202612", c.GetSsq());
            // Hqbcsq returns 1 and leaves the period in GetLastResult, where GetSsq returns it
            // directly.
            Assert.Equal(1, c.Hqbcsq());
            Assert.Equal("202612", c.GetLastResult());
        }

        [Fact]
        public void Czqrmm_ResetsTheConfirmationPassword()
        {
            Login();
            // -10001 means no confirmation password is set yet.
            Assert.Equal(-10001, c.Czqrmm());
            Assert.Equal(1, c.Szqrmm("", "", "pw1", "pw1", "q", "a"));
            Assert.Equal(1, c.Czqrmm());
            Assert.Equal("密码重置成功，是否现在前往重新设置确认密码！", c.GetLastResult());
            Assert.Equal(-10001, c.Cxqrmmbz());
        }

        [Fact]
        public void ALicensedStringForm_StopsAtTheLicenceRefusal()
        {
            Login();
            Assert.Equal(Unlicensed, c.WrzCx("2026-12-01", "2026-12-31"));
            // The refusal leaves no zcm_SQ file in the tax number's folder.
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, A, "zcm_SQ")));
        }

        [Fact]
        public void StringForms_ReportNoUrl_NoToken_ServerDown()
        {
            // Before SetUrl, a string form answers with a JSON refusal instead of throwing.
            Assert.Equal("{\"key1\":\"-1\",\"key2\":\"未设置平台地址，请先调用SetUrl\"}", c.Fpxz("进项票", "", "", "", 1));
            c.SetUrl(url);
            c.SetTaxCode(A);
            // Without a token, GetSsq gives an empty string and puts the reason in GetLastResult.
            Assert.Equal("", c.GetSsq());
            Assert.Equal("税号或token为空，请先设置税号并登录", c.GetLastResult());
            Login();
            platform.Kill();
            platform.WaitForExit();
            var down = c.GetFpmx("增值税专用发票", "1300201130", "00100001", "2026-12-02");
            // The connection error text varies, so key2 is compared with GetLastResult rather than
            // a fixed message.
            Reply("-1", "key2", c.GetLastResult(), down);
            Assert.NotEmpty(c.GetLastResult());
        }
    }
}
