/*
 * Converts every .msg file in a folder to .eml. It can also write an XML file of metadata for each
 * message, and it collects errors per file instead of stopping. RegPatchConverterSession uses
 * reg.exe to copy two COM class registrations from the ClickToRun registry subtree into the
 * machine-wide class registry. StorageReassembler writes files back into a compound document as
 * streams at slash-separated paths. It can also patch the name and size properties of the
 * containing storage, and it commits once at the end.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;

using System.Xml;

namespace Belveza.Runtime.InteropServices.MAPI
{
    /// <summary>
    /// Static helper class for MAPI's.
    /// </summary>
    public static class MAPITools
    {
        /// <summary>
        /// Keeps characters with codes 0 to 254 and replaces each other character with one '_', so
        /// the length never changes. For example, "Café€" becomes "Café_". An empty name gives "",
        /// and a null name throws when it is enumerated.
        /// </summary>
        private static string FilterToAscii(string fileName)
        {
            string result = "";
            foreach (char c in fileName)
            {
                if (c >= 255)
                    result += "_";
                else 
                    result += c;
            }
            return result;
        }

        /// <summary>
        /// Translate msg [MAPI] format to eml [LumiSoft] format.
        /// </summary>
        /// <param name="inputDir">Folder containing msg files.</param>
        /// <param name="outputDir">Folder receiving the eml files.</param>
        /// <param name="deleteOriFiles">Whether to delete the original msg file after successful conversion.</param>
        public static List<string> ConvertToEML(string inputDir,string outputDir = null,bool deleteOriFiles = false, bool exportMetaData = false, bool keepOri = false)
        {
            // Holds one exception text, with stack trace, for each file that failed. An empty list
            // means every file was handled, and a failure never stops the loop.
            var retVal = new List<string>();
            // A null or empty outputDir writes all results beside the input files.
            if (string.IsNullOrEmpty(outputDir))
                outputDir = inputDir;
            // Only the top level of inputDir is searched.
            string[] fileNames = Directory.GetFiles(inputDir, "*.msg");
            foreach(var fileName in fileNames)
            {
                // A new XmlDocument for each file keeps one message's metadata out of the next
                // file's XML.
                XmlDocument xml = new XmlDocument();

                bool converted = false;
                try
                {
                    using (var msg = File.OpenRead(fileName))
                    {
                        Dictionary<string, object> metadata = new Dictionary<string, object>();


                        using (var mm= MAPIMessage.FromFile(fileName, msg))  
                        {
                            MAILAddress[] addresses = mm.GetMAILAddresses();
                            DateTime? rcvDate = mm.GetReceiveDate();

                            mm.CopyPropsToDictionary(metadata,"MSG", null, null);


                            // Example: outputDir "out" and file "in/Café€.msg" give
                            // "out/Café_.eml".
                            var emlOutPath = Path.Combine(outputDir,FilterToAscii(Path.GetFileNameWithoutExtension(fileName))+".eml");

                            XmlElement docXml = null;
                            if(exportMetaData)
                            {
                                docXml = xml.AppendChild(xml.CreateElement("document")) as XmlElement;
                                var xmlMeta = docXml.AppendChild(xml.CreateElement("metadata")) as XmlElement;
                                foreach (var key in metadata.Keys)
                                {
                                    var xmlmetaProp = xmlMeta.AppendChild(xml.CreateElement("key")) as XmlElement;
                                    xmlmetaProp.SetAttribute("name", key);
                                    xmlmetaProp.SetAttribute("value", metadata[key].ToString());
                                }
                            }

                            // savedFileName decides where the XML goes: it stays the .msg path
                            // unless an .eml is actually written.
                            var savedFileName = fileName;
                            if (!keepOri) //do the conversion into eml
                            {
                                // When keepOri is set, or the converter session test fails, no
                                // .eml is made and converted stays false, so the source file is
                                // kept even when deleteOriFiles is true.
                                if (MAPIMessage.TestConverterSession())
                                {
                                    //attempt to convert via Automation
                                    MAPIMessage.ConvertToEML(fileName, emlOutPath);
                                    savedFileName = emlOutPath;
                                    converted = true;
                                }
                            }

                            // This block has the same condition as the one that created docXml, so
                            // docXml is set here. The XML is saved as the chosen file's full path
                            // plus ".xml": "out/a.eml.xml" after conversion, "in/a.msg.xml"
                            // otherwise.
                            if(exportMetaData)
                            {
                                var fileXml = docXml.AppendChild(xml.CreateElement("docfile")) as XmlElement;
                                fileXml.SetAttribute("name", Path.GetFileName(savedFileName));
                                xml.Save(savedFileName+".xml");
                            }
                        }

                    }
                    // Reached only when nothing above threw and an .eml was written, and only after
                    // the using blocks have closed the read handle, which would otherwise block the delete.
                    if (deleteOriFiles && converted)
                    {
                        File.Delete(fileName);
                    }
                }
                catch (Exception ex)
                {
                    retVal.Add(ex.ToString());
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Runs reg.exe copy for two CLSID keys, one after the other. /s also copies subkeys and /f
    /// overwrites without asking.
    /// </summary>
    public class RegPatchConverterSession
    {
        public void Start()
        {
            List<string> cmdLines = new List<string>();
            cmdLines.Add(@"copy HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Classes\CLSID\{4E3A7680-B77A-11D0-9DA5-00C04FD65685} HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{4E3A7680-B77A-11D0-9DA5-00C04FD65685} /s /f");
            cmdLines.Add(@"copy HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Classes\CLSID\{9EADBD1A-447B-4240-A9DD-73FE7C53A981} HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{9EADBD1A-447B-4240-A9DD-73FE7C53A981} /s /f");

            foreach (var cmdLine in cmdLines)
            {

                var psi = new System.Diagnostics.ProcessStartInfo();
                psi.UseShellExecute = false;
                psi.FileName = "reg.exe";
                psi.Arguments = cmdLine;

                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi))
                {
                    // Each copy finishes before the next one starts. A non-zero exit code, such as
                    // when the process may not write under HKEY_LOCAL_MACHINE, is only printed to
                    // the console; Start does not throw for it.
                    proc.WaitForExit();
                    if (proc.ExitCode != 0)
                    {
                        Console.WriteLine("Possible failure while running reg.exe " + cmdLine);
                    }
                }
            }
        }
    }



    /// <summary>
    /// propPaths[i] and fileNames[i] form a pair: the bytes of each file go into the stream at the
    /// matching path, so fileNames needs at least as many entries as propPaths.
    /// </summary>
    public class StorageReassembler
    {
        /// <summary>
        /// Static, so one setting applies to every call in the process.
        /// </summary>
        public static bool ApplyFileInfo { get; set; }

        public static void Reassemble(string fileName,string[] propPaths, string[] fileNames)
        {
            IStorage stg;
            int hr = 0;
            // The storage is opened in transacted mode, so changes stay buffered until the Commit
            // after the loop. A non-zero HRESULT skips all work and throws; for example, hr = -1
            // gives "0xFFFFFFFF".
            if((hr = APIWrapper.StgOpenStorage(fileName,
                                        null,
                                        STGM.TRANSACTED | STGM.READWRITE,
                                        IntPtr.Zero,
                                        0,
                                        out stg)) == 0)
            {
                for(int i = 0; i < propPaths.Length; i++)
                {
                    // Example path "A/B/C": A is opened in the root, B inside A, and stream C is
                    // created in B. A path with one part creates its stream directly in the root.
                    var pathComponents = propPaths[i].Split('/');
                    IStorage iStg = stg;

                    // Every COM object opened for this path goes in this list, so the finally
                    // block releases it even when a later step throws. The root stg stays out of
                    // the list because all paths share it.
                    List<object> unrefs = new List<object>();
                    try
                    {
                        for (int j = 0; j < pathComponents.Length; j++)
                        {
                            IStorage tmp = null;
                            IStream iStream = null;

                            if (j + 1 == pathComponents.Length)
                            {

                                //we traversed the path, create the stream
                                iStg.CreateStream(pathComponents[j],
                                                         (uint)(STGM.SHARE_EXCLUSIVE | STGM.READWRITE),
                                                         0,
                                                         0,
                                                         out iStream);
                                // Added before the write so that a failed write still releases the
                                // stream. It is removed after the explicit release so the finally
                                // block does not release it a second time.
                                unrefs.Add(iStream);
                                // The whole file is read into memory and written with one Write
                                // call.
                                byte[] inBuffer = File.ReadAllBytes(fileNames[i]);
                                uint cbWritten = 0;
                                iStream.Write(inBuffer, (uint)inBuffer.Length, out cbWritten);
                                unrefs.Remove(iStream);
                                Marshal.ReleaseComObject(iStream);
                                // iStg still points at the storage that holds the new stream, so
                                // the properties land there. Both file-name properties get the
                                // bare name, so "C:\x\report.pdf" gives "report.pdf", and
                                // PR_ATTACH_SIZE gets the number of bytes written.
                                if (ApplyFileInfo)
                                {

                                    List<PropTag> propTags2 = new List<PropTag>();
                                    List<object> values2 = new List<object>();

                                    propTags2.Add(PropTag.PR_ATTACH_FILENAME);
                                    values2.Add(Path.GetFileName(fileNames[i]));

                                    propTags2.Add(PropTag.PR_ATTACH_LONG_FILENAME);
                                    values2.Add(Path.GetFileName(fileNames[i]));
                                    MAPIMessage.patchProperty(iStg,
                                            propTags2.ToArray(),
                                            values2.ToArray());

                                    //SetFileSize
                                    List<PropTag> propTags3 = new List<PropTag>();
                                    List<object> values3 = new List<object>();
                                    propTags3.Add(PropTag.PR_ATTACH_SIZE);
                                    values3.Add(inBuffer.Length);
                                    MAPIMessage.patchPropertyStream(8, iStg,
                                            propTags3.ToArray(),
                                            values3.ToArray());


                                }


                            }
                            else
                            {
                                iStg.OpenStorage(pathComponents[j],
                                                 null,
                                                 (int)(STGM.SHARE_EXCLUSIVE | STGM.READWRITE),
                                                 IntPtr.Zero,
                                                 0,
                                                 out tmp);
                                unrefs.Add(tmp);

                            }
                            // After the last part tmp is null, but the loop ends there, so a null
                            // iStg is never used.
                            iStg = tmp;
                        }
                    }
                    finally
                    {
                        foreach (var unref in unrefs)
                        {
                            Marshal.ReleaseComObject(unref);
                        }
                    }

                }
                // The written streams and patched properties reach the file only when this commit
                // runs.
                stg.Commit(0);
                Marshal.ReleaseComObject(stg);
            }
            else
            {
                throw new Exception(string.Format("Error opening IStorage --> 0x{0:X8}", hr));
            }
        }

    }
}
