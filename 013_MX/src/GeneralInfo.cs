/*
 * Holds process-wide terminal and site settings in static properties and reports this assembly's
 * version. Path and TcpIpAddress can be set by anyone, while the other static properties are
 * writable only inside the assembly. HealthCheck reads Model from here.
 */
using System;
using System.Reflection;

namespace MX
{

    public class GeneralInfo
    {
        #region const

        int iteration = 0;
        /// <summary>
        /// A public static field rather than a property, so any code can overwrite it at any time.
        /// </summary>
        public static string PinPadConnection;
        #endregion

        #region properties
        public static string Path { get; set; }
        public static string TcpIpAddress { get; set; }

        public static Decimal PinPadMainVersion { get; internal set; }
        public static Decimal PinPadMinurMinurVersion { get; internal set; }
        public static string ShvaTermId { get; internal set; }
        public static Boolean IsTestTerminal { get; internal set; }
        public static string VhqDeviceId { get; internal set; }

        public static string Chain { get; internal set; }
        public static string Store { get; internal set; }
        public static string Lane { get; internal set; }
        public static string Merchant_name { get; internal set; }
        public static string Model { get; internal set; }
        #endregion

        #region public methods
        public string GetVersion()
        {
            Assembly asm = Assembly.GetAssembly(typeof(GeneralInfo));
            string version = asm.FullName.Split(',')[1];

            if (version.Contains("Version"))
            {
                version = version.Split('=')[1];
            }
            else
                version = "1.0.0.0";

            return version;
        }
        #endregion

        public GeneralInfo(int Iteration = 0)
        {
            iteration = Iteration;
        }
    }
}
