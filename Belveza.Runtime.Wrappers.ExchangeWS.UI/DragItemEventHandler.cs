namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    /// <summary>
    /// Something has the be dragged.
    /// </summary>
    /// <param name="sender">A reference to the object where the drag event had started.</param>
    /// <param name="e">The Arguments regarding to the event.</param>
    public delegate void DragItemEventHandler(object sender, DragItemEventArgs e);
}
