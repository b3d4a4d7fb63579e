// Stand-in for DevExpress (editors, validation, layout and filter criteria used by the keywording control), on
// System.Windows.Forms: editors hold a DateTimePicker or ComboBox, providers show errors with an ErrorProvider, the layout
// control stacks captioned items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	/// <summary>An editor around an inner WinForms control; EditValue is its value.</summary>
	public abstract class BaseEdit : Control
	{
		object m_editValue;

		protected BaseEdit(Control inner)
		{
			inner.Dock = DockStyle.Fill;
			Controls.Add(inner);
			Height = inner.PreferredSize.Height;
		}

		public event ChangingEventHandler EditValueChanging;

		public event EventHandler EditValueChanged;

		/// <summary>Another value raises EditValueChanging (which may cancel it), is shown, then raises EditValueChanged.</summary>
		public object EditValue
		{
			get { return m_editValue; }
			set
			{
				bool changed = !Equals(m_editValue, value) && RaiseChanging(value);
				if (changed)
					m_editValue = value;
				ShowValue();
				if (changed)
					EditValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Raises EditValueChanging; false when a handler cancels.</summary>
		protected bool RaiseChanging(object newValue)
		{
			ChangingEventArgs e = new ChangingEventArgs(m_editValue, newValue);
			EditValueChanging?.Invoke(this, e);
			return !e.Cancel;
		}

		/// <summary>Shows EditValue in the inner control.</summary>
		protected abstract void ShowValue();
	}

	/// <summary>A date editor: a DateTimePicker whose check box is cleared while EditValue is null.</summary>
	public class DateEdit : BaseEdit
	{
		readonly DateTimePicker m_picker;
		bool m_showing;

		public DateEdit() : this(new DateTimePicker { ShowCheckBox = true, Checked = false, Format = DateTimePickerFormat.Short })
		{
		}

		DateEdit(DateTimePicker picker) : base(picker)
		{
			m_picker = picker;
			picker.ValueChanged += (s, e) =>
			{
				if (!m_showing)
					EditValue = picker.Checked ? (object)picker.Value.Date : null;
			};
		}

		protected override void ShowValue()
		{
			m_showing = true;
			if (EditValue is DateTime)
				m_picker.Value = (DateTime)EditValue;
			m_picker.Checked = EditValue is DateTime;
			m_showing = false;
		}
	}

	/// <summary>
	/// A lookup editor on a ComboBox listing the DisplayMember of the data source's rows that fit the view's filter.
	/// Typing raises EditValueChanging with the text; a committed text (Enter, a picked entry, leaving) sets EditValue to the
	/// ValueMember of the row showing it, after ProcessNewValue when no row does. A text the mask refuses is dropped.
	/// </summary>
	public class GridLookUpEdit : BaseEdit
	{
		readonly ComboBox m_combo;
		bool m_showing;

		public GridLookUpEdit() : this(new ComboBox())
		{
		}

		GridLookUpEdit(ComboBox combo) : base(combo)
		{
			m_combo = combo;
			Properties = new RepositoryItemGridLookUpEdit(this);
			combo.TextChanged += (s, e) =>
			{
				if (m_showing)
					return;
				if (!RaiseChanging(combo.Text))
					ShowValue();
				else if (Properties.ImmediatePopup && combo.Focused && combo.Items.Count > 0 && !combo.DroppedDown
					&& combo.DropDownStyle != ComboBoxStyle.DropDownList)
					KeepText(() => combo.DroppedDown = true);
			};
			combo.SelectionChangeCommitted += (s, e) => Commit(Convert.ToString(combo.SelectedItem));
			combo.KeyDown += (s, e) =>
			{
				if (e.KeyCode == Keys.Enter)
					Commit(combo.Text);
			};
			combo.Leave += (s, e) => Commit(combo.Text);
		}

		public RepositoryItemGridLookUpEdit Properties { get; }

		public event ProcessNewValueEventHandler ProcessNewValue;

		/// <summary>The text shown (set: shown as is, EditValue stays).</summary>
		public override string Text
		{
			get { return m_combo == null ? base.Text : m_combo.Text; }
			set
			{
				if (m_combo == null)
				{
					base.Text = value;
					return;
				}
				m_showing = true;
				m_combo.Text = value;
				m_showing = false;
			}
		}

		IEnumerable<object> Rows
		{
			get { return (Properties.DataSource as IEnumerable)?.Cast<object>() ?? new object[0]; }
		}

		static string Member(object row, string member)
		{
			object value = String.IsNullOrEmpty(member) ? row : TypeDescriptor.GetProperties(row)[member]?.GetValue(row);
			return Convert.ToString(value, CultureInfo.CurrentCulture);
		}

		object ValueOf(object row)
		{
			return String.IsNullOrEmpty(Properties.ValueMember) ? row : TypeDescriptor.GetProperties(row)[Properties.ValueMember]?.GetValue(row);
		}

		string DisplayText(object value)
		{
			if (value == null)
				return Properties.NullText;
			object row = Rows.FirstOrDefault(r => Equals(ValueOf(r), value));
			return row != null ? Member(row, Properties.DisplayMember) : Convert.ToString(value, CultureInfo.CurrentCulture);
		}

		void Commit(string text)
		{
			if (text == DisplayText(EditValue))
				return;
			if (text.Length == 0)
			{
				EditValue = null;
				return;
			}
			object row = null;
			if (Properties.Mask.IsValid(text))
			{
				row = Rows.FirstOrDefault(r => Member(r, Properties.DisplayMember) == text);
				if (row == null)
				{
					ProcessNewValueEventArgs e = new ProcessNewValueEventArgs(text);
					ProcessNewValue?.Invoke(this, e);
					if (e.Handled)
						row = Rows.FirstOrDefault(r => Member(r, Properties.DisplayMember) == text);
				}
			}
			if (row != null)
				EditValue = ValueOf(row);
			else
				ShowValue();
		}

		protected override void ShowValue()
		{
			m_showing = true;
			string text = DisplayText(EditValue);
			if (m_combo.DropDownStyle == ComboBoxStyle.DropDownList)
				m_combo.SelectedIndex = m_combo.Items.IndexOf(text);
			else
				m_combo.Text = text;
			m_showing = false;
		}

		/// <summary>Lists the rows again.</summary>
		internal void RefreshList()
		{
			CriteriaOperator filter = CriteriaOperator.Parse(Properties.View.ActiveFilterString);
			KeepText(() =>
			{
				m_combo.BeginUpdate();
				m_combo.Items.Clear();
				foreach (object row in Rows)
					if (filter == null || filter.Fit(row))
						m_combo.Items.Add(Member(row, Properties.DisplayMember));
				m_combo.EndUpdate();
			});
			if (m_combo.DropDownStyle == ComboBoxStyle.DropDownList)
				ShowValue();
		}

		/// <summary>Runs change without raising EditValueChanging, keeping the text being typed (the list would pick an entry's).</summary>
		void KeepText(Action change)
		{
			string text = m_combo.Text;
			int start = m_combo.SelectionStart;
			m_showing = true;
			change();
			if (m_combo.DropDownStyle != ComboBoxStyle.DropDownList && m_combo.Text != text)
			{
				m_combo.Text = text;
				m_combo.SelectionStart = start;
			}
			m_showing = false;
		}

		internal void ApplyProperties()
		{
			m_combo.DropDownStyle = Properties.TextEditStyle == TextEditStyles.HideTextEditor ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
			m_combo.AutoCompleteMode = Properties.AutoComplete ? AutoCompleteMode.Append : AutoCompleteMode.None;
			m_combo.AutoCompleteSource = AutoCompleteSource.ListItems;
			RefreshList();
		}
	}
}

namespace DevExpress.XtraEditors.Repository
{
	/// <summary>The settings of a <see cref="GridLookUpEdit"/>; changes show at once.</summary>
	public class RepositoryItemGridLookUpEdit : RepositoryItem
	{
		readonly GridLookUpEdit m_owner;
		object m_dataSource;
		TextEditStyles m_textEditStyle;
		bool m_autoComplete = true;
		string m_displayMember;

		internal RepositoryItemGridLookUpEdit(GridLookUpEdit owner)
		{
			m_owner = owner;
		}

		/// <summary>The rows (a list; an IBindingList's changes show at once).</summary>
		public object DataSource
		{
			get { return m_dataSource; }
			set
			{
				if (m_dataSource is IBindingList)
					((IBindingList)m_dataSource).ListChanged -= ListChanged;
				m_dataSource = value;
				if (value is IBindingList)
					((IBindingList)value).ListChanged += ListChanged;
				m_owner.RefreshList();
			}
		}

		void ListChanged(object sender, ListChangedEventArgs e)
		{
			m_owner.RefreshList();
		}

		/// <summary>HideTextEditor: entries can only be picked.</summary>
		public TextEditStyles TextEditStyle
		{
			get { return m_textEditStyle; }
			set { m_textEditStyle = value; m_owner.ApplyProperties(); }
		}

		public bool AutoComplete
		{
			get { return m_autoComplete; }
			set { m_autoComplete = value; m_owner.ApplyProperties(); }
		}

		/// <summary>Opens the list while typing.</summary>
		public bool ImmediatePopup { get; set; }

		/// <summary>Shown while EditValue is null.</summary>
		public string NullText { get; set; } = "";

		public string DisplayMember
		{
			get { return m_displayMember; }
			set { m_displayMember = value; m_owner.RefreshList(); }
		}

		public string ValueMember { get; set; }

		public MaskProperties Mask { get; } = new MaskProperties();

		public DevExpress.XtraGrid.Views.Grid.GridView View { get; } = new DevExpress.XtraGrid.Views.Grid.GridView();
	}
}

namespace DevExpress.XtraEditors.Mask
{
	public enum MaskType
	{
		None,
		Numeric,
		RegEx
	}

	/// <summary>What a typed text must be: RegEx: match EditMask whole; Numeric: a number (current culture).</summary>
	public class MaskProperties
	{
		public MaskType MaskType { get; set; }

		public string EditMask { get; set; }

		internal bool IsValid(string text)
		{
			decimal number;
			switch (MaskType)
			{
				case MaskType.RegEx: return Regex.IsMatch(text, "^(?:" + EditMask + ")$");
				case MaskType.Numeric: return Decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out number);
				default: return true;
			}
		}
	}
}

