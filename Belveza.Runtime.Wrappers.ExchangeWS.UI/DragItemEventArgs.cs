/*
 * Event data carrying a dragged object and the folder or item tags it relates to; ItemTags starts
 * as an empty array, not null.
 */
using System;

namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    public class DragItemEventArgs : EventArgs
    {
        private object m_dragObject = null;
        private ItemExchangeTag[] m_itemTags = new ItemExchangeTag[0];
        public DragItemEventArgs()
        {
        }

        public object DragObject
        {
            get { return m_dragObject; }
            set { m_dragObject = value; }
        }

        public ItemExchangeTag[] ItemTags { get { return m_itemTags; } set { m_itemTags = value; } }
    }
}
