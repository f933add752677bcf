/*
 * Returns the installment plan from the receipt info only when the status code is 1; a null
 * response or missing receiptInfo yields null.
 */
using TelreVia.Models;

namespace GarvoTo.Modules
{
    public static class Installments
    {
        public static InstallmentPlanModel GetAvailableInstallmentPlan(PaymentResponseVm paymentResponseVm)
        {
            if (paymentResponseVm?.header.status.statusCode == 1 && paymentResponseVm?.body.receiptInfo?.installmentPlan != null)
            {
                return paymentResponseVm.body.receiptInfo.installmentPlan;
            }
            return null;
        }
    }
}
