using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.RenbeNor.Contracts
{
    public class DataContract
    {
        /// <summary>
        /// Attributes on private fields are ignored by XmlSerializer anyway; only public members
        /// are written.
        /// </summary>
        [XmlIgnore]
        private VerificationType _verificationType;

        /// <summary>
        /// Type of service being requested: 
        /// 0	Request a card
        /// 1	Register a card
        /// 3	eWallet Transfer request
        /// 5(0)	Activate card balance cashout
        /// 5(1)	Activate card balance cashout and cancel on error
        /// 5(2)	Activate card balance cashout with deferred activation
        /// 5(3)	Activate card balance cashout and cancel on error with deferred activation
        /// 6	Card Purchase
        /// 7	Cash checkout request
        /// 9	Balance check transfer
        /// 10	Return declined/cashed out funds
        /// 11	Reload request
        /// 12	Pre-authorization Reversal/Adjustment
        /// 13	Authorization Hold Request
        /// </summary>
        [XmlAttribute(AttributeName = "RequestType")]
        public string ServiceRequestType { get; set; }

        /// <summary>
        /// RVA computer Unique identifier reference. It can only accept 50 alphanumeric characters.
        /// </summary>
        [XmlAttribute(AttributeName = "RequestID")]
        public string RequestId { get; set; }

        [XmlIgnore]
        public VerificationType VerificationType
        {
            get => _verificationType;
            set
            {
                // Only these two methods are accepted; any other value throws and leaves the
                // previous setting unchanged.
                switch (value)
                {
                    case VerificationType.CardData:
                    case VerificationType.Signature:
                        _verificationType = value;
                        break;
                    default:
                        throw new NotSupportedException($"Verification type {value} is not supported.");
                }
            }
        }

        /// <summary>
        /// Serialize the contract to an xml string
        /// </summary>
        /// <returns>An xml string of this data contract</returns>
        public string ToXml()
        {
            try
            {
                var serializer = new XmlSerializer(GetType());
                var writer = new StringBuilder();      
                // The serializer is built for the contract's own type.
                serializer.Serialize(new StringWriter(writer), this);

                // Remove encoding 
                writer.Replace(" encoding=\"utf-16\"", "");

                return writer.ToString();
            }
            catch (Exception ex)
            {
                throw new SerializationException($"Could not serialize {GetType()}. See inner exception for details.", ex);
            }
            
        }

        /// <summary>
        /// Deserialize an xml string into a Data contract instance
        /// </summary>
        /// <param name="xml">Data series format xml string</param>
        /// <returns>Data series format</returns>
        public static T FromXml<T>(string xml)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                StringReader reader = new StringReader(xml);
                // DTDs are rejected outright and no external resolver is used, so a document
                // containing a DOCTYPE fails here instead of expanding entities or fetching
                // external resources.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                return (T)serializer.Deserialize(XmlReader.Create(reader, settings));

            }
            catch (Exception ex)
            {
                // The message leaves out the input, so the exception text carries no card or
                // wallet data it contained.
                throw new SerializationException(
                    $"Could not deserialize xml string to {typeof(T)}. See inner exception for details", ex);
            }
            
        }
    }
}
