using System;
using System.Text;

namespace Belveza.Runtime.InteropServices.MAPI
{
	/// <summary>
	/// Represents E-Mail address
	/// </summary>
	public class MAILAddress
	{
		#region Data members
		private string m_displayName = null;
		private string m_emailAddress = null;
		#endregion
		#region data management
		/// <summary>
		///  The type of mail address
		/// </summary>
		public MailAddressType AddressType{ get; set; }

		/// <summary>
		/// The display name of the address
		/// </summary>
		public string DisplayName
		{
			get{ return m_displayName; }
			set
			{
				// Null and empty values are stored unchanged. Otherwise the value is trimmed and
				// every quote is removed, so " 'Ann Lee' " becomes "Ann Lee".
				if( !string.IsNullOrEmpty( value ) )
					m_displayName = value.Trim().Replace( "'", "" ).Replace( "\"", "" );
				else
					m_displayName = value;
			}
		}

		/// <summary>
		/// The email address
		/// </summary>
		public string EmailAddress
		{
			get { return m_emailAddress; }
			set
			{
				if( !string.IsNullOrEmpty(value))
				{
					m_emailAddress = value.Replace( "<", "" ).Replace( ">", "" ).Replace( "(", "" ).Replace( ")", "" );
				}
				else
				{
					m_emailAddress = value;
				}
			}
		}

		/// <summary>
		/// Convert the MailAddress to the string
		/// </summary>
		/// <param name="includeAddressType"></param>
		/// <returns></returns>
		public string ToString( bool includeAddressType )
		{
			StringBuilder sbEmailAddress = new StringBuilder();
			bool bDontShowEmailAddress = false;
			if( !string.IsNullOrEmpty( EmailAddress ) )
			{
				if( string.Compare( EmailAddress, DisplayName, true ) == 0 )
				{
					sbEmailAddress.Append( EmailAddress );
					bDontShowEmailAddress = true;
				}
				else
					sbEmailAddress.Append( DisplayName );
			}
			else
			{
				sbEmailAddress.Append( DisplayName );
			}

			if( !string.IsNullOrEmpty( EmailAddress ) && !bDontShowEmailAddress)
				sbEmailAddress.Append( " <" + EmailAddress + ">" );

			if (includeAddressType)
				sbEmailAddress.Append("[" + AddressType.ToString() + "]");

			return sbEmailAddress.ToString().Trim();
			
		}
		/// <summary>
		/// Convert the MailAddress to the string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return ToString( true );
		}
		#endregion
		
		#region Enumerators
		/// <summary>
		/// Possible values for mail adress type, the order on this enum is important for proper
		/// alphabetical ordering
		/// </summary>
		public enum MailAddressType
		{
			/// <summary>
			/// Mail adress type is "To"
			/// </summary>
			To,

			/// <summary>
			/// Mail adress type is "From"
			/// </summary>
			From,

			/// <summary>
			/// Mail adress type is "CC"
			/// </summary>
			CC
		}
		#endregion
	}
}
