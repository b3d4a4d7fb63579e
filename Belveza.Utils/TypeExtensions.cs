/*
 * Reflection helpers for copying property values between objects and for classifying types.
 * CopyProperties matches public instance properties by name and collects missing names and
 * per-property exceptions in its result instead of stopping at the first failure. A static list of
 * open generic collection definitions, filled once by the static constructor, drives
 * GetGenericListType, which walks a type's base chain; GetGenericListItemType and IsGenericList
 * build on that result. The remaining helpers test for Nullable<T>, IList or IDictionary
 * interfaces, and single-argument generics over a primitive or string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Belveza.Utils
{
    
    public static class TypeExtensions
    {
        /// <summary>
        /// Open generic definitions compared with GetGenericTypeDefinition(), so a closed type such
        /// as BindingList&lt;string&gt; matches through its definition.
        /// </summary>
        static private List<Type> m_genericListTypes = null;

        /// <summary>
        /// Runs before any static member is used, so the list is filled before GetGenericListType
        /// reads it.
        /// </summary>
        static TypeExtensions()
        {
            m_genericListTypes = new List<Type>();
            m_genericListTypes.Add(typeof(List<>));
            m_genericListTypes.Add(typeof(BindingList<>));
            m_genericListTypes.Add(typeof(System.Collections.ObjectModel.ObservableCollection<>));
        }

        /// <summary>
        /// Copy properties to another object of same type
        /// </summary>
        public static CopyPropertiesResult CopyProperties(this object src, object dst)
        {
            CopyPropertiesResult copyResult = new CopyPropertiesResult();
            if(src != null && dst != null)
            {
                Type srcType = src.GetType();
                Type dstType = dst.GetType();

                // Uses the runtime type of src, so properties declared on a derived class are
                // copied even when the variable is typed as a base.
                foreach (var prop in srcType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (prop.CanRead)
                    {
                        // The match is by name only, on the runtime type of dst; a setter that
                        // cannot be written makes SetValue throw, which the catch below records.
                        var setter = dstType.GetProperty(prop.Name, BindingFlags.Public | BindingFlags.Instance);
                        if (setter != null)
                        {
                            bool isSrcNullableType = prop.PropertyType.IsNullableType();
                            bool isDstNullableType = setter.PropertyType.IsNullableType();
                            object oValue = null;
                            try
                            {
                                oValue = prop.GetValue(src);
                                // Nullable case: a Nullable destination takes the value as is,
                                // including null, while a non-nullable destination skips null and
                                // keeps its current value, e.g. int? null into int leaves the int
                                // unchanged.
                                if (isSrcNullableType || isDstNullableType)
                                {
                                    if (isDstNullableType)
                                        setter.SetValue(dst, oValue);
                                    else
                                    {
                                        if (oValue != null)
                                            setter.SetValue(dst, oValue);
                                    }
                                }
                                else
                                {
                                    // Neither side is Nullable: the value is converted to the
                                    // destination type, e.g. an int 5 becomes 5L for a long
                                    // property.
                                    if (oValue != null)
                                        setter.SetValue(dst, Convert.ChangeType(oValue, setter.PropertyType));
                                    else
                                        setter.SetValue(dst, null);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Keyed by destination property name, so the loop carries on with
                                // the next property after a failure.
                                copyResult.ErrorProperties[setter.Name] = ex;
                            }
                        }
                        else
                        {
                            copyResult.MissingProperties.Add(prop.Name);
                        }
                    }
                }
            }
            else
            {
                // Thrown when either src or dst is null.
                throw new ArgumentNullException("src/dst parameters is empty");
            }

            return copyResult;
        }

        /// <summary>
        /// if Type is a list retrieves the list object type:
        ///     List[int] -->> int
        ///     MVC.Controllers.Wildlife --> MVC.Controllers.WildlifeType
        /// </summary>
        public static Type GetGenericListItemType(this Type oType, bool includeBaseTypes = true)
        {
            Type genericListType = GetGenericListType(oType, includeBaseTypes);
            if (genericListType != null)
            {
                // The first type argument of the matched closed type, e.g. List<int> gives int.
                if (genericListType.GenericTypeArguments.Length > 0)
                    return genericListType.GenericTypeArguments[0];
            }
            return null;
        }
        /// <summary>
        /// returns all atributes declared. if there are more than one atribute declared, gets them list them all
        /// the typedefinition is saved as value of the Attribute as the key
        /// </summary>
        public static Dictionary<Attribute, Type> GetCustomAttributesWithTypes<T>(this Type t)
        {
            Dictionary < Attribute, Type> attr= new Dictionary<Attribute, Type>();
            // Walks t and then each base type; passing false keeps each lookup to attributes
            // declared on that exact type.
            for (; t != null; t = t.BaseType)
            {
                object [] objAttributeArray = t.GetCustomAttributes(typeof(T), false);
                foreach(Attribute oAttribute in objAttributeArray)
                {
                    // Attribute equality compares field values, so equal attributes declared on
                    // several types in the chain share one key, and the most-base type wins.
                    attr[oAttribute] = t;
                }
            }
            return attr;
        }
        /// <summary>
        /// if Type is a list based on List<.. or BindingList<..>,ObservableCollection<..>  
        /// retrieves the list object type:
        /// List[int] -->> List<int)
        /// MVC.Controllers.Wildlife --> List<MVC.Controllers.WildlifeType>
        /// </summary>
        static public Type GetGenericListType(this Type oType, bool includeBaseTypes= true)
        {
            Type oTempType = oType;
            Type oListType = null;
            // With includeBaseTypes true, a class deriving from List<int> is matched at its base
            // and List<int> is returned.
            for (; oTempType != null; oTempType = oTempType.BaseType)
            {
                if(oTempType.IsGenericType)
                {
                    if(m_genericListTypes.Contains(oTempType.GetGenericTypeDefinition()))
                    {
                        oListType = oTempType;
                        break;
                    }
                }
                // With includeBaseTypes false, only oType itself is checked and the loop stops
                // after one pass.
                if (!includeBaseTypes)
                {
                    break;
                }
            }
            return oListType;
        }
        /// <summary>
        /// check if the type implements IList or IDictionary
        /// </summary>
        static public bool IsListDictionaryOrArray(this Type oType )
        {
            bool bReturn = false;
            // Lookup is by interface name; arrays implement IList, so they also yield true.
            Type oListInterface = oType.GetInterface("IList");
            Type oDictionaryInterface = oType.GetInterface("IDictionary");
            
            if(oListInterface != null || oDictionaryInterface !=null )
            {
                bReturn = true;
            }
            return bReturn;
        }
        /// <summary>
        /// checks if the type is a generic list type
        /// </summary>
        static public bool IsGenericList(this Type oType, bool includeBaseTypes = true)
        {
            Type oListType = GetGenericListType(oType, includeBaseTypes);
            if (oListType != null)
                return true;
            else
                return false;
        }
        /// <summary>
        /// returns true/fals if the give type is a nullable type
        /// </summary>
        static public bool IsNullableType(this Type oType )
        {
            // Non-null only for closed Nullable<T>, e.g. int? gives int, while int and string give
            // null.
            return (Nullable.GetUnderlyingType(oType) != null);
        }
        /// <summary>
        /// Tests if the type is List<..> (primitive). for a list of complex objecs return false
        /// </summary>
        static public bool IsPrimitiveList(this Type oType)
        {
            // Only the type's own type arguments are read, so a class deriving from List<int> has
            // none and yields false, and any single-argument generic such as HashSet<int> yields
            // true.
            Type[] genericArguments = oType.GenericTypeArguments;
            if(genericArguments.Length == 1)
            {
                if (genericArguments[0].IsPrimitive)
                {
                    return true;
                }
                //support for string lists
                if (genericArguments[0].Equals(typeof(string)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
