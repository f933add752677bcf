/*
 * Describes a stored payment token: its Id and Value, who initiated its use and why, and its type.
 * The constructor sets every enum to Unknown and every string to empty, so a blank instance prints
 * without null text. TransactionResponse may hold this same instance as a request does, so a
 * change made through either one shows in both.
 */
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.EFT.Token.Enums;

namespace MelveDex.Domain.EFT.Token
{
    public class TokenData
    {
        public string Id { get; set; }
        public Initiator Initiator { get; set; }
        public InitiatorReason InitiatorReason { get; set; }
        public TokenType TokenType { get; set; }
        public string Value { get; set; }

        public TokenData()
        {
            Id = string.Empty;
            Initiator = Initiator.Unknown;
            InitiatorReason = InitiatorReason.Unknown;
            TokenType = TokenType.Unknown;
            Value = string.Empty;
        }

        public override string ToString()
        {
            return $"[TokenData: " +
                   $"Id={Id}; " +
                   $"Initiator={Initiator}; " +
                   $"InitiatorReason={InitiatorReason}; " +
                   $"TokenType={TokenType}; " +
                   $"Value={Value}]";
        }
        
        public string PrettyPrint()
        {
            return $"[TokenData:\n" +
                   $"   Id={Id};\n" +
                   $"   Initiator={Initiator};\n" +
                   $"   InitiatorReason={InitiatorReason};\n" +
                   $"   TokenType={TokenType};\n" +
                   $"   Value={Value}]";
        }
    }
}
