/*
 * Turns HTTP replies from the cloud API into plugin objects. JSON bodies are deserialised with
 * Newtonsoft into token, initiate and query responses, and accepted sends are recognised by status
 * code. Poll results are mapped onto a TransactionResponse, with the event type driving the result
 * code, message and authorisation status through three private switches. Receipt text flows
 * through GetReceipt, ParseReceiptString and GetReceiptLine, which use GetFontSize and
 * GetTextWeight to turn bracketed field lists into formatted lines. HandleError builds the
 * response for a rejected initiation and can clear the stored device token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RapydCloudLink.Requests;
using MelveDex.Plugin.RapydCloudLink.Responses;
using MelveDex.Plugin.RapydCloudLink.Services;
using Newtonsoft.Json;
using RestSharp;
using TransactionResponse = MelveDex.Domain.EFT.TransactionResponse;

namespace MelveDex.Plugin.RapydCloudLink;

internal class ResponseHandler : IResponseHandler
{    
    private readonly IPluginLogger _pluginLogger;
    public ResponseHandler(IPluginLogger pluginLogger)
    {
    _pluginLogger = pluginLogger;
    }
    
    /// <summary>
    /// Deserialises the body as-is; the log line concatenates the object, so its text depends on
    /// the type's ToString.
    /// </summary>
    public TokenResponse ParseTokenResponse(IRestResponse response)
    {
        var parsedResponse = JsonConvert.DeserializeObject<TokenResponse>(response.Content);
        _pluginLogger.Log(LoggingLevel.INFO,"Token Response: " + parsedResponse);
        return parsedResponse;
    }

    public InitiateResponse ParseInitiateResponse(IRestResponse response)
    {
        var parsedResponse = JsonConvert.DeserializeObject<InitiateResponse>(response.Content);
        _pluginLogger.Log(LoggingLevel.INFO,"Initiate Response: " + parsedResponse);
        return parsedResponse;
    }

    /// <summary>
    /// Only 202 Accepted counts; a 200 OK or any error status is treated as not accepted.
    /// </summary>
    public bool CheckIfAccepted(IRestResponse initiateResponse)
    {
        return initiateResponse.StatusCode == HttpStatusCode.Accepted;
    }
    
    public TransactionResponse ProcessPurchaseResponse(object response, PurchaseRequest purchaseRequest)
    {
        var transactionResponse = new TransactionResponse(purchaseRequest);
     
        return transactionResponse;
    }

    public TransactionResponse ProcessRefundResponse(object response, RefundRequest refundRequest)
    {
        var transactionResponse = new TransactionResponse(refundRequest);
       
        return transactionResponse;
    }

    public TransactionResponse ProcessVoidResponse(object response, VoidRequest voidRequest)
    {
        var transactionResponse = new TransactionResponse(voidRequest);
   
        return transactionResponse;
    }

    public TransactionResponse ProcessGetLastTransactionResponse(object response)
    {
        return new TransactionResponse();
    }

    /// <summary>
    /// ResultCode is set to Success whatever the status. Only a 200 OK also marks the status
    /// Cancelled; otherwise the status keeps the constructor's default.
    /// </summary>
    TransactionResponse IResponseHandler.ProcessCancelResponse(IRestResponse requestResponse)
    {
        var response = new TransactionResponse();
        if (requestResponse.StatusCode == HttpStatusCode.OK)
        {
            response.AuthorizationStatus = AuthorizationStatus.Cancelled;
        }
        response.ResultCode = ResultCode.Success;
        return response;
    }

    /// <summary>
    /// A SALE_CANCELLED event returns early, before any TerminalResponse field is read. Every other
    /// event fills the full response from the terminal data.
    /// </summary>
    public TransactionResponse ProcessPollResults(QueryResponse pollResponse, TransactionType transactionType, BaseRequest baseRequest)
    {
        var response = new TransactionResponse(baseRequest);

        if (pollResponse.EventType == EventType.SALE_CANCELLED)
        {
           
            response.ResultCode = ResultCode.Success;
            response.AuthorizationStatus = AuthorizationStatus.Cancelled;
            response.TransactionType = transactionType;
            return response;
        }
        
        response.TransactionType = transactionType;
        // Success only for SALE_COMPLETED and SALE_VOIDED; every other event, such as
        // TERMINAL_ERROR or SALE_RECEIVED, gives Error.
        response.ResultCode = GetResultCode(pollResponse.EventType); // Success or failure EventResult
        response.EftMessage = GetEftMessage(pollResponse); // Message from terminal
        response.AuthorizationStatus = GetAuthStatus(pollResponse); // Approved, declined, voided, etc.
        response.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(pollResponse.TerminalResponse.CurrencyCode); // Currency code: ISO 4217
        // The terminal reports minor units: an amount string that parses to 1250 becomes 12.50.
        response.AmountBreakdown.TotalAmount = AmountService.ParseStringToDecimal(pollResponse.TerminalResponse.Amount) / 100; // Cents conversion 
        response.CardDetails.CardNumber = pollResponse.TerminalResponse.CardPan ?? string.Empty; // Masked PAN
        response.CardDetails.CardIssuer = pollResponse.TerminalResponse.CardType ?? string.Empty; // Card issuer logo
        // When the terminal gives no retrieval reference number, the caller's own transaction id
        // is used instead.
        response.Ids.TransactionId = pollResponse.TerminalResponse.RetrievalReferenceNumber ?? baseRequest.TransactionId;
        response.Ids.EFTTransactionId = pollResponse.TerminalResponse.Uti ?? string.Empty; // Transaction ID internal
        response.Ids.TransactionDateTime = pollResponse.TerminalResponse.DateTime ?? string.Empty; // Transaction date & time
        response.Ids.AuthCode = pollResponse.TerminalResponse.AuthorizationCode ?? string.Empty; // Card issuer authorization code
        response.CustomerReceipt = GetReceipt(pollResponse.TerminalResponse.CardholderReceipt); // Customer receipt
        response.MerchantReceipt = GetReceipt(pollResponse.TerminalResponse.MerchantReceipt); // Merchant receipt
        
        // For voids, the card details and amount breakdown just filled from the terminal are
        // replaced wholesale by the VoidRequest's objects. For any other request type the terminal
        // values stay.
        if (pollResponse.EventType == EventType.SALE_VOIDED)
        {
            if (baseRequest is VoidRequest voidRequest)
            {
                response.CardDetails = voidRequest.CardDetails;
                response.AmountBreakdown = voidRequest.AmountBreakdown;
            }
        }
        
        return response;
    }

    public QueryResponse ParseQueryResponse(IRestResponse response)
    {
        var parsedResponse = JsonConvert.DeserializeObject<QueryResponse>(response.Content);
        // Unlike the other parsers, this logs the raw body text rather than the parsed object.
        _pluginLogger.Log(LoggingLevel.INFO,"Query Response: " + response.Content);
        return parsedResponse;
    }

    private ResultCode GetResultCode(EventType eventType)
    {
        if (eventType == EventType.SALE_COMPLETED || eventType == EventType.SALE_VOIDED)
            return ResultCode.Success;
        return ResultCode.Error;
    }

    /// <summary>
    /// Only completed, voided and terminal-error events carry a message; every other event gives an
    /// empty string.
    /// </summary>
    private string GetEftMessage(QueryResponse pollResponse)
    {
        switch (pollResponse.EventType)
        {
            case EventType.SALE_COMPLETED:
                return pollResponse.TerminalResponse.Result;
            case EventType.SALE_VOIDED:
                return "Sale Voided";
            case EventType.TERMINAL_ERROR:
                return pollResponse.TerminalResponse.ErrorMessage;
            default:
                return "";
        }
        
    }

    /// <summary>
    /// The guarded SALE_COMPLETED case must stay above the plain one. A completed sale whose Result
    /// is exactly "Declined" (case-sensitive) is declined, and any other Result counts as approved.
    /// </summary>
    private AuthorizationStatus GetAuthStatus(QueryResponse pollResponse)
    {
        switch (pollResponse.EventType)
        {
            case EventType.SALE_RECEIVED:
                return AuthorizationStatus.Pending;
            case EventType.TERMINAL_ERROR:
                return AuthorizationStatus.Declined;
            case EventType.SALE_COMPLETED when pollResponse.TerminalResponse.Result == "Declined":
                return AuthorizationStatus.Declined;
            case EventType.SALE_COMPLETED:
                return AuthorizationStatus.Approved;
            case EventType.SALE_CANCELLED:
                return AuthorizationStatus.Cancelled;
            case EventType.SALE_VOIDED:
                return AuthorizationStatus.Approved;
            default:
                return AuthorizationStatus.None;
        }
    }

    /// <summary>
    /// A null, empty or literal "null" receipt string yields a receipt with no lines. Width is the
    /// column count handed to the alignment helpers, 40 by default.
    /// </summary>
    private Receipt GetReceipt(string receipt, int width = 40)
    {
        var lsReceipt = new Receipt();
        if(!String.IsNullOrEmpty(receipt) && !receipt.Equals("null"))
        {
            foreach (var parsedLine in ParseReceiptString(receipt))
            {
                lsReceipt.Lines.Add(GetReceiptLine(parsedLine, width));
            }
        }
        return lsReceipt;
    }
    
    private ReceiptLine GetReceiptLine(List<string> line, int width)
    {
        // An empty field list, produced by an empty bracket pair in the source, becomes a blank
        // line of the full width.
        if (line.Count() == 0)
        {
            return new ReceiptLine()
            {
                Line = ReceiptService.AlignLine("", "", width)
            };
        }
        // A non-empty entry must hold at least four fields in this order: text, size code,
        // alignment code, weight code.
        var lineText = line[0];
        var fontSize = GetFontSize(line[1]);
        var align = line[2];
        var fontWeight = GetTextWeight(line[3]);
        // "L" puts the text in the left slot of AlignLine and "R" in the right slot, while "C"
        // centres it. Any other alignment code returns the raw text with default size and weight.
        switch (align)
        {
            case "L":
                return new ReceiptLine(ReceiptService.AlignLine(lineText, "", width)) { TextSize = fontSize, TextWeight = fontWeight};
            case "R":
                return new ReceiptLine(ReceiptService.AlignLine("", lineText, width)) { TextSize = fontSize, TextWeight = fontWeight};
            case "C":
                return new ReceiptLine(ReceiptService.CenterLine(lineText, width)) { TextSize = fontSize, TextWeight = fontWeight};
            default:
                return new ReceiptLine()
                {
                    Line = lineText
                };
        }
    }

    private TextWeight GetTextWeight(string v)
    {
        // Only the exact code "B" gives bold; anything else, including lowercase "b", is normal.
        return v == "B" ? TextWeight.BOLD : TextWeight.NORMAL;
    }

    private TextSize GetFontSize(string v)
    {
        // "5" gives large and "9" gives big; "1" and any unknown code fall back to medium.
        switch (v)
        {
            case "1": 
                return TextSize.MEDIUM;
            case "5":
                return TextSize.LARGE;
            case "9": 
                return TextSize.BIG;
            default:
                return TextSize.MEDIUM;
        }

    }

    /// <summary>
    /// Example: "[[Hello,1,C,B],[],[Total, 5, L, N]]" loses its outer brackets, then splits on
    /// "],[" into "Hello,1,C,B", "" and "Total, 5, L, N". These become the lists [Hello,1,C,B], []
    /// and [Total,5,L,N].
    /// </summary>
    private List<List<string>> ParseReceiptString(string input)
    {
        // Line breaks are removed before splitting so the separator regex can match across lines.
        // The double-space replace makes one pass, so four spaces shrink to two, not one.
        input = input.Replace("**", "");
        input = input.Replace("\n", "").Replace("\r", "").Replace("  ", " ");
        input = input.Trim(new[] {'[', ']'});
        string[] strings = Regex.Split(input, @"\],\s*\[");
    
        List<List<string>> result = new List<List<string>>();
    
        foreach (string str in strings)
        {
            var listStr = str.Replace("[", "").Replace("]", "");
            listStr = listStr.Trim();
            // An empty segment is kept as an empty list rather than dropped, so it still produces
            // a blank receipt line.
            if (string.IsNullOrEmpty(listStr))
            {
                result.Add(new List<string>());
                continue;
            }
            var parsedList = listStr.Split(',').Select(e =>
            { 
                return e.Trim();
            }).ToList();
            result.Add(parsedList);
        }
    
        return result;
    }

    /// <summary>
    /// Builds an Error response with Cancelled status for a rejected initiation. The amount comes
    /// from the request's string, the currency from the caller's request, and the EFT id from the
    /// correlation id. The timestamp is local time formatted as "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public TransactionResponse HandleError(TransactionRequest transactionRequest, BaseRequest baseRequest, InitiateResponse initiateResponse, IStoreService storeService)
    {
        var response = new TransactionResponse(baseRequest)
        {
            ResultCode = ResultCode.Error,
            AmountBreakdown =
            {
                TotalAmount = AmountService.ParseStringToDecimal(transactionRequest.Amount),
                CurrencyCode = baseRequest.AmountBreakdown.CurrencyCode,
            },
            Ids =
            {
                EFTTransactionId = transactionRequest.CorrelationId
            }
        };
    
        response.Ids.TransactionDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        response.AuthorizationStatus = AuthorizationStatus.Cancelled;
        response.TransactionType = transactionRequest.TransactionType;
        response.EftMessage = initiateResponse.Detail;
        // Exact text match: on this detail the stored device token is reset to an empty string, so
        // the old token is not sent again.
        if (initiateResponse.Detail == "DeviceID not registered")
        {
            storeService.SaveDeviceToken("");
        }
        return response;
    }
}
