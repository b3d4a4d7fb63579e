namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    /// <summary>
    /// A folder was selected.
    /// </summary>
    /// <param name="sender">A reference of the wrapper, that send the event.</param>
    /// <param name="tag">The member of the selected folder.</param>
    public delegate void FolderSelectedEventHandler(object sender, ItemExchangeTag tag);
}
