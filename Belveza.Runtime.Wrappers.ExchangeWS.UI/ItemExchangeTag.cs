/*
 * Pairs an Exchange client with a folder and, optionally, an item. The Is* properties classify the
 * tag by which references are set. ToString uses that classification to give the labels FolderTree
 * joins into paths.
 */
using Microsoft.Exchange.WebServices.Data;

namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    public class ItemExchangeTag
    {
        private ExchangeWebClient2 m_client = null;
        private Folder m_folderObject = null;
        private Item m_itemObject = null;

        public ItemExchangeTag( ExchangeWebClient2 client, Folder folderObject)
        {
            m_client = client;
            m_folderObject = folderObject;
        }

        public ItemExchangeTag( ExchangeWebClient2 client, Folder folderObject, Item itemObject)
        {
            m_client = client;
            m_itemObject = itemObject;
            m_folderObject = folderObject;
        }

        public ExchangeWebClient2 Client { get { return m_client; } set { m_client = value; } }
        public Folder FolderObject { get { return m_folderObject; } set { m_folderObject = value; } }
        public Item ItemObject { get { return m_itemObject; } set { m_itemObject = value; } }
        
        /// <summary>
        /// A tag that holds both a folder and an item counts as an item, not a folder.
        /// </summary>
        public bool IsFolder { get { return m_folderObject != null && m_itemObject == null;  } }
        public bool IsWellKnownFolder {  get { 
                if (this.IsFolder)
                {
                    return m_folderObject.WellKnownFolderName.HasValue;
                }
                else
                {
                    return false;
                }
            }
        }
        public bool IsItem { get { return m_itemObject != null; } }

        /// <summary>
        /// Well-known folders render by enum name, e.g. 'SentItems', whatever their display name.
        /// Other folders render by display name and items by subject; the type name is the
        /// fallback.
        /// </summary>
        public override string ToString()
        {
            if (IsWellKnownFolder)
            {
                return m_folderObject.WellKnownFolderName.ToString();
            }
            else if (IsFolder)
            {
                return m_folderObject.DisplayName;
            }
            else if (IsItem)
            {
                return m_itemObject.Subject;
            }
            return base.ToString();
        }
    }
}
