/*
 * Maps XML element attributes to and from public properties marked with XmlAttribute, matched by
 * that attribute's AttributeName. FromXmlElement builds a new T, converts each recognised
 * attribute value to its property type, and keeps every other attribute as a string in
 * OtherAttributes. ToXmlElement writes the marked properties back onto an existing element. It
 * does not write OtherAttributes, so attributes that were not recognised survive only when the
 * same element is reused. Properties whose attribute name is NewPort are skipped in both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Belveza.Management.Tomcat
{
    /// <summary>
    /// T is expected to derive from TomcatXmlElement&lt;T&gt;. FromXmlElement casts the new T to
    /// this type to fill OtherAttributes.
    /// </summary>
    public abstract class TomcatXmlElement<T> where T : new()
    {
        public Dictionary<string, object> OtherAttributes { get; set; } = new Dictionary<string, object>();

        protected TomcatXmlElement()
        {

        }

        public static T FromXmlElement(XmlElement ele)
        {
            T ret = new T();

            Type tt = typeof(T);

            // Attributes with no matching property go into OtherAttributes.
            foreach (XmlAttribute xa in ele.Attributes)
            {
                string attrName = xa.Name;
                bool found = false;


                // Every property is checked against each attribute. If two properties carry the
                // same attribute name, both are set, and found stays true.
                foreach (PropertyInfo pi in tt.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (pi.Name == "OtherAttributes")
                        continue;

                    object[] ca = pi.GetCustomAttributes(typeof(XmlAttributeAttribute), false);
                    string propText = pi.Name;
                    if (null != ca && ca.Length > 0)
                        propText = ((XmlAttributeAttribute)ca[0]).AttributeName;
                    else
                        propText = "";
                    if (propText == "NewPort")
                        continue;

                    if (propText.Equals(attrName))
                    {
                        // found property for element attribute
                        found = true;
                        string valueObj = xa.Value;
                        if (!ReferenceEquals(valueObj, null))
                        {
                            // Nullable types are unwrapped first. For example, an int? property
                            // with port="8080" becomes 8080. Convert.ChangeType throws
                            // FormatException for text such as "abc", which aborts the whole read.
                            Type t2 = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                            object val = valueObj == null ? null : Convert.ChangeType(valueObj, t2);
                            pi.SetValue(ret, val, null);
                        }
                    }

                }
                if (!found)
                    ((TomcatXmlElement<T>)(object)ret).OtherAttributes[attrName] = xa.Value;
            }

            return ret;
        }

        public void ToXmlElement(XmlElement ele, bool removeAttr)
        {
            // Uses the runtime type, so properties declared on derived classes are written too.
            Type tt = GetType();

            foreach (PropertyInfo pi in tt.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (pi.Name == "OtherAttributes")
                    continue;

                object[] ca = pi.GetCustomAttributes(typeof(XmlAttributeAttribute), false);
                object val = pi.GetValue(this, null);
                string propText = pi.Name;
                if (null != ca && ca.Length > 0)
                    propText = ((XmlAttributeAttribute)ca[0]).AttributeName;
                else
                    propText = "";

                if (propText == "NewPort")
                    continue;

                if (propText == "")
                    continue;

                if (val != null)
                {
                    // Lowercases the value so that true is written as "true" rather than "True".
                    if (val is bool)
                        val = ((bool)val).ToString().ToLower();
                    if (!(val is string))
                        val = val.ToString();

                    ele.SetAttribute(propText, (string)val);
                }
                else
                {
                    // When removeAttr is false, a null property leaves any existing attribute on
                    // the element unchanged.
                    if (removeAttr)
                    {
                        try
                        {
                            ele.RemoveAttribute(propText);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
    }
}
