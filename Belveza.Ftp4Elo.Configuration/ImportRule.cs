using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// What an import knows about its documents: the business objects whose properties are keyworded,
    /// the validity checks of their values and the data service that looks values up.
    /// </summary>
    public class ImportRule
    {
        public IdList<BusinessObject> BusinessObjects { get; } = new IdList<BusinessObject>();

        public IdList<ValidityCheck> ValidityChecks { get; } = new IdList<ValidityCheck>();

        public DataServiceSettings DataServiceSettings { get; set; } = new DataServiceSettings();
    }

    /// <summary>
    /// Something found by its Id; a new one gets a new Id.
    /// </summary>
    public abstract class IdObject
    {
        public Guid Id { get; set; } = Guid.NewGuid();
    }

    public class IdList<T> : List<T> where T : IdObject
    {
        /// <summary>
        /// The entry with that Id, or null.
        /// </summary>
        public T GetById(Guid id)
        {
            return Find(o => o.Id == id);
        }
    }

    /// <summary>
    /// A kind of document (e.g. Invoice) and its properties.
    /// </summary>
    public class BusinessObject : IdObject
    {
        public string Name { get; set; }

        public IdList<BusinessObjectProperty> Properties { get; } = new IdList<BusinessObjectProperty>();
    }

    public enum BusinessPropertyType
    {
        String,
        Number,
        Decimal,
        DateTime,
        /// <summary>
        /// A value from the field's keyword list.
        /// </summary>
        Enum,
        /// <summary>
        /// Free text, with the terms already indexed in the field as suggestions.
        /// </summary>
        DynamicEnum
    }

    public class BusinessObjectProperty : IdObject
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public BusinessPropertyType Type { get; set; }

        /// <summary>
        /// An expression giving the value a new document starts with.
        /// </summary>
        public string DefaultValue { get; set; }

        public Guid? ValidityCheckID { get; set; }

        /// <summary>
        /// Position among the object's fields (then ordered by Caption).
        /// </summary>
        public int SortOrder { get; set; }
    }

    /// <summary>
    /// Which properties of a business object go to which index fields of the archive.
    /// </summary>
    public class BusinessObjectMapping
    {
        public Guid? ObjectID { get; set; }

        public List<BusinessObjectPropertyMapping> PropertyMappings { get; } = new List<BusinessObjectPropertyMapping>();
    }

    public class BusinessObjectPropertyMapping
    {
        public Guid? PropertyID { get; set; }

        /// <summary>
        /// The archive's index field (and keyword list) the property is stored in.
        /// </summary>
        public string ExportMapping { get; set; }

        /// <summary>
        /// A check replacing the property's own.
        /// </summary>
        public Guid? ValidityCheckID { get; set; }
    }

    /// <summary>
    /// A rule a value must keep: present (Mandatory) and matching Pattern, a regular expression for the
    /// whole value (invariant text; dates as yyyyMMdd). With a Condition (an expression over the document's
    /// "{Object.Property}" values) it applies only where the condition is true.
    /// </summary>
    public class ValidityCheck : IdObject
    {
        public string Condition { get; set; }

        public bool HasCondtion => !String.IsNullOrEmpty(Condition);

        public bool Mandatory { get; set; }

        public string Pattern { get; set; }

        /// <summary>
        /// Shown instead of the result's errors when set.
        /// </summary>
        public string ErrorText { get; set; }

        /// <exception cref="FormatException">throwOnError and the value fails (the message lists the errors).</exception>
        public ValidityCheckResult PerformCheck(object value, bool throwOnError)
        {
            ValidityCheckResult result = new ValidityCheckResult();
            string text = value is DateTime ? ((DateTime)value).ToString("yyyyMMdd") : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (String.IsNullOrEmpty(text))
            {
                if (Mandatory)
                    result.ErrorList.Add("A value is required");
            }
            else if (!String.IsNullOrEmpty(Pattern) && !Regex.IsMatch(text, "^(?:" + Pattern + ")$"))
                result.ErrorList.Add("'" + text + "' does not match " + Pattern);
            if (throwOnError && !result.Success)
                throw new FormatException(String.Join(", ", result.ErrorList.ToArray()));
            return result;
        }
    }

    public class ValidityCheckResult
    {
        public bool Success => ErrorList.Count == 0;

        public List<string> ErrorList { get; } = new List<string>();
    }

    /// <summary>
    /// The data service: named parameter sets, each an SQL statement over a data source of the server
    /// configuration whose "{Object.Property}" placeholders are filled from the document; the view
    /// definitions say which result table the user picks a row from.
    /// </summary>
    public class DataServiceSettings
    {
        /// <summary>
        /// Look values up while the user keywords a document.
        /// </summary>
        public bool UseDataServiceKeywording { get; set; }

        /// <summary>
        /// The name of the data source in <see cref="ServerConfig.DataSources"/>.
        /// </summary>
        public string DataSourceName { get; set; }

        public List<DataServiceParameterSet> ParameterSets { get; } = new List<DataServiceParameterSet>();

        public List<ViewDefinition> ViewDefinitions { get; } = new List<ViewDefinition>();
    }

    public class DataServiceParameterSet
    {
        public string Name { get; set; }

        /// <summary>
        /// The name of the result table.
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// SQL with "{Object.Property}" placeholders, e.g. select * from customer where no = {Invoice.CustomerNo}.
        /// </summary>
        public string Statement { get; set; }
    }

    public class ViewDefinition
    {
        public string TableName { get; set; }

        public string Caption { get; set; }
    }
}
