/*
 * Declares COM interop for OLE structured storage and Outlook's MIME converter, plus an adapter
 * that lets ole32 keep a compound file inside a managed Stream. Every interface is ComImport over
 * IUnknown, so its methods must stay in vtable order; reordering, adding or removing a member
 * makes calls land on the wrong native slot. UnsafeLockBytesOnStream serves ole32's byte-offset
 * reads and writes by moving the stream's Position on each call, so the stream must be seekable
 * and its position means nothing to the caller while the storage is open.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace Belveza.Runtime.InteropServices.MAPI
{
    /// <summary>
    /// Storage and stream access modes (Win32 STGM values).
    /// </summary>
    [Flags]
    public enum STGM
    {
        /// <summary>
        /// READ is zero, so (mode &amp; STGM.READ) is always zero; read-only is the absence of
        /// WRITE and READWRITE, and the access bits must be tested instead.
        /// </summary>
        READ = 0x0,
        WRITE = 0x1,
        READWRITE = 0x2,
        SHARE_EXCLUSIVE = 0x10,
        SHARE_DENY_WRITE = 0x20,
        /// <summary>
        /// Flags are combined with OR, e.g. READWRITE | SHARE_EXCLUSIVE | CREATE gives 0x2 | 0x10 |
        /// 0x1000 = 0x1012.
        /// </summary>
        CREATE = 0x1000,
        TRANSACTED = 0x10000
    }

    /// <summary>
    /// MAPI property types, the low 16 bits of a property tag.
    /// </summary>
    public enum PropType : ushort
    {
        /// <summary>
        /// The type is taken from a tag as (ushort)(tag &amp; 0xFFFF), e.g. 0x1234001F gives
        /// 0x001F, PT_UNICODE.
        /// </summary>
        PT_UNSPECIFIED = 0x0000,
        PT_LONG = 0x0003,
        PT_STRING8 = 0x001E,
        PT_UNICODE = 0x001F,
        PT_SYSTIME = 0x0040
    }

    /// <summary>
    /// OLE structured storage; members in vtable order, failures surface as COMException.
    /// </summary>
    [ComImport]
    [Guid("0000000B-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStorage
    {
        /// <summary>
        /// CreateStream and OpenStream take the mode as uint while CreateStorage takes STGM; both
        /// carry the same 32-bit value, so an STGM is cast to uint here.
        /// </summary>
        void CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1, uint reserved2, out IStream ppstm);
        void OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, uint grfMode, uint reserved2, out IStream ppstm);
        void CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, STGM grfMode, uint reserved1, uint reserved2, out IStorage ppstg);
        /// <summary>
        /// snbExclude is a raw pointer; IntPtr.Zero excludes nothing.
        /// </summary>
        void OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgPriority, uint grfMode, IntPtr snbExclude, uint reserved, out IStorage ppstg);
        void CopyTo(uint ciidExclude, IntPtr rgiidExclude, IntPtr snbExclude, IStorage pstgDest);
        void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, uint grfFlags);
        void Commit(uint grfCommitFlags);
        void Revert();
        void EnumElements(uint reserved1, IntPtr reserved2, uint reserved3, out IEnumSTATSTG ppenum);
        void DestroyElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsName);
        void RenameElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);
        void SetElementTimes([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr pctime, IntPtr patime, IntPtr pmtime);
        void SetClass(ref Guid clsid);
        void SetStateBits(uint grfStateBits, uint grfMask);
        void Stat(out STATSTG pstatstg, uint grfStatFlag);
    }

    /// <summary>
    /// OLE stream; members in vtable order.
    /// </summary>
    [ComImport]
    [Guid("0000000C-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStream
    {
        /// <summary>
        /// SizeParamIndex = 1 makes the marshaler size pv from cb; pcbRead can be less than cb at
        /// the end of the stream.
        /// </summary>
        void Read([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pv, uint cb, out uint pcbRead);
        void Write([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pv, uint cb, out uint pcbWritten);
        void Seek(long dlibMove, uint dwOrigin, out long plibNewPosition);
        void SetSize(long libNewSize);
        void CopyTo(IStream pstm, long cb, out long pcbRead, out long pcbWritten);
        void Commit(uint grfCommitFlags);
        void Revert();
        void LockRegion(long libOffset, long cb, uint dwLockType);
        void UnlockRegion(long libOffset, long cb, uint dwLockType);
        void Stat(out STATSTG pstatstg, uint grfStatFlag);
        void Clone(out IStream ppstm);
    }

    /// <summary>
    /// ILockBytes as handed to StgOpenStorageOnILockBytes (ULONG counts as 32-bit).
    /// </summary>
    [ComImport]
    [Guid("0000000A-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface UnsafeNativeILockBytes
    {
        /// <summary>
        /// Offsets are 64-bit and counts 32-bit, so cb and the counts are int while offsets are
        /// ulong.
        /// </summary>
        void ReadAt(ulong ulOffset, IntPtr pv, int cb, out int pcbRead);
        void WriteAt(ulong ulOffset, IntPtr pv, int cb, out int pcbWritten);
        void Flush();
        void SetSize(ulong cb);
        void LockRegion(ulong libOffset, ulong cb, int dwLockType);
        void UnlockRegion(ulong libOffset, ulong cb, int dwLockType);
        void Stat(out STATSTG pstatstg, int grfStatFlag);
    }

    /// <summary>
    /// Lets ole32 open a compound file held in a .NET stream. The stream stays the caller's;
    /// Dispose only drops the reference to it.
    /// </summary>
    public sealed class UnsafeLockBytesOnStream : UnsafeNativeILockBytes, IDisposable
    {
        /// <summary>
        /// Not owned; it is null after Dispose, and any later call throws NullReferenceException.
        /// </summary>
        private Stream m_stream;

        public UnsafeLockBytesOnStream(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so it is looped; e.g. 512 bytes asked at
        /// offset 1000 of a 1200-byte stream yields 200, reported in pcbRead.
        /// </summary>
        public void ReadAt(ulong ulOffset, IntPtr pv, int cb, out int pcbRead)
        {
            byte[] buffer = new byte[cb];
            // An offset above long.MaxValue turns negative in the cast, and setting Position then
            // throws.
            m_stream.Position = (long)ulOffset;
            int read = 0;
            int count;
            while (read < cb && (count = m_stream.Read(buffer, read, cb - read)) > 0)
            {
                read += count;
            }
            // Only the bytes read are copied; the rest of the native buffer is left as it was.
            Marshal.Copy(buffer, 0, pv, read);
            pcbRead = read;
        }

        public void WriteAt(ulong ulOffset, IntPtr pv, int cb, out int pcbWritten)
        {
            // Stream.Write needs a managed array, so the native bytes are copied out first; all cb
            // bytes are reported because Write either writes them all or throws.
            byte[] buffer = new byte[cb];
            Marshal.Copy(pv, buffer, 0, cb);
            m_stream.Position = (long)ulOffset;
            m_stream.Write(buffer, 0, cb);
            pcbWritten = cb;
        }

        public void Flush()
        {
            m_stream.Flush();
        }

        public void SetSize(ulong cb)
        {
            // Truncates or extends the stream to the size ole32 asks for.
            m_stream.SetLength((long)cb);
        }

        /// <summary>
        /// Region locking is not supported (STG_E_INVALIDFUNCTION), as Stat reports.
        /// </summary>
        public void LockRegion(ulong libOffset, ulong cb, int dwLockType)
        {
            // The COMException's HRESULT is what ole32 receives back through the wrapper.
            throw new COMException(null, unchecked((int)0x80030001));
        }

        public void UnlockRegion(ulong libOffset, ulong cb, int dwLockType)
        {
            throw new COMException(null, unchecked((int)0x80030001));
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // Only type and size are filled; grfLocksSupported stays 0, telling ole32 no region
            // locking, and grfStatFlag is ignored since no name is returned.
            pstatstg = new STATSTG { type = (int)STGTY.STGTY_LOCKBYTES, cbSize = m_stream.Length };
        }

        public void Dispose()
        {
            // The stream is left open; the caller closes it once the storage is released.
            m_stream = null;
        }
    }

    /// <summary>
    /// Outlook's MIME converter (CLSID_IConverterSession); members in vtable order.
    /// </summary>
    [ComImport]
    [Guid("4b401570-b77b-11d0-9da5-00c04fd65685")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConverterSession
    {
        /// <summary>
        /// With PreserveSig each method returns its HRESULT as an int instead of throwing, so
        /// callers must check for values below zero.
        /// </summary>
        [PreserveSig]
        int SetAdrBook(IntPtr pab);

        [PreserveSig]
        int SetEncoding(ENCODINGTYPE et);

        /// <summary>
        /// Placeholder slots keep the later methods at their vtable positions; they are not meant
        /// to be called.
        /// </summary>
        [PreserveSig]
        int PlaceHolder1();

        /// <summary>
        /// pszSrcSrv is marshalled as an ANSI string.
        /// </summary>
        [PreserveSig]
        int MIMEToMAPI(IStream pstm, IMessage pmsg, [MarshalAs(UnmanagedType.LPStr)] string pszSrcSrv, uint ulFlags);

        [PreserveSig]
        int MAPIToMIMEStm(IMessage pmsg, IStream pstm, uint ulFlags);

        [PreserveSig]
        int PlaceHolder2();

        [PreserveSig]
        int PlaceHolder3();

        [PreserveSig]
        int PlaceHolder4();

        /// <summary>
        /// fWrapText is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [PreserveSig]
        int SetTextWrapping([MarshalAs(UnmanagedType.Bool)] bool fWrapText, uint ulWrapWidth);

        [PreserveSig]
        int SetSaveFormat(MIMESAVETYPE mstSaveFormat);

        [PreserveSig]
        int PlaceHolder5();

        [PreserveSig]
        int SetCharset([MarshalAs(UnmanagedType.Bool)] bool fApply, IntPtr hcharset, int csetapplytype);
    }
}
