using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Vml.Wordprocessing;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.Documents.Compilation
{
    /// <summary>
    /// Extension methods that collect content controls (SdtBlock and SdtRun elements) from the
    /// parts of a word document.
    /// </summary>
    public static class ContentControlExtensions
    {
        /// <summary>
        /// Get all the SdtRun and SdtBlock that translate to a body in a word doc
        /// </summary>
        public static IEnumerable<OpenXmlElement> ContentControls(this OpenXmlPart part)
        {
            // This is a deferred query, so nothing is searched until the caller enumerates it.
            // Content controls nested inside other content controls are returned as well as their
            // parents.
            var body =
                from e in part.RootElement.Descendants()
                where e is SdtBlock || e is SdtRun
                select e;

            return body;
        }


        /// <summary>
        /// Get all the SdtRun and SdtBlock that translate to a body in a word doc for main document part, footers and headers parts
        /// </summary>
        public static IEnumerable<OpenXmlElement> ContentControls(this WordprocessingDocument doc)
        {
            // The order of the results is main document, then headers, then footers, then
            // footnotes, then endnotes. Results are produced lazily.
            foreach (var cc in doc.MainDocumentPart.ContentControls())
                yield return cc;

            foreach (var header in doc.MainDocumentPart.HeaderParts)
            {
                foreach (var cc in header.ContentControls())
                    yield return cc;
            }
            foreach (var footer in doc.MainDocumentPart.FooterParts)
            {
                foreach (var cc in footer.ContentControls())
                    yield return cc;
            }
            // Footnote and endnote parts are optional in a document, so they are checked for null.
            // Header and footer collections are simply empty when there are none.
            if (doc.MainDocumentPart.FootnotesPart != null)
            {
                foreach (var cc in doc.MainDocumentPart.FootnotesPart.ContentControls())
                    yield return cc;
            }
            if (doc.MainDocumentPart.EndnotesPart != null)
            {
                foreach (var cc in doc.MainDocumentPart.EndnotesPart.ContentControls())
                    yield return cc;
            }
        }
    }
}
