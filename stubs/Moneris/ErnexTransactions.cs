// Replacement for the acquirer's gift card (Ernex) API SDK: the request classes the Moneris plugin
// builds. Each one is an XML element named after its kind, holding its fields in order.
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Moneris
{
    public abstract class ErnexTransaction
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        protected abstract string Kind { get; }

        protected void Add(string name, string value)
        {
            fields.Add(new KeyValuePair<string, string>(name, value ?? string.Empty));
        }

        public void SetCvdValue(string cvdValue)
        {
            if (!string.IsNullOrEmpty(cvdValue))
                Add("cvd_value", cvdValue);
        }

        public string toXML()
        {
            var sb = new StringBuilder();
            sb.Append('<').Append(Kind).Append('>');
            foreach (var field in fields)
                sb.Append('<').Append(field.Key).Append('>').Append(SecurityElement.Escape(field.Value)).Append("</").Append(field.Key).Append('>');
            sb.Append("</").Append(Kind).Append('>');
            return sb.ToString();
        }
    }

    public class ErnexInitialization : ErnexTransaction
    {
        protected override string Kind => "ernex_initialization";
        public ErnexInitialization(string host) { Add("host", host); }
    }

    public class EncErnexGiftActivation : ErnexTransaction
    {
        protected override string Kind => "enc_ernex_gift_activation";
        public EncErnexGiftActivation(string orderId, string amount, string encTrack2, string ecrId)
        {
            Add("order_id", orderId); Add("amount", amount); Add("enc_track2", encTrack2); Add("ecr_id", ecrId);
        }
    }

    public class EncErnexGiftDeactivation : ErnexTransaction
    {
        protected override string Kind => "enc_ernex_gift_deactivation";
        public EncErnexGiftDeactivation(string orderId, string encTrack2, string ecrId)
        {
            Add("order_id", orderId); Add("enc_track2", encTrack2); Add("ecr_id", ecrId);
        }
    }

    public class EncErnexGiftCardInq : ErnexTransaction
    {
        protected override string Kind => "enc_ernex_gift_card_inq";
        public EncErnexGiftCardInq(string encTrack2, string ecrId)
        {
            Add("enc_track2", encTrack2); Add("ecr_id", ecrId);
        }
    }

    public class EncErnexGiftPurchase : ErnexTransaction
    {
        protected override string Kind => "enc_ernex_gift_purchase";
        public EncErnexGiftPurchase(string orderId, string amount, string encTrack2, string ecrId)
        {
            Add("order_id", orderId); Add("amount", amount); Add("enc_track2", encTrack2); Add("ecr_id", ecrId);
        }
    }

    public class EncErnexGiftIndRefund : ErnexTransaction
    {
        protected override string Kind => "enc_ernex_gift_ind_refund";
        public EncErnexGiftIndRefund(string orderId, string amount, string encTrack2, string ecrId, string custId, string referenceNumber)
        {
            Add("order_id", orderId); Add("amount", amount); Add("enc_track2", encTrack2); Add("ecr_id", ecrId);
            Add("cust_id", custId); Add("reference_num", referenceNumber);
        }
    }

    public class ErnexGiftVoid : ErnexTransaction
    {
        protected override string Kind => "ernex_gift_void";
        public ErnexGiftVoid(string orderId, string txnNumber)
        {
            Add("order_id", orderId); Add("txn_number", txnNumber);
        }
    }
}
