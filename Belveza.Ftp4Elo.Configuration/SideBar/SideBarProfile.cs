using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Belveza.Ftp4Elo.Configuration.SideBar
{
    /// <summary>
    /// The settings of a side bar profile.
    /// </summary>
    public class SideBarProfile
    {
        public int MaxFileSize { get; set; }

        /// <summary>
        /// The names of the watchers the side bar runs.
        /// </summary>
        public string[] Watchers { get; set; } = new string[0];

        public bool UseESearch { get; set; }

        /// <summary>
        /// Sets each setting named (ignoring case) in settings to its value (lists as comma-separated text);
        /// returns the names of the settings set. Unknown names are skipped.
        /// </summary>
        /// <exception cref="FormatException">A value does not fit its setting.</exception>
        public List<string> Override(Dictionary<string, string> settings)
        {
            List<string> overridden = new List<string>();
            foreach (KeyValuePair<string, string> setting in settings)
            {
                PropertyInfo property = GetType().GetProperty(setting.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || !property.CanWrite)
                    continue;
                object value = property.PropertyType == typeof(string[])
                    ? setting.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    : Convert.ChangeType(setting.Value, property.PropertyType, CultureInfo.InvariantCulture);
                property.SetValue(this, value, null);
                overridden.Add(property.Name);
            }
            return overridden;
        }
    }
}
