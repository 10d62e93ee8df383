namespace TordaNia 
{
    /// <summary>
    /// Defines a scrub transit pocket event.
    /// </summary>
    public delegate void ScrubICPocketEventHandler(object sender, ScrubICPocketEventArgs args);
}
