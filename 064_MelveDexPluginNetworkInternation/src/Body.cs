/*
 * Plain JSON payload classes that RequestHandler fills and serializes with Newtonsoft.Json, and
 * that ResponseHandler uses to read error replies. Property names are lowercase because they are
 * written out unchanged as the JSON field names.
 */
namespace MelveDex.Plugin.NetworkInternational
{
    public class Body
    {
        public class StartTransaction
        {
            public string sourceid { get; set; }
            public string amount { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// Each subclass adds one field to sourceid, amount and type, so its JSON carries the base
        /// fields plus that one.
        /// </summary>
        public class StartRefund : Body.StartTransaction
        {
            public string refundApprovalCode { get; set; }
        }

        public class StartVoid : Body.StartTransaction
        {
            public string voidOriginalId { get; set; }
        }

        public class StartQRTransaction : Body.StartTransaction
        {
            public string barcode { get; set; }
        }

        public class StartQRRefund : Body.StartTransaction
        {
            public string aliPayId { get; set; }
        }

        public class UpdateTransaction
        {
            public string parameter { get; set; }
            public string parameterValue { get; set; }
        }

        public class Error
        {
            public string message { get; set; }

            public int status { get; set; }
        }
    }
}
