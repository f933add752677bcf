/*
 * Turns the raw reply string of each Argentea operation into an ArgenteaResponse by splitting it
 * on ';' and copying fields by position. Each operation has its own field order: purchase and void
 * read six fields, refund five, X and Z reports seven, and reprint and last-transaction status
 * one. Every field goes through CheckValue, so a short reply leaves the missing trailing fields
 * empty instead of throwing.
 */
using System;

namespace MelveDex.Plugin.Argentea
{
    internal class ArgenteaMapperService : IArgenteaMapperService
    {
        public ArgenteaResponse PurchaseArgenteaResponse(string response)
        {
            // Only one element is read per field, so a receipt text containing ';' is cut at its
            // first one, and a null reply throws at Split before any field is read. Example:
            // "T1;1250;OK;APPROVED;00;PAN ****1234" gives TerminalID T1, Amount 1250, Result OK,
            // AcquirerCode 00 and Receipt "PAN ****1234".
            var delimiter = ";";
            string[] words = response.Split(delimiter.ToCharArray());

            return new ArgenteaResponse()
            {
                TerminalID = CheckValue(words, 0),
                Amount = CheckValue(words, 1),
                Result = CheckValue(words, 2),
                DescriptiveInformation = CheckValue(words, 3),
                AcquirerCode = CheckValue(words, 4),
                Receipt = CheckValue(words, 5)
            };
        }

        public ArgenteaResponse RefundArgenteaResponse(string response)
        {
            // A refund reply has no acquirer code, so the receipt sits at index 4 and AcquirerCode
            // is not assigned.
            var delimiter = ";";
            string[] words = response.Split(delimiter.ToCharArray());

            return new ArgenteaResponse()
            {
                TerminalID = CheckValue(words, 0),
                Amount = CheckValue(words, 1),
                Result = CheckValue(words, 2),
                DescriptiveInformation = CheckValue(words, 3),
                Receipt = CheckValue(words, 4)
            };
        }

        public ArgenteaResponse VoidArgenteaResponse(string response)
        {
            var delimiter = ";";
            string[] words = response.Split(delimiter.ToCharArray());

            return new ArgenteaResponse()
            {
                TerminalID = CheckValue(words, 0),
                Amount = CheckValue(words, 1),
                Result = CheckValue(words, 2),
                DescriptiveInformation = CheckValue(words, 3),
                AcquirerCode = CheckValue(words, 4),
                Receipt = CheckValue(words, 5)
            };
        }

        public ArgenteaResponse RePrintArgenteaResponse(string response)
        {
            // A reprint reply is read as the receipt text alone, taken from the first field.
            var delimiter = ";";
            string[] words = response.Split(delimiter.ToCharArray());

            return new ArgenteaResponse()
            {
                Receipt = CheckValue(words, 0),
            };
        }

        public ArgenteaResponse GetLastTransArgenteaResponse(string response)
        {
            // Only the first field is read, as Result; Amount and every other field are left
            // unassigned.
            var delimiter = ";";
            string[] words = response.Split(delimiter.ToCharArray());

            return new ArgenteaResponse()
            {
                Result = CheckValue(words, 0),
            };
        }

        public ArgenteaResponse XReportArgenteaResponse(string response)
        {
            // X and Z replies share this seven-field layout; ResponseHandler uses only Receipt
            // from it.
            var delimiter = ";";
            string[] words = response.Split(delimiter.ToCharArray());

            return new ArgenteaResponse()
            {
                BankActivationCount = CheckValue(words,0),
                TerminalID = CheckValue(words, 1),
                ABI = CheckValue(words, 2),
                SUM = CheckValue(words, 3),
                Result = CheckValue(words, 4),
                TransactionDescription = CheckValue(words, 5),
                Receipt = CheckValue(words, 6)
            };
        }

        public ArgenteaResponse ZReportArgenteaResponse(string response)
        {
            var delimiter = ";";
            string[] words = response.Split(delimiter.ToCharArray());

            return new ArgenteaResponse()
            {
                BankActivationCount = CheckValue(words, 0),
                TerminalID = CheckValue(words, 1),
                ABI = CheckValue(words, 2),
                SUM = CheckValue(words, 3),
                Result = CheckValue(words, 4),
                TransactionDescription = CheckValue(words, 5),
                Receipt = CheckValue(words, 6)
            };
        }

        /// <summary>
        /// Returns the element at i, or an empty string when reading it throws, as for an index
        /// past the end; for example, a three-field reply yields "" for index 5.
        /// </summary>
        private string CheckValue(string[] splitList, int i)
        {
            try
            {
                return splitList[i];
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
