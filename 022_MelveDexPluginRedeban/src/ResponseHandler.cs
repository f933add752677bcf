using System;
using System.Collections.Generic;
using MelveDex.Domain.EFT;
using static MelveDex.Domain.LoggingLevel;

namespace MelveDex.Plugin.Redeban
{
    internal static class ResponseHandler
    {
        internal static RedebanMessage ProcessRedebanResponseMessage(List<byte> response, PluginLogger logger)
        {
            RedebanMessage redebanResponseMessage = new RedebanMessage();

            // A missing acknowledge byte is only logged; parsing continues.
            if (ByteHandler.FindBytePosition(response, 0x06) == -1)
            {
                logger.Log(WARNING, "Could not find acknowledge (0x06) in response.");
            }

            // When the start byte is missing, the header stays unset but field parsing still runs.
            short startPosition = (short)ByteHandler.FindBytePosition(response, 0x02);
            if (startPosition == -1)
            {
                logger.Log(ERROR, "Could not find message start (0x02) in response.");
            }
            else
            {
                ByteHandler.GetResponseHeader(response, startPosition, ref redebanResponseMessage, logger);
            }

            // The field separator is required; without it no fields can be read, so this throws.
            startPosition = (short)ByteHandler.FindBytePosition(response, 0x1C);
            if (startPosition == -1)
            {
                logger.Log(ERROR, "Could not find separator (0x1C) in response.");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedDataReceived, "El formato del mensaje de respuesta no es el esperado!");
            }

            ByteHandler.GetResponseFields(response, ref redebanResponseMessage, ref startPosition, logger);

            return redebanResponseMessage;
        }

        internal static RedebanResponse CreateRedebanResponse(TransactionType transactionType, RedebanMessage response)
        {
            return new RedebanResponse(transactionType, response);

        }

        internal static bool CreateRedebanResponse(out RedebanResponse redebanResponse, TransactionType transactionType, RedebanMessage response)
        {
            redebanResponse = new RedebanResponse(transactionType, response);
            // Returns false when the card read result is -1, which GetErrorMessage reports as a
            // cancel or timeout.
            return redebanResponse.ReadCardResult != -1;
        }

        internal static void ProcessRedebanMessage(RedebanMessage redebanMessage, ref RedebanResponse redebanResponse) => redebanResponse.ProcessRedebanMessage(redebanMessage);

        public static TransactionResponse CreateTransactionResponse(RedebanResponse redebanResponse, BaseRequest baseRequest, PluginLogger logger)
        {
            logger.Log(INFO, "ProcessTransactionResponse()");
            return new TransactionResponse(baseRequest)
            {
                // Transaction type
                TransactionType = redebanResponse.TransactionType,

                // Unique identification of the transaction
                Ids = new TransactionIdentification
                {
                    // Id of the POS
                    TransactionId = baseRequest.TransactionId,

                    // Id of the approved voucher
                    EFTTransactionId = redebanResponse.PaymentReceiptNumber,

                    // Merchant order id of the request
                    MerchantOrderId = baseRequest.MerchantOrderId,

                    // All the string
                    AdditionalId = redebanResponse.ToString()
                },

                CardDetails =
                {
                    // Masked card number
                    CardNumber = MaskCardNumber(redebanResponse.CardNumber),

                    // Card issuer
                    CardIssuer = redebanResponse.Franchise
                },

                // Verification method
                VerificationMethod = GetVerificationMethod(redebanResponse.POSEntryMode),

                // Result of the operation
                ResultCode = GetResultCode(redebanResponse.TransactionResponseCode),

                // Authorization Status
                AuthorizationStatus = GetAuthorizationStatus(redebanResponse.TransactionResponseCode),

                // Tender type
                TenderType = GetTenderType(redebanResponse.FeesToDeferPayment, logger),

                // Optional message from the device to be displayed in the POS
                EftMessage = GetErrorMessage(redebanResponse)
            };
        }

