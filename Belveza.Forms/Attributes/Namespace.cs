namespace Belveza.Forms.Attributes
{
	/// <summary>
	/// Gives the namespace Belveza.Forms.Attributes, which 009 imports, a type; nothing else uses it.
	/// </summary>
	internal static class NamespaceAnchor
	{
	}
}
