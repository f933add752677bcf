using System;
using System.Linq;
using System.ComponentModel;

namespace EmvModels
{
    public enum FiledRespons : int
    {
         NotEntered,
         Valid,
         NotValid,
         NotChecked
    }

    public enum LinkedCurrency : int
    {
        [DescriptionAttribute("DefultValue")]
        DEFAULT,
        [DescriptionAttribute("Index linked")]
        INDEX_LINKED,
        [DescriptionAttribute("Foreign currency linked")]
        FOREIGN_CURRENCY_LINKED
    }

    public enum sptype : int
    {
        RegularCard = 0,
        DebitCard = 1,
        FeulCard = 3,
        DualCard = 4,
        RechargeCard = 6,
        AutoFeulCard = 8,
        ClubCard = 70,
        DualClubCard = 74,
        GiftCard = 76,
        InternalValueJ2 = 97,
        TouristCard = 99,
    }


    /// <summary>
    ///resorce clientInputCardNumber
    /// </summary>
    public enum clientInputPan : int
    {
        PinPad = 0,
        chip = 1
    }


    public enum PanEntryMode : int
    {
        MSR = 0,
        MSR_Contactless = 4,
        EMV_Contactless = 5, //'Required only in the correct status of the card i.e. after the interrogation, 
        MSR_Mobile_Contactless = 6,
        EMV_Mobile_Contactless = 7,
        Cell_Phone_No = 10,
        EMV_Contact = 40,
        Phone_Transaction = 50, //same as Manual
        Signature_Only_Card_Present = 51,
        Internet_transaction = 52 //%Manual with CVV2/CVC2/CID. Also use when EMVCO payment token (such as Presto LSE16 device)

    }
    /// <summary>
    ///file J
    /// </summary>
    public enum ParameterJ : int
    {
        [DescriptionAttribute("NONE")]
        NONE = -1,
        [DescriptionAttribute("J0")]
        J0 = 0,
        [DescriptionAttribute("J1")]
        J1 = 1,
        [DescriptionAttribute("J2")]
        J2_Discover = 2,
        [DescriptionAttribute("J3")]
        J3 = 3,
        [DescriptionAttribute("J4")]
        J4_AutoCommit = 4,
        [DescriptionAttribute("J5")]
        J5_GetApproval = 5,
        [DescriptionAttribute("J6")]
        J6_RequasetCommit = 6,
        [DescriptionAttribute("J7")]
        J7 = 7,
        [DescriptionAttribute("J8")]
        J8 = 8,
        [DescriptionAttribute("J9")]
        J9 = 9,
        [DescriptionAttribute("J49")]
        J49 = 49,
    }

    public enum LoyaltyClub : int
    {
        None = 0,   
        LifeStyle = 1
    }

    public enum IPayCode : int
    {
        Curency = 0,   
        Starts = 1,   
        Points = 2,
        Club = 3
    }

    /// <summary>
    /// sending information to server after transactions.
    /// </summary>
    public enum ServerOffMsg : int
    {
        [DescriptionAttribute("CARD_BLOCKED_0")]
        CARD_BLOCKED_0 = 0, //: Keep card and redirect to issuer for confirmation
        [DescriptionAttribute("COUNTERFEIT_CARD_PICKUP_1")]
        COUNTERFEIT_CARD_PICKUP_1 = 1, //: Snatch the card
        [DescriptionAttribute("CARD_STOLEN_PICKUP_2")]
        CARD_STOLEN_PICKUP_2, //: Snatch the card
        [DescriptionAttribute("REJECT_3")]
        REJECT_3, //: The terminal must stop transaction
        [DescriptionAttribute("REJECT_CARD_EXPIRED_4")]
        REJECT_CARD_EXPIRED_4, //: Card has expired
        [DescriptionAttribute("MUST_COMMIT_PHONE_AUTH_5")]
        MUST_COMMIT_PHONE_AUTH_5, //: Return message to credit company for Phone authorization
        [DescriptionAttribute("COMMIT_PHONE_AUTH_6")]
        COMMIT_PHONE_AUTH_6, //: Return message to credit company for Phone authorization
        [DescriptionAttribute("DECLINED_7")]
        DECLINED_7, //: Fail transaction
        [DescriptionAttribute("CALL_TO_CREDIT_COMPANY_10")]
        CALL_TO_CREDIT_COMPANY_10 = 10, //: Not applicable
        [DescriptionAttribute("SEND_TRANSACTION_AFTER_COMEBACK_COMMUNICATION_11")]
        SEND_TRANSACTION_AFTER_COMEBACK_COMMUNICATION_11, //: Java will save details until communication
        [DescriptionAttribute("RULE_10_4_4")]
        RULE_10_4_4, //: Not Apllicable – For help ID=”true” and ID=”false” the terminal will display confirmation message
        [DescriptionAttribute("RULE_7_6")]
        RULE_7_6, //: Java sends error 612b to pos
        [DescriptionAttribute("RULE_8_5_5_1")]
        RULE_8_5_5_1, //: Java will save details until communication
        [DescriptionAttribute("OPEN_Q")]
        OPEN_Q,
        /// <summary>
        /// OK is 15 by implicit numbering; RFU_17 is pinned explicitly, leaving 16 unassigned.
        /// </summary>
        [DescriptionAttribute("OK")]
        OK,
        [DescriptionAttribute("RFU_17")]
        RFU_17 = 17

    }

