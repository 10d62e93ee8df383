namespace TordaNia
{
    /// <summary>
    /// Handles the event for FailureConditions changes.
    /// </summary>
    public delegate void FailureConditionsChangedHandler(FailureConditions sender);
}
