using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using CommonInfra.Database;
using MX.Models.PayByFace;

namespace MX.Models.PayByFace
{
    /// <summary>
    /// Request sent to start a face-payment transaction. Equals compares every property, but
    /// GetHashCode is not overridden here, so two equal instances are not guaranteed to share a
    /// hash code and should not be relied on as dictionary or set keys by value.
    /// </summary>
    public class PaymentTransactionRequest : JsonFactory<PaymentTransactionRequest>
    {
        /// <summary>
        /// Gets or Sets RequestType
        /// </summary>
        public PaymentRequestType? requestType { get; set; }
        /// <summary>
        /// Gets or Sets CurrencyISO
        /// </summary>
        public int currencyISO { get; set; }
        /// <summary>
        /// Gets or Sets TransactionNumber
        /// </summary>
        public String transactionNumber { get; set; }
        /// <summary>
        /// Gets or Sets CreatedDate
        /// </summary>
        public DateTime createdDate { get; set; }
        /// <summary>
        /// Gets or Sets ExpiresDate
        /// </summary>
        public DateTime expiresDate { get; set; }
        /// <summary>
        /// Gets or Sets TimeoutInSeconds
        /// </summary>
        public int? timeoutInSeconds { get; set; }
        /// <summary>
        /// Gets or Sets BusinessName
        /// </summary>
        public String businessName { get; set; }
        /// <summary>
        /// Gets or Sets BusinessID
        /// </summary>
        public String businessID { get; set; }
        /// <summary>
        /// Gets or Sets BranchID
        /// </summary>
        public String branchID { get; set; }
        /// <summary>
        /// Gets or Sets PosID
        /// </summary>
        public String posID { get; set; }
        /// <summary>
        /// Gets or Sets PosName
        /// </summary>
        public String posName { get; set; }
        /// <summary>
        /// Gets or Sets TranSum
        /// </summary>
        public int? tranSum { get; set; }
        /// <summary>
        /// Gets or Sets CustomerID
        /// </summary>
        public String customerID { get; set; }
       
        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Debug dump in a fixed field order that differs from declaration order. Null strings
            // and null nullables append as empty text, and dates use the current culture, so the
            // output is not stable across machines.
            var sb = new StringBuilder();
            sb.Append("class PaymentTransactionRequest {\n");
            sb.Append("  TransactionNumber: ").Append(transactionNumber).Append("\n");
            sb.Append("  CreatedDate: ").Append(createdDate).Append("\n");
            sb.Append("  ExpiresDate: ").Append(expiresDate).Append("\n");
            sb.Append("  TimeoutInSeconds: ").Append(timeoutInSeconds).Append("\n");
            sb.Append("  RequestType: ").Append(requestType).Append("\n");
            sb.Append("  BusinessName: ").Append(businessName).Append("\n");
            sb.Append("  BusinessID: ").Append(businessID).Append("\n");
            sb.Append("  BranchID: ").Append(branchID).Append("\n");
            sb.Append("  PosID: ").Append(posID).Append("\n");
            sb.Append("  PosName: ").Append(posName).Append("\n");
            sb.Append("  TranSum: ").Append(tranSum).Append("\n");
            sb.Append("  CurrencyISO: ").Append(currencyISO).Append("\n");
            sb.Append("  CustomerID: ").Append(customerID).Append("\n");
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
            // A null or non-PaymentTransactionRequest argument becomes null through the cast and
            // so compares unequal.
            return this.Equals(obj as PaymentTransactionRequest);
        }

        /// <summary>
        /// Returns true if PaymentTransactionRequest instances are equal
        /// </summary>
        /// <param name="other">Instance of PaymentTransactionRequest to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(PaymentTransactionRequest other)
        {
            // Equality is never symmetric with null: a null argument is always unequal.
            if (other == null)
                return false;

            // Each clause accepts two nulls as equal through the == check and only calls Equals
            // when this side is non-null. Dates compare by ticks alone, so equal instants with
            // different DateTime kinds still match. A newly added property must be added here too,
            // or it is ignored by equality.
            return
                (
                    this.transactionNumber == other.transactionNumber ||
                    this.transactionNumber != null &&
                    this.transactionNumber.Equals(other.transactionNumber)
                ) &&
                (
                    this.createdDate == other.createdDate ||
                    this.createdDate.Equals(other.createdDate)
                ) &&
                (
                    this.expiresDate == other.expiresDate ||
                    this.expiresDate.Equals(other.expiresDate)
                ) &&
                (
                    this.timeoutInSeconds == other.timeoutInSeconds ||
                    this.timeoutInSeconds != null &&
                    this.timeoutInSeconds.Equals(other.timeoutInSeconds)
                ) &&
                (
                    this.requestType == other.requestType ||
                    this.requestType != null &&
                    this.requestType.Equals(other.requestType)
                ) &&
                (
                    this.businessName == other.businessName ||
                    this.businessName != null &&
                    this.businessName.Equals(other.businessName)
                ) &&
                (
                    this.businessID == other.businessID ||
                    this.businessID != null &&
                    this.businessID.Equals(other.businessID)
                ) &&
                (
                    this.branchID == other.branchID ||
                    this.branchID != null &&
                    this.branchID.Equals(other.branchID)
                ) &&
                (
                    this.posID == other.posID ||
                    this.posID != null &&
                    this.posID.Equals(other.posID)
                ) &&
                (
                    this.posName == other.posName ||
                    this.posName != null &&
                    this.posName.Equals(other.posName)
                ) &&
                (
                    this.tranSum == other.tranSum ||
                    this.tranSum != null &&
                    this.tranSum.Equals(other.tranSum)
                ) &&
                (
                    this.currencyISO == other.currencyISO ||
                    this.currencyISO.Equals(other.currencyISO)
                ) &&
                (
                    this.customerID == other.customerID ||
                    this.customerID != null &&
                    this.customerID.Equals(other.customerID)
                );
        }
    }
}