    public enum TelAuthAbilty : int
    {
        No = 0,
        Yes
    }

    public enum ResorceTransferCard : int
    {
        [DescriptionAttribute("DefultValue")]
        DEFAULT_VALUE = -1,
        [DescriptionAttribute("PinPad")]
        PIN_PAD = 1,
        [DescriptionAttribute("Typing")]
        TYPING = 2
    }

    /// <summary>
    /// response needed from the server
    /// </summary>
    public enum PrintReceipt : int
    {
        Yes = 0,
        MerchantOnly,
        CustomerOnly,
        NoUnderSum
    }

    public enum Mti : int
    {
        // debit
        UNKNOW = 0,
        [DescriptionAttribute("Debit_S")]
        MTI_DEBIT_S_100 = 100,
        [DescriptionAttribute("Debit_R")]
        MTI_DEBIT_R_110 = 110,
        // refund
        [DescriptionAttribute("Credit_S")]
        MTI_CREDIT_S_400 = 400,
        [DescriptionAttribute("Credit_R")]
        MTI_CREDIT_R_410 = 410,
        // reversal
        [DescriptionAttribute("Reversal_S")]
        MTI_REVERSAL_S_420 = 420,
        [DescriptionAttribute("Reversal_R")]
        MTI_REVERSAL_R_430 = 430,
        // refund
        [DescriptionAttribute("Deal")]
        MTI_DEAL_500 = 500,
        [DescriptionAttribute("Cancel")]
        MTI_CANCEL_WITH_SOURCE_DEAL_520 = 520,
        // info
        [DescriptionAttribute("Informative")]
        MTI_INFORMATIVE_540 = 540,
    }

    public enum includeInSettlement : int
    {
        Natural = 0,
        Allways
    }

    public enum RefundReason : int
    {
        UNKNOW = 0,
        AccountTransfer,
        FinanceTransaction,
        SpecialRefund
    }

    /// <summary>
    /// TranType is multy optional Types of transactions of the system file B byte  0_1 
    /// </summary>
    public enum TranType : int
    {
        [DescriptionAttribute("DEFAULT")]
        DEFAULT = -1, // no value in file b at byte 0_1
        [DescriptionAttribute("Tran type 00")]
        TRAN_TYPE_00 = 0,
        [DescriptionAttribute("Tran type 01")]
        Charge_01 = 1,
        /// <summary>
        /// Implicit numbering gives DisCharge_02 the value 2 and forceCharge_03 the value 3,
        /// matching the codes in their descriptions.
        /// </summary>
        [DescriptionAttribute("Tran type 02")]
        DisCharge_02,
        [DescriptionAttribute("Tran type 03")]
        forceCharge_03,
        [DescriptionAttribute("Tran type 06")]
        CashBack_06 = 6,
        /// <summary>
        /// CashDebit_07 takes 7 implicitly from CashBack_06; the description text must stay in step
        /// with that value.
        /// </summary>
        [DescriptionAttribute("Tran type 07")]
        CashDebit_07,
        [DescriptionAttribute("Tran type 11")]
        DirectDebitOrder_11 = 11,
        [DescriptionAttribute("Tran type 30")]
        GetBallance_30 = 30,
        [DescriptionAttribute("Tran type 53")]
        Refond_53 = 53,
        [DescriptionAttribute("Tran type 55")]
        ReCharge_55 = 55
    }

    public enum SimpleTranCode : int
    {
        Charge = 1,
        Refund,
        Cash,
        Ballance,
        Recharge,
        Discharge,
        GetApproval,
        ApprovalComplition
    }
    /// <summary>
    /// valid clients
    /// </summary>
    public enum Issuer : int     //File E4, byte 17
    {
        Tourist = 0,
        ISRACARD = 1,
        CAL = 2,
        DINERS = 3,
        AMEX = 4,
        JCB = 5,
        LEOMICARD = 6
    }

    public enum gateWay : int
    {
        ABS = 1,
        PeleCard = 2,
        CreditGuard = 3,
        Weaver = 4
    }
}
