/*
 * Holds the API endpoint read once from settings at construction and refuses to hand it out while
 * it is null or empty.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.PrisaRex
{
    internal class RequestUrl
    {
        /// <summary>
        /// Captured once, so a later change to the Endpoint setting is not seen by an existing
        /// instance.
        /// </summary>
        private readonly string endpoint;

        public RequestUrl(ISettingsService settingsService)
        {
            endpoint = settingsService.GetValueString(SettingType.Endpoint);
        }

        public string Endpoint
        {
            get
            {
                // Every read runs the check again, so a missing endpoint surfaces as
                // MissingInformation at first use rather than at construction.
                CheckSettings();
                return endpoint;
            }
        }

        // To make sure that teh request settings exist.
        public void CheckSettings()
        {
            if (String.IsNullOrEmpty(endpoint))
            {
                throw new EAException(EAException.EAErrorCode.MissingInformation, "API endpoint is empty, please check settings");
            }
        }
    }
}
