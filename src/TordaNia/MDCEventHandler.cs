namespace TordaNia
{
    /// <summary>
    /// Used for firing Mini Drawer Control events.
    /// </summary>
    internal delegate void MDCEventHandler(MiniTrayButton sender);
}
