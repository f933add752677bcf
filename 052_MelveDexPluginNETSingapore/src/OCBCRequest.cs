/*
 * Builds the byte frame sent to an OCBC terminal for a purchase, refund, void or settlement, or
 * rebuilds one from saved recovery data. Each constructor sets the one-byte transaction type and
 * only the fields that type uses. Bytes assembles the frame afresh on every read: GetRequestData
 * lays out the body ending in ETX, and GetFullRequest wraps it with STX, a length and an LRC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.NETSingapore.OCBC;

namespace MelveDex.Plugin.NETSingapore
{
	internal class OCBCRequest
	{
		private readonly byte _transactionType;
		private readonly string _amount;
		private readonly string _ECRReferenceNo;
		private readonly string _originalEFTReferenceNo;
		private readonly string _timestamp;
		private readonly string _hostNumber;
		private readonly string _reservedField;
		
		const string _messageVersion = "V18";
		const string _posId = "      ";//6

		/// <summary>
		/// Recomputed on each access; the instance stays unchanged.
		/// </summary>
		internal byte[] Bytes => GetFullRequest();

		internal OCBCRequest(PurchaseRequest purchaseRequest)
		{
			_transactionType = GetTransactionType(purchaseRequest.TenderType);
			_amount = FormattingHelper.GetAmountString(purchaseRequest.AmountBreakdown.TotalAmount);
			// PadRight pads shorter IDs to 20 characters but does not truncate longer ones, which
			// would lengthen the frame.
			_ECRReferenceNo = purchaseRequest.TransactionId.PadRight(20);
			_originalEFTReferenceNo = "000000";
		}

		internal OCBCRequest(RefundRequest refundRequest)
		{
			_transactionType = 53;
			_amount = FormattingHelper.GetAmountString(refundRequest.AmountBreakdown.TotalAmount);
			_ECRReferenceNo = refundRequest.TransactionId.PadRight(20);
			_originalEFTReferenceNo = "000000";
		}

		internal OCBCRequest(VoidRequest voidRequest)
		{
			_transactionType = 52;
			_amount = FormattingHelper.GetAmountString(voidRequest.AmountBreakdown.TotalAmount);
			_ECRReferenceNo = voidRequest.TransactionId.PadRight(20);
			_originalEFTReferenceNo = voidRequest.OriginalIds.EFTTransactionId;
		}

		/// <summary>
		/// Only ZReport sets any field; settlement frames use the timestamp, POS ID, host number
		/// and reserved field instead of reference and amount.
		/// </summary>
		internal OCBCRequest(ReceiptType receiptType)
		{
			if (receiptType == ReceiptType.ZReport)
			{
				_transactionType = 83;//'S'
				_timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
				_hostNumber = "000";
				_reservedField = "               ";//15
			}
		}

		/// <summary>
		/// Expects the four comma-separated parts produced by GetRecoveryData, in the same order;
		/// the type is stored as its decimal text, such as "53".
		/// </summary>
		internal OCBCRequest(string[] recoveryData)
		{
			_transactionType = Convert.ToByte(recoveryData[0]);
			_amount = recoveryData[1];
			_ECRReferenceNo = recoveryData[2];
			_originalEFTReferenceNo = recoveryData[3];
		}

		internal string GetRecoveryData() => string.Join(",", 
			_transactionType, _amount, _ECRReferenceNo, _originalEFTReferenceNo);

		private static byte GetTransactionType(TenderType tenderType)
		{
			switch (tenderType)
			{
				case TenderType.Credit:
					return 49;//1
				default:
					return 48;//0
			}
		}

		private byte[] GetFullRequest()
		{
			var data = GetRequestData();
			// The encoded length counts one byte fewer than the body, so a 40-byte body is sent
			// with length 39.
			var length = FormattingHelper.HexFormatLength(data.Length - 1);
			// The LRC covers the length bytes and the body, but not STX.
			var lrc = CommunicationHelper.CalculateLRC(length.Concat(data).ToArray());

			var messageList = new List<byte> { (byte)ControlCharacter.STX };
			messageList.AddRange(length.ToList());
			messageList.AddRange(data.ToList());
			messageList.Add(lrc);
			return messageList.ToArray();
		}

		private byte[] GetRequestData()
		{
			var messageList = new List<byte>();
			messageList.AddRange(Encoding.ASCII.GetBytes(OCBC.Constants.SenderIndicator));
			messageList.Add(_transactionType);
			messageList.AddRange(Encoding.ASCII.GetBytes(_messageVersion));
			// Type 83 is set only by the ZReport constructor, whose reference and amount fields
			// stay unset.
			if (_transactionType == 83)
			{
				// settlement
				messageList.AddRange(Encoding.ASCII.GetBytes(_timestamp));
				messageList.AddRange(Encoding.ASCII.GetBytes(_posId));
				messageList.AddRange(Encoding.ASCII.GetBytes(_hostNumber));
				messageList.AddRange(Encoding.ASCII.GetBytes(_reservedField));
			}
			else
			{
				messageList.AddRange(Encoding.ASCII.GetBytes(_ECRReferenceNo));
				messageList.AddRange(Encoding.ASCII.GetBytes(_amount));
				messageList.AddRange(Encoding.ASCII.GetBytes(_originalEFTReferenceNo));
			}
			messageList.Add((byte)ControlCharacter.ETX);
			return messageList.ToArray();
		}
		
		public override string ToString()
		{
			return "[OCBCRequest: TransactionType=" + FormattingHelper.GetByteAsHexString(_transactionType) + "; Amount=" + _amount + "; ECRReferenceNo=" + _ECRReferenceNo
				   + "; OriginalEFTReferenceNo=" + _originalEFTReferenceNo + "]";
		}
	}
}