namespace DevExpress.XtraEditors.Controls
{
	public enum TextEditStyles
	{
		Standard,
		HideTextEditor
	}

	public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

	public class ChangingEventArgs : CancelEventArgs
	{
		public ChangingEventArgs(object oldValue, object newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public object OldValue { get; }

		public object NewValue { get; }
	}

	public delegate void ProcessNewValueEventHandler(object sender, ProcessNewValueEventArgs e);

	/// <summary>A text no row shows; Handled tells that a row showing it was added.</summary>
	public class ProcessNewValueEventArgs : EventArgs
	{
		public ProcessNewValueEventArgs(object displayValue)
		{
			DisplayValue = displayValue;
		}

		public object DisplayValue { get; }

		public bool Handled { get; set; }
	}
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
	public enum ErrorType
	{
		None,
		Information,
		Warning,
		Critical
	}

	/// <summary>Shows an error icon with its text beside a control; ErrorType None clears it.</summary>
	public class DXErrorProvider : ErrorProvider
	{
		public void SetError(Control control, string errorText, ErrorType errorType)
		{
			SetError(control, errorType == ErrorType.None ? "" : errorText);
		}
	}

	/// <summary>Decides whether a control's value is valid; ErrorText tells why not.</summary>
	public abstract class ValidationRule
	{
		public string ErrorText { get; set; }

