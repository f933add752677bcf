/*
 * Holds one state string; the class has no other members.
 */
namespace MelveDex.Plugin.LorsaDex.PAX.Responses {
    internal class State {
        public string state {get; set;}
    }
}
