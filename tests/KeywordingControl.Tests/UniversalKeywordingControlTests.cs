/*
 * Tests of the keywording form, which builds one editor per mapped business object property and
 * fills lists from an in-memory index server. It also evaluates default value expressions, runs
 * validity checks when the dialog closes and writes typed metadata keys. A shared base class sets
 * up the rule, a business object with six properties, its mapping and the index server data, and
 * the data service tests build on it too. Helpers find editors through the holder in each editor's
 * Tag and read private fields by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Belveza.ECM.Formats.Xml;
using Belveza.Ftp4Elo.ClientAPI;
using Belveza.Ftp4Elo.ClientAPI.UI;
using Belveza.Ftp4Elo.Configuration;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using EloixClient.IndexServer;
using Xunit;

namespace KeywordingControl.Tests
{
    /// <summary>
    /// An import rule with a business object "Invoice" whose properties are mapped to index fields, and an index server
    /// with the keyword list DOCTYPE and the terms of the field CITY.
    /// </summary>
    public abstract class KeywordingTestBase
    {
        /// <summary>
        /// Shared with derived tests, which add data service settings to the same rule before
        /// creating a control.
        /// </summary>
        protected readonly ImportRule m_rule = new ImportRule();
        readonly BusinessObject m_invoice = new BusinessObject { Name = "Invoice" };
        protected readonly BusinessObjectMapping m_mapping = new BusinessObjectMapping();
        readonly IXConnection m_ix = new IXConnection();

        /// <summary>
        /// The order of creation becomes SortOrder, so fields appear in this order unless a test
        /// changes it. Only DocType and City map to a keyword list or index field name; the others
        /// have no export mapping.
        /// </summary>
        protected KeywordingTestBase()
        {
            Add("Date", "Invoice date", BusinessPropertyType.DateTime, null);
            Add("Number", "Customer no", BusinessPropertyType.Number, null);
            Add("Amount", "Amount", BusinessPropertyType.Decimal, null);
            Add("DocType", "Document type", BusinessPropertyType.Enum, "DOCTYPE");
            Add("City", "City", BusinessPropertyType.DynamicEnum, "CITY");
            Add("Name", "Customer", BusinessPropertyType.String, null);
            m_rule.BusinessObjects.Add(m_invoice);
            m_mapping.ObjectID = m_invoice.Id;

            // DOCTYPE offers two entries. The four CITY terms include two spellings that differ
            // only in case, which the autocomplete test relies on.
            m_ix.CheckinKeywordList(new Keyword { id = "DOCTYPE", children = new[] { new Keyword { text = "Invoice" }, new Keyword { text = "Credit note" } } });
            foreach (string city in new[] { "München", "Münster", "Berlin", "münchen" })
                m_ix.CheckinSord(new Sord { objKeys = new[] { new ObjKey { name = "CITY", data = new[] { city } } } });
        }

        void Add(string name, string caption, BusinessPropertyType type, string exportMapping)
        {
            BusinessObjectProperty p = new BusinessObjectProperty { Name = name, Caption = caption, Type = type, SortOrder = m_invoice.Properties.Count };
            m_invoice.Properties.Add(p);
            m_mapping.PropertyMappings.Add(new BusinessObjectPropertyMapping { PropertyID = p.Id, ExportMapping = exportMapping });
        }

        protected BusinessObjectProperty Property(string name) => m_invoice.Properties.First(p => p.Name == name);

        protected UniversalKeywordingControl NewControl()
        {
            // Each call builds a new control from the current rule and mapping, so tests change
            // properties, mappings or checks before calling it.
            return new UniversalKeywordingControl { Context = new BusinessObjectContext { ImportRule = m_rule, Mapping = m_mapping, IXWrapper = new IXWrapper(m_ix) } };
        }

        /// <summary>
        /// Editors are looked up among the children of the control's first child, where the labels
        /// also sit.
        /// </summary>
        protected static List<BaseEdit> Fields(UniversalKeywordingControl c) => c.Controls[0].Controls.OfType<BaseEdit>().ToList();

        protected static BaseEdit Field(UniversalKeywordingControl c, string name) => Fields(c).First(f => ((BusinessPropertyAndMappingHolder)f.Tag).Property.Name == name);

        protected static List<string> Items(BaseEdit f) => ((BindingList<UniversalKeywordingControl.AutoCompleteListItem>)((GridLookUpEdit)f).Properties.DataSource).Select(i => i.Text).ToList();

        /// <summary>
        /// Reads a non-public instance field by name; a wrong name makes GetField return null, and
        /// the call then throws.
        /// </summary>
        protected static T Private<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    }

    public class UniversalKeywordingControlTests : KeywordingTestBase
    {
        [Fact]
        public void FormHasOneFieldPerMappedPropertyByType()
        {
            // A sort order below all others moves Name to the front, showing that fields are
            // ordered by SortOrder and not by creation.
            Property("Name").SortOrder = -1;
            UniversalKeywordingControl c = NewControl();

            List<BaseEdit> fields = Fields(c);
            Assert.Equal(new[] { "Name", "Date", "Number", "Amount", "DocType", "City" }, fields.Select(f => ((BusinessPropertyAndMappingHolder)f.Tag).Property.Name));
            Assert.Equal(new[] { "Customer", "Invoice date", "Customer no", "Amount", "Document type", "City" }, c.Controls[0].Controls.OfType<Label>().Select(l => l.Text));
            // The editor type and mask follow the property type: a date editor for DateTime, a
            // regex mask for Number and a numeric mask for Decimal.
            Assert.IsType<DateEdit>(Field(c, "Date"));
            Assert.Equal(MaskType.RegEx, ((GridLookUpEdit)Field(c, "Number")).Properties.Mask.MaskType);
            Assert.Equal(MaskType.Numeric, ((GridLookUpEdit)Field(c, "Amount")).Properties.Mask.MaskType);

            GridLookUpEdit docType = (GridLookUpEdit)Field(c, "DocType");
            Assert.Equal(new[] { "Invoice", "Credit note" }, Items(docType));
            // A static enum shows only its list, with the text editor hidden so that no free text
            // can be typed.
            Assert.Equal(TextEditStyles.HideTextEditor, docType.Properties.TextEditStyle);

            // Typing in a dynamic enum field offers the indexed terms starting with the text.
            BaseEdit city = Field(c, "City");
            // Setting "Mün" lists the indexed terms that start with it, followed by the typed text
            // itself, and keeps the text as the value. Berlin and the lower-case spelling are not
            // offered.
            city.EditValue = "Mün";
            Assert.Equal(new[] { "München", "Münster", "Mün" }, Items(city));
            Assert.Equal("Mün", city.EditValue);
        }

        [Fact]
        public void KeywordListThatFailsToLoadShowsAnErrorAndKeepsTheDefault()
        {
            // NOLIST is not a keyword list on the index server, so loading it fails. The default
            // expression still yields Invoice, which becomes the only item and the value, and the
            // error text names the list.
            m_mapping.PropertyMappings.First(m => m.ExportMapping == "DOCTYPE").ExportMapping = "NOLIST";
            Property("DocType").DefaultValue = "'Invoice'";
            UniversalKeywordingControl c = NewControl();

            BaseEdit docType = Field(c, "DocType");
            Assert.Equal(new[] { "Invoice" }, Items(docType));
            Assert.Equal("Invoice", docType.EditValue);
            Assert.Contains("NOLIST", Private<ErrorProvider>(c, "dxErrorProvider1").GetError(docType));
        }

        [Fact]
        public void DefaultValuesComeFromExpressions()
        {
            // Default values are expressions: a string plus a number joins to text. A placeholder
            // without a value leaves the field empty instead of failing the control.
            Property("Name").DefaultValue = "'Customer ' + 4711";
            Property("Amount").DefaultValue = "{Unknown.Value}";
            UniversalKeywordingControl c = NewControl();

            Assert.Equal("Customer 4711", Field(c, "Name").EditValue);
            Assert.Equal("Customer 4711", Field(c, "Name").Text);
            Assert.Null(Field(c, "Amount").EditValue);
        }

        [Fact]
        public void FailingValidityCheckShowsAndKeepsTheDialogOpen()
        {
            ValidityCheck fiveDigits = new ValidityCheck { Pattern = "[0-9]{5}", ErrorText = "Five digits" };
            ValidityCheck mandatory = new ValidityCheck { Mandatory = true, Condition = "{Invoice.DocType} = 'Invoice'" };
            m_rule.ValidityChecks.Add(fiveDigits);
            m_rule.ValidityChecks.Add(mandatory);
            // Number gets the mandatory check through its property and the five-digit pattern
            // through its mapping; the asserts below show the mapping's check wins.
            Property("Number").ValidityCheckID = mandatory.Id;
            m_mapping.PropertyMappings.First(m => m.PropertyID == Property("Number").Id).ValidityCheckID = fiveDigits.Id;
            Property("Name").ValidityCheckID = mandatory.Id;
            UniversalKeywordingControl c = NewControl();
            ErrorProvider shown = Private<ErrorProvider>(c, "dxValidationProvider1");
            DialogResult ok = DialogResult.OK;

            // The mapping's check replaces the property's.
            Field(c, "Number").EditValue = "123";
            Field(c, "DocType").EditValue = "Credit note";
            // With DocType not Invoice the condition is false, so Name is not required. Only the
            // pattern fails and shows its ErrorText, and the false result keeps the dialog open.
            Assert.False(c.OnDialogClose(ref ok));
            Assert.Equal("Five digits", shown.GetError(Field(c, "Number")));
            Assert.Equal("", shown.GetError(Field(c, "Name")));

            // A check with a condition applies only where it holds; without ErrorText the result's errors show.
            Field(c, "Number").EditValue = "12345";
            Field(c, "DocType").EditValue = "Invoice";
            Assert.False(c.OnDialogClose(ref ok));
            Assert.Equal("", shown.GetError(Field(c, "Number")));
            Assert.Equal("A value is required", shown.GetError(Field(c, "Name")));
            // The empty Name is left out of the metadata instead of being written as an empty key.
            Assert.DoesNotContain(c.GetMetaDocument(true).Metadata, k => k.Name == "Invoice.Name");

            Field(c, "Name").EditValue = "Alpha";
            Assert.True(c.OnDialogClose(ref ok));
            DialogResult cancel = DialogResult.Cancel;
            Field(c, "Name").EditValue = null;
            // Cancel closes the dialog without validating, even with the mandatory Name emptied
            // again.
            Assert.True(c.OnDialogClose(ref cancel));
        }

        [Fact]
        public void MetaDocumentHasTypedKeys()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as the decimal separator. The keys below still carry a
            // point and the date as year, month and day digits, so values are written
            // independently of culture. The culture is restored in finally so later tests on this
            // thread are not affected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                UniversalKeywordingControl c = NewControl();
                Field(c, "Date").EditValue = new DateTime(2024, 3, 5);
                Field(c, "Number").EditValue = 42;
                Field(c, "Amount").EditValue = 1234.5m;
                Field(c, "Name").EditValue = "Alpha";

                XMLMetaDocument doc = c.GetMetaDocument();
                // The unset DocType and City fields produce no key. The other keys follow field
                // order and carry their type names, and NativeValue keeps the decimal itself.
                Assert.Equal(new[] { "Invoice.Date|20240305|Date", "Invoice.Number|42|Integer", "Invoice.Amount|1234.5|Decimal", "Invoice.Name|Alpha|String" },
                    doc.Metadata.Select(k => k.Name + "|" + k.Value + "|" + k.Type));
                Assert.Equal(1234.5m, doc.Metadata[2].NativeValue);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
