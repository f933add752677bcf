/*
 * Holds one plugin's identity (ID plus PSPType), its accessory-management object and an init flag.
 * It also relays the plugin's callbacks to the EngineServiceController singleton, tagging most of
 * them with the plugin ID. Equality and hashing use only ID and PSPType, so two instances for the
 * same plugin match in collections regardless of their other state.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Factory.Standard2;

namespace MelraRen.Core
{
        public class PluginInformation
        {
                /// <summary>
                /// Cache behind the EFT property.
                /// </summary>
                IEFT eft;

                public string ID { get; set; }

                public IEAManagement EAM { get; set; }

                public bool Initialized { get; set; }

                public IEFT EFT
                {
                        get
                        {
                                // With no EAM there is nothing to ask, so null is returned and
                                // nothing is cached.
                                if (EAM is null) return null;
                                // Fetched once and then reused, even if EAM is later replaced. A
                                // null result is requested again on the next read.
                                if (eft is null) eft = EAM.GetEFT();
                                return eft;
                        }
                }

                public ExternalAccessoryType PSPType { get; set; }

                public override bool Equals(object pluginInfo)
                {
                        if (pluginInfo is null) return false;

                        PluginInformation pluginType = pluginInfo as PluginInformation;
                        if (pluginType is null) return false;

                        return ID == pluginType.ID && PSPType == pluginType.PSPType;
                }

                public bool Equals(PluginInformation p)
                {
                        if (p is null) return false;

                        // Return true if the fields match:
                        return (ID == p.ID) && (PSPType == p.PSPType);
                }

                /// <summary>
                /// Needs a non-null ID, since ID.GetHashCode() is called directly. Equal instances
                /// hash alike because both methods use only ID and PSPType.
                /// </summary>
                public override int GetHashCode()
                {
                        return ID.GetHashCode() ^ PSPType.GetHashCode();
                }

                /// <summary>
                /// Example: PSPType T and ID "7" give "[T-7]".
                /// </summary>
                public override string ToString() => $"[{PSPType.ToString()}-{ID}]";

                public void OnUrlGenerated(string url, string connectionId)
                {
                        // Passes the caller's connection id rather than the plugin ID, unlike the
                        // other relays.
                        EngineServiceController.Instance.OnUrlGenerated(url, connectionId);
                }

                public void OnConnectionStatusChanged(ConnectionStatus connectionStatus)
                {
                        EngineServiceController.Instance.OnConnectionStatusChanged(connectionStatus, ID);
                }

                public void OnBarcodeBarcodeRead(string code, BarcodeType type)
                {
                        EngineServiceController.Instance.OnBarcodeBarcodeRead(code, type, ID);
                }

                public void OnPrintingEvent(string status)
                {
                        EngineServiceController.Instance.OnPrintingEvent(status, ID);
                }

                public void OnPairingCodeCreated(string message)
                {
                        EngineServiceController.Instance.OnPairingCodeCreated(message, ID);
                }

                public void OnPublishProgressUpdate(string message)
                {
                        EngineServiceController.Instance.OnPublishProgressUpdate(message, ID);
                }
        }
}
