// Stand-in for the invoicing host's invoice kinds (Aisino.Fwkp.CommonLibrary.FPZL): the three kinds
// ClientProcess compares with, each code being its own name.
namespace Aisino.Fwkp.CommonLibrary
{
    public static class FPZL
    {
        public const string ZYFP = "ZYFP";
        public const string PTFP = "PTFP";
        public const string DZFP = "DZFP";
    }
}
