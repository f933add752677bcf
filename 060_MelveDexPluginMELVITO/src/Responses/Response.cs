/*
 * Holds one reply from the payment service, with transaction results and settlement report totals
 * in a single flat type. Property names are snake_case and ToString writes them with Newtonsoft,
 * so renaming a property changes the key it appears under in that JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelveDex.Plugin.MELVITO.Responses
{
    internal class Response
    {
        public string pos_ref_Id { get; set; }
        /// <summary>
        /// success, error_reason and error_detail carry the outcome; the two error strings stay
        /// null unless set.
        /// </summary>
        public bool success { get; set; }
        public string error_reason { get; set; }
        public string error_detail { get; set; }
        public string stan { get; set; }
        public string terminal_id { get; set; }
        public string bank_date { get; set; }
        public string bank_time { get; set; }
        public string masked_pan { get; set; }
        public string merchant_acquirer { get; set; }
        public string merchant_city { get; set; }
        public string merchant_country { get; set; }
        public string merchant_id { get; set; }
        public string merchant_name { get; set; }
        public string merchant_postcode { get; set; }
        public string merchant_receipt { get; set; }
        public string account_type { get; set; }
        public string auth_code { get; set; }
        /// <summary>
        /// Transaction amounts are ints, unlike the settlement totals below, which are strings.
        /// </summary>
        public int bank_noncash_amount { get; set; }
        public string bank_settlement_date { get; set; }
        public string card_entry { get; set; }
        public string currency { get; set; }
        public string customer_receipt { get; set; }
        public bool customer_receipt_printed { get; set; }
        public string emv_actioncode { get; set; }
        public string emv_actioncode_values { get; set; }
        public string emv_pix { get; set; }
        public string emv_rid { get; set; }
        public string emv_tsi { get; set; }
        public string emv_tvr { get; set; }
        public string expiry_date { get; set; }
        public string host_response_code { get; set; }
        public string host_response_text { get; set; }
        public string hinformative_text { get; set; }
        public string merchant_addr { get; set; }
        public string merchant_receipt_printed { get; set; }
        public string online_indicator { get; set; }
        public int purchase_amount { get; set; }
        public string rrn { get; set; }
        public string scheme_app_name { get; set; }
        public string scheme_name { get; set; }
        public int surcharge_amount { get; set; }
        public string terminal_ref_id { get; set; }
        public int tip_amount { get; set; }
        public string transaction_type { get; set; }
        public int refund_amount { get; set; }
        public bool userOverride { get; set; }

        // Settlement variables
        public string accumulated_settle_by_acquirer_count { get; set; }
        /// <summary>
        /// Settlement counts, values and period stamps are held as strings; this type does no
        /// numeric or date parsing.
        /// </summary>
        public string accumulated_settle_by_acquirer_value { get; set; }
        public string accumulated_total_count { get; set; }
        public string accumulated_total_value { get; set; }
        public string settlement_period_start_date { get; set; }
        public string settlement_period_start_time { get; set; }
        public string settlement_period_end_date { get; set; }
        public string settlement_period_end_time { get; set; }
        public string settlement_triggered_date { get; set; }
        public string settlement_triggered_time { get; set; }
        /// <summary>
        /// Per-scheme breakdown; it stays null unless set, since nothing here creates the list.
        /// </summary>
        public List<schemes> schemes { get; set; }

        /// <summary>
        /// Serializes every public property with default Newtonsoft settings, including the
        /// settlement fields on a transaction reply, so unset strings appear as null entries.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
