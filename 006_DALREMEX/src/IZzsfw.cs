/*
 * Defines the interface, tagged with a fixed GUID, through which callers configure and drive the
 * DALREMEX component. The void setters take configuration values such as a URL, tax code,
 * passwords and a proxy, and return nothing. The operations from Fpcx through Loadtoken mostly
 * return an int and take plain strings and ints, many with defaults. GetLastResult, GetKey and
 * GetVersion return strings, and every member from LoginInit to the end returns its result as a
 * string.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Xml.Serialization;
using System.Windows.Forms;
using Newtonsoft.Json;
using log4net;
using Cryp_Ctl;

namespace DALREMEX
{
    /// <summary>
    /// The GUID is the interface identity that COM clients bind to, so changing it breaks any
    /// client built against the current value.
    /// </summary>
    [Guid("019C90AC-0101-4870-B35D-40140F847E55")]
    public interface IZzsfw
    {
        void SetUrl(string url);

        void SetTaxCode(string taxCode);

        void SetPassword(string psw);

        void SetPlatformPassword(string psw);

        string GetLastResult();

        /// <summary>
        /// Every parameter is optional. fpzt and hxzt default to literal text that includes
        /// parentheses and quotes, so an implementation receives the strings (0) and ('0') rather
        /// than numbers.
        /// </summary>
        int Fpcx(
          string kprq_q = "",
          string kprq_z = "",
          string fphm = "",
          string fpdm = "",
          string xfsbh = "",
          string fpzt = "(0)",
          string hxzt = "('0')",
          string isqr = "N");

        int Dalremex(string fpdm, string fphm, string kprq, string zt);

        int Nsrcx();

        int Nsrtj(
          string name = "",
          string mail = "",
          string tel = "",
          string addr = "",
          string zipCode = "",
          string password = "");

        int Sbqrxx();

        int Sbqrxxcx();

        int Qrgycx();

        /// <summary>
        /// Unlike Fpcx, the status filters here are ints. Each defaults to -1 except gxzt, which
        /// defaults to 0.
        /// </summary>
        int Gxcx(
          string fpdm = "",
          string fphm = "",
          string kprq_q = "",
          string kprq_z = "",
          string xfsbh = "",
          int glzt = -1,
          int gxzt = 0,
          int fpzt = -1,
          int fplx = -1);

        int Qrxx(string ssq);

        string GetKey(int i);

        string GetVersion();

        int FpcxEx(string kprq_q, string kprq_z, string fphm, string fpdm, string cxfw);

        int Qrjg(int qrzt, string ssq);

        int Lsqrxx(string ssq);

        /// <summary>
        /// The extra yxse argument comes after zt, and BdkGxtj places se in the same position.
        /// </summary>
        int Gxtj(string fpdm, string fphm, string kprq, string zt, string yxse);

        int Hqssq();

        int Qrgx(string ssq, string ljhzxx, string bchzxx);

        int Qrhz(string ssq);

        int Download(string kprq_q, string kprq_z, string xfsbh = "", string gxzt = "0");

        /// <summary>
        /// The port is an int, separate from the uri string.
        /// </summary>
        void SetProxy(string uri, int port, string userName, string password);

        int Qrfpxx(string ssq);

        int Dktjdq();

        int Dktjwq(string tjyf);

        int Dktjmx(string zt, string tjyf);

        int DownloadDktj(string zt, string tjyf);

        int QueryQrxx();

        int Sbzt();

        int Rollback();

        int Htssq();

        int Hqhtyf();

        int Sqtj();

        int Cxtj();

        int Qrqm(string pw);

        /// <summary>
        /// The string filters match Gxcx, but gxzt defaults to -1 here. The ints also come in a
        /// different order (gxzt, fpzt, glzt instead of glzt, gxzt, fpzt), so a positional Gxcx
        /// argument list must not be reused here.
        /// </summary>
        int TsGxcx(
          string fpdm = "",
          string fphm = "",
          string kprq_q = "",
          string kprq_z = "",
          string xfsbh = "",
          int gxzt = -1,
          int fpzt = -1,
          int glzt = -1);

        int TsGxtj(string fpdm, string fphm, string kprq, string zt);

        int TsQrhz();

        int TsQrgx();

        int Tstjmx(string tjyf);

        int DownloadTs(string tjyf);

        /// <summary>
        /// Here glzt and gxzt both default to 0, while fplx defaults to -1.
        /// </summary>
        int BdkGxcx(
          string fpdm = "",
          string fphm = "",
          string kprq_q = "",
          string kprq_z = "",
          string xfsbh = "",
          int glzt = 0,
          int gxzt = 0,
          int fplx = -1);

        int BdkGxtj(string fpdm, string fphm, string kprq, string zt, string se);

        int Quit();

        int TsDktj(string tjyf);

        int Dpcx(string fpdm, string fphm);

        int QhSsq();

        int JkscxDK(string jkshm = "", string rq_q = "", string rq_z = "", int glzt = -1, int gxzt = 0);

        int JksGxtjDK(string jkshm, string zt, string se, string yxse, string tfrq, int num, int gxzt);

        int JkscxBDK(string jkshm = "", string rq_q = "", string rq_z = "", int glzt = -1, int gxzt = 0);

        /// <summary>
        /// Takes the JksGxtjDK arguments without yxse, so se is followed directly by tfrq. The same
        /// positional list cannot serve both methods.
        /// </summary>
        int JksGxtjBDK(string jkshm, string zt, string se, string tfrq, int num, int gxzt);

        int JksDktjmx(string zt, string tjyf = "");

        /// <summary>
        /// All six strings are required and have no defaults.
        /// </summary>
        int Szqrmm(
          string ypassword,
          string xpassword,
          string password,
          string confirpassword,
          string question,
          string answer);

        int Cxqrmmbz();

        int Jyqrmm(string qrpassword);

        int Czqrmm();

        int DZSWJLogin(string dqdm, string systemId, string username, string dzswj_password, string channelUrl);

        int NokeyLoginEx(string dqdm, string systemId, string etaxUrl, string channelUrl);

        int Qrwjmm(string answer);

        int NokeyLogin_hebei(string etaxURL, string username, string dzswj_password);

        int Hqbcsq();

        int Loadtoken();

        /// <summary>
        /// From here on, every member returns a string rather than an int status.
        /// </summary>
        string LoginInit(string url, string version, string taxCode, string pwd);

        string CheckDeviceIsExist();

        string ReadTaxInfo();

        string CheckDeviceLogin(string pwd);

        string WrzCx(string kprq_q = "", string kprq_z = "");

        string YrzCx(string cxyf);

        string WrzCxBus(
          string fpdm = "",
          string fphm = "",
          string kprq_q = "",
          string kprq_z = "",
          string xfsh = "",
          int gxzt = 0,
          int fplx = -1);

        /// <summary>
        /// Unlike Dalremex, this takes yxse and gxzt in place of zt and returns a string.
        /// </summary>
        string DalremexBus(string fpdm, string fphm, string kprq, string yxse, string gxzt);

        string SqtjBus();

        string CxtjBus();

        string QrsbBus();

        string Fpxz(string sjlx, string fplx, string kprq_q, string kprq_z, int page);

        string Fpcy(string sjlx, string fplx, string fpdm, string fphm, string kprq);

        string GetFpmx(string fplx, string fpdm, string fphm, string kprq);

        /// <summary>
        /// Has the same parameters and defaults as WrzCxBus except that it has no trailing fplx.
        /// </summary>
        string TsGxCxBus(
          string fpdm = "",
          string fphm = "",
          string kprq_q = "",
          string kprq_z = "",
          string xfsh = "",
          int gxzt = 0);

        string TsgxBus(string fpdm, string fphm, string kprq, string gxzt);

        string TsQrgxBus();

        string GetSsq();
    }
}
