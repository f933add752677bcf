/*
 * Builds a printable EFT receipt from the payment device's print data, one line at a time.
 * ProcessReceipt works through sections in a fixed order: copy heading, card acceptor name and
 * address, receipt, reference and message numbers, date and time, merchant and terminal ids, card
 * details chosen by the runtime type of the card data, capture method, transaction type, amounts,
 * outcome, verification method, signature block, credit or debit wording, outcome text and chip
 * data. Each optional field appears only when its PrintRequirement is above zero. Every line
 * passes through ReceiptService.CreateLine, which appends it to the returned Receipt and to a
 * running text that is logged at the end. The private Get helpers turn the numeric codes in the
 * data into printed labels.
 */
using MelveDex.Core;
using ZalnoNex;
using System;
using MelveDex.Domain.EFT;
using MelveDex.Plugin;
using MelveDex.Domain;

namespace MelveDex.Plugin.Velletix.Standard
{
    /// <summary>
    /// The class has no fields. ProcessReceipt keeps all its working state in locals, so one call
    /// cannot affect another through this class.
    /// </summary>
    internal class ReceiptParsing
    {

        /// <summary>
        /// Lines are added to returnReceipt and also gathered in receiptContents, which is only
        /// used for the debug log. data.ReceiptData must be a ZalnoNex.Data, because the
        /// direct cast throws an InvalidCastException for any other type.
        /// </summary>
        public static MelveDex.Domain.EFT.Receipt ProcessReceipt(ZalnoNex.PrintDataContainer data, int receiptWidth, ReceiptType receiptType, PluginLogger pluginLogger)
        {
            // If ReceiptData is null, the cast yields null and the first member access below
            // throws. CardAcceptor, Acquirer, Timestamp, Payment and Outcome are also read without
            // null checks, so each must be set.
            ZalnoNex.Data velletixData = (ZalnoNex.Data)data.ReceiptData;
            string receiptContents = string.Empty;
            string emptyLine = string.Empty;
            // centreLine never changes. It is passed as the extra CreateLine argument only for the
            // heading, the acceptor name, the total, the outcome, the verification method, the
            // signature rule and one blank line. Every other call omits it.
            bool centreLine = true;
            MelveDex.Domain.EFT.Receipt returnReceipt = new MelveDex.Domain.EFT.Receipt(receiptType);
            // GetMandatory is true only for requirement 2 or 5. A requirement of 1 still prints
            // the heading, because the test below is > 0, but leaves the receipt non-mandatory. A
            // requirement of 0 skips the heading and is not mandatory.
            returnReceipt.Mandatory = GetMandatory(data.ReceiptTypePrintRequirement);

            // GetReceiptType reads data.ReceiptType, not the receiptType parameter. An
            // unrecognised code returns an empty label, so a positive requirement with an unknown
            // type still adds a blank heading line.
            if (data.ReceiptTypePrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine("", GetReceiptType(data), "", receiptWidth), ref returnReceipt, ref receiptContents, centreLine);

            // Section separators like this one are written unconditionally. A receipt whose
            // requirements are all zero still contains these blank lines and the credit or debit
            // sentence.
            ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);

            // The name and each address part are tested separately, so a part with a requirement
            // of 0 is dropped without leaving a gap. Only the name line is passed centreLine.
            if (velletixData.CardAcceptor.NamePrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine(velletixData.CardAcceptor.Name, "", receiptWidth), ref returnReceipt, ref receiptContents, centreLine);

            if (velletixData.CardAcceptor.Address1PrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine(velletixData.CardAcceptor.Address1, "", receiptWidth), ref returnReceipt, ref receiptContents);

            if (velletixData.CardAcceptor.Address2PrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine(velletixData.CardAcceptor.Address2, "", receiptWidth), ref returnReceipt, ref receiptContents);

            if (velletixData.CardAcceptor.Address3PrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine(velletixData.CardAcceptor.Address3, "", receiptWidth), ref returnReceipt, ref receiptContents);

            if (velletixData.CardAcceptor.TownCityPrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine(velletixData.CardAcceptor.TownCity, "", receiptWidth), ref returnReceipt, ref receiptContents);

