/*
 * Chooses whether OpenLogFile uses the shell's registered handler or Notepad++.
 */
using System;

namespace Belveza.Diagnostics.Loggers
{
    [Serializable]
    public enum LogFileViewer
    {
        SystemDefault,
        NotepadPlusPlus
    }
}
