/*
 * Builds a keyword-entry form at run time from the property mappings of the context's business
 * object, with one editor per mapped property placed in the layout control. Each editor carries
 * its property-and-mapping holder in Tag, which the change handlers, GetMetaDocument and the
 * validation rule read back. When a lookup editor changes and the import rule enables data-service
 * keywording, the current valid values become query parameters. A returned row, chosen by the user
 * in a dialog, is copied into fields whose property names match its columns. Context must be
 * assigned first, since assigning it builds the fields that everything else reads.
 */
using System;
using System.Linq;
using Belveza.Forms.Attributes;
using Belveza.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Belveza.Ftp4Elo.Configuration;
using DevExpress.XtraLayout;
using System.Data;
using Belveza.Ftp4Elo.ClientAPI;
using DevExpress.XtraEditors.DXErrorProvider;
using log4net;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Data.Filtering;
using Belveza.ECM.Formats.Xml;
using Belveza.Parsers.Expressions;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using System.Globalization;
using System.Windows.Forms;
namespace Belveza.Ftp4Elo.ClientAPI.UI
{
    public class UniversalKeywordingControl: XtraUserControl, IModalDialogControl
    {
        /// <summary>
        /// One logger for the class, used for data-service tracing and for condition errors in the
        /// nested validation rule.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                

        /// <summary>
        /// Set through Context; every handler and GetMetaDocument dereference it, so none of them
        /// may run before a context is assigned.
        /// </summary>
        private BusinessObjectContext m_context = null;
        /// <summary>
        /// Editors in creation order, which follows the sorted holder list; each one has a
        /// BusinessPropertyAndMappingHolder in Tag.
        /// </summary>
        private List<System.Windows.Forms.Control> m_fields = new List<System.Windows.Forms.Control>();       
        /// <summary>
        /// Re-entrancy guard: be_EditValueChanged writes EditValue on other editors, which would
        /// raise the same handler again; while true, the handler returns at once.
        /// </summary>
        private bool m_freezeChangedEvent = false;

        /// <summary>
        /// Parameter set of the last completed query. A new query runs only when the previewed set
        /// compares unequal to this, so repeating the same inputs does not query again.
        /// </summary>
        private DataServiceClient.CompiledParameterSet m_lastParamSet = null;

        class BusinessPropertyAndMappingHolder2: BusinessPropertyAndMappingHolder
        {
            public AutoCompleteStringCollection AutoCompleteCollection;
        }

        /// <summary>
        /// Row type of every lookup list. Entries with Hide set stay in the data source, so they
        /// can still be the editor value, but the "Hide = false" filter keeps them out of Enum and
        /// DynamicEnum dropdowns.
        /// </summary>
        public class AutoCompleteListItem
        {
            public String Text { get; set; }
            public bool Hide { get; set; }
            public override string ToString()
            {                
                return Text;
            }
        }
        
        public UniversalKeywordingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigning a non-null context rebuilds all editors through FillControl; assigning null
        /// only clears the reference and leaves the existing editors in place.
        /// </summary>
        public BusinessObjectContext Context {
            get {
                return m_context;
            }
            set {
                m_context = value;
                if (value != null) {
                    FillControl();
                }
            }
        }