            if (velletixData.CardAcceptor.CountyStatePrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine(velletixData.CardAcceptor.CountyState, "", receiptWidth), ref returnReceipt, ref receiptContents);

            if (velletixData.CardAcceptor.PostZipCodePrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine(velletixData.CardAcceptor.PostZipCode, "", receiptWidth), ref returnReceipt, ref receiptContents);

            if (velletixData.CardAcceptor.CountryNamePrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine(velletixData.CardAcceptor.CountryName, "", receiptWidth), ref returnReceipt, ref receiptContents);

            ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);

            // The number and reference fields are printed with short text labels prepended to
            // their values.
            if (velletixData.CardAcceptor.ReceiptNumberPrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine("REC NO: " + velletixData.CardAcceptor.ReceiptNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);

            if (velletixData.CardAcceptor.ReferencePrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine("REF: " + velletixData.CardAcceptor.Reference, "", receiptWidth), ref returnReceipt, ref receiptContents);

            if (velletixData.Acquirer.MessageNumberPrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine("MSG NO: " + velletixData.Acquirer.MessageNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);

            ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);

            // Date and time share one line and print only when both requirements are positive. If
            // only the date is required, neither is printed.
            if (velletixData.Timestamp.DateOfPaymentPrintRequirement > 0 && velletixData.Timestamp.TimeOfPaymentPrintRequirement > 0)
            {
                string dateAndTime = velletixData.Timestamp.DateOfPayment + " " + velletixData.Timestamp.TimeOfPayment;
                ReceiptService.CreateLine(ReceiptService.AlignLine("", dateAndTime, "", receiptWidth), ref returnReceipt, ref receiptContents);
            }

            ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);

