namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// A supported plugin is an object that holds the plugin name
    /// and its respective enum for an easy selection by the user
    /// </summary>
    public class SupportedPlugin
    {
        /// <summary>
        /// Holds the plugin type as an int, so it is not tied to one enum.
        /// </summary>
        public int PSPType { get; set; }
        public string Name { get; set; }
    }
}
