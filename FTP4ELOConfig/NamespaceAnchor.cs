namespace Belveza.IO.FileSystem
{
	/// <summary>
	/// Gives the namespace Belveza.IO.FileSystem, which Program imports, a type; nothing else uses it.
	/// </summary>
	internal static class NamespaceAnchor
	{
	}
}
