using System;
using System.IO;
using Aisino.Fwkp.Print.Template;
using InvoiceClient2;
using log4net.Config;

namespace InvoiceClient2Example
{
    /// <summary>
    /// Does the host's part for the invoice-client plug-in: sets up logging and the host stand-in's
    /// setting, creates ClientProcess, writes a request file and calls InvokeService0100 and
    /// InvokeService0001, printing their outputs and the reply file.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            BasicConfigurator.Configure();
            PrinterInterface.isUseControl = "1";
            ClientProcess client = new ClientProcess();
            string code, error, path;

            client.InvokeService0100(null, null, out code, out error, out path);
            Console.WriteLine("InvokeService0100: code=" + code + " error=" + error);

            string input = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<REQUEST><NSRSBH>91110000123456789X</NSRSBH><KPJH>0</KPJH><FPZL>PTFP</FPZL></REQUEST>";
            string entryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZHXT0001.xml");
            File.WriteAllText(entryPath, input);
            client.InvokeService0001(entryPath, input, out code, out error, out path);
            Console.WriteLine("InvokeService0001: code=" + (code ?? "null") + " error=" + (error ?? "null") + " path=" + path);
            Console.WriteLine(File.ReadAllText(Path.Combine(path, "RTN_1_16_3.xml")));
        }
    }
}
