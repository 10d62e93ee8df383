namespace TordaNia {
    /// <summary>
    /// Defines an event that provides the base for connections to 
    /// be able to control their own state.
    /// </summary>
    public delegate void ConnectionStateChangeEventHandler(object sender, ConnectionStateChangeEventArgs e);
}
