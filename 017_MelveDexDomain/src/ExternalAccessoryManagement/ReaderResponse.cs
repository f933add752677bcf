/*
 * Holds read data and its ReadType, initialized to an empty string and ReadType.Unknown, with
 * ToString showing both fields.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public class ReaderResponse
    {
        public string Data { get; set; }
        public ReadType ReadType { get; set; }

        public ReaderResponse()
        {
            Data = "";
            ReadType = ReadType.Unknown;
        }

        public override string ToString()
        {
            return $"[ReaderResponse: Data={Data}; " +
               $"ReadType={ReadType}]";
        }
    }
}
