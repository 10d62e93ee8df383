namespace TordaNia
{
    /// <summary>
    /// Handles the event for return bin exceptions.
    /// </summary>
    public delegate void ReturnBinExceptionEventHandler(object sender, ReturnBinExceptionEventArgs args);
}
