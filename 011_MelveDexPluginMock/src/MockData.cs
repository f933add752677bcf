/*
 * Builds canned payment-terminal results for a mock plugin: transaction responses for sale, refund
 * and void requests, reader scan results, and printable receipts. Each transaction builder fills
 * in identifiers and a fresh card object. The refund and void builders also attach receipts
 * rendered from the request. Each then hands the response to AddAmountSpecificDetails, which
 * treats the exact total amount as a selector for an authorization outcome, an input prompt, or a
 * thrown EFT or EA exception. The receipt builders stand alone and read from the request at most
 * its amounts, its transaction id and its original ids. No state is kept between calls: times come
 * from the local clock and each EFT transaction id from a newly created random generator.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.Mock
{
  /// <summary>
  /// Static class with no fields. Every response, card, list and receipt it returns is constructed
  /// during the call, so a caller may change what it gets back without affecting later calls.
  /// MockCard being a property rather than a stored instance is what keeps this true for card
  /// details too.
  /// </summary>
  static class MockData
  {
    /// <summary>
    /// Response for a plain sale-style request. It echoes the request's TransactionId and
    /// TokenData, stamps a random four-digit EFT id, the current time and a fixed auth code, and
    /// attaches no receipts. The final status, and whether the method returns at all, is decided by
    /// the total amount in AddAmountSpecificDetails. Any exception thrown there reaches the caller
    /// unchanged.
    /// </summary>
    public static TransactionResponse GetBaseTransactionResponse(BaseRequest request)
    {
      // TransactionDateTime is the UTC instant formatted with the current culture's default date
      // and time pattern, so its text layout depends on the machine's culture and it carries no
      // time-zone marker.
      var response = new TransactionResponse(request)
      {
        Ids = new TransactionIdentification()
        {
          TransactionId = request.TransactionId,
          EFTTransactionId = GenerateEFTTransactionId(),
          TransactionDateTime = DateTime.Now.ToUniversalTime().ToString(),
          AuthCode = "191078",
        },
        CardDetails = MockCard,
        TokenData = request.TokenData
      };

      // This must run after the initializer. The 92.01 case writes into CardDetails, which at this
      // point is the card assigned above. Every case also reads the total amount from the response
      // that was just constructed.
      AddAmountSpecificDetails(ref response);

      // Reached only when the amount matched none of the throwing cases, 101.01 to 101.10 and
      // 102.01 to 102.12.
      return response;
    }

    /// <summary>
    /// Refund variant: the same ids and card as the sale response, plus a merchant receipt and a
    /// refund customer receipt. Both receipts are rendered from the request before the amount
    /// switch runs, so they show the request's figures. For example, with a total of 91.01 the
    /// receipts still read 91.01 and the request's tip, while the returned response ends with a
    /// total of 100.00 and a tip of 8.99.
    /// </summary>
    public static TransactionResponse GetRefundTransactionResponse(RefundRequest refundRequest)
    {
      // Unlike the sale builder, this one does not copy TokenData from the request onto the
      // response.
      var response = new TransactionResponse(refundRequest)
      {
        Ids = new TransactionIdentification()
        {
          TransactionId = refundRequest.TransactionId,
          EFTTransactionId = GenerateEFTTransactionId(),
          TransactionDateTime = DateTime.Now.ToUniversalTime().ToString(),
          AuthCode = "191078"
        },
        CardDetails = MockCard,
        MerchantReceipt = CreateMockMerchantReceipt(refundRequest),
        CustomerReceipt = CreateMockRefundCustomerReceipt(refundRequest)
      };
      // The receipts above are already finished strings. If the amount selects a throwing case,
      // they are discarded together with the response, and the caller gets only the exception.
      AddAmountSpecificDetails(ref response);
      // The returned response carries both receipts and the status fields chosen by the amount.
      return response;
    }

    /// <summary>
    /// Void variant. It sets no AuthCode in Ids and attaches only a customer receipt, whose auth
    /// line comes from the void request's original EFT transaction id. The amount switch still
    /// applies: a void with total 103.01 returns Declined, and one with total 101.05 throws an
    /// EFTException with the Timeout code.
    /// </summary>
    public static TransactionResponse GetVoidTransactionResponse(VoidRequest voidRequest)
    {
      // The customer receipt is built inside this initializer, before AddAmountSpecificDetails, so
      // it reflects the request's amounts and not any change the switch makes.
      var response = new TransactionResponse(voidRequest)
      {
        Ids = new TransactionIdentification()
        {
          TransactionId = voidRequest.TransactionId,
          EFTTransactionId = GenerateEFTTransactionId(),
          TransactionDateTime = DateTime.Now.ToUniversalTime().ToString(),
        },
        CardDetails = MockCard,
        CustomerReceipt = CreateMockVoidCustomerReceipt(voidRequest)
      };

      // Same amount rules as sale and refund, so callers can drive void outcomes with the same
      // totals.
      AddAmountSpecificDetails(ref response);

      // No merchant receipt is attached on this path, so MerchantReceipt keeps whatever the
      // TransactionResponse constructor gives it.
      return response;
    }

    /// <summary>
    /// Returns one fixed Data string for each known read type and echoes ReadType back. An unknown
    /// type does not throw: it falls to the default branch and returns an ordinary response whose
    /// Data holds an error text, so callers must inspect Data to notice it.
    /// </summary>
    public static ReaderResponse GetReaderResponse(ReaderRequest request)
    {
      // ReadType is set before the switch, so it is present on every path, including the
      // unknown-type path.
      var response = new ReaderResponse
      {
        ReadType = request.ReadType
      };
      // Each known case returns the same literal on every call, so results can be compared by
      // simple string equality.
      switch (request.ReadType)
      {
        // The barcode payload is returned as stored; nothing here decodes or validates it.
        case ReadType.Barcode:
          // The literal is passed through untouched and is not tied to anything else in this
          // class.
          response.Data = "R2l2ZSBhIG1hbiBhIHByb2dyYW0sIGZydXN0cmF0ZSBoaW0gZm9yIGEgZGF5LiBUZWFjaCBhIG1hbiB0byBwcm9ncmFtLCBmcnVzdHJhdGUgaGltIGZvciBhIGxpZmV0aW1lLg==";
          break;

        // The RFID payload is plain text; it is not parsed into a number here.
        case ReadType.RFID:
          response.Data = "3.14159265358979323846264338327950288419716939937510";
          break;

        // The QR code payload is likewise returned as an opaque string.
        case ReadType.QRCode:
          response.Data = "6F68206865792C20796F7520666F756E64206D6521";
          break;

        // The MSR payload is a short digit string, also returned as-is.
        case ReadType.MSR:
          response.Data = "027084886160";
          break;
        // Any ReadType value not listed above lands here, including values cast from integers
        // outside the named members.
        default:
          // An error is signalled only through this text, with no status field or exception, so
          // callers that ignore Data will treat it as a successful read.
          response.Data = "Error: Unknown read type";
          break;
      }
      // The same response object created above is returned on every path.
      return response;
    }

    /// <summary>
    /// Selects an outcome from the exact total amount; any amount not listed is approved. Matching
    /// uses decimal equality, which ignores trailing zeros, so a total of 91.010 matches the 91.01
    /// case while 91.011 falls to default. The groups are: 91.xx and 92.xx alter amounts or card
    /// data, 93.xx return prompts that wait for input, 101.xx throw EFT errors, 102.xx throw EA
    /// errors, and 103.xx set plain statuses.
    /// </summary>
    static void AddAmountSpecificDetails(ref TransactionResponse response)
    {
      // The total is read from the response, so the outcome follows whatever amount the
      // TransactionResponse constructor placed there from the request.
      switch (response.AmountBreakdown.TotalAmount)
      {
        // This is the only case that changes amounts. The tip is added on top of the incoming
        // total, so 91.01 becomes 91.01 + 8.99 = 100.00. TipAmount is then set to 8.99, replacing
        // any tip the request had rather than adding to it.
        case 91.01M:
          response.AuthorizationStatus = AuthorizationStatus.Approved;
          response.VerificationMethod = EFTVerificationMethod.None;
          response.ResultCode = ResultCode.Success;
          // This is the only approved case that sets an EftMessage. The other approvals, 103.04 to
          // 103.09 and default, leave the message as the constructor left it.
          response.EftMessage = "Tip Added on Terminal";
          // The order of these two lines does not matter, because the total is raised by the
          // constant and not by reading the new TipAmount.
          response.AmountBreakdown.TotalAmount += 8.99M;
          response.AmountBreakdown.TipAmount = 8.99M;
          break;

        // This is the only case that sets TenderType and the only one that rewrites card fields.
        // It leaves the authorization Pending with a Success result. MockCard hands out a new
        // object each time, so these edits affect only this response. The expiry here is in
        // month/year form, while MockCard uses a full date string, so callers may see either
        // format.
        case 92.01M:
          response.TenderType = TenderType.EBT;
          response.AuthorizationStatus = AuthorizationStatus.Pending;
          response.ResultCode = ResultCode.Success;
          response.CardDetails.CardIssuerId = "81"; //WIC
          response.CardDetails.CardIssuer = "TestCardIssuer";
          response.CardDetails.CardNumber = "92086014121806902";
          response.CardDetails.CardExpiryDate = "12/34";
          response.VerificationMethod = EFTVerificationMethod.CNP;
          break;

        // A single Decimal TotalAmount confirmation is requested, while ResultCode is
        // CashBackConfirmationNeeded. EftMessage is set explicitly to an empty string rather than
        // left unset.
        case 93.01M:
          response.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
          response.VerificationMethod = EFTVerificationMethod.None;
          response.ResultCode = ResultCode.CashBackConfirmationNeeded;
          response.EftMessage = string.Empty;
          response.VerificationInfo = new List<Verification>()
          {
            new Verification()
            {
              // The Decimal data type tells the caller to answer with a numeric amount.
              DataType = DataType.Decimal,
              VerificationType = VerificationType.TotalAmount,
              DisplayText = "Please verify total amount",
            }
          };
          break;

        // Signature prompt with one Bool entry. EftMessage repeats the ResultCode name as text.
        case 93.02M:
          response.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
          response.VerificationMethod = EFTVerificationMethod.None;
          response.ResultCode = ResultCode.SignatureVerificationNeeded;
          response.EftMessage = "SignatureVerificationNeeded";
          response.VerificationInfo = new List<Verification>()
          {
            new Verification()
            {
              // Bool here means the caller answers yes or no rather than supplying signature data.
              DataType = DataType.Bool,
              VerificationType = VerificationType.Signature,
              DisplayText = "Please verify signature",
            }
          };
          break;

        // A combined prompt with three entries in this order: total amount as Decimal, signature
        // as Bool, and last four card digits as Int. ResultCode, message and verification method
        // equal those of 93.01, so callers can tell the two apart only by the VerificationInfo
        // contents.
        case 93.03M:
          response.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
          response.VerificationMethod = EFTVerificationMethod.None;
          response.ResultCode = ResultCode.CashBackConfirmationNeeded;
          response.EftMessage = string.Empty;
          response.VerificationInfo = new List<Verification>()
          {
            new Verification()
            {
              // The order of these entries is the order callers receive them in the list.
              DataType = DataType.Decimal,
              VerificationType = VerificationType.TotalAmount,
              DisplayText = "Please verify total amount",
            },
            new Verification()
            {
              DataType = DataType.Bool,
              VerificationType = VerificationType.Signature,
              DisplayText = "Please verify signature",
            },
            new Verification()
            {
              DataType = DataType.Int,
              VerificationType = VerificationType.CardData,
              DisplayText = "Please verify last 4 digits of card",
            }
          };
          break;

        // A carousel prompt with three choices keyed 1 to 3. The verification method is
        // OfflinePIN while the result code is CashBackConfirmationNeeded.
        case 93.04M:
          // Unlike the other 93.xx prompts, this one reports a verification method other than
          // None.
          response.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
          response.VerificationMethod = EFTVerificationMethod.OfflinePIN;
          response.ResultCode = ResultCode.CashBackConfirmationNeeded;
          response.EftMessage = string.Empty;
          response.VerificationInfo = new List<Verification>()
          {
            new Verification()
            {
              // The answer type is Int, so the reply is expected to be one of the AcceptedValue
              // keys rather than a label's text.
              DataType = DataType.Int,
              VerificationType = VerificationType.SingleSelection,
              DisplayText = "Please select a freebie with your purchase",
              AcceptedValues = new List<AcceptedValue>()
              {
                new AcceptedValue(1, "Hello Kitty keychain"),
                new AcceptedValue(2, "Spider Man Yo-Yo"),
                new AcceptedValue(3, "1.7g Uranium-235")
              }
            }
          };
          break;

        // Cases 101.01 to 101.10 each throw an EFTException with a different error code, and no
        // response field is set first. The message embeds the amount. For example, a total of
        // 101.01 throws InvalidOperation with the text "EFTException thrown for amount 101.01",
        // with the decimal separator depending on the current culture.
        case 101.01M:
          throw new EFTException(EFTException.EFTErrorCode.InvalidOperation, $"EFTException thrown for amount {response.AmountBreakdown.TotalAmount}");
        // This is the only case that attaches an inner exception: an ArgumentException whose
        // parameter name is ParamName.TotalAmount.
        case 101.02M:
          ArgumentException argumentException = new ArgumentException("Amount exception thrown", ParamName.TotalAmount.ToString());
          throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, $"EFTException thrown for amount {response.AmountBreakdown.TotalAmount}", argumentException);
        // Connection-level failures, 101.03 and 101.05, use the same exception type as argument
        // and session errors; callers must branch on the error code.
        case 101.03M:
          throw new EFTException(EFTException.EFTErrorCode.HostConnection, $"EFTException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 101.04M:
          throw new EFTException(EFTException.EFTErrorCode.SessionAlreadyStarted, $"EFTException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 101.05M:
          throw new EFTException(EFTException.EFTErrorCode.Timeout, $"EFTException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 101.06M:
          throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, $"EFTException thrown for amount {response.AmountBreakdown.TotalAmount}");
        // This is the only amount that throws the EFTArgumentException subtype; it carries
        // ParamName.TotalAmount.
        case 101.07M:
          throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, $"ArgumentException thrown for amount {response.AmountBreakdown.TotalAmount}");
        // Cases 101.08 to 101.10 report data problems (missing, unexpected and corrupted) through
        // the plain EFTException type and differ only in error code and in the amount embedded in
        // the message.
        case 101.08M:
          throw new EFTException(EFTException.EFTErrorCode.DataMissing, $"ArgumentException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 101.09M:
          throw new EFTException(EFTException.EFTErrorCode.UnexpectedDataReceived, $"ArgumentException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 101.10M:
          throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, $"ArgumentException thrown for amount {response.AmountBreakdown.TotalAmount}");
        // Cases 102.01 to 102.12 switch to EAException, one case per EA error code listed here.
        // Each message embeds the amount the same way as the 101.xx cases.
        case 102.01M:
          throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.02M:
          throw new EAException(EAException.EAErrorCode.TerminalNotFound, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.03M:
          throw new EAException(EAException.EAErrorCode.MissingInformation, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.04M:
          throw new EAException(EAException.EAErrorCode.DeviceIsBusy, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.05M:
          throw new EAException(EAException.EAErrorCode.CouldNotParseData, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.06M:
          throw new EAException(EAException.EAErrorCode.FailedToConnect, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.07M:
          throw new EAException(EAException.EAErrorCode.Authentication, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.08M:
          throw new EAException(EAException.EAErrorCode.CommunicationFailure, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.09M:
          throw new EAException(EAException.EAErrorCode.CouldNotConnectWithHostThroughTerminal, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.10M:
          throw new EAException(EAException.EAErrorCode.SessionInProgress, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.11M:
          throw new EAException(EAException.EAErrorCode.PairingCodeMismatch, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");
        case 102.12M:
          throw new EAException(EAException.EAErrorCode.ConfigurationError, $"EAException thrown for amount {response.AmountBreakdown.TotalAmount}");

        // The 103.xx cases set status fields only and return normally. This one is a decline
        // reported with ResultCode.Success, so callers must read AuthorizationStatus, not
        // ResultCode, to see that the authorization failed.
        case 103.01M:
          response.AuthorizationStatus = AuthorizationStatus.Declined;
          response.VerificationMethod = EFTVerificationMethod.None;
          response.ResultCode = ResultCode.Success;
          break;


        // Status None with a Success result; no message is set, so EftMessage keeps its
        // constructor value.
        case 103.02M:
          response.AuthorizationStatus = AuthorizationStatus.None;
          response.VerificationMethod = EFTVerificationMethod.None;
          response.ResultCode = ResultCode.Success;
          break;

        // A cancellation is also reported with ResultCode.Success and no message or
        // VerificationInfo.
        case 103.03M:
          response.AuthorizationStatus = AuthorizationStatus.Cancelled;
          response.VerificationMethod = EFTVerificationMethod.None;
          response.ResultCode = ResultCode.Success;
          break;



        // Cases 103.04 to 103.09 are approvals that differ only in VerificationMethod:
        // MagneticStripe, None, OfflinePIN, MagneticStripeAndSignature for both 103.07 and 103.08,
        // and Unknown.
        case 103.04M:
          response.AuthorizationStatus = AuthorizationStatus.Approved;
          response.VerificationMethod = EFTVerificationMethod.MagneticStripe;
          response.ResultCode = ResultCode.Success;
          break;

        case 103.05M:
          response.AuthorizationStatus = AuthorizationStatus.Approved;
          response.VerificationMethod = EFTVerificationMethod.None;
          response.ResultCode = ResultCode.Success;
          break;

        case 103.06M:
          response.AuthorizationStatus = AuthorizationStatus.Approved;
          response.VerificationMethod = EFTVerificationMethod.OfflinePIN;
          response.ResultCode = ResultCode.Success;
          break;

        case 103.07M:
          response.AuthorizationStatus = AuthorizationStatus.Approved;
          response.VerificationMethod = EFTVerificationMethod.MagneticStripeAndSignature;
          response.ResultCode = ResultCode.Success;
          break;

        case 103.08M:
          response.AuthorizationStatus = AuthorizationStatus.Approved;
          response.VerificationMethod = EFTVerificationMethod.MagneticStripeAndSignature;
          response.ResultCode = ResultCode.Success;
          break;

        // Unknown is used here together with an approval, so callers cannot assume Unknown means
        // failure.
        case 103.09M:
          response.AuthorizationStatus = AuthorizationStatus.Approved;
          response.VerificationMethod = EFTVerificationMethod.Unknown;
          response.ResultCode = ResultCode.Success;
          break;

        // This is the only branch returning TerminalOffline; it pairs ResultCode.Error with an
        // offline message.
        case 103.10M:
          response.AuthorizationStatus = AuthorizationStatus.TerminalOffline;
          response.VerificationMethod = EFTVerificationMethod.Unknown;
          response.ResultCode = ResultCode.Error;
          response.EftMessage = "Terminal is offline";
          break;

        // Here a surcharge is signalled only by the EftMessage text, with
        // ResultCode.CashBackConfirmationNeeded. 103.14 signals it by ResultCode.FurtherInformationNeeded and sets
        // no message.
        case 103.11M:
          response.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
          response.VerificationMethod = EFTVerificationMethod.Unknown;
          response.ResultCode = ResultCode.CashBackConfirmationNeeded;
          response.EftMessage = "SurchargeNeeded";
          break;

        // Cases 103.12 and 103.13 wait for input and echo the ResultCode name in EftMessage.
        // Unlike the 93.xx prompts, they leave VerificationInfo unset, so there is no Verification
        // entry to answer.
        case 103.12M:
          response.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
          response.VerificationMethod = EFTVerificationMethod.Unknown;
          response.ResultCode = ResultCode.SignatureVerificationNeeded;
          response.EftMessage = "SignatureVerificationNeeded";
          break;

        case 103.13M:
          response.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
          response.VerificationMethod = EFTVerificationMethod.Unknown;
          response.ResultCode = ResultCode.VoiceAuthenticationNeeded;
          response.EftMessage = "VoiceAuthenticationNeeded";
          break;

        // Waits for further information, with neither a message nor a VerificationInfo list.
        case 103.14M:
          response.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
          response.VerificationMethod = EFTVerificationMethod.Unknown;
          response.ResultCode = ResultCode.FurtherInformationNeeded;
          break;

        // Any total not listed, including zero and negative amounts, is approved with no
        // cardholder verification. For example, a total of 50.00 returns Approved, None and
        // Success.
        default:
          response.AuthorizationStatus = AuthorizationStatus.Approved;
          response.VerificationMethod = EFTVerificationMethod.None;
          response.ResultCode = ResultCode.Success;
          break;
      }
    }

    /// <summary>
    /// Produces the EFT transaction id written into every transaction response.
    /// </summary>
    static string GenerateEFTTransactionId()
    {
      // The upper bound of Random.Next is exclusive, so values run from 0 to 9998. The D4 format
      // pads with leading zeros, so 42 becomes "0042". The ids are random, not sequential, and
      // nothing prevents two responses from getting the same id.
      return new Random().Next(0, 9999).ToString("D4");
    }

    /****** CreateMockCustomerReceipt ******/
    public static Receipt CreateMockCustomerReceipt(BaseRequest request)
    {
      // Sale customer copy. The ClientID line uses the request's TransactionId, and the timestamp
      // line is the local time when the receipt is built, formatted in the current culture. The
      // remaining header, card, batch and footer lines are fixed text. Bare ReceiptLine entries
      // carry no text and act as spacing between sections.
      var receipt = new Receipt(ReceiptType.Customer)
      {
        Lines = new List<ReceiptLine>
        {
          new ReceiptLine()
          {
            // The Amount and Total lines both print TotalAmount, and the Tip line prints
            // TipAmount, all through decimal ToString in the current culture. The gratuity lines
            // multiply the total without rounding, so decimal scales add up: a total of 50.00
            // prints 10%=5.000, 15%=7.5000 and 20%=10.000.
            Line = " Mock EFT Test "
          },
          new ReceiptLine()
          {
            Line = " 123 ABC st "
          },
          new ReceiptLine()
          {
            Line = " ALPHARETTA, GA 30022 "
          },
          new ReceiptLine()
          {
            Line = " MID: 700000011018 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "TID: 001 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "ClientID: " + request.TransactionId
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = DateTime.Now.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " SALE "
          },
          new ReceiptLine()
          {
            Line = " Invoice: 42 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Payment Type: CREDIT "
          },
          new ReceiptLine()
          {
            Line = "MASTERCARD "
          },
          new ReceiptLine()
          {
            Line = "MAG STRIPE SWIPE "
          },
          new ReceiptLine()
          {
            Line = "************1612 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Auth Code: 191078 "
          },
          new ReceiptLine()
          {
            Line = "Result: CAPTURED "
          },
          new ReceiptLine()
          {
            Line = "CTroutD: 2776 "
          },
          new ReceiptLine()
          {
            Line = "Batch #: 0765 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "DESCRIPTION: Merchandise "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Amount: $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Tip: $ " + request.AmountBreakdown.TipAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Total: USD $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Gratuity Guidelines: "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "10%=" + (request.AmountBreakdown.TotalAmount * 0.1M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "15%=" + (request.AmountBreakdown.TotalAmount * 0.15M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "20%=" + (request.AmountBreakdown.TotalAmount * 0.2M)
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "x "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " No Refunds "
          },
          new ReceiptLine()
          {
            Line = " Store Credit Only "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Customer Copy "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
        },
        AdditionalData = new List<object>()
        {
            new Tags() { Id = "EMV_TAG_4F", Value = "A000000025010801" },
            new Tags() { Id = "EMV_TAG_50", Value = "AMERICAN EXPRESS" },
            new Tags() { Id = "EMV_TAG_5F2A", Value = "0840" },
            new Tags() { Id = "EMV_TAG_5F34", Value = "00" },
            new Tags() { Id = "EMV_TAG_82", Value = "3C00" },
            new Tags() { Id = "EMV_TAG_8A", Value = "00" },
            new Tags() { Id = "EMV_TAG_95", Value = "0000008000" },
            new Tags() { Id = "EMV_TAG_9A", Value = "151007" },
            new Tags() { Id = "EMV_TAG_9B", Value = "F800" },
            new Tags() { Id = "EMV_TAG_9C", Value = "00" },
            new Tags() { Id = "EMV_TAG_9F02", Value = "50.00" },
            new Tags() { Id = "EMV_TAG_9F03", Value = "0.00" },
            new Tags() { Id = "EMV_TAG_9F07", Value = "FF00" },
            new Tags() { Id = "EMV_TAG_9F0D", Value = "FC50ECA800" },
            new Tags() { Id = "EMV_TAG_9F0E", Value = "0000000000" },
            new Tags() { Id = "EMV_TAG_9F0F", Value = "FC78FCF800" },
            new Tags() { Id = "EMV_TAG_9F10", Value = "06020103600002" },
            new Tags() { Id = "EMV_TAG_9F1A", Value = "0840" },
            new Tags() { Id = "EMV_TAG_9F26", Value = "5C221DC28EB72FCF" },
            new Tags() { Id = "EMV_TAG_9F27", Value = "40" },
            new Tags() { Id = "EMV_TAG_9F34", Value = "5E0300" },
            new Tags() { Id = "EMV_TAG_9F36", Value = "0001" },
            new Tags() { Id = "EMV_TAG_9F37", Value = "DF646E2C" },
            new Tags() { Id = "EMV_MODE", Value = "ISSUER" },
            new Tags() { Id = "EMV_CVM", Value = "SIGNATURE" },
            new Tags() { Id = "EMV_CHIP_INDICATOR", Value = "CONTACT" },
            new Tags() { Id = "EMV_TAG_84", Value = "A000000025010801" },
            new Tags() { Id = "EMV_TAG_9F21", Value = "132723" },
            new Tags() { Id = "EMV_TAG_9F08", Value = "0001" },
            new Tags() { Id = "EMV_TAG_9F09", Value = "0001" },
            new Tags() { Id = "EMV_TAG_9F33", Value = "E0F8C8" },
            new Tags() { Id = "EMV_TAG_9F35", Value = "22" }
        }
      };
      // AdditionalData holds Tags entries keyed by EMV tag names with constant values. None of
      // them is derived from the request, so they stay the same whatever the amount or id.
      return receipt;
    }

    /****** CreateMockMerchantReceipt ******/
    public static Receipt CreateMockMerchantReceipt(BaseRequest request)
    {
      // Merchant copy laid out like the customer copy, but the ClientID and timestamp lines are
      // fixed text rather than the request's id and the clock. The header name differs, there is
      // no AdditionalData, and the footer reads Merchant Copy. Only the amount, tip and gratuity
      // lines come from the request.
      var receipt = new Receipt(ReceiptType.Merchant)
      {
        Lines = new List<ReceiptLine>()
        {
          new ReceiptLine()
          {
            // The refund builder attaches this receipt as its merchant receipt, so any change here
            // also changes refund responses.
            Line = " DEMO EFT Test "
          },
          new ReceiptLine()
          {
            Line = " 123 ABC st "
          },
          new ReceiptLine()
          {
            Line = " ALPHARETTA, GA 30022 "
          },
          new ReceiptLine()
          {
            Line = " MID: 700000011018 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "TID: 001 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "ClientID: 14505200010001 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "01/24/17 05:16:23"
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " SALE "
          },
          new ReceiptLine()
          {
            Line = " Invoice: 42 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Payment Type: CREDIT "
          },
          new ReceiptLine()
          {
            Line = "MASTERCARD "
          },
          new ReceiptLine()
          {
            Line = "MAG STRIPE SWIPE "
          },
          new ReceiptLine()
          {
            Line = "************1612 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Auth Code: 191078 "
          },
          new ReceiptLine()
          {
            Line = "Result: CAPTURED "
          },
          new ReceiptLine()
          {
            Line = "CTroutD: 2776 "
          },
          new ReceiptLine()
          {
            Line = "Batch #: 0765 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "DESCRIPTION: Merchandise "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Amount: $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Tip: $ " + request.AmountBreakdown.TipAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Total: USD $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Gratuity Guidelines: "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "10%=" + (request.AmountBreakdown.TotalAmount * 0.1M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "15%=" + (request.AmountBreakdown.TotalAmount * 0.15M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "20%=" + (request.AmountBreakdown.TotalAmount * 0.2M)
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "x "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " No Refunds "
          },
          new ReceiptLine()
          {
            Line = " Store Credit Only "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Merchant Copy "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
        }
      };
      // A new Receipt is returned on each call, so callers may append lines without affecting
      // other receipts.
      return receipt;
    }

    /// <summary>
    /// Always returns a list holding exactly one receipt, of type Additional. Its text
    /// matches the merchant copy except for the footer label.
    /// </summary>
    public static List<Receipt> CreateMockAdditionalReceipts(BaseRequest request)
    {
      // A new list is created on each call and filled below with a single receipt, so callers may
      // add further receipts to it freely.
      var receipts = new List<Receipt>();
      // This receipt sets no AdditionalData, like the merchant copies.
      Receipt additionalReceipt = new Receipt(ReceiptType.Additional)
      {
        Lines = new List<ReceiptLine>()
        {
          new ReceiptLine()
          {
            // The fixed lines are written out separately from the merchant copy's, so an edit to
            // one does not carry over to the other.
            Line = " DEMO EFT Test "
          },
          new ReceiptLine()
          {
            Line = " 123 ABC st "
          },
          new ReceiptLine()
          {
            Line = " ALPHARETTA, GA 30022 "
          },
          new ReceiptLine()
          {
            Line = " MID: 700000011018 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "TID: 001 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "ClientID: 14505200010001 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "01/24/17 05:16:23"
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " SALE "
          },
          new ReceiptLine()
          {
            Line = " Invoice: 42 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Payment Type: CREDIT "
          },
          new ReceiptLine()
          {
            Line = "MASTERCARD "
          },
          new ReceiptLine()
          {
            Line = "MAG STRIPE SWIPE "
          },
          new ReceiptLine()
          {
            Line = "************1612 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Auth Code: 191078 "
          },
          new ReceiptLine()
          {
            Line = "Result: CAPTURED "
          },
          new ReceiptLine()
          {
            Line = "CTroutD: 2776 "
          },
          new ReceiptLine()
          {
            Line = "Batch #: 0765 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "DESCRIPTION: Merchandise "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Amount: $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Tip: $ " + request.AmountBreakdown.TipAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Total: USD $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Gratuity Guidelines: "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "10%=" + (request.AmountBreakdown.TotalAmount * 0.1M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "15%=" + (request.AmountBreakdown.TotalAmount * 0.15M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "20%=" + (request.AmountBreakdown.TotalAmount * 0.2M)
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "x "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " No Refunds "
          },
          new ReceiptLine()
          {
            Line = " Store Credit Only "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Additional Receipt"
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
        }
      };
      // Only this one receipt is ever added before the list is returned.
      receipts.Add(additionalReceipt);
      // The list is returned with its single entry; callers can index it at position zero.
      return receipts;
    }

    /// <summary>
    /// Merchant copy with a signature rule and caption in place of the "x" line. ReceiptType is
    /// still Merchant, so it cannot be told apart from CreateMockMerchantReceipt by type.
    /// </summary>
    public static Receipt CreateMockMerchantSignatureReceipt(BaseRequest request)
    {
      // The header, amount and gratuity lines are written out separately from
      // CreateMockMerchantReceipt's, so a change to one layout must be repeated by hand in the
      // other.
      var receipt = new Receipt(ReceiptType.Merchant)
      {
        Lines = new List<ReceiptLine>()
        {
          new ReceiptLine()
          {
            // The amount-based lines are computed from the request in the same way as on the other
            // receipts, so the gratuity scale example given for the sale customer copy applies
            // here too.
            Line = " DEMO EFT Test "
          },
          new ReceiptLine()
          {
            Line = " 123 ABC st "
          },
          new ReceiptLine()
          {
            Line = " ALPHARETTA, GA 30022 "
          },
          new ReceiptLine()
          {
            Line = " MID: 700000011018 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "TID: 001 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "ClientID: 14505200010001 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "01/24/17 05:16:23"
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " SALE "
          },
          new ReceiptLine()
          {
            Line = " Invoice: 42 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Payment Type: CREDIT "
          },
          new ReceiptLine()
          {
            Line = "MASTERCARD "
          },
          new ReceiptLine()
          {
            Line = "MAG STRIPE SWIPE "
          },
          new ReceiptLine()
          {
            Line = "************1612 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Auth Code: 191078 "
          },
          new ReceiptLine()
          {
            Line = "Result: CAPTURED "
          },
          new ReceiptLine()
          {
            Line = "CTroutD: 2776 "
          },
          new ReceiptLine()
          {
            Line = "Batch #: 0765 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "DESCRIPTION: Merchandise "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Amount: $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Tip: $ " + request.AmountBreakdown.TipAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Total: USD $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Gratuity Guidelines: "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "10%=" + (request.AmountBreakdown.TotalAmount * 0.1M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "15%=" + (request.AmountBreakdown.TotalAmount * 0.15M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "20%=" + (request.AmountBreakdown.TotalAmount * 0.2M)
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "____________________________________ "
          },
          new ReceiptLine()
          {
            Line = "            Signature "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " No Refunds "
          },
          new ReceiptLine()
          {
            Line = " Store Credit Only "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Merchant Copy "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
        }
      };
      // Nothing in this class calls this builder, so it reaches callers only through the class's
      // public surface.
      return receipt;
    }

    /// <summary>
    /// Void customer copy: the header reads VOID and the result reads Voided. The auth line casts
    /// the request to VoidRequest, so the request must be a VoidRequest at runtime. If its
    /// OriginalIds is null, the null-conditional gives null, and concatenation prints "Auth Code:"
    /// followed only by spaces.
    /// </summary>
    public static Receipt CreateMockVoidCustomerReceipt(BaseRequest request)
    {
      // The ReceiptType is Customer, the same as the sale copy, so only the line text
      // distinguishes a void receipt by type.
      var receipt = new Receipt(ReceiptType.Customer)
      {
        Lines = new List<ReceiptLine>
        {
          new ReceiptLine()
          {
            // Apart from the VOID header, the Voided result and the auth line, this receipt
            // repeats the sale customer copy, including the identical constant EMV tag list.
            Line = " Mock EFT Test "
          },
          new ReceiptLine()
          {
            Line = " 123 ABC st "
          },
          new ReceiptLine()
          {
            Line = " ALPHARETTA, GA 30022 "
          },
          new ReceiptLine()
          {
            Line = " MID: 700000011018 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "TID: 001 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "ClientID: " + request.TransactionId
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = DateTime.Now.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " VOID "
          },
          new ReceiptLine()
          {
            Line = " Invoice: 42 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Payment Type: CREDIT "
          },
          new ReceiptLine()
          {
            Line = "MASTERCARD "
          },
          new ReceiptLine()
          {
            Line = "MAG STRIPE SWIPE "
          },
          new ReceiptLine()
          {
            Line = "************1612 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Auth Code: " + (request as VoidRequest).OriginalIds?.EFTTransactionId + " "
          },
          new ReceiptLine()
          {
            Line = "Result: Voided "
          },
          new ReceiptLine()
          {
            Line = "CTroutD: 2776 "
          },
          new ReceiptLine()
          {
            Line = "Batch #: 0765 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "DESCRIPTION: Merchandise "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Amount: $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Tip: $ " + request.AmountBreakdown.TipAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Total: USD $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Gratuity Guidelines: "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "10%=" + (request.AmountBreakdown.TotalAmount * 0.1M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "15%=" + (request.AmountBreakdown.TotalAmount * 0.15M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "20%=" + (request.AmountBreakdown.TotalAmount * 0.2M)
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "x "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " No Refunds "
          },
          new ReceiptLine()
          {
            Line = " Store Credit Only "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Customer Copy "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
        },
        AdditionalData = new List<object>()
        {
            new Tags() { Id = "EMV_TAG_4F", Value = "A000000025010801" },
            new Tags() { Id = "EMV_TAG_50", Value = "AMERICAN EXPRESS" },
            new Tags() { Id = "EMV_TAG_5F2A", Value = "0840" },
            new Tags() { Id = "EMV_TAG_5F34", Value = "00" },
            new Tags() { Id = "EMV_TAG_82", Value = "3C00" },
            new Tags() { Id = "EMV_TAG_8A", Value = "00" },
            new Tags() { Id = "EMV_TAG_95", Value = "0000008000" },
            new Tags() { Id = "EMV_TAG_9A", Value = "151007" },
            new Tags() { Id = "EMV_TAG_9B", Value = "F800" },
            new Tags() { Id = "EMV_TAG_9C", Value = "00" },
            new Tags() { Id = "EMV_TAG_9F02", Value = "50.00" },
            new Tags() { Id = "EMV_TAG_9F03", Value = "0.00" },
            new Tags() { Id = "EMV_TAG_9F07", Value = "FF00" },
            new Tags() { Id = "EMV_TAG_9F0D", Value = "FC50ECA800" },
            new Tags() { Id = "EMV_TAG_9F0E", Value = "0000000000" },
            new Tags() { Id = "EMV_TAG_9F0F", Value = "FC78FCF800" },
            new Tags() { Id = "EMV_TAG_9F10", Value = "06020103600002" },
            new Tags() { Id = "EMV_TAG_9F1A", Value = "0840" },
            new Tags() { Id = "EMV_TAG_9F26", Value = "5C221DC28EB72FCF" },
            new Tags() { Id = "EMV_TAG_9F27", Value = "40" },
            new Tags() { Id = "EMV_TAG_9F34", Value = "5E0300" },
            new Tags() { Id = "EMV_TAG_9F36", Value = "0001" },
            new Tags() { Id = "EMV_TAG_9F37", Value = "DF646E2C" },
            new Tags() { Id = "EMV_MODE", Value = "ISSUER" },
            new Tags() { Id = "EMV_CVM", Value = "SIGNATURE" },
            new Tags() { Id = "EMV_CHIP_INDICATOR", Value = "CONTACT" },
            new Tags() { Id = "EMV_TAG_84", Value = "A000000025010801" },
            new Tags() { Id = "EMV_TAG_9F21", Value = "132723" },
            new Tags() { Id = "EMV_TAG_9F08", Value = "0001" },
            new Tags() { Id = "EMV_TAG_9F09", Value = "0001" },
            new Tags() { Id = "EMV_TAG_9F33", Value = "E0F8C8" },
            new Tags() { Id = "EMV_TAG_9F35", Value = "22" },
        }
      };
      // The returned receipt is the one the void builder attaches as the response's customer
      // receipt.
      return receipt;
    }

    /// <summary>
    /// Refund customer copy with a REFUND header. The request must be a RefundRequest at runtime.
    /// The auth line prints the original EFT transaction id when OriginalIds is present and that id
    /// is non-empty, for example "Auth Code: 0042 ". When OriginalIds is null, the lifted
    /// comparison with null is false, so the fixed code 191078 is printed instead.
    /// </summary>
    public static Receipt CreateMockRefundCustomerReceipt(BaseRequest request)
    {
      // The Result line stays CAPTURED, as on the sale copy, so only the header and the auth line
      // differ from it.
      var receipt = new Receipt(ReceiptType.Customer)
      {
        Lines = new List<ReceiptLine>
        {
          new ReceiptLine()
          {
            // The ClientID and timestamp lines follow the same rules as the sale customer copy:
            // the request's TransactionId and the local clock at build time.
            Line = " Mock EFT Test "
          },
          new ReceiptLine()
          {
            Line = " 123 ABC st "
          },
          new ReceiptLine()
          {
            Line = " ALPHARETTA, GA 30022 "
          },
          new ReceiptLine()
          {
            Line = " MID: 700000011018 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "TID: 001 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "ClientID: " + request.TransactionId
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = DateTime.Now.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " REFUND "
          },
          new ReceiptLine()
          {
            Line = " Invoice: 42 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Payment Type: CREDIT "
          },
          new ReceiptLine()
          {
            Line = "MASTERCARD "
          },
          new ReceiptLine()
          {
            Line = "MAG STRIPE SWIPE "
          },
          new ReceiptLine()
          {
            Line = "************1612 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Auth Code: " + ((request as RefundRequest).OriginalIds?.EFTTransactionId.Length > 0 ? (request as RefundRequest).OriginalIds?.EFTTransactionId : "191078") + " "
          },
          new ReceiptLine()
          {
            Line = "Result: CAPTURED "
          },
          new ReceiptLine()
          {
            Line = "CTroutD: 2776 "
          },
          new ReceiptLine()
          {
            Line = "Batch #: 0765 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "DESCRIPTION: Merchandise "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Amount: $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Tip: $ " + request.AmountBreakdown.TipAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Total: USD $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "Gratuity Guidelines: "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "10%=" + (request.AmountBreakdown.TotalAmount * 0.1M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "15%=" + (request.AmountBreakdown.TotalAmount * 0.15M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "20%=" + (request.AmountBreakdown.TotalAmount * 0.2M)
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = "x "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " No Refunds "
          },
          new ReceiptLine()
          {
            Line = " Store Credit Only "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Customer Copy "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
        },
        AdditionalData = new List<object>()
        {
            new Tags() { Id = "EMV_TAG_4F", Value = "A000000025010801" },
            new Tags() { Id = "EMV_TAG_50", Value = "AMERICAN EXPRESS" },
            new Tags() { Id = "EMV_TAG_5F2A", Value = "0840" },
            new Tags() { Id = "EMV_TAG_5F34", Value = "00" },
            new Tags() { Id = "EMV_TAG_82", Value = "3C00" },
            new Tags() { Id = "EMV_TAG_8A", Value = "00" },
            new Tags() { Id = "EMV_TAG_95", Value = "0000008000" },
            new Tags() { Id = "EMV_TAG_9A", Value = "151007" },
            new Tags() { Id = "EMV_TAG_9B", Value = "F800" },
            new Tags() { Id = "EMV_TAG_9C", Value = "00" },
            new Tags() { Id = "EMV_TAG_9F02", Value = "50.00" },
            new Tags() { Id = "EMV_TAG_9F03", Value = "0.00" },
            new Tags() { Id = "EMV_TAG_9F07", Value = "FF00" },
            new Tags() { Id = "EMV_TAG_9F0D", Value = "FC50ECA800" },
            new Tags() { Id = "EMV_TAG_9F0E", Value = "0000000000" },
            new Tags() { Id = "EMV_TAG_9F0F", Value = "FC78FCF800" },
            new Tags() { Id = "EMV_TAG_9F10", Value = "06020103600002" },
            new Tags() { Id = "EMV_TAG_9F1A", Value = "0840" },
            new Tags() { Id = "EMV_TAG_9F26", Value = "5C221DC28EB72FCF" },
            new Tags() { Id = "EMV_TAG_9F27", Value = "40" },
            new Tags() { Id = "EMV_TAG_9F34", Value = "5E0300" },
            new Tags() { Id = "EMV_TAG_9F36", Value = "0001" },
            new Tags() { Id = "EMV_TAG_9F37", Value = "DF646E2C" },
            new Tags() { Id = "EMV_MODE", Value = "ISSUER" },
            new Tags() { Id = "EMV_CVM", Value = "SIGNATURE" },
            new Tags() { Id = "EMV_CHIP_INDICATOR", Value = "CONTACT" },
            new Tags() { Id = "EMV_TAG_84", Value = "A000000025010801" },
            new Tags() { Id = "EMV_TAG_9F21", Value = "132723" },
            new Tags() { Id = "EMV_TAG_9F08", Value = "0001" },
            new Tags() { Id = "EMV_TAG_9F09", Value = "0001" },
            new Tags() { Id = "EMV_TAG_9F33", Value = "E0F8C8" },
            new Tags() { Id = "EMV_TAG_9F35", Value = "22" }
        }
      };
      // The returned receipt is the one the refund builder attaches as its customer receipt,
      // alongside the merchant copy.
      return receipt;
    }

    /// <summary>
    /// Cancelled layout in which the caller chooses the ReceiptType, so one builder can serve
    /// customer, merchant or other copies. The header and the result line read CANCELLED, and the
    /// ClientID and timestamp lines are fixed text. Every text line starts with a space, there is
    /// no copy label at the foot, and there is no AdditionalData.
    /// </summary>
    public static Receipt CreateMockCancelledReceipt(BaseRequest request, ReceiptType receiptType)
    {
      // The receipt type comes straight from the argument; nothing here checks or restricts its
      // value.
      var receipt = new Receipt(receiptType)
      {
        Lines = new List<ReceiptLine>
        {
          new ReceiptLine()
          {
            // The CANCELLED marker is placed before the store header, so it is the first line of
            // the receipt.
            Line = " CANCELLED "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " DEMO EFT Test "
          },
          new ReceiptLine()
          {
            Line = " 123 ABC st "
          },
          new ReceiptLine()
          {
            Line = " ALPHARETTA, GA 30022 "
          },
          new ReceiptLine()
          {
            Line = " MID: 700000011018 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " TID: 001 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " ClientID: 14505200010001 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " 01/24/17 05:16:23"
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " SALE "
          },
          new ReceiptLine()
          {
            Line = " Invoice: 42 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Payment Type: CREDIT "
          },
          new ReceiptLine()
          {
            Line = " MASTERCARD "
          },
          new ReceiptLine()
          {
            Line = " MAG STRIPE SWIPE "
          },
          new ReceiptLine()
          {
            Line = " ************1612 "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Auth Code: 191078 "
          },
          new ReceiptLine()
          {
            Line = " Result: CANCELLED "
          },
          new ReceiptLine()
          {
            Line = " CTroutD: 2776 "
          },
          new ReceiptLine()
          {
            Line = " Batch #: 0765 "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " DESCRIPTION: Merchandise "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Amount: $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Tip: $ " + request.AmountBreakdown.TipAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Total: USD $ " + request.AmountBreakdown.TotalAmount.ToString()
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " Gratuity Guidelines: "
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " 10%=" + (request.AmountBreakdown.TotalAmount * 0.1M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " 15%=" + (request.AmountBreakdown.TotalAmount * 0.15M)
          },
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " 20%=" + (request.AmountBreakdown.TotalAmount * 0.2M)
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " x "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
          {
            Line = " No Refunds "
          },
          new ReceiptLine()
          {
            Line = " Store Credit Only "
          },
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine(),
          new ReceiptLine()
        }
      };
      // As with the other builders, a new receipt and line list are created on each call.
      return receipt;
    }

    /// <summary>
    /// Expression-bodied property, so each read constructs a new CardDetails. The three transaction
    /// builders therefore each get their own card, and the 92.01 edits never reach later responses.
    /// The card number is stored already masked, and PAR and the other fields are constants.
    /// </summary>
    static CardDetails MockCard => new CardDetails
    {
      CardNumber = "455262******0000",
      CardExpiryDate = "2030-01-01",
      CardIssuer = "American Express",
      PAR = "123456789"
    };
  }
}
