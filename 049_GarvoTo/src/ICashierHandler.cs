/*
 * Declares the contract a cashier client offers: opening and closing a connection, reading
 * configuration and payment options, and sending payment, split-payment, void, refund,
 * void-or-refund, payment-inquiry and wallet-inquiry requests, each answered by its own response
 * view model. With no access modifier, the interface is internal to its assembly. Most request
 * methods end with optional username, password and extraParameters dictionary parameters, so
 * callers usually pass only the arguments they need, by name.
 */
using GarvoTo.Enum;
using TelreVia.Models;
using System.Collections.Generic;
using DrabeRel.Interfaces;

namespace GarvoTo
{
	interface ICashierHandler
	{
		bool Connect();
		bool SetCurrentConnection(IConnectionHandler connectionHandler);

		bool Disconnect();

		bool IsConnected();

		IConnectionHandler GetCurrentConnection();

		ConfigModel GetConfiguration();

		List<PaymentOption> GetPaymentOptions();

		/// <summary>
		/// Every parameter is optional: amount defaults to null, currency to "EGP" and termsAction
		/// to uponPayment, while displayInvoice, receipt and autoConfirm default to true.
		/// </summary>
		PaymentResponseVm PaymentRequest(double? amount = null, string currency = "EGP", string paymentOptionCode = null, bool displayInvoice = true, string serviceProvider = null, string orderId = null, string promoCode = null, BillingAccount billingAccount = null, TermsAction termsAction = TermsAction.uponPayment, bool receipt = true, bool autoConfirm = true, string consumedPoints = null, GarvoTo.Enum.LoyaltyAuthMethod loyaltyAuthMethod = GarvoTo.Enum.LoyaltyAuthMethod.None, string loyaltyId = null, string walletNumber = null, string groupReferenceNumber = null, string username = null, string password = null, Dictionary<string, object> extraParameters = null);

		/// <summary>
		/// Unlike PaymentRequest, totalAmount is required and non-nullable, and the order reference
		/// is called merchantOrderId.
		/// </summary>
		SplitPaymentResponseVm SplitPaymentRequest(double totalAmount, string currency = "EGP", bool displayInvoice = true, bool receipt = true, string merchantOrderId = null, string username = null, string password = null, Dictionary<string, object> extraParameters = null);
		/// <summary>
		/// The invoice flag is spelled displayinvoice here, so a named argument must use that
		/// lowercase form.
		/// </summary>
		VoidResponseVm VoidRequest(string paymentOptionCode = null, bool displayinvoice = true, string fcrn = null, string orderId = null, bool receipt = true, bool autoConfirm = true, string username = null, string password = null, string purchaseOrderId = null, Dictionary<string, object> extraParameters = null);
		RefundResponseVm RefundRequest(double? amount = null, string paymentOptionCode = null, bool displayInvoice = true, string serviceProvider = null, string fcrn = null, string orderId = null, bool receipt = true, bool autoConfirm = true, string walletNumber = null, string username = null, string password = null, BillingAccount billingAccount = null, TermsAction termsAction = TermsAction.uponPayment, string purchaseOrderId = null, Dictionary<string, object> extraParameters = null);
		/// <summary>
		/// Takes the same inputs as RefundRequest in a different order, with amount moved after
		/// password, so positional calls do not carry over between the two.
		/// </summary>
		VoidOrRefundResponseVm PerformVoidOrRefundRequest(string paymentOptionCode = null, bool displayInvoice = true, string serviceProvider = null, string fcrn = null, string orderId = null, bool receipt = true, bool autoConfirm = true, string walletNumber = null, string username = null, string password = null, double? amount = null, BillingAccount billingAccount = null, TermsAction termsAction = TermsAction.uponPayment, string purchaseOrderId = null, Dictionary<string, object> extraParameters = null);

		PaymentInquiryResponseVm PaymentInquirybyFCRN(bool invoice, string fcrn, string fromDate, string toDate, bool receipt = true, bool autoConfirm = true, string username = null, string password = null, Dictionary<string, object> extraParameters = null);

		PaymentInquiryResponseVm PaymentInquirybyOrderId(bool invoice, string fromDate, string toDate, string orderId = null, bool receipt = true, bool autoConfirm = true, string username = null, string password = null, Dictionary<string, object> extraParameters = null);
		/// <summary>
		/// Here receipt comes before orderId and fcrn, unlike the two variants above, so named
		/// arguments avoid mismatched positions.
		/// </summary>
		PaymentInquiryResponseVm PaymentInquiry(bool invoice, string fromDate, string toDate, bool receipt = true, string orderId = null, string fcrn = null, bool autoConfirm = true, string username = null, string password = null, Dictionary<string, object> extraParameters = null);

		WalletInquiryResponseVm WalletInquiry(bool invoice, bool receipt = true, bool autoConfirm = true, string username = null, string password = null, Dictionary<string, object> extraParameters = null);
	}
}
