/*
 * Holds two public static GUIDs, a COM class identifier and an interface identifier, for the
 * converter session.
 */
using System;
using System.Runtime.InteropServices;

namespace Belveza.Runtime.InteropServices.MAPI
{
	public static class NativeMethods
	{
		#region COM interfaces
		public static Guid CLSID_IConverterSession = new Guid("{4e3a7680-b77a-11d0-9da5-00c04fd65685}");
		public static Guid IID_IConverterSession = new Guid("{4b401570-b77b-11d0-9da5-00c04fd65685}");
		#endregion
	}
}
