/*
 * Carries the fields that all the request types derived from it share: identifiers, extra
 * key/value data, the amount breakdown, tender type and card token data. Derived request classes
 * add their own fields and append their own text to the base ToString and PrettyPrint. The
 * parameterless constructor fills every member with an empty string, false, Unknown or a new
 * object, so callers can read them without null checks. The second constructor runs that first and
 * then copies three fields from a token request.
 */
using System;
using System.Collections.Generic;

namespace MelveDex.Domain.EFT
{
	public class BaseRequest
    {
        #region Properties
        public String TransactionId { get; set; }
        public String StaffId { get; set; }
        public String MerchantOrderId { get; set; }
        public List<AdditionalData> AdditionalData { get; set; }
        #endregion

        #region Card Information
        public AmountBreakdown AmountBreakdown { get; set; }
        public TenderType TenderType { get; set; }
        public Boolean ManualEntry { get; set; }
        public String Token { get; set; }
        public MelveDex.Domain.EFT.Token.TokenData TokenData { get; set; }
        #endregion

        public BaseRequest()
        {
            TransactionId = String.Empty;
            MerchantOrderId = String.Empty;
            StaffId = String.Empty;
            AmountBreakdown = new AmountBreakdown();
            AdditionalData = new List<AdditionalData>();
            ManualEntry = false;
            Token = String.Empty;
            TenderType = TenderType.Unknown;
            TokenData = new MelveDex.Domain.EFT.Token.TokenData();
        }

        public BaseRequest(MelveDex.Domain.EFT.Token.TokenRequest tokenRequest) : this()
        {
            TransactionId = tokenRequest.TransactionId;
            // Assignment makes this request share the token request's AmountBreakdown object, so a
            // change to one shows in the other; a null tokenRequest throws on the first property
            // read.
            AmountBreakdown = tokenRequest.AmountBreakdown;
            TokenData = tokenRequest.TokenData;
        }

        public override string ToString ()
        {
            return $"[BaseRequest: "
                + $"TransactionId={TransactionId}; "
                + $"StaffId={StaffId}; "
                + $"MerchantOrderId={MerchantOrderId}; "
                + $"AmountBreakdown={AmountBreakdown}; "
                + $"AdditionalData=" + String.Join(",", AdditionalData ?? new List<AdditionalData>()) + $"; "
                + $"TenderType={this.TenderType}; "
                + $"ManualEntry={this.ManualEntry}; "
                + $"Token={Token}; "
                + $"TokenData={TokenData}]";     
        }

        public string PrettyPrint ()
        {
            return $"[BaseRequest: "
                + $"\n   TransactionId={TransactionId}; "
                + $"\n   StaffId={StaffId}; "
                + $"\n   MerchantOrderId={MerchantOrderId}; "
                + $"\n   AmountBreakdown={AmountBreakdown?.PrettyPrint()}; "
                + $"\n   AdditionalData=" + String.Join(",", AdditionalData ?? new List<AdditionalData>()) + $"; "
                + $"\n   TenderType={this.TenderType}; "
                + $"\n   ManualEntry={this.ManualEntry}; "
                + $"\n   Token={Token}; "
                + $"\n   TokenData={TokenData}]";
        }
    }
}
