/*
 * Assembles an XML meta document from several optional sources and writes it to the pipeline,
 * saving it to disk when OutputDir or a file name is available. The sources are applied in a fixed
 * order to either the passed Document or a new one: a DataRow's columns are merged into Metadata,
 * each DataTable becomes a meta table, and a Sord supplies fields, object keys and an optional
 * download of its document file. After that come ShortName, Memo, Date and DocFile, and finally
 * every Metadata entry. Explicit ShortName, Memo and Date therefore replace the values taken from
 * the Sord.
 */
using EloixClient.IndexServer;
using Belveza.ECM.Formats.Xml;
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;

namespace BrisaZa
{
    /// <summary>
    /// Creates new meta document objects, properly setup
    /// to be consumed by the DDI system
    /// </summary>
    [Cmdlet(VerbsCommon.New, "DDIMetaDocument" ), OutputType(typeof(XMLMetaDocument))]
    public class NewDDIMetaDocumentCmd : PSCmdlet
    {
        [Parameter(Mandatory = false)]
        public Nullable<DateTime> Date { get; set; }

        [Parameter(Mandatory = false)]
        public String ShortName { get; set; }

        [Parameter(Mandatory = false)]
        public String Memo { get; set; }

        [Parameter(Mandatory = false)]
        public XMLMetaDocument Document { get; set; } = null;

        [Parameter(Mandatory = false)]
        public DataRow Row { get; set; }

        [Parameter(Mandatory = false)]
        public DataTable[] Tables { get; set; }

        /// <summary>
        /// Keys an values
        /// </summary>
        [Parameter(Mandatory = false)]
        public Hashtable Metadata { get; set; }

        /// <summary>
        /// Skey maps to values of Metadata
        /// </summary>
        [Parameter(Mandatory = false)]
        public Hashtable MetaMappings { get; set; }

        [Parameter(Mandatory = false)]
        public String OutputDir { get; set; }

        [Parameter(Mandatory = false)]
        public String FileName { get; set; }

        [Parameter(Mandatory = false)]
        public String DocFile { get; set; }

        [Parameter(Mandatory = false)]
        public Sord Sord { get; set; } = null;

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            XMLMetaDocument d = Document;

            if (d == null)
                d = new XMLMetaDocument();

            if(Row != null)
            {
                WriteVerbose("Taking data from row " + Row.Table.Columns.Count.ToString());

                // Metadata is created when absent and otherwise extended in place, so a caller's
                // hashtable gains the row's columns, and a column replaces any entry with the same
                // key.
                if (Metadata == null )
                    Metadata = new Hashtable();
             
                foreach (DataColumn column in Row.Table.Columns )
                {
                    object val = Row[column.ColumnName];

                    // DBNull columns are skipped. The row values themselves are only applied in
                    // the Metadata step near the end, after the Sord keys.
                    if ( !Convert.IsDBNull(val) )
                    {
                        Metadata[column.ColumnName] = val;
                    }                    
                }
            }

            if ( Tables != null )
            {
                foreach ( var t in Tables)
                {
                    // One meta table is built per DataTable, named after it. A row whose columns
                    // are all DBNull still adds an empty row.
                    XMLMetaTable xt = new XMLMetaTable();
                    xt.Name = t.TableName;

                    foreach ( DataRow r in t.Rows)
                    {
                        XMLMetaTableRow xr = new XMLMetaTableRow();

                        foreach (DataColumn c in t.Columns )
                        {
                            object val = r[c.ColumnName];
                            if ( !Convert.IsDBNull( val) )
                            {
                                var xk = new XMLMetaKey()
                                {
                                    Name = c.ColumnName,
                                    NativeValue = val
                                };

                                xr.Values.Add(xk);
                            }
                        }

                        xt.Rows.Add(xr);
                    }

                    d.Tables.Add(xt); 
                }
            }

