/*
 * Holds an id and value string pair, both starting empty, as one implementation of
 * IAdditionalData, with a one-line and an indented text form.
 */
using System;

namespace MelveDex.Domain.EFT
{
    public class Tags : IAdditionalData
    {
        public String Id { get;set; }
        public String Value { get;set; }

        public Tags () {
            this.Id = String.Empty;
            this.Value = String.Empty;
        }
        
        public override string ToString ()
        {
            return $"[Tags: Id={Id}; Value={Value}]";
        }

        public string PrettyPrint()
        {
            return $"[Tags: \n   Id={Id}; \n   Value={Value}]";
        }
    }
}
