/*
 * Loads an XML meta document from either a file path or a stream, chosen by parameter set, and
 * writes it to the pipeline. It derives from PSCmdlet rather than DDIPSCmdlet, so no server
 * configuration or home directory is involved.
 */
using Belveza.ECM.Formats.Xml;
using Belveza.Ftp4Elo.Configuration;
using System;
using System.IO;
using System.Management.Automation;

namespace BrisaZa
{
    /// <summary>
    /// Loads and return an XMLMetaDocument
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "DDIMetaDocument", DefaultParameterSetName = "ByFileName"), OutputType(typeof(XMLMetaDocument))]
    public class GetDDIMetaDocumentCmd : PSCmdlet
    {
        /// <summary>
        /// XML Document file name
        /// </summary>
        [Parameter(Mandatory = true, ParameterSetName = "ByFileName")]
        public String FileName { get; set; }


        /// <summary>
        /// This parameter is mandatory only in the ByStream set, and FileName only in the
        /// ByFileName set, so a caller supplies exactly one of them.
        /// </summary>
        [Parameter(Mandatory = true, ParameterSetName = "ByStream")]
        public Stream Stream { get; set; } = null;

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            XMLMetaDocument doc = null;

            // In the ByFileName set Stream keeps its null default, so the FromFile branch is
            // taken.
            if (Stream != null)
                doc = XMLMetaDocument.FromStream(Stream, null, false, false);
            else
                doc = XMLMetaDocument.FromFile(FileName);

            WriteObject(doc);
        }
    }
}
