using MelveDex.Factory.Standard2;

namespace MelraRen.Core
{
        /// <summary>
        /// Used to store the plugin information on a sqlite DB
        /// </summary>
        class PluginInformationDTO
        {
                /// <summary>
                /// Persisted form of a plugin record; PSPType is stored as the integer enum value.
                /// </summary>
                public string ID { get; set; }
                public int PSPType { get; set; }
                public bool Initialized { get; set; }
                /// <summary>
                /// Derived from PSPType and not mapped to a column in the migrations.
                /// </summary>
                public string Name { get => ((ExternalAccessoryType)PSPType).ToString(); }
        }
}