        /// <summary>
        /// Throws when the mapping's object id or any property id does not resolve. Reading
        /// ObjectID.Value or PropertyID.Value on an empty nullable also throws, before any editor
        /// is created.
        /// </summary>
        protected void FillControl()
        {                     
            // Both lists are cleared first so that assigning Context again does not add a second
            // set of editors.
            this.layoutControl1.Controls.Clear();
            this.m_fields.Clear();
            BusinessObject obj = m_context.ImportRule.BusinessObjects.GetById(m_context.Mapping.ObjectID.Value);
            if (obj == null)
                throw new Exception("Invalid business object mapping with id " + m_context.Mapping.ObjectID.ToString());
            List<BusinessPropertyAndMappingHolder> fields = new List<BusinessPropertyAndMappingHolder>();
            foreach (BusinessObjectPropertyMapping pm in m_context.Mapping.PropertyMappings) {
                BusinessObjectProperty bop = obj.Properties.GetById(pm.PropertyID.Value);
                if (bop == null)
                    throw new Exception("Invalid property mapping with id " + pm.PropertyID.Value.ToString());
                BusinessPropertyAndMappingHolder h = new BusinessPropertyAndMappingHolder();
                h.Property = bop;
                h.Mapping = pm;
                fields.Add(h);
            }
            // Orders the fields with the holder type's own comparison; this order decides both the
            // layout order and the order of m_fields.
            fields.Sort();
            // Every default expression is evaluated with this one parser against a freshly created
            // dictionary, not against other field values.
            ExpressionParser p = new ExpressionParser();
            ExpressionDictionary d = new ExpressionDictionary();
            foreach (BusinessPropertyAndMappingHolder h in fields) {
                BaseEdit be = null;
                string dvalue = h.Property.DefaultValue;
                object editval = null;
                // A default that fails to evaluate is swallowed, which leaves editval null so the
                // editor starts empty.
                if (!String.IsNullOrEmpty(dvalue)) {
                    try {
                        editval = p.Eval(dvalue, d);
                    }
                    catch (Exception) {
                    }
                }
                // DateTime properties get a DateEdit. Every other type gets a GridLookUpEdit
                // backed by its own item list.
                if (h.Property.Type == BusinessPropertyType.DateTime) {
                    DevExpress.XtraEditors.DateEdit date = new DevExpress.XtraEditors.DateEdit();
                    date.EditValue = editval;
                    be = date;
                }
                else {
                    DevExpress.XtraEditors.GridLookUpEdit ieb = new DevExpress.XtraEditors.GridLookUpEdit();
                    
                    // Each editor owns its own list. The handlers cast DataSource back to
                    // BindingList<AutoCompleteListItem>, so this type must not change.
                    BindingList<AutoCompleteListItem> bindingSource = new BindingList<AutoCompleteListItem>();
                 
                    ieb.Properties.DataSource = bindingSource;
                    ieb.Properties.TextEditStyle = TextEditStyles.Standard;
                    // Typed text that matches no list item is handed to be_ProcessNewValue, which
                    // appends it so the editor accepts it.
                    ieb.ProcessNewValue += be_ProcessNewValue;                    
                    ieb.Properties.NullText = "";
                    
                    DevExpress.XtraGrid.Columns.GridColumn col = ieb.Properties.View.Columns.Add();
                    col.Caption = "Text";
                    col.FieldName = "Text";
                    col.Visible = true;

                    // Display and value are both Text, so EditValue is the plain string that
                    // GetMetaDocument and the validation rule receive.
                    ieb.Properties.DisplayMember = "Text";
                    ieb.Properties.ValueMember = "Text";

                    ieb.Properties.AutoComplete = false;
                    ieb.Properties.ImmediatePopup = true;
                   
                    ieb.Properties.View.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;

                    if (h.Property.Type == BusinessPropertyType.Number) {
                        // Accepts any run of digits and minus signs only.
                        ieb.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
                        ieb.Properties.Mask.EditMask = "[0-9\\-]+";                            
                    }
                    else if (h.Property.Type == BusinessPropertyType.Decimal) {
                        // Numeric mask in the "n8" format, which allows up to eight decimal
                        // places.
                        ieb.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
                        ieb.Properties.Mask.EditMask = "n8";
                    }
                    else if (h.Property.Type == BusinessPropertyType.Enum || h.Property.Type == BusinessPropertyType.DynamicEnum) {
                        // Hides the items added by be_ProcessNewValue, so the dropdown shows only
                        // loaded keywords or search results.
                        ieb.Properties.View.ActiveFilterString = "Hide = false";
                    }

                    if (h.Property.Type == BusinessPropertyType.Enum) {
                        try {
                            // Enum lists are loaded once, when the form is built. On failure the
                            // editor gets a critical error mark, and only a string default is
                            // offered, so the default can still be selected.
                            ELOKeywordCollection keywords = m_context.IXWrapper.GetKeywords(h.Mapping.ExportMapping);
                            foreach (ELOKeyword kw in keywords) {
                                bindingSource.Add(new AutoCompleteListItem { Text = kw.Text });
                            }
                        }
                        catch (Exception) {
                            dxErrorProvider1.SetError(ieb, "Fehler beim Laden der Stichwortliste " + h.Mapping.ExportMapping, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);

                            if (editval is string)
                                bindingSource.Add(new AutoCompleteListItem { Text = (string)editval });
                        }

                        // Enum values can only be picked from the list, not typed.
                        ieb.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
                    }

                    // Change handlers and the validation rule are attached only to lookup editors.
                    // Date editors never start a data-service query and are not checked in
                    // OnDialogClose.
                    ieb.EditValueChanging += be_EditValueChanging;
                    ieb.EditValueChanged += be_EditValueChanged;
                    be = ieb;
                    this.dxValidationProvider1.SetValidationRule(be, new BusinessPropertyValidationRule(this));

                    // The default is assigned after the handlers are attached, so it passes
                    // through be_EditValueChanging and be_EditValueChanged as a user edit would.
                    ieb.EditValue = editval;                        
                    if (editval is string)
                        ieb.Text = (string)editval;                        
                }

                // Creating the item with the layout control as owner places the editor in the
                // layout under the property caption.
                LayoutControlItem item = new LayoutControlItem(this.layoutControl1, be);
                item.Text = h.Property.Caption;
                // Every handler, GetMetaDocument and the validation rule read this holder back;
                // they cast Tag without another check.
                be.Tag = h;
                m_fields.Add(be);
            }      
        }

