using System.Runtime.InteropServices;

namespace Cryp_Ctl
{
    /// <summary>
    /// The control's coclass interface, as FPDKCrypt names it: the dispatch interface _CryptCtl;
    /// `new CryptCtl()` creates its coclass.
    /// </summary>
    [ComImport]
    [CoClass(typeof(CryptCtlClass))]
    [Guid("B28666A1-EB13-4CE8-9BCD-C83BE40A1BDF")]
    public interface CryptCtl : _CryptCtl
    {
    }
}
