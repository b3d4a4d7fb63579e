/*
 * Builds small .docx files in a temporary folder for each test with the Open XML SDK, runs
 * WordTemplateCompiler over them with an in-memory DataSet, and reads the results back as plain
 * strings. Docx writes the input, Orders supplies the data, and Paragraphs flattens each paragraph
 * so runs and line breaks stay visible in the assertions. Compiled outputs go into the same
 * folder, and Dispose deletes that folder together with everything in it.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Belveza.Documents.Compilation;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace Documents.Tests
{
	public class WordTemplateCompilerTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own folder, created as soon as the field initializes,
		/// because xUnit builds a fresh instance per test.
		/// </summary>
		private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose() => Directory.Delete(m_dir, true);

		/// <summary>
		/// Preserve keeps leading and trailing spaces in each run, so text split across runs joins
		/// back exactly.
		/// </summary>
		private static Paragraph Para(params string[] runs) => new Paragraph(runs.Select(t => new Run(new Text(t) { Space = SpaceProcessingModeValues.Preserve })));

		private static TableRow Row(params string[] cells) => new TableRow(cells.Select(c => new TableCell(Para(c))));

		private string Docx(string name, params OpenXmlElement[] body)
		{
			string file = Path.Combine(m_dir, name);
			using (var doc = WordprocessingDocument.Create(file, WordprocessingDocumentType.Document))
			{
				doc.AddMainDocumentPart().Document = new Document(new DocumentBackground { Color = "FFFFFF" }, new Body(body));
			}
			return file;
		}

		private static string[] Paragraphs(string file)
		{
			using (var doc = WordprocessingDocument.Open(file, false))
			{
				// Texts within a paragraph are joined with '|' and a Break appears as a literal
				// \n, so an assertion shows both how text was split into runs and where breaks
				// were inserted.
				return doc.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(p => string.Join("|", p.Descendants().Select(e => e is Break ? "\\n" : (e as Text)?.Text).Where(t => t != null))).ToArray();
			}
		}

		/// <summary>
		/// Orders is the main table and yields one output per row. The second row's Date and the
		/// third item's Amount are DBNull so that empty values get tested, and City holds a
		/// newline.
		/// </summary>
		private static DataSet Orders()
		{
			var ds = new DataSet();
			var orders = ds.Tables.Add("Orders");
			orders.Columns.Add("Name");
			orders.Columns.Add("Date", typeof(DateTime));
			orders.Rows.Add("Anna", new DateTime(2024, 3, 30));
			orders.Rows.Add("Bernd", DBNull.Value);
			var customer = ds.Tables.Add("Customer");
			customer.Columns.Add("City");
			customer.Rows.Add("Main St 1\nBerlin");
			var items = ds.Tables.Add("Items");
			items.Columns.Add("Article");
			items.Columns.Add("Amount", typeof(decimal));
			items.Rows.Add("Pen", 1234.5m);
			items.Rows.Add("Ink", 7.25m);
			items.Rows.Add("Pad", DBNull.Value);
			return ds;
		}

		[Fact]
		public void CompileTemplateWritesOneDocumentPerMainRow()
		{
			// The first placeholder is split across two runs so that matching across run
			// boundaries gets checked. Customer:: and Items:: address other tables, and the Items
			// placeholder row inside the table is repeated once per item.
			string template = Docx("template.docx",
				Para("Dear <Na", "me> (<Date>),"),
				Para("<Customer::City>"),
				new Table(Row("Article", "Amount"), Row("<Items::Article>", "<Items::Amount>")),
				Para("Total: Sum(<Items::Amount>)"));

			// The last argument names the column whose value becomes each output's file name,
			// which gives one .docx per Orders row.
			var outputs = new WordTemplateCompiler { CultureInfo = CultureInfo.InvariantCulture }.CompileTemplate(Orders(), template, m_dir, "Orders.Name");

			Assert.Equal(new[] { "Anna.docx", "Bernd.docx" }, outputs.Select(Path.GetFileName));
			// Under invariant culture 1234.5 prints as 1,234.50 and a DBNull amount as an empty
			// cell. Sum adds 1234.5 + 7.25 = 1241.75 and skips the null. The newline in City turns
			// into a Break between two runs.
			Assert.Equal(new[] { "Dear Anna| (30.03.2024),", "Main St 1|\\n|Berlin", "Article", "Amount", "Pen", "1,234.50", "Ink", "7.25", "Pad", "", "Total: 1,241.75" }, Paragraphs(outputs[0]));
			// A DBNull date leaves the parentheses empty instead of failing.
			Assert.Equal("Dear Bernd| (),", Paragraphs(outputs[1])[0]);
		}

		[Fact]
		public void UpdateContentControlsFillsTaggedControlsFromTheFirstRow()
		{
			string file = Docx("controls.docx",
				new SdtBlock(new SdtProperties(new Tag { Val = "{Name}" }), new SdtContentBlock(Para("old ", "name"))),
				new Paragraph(new SdtRun(new SdtProperties(new Tag { Val = "Date" }), new SdtContentRun(new Run(new Text("keep"))))),
				new Paragraph(new SdtRun(new SdtProperties(new Tag { Val = "Other" }), new SdtContentRun(new Run(new Text("untouched"))))));
			var ds = Orders();
			// Removing the first row checks that controls take their values from whatever row is
			// now first.
			ds.Tables["Orders"].Rows.RemoveAt(0);

			// Tags match with or without braces. The Date control keeps its old text because the
			// remaining row's Date is DBNull, and a tag with no matching column stays untouched.
			new WordTemplateCompiler().UpdateContentControls(ds, file);

			Assert.Equal(new[] { "Bernd", "keep", "untouched" }, Paragraphs(file));
		}
	}
}
