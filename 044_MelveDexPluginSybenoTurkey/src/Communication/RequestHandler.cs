/*
 * Maps platform requests and JSON settings onto the device structures used by the Sybeno Turkey
 * communication layer. GetPayment is the main path: it picks a payment type code with
 * GetPaymentType and scales the total to hundredths. For refunds and voids it also fills
 * original-transaction data through GetOriginalTransData, which parses the recovery JSON with
 * GetRecoveryData and tags the request with a fresh ID from GenerateUniqueId. The other methods
 * validate amounts and build item, department, credit note and online invoice structures. Bad
 * input is reported as EFTArgumentException, EAException or EFTException, and every method is
 * static, so no state is kept.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Sybeno.Turkey.Communication.Objects;
using System.Text;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    class RequestHandler
    {
        /// <summary>
        /// A missing AmountBreakdown is rejected before any of its amounts are read. The remaining
        /// checks go to AmountService: the total first, then tip, cashback and surcharge through
        /// ValidateAmountNotIncluded.
        /// </summary>
        public static void ValidateRequest(BaseRequest request)
        {
            if (request.AmountBreakdown == null)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.AmountBreakdown, string.Format("{0} missing", ParamName.AmountBreakdown));
            }

            AmountService.ValidateIsMissing(ParamName.TotalAmount, request.AmountBreakdown.TotalAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, request.AmountBreakdown.TotalAmount);
            AmountService.ValidateAmountNotIncluded(ParamName.TipAmount, request.AmountBreakdown.TipAmount);
            AmountService.ValidateAmountNotIncluded(ParamName.CashbackAmount, request.AmountBreakdown.CashbackAmount);
            AmountService.ValidateAmountNotIncluded(ParamName.SurchargeAmount, request.AmountBreakdown.SurchargeAmount);
        }

        /// <summary>
        /// Unlike LineItemsService.GetItem, this sets the department index to 0 and leaves the name
        /// empty. The price scaling, TL currency and quantity cast are the same.
        /// </summary>
        public static ST_ITEM GetItem(LineItem item)
        {
            ST_ITEM stItem = new ST_ITEM();
            stItem.type = 1;
            stItem.deptIndex = 0;
            stItem.amount = (uint)Core.AmountService.ParseAmount((item.UnitPrice * 100).ToString());
            stItem.currency = Convert.ToUInt16(ECurrency.CURRENCY_TL);
            stItem.count = (uint)item.Quantity;
            stItem.unitType = 0;
            stItem.pluPriceIndex = 0;
            stItem.countPrecition = 0;
            stItem.name = "";
            stItem.barcode = "";
            return stItem;
        }

        public static ST_PAYMENT_REQUEST GetPayment(BaseRequest request, TransactionType transType, string terminalId)
        {
            ST_PAYMENT_REQUEST stPayment = new ST_PAYMENT_REQUEST();
            stPayment.typeOfPayment = GetPaymentType(request, transType);
            // The total is scaled to hundredths and the cast truncates the result, so 15.75
            // becomes 1575.
            stPayment.payAmount = (uint)(request.AmountBreakdown.TotalAmount * 100);
            stPayment.payAmountCurrencyCode = Convert.ToUInt16(ECurrency.CURRENCY_TL);
            stPayment.terminalId = ASCIIEncoding.ASCII.GetBytes(terminalId);

            // Only refunds and voids carry original-transaction data. stPayment is passed by ref
            // so that the changes reach the value returned here.
            if (transType == TransactionType.Refund || transType == TransactionType.Void)
            {
                GetOriginalTransData(request, transType, ref stPayment,terminalId);
            }
            
            return stPayment;
        }

        /// <summary>
        /// A JSON null yields an empty SybenoTurkeyRecoveryData rather than null, so callers can
        /// read its properties. Any deserialization exception is rethrown as an argument error
        /// naming OriginalAdditionalId.
        /// </summary>
        public static SybenoTurkeyRecoveryData GetRecoveryData(string recoveryData)
        {
            try
            {
                SybenoTurkeyRecoveryData data = JsonConvert.DeserializeObject<SybenoTurkeyRecoveryData>(recoveryData);
                if (data == null)
                {
                    return new SybenoTurkeyRecoveryData();
                }
                return data;
            }
            catch (Exception inner)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalAdditionalId, "Could not parse the request: Invalid OriginalAdditionalId", inner);
            }
        }

        /// <summary>
        /// Builds one ST_DEPARTMENT per JSON entry, in the same order. Only deserialization is
        /// wrapped in EAException; a UnitType that is not an EItemUnitTypes member name makes
        /// Enum.Parse throw outside that try.
        /// </summary>
        public static ST_DEPARTMENT[] SetDepartmentProperties(string value)
        {
            List<SybenoTurkeyDepartment> request;

            try
            {
                request = JsonConvert.DeserializeObject<List<SybenoTurkeyDepartment>>(value);
            }
            catch (Exception inner)
            {
                throw new EAException(EAException.EAErrorCode.CouldNotParseData, "Could not parse the request", inner);
            }

            ST_DEPARTMENT[] stDepartments = new ST_DEPARTMENT[request.Count];

            for (int i = 0; i < stDepartments.Length; ++i)
            {
                stDepartments[i] = new ST_DEPARTMENT();
                stDepartments[i].iCurrencyType = request[i].Currency;
                stDepartments[i].u8TaxIndex = (Byte)request[i].TaxRate.Index;
                stDepartments[i].szDeptName = request[i].Name;
                stDepartments[i].u64Price = (UInt64)request[i].DefaultPrice;
                stDepartments[i].u64Limit = (UInt64)request[i].SellLimit;
                stDepartments[i].iUnitType = (EItemUnitTypes)Enum.Parse(typeof(EItemUnitTypes), request[i].UnitType);
            }

            return stDepartments;
        }

        /// <summary>
        /// Copies the credit note details field by field into the device structure, with no checks.
        /// </summary>
        public static ST_Gider_Pusulasi GetCreditNoteRequest(CreditNoteDetails request)
        {
            ST_Gider_Pusulasi ST_Request = new ST_Gider_Pusulasi();

            ST_Request.AliciAdiSoyadi = request.CustomerSurname;
            ST_Request.AliciAdres = request.CustomerAddress;
            ST_Request.AliciUnvan = request.CustomerTitle;
            ST_Request.SaticiAdiSoyadi = request.SellerSurname;
            ST_Request.FaturaSeri = request.InvoiceSeries;
            ST_Request.FaturaSira = request.InvoiceOrder;
            ST_Request.FaturaTarih = request.InvoiceDate;

            return ST_Request;
        }

        /// <summary>
        /// Copies the customer details into the device structure with no checks; TaxId goes into
        /// VKN.
        /// </summary>
        public static ST_ONLINE_INVIOCE_INFO GetOnlineInvoiceInfo(TransactionDetails request)
        {
            ST_ONLINE_INVIOCE_INFO ST_Request = new ST_ONLINE_INVIOCE_INFO();

            ST_Request.CustomerName = request.CustomerName;
            ST_Request.VKN = request.TaxId;
            ST_Request.HomeAddress = request.HomeAddress;
            ST_Request.District = request.District;
            ST_Request.Country = request.Country;
            ST_Request.Mail = request.Mail;
            ST_Request.TaxOffice = request.TaxOffice;
            ST_Request.City = request.City;

            return ST_Request;
        }

        private static void GetOriginalTransData(BaseRequest request, TransactionType type, ref ST_PAYMENT_REQUEST payRequest, string terminalId)
        {
            _ST_PAYMENT_REQUEST_ORGINAL_DATA orgData = new _ST_PAYMENT_REQUEST_ORGINAL_DATA();
            // Each refund or void gets a newly generated unique ID, so retrying the same request
            // produces a different one.
            payRequest.BankPaymentUniqueId = GenerateUniqueId();

            if (type == TransactionType.Refund)
            {
                SybenoTurkeyRecoveryData data = GetRecoveryData((request as RefundRequest).OriginalIds?.AdditionalId);
                // Subtype 4 is used when the recovery data has no RefundId, and 6 when it has one.
                // The bank ID is only set when present; otherwise bankBkmId keeps its default.
                payRequest.subtypeOfPayment = (uint)(string.IsNullOrEmpty(data.RefundId) ? 4 : 6);
                if (!string.IsNullOrEmpty(data.BankId))
                {
                    payRequest.bankBkmId = Convert.ToUInt16(data.BankId);
                }
                orgData.AuthorizationCode = ASCIIEncoding.ASCII.GetBytes(data.RefundId);
                // The reference code falls back to empty bytes when RefundId is empty.
                // AuthorizationCode and rrn take the RefundId bytes directly.
                orgData.referenceCodeOfTransaction = string.IsNullOrEmpty(data.RefundId) ? ASCIIEncoding.ASCII.GetBytes("") : ASCIIEncoding.ASCII.GetBytes(data.RefundId);
                orgData.rrn = ASCIIEncoding.ASCII.GetBytes(data.RefundId);
            }
            else if (type == TransactionType.Void)
            {
                // A void takes the bank, batch number and STAN from the original IDs. If
                // OriginalIds is missing, the Convert calls receive null values and return 0.
                SybenoTurkeyRecoveryData data = GetRecoveryData((request as VoidRequest).OriginalIds?.AdditionalId);
                payRequest.bankBkmId = Convert.ToUInt16(data.BankId);
                payRequest.batchNo = Convert.ToUInt32((request as VoidRequest).OriginalIds?.BatchNumber);
                payRequest.terminalId = ASCIIEncoding.ASCII.GetBytes(terminalId);
                payRequest.stanNo = Convert.ToUInt32((request as VoidRequest).OriginalIds?.EFTTransactionId);
            }

            // Set for both refunds and voids, before the original data is attached to the request.
            orgData.TransactionType = 1;
            payRequest.OrgTransData = orgData;
        }

        private static string GenerateUniqueId()
        {
            // A 17-byte buffer is filled by GMPSmartDLL and then converted to a string with
            // GMP_Tools.
            byte[] bUniqueID = new byte[17];
            GMPSmartDLL.GenerateUniqueID(bUniqueID);
            return GMP_Tools.GetStringFromBytes(bUniqueID);
        }

        private static uint GetPaymentType(BaseRequest request, TransactionType transType)
        {
            // A purchase maps each supported tender type to a code, with Cash and Check both
            // getting 4; any other tender throws NotSupported. A refund picks a code for Credit or
            // Loyalty tender and 17 otherwise. A void always gets 28, and any other transaction
            // type gets 4.
            switch (transType)
            {
                case TransactionType.Purchase:
                    TenderType tenderType = (request as PurchaseRequest).TenderType;
                    if (tenderType == TenderType.Credit)
                    {
                        return 1;
                    }
                    else if (tenderType == TenderType.Voucher)
                    {
                        return 32;
                    }
                    else if (tenderType == TenderType.Loyalty)
                    {
                        return 4096;
                    }
                    else if (tenderType == TenderType.Cash || tenderType == TenderType.Check)
                    {
                        return 4;
                    }
                    throw new EFTException(EFTException.EFTErrorCode.NotSupported, string.Format("TenderType '{0}' not supported by Sybeno Turkey", tenderType.ToString()));

                case TransactionType.Refund:
                    RefundRequest refundRequest = request as RefundRequest;
                    if (refundRequest.TenderType == TenderType.Credit)
                    {
                        return 1048576;
                    }
                    else if (refundRequest.TenderType == TenderType.Loyalty)
                    {
                        return 536870912;
                    }

                    return 17;

                case TransactionType.Void:
                    return 28;

                default:
                    return 4;
            }
        }
    }
}
