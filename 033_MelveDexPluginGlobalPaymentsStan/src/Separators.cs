namespace MelveDex.Plugin.GlobalPayments.Standard
{
    internal class Separators
    {
        /// <summary>
        /// Separates the tag+value fields of a message.
        /// </summary>
        public const string FieldSeparator = "\x1c"; // Use 'File Separator'
        public const string RecordSeparator = "\x1d"; // Use 'Group Separator' because 'Record Separator' gives trouble reaing reports
        /// <summary>
        /// Not used by the request or response handling shown.
        /// </summary>
        public const string GroupSearator = "=";
        /// <summary>
        /// Flow-control byte sent while the terminal is still processing.
        /// </summary>
        public const string XON = "\x11";
    }
}
