/*
 * Groups the inputs of a token-based transaction: transaction ID, token data, amounts and
 * installments. The constructor creates every member. TransactionResponse(TokenRequest) keeps the
 * TokenData and AmountBreakdown instances it takes from here, not copies of them.
 */
namespace MelveDex.Domain.EFT.Token
{
    public class TokenRequest
    {
        public string TransactionId { get; set; }
        public TokenData TokenData { get; set; }
        public AmountBreakdown AmountBreakdown { get; set; }
        public Installments Installments { get; set; }

        public TokenRequest()
        {
            TransactionId = string.Empty;
            TokenData = new TokenData();
            Installments = new Installments();
            AmountBreakdown = new AmountBreakdown();
        }

        public override string ToString()
        {
            return $"[TokenRequest: " + 
                   $"TransactionId={TransactionId}; " +
                   $"TokenData={TokenData}; " +
                   $"AmountBreakdown={AmountBreakdown}; " +
                   $"Installments={Installments}]";
        }
    }
}
