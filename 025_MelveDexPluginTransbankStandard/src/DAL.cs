/*
 * Drives a card terminal through the Spdh40 interop driver. Open starts the session with Abrir and
 * then IniciarDia; each SendAndReceive overload loads request values into the driver between
 * IniciarTransaccion and CompleteTransaction; FinalizeDay and Close end the day and the session.
 * CompleteTransaction runs the read, process and finish-or-cancel chain. Every driver call is
 * logged, and the driver's output values are captured as SPDHData snapshots inside a
 * TransbankResponse. One _spdh40 instance is shared by all methods, so each call acts on whatever
 * state earlier calls left in it. The last completed exchange is kept in _lastResponse so that
 * GetLastResponse can report its step results.
 */
using Interop.SCTCLiente;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Text;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Transbank.Standard
{
    internal class DAL
    {
        /// <summary>
        /// Single driver instance created in the constructor and used by every method; values are
        /// written and read on it by name (see Parameters).
        /// </summary>
        private Spdh40 _spdh40;
        private ISettingsService _settingsService;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Starts as an Unknown response so GetLastResponse has something to copy before any
        /// transaction; it is replaced at the end of each CompleteTransaction.
        /// </summary>
        private TransbankResponse _lastResponse = new TransbankResponse(TransactionType.Unknown);

        public DAL(EAManagement eam)
        {
            _spdh40 = new Spdh40Class();
            _settingsService = eam.GetSettingsService();
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// For a purchase the driver gets the amount without the tip, and the tip as its own value,
        /// both in hundredths.
        /// </summary>
        public TransbankResponse SendAndReceive(PurchaseRequest purchaseRequest)
        {
            var saleType = GetSaleType(purchaseRequest.TenderType);
            // With TotalAmount 12.50 and TipAmount 1.50 this gives 1250 - 150 = 1100, and 150 is
            // sent as the tip.
            var transactionAmount = GetAmount(purchaseRequest.AmountBreakdown.TotalAmount) - GetAmount(purchaseRequest.AmountBreakdown.TipAmount);
            var tipAmount = GetAmount(purchaseRequest.AmountBreakdown.TipAmount);
            var transbankResponse = new TransbankResponse(TransactionType.Purchase);

            // Values are set after IniciarTransaccion, even when it returned nonzero; in that case
            // CompleteTransaction cancels instead of reading the card.
            InitiateTransaction(Commands.Sale, saleType, ref transbankResponse);
            _spdh40.set_ValorEnteroLargoLargo(Parameters.TransactionAmount, transactionAmount);
            _spdh40.set_ValorEnteroLargo(Parameters.TipAmount, tipAmount);

            if (!string.IsNullOrEmpty(purchaseRequest.StaffId))
            {
                // short.Parse throws on text that is not a number in short range;
                // RequestValidation.ValidateBaseRequest checks the same value with short.TryParse
                // beforehand.
                var staffId = short.Parse(purchaseRequest.StaffId);
                _spdh40.set_ValorEntero(Parameters.StaffID, staffId);
            }
            // With the UseID setting on, the request's TransactionId is sent as the receipt
            // number, so it must parse as an int or int.Parse throws.
            if (_settingsService.GetValueBool(SettingType.UseID))
            {
                var receiptNumber = int.Parse(purchaseRequest.TransactionId);
                _spdh40.set_ValorEnteroLargo(Parameters.ReceiptNumber, receiptNumber);
            }

            CompleteTransaction(ref transbankResponse);

            return transbankResponse;
        }

        /// <summary>
        /// A refund is sent as a Reversal with the full TotalAmount and no separate tip; the
        /// original transaction is identified by its EFT id, written as UniqueNumber.
        /// </summary>
        public TransbankResponse SendAndReceive(RefundRequest refundRequest)
        {
            var transactionAmount = GetAmount(refundRequest.AmountBreakdown.TotalAmount);
            var transbankResponse = new TransbankResponse(TransactionType.Refund);

            InitiateTransaction(Commands.Sale, SaleTypes.Reversal, ref transbankResponse);

            if (!string.IsNullOrEmpty(refundRequest.StaffId))
            {
                var staffId = short.Parse(refundRequest.StaffId);
                _spdh40.set_ValorEntero(Parameters.StaffID, staffId);
            }

            // The null-conditional skips UniqueNumber when OriginalIds is null or its id is empty;
            // RequestValidation only logs that case, so the request is still sent.
            if (!string.IsNullOrEmpty(refundRequest.OriginalIds?.EFTTransactionId))
            {
                _spdh40.set_ValorTexto(Parameters.UniqueNumber, refundRequest.OriginalIds.EFTTransactionId);
            }

            if (_settingsService.GetValueBool(SettingType.UseID))
            {
                var receiptNumber = int.Parse(refundRequest.TransactionId);
                _spdh40.set_ValorEnteroLargo(Parameters.ReceiptNumber, receiptNumber);
            }

            _spdh40.set_ValorEnteroLargoLargo(Parameters.TransactionAmount, transactionAmount);

            CompleteTransaction(ref transbankResponse);

            return transbankResponse;
        }

        /// <summary>
        /// Sends the same command, sale type and values as the refund overload; only the
        /// TransactionType recorded in the response differs.
        /// </summary>
        public TransbankResponse SendAndReceive(VoidRequest voidRequest)
        {
            var transactionAmount = GetAmount(voidRequest.AmountBreakdown.TotalAmount);
            var transbankResponse = new TransbankResponse(TransactionType.Void);

            InitiateTransaction(Commands.Sale, SaleTypes.Reversal, ref transbankResponse);
            if (!string.IsNullOrEmpty(voidRequest.StaffId))
            {
                var staffId = short.Parse(voidRequest.StaffId);
                _spdh40.set_ValorEntero(Parameters.StaffID, staffId);
            }

            if (!string.IsNullOrEmpty(voidRequest.OriginalIds?.EFTTransactionId))
            {
                _spdh40.set_ValorTexto(Parameters.UniqueNumber, voidRequest.OriginalIds.EFTTransactionId);
            }

            if (_settingsService.GetValueBool(SettingType.UseID))
            {
                var receiptNumber = int.Parse(voidRequest.TransactionId);
                _spdh40.set_ValorEnteroLargo(Parameters.ReceiptNumber, receiptNumber);
            }

            _spdh40.set_ValorEnteroLargoLargo(Parameters.TransactionAmount, transactionAmount);

            CompleteTransaction(ref transbankResponse);

            return transbankResponse;
        }

        /// <summary>
        /// Reads whatever values the driver still holds from its last operation; the step results,
        /// which the driver does not keep, are those of the last exchange.
        /// </summary>
        public TransbankResponse GetLastResponse()
        {
            // Step results are copied into a new object, so the stored _lastResponse is left
            // unchanged; the type stays Unknown whatever the last exchange was.
            var transbankResponse = new TransbankResponse(TransactionType.Unknown);
            transbankResponse.InitializeTransactionResult = _lastResponse.InitializeTransactionResult;
            transbankResponse.ReadCardResult = _lastResponse.ReadCardResult;
            transbankResponse.ProcessTransactionResult = _lastResponse.ProcessTransactionResult;
            transbankResponse.CancelTransactionResult = _lastResponse.CancelTransactionResult;
            transbankResponse.SPDHData = new SPDHData(_spdh40);
            LogValues();
            _pluginLogger.Log(LoggingLevel.INFO, $"TransbankResponse: {transbankResponse}");
            return transbankResponse;
        }

        /// <summary>
        /// Each driver step runs only when the previous one returned 0: LeerTarjeta, then
        /// ProcesarTransaccion, then FinalizarTransaccion. The first nonzero result switches the
        /// flow to CancelarTransaccion. Example: init 0, read 0, process 5 gives
        /// ProcessTransactionResult 5 followed by a cancel. Every branch sets SPDHData, so callers
        /// can read it afterwards.
        /// </summary>
        private void CompleteTransaction(ref TransbankResponse transbankResponse)
        {
            if (transbankResponse.InitializeTransactionResult == 0)
            {
                var readCardResult = ReadCard();
                transbankResponse.ReadCardResult = readCardResult;

                if (readCardResult == 0)
                {
                    transbankResponse.ProcessTransactionResult = ProcessTransaction();

                    // The snapshot is taken before finalizing or cancelling, so it holds the
                    // driver values produced by processing.
                    transbankResponse.SPDHData = new SPDHData(_spdh40);

                    if (transbankResponse.ProcessTransactionResult == 0)
                    {
                        // This is reached only on success, and CancelTransactionResult keeps the
                        // value it was constructed with.
                        FinalizeTransaction();
                    }
                    else
                    {
                        transbankResponse.CancelTransactionResult = CancelTransaction();
                    }
                }
                else
                {
                    transbankResponse.SPDHData = new SPDHData(_spdh40);
                    transbankResponse.CancelTransactionResult = CancelTransaction();
                }
            }
            else
            {
                transbankResponse.SPDHData = new SPDHData(_spdh40);
                transbankResponse.CancelTransactionResult = CancelTransaction();
            }

            // The response is stored for GetLastResponse whatever the outcome, including a failed
            // initialization.
            _lastResponse = transbankResponse;
            _pluginLogger.Log(LoggingLevel.INFO, $"TransbankResponse: {transbankResponse}");
        }

        /// <summary>
        /// Returns true only when Abrir and then IniciarDia both return 0; IniciarDia is not called
        /// when Abrir fails.
        /// </summary>
        public bool Open()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Open()");
            // Port and baud rate are read as int settings and cast to short before being passed to
            // Abrir.
            var port = (short)_settingsService.GetValueInt(SettingType.MessagePort);
            var speed = (short)_settingsService.GetValueInt(SettingType.BaudRate);
            var openResult = _spdh40.Abrir(port, speed);
            _pluginLogger.Log(LoggingLevel.INFO, $"Abrir({port},{speed})");
            // The driver message is read right after Abrir so it is logged beside the open result.
            var message = _spdh40.get_ValorTexto(Parameters.Message);
            _pluginLogger.Log(LoggingLevel.INFO, $"OpenResult: {openResult} - Message: {message}");
            if (openResult != 0)
            {
                return false;
            }

            _pluginLogger.Log(LoggingLevel.DEBUG, "IniciarDia()");
            var dayStartResult = _spdh40.IniciarDia();
            _pluginLogger.Log(LoggingLevel.INFO, $"IniciarDia() - Result: {dayStartResult}");
            if (dayStartResult != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The Cerrar result is only logged, and nothing is returned to the caller.
        /// </summary>
        public void Close()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Cerrar()");
            var result = _spdh40.Cerrar();
            _pluginLogger.Log(LoggingLevel.INFO, $"Cerrar() - Result: {result}");
        }

        /// <summary>
        /// The FinalizarDia result is only logged; the returned snapshot holds whatever values the
        /// driver has afterwards, whether or not the call succeeded.
        /// </summary>
        public SPDHData FinalizeDay()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "FinalizarDia()");
            var result = _spdh40.FinalizarDia();
            _pluginLogger.Log(LoggingLevel.INFO, $"FinalizarDia() - Result: {result}");
            return new SPDHData(_spdh40);
        }

        public void FinalizeTransaction()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "FinalizarTransaccion()");
            // FinalizarTransaccion runs in a task that is not awaited, so CompleteTransaction
            // returns without waiting, and the result appears only in the log.
            Task.Factory.StartNew(() =>
            {
                var result = _spdh40.FinalizarTransaccion();
                _pluginLogger.Log(LoggingLevel.INFO, $"FinalizarTransaccion() - Result: {result}");
            });
        }

        private void InitiateTransaction(string commandType, short saleType, ref TransbankResponse transbankResponse)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"IniciarTransaccion('{commandType}', {saleType})");
            // The result is written into the response, where CompleteTransaction checks it to
            // decide whether to read the card.
            transbankResponse.InitializeTransactionResult = _spdh40.IniciarTransaccion(commandType, saleType);
            _pluginLogger.Log(LoggingLevel.INFO, $"IniciarTransaccion() - Result: {transbankResponse.InitializeTransactionResult}");
        }

        private short ReadCard()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "LeerTarjeta()");
            var result = _spdh40.LeerTarjeta();
            _pluginLogger.Log(LoggingLevel.INFO, $"LeerTarjeta() - Result: {result}");
            // Driver values are logged for every result except -1.
            if (result != -1)
            {
                LogValues();
            }
            return result;
        }

        /// <summary>
        /// Reads the card through LeerOnUsCifrado instead of LeerTarjeta, and logs the driver
        /// values after every result.
        /// </summary>
        private short ReadCMRCard()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "LeerOnUsCifrado()");
            var result = _spdh40.LeerOnUsCifrado();
            _pluginLogger.Log(LoggingLevel.INFO, $"LeerOnUsCifrado() - Result: {result}");
            LogValues();
            return result;
        }

        /// <summary>
        /// Driver values are logged after processing whatever the result, and the result is
        /// returned for CompleteTransaction to branch on.
        /// </summary>
        private short ProcessTransaction()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ProcesarTransaccion()");
            var result = _spdh40.ProcesarTransaccion();
            _pluginLogger.Log(LoggingLevel.INFO, $"ProcesarTransaccion() - Result: {result}");
            LogValues();
            return result;
        }

        /// <summary>
        /// The CancelarTransaccion result is returned, and CompleteTransaction stores it in
        /// CancelTransactionResult.
        /// </summary>
        private short CancelTransaction()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CancelarTransaccion()");
            var result = _spdh40.CancelarTransaccion();
            _pluginLogger.Log(LoggingLevel.INFO, $"CancelarTransaccion() - Result: {result}");
            return result;
        }

        /// <summary>
        /// Only TenderType.Debit maps to the debit code; every other tender type is sent as credit.
        /// </summary>
        private short GetSaleType(TenderType tenderType)
        {
            if (tenderType == TenderType.Debit)
            {
                return SaleTypes.Debit;
            }
            return SaleTypes.Credit;
        }

        /// <summary>
        /// Converts to hundredths and truncates toward zero, so 12.345 becomes 1234; a result
        /// outside int range makes the decimal-to-int cast throw OverflowException.
        /// </summary>
        private int GetAmount(decimal amount)
        {
            return (int)(amount * 100);
        }

        /// <summary>
        /// Writes the driver values to the log and nothing else. Names come from Parameters where a
        /// constant exists and are literal strings otherwise, and each value is read with the
        /// getter that matches its type.
        /// </summary>
        private void LogValues()
        {
            var sb = new StringBuilder();
            sb.AppendLine("SPDH values:");
            sb.AppendLine($"BinTarjeta[{_spdh40.get_ValorTexto("BinTarjeta")}]");
            sb.AppendLine($"CantidadCuotas[{_spdh40.get_ValorEntero("CantidadCuotas")}]");
            sb.AppendLine($"CodigoAutorizacion[{_spdh40.get_ValorTexto(Parameters.AuthorizationCode)}]");
            sb.AppendLine($"CodigoOperacion[{_spdh40.get_ValorTexto(Parameters.OperationCode)}]");
            sb.AppendLine($"Dependiente[{_spdh40.get_ValorEntero("Dependiente")}]");
            sb.AppendLine($"GlosaTarjeta[{_spdh40.get_ValorTexto(Parameters.CardName)}]");
            sb.AppendLine($"LineasCopiaVoucherCliente[{_spdh40.get_ValorEntero("LineasCopiaVoucherCliente")}]");
            sb.AppendLine($"LineasCopiaVoucherComercio[{_spdh40.get_ValorEntero("LineasCopiaVoucherComercio")}]");
            sb.AppendLine($"LineasVoucherPromocion[{_spdh40.get_ValorEntero("LineasVoucherPromocion")}]");
            sb.AppendLine($"LineasVoucherCliente[{_spdh40.get_ValorEntero("LineasVoucherCliente")}]");
            sb.AppendLine($"LineasVoucherComercio[{_spdh40.get_ValorEntero("LineasVoucherComercio")}]");
            sb.AppendLine($"MarcaTarjeta[{_spdh40.get_ValorTexto("MarcaTarjeta")}]");
            sb.AppendLine($"MensajeRespuesta[{_spdh40.get_ValorTexto(Parameters.Message)}]");
            sb.AppendLine($"MontoCuota[{_spdh40.get_ValorEnteroLargo("MontoCuota")}]");
            sb.AppendLine($"MontoMinimoCredito[{_spdh40.get_ValorEnteroLargo("MontoMinimoCredito")}]");
            sb.AppendLine($"MontoMinimoDebito[{_spdh40.get_ValorEnteroLargo("MontoMinimoDebito")}]");
            sb.AppendLine($"MontoMinimoDolar[{_spdh40.get_ValorEnteroLargo("MontoMinimoDolar")}]");
            sb.AppendLine($"MontoOnus[{_spdh40.get_ValorEnteroLargo("MontoOnus")}]");
            sb.AppendLine($"MontoOriginal[{_spdh40.get_ValorEnteroLargo("MontoOriginal")}]");
            sb.AppendLine($"MontoPropina[{_spdh40.get_ValorEnteroLargo("MontoPropina")}]");
            sb.AppendLine($"MontoTransaccion[{_spdh40.get_ValorEnteroLargo(Parameters.TransactionAmount)}]");
            sb.AppendLine($"MontoVuelto[{_spdh40.get_ValorEnteroLargo("MontoVuelto")}]");
            sb.AppendLine($"NumeroBoleta[{_spdh40.get_ValorEnteroLargo("NumeroBoleta")}]");
            sb.AppendLine($"NumeroTransaccion[{_spdh40.get_ValorEnteroLargo("NumeroTransaccion")}]");
            sb.AppendLine($"NumeroUnico[{_spdh40.get_ValorTexto("NumeroUnico")}]");
            sb.AppendLine($"TipoCuotas[{_spdh40.get_ValorTexto("TipoCuotas")}]");
            sb.AppendLine($"TipoLectura[{_spdh40.get_ValorTexto("TipoLectura")}]");
            sb.AppendLine($"UltimosDigitos[{_spdh40.get_ValorTexto(Parameters.LastFourDigits)}]");
            sb.AppendLine($"ValidaUltimosDigitos[{_spdh40.get_ValorEntero("ValidaUltimosDigitos")}]");

            _pluginLogger.Log(LoggingLevel.INFO, sb.ToString());
        }
    }
}
