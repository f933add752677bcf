/*
 * Typed access to the MX settings kept in MxParams.Config under GeneralInfo.Path. Each property
 * reads its key through the inherited getValue, which falls back to a built-in default, and writes
 * back through setValue as text. Numbers and the enum are parsed on every read, and booleans are
 * stored through ToString, so they round-trip as "True" or "False".
 */
namespace MX.Models
{
    using System;
    using System.IO;

    public class MxParams : CommonInfra.Setting
    {

        public  MxParams()  : base(GeneralInfo.Path, "MxParams.Config") { }
        
        public  string PinPadConnection { get { return getValue("PinPadConnection", "TCPIP"); } set { setValue("PinPadConnection", value.ToString()); } }
        public  string Addres  { get { return getValue("Addres", "000.000.000.000"); } set { setValue("Addres", value.ToString()); } }
        /// <summary>
        /// Int32.Parse throws when the stored text is not a whole number, and TimeOut does the
        /// same.
        /// </summary>
        public  int Port  { get { return Int32.Parse(getValue("Port", "5015")); }  set { setValue("Port", value.ToString()); } }
        /// <summary>
        /// Only the exact text "True" reads as true, so "true" or any other value reads as false;
        /// this matches what bool.ToString writes.
        /// </summary>
        public  bool IsLog { get { return getValue("IsLog", "True") == "True"; } set { setValue("IsLog", value.ToString()); } }
        public  string LogPath { get { return getValue("LogPath", ""); } set { setValue("LogPath", value.ToString()); } }
        public  string SecurityFileDB { get { return getValue("SecurityFileDB", "Sec.DB"); } set { setValue("SecurityFileDB", value.ToString()); } }
        public  int TimeOut { get { return Int32.Parse(getValue("TimeOut", "10")); }  set { setValue("TimeOut", value.ToString()); } }
        public  bool IgnoreMACResponse { get { return getValue("IgnoreMACResponse", "False") == "True"; }  set { setValue("IgnoreMACResponse", value.ToString()); } }
        
        public  pinPadlModel PinPadModel {
            get
            {
                // The value is stored under the key TerminalModel, not PinPadModel. Enum.Parse
                // here is case-sensitive and throws when the text names no pinPadlModel member.
                return (pinPadlModel)Enum.Parse(typeof(pinPadlModel), getValue("TerminalModel", "MX925"));
            }
            set
            {
                setValue("TerminalModel", value.ToString());
            }
        }

        public bool IsDHCP { 
            get
            {
                string getDHCP = getValue("IsDHCP", "False");
                if (getDHCP == "True") return true;
                return false;
            }
            set
            {
                setValue("IsDHCP", value.ToString());
            }
        }
        public  string PhysicalMacAddress { get { return getValue("PhysicalMacAddress", ""); } set { setValue("PhysicalMacAddress", value.ToString()); }}

        public  string PayByFaceBaseUrl { get { return getValue("PayByFaceBaseUrl", "https://api.preciate.me/payment/api"); } set { setValue("PayByFaceBaseUrl", value.ToString()); }}

        public  string PayByFaceApiKey { get { return getValue("PayByFaceApiKey", "YOUR_PAYBYFACE_API_KEY"); } set { setValue("PayByFaceApiKey", value.ToString()); }}

    }//End of class

}//End of namespace
