/*
 * Declares mappings from terminal values to domain values: authorisation status from an optional
 * error condition, and transaction type from payment type. It also maps verification method from a
 * string array or from payment data with online and signature flags, result code from a result and
 * an error, and tender type from payment data.
 */
using Adyen.Model.TerminalApi;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    internal interface IEnumParsingService
    {
        AuthorizationStatus GetAuthStatus(ErrorConditionType? authStatus);
        MelveDex.Domain.EFT.TransactionType GetTransactionType(PaymentType type);
        EFTVerificationMethod GetVerificationMethod(string[] methodArray);
        EFTVerificationMethod GetVerificationMethod(PaymentInstrumentData paymentData, bool online, bool signature);
        ResultCode GetResultCode(ResultType code, ErrorConditionType? errorCode);
        TenderType GetTenderType(PaymentInstrumentData paymentData);
    }
}
