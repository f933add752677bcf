/*
 * Serves as the base for the request classes, each serialized as a TRANSACTION element. The
 * constructor stamps the current training mode and session id from MxCommands and copies the
 * static default timeout; subclasses then set FUNCTION_GROUP and COMMAND in their own
 * constructors, which run after this one. ToXml serializes the runtime subclass, so its extra
 * elements are included.
 */
using MX.Commands;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [XmlRoot("TRANSACTION")]
    public class Transaction
    {
        /// <summary>
        /// Default timeout to terminal.
        /// </summary>
        [XmlIgnore] 
        public static int DefaultTimeout = 5;
        [XmlIgnore]  
        public int TerminalTimeOut { get; private set; }

        /// <summary>
        /// Is MAC needed for this command.
        /// </summary>
        [XmlIgnore]
        internal bool IsNeedMAC
        {
            get
            {
                // PING, REGISTER and EXCHANGE_KEYS are exempt; any other value, including null,
                // counts as needing a MAC.
                return (COMMAND != "PING" && COMMAND != "REGISTER" && COMMAND != "EXCHANGE_KEYS");
            }

        }

        /// <summary>
        /// Order values fix the element sequence in the output; subclass elements are written after
        /// these.
        /// </summary>
        [XmlElement(ElementName = "FUNCTION_GROUP", Order = 1)]
        public string FUNCTION_GROUP { get; set; }
        [XmlElement(ElementName = "COMMAND", Order = 2)]
        public string COMMAND { get; set; }
        [XmlElement(ElementName = "SESSION_ID", Order = 3)]
        public string SESSION_ID { get; set; }
        [XmlElement(ElementName = "TRAINING_MODE", Order = 4)]
        public string TRAINING_MODE { get; set; }
        [XmlElement(ElementName = "TRANSACTION_TIME", Order = 5)]
        public string TRANSACTION_TIME { get; set; }
        [XmlElement(ElementName = "MAC", Order = 6)]
        public string MAC { get; set; }

        public Transaction()
        {
            TRAINING_MODE = MxCommands.GetTrainigMode();
            SESSION_ID = MxCommands.GetSessionId();

            TerminalTimeOut = DefaultTimeout;
        }

        public void SetTerminalTimeOut(int seconds)
        {
            TerminalTimeOut = seconds;
        }

        /// <summary>
        /// Serializing with GetType() instead of typeof(Transaction) makes subclass elements such
        /// as CHAIN appear, and the empty namespace entry drops the xsi and xsd declarations from
        /// the root.
        /// </summary>
        public string ToXml()
        {
            //  remove default xml namespaces
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] {XmlQualifiedName.Empty});
            //  Get the type of the object.
            Type xmlType = this.GetType();
            //  First parmater of the new XmlSerializer, determines the name of the XML.
            XmlSerializer xmlSerializer = new XmlSerializer(xmlType);
            
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            using (StringWriter textWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter,settings)) 
                {
                    //  Produce the XML string from this object.
                    xmlSerializer.Serialize(xmlWriter, this,ns);
                    //  Return the XML string.
                    return textWriter.ToString();
                }

            }
        }
    }
}
