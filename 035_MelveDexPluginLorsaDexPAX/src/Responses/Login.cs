// The sign-in reply of the PAX cloud API, which the folder lacks: the members RequestHandler reads
// after login and token refresh.
namespace MelveDex.Plugin.LorsaDex.PAX.Responses {
    internal class Login {
        public string token {get; set;}
        public string refreshToken {get; set;}
    }
}
