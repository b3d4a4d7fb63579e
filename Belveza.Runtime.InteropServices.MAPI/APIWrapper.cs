/*
 * Declares native entry points in mapi32, ole32, shlwapi and kernel32 for opening storages,
 * streams and MAPI messages, and starts the MAPI subsystem lazily. Reading any APIWrapper
 * property, or calling LoadMAPI, runs loadMAPI. It initializes MAPI, finds the raw addresses of
 * the allocation routines inside the loaded mapi32.dll and fetches MAPI's default IMalloc. The
 * addresses are returned as IntPtr, which fits the IntPtr allocator parameters of OpenStreamOnFile
 * and OpenIMsgOnIStg. A process-exit handler releases the IMalloc and uninitializes MAPI.
 * SPropTagArray and SPropValue read native property tag arrays and property values out of
 * unmanaged memory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Belveza.Runtime.InteropServices.MAPI
{
    /// <summary>
    /// API Wrapper. This class wraps around the most important MAPI functions.
    /// </summary>
    public static class APIWrapper
    {
        /// <summary>
        /// loadMAPI stores this in MAPIINIT_0.Flags for its first MAPIInitialize attempt.
        /// </summary>
        public const int MAPI_NO_COINIT = 8;
        public const int S_OK = 0;

        public const uint MAPI_UNICODE = 0x80000000;

        public const uint MAPI_BEST_ACCESS = 0x00000010;

        /// <summary>
        /// Returns the HRESULT as an unsigned value instead of throwing; the created object comes
        /// back as an untyped IUnknown wrapper.
        /// </summary>
        [DllImport("ole32.Dll")]
        public static extern UInt32 CoCreateInstance(
            ref Guid clsid,
            [MarshalAs(UnmanagedType.IUnknown)] object inner,
            CLSCTX context,
            ref Guid uuid,
            [MarshalAs(UnmanagedType.IUnknown), Out] out object rReturnedComObject);

        #region OpenStreamOnFile
        /// <summary>
        /// The two allocator parameters take raw function addresses, such as those exposed by the
        /// MAPIAllocateBuffer and MAPIFreeBuffer properties; the return value is an HRESULT.
        /// </summary>
        [DllImport("mapi32.dll")]
        public static extern int OpenStreamOnFile(
            IntPtr lpAllocateBuffer,
            IntPtr lpFreeBuffer,
            Belveza.Runtime.InteropServices.MAPI.STGM ulFlags,
            string lpszFileName,
            String lpszPrefix,
            out Belveza.Runtime.InteropServices.MAPI.IStream lppStream
            );

        #endregion OpenStreamOnFile

        #region StgOpenStorage
        [DllImport("ole32.dll")]
        public static extern int StgOpenStorage(
            [MarshalAs(UnmanagedType.LPWStr)] string pwcsName,      // Pointer to the oname of the storage object
            Belveza.Runtime.InteropServices.MAPI.IStorage pstgPriority,         // Must be null
            Belveza.Runtime.InteropServices.MAPI.STGM grfMode,      // mode flags
            IntPtr snbExclude,                                       // must be null
            uint reserved,                                            // Reserved; must be 0
            out Belveza.Runtime.InteropServices.MAPI.IStorage ppstgOpen         //new storage object
            );
        #endregion StgOpenStorage

        #region StgOpenStorage on ILockBytes
        [DllImport("ole32.dll")]
        public static extern int StgOpenStorageOnILockBytes(
            UnsafeNativeILockBytes plkbyt,
            Belveza.Runtime.InteropServices.MAPI.IStorage pStgPriority,
            STGM grfMode,
            System.IntPtr snbEnclude,
            uint reserved,
            out Belveza.Runtime.InteropServices.MAPI.IStorage ppstgOpen
            );

        /// <summary>
        /// With a zero hGlobal, ole32 allocates fresh memory; fDeleteOnRelease set to true frees
        /// that memory when the last ILockBytes reference is released.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out Belveza.Runtime.InteropServices.MAPI.ILockBytes ppLkbyt);

        #endregion StgOpenStorage on ILockBytes

        #region MAPI

        [DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr hLibModule, string procName);

        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr LoadLibrary(string fileName);

        [DllImport(@"mapi32.dll")]
        public static extern int MAPIInitialize(IntPtr reserved);

        [DllImport(@"mapi32.dll")]
        public static extern int MAPILogonEx(
            int ulUIParam,
            [MarshalAs(UnmanagedType.LPWStr)] string lpszProfileName,
            [MarshalAs(UnmanagedType.LPWStr)] string lpszPassword,
            int flFlags,
            out Belveza.Runtime.InteropServices.MAPI.IMAPISession lppSession);


        /// <summary>
        /// Bound to the decorated export name; destroyMAPI calls this one only when GetProcAddress
        /// found "MAPIUninitialize@0".
        /// </summary>
        [DllImport(@"mapi32.dll", EntryPoint = "MAPIUninitialize@0")]
        public static extern int MAPIUninitialize();

        /// <summary>
        /// Same function under its plain export name, used when the decorated name is absent.
        /// </summary>
        [DllImport(@"mapi32.dll", EntryPoint = "MAPIUninitialize")]
        public static extern int MAPIUninitialize2();
        /// <summary>
        /// Plain-name binding, chosen by loadMAPI when the plain "MAPIGetDefaultMalloc" export
        /// exists; otherwise it calls the decorated binding below.
        /// </summary>
        [DllImport(@"mapi32.dll", EntryPoint = "MAPIGetDefaultMalloc")]
        public static extern IMalloc MAPIGetDefaultMalloc2();
        [DllImport(@"mapi32.dll", EntryPoint = "MAPIGetDefaultMalloc@0")]
        public static extern IMalloc MAPIGetDefaultMalloc();

        /// <summary>
        /// These call the exports directly and return their status codes, unlike the properties of
        /// the same names, which return function addresses.
        /// </summary>
        [DllImport("mapi32.dll", EntryPoint = "MAPIFreeBuffer")]
        public static extern int api_MAPIFreeBuffer(IntPtr lpBuffer);


        [DllImport("mapi32.dll", EntryPoint = "MAPIAllocateBuffer")]
        public static extern int api_MAPIAllocateBuffer(int cbSize, out IntPtr lpBuffer);

        [DllImport("mapi32.dll", EntryPoint = "MAPIAllocateMore")]
        public static extern int api_MAPIAllocateMore(int cbSize, IntPtr lpBuffer, out IntPtr lpNewBuffer);

        /// <summary>
        /// Bound only to the decorated export name.
        /// </summary>
        [DllImport("mapi32.dll", EntryPoint = "WrapCompressedRTFStream@12")]
        public static extern int WrapCompressedRTFStream(
    Belveza.Runtime.InteropServices.MAPI.IStream compressed,
            uint ulFlags,
            out Belveza.Runtime.InteropServices.MAPI.IStream uncompressed
            );

        

        [DllImport("mapi32.dll")]
        public static extern int OpenIMsgOnIStg(
            IntPtr lpMsgSess,
            IntPtr lpAllocateBuffer,
            IntPtr lpAllocateMore,
            IntPtr lpFreeBuffer,
            IMalloc lpmalloc,
            IntPtr lpMapiSup,
            Belveza.Runtime.InteropServices.MAPI.IStorage lpStg,
            IntPtr lpfMsgCallRelease,
            int ulCallerData,
            uint ulFlags,
            out Belveza.Runtime.InteropServices.MAPI.IMessage lppMsg);

        /// <summary>
        /// Binds the same export with the same signature as OpenIMsgOnIStg, because DllImport uses
        /// the method name as the entry point when none is given.
        /// </summary>
        [DllImport("mapi32.dll", EntryPoint = "OpenIMsgOnIStg")]
        public static extern int OpenIMsgOnIStg2(
    IntPtr lpMsgSess,
    IntPtr lpAllocateBuffer,
    IntPtr lpAllocateMore,
    IntPtr lpFreeBuffer,
    IMalloc lpmalloc,
    IntPtr lpMapiSup,
    Belveza.Runtime.InteropServices.MAPI.IStorage lpStg,
    IntPtr lpfMsgCallRelease,
    int ulCallerData,
    uint ulFlags,
    out Belveza.Runtime.InteropServices.MAPI.IMessage lppMsg);


        #endregion MAPI

        #region StorageFile

        [DllImport("ole32.dll")]
        public static extern int StgCreateStorageEx(
            [MarshalAs(UnmanagedType.LPWStr)] string fileName,
            Belveza.Runtime.InteropServices.MAPI.STGM mode,
            Belveza.Runtime.InteropServices.MAPI.STGFMT fmt,
            int grfAttrs,
            IntPtr pStgOptions,
            IntPtr pSecurityDescriptor,
            ref Guid riid,
            out Belveza.Runtime.InteropServices.MAPI.IStorage ppObjectOpen
            );

        [DllImport("ole32.dll")]
        public static extern
        int StgCreateStorageOnDocument(
            [MarshalAs(UnmanagedType.LPWStr)] string fileName, // IN - name of compound storage file
            Belveza.Runtime.InteropServices.MAPI.STGM mode, // IN - where STGM_SIMPLE indicate simple structured storage
            int reserved, // must be 0
            out Belveza.Runtime.InteropServices.MAPI.IStorage ppObjectOpen // IN - where to put new object when opened
            );

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into a thrown exception, so the method
        /// returns void and the stream comes back through the ref parameter.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        public static extern void SHCreateStreamOnFileEx(
            string fileName,
            uint grfmode,
            uint dwAttributes,
            bool fCreate,
            Belveza.Runtime.InteropServices.MAPI.IStream streamNull,
            ref Belveza.Runtime.InteropServices.MAPI.IStream stream
            );


        #endregion StorageFile

        #region Initialization & Destruction
        /// <summary>
        /// Runs from the process-exit handler and does nothing unless loadMAPI completed. The
        /// IMalloc is released before MAPI is uninitialized.
        /// </summary>
        private static void destroyMAPI()
        {
            if (m_mapiLoaded == true)
            {
                // Release the MAPI IMalloc interface which is currently locked, in order to allow the MAPI DLL to be unloaded from memory.
                if (m_mapiAlloc != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_mapiAlloc);
                    // Cleared so a repeated call cannot release the same wrapper twice.
                    m_mapiAlloc = null;
                }

                // m_mapiUninitialize holds the decorated address when loadMAPI found it, so a zero
                // value means only the plain export name can be called.
                if (m_mapiUninitialize == IntPtr.Zero)
                {
                    APIWrapper.MAPIUninitialize2();
                }
                else
                {
                    APIWrapper.MAPIUninitialize();
                }



                // Cleared so that a later property read starts MAPI again through loadMAPI.
                m_mapiLoaded = false;
            }
        }

        /// <summary>
        /// Initializes MAPI at most once per load. It throws if neither initialization attempt
        /// returns S_OK.
        /// </summary>
        private static void loadMAPI()
        {
            if (m_mapiLoaded == false)
            {
                var initObj = new MAPIINIT_0 { Flags = MAPI_NO_COINIT };
                // The boxed MAPIINIT_0 is pinned so its address stays fixed while MAPIInitialize
                // reads it; the handle is freed as soon as the call returns.
                GCHandle handle = GCHandle.Alloc(initObj, GCHandleType.Pinned);
                int result = APIWrapper.MAPIInitialize(handle.AddrOfPinnedObject());
                handle.Free();
                // If initialization with the flags fails, it is retried with no init structure,
                // and only this second result is checked below.
                if (result != S_OK)
                    result = APIWrapper.MAPIInitialize(IntPtr.Zero);

                IntPtr mapiModule = IntPtr.Zero;

                // The MAPIInitialize call above loaded mapi32.dll, so its base address, which
                // serves as the module handle, is taken from the process's module list by a
                // case-insensitive file name match.
                foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
                {
                    if (Path.GetFileName(module.FileName).ToLower() == "mapi32.dll")
                    {
                        mapiModule = module.BaseAddress;
                        break;
                    }
                }


                // Decorated stdcall names, where the number after '@' is the byte size of the
                // arguments, are tried first; plain names are the fallback.
                m_mapiAllocateBuffer = GetProcAddress(mapiModule, "MAPIAllocateBuffer@8");
                m_mapiAllocateMore = GetProcAddress(mapiModule, "MAPIAllocateMore@12");
                m_mapiFreeBuffer = GetProcAddress(mapiModule, "MAPIFreeBuffer@4");

                m_mapiUninitialize = GetProcAddress(mapiModule, "MAPIUninitialize@0");

                m_mapiOpenIMsgOnStg = GetProcAddress(mapiModule, "OpenIMsgOnIStg@44");

                // If the decorated names were not found, load the plain function names.
                if (m_mapiAllocateBuffer == IntPtr.Zero)
                    m_mapiAllocateBuffer = GetProcAddress(mapiModule, "MAPIAllocateBuffer");
                if (m_mapiAllocateMore == IntPtr.Zero)
                    m_mapiAllocateMore = GetProcAddress(mapiModule, "MAPIAllocateMore");
                if (m_mapiFreeBuffer == IntPtr.Zero)
                    m_mapiFreeBuffer = GetProcAddress(mapiModule, "MAPIFreeBuffer");

                // This address only decides which MAPIGetDefaultMalloc binding is called.
                IntPtr intPtrAlloc = GetProcAddress(mapiModule, "MAPIGetDefaultMalloc");

                // The throw comes after the lookups but before m_mapiLoaded is set, so the next
                // property read repeats the whole sequence, MAPIInitialize included.
                if (result != S_OK)
                    throw new Exception(String.Format("Error initializing the MAPI System properly: 0x{0}", result.ToString("X8")));

                if (intPtrAlloc == IntPtr.Zero)
                    m_mapiAlloc = APIWrapper.MAPIGetDefaultMalloc();
                else
                    m_mapiAlloc = APIWrapper.MAPIGetDefaultMalloc2();

                m_mapiLoaded = true;

                // Registered once per successful load; the handler tears MAPI down at process
                // exit.
                AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
            }
        }

        /// <summary>
        /// Lets callers start MAPI explicitly instead of on the first property read.
        /// </summary>
        public static void LoadMAPI()
        {
            loadMAPI();
        }

        static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            destroyMAPI();
        }

        #endregion Initialization & Destruction

        #region Static Members
        /// <summary>
        /// Mutable static fields, so they can be passed by ref to CoCreateInstance, which needs a
        /// variable for each ref argument.
        /// </summary>
        public static Guid CLSID_IConverterSession = new Guid(0x4e3a7680, 0xb77a, 0x11d0, 0x9d, 0xa5, 0x00, 0xc0, 0x4f, 0xd6, 0x56, 0x85);
        public static Guid IID_IConverterSession = new Guid(0x4b401570, 0xb77b, 0x11d0, 0x9d, 0xa5, 0x00, 0xc0, 0x4f, 0xd6, 0x56, 0x85);

        private static bool m_mapiLoaded = false;
        private static IntPtr m_mapiAllocateBuffer = IntPtr.Zero;
        private static IntPtr m_mapiFreeBuffer = IntPtr.Zero;
        private static IntPtr m_mapiAllocateMore = IntPtr.Zero;
        private static IntPtr m_mapiUninitialize = IntPtr.Zero;
        internal static IntPtr m_mapiOpenIMsgOnStg = IntPtr.Zero;
        private static IMalloc m_mapiAlloc = null;

        /// <summary>
        /// Reading the property forces initialization. It returns IntPtr.Zero if neither export
        /// name was found.
        /// </summary>
        public static IntPtr MAPIAllocateBuffer
        {
            get
            {
                loadMAPI();
                return m_mapiAllocateBuffer;
            }
        }

        public static IntPtr MAPIAllocateMore
        {
            get
            {
                loadMAPI();
                return m_mapiAllocateMore;
            }
        }

        public static IMalloc MAPIAlloc
        {
            get
            {
                loadMAPI();
                return m_mapiAlloc;
            }
        }

        public static IntPtr MAPIFreeBuffer
        {
            get
            {
                loadMAPI();
                return m_mapiFreeBuffer;
            }
        }

        /// <summary>
        /// Returns true whenever it returns, because loadMAPI either sets the flag or throws.
        /// </summary>
        public static bool MAPILoaded
        {
            get
            {
                loadMAPI();
                return m_mapiLoaded;
            }
        }
        #endregion Static Members    
    }

    /// <summary>
    /// Managed copy of a native tag array laid out as a 32-bit count followed by that many 32-bit
    /// tags.
    /// </summary>
    public class SPropTagArray
    {
        public static SPropTagArray FromPtr(IntPtr ptr)
        {
            SPropTagArray ret = new SPropTagArray();
            ret.cValues = (uint)Marshal.ReadInt32(ptr);
            ret.aulPropTag = new uint[ret.cValues];

            for (int i = 0; i < ret.cValues; ++i)
            {
                // Tag i sits just past the count, so for a count of 2 the tags are read at byte
                // offsets 4 and 8.
                int iOffset = Marshal.SizeOf(typeof(Int32)) * (i + 1);
                ret.aulPropTag[i] = (uint)Marshal.ReadInt32(ptr, iOffset);
            }

            return ret;
        }

        public UInt32 cValues = 0;
        public uint[] aulPropTag = new uint[0];

    }

    /// <summary>
    /// Mirrors a native property value as 16 bytes: the tag in the first four bytes, padding, then
    /// a value union starting at offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct SPropValue
    {
        [FieldOffset(0)]
        public PropType propType;

        [FieldOffset(2)]
        public PropTag propID;

        /// <summary>
        /// Overlaps propType and propID, so writing the whole tag sets both views at once.
        /// </summary>
        [FieldOffset(0)]
        public uint ulPropTag;

        // Padding for 64Bit
        [FieldOffset(4)]
        private Int32 dwAlignPad;

        [FieldOffset(8)]
        private Int16 i;

        /// <summary>
        /// Every field at offset 8 shares the same bytes; the meaning of those bytes depends on
        /// propType.
        /// </summary>
        [FieldOffset(8)]
        public Int32 l;

        [FieldOffset(8)]
        uint ul;

        [FieldOffset(8)]
        [MarshalAs(UnmanagedType.R4)]
        float flt;

        [FieldOffset(8)]
        [MarshalAs(UnmanagedType.R8)]
        double dbl;

        [FieldOffset(8)]
        IntPtr ptr;  // can be many things depending on the propType. When such a thing is used, we expect the caller to provide the appropriate means to marshal the data at this Ptr back into the desired data type.

        /// <summary>
        /// Read by the ft property to split a 64-bit FILETIME into its two halves.
        /// </summary>
        [FieldOffset(8)]
        Int64 li;

        // Additional Data Pointer

        [FieldOffset(12)]
        public IntPtr ptr2;

        #region Marshalling Convenience Helpers
        /// <summary>
        /// Reads the value slot as a pointer to a null-terminated ANSI string; this makes sense
        /// only when the property holds such a pointer.
        /// </summary>
        public string lpszA
        {
            get { return Marshal.PtrToStringAnsi(ptr); }
        }

        public string lpszW
        {
            get { return Marshal.PtrToStringUni(ptr); }
        }

        public FILETIME ft
        {
            // A FILETIME is the 64-bit value at offset 8: the low part at offset 8 and the high
            // part at offset 12, whatever the pointer size.
            get { return new FILETIME { DateTimeHigh = (uint)(li >> 32), DateTimeLow = (uint)li }; }
        }

        /// <summary>
        /// Only PT_UNICODE values are converted; every other property type yields null.
        /// </summary>
        public object AsObject
        {
            get
            {
                switch (propType)
                {
                    case PropType.PT_UNICODE:
                        return lpszW;

                    default:
                        return null;

                }
            }
            
        }
        #endregion
    }

}
