/*
 * Gives names to numeric result codes, plus a second set of names bound to the same numbers. A
 * number with no listed name, such as 3, can still be cast to this type but has no defined name.
 */
namespace MX.Models.CommandsStruct
{
    /// <summary>
    /// Because the aliases share values with the first names, I_40_DECLINED == NoOpenSession is
    /// true, and ToString or Enum.GetName on such a value may return either name, so compare values
    /// rather than names.
    /// </summary>
    public enum ResultCode
    {
        SuccessfulOperation = 0,
        InvalidMAC = 1,
        StillProcessing = 2,

        /// <summary>
        /// Values 3 to 7 are skipped, so Enum.IsDefined returns false for them.
        /// </summary>
        XML_Error = 8,
        UnknownError = 9,
        CANCELEDbyTIMEOUTorCUSTOMER = 10,

        BadCardRead = 20,
        LineItemIDnotFound = 30,
        DuplicatedLineItemID = 31,

        NoOpenSession = 40,
        TheSessionIsAlreadyOpen = 41,
        CantOperateAfterPayment = 42,
        MerchandiseOrOfferIsMissing = 43,
        BasketWasNotFinalized = 44,
        PaymentWasNotCompleted = 45,
        PreviousPaymentWasNotCompleted = 46,
        CantCancelCall = 50,
        CallWasAlreadyCompleted = 51,
        Transmission2SHVA_failed = 60,

        UID_DoesntExist = 61,
        SHVA_ParametersOutDated = 62,
        LastTransactionWasApproved = 63,
        NoCardData = 64,
        OldTransactionInDB = 65,
        CantAuthorizeLocally = 66,
        UID_AlreadyCaptured = 67,
        CannotFindResources = 70,
        CouldNotPrint = 80,
        CouldNotAppendReceipt = 81,
        SendData2POS_Failed = 82,
        TMS_SetupFailed = 90,
        InvalidPrepaidCard = 100,
        CannotCreateToken = 101,
        // The same codes under the names the Ixdara Israel plugin (007) reads them by, by their number.
        I_0_APPROVED = SuccessfulOperation,
        /// <summary>
        /// Each alias repeats its number in its name, so I_41_CALL_THE_CREDIT_COMPANY is 41, the
        /// same value as TheSessionIsAlreadyOpen.
        /// </summary>
        I_1_STIP_APPROVED = InvalidMAC,
        I_2_STIP_NOT_APPROVED = StillProcessing,
        I_8_TERMINAL_IS_NOT_READY_FOR_THIS_TRANSACTION = XML_Error,
        I_9_CLIENT_CANCEL = UnknownError,
        I_10_2_CANCEL_SUCCEED = CANCELEDbyTIMEOUTorCUSTOMER,
        I_20_CASHIER_PRESSED_X = BadCardRead,
        I_30_RETRY = LineItemIDnotFound,
        I_31_RETRY = DuplicatedLineItemID,
        I_40_DECLINED = NoOpenSession,
        I_41_CALL_THE_CREDIT_COMPANY = TheSessionIsAlreadyOpen,
        I_42_GENERAL_TIO = CantOperateAfterPayment,
        I_43_USER_CANCELED = MerchandiseOrOfferIsMissing,
        I_44_CANCELED_BY_CASHIER = BasketWasNotFinalized,
        I_45_GENERAL_ERROR_NO_CHECK_MESSAFE = PaymentWasNotCompleted,
        I_46_USER_CANCELED = PreviousPaymentWasNotCompleted,
        I_50_ERROR_AUTHORIZATION_NOT_CONFIRM_CHARGE = CantCancelCall,
        I_51_FAILED_TO_CANCEL_CHARGE = CallWasAlreadyCompleted,
        I_60_BUSY = Transmission2SHVA_failed,
        I_61_OUT_OF_INDEX = UID_DoesntExist,
        I_62_INTEREXCHANGE_ERROR = SHVA_ParametersOutDated,
        I_63_HASH_TABLES_NO_RESPONSE = LastTransactionWasApproved,
        I_64_COMM_ERROR = NoCardData,
        I_65_NO_OPERATION_RECEIPT_TO_BE_DRAWN = OldTransactionInDB,
        I_66_PREV_TRX_REJECTED = CantAuthorizeLocally,
        I_67_TERMINAL_TIMEOUT = UID_AlreadyCaptured,
        I_70_INVALID_RECEIVED_DATA = CannotFindResources,
        I_80_CHECK_CARD = CouldNotPrint,
        I_81_VOUCHER_ISSUE_ERROR = CouldNotAppendReceipt,
        I_82_PRINT_ERROR = SendData2POS_Failed,
        E90_NOT_RESPONDING = TMS_SetupFailed,
        I_100_ERROR_AUTHORIZATION = InvalidPrepaidCard,
        I_101_UNREALIZED_AUTHORIZATION = CannotCreateToken,
        /// <summary>
        /// 999 lies outside every other code here and has no alias.
        /// </summary>
        Unknow = 999

    }
}
