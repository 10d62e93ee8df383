namespace TordaNia
{
    /// <summary>
    /// Used for firing Mini Tray Button events.
    /// </summary>
    public delegate void MTBEventHandler(MiniTrayButton sender);
}
