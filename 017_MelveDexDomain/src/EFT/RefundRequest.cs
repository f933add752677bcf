/*
 * Extends the shared request with the original transaction identifiers, created empty, and a
 * ForceFlag starting false. Its text forms append these, with the tender type, after the base
 * request text. PrettyPrint hides the base one, so it runs only through a RefundRequest reference.
 */
using System;
namespace MelveDex.Domain.EFT
{
    public class RefundRequest : BaseRequest
    {
        public TransactionIdentification OriginalIds { get; set; }
        public Boolean ForceFlag {get;set;}

        public RefundRequest () : base()
        {
            OriginalIds = new TransactionIdentification ();
            ForceFlag = false;
        }

        public override string ToString ()
        {
            return base.ToString() + $" [RefundRequest: "
                + $"OriginalIds={OriginalIds}; "
                + $"TenderType={this.TenderType}; "
                + $"ForceFlag={ForceFlag}]";     
        }

        public string PrettyPrint ()
        {
            return base.PrettyPrint() + $"\n[RefundRequest: \n"
                + $"  OriginalIds={OriginalIds?.PrettyPrint()}; "
                + $"\n  TenderType={this.TenderType}; "
                + $"\n  ForceFlag={ForceFlag}]";
        }
    }
}
