using System;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    /// <summary>
    /// Handles the creation of requests to be sent to the terminal
    /// </summary>
    internal class RequestHandler
    {
        /// <summary>
        /// Creates a base request object from the terminal's ST_TRANS structure
        /// </summary>
        /// <param name="request">The EFT base request</param>
        /// <param name="settingsService">The Settings Service</param>
        /// <param name="pluginLogger"></param>
        /// <returns></returns>
        /// <exception cref="EFTArgumentException"></exception>
        public static ST_TRANS CreateBaseRequest(BaseRequest request, MelveDex.Domain.ISettingsService settingsService, PluginLogger pluginLogger)
        {
            ST_TRANS stTrans = new ST_TRANS();

            // The amount goes to the terminal in minor units as a uint, so 42949672.95
            // (429496729500 cents... no, 4294967295 cents) is the largest total that fits;
            // anything above would wrap on the cast below.
            if (request.AmountBreakdown.TotalAmount * 100 > uint.MaxValue)
            {
                pluginLogger.Log(Domain.LoggingLevel.ERROR, "Total amount exceeds maximum value: " + (request.AmountBreakdown.TotalAmount*100));
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "Total amount exceeds maximum value");
            }

            // Decimal-to-uint cast truncates, so 12.345 becomes 1234 rather than 1235.
            stTrans.Amount = (uint)(request.AmountBreakdown.TotalAmount * 100);
            stTrans.TransCurrency = (ushort)request.AmountBreakdown.CurrencyCode;
            stTrans.szTransUniqueID = request.TransactionId;
            // Character counts per font size are read from settings and cast to byte, so a setting
            // above 255 wraps.
            stTrans.stPrintInfo.HugeFontCharCount = (byte)settingsService.GetValueInt(Domain.ExternalAccessoryManagement.SettingType.PredefinedAmount3);
            stTrans.stPrintInfo.MediumFontCharCount = (byte)settingsService.GetValueInt(Domain.ExternalAccessoryManagement.SettingType.PredefinedAmount2);
            stTrans.stPrintInfo.SmallFontCharCount = (byte)settingsService.GetValueInt(Domain.ExternalAccessoryManagement.SettingType.PredefinedAmount1);
            stTrans.szCompanyHash = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.KeyIdentifier);
            stTrans.szEcrSicilNo = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.POSId);
            stTrans.szEcrSerialNumber = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.SerialNumber);
            stTrans.szEcrModel = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.HardwareModel);
            stTrans.szEcrBrand = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.HardwareBrand);
            stTrans.szEcrVersion = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.Version);
            stTrans.szCompanyName = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.Company);


            return stTrans;
        }

        /// <summary>
        /// Rebuilds the terminal's original-transaction block from the identifiers stored on an
        /// earlier response, and hands back the bank that authorised it so the follow-up can be
        /// forced to the same bank.
        /// </summary>
        public static ST_ORIGINAL_TRANS_DATA GetOriginalData(TransactionIdentification ids, out ushort bankId)
        {
            var additionalIds = new SybenoIDPAdditionalId(ids.AdditionalId);

            bankId = additionalIds.BankId;

            ST_ORIGINAL_TRANS_DATA stOrigTransData = new ST_ORIGINAL_TRANS_DATA();
            stOrigTransData.szStan = ids.EFTTransactionId;
            stOrigTransData.szTransReferenceCode = ids.TransactionId;

            stOrigTransData.szRRN = additionalIds.RRN;
            stOrigTransData.szAuthorizationNumber = additionalIds.AuthNumber;
            // Overwrites the reference code set from TransactionId above, so the stored
            // TransRefCode is what reaches the terminal.
            stOrigTransData.szTransReferenceCode = additionalIds.TransRefCode;

            stOrigTransData.AuthorizedBankBkmID = additionalIds.BankId;
            stOrigTransData.szBatch = ids.BatchNumber;

            stOrigTransData.szTransUniqueID = ids.TransactionId;

            // if parse to byte fails, set it default available value
            try
            {
                // Any value that does not convert to a byte falls back to the defaults in the
                // catch blocks below rather than failing the request.
                stOrigTransData.TransType = Convert.ToByte(additionalIds.TransType);
            }
            catch // default value is onus transaction
            {
                stOrigTransData.TransType = 0x01;
            }

            // if parse to byte fails, set it default available value
            try
            {
                stOrigTransData.SubTransType = Convert.ToByte(additionalIds.SubTransType);
            }
            catch // default value is value of SubTransType not exist yet
            {
                stOrigTransData.SubTransType = 0xFF;
            }

            // if parse to byte fails, set it default available value
            try
            {
                stOrigTransData.InstallmentCount = Convert.ToByte(additionalIds.InstallmentCount);
            }
            catch // default value is 0
            {
                stOrigTransData.InstallmentCount = 0x00;
            }

            stOrigTransData.szTransactionDateTime = additionalIds.TransactionDate;
            stOrigTransData.szMerchantID = additionalIds.MerchantId;
            stOrigTransData.szTerminalID = additionalIds.TerminalId;
            stOrigTransData.Amount = additionalIds.Amount;
            stOrigTransData.AuthorizedAmount = additionalIds.AuthorizedAmount;

            return stOrigTransData;
        }

        /// <summary>
        /// Creates a purchase request object
        /// </summary>
        /// <param name="request">The purchase request</param>
        /// <param name="settingsService">The Settings Service</param>
        /// <param name="pluginLogger"></param>
        /// <returns></returns>
        public static ST_TRANS CreatePurchaseRequest(PurchaseRequest request, MelveDex.Domain.ISettingsService settingsService, PluginLogger pluginLogger)
        {
            pluginLogger.Log(Domain.LoggingLevel.INFO, "Creating purchase request");
            var baseRequest = CreateBaseRequest(request, settingsService, pluginLogger);
            baseRequest.TransType = 0x01;
            baseRequest.TransOptionFlags = 0x0C4A;
            baseRequest.SubTransType = 0xFF; // SUB_TRAN_TYPE_NOT_EXIST
            baseRequest.PointUsageScenario = 4; // FORCE_POINT_USAGE
            return baseRequest;
        }

        /// <summary>
        /// Creates a refund request object
        /// </summary>
        /// <param name="request">The refund request</param>
        /// <param name="settingsService"></param>
        /// <returns></returns>
        public static ST_TRANS CreateRefundRequest(RefundRequest request, MelveDex.Domain.ISettingsService settingsService, PluginLogger pluginLogger)
        {
            pluginLogger.Log(Domain.LoggingLevel.INFO, "Creating refund request");
            var baseRequest = CreateBaseRequest(request, settingsService, pluginLogger);
            baseRequest.TransType = 0x05;

            // Without original identifiers the refund goes out with no sub type and no original
            // data, so the terminal handles it unmatched; with them it is tied to the original
            // sale and its bank.
            if (request.OriginalIds == null)
            {
                baseRequest.SubTransType = Convert.ToByte(0xFF);
            }
            else
            {
                baseRequest.SubTransType = Convert.ToByte(0x07);
            }

            baseRequest.TransOptionFlags = 0x0E03; // OPT_DO_PORTAL_BANK_SELECTION | OPT_BKM_QUERY_COMPLETE | OPT_VOID_BEFORE_REFUND | OPT_LOYALTY_PD_OK | OPT_DO_EOD
            ushort bank;
            if (request.OriginalIds != null)
            {
                baseRequest.stOriginalTransData = GetOriginalData(request.OriginalIds, out bank);
                baseRequest.ForceBankBkmID = bank;
            }
            return baseRequest;
        }

        /// <summary>
        /// Creates a void request object
        /// </summary>
        /// <param name="request">The void request</param>
        /// <param name="settingsService">The Settings Service</param>
        /// <param name="pluginLogger"></param>
        /// <returns></returns>
        public static ST_TRANS CreateVoidRequest(VoidRequest request, MelveDex.Domain.ISettingsService settingsService, PluginLogger pluginLogger)
        {
            pluginLogger.Log(Domain.LoggingLevel.INFO, "Creating void request");
            var baseRequest = CreateBaseRequest(request, settingsService, pluginLogger);
            baseRequest.TransType = 0x06;
            baseRequest.TransOptionFlags = 0x0C83; // OPT_VOID_AFTER_TIP | OPT_BKM_QUERY_COMPLETE | OPT_LOYALTY_PD_OK | OPT_DO_EOD

            ushort bank;
            baseRequest.stOriginalTransData = GetOriginalData(request.OriginalIds, out bank);
            baseRequest.ForceBankBkmID = bank;
            // The void amount comes from the request, replacing the amount stored with the
            // original identifiers.
            baseRequest.stOriginalTransData.Amount = (uint)(request.AmountBreakdown.TotalAmount * 100);

            return baseRequest;
        }

        /// <summary>
        /// Creates a Z-Report request object
        /// </summary>
        /// <param name="additionalCopyBatchNo"></param>
        /// <param name="bankId">Bank ID of the bank to generate Z-Report for</param>
        /// <param name="tuid">Transaction ID</param>
        /// <param name="pluginLogger"></param>
        /// <param name="settingsService">The Settings Service</param>
        /// <returns></returns>
        public static ST_TRANS CreateZReportRequest(ushort bankId, string tuid, MelveDex.Domain.ISettingsService settingsService, PluginLogger pluginLogger, string additionalCopyBatchNo = "")
        {
            pluginLogger.Log(Domain.LoggingLevel.INFO, "Creating Z report request for bank: " + bankId);
            // Only the transaction id is set on the base request, so the amount is zero.
            var baseRequest = CreateBaseRequest(new BaseRequest(){TransactionId = tuid}, settingsService, pluginLogger);
            baseRequest.TransOptionFlags = 0x403; //0x0403            
            baseRequest.TransCurrency = 949;

            // A batch number selects the copy request for that batch; an empty or null one runs a
            // fresh Z report.
            if (!string.IsNullOrEmpty(additionalCopyBatchNo))
            {
                baseRequest.TransType = 0x32;
                baseRequest.szBatch = additionalCopyBatchNo;
            }
            else
            {
                baseRequest.TransType = 0xF2; //DO_Z_REPORT
            }


            baseRequest.TransOptionFlags = 0x0403; //0x0403
            baseRequest.ForceBankBkmID = bankId;
            return baseRequest;
        }

        /// <summary>
        /// Creates a GetTransaction request object
        /// </summary>
        /// <param name="ids">Transaction IDs</param>
        /// <param name="pluginLogger"></param>
        /// <returns></returns>
        public static ST_TRANS CreateGetTransactionRequest(TransactionIdentification ids, PluginLogger pluginLogger)
        {
            pluginLogger.Log(Domain.LoggingLevel.INFO, "Creating GetTransaction request");
            // Built without the base request, so no amount, currency, print widths or register
            // details are sent, only the unique id.
            var baseRequest = new ST_TRANS();
            baseRequest.szTransUniqueID = ids.TransactionId;
            baseRequest.TransOptionFlags = 0x0000; //Reserved for Future Use
            return baseRequest;
        }

        /// <summary>
        /// Creates a GetLastTransaction request object
        /// </summary>
        /// <returns></returns>
        public static string CreateGetLastTransactionRequest()
        {
            return "";
        }


    }

    /// <summary>
    /// Steps of the terminal conversation; End uses 0xFFFF so it cannot collide with the small step
    /// values.
    /// </summary>
    enum PaymentStep
    {
        Start = 0x00,
        WaitBankSelection = 0x01,
        WaitBilgiSorguResponse = 0x02,
        WaitStepInfo = 0x03,
        End = 0xFFFF
    }
}
