// Stand-in for the iwantedue OutlookDataObject (Outlook drag and drop): reads the dropped
// file names (FileGroupDescriptor[W]) of a WinForms or WPF data object.
using System;
using System.IO;
using System.Text;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace iwantedue.Windows.Forms
{
    /// <summary>
    /// Wraps a WinForms data object.
    /// </summary>
    public class OutlookDataObject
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
        /// string[] for "FileGroupDescriptor"/"FileGroupDescriptorW", otherwise the wrapped object's data.
        /// </summary>
        public object GetData(string format)
        {
            return VirtualFiles.GetData(format, m_underlyingDataObject.GetData);
        }
    }

    /// <summary>
    /// The WPF counterpart of OutlookDataObject.
    /// </summary>
    public class OutlookDataObjectWPF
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
            return VirtualFiles.GetData(format, m_underlyingDataObject.GetData);
        }
    }

    internal static class VirtualFiles
    {
        /// <summary>
        /// string[] for "FileGroupDescriptor"/"FileGroupDescriptorW", otherwise getData's answer.
        /// </summary>
        internal static object GetData(string format, Func<string, object> getData)
        {
            if (format == "FileGroupDescriptor" || format == "FileGroupDescriptorW")
                return ReadNames((MemoryStream)getData(format), format.EndsWith("W"));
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
    }
}
