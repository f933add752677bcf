/*
 * Outcome of polling a transaction: success with a PaymentResult, or failure carrying either
 * nothing or the last QueryOrder reply.
 */
namespace MelveDex.Plugin.PrisaRex.Responses
{
    internal class PollResult
    {
        /// <summary>
        /// Failure with neither object attached.
        /// </summary>
        public PollResult()
        {
            Success = false;
            PaymentResult = null;
            QueryOrder = null;
        }

        /// <summary>
        /// Success case; QueryOrder stays null.
        /// </summary>
        public PollResult(PaymentResult paymentResult)
        {
            Success = true;
            PaymentResult = paymentResult;
            QueryOrder = null;
        }

        /// <summary>
        /// Failure that keeps the query reply for inspection while PaymentResult stays null. The
        /// properties remain settable, so these pairings are not enforced afterwards.
        /// </summary>
        public PollResult(QueryOrder queryOrder)
        {
            Success = false;
            PaymentResult = null;
            QueryOrder = queryOrder;
        }

        public bool Success   { get; set; }
        public PaymentResult PaymentResult { get; set; }
        public QueryOrder QueryOrder       { get; set; }

        /// <summary>
        /// Prints PaymentResult when Success is true and QueryOrder otherwise, so the other object
        /// never shows even if it was set.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("PollResult");
            sb.AppendLine("{");

            if (Success)
            {
                sb.AppendLine($"    {nameof(Success)} = {Success},");
                sb.AppendLine($"    {nameof(PaymentResult)} = {PaymentResult}");
            }
            else
            {
                sb.AppendLine($"    {nameof(Success)} = {Success},");
                sb.AppendLine($"    {nameof(QueryOrder)} = {QueryOrder}");
            }

            sb.AppendLine("}");
            return sb.ToString();
        }
    }
}
