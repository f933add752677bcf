using System.Collections.Generic;
using MelveDex.Domain;
using MelveDex.Factory.Standard2;

namespace MelraRen.Core.SQLite
{
    /// <summary>
    /// The store of plugin registrations and the minimum log level that EngineServiceController
    /// uses; DataBaseController keeps them in SQLite.
    /// </summary>
    public interface IDataBaseController
    {
        void SetLogLevel(LoggingLevel level);
        LoggingLevel GetLogLevel();
        void AddPluginInfo(string id, ExternalAccessoryType type);
        List<PluginInformation> GetAllPluginInfos();
        void DeletePluginInfo(string id);
        void DeleteAllPlugins();
        void SetInitialiseStatus(string pluginId, bool initialised);
    }
}
