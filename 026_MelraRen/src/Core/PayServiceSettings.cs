namespace MelraRen.Core
{
        /// <summary>
        /// Bound from the "MelveDex" configuration section.
        /// </summary>
        public class PayServiceSettings
        {
                /// <summary>
                /// Origins separated by semicolons, used for CORS.
                /// </summary>
                public string AdminUI { get; set; }
                public int LogCleanupIntervalInDays { get; set; }
        }
}