		public ErrorType ErrorType { get; set; } = ErrorType.Critical;

		public virtual bool CanValidate(Control control)
		{
			return control.Enabled;
		}

		public abstract bool Validate(Control control, object value);
	}

	/// <summary>
	/// Validates controls by their rules, each when it is left and all on Validate(); a failing rule's ErrorText shows
	/// beside its control. Controls no longer on a parent are left out.
	/// </summary>
	public class DXValidationProvider : ErrorProvider
	{
		readonly Dictionary<Control, ValidationRule> m_rules = new Dictionary<Control, ValidationRule>();

		public void SetValidationRule(Control control, ValidationRule rule)
		{
			if (!m_rules.ContainsKey(control))
				control.Validated += (s, e) => Validate(control);
			m_rules[control] = rule;
		}

		/// <summary>True when every rule holds.</summary>
		public bool Validate()
		{
			bool valid = true;
			foreach (Control control in m_rules.Keys.ToArray())
				valid &= Validate(control);
			return valid;
		}

		bool Validate(Control control)
		{
			ValidationRule rule = m_rules[control];
			bool valid = control.Parent == null || !rule.CanValidate(control)
				|| rule.Validate(control, control is BaseEdit ? ((BaseEdit)control).EditValue : control.Text);
			SetError(control, valid ? "" : rule.ErrorText);
			return valid;
		}
	}
}

namespace DevExpress.XtraLayout
{
	public enum ItemDragDropMode
	{
		Default,
		Allow,
		Disable
	}

