namespace Swrve.Helpers
{
    /// <summary>
    /// NoError is the first member, so it is the default value of an unassigned field of this type.
    /// </summary>
    public enum WwwDeducedError
    {
        /// <summary>
        /// No error
        /// </summary>
        NoError,
        /// <summary>
        /// Some sort of network error
        /// </summary>
        NetworkError,
        /// <summary>
        /// Some sort of error returned from the service.
        /// </summary>
        ApplicationErrorHeader,
        /// <summary>
        /// Some sort of error returned from the service.
        /// </summary>
        ApplicationErrorBody
    }
}
