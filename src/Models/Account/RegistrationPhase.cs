namespace IxnoTo.EltaNix.Models.Account
{
    /// <summary>
    /// Enum RegistrationPhase
    /// </summary>
    public enum RegistrationPhase
    {
        /// <summary>
        /// The credentials
        /// </summary>
        Credentials,
        /// <summary>
        /// The username and password
        /// </summary>
        UserNameAndPassword,
        /// <summary>
        /// The contact
        /// </summary>
        Contact,
        /// <summary>
        /// The terms of use
        /// </summary>
        TermsOfUse,
        /// <summary>
        /// The completion
        /// </summary>
        Completion
    }
}
