using System.Windows.Forms;
using iwantedue.Windows.Forms;
using System;

namespace Belveza.Runtime.InteropServices.MAPI
{
	/// <summary>
	/// GetDataPresent() returns false from within a DragOver() or DragEnter(). The reason is that the Outlook object
	/// is a COM object and its contents can't be located until after a Drop() event.
	/// This class uses the source IDataObject to determine if the Outlook native object is supported and populates
	/// the OutlookDataObject.
	/// </summary>
	public class DataObjectEx : OutlookDataObject
	{
		#region Construction

		public DataObjectEx(IDataObject dataObj)
			: base(dataObj)
		{
		}

		#endregion
	}

	/// <summary>
	/// GetDataPresent() returns false from within a DragOver() or DragEnter(). The reason is that the Outlook object
	/// is a COM object and its contents can't be located until after a Drop() event.
	/// This class uses the source IDataObject to determine if the Outlook native object is supported and populates
	/// the OutlookDataObject.
	/// </summary>
	public class DataObjectExWPF : OutlookDataObjectWPF
	{
		#region Construction

		public DataObjectExWPF(System.Windows.IDataObject dataObj)
			: base(dataObj)
		{
		}

		#endregion
	}

	/// <summary>
	/// Uses the DataObjectEx class because GetDataPresent() fails in drag-enter and drag-over
	/// because the data has not been dropped yet and is not in the IDataABject.
	/// </summary>
	public class DataObjectSpy
	{
		#region Public methods
		/// <summary>
		/// Indicates whether the data object's format type.
		/// </summary>
		/// <param name="dataObj"></param>
		/// <returns></returns>
		public ObjectTypes GetObjectType(System.Windows.IDataObject dataObj)
		{
			// Any failure while reading the dropped names yields Unknown, so a drag handler never
			// sees an exception.
			try
			{
				DataObjectExWPF dataObjEx = new DataObjectExWPF(dataObj);

				// Identify dropped object type by file extension.
				string[] fileNames = GetDataObjectFileNames(dataObj);
				return GetObjectType(fileNames);
			}
			catch (Exception)
			{
				return ObjectTypes.Unknown;
			}

		}
		/// <summary>
		/// Indicates whether the data object's format type.
		/// </summary>
		/// <param name="dataObj"></param>
		/// <returns></returns>
		public ObjectTypes GetObjectType( IDataObject dataObj)
		{
			// Any failure while reading the dropped names yields Unknown, so a drag handler never
			// sees an exception.
			try
			{
				// Identify dropped object type by file extension.
				string[] fileNames = GetDataObjectFileNames( dataObj );
				return GetObjectType( fileNames );
			}
			catch( Exception )
			{
				return ObjectTypes.Unknown;
			}
		}

		/// <summary>
		/// Determines the object type by file extension.
		/// </summary>
		/// <param name="fileNames"></param>
		/// <returns></returns>
		protected ObjectTypes GetObjectType(string[] fileNames)
		{
			// Stays Unknown for a null or empty array, or when no name ends in .msg or .gwi.
			ObjectTypes tRet = ObjectTypes.Unknown;
			if( fileNames != null )
			{
				// Every name is checked and the last matching one decides the result, so a .gwi
				// listed after a .msg gives GroupWiseLink.
				for( int i = 0; i < fileNames.Length; i++ )
				{
					// The match ignores case, so "Mail.MSG" counts as an Outlook message.
					if( fileNames[ i ].EndsWith( ".msg", true, null ) )
						tRet = ObjectTypes.OutlookEmail;
					else if( fileNames[ i ].EndsWith( ".gwi", true, null ) )
						tRet = ObjectTypes.GroupWiseLink;
				}
			}
			return tRet;
		}

		/// <summary>
		/// Gets de table of options with the File names
		/// </summary>
		/// <param name="dataObj"></param>
		/// <returns></returns>
		public string[] GetDataObjectFileNames( IDataObject dataObj )
		{
			DataObjectEx dataObjEx = new DataObjectEx( dataObj );
			string[] fileNames = null;
			try
			{
				// The Unicode descriptor is tried first; if it is absent or not a string array,
				// the error is swallowed and the ANSI descriptor below is used.
				fileNames = (string[])dataObjEx.GetData("FileGroupDescriptorW" );
			}
			catch( Exception )
			{
			}
			// This fallback is outside the try, so its errors reach the caller; the result is null
			// when neither format is present.
			if( fileNames == null )
				fileNames = ( string[] )dataObjEx.GetData( "FileGroupDescriptor" );
			return fileNames;
		}

		/// <summary>
		/// Gets de table of options with the File names
		/// </summary>
		/// <param name="dataObj"></param>
		/// <returns></returns>
		public string[] GetDataObjectFileNames(System.Windows.IDataObject dataObj)
		{
			DataObjectExWPF dataObjEx = new DataObjectExWPF(dataObj);
			string[] fileNames = null;
			try
			{
				// The Unicode descriptor is tried first; if it is absent or not a string array,
				// the error is swallowed and the ANSI descriptor below is used.
				fileNames = (string[])dataObjEx.GetData("FileGroupDescriptorW");
			}
			catch (Exception)
			{
			}
			// This fallback is outside the try, so its errors reach the caller; the result is null
			// when neither format is present.
			if (fileNames == null) 
				fileNames = (string[])dataObjEx.GetData("FileGroupDescriptor");
			return fileNames;
		}

		#endregion
	}
}
