/*
 * Holds a single refresh token string; the class has no other members.
 */
namespace MelveDex.Plugin.LorsaDex.PAX.Requests {
    internal class Refresh {
        public string refreshToken {get; set;}
    }
}
