// Stand-in for DevExpress (DevExpress.XtraEditors): forms, message box and repository items on System.Windows.Forms.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
	/// <summary>A plain Form with icon options.</summary>
	public partial class XtraForm : Form
	{
		public XtraForm()
		{
			IconOptions = new FormIconOptions(this);
		}

		public FormIconOptions IconOptions { get; }

		/// <summary>Shows an MDI child's caption in the title; there are no MDI children here.</summary>
		protected virtual void OnShowMdiChildCaptionInParentTitle()
		{
		}
	}

	public class FormIconOptions
	{
		readonly Form m_form;

		internal FormIconOptions(Form form)
		{
			m_form = form;
		}

		public Icon Icon
		{
			get { return m_form.Icon; }
			set { m_form.Icon = value; }
		}
	}

	/// <summary>Shows a standard MessageBox.</summary>
	public static class XtraMessageBox
	{
		public static DialogResult Show(string text)
		{
			return MessageBox.Show(text);
		}

		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(text, caption, buttons, icon);
		}
	}
}

namespace DevExpress.XtraEditors.Controls
{
	public enum BorderStyles
	{
		Default,
		NoBorder,
		Simple
	}
}

namespace DevExpress.XtraEditors.Repository
{
	/// <summary>Editor settings shared by bar items.</summary>
	public class RepositoryItem : Component, ISupportInitialize
	{
		public string Name { get; set; }

		public BorderStyles BorderStyle { get; set; }

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	/// <summary>Shows an image as the edit value.</summary>
	public class RepositoryItemPictureEdit : RepositoryItem
	{
		public bool AllowFocused { get; set; } = true;
	}
}
