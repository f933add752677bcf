/*
 * Holds a user's reply text and an optional error text, both nullable.
 */
namespace MelveDex.Plugin.Nepting.Interaction
{
    internal class Answer
    {
        public string? Answered { get; set; }
        public string? Error { get; set; }
    }
}
