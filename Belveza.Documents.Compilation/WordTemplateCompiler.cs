/*
 * Fills Word templates from a DataSet in two ways: by writing first-row values into tagged content
 * controls, or by producing one .docx copy of a template per main-table row. In the copy path,
 * plain placeholders are replaced document-wide, and each template row found for a table is cloned
 * once per data row and filled. Decimal columns of those tables are totalled, and the totals go
 * into Sum placeholders at the end. Value formatting goes through convertValToString, which
 * follows the CultureInfo property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Data;
using System.Globalization;

namespace Belveza.Documents.Compilation;
public class WordTemplateCompiler
{
    public WordTemplateCompiler()
    {
        CultureInfo = System.Globalization.CultureInfo.CurrentCulture;
    }


    /// <summary>
    /// Culture used by convertValToString for dates and decimals. The constructor sets it to the
    /// current culture, so change it before compiling to get fixed formatting.
    /// </summary>
    public CultureInfo CultureInfo { get; set; }

    /// <summary>
    /// Turns a cell value into placeholder text. A DateTime becomes "dd.MM.yyyy" and a decimal
    /// becomes "N2", so 1234.5m gives "1,234.50" under en-US. Null or DBNull becomes "", any other
    /// value uses ToString, and a Bitmap is returned unchanged.
    /// </summary>
    private object convertValToString(object val)
    {
        if (val is System.Drawing.Bitmap)
        {

        }
        else if (val is DateTime)
        {
            val = ((DateTime)val).ToString("dd.MM.yyyy",CultureInfo);
        }
        else if (val is decimal)
        {
            val = ((decimal)val).ToString("N2", CultureInfo);
        }
        else if (val != null && !Convert.IsDBNull(val))
        {
            val = val.ToString();
        }
        else
        {
            val = "";
        }
        return val;
    }

    /// <summary>
    /// Verarbeitet Content Controls im Word-Dokument
    /// </summary>
    /// <param name="ds">Dataset mit den Daten</param>
    /// <param name="wordFile">Word-Datei</param>
    public void UpdateContentControls(DataSet ds, String wordFile)
    {
        using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(wordFile, true)) 
        {
            UpdateContentControls(ds, wordDoc);
        }
    }

    /// <summary>
    /// Verarbeitet Content Controls im Word-Dokument
    /// </summary>
    /// <param name="ds">Dataset mit den Daten</param>
    /// <param name="doc">Word-Dokument</param>
    public void UpdateContentControls(DataSet ds, WordprocessingDocument doc)
    {
        // Each control whose Tag is "{Name}" or "Name" is matched, after trimming braces and
        // spaces, against column names of every table that has rows. A later table containing the
        // same column overwrites an earlier match.
        var contentControls = doc.ContentControls();
        {
            foreach (OpenXmlElement control in contentControls)
            {
                SdtProperties properties = control.Elements<SdtProperties>().FirstOrDefault();
                Tag tag = properties?.Elements<Tag>().FirstOrDefault();
                if (tag == null || tag.Val == null) continue;
                String contentControlKey = tag.Val;
                contentControlKey = contentControlKey.TrimStart('{').TrimEnd('}').Trim();
                foreach (DataTable table in ds.Tables)
                {
                    if (table.Rows.Count == 0) continue;
                    var row = table.Rows[0];
                    if (table.Columns.Contains(contentControlKey))
                    {
                        var val = row[contentControlKey];
                        // DBNull leaves the control's existing text untouched. The raw ToString is
                        // used here, not convertValToString, so dates and decimals are not
                        // culture-formatted.
                        if (!Convert.IsDBNull(val))
                        {
                            SdtElement sdtElement = (SdtElement)control;          
                            // The value goes into the first Text run and the other runs are
                            // removed, so text split across runs is not repeated. First requires
                            // the control to hold at least one Text element.
                            sdtElement.Descendants<Text>().First().Text = val.ToString();
                            sdtElement.Descendants<Text>().Skip(1)
                                .ToList()
                                // Removing all the remaining Text elements in SDTElement
                                .ForEach(t => t.Remove());
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Returns the path of each generated file, one per row of the main table, which is
    /// mainTableName or else the first table. With no tables, the list is empty.
    /// </summary>
    public List<string> CompileTemplate(DataSet ds, String inputFile, String outDir, string outputFileField, string mainTableName = null)
    {
        var results = new List<string>();
        if (ds.Tables.Count > 0)
        {
            DataTable dt = null;
            if (!string.IsNullOrEmpty(mainTableName)) dt = ds.Tables[mainTableName];
            else dt = ds.Tables[0];
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                var inputRow = dt.Rows[i];
                var outputRow = inputRow;
                // outputFileField "Invoice.Number" takes column Number from row i of table Invoice
                // when that table exists. Otherwise the column is read from the main-table row.
                // Table Invoice then needs at least as many rows as the main table.
                string[] p = outputFileField.Split('.');
                if (ds.Tables.Contains(p[0]))
                {
                    outputRow = ds.Tables[p[0]].Rows[i];
                }
                // Rows whose name values are equal map to one path, so a later row overwrites the
                // earlier file, and the path is listed twice.
                String localOutputFile = Path.Combine(outDir, outputRow[p[p.GetUpperBound(0)]]?.ToString() + ".docx");
                WordDocumentService wordService = new WordDocumentService();
                // Overwrites any existing file of that name with a fresh template copy before
                // filling.
                File.Copy(inputFile, localOutputFile, true);
                using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(localOutputFile, true))
                {
                    Document doc = wordDoc.MainDocumentPart.Document;
                    wordDoc.Save();
                }
                results.Add(localOutputFile);
                using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(localOutputFile, true))

                {
                    // Tables that have a template row are matched by table name.
                    Dictionary<string, TableRow> targetTableRows = wordService.GetTargetTableRows(wordDoc);
                    foreach (DataTable table in ds.Tables)
                    {
                        // Tables that have a repeating template row are skipped here and filled
                        // below; the main table contributes row i, every other table its first row.
                        if (!targetTableRows.ContainsKey(table.TableName) && table.Rows.Count > 0)
                        {
                            var repRow = table.Equals(dt) ? inputRow : table.Rows[0];
                            foreach (DataColumn dc in table.Columns)
                            {
                                var val = convertValToString(repRow[dc.ColumnName]);
                                string fieldKey = "<" + dc.ColumnName + ">";
                                // The main table uses "<Col>"; other tables use "<Table::Col>",
                                // for example "<Customer::City>".
                                if (!table.Equals(dt)) fieldKey = "<" + table.TableName + "::" + dc.ColumnName + ">";
                                wordService.ReplaceStringInWordDocument(wordDoc, fieldKey, val);
                            }
                        }
                    }
                    foreach (KeyValuePair<String, TableRow> kv in targetTableRows)
                    {
                        if (ds.Tables.Contains(kv.Key))
                        {
                            var table = ds.Tables[kv.Key];
                            //Wir haben eine Tabelle, die wir rendern können
                            Dictionary<DataRow, TableRow> wordFields = new Dictionary<DataRow, TableRow>();
                            //Alle Spaltensummen in Decimals ermitteln
                            Dictionary<string, decimal> sums = new Dictionary<string, decimal>();
                            // Only columns typed decimal are totalled; other numeric types get no
                            // Sum placeholder.
                            foreach (DataColumn c in table.Columns)
                            {
                                if (c.DataType.Equals(typeof(decimal)))
                                {
                                    sums.Add(c.ColumnName, 0m);
                                }
                            }
                            //Vorlagenzeile entsprechend ersetzen
                            if (table.Rows.Count > 0)
                            {
                                // The original template row serves data row 0. Each clone goes
                                // after the previous one, so document order follows DataTable
                                // order: template, clone 1, clone 2.
                                wordFields.Add(table.Rows[0], kv.Value);
                                var lastTableRow = kv.Value;
                                for (int x = 1; x < table.Rows.Count; x++)
                                {
                                    TableRow clonedRow = (TableRow)kv.Value.Parent.InsertAfter(
                                        kv.Value.CloneNode(true), lastTableRow);
                                    // Only the first drawing's properties in a clone are adjusted.
                                    // Each clone starts from the template, so every clone gets the
                                    // template's Id plus one, and a name like "Picture 1 Row 2".
                                    var ids = clonedRow.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().ToArray();
                                    if (ids.Length > 0)
                                    {
                                        ids[0].Id++;
                                        ids[0].Name += " Row " + x.ToString();
                                    }
                                    wordFields.Add(table.Rows[x], clonedRow);
                                    lastTableRow = clonedRow;
                                }
                                foreach (KeyValuePair<DataRow, TableRow> row in wordFields)
                                {
                                    var curRow = row.Key;
                                    foreach (DataColumn dc in table.Columns)
                                    {
                                        var val = convertValToString(curRow[dc.ColumnName]);
                                        string fieldKey = "<" + table.TableName + "::" + dc.ColumnName + ">";
                                        // Passing the row limits replacement to that table row, so
                                        // the same placeholder in other rows keeps its own value.
                                        wordService.ReplaceStringInWordDocument(wordDoc, fieldKey, val, row.Value);
                                        if (sums.ContainsKey(dc.ColumnName))
                                        {
                                            var wert = curRow[dc.ColumnName];
                                            // DBNull or other non-decimal values are skipped, so
                                            // they add nothing to the total.
                                            if (wert is decimal)
                                            {
                                                decimal cell = (decimal)curRow[dc.ColumnName];
                                                sums[dc.ColumnName] += cell;
                                            }
                                        }
                                    }
                                }
                            }

                            //Summenfelder nachfüllen
                            foreach (KeyValuePair<string, decimal> Sum in sums)
                            {
                                // "Sum(<Items::Amount>)" is replaced document-wide and formatted
                                // like any decimal. A table with no rows keeps its template row
                                // unfilled and writes "0.00" totals.
                                var fieldKey = "Sum(<" + table.TableName + "::" + Sum.Key + ">)";
                                wordService.ReplaceStringInWordDocument(wordDoc, fieldKey, convertValToString(Sum.Value));
                            }
                        }
                    }
                }

            }
        }
        return results;
    }
}
