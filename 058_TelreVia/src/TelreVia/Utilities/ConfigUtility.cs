/*
 * Loads the configuration file named conf from the application's base directory and looks up
 * payment options in it. Each call rereads and deserializes the file; nothing is cached. A missing
 * file and malformed JSON are turned into the SDK's own exception types. GetPaymentOption adds
 * checks that options exist and that a requested service provider is listed.
 */
using GarvoTo.Exceptions;
using TelreVia.Models;
using Newtonsoft.Json;
using System.Linq;

namespace TelreVia.Utilities
{
    public static class ConfigUtility
    {

        public static ConfigModel GetConfig()
        {

            ConfigModel config = null;
            string path;

            string currentDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            path = System.IO.Path.Combine(currentDirectory, "conf");
            try
            {
                string text = FileUtility.ReadFile(path);
                config = JsonConvert.DeserializeObject<ConfigModel>(text);
            }
            catch (System.IO.FileNotFoundException)
            {
                throw new ConfigFileNotFoundException("Config file not found, check that it's exist in the same path of the sdk");
            }
            catch (JsonReaderException ex)
            {
                ConsoleUtility.Red(ex.Message);
                throw new ConfigFileNotWellStructuredException("Config file not well structured, check that its structure is the same as the sample file");
            }

            return config;

        }

        public static PaymentOption GetPaymentOption(string paymentOptionCode,string serviceProvider = null)
        {
            var config = GetConfig();
            if (config.paymentOptions == null)
            {
                throw new EmptyPaymentOptionsException("Config file not contain any payment option");
            }
            PaymentOption paymentOption = null;
            for (int i = 0; i < config.paymentOptions.Count(); i++)
            {
                // The first option whose code equals the argument wins. String equality here is
                // ordinal and case-sensitive, so card and CARD do not match.
                if (config.paymentOptions.ElementAt(i).code == paymentOptionCode)
                {
                    paymentOption = config.paymentOptions.ElementAt(i);
                    break;
                }
            }
            if (paymentOption == null)
            {
                // An unknown code is not an error here; the caller receives null and must handle
                // it.
                return null;
            }
            else
            {
                // A null or empty provider skips the check. Otherwise, for example, provider c
                // checked against serviceProviders [a, b] throws.
                if(!string.IsNullOrEmpty(serviceProvider))
                {
                    if (!paymentOption.serviceProviders.Contains(serviceProvider))
                    {
                        throw new ServiceProviderNotFoundException("Config file not contain this service provider for the selected payment option");
                    }
                }
                return paymentOption;
            }
        }

    }
}