            if ( Sord != null )
            {
                WriteVerbose("Taking data from sord " + Sord.name);

                d.ShortName = Sord.name;
                d.DateString = Sord.XDateIso;
                d.MaskId = Sord.maskName;
                d.Memo = Sord.desc;

                if ( Sord.objKeys != null )
                {
                    foreach (ObjKey key  in Sord.objKeys)
                    {
                        string skeyName = key.name;

                        // MetaMappings renames keys. Mapping INVNO to InvoiceNumber stores that
                        // key's data under InvoiceNumber, and mapping to an empty string drops the
                        // key. Keys that are not in the map keep their own names.
                        if (MetaMappings != null && MetaMappings.Count > 0)
                        {
                            if (MetaMappings.ContainsKey(skeyName))
                            {
                                // re-assign
                                skeyName = Convert.ToString(MetaMappings[skeyName]);

                                if ( String.IsNullOrEmpty(skeyName))
                                {
                                    // meaning: skip
                                    continue;
                                }

                            }
                           
                        }

                        // EDIT keys with null or empty data are left out. Keys of every other type
                        // are set even when their data is null or empty.
                        if(key.type == ObjKeyType.EDIT)
                        {
                            if (key.data != null && key.data.Length > 0)
                            {
                                d.SetMetaKey(skeyName, key.data);
                            }
                        }
                        else
                        {
                            d.SetMetaKey(skeyName, key.data);
                        }

                       
                    }
                }

                // The download directory is OutputDir, else FileName's directory, else the current
                // directory. For a bare name such as a.xml, GetDirectoryName gives an empty
                // string, so the check below fails and no file is downloaded.
                String actualOutputDir = OutputDir;

                if (String.IsNullOrEmpty(actualOutputDir))
                {
                    if (!String.IsNullOrEmpty(FileName))
                    {
                        actualOutputDir = Path.GetDirectoryName(FileName);
                    }
                    else
                    {
                        actualOutputDir = Environment.CurrentDirectory;
                    }
                }

                if (!String.IsNullOrEmpty(actualOutputDir))
                {
                    // we may have a file name straigt away
                    if (String.IsNullOrEmpty(FileName))
                    {
                        // Sord is set in this branch, so the name becomes Export_ plus the Sord
                        // guid plus .xml. The save step at the end then uses this FileName.
                        if (Sord != null)
                            FileName = "Export_" + Sord.guid + ".xml";
                        else
                        {
                            d.EnsureGuid();
                            FileName = d.Guid + ".xml";
                        }
                    }

                    // A download happens only when the Sord's document version exists and carries
                    // a URL.
                    if (Sord.docVersion != null && !String.IsNullOrEmpty(Sord.docVersion.url))
                    {
                        String resourceName = null;

                        if (String.IsNullOrEmpty(resourceName))
                        {
                            resourceName = Sord.name;

                            // Characters that are invalid in file names become underscores, and
                            // the extension gains a leading dot if it lacks one. For example, name
                            // A/B with ext pdf gives A_B.pdf.
                            foreach (char c in Path.GetInvalidFileNameChars())
                                resourceName = resourceName.Replace(c, '_');

                            String ext = Sord.docVersion.ext;

                            if (!ext.StartsWith("."))
                                ext = "." + ext;

                            resourceName = resourceName + ext;
                        }

                        String url = Sord.docVersion.url;

                        Directory.CreateDirectory(actualOutputDir);

                        using (WebClient client = new WebClient())
                        {
                            // The file is stored as the Sord guid, an underscore and the resource
                            // name. The document records the unprefixed resource name as AltFile
                            // and the stored name as FileName.
                            String outFile = Sord.guid + "_" + resourceName;
                            outFile = Path.Combine(actualOutputDir, outFile);
                            client.DownloadFile(url, outFile);
                            d.AltFile = resourceName;                            
                            d.FileName = Path.GetFileName(outFile);
                        }

                    }
                }
            } 

            // These run after the Sord step, so given values replace the Sord's name, description
            // and date.
            if (!String.IsNullOrEmpty(ShortName))
                d.ShortName = ShortName;

            if (!String.IsNullOrEmpty(Memo))
                d.Memo = Memo;

            if (Date.HasValue)
                d.Date = Date;

            if ( !String.IsNullOrEmpty(DocFile) )
            {
                d.DocFile = DocFile;                
            }

            // Applied last, this covers both caller entries and columns copied from Row.
            if ( Metadata != null )
            {
                foreach (DictionaryEntry pair in Metadata )
                {
                    d.SetMetaKey( Convert.ToString(pair.Key), pair.Value );
                }
            }

            // The file is saved as OutputDir plus FileName, or OutputDir plus the document Guid
            // and .xml when there is no file name. Without OutputDir, FileName is used as given,
            // possibly filled in by the Sord step. With neither, nothing is written to disk.
            if ( !String.IsNullOrEmpty(OutputDir) )
            {
                if (!Directory.Exists(OutputDir))
                    Directory.CreateDirectory(OutputDir);

                String baseDir = OutputDir;
                String fileName = null;

                if (!String.IsNullOrEmpty(FileName))
                    fileName = Path.Combine(baseDir, FileName);
                else
                {
                    d.EnsureGuid();
                    fileName = Path.Combine(baseDir, d.Guid.ToString() + ".xml");
                }

                d.Save(fileName);
            }
            else if ( !String.IsNullOrEmpty(FileName) )
            {
                d.Save(FileName);
            }

            WriteObject(d);
        }
    }
}
