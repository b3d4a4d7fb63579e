namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    /// <summary>
    /// An item was selected.
    /// </summary>
    /// <param name="sender">A reference of the wrapper, that send the event.</param>
    /// <param name="tag">The member of the selected item.</param>
    public delegate void ItemSelectedEventHandler(object sender, ItemExchangeTag tag);
}
