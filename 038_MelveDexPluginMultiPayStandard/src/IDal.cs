namespace MelveDex.Plugin.MultiPay.Standard
{
    using System.Threading.Tasks;

    /// <summary>
    /// Each call returns the terminal's raw reply. The mapper service splits that reply by
    /// semicolons.
    /// </summary>
    internal interface IDal
    {
        /// <summary>
        /// Executes a request for purchase, void, refund and print actions.
        /// </summary>
        /// <param name="request">The request details.</param>
        /// <param name="method">The http method to be used (GET, POST, etc...).</param>
        /// <returns>The response of the server in string format.</returns>
        Task<string> ExecuteBaseCallAsync(MultiPayRequest request, string method);

        /// <summary>
        /// Executes a request for Z and X report.
        /// </summary>
        /// <param name="request">The request details.</param>
        /// <param name="method">The http method to be used (GET, POST, etc...).</param>
        /// <returns>The response of the server in string format.</returns>
        Task<string> ExecuteReportCallAsync(MultiPayRequest request, string method);

        /// <summary>
        /// Executes a request for void, refund and get last trans actions.
        /// </summary>
        /// <param name="request">The request details.</param>
        /// <param name="method">The http method to be used (GET, POST, etc...).</param>
        /// <returns>The response of the server in string format.</returns>
        Task<string> ExecuteGetLastCallAsync(MultiPayRequest request, string method);
    }
}
