// The error body of the PAX cloud API, which the folder lacks: the code and message that
// RequestHandler.HandleError maps to engine exceptions.
namespace MelveDex.Plugin.LorsaDex.PAX {
    internal class Error {
        public int code {get; set;}
        public string message {get; set;}
    }
}
