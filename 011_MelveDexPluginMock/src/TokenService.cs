/*
 * Answers a subscription token request on a pool task with an approved, successful response built
 * from fixed token and card values. It carries the request's amount breakdown and transaction id
 * and adds the current time and a random id.
 */
using System;
using System.Threading.Tasks;

using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Core;

namespace MelveDex.Plugin.Mock
{
    internal class TokenService : ITokenSubscription, ITokenService
    {
        public async Task<TransactionResponse> GetTokenForSubscriptionAsync(BaseRequest baseRequest)
        {
            return await Task.Run(() =>
            {
                TransactionResponse response = new TransactionResponse
                {
                    AmountBreakdown = baseRequest.AmountBreakdown,
                    AuthorizationStatus = AuthorizationStatus.Approved,
                    Token = "8415698462516992",
                };

                response.CardDetails = new CardDetails
                {
                    CardNumber = "455262******0000",
                    CardExpiryDate = "2022-01-01",
                    CardIssuer = "American Express",
                };

                // Equivalent to DateTime.UtcNow; ToString() formats it with the current culture,
                // so the text layout varies by machine.
                response.Ids.TransactionDateTime = DateTime.Now.ToUniversalTime().ToString();
                // Next(0, 9999) returns 0 to 9998, and "D4" pads with zeros, so 42 becomes "0042".
                response.Ids.EFTTransactionId = new Random().Next(0, 9999).ToString("D4");
                response.Ids.TransactionId = baseRequest.TransactionId;
                response.ResultCode = ResultCode.Success;

                response.TransactionType = TransactionType.Subscription;
                response.VerificationMethod = EFTVerificationMethod.CNP;

                return response;
            });
        }
    }
}
