namespace GarvoTo.Enum
{
    /// <summary>
    /// Directive to the unintentional payment user for his action
    /// </summary>
    public enum TermsAction
    {
        /// <summary>
        /// server automatically agrees out the unintentional payment
        /// </summary>
        AutoAgree,
        /// <summary>
        /// server automatically disagrees out the unintentional payment
        /// </summary>
        AutoDisagree,
        /// <summary>
        /// leave the action to the user (default)
        /// </summary>
        UserAction,
        /// <summary>
        /// operation model 1 (the SDK's default)
        /// </summary>
        model_1,
        /// <summary>
        /// the terms are agreed upon payment
        /// </summary>
        uponPayment,
        /// <summary>
        /// no terms action sent
        /// </summary>
        None
    }
}
