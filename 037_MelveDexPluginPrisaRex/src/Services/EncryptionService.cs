/*
 * Signs outgoing requests before they are sent. PreRequestScriptAsync reflects over the request's
 * properties to collect the JSON keys that hold values, stamps a millisecond timestamp and sorts
 * the keys. It then renders them as key=value pairs and signs the &-joined string with RSA
 * SHA-256, using a base64 private key from settings. The signature is written back into Sign and
 * the same request object is returned. The helpers share a map from JSON key to property name,
 * built in the first pass and reused when reading values.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PrisaRex.Requests;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace MelveDex.Plugin.PrisaRex.Services
{
    internal class EncryptionService : IEncryptionService
    {
        private readonly ISettingsService _settingsService;

        public EncryptionService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public Task<IPrisaRexBaseRequest> PreRequestScriptAsync(IPrisaRexBaseRequest requestBody)
        {
            var jsonToCSharpMapping = new Dictionary<string, string>();
            var requestParams = GenerateRequestParamsList(requestBody, jsonToCSharpMapping);

            // The same string goes into the request and into the signed text, so the timestamp
            // that is sent matches the one that was signed.
            var currentTimeInMsString = GetCurrentTimeInMsString();
            requestBody.Timestamp = currentTimeInMsString;

            // Sorted with the default string comparer after timestamp has been appended, so
            // timestamp takes its sorted place instead of staying last; for example appid,
            // order_amount, timestamp.
            requestParams = requestParams.OrderBy(k => k).ToList();
            var parameterValueList = ConvertRequestParamsToParameterValueList(requestParams, requestBody, jsonToCSharpMapping, currentTimeInMsString);
            requestBody.Sign = GenerateSignedString(parameterValueList);

            return Task.FromResult(requestBody);
        }

        private List<string> GenerateRequestParamsList(IPrisaRexBaseRequest requestBody, Dictionary<string, string> jsonToCSharpMapping)
        {
            List<string> requestParams = new List<string>();

            var properties = requestBody.GetType().GetProperties();
            foreach (var property in properties)
            {
                var jsonPropertyAttribute = property.GetCustomAttribute<JsonPropertyAttribute>();
                // Falls back to the lower-cased C# name when there is no JsonProperty, so Version
                // becomes version.
                var jsonKeyName = jsonPropertyAttribute?.PropertyName ?? property.Name.ToLower();

                // Recorded before the skip below, so sign and timestamp are mapped too; the later
                // lookup of the timestamp key needs this entry.
                jsonToCSharpMapping[jsonKeyName] = property.Name;

                // Sign is never part of the signed text, and timestamp is added once after the
                // loop whatever its current value is.
                if (jsonKeyName == "sign" || jsonKeyName == "timestamp") continue;

                var value = property.GetValue(requestBody);

                if (value != null)
                {
                    // Non-string values count whenever they are not null, but strings count only
                    // when they contain non-whitespace, so empty fields are left out of the
                    // signature.
                    var isStringAndIsValid = !(value is string@string && string.IsNullOrWhiteSpace(@string));
                    if (isStringAndIsValid)
                    {
                        requestParams.Add(jsonKeyName);
                    }
                }
            }

            requestParams.Add("timestamp");

            return requestParams;
        }

        private List<string> ConvertRequestParamsToParameterValueList(
            List<string> requestParams,
            IPrisaRexBaseRequest requestBody,
            Dictionary<string, string> jsonToCSharpMapping,
            string currentTimeInMsString)
        {
            List<string> parameterValueList = new List<string>();

            foreach (var requestParam in requestParams)
            {
                var propertyName = jsonToCSharpMapping[requestParam];
                var value = requestBody.GetType().GetProperty(propertyName)?.GetValue(requestBody, null)?.ToString();

                // Example: an order_amount of "10.50" is signed as 10.5 and "10.00" as 10, while
                // text that does not parse as a decimal is signed unchanged.
                if (requestParam == "order_amount")
                {
                    value = RemoveTrailingZeros(value);
                }

                if (requestParam == "timestamp")
                {
                    // The value read from the property is ignored here in favour of the timestamp
                    // generated for this request.
                    parameterValueList.Add(requestParam + "=" + currentTimeInMsString);
                }
                else
                {
                    parameterValueList.Add(requestParam + "=" + value);
                }
            }

            return parameterValueList;
        }

        private string GenerateSignedString(List<string> parameterValueList)
        {
            string concatenatedString = string.Join("&", parameterValueList);
            // The Secret setting must be the base64 of a key that PrivateKeyFactory can read, and
            // the cast below then requires an RSA private key with CRT parameters.
            byte[] privateKeyBytes = Convert.FromBase64String(_settingsService.GetValueString(SettingType.Secret));

            // Load private key
            RsaPrivateCrtKeyParameters privateKey = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(privateKeyBytes);

            // Convert to .NET RSA
            RSAParameters rsaParams = DotNetUtilities.ToRSAParameters(privateKey);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(rsaParams);

            byte[] concatenatedBytes = Encoding.UTF8.GetBytes(concatenatedString);

            // Signs the UTF-8 bytes of the joined string with PKCS#1 v1.5 padding, and the base64
            // of the result becomes Sign.
            byte[] signedBytes = rsa.SignData(concatenatedBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            string signedString = Convert.ToBase64String(signedBytes);

            return signedString;
        }

        private string GetCurrentTimeInMsString()
        {
            var epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Milliseconds since the Unix epoch in UTC, rounded to a whole number; for example,
            // 1.5 s after the epoch gives "1500".
            var currentMilliseconds = (long)Math.Round((DateTime.UtcNow - epochStart).TotalMilliseconds);
            return currentMilliseconds.ToString();
        }

        private string RemoveTrailingZeros(string input)
        {
            if (decimal.TryParse(input, out decimal number))
            {
                return number.ToString("G29");
            }
            return input;
        }
    }
}
