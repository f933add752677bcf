/*
 * These tests drive the fiscal plugin only through the public EAManagement surface and the EFT
 * object it hands out. StartAsync gives each test a fresh instance on its own port. Small builders
 * shape line items and payment requests, and SellAsync chains one complete sale. That sale keeps
 * the order the plugin expects: StartSessionAsync, SetTransactionType, AddLineItems,
 * PurchaseAsync, then FinishSessionAsync. Most tests run that order, or break it on purpose, and
 * check the refusal that follows. The pairing test reaches into the plugin's internal device table
 * by reflection to see which port name it kept.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Sybeno.Turkey;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The Sybeno Turkey fiscal plugin (044) through EAManagement → GetEFT, against the GMP3 SDK
    /// replacement (stubs/GMPSmartDLL), which keeps one register per COM port: each test takes its own port.
    /// </summary>
    public class SybenoTurkeyTests
    {
        /// <summary>
        /// Shared by every test in the class and never reset, so ports only grow during a run. The
        /// first StartAsync gets 11 and the next gets 12.
        /// </summary>
        private static int nextPort = 10;

        /// <summary>
        /// The port setting is written before InitAsync runs. The instance name carries the same
        /// number, so two instances never share a name. The cast to EFT throws if GetEFT returns
        /// some other implementation.
        /// </summary>
        private static async Task<(EAManagement Eam, EFT Eft)> StartAsync()
        {
            // Interlocked makes concurrent callers each get a distinct number even when tests run
            // in parallel.
            var port = Interlocked.Increment(ref nextPort);
            var eam = new EAManagement("sybeno-test-" + port);
            // For example, port 11 becomes "COM11"; the pairing test later trims the last
            // character of this stored value.
            eam.GetSettingsService().UpdateValue(SettingType.MessagePort, "COM" + port);
            await eam.InitAsync();
            return (eam, (EFT)eam.GetEFT());
        }

        /// <summary>
        /// The params array is copied into a new list; a call with no items sends an empty
        /// LineItems list.
        /// </summary>
        private static AddLineItemRequest Items(params LineItem[] items) => new AddLineItemRequest { LineItems = new List<LineItem>(items) };

        /// <summary>
        /// Every item uses tax index 1 and a fixed description. Only price, quantity and offers
        /// vary.
        /// </summary>
        private static LineItem Item(decimal price, decimal quantity, params decimal[] offers)
        {
            var item = new LineItem { Description = "Urun", UnitPrice = price, Quantity = quantity, TaxIndex = 1 };
            // With no offers, Offer is left unset rather than given an empty list.
            if (offers.Length > 0)
            {
                item.Offer = new List<Offer>();
                foreach (var offer in offers)
                    item.Offer.Add(new Offer { OfferAmount = offer, Description = "Indirim" });
            }
            return item;
        }

        /// <summary>
        /// The transaction id is built from the amount's decimal text, so 12.5m gives "T12.5" and
        /// 31m gives "T31". The currency is always TRY.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, TenderType tender) => new PurchaseRequest
        {
            TransactionId = "T" + amount,
            TenderType = tender,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.TRY },
        };

        /// <summary>A sale: session, header, items, card payment, finish.</summary>
        private static async Task<TransactionResponse> SellAsync(EAManagement eam, EFT eft, decimal price, TenderType tender = TenderType.Credit)
        {
            // Each step is asserted, so a failing step stops the calling test there. The session
            // is already finished when the response comes back, so no ticket stays open.
            Assert.Equal(SessionResponse.Success, await eft.StartSessionAsync("S1"));
            await eft.SetTransactionType(TransactionType.Purchase);
            Assert.Equal(LineItemResult.Success, await eam.GetLineItemsService().AddLineItems(Items(Item(price, 1))));
            var response = await eft.PurchaseAsync(Purchase(price, tender));
            Assert.Equal(SessionResponse.Success, await eft.FinishSessionAsync());
            return response;
        }

        [Fact]
        public async Task SaleSession_ItemsWithOffers_CardPurchaseOfTheTotal()
        {
            var (eam, eft) = await StartAsync();
            // A freshly initialised instance reports itself as paired without an explicit
            // PairDeviceAsync.
            Assert.True(await eam.IsPairedAsync());
            Assert.Equal(SessionResponse.Success, await eft.StartSessionAsync("S1"));
            await eft.SetTransactionType(TransactionType.Purchase);
            // 2 x 10.00, 5.00 less one offer of 1.00, 8.00 less two offers of 0.50: 31.00
            var items = Items(Item(10m, 2), Item(5m, 1, 1m), Item(8m, 1, 0.5m, 0.5m));
            Assert.Equal(LineItemResult.Success, await eam.GetLineItemsService().AddLineItems(items));

            // The card pays exactly the ticket total; paying more is refused, as a later test
            // shows.
            var response = await eft.PurchaseAsync(Purchase(31m, TenderType.Credit));

            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(31m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.TRY, response.AmountBreakdown.CurrencyCode);
            Assert.Equal(TenderType.Credit, response.TenderType);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            // AdditionalId holds a JSON object with bankid, receiptid and refundid. The refund and
            // void tests pass it back as the original ids.
            var recovery = JObject.Parse(response.Ids.AdditionalId);
            Assert.Equal("62", (string)recovery["bankid"]);
            // The receipt id has three dash-separated parts. The last one is 1 here, before any Z
            // report; after a Z report it becomes 2, as the report test shows.
            Assert.Matches(@"^1-\d+-1$", (string)recovery["receiptid"]);
            Assert.False(string.IsNullOrEmpty((string)recovery["refundid"]));
            Assert.Equal(SessionResponse.Success, await eft.FinishSessionAsync());

            // The last transaction is still found after the session has finished, and it matches
            // the purchase by EFTTransactionId.
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(response.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(TenderType.Credit, last.TenderType);
        }

        /// <summary>
        /// Runs once per tender, each time on a new port, so the three runs share no register
        /// state.
        /// </summary>
        [Theory]
        [InlineData(TenderType.Cash)]
        [InlineData(TenderType.Voucher)]
        [InlineData(TenderType.Loyalty)]
        public async Task Purchase_OtherTenders_AreBookedOnTheTicket(TenderType tender)
        {
            var (eam, eft) = await StartAsync();
            var response = await SellAsync(eam, eft, 12.5m, tender);
            Assert.Equal(12.5m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(tender, response.TenderType);
        }

        [Fact]
        public async Task Purchase_CardPaidPartlyWithBonusPoints_ReportsThePointsInLira()
        {
            var (eam, eft) = await StartAsync();
            // The card sale goes through SellAsync with its default Credit tender.
            var response = await SellAsync(eam, eft, 30.25m);
            Assert.Equal(30.25m, response.AmountBreakdown.TotalAmount);
            // TotalAmount keeps the full 30.25, while the register reports 5 of it as points.
            Assert.Equal(5m, response.AmountBreakdown.PointAmount);
        }

        [Fact]
        public async Task LastTransaction_CarriesTheTicketsDateAndTimeInUtc()
        {
            var (eam, eft) = await StartAsync();
            await SellAsync(eam, eft, 6m);
            var last = await eft.GetLastTransactionAsync();
            // The window runs from five minutes before UtcNow to one minute after. A value in a
            // local zone several hours off UTC would fall outside it, for example about 180
            // minutes ahead at UTC+3.
            var when = DateTime.Parse(last.Ids.TransactionDateTime);
            Assert.InRange(when, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public async Task Purchase_UnsupportedTender_IsRefused()
        {
            var (eam, eft) = await StartAsync();
            // The transaction type is never set here; the tender alone decides the refusal.
            await eft.StartSessionAsync("S1");
            await eam.GetLineItemsService().AddLineItems(Items(Item(5m, 1)));
            // GiftCard is refused with NotSupported, unlike the cash, voucher and loyalty tenders
            // above.
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(Purchase(5m, TenderType.GiftCard)));
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, ex.ErrorCode);
        }

        [Fact]
        public async Task Purchase_CardAboveTheTicketTotal_IsRefusedByTheRegister()
        {
            var (eam, eft) = await StartAsync();
            await eft.StartSessionAsync("S1");
            await eam.GetLineItemsService().AddLineItems(Items(Item(5m, 1)));
            // The card asks for 6 on a ticket whose total is 5, and the register's refusal message
            // is checked for "exceeds".
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(Purchase(6m, TenderType.Credit)));
            Assert.Contains("exceeds", ex.Message);
        }

        [Fact]
        public async Task Purchase_WithoutSession_IsAnInvalidOperation()
        {
            var (_, eft) = await StartAsync();
            // With no StartSessionAsync, the purchase fails with UnexpectedResultReceived rather
            // than NotSupported.
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(Purchase(5m, TenderType.Credit)));
            Assert.Equal(EFTException.EFTErrorCode.UnexpectedResultReceived, ex.ErrorCode);
        }

        [Fact]
        public async Task FinishSession_UnpaidTicket_FailsAndClosesIt()
        {
            var (eam, eft) = await StartAsync();
            await eft.StartSessionAsync("S1");
            await eam.GetLineItemsService().AddLineItems(Items(Item(5m, 1)));
            // The 5.00 item was never paid, so finishing reports failure.
            Assert.Equal(SessionResponse.FinishSessionUnsuccessful, await eft.FinishSessionAsync());
            // The ticket was closed anyway, so a new session can start.
            Assert.Equal(SessionResponse.Success, await eft.StartSessionAsync("S2"));
        }

        [Fact]
        public async Task RemoveAllLineItems_BeforePayment_EmptiesTheTicket_AfterPayment_IsRefused()
        {
            var (eam, eft) = await StartAsync();
            await eft.StartSessionAsync("S1");
            var lines = eam.GetLineItemsService();
            await lines.AddLineItems(Items(Item(5m, 1)));
            // Clearing succeeds while nothing has been paid, and the same open ticket then takes a
            // new item.
            Assert.Equal(LineItemResult.Success, await lines.RemoveAllLineItems());
            await lines.AddLineItems(Items(Item(7m, 1)));
            await eft.PurchaseAsync(Purchase(7m, TenderType.Credit));
            // Once a payment is booked on the ticket, clearing its lines returns Error instead of
            // throwing. The session is left unfinished.
            Assert.Equal(LineItemResult.Error, await lines.RemoveAllLineItems());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Refund_Card_IsABankRefund_OfTheOriginalOrStandalone(bool withOriginal)
        {
            var (eam, eft) = await StartAsync();
            var sale = await SellAsync(eam, eft, 20m);
            // The sale's session is already finished, so this refund runs with no open ticket.
            var refund = await eft.RefundAsync(new RefundRequest
            {
                TransactionId = "R1",
                TenderType = TenderType.Credit,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 20m, CurrencyCode = CurrencyCode.TRY },
                OriginalIds = withOriginal ? sale.Ids : new TransactionIdentification(),
            });
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(20m, refund.AmountBreakdown.TotalAmount);
            Assert.NotEqual(sale.Ids.EFTTransactionId, refund.Ids.EFTTransactionId);
        }

        [Theory]
        [InlineData("not json")]
        [InlineData(null)]
        public async Task Refund_WithUnreadableOrMissingOriginalIds_IsARequestError(string additionalId)
        {
            var (_, eft) = await StartAsync();
            // "not json" cannot be parsed and null leaves no original at all. Both cases raise the
            // same argument error naming OriginalAdditionalId.
            var ex = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.RefundAsync(new RefundRequest
            {
                TenderType = TenderType.Credit,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.TRY },
                OriginalIds = additionalId == null ? null : new TransactionIdentification { AdditionalId = additionalId },
            }));
            Assert.Equal(ParamName.OriginalAdditionalId, ex.ParamName);
        }

        [Fact]
        public async Task Refund_Cash_IsReversedInTheOpenTicketAsACreditNote()
        {
            var (eam, eft) = await StartAsync();
            var sale = await SellAsync(eam, eft, 9m, TenderType.Cash);
            // A new session is opened first. A cash refund inside an open ticket comes back as a
            // CreditNote, not as the Refund a card gives.
            await eft.StartSessionAsync("S2");
            var refund = await eft.RefundAsync(new RefundRequest
            {
                TenderType = TenderType.Cash,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 9m, CurrencyCode = CurrencyCode.TRY },
                OriginalIds = sale.Ids,
            });
            Assert.Equal(TransactionType.CreditNote, refund.TransactionType);
            Assert.Equal(9m, refund.AmountBreakdown.TotalAmount);
            // The credit-note ticket still has to be finished like a sale.
            Assert.Equal(SessionResponse.Success, await eft.FinishSessionAsync());
        }

        [Fact]
        public async Task Void_InTheOpenTicket_ByStan_OnceOnly()
        {
            var (eam, eft) = await StartAsync();
            await eft.StartSessionAsync("S1");
            await eam.GetLineItemsService().AddLineItems(Items(Item(15m, 1)));
            // The session is not finished, so the sale's ticket is still open for the void.
            var sale = await eft.PurchaseAsync(Purchase(15m, TenderType.Credit));
            var request = new VoidRequest
            {
                TenderType = TenderType.Credit,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 15m, CurrencyCode = CurrencyCode.TRY },
                OriginalIds = sale.Ids,
            };
            var voided = await eft.VoidAsync(request);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            // A void inside the open ticket keeps the sale's transaction id instead of issuing a
            // new one.
            Assert.Equal(sale.Ids.EFTTransactionId, voided.Ids.EFTTransactionId);
            // xUnit's ThrowsAsync matches the exact exception type. A second void of the same sale
            // must therefore throw EFTException itself, not the EFTArgumentException the
            // unknown-STAN case below throws.
            await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(request));
            // An unknown STAN is not found on the ticket.
            request.OriginalIds = new TransactionIdentification { AdditionalId = sale.Ids.AdditionalId, EFTTransactionId = "999", BatchNumber = "1" };
            var ex = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.VoidAsync(request));
            Assert.Equal(EFTException.EFTErrorCode.TransactionNotFound, ex.ErrorCode);
        }

        [Fact]
        public async Task Void_WithNoOpenTicket_GoesAsABankRefund()
        {
            var (eam, eft) = await StartAsync();
            var sale = await SellAsync(eam, eft, 11m);
            // The sale's session was finished by SellAsync, so there is no open ticket to void in.
            var voided = await eft.VoidAsync(new VoidRequest
            {
                TenderType = TenderType.Credit,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 11m, CurrencyCode = CurrencyCode.TRY },
                OriginalIds = sale.Ids,
            });
            // With no open ticket, the void comes back as a Refund rather than a Void.
            Assert.Equal(TransactionType.Refund, voided.TransactionType);
            Assert.Equal(11m, voided.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Reports_X_And_Z_ZNeedsTheAdminPassword()
        {
            var (eam, eft) = await StartAsync();
            // Both reports run with no Password setting stored.
            Assert.Equal(ReceiptType.XReport, (await eft.XReportAsync()).Receipt.ReceiptType);
            Assert.Equal(ReceiptType.ZReport, (await eft.ZReportAsync()).Receipt.ReceiptType);
            // The Z report closed the day: the next receipt carries Z number 2.
            var sale = await SellAsync(eam, eft, 3m);
            Assert.EndsWith("-2", (string)JObject.Parse(sale.Ids.AdditionalId)["receiptid"]);
            // The test name expects the Z report to need the admin password; with "1234" stored,
            // the next Z report throws.
            eam.GetSettingsService().UpdateValue(SettingType.Password, "1234");
            await Assert.ThrowsAsync<EFTException>(() => eft.ZReportAsync());
        }

        [Fact]
        public async Task Reprint_Last_And_ByReceiptId()
        {
            var (eam, eft) = await StartAsync();
            var last = (IReprintLast)eam.GetPrinterService();
            var reprint = (IReprintReceipt)eam.GetPrinterService();
            // Before any sale there is no last receipt, so reprinting the last one throws.
            await Assert.ThrowsAsync<EFTException>(() => last.PrintAsync());
            var sale = await SellAsync(eam, eft, 4m);
            await last.PrintAsync();
            await reprint.PrintAsync(sale.Ids);
            // A well-formed receipt id that the register does not hold gives EFTException.
            var other = new TransactionIdentification { AdditionalId = "{\"receiptid\":\"1-99-1\"}" };
            await Assert.ThrowsAsync<EFTException>(() => reprint.PrintAsync(other));
            // A receipt id with only two parts gives EAException instead, an exact type distinct
            // from the not-found case.
            await Assert.ThrowsAsync<EAException>(() => reprint.PrintAsync(new TransactionIdentification { AdditionalId = "{\"receiptid\":\"1-2\"}" }));
        }

        [Fact]
        public async Task PrintReceiptLines_AndQr_OnlyInAnOpenTicket()
        {
            var (eam, eft) = await StartAsync();
            var printer = (IReceiptPrinting)eam.GetPrinterService();
            var lines = new List<ReceiptLine> { new ReceiptLine("Tesekkurler"), new ReceiptLine("QR:https://example.test/r/1") };
            // Outside an open ticket the lines are not printed, and the call returns false instead
            // of throwing.
            Assert.False(await printer.PrintAsync(lines));
            await eft.StartSessionAsync("S1");
            await eam.GetLineItemsService().AddLineItems(Items(Item(2m, 1)));
            // Paying in cash leaves the session open, so the ticket stays open for printing.
            await eft.PurchaseAsync(Purchase(2m, TenderType.Cash));
            Assert.True(await printer.PrintAsync(lines));
            // The list element is changed in place: its "QR:" prefix is stripped, leaving only the
            // text after it.
            Assert.Equal("https://example.test/r/1", lines[1].Line);
        }

        [Fact]
        public async Task OnlineInvoice_AndCreditNote_TakeTheirTicketHeaders()
        {
            var (eam, eft) = await StartAsync();
            await eft.StartSessionAsync("S1");
            await eft.SetTransactionType(TransactionType.Invoice);
            await eft.SendTransactionDetails(new TransactionDetails { CustomerName = "Ayse Yilmaz", TaxId = "12345678901", City = "Ankara" });
            // In an invoice ticket, customer details without a TaxId are refused.
            await Assert.ThrowsAsync<EFTException>(() => eft.SendTransactionDetails(new TransactionDetails { CustomerName = "No Tax Id" }));
            // Credit-note details given with only a surname are refused here, in an invoice
            // session.
            await Assert.ThrowsAsync<EFTException>(() => eft.SendCreditNoteDetails(new CreditNoteDetails { CustomerSurname = "Kaya" }));
            Assert.Equal(SessionResponse.Success, await eft.FinishSessionAsync());

            await eft.StartSessionAsync("S2");
            await eft.SetTransactionType(TransactionType.CreditNote);
            // In a credit-note session, details with invoice series and order are accepted.
            await eft.SendCreditNoteDetails(new CreditNoteDetails { CustomerSurname = "Kaya", InvoiceSeries = "A", InvoiceOrder = "1" });
            // Switching the open session to PreAuth is refused as NotSupported.
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.SetTransactionType(TransactionType.PreAuth));
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, ex.ErrorCode);
        }

        [Fact]
        public async Task DepartmentTable_ReadAndWritten_WithTheAdminPassword()
        {
            var (eam, _) = await StartAsync();
            // The department table is read as a JSON array string from the properties. The default
            // table has 12 entries, and entry 1 has tax rate 1.
            var table = JArray.Parse((await eam.GetPropertiesAsync())[EAMProperties.DepartmentTable]);
            Assert.Equal(12, table.Count);
            Assert.Equal(1, (int)table[1]["TaxRate"]["Rate"]);

            // The update names its tax rate only by index 2 and gives no rate value.
            var update = "[{\"Name\":\"GIDA\",\"TaxRate\":{\"Index\":2},\"Currency\":949,\"SellLimit\":500,\"DefaultPrice\":10,\"UnitType\":\"ITEM_KILOGRAM\"}]";
            await eam.SetPropertyAsync(EAMProperties.DepartmentTable, update);
            eam.GetSettingsService().UpdateValue(SettingType.DepartmentId, 1);
            table = JArray.Parse((await eam.GetPropertiesAsync())[EAMProperties.DepartmentTable]);
            Assert.Single(table);
            Assert.Equal("GIDA", (string)table[0]["Name"]);
            // Read back, the rate shows 8 for index 2, so the stored table resolves rates from the
            // index rather than keeping the value sent.
            Assert.Equal(8, (int)table[0]["TaxRate"]["Rate"]);
            Assert.Equal("ITEM_KILOGRAM", (string)table[0]["UnitType"]);

            eam.GetSettingsService().UpdateValue(SettingType.Password, "9999");
            // With Password set to "9999", writing the same table throws EFTException.
            await Assert.ThrowsAsync<EFTException>(() => eam.SetPropertyAsync(EAMProperties.DepartmentTable, update));
            // Still under the same password, an unknown unit type throws EngineException rather
            // than EFTException, so the unit type is rejected before the password matters.
            await Assert.ThrowsAsync<EngineException>(() => eam.SetPropertyAsync(EAMProperties.DepartmentTable, update.Replace("ITEM_KILOGRAM", "KILO")));
        }

        [Fact]
        public async Task Pairing_And_Ping()
        {
            var (eam, _) = await StartAsync();
            Assert.True(await eam.PairDeviceAsync());
            Assert.True(await eam.IsPairedAsync());
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
            // Unpairing returns false on this setup, while pairing and the connection check
            // succeed.
            Assert.False(await eam.UnpairDeviceAsync());
        }

        /// <summary>Pairing on another port stores that port, also when the stored one (COM23) begins with it (COM2).</summary>
        [Fact]
        public async Task Pairing_OnAShorterPortName_StoresThatPort()
        {
            var (eam, _) = await StartAsync();
            var stored = eam.GetSettingsService().GetValueString(SettingType.MessagePort);
            // Dropping the last character turns, for example, "COM23" into "COM2".
            var other = stored.Substring(0, stored.Length - 1);
            eam.GetSettingsService().UpdateValue(SettingType.MessagePort, other);
            Assert.True(await eam.PairDeviceAsync());
            // The device entry created for the original id "COM23" must now hold "\\.\COM2", the
            // device-path form of the shorter name.
            Assert.Equal("\\\\.\\" + other, StoredPortName(stored));
        }

        /// <summary>The port name the GMP3 replacement keeps for the interface made for a port id.</summary>
        private static string StoredPortName(string id)
        {
            // FiscalDevice is an internal type in the plugin assembly, the same assembly as
            // EAManagement. If the type or any field below is renamed, a lookup returns null and
            // this helper throws NullReferenceException.
            var device = typeof(EAManagement).Assembly.GetType("MelveDex.Plugin.Sybeno.Turkey.Communication.FiscalDevice");
            // Interfaces is a private static dictionary, read without an instance.
            var interfaces = (System.Collections.IDictionary)device.GetField("Interfaces", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var d in interfaces.Values)
            {
                // Id and Xml are read as public instance fields, the default for GetField without
                // binding flags.
                if ((string)device.GetField("Id").GetValue(d) != id)
                    continue;
                var xml = device.GetField("Xml").GetValue(d);
                return (string)xml.GetType().GetField("PortName").GetValue(xml);
            }
            // Returns null when no entry carries the given id.
            return null;
        }
    }
}
