using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;
using MelveDex.Domain.EFT;
using MelveDex.Core;

namespace MelveDex.Plugin.NETSingapore
{
    /// <summary>
    /// Class for creating NETS Request messages for EAE Data and Poll
    /// </summary>
    class NETSRequest
    {
        #region Properties

        /// <summary>
        /// Functions like STX, Length, ETX, LRC and returns the byte array of the whole NETS request message *without* ACKs.
        /// </summary>
        internal byte[] Bytes
        {
            get
            {
                return GetFullRequest();
            }
        }


        #endregion

        #region Member Variables

        /// <summary>
        /// The Function Code
        /// </summary>
        readonly string _functionCode;

        /// <summary>
        /// The Transaction Type
        /// </summary>
        readonly string _transactionType;

        /// <summary>
        /// The Amount
        /// </summary>
        readonly string _amount;

        /// <summary>
        /// The Cashback Amount
        /// </summary>
        readonly string _cashbackAmount;

        /// <summary>
        /// The ECR Reference Number.
        /// </summary>
        readonly string _ecrReferenceNo;

        /// <summary>
        /// The Original ECR Reference Number.
        /// </summary>
        readonly string _originalECRReferenceNo;

        /// <summary>
        /// The Processing Gateway.
        /// </summary>
        readonly string _processingGateway;

        /// <summary>
        /// The Original EFT Reference Number.
        /// </summary>
        readonly string _originalEFTReferenceNo;

        /// <summary>
        /// Determines if the communication is serial.
        /// </summary>
        readonly bool _isSerialCommunication;

        /// <summary>
        /// Determines the version code to be used.
        /// </summary>
        const string _versionCode = "01"; 
        #endregion

        #region Initializers
        /// <summary>
        /// Initializes a new instance of the class <see cref="NETSingapore.NETSRequest"/> for Purchase with cashback requests.
        /// </summary>
        /// <param name="purchaseRequest">The <see cref="PurchaseRequest"/> instance to be used.</param>
        /// <param name="isSerialCommunication">If set to <c>true</c> is serial communication.</param>
        internal NETSRequest(PurchaseRequest purchaseRequest, bool isSerialCommunication)
        {
            // The transaction id becomes the ECR reference, which is sent at the start of the
            // request data.
            _ecrReferenceNo = purchaseRequest.TransactionId;
            _amount = FormattingHelper.GetAmountString(purchaseRequest.AmountBreakdown.TotalAmount);
            _isSerialCommunication = isSerialCommunication;

            switch (purchaseRequest.TenderType)
            {
                case TenderType.MOTO:
                    _functionCode = "I0";
                    break;
                case TenderType.Credit:
                    _functionCode = "I7";
                    // This is the same amount already set above.
                    _amount = FormattingHelper.GetAmountString(purchaseRequest.AmountBreakdown.TotalAmount);
                    break;
                default:
                    _functionCode = "30";
                    // The transaction type is "02" with cashback and "01" otherwise, reusing the
                    // version code value.
                    _transactionType = purchaseRequest.AmountBreakdown.CashbackAmount > 0 ? "02" : _versionCode;
                    _cashbackAmount = FormattingHelper.GetAmountString(purchaseRequest.AmountBreakdown.CashbackAmount);
                    _originalEFTReferenceNo = "000000";
                    break;
            }
        }

        /// <summary>
        /// Initializes a new instance of the class <see cref="NETSingapore.NETSRequest"/> for Refund requests.
        /// </summary>
        /// <param name="refundRequest">The <see cref="RefundRequest"/> instance to be used.</param>
        /// <param name="isSerialCommunication">If set to <c>true</c> is serial communication.</param>
        internal NETSRequest(RefundRequest refundRequest, bool isSerialCommunication)
        {
            _isSerialCommunication = isSerialCommunication;

            #region Repopulate
            // For anything other than MOTO the constructor returns early, leaving the function
            // code and reference null.
            if (refundRequest.TenderType != TenderType.MOTO)
                return;
            #endregion

            _ecrReferenceNo = refundRequest.TransactionId;
            _functionCode = "I4";
            _amount = FormattingHelper.GetAmountString(refundRequest.AmountBreakdown.TotalAmount);
            _originalECRReferenceNo = refundRequest.OriginalIds.TransactionId;
            _originalEFTReferenceNo = refundRequest.OriginalIds.EFTTransactionId;
            _processingGateway = refundRequest.OriginalIds.AdditionalId;
        }

