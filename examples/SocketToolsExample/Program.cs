using System;
using SocketTools;

namespace SocketToolsExample
{
    /// <summary>
    /// Uses the HTTP client component as a caller would: create it, set the URL and options, then
    /// GET and POST against the address given (default http://127.0.0.1:8080/), printing what
    /// comes back. The component's runtime licence refuses, so each transfer ends in its own
    /// not-licensed error.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";

            using (HttpClient client = new HttpClient())
            {
                client.OnError += (sender, e) => Console.WriteLine("OnError: {0} ({1:D})", e.Description, e.Error);

                client.URL = url;
                client.Timeout = 30;
                client.KeepAlive = true;
                client.UserAgent = "SocketToolsExample/1.0";
                Console.WriteLine("URL: {0}  host: {1}{2}  port: {3}  resource: {4}",
                    client.URL, client.HostName, client.HostAddress, client.RemotePort, client.Resource);
                Console.WriteLine("Options: {0}  initialized: {1}  library: {2}", client.Options, client.IsInitialized, client.Version);

                string response = string.Empty;
                bool ok = client.GetData(client.Resource, ref response);
                Console.WriteLine("GetData: {0}  LastError: {1}  \"{2}\"  response: \"{3}\"", ok, client.LastError, client.LastErrorString, response);

                ok = client.PostData(client.Resource, "name=value", ref response);
                Console.WriteLine("PostData: {0}  LastError: {1}  \"{2}\"  response: \"{3}\"", ok, client.LastError, client.LastErrorString, response);

                client.ThrowError = true;
                try
                {
                    client.GetData(client.Resource, ref response);
                }
                catch (HttpClientException ex)
                {
                    Console.WriteLine("HttpClientException: {0}", ex);
                }
            }
        }
    }
}
