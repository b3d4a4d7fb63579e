/*
 * Declares COM interop bindings for MAPI and OLE structured storage. They cover property, message
 * and attachment objects, a table for counting and reading rows, a session that opens the
 * message-store table, a storage enumerator and a byte store. The runtime maps each member to a
 * native slot by its position in the declaration, so the member order here must follow the native
 * vtable. Members marked PreserveSig return the raw HRESULT for the caller to test; the others
 * turn a failing HRESULT into an exception.
 */
using System;
using System.IO.Packaging;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Interop;

using Microsoft.Win32;

using MimeKit;

using Attachment = System.Net.Mail.Attachment;

namespace Belveza.Runtime.InteropServices.MAPI
{
    /// <summary>
    /// Empty abstract base. Its protected constructor allows only derived types to be created, and
    /// it adds no state or behaviour.
    /// </summary>
    public abstract class MAPIObject
    {
        protected MAPIObject()
        {
        }
    }

    /// <summary>
    /// Attachment object. A ComImport interface gets no slots from another interface, so the
    /// IMAPIProp members are declared again here in the same order; the member list is the same as
    /// IMAPIProp's.
    /// </summary>
    [ComImport]
    [Guid("00020308-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAttach
    {
        /// <summary>
        /// lppMapiError receives details about an earlier failure whose HRESULT is passed in as
        /// hResult.
        /// </summary>
        [PreserveSig]
        int GetLastError([In] uint hResult, [In] uint ulFlags, out MAPIERROR lppMapiError);

        /// <summary>
        /// Property changes are only kept once SaveChanges succeeds; ulFlags chooses whether the
        /// object stays open afterwards.
        /// </summary>
        [PreserveSig]
        int SaveChanges([In] uint ulFlags);

        /// <summary>
        /// lpPropTagArray points to the tags to read. lpcValues receives the count, and
        /// lppPropArray points to unmanaged memory, allocated by MAPI, that the caller then owns.
        /// </summary>
        [PreserveSig]
        int GetProps([In] IntPtr lpPropTagArray, [In] uint ulFlags, out uint lpcValues, out IntPtr lppPropArray);

        /// <summary>
        /// Returns the tag of every property on the object as an unmanaged array owned by the
        /// caller.
        /// </summary>
        [PreserveSig]
        int GetPropList(
            [In] uint ulFlags,
            out IntPtr lppPropTagArray);

        /// <summary>
        /// lppUnk is typed as IStream, so the object that comes back must support that interface;
        /// lpiid should name it.
        /// </summary>
        [PreserveSig]
        int OpenProperty(
            [In] uint ulPropTag,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpiid,
            [In] uint ulInterfaceOptions,
            [In] uint ulFlags,
            out IStream lppUnk);

        /// <summary>
        /// Writes cValues entries taken from lpPropArray; errors for single properties can be
        /// reported through lppProblemArray and do not fail the whole call.
        /// </summary>
        [PreserveSig]
        int SetProps(
            [In] uint cValues,
            [In] IntPtr lpPropArray,
            [In, Out] IntPtr lppProblemArray);

        /// <summary>
        /// lpPropArray here is a tag array naming the properties to remove.
        /// </summary>
        [PreserveSig]
        int DeleteProps(
            [In] IntPtr lpPropArray,
            [In, Out] IntPtr lppProblemArray);

        /// <summary>
        /// Copies every property except those excluded by rgiidExclude and lpExcludeProps to
        /// lpDestObj, which is a raw pointer of the interface named by lpInterface.
        /// </summary>
        [PreserveSig]
        int CopyTo(
            [In] uint ciidExclude,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid rgiidExclude,
            [In] IntPtr lpExcludeProps,
            [In] uint ulUIParam,
            [In] IntPtr mapiProgress,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpInterface,
            [In] IntPtr lpDestObj,
            [In] uint ulFlags,
            [In, Out] IntPtr lppProblemArray);

        /// <summary>
        /// Copies only the tags listed in lpIncludeProps, with the same destination rules as
        /// CopyTo.
        /// </summary>
        [PreserveSig]
        int CopyProps(
            [In] IntPtr lpIncludeProps,
            [In] uint ulUIParam,
            [In] IntPtr lpProgress,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpInterface,
            [In] IntPtr lpDestObj,
            [In] uint ulFlags,
            [In, Out] IntPtr lppProblemArray);

        /// <summary>
        /// Maps numeric tags back to named properties; the names come back as unmanaged memory.
        /// </summary>
        [PreserveSig]
        int GetNamesFromIDs(
            [In] IntPtr lppPropTags,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpPropSetGuid,
            [In] uint ulFlags,
            out uint lpcPropNames,
            out IntPtr lpppPropNames);

        /// <summary>
        /// The reverse mapping: cPropNames names go in and a tag array comes back, also in
        /// unmanaged memory.
        /// </summary>
        [PreserveSig]
        int GetIDsFromNames(
            [In] uint cPropNames,
            [In] IntPtr lppPropNames,
            [In] uint ulFlags,
            out IntPtr lpppPropTags);
    }

    /// <summary>
    /// Enumerates the elements of a storage. Next returns its HRESULT as a uint, so S_FALSE (1),
    /// which means fewer than celt elements were left, is seen rather than thrown; pceltFetched
    /// tells how many array slots were filled.
    /// </summary>
    [ComImport]
    [Guid("0000000D-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumSTATSTG
    {
        // The user needs to allocate an STATSTG array whose size is celt.
        [PreserveSig]
        uint Next(
            uint celt,
            [MarshalAs(UnmanagedType.LPArray), Out] System.Runtime.InteropServices.ComTypes.STATSTG[] rgelt,
            out uint pceltFetched
        );

        /// <summary>
        /// Skip, Reset and Clone have no PreserveSig, so a failing HRESULT from any of them
        /// surfaces as an exception.
        /// </summary>
        void Skip(uint celt);

        void Reset();

        /// <summary>
        /// Clone returns an independent enumerator that starts at this one's current position.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumSTATSTG Clone();
    }

    /// <summary>
    /// Byte array that can back a compound file. Offsets are 64-bit but cb is an int, so one ReadAt
    /// or WriteAt moves at most int.MaxValue bytes. No member preserves its signature, so a failure
    /// raises an exception.
    /// </summary>
    [ComImport, ComVisible(false), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("0000000A-0000-0000-C000-000000000046")]
    public interface ILockBytes
    {
        /// <summary>
        /// pcbRead can be less than cb when the read runs past the end of the data.
        /// </summary>
        void ReadAt([In] long ulOffset, [In] IntPtr pv, [In] int cb, [Out] out nuint pcbRead);
        void WriteAt([In] long ulOffset, [In] IntPtr pv, [In] int cb, [Out] out nuint pcbWritten);
        /// <summary>
        /// Flush pushes buffered data down to the underlying store.
        /// </summary>
        void Flush();
        /// <summary>
        /// Growing the array with SetSize leaves the new bytes undefined.
        /// </summary>
        void SetSize([In] long cb);
        /// <summary>
        /// LockRegion and UnlockRegion must be called with matching offset, length and lock type.
        /// </summary>
        void LockRegion([In] long libOffset, [In] long cb, [In] int dwLockType);
        void UnlockRegion([In] long libOffset, [In] long cb, [In] int dwLockType);
        /// <summary>
        /// grfStatFlag chooses whether the name field of the returned STATSTG is filled in.
        /// </summary>
        void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, [In] int grfStatFlag);
    }

    /// <summary>
    /// Base MAPI property interface. IAttach and IMessage repeat these eleven members, in this
    /// order, as their first slots after IUnknown.
    /// </summary>
    [ComImport]
    [Guid("00020303-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMAPIProp
    {
        /// <summary>
        /// hResult is the earlier failure code to explain; the explanation is returned in
        /// lppMapiError.
        /// </summary>
        [PreserveSig]
        int GetLastError([In] uint hResult, [In] uint ulFlags, out MAPIERROR lppMapiError);

        [PreserveSig]
        int SaveChanges([In] uint ulFlags);

        [PreserveSig]
        int GetProps([In] IntPtr lpPropTagArray, [In] uint ulFlags, out uint lpcValues, out IntPtr lppPropArray);

        [PreserveSig]
        int GetPropList(
            [In] uint ulFlags,
            out IntPtr lppPropTagArray);

        [PreserveSig]
        int OpenProperty(
            [In] uint ulPropTag,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpiid,
            [In] uint ulInterfaceOptions,
            [In] uint ulFlags,
            out IStream lppUnk);

        [PreserveSig]
        int SetProps(
            [In] uint cValues,
            [In] IntPtr lpPropArray,
            [In, Out] IntPtr lppProblemArray);

        [PreserveSig]
        int DeleteProps(
            [In] IntPtr lpPropArray,
            [In, Out] IntPtr lppProblemArray);

        [PreserveSig]
        int CopyTo(
            [In] uint ciidExclude,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid rgiidExclude,
            [In] IntPtr lpExcludeProps,
            [In] uint ulUIParam,
            [In] IntPtr mapiProgress,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpInterface,
            [In] IntPtr lpDestObj,
            [In] uint ulFlags,
            [In, Out] IntPtr lppProblemArray);

        [PreserveSig]
        int CopyProps(
            [In] IntPtr lpIncludeProps,
            [In] uint ulUIParam,
            [In] IntPtr lpProgress,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpInterface,
            [In] IntPtr lpDestObj,
            [In] uint ulFlags,
            [In, Out] IntPtr lppProblemArray);

        [PreserveSig]
        int GetNamesFromIDs(
            [In] IntPtr lppPropTags,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpPropSetGuid,
            [In] uint ulFlags,
            out uint lpcPropNames,
            out IntPtr lpppPropNames);

        [PreserveSig]
        int GetIDsFromNames(
            [In] uint cPropNames,
            [In] IntPtr lppPropNames,
            [In] uint ulFlags,
            out IntPtr lpppPropTags);
    }

    /// <summary>
    /// Only the first two session slots are declared, so no later session method can be reached
    /// through this type. GetLastError takes no arguments here.
    /// </summary>
    [ComImport]
    [Guid("00020300-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMAPISession
    {
        [PreserveSig]
        int GetLastError();

        /// <summary>
        /// The message-store table is returned through lppTable and is read with IMAPITable's
        /// GetRowCount and QueryRows.
        /// </summary>
        [PreserveSig]
        int GetMsgStoresTable([In] uint flags, out IMAPITable lppTable);
    }

    /// <summary>
    /// Only GetRowCount and QueryRows carry real parameters. The other void, parameterless members
    /// hold their vtable slots so that those two land at their native positions; each native
    /// signature is in the comment above it.
    /// </summary>
    [ComImport]
    [Guid("00020301-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMAPITable
    {
        //HRESULT GetLastError(HRESULT hResult, ULONG ulFlags, LPMAPIERROR FAR * lppMAPIError) PURE;
        void GetLastError();
        //HRESULT Advise(ULONG ulEventMask, LPMAPIADVISESINK lpAdviseSink, ULONG FAR * lpulConnection) PURE;
        void Advise();
        //HRESULT Unadvise(ULONG ulConnection) PURE;
        void Unadvise();
        //HRESULT GetStatus(ULONG FAR *lpulTableStatus, ULONG FAR *lpulTableType) PURE;
        void GetStatus();
        //HRESULT SetColumns(LPSPropTagArray lpPropTagArray, ULONG ulFlags) PURE;
        void SetColumns();
        //HRESULT QueryColumns(ULONG ulFlags, LPSPropTagArray FAR * lpPropTagArray) PURE;
        void QueryColumns();
        //HRESULT GetRowCount(ULONG ulFlags, ULONG FAR * lpulCount) PURE;
        [PreserveSig]
        int GetRowCount([In] uint ulFlags, out uint ulRowCount);
        //HRESULT SeekRow(LPBOOKMARK BkPosition, LONG lRowCount, LONG FAR * lplRowsSought) PURE;
        void SeekRow();
        //HRESULT SeekRowApprox(ULONG ulNumerator, ULONG ulDenominator) PURE;
        void SeekRowApprox();
        //HRESULT QueryPosition(ULONG FAR * lpulRow, ULONG FAR * lpulNumerator, ULONG FAR * lpulDenominator) PURE;
        void QueryPosition();
        //HRESULT FindRow(LPSRestriction lpRestriction, BOOKMARK BkOrigin, ULONG ulFlags) PURE;
        void FindRow();
        //HRESULT Restrict(LPSRestriction lpRestriction, ULONG ulFlags) PURE;
        void Restrict();
        //HRESULT CreateBookmark(LPBOOKMARK FAR * lpbkPosition) PURE;
        void CreateBookmark();
        //HRESULT FreeBookmark(BOOKMARK bkPosition) PURE;
        void FreeBookmark();
        //HRESULT SortTable(LPSSortOrderSet SortCriteria, ULONG ulFlags) PURE;
        void SortTable();
        //HRESULT QuerySortOrder(LPSSortOrderSet FAR * lppSortCriteria) PURE;
        void QuerySortOrder();
        //HRESULT QueryRows(LONG lRowCount, ULONG ulFlags, LPSRowSet FAR * lppRows) PURE;
        [PreserveSig]
        int QueryRows(int lRowCount, int ulFlags, out nint rows);
        //HRESULT Abort() PURE;
        void Abort();
        //HRESULT ExpandRow(ULONG cbInstanceKey, LPBYTE pbInstanceKey, ULONG ulRowCount, ULONG ulFlags, LPSRowSet FAR * lppRows, ULONG FAR * lpulMoreRows) PURE;
        void ExpandRow();
        //HRESULT CollapseRow(ULONG cbInstanceKey, LPBYTE pbInstanceKey, ULONG ulFlags, ULONG FAR * lpulRowCount) PURE;
        void CollapseRow();
        //HRESULT WaitForCompletion(ULONG ulFlags, ULONG ulTimeout, ULONG FAR * lpulTableStatus) PURE;
        void WaitForCompletion();
        //HRESULT GetCollapseState(ULONG ulFlags, ULONG cbInstanceKey, LPBYTE lpbInstanceKey, ULONG FAR * lpcbCollapseState, LPBYTE FAR * lppbCollapseState) PURE;
        void GetCollapseState();
        //HRESULT SetCollapseState(ULONG ulFlags, ULONG cbCollapseState, LPBYTE pbCollapseState, BOOKMARK FAR * lpbkLocation) PURE;
        void SetCollapseState();
    }

    /// <summary>
    /// The eleven IMAPIProp members come first, so GetAttachmentTable and OpenAttach fall in the
    /// twelfth and thirteenth slots after IUnknown.
    /// </summary>
    [ComImport]
    [Guid("00020307-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMessage
    {
        [PreserveSig]
        int GetLastError([In] uint hResult, [In] uint ulFlags, out MAPIERROR lppMapiError);

        [PreserveSig]
        int SaveChanges([In] uint ulFlags);

        [PreserveSig]
        int GetProps([In] IntPtr lpPropTagArray, [In] uint ulFlags, out uint lpcValues, out IntPtr lppPropArray);

        [PreserveSig]
        int GetPropList(
            [In] uint ulFlags,
            out IntPtr lppPropTagArray);

        [PreserveSig]
        int OpenProperty(
            [In] uint ulPropTag,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpiid,
            [In] uint ulInterfaceOptions,
            [In] uint ulFlags,
            out IStream lppUnk);

        [PreserveSig]
        int SetProps(
            [In] uint cValues,
            [In] IntPtr lpPropArray,
            [In, Out] IntPtr lppProblemArray);

        [PreserveSig]
        int DeleteProps(
            [In] IntPtr lpPropArray,
            [In, Out] IntPtr lppProblemArray);

        [PreserveSig]
        int CopyTo(
            [In] uint ciidExclude,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid rgiidExclude,
            [In] IntPtr lpExcludeProps,
            [In] uint ulUIParam,
            [In] IntPtr mapiProgress,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpInterface,
            [In] IntPtr lpDestObj,
            [In] uint ulFlags,
            [In, Out] IntPtr lppProblemArray);

        [PreserveSig]
        int CopyProps(
            [In] IntPtr lpIncludeProps,
            [In] uint ulUIParam,
            [In] IntPtr lpProgress,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpInterface,
            [In] IntPtr lpDestObj,
            [In] uint ulFlags,
            [In, Out] IntPtr lppProblemArray);

        [PreserveSig]
        int GetNamesFromIDs(
            [In] IntPtr lppPropTags,
            [In, MarshalAs(UnmanagedType.LPStruct, SizeConst = 16)] ref Guid lpPropSetGuid,
            [In] uint ulFlags,
            out uint lpcPropNames,
            out IntPtr lpppPropNames);

        [PreserveSig]
        int GetIDsFromNames(
            [In] uint cPropNames,
            [In] IntPtr lppPropNames,
            [In] uint ulFlags,
            out IntPtr lpppPropTags);

        /// <summary>
        /// The rows of the attachment table supply the attachment numbers that OpenAttach takes.
        /// </summary>
        [PreserveSig]
        int GetAttachmentTable([In] uint ulFlags, out IMAPITable lppTable);

        /// <summary>
        /// lpInterface is a raw pointer to an interface GUID. IntPtr.Zero asks for the default
        /// attachment interface, and the object comes back typed as IAttach.
        /// </summary>
        [PreserveSig]
        int OpenAttach(
            [In] uint ulAttachmentNum,
            [In] IntPtr lpInterface,
            [In] uint ulFlags,
            out IAttach lppAttach);
    }
}
