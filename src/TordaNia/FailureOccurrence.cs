namespace TordaNia
{
    /// <summary>
    /// Defines how and when an enabled failure will occur.
    /// </summary>
    public enum FailureOccurrence
    {
        /// <summary>
        /// The enabled failure is reported on the next requested occurence:
        /// i.e. bit ON -> next requested Open is a failure, OFF regardless of command.
        /// </summary>
        Next,

        /// <summary>
        /// The enabled failure will always be reported:
        /// i.e. bit ON -> all commands are failure, OFF -> no failures regardless of command.
        /// </summary>
        Always,

        /// <summary>
        /// The enabled failure will randomly occur, up to the frequency.
        /// </summary>
        Random,

        /// <summary>
        /// The enabled failure will be reported based on occurence count: 
        /// i.e. bit ON -> success-2, failure-1, success-1, failure-1, etc. 
        /// </summary>
        Frequency
    }
}
