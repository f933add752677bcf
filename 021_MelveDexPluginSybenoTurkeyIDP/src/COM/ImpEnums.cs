namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    /// <summary>
    /// Return codes of Imp_ExecuteTransactionStep (the TRAN_STATUS_* values in Defines).
    /// </summary>
    internal enum ImpExecuteRetCode : uint
    {
        TRAN_STATUS_START = Defines.TRAN_STATUS_START,
        TRAN_STATUS_BANK_SELECTION_NEEDED = Defines.TRAN_STATUS_BANK_SELECTION_NEEDED,
        TRAN_STATUS_INFO_REQUEST = Defines.TRAN_STATUS_INFO_REQUEST,
        TRAN_STATUS_SLIP_INFO_RECEIVED = Defines.TRAN_STATUS_SLIP_INFO_RECEIVED,
        TRAN_STATUS_STEP_INFO_RECEIVED = Defines.TRAN_STATUS_STEP_INFO_RECEIVED,
        TRAN_STATUS_TRANS_APPROVAL_REQUEST = Defines.TRAN_STATUS_TRANS_APPROVAL_REQUEST,
        TRAN_STATUS_WAITING_NEXT_MESSAGE = Defines.TRAN_STATUS_WAITING_NEXT_MESSAGE,
        TRAN_STATUS_FINISH = Defines.TRAN_STATUS_FINISH,
    }

    /// <summary>
    /// Steps reported in ST_TRANS.PosTransStepInfo (the IMP_STEP_INFO_* values in Defines).
    /// </summary>
    internal enum ImpPosTransStep : uint
    {
        STEP_CLESS_SUCCESS_READ = Defines.IMP_STEP_INFO_CLESS_SUCCESS_READ,
        STEP_CHIP_NOT_READ_OR_REMOVE_CARD = Defines.IMP_STEP_INFO_CHIP_NOT_READ_OR_REMOVE_CARD,
        STEP_MAGSTRIPE_READ = Defines.IMP_STEP_INFO_MAGSTRIPE_READ,
        STEP_CARD_MUST_BE_REMOVED = Defines.IMP_STEP_INFO_CARD_MUST_BE_REMOVED,
        STEP_CARD_REMOVED = Defines.IMP_STEP_INFO_CARD_REMOVED,
        STEP_CARD_IN_CHIP_READER = Defines.IMP_STEP_INFO_CARD_IN_CHIP_READER,
        STEP_CLESS_READ_ERROR = Defines.IMP_STEP_INFO_CLESS_READ_ERROR,
        STEP_REMOVE_CARD_FOR_FALLBACK = Defines.IMP_STEP_INFO_REMOVE_CARD_FOR_FALLBACK,
        STEP_WAITING_CARD_READ = Defines.IMP_STEP_INFO_WAITING_CARD_READ,
        STEP_PIN_IS_REQUESTED = Defines.IMP_STEP_INFO_PIN_IS_REQUESTED,
        STEP_PIN_IS_WRONG = Defines.IMP_STEP_INFO_PIN_IS_WRONG,
        STEP_PIN_IS_BYPASSED = Defines.IMP_STEP_INFO_PIN_IS_BYPASSED,
        STEP_PIN_IS_SUCCESS = Defines.IMP_STEP_INFO_PIN_IS_SUCCESS,
        STEP_PIN_IS_BLOCKED = Defines.IMP_STEP_INFO_PIN_IS_BLOCKED,
        STEP_PIN_RETRY = Defines.IMP_STEP_INFO_PIN_RETRY,
        STEP_PIN_LAST_RETRY = Defines.IMP_STEP_INFO_PIN_LAST_RETRY,
        STEP_PIN_END = Defines.IMP_STEP_INFO_PIN_END,
        STEP_TRANS_GO_ONLINE = Defines.IMP_STEP_INFO_TRANS_GO_ONLINE,
    }

    /// <summary>
    /// Response codes that the execution loop handles itself (the IMP_RESP_* values in Defines).
    /// </summary>
    internal enum ImpRespCode : uint
    {
        ERR_MSP_USER_CANCEL = Defines.IMP_RESP_USERCANCEL,
    }

    /// <summary>
    /// Kinds of info request in ST_TRANS.stInfoRequest.InfoList; only the application point
    /// request is answered automatically.
    /// </summary>
    internal enum ImpInfoType : byte
    {
        INFO_TYPE_APP_POINT = 1,
    }

    /// <summary>
    /// Transaction types that the point handling checks: a sale, which may use points, and a
    /// points-only sale (the IMP_TRX_TYPE_* values in Defines).
    /// </summary>
    internal enum ImpTransType : byte
    {
        TRANS_TYPE_PURCHASE_POINT = Defines.IMP_TRX_TYPE_SALE,
        TRANS_TYPE_POINT_ONLY = Defines.IMP_TRX_TYPE_LOYALTY_USAGE,
    }

    /// <summary>
    /// Point usage scenarios in ST_TRANS.PointUsageScenario; RequestHandler sends 4, forced
    /// point usage.
    /// </summary>
    internal enum ImpPointUsageScenario : byte
    {
        FORCE_POINT_USAGE = 4,
        AUTO_USE_ALL_POINT = 6,
        AUTO_USE_POINT_OR_FALLBACK = 7,
    }
}
