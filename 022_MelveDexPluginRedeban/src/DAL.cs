/*
 * Drives the serial link through one static SerialPort shared by every static method. The
 * constructor must therefore run first, and each new DAL replaces the port using the current
 * settings. SendAndReceive frames a RedebanMessage, optionally with a leading ACK, writes it
 * through Write, which opens the port if needed, and then polls in ReadFromComPortAsync until
 * FindMessageEnd sees ETX plus LRC. The received bytes go to ResponseHandler. WaitFor races any
 * task against a delay to turn slow answers into timeout errors.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Redeban
{
	internal class DAL
	{
		/// <summary>
		/// Replaced by each constructor call and disposed when ReadFromComPortAsync finishes.
		/// </summary>
		private static SerialPort _serialPort;

        /// <summary>
        /// Port name, baud rate and read timeout come from settings. Framing is fixed at 8 data
        /// bits, no parity, one stop bit and no handshake.
        /// </summary>
        public DAL(ISettingsService settingsService)
        {
            _serialPort = new SerialPort();
            _serialPort.PortName = settingsService.GetValueString(SettingType.MessagePort);
            _serialPort.BaudRate = settingsService.GetValueInt(SettingType.BaudRate);
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Handshake = Handshake.None;
            _serialPort.ReadTimeout = settingsService.GetValueInt(SettingType.TimeoutValue);
        }

        /// <summary>
        /// Opens the port only when it is closed, then reports Active if it is open.
        /// </summary>
        internal static ConnectionStatus Open(PluginLogger logger)
        {
            if (!_serialPort.IsOpen)
            {
                _serialPort.Open();
                logger.Log(LoggingLevel.TRACE, "Port Opened");
            }

            if (_serialPort.IsOpen)
            {
                return ConnectionStatus.Active;
            }

            return ConnectionStatus.Undefined;
        }

        /// <summary>
        /// Logs at DEBUG instead of TRACE when the port is still open after Close.
        /// </summary>
        internal static void Close(PluginLogger logger)
        {
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }

            if (!_serialPort.IsOpen)
            {
                logger.Log(LoggingLevel.TRACE, "Port Closed");
            }
            else
            {
                logger.Log(LoggingLevel.DEBUG, "Failed to Close COM Port " + _serialPort.PortName);
            }
        }

        /// <summary>
        /// Calls Open before every write, so callers need not open the port first.
        /// </summary>
        public static void Write(List<byte> bytes, PluginLogger logger)
        {
            Open(logger);
            _serialPort.Write(bytes.ToArray(), 0, bytes.Count());
            logger.Log(LoggingLevel.DEBUG, "Bytes written to the COM Port\r\n" + logger.LogMessageBytesExtended(bytes.ToArray()));
        }

        /// <summary>
        /// Sends the single ACK byte (6) on its own.
        /// </summary>
        public static void Acknowledge(PluginLogger logger)
        {
            Write(new List<byte> { 6 }, logger);
        }

        /// <summary>
        /// Waits for whichever finishes first: the task or a delay of timeOut milliseconds. On
        /// timeout an EFTException with code Timeout is thrown and the task itself is not
        /// cancelled.
        /// </summary>
        public static async Task<T> WaitFor<T>(Task<T> task, int timeOut, PluginLogger logger)
        {
            try
            {
                Task timeOutTask = Task.Delay(timeOut);
                if (await Task.WhenAny(timeOutTask, task) == timeOutTask)
                {
                    logger.Log(LoggingLevel.ERROR, "Timeout error. You can change this setup in Hardware Station Settings 'POS Timeout for EFT Device Response'");
                    throw new EFTException(EFTException.EFTErrorCode.Timeout, "Tiempo de espera de la Caja excedido. Verifique Configuración en Hardware Station");
                }

                // The task has finished here, so Result returns at once or throws an
                // AggregateException wrapping its fault.
                return task.Result;
            }
            catch (AggregateException ex)
            {
                // Both branches throw, so only the first inner exception decides the outcome. An
                // EngineException rethrows the whole aggregate; anything else is logged and
                // wrapped as an EFTException with code Unknown. The throw after the loop is
                // reached only when there are no inner exceptions.
                foreach (Exception innerException in ex.InnerExceptions)
                {
                    //If engine exception send to upper layer
                    if (innerException is EngineException)
                    {
                        throw;
                    }
                    else
                    {
                        logger.Log(LoggingLevel.ERROR, "Error in purchase: " + innerException);
                        throw new EFTException(EFTException.EFTErrorCode.Unknown, innerException.Message);
                    }
                }

                throw;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                logger.Log(LoggingLevel.ERROR, ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, ex.Message);
            }
        }

        /// <summary>
        /// The optional leading ACK acknowledges the terminal's previous frame in the same write.
        /// An empty read, which also results when the port was not open, becomes an EAException
        /// with FailedToConnect.
        /// </summary>
        public static async Task<RedebanMessage> SendAndReceive(RedebanMessage redebanMessage, bool sendAkn, PluginLogger logger)
        {
            List<byte> list = new List<byte>();
            if (sendAkn)
            {
                list.Add(6);
            }

            list.AddRange(redebanMessage.GetBytes());

            Write(list, logger);

            List<byte> response = await ReadFromComPortAsync(logger).ConfigureAwait(true);

            if (response.Count == 0)
            {
                logger.Log(LoggingLevel.ERROR, "Response is empty.");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "No se consiguió establecer comunicación con el datáfono.");
            }

            return ResponseHandler.ProcessRedebanResponseMessage(response, logger);
        }

        /// <summary>
        /// Polls BytesToRead, sleeps 1 ms when nothing is waiting, and appends each chunk until the
        /// accumulated data ends in ETX plus one byte. The loop has no timeout of its own. Only
        /// EFTException is caught here; other read errors propagate.
        /// </summary>
        private static async Task<List<byte>> ReadFromComPortAsync(PluginLogger logger)
        {
            logger.Log(LoggingLevel.TRACE, "Attempting to Read From Com Port Async");
            List<byte> data = new List<byte>();
            bool reading = true;

            // The using block disposes the shared static port when reading ends, which closes it.
            using (SerialPort port = _serialPort)
            {
                if (!port.IsOpen)
                {
                    logger.Log(LoggingLevel.ERROR, "Port is not open when trying to read");
                    // A closed port skips the loop, so an empty list is returned.
                    reading = false;
                }

                logger.Log(LoggingLevel.TRACE, "Using COM Port " + _serialPort.PortName);
                try
                {
                    while (reading)
                    {
                        int bytesToRead = port.BytesToRead;
                        if (bytesToRead > 0)
                        {
                            byte[] buffer = new byte[bytesToRead];
                            var bytesRead = await port.BaseStream.ReadAsync(buffer, 0, buffer.Length);
                            logger.Log(LoggingLevel.TRACE, $"{bytesRead} Bytes read in the COM Port: {logger.LogMessageBytes(buffer)}");
                            byte[] array = new byte[bytesRead];
                            Array.Copy(buffer, array, bytesRead);
                            data.AddRange(array);
                            reading = !ByteHandler.FindMessageEnd(data);
                        }
                        else
                        {
                            await Task.Delay(1);
                        }
                    }
                    logger.Log(LoggingLevel.TRACE, "End of message.");
                }
                catch (EFTException ex)
                {
                    logger.Log(LoggingLevel.ERROR, "Error de lectura en la puerta COM: " + ex);
                }
            }

            logger.Log(LoggingLevel.DEBUG, "Bytes read in the COM Port\r\n" + logger.LogMessageBytesExtended(data.ToArray()));
            return data;
        }
    }
}
