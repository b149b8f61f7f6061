using System;

namespace GetHeaderExample
{
    /// <summary>Asks 007_GetHeader for the Hebei platform's header value, as its callers do, and
    /// prints the answer: GetHeaderExample [taxcode] [logintoken].</summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string taxcode = args.Length > 0 ? args[0] : "91130100MA07TEST1X";
            string logintoken = args.Length > 1 ? args[1] : "token-1234";
            Console.WriteLine(new GetHeader.GetHeaderInterfaceImpl().getHeaderValue(taxcode, logintoken));
        }
    }
}
