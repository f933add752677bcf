/*
 * Declares a nested data-contract object graph that carries one transaction reference, tagged with
 * the short member names od, nets, ch13, ta, o, ver and txnref. Each level is a plain holder with
 * its own ver string plus one child. BaxiOptionalData is the root and is the only type that builds
 * the chain. Its constructor fills every level, so SetTxnref can walk straight down to the
 * reference. After SetTxnref, the serialized path to the value is od, nets, ch13, ta, o, txnref.
 */
using System.Runtime.Serialization;

namespace MelveDex.Plugin.Nets.Baxi
{
    [DataContract]
    public class TransactionReference
    {
        [DataMember(Name = "ver")]
        public string ver { get; set; }
        [DataMember(Name = "txnref")]
        public string txnref { get; set; }
    }

    [DataContract]
    public class TransactionData
    {
        [DataMember(Name = "ver")]
        public string ver { get; set; }
        [DataMember(Name = "o")]
        public TransactionReference Reference { get; set; }
    }

    [DataContract]
    public class ChannelData
    {
        [DataMember(Name = "ver")]
        public string ver { get; set; }
        [DataMember(Name = "ta")]
        public TransactionData Transaction { get; set; }
    }

    [DataContract]
    public class Nets
    {
        [DataMember(Name = "ver")]
        public string ver { get; set; }
        [DataMember(Name = "ch13")]
        public ChannelData Channel { get; set; }
    }

    [DataContract]
    public class OptionalDataEnvelope
    {
        [DataMember(Name = "ver")]
        public string ver { get; set; }
        [DataMember(Name = "nets")]
        public Nets NetsPayload { get; set; }
    }

    [DataContract]
    internal class BaxiOptionalData
    {
        [DataMember(Name = "od")]
        public OptionalDataEnvelope Envelope { get; set; }

        /// <summary>
        /// Builds every level at once, with the envelope at "1.01" and every inner level at "1.0",
        /// so no link in the chain is null. Only txnref is left unset.
        /// </summary>
        public BaxiOptionalData()
        {
            Envelope = new OptionalDataEnvelope
            {
                ver = "1.01",
                NetsPayload = new Nets
                {
                    ver = "1.0",
                    Channel = new ChannelData
                    {
                        ver = "1.0",
                        Transaction = new TransactionData
                        {
                            ver = "1.0",
                            Reference = new TransactionReference
                            {
                                ver = "1.0"
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Relies on the constructor having built the whole chain. Calling it again overwrites the
        /// earlier reference, and null is stored as given.
        /// </summary>
        public void SetTxnref(string txnref)
        {
            Envelope.NetsPayload.Channel.Transaction.Reference.txnref = txnref;
        }
    }
}
