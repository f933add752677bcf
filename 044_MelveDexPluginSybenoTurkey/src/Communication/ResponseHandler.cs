/*
 * Turns results from the GMP smart DLL into the plugin's own types, and every member is static
 * with no shared state. IsError and CheckForError check DLL return codes, and CheckForError throws
 * an EFT or EA exception carrying the DLL's own message from GetErrorText. ProcessTicket passes
 * the ticket's last payment through ProcessPayment. It then adds the ticket's date and an
 * additional id whose receipt part is built from the ticket's EJ, F and Z numbers.
 * ProcessProperties turns the device's department and tax tables into a JSON list of departments.
 */
using System;
using Newtonsoft.Json;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    class ResponseHandler
    {
        /// <summary>
        /// True for any code other than GMP_EXT_TRAN_RCD_ROC_OK, including codes this class has no
        /// other case for.
        /// </summary>
        public static Boolean IsError(UInt32 retcode)
        {
            return retcode != (UInt32)EReturnCode.GMP_EXT_TRAN_RCD_ROC_OK;
        }

        /// <summary>
        /// Returns normally only for the OK code; otherwise it logs and throws. Illegal state and
        /// no active transaction become UnexpectedResultReceived with the DLL text, and an invalid
        /// handle becomes NoSession. Either pairing code becomes an EAException with
        /// DevicePairingNeeded, and anything else becomes an Unknown EFTException with the DLL
        /// text.
        /// </summary>
        public static void CheckForError(UInt32 retcode, PluginLogger pluginLogger)
        {
            if (IsError(retcode))
            {
                String errorText = GetErrorText(retcode);

                if (retcode == (UInt32)EReturnCode.GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE || retcode == (UInt32)EReturnCode.GMP_EXT_TRAN_RCD_NO_ACTIVE_TRANSACTION)
                {
                    pluginLogger.Log(LoggingLevel.ERROR, "Invalid operation");
                    throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, errorText);
                }
                else if (retcode == (UInt32)EReturnCode.GMP_EXT_TRAN_RCD_INVALID_TRANSACTION_HANDLE)
                {
                    pluginLogger.Log(LoggingLevel.ERROR, "Invalid transaction handle");
                    throw new EFTException(EFTException.EFTErrorCode.NoSession, "No active session");
                }
                else if (retcode == (UInt32)EReturnCode.GMP_EXT_TRAN_RCD_USB_TERMINAL_PAIRING_NEEDED || retcode == (UInt32)EReturnCode.GMP_EXT_TRAN_RCD_PAIRING_NEEDED)
                {
                    pluginLogger.Log(LoggingLevel.ERROR, "Pairing required");
                    throw new EAException(EAException.EAErrorCode.DevicePairingNeeded, "Terminal pairing is required");
                }
                else
                {
                    pluginLogger.Log(LoggingLevel.ERROR, errorText);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, errorText);
                }
            }
        }

        public static String GetErrorText(UInt32 retCode)
        {
            // The DLL writes into a fixed 200-byte buffer, and NUL characters are trimmed from
            // both ends of the decoded text so unused buffer space does not end up in the message.
            Byte[] pBuffer = new Byte[200];
            GMPSmartDLL.GetErrorMessage(retCode, pBuffer);
            String tmp = System.Text.Encoding.UTF8.GetString(pBuffer).Trim((Char)0);
            pBuffer = null;
            return tmp;
        }

        /// <summary>
        /// Only the last payment of the ticket is reported; for example, with three payments index
        /// 2 is used. A ticket whose payment count is zero or less throws TransactionNotFound.
        /// </summary>
        public static TransactionResponse ProcessTicket(ST_TICKET ticket, String transactionId, TenderType tenderType, PluginLogger pluginLogger)
        {
            if (ticket.totalNumberOfPayments <= 0)
            {
                pluginLogger.Log(LoggingLevel.WARNING, "No payments in transaction");
                throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "No payment found in transaction");
            }

            Int32 lastPaymentIndex = ticket.totalNumberOfPayments - 1;
            TransactionResponse transactionResponse = ProcessPayment(ticket.stPayment[lastPaymentIndex], transactionId, TransactionType.Purchase, tenderType);
            // GetDateTime returns "" when the ticket date or time cannot be parsed, so no parse
            // error escapes here.
            transactionResponse.Ids.TransactionDateTime = GetDateTime(ticket.szTicketDate, ticket.szTicketTime);
            // Replaces the AdditionalId that ProcessPayment set with one carrying this receipt id;
            // for example, EJNo 3, FNo 15 and ZNo 2 give "3-15-2".
            String recoverydata = ticket.EJNo.ToString() + "-" + ticket.FNo.ToString() + "-" + ticket.ZNo.ToString();
            transactionResponse.Ids.AdditionalId = GetAdditionalId(ticket.stPayment[lastPaymentIndex], recoverydata);

            return transactionResponse;
        }

        public static TransactionResponse ProcessPayment(Object response, String transactionId, TransactionType transType, TenderType tenderType)
        {
            // The object goes through JSON and back, so any object whose fields match ST_PAYMENT
            // by name can be passed, not only an ST_PAYMENT itself.
            ST_PAYMENT payment = JsonConvert.DeserializeObject<ST_PAYMENT>(JsonConvert.SerializeObject(response));

            Decimal pointAmount = 0;
            // Only BONUS sub-transactions count toward PointAmount. Their amounts are divided by
            // 100 like the other amounts below.
            foreach (ST_BankSubPaymentInfo paymentInfo in (payment.stBankPayment?.stBankSubPaymentInfo))
                if (paymentInfo.type == (Byte)EBankSubTransactionTypes.BANK_SUB_TRANSACTION_BONUS)
                    pointAmount += (Decimal)paymentInfo.amount / 100;

            // Device amounts are in hundredths, so payAmount 12345 becomes 123.45. Currency is
            // always TL, looked up as "949". The type is PreAuth only when flags equal exactly
            // PAYMENT_FLAGS_WAITING_PAYMENT. A caller-supplied tender type is used unless it is
            // Unknown, in which case the payment type decides.
            return new TransactionResponse
            {
                AmountBreakdown = new AmountBreakdown
                {
                    TotalAmount = (Decimal)payment.payAmount / 100,
                    CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(((Int32)ECurrency.CURRENCY_TL).ToString("D3")),
                    CashbackAmount = (Decimal)payment.cashBackAmountInTL / 100,
                    PointAmount = pointAmount,
                },
                Ids = new TransactionIdentification
                {
                    EFTTransactionId = payment.stBankPayment.stan.ToString(),
                    TransactionId = transactionId,
                    AdditionalId = GetAdditionalId(payment),
                    BatchNumber = payment.stBankPayment.batchNo.ToString()
                },
                CardDetails = new CardDetails
                {
                    CardNumber = payment.stBankPayment.stCard.pan
                },
                AuthorizationStatus = AuthorizationStatus.Approved,
                ResultCode = ResultCode.Success,
                TenderType = tenderType == TenderType.Unknown ? GetTenderType((EPaymentTypes)payment.typeOfPayment) : tenderType,
                VerificationMethod = GetVerificationMethod(payment.stBankPayment.stCard.inputType),
                CustomerReceipt = new Receipt(ReceiptType.Customer),
                MerchantReceipt = new Receipt(ReceiptType.Merchant),
                TransactionType = (EBankPaymentFlags.PAYMENT_FLAGS_WAITING_PAYMENT == (EBankPaymentFlags)payment.flags) ? TransactionType.PreAuth : transType,
            };
        }

        /// <summary>
        /// Builds one SybenoTurkeyDepartment per entry and returns them as a JSON array. The
        /// checked casts throw OverflowException when a limit or price exceeds Int32.MaxValue, and
        /// a tax index with no entry in rates throws IndexOutOfRangeException. UnitType is the enum
        /// name, so 2 gives "ITEM_KILOGRAM", and a value with no name gives its number as text.
        /// </summary>
        public static String ProcessProperties(ST_DEPARTMENT[] departments, ST_TAX_RATE[] rates)
        {
            var ghostDepartments = new System.Collections.Generic.List<Objects.SybenoTurkeyDepartment>();
            foreach (ST_DEPARTMENT department in departments)
            {
                var ghostDepartment = new Objects.SybenoTurkeyDepartment
                {
                    Name = department.szDeptName,
                    Currency = (CurrencyCode)department.iCurrencyType,
                    SellLimit = checked((Int32)department.u64Limit),
                    DefaultPrice = checked((Int32)department.u64Price),
                    UnitType = ((EItemUnitTypes)department.iUnitType).ToString(),
                    TaxRate = new Objects.SybenoTurkeyTaxRate
                    {
                        Index = department.u8TaxIndex,
                        Rate = rates[department.u8TaxIndex].taxRate
                    }
                };
                ghostDepartments.Add(ghostDepartment);
            }

            return JsonConvert.SerializeObject(ghostDepartments);
        }

        /// <summary>
        /// The refund id source depends on the bank's BKM id: 67 leaves it empty, 46 uses the
        /// transaction reference code, 123 the authorization code, and any other id the RRN.
        /// </summary>
        private static String GetAdditionalId(ST_PAYMENT payment, String receiptId = "")
        {
            Objects.SybenoTurkeyRecoveryData recoverydata = new Objects.SybenoTurkeyRecoveryData();

            switch (payment.stBankPayment.bankBkmId)
            {
                case 67:
                    recoverydata.RefundId = "";
                    break;
                case 46:
                    recoverydata.RefundId = payment.stBankPayment.referenceCodeOfTransaction;
                    break;
                case 123:
                    recoverydata.RefundId = payment.stBankPayment.authorizeCode;
                    break;
                default:
                    recoverydata.RefundId = payment.stBankPayment.rrn;
                    break;
            }

            recoverydata.BankId = payment.stBankPayment.bankBkmId.ToString();
            recoverydata.ReceiptId = receiptId;
            recoverydata.InstallmentCount = payment.stBankPayment.numberOfInstallments;

            return JsonConvert.SerializeObject(recoverydata);
        }

        /// <summary>
        /// The date is YYMMDD and the time HHMMSS. The date is rebuilt as DD/MM/20YY, parsed in
        /// that exact format as local time, and converted to UTC. Any failure, including null or
        /// short strings, returns "".
        /// </summary>
        private static String GetDateTime(String date, String time)
        {
            try
            {
                String convertedDate = date.Substring(4, 2) + "/" + date.Substring(2, 2) + "/20" + date.Substring(0, 2);
                String convertedTime = time.Substring(0, 2) + ":" + time.Substring(2, 2) + ":" + time.Substring(4, 2);
                DateTime dt = DateTime.ParseExact(convertedDate + " " + convertedTime, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                dt = dt.ToUniversalTime();

                // Formatted with the current culture's default pattern, so the text depends on the
                // machine's settings.
                return dt.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Only credit card and gift certificate map to a tender type; every other payment type
        /// yields Unknown.
        /// </summary>
        private static TenderType GetTenderType(EPaymentTypes type)
        {
            switch (type)
            {
                case EPaymentTypes.PAYMENT_KREDI_KARTI: return TenderType.Credit;
                case EPaymentTypes.PAYMENT_HEDIYE_CEKI: return TenderType.GiftCard;
                default: return TenderType.Unknown;
            }
        }

        /// <summary>
        /// Input type codes other than 1, 2 and 4, such as 3 or 0, give Unknown.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod(Int32 type)
        {
            switch (type)
            {
                case 1: return EFTVerificationMethod.MagneticStripe;
                case 2: return EFTVerificationMethod.OnlinePIN;
                case 4: return EFTVerificationMethod.CNP;
                default: return EFTVerificationMethod.Unknown;
            }
        }
    }
}
