/*
 * Holds the login id, password and application id as settable strings.
 */
namespace MelveDex.Plugin.LorsaDex.PAX.Requests {
    internal class Login {
        public string loginId {get; set;}
        public string password {get; set;}
        public string applicationId {get; set;}
    }
}
