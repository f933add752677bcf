/*
 * Carries NETS frames over the serial port, opening and closing it on a pool thread.
 * SendAndReceivePollAsync writes a request, then gathers incoming bytes until a frame ends with
 * ETX plus an LRC byte. It skips lone ACKs, re-sends on a lone NAK, and answers a checked frame
 * with ACK, or with NAK plus a fresh buffer on LRC mismatch. Retry counters are passed by ref to
 * handlers that throw EAException when limits are hit, and one deadline covers the whole exchange.
 */
using System.Collections.Generic;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.NETSingapore
{
	partial class SerialDAL : IDAL
	{
		#region Initializers
		/// <summary>
		/// Opens the SerialPort.
		/// </summary>
		public async Task ConnectAsync()
		{
			_pluginLogger.Log(LoggingLevel.ERROR, "SerialPort.Open()");
			await Task.Run(() => 
			{
				_serialPort.Open();
            });
		}

        public async Task CloseAsync()
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "SerialPort.Close()");
            await Task.Run(() =>
            {
                _serialPort.Close();
            });
        }
        #endregion

        #region Communication
        /// <summary>
        /// Sends the specified message and receive poll from the terminal.
        /// </summary>
        /// <returns>The data received from the terminal.</returns>
        /// <param name="message">The message to be sent to the terminal.</param>
        public async Task<byte[]> SendAndReceivePollAsync(byte[] message)
		{
			// Reopens the port if it was closed, so a send works even without a prior
			// ConnectAsync.
			EnsureSerialPortOpen();

			bool continueRead = true;
			int sendCounter = 0;
			int receiveCounter = 0;

			List<byte> data = new List<byte>();
			// Taken once before the first write and never reset, so the timeout bounds the whole
			// exchange, including re-sends and NAK rounds.
			int startTime = Environment.TickCount;

            _serialPort.Write(message, 0, message.Length);

			while (continueRead)
			{
				CheckIfTimeout(startTime);
				if (_serialPort.BytesToRead > 0)
				{
					// Sized to what is buffered now. ReadAsync may return fewer bytes, so only
					// count bytes are used.
					byte[] buffer = new byte[_serialPort.BytesToRead];
					int count = await _serialPort.BaseStream.ReadAsync(buffer, 0, buffer.Length);

					// A control byte is recognised only when it arrives as a read of its own;
					// bytes read together with data are appended as data.
					if (count == 1)
					{
						// Received just an ACK
						if (buffer[0] == ControlCharacter.ACK)
						{
							_pluginLogger.Log(LoggingLevel.ERROR, "Received ACK");
							continue;
						}

						// Received NAK
						if (buffer[0] == ControlCharacter.NAK) 
						{
							HandleNAKReceived(message, ref sendCounter);
							continue;
						}
					}

					// Process data if anything else 
					data.AddRange(buffer.Take(count));
                    // Data keeps accumulating across reads until IsLastMessage sees ETX in the
                    // next-to-last position.
                    continueRead = !IsLastMessage(data);
					if (!continueRead)
					{
						_pluginLogger.Log(LoggingLevel.ERROR, "Data received: " + FormattingHelper.ByteArrayToHexString(data, true));
						// The LRC covers every byte but the last, with the first STX skipped,
						// matching how GetFullRequest builds outgoing frames.
						byte lrc = CommunicationHelper.CalculateLRC(data.GetRange(0, data.Count - 1));
						if (lrc != data.Last())
						{
							_pluginLogger.Log(LoggingLevel.ERROR, $"Calculated LRC: {FormattingHelper.GetByteAsHexString(lrc)}");
							_pluginLogger.Log(LoggingLevel.ERROR, $"LRC: {FormattingHelper.GetByteAsHexString(data.Last())}");
							HandleLRCMismatch(ref data, ref receiveCounter, ref continueRead);
						}
						else
						{
							SendAck();
						}
					}
				}
			}

			return data.ToArray();
		}
        #endregion

        #region Utility
        private void EnsureSerialPortOpen()
		{
			//We always ensure that serialport is open because sometimes it will stay at Closed state
			if (!_serialPort.IsOpen)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, $"SerialPort closed. Calling SerialPort.Open()");
				_serialPort.Open();
			}
		}

		void CheckIfTimeout(int startTime)
		{
			if ((Environment.TickCount > startTime + _timeout))
			{
				_pluginLogger.Log(LoggingLevel.FATAL, "Connection to the terminal timed out while waiting for a response.");
				throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out while waiting for a response.");
			}
		}

		private void SendAck()
		{
            _serialPort.Write(ACK, 0, ACK.Length);
			_pluginLogger.Log(LoggingLevel.ERROR, "Sent ACK");
		}

		private void HandleNAKReceived(byte[] message, ref int sendCounter)
		{
			// Allows two re-sends: NAKs seen with counters 0 and 1 re-send the message, and the
			// third NAK throws.
			if (sendCounter >= 2)
			{
				_pluginLogger.Log(LoggingLevel.FATAL, "Received NAK 3 times. Re-send attempts exceeded.");
				throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
			}

			_pluginLogger.Log(LoggingLevel.WARNING, $"Received NAK. Re-sending message. Re-send attempts: {sendCounter}");
			_serialPort.Write(message, 0, message.Length);
			sendCounter++;
		}

		private void HandleLRCMismatch(ref List<byte> data, ref int receiveCounter, ref bool continueRead)
		{
			if (receiveCounter >= 2)
			{
				_pluginLogger.Log(LoggingLevel.FATAL, "LRC mismatch. Received invalid data 3 times. Retry attempts exceeded.");
				throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
			}

			_serialPort.Write(NAK, 0, NAK.Length);
			_pluginLogger.Log(LoggingLevel.ERROR, $"LRC mismatch. Sent NAK. Retry attempts: {receiveCounter}");

			// The caller's list is replaced through ref, so the re-sent frame is assembled from
			// scratch.
			data = new List<byte>();
			continueRead = true;
			receiveCounter++;
		}

		bool IsLastMessage(List<byte> message)
		{
			// A complete frame needs at least three bytes, ending in ETX followed by the LRC byte.
			if (message.Count <= 2)
			{
				return false;
			}

			return message[message.Count - 2] == ControlCharacter.ETX;
		}
        #endregion
    }
}
