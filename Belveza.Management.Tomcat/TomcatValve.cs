using System.Xml.Serialization;

namespace Belveza.Management.Tomcat
{
	/// <summary>
	/// A Valve element of server.xml; attributes beyond className and asyncSupported go into
	/// OtherAttributes.
	/// </summary>
	public class TomcatValve : TomcatXmlElement<TomcatValve>
	{
		[XmlAttribute("className")]
		public string ClassName { get; set; }

		[XmlAttribute("asyncSupported")]
		public bool AsyncSupported { get; set; }
	}
}
