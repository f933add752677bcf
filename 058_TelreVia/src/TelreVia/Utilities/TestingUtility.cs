/*
 * Builds a ready-made purchase request for testing, with a fresh timestamp and UUID in the header
 * and a zero-amount card payment in the body.
 */
using TelreVia.Models;
using System;


namespace TelreVia.Utilities
{
    public static class TestingUtility
    {


        public static PaymentRequestVm getTestPaymentRequest()
        {
            var timestamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            var requestUuid = Guid.NewGuid();
            var request = new PaymentRequestVm()
            {
                header = new RequestHeader()
                {
                    messageCode = "purchase",
                    clientTimestamp = timestamp,
                    requestUuid = requestUuid,
                    type = "MCC",
                },
                body = new PaymentRequestBody()
                {
                    amount = 0,
                    btc = 999,
                    currency = "egp",
                    printReceipt = false,
                    displayInvoice = false,
                    paymentOption = "card",
                    operationModel = "model1",
                }
            };

            // The signature input joins a fixed prefix, the 18-character timestamp, the UUID in
            // its default hyphenated form and the amount 0. It reuses the same timestamp and UUID
            // that were placed in the header.
            request.body.signature = EncryptionUtility.Encryption("testtest" + timestamp + requestUuid + 0);
            request.body.autoConfirm = true;
            return request;
        }
    }
}
