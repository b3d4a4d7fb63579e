/*
 * Splits a command-line string into separate arguments using the Windows CommandLineToArgvW
 * parser. Each returned string is copied into a managed array, and the native block is then
 * released with LocalFree.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Belveza.Management.ELO
{
    internal static class CommandLineHelper
    {

        [DllImport("shell32.dll", SetLastError = true)]
        static extern IntPtr CommandLineToArgvW(
               [MarshalAs(UnmanagedType.LPWStr)]
        string lpCmdLine, out int pNumArgs);
        [DllImport("kernel32.dll")]
        static extern IntPtr LocalFree(IntPtr hMem);
        public static string[] SplitArgs(string unsplitArgumentLine)
        {
            int numberOfArgs;
            IntPtr ptrToSplitArgs;

            ptrToSplitArgs = CommandLineToArgvW(unsplitArgumentLine, out numberOfArgs);
            if (ptrToSplitArgs == IntPtr.Zero)
                // Not able to split argument.
                throw new ArgumentException("Unable to split argument.",
                    new Win32Exception());


            // The try starts after the zero check, so LocalFree only ever receives a pointer that
            // the call returned.
            try
            {
                // Make split argument array.
                string[] splitArgs = new string[numberOfArgs];
                for (int i = 0; i < numberOfArgs; i++)
                {
                    // The native result is an array of pointers to UTF-16 strings, so element i
                    // sits i * IntPtr.Size bytes in; in a 64-bit process the third pointer is at
                    // offset 16.
                    splitArgs[i] = Marshal.PtrToStringUni(
                        Marshal.ReadIntPtr(ptrToSplitArgs, i * IntPtr.Size));
                }
                return splitArgs;
            }
            finally
            {
                // Free memory obtained by CommandLineToArgW.
                LocalFree(ptrToSplitArgs);
            }

        }
    }
}