        /// <summary>
        /// Initializes a new instance of the class <see cref="NETSingapore.NETSRequest"/> for Void requests.
        /// </summary>
        /// <param name="voidRequest">The <see cref="VoidRequest"/> instance to be used.</param>
        /// <param name="isSerialCommunication">If set to <c>true</c> is serial communication.</param>
        internal NETSRequest(VoidRequest voidRequest, bool isSerialCommunication)
        {
            switch (voidRequest.TenderType)
            {
                case TenderType.MOTO:
                    _functionCode = "I1";
                    break;
                case TenderType.Credit:
                    _functionCode = "I8";
                    break;
                default:
                    _functionCode = "13";
                    break;            
            }
            
            _isSerialCommunication = isSerialCommunication;
            _ecrReferenceNo = voidRequest.TransactionId;
            _amount = FormattingHelper.GetAmountString(voidRequest.AmountBreakdown.TotalAmount);

            _originalECRReferenceNo = voidRequest.OriginalIds.TransactionId;
            _originalEFTReferenceNo = voidRequest.OriginalIds.EFTTransactionId;
            _processingGateway = voidRequest.OriginalIds.AdditionalId;
        }

        /// <summary>
        /// Initializes a new instance of the class <see cref="NETSingapore.NETSRequest"/> for Receipts.
        /// </summary>
        /// <param name="receiptType">The <see cref="ReceiptType"/> to be used.</param>
        /// <param name="isSerialCommunication">If set to <c>true</c> is serial communication.</param>
        internal NETSRequest(ReceiptType receiptType, bool isSerialCommunication)
        {
            _isSerialCommunication = isSerialCommunication;
            // Any receipt type other than ZReport or XReport leaves the function code null.
            if (receiptType == ReceiptType.ZReport)
            {
                _functionCode = "81";
            }
            else if (receiptType == ReceiptType.XReport)
            {
                _functionCode = "86";
            }

            // The current local time, formatted as yyMMddHHmmss, serves as a 12-character
            // reference.
            _ecrReferenceNo = DateTime.Now.ToString("yyMMddHHmmss");
        }

        /// <summary>
        /// Initializes a new instance of the class <see cref="NETSingapore.NETSRequest"/> for POll.
        /// </summary>
        /// <param name="isSerialCommunication">If set to <c>true</c> is serial communication.</param>
        internal NETSRequest(bool isSerialCommunication)
        {
            _isSerialCommunication = isSerialCommunication;
            _functionCode = "56";
            _ecrReferenceNo = DateTime.Now.ToString("yyMMddHHmmss");
        }
        #endregion

        #region Request Message Functions
        /// <summary>
        /// Gets the full request for the NETSRequest which includes STX, Length, ETX and LRC but WITHOUT ACKs.
        /// </summary>
        /// <returns>The full request.</returns>
        private byte[] GetFullRequest()
        {
            byte[] requestData = GetRequestData();

            // The length covers only the request data, not STX, ETX or the LRC.
            byte[] length = FormattingHelper.HexFormatLength(requestData.Length);

            List<byte> fullRequest = new List<byte>();
            // STX and ETX frame the message only over serial; the TCP frame starts with the
            // length.
            if (_isSerialCommunication)
            {
                fullRequest.Add((byte)ControlCharacter.STX);
            }
            fullRequest.AddRange(length);
            fullRequest.AddRange(requestData);
            if (_isSerialCommunication)
            {
                fullRequest.Add((byte)ControlCharacter.ETX);
            }
            // The LRC is computed over the whole frame so far with the first STX left out, and it
            // is appended last.
            byte lrc = CommunicationHelper.CalculateLRC(fullRequest);
            fullRequest.Add(lrc);

            return fullRequest.ToArray();
        }

