// Stand-in for the invoicing host's invoice detail line (Aisino.Fwkp.Print.Model.InvSimpleDetail):
// the fields ClientProcess reads.
namespace Aisino.Fwkp.Print.Model
{
    public class InvSimpleDetail
    {
        public string Xh;
        public string Mc;
        public string Je;
        public string Sl;
        public string Se;
        public string Dw;
        public string Ggxh;
        public string Spbm;
        public string Zxbm;
        public string Qyzxbm;
        public string Jsje;
        public string Hsbz;
    }
}
