namespace MX.Models.CommandsStruct
{
    /// <summary>
    /// The gaps between values are part of the code set, so keep the listed numbers exact when
    /// mapping terminal replies.
    /// </summary>
    public enum ResultCode
    {
        SuccessfulOperation = 0,
        InvalidMAC = 1,
        StillProcessing = 2,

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
        /// <summary>
        /// Catch-all value kept apart from the grouped codes.
        /// </summary>
        Unknow = 999

    }
}
