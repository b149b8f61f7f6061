/*
 * Runs one whole session of the Zzsfw client from the command line. LoginInit takes the platform
 * URL, the tax number and the PIN from args[0..2], so fewer than three arguments throw before
 * anything is sent. The key checks come next. Loadtoken then logs in, and the query and submission
 * jobs follow in a fixed order, ending with Quit. Loadtoken needs the URL that LoginInit set, or
 * it returns -1.
 */
using System;
using DALREMEX;

namespace DALREMEXExample
{
    /// <summary>
    /// Drives the deduction-platform client as the main program does:
    ///     DALREMEXExample.exe PLATFORM_URL TAX_NUMBER KEY_PIN
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Used for jobs that return a code rather than a JSON string, so the message the job left
        /// in lastResult is printed beside it.
        /// </summary>
        static void Show(string job, object result, Zzsfw client)
        {
            Console.WriteLine("{0} = {1}  {2}", job, result, client.GetLastResult());
        }

        static void Main(string[] args)
        {
            var client = new Zzsfw();
            // The USB key's login through the local signing service (version 0), PIN args[2].
            Console.WriteLine("LoginInit = {0}", client.LoginInit(args[0], "0", args[1], args[2]));
            Console.WriteLine("CheckDeviceIsExist = {0}", client.CheckDeviceIsExist());
            Console.WriteLine("ReadTaxInfo = {0}", client.ReadTaxInfo());
            Console.WriteLine("CheckDeviceLogin = {0}", client.CheckDeviceLogin(args[2]));
            // Success is 3, not 0. No result is checked, so the jobs below still run after a
            // failed login.
            Show("Loadtoken", client.Loadtoken(), client);
            Console.WriteLine("GetVersion = {0}", client.GetVersion());
            Show("Nsrcx", client.Nsrcx(), client);
            Show("FpcxEx", client.FpcxEx("2026-12-01", "2026-12-31", "", "", "1"), client);
            Show("Dalremex 00100001", client.Dalremex("1300201130", "00100001", "2026-12-02", "1"), client);
            Show("Dalremex 00200001", client.Dalremex("1300203130", "00200001", "2026-12-09", "1"), client);
            Show("Hqssq", client.Hqssq(), client);
            Show("Sqtj", client.Sqtj(), client);
            Show("Dktjdq", client.Dktjdq(), client);
            Console.WriteLine("  GetKey(9) = {0}, GetKey(10) = {1}", client.GetKey(9), client.GetKey(10));
            Show("Qrhz", client.Qrhz("202612"), client);
            Show("Sbzt", client.Sbzt(), client);
            Console.WriteLine("GetSsq = {0}", client.GetSsq());
            Console.WriteLine("Fpxz = {0}", client.Fpxz("进项票", "增值税专用发票", "2026-12-01", "2026-12-31", 1));
            Console.WriteLine("Fpcy = {0}", client.Fpcy("进项票", "机动车销售统一发票", "1300203130", "00200001", "2026-12-09"));
            Console.WriteLine("GetFpmx = {0}", client.GetFpmx("增值税专用发票", "1300201130", "00100001", "2026-12-02"));
            Console.WriteLine("CxtjBus = {0}", client.CxtjBus());
            Console.WriteLine("WrzCx = {0}", client.WrzCx("2026-12-01", "2026-12-31"));
            Show("Gxcx", client.Gxcx(), client);
            Show("Quit", client.Quit(), client);
        }
    }
}
