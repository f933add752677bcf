/*
 * Persists the service's minimum log level and its list of registered payment plugins in the
 * SQLite database behind MelveDexContext. Each public method opens its own short-lived context, so
 * nothing is cached between calls and each write is committed by a single SaveChanges inside that
 * method. Most public methods log a trace line on entry and, on any exception, log the message at
 * error level and rethrow; SetInitialiseStatus throws without logging. GetAllPluginInfos maps
 * stored rows into PluginInformation objects, building each plugin's EAM through PluginFactory and
 * giving it its own log service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveDex.Domain;
using MelveDex.Factory.Standard2;
using MelraRen.Core.SQLite.Tables;
using Microsoft.EntityFrameworkCore;

namespace MelraRen.Core.SQLite
{
    public class DataBaseController : IDataBaseController
    {
        private readonly LogService logService;

        public DataBaseController(LogService logService)
        {
            this.logService = logService;
        }

        public void SetLogLevel(LoggingLevel level)
        {
            logService.ServiceLog(LoggingLevel.TRACE, "DB.SetLogLevel()");

            // The level row always uses key 1, so repeated calls keep a single row; the enum is
            // stored as its int value.
            MinLoggingLevel levelDTO = new MinLoggingLevel { ID = 1, LoggingLevel = (int)level };

            try
            {
                using (var dbcontent = new MelveDexContext())
                {
                    // An existing row is removed and the new one added in the same context, so one
                    // SaveChanges replaces it; with an empty table only the insert happens.
                    var p = dbcontent.MinLoggingLevel.FirstOrDefault(p => p.ID == 1);
                    if (p != null)
                        dbcontent.Remove(p);
                    dbcontent.Add(levelDTO);
                    dbcontent.SaveChanges();

                    logService.ServiceLog(LoggingLevel.INFO, "Payment plugin successfully added to database LogLevel: " + level.ToString());
                }
            }
            catch (Exception ex)
            {
                logService.ServiceLog(LoggingLevel.ERROR, "Database error: " + ex.Message);
                throw;
            }
        }

        public LoggingLevel GetLogLevel()
        {
            logService.ServiceLog(LoggingLevel.TRACE, "DB.GetLogLevel()");

            using (var dbcontent = new MelveDexContext())
            {
                // Reads the first row without filtering on ID, which after SetLogLevel is the row
                // with key 1.
                var level = dbcontent.MinLoggingLevel.FirstOrDefault();
                if (level == null)
                {
                    // On an empty table the default TRACE is written first, so later calls read it
                    // back instead of entering this branch again.
                    SetLogLevel(LoggingLevel.TRACE);
                    return LoggingLevel.TRACE;
                }
                return (LoggingLevel)level.LoggingLevel;
            }
        }

        public void AddPluginInfo(string id, ExternalAccessoryType type)
        {
            var pluginInfo = new PluginInformationDTO { ID = id, PSPType = (int)type};

            logService.ServiceLog(LoggingLevel.TRACE, "DB.AddPluginInfo()");
            try
            {
                // Validation and the duplicate check both throw before anything is written, and
                // their exceptions are logged and rethrown by the catch below.
                ValidatePluginInfo(pluginInfo);
                CheckIfDBContainsPlugin(pluginInfo);
                using (var dbcontent = new MelveDexContext())
                {
                    dbcontent.Add(pluginInfo);
                    dbcontent.SaveChanges();

                    logService.ServiceLog(LoggingLevel.INFO, "Payment plugin successfully added to database " + pluginInfo.ToString());
                }
            }
            catch (Exception ex)
            {
                logService.ServiceLog(LoggingLevel.ERROR, "Database error: " + ex.Message);
                throw;
            }
        }

        public List<PluginInformation> GetAllPluginInfos()
        {
            logService.ServiceLog(LoggingLevel.TRACE, "DB.GetAllPluginInfos()");
            try
            {
                using (var dbcontent = new MelveDexContext())
                {
                    // Ordered by ID so callers get the same order on every call.
                    var pluginInfoDTOs = dbcontent.PluginInformationDTO.OrderBy(p => p.ID).ToList();

                    // Map from PluginInformationDTO to PluginInformation
                    var pluginInfos = new List<PluginInformation>();

                    foreach (var pluginInfoDTO in pluginInfoDTOs)
                    {
                        // A stored PSPType number with no matching ExternalAccessoryType member is
                        // skipped with a warning instead of failing the whole list.
                        if (!Enum.IsDefined(typeof(ExternalAccessoryType), pluginInfoDTO.PSPType))
                        {
                            logService.ServiceLog(LoggingLevel.WARNING, $"Skipped fetching plugin {pluginInfoDTO.ID}. Unknown ExternalAccessoryType: {pluginInfoDTO.PSPType}");
                            continue;
                        }

                        var pluginInfo = new PluginInformation
                        {
                            ID = pluginInfoDTO.ID,
                            PSPType = (ExternalAccessoryType)pluginInfoDTO.PSPType,
                            EAM = PluginFactory.GetPluginFactory().GetEAM((ExternalAccessoryType)pluginInfoDTO.PSPType, pluginInfoDTO.ID),
                            Initialized = pluginInfoDTO.Initialized
                        };

                        // Each plugin gets its own LogService named type, dash, ID; for example, a
                        // plugin of type T with ID "42" logs as "T-42". It starts from the
                        // controller's current minimum level.
                        string logIdentifier = pluginInfo.PSPType.ToString() + "-" + pluginInfo.ID;
                        LogService eamLogService = new LogService(logIdentifier);
                        eamLogService.MinLoggingLevel = logService.MinLoggingLevel;
                        pluginInfo.EAM.SetLogService(eamLogService);

                        pluginInfos.Add(pluginInfo);
                    }

                    return pluginInfos;
                }
            }
            catch (Exception ex)
            {
                logService.ServiceLog(LoggingLevel.ERROR, "Database error: " + ex.Message);
                throw;
            }
        }

        public void DeletePluginInfo(string id)
        {
            logService.ServiceLog(LoggingLevel.TRACE, "DB.DeletePluginInfo()");
            try
            {
                using (var dbcontent = new MelveDexContext())
                {
                    // An unknown ID is not an error: the method returns without writing.
                    var pluginInfoDTO = dbcontent.PluginInformationDTO.FirstOrDefault(p => p.ID == id);
                    if (pluginInfoDTO == null)
                        return;
                    dbcontent.Remove(pluginInfoDTO);
                    dbcontent.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logService.ServiceLog(LoggingLevel.ERROR, "Database error: " + ex.Message);
                throw;
            }
        }

        public void DeleteAllPlugins()
        {
            logService.ServiceLog(LoggingLevel.TRACE, "DB.DeleteAllPlugins()");
            try
            {
                using (var dbcontent = new MelveDexContext())
                {
                    // All rows are loaded and marked for removal, then deleted in one SaveChanges;
                    // an empty table makes this a no-op.
                    List<PluginInformationDTO> plugins = dbcontent.PluginInformationDTO.ToList();
                    foreach (var p in plugins)
                    {
                        dbcontent.Remove(p);
                    }
                    dbcontent.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logService.ServiceLog(LoggingLevel.ERROR, "Database error: " + ex.Message);
                throw;
            }
        }

        public void SetInitialiseStatus(string pluginId, bool initialised)
        {
            using (var dbcontent = new MelveDexContext())
            {
                // Unlike the other writers, a missing plugin here throws a ServiceException
                // directly, with no error log.
                var pluginInfoDTO = dbcontent.PluginInformationDTO.Where(p => p.ID == pluginId).FirstOrDefault();
                if (pluginInfoDTO == null)
                {
                    throw new ServiceException(ServiceException.ServiceErrorCode.PluginDoesNotExist, "Terminal connection with this ID does not exist");
                }
                // The row is tracked by this context, so changing the flag and saving issues the
                // update.
                pluginInfoDTO.Initialized = initialised;
                dbcontent.SaveChanges();
            }
        }

        private void ValidatePluginInfo(PluginInformationDTO pluginInfo)
        {
            try
            {
                if (string.IsNullOrEmpty(pluginInfo.ID))
                {
                    logService.ServiceLog(LoggingLevel.ERROR, "Database error: Plugin ID missing");
                    throw new ServiceException(ServiceException.ServiceErrorCode.ParameterIsNull, "Plugin ID missing");
                }
                // A plugin must have a type other than ExternalAccessoryType.None.
                if (pluginInfo.PSPType == (int) ExternalAccessoryType.None)
                {
                    logService.ServiceLog(LoggingLevel.ERROR, "Database error: Plugin type can not be None");
                    throw new ServiceException(ServiceException.ServiceErrorCode.UnknownEAManagementType, "Plugin type can not be None");
                }
            }
            catch (Exception ex)
            {
                // Both ServiceExceptions above pass through ExceptionHandler.HandleBasicException,
                // and whatever it returns is what gets thrown.
                throw ExceptionHandler.HandleBasicException(ex);
            }
        }

        private void CheckIfDBContainsPlugin(PluginInformationDTO plugin)
        {
            using (var dbcontent = new MelveDexContext())
            {
                // Throws EngineException when a row already has the same ID, so AddPluginInfo
                // never inserts a second row with that ID.
                var p = dbcontent.PluginInformationDTO.Where(p => p.ID == plugin.ID).FirstOrDefault();
                if (p != null)
                {
                    throw new EngineException("Plugin with this ID already exists");
                }
            }
        }
    }
}
