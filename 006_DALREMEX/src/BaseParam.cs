/*
 * Holds process-wide settings as mutable static fields, which stay empty or zero until a caller
 * assigns them.
 */
namespace DALREMEX
{
    public class BaseParam
    {
        public BaseParam()
        {
        }
        public static string taxcode = "";
        public static string companyName = "";
        public static string gxurl = "";
        public static int spType = 0;
    }
}
