using System;
using System.IO;
using SocketTools;
using Xunit;
using ErrorCode = SocketTools.HttpClient.ErrorCode;
using HttpOptions = SocketTools.HttpClient.HttpOptions;

namespace SocketTools.Tests
{
    /// <summary>The HTTP client component, run against its native stand-in (stubs/SocketTools10),
    /// whose runtime licence always refuses.</summary>
    public class HttpClientTests : IDisposable
    {
        readonly HttpClient client = new HttpClient();

        public void Dispose() { client.Dispose(); }

        [Fact]
        public void EveryTransfer_StopsAtTheLicenceRefusal()
        {
            client.URL = "http://127.0.0.1:8080/api";
            Assert.False(client.IsInitialized);
            string output = "x";
            int length = 16;
            string file = Path.GetTempFileName();
            Func<bool>[] transfers =
            {
                () => client.GetData(ref output),
                () => client.GetData("/api", new byte[16], ref length),
                () => client.GetData("/api", new MemoryStream()),
                () => client.GetFile(file),
                () => client.PostData("a=1", ref output),
                () => client.PostData2("a=1", ref output),
                () => client.PostData(new byte[1], 1, new byte[16], ref length),
                () => client.PostFile(file),
                () => client.PostJson("{}", ref output),
                () => client.PostXml("<a/>", ref output),
                () => client.PutData("a"),
                () => client.PutFile(file),
                () => client.PatchData("{}", ref output),
                () => client.OpenFile("/api"),
            };
            foreach (var transfer in transfers)
            {
                client.LastError = ErrorCode.errorNone;
                Assert.False(transfer());
                Assert.Equal(ErrorCode.errorProductNotLicensed, client.LastError);
            }
            Assert.Equal("", output);
            Assert.Equal(0, length);
            Assert.Equal("Product not licensed", client.LastErrorString);
            Assert.False(client.IsConnected);
        }

        [Fact]
        public void Initialize_RefusesAKeyAndRefusesWithoutOne()
        {
            Assert.False(client.Initialize("ANY-LICENSE-KEY"));
            Assert.Equal(ErrorCode.errorInvalidLicense, client.LastError);
            Assert.Equal("Invalid license key", client.LastErrorString);

            Assert.False(client.Initialize());
            Assert.Equal(ErrorCode.errorProductNotLicensed, client.LastError);
            Assert.False(client.IsInitialized);
        }

        [Fact]
        public void Initialize_AfterDispose_Throws()
        {
            client.Dispose();
            Assert.Throws<ObjectDisposedException>(() => client.Initialize());
        }

        [Fact]
        public void ReadsWithoutAConnection_FailWithNotConnected()
        {
            int size = 5;
            DateTime time = DateTime.MinValue;
            string text = "x";
            Assert.False(client.GetFileSize("/a", ref size));
            Assert.Equal(ErrorCode.errorNotConnected, client.LastError);
            Assert.Equal(0, size);
            Assert.False(client.GetFileTime("/a", ref time));
            Assert.Equal(-1, client.Read(ref text));
            Assert.Equal(ErrorCode.errorNotConnected, client.LastError);
            Assert.Equal(-1, client.Read(new byte[4], 5));
            Assert.Equal(ErrorCode.errorInvalidParameter, client.LastError);
        }

        [Fact]
        public void Errors_ReachOnErrorAndThrowOnlyWhenAsked()
        {
            HttpClient.ErrorEventArgs raised = null;
            client.OnError += (s, e) => raised = e;
            string output = null;

            Assert.False(client.GetData("/", ref output));
            Assert.Equal(ErrorCode.errorProductNotLicensed, raised.Error);
            Assert.Equal("Product not licensed", raised.Description);

            raised = null;
            client.ThrowError = true;
            var ex = Assert.Throws<HttpClientException>(() => client.PostJson("/", "{}", ref output));
            Assert.Equal(ErrorCode.errorProductNotLicensed, ex.ErrorCode);
            Assert.Equal(unchecked((int)0x80042EE2), ex.HResult);
            Assert.Equal("Error 12002: Product not licensed", ex.ToString());
            Assert.NotNull(raised);
        }

        [Fact]
        public void SetterErrors_AlwaysThrowAndKeepTheOldValue()
        {
            client.RemotePort = 8080;
            var ex = Assert.Throws<HttpClientException>(() => client.RemotePort = 70000);
            Assert.Equal(ErrorCode.errorInvalidServicePort, ex.ErrorCode);
            Assert.Equal(8080, client.RemotePort);

            client.HostName = "10.0.0.1";
            ex = Assert.Throws<HttpClientException>(() => client.HostAddress = "not.an.address");
            Assert.Equal(ErrorCode.errorInvalidHostAddress, ex.ErrorCode);
            Assert.Equal("10.0.0.1", client.HostAddress);

            ex = Assert.Throws<HttpClientException>(() => client.URL = "ftp://127.0.0.1/a");
            Assert.Equal(ErrorCode.errorInvalidParameter, ex.ErrorCode);
        }

        [Fact]
        public void Url_IsSplitIntoItsPartsAndRebuilt()
        {
            client.URL = "https://user:secret@invoice.example:8443/api/list.php?page=2&size=10";
            Assert.Equal("invoice.example", client.HostName);
            Assert.Equal("", client.HostAddress);
            Assert.Equal(8443, client.RemotePort);
            Assert.True(client.Secure);
            Assert.Equal(HttpOptions.optionSecure, client.Options & HttpOptions.optionSecure);
            Assert.Equal("user", client.UserName);
            Assert.Equal("secret", client.Password);
            Assert.Equal("/api/list.php?page=2&size=10", client.Resource);
            Assert.Equal("https://user:secret@invoice.example:8443/api/list.php?page=2&size=10", client.URL);

            client.URL = "/other";
            Assert.Equal("https://user:secret@invoice.example:8443/other", client.URL);

            client.URL = "http://127.0.0.1/";
            Assert.Equal("", client.HostName);
            Assert.Equal("127.0.0.1", client.HostAddress);
            Assert.Equal(80, client.RemotePort);
            Assert.False(client.Secure);
            Assert.Equal(HttpOptions.optionNone, client.Options & HttpOptions.optionSecure);
            Assert.Equal("", client.UserName);
            Assert.Equal("", client.Password);
            Assert.Equal("http://127.0.0.1/", client.URL);
        }
    }
}
