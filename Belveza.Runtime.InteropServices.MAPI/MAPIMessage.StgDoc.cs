/*
 * Declares a 64-bit Win32 FILETIME value split into two 32-bit halves.
 */
using System;
using System.Windows;
using System.Windows.Interop;

using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;
using System.IO.Packaging;
using System.Net.Mail;
using Attachment = System.Net.Mail.Attachment;
using System.Runtime.InteropServices;

namespace Belveza.Runtime.InteropServices.MAPI
{
    public struct FILETIME
    {
        /// <summary>
        /// The full value is ((ulong)DateTimeHigh &lt;&lt; 32) | DateTimeLow.
        /// </summary>
        public UInt32 DateTimeLow;
        public UInt32 DateTimeHigh;
    }
}
