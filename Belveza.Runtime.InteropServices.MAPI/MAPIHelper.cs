/*
 * Declares plain data shapes for native MAPI and COM structured-storage interop. The structs are
 * laid out sequentially by default, so their field order is their memory layout. The enums give
 * names to numeric codes. Nothing here has behavior or shared state; callers fill or read these
 * values around native calls.
 */
using System;
using System.Windows.Forms;

namespace Belveza.Runtime.InteropServices.MAPI
{
        /// <summary>
        /// Holds two 32-bit ints in declaration order; swapping them changes the layout a native
        /// reader would see.
        /// </summary>
        public struct MAPIINIT_0
        {
            public int Version;
            public int Flags;
        }

        [Flags]
        public enum STGFMT
        {
            STGFMT_STORAGE = 0,
            STGFMT_FILE = 3,
            STGFMT_ANY = 4,
            STGFMT_DOCFILE = 5
        }

        [Flags]
        public enum STGTY
        {
            STGTY_STORAGE = 1,
            STGTY_STREAM = 2,
            STGTY_LOCKBYTES = 3,
            STGTY_PROPERTY = 4,
        }

        public enum MIMESAVETYPE
        {
            SAVE_RFC822 = 0,
            SAVE_RFC1521 = 1
        }

        /// <summary>
        /// Backed by ushort, so each value is a 16-bit property identifier; a full 32-bit MAPI
        /// property tag puts it in the high word beside a type code in the low word.
        /// </summary>
        public enum PropTag : ushort
        {
            PR_INVALID = 0,

            MAPI_CLIENT_SUBMIT_TIME = 0x0039,
            PR_BODY = 0x1000,
            PR_RTF_COMPRESSED = 0x1009,
            PR_BODY_HTML = 0x1013,
            PR_DISPLAY_CC = 0x0E03,
            PR_DISPLAY_TO = 0x0E04,
            PR_DISPLAY_NAME = 0x3001,
            PR_SENDER_NAME = 0x0C1A,
            PR_SENDER_EMAIL_ADDRESS = 0x0C1F,
            PR_SUBJECT = 0x0037,
            PR_PRIORITY = 0x0026,
            PR_IMPORTANCE = 0x00000017,
            PR_MESSAGE_DELIVERY_TIME = 0x0E06,
            PR_CREATION_TIME = 0x3007,
            PR_TRANSPORT_MESSAGE_HEADERS = 0x7D,
            PR_INTERNET_MESSAGE_ID = 0x1035,
            PR_INTERNET_REFERENCES = 0x1039,
            PR_ATTACH_NUM = 0x0E21,
            PR_ATTACH_MIME_TAG = 0x370E,
            PR_ATTACH_FILENAME = 0x3704,
            PR_ATTACH_LONG_FILENAME = 0x3707,
            PR_ATTACH_DATA_BIN = 0x3701,
            PR_ATTACH_SIZE = 0x0E20,
            PR_ATTACH_CONTENT_DISPOSITION = 0x3716,

            //advance property tags
            PR_NT_SECURITY_DESCRIPTOR = 0x0E27,
            MAPI_RECORD_KEY = 0x0FF9,
            PR_ACCESS_LEVE = 0x0FF7,
            PR_SMTP_ADDRESS = 0x39FE,
            MAPI_RECEIVED_REPRESENTING_SMTP_ADDRESS = 0x5D08,
            PR_SENDER_SMTP_ADDRESS = 0x5D01,
            PR_RECEIVER_ADDRESS = 0xe04,
            PR_SENDER_ADDRESS2 = 0x802C,
            PR_SENDER_ADDRESS3 = 0x5D0A
        }

        /// <summary>
        /// No code here reads these private fields. The IntPtr fields hold native addresses, not
        /// managed strings, so reading them needs explicit marshaling.
        /// </summary>
        public struct MAPIERROR
        {
            uint ulVersion;
            IntPtr lpszError;
            IntPtr lpszComponent;
            uint ulLowLevelError;
            uint ulContext;
        }

        public struct SRowSet
        {
            /// <summary>
            /// Row count. aRows holds the first SRow inline, so field order must stay as shown to
            /// match native memory.
            /// </summary>
            public int cRows;
            public SRow aRows;
        }

        public struct SRow
        {
            public int ulAdrEntryPad;
            /// <summary>
            /// Counts the entries at ptrSPropValue; when it is 0, nothing at that pointer should be
            /// read.
            /// </summary>
            public int cValues;
            public IntPtr ptrSPropValue;
        }

        public enum ObjectTypes
        {
            Unknown = 0,
            OutlookEmail = 1,
            GroupWiseLink = 2,
            FileContents = 3
        }
}
