using System;

namespace TordaNia {
    /// <summary>
    /// Represents the various Pocket status flags.
    /// </summary>
    [Flags]
    public enum PocketStatusFlags
    {
        /// <summary>
        /// Single-bit flags; a pocket can report several at once, such as Unlocked | Open.
        /// </summary>
        None = 0,
        ItemPresent = 1,
        Unlocked = 2,
        Open = 4,
        MainDoorOpen = 8,
    }
}
