using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Belveza.Ftp4Elo.Configuration;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Belveza.Ftp4lo.Configuration.Reporting
{
	/// <summary>
	/// The documentation of server configurations as a PDF: for each <see cref="ServerConfig"/> of
	/// <see cref="DataSource"/> its import jobs, repositories and data sources (passwords left out).
	/// </summary>
	public class ServerDocumentationReport
	{
		const double Margin = 50;
		PdfDocument m_document;
		XGraphics m_gfx;
		double m_y;

		static ServerDocumentationReport()
		{
			if (GlobalFontSettings.FontResolver == null)
				GlobalFontSettings.FontResolver = new FileFontResolver();
		}

		/// <summary>
		/// The configurations documented (a list of <see cref="ServerConfig"/>).
		/// </summary>
		public object DataSource { get; set; }

		public void ExportToPdf(string fileName)
		{
			using (m_document = new PdfDocument())
			{
				string product = Branding.GetBranding().ProductName;
				m_document.Info.Title = product + " server configuration";
				newPage();
				foreach (ServerConfig config in ((IEnumerable)DataSource).Cast<ServerConfig>())
				{
					line(m_document.Info.Title, 16, true);
					line(config.FileName + " (" + DateTime.Now.ToString("g") + ")", 9, false);
					line("Functional role: " + config.FunctionalRole, 10, false);
					section("Import jobs", config.ImportDirectories, i => ((ImportDir)i).Alias);
					section("Repositories", config.Repositories, r => ((RepositoryBase)r).AliasName + " (" + r.GetType().Name + ")");
					section("Data sources", config.DataSources, d => ((DataSource)d).Name);
				}
				m_gfx.Dispose();
				m_document.Save(fileName);
			}
		}

		void section(string title, IEnumerable items, Func<object, string> caption)
		{
			m_y += 10;
			line(title + " (" + items.Cast<object>().Count() + ")", 13, true);
			foreach (object item in items)
			{
				line(caption(item), 11, true);
				foreach (PropertyInfo p in item.GetType().GetProperties().Where(p => !p.Name.Contains("Password")))
				{
					object value = p.GetValue(item);
					if (value is IEnumerable list && !(value is string))
						value = string.Join(", ", list.Cast<object>().Select(o => o.GetType().Name));
					line("    " + p.Name + ": " + value, 9, false);
				}
			}
		}

		/// <summary>
		/// Writes text on the next line, wrapped at the margin, starting a new page when the page is full.
		/// </summary>
		void line(string text, double size, bool bold)
		{
			XFont font = new XFont("Sans", size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
			double width = m_gfx.PageSize.Width - 2 * Margin;
			while (text.Length > 0)
			{
				int n = text.Length;
				while (n > 1 && m_gfx.MeasureString(text.Substring(0, n), font).Width > width)
					n--;
				if (m_y + size * 1.4 > m_gfx.PageSize.Height - Margin)
					newPage();
				m_y += size * 1.4;
				m_gfx.DrawString(text.Substring(0, n), font, XBrushes.Black, Margin, m_y);
				text = text.Substring(n);
			}
		}

		void newPage()
		{
			m_gfx?.Dispose();
			m_gfx = XGraphics.FromPdfPage(m_document.AddPage());
			m_y = Margin;
		}

		/// <summary>
		/// Gives every font family the regular or bold face of Arial (Windows) or DejaVu Sans (elsewhere).
		/// </summary>
		class FileFontResolver : IFontResolver
		{
			public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
			{
				return new FontResolverInfo(isBold ? "bold" : "regular");
			}

			public byte[] GetFont(string faceName)
			{
				bool bold = faceName == "bold";
				string windows = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), bold ? "arialbd.ttf" : "arial.ttf");
				if (File.Exists(windows))
					return File.ReadAllBytes(windows);
				string name = bold ? "DejaVuSans-Bold.ttf" : "DejaVuSans.ttf";
				return File.ReadAllBytes(new[] { "/usr/share/fonts", "/usr/local/share/fonts" }.Where(Directory.Exists)
					.SelectMany(d => Directory.GetFiles(d, name, SearchOption.AllDirectories)).First());
			}
		}
	}
}