        /// <summary>
        /// Runs after any lookup edit. It builds parameters only from the values that currently
        /// pass validation, previews the parameter set and queries the data service when the set is
        /// complete and new. It then copies one result row into the matching editors. All failures
        /// end in the catch, which marks the edited field.
        /// </summary>
        private void be_EditValueChanged(object sender, EventArgs e)
        {
            if (m_freezeChangedEvent)
                return;

            m_freezeChangedEvent = true;
            BaseEdit edit = (BaseEdit)sender;

            try {
                BusinessPropertyAndMappingHolder holder = edit.Tag as BusinessPropertyAndMappingHolder;
                if (holder != null) {
                    DataServiceSettings settings = m_context.ImportRule.DataServiceSettings;
                    if (settings.UseDataServiceKeywording) {
                        XMLMetaDocument doc = GetMetaDocument(true);

                        Dictionary<string, string> docParams = new Dictionary<string, string>();
                        foreach (XMLMetaKey k in doc.Metadata) {
                            // Keys have the form "{Object.Property}"; for example, object
                            // "Invoice" with property "Number" gives "{Invoice.Number}". A
                            // duplicate name makes Add throw, which ends in the catch below.
                            docParams.Add("{" + k.Name + "}", k.Value);
                        }

                        DataServiceClient client = new DataServiceClient(m_context.ImportRule, m_context.ImportAction, null);
                        DataServiceClient.CompiledParameterSet paramSet = client.PreviewParameterSet(docParams);
                        // Nothing is queried while any parameter is still missing, or when the set
                        // equals the last queried one.
                        if (paramSet.MissingParameters.Count == 0 && (m_lastParamSet == null || m_lastParamSet.CompareTo(paramSet) != 0)) {
                            if (log.IsInfoEnabled)
                                log.Info("Querying data service with parameter set " + paramSet.Name);
                            DataServiceResult result = client.QueryDataService(docParams, paramSet.Name);
                            ViewDefinition view = null;
                            // Only the first view definition is used. Without one, the query still
                            // runs but no field is changed.
                            if (settings.ViewDefinitions.Count > 0) {
                                view = settings.ViewDefinitions[0];
                            }
                            if (view != null) {
                                DataTable dt = result.DataSet.Tables[view.TableName];
                                // An empty or missing result table marks the edited field with an
                                // error and changes no values.
                                if (dt != null && dt.Rows.Count > 0) {
                                    DataRow currRow = dt.Rows[0];
                                    if (dt.Rows.Count > 0) {
                                        // Even a single row is shown in the picker dialog.
                                        // Cancelling resets the guard and returns before
                                        // m_lastParamSet is updated, so the same parameters query
                                        // again on the next change.
                                        using (ViewDefinitionControl vdc = new ViewDefinitionControl()) {
                                            vdc.ViewDefinition = view;
                                            vdc.DataSource = dt;
                                            using (ModalDialog dialog = new ModalDialog()) {
                                                dialog.Text = !String.IsNullOrEmpty(view.Caption) ? view.Caption : view.TableName;
                                                dialog.ShowIcon = true;
                                                dialog.TextGroupControl = dialog.Text;
                                                dialog.MainControl = vdc;
                                                dialog.Icon = base.ParentForm.Icon;
                                                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                                                    currRow = vdc.FocusedRow;
                                                }
                                                else {
                                                    m_freezeChangedEvent = false;
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                    // Each column is copied into the first editor whose property
                                    // name matches it, ignoring case. Columns with no matching
                                    // editor are ignored, and DBNull is turned into null, which
                                    // clears the field.
                                    foreach (DataColumn dc in dt.Columns) {
                                        string colName = dc.ColumnName;
                                        object val = currRow[colName];
                                        if (Convert.IsDBNull(val))
                                            val = null;
                                        foreach (System.Windows.Forms.Control field in m_fields) {
                                            BusinessPropertyAndMappingHolder fieldHolder = (BusinessPropertyAndMappingHolder)field.Tag;
                                            BaseEdit fieldEdit = (BaseEdit)field;
                                            if (String.Compare(fieldHolder.Property.Name, colName, true) == 0) {
                                                // Strings bound for a date editor are tried against
                                                // the three patterns in order. A string that fits
                                                // none of them becomes null, which clears the date.
                                                if (fieldEdit is DevExpress.XtraEditors.DateEdit) {
                                                    if (val is string) {
                                                        string[] patterns = new string[] { "yyyyMMdd", "yyyy-MM-dd", "dd.MM.yyyy" };
                                                        for (int i = 0; i < patterns.Length; i++) {
                                                            DateTime tmp;
                                                            if (DateTime.TryParseExact((string)val, patterns[i], null, DateTimeStyles.None, out tmp)) {
                                                                val = tmp;
                                                                break;
                                                            }
                                                        }
                                                        if (!(val is DateTime)) {
                                                            val = null;
                                                        }
                                                    }
                                                }

                                                // The guard is still set here, so this assignment
                                                // does not start another query.
                                                fieldEdit.EditValue = val;
                                                break;
                                            }

                                        }
                                    }
                                }
                                else {
                                    dxErrorProvider1.SetError(edit, "Leere Datentabelle: " + view.TableName);
                                }
                            }
                            // Recorded after every completed query, including one that returned an
                            // empty table.
                            m_lastParamSet = paramSet;
                        }
                        else {
                            if (log.IsInfoEnabled)
                                log.Info("Parameter set is not complete. Missing parameters: " + paramSet.MissingParameters.Count);
                        }

                    }
                    else {
                        if (log.IsDebugEnabled) log.Debug("Data service for keywording is disabled for import rule");
                    }
                }
            }
            catch (Exception ex) {
                // Errors are shown at information level on the edited field. The guard is reset
                // below in every case, so later edits can query again.
                dxErrorProvider1.SetError(edit, "Fehler beim DatenService: " + ex.Message, ErrorType.Information);
                if (log.IsErrorEnabled) log.Error("Error querying data service: ", ex);
            }
            m_freezeChangedEvent = false;
        }

        /// <summary>
        /// Appends the typed text as a hidden item and marks it handled, so the editor takes it as
        /// its value. Each new typed value adds another entry.
        /// </summary>
        private void be_ProcessNewValue(object sender, DevExpress.XtraEditors.Controls.ProcessNewValueEventArgs e)
        {
            GridLookUpEdit item = (GridLookUpEdit)sender;
            String value = Convert.ToString(e.DisplayValue);
            BindingList<AutoCompleteListItem> src = (BindingList<AutoCompleteListItem>)item.Properties.DataSource;

            src.Add(new AutoCompleteListItem { Text = value, Hide = true });
            e.Handled = true;
        }

        /// <summary>
        /// Only DynamicEnum editors with an export mapping react. On each change the list is
        /// refilled with up to 20 search terms matching the new text as a prefix; a failed lookup
        /// yields an empty list.
        /// </summary>
        private void be_EditValueChanging(object sender, ChangingEventArgs e)
        {
            BaseEdit edit = (BaseEdit)sender;
            BusinessPropertyAndMappingHolder holder = edit.Tag as BusinessPropertyAndMappingHolder;
            if (holder == null)
                return;

            if (holder.Property.Type == BusinessPropertyType.DynamicEnum) {
                GridLookUpEdit ed = (GridLookUpEdit)sender;
                if (String.IsNullOrEmpty(holder.Mapping.ExportMapping))
                    return;

                if (e.NewValue == null)
                    return;

                String newVal = Convert.ToString(e.NewValue);
                BindingList<AutoCompleteListItem> bindingSource = (BindingList<AutoCompleteListItem>)ed.Properties.DataSource;

                // Cleared first so the list reflects only the latest input.
                bindingSource.Clear();

                String[] arr = null;
                try {
                    if (holder.Property.Type == BusinessPropertyType.DynamicEnum) {
                        arr = m_context.IXWrapper.GetSearchTerms(newVal + "*", holder.Mapping.ExportMapping, 20);
                    }
                    else {
                        ELOKeywordCollection keywords = m_context.IXWrapper.GetKeywords(holder.Mapping.ExportMapping);
                        List<string> ls = new List<string>();
                        foreach (ELOKeyword key in keywords) {
                            if (!String.IsNullOrEmpty(key.Text) && key.Text.ToLower().Contains(newVal.ToLower())) {
                                ls.Add(key.Text);
                            }
                        }
                        arr = ls.ToArray();
                    }
                }
                catch (Exception) {
                    arr = new string[] { };
                }

                // The comparison is case-sensitive. If no result equals the typed value, it is
                // added as a visible item so it stays selectable.
                bool isExisting = false;
                foreach (string key in arr) {
                    bindingSource.Add(new AutoCompleteListItem { Text = key });
                    if (String.Compare((string)e.NewValue, key, false) == 0) {
                        isExisting = true;
                    }
                }

                if (!isExisting) {
                    bindingSource.Add(new AutoCompleteListItem { Text = (string)e.NewValue });
                }
            }
        }

        protected bool CheckForm()
        {
            bool retval = true;
            return retval;
        }

        /// <summary>
        /// Produces one metadata key per editor with a non-null value, named "Object.Property".
        /// With onlyValid set, editors that fail their validity check are skipped. Dates use the
        /// "Date" type in yyyyMMdd form, and integral values use "Integer". Floating and decimal
        /// values use "Decimal" with US formatting, so 1234.5 becomes "1234.5". Anything else,
        /// including lookup text, is stored as "String".
        /// </summary>
        public XMLMetaDocument GetMetaDocument(bool onlyValid = false)
        {
            // A fixed culture keeps the decimal separator a dot, whatever the user's culture.
            CultureInfo US = new CultureInfo("en-US");
            XMLMetaDocument doc = new XMLMetaDocument();
            BusinessPropertyValidationRule bpvr = null;
            if (onlyValid) {
                bpvr = new BusinessPropertyValidationRule(this);
            }
            foreach (System.Windows.Forms.Control field in m_fields) {
                BusinessPropertyAndMappingHolder holder = (BusinessPropertyAndMappingHolder)field.Tag;
                BaseEdit be = (BaseEdit)field;
                if (bpvr != null) {
                    if (!bpvr.Validate(be, be.EditValue)) {
                        continue;
                    }
                }
                object val = be.EditValue;
                if (val != null && !Convert.IsDBNull(val)) {
                    XMLMetaKey key = new XMLMetaKey();
                    string keyVal = null;
                    string keyType = "String";
                    if (val is DateTime) {
                        keyType = "Date";
                        keyVal = ((DateTime)val).ToString("yyyyMMdd");
                    }
                    else if (val is int || val is long || val is short) {
                        keyVal = Convert.ToInt64(val).ToString();
                        keyType = "Integer";
                    }
                    else if (val is double || val is decimal || val is float) {
                        keyVal = Convert.ToString(val, US);
                        keyType = "Decimal";
                    }
                    else {
                        keyVal = Convert.ToString(val);
                    }
                    key.Name = String.Format("{0}.{1}", m_context.Object.Name, holder.Property.Name);
                    key.Value = keyVal;
                    key.Type = keyType;
                    doc.Metadata.Add(key);
                }
            }
            return doc;
        }

        public bool OkEnabled => CheckForm();

        public event EventHandler OkEnabledChanged;

        /// <summary>
        /// Only closing with OK runs the registered validation rules; the dialog result is returned
        /// unchanged, and any other result returns true.
        /// </summary>
        public bool OnDialogClose(ref System.Windows.Forms.DialogResult result)
        {
            bool retval = true;
            if (result == System.Windows.Forms.DialogResult.OK) {
                retval = dxValidationProvider1.Validate();
            }
            return retval;
        }

        
        /// <summary>
        /// One instance is created per lookup editor, since ErrorType and ErrorText are set on the
        /// instance itself. A mapping's check id overrides the property's, and a field with no
        /// check id always passes.
        /// </summary>
        public class BusinessPropertyValidationRule: DevExpress.XtraEditors.DXErrorProvider.ValidationRule
        {
            private UniversalKeywordingControl m_keywordingControl = null;
            public BusinessPropertyValidationRule(UniversalKeywordingControl ukc)
            {
                m_keywordingControl = ukc;
            }
            public override bool CanValidate(System.Windows.Forms.Control control)
            {
                bool retval = base.CanValidate(control);
                return retval;
            }
            public override bool Validate(System.Windows.Forms.Control control, object value)
            {
                bool retval = true;
                // Controls that are not BaseEdit pass without a check.
                if (control is DevExpress.XtraEditors.BaseEdit) {
                    BaseEdit edit = (BaseEdit)control;
                    BusinessPropertyAndMappingHolder holder = (BusinessPropertyAndMappingHolder)control.Tag;
                    Guid? cid = holder.Property.ValidityCheckID;
                    if (holder.Mapping.ValidityCheckID.HasValue) {
                        cid = holder.Mapping.ValidityCheckID;
                    }
                    if (cid.HasValue) {
                        ImportRule rule = m_keywordingControl.Context.ImportRule;
                        ValidityCheck check = rule.ValidityChecks.GetById(cid.Value);
                        bool checkApplies = true;
                        if (check.HasCondtion) {
                            // Uses GetMetaDocument without onlyValid, because the valid-only
                            // variant runs this rule again and would recurse. A condition that
                            // fails to evaluate is logged, and the check still applies.
                            XMLMetaDocument doc =  m_keywordingControl.GetMetaDocument();
                            ExpressionDictionary dict = doc.GetExpressionDictionary(null);
                            ExpressionParser parser = new ExpressionParser();
                            try {
                                checkApplies = Convert.ToBoolean(parser.Eval(check.Condition, dict));
                            }
                            catch (Exception ex) {
                                if (log.IsErrorEnabled) log.Error("Error parsing validity check condition " + check.Condition + ": ", ex);
                            }
                        }
                        if (checkApplies) {
                            // Checks the editor's current EditValue rather than the value
                            // argument. The check's own ErrorText takes precedence over the joined
                            // error list.
                            ValidityCheckResult vcr = check.PerformCheck(edit.EditValue, false);
                            if (!vcr.Success) {
                                this.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Warning;
                                if (!String.IsNullOrEmpty(check.ErrorText)) {
                                    this.ErrorText = check.ErrorText;
                                }
                                else {
                                    this.ErrorText = String.Join(", ", vcr.ErrorList.ToArray());
                                }
                                retval = false;
                            }
                            else {
                                this.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.None;
                            }

                        }
                    }
                }
                return retval;
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container along with the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: the root layout group has borders and caption hidden and forbids
        /// customizing, dragging and dropping, so only FillControl adds items.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.Root = new DevExpress.XtraLayout.LayoutControlGroup();
            this.dxValidationProvider1 = new DevExpress.XtraEditors.DXErrorProvider.DXValidationProvider();
            this.dxErrorProvider1 = new DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxValidationProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxErrorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutControl1
            // 
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.Root;
            this.layoutControl1.Size = new System.Drawing.Size(618, 397);
            this.layoutControl1.TabIndex = 0;
            this.layoutControl1.Text = "layoutControl1";
            // 
            // Root
            // 
            this.Root.AllowCustomizeChildren = false;
            this.Root.CustomizationFormText = "Root";
            this.Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.Root.GroupBordersVisible = false;
            this.Root.Name = "Root";
            this.Root.OptionsCustomization.AllowDrag = DevExpress.XtraLayout.ItemDragDropMode.Disable;
            this.Root.OptionsCustomization.AllowDrop = DevExpress.XtraLayout.ItemDragDropMode.Disable;
            this.Root.Size = new System.Drawing.Size(618, 397);
            this.Root.TextVisible = false;
            // 
            // dxErrorProvider1
            // 
            this.dxErrorProvider1.ContainerControl = this;
            // 
            // UniversalKeywordingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutControl1);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "UniversalKeywordingControl";
            this.Size = new System.Drawing.Size(618, 397);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxValidationProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxErrorProvider1)).EndInit();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup Root;
        /// <summary>
        /// Holds the rule attached to each lookup editor; OnDialogClose validates through it.
        /// </summary>
        private DevExpress.XtraEditors.DXErrorProvider.DXValidationProvider dxValidationProvider1;
        /// <summary>
        /// Shows load and data-service errors on individual editors.
        /// </summary>
        private DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider dxErrorProvider1;
    }
}
