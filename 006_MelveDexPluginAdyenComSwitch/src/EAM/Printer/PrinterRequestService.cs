/*
 * Turns receipt lines and barcode requests into terminal print requests. Both methods start from
 * the shared default request supplied by IBaseRequestService and switch its header to a
 * Device/Print message. The receipt path sets each text line's weight, size and optional space
 * preservation from the domain ReceiptLine. The barcode path wraps the given string as a QR code.
 * Both ask the terminal to answer only once printing has finished.
 */
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using System.Collections.Generic;
using BarcodeType = Adyen.Model.TerminalApi.BarcodeType;

namespace MelveDex.Plugin.AdyenCom.Switch.EAM.Printer
{
    internal class PrinterRequestService : IPrinterRequestService
    {
        private readonly ISettingsService _settingsService;

        private readonly IBaseRequestService _baseRequestService;

        public PrinterRequestService(ISettingsService settingsService, IBaseRequestService baseRequestService)
        {
            _settingsService = settingsService;
            _baseRequestService = baseRequestService;
        }
        /// <summary>
        /// Produces one OutputText per receipt line, written at the same index, so output order
        /// matches input order. A null list throws NullReferenceException when Count is read.
        /// </summary>
        public SaleToPOIRequest ConstructPrintRequest(List<ReceiptLine> receipt)
        {
            SaleToPOIRequest printRequest = _baseRequestService.DefaultRequest();
            printRequest.MessageHeader.MessageClass = MessageClassType.Device;
            printRequest.MessageHeader.MessageCategory = MessageCategoryType.Print;
            //Add in printdata
            printRequest.MessagePayload = new PrintRequest()
            {
                PrintOutput = new PrintOutput()
                {
                    DocumentQualifier = DocumentQualifierType.CashierReceipt,
                    ResponseMode = ResponseModeType.PrintEnd, // only returns response once print is done
                    OutputContent = new OutputContent()
                    {
                        OutputFormat = OutputFormatType.Text,
                        OutputText = new OutputText[receipt.Count]
                    }
                }
            };
            // When this setting is on, every space becomes the &nbsp; entity so the terminal keeps
            // it. For example, "A  B" is sent as "A&nbsp;&nbsp;B". Null lines are sent as an empty
            // string, and empty lines are left unchanged.
            bool preserveSpaces = _settingsService.GetValueBool(SettingType.AddHTMLSpaceInReceipt);
            for (int i = 0; i < receipt.Count; ++i)
            {
                ReceiptLine line = receipt[i];
                // Only BOLD prints bold; every other weight maps to Normal.
                CharacterStyleType style = line.TextWeight.Equals(TextWeight.BOLD) ? CharacterStyleType.Bold : CharacterStyleType.Normal;
                CharacterHeightType characterHeight;
                // Width defaults to single before the switch, so only the LARGE and BIG cases
                // change it. Height is assigned in every branch.
                CharacterWidthType characterWidth = CharacterWidthType.SingleWidth;

                switch (line.TextSize)
                {
                    // LARGE and BIG both print at double height and double width.
                    case TextSize.LARGE:
                    case TextSize.BIG:
                        characterHeight = CharacterHeightType.DoubleHeight;
                        characterWidth = CharacterWidthType.DoubleWidth;
                        break;
                    // SMALL maps to HalfHeight and keeps single width, so it does not print
                    // taller than normal.
                    case TextSize.SMALL:
                        characterHeight = CharacterHeightType.HalfHeight;
                        break;
                    default:
                        characterHeight = CharacterHeightType.SingleHeight;
                        break;
                }
                
                printRequest.MessagePayload.PrintOutput.OutputContent.OutputText[i] = new OutputText
                {
                    Alignment = AlignmentType.Left, //We do alignment via spaces currently
                    // This is a rather bad practice, we preprocess the string and replace spaces with &nbsp; to preserve spaces 
                    // which are usually trimmed on receipt lines. This allows us to properly pre-ident specific lines. Ex. 
                    //"Line Space ","Line2 Space.Hello"
                    Text = preserveSpaces && !string.IsNullOrEmpty(line.Line) ? line.Line.Replace(" ", "&nbsp;") : line.Line ?? string.Empty,
                    CharacterStyle = style,
                    CharacterHeight = characterHeight,
                    CharacterWidth = characterWidth
                };
            }
            return printRequest;
        }

        /// <summary>
        /// The barcode type is fixed to QR code here; PrinterService rejects other types before
        /// calling. BarcodeString is passed through unchanged.
        /// </summary>
        public SaleToPOIRequest ConstructPrintBarcodeRequest(BarcodePrintingRequest barcodeRequest)
        {
            SaleToPOIRequest printBarcodeRequest = _baseRequestService.DefaultRequest();
            printBarcodeRequest.MessageHeader.MessageClass = MessageClassType.Device;
            printBarcodeRequest.MessageHeader.MessageCategory = MessageCategoryType.Print;

            printBarcodeRequest.MessagePayload = new PrintRequest()
            {
                PrintOutput = new PrintOutput()
                {
                    DocumentQualifier = DocumentQualifierType.CashierReceipt,
                    ResponseMode = ResponseModeType.PrintEnd, // only returns response once print is done
                    OutputContent = new OutputContent()
                    {
                        OutputFormat = OutputFormatType.Barcode,
                        OutputBarcode = new OutputBarcode()
                        {
                            BarcodeType = BarcodeType.QRCode,
                            BarcodeValue = barcodeRequest.BarcodeString
                        }
                    }
                }
            };
            return printBarcodeRequest;
        }
    }
}
