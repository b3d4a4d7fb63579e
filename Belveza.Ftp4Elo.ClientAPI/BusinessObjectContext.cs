using System;
using Belveza.Ftp4Elo.Configuration;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;

namespace Belveza.Ftp4Elo.ClientAPI
{
    /// <summary>
    /// What a keywording form works on: the import rule, the mapping of one of its business objects to the
    /// archive's index fields and the index server giving keyword lists and search terms.
    /// </summary>
    public class BusinessObjectContext
    {
        public ImportRule ImportRule { get; set; }

        public BusinessObjectMapping Mapping { get; set; }

        public IXWrapper IXWrapper { get; set; }

        public Configuration.Action ImportAction { get; set; }

        /// <summary>
        /// The mapped business object.
        /// </summary>
        public BusinessObject Object => ImportRule.BusinessObjects.GetById(Mapping.ObjectID.Value);
    }

    /// <summary>
    /// A property with its mapping, ordered by the property's SortOrder, then Caption.
    /// </summary>
    public class BusinessPropertyAndMappingHolder : IComparable
    {
        public BusinessObjectProperty Property { get; set; }

        public BusinessObjectPropertyMapping Mapping { get; set; }

        public int CompareTo(object obj)
        {
            BusinessObjectProperty other = ((BusinessPropertyAndMappingHolder)obj).Property;
            int result = Property.SortOrder.CompareTo(other.SortOrder);
            return result != 0 ? result : String.Compare(Property.Caption, other.Caption, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
