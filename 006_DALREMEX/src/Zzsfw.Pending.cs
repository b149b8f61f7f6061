using System;

namespace DALREMEX
{
    /// <summary>
    /// Members that IZzsfw declares and no file writes yet; they throw until they are written.
    /// </summary>
    public partial class Zzsfw
    {
        public int Loadtoken() { throw new NotImplementedException(); }
        public string LoginInit(string url, string version, string taxCode, string pwd) { throw new NotImplementedException(); }
        public string CheckDeviceIsExist() { throw new NotImplementedException(); }
        public string ReadTaxInfo() { throw new NotImplementedException(); }
        public string CheckDeviceLogin(string pwd) { throw new NotImplementedException(); }
    }
}
