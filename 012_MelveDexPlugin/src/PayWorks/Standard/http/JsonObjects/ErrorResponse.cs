/*
 * Shapes for a JSON error reply: a root with a status string and an error holding a numeric code,
 * its origin and two descriptions.
 */
namespace MelveDex.Plugin.PayWorks.Standard.http.JsonObjects
{
    class ErrorResponse
    {
        public class Error
        {
            public int errorCode { get; set; }
            public string errorOrigin { get; set; }
            public string errorDescription { get; set; }
            public string errorDeveloperDescription { get; set; }
        }

        public class RootObject
        {
            public Error error { get; set; }
            public string status { get; set; }
        }
    }
}
