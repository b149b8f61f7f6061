using System.IO;
using GetHeader;
using Tests.Common;
using Xunit;

namespace GetHeader.Tests
{
    /// <summary>getHeaderValue as its callers reach it: through GXRZ\HebEnuoApi.dll (mapped to the
    /// stand-in beside the assembly) and its result file GXRZ\HebEnuoApi2.txt.</summary>
    public class GetHeaderTests
    {
        [Fact]
        public void GetHeaderValue_ReturnsTheValueComputedFromTaxcodeAndToken()
        {
            Assert.Equal("{\"code\":\"0\",\"value\":\"0102BD02E4B81C8E\"}",
                new GetHeaderInterfaceImpl().getHeaderValue("91130100MA07TEST1X", "token-1234"));
        }

        [Fact]
        public void LibraryAnswers0_FailsWithItsAnswer()
        {
            Assert.Equal("{\"code\":\"-1\",\"value\":\"获取加密串失败，接口返回值=0\"}",
                new GetHeaderInterfaceImpl().getHeaderValue(null, "token-1234"));
        }

        [Fact]
        public void SuccFalse_FailsWithFalseMessage()
        {
            Assert.Equal("{\"code\":\"-1\",\"value\":\"转发请求获取加密返回为false\"}",
                new GetHeaderInterfaceImpl().getHeaderValue("91130100MA07TEST1X", ""));
        }

        /// <summary>The library answers (not "0") but leaves the given result file: the example runs
        /// in a copy of the output whose GetHeader.dll.config maps the entry point to libc's strdup.</summary>
        [Theory]
        [InlineData(null, "未找到HebEnuoApi2.txt文件！")]
        [InlineData("{\"succ\":\"true\",\"v\":\"AB\"}\n", "HebEnuoApi2.txt文件内容错误！")]
        [InlineData("{\"v\":\"AB\"}", "获取请求加密串格式有误")]
        public void ResultFileMissingMalformedOrWithoutSucc_Fails(string content, string message)
        {
            var dir = Stub.CopyOfOutput();
            File.WriteAllText(Path.Combine(dir, "GetHeader.dll.config"), "<configuration><dllmap dll=\"GXRZ\\HebEnuoApi.dll\">" +
                "<dllentry dll=\"libc.so.6\" name=\"hebEnuoApi_get985689fk3Ku\" target=\"strdup\" /></dllmap></configuration>");
            if (content != null)
            {
                Directory.CreateDirectory(Path.Combine(dir, "GXRZ"));
                File.WriteAllText(Path.Combine(dir, "GXRZ", "HebEnuoApi2.txt"), content);
            }
            string output;
            Assert.Equal(0, Stub.RunMono(dir, "GetHeaderExample.exe", "91130100MA07TEST1X token-1234", out output));
            Assert.Equal("{\"code\":\"-1\",\"value\":\"" + message + "\"}", output.Trim());
        }
    }
}
