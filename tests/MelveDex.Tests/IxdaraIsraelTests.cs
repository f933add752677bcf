/*
 * Runs xUnit tests for the Israel plugin against an IxdaraIsraelTerminal server, and also calls
 * its MX message parser, its Gateway MAC handling and its TcpCl socket client directly.
 * IxdaraIsraelFixture is created once for the whole class: it starts the server and writes
 * MxParams.Config into a fresh folder. Tests that build a plugin pass that folder as FilePath
 * instead of setting an address or port. Most payment tests take two steps: a purchase or refund
 * returns FurtherInformationNeeded with a list of choices, and VerifyAsync with the chosen term
 * completes it. Each test that opens a session through Start ends it with FinishSessionAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.Israel.Standard;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// One MX terminal stand-in and one MxParams.Config for the whole class: 013's Gateway is static
    /// and reads its address and port once.
    /// </summary>
    public class IxdaraIsraelFixture : IDisposable
    {
        /// <summary>
        /// The server's port, also written into the config file.
        /// </summary>
        public readonly int Port;
        /// <summary>
        /// A fresh subfolder of TestSettingsFolder.Path that holds MxParams.Config. Tests pass it
        /// to the plugin as FilePath and set MX.GeneralInfo.Path to it.
        /// </summary>
        public readonly string Folder;
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Starts the server without awaiting it; it runs until Dispose cancels the token. Then
        /// writes the config keys exactly as spelled here, Addres included, because the plugin
        /// takes the address and port from this file. TimeOut 3 matches the TimeoutValue of 3 that
        /// Start sets.
        /// </summary>
        public IxdaraIsraelFixture()
        {
            Port = StandInPorts.Free();
            _ = new StandIns.IxdaraIsraelTerminal().RunAsync(Port, cts.Token);
            Folder = Path.Combine(TestSettingsFolder.Path, "mx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var config = new CommonInfra.Setting(Folder, "MxParams.Config");
            config.setValue("Addres", "127.0.0.1");
            config.setValue("Port", Port.ToString());
            config.setValue("IgnoreMACResponse", "True");
            config.setValue("TimeOut", "3");
            config.setValue("IsLog", "False");
        }

        /// <summary>
        /// Stops the server after the last test in the class.
        /// </summary>
        public void Dispose() => cts.Cancel();
    }

    public class IxdaraIsraelTests : IClassFixture<IxdaraIsraelFixture>
    {
        private readonly IxdaraIsraelFixture fixture;

        /// <summary>
        /// xUnit creates the single IxdaraIsraelFixture before the first test, passes it to every
        /// instance here, and disposes it after the last test.
        /// </summary>
        public IxdaraIsraelTests(IxdaraIsraelFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Builds a plugin for the fixture's folder and terminal id, then opens session s1. The
        /// test fails at once if the session does not start. The EAManagement is returned too, for
        /// tests that use its reader or properties.
        /// </summary>
        private async Task<(EAManagement eam, EFT eft)> Start()
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.FilePath, fixture.Folder);
            settings.UpdateValue(SettingType.TerminalID, StandIns.IxdaraIsraelTerminal.ShvaTerminalId);
            settings.UpdateValue(SettingType.TimeoutValue, 3);
            await eam.InitAsync();
            var eft = (EFT)eam.GetEFT();
            Assert.Equal(SessionResponse.Success, await eft.StartSessionAsync("s1"));
            return (eam, eft);
        }

        private static PurchaseRequest Purchase(decimal amount, string id) => new PurchaseRequest
        {
            TransactionId = id,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.ILS }
        };

        /// <summary>
        /// Selection value 1, the first of the 1, 6, 8 choices that discovery offers; choosing it
        /// completes the transaction in a single VerifyAsync.
        /// </summary>
        private static List<Verification> Regular() => new List<Verification>
        {
            new Verification { VerificationType = VerificationType.SingleSelection, Value = 1 }
        };

        [Fact]
        public async Task Purchase_DiscoveryOffersTermsThenRegularIsApproved()
        {
            var (eam, eft) = await Start();
            // The first call only discovers. There is no authorization yet, just one verification
            // whose accepted values are 1, 6 and 8, in that order.
            var discovery = await eft.PurchaseAsync(Purchase(12.50m, "P1"));
            Assert.Equal(ResultCode.FurtherInformationNeeded, discovery.ResultCode);
            var offered = discovery.VerificationInfo.Single().AcceptedValues.Select(v => v.Value).ToList();
            Assert.Equal(new[] { 1, 6, 8 }, offered);

            // Passing the discovery's Ids ties this second call to the first one.
            var result = await eft.VerifyAsync(Regular(), discovery.Ids);
            Assert.Equal(ResultCode.Success, result.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(12.50m, result.AmountBreakdown.TotalAmount);
            // The receipt shows the amount with two decimals, 12.50.
            Assert.Contains("12.50", result.CustomerReceipt.GetReceiptText());
            Assert.Equal(SessionResponse.Success, await eft.FinishSessionAsync());
        }

        /// <summary>A manual approval code given with the credit term goes to the terminal as the code; the amount stays.</summary>
        [Fact]
        public async Task Verify_WithAnApprovalCode_KeepsTheAmountAndSendsTheCode()
        {
            var (eam, eft) = await Start();
            var discovery = await eft.PurchaseAsync(Purchase(12.34m, "A1"));
            var verifications = Regular();
            // Added after the selection, so the list carries both the term and the code.
            verifications.Add(new Verification { VerificationType = VerificationType.AuthCode, Value = "123456" });

            var result = await eft.VerifyAsync(verifications, discovery.Ids);
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(12.34m, result.AmountBreakdown.TotalAmount);
            // The code is expected back in AdditionalData under AUTH_CODE, while the total stays
            // 12.34.
            Assert.Contains(result.AdditionalData, d => d.Key == "AUTH_CODE" && d.Value == "123456");
            await eft.FinishSessionAsync();
        }

        /// <summary>
        /// Two-step helper for tests that first need an approved sale: discovery, then the Regular
        /// selection.
        /// </summary>
        private async Task<TransactionResponse> Approved(EFT eft, decimal amount, string id)
        {
            var discovery = await eft.PurchaseAsync(Purchase(amount, id));
            return await eft.VerifyAsync(Regular(), discovery.Ids);
        }

        [Fact]
        public async Task Refund_IsAuthorizedAsRefund()
        {
            var (eam, eft) = await Start();
            // Refunds go through the same discovery and selection steps as purchases, and the
            // final result has type Refund.
            var discovery = await eft.RefundAsync(new RefundRequest
            {
                TransactionId = "R1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 7.20m, CurrencyCode = CurrencyCode.ILS }
            });
            Assert.Equal(ResultCode.FurtherInformationNeeded, discovery.ResultCode);
            var result = await eft.VerifyAsync(Regular(), discovery.Ids);
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, result.TransactionType);
            Assert.Equal(7.20m, result.AmountBreakdown.TotalAmount);
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task Void_ReversesTheOriginalFoundOnTheTerminal()
        {
            var (eam, eft) = await Start();
            var sale = await Approved(eft, 30.00m, "V1");
            var result = await eft.VoidAsync(new VoidRequest
            {
                TransactionId = "V2",
                OriginalIds = sale.Ids,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 30.00m, CurrencyCode = CurrencyCode.ILS }
            });
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, result.TransactionType);
            // The void gets its own EFT id, distinct from that of the sale it reverses.
            Assert.NotEqual(sale.Ids.EFTTransactionId, result.Ids.EFTTransactionId);
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task LastTransaction_AndRawData_ComeFromTheTerminalRecord()
        {
            var (eam, eft) = await Start();
            var sale = await Approved(eft, 44.10m, "L1");
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(44.10m, last.AmountBreakdown.TotalAmount);
            Assert.Equal(AuthorizationStatus.Approved, last.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            // The raw last-transaction text must contain the sale's EFT id.
            Assert.Contains(sale.Ids.EFTTransactionId, await eft.GetLastRawTransactionDataAsync());
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task ZReport_HoldsTheSettlementTotals()
        {
            var (eam, eft) = await Start();
            await Approved(eft, 10.00m, "Z1");
            // The session ends before the Z report, so ZReportAsync runs outside a session.
            // XReportAsync is expected to throw EFTException here.
            await eft.FinishSessionAsync();
            var report = await eft.ZReportAsync();
            Assert.Equal(ReceiptType.ZReport, report.Receipt.ReceiptType);
            Assert.Contains(report.Receipt.Lines, l => l.Line.StartsWith("Transactions: "));
            await Assert.ThrowsAsync<EFTException>(() => eft.XReportAsync());
        }

        [Fact]
        public async Task Signature_IsCapturedFromTheTerminal()
        {
            var (eam, eft) = await Start();
            var signature = await eft.SignatureCapture("Sign please");
            // The signature is expected as a BMP with non-empty SignatureData.
            Assert.Equal("image/bmp", signature.MimeType);
            Assert.False(string.IsNullOrEmpty(signature.SignatureData));
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task CardData_InASession_GivesTheCardAndItsBalance()
        {
            var (eam, eft) = await Start();
            // Card data is a dictionary of strings keyed by names such as MASKED_PAN,
            // SPECIAL_CARD_TYPE and BALANCE, so the balance is compared as the text 150.00.
            var data = await eft.GetCardData();
            Assert.Equal("600000******0006", data["MASKED_PAN"]);
            Assert.Equal("06", data["SPECIAL_CARD_TYPE"]);
            Assert.Equal("150.00", data["BALANCE"]);
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task MsrRead_GivesTheTrackData_OtherReadsAreRefused()
        {
            var (eam, eft) = await Start();
            // ReadAsync is called on EAManagement, not on the EFT. An MSR read gives track data
            // beginning with ;4580000000001234=, while a Barcode read throws an EngineException or
            // a subclass of it.
            var read = await eam.ReadAsync(new ReaderRequest { ReadType = ReadType.MSR, DisplayText = "Swipe" });
            Assert.StartsWith(";4580000000001234=", read.Data);
            await Assert.ThrowsAnyAsync<EngineException>(() => eam.ReadAsync(new ReaderRequest { ReadType = ReadType.Barcode }));
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task GiftCardBalance_IsRead()
        {
            // Unlike Start, this sets no timeout and opens no session before asking the gift card
            // service for a balance. The 150.00 agrees with the BALANCE text that GetCardData
            // returns.
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            eam.GetSettingsService().UpdateValue(SettingType.FilePath, fixture.Folder);
            eam.GetSettingsService().UpdateValue(SettingType.TerminalID, StandIns.IxdaraIsraelTerminal.ShvaTerminalId);
            await eam.InitAsync();
            var eft = (EFT)eam.GetEFT();
            var balance = await eft.GetGiftCardService().BalanceInquiryAsync();
            Assert.Equal(150.00m, balance.AvailableAmount);
        }

        [Fact]
        public async Task Properties_GiveStatusAndShvaTerminalId()
        {
            var (eam, eft) = await Start();
            // TerminalId must be the same constant that Start configured; Status is compared as
            // the string 2.
            var properties = await eam.GetPropertiesAsync();
            Assert.Equal(StandIns.IxdaraIsraelTerminal.ShvaTerminalId, properties[EAMProperties.TerminalId]);
            Assert.Equal("2", properties[EAMProperties.Status]);
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task DeclinedCard_IsACardError_ReferralIsDeclined()
        {
            var (eam, eft) = await Start();
            // 5.40 and 5.41 take different paths. With 5.40, VerifyAsync throws an EFTException
            // with CardError. With 5.41 it completes with a Declined status and no exception. The
            // session stays usable after the exception, since the second purchase runs in it.
            var declined = await eft.PurchaseAsync(Purchase(5.40m, "D1"));
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.VerifyAsync(Regular(), declined.Ids));
            Assert.Equal(EFTException.EFTErrorCode.CardError, error.ErrorCode);

            var referred = await eft.PurchaseAsync(Purchase(5.41m, "D2"));
            var result = await eft.VerifyAsync(Regular(), referred.Ids);
            Assert.Equal(AuthorizationStatus.Declined, result.AuthorizationStatus);
            await eft.FinishSessionAsync();
        }

        [Theory]
        [InlineData(6)]
        [InlineData(8)]
        public async Task CreditOrInstallmentTerms_AskForTheInstallmentsFirst(int creditTerm)
        {
            // Choosing 6 or 8 instead of 1 does not complete the sale. VerifyAsync returns
            // FurtherInformationNeeded again and asks for NumberOfInstallments.
            var (eam, eft) = await Start();
            var discovery = await eft.PurchaseAsync(Purchase(120.00m, "I" + creditTerm));
            var next = await eft.VerifyAsync(new List<Verification>
            {
                new Verification { VerificationType = VerificationType.SingleSelection, Value = creditTerm }
            }, discovery.Ids);
            Assert.Equal(ResultCode.FurtherInformationNeeded, next.ResultCode);
            Assert.Contains(next.VerificationInfo, v => v.VerificationType == VerificationType.NumberOfInstallments);
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task OtherShvaTerminalId_IsAConfigurationError()
        {
            // InitAsync succeeds with a terminal id that differs from the server's. The mismatch
            // only shows when StartSessionAsync throws EAException with ConfigurationError.
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            eam.GetSettingsService().UpdateValue(SettingType.FilePath, fixture.Folder);
            eam.GetSettingsService().UpdateValue(SettingType.TerminalID, "0999999");
            await eam.InitAsync();
            var eft = (EFT)eam.GetEFT();
            var error = await Assert.ThrowsAsync<EAException>(() => eft.StartSessionAsync("s"));
            Assert.Equal(EAException.EAErrorCode.ConfigurationError, error.ErrorCode);
        }

        [Theory]
        [InlineData("COMPLETED", "0", "0", true, true, MX.Models.CommandsStruct.ResultCode.I_0_APPROVED)]
        [InlineData("COMPLETED", "40", "1", true, false, MX.Models.CommandsStruct.ResultCode.I_40_DECLINED)]
        [InlineData("STARTED", "", "", false, false, MX.Models.CommandsStruct.ResultCode.I_0_APPROVED)]
        public void MxResponse_FinalSuccessAndCodeComeFromEventAndCodes(string evt, string resultCode, string aggregated,
            bool final, bool success, MX.Models.CommandsStruct.ResultCode code)
        {
            // Builds a minimal PAYMENT AUTHORIZE response. COMPLETED with codes 0 and 0 is final
            // and successful, with I_0_APPROVED. COMPLETED with 40 and 1 is final but not
            // successful, with I_40_DECLINED. STARTED with empty codes is neither final nor
            // successful, and its ResultCode still reads I_0_APPROVED.
            var xml = "<RESPONSE><FUNCTION_GROUP>PAYMENT</FUNCTION_GROUP><COMMAND>AUTHORIZE</COMMAND><EVENT>" + evt + "</EVENT>"
                + "<RESULT_CODE>" + resultCode + "</RESULT_CODE><AGGREGATED_CODE>" + aggregated + "</AGGREGATED_CODE></RESPONSE>";
            var response = MX.Models.CommandsStruct.Response.CreateFromXml(xml);
            Assert.Equal(final, response.IsFinal);
            Assert.Equal(success, response.IsSuccess);
            Assert.Equal(code, response.ResultCode);
        }

        [Fact]
        public void KeyExchange_KeepsTheMacKeyInClear_AndTheMacDependsOnIt()
        {
            // Gateway state is static, so this sets GeneralInfo.Path first and resets the key in
            // finally, whatever the assertions do. SetKTK gets the key in clear together with the
            // MAC key encrypted under it by Des3. MACkey is then expected to hold the MAC key
            // decrypted.
            MX.GeneralInfo.Path = fixture.Folder;
            const string ktk = "0123456789ABCDEFFEDCBA9876543210";
            const string macKey = "11223344556677881122334455667788";
            string withoutKey = MX.Gateway.CalcMAC("<TRANSACTION/>");
            try
            {
                MX.Gateway.SetKTK(ktk, MX.Infra.Des3.Encrypt(ktk, macKey));
                Assert.Equal(macKey, MX.Gateway.MACkey);
                // CalcMAC must change once the key is set, yet give the same value for the same
                // input every time.
                Assert.NotEqual(withoutKey, MX.Gateway.CalcMAC("<TRANSACTION/>"));
                Assert.Equal(MX.Gateway.CalcMAC("<TRANSACTION/>"), MX.Gateway.CalcMAC("<TRANSACTION/>"));
            }
            finally
            {
                // Calls SetKTK with empty values so the key set above does not carry into other
                // tests that use the static Gateway.
                MX.Gateway.SetKTK("", "");
            }
        }

        /// <summary>013's TcpCl against a terminal that answers in two reads; each time one whole response arrives.</summary>
        [Theory]
        [InlineData("<RESPONSE>ok</RESPONSE>", 5)]
        [InlineData("<RESPONSE><TRANSACTION_DETAILS><Addendum1Settle>שלום</Addendum1Settle></TRANSACTION_DETAILS></RESPONSE>", 49)]
        public async Task TcpListener_JoinsAResponseSentInTwoReads(string response, int split)
        {
            MX.GeneralInfo.Path = fixture.Folder;
            var (client, terminal, received) = await ConnectTcpCl();
            var bytes = System.Text.Encoding.UTF8.GetBytes(response);
            terminal.GetStream().Write(bytes, 0, split);
            // The pause makes it likely that the two writes reach the client as separate reads.
            await Task.Delay(200);
            terminal.GetStream().Write(bytes, split, bytes.Length - split);
            // Waits up to 5 seconds for one callback message. The whole response must arrive as a
            // single message, and the connection must still be open afterwards.
            Assert.True(received.TryTake(out var message, 5000));
            Assert.Equal(response, message);
            Assert.True(client.Connected);
            client.Disconnect();
            terminal.Dispose();
        }

        [Fact]
        public async Task TcpListener_ReportsATerminalThatClosesTheConnection()
        {
            MX.GeneralInfo.Path = fixture.Folder;
            var (client, terminal, received) = await ConnectTcpCl();
            // Closing the terminal side must produce ERROR: Disconnected by Host. through the same
            // callback, and leave Connected false.
            terminal.Close();
            Assert.True(received.TryTake(out var message, 5000));
            Assert.Equal("ERROR: Disconnected by Host.", message);
            Assert.False(client.Connected);
        }

        /// <summary>
        /// Listens on loopback port 0 so the OS picks a free port, then creates a TcpCl whose
        /// message callback adds to a BlockingCollection. AcceptTcpClientAsync is started before
        /// the synchronous Connect and awaited after it. The listener is stopped once the single
        /// terminal-side TcpClient is accepted; that accepted connection stays open.
        /// </summary>
        private static async Task<(MX.TcpCl client, TcpClient terminal, System.Collections.Concurrent.BlockingCollection<string> received)> ConnectTcpCl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = new System.Collections.Concurrent.BlockingCollection<string>();
            var client = new MX.TcpCl(received.Add);
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
            var terminal = await accept;
            listener.Stop();
            return (client, terminal, received);
        }
    }
}
