// Stand-in for the iwantedue OutlookDataObject (Outlook drag and drop): reads the dropped
// names (FileGroupDescriptor[W]) and contents (FileContents) of a WinForms or WPF data object.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace iwantedue.Windows.Forms
{
    /// <summary>
    /// Wraps a WinForms data object; the virtual-file formats are read from its COM side.
    /// </summary>
    public class OutlookDataObject : System.Windows.Forms.IDataObject
    {
        private readonly System.Windows.Forms.IDataObject m_underlyingDataObject;

        /// <summary>
        /// The COM data object behind the wrapped one (null where it has none).
        /// </summary>
        public ComTypes.IDataObject comUnderlyingDataObject;

        public OutlookDataObject(System.Windows.Forms.IDataObject underlyingDataObject)
        {
            m_underlyingDataObject = underlyingDataObject;
            comUnderlyingDataObject = underlyingDataObject as ComTypes.IDataObject;
        }

        /// <summary>
        /// string[] for "FileGroupDescriptor"/"FileGroupDescriptorW", MemoryStream[] for
        /// "FileContents", otherwise the wrapped object's data.
        /// </summary>
        public object GetData(string format)
        {
            return VirtualFiles.GetData(format, m_underlyingDataObject.GetData, comUnderlyingDataObject);
        }

        public object GetData(string format, bool autoConvert) { return m_underlyingDataObject.GetData(format, autoConvert); }
        public object GetData(Type format) { return m_underlyingDataObject.GetData(format); }
        public bool GetDataPresent(string format) { return m_underlyingDataObject.GetDataPresent(format); }
        public bool GetDataPresent(string format, bool autoConvert) { return m_underlyingDataObject.GetDataPresent(format, autoConvert); }
        public bool GetDataPresent(Type format) { return m_underlyingDataObject.GetDataPresent(format); }
        public string[] GetFormats() { return m_underlyingDataObject.GetFormats(); }
        public string[] GetFormats(bool autoConvert) { return m_underlyingDataObject.GetFormats(autoConvert); }
        public void SetData(object data) { m_underlyingDataObject.SetData(data); }
        public void SetData(string format, object data) { m_underlyingDataObject.SetData(format, data); }
        public void SetData(string format, bool autoConvert, object data) { m_underlyingDataObject.SetData(format, autoConvert, data); }
        public void SetData(Type format, object data) { m_underlyingDataObject.SetData(format, data); }
    }

    /// <summary>
    /// The WPF counterpart of OutlookDataObject.
    /// </summary>
    public class OutlookDataObjectWPF : System.Windows.IDataObject
    {
        private readonly System.Windows.IDataObject m_underlyingDataObject;

        public ComTypes.IDataObject comUnderlyingDataObject;

        public OutlookDataObjectWPF(System.Windows.IDataObject underlyingDataObject)
        {
            m_underlyingDataObject = underlyingDataObject;
            comUnderlyingDataObject = underlyingDataObject as ComTypes.IDataObject;
        }

        public object GetData(string format)
        {
            return VirtualFiles.GetData(format, m_underlyingDataObject.GetData, comUnderlyingDataObject);
        }

        public object GetData(string format, bool autoConvert) { return m_underlyingDataObject.GetData(format, autoConvert); }
        public object GetData(Type format) { return m_underlyingDataObject.GetData(format); }
        public bool GetDataPresent(string format) { return m_underlyingDataObject.GetDataPresent(format); }
        public bool GetDataPresent(string format, bool autoConvert) { return m_underlyingDataObject.GetDataPresent(format, autoConvert); }
        public bool GetDataPresent(Type format) { return m_underlyingDataObject.GetDataPresent(format); }
        public string[] GetFormats() { return m_underlyingDataObject.GetFormats(); }
        public string[] GetFormats(bool autoConvert) { return m_underlyingDataObject.GetFormats(autoConvert); }
        public void SetData(object data) { m_underlyingDataObject.SetData(data); }
        public void SetData(string format, object data) { m_underlyingDataObject.SetData(format, data); }
        public void SetData(string format, object data, bool autoConvert) { m_underlyingDataObject.SetData(format, data, autoConvert); }
        public void SetData(Type format, object data) { m_underlyingDataObject.SetData(format, data); }
    }

    internal static class VirtualFiles
    {
        /// <summary>
        /// string[] for "FileGroupDescriptor"/"FileGroupDescriptorW", MemoryStream[] for
        /// "FileContents" (one per descriptor entry), otherwise getData's answer.
        /// </summary>
        internal static object GetData(string format, Func<string, object> getData, ComTypes.IDataObject comDataObject)
        {
            switch (format)
            {
                case "FileGroupDescriptor":
                case "FileGroupDescriptorW":
                    return ReadNames((MemoryStream)getData(format), format.EndsWith("W"));
                case "FileContents":
                    string[] names = ReadNames((MemoryStream)getData("FileGroupDescriptorW"), true) ?? ReadNames((MemoryStream)getData("FileGroupDescriptor"), false);
                    var streams = new MemoryStream[names.Length];
                    for (int i = 0; i < names.Length; i++)
                    {
                        streams[i] = ReadContents(comDataObject, i);
                    }
                    return streams;
            }
            return getData(format);
        }

        /// <summary>
        /// FILEGROUPDESCRIPTOR: a 4-byte count, then FILEDESCRIPTORs of 72 bytes of fields and a
        /// 260-character name.
        /// </summary>
        private static string[] ReadNames(MemoryStream descriptor, bool unicode)
        {
            if (descriptor == null)
            {
                return null;
            }
            byte[] bytes = descriptor.ToArray();
            int nameBytes = unicode ? 520 : 260;
            var names = new string[BitConverter.ToInt32(bytes, 0)];
            for (int i = 0; i < names.Length; i++)
            {
                int offset = 4 + i * (72 + nameBytes) + 72;
                string name = (unicode ? Encoding.Unicode : Encoding.Default).GetString(bytes, offset, nameBytes);
                names[i] = name.Substring(0, (name + "\0").IndexOf('\0'));
            }
            return names;
        }

        private static MemoryStream ReadContents(ComTypes.IDataObject comDataObject, int index)
        {
            var formatetc = new ComTypes.FORMATETC
            {
                cfFormat = (short)System.Windows.Forms.DataFormats.GetFormat("FileContents").Id,
                dwAspect = ComTypes.DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                tymed = ComTypes.TYMED.TYMED_ISTREAM | ComTypes.TYMED.TYMED_HGLOBAL
            };
            comDataObject.GetData(ref formatetc, out ComTypes.STGMEDIUM medium);
            var result = new MemoryStream();
            try
            {
                if (medium.tymed == ComTypes.TYMED.TYMED_ISTREAM)
                {
                    var stream = (ComTypes.IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
                    byte[] buffer = new byte[4096];
                    IntPtr count = Marshal.AllocHGlobal(4);
                    try
                    {
                        int read;
                        do
                        {
                            stream.Read(buffer, buffer.Length, count);
                            read = Marshal.ReadInt32(count);
                            result.Write(buffer, 0, read);
                        }
                        while (read > 0);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(count);
                        Marshal.ReleaseComObject(stream);
                    }
                }
                else
                {
                    byte[] data = new byte[(int)GlobalSize(medium.unionmember)];
                    Marshal.Copy(GlobalLock(medium.unionmember), data, 0, data.Length);
                    GlobalUnlock(medium.unionmember);
                    result.Write(data, 0, data.Length);
                }
            }
            finally
            {
                ReleaseStgMedium(ref medium);
            }
            result.Position = 0;
            return result;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr hMem);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref ComTypes.STGMEDIUM pmedium);
    }
}
