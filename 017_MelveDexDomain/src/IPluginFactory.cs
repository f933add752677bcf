using System.Collections.Generic;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Domain
{
    /// <summary>
    /// An interface to return an instance of an External Accessory Manager
    /// </summary>
    public interface IPluginFactory<T>
    {
        List<string> SupportedPlugins { get; }
        T ExternalAccessoryTypes { get; }
        /// <summary>
        /// Two lookups: by plugin name string or by the typed accessory value T.
        /// </summary>
        IEAManagement GetEAM(string plugin, string id);
        IEAManagement GetEAM(T externalAccessoryType, string id);
    }
}
