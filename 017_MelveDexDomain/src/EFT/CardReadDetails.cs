/*
 * Extends CardDetails with a read result code, extra key/value pairs and the entry method, which
 * start at VerifyCardData, an empty dictionary and None. Its text forms append their own section
 * after the masked card text of the base class.
 */
using System;
using System.Collections.Generic;

namespace MelveDex.Domain.EFT
{
    public class CardReadDetails : CardDetails
    {
        public ResultCode ResultCode { get; set; }
        public Dictionary<String, String> KeyValuePairs { get; set; }
        public EntryMethod EntryMethod { get; set; }
        
        public CardReadDetails () : base()
        {
            ResultCode = ResultCode.VerifyCardData;
            KeyValuePairs = new Dictionary<string, string> ();
            EntryMethod = EntryMethod.None;;
        }

        public override string ToString ()
        {
            return base.ToString() + $"[CardReadDetails: "
                + $"ResultCode={ResultCode}; "
                + $"KeyValuePairs={KeyValuePairs}; "
                + $"EntryMethod={EntryMethod}]";
        }

        /// <summary>
        /// This PrettyPrint hides the base one rather than overriding it, so it runs only through a
        /// CardReadDetails reference.
        /// </summary>
        public string PrettyPrint()
        {
            return base.PrettyPrint() + "[CardReadDetails: \n"
                + $"   ResultCode={ResultCode}; "
                + $"\n   KeyValuePairs={KeyValuePairs}; "
                + $"\n   EntryMethod={EntryMethod}]";

        }
    }
}