            // The merchant and terminal ids are printed together or not at all, as two lines. The
            // label goes first and the value second, in the two-part AlignLine form.
            if (velletixData.Acquirer.TerminalIdPrintRequirement > 0 && velletixData.Acquirer.CardAcceptorNumberPrintRequirement > 0)
            {
                ReceiptService.CreateLine(ReceiptService.AlignLine
                    ("MID: ", velletixData.Acquirer.CardAcceptorNumber, receiptWidth), ref returnReceipt, ref receiptContents);
                ReceiptService.CreateLine(ReceiptService.AlignLine
                    ("TID: ", velletixData.Acquirer.TerminalId, receiptWidth), ref returnReceipt, ref receiptContents);
            }

            ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);



            // Each card-details block below is its own type test on the same object, not an
            // else-if chain. If CardDetails is null or of none of these types, no card lines are
            // printed.
            if (velletixData.CardDetails is ZalnoNex.IntegratedCircuitCardDetails icc)
            {
                if(icc.PrimaryAccountNumberPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(icc.PrimaryAccountNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    

                if (icc.ApplicationLabelPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(icc.ApplicationLabel, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }

                if (icc.ApplicationIdentifierPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(icc.ApplicationIdentifier, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }

                // The expiry and effective dates share one line using the three-part AlignLine.
                // Both requirements must be positive, and unlike the surrounding fields no blank
                // line follows.
                if (icc.ApplicationExpirationDatePrintRequirement > 0 && icc.ApplicationEffectiveDatePrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine
                        ("APP EXP: " + icc.ApplicationExpirationDate, "", "APP EFF: " + icc.ApplicationEffectiveDate, receiptWidth), ref returnReceipt, ref receiptContents);
                    
                }

                if (icc.ApplicationPrimaryAccountNumberSequenceNumberPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine
                        ("APP SEQ: " + icc.ApplicationPrimaryAccountNumberSequenceNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                    

                }
                    
            }

            // Swipe and keyed cards print the account number and the expiry date without labels.
            // Account-on-file, fallback and contactless stripe cards print only the account
            // number.
            if (velletixData.CardDetails is ZalnoNex.SwipeCardDetails swp)
            {
                if (swp.PrimaryAccountNumberPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(swp.PrimaryAccountNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    

                if (swp.ExpiryDatePrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(swp.ExpiryDate, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    
            }

            if (velletixData.CardDetails is ZalnoNex.KeyedCardDetails key)
            {
                if (key.PrimaryAccountNumberPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(key.PrimaryAccountNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    
                if (key.ExpiryDatePrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(key.ExpiryDate, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    
            }

            if (velletixData.CardDetails is ZalnoNex.AccountOnFileCardDetails aof)
            {
                if (aof.PrimaryAccountNumberPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(aof.PrimaryAccountNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    
            }

            if (velletixData.CardDetails is ZalnoNex.IntegratedCircuitCardFallbackToSwipeCardDetails fs)
            {
                if (fs.PrimaryAccountNumberPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(fs.PrimaryAccountNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    
            }

            // Contactless EMV cards repeat the chip block's fields, conditions and layout.
            if (velletixData.CardDetails is ZalnoNex.ContactlessEmvCardDetails ce)
            {
                if (ce.PrimaryAccountNumberPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(ce.PrimaryAccountNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    

                if (ce.ApplicationLabelPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(ce.ApplicationLabel, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    

                if (ce.ApplicationIdentifierPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(ce.ApplicationIdentifier, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    

                if (ce.ApplicationExpirationDatePrintRequirement > 0 && ce.ApplicationEffectiveDatePrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine
                        ("APP EXP: " + ce.ApplicationExpirationDate, "", "APP EFF: " + ce.ApplicationEffectiveDate, receiptWidth), ref returnReceipt, ref receiptContents);
                    
                }

                if (ce.ApplicationPrimaryAccountNumberSequenceNumberPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine
                        ("APP SEQ: " + ce.ApplicationPrimaryAccountNumberSequenceNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    
            }

            if (velletixData.CardDetails is ZalnoNex.ContactlessMagneticStripeDataCardDetails cm)
            {
                if(cm.PrimaryAccountNumberPrintRequirement > 0)
                {
                    ReceiptService.CreateLine(ReceiptService.AlignLine(cm.PrimaryAccountNumber, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                }
                    
            }

            // GetCaptureMethod returns an empty string for codes outside 1 to 6. A positive
            // requirement with an unknown source therefore writes an empty line and then the blank
            // separator.
            if (velletixData.Payment.TransactionSourcePrintRequirement > 0)
            {
                ReceiptService.CreateLine(ReceiptService.AlignLine(GetCaptureMethod(velletixData.Payment.TransactionSource), "", receiptWidth), ref returnReceipt, ref receiptContents);
                ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
            }


            // For example, TransactionType 2 prints "Sale With Cashback". A code outside 0 to 6
            // prints an empty line.
            if (velletixData.Payment.TransactionTypePrintRequirement > 0)
            {
                ReceiptService.CreateLine(ReceiptService.AlignLine(
                    GetAuthorizationType(velletixData.Payment.TransactionType), "", receiptWidth), ref returnReceipt, ref receiptContents);
                ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
            }
                

            // Amounts are printed exactly as the data holds them, with the label on the left.
            // Nothing is summed or formatted here, so TOTAL shows CardAcceptorTotalAmount whether
            // or not it equals the lines above it.
            if (velletixData.Payment.CardAcceptorPaymentAmountPrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine("AMOUNT:", velletixData.Payment.CardAcceptorPaymentAmount, receiptWidth), ref returnReceipt, ref receiptContents);

            if (velletixData.Payment.CardAcceptorCashbackAmountPrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine("CASHBACK:", velletixData.Payment.CardAcceptorCashbackAmount, receiptWidth), ref returnReceipt, ref receiptContents);

            if (velletixData.Payment.CardAcceptorGratuityAmountPrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine("GRATUITY:", velletixData.Payment.CardAcceptorGratuityAmount, receiptWidth), ref returnReceipt, ref receiptContents);

            // TOTAL is the only amount that is centred and followed by a blank line.
            if (velletixData.Payment.CardAcceptorTotalAmountPrintRequirement > 0)
            {
                ReceiptService.CreateLine(ReceiptService.AlignLine
                    ("TOTAL:", velletixData.Payment.CardAcceptorTotalAmount, receiptWidth), ref returnReceipt, ref receiptContents, centreLine);
                ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
            }
                

            // Outcome codes other than 1 to 4 print "UNKNOWN".
            if (velletixData.Outcome.TransactionOutcomePrintRequirement > 0)
                ReceiptService.CreateLine(ReceiptService.AlignLine("", GetTransactionOutcome(velletixData.Outcome.TransactionOutcome), "", receiptWidth), ref returnReceipt, ref receiptContents, centreLine);

            // The verification line needs outcome 1 (APPROVED) as well as its own requirement. A
            // declined, voided or cancelled receipt therefore never shows it.
            if (velletixData.CardholderVerificationMethodPrintRequirement > 0 && velletixData.Outcome.TransactionOutcome == 1)
            {
                ReceiptService.CreateLine(ReceiptService.AlignLine("", 
                    GetVerificationMethod(velletixData.CardholderVerificationMethod, receiptType), "", receiptWidth), ref returnReceipt, ref receiptContents, centreLine);
                ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
            }
                
            // This tests the receiptType parameter, not data.ReceiptType. It adds four blank lines
            // and then a rule of underscores as wide as the receipt; a width of 40 gives 40
            // underscores.
            if (velletixData.SignatureBlock && receiptType == MelveDex.Domain.EFT.ReceiptType.Customer)
            {
                ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);                
                ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                ReceiptService.CreateLine(ReceiptService.AlignLine
                    ("", new string('_', receiptWidth), "", receiptWidth), ref returnReceipt, ref receiptContents, centreLine);
            }


            // This is the only blank line passed centreLine.
            ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents, centreLine);
            

            // This wording is written on every receipt and goes straight to CreateLine without
            // AlignLine. TransactionType 1 gives the credit sentence; any other value, including
            // unknown codes, gives the debit sentence.
            if(velletixData.Payment.TransactionType == 1)
                ReceiptService.CreateLine("Please credit my account with total shown", ref returnReceipt, ref receiptContents);

            else
                ReceiptService.CreateLine("Please debit my account with total shown", ref returnReceipt, ref receiptContents);
                

            // The device's outcome text is framed by a blank line above and below.
            if (velletixData.Outcome.TextMessagePrintRequirement > 0)
            {
                ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
                ReceiptService.CreateLine(ReceiptService.AlignLine(velletixData.Outcome.TextMessage, "", receiptWidth), ref returnReceipt, ref receiptContents);
                ReceiptService.CreateLine(emptyLine, ref returnReceipt, ref receiptContents);
            }

            // The chip cryptogram lines come after the outcome text, so the card type is tested
            // again here. No blank lines separate the CID, TVR, TSI and CVMR lines.
            if (velletixData.CardDetails is ZalnoNex.IntegratedCircuitCardDetails icc2)
            {
                if (icc2.CryptogramInformationDataPrintRequirement > 0)
                    ReceiptService.CreateLine(ReceiptService.AlignLine("CID: " + icc2.CryptogramInformationData, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    

                if (icc2.TerminalVerificationResultPrintRequirement > 0)
                    ReceiptService.CreateLine(ReceiptService.AlignLine("TVR: " + icc2.TerminalVerificationResult, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    

                if (icc2.TransactionStatusInformationPrintRequirement > 0)
                    ReceiptService.CreateLine(ReceiptService.AlignLine("TSI: " + icc2.TransactionStatusInformation, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    

                if (icc2.CardholderVerificationMethodResultPrintRequirement > 0)
                    ReceiptService.CreateLine(ReceiptService.AlignLine("CVMR: " + icc2.CardholderVerificationMethodResult, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    
            }

            // Contactless EMV cards print the same four chip lines under the same conditions.
            if (velletixData.CardDetails is ZalnoNex.ContactlessEmvCardDetails ce2)
            {
                if (ce2.CryptogramInformationDataPrintRequirement > 0)
                    ReceiptService.CreateLine(ReceiptService.AlignLine("CID: " + ce2.CryptogramInformationData, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    

                if (ce2.TerminalVerificationResultPrintRequirement > 0)
                    ReceiptService.CreateLine(ReceiptService.AlignLine("TVR: " + ce2.TerminalVerificationResult, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    

                if (ce2.TransactionStatusInformationPrintRequirement > 0)
                    ReceiptService.CreateLine(ReceiptService.AlignLine("TSI: " + ce2.TransactionStatusInformation, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    

                if (ce2.CardholderVerificationMethodResultPrintRequirement > 0)
                    ReceiptService.CreateLine(ReceiptService.AlignLine("CVMR: " + ce2.CardholderVerificationMethodResult, "", receiptWidth), ref returnReceipt, ref receiptContents);
                    
            }

            // The log receives the same text that was appended to the receipt, as one entry per
            // call.
            pluginLogger.Log(LoggingLevel.DEBUG, "Receipt: \n" + receiptContents);
                
            return returnReceipt;
        }



        /// <summary>
        /// Only 2 and 5 count as mandatory. Every other value, including 1, 3, 4 and negatives,
        /// returns false.
        /// </summary>
        private static bool GetMandatory(int printRequirement)
        {
            if (printRequirement == 2 || printRequirement == 5)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Codes involving a signature (2, 8, 5, 7, 11) depend on the receipt type: the customer
        /// copy asks for a signature and the other copy reports it verified. For example, code 7 on
        /// a customer copy returns "PIN VERIFIED\nPlease Sign Below", which puts a line break
        /// inside one CreateLine call. Unknown codes return an empty string, which prints as a
        /// centred blank line.
        /// </summary>
        private static string GetVerificationMethod(int verification, ReceiptType receiptType)
        {
            switch (verification)
            {
                case 1:
                case 9:
                    return "NO CVM";
                case 2:
                case 8:
                    if(receiptType == ReceiptType.Customer)
                    {
                        return "Please Sign Below";
                    }
                    return "SIGNATURE VERIFIED";
                case 3:
                case 4:
                case 6:
                    return "PIN VERIFIED";
                case 5:
                case 7:
                case 11:
                    if (receiptType == ReceiptType.Customer)
                    {
                        return "PIN VERIFIED\nPlease Sign Below";
                    }
                    return "PIN & SIGNATURE VERIFIED";
                case 10:
                    return "CONSUMER DEVICE VERIFIED";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Code 1 also decides, in ProcessReceipt, whether the verification line is printed.
        /// </summary>
        private static string GetTransactionOutcome(int transactionOutcome)
        {
            switch (transactionOutcome)
            {
                case 1:
                    return "APPROVED";
                case 2:
                    return "DECLINED";
                case 3:
                    return "VOIDED";
                case 4:
                    return "CANCELLED";
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// This compares against long literals. 1 gives the cardholder heading, 2 the merchant
        /// heading, and anything else an empty label. The result is independent of the receiptType
        /// parameter.
        /// </summary>
        private static string GetReceiptType(ZalnoNex.PrintDataContainer data)
        {
            if (data.ReceiptType == 1L)
                return "*** CARDHOLDER COPY ***";
            else if (data.ReceiptType == 2L)
                return "*** MERCHANT COPY ***";
            else
                return "";
        }

        /// <summary>
        /// Codes 1 to 6 have labels. Any other code returns an empty string, not an error.
        /// </summary>
        private static string GetCaptureMethod(int transactionSource)
        {
            switch (transactionSource)
            {
                case 1:
                    return "ICC";
                case 2:
                    return "ICC FALLBACK TO SWIPE";
                case 3:
                    return "SWIPE";
                case 4:
                    return "KEYED";
                case 5:
                    return "Contactless EMV";
                case 6:
                    return "Contactless Magnetic Stripe Data";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Code 1 gives REFUND, the same value that switches the receipt to credit wording. Codes
        /// outside 0 to 6 return an empty string.
        /// </summary>
        private static string GetAuthorizationType(int authType)
        {
            switch (authType)
            {
                case 0:
                    return "SALE";
                case 1:
                    return "REFUND";
                case 2:
                    return "Sale With Cashback";
                case 3:
                    return "Cash Advance";
                case 4:
                    return "Account Verification";
                case 5:
                    return "Sale Maximum Amount";
                case 6:
                    return "Sale Completion";
                default:
                    return String.Empty;
            }
        }
    }
}