	/// <summary>Stacks its items top down, each with its caption on the left and its control filling the rest of the row (room
	/// is left for an error icon).</summary>
	public class LayoutControl : Panel, ISupportInitialize
	{
		internal readonly List<LayoutControlItem> m_items = new List<LayoutControlItem>();

		public LayoutControl()
		{
			AutoScroll = true;
		}

		public LayoutControlGroup Root { get; set; }

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			base.OnControlRemoved(e);
			m_items.RemoveAll(i => i.Control == e.Control);
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			int captionWidth = m_items.Select(i => i.Label.PreferredWidth).DefaultIfEmpty(0).Max();
			int y = 6 + AutoScrollPosition.Y;
			foreach (LayoutControlItem item in m_items)
			{
				item.Label.SetBounds(6, y + 3, captionWidth, item.Label.PreferredHeight);
				item.Control.SetBounds(12 + captionWidth, y, Math.Max(40, ClientSize.Width - captionWidth - 40), item.Control.Height);
				y += Math.Max(item.Control.Height, item.Label.PreferredHeight) + 6;
			}
			if (AutoScrollMinSize.Height != y - AutoScrollPosition.Y)
				AutoScrollMinSize = new System.Drawing.Size(0, y - AutoScrollPosition.Y);
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	/// <summary>A control of a <see cref="LayoutControl"/> with its caption (Text).</summary>
	public class LayoutControlItem
	{
		internal readonly Label Label = new Label { AutoSize = true };

		public LayoutControlItem(LayoutControl owner, Control control)
		{
			Control = control;
			owner.m_items.Add(this);
			owner.Controls.Add(Label);
			owner.Controls.Add(control);
		}

		public Control Control { get; }

		public string Text
		{
			get { return Label.Text; }
			set { Label.Text = value; Label.Parent?.PerformLayout(); }
		}
	}

	/// <summary>The root group's designer settings (kept; the stand-in draws no group).</summary>
	public class LayoutControlGroup : ISupportInitialize
	{
		public bool AllowCustomizeChildren { get; set; }

		public string CustomizationFormText { get; set; }

		public DevExpress.Utils.DefaultBoolean EnableIndentsWithoutBorders { get; set; }

		public bool GroupBordersVisible { get; set; }

		public string Name { get; set; }

		public LayoutCustomizationOptions OptionsCustomization { get; } = new LayoutCustomizationOptions();

		public System.Drawing.Size Size { get; set; }

		public bool TextVisible { get; set; }

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	public class LayoutCustomizationOptions
	{
		public ItemDragDropMode AllowDrag { get; set; }

		public ItemDragDropMode AllowDrop { get; set; }
	}
}

namespace DevExpress.XtraGrid.Views.Base
{
	public enum ShowFilterPanelMode
	{
		Default,
		ShowAlways,
		Never
	}
}

namespace DevExpress.XtraGrid.Views.Grid
{
	public partial class GridView
	{
		/// <summary>The filter rows must fit to be listed by a GridLookUpEdit, e.g. "Hide = false" (see CriteriaOperator.Parse).</summary>
		public string ActiveFilterString { get; set; }
	}

	public partial class GridOptionsView
	{
		public DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode ShowFilterPanelMode { get; set; }
	}

	public partial class GridColumnCollection
	{
		/// <summary>Adds a new column.</summary>
		public DevExpress.XtraGrid.Columns.GridColumn Add()
		{
			DevExpress.XtraGrid.Columns.GridColumn column = new DevExpress.XtraGrid.Columns.GridColumn();
			Add(column);
			return column;
		}
	}
}

namespace DevExpress.Data.Filtering
{
	/// <summary>A filter condition "Property = value" (value: 'text', a number, true or false; compared ignoring case).</summary>
	public class CriteriaOperator
	{
		static readonly Regex s_comparison = new Regex(@"^\s*\[?(\w+)\]?\s*=\s*(?:'([^']*)'|(\S+))\s*$");
		string m_property;
		string m_value;

		/// <summary>Null for an empty text.</summary>
		/// <exception cref="FormatException">Not a comparison of that form.</exception>
		public static CriteriaOperator Parse(string text)
		{
			if (String.IsNullOrWhiteSpace(text))
				return null;
			Match m = s_comparison.Match(text);
			if (!m.Success)
				throw new FormatException("Unsupported filter: " + text);
			return new CriteriaOperator { m_property = m.Groups[1].Value, m_value = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value };
		}

		internal bool Fit(object row)
		{
			object value = TypeDescriptor.GetProperties(row)[m_property]?.GetValue(row);
			return String.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), m_value, true) == 0;
		}
	}
}
