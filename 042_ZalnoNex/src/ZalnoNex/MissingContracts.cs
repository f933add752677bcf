// Data contracts of the integration service that the generated reference (Reference.cs and the files
// split from it) names but does not hold: written from the plugin's calls, with only the members it reads
// or sets; the ones that appear only in operation signatures carry no members.
namespace ZalnoNex {
    [System.Runtime.Serialization.DataContractAttribute(Name="CancelTransactionDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class CancelTransactionDetails {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="VoiceReferralDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class VoiceReferralDetails {
        /// <summary>
        /// Decision has no Order, so the serializer writes it ahead of every member with Order=1 or
        /// higher, and IsRequired makes reading a message without this element fail.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool Decision { get; set; }

        /// <summary>
        /// A null AuthorizationCode still meets IsRequired on the wire, because with the default
        /// EmitDefaultValue the element is written as nil rather than left out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public string AuthorizationCode { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="PaymentDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class PaymentDetails {
        /// <summary>
        /// The Guid is written in its standard hyphenated text form and must parse back as a Guid
        /// when read.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid PaymentProcessorId { get; set; }

        /// <summary>
        /// A decimal travels as an exact decimal number, so an amount such as 12.50 is not rounded
        /// the way a floating value would be.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public decimal PaymentAmount { get; set; }

        /// <summary>
        /// The dictionary is serialized as a list of key/value entries. An empty dictionary gives
        /// an empty element, and a null one gives a nil element, which still meets IsRequired.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public System.Collections.Generic.Dictionary<int, decimal> AdditionalAmounts { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Currency", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class Currency {
        /// <summary>
        /// In a Currency element, Id comes first (no Order) and Code second (Order=1).
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int Id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public string Code { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateManager", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class UpdateManager {
        /// <summary>
        /// Id is written first, followed by the array of pending updates.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid Id { get; set; }

        /// <summary>
        /// Each array item is serialized as a PendingUpdateDetails element. A null array is written
        /// as nil, and an empty array as an element with no items.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public PendingUpdateDetails[] PendingUpdateInformation { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DownloadManager", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class DownloadManager {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid Id { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="PendingUpdateDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class PendingUpdateDetails {
        /// <summary>
        /// PendingUpdateDetails has the same six members in the same order as InstallUpdateDetails,
        /// so a value read from one can be copied member by member into the other.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string DeviceId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// DownloadType is kept as a plain int and nothing here limits its range.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int DownloadType { get; set; }

        /// <summary>
        /// A DateTime is written with its Kind: UTC values carry a Z, local values carry an offset,
        /// and unspecified values carry neither. Set Kind deliberately before sending.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public System.DateTime EarliestApplicationDate { get; set; }

        /// <summary>
        /// Nothing in this contract checks that LatestApplicationDate is not before
        /// EarliestApplicationDate.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public System.DateTime LatestApplicationDate { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=5)]
        public string Version { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="InstallUpdateDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class InstallUpdateDetails {
        /// <summary>
        /// The members match PendingUpdateDetails one for one, with the same names, types and Order
        /// values.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string DeviceId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public int DeviceTypeId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int DownloadType { get; set; }

        /// <summary>
        /// The same Kind rule applies as for PendingUpdateDetails: the Kind of each date decides
        /// whether a Z, an offset or nothing follows it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public System.DateTime EarliestApplicationDate { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public System.DateTime LatestApplicationDate { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=5)]
        public string Version { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionStorageManager", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class TransactionStorageManager {
        /// <summary>
        /// Id is written first, then OutstandingTransactionSummarySubmissions, then
        /// SubmissionStatus, following their Order values.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid Id { get; set; }

        /// <summary>
        /// This is a plain count and nothing here keeps it from being negative.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public int OutstandingTransactionSummarySubmissions { get; set; }

        /// <summary>
        /// The status is kept as a raw int and no mapping to named values is declared here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int SubmissionStatus { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="StoredTransactionSubmissionDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class StoredTransactionSubmissionDetails {
        /// <summary>
        /// PerformFullSettlement is the only member, and IsRequired means a message without it
        /// fails to read.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool PerformFullSettlement { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LogUploadManager", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class LogUploadManager {
        /// <summary>
        /// Id, Status and ProgressPercentage are serialized in that order.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid Id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public int Status { get; set; }

        /// <summary>
        /// Nothing here holds ProgressPercentage to the range 0 to 100.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int ProgressPercentage { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LogUploadDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class LogUploadDetails {
        /// <summary>
        /// Both ends of the range are marked inclusive by name, and nothing here checks that From
        /// is not later than To.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime InclusiveFromDateTime { get; set; }

        /// <summary>
        /// The same Kind rule as other DateTime members applies: the Kind decides whether a Z or an
        /// offset is written.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public System.DateTime InclusiveToDateTime { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DepartmentCashbackRange", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class DepartmentCashbackRange {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Department", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class Department {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ReportManager", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class ReportManager {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="PrognosticManager", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class PrognosticManager {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RequestTokenPaymentDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class RequestTokenPaymentDetails {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="VendResultDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public partial class VendResultDetails {
    }
}
