// Stand-in for the EWS Managed API's small types (versions, credentials, addresses, ids, property definitions,
// name resolution) used with the local mailbox tree (see ExchangeService).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2010_SP2,
        Exchange2015,
    }

    public enum WellKnownFolderName
    {
        Calendar,
        Contacts,
        DeletedItems,
        Drafts,
        Inbox,
        Journal,
        Notes,
        Outbox,
        SentItems,
        Tasks,
        MsgFolderRoot,
        JunkEmail,
    }

    public enum ConnectingIdType
    {
        SmtpAddress,
    }

    public enum IdFormat
    {
        EwsId,
    }

    public enum MapiPropertyType
    {
        Integer,
        String,
    }

    public enum BasePropertySet
    {
        IdOnly,
        FirstClassProperties,
    }

    public enum ResolveNameSearchLocation
    {
        DirectoryThenContacts,
    }

    public abstract class ExchangeCredentials
    {
    }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password) : this(username, password, null)
        {
        }

        public WebCredentials(string username, string password, string domain)
        {
            User = username;
        }

        /// <summary>
        /// Names the mailbox the service works on (unless a user is impersonated).
        /// </summary>
        internal string User { get; }
    }

    public class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token)
        {
        }
    }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            Id = id;
        }

        internal string Id { get; }
    }

    public class Mailbox
    {
        public Mailbox(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Address { get; }

        public static implicit operator Mailbox(string smtpAddress)
        {
            return new Mailbox(smtpAddress);
        }
    }

    public class EmailAddress
    {
        private readonly string m_name;

        public EmailAddress(string smtpAddress) : this(null, smtpAddress, "SMTP")
        {
        }

        internal EmailAddress(string name, string address, string routingType)
        {
            m_name = name;
            Address = address;
            RoutingType = routingType;
        }

        public string Address { get; }

        public string RoutingType { get; }

        /// <summary>
        /// The display name, else the address.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(m_name) ? Address : m_name;
        }
    }

    public abstract class AlternateIdBase
    {
    }

    public class AlternateId : AlternateIdBase
    {
        public AlternateId(IdFormat format, string id, string mailbox)
        {
            UniqueId = id;
            Mailbox = mailbox;
        }

        internal string UniqueId { get; }

        public string Mailbox { get; }
    }

    public abstract class PropertyDefinitionBase
    {
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
    }

    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            Tag = tag;
        }

        internal int Tag { get; }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition();
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition WellKnownFolderName = new PropertyDefinition();

        public static readonly PropertyDefinition TotalCount = new PropertyDefinition();
    }

    /// <summary>
    /// The stand-in always reads every property, so a property set only lists what the caller asks for.
    /// </summary>
    public class PropertySet : List<PropertyDefinitionBase>
    {
        public PropertySet(params PropertyDefinitionBase[] additionalProperties) : base(additionalProperties)
        {
        }

        public PropertySet(BasePropertySet basePropertySet)
        {
        }
    }

    public class Contact
    {
        internal Contact(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }

    public class NameResolution
    {
        internal NameResolution(Mailbox mailbox, Contact contact)
        {
            Mailbox = mailbox;
            Contact = contact;
        }

        public Mailbox Mailbox { get; }

        public Contact Contact { get; }
    }

    public sealed class NameResolutionCollection : ReadOnlyCollection<NameResolution>
    {
        internal NameResolutionCollection(IList<NameResolution> resolutions) : base(resolutions)
        {
        }
    }

    public class ExpandGroupResults
    {
        public List<EmailAddress> Members { get; } = new List<EmailAddress>();
    }
}
