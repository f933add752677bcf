/*
 * Holds readable strings naming cardholder verification methods; Pin's value is the phrase
 * "Verified by PIN", not a single word.
 */
namespace MelveDex.Plugin.Moneris.Standard
{
    public class VerificationMethod
    {
        public const string Signature = "Signature";
        public const string Pin = "Verified by PIN";
        public const string SignatureAndPin = "Signature and PIN";
        public const string Mobile = "Mobile";
        public const string None = "None";
        public const string Unknown = "Unknown";
    }
}
