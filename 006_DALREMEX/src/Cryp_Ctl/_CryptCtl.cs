/*
 * Declares the managed view of an existing COM interface, identified by its GUID, so that calls go
 * straight to the native object's vtable slots. Member order is binding: the six property
 * accessors take the first slots, and each _VtblGap member then reserves the number of slots in
 * its name, which places OpenDeviceEx, CloseDevice, SignData and the rest at their native
 * positions. Strings cross the boundary as BSTR in both directions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Cryp_Ctl
{
    [ComImport]
    [Guid("B28666A1-EB13-4CE8-9BCD-C83BE40A1BDF")]
    public interface _CryptCtl
    {
        [DispId(1073938483)]
        string strResult { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1073938483)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1073938483)] [param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1073938485)]
        int ErrCode { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1073938485)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1073938485)] set; }

        [DispId(1073938486)]
        string ErrMsg { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1073938486)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1073938486)] [param: MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Skips 482 slots after the six accessors above; removing, reordering or resizing any gap
        /// member shifts every later call onto the wrong native entry.
        /// </summary>
        [SpecialName]
        void _VtblGap1_482();

        [SpecialName]
        void _VtblGap2_2();

        /// <summary>
        /// When Passwd is omitted, an empty BSTR is passed.
        /// </summary>
        [DispId(1610809399)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OpenDeviceEx([MarshalAs(UnmanagedType.BStr), In] string Passwd = "");

        [SpecialName]
        void _VtblGap3_1();

        [DispId(1610809401)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CloseDevice();

        /// <summary>
        /// The native value comes back as an int and is not converted to bool.
        /// </summary>
        [DispId(1610809402)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int IsDeviceOpened();

        [SpecialName]
        void _VtblGap4_10();
        /// <summary>
        /// Only strData is required; lenData and flags default to 0 and both string arguments to
        /// empty BSTRs, and no value is returned.
        /// </summary>
        [DispId(1610809413)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SignData(
          [In, MarshalAs(UnmanagedType.BStr)] string strData,
          [In] int lenData = 0,
          [In, MarshalAs(UnmanagedType.BStr)] string strSignAlgId = "",
          [In, MarshalAs(UnmanagedType.BStr)] string strTime = "",
          [In] int flags = 0);
        [SpecialName]
        void _VtblGap5_9();

        [DispId(1610809423)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ClientHello([In] int dwFlags);

        [SpecialName]
        void _VtblGap6_1();

        [DispId(1610809425)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ClientAuth([MarshalAs(UnmanagedType.BStr), In] string strServerHello);

        [SpecialName]
        void _VtblGap7_7();

        [DispId(1610809433)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ChangePinEx();
    }
}
