using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belveza.Ftp4Elo.Configuration.UI.Controls
{
	/// <summary>
	/// Edits one JSON configuration of a store as text; each change that is valid JSON goes into the store.
	/// </summary>
	public class JsonControl : UserControl
	{
		readonly TextBox m_text = new TextBox { Dock = DockStyle.Fill, Multiline = true, WordWrap = false, AcceptsTab = true, ScrollBars = ScrollBars.Both, Font = new Font(FontFamily.GenericMonospace, 9) };

		public JsonControl(JsonConfigStore store, string name)
		{
			m_text.Text = store.Get(name)?.ToString(Formatting.Indented) ?? "";
			m_text.TextChanged += (s, e) =>
			{
				JToken value;
				try
				{
					value = JToken.Parse(m_text.Text);
				}
				catch (JsonException)
				{
					m_text.BackColor = Color.MistyRose;
					return;
				}
				m_text.BackColor = SystemColors.Window;
				store.Set(name, value);
			};
			Controls.Add(m_text);
		}
	}
}
