/*
 * Describes a read request by display text and ReadType. The constructor starts them at an empty
 * string and ReadType.Unknown, and ToString prints both.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public class ReaderRequest
    {
        public string DisplayText { get; set; }
        public ReadType ReadType { get; set; }

        public ReaderRequest()
        {
            DisplayText = "";
            ReadType = ReadType.Unknown;
        }

        public override string ToString()
        {
            return $"[ReaderRequest: DisplayText={DisplayText}; " +
                $"ReadType={ReadType}]";
        }
    }
}
