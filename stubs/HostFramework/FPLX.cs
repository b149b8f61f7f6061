// Stand-in for the invoicing host's invoice type converter (Aisino.Fwkp.BusinessObject.FPLX). The
// stand-in host numbers invoice types one way only, so a code converts to itself.
namespace Aisino.Fwkp.BusinessObject
{
    public class FPLX
    {
        public int ConvertFromMSSBToFWKP(int code)
        {
            return code;
        }
    }
}
