/*
 * Declares the COM class-context flags and the IMalloc task-allocator interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Belveza.Runtime.InteropServices.MAPI
{
    public enum CLSCTX
    {
        CLSCTX_INPROC_SERVER = 0x1,
        CLSCTX_INPROC_HANDLER = 0x2,
        CLSCTX_LOCAL_SERVER = 0x4,
        CLSCTX_REMOTE_SERVER = 0x10,
        /// <summary>
        /// The combined masks are CLSCTX_INPROC = 0x3, CLSCTX_SERVER = 0x15 and CLSCTX_ALL = 0x17.
        /// </summary>
        CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
        CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
        CLSCTX_ALL = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER
    }
    /// <summary>
    /// Every member is PreserveSig, so native results come back unchanged with no HRESULT check.
    /// Alloc and Realloc return a pointer, which is zero on failure.
    /// </summary>
    [ComImport]
    [Guid("00000002-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMalloc
    {
        [PreserveSig]
        nint Alloc([In] uint cb);

        [PreserveSig]
        nint Realloc([In] nint pv, [In] uint cb);

        [PreserveSig]
        void Free([In] nint pv);

        [PreserveSig]
        uint GetSize([In] nint pv);

        [PreserveSig]
        short DidAlloc([In] nint pv);

        [PreserveSig]
        void HeapMinimize();
    }
}
