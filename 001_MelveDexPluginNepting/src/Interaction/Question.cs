/*
 * Describes a prompt for a UI client: display text, button labels, an AuthenticationNeeded list,
 * min and max length, question type, and a timeout in milliseconds. The constructor gives every
 * member an empty value, so none is null on a new instance. The lengths are kept as strings, not
 * numbers.
 */
namespace MelveDex.Plugin.Nepting.Interaction
{
    internal class Question
    {
        public Question()
        {
            DisplayText = string.Empty;
            Buttons = new List<string>();
            AuthenticationNeeded = new List<string>();
            MinLength = string.Empty;
            MaxLength = string.Empty;
            QuestionType = string.Empty;
            TimeoutMilisecond = 0;
        }

        public string DisplayText { get; set; }
        public List<string> Buttons { get; set; }
        public List<string> AuthenticationNeeded { get; set; }
        public string MinLength { get; set; }
        public string MaxLength { get; set; }
        public string QuestionType { get; set; }
        public int TimeoutMilisecond { get; set; }
    }
}
