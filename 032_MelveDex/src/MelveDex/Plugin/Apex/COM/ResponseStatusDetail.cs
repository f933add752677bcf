namespace MelveDex.Plugin.Apex.COM
{
    /// <summary>
    /// Result of a single web call: the terminal's response code and text, plus the overall call
    /// status.
    /// </summary>
    internal class ResponseStatusDetail
    {
        /// <summary>
        /// Gets or sets the PosResponseCode.
        /// </summary>
        /// <value>
        /// The po response code.
        /// </value>
        public string PosResponseCode { get; set; }

        /// <summary>
        /// Gets or sets the Apex Response Text.
        /// </summary>
        /// <value>
        /// The response text.
        /// </value>
        public string PosResponseText { get; set; }

        /// <summary>
        /// Status of the Apex Web Call
        /// </summary>
        public EcrComInterface.EnumsWebCallStatus WebStatus;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseStatusDetail" /> class.
        /// </summary>
        public ResponseStatusDetail()
        {
        }
        #endregion
    }
}
