using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Tests.Common;
using Xunit;

namespace UninstallMsg.Tests
{
    /// <summary>Runs UninstallMsg.exe as its users do, against the client-information service stand-in.</summary>
    public class UninstallTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes UserBin.dll and reads
        /// received.jsonl in its own copy of the output folder.
        /// </summary>
        readonly string dir = Stub.CopyOfOutput();
        readonly string record;
        readonly Process service;
        readonly string url;

        public UninstallTests()
        {
            record = Path.Combine(dir, "received.jsonl");
            // The record path is quoted so it stays one argument even if the folder path has
            // spaces.
            service = Stub.StartServer("ClientInfoService/service.py", "0 \"" + record + "\"", out url);
        }

        /// <summary>
        /// ServiceDown_ExitsQuietly has already stopped the service, so Stop is called twice in
        /// that test.
        /// </summary>
        public void Dispose() { Stub.Stop(service); }

        void WriteUserBin(string url, string extra = "")
        {
            // UserBin.dll is written as INI text with CRLF line endings, despite its name.
            File.WriteAllText(Path.Combine(dir, "UserBin.dll"), "[系统]\r\n接口地址=" + url + "\r\n企业编号=B0001\r\n" + extra);
        }

        string[] Received()
        {
            // No file means the service received nothing, so an empty array lets Assert.Empty
            // pass.
            return File.Exists(record) ? File.ReadAllLines(record) : new string[0];
        }

        string Run(string args)
        {
            string output;
            int exit = Stub.RunMono(dir, "UninstallMsg.exe", args, out output);
            Assert.True(exit == 0, output);
            return output;
        }

        [Fact]
        public void RZ_SendsTheUninstallNoticeReadFromBothIniFiles()
        {
            WriteUserBin(url, "程序版本=2.3.1\r\n[采集规则]\r\n是否自动采集=0\r\n");
            File.WriteAllText(Path.Combine(dir, "Config.ini"),
                "[设置]\r\n企业名称=测试企业(A&B)有限公司\r\n税号=91110000123456789X\r\n开票机号=3\r\n[系统]\r\n上次发送数据时间=2026-12-01 10:00:00\r\n");
            Run("RZ");
            var sent = Received().Single();
            Assert.Equal("{\"bcode\": \"B0001\", \"company\": \"测试企业(A&B)有限公司\", \"ctaxno\": \"91110000123456789X\", " +
                "\"deviceno\": \"3\", \"clientversion\": \"2.3.1\", \"clientstate\": \"2\", \"autogather\": \"0\", " +
                "\"lastsenddate\": \"2026-12-01 10:00:00\", \"gathermemo\": \"程序卸载\"}", sent);
        }

        [Fact]
        public void RZ_SendsDefaultsForMissingKeysAndConfigFile()
        {
            WriteUserBin(url);
            Run("RZ");
            var sent = Received().Single();
            Assert.Contains("\"company\": \"\"", sent);
            Assert.Contains("\"clientversion\": \"1.0.0\"", sent);
            Assert.Contains("\"autogather\": \"1\"", sent);
        }

        static object CallWebServiceBase(string method, params object[] args)
        {
            return Assembly.Load("UninstallMsg").GetType("UninstallMsg.WebServiceBase").GetMethod(method).Invoke(null, args);
        }

        [Fact]
        public void QuerySoapWebService3_PostsASoapCallTheServiceReads()
        {
            CallWebServiceBase("QuerySoapWebService3", url, "updateClientInfo",
                new Hashtable { { "xml", "<root><gathermemo>程序卸载</gathermemo></root>" } });
            Assert.Contains("\"gathermemo\": \"程序卸载\"", Received().Single());
        }

        [Fact]
        public void HashtableToXml_ClosesTheCiphertextElement()
        {
            var xml = (string)CallWebServiceBase("hashtableToXml", new Hashtable { { "ciphertext", "QUJDRA==" } });
            // XElement.Parse throws on an unclosed element, so parsing is itself part of the
            // check.
            Assert.Equal("QUJDRA==", XElement.Parse(xml).Value);
        }

        [Fact]
        public void NoArgumentOrAnotherArgument_SendsNothing()
        {
            WriteUserBin(url);
            Assert.Equal("", Run(""));
            // The argument match is case-sensitive, so lowercase "rz" must send nothing.
            Assert.Equal("", Run("rz"));
            Assert.Empty(Received());
        }

        [Fact]
        public void EmptyUrl_PrintsUrlEmpty()
        {
            WriteUserBin("");
            Assert.Equal("url 为空", Run("RZ").Trim());
            Assert.Empty(Received());
        }

        [Fact]
        public void ServiceDown_ExitsQuietly()
        {
            // The address is kept so UserBin points at a port that no longer answers.
            var down = url;
            Stub.Stop(service);
            WriteUserBin(down);
            Assert.Equal("", Run("RZ"));
            Assert.Empty(Received());
        }
    }
}