        /// <summary>
        /// Converts the NETSRequest into byte array (if all is well, it will be NETS-compatible).
        /// </summary>
        /// <returns>The NETS request in byte form.</returns>
        private byte[] GetRequestData()
        {
            List<byte> byteArray = new List<byte>();

            // The header order is fixed: reference, function code, version, RFU, then a separator;
            // the data blocks follow.
            byteArray.AddRange(Encoding.ASCII.GetBytes(_ecrReferenceNo));
            byteArray.AddRange(Encoding.ASCII.GetBytes(_functionCode));
            byteArray.AddRange(Encoding.ASCII.GetBytes(_versionCode));
            byteArray.AddRange(Encoding.ASCII.GetBytes(NETS.Constants.RFU));
            byteArray.AddRange(Encoding.ASCII.GetBytes(NETS.Constants.Separator));

            // Function codes 56, 81 and 86 match no case, so their requests carry the header only.
            switch (_functionCode)
            {
                case "30":
                    byteArray.AddRange(GetDataBlock("T2", _transactionType));
                    byteArray.AddRange(GetDataBlock("40", _amount));
                    byteArray.AddRange(GetDataBlock("42", _cashbackAmount));
                    break;
                case "I0":
                case "I7":
                    byteArray.AddRange(GetDataBlock("40", _amount));
                    break;
                case "I4":
                    byteArray.AddRange(GetDataBlock("40", _amount));
                    byteArray.AddRange(GetDataBlock("HD", _originalECRReferenceNo));
                    byteArray.AddRange(GetDataBlock("A1", _originalEFTReferenceNo));
                    byteArray.AddRange(GetDataBlock("D7", _processingGateway));
                    break;
                case "I8":
                case "I1":
                    byteArray.AddRange(GetDataBlock("HD", _originalECRReferenceNo));
                    byteArray.AddRange(GetDataBlock("A1", _originalEFTReferenceNo));
                    byteArray.AddRange(GetDataBlock("D7", _processingGateway));
                    break;
                case "13":
                    // Void sends the original EFT reference under field 65 rather than A1.
                    byteArray.AddRange(GetDataBlock("65", _originalEFTReferenceNo));
                    byteArray.AddRange(GetDataBlock("HD", _originalECRReferenceNo));
                    break;
            }
            return byteArray.ToArray();
        }

        /// <summary>
        /// Converts the NETSRequest input data into a complete NETS compatible request message data block.
        /// </summary>
        /// <returns>
        /// The NETS compatible request message data block as a <see cref="IEnumerable{Byte}"/>>.
        /// </returns>
        /// <param name="fieldCode">The NETS field code to be used.</param>
        /// <param name="data">The data to be used.</param>
        static IEnumerable<byte> GetDataBlock(string fieldCode, string data)
        {
            // The block length counts the data plus its trailing separator, e.g. 12 characters of
            // data give 13, sent as 0x00 0x13.
            byte[] length = FormattingHelper.HexFormatLength(data.Length + 1);
            List<byte> dataBlock = new List<byte>();
            dataBlock.AddRange(Encoding.ASCII.GetBytes(fieldCode));
            dataBlock.AddRange(length);
            dataBlock.AddRange(Encoding.ASCII.GetBytes(data));
            dataBlock.AddRange(Encoding.ASCII.GetBytes(NETS.Constants.Separator));
            return dataBlock;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="NETSingapore.NETSRequest"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="NETSingapore.NETSRequest"/>.</returns>
        public override string ToString()
        {
            return "[NETSRequest: " +
                        $"FunctionCode={_functionCode}; " +
                        $"TransactionType={_transactionType}; " +
                        $"Amount={_amount}; " +
                        $"CashbackAmount={_cashbackAmount}; " +
                        $"ECRReferenceNo={_ecrReferenceNo}; " +
                        $"OriginalECRReferenceNo={_originalECRReferenceNo}; " +
                        $"OriginalEFTReferenceNo={_originalEFTReferenceNo}; " +
                        $"ProcessingGateway={_processingGateway}]";
        }
        #endregion
    }
}
