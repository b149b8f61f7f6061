/*
 * Calls InvoiceClient2's ClientProcess services directly, with the static
 * PrinterInterface.isUseControl setting decided per test. Each test writes the request XML to a
 * unique temporary file and first deletes the inp_0001 reply folder beside the assembly, so a
 * reply file can only come from the current call. Tests then check the code, error and path out
 * values and whether RTN_1_16_3.xml was saved.
 */
using System;
using System.IO;
using Aisino.Fwkp.Print.Template;
using InvoiceClient2;
using Xunit;

namespace InvoiceClient2.Tests
{
    /// <summary>Calls the plug-in's services as the host does, with the host stand-in's setting.</summary>
    public class ClientProcessTests : IDisposable
    {
        const string Request = "<REQUEST><NSRSBH>91110000123456789X</NSRSBH><KPJH>3</KPJH></REQUEST>";
        readonly ClientProcess client = new ClientProcess();
        readonly string requestFile = Path.Combine(Path.GetTempPath(), "ZHXT0001-" + Guid.NewGuid().ToString("N") + ".xml");
        /// <summary>
        /// The folder is beside the plug-in assembly; InvokeService0001 reports it as its path, and
        /// saved replies go there.
        /// </summary>
        readonly string replyFolder = Path.Combine(Path.GetDirectoryName(typeof(ClientProcess).Assembly.Location), "inp_0001");
        string code, error, path;

        public ClientProcessTests()
        {
            // The setting is static and shared, so the constructor sets "1" again before every
            // test; one test changes it to "0" afterwards.
            PrinterInterface.isUseControl = "1";
            File.WriteAllText(requestFile, Request);
            if (Directory.Exists(replyFolder))
                Directory.Delete(replyFolder, true);
        }

        public void Dispose()
        {
            // File.Delete does not throw on a missing file, so this also suits the test that
            // deletes the request file itself.
            File.Delete(requestFile);
        }

        string Reply
        {
            get { return Path.Combine(replyFolder, "RTN_1_16_3.xml"); }
        }

        [Fact]
        public void InvokeService0100_OpensTheTaxCard()
        {
            // Null arguments still give the success code, an empty error and no path.
            client.InvokeService0100(null, null, out code, out error, out path);
            Assert.Equal("0000000", code);
            Assert.Equal("", error);
            Assert.Null(path);
        }

        [Fact]
        public void InvokeService0001_SavesTheHostReplyAndPassesBackItsCode()
        {
            client.InvokeService0001(requestFile, Request, out code, out error, out path);
            Assert.Equal("0000000", code);
            Assert.Null(error);
            Assert.Equal(replyFolder, path);
            string saved = File.ReadAllText(Reply);
            // The saved reply holds the taxpayer number and the invoicing machine number from the
            // request.
            Assert.Contains("<PROPERTIES COUNT=\"2\">", saved);
            Assert.Contains("<NSRSBH>91110000123456789X</NSRSBH>", saved);
            Assert.Contains("<KPJH>3</KPJH>", saved);
        }

        [Fact]
        public void InvokeService0001_WithoutUseControl_AnswersSuccessWithoutAskingTheHost()
        {
            PrinterInterface.isUseControl = "0";
            client.InvokeService0001(requestFile, Request, out code, out error, out path);
            Assert.Equal("0000000", code);
            Assert.Equal("", error);
            Assert.Equal(replyFolder, path);
            // With isUseControl "0" the success answer comes without any reply file.
            Assert.False(File.Exists(Reply));
        }

        [Fact]
        public void InvokeService0001_MissingRequestFile_Answers2000001()
        {
            File.Delete(requestFile);
            client.InvokeService0001(requestFile, Request, out code, out error, out path);
            Assert.Equal("2000001", code);
            Assert.Equal("获取交互文件失败", error);
        }

        [Fact]
        public void InvokeService0001_NullInput_AnswersEmptyMessage()
        {
            // A null message gives -1 and nothing saved.
            client.InvokeService0001(requestFile, null, out code, out error, out path);
            Assert.Equal("-1", code);
            Assert.Equal("报文参数为空", error);
            Assert.False(File.Exists(Reply));
        }

        [Fact]
        public void InvokeService0001_EmptyHostReply_AnswersParametersEmpty()
        {
            client.InvokeService0001(requestFile, "<REQUEST/>", out code, out error, out path);
            Assert.Equal("-1", code);
            Assert.Equal("上送参数不能是空:返回信息为空", error);
            Assert.False(File.Exists(Reply));
        }

        [Fact]
        public void InvokeService0001_HostError_IsPassedThrough()
        {
            // The unclosed element makes malformed XML; the host's own code and "报文格式错误:" prefix
            // come back unchanged.
            client.InvokeService0001(requestFile, "<REQUEST>", out code, out error, out path);
            Assert.Equal("1016001", code);
            Assert.StartsWith("报文格式错误:", error);
            Assert.False(File.Exists(Reply));
        }
    }
}
