/*
 * Builds a boarding result from query-string parameters, filling only the keys it finds and
 * leaving defaults for the rest.
 */
using System.Collections.Generic;

namespace MelveDex.Domain.EFT.Objects
{
    public class BoardedResponse
    {
        public string InstallationId { get; set; } = string.Empty;
        public bool IsBoarded { get; set; }
        public string BoardingRequestToken { get; set; } = string.Empty;

        /// <summary>
        /// Keys are looked up with the dictionary's own comparer, and a null dictionary throws.
        /// IsBoarded is true only when the boarded value lowercases to "true", so "TRUE" gives true
        /// while "1" or "yes" give false. A missing key leaves IsBoarded false and both strings
        /// empty.
        /// </summary>
        public static BoardedResponse ConvertQueryParameters(Dictionary<string, string> parametersDictionary)
        {
            var toRet = new BoardedResponse();

            if (parametersDictionary.TryGetValue("boarded", out string boardedValue) )
            {
                toRet.IsBoarded = boardedValue.ToLower() == "true";
            }
            
            if (parametersDictionary.TryGetValue("installationId", out string installationId) )
            {
                toRet.InstallationId = installationId;
            }
            
            if (parametersDictionary.TryGetValue("boardingRequestToken", out string boardingRequestToken) )
            {
                toRet.BoardingRequestToken = boardingRequestToken;
            }

            return toRet;
        }
    }
}
