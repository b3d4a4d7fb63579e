/*
 * Describes one container-managed data source resource, with each property written by
 * XmlSerializer as an XML attribute. Type defaults to the javax.sql.DataSource class name and Auth
 * defaults to "Container". The two factory methods return presets that set only the pool limits,
 * so the caller still has to fill in Name, Url, DriverClassName and the credentials.
 */
using System;
using System.Xml.Serialization;

namespace Belveza.Management.Tomcat
{
    public class TomcatDataSource : TomcatXmlElement<TomcatDataSource>
    {
        public const string CONST_DATA_SOURCE_SQL = "javax.sql.DataSource";
        /// <summary>
        /// Class name that callers can assign to DriverClassName for a SQL Server JDBC driver;
        /// nothing in this type sets it by default.
        /// </summary>
        public const string CONST_DRIVER_SQLSERVER = "com.microsoft.sqlserver.jdbc.SQLServerDriver";
        #region public properties
        [XmlAttribute("maxActive")]
        public int? MaxActive { get; set; }

        [XmlAttribute("maxIdle")]
        public int? MaxIdle { get; set; }

        [XmlAttribute("maxWait")]
        public int? MaxWait { get; set; }

        [XmlAttribute("driverClassName")]
        public string DriverClassName { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("username")]
        public string UserName { get; set; }

        [XmlAttribute("password")]
        public string Password { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; } = CONST_DATA_SOURCE_SQL;

        [XmlAttribute("url")]
        public string Url { get; set; }

        [XmlAttribute("auth")]
        public string Auth { get; set; } = "Container";

        #endregion
        #region public static methods
        /// <summary>
        /// Larger pool: at most 1000 active connections, 10 idle, and a maxWait of 200.
        /// </summary>
        public static TomcatDataSource CreateProdDataSource()
        {
            return new TomcatDataSource() { MaxActive = 1000, MaxIdle = 10, MaxWait = 200 };
        }

        /// <summary>
        /// Smaller pool: the same 10 idle, but at most 100 active connections and a maxWait of 10.
        /// </summary>
        public static TomcatDataSource CreateTestDataSource()
        {
            return new TomcatDataSource() { MaxActive = 100, MaxIdle = 10, MaxWait = 10 };

        }
        #endregion
    }
}
