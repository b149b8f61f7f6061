/*
 * Loads a native library from the working directory, looks up one exported entry point and calls
 * it with a fixed command tag plus a data path, version flag, init flag and device number. It
 * returns the text the library wrote to its second output buffer, with the library's status in
 * resultCode. The library is loaded and freed on each call. An exception raised once the try block
 * is entered becomes a result code of 0, with the exception message as the returned string.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;

namespace debugg
{
    class BaiwangBuild
    {
        /// <summary>
        /// The calling convention must match the native export, or the stack is left unbalanced
        /// after the call; each StringBuilder is marshalled as a writable buffer the library fills.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int BaseLinkFunc(int hModule, string in01, string in02, string in03, string in04, string in05, string in06, string in07, string in08, string in09, string in10, System.Text.StringBuilder out1, System.Text.StringBuilder out2, System.Text.StringBuilder out3);
        [DllImport("Kernel32.dll")]
        public static extern int LoadLibrary(string lpFileName);
        [DllImport("Kernel32.dll")]
        public static extern bool FreeLibrary(int hModule);
        [DllImport("Kernel32.dll")]
        public static extern IntPtr GetProcAddress(int hModule, string lpProcName);
        public static string buildBw(string path, string version,string isInit ,string deviceNo,out int resultCode) {
            // The relative path is resolved against the current directory; if loading fails the
            // handle is 0, GetProcAddress yields a zero pointer, and GetDelegateForFunctionPointer
            // then throws inside the try, ending in resultCode 0 and that exception's message.
            int hModule = LoadLibrary(".\\RZ_InterFace.dll");
            IntPtr procAddress = GetProcAddress(hModule, "BaseLinkFunc");
            String result ="";
            try
            {
                var baseLinkFunc = (BaseLinkFunc)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(BaseLinkFunc));
                // Capacity 500 is the buffer size handed to the library for each output.
                System.Text.StringBuilder out1 = new System.Text.StringBuilder(500);
                System.Text.StringBuilder out2 = new System.Text.StringBuilder(500);
                System.Text.StringBuilder out3 = new System.Text.StringBuilder(500);
                try
                {
                    // Arguments go across as NUL-terminated strings, and unused slots are passed as
                    // null; the library writes into the three buffers and only out2 is read back.
                    resultCode = baseLinkFunc(0, "BWJM", path, version, isInit, deviceNo, null, null, null, null, null, out1, out2, out3);

                }
                catch (SEHException ex)
                {
                    // Both rethrows land in the outer catch below, which turns them into a
                    // message.
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                // out2 holds the text the library wrote into it.
                result = out2.ToString();
            }
            catch (Exception e)
            {
                // An out parameter must be assigned on every return path; 0 marks a failed call.
                resultCode = 0;
                return e.Message;
            }
            finally
            {
                // Runs after either return, so the library is unloaded on success and on failure.
                FreeLibrary(hModule);
            }
            return result;
        }

    }
}
