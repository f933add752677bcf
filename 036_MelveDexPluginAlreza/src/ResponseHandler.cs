/*
 * Converts terminal TransactionResult data into domain responses and turns the terminal's HTML
 * receipts into fixed-width ReceiptLine lists. ProcessResponse picks a transaction type from the
 * concrete request class, copies ids, card details and amount, maps the response code to approved
 * or declined, and parses merchant and customer receipts through ParseHtmlReceipt.
 * ProcessReportResponse walks the same font nodes for a Z report, dropping terminal-detail lines
 * and repeated sections. Both parsers group font nodes alike: centred nodes become centred lines,
 * table nodes become table rows, and other nodes collect until a br or the last sibling ends the
 * group, then are aligned to the configured width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Alreza.Contracts;

namespace MelveDex.Plugin.Alreza
{
    internal class ResponseHandler : IResponseHandler
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;

        public ResponseHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        public TransactionResponse ProcessResponse(TransactionResult response, BaseRequest request)
        {
            // Matching is on the exact runtime type, so a subclass of a listed request falls to
            // the default case and throws.
            var type = request.GetType();
            TransactionType transactionType;
            switch (type)
            {

                case Type _ when type == typeof(PurchaseRequest):
                {
                    transactionType = TransactionType.Purchase;
                    break;
                }
                // Voids map to Refund because RequestHandler sends them to the terminal as
                // refunds.
                case Type _ when type == typeof(VoidRequest):
                case Type _ when type == typeof(RefundRequest):
                    transactionType = TransactionType.Refund;
                    break;
                // A plain BaseRequest comes from a last-transaction lookup, where the type is read
                // from TransactionTypeAsReadable; an unrecognised string leaves Unknown.
                case Type _ when type == typeof(BaseRequest):
                    transactionType = GetTransactionType(TransactionType.Unknown, response.TransactionTypeAsReadable);
                    break;
                default:
                    throw new NotImplementedException($"Request type {request.GetType()} is not supported.");
            }

            // ResultCode is Success whenever the terminal replied, and approval or decline is
            // carried by AuthorizationStatus. The currency comes from the request, and
            // TransactionId is the request's own id, not the terminal's.
            var transactionResponse = new TransactionResponse(request)
            {
                Ids =
                {
                    TransactionDateTime = response.TransactionDateTime,
                    AuthCode = response.TransactionAuthCode,
                    EFTTransactionId = response.EcrReferenceNumber,
                    TransactionId = request.TransactionId,
                    AdditionalId = response.RetrievalReferenceNumber
                },
                CardDetails =
                {
                    CardNumber = response.PrimaryAccountNumber,
                    CardExpiryDate = response.CardExpiryDate,
                    CardIssuer = response.CardNameEnglish
                },
                AmountBreakdown = {TotalAmount = AmountService.ParseStringToDecimal(response.TransactionAmount), CurrencyCode = request.AmountBreakdown.CurrencyCode },
                AuthorizationStatus = GetAuthorizationStatus(response.TransactionResponse),
                VerificationMethod = EFTVerificationMethod.Unknown,
                ResultCode = ResultCode.Success,
                TransactionType = GetTransactionType(transactionType, response.TransactionTypeAsReadable),
                EftMessage = response.TransactionResponseEnglish //expose eft message directly because the response format is not readable
            };

            // Each receipt is parsed only when its HTML is present; otherwise that property is not
            // set here.
            if (!string.IsNullOrEmpty(response.HtmlReceiptForRetailer))
            {
                transactionResponse.MerchantReceipt = ParseHtmlReceipt(response.HtmlReceiptForRetailer, ReceiptType.Merchant);
            }

            if (!string.IsNullOrEmpty(response.HtmlReceiptForCustomer))
            {
                transactionResponse.CustomerReceipt = ParseHtmlReceipt(response.HtmlReceiptForCustomer, ReceiptType.Customer);
            }
            return transactionResponse;
        }

        //Note: The results from a ZReportRequest don't seem to be [very] reliable, so there's an extra cleaning step below to remove duplicate fields.
        public ReportResponse ProcessReportResponse(TransactionResult result, Contracts.Request request)
        {
            // Builds a Z report receipt by walking the HTML font nodes as ParseHtmlReceipt does.
            // It also drops terminal-detail lines, collects lines into sections and removes
            // sections repeated anywhere in the report.
            var receipt = new Receipt(request.ReceiptType);

            var eft_DEVICE_MAX_CHARS = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
            // The check is an exact, case-sensitive prefix; any other text yields an empty
            // receipt.
            if (!result.HtmlReceipt.StartsWith("<!DOCTYPE html>"))
            {
                return new ReportResponse { Receipt = receipt };
            }

            // currentChangeLines holds the font nodes of the line group still open; sections holds
            // finished sections in document order.
            var currentChangeLines = new List<HtmlNode>();
            var sections = new List<ReportReceiptSection>();
            var currentReceiptSection = new ReportReceiptSection();

            var document = new HtmlDocument();
            document.LoadHtml(result.HtmlReceipt);
            var fontNodes = document.DocumentNode.SelectNodes("//font");
            // Number of font nodes still to skip, counting the current node.
            int skipLinesCount = 0;
            foreach (var fontNode in fontNodes)
            {
                // A terminal heading drops the line added just before it and starts a skip: with
                // 2, the heading and the next node are skipped; with 3, the heading and the next
                // two.
                if (string.Equals("POS Terminal", fontNode.InnerText, StringComparison.OrdinalIgnoreCase) || string.Equals("POS Terminal Details", fontNode.InnerText, StringComparison.OrdinalIgnoreCase))
                {
                    var serialNoLine = currentReceiptSection.Lines.Last();
                    _pluginLogger.Log(LoggingLevel.INFO, $"Removing receipt line {serialNoLine.Line}");
                    currentReceiptSection.Lines.RemoveAt(currentReceiptSection.Lines.IndexOf(serialNoLine));
                    var valueFontNode = fontNodes[fontNodes.IndexOf(fontNode) + 1];
                    if (valueFontNode != null && NodeContainsTableElement(valueFontNode))
                    {
                        //Date and Time follow on the same line. Skip both.
                        skipLinesCount = 2;
                    }
                    else
                    {
                        //Skip the next line to get to the Date and Time.
                        skipLinesCount = 3;
                    }
                    
                }
                else if (string.IsNullOrEmpty(fontNode.InnerText))
                {
                    // An empty node sets a skip of 1, which skips only that node.
                    skipLinesCount = 1;
                }

                if (skipLinesCount > 0)
                {
                    // Skipped nodes add no lines and are not tested as section ends.
                    skipLinesCount--;
                    continue;
                }

                if (IsNodeCenterWrapped(fontNode))
                {
                    currentReceiptSection.Lines.AddRange(GetCenterLinesList(fontNode, eft_DEVICE_MAX_CHARS));
                }
                else if (NodeContainsTableElement(fontNode))
                {
                    currentChangeLines.Add(fontNode);
                    // A table node closes the open group together with itself; see
                    // ConvertNodesListToReceiptLines for what happens to text nodes in that group.
                    currentReceiptSection.Lines.AddRange(ConvertNodesListToReceiptLines(currentChangeLines, eft_DEVICE_MAX_CHARS));
                    currentChangeLines = new List<HtmlNode>();
                }
                else if (!IsNodeEndOfLineGrouping(fontNode))
                {
                    currentChangeLines.Add(fontNode);
                }
                else
                {
                    currentChangeLines.Add(fontNode);
                    currentReceiptSection.Lines.AddRange(ConvertNodesListToReceiptLines(currentChangeLines, eft_DEVICE_MAX_CHARS));
                    currentChangeLines = new List<HtmlNode>();
                }

                // A node starting with *** or ===, or the last font node, closes the section. The
                // check follows the grouping above, so a separator that ends its group lands in
                // the section it closes.
                if (IsNodeEndOfReportReceiptSection(fontNode, fontNodes))
                {
                    sections.Add(currentReceiptSection);
                    currentReceiptSection = new ReportReceiptSection();
                }
            }

            //Some Cloud based terminals give us duplicates in the report.
            var cleanList = sections.Distinct();
            // Distinct uses ReportReceiptSection's Equals and GetHashCode and keeps the first of
            // each set of equal sections, wherever the repeats occur.
            foreach (var section in cleanList)
            {
                receipt.Lines.AddRange(section.Lines);
            }

            _pluginLogger.Log(LoggingLevel.INFO, $"{request.ReceiptType} Receipt - {receipt.PrettyPrint()}");
            
            return new ReportResponse {Receipt = receipt};
        }

        /// <summary>
        /// Formats one group of font nodes into lines of lineWidth characters, choosing table rows,
        /// left/right alignment or plain wrapping.
        /// </summary>
        private static ReceiptLine[] ConvertNodesListToReceiptLines(List<HtmlNode> nodesList, int lineWidth)
        {
            // If any node holds a table, only table rows are emitted; text from non-table nodes in
            // the same group produces no lines.
            if (nodesList.Any(NodeContainsTableElement))
            {
                return FormatHtmlTableIntoReceiptLines(nodesList, lineWidth).ToArray();
            }

            var leftNode = nodesList.FirstOrDefault(n => IsTextLeftOrRight(n, "left"));
            var rightNode = nodesList.FirstOrDefault(n => IsTextLeftOrRight(n, "right"));

            // With no aligned node, all texts are joined with a trailing space and cut into
            // lineWidth pieces. For width 10 and nodes "Total" and "12.50", the text "Total 12.50
            // " gives "Total 12.5" and "0".
            if (leftNode == null && rightNode == null)
            {
                // Weight and size for every wrapped piece come from the first node.
                var textWeight = GetTextWeight(nodesList[0]);
                var textSize = GetTextSize(nodesList[0]);
                var leftText = nodesList.Aggregate(string.Empty, (current, singleLineNode) => current + FormatText(singleLineNode.InnerText) + " ");
                var responseLineList = new List<ReceiptLine>();
                for (var i = 0; i < leftText.Length; i += lineWidth)
                {
                    var line = ReceiptService.AlignLine(FormatText(leftText.Substring(i, Math.Min(lineWidth, leftText.Length - i))), "", lineWidth);
                    responseLineList.Add(new ReceiptLine(line) { TextWeight = textWeight, TextSize = textSize});
                }
                return responseLineList.ToArray();
            }

            // Styling follows the left node, or the right node when there is no left one; only the
            // first left node and first right node of the group are printed.
            var leftTextLine = leftNode ?? rightNode;
            var textWeightLine = GetTextWeight(leftTextLine);
            var textSizeLine = GetTextSize(leftTextLine);

            var resultLine = ReceiptService.AlignLine(FormatText(leftNode?.InnerText), FormatText(rightNode?.InnerText), lineWidth);
            return new [] {new ReceiptLine(resultLine) { TextWeight = textWeightLine, TextSize = textSizeLine}};
        }

        /// <summary>
        /// Emits one line per tr row of each node, using the row's direct td cells. One cell is
        /// left-aligned, two are split left and right, and three go through the three-column
        /// AlignLine; any other count gives an empty line.
        /// </summary>
        private static List<ReceiptLine> FormatHtmlTableIntoReceiptLines(List<HtmlNode> nodesList, int lineWidth)
        {
            var receiptLines = new List<ReceiptLine>();
            foreach (var node in nodesList)
            {
                var trRows = node.SelectNodes(".//tr");
                if (trRows == null)
                    continue;

                foreach (var rowNode in trRows)
                {
                    var columns = rowNode.SelectNodes("td");
                    if (columns == null)
                        continue;

                    var lineResult = string.Empty;
                    switch (columns.Count)
                    {
                        case 1:
                            // The single-cell case trims but skips FormatText, so entities and b
                            // tags stay in the text.
                            lineResult = ReceiptService.AlignLine(columns[0].InnerText.Trim(), string.Empty, lineWidth);
                            break;
                        case 2:
                            lineResult = ReceiptService.AlignLine(FormatText(columns[0].InnerText), FormatText(columns[1].InnerText), lineWidth);
                            break;
                        case 3:
                            lineResult = ReceiptService.AlignLine(FormatText(columns[0].InnerText), FormatText(columns[1].InnerText), FormatText(columns[2].InnerText), lineWidth);
                            break;
                    }
                    
                    // Table rows are always normal weight; size comes from the enclosing font
                    // node.
                    receiptLines.Add(new ReceiptLine(lineResult) {TextWeight = TextWeight.NORMAL, TextSize = GetTextSize(node)});
                }
            }
            return receiptLines;
        }

        private static string FormatText(string text)
        {
            // Null or empty gives an empty string, which lets callers pass leftNode?.InnerText
            // when a side is missing.
            if(string.IsNullOrEmpty(text))
                return string.Empty;
            // Entities are matched without the trailing semicolon, so "&nbsp;" becomes a space
            // followed by ";".
            return text.Trim().Replace("&nbsp", " ").Replace("&lt", "<").Replace("&gt", ">").Replace("<b>", string.Empty).Replace("</b>", string.Empty);
        }

        /// <summary>
        /// Only the listed codes count as approved; any other value, including null, is declined.
        /// </summary>
        private static AuthorizationStatus GetAuthorizationStatus(string authorizationCode)
        {
            switch (authorizationCode)
            {
                case "000":
                case "400":
                case "500":
                case "001":
                case "501":
                case "003":
                case "007":
                case "087":
                case "089":
                    return AuthorizationStatus.Approved;

                default:
                    return AuthorizationStatus.Declined;
            }
        }

        private static List<ReceiptLine> GetCenterLinesList(HtmlNode fontNode, int lineWidth)
        {
            var textWeight = GetTextWeight(fontNode);
            var textSize = GetTextSize(fontNode);
            // When the inner HTML contains <br>, it is cleaned by FormatText and split at each
            // <br>, giving one centred line per piece; otherwise the whole InnerText forms one
            // line.
            var linesArray = fontNode.InnerHtml.Contains("<br>")
                ? FormatText(fontNode.InnerHtml).Replace("<br>", "\n").Split('\n')
                : new []{fontNode.InnerText};

            return linesArray.Select(lineTxt => new ReceiptLine
                {Line = ReceiptService.CenterLine(lineTxt, lineWidth), TextSize = textSize, TextWeight = textWeight}).ToList();
        }

        private static TextSize GetTextSize(HtmlNode fontNode)
        {
            // Size "2" gives SMALL; every other value, or no size attribute, gives MEDIUM.
            var size = fontNode.Attributes.AttributesWithName("size")?.FirstOrDefault()?.Value;
            switch (size)
            {
                case "2":
                    return TextSize.SMALL;
                case "3":
                case "4":
                    return TextSize.MEDIUM;
                case "5":
                    return TextSize.MEDIUM;
                default:
                    return TextSize.MEDIUM;
            }
        }

        private static TextWeight GetTextWeight(HtmlNode fontNode)
        {
            // Bold applies only when the font has a direct b child element; a b nested deeper does
            // not count.
            var bNode = fontNode.SelectSingleNode("b");
            return bNode == null ? TextWeight.NORMAL : TextWeight.BOLD;
        }

        /// <summary>
        /// A known type from the request wins. For Unknown, the response text is matched
        /// case-insensitively to PURCHASE, REFUND or VOID, and anything else stays Unknown.
        /// </summary>
        private static TransactionType GetTransactionType(TransactionType typeFromRequest, string typeInResponse)
        {
            if (typeFromRequest != TransactionType.Unknown)
                return typeFromRequest;

            if (string.Equals(typeInResponse, "PURCHASE", StringComparison.OrdinalIgnoreCase))
            {
                return TransactionType.Purchase;
            }

            if (string.Equals(typeInResponse, "REFUND", StringComparison.OrdinalIgnoreCase))
            {
                return TransactionType.Refund;
            }

            if (string.Equals(typeInResponse, "VOID", StringComparison.OrdinalIgnoreCase))
            {
                return TransactionType.Void;
            }

            return typeFromRequest;
        }

        private static bool IsNodeCenterWrapped(HtmlNode node)
        {
            // A node counts as centred only when its direct parent is a center element.
            return node.ParentNode.Name.Equals("center", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNodeEndOfLineGrouping(HtmlNode fontNode)
        {
            // NextSibling can be a text node, so whitespace between the font and a br keeps the
            // group open.
            var nextNode = fontNode.NextSibling;
            return nextNode == null || nextNode.Name.Equals("br", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNodeEndOfReportReceiptSection(HtmlNode fontNode, HtmlNodeCollection fontNodes)
        {
            return fontNode.InnerText.StartsWith("***") || fontNode.InnerText.StartsWith("===") || fontNodes.IndexOf(fontNode) == fontNodes.Count - 1;
        }

        private static bool IsTextLeftOrRight(HtmlNode fontNode, string leftOrRight)
        {
            // The style must hold exactly one colon. "text-align: right" splits to a trimmed
            // "right" and matches, while "text-align:left;" leaves "left;" and fails; the property
            // name is not checked.
            var styleAttribute = fontNode.Attributes.AttributesWithName("style")?.FirstOrDefault()?.Value;
            var alignAttributes = styleAttribute?.Split(':');
            return alignAttributes is {Length: 2} && alignAttributes[1].Trim().Equals(leftOrRight, StringComparison.OrdinalIgnoreCase);
        }

        private static bool NodeContainsTableElement(HtmlNode node)
        {
            // Only direct child table elements count.
            return node.ChildNodes.Any(cn => string.Equals(cn.Name, "table", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Groups font nodes as ProcessReportResponse does, but without skipping, sectioning or
        /// duplicate removal, writing lines straight into one receipt.
        /// </summary>
        private Receipt ParseHtmlReceipt(string htmlReceipt, ReceiptType type)
        {
            var eft_DEVICE_MAX_CHARS = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
            var receipt = new Receipt(type);
            // As in the report path, HTML without the exact doctype prefix yields an empty receipt
            // of the requested type.
            if (!htmlReceipt.StartsWith("<!DOCTYPE html>"))
            {
                return receipt;
            }
            var currentChangeLines = new List<HtmlNode>();

            var document = new HtmlDocument();
            document.LoadHtml(htmlReceipt);
            var fontNodes = document.DocumentNode.SelectNodes("//font");
            foreach (var fontNode in fontNodes)
            {
                if (IsNodeCenterWrapped(fontNode))
                {
                    var lines = GetCenterLinesList(fontNode, eft_DEVICE_MAX_CHARS);
                    receipt.Lines.AddRange(lines);
                }
                else if (NodeContainsTableElement(fontNode))
                {
                    currentChangeLines.Add(fontNode);
                    receipt.Lines.AddRange(ConvertNodesListToReceiptLines(currentChangeLines, eft_DEVICE_MAX_CHARS));
                    currentChangeLines = new List<HtmlNode>();
                }
                else if (!IsNodeEndOfLineGrouping(fontNode))
                {
                    currentChangeLines.Add(fontNode);
                }
                else
                {
                    currentChangeLines.Add(fontNode);
                    receipt.Lines.AddRange(ConvertNodesListToReceiptLines(currentChangeLines, eft_DEVICE_MAX_CHARS));
                    currentChangeLines = new List<HtmlNode>();
                }
            }

            _pluginLogger.Log(LoggingLevel.INFO, $"Receipt type {type} - {receipt.PrettyPrint()}");
            return receipt;
        }
    }
}
