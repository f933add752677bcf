/*
 * Wraps one serial-port cashier handler, built once from settings, and turns its blocking connect,
 * disconnect and request calls into awaitable tasks. Each request method first calls
 * CheckConnection, which goes through ConnectAsync only when the handler reports no connection. It
 * then runs the handler call on a pool thread and races it against a timer in ExecuteWithTimeout.
 * The timeout and the handler are the shared state, and every request reassigns the handler field
 * to the instance that the connection methods return, which is the same object.
 */
using GarvoTo;
using GarvoTo.Utilities;
using TelreVia.Models;
using DrabeRel.Interfaces;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Tellador
{
    internal class Dal : IDal
    {
        private readonly IPluginLogger _pluginLogger;
        /// <summary>
        /// Request limit in milliseconds, shared by all four request methods through
        /// ExecuteWithTimeout.
        /// </summary>
        private readonly int _timeout;
        private CashierHandler _cashierHandler;

        public Dal(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;

            // The setting is read in seconds and scaled here, so a setting of 30 gives 30000 ms.
            _timeout = settingsService.GetValueInt(SettingType.TimeoutValue) * 1000;

            // The handler gets exactly one connection, a serial port named by the Connection
            // setting; it is created here but only opened by ConnectAsync.
            var connectionSerialPort = new ConnectionSerialPort(3);
            connectionSerialPort.PortName = settingsService.GetValueString(SettingType.Connection);
            _cashierHandler = new CashierHandler(new IConnectionHandler[] { connectionSerialPort });

        }

        public async Task<CashierHandler> ConnectAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Connecting to terminal");
            try
            {
                // Connect blocks, so it runs on a pool thread and keeps the caller's thread free.
                await Task.Run(() =>
                {
                    _cashierHandler.Connect();
                    
                });
            }
            catch (Exception e)
            {
                // A connect error is only logged: the method still returns the handler, so callers
                // get no exception and the next CheckConnection tries again.
                _pluginLogger.Log(LoggingLevel.FATAL, "Failed to connect to terminal " + e);
            }

            return _cashierHandler;
        }

        public async Task DisconnectAsync()
        {
            // Disconnect blocks as Connect does, so it runs on a pool thread too.
            await Task.Run(() => _cashierHandler.Disconnect());
        }

        /// <summary>
        /// Connects lazily: a connected handler is returned as is, otherwise one ConnectAsync
        /// attempt is made, and the handler it returns may still be disconnected if that attempt
        /// failed.
        /// </summary>
        public async Task<CashierHandler> CheckConnection()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Checking connection status");

            if (_cashierHandler.IsConnected())
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Connection is active");
                return _cashierHandler;
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Connection is inactive");

            return await ConnectAsync();
        }

        public async Task<RefundResponseVm> StartRefundAsync(TelladorRequest request)
        {
            // A connection check runs before every request; the assignment stores the same handler
            // instance back.
            _cashierHandler = await CheckConnection();

            // The request call blocks until the terminal answers, so it runs on a pool thread
            // where ExecuteWithTimeout can race it against the timer.
            var task = Task.Run(() =>
            {
                return _cashierHandler.RefundRequest(
                    request.Amount,
                    request.PaymentOption,
                    request.DisplayInvoice,
                    request.ServiceProvider,
                    request.Fcrn,
                    request.OrderId,
                    request.Receipt,
                    request.AutoConfirm,
                    request.WalletNumber,
                    request.Username,
                    request.Password,
                    request.BillingAccount,
                    request.TermsAction,
                    request.PurchaseOrderId,
                    request.ExtraParameters);
            });

            return await ExecuteWithTimeout(task);
        }

        public async Task<PaymentResponseVm> StartPaymentAsync(TelladorRequest request)
        {
            _cashierHandler = await CheckConnection();

            var task = Task.Run(() =>
            {
                // Arguments are positional, so their order must match the handler's signature;
                // payment also sends currency, promo and loyalty fields that refund does not.
                return _cashierHandler.PaymentRequest(
                    request.Amount,
                    request.Currency,
                    request.PaymentOption,
                    request.DisplayInvoice,
                    request.ServiceProvider,
                    request.OrderId,
                    request.PromoCode,
                    request.BillingAccount,
                    request.TermsAction,
                    request.Receipt,
                    request.AutoConfirm,
                    request.ConsumedPoints,
                    request.LoyaltyAuthMethod,
                    request.LoyaltyId,
                    request.WalletNumber,
                    request.GroupReferenceNumber,
                    request.Username,
                    request.Password,
                    request.ExtraParameters);
            });

            return await ExecuteWithTimeout(task);
        }

        public async Task<VoidResponseVm> StartVoidAsync(TelladorRequest request)
        {
            _cashierHandler = await CheckConnection();

            var task = Task.Run(() =>
            {
                // A void carries no amount, only the identifiers of the transaction it targets.
                return _cashierHandler.VoidRequest(
                    request.PaymentOption,
                    request.DisplayInvoice,
                    request.Fcrn,
                    request.OrderId,
                    request.Receipt,
                    request.AutoConfirm,
                    request.Username,
                    request.Password,
                    request.PurchaseOrderId,
                    request.ExtraParameters);
            });

            return await ExecuteWithTimeout(task);
        }

        public async Task<PaymentInquiryResponseVm> PaymentInquiryAsync(TelladorRequest request)
        {
            _cashierHandler = await CheckConnection();

            var task = Task.Run(() =>
            {
                // FromDate and ToDate default to empty strings in TelladorRequest, so an inquiry
                // built without them sends empty dates, not null.
                return _cashierHandler.PaymentInquiry(
                    request.DisplayInvoice,
                    request.FromDate,
                    request.ToDate,
                    request.Receipt,
                    request.OrderId,
                    request.Fcrn,
                    request.AutoConfirm,
                    request.Username,
                    request.Password,
                    request.ExtraParameters);
            });

            return await ExecuteWithTimeout(task);
        }

        // This function execute a task with timeout
        private async Task<T> ExecuteWithTimeout<T>(Task<T> task)
        {
            // The timer starts here, after CheckConnection has finished, so connection time does
            // not count against the limit.
            Task timeoutTask = Task.Delay(_timeout);

            // WhenAny returns whichever task finished first; if it is the request, the request is
            // already complete, so Result does not block, though a faulted request rethrows its
            // error wrapped in an AggregateException.
            if (await Task.WhenAny(task, timeoutTask) != timeoutTask)
            {
                return task.Result;
            }

            // On timeout the request task is not cancelled; it keeps running on its pool thread
            // and its result is dropped.
            _pluginLogger.Log(LoggingLevel.FATAL, "Timeout on MelveDex side");

            throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
        }

    }
}
