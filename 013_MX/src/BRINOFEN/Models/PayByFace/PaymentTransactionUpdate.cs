/*
 * Holds the status change of one payment transaction, keyed by its transaction number: status,
 * reason, status date, confirmation code and approval date. An instance is built either empty,
 * with properties set afterwards, or from a PaymentTransaction by copying the same six values.
 * ToString writes them as labelled lines, and Equals compares them field by field.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using CommonInfra.Database;
using MX.Models.PayByFace;
 
namespace MX.Models.PayByFace
{
    public class PaymentTransactionUpdate : JsonFactory<PaymentTransactionUpdate>
    {
        public PaymentTransactionUpdate() { }

        /// <summary>
        /// Takes a snapshot of the source at construction time; later changes to the DateTime
        /// values on paymentTransaction are not seen here. A null argument throws
        /// NullReferenceException on the first assignment.
        /// </summary>
        public PaymentTransactionUpdate(PaymentTransaction paymentTransaction)
        {
            paymentApprovalDate = paymentTransaction.paymentApprovalDate;
            status = paymentTransaction.status;
            statusDate = paymentTransaction.statusDate;
            statusReason = paymentTransaction.statusReason;
            transactionConfirmationCode = paymentTransaction.transactionConfirmationCode;
            transactionNumber = paymentTransaction.transactionNumber;
        }
        /// <summary>
        /// Gets or Sets Status
        /// </summary>
        public PaymentTransactionStatus status { get; set; }
        /// <summary>
        /// Gets or Sets TransactionNumber
        /// </summary>
        public String transactionNumber { get; set; }
        /// <summary>
        /// Gets or Sets StatusReason
        /// </summary>
        public String statusReason { get; set; }
        /// <summary>
        /// Gets or Sets StatusDate
        /// </summary>
        public DateTime statusDate { get; set; }
        /// <summary>
        /// Gets or Sets TransactionConfirmationCode
        /// </summary>
        public String transactionConfirmationCode { get; set; }
        /// <summary>
        /// Gets or Sets PaymentApprovalDate
        /// </summary>
        public DateTime paymentApprovalDate { get; set; }
        
        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Each value is appended through its ToString, so null strings add nothing after their
            // label and the two dates are formatted in the current culture, which makes the text
            // differ between machines.
            var sb = new StringBuilder();
            sb.Append("class PaymentTransactionUpdate {\n");
            sb.Append("  TransactionNumber: ").Append(transactionNumber).Append("\n");
            sb.Append("  Status: ").Append(status).Append("\n");
            sb.Append("  StatusReason: ").Append(statusReason).Append("\n");
            sb.Append("  StatusDate: ").Append(statusDate).Append("\n");
            sb.Append("  TransactionConfirmationCode: ").Append(transactionConfirmationCode).Append("\n");
            sb.Append("  PaymentApprovalDate: ").Append(paymentApprovalDate).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="obj">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object obj)
        {
            // The as cast gives null for null or for an object of another type, and the typed
            // overload returns false for null, so both cases come out unequal rather than
            // throwing.
            return this.Equals(obj as PaymentTransactionUpdate);
        }

        /// <summary>
        /// Returns true if PaymentTransactionUpdate instances are equal
        /// </summary>
        /// <param name="other">Instance of PaymentTransactionUpdate to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(PaymentTransactionUpdate other)
        {
            // Checked first so that the field reads on other below cannot throw on a null
            // argument.
            if (other == null)
                return false;

            // Strings count as equal when both are null or both hold the same characters. The
            // DateTime fields compare ticks only, so two dates with the same ticks but different
            // Kind still match. The chain stops at the first field that differs, starting with
            // transactionNumber.
            return 
                (
                    this.transactionNumber == other.transactionNumber ||
                    this.transactionNumber != null &&
                    this.transactionNumber.Equals(other.transactionNumber)
                ) && 
                (
                    this.status == other.status ||
                    this.status.Equals(other.status)
                ) && 
                (
                    this.statusReason == other.statusReason ||
                    this.statusReason != null &&
                    this.statusReason.Equals(other.statusReason)
                ) && 
                (
                    this.statusDate == other.statusDate ||
                    this.statusDate.Equals(other.statusDate)
                ) && 
                (
                    this.transactionConfirmationCode == other.transactionConfirmationCode ||
                    this.transactionConfirmationCode != null &&
                    this.transactionConfirmationCode.Equals(other.transactionConfirmationCode)
                ) && 
                (
                    this.paymentApprovalDate == other.paymentApprovalDate ||
                    this.paymentApprovalDate.Equals(other.paymentApprovalDate)
                );
        }
    }
}
