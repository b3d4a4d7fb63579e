/*
 * Replaces a search phrase in a Word document with text or a PNG image, finds template rows tagged
 * "<Table::Field>" in top-level tables, and reads a cell's text. ReplaceStringInWordDocument first
 * calls FindWordMatchedPhrases, which numbers every Text element under the searched element in
 * document order and records where each match starts and ends, so a phrase may span several runs.
 * It then walks the same Text sequence with the same numbering, builds each element's new content,
 * and applies all edits only after that walk ends. Image replacements get their picture markup
 * from GetDrawingElement, and GetTargetTableRows reads cells through GetCellText.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2010.Word.DrawingShape;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Vml;
using DocumentFormat.OpenXml.Vml.Office;
using DocumentFormat.OpenXml.Vml.Wordprocessing;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using Graph = DocumentFormat.OpenXml.Drawing.Graphic;
using Pic = DocumentFormat.OpenXml.Drawing.Pictures.Picture;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Belveza.Documents.Compilation
{
    /// <summary>
    /// Has no fields, so calls share no state; each method works only on the document and elements
    /// passed in.
    /// </summary>
    public class WordDocumentService
    {
        /// <summary>
        /// Get the drawing element for the relationship id
        /// </summary>
        /// <param name="relationshipId">Relationship of the drawing to be found</param>
        /// <param name="cx">width value</param>
        /// <param name="cy">height value</param>
        public Drawing GetDrawingElement(string relationshipId, long? cx = null, long? cy = null)
        {
            // Sizes are in EMU (360000 per centimetre), so the default picture is 990000 by 792000
            // EMU, that is 2.75 cm by 2.2 cm.
            if (!cx.HasValue)
                cx = 990000L;
            if (!cy.HasValue)
                cy = 792000L;

            // Define the reference of the image.
            var element =
             new Drawing(
                 new DW.Inline(
                     new DW.Extent() { Cx = cx.Value, Cy = cy.Value },
                     new DW.EffectExtent()
                     {
                         LeftEdge = 0L,
                         TopEdge = 0L,
                         RightEdge = 0L,
                         BottomEdge = 0L
                     },
                     new DW.DocProperties()
                     {
                         Id = (UInt32Value)1U,
                         Name = "Picture 1"
                     },
                     new DW.NonVisualGraphicFrameDrawingProperties(
                         new A.GraphicFrameLocks() { NoChangeAspect = true }),
                     new Graph(
                         new A.GraphicData(
                             new Pic(
                                 new PIC.NonVisualPictureProperties(
                                     new PIC.NonVisualDrawingProperties()
                                     {
                                         Id = (UInt32Value)0U,
                                         Name = "New Bitmap Image.png"
                                     },
                                     new PIC.NonVisualPictureDrawingProperties()),
                                 new PIC.BlipFill(
                                     new A.Blip(
                                         new A.BlipExtensionList(
                                             new A.BlipExtension()
                                             {
                                                 Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}"
                                             })
                                     )
                                     {
                                         // The relationship id is resolved against the part that
                                         // ends up holding this drawing, so the image part must be
                                         // related to that same part.
                                         Embed = relationshipId,
                                         CompressionState =
                                         A.BlipCompressionValues.Print
                                     },
                                     new A.Stretch(
                                         new A.FillRectangle())),
                                 new PIC.ShapeProperties(
                                     new A.Transform2D(
                                         new A.Offset() { X = 0L, Y = 0L },
                                         new A.Extents() { Cx = cx.Value, Cy = cy.Value }),
                                     new A.PresetGeometry(
                                         new A.AdjustValueList()
                                     ) { Preset = A.ShapeTypeValues.Rectangle }))
                         )
                         { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
                 )
                 {
                     // The picture is inline, so it flows with the text like a character and keeps
                     // no gap from the surrounding text.
                     DistanceFromTop = (UInt32Value)0U,
                     DistanceFromBottom = (UInt32Value)0U,
                     DistanceFromLeft = (UInt32Value)0U,
                     DistanceFromRight = (UInt32Value)0U,
                     EditId = "50D07946"
                 });
            // The same cx and cy go into both the inline extent and the shape transform, so the
            // frame size and the drawn size agree.
            return element;
        }

        /// <summary>
        /// Get the text from a table cell
        /// </summary>
        /// <param name="cell">Table cell to get the text from</param>
        /// <returns>Returns the text of the cell as string</returns>
        public string GetCellText(TableCell cell)
        {
            StringBuilder cellText = new StringBuilder();

            // Descendants also yields paragraphs of tables nested in this cell, so their text is
            // included; paragraphs are joined with no separator.
            var paragraphes = cell.Descendants<Paragraph>();

            foreach (var paragraph in paragraphes)
            {
                // Iterate through the paragraph to get the inner text
                foreach (var item in paragraph.Descendants())
                {
                    // Only Text and Break count; tabs, symbols and other run content add nothing
                    // to the result.
                    if (item is Text)
                    {
                        cellText.Append(item.InnerText);
                    }
                    else if (item is Break)
                    {
                        // A run "A", a break, then a run "B" gives "A\r\nB", while two paragraphs
                        // "A" and "B" give "AB".
                        cellText.Append("\r\n");
                    }
                }
            }
            return cellText.ToString();
        }

        /// <summary>
        /// Get a dictionary with all tables names and the table row element
        /// </summary>
        public Dictionary<string, TableRow> GetTargetTableRows(WordprocessingDocument wordprocessingDocument)
        {
            // Get a table row with target table name via regex search on the cell text <tablename::fieldname>
            var allTableRows = new Dictionary<string, TableRow>(StringComparer.CurrentCultureIgnoreCase);

            // Only tables that are direct children of the Body are scanned, so nested tables are
            // skipped.
            var body = wordprocessingDocument.MainDocumentPart.Document.Body;

            // Regex pattern
            var tableNameRegex = new Regex(@"\<(?<TableName>\w+)::(?<FieldName>\w+)\>");
            // With no body the result is an empty dictionary.
            if (body != null)
            {
                // Check each element if it is a table
                foreach (OpenXmlElement item in body.ChildElements)
                {
                    // If the element is a table
                    if (item is Table)
                    {
                        var table = (Table)item;
                        string tableNameInCell = null;
                        TableRow targetTableRow = null;

                        // Iterate through the elements inside the table
                        foreach (var row in item.Descendants<TableRow>())
                        {
                            // Descendants reaches rows and cells of nested tables too, so a marker
                            // inside a nested table can select that inner row.
                            foreach (var cell in row.Descendants<TableCell>())
                            {
                                // Combine the text of the cell and get information between < and >
                                string combinedCellText = GetCellText(cell);

                                // A cell reading "Qty <Orders::Amount>" matches and yields the key
                                // "Orders"; the field name is captured but not used here.
                                var tableNameMatch = tableNameRegex.Match(combinedCellText);
                                // Found the table
                                if (tableNameMatch.Success)
                                {
                                    tableNameInCell = tableNameMatch.Groups["TableName"].Value;
                                    targetTableRow = row;

                                    // Only the first matching cell of a row is read, and its table
                                    // name decides the key.
                                    break;
                                }
                            }
                            // The scan stops at the first row holding a marker; later marker rows
                            // in the same table are ignored.
                            if (targetTableRow != null)
                                break;
                        }
                        // Keys compare case-insensitively by the current culture, so a later table
                        // tagged "orders" after "Orders" is dropped and the first table wins.
                        if (!string.IsNullOrEmpty(tableNameInCell) && !allTableRows.ContainsKey(tableNameInCell))
                        {
                            allTableRows.Add(tableNameInCell, targetTableRow);
                        }
                    }
                }
            }
            return allTableRows;
        }


        /// <summary>
        /// Replace a String in the Word Document
        /// </summary>
        /// <param name="wordprocessingDocument">Document in which we want to replace our phrase</param>
        /// <param name="replaceWhat">Phrase we want to replace</param>
        /// <param name="replaceFor">Phrase we want to replace for</param>
        /// <param name="parentPart">Part where we want to replace</param>
        public WordprocessingDocument ReplaceStringInWordDocument(WordprocessingDocument wordprocessingDocument, string replaceWhat, object replaceFor, OpenXmlElement parentPart = null)
        {
            // Matches are found before any edit, so their Text indices refer to the document as it
            // is now.
            List<WordMatchedPhrase> matchedPhrases = FindWordMatchedPhrases(wordprocessingDocument, replaceWhat, parentPart);

            if (parentPart == null)
                parentPart = wordprocessingDocument.MainDocumentPart.Document;

            // Counts Text elements, not paragraphs, exactly as FindWordMatchedPhrases does; both
            // walks must see the same sequence for the indices to line up.
            int paragraphCount = 0;
            // These flags carry over from one Text element to the next, which lets a match that
            // began in an earlier run keep suppressing characters in later ones.
            bool startIndex = false, endIndex = false;
            // Edits are collected here and applied after the walk, because inserting Text elements
            // during the lazy Descendants walk would add elements to it and shift the numbering.
            Dictionary<Text, object> paragraphLines = new Dictionary<Text, object>();

            foreach (Text p in parentPart.Descendants<Text>())
            {
                char[] parsedWordsInParagraph = p.Text.ToCharArray();
                // Only matches that start or end in this element are checked; elements wholly
                // inside a longer match are emptied by the carried-over flags.
                var matchedPhrasesInParagraph = matchedPhrases.FindAll(a => a.firstCharParOccurance.Equals(paragraphCount) || a.lastCharParOccurance.Equals(paragraphCount));

                var lineInParagraph = new StringBuilder();
                // If any match starts in this element and the replacement is a Bitmap, the whole
                // element is later swapped for the picture and its remaining characters are
                // dropped.
                Bitmap replaceImageFor = null;

                for (int i = 0; i < parsedWordsInParagraph.Length; i++)
                {
                    // The reset runs one character after the match's last character, so that last
                    // character is still skipped.
                    if (endIndex)
                    {
                        startIndex = false;
                        endIndex = false;
                    }

                    foreach (var c in matchedPhrasesInParagraph)
                    {
                        // Example: "Hello {name}!" with "{name}" from 6 to 11 and "Bob" keeps 0–5,
                        // appends "Bob" at 6, skips 6–11 and resumes at 12, giving "Hello Bob!".
                        if (i == c.charStartInFirstPar && paragraphCount == c.firstCharParOccurance)
                        {
                            // A non-Bitmap value is appended through its ToString; a null value
                            // adds nothing.
                            if (replaceFor is Bitmap)
                                replaceImageFor = (Bitmap)replaceFor;
                            else
                                lineInParagraph.Append(replaceFor);

                            startIndex = true;
                        }
                        // When a match spans runs, say "Dear {na" and "me},", the first becomes
                        // "Dear " plus the replacement and the second skips through the closing
                        // brace, keeping ",".
                        if (i == c.charEndInLastPar && paragraphCount == c.lastCharParOccurance)
                        {
                            endIndex = true;
                        }
                    }
                    if (!startIndex && !endIndex)
                    {
                        lineInParagraph.Append(parsedWordsInParagraph[i]);
                    }
                }
                // Elements whose text did not change get no entry and stay untouched.
                if (replaceImageFor != null)
                    paragraphLines.Add(p, replaceImageFor);
                else if (p.InnerText != lineInParagraph.ToString())
                    paragraphLines.Add(p, lineInParagraph.ToString());

                paragraphCount++;
            }
            foreach (var pLine in paragraphLines)
            {
                var elementInParagraph = pLine.Key;
                // Only string or Bitmap values are stored, so these two branches cover every
                // entry.
                if (pLine.Value is string)
                {
                    var textValue = (string)pLine.Value;
                    // Lines are split on '\n' only; a "\r" before it remains at the end of the
                    // preceding line.
                    var lines = textValue.Split('\n');

                    // The first line reuses the existing Text so its run formatting is kept.
                    elementInParagraph.Text = lines[0];
                    if (lines.Length > 1)
                    {
                        // Add the replaced line with breaks in word template
                        for (int i = 1; i < lines.Length; i++)
                        {
                            // Each further line becomes a Break plus a new Text in the same run;
                            // "A\nB" gives Text "A", Break, Text "B".
                            var br = elementInParagraph.Parent.InsertAfter(new DocumentFormat.OpenXml.Wordprocessing.Break(), elementInParagraph);
                            // Preserve keeps leading and trailing spaces of the inserted line when
                            // Word reads it.
                            var txt = elementInParagraph.Parent.InsertAfter(new Text() { Space = SpaceProcessingModeValues.Preserve }, br);
                            txt.Text = lines[i];

                            // Moving the insertion point to the new Text keeps later lines in
                            // order after it.
                            elementInParagraph = txt;
                        }
                    }
                }
                else if (pLine.Value is Bitmap)
                {
                    var replaceImageFor = (Bitmap)pLine.Value;
                    // The image is always added to the main document part, whatever element was
                    // searched.
                    var imagePart = wordprocessingDocument.MainDocumentPart.AddImagePart(ImagePartType.Png);

                    using (MemoryStream stream = new MemoryStream())
                    {
                        // Convert the Bitmap to Stream
                        replaceImageFor.Save(stream, ImageFormat.Png);
                        // Save leaves the stream at its end, so it is rewound before FeedData
                        // reads it.
                        stream.Seek(0, SeekOrigin.Begin);
                        // Feed the Stream to the new Image Part
                        imagePart.FeedData(stream);
                    }

                    var imagePartId = wordprocessingDocument.MainDocumentPart.GetIdOfPart(imagePart);

                    // Climbs eight ancestors above the run holding the Text; if any link is
                    // missing the result is null and the default picture size is used.
                    var textBox = elementInParagraph.Parent.Parent?.Parent?.Parent?.Parent?.Parent?.Parent?.Parent; //WordprocessingShape/WordprocessingShapeGroup/Picture/AlternateContent/Run/SdtContentRun/SdtRun/Paragraph

                    long? cx = null, cy = null;
                    string textBoxInset = null;
                    TextBodyProperties textBoxProp = null;

                    if (textBox != null)
                    {
                        // TextBox Values Inset Attribute
                        foreach (var textBoxInsetTemp in textBox.Descendants<DocumentFormat.OpenXml.Vml.TextBox>())
                        {
                            // Only the first VML text box is read, and only if its inset attribute
                            // is set.
                            if (textBoxInsetTemp.Inset != null)
                                textBoxInset = textBoxInsetTemp.Inset.Value;
                            break;
                        }
                        // TextBox Values
                        foreach (var textBodyProperties in textBox.Descendants<TextBodyProperties>())
                        {
                            // The first body properties found supply the insets subtracted below.
                            textBoxProp = textBodyProperties;
                            break;
                        }
                        // TextBox Size
                        foreach (var extents in textBox.Descendants<DocumentFormat.OpenXml.Drawing.Extents>())
                        {
                            // Get the Width and Height of the TextBox
                            cx = (long)extents.Cx;
                            // No break here, so with several extents the last one found sets the
                            // size.
                            cy = (long)extents.Cy;

                            // Each inset is subtracted only when present; an extent of 2000000
                            // with left and right insets of 91440 leaves a width of 1817120.
                            if (textBoxProp != null && textBoxProp.LeftInset != null && textBoxProp.LeftInset.HasValue)
                                cx = cx - textBoxProp.LeftInset.Value;
                            if (textBoxProp != null && textBoxProp.RightInset != null && textBoxProp.RightInset.HasValue)
                                cx = cx - textBoxProp.RightInset.Value;
                            if (textBoxProp != null && textBoxProp.TopInset != null && textBoxProp.TopInset.HasValue)
                                cy = cy - textBoxProp.TopInset.Value;
                            if (textBoxProp != null && textBoxProp.BottomInset != null && textBoxProp.BottomInset.HasValue)
                                cy = cy - textBoxProp.BottomInset.Value;
                        }
                    }
                    // Use TextBox Width and Height or the Property Width and Height
                    var drawElement = GetDrawingElement(imagePartId, cx, cy);
                    // The drawing goes in first, taking the Text's place in the run, and then the
                    // Text is removed.
                    elementInParagraph.Parent.InsertAfter(drawElement, elementInParagraph);
                    elementInParagraph.Parent.RemoveChild(elementInParagraph);
                }
            }
            // Returns the same document instance that was passed in, now edited in place.
            return wordprocessingDocument;
        }

        /// <summary>
        /// Find a WordMatchedPhrase in the Word Document
        /// </summary>
        /// <param name="wordprocessingDocument">Document in which we search</param>
        /// <param name="replaceWhat">Phrase to find</param>
        /// <param name="parentPart">Part where we search</param>
        /// <returns>Returns the list of matched phrases</returns>
        private List<WordMatchedPhrase> FindWordMatchedPhrases(WordprocessingDocument wordprocessingDocument, string replaceWhat, OpenXmlElement parentPart = null)
        {
            if (parentPart == null)
                parentPart = wordprocessingDocument.MainDocumentPart.Document;

            // replaceWhat must be non-empty: with zero length, reading searchCharArray at index 0
            // throws on the first character of any non-empty Text.
            var searchCharArray = replaceWhat.ToCharArray();
            int searchCharArrayLength = searchCharArray.Length;
            // Index of the current Text element in document order, used as its occurrence number.
            int charMatchInDocCount = 0;
            // Number of search characters matched so far; it is not reset between Text elements,
            // so a match can continue into the next run.
            int charCount = 0;
            int charStart = 0;
            int paragraphCharStart = 0;
            int charEnd = 0;

            List<WordMatchedPhrase> matchedPhrases = new List<WordMatchedPhrase>();
            int paragraphCount = 0;

            // Loop through document body's text elements and search for the string for which to search in Letters 
            // which are in the Document in multiple sentences
            foreach (Text word in parentPart.Descendants<Text>())
            {
                char[] docWordLettersCharArray = word.Text.ToCharArray();
                for (int j = 0; j < docWordLettersCharArray.Length; j++)
                {
                    // The next expected search character is compared with the current document
                    // character.
                    char docWordChar = searchCharArray[charCount];
                    if (docWordLettersCharArray[j] == docWordChar)
                    {
                        charCount++;
                        // The first matched character records both its offset and its Text index
                        // as the match start.
                        if (charCount == 1)
                        {
                            paragraphCharStart = j;   // char start in the matching paragraph
                            paragraphCount = charMatchInDocCount; // matching paragraph
                        }

                        // On a full match the positions are stored and counting restarts, so
                        // matches never overlap and are listed in document order.
                        if (charCount == searchCharArrayLength)
                        {
                            charStart = paragraphCharStart;  // character start in first paragraph
                            charEnd = j;   // character end in last paragraph
                            WordMatchedPhrase wordMatchedPhrase = new WordMatchedPhrase()
                            {
                                firstCharParOccurance = paragraphCount, // first paragraph's occurance of character
                                lastCharParOccurance = charMatchInDocCount, // Last paragraph's occurance of character
                                charEndInLastPar = charEnd,
                                charStartInFirstPar = charStart

                            };
                            matchedPhrases.Add(wordMatchedPhrase);
                            charCount = 0;
                        }
                    }
                    else
                    {
                        // A mismatch resets the count to zero, and the mismatched character itself
                        // is not retested as a new first character; searching "aab" in "aaab"
                        // finds nothing.
                        charCount = 0;
                        continue;
                    }

                }
                // Counts every Text element, empty ones included, matching the numbering in
                // ReplaceStringInWordDocument.
                charMatchInDocCount++;
            }
            return matchedPhrases;
        }

        /// <summary>
        /// Class that represents a matched phrase
        /// </summary>
        private class WordMatchedPhrase
        {
            /// <summary>
            /// Character offset of the match's first character within the Text element at
            /// firstCharParOccurance.
            /// </summary>
            public int charStartInFirstPar { get; set; }
            /// <summary>
            /// Offset of the match's last character, inclusive, within the Text element at
            /// lastCharParOccurance.
            /// </summary>
            public int charEndInLastPar { get; set; }
            /// <summary>
            /// Index of the Text element holding the first character, counted over the searched
            /// element's Text descendants.
            /// </summary>
            public int firstCharParOccurance { get; set; }
            /// <summary>
            /// Index of the Text element holding the last character; it equals
            /// firstCharParOccurance when the match stays in one run.
            /// </summary>
            public int lastCharParOccurance { get; set; }
        }
    }
}
