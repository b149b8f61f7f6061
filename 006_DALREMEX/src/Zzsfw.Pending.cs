using System;

namespace DALREMEX
{
    /// <summary>
    /// Members that IZzsfw declares and no file writes yet; they throw until they are written.
    /// </summary>
    public partial class Zzsfw
    {
        public int Czqrmm() { throw new NotImplementedException(); }
        public int Hqbcsq() { throw new NotImplementedException(); }
        public string WrzCx(string kprq_q = "", string kprq_z = "") { throw new NotImplementedException(); }
        public string YrzCx(string cxyf) { throw new NotImplementedException(); }
        public string WrzCxBus(string fpdm = "", string fphm = "", string kprq_q = "", string kprq_z = "", string xfsh = "", int gxzt = 0, int fplx = -1) { throw new NotImplementedException(); }
        public string DalremexBus(string fpdm, string fphm, string kprq, string yxse, string gxzt) { throw new NotImplementedException(); }
        public string SqtjBus() { throw new NotImplementedException(); }
        public string CxtjBus() { throw new NotImplementedException(); }
        public string QrsbBus() { throw new NotImplementedException(); }
        public string Fpxz(string sjlx, string fplx, string kprq_q, string kprq_z, int page) { throw new NotImplementedException(); }
        public string Fpcy(string sjlx, string fplx, string fpdm, string fphm, string kprq) { throw new NotImplementedException(); }
        public string GetFpmx(string fplx, string fpdm, string fphm, string kprq) { throw new NotImplementedException(); }
        public string TsGxCxBus(string fpdm = "", string fphm = "", string kprq_q = "", string kprq_z = "", string xfsh = "", int gxzt = 0) { throw new NotImplementedException(); }
        public string TsgxBus(string fpdm, string fphm, string kprq, string gxzt) { throw new NotImplementedException(); }
        public string TsQrgxBus() { throw new NotImplementedException(); }
        public string GetSsq() { throw new NotImplementedException(); }
    }
}
