/*
 * Maps the domain TransactionCode to the numeric code written in the header and back again. Also
 * lists the field type numbers and the set of types sent as ASCII text. The mapping is not
 * one-to-one: four purchase-like codes all become 0, and 0 decodes only to StandardPurchase. Any
 * value outside either switch is logged and raised as an EFTArgumentException naming the
 * transaction type parameter.
 */
using System;
using System.Collections.Generic;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Redeban
{
	/// <summary>
	/// Two string keys with no logic attached.
	/// </summary>
	internal class AdditionalDataString
	{
        internal const string NetAmount = "NET_AMOUNT";

        internal const string INCAmount = "INC_AMOUNT";
	}
    internal static class TransactionCodeConverter
    {
        /// <summary>
        /// The result goes into two header bytes as ASCII digits, so 12 becomes 0x31 0x32.
        /// </summary>
        internal static short ToShort(TransactionCode value, PluginLogger logger)
        {
            switch (value)
            {
                case TransactionCode.StandardPurchase:
                case TransactionCode.PurchaseWithReferenceExitoMobile:
                case TransactionCode.WithdrawalCashAdvance:
                case TransactionCode.RedemptionLifeMiles:
                    return 0;
                case TransactionCode.Void:
                    return 2;
                case TransactionCode.EnableBond:
                    return 3;
                case TransactionCode.RedeemBond:
                    return 4;
                case TransactionCode.ReloadBond:
                    return 6;
                case TransactionCode.RedemptionPuntosColombia:
                    return 7;
                case TransactionCode.LoadLifeMiles:
                    return 9;
                case TransactionCode.LoadPuntosColombia:
                    return 12;
                case TransactionCode.PaymentWithPrivateCard:
                    return 14;
                case TransactionCode.UnifiedFlowInit:
                    return 99;
                default:
                    {
                        logger.Log(LoggingLevel.ERROR, $"Formato de mensaje incorrecto: Código Transacción {value} no soportado.");
                        throw new EFTArgumentException(EFTException.EFTErrorCode.UnexpectedDataReceived, ParamName.TransactionType, $"Formato de mensaje incorrecto: Código Transacción {value} no soportado.");
                    }
            }
        }

        /// <summary>
        /// Receives the value decoded from header bytes 12–13. Numbers missing from the list, such
        /// as 1, 5 or 8, throw.
        /// </summary>
        internal static TransactionCode ToTransactionCode(short value, PluginLogger logger)
        {
            switch (value)
            {
                case 0:
                    return TransactionCode.StandardPurchase;
                case 2:
                    return TransactionCode.Void;
                case 3:
                    return TransactionCode.EnableBond;
                case 4:
                    return TransactionCode.RedeemBond;
                case 6:
                    return TransactionCode.ReloadBond;
                case 7:
                    return TransactionCode.RedemptionPuntosColombia;
                case 9:
                    return TransactionCode.LoadLifeMiles;
                case 12:
                    return TransactionCode.LoadPuntosColombia;
                case 14:
                    return TransactionCode.PaymentWithPrivateCard;
                case 99:
                    return TransactionCode.UnifiedFlowInit;
                default:
                    {
                        logger.Log(LoggingLevel.ERROR, $"Formato de mensaje incorrecto: Código Transacción {value} no soportado.");
                        throw new EFTArgumentException(EFTException.EFTErrorCode.UnexpectedDataReceived, ParamName.TransactionType, $"Formato de mensaje incorrecto: Código Transacción {value} no soportado.");
                    }
            }
        }
    }
    /// <summary>
    /// Numbers written in each field's two type bytes. They are not declared in numeric order;
    /// additionalReference is 11.
    /// </summary>
    internal static class RedebanField
    {
        internal const short transactionResponseCode = 0;

        internal const short authorizationCode = 1;

        internal const short posEntryMode = 3;

        internal const short cardNumber = 30;

        internal const short additionalReference = 11;

        internal const short cashierCode = 33;

        internal const short accountType = 34;

        internal const short franchise = 35;

        internal const short transactionAmount = 40;

        internal const short transactionIVAValue = 41;

        internal const short transactionBaseValue = 42;

        internal const short tipAmount = 43;

        internal const short transactionINCValue = 44;

        internal const short paymentReceiptNumber = 65;

        internal const short posInvoiceNumber = 66;

        internal const short feesToDeferPayment = 67;

        internal const short typeOfAuthorizer = 68;

        internal const short documentType = 69;

        internal const short documentNumber = 70;

        internal const short telephoneNumber = 71;

        internal const short bankCode = 73;

        internal const short accountNumber = 74;

        internal const short checkNumber = 75;

        internal const short rrn = 77;

        internal const short terminalNumber = 78;

        internal const short establishmentCode = 79;

        internal const short date = 80;

        internal const short time = 81;

        internal const short postDatedCheckDetail = 82;

        internal const short supervisorPassword = 84;

        internal const short operatorCode = 89;

        internal const short additionalInformationReceipt = 91;

        internal const short preAuthorizationTransactionTimeValues = 92;

        internal const short paymentInvoiceNumber = 93;

        internal const short additionalOperationInformation = 94;

        internal const short transactionDiscount = 95;

        internal const short rechargeProviderUserPassword = 96;

        /// <summary>
        /// Decides the encoding in both directions. Field.AddStringValue writes these types as
        /// ASCII text and ByteHandler.GetResponseFields reads them as ASCII. Every other type, such
        /// as amounts 40–44 or rrn 77, is sent as digits and read back by low nibble.
        /// </summary>
        internal static HashSet<short> textFields = new HashSet<short> { 1, 3, 30, 11, 33, 34, 35, 66, 67, 71, 74, 75, 78, 79, 80, 81, 82, 84, 92, 93, 94, 95, 96 };
    }
}
