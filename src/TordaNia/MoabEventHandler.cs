namespace TordaNia
{
    /// <summary>
    /// Defines a transit pocket event.
    /// </summary>
    public delegate void MoabEventHandler(object sender, MoabEvent args);
}