        public static TransactionResponse CreateTransactionResponse(RedebanResponse redebanResponse, BaseRequest baseRequest, string errorMessage, PluginLogger logger)
        {
            TransactionResponse response = CreateTransactionResponse(redebanResponse, baseRequest, logger);
            response.EftMessage = errorMessage;
            return response;
        }

        private static EFTVerificationMethod GetVerificationMethod(string tipoLectura)
        {
            // Tipo de lectura:
            // Se trata de un código que identifica la forma como opera la máquina de entrada de datos o el código para el que el programador asigne.
            //
            // 050 tarjeta con chip, con contacto exitoso y lectura completa (EMV).
            // 051 tarjeta con chip, con contacto exitoso y lectura rudimentaria (Pista Magnética).
            // 021 tarjeta sin chip, con contacto exitoso y lectura completa (Pista Magnética).
            // 070 transacción contactless con CVM (PIN) EMV L1.
            // 071 transacción contactless sin CVM (PIN) EMV L1.
            // 011 tarjeta digitada, lectura completa (ecommerce).
            // 017 transacción código de referencia (QR).

            return tipoLectura switch
            {
                "050" => EFTVerificationMethod.OnlinePIN,
                "051" => EFTVerificationMethod.OnlinePIN,
                "021" => EFTVerificationMethod.MagneticStripe,
                "070" => EFTVerificationMethod.CTL,
                "071" => EFTVerificationMethod.CTL,
                "017" => EFTVerificationMethod.CNP,
                "011" => EFTVerificationMethod.CNP,
                _ => EFTVerificationMethod.CNP
            };
        }

        private static ResultCode GetResultCode(string responseCode)
        {
            // Only "00" counts as success; every other code, including null, maps to Failed.
            return responseCode == "00" ? ResultCode.Success : ResultCode.Error;
        }

        private static AuthorizationStatus GetAuthorizationStatus(string responseCode)
        {
            // Any code not listed, including null, maps to Error.
            return responseCode switch
            {
                "00" => AuthorizationStatus.Approved,
                "01" => AuthorizationStatus.Declined,
                "02" => AuthorizationStatus.Declined,
                "04" => AuthorizationStatus.Pending,
                _ => AuthorizationStatus.None
            };

        }

        private static string MaskCardNumber(string cardNum)
        {
            if (string.IsNullOrEmpty(cardNum))
            {
                return string.Empty;
            }

            // Keeps the first 6 and everything from index 8, so "4111111111111111" becomes
            // "411111****11111111". Any number shorter than 8 characters throws
            // ArgumentOutOfRangeException.
            return $"{cardNum.Substring(0, 6)}****{cardNum.Substring(8)}";
        }

        private static TenderType GetTenderType(string feesToDeferPayment, PluginLogger logger)
        {
            // A value that is null, empty or not a number is treated as zero fees, which gives
            // Debit.
            if (!short.TryParse(feesToDeferPayment, out short fees))
            {
                logger.Log(WARNING,
                    $"Fees to Defer Payment had a value {feesToDeferPayment} which could not be parsed into a number. As a result, Tender Type will be Debit.");
                fees = 0;
            }

            // If have fees to deferred payment then tender type is credit, otherwise is debit.
            return fees > 0 ? TenderType.Credit : TenderType.Debit;
        }

        private static string GetErrorMessage(RedebanResponse redebanResponse)
        {
            // A failed card read takes priority over the response code when choosing the message.
            if (redebanResponse.ReadCardResult == -1)
            {
                return "Cancelled / Card not read Timeout";
            }

            // Obtener la descripción del error según valor del campo 39
            return redebanResponse.TransactionResponseCode switch
            {
                "00" => "",
                "01" => "Declined",
                "02" => "Incorrect PIN",
                "04" => "Entity does not respond", // Res. no recibida
                _ => ""
            };
        }
    }
}
