/*
 * Extends the shared request with purchase options: the original transaction identifiers,
 * installment terms, a gratuity flag, a QR code string and two more flags. The constructor creates
 * empty OriginalIds and Installments and sets the flags to false, so a plain purchase needs none
 * of them set. The text forms append these fields after the base request text.
 */
using System;

namespace MelveDex.Domain.EFT
{
    public class PurchaseRequest : BaseRequest
    {
        public TransactionIdentification OriginalIds { get; set; }
        public Installments Installments { get; set; }
        public Boolean AskGratuity { get; set; }
        public String QRCode { get; set; }
        public Boolean EnablePLB { get; set; }
        public Boolean ForceFlag {get;set;}

        public PurchaseRequest () : base()
        {
            OriginalIds = new TransactionIdentification ();
            Installments = new Installments ();
            AskGratuity = false;
            QRCode = String.Empty;
            EnablePLB = false;
            ForceFlag = false;
        }

        public override string ToString ()
        {
            return base.ToString() + $" [PurchaseRequest: "
                + $"AskGratuity={AskGratuity}; "
                + $"OriginalIds={OriginalIds}; "
                + $"Installments={Installments}; "
                + $"QRCode={QRCode}; "
                + $"EnablePLB={EnablePLB}; "
                + $"ForceFlag={ForceFlag}]";     
        }

        /// <summary>
        /// Not virtual, so a PurchaseRequest held as a BaseRequest prints only the base part; the
        /// null-conditional calls print nothing for a cleared OriginalIds or Installments.
        /// </summary>
        public string PrettyPrint ()
        {
            return base.PrettyPrint() + $"\n[PurchaseRequest: \n"
                + $"  AskGratuity={AskGratuity}; "
                + $"\n  OriginalIds={OriginalIds?.PrettyPrint()}; "
                + $"\n  Installments={Installments?.PrettyPrint()}; "
                + $"\n  QRCode={QRCode}; "
                + $"\n  EnablePLB={EnablePLB}; "
                + $"\n  ForceFlag={ForceFlag}]";
        }
    }
}
