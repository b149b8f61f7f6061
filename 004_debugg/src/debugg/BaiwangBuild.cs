using System;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;

namespace debugg
{
    class BaiwangBuild
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int BaseLinkFunc(int hModule, char[] in01, char[] in02, char[] in03, char[] in04, char[] in05, char[] in06, char[] in07, char[] in08, char[] in09, char[] in10, out System.Text.StringBuilder out1, out System.Text.StringBuilder out2, out System.Text.StringBuilder out3);
        [DllImport("Kernel32.dll")]
        public static extern int LoadLibrary(string lpFileName);
        [DllImport("Kernel32.dll")]
        public static extern bool FreeLibrary(int hModule);
        [DllImport("Kernel32.dll")]
        public static extern IntPtr GetProcAddress(int hModule, string lpProcName);
        public static string buildBw(string path, string version,string isInit ,string deviceNo,out int i) {
            // The library is loaded relative to the current working directory, so the call depends
            // on where the process was started.
            int hModule = LoadLibrary(".\\RZ_InterFace.dll");
            IntPtr zs = GetProcAddress(hModule, "BaseLinkFunc");
            var BaseLinkFunc = (BaseLinkFunc)Marshal.GetDelegateForFunctionPointer(zs, typeof(BaseLinkFunc));
            String b ="";
            try
            {
                System.Text.StringBuilder out1 = new System.Text.StringBuilder(500);
                System.Text.StringBuilder out2 = new System.Text.StringBuilder(500);
                System.Text.StringBuilder out3 = new System.Text.StringBuilder(500);
                try
                {
                    // Arguments go across as char arrays with no terminating NUL, and unused slots
                    // are passed as null; only out2 is read back.
                    i = BaseLinkFunc(0, "BWJM".ToCharArray(), path.ToCharArray(), version.ToCharArray(), isInit.ToCharArray(), deviceNo.ToCharArray(), null, null, null, null, null, out out1, out out2, out out3);

                }
                catch (SEHException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                // Concatenating with "" turns a null out2 into an empty string.
                b = out2 + "";
            }
            catch (Exception e)
            {
                // Any failure is reported as code 0 with the exception text as the result string.
                i = 0;
                return e.Message;
            }
            finally
            {
                // The library is unloaded after every call, so each call loads it afresh.
                FreeLibrary(hModule);
            }
            return b;
        }

    }
}
