namespace Swrve {
    /// <summary>
    /// This enum defines which Swrve stack (US or EU) your app should communicate with.
    /// </summary>
    public enum Stack {
        /** Swrve U.S. Stack */
        US,
        /** Swrve E.U. Stack */
        EU
    }
}
