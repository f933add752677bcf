/*
 * Sends XML requests to a terminal over TCP and returns its XML replies, using two connections: a
 * main port that carries a transaction and a secondary port whose replies are logged as progress
 * updates. ProcessRequestAsync connects the chosen port on demand, writes the request with
 * WriteRequest, and reads one complete XML document back with ReadResponseAsync, turning every
 * failure into an EAException. ProcessRequestEncryptedAsync wraps the request in an encrypted
 * envelope before that path and unwraps the reply after it. The cancellation source is shared
 * state: each main-port call replaces it, and ForceDisconnectMainPort cancels it to close the main
 * socket during a read.
 */
using System;
using System.IO;
using System.Linq;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using MelveDex.Core;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    internal class IxdaraPointDAL : IDal
	{
		private readonly ISettingsService settings;
		private readonly PluginLogger _pluginLogger;
		/// <summary>
		/// Replaced at the start of every main-port request, so a cancel only affects the main
		/// transaction in progress.
		/// </summary>
		public CancellationTokenSource cts;
		/// <summary>
		/// Secondary-port client, kept between calls and reused while it reports Connected.
		/// </summary>
		private MelveDexTcpClient tcpClient;
		/// <summary>
		/// Main-port client; it is closed after each main response, and ConnectMainAsync builds a
		/// new one whenever the current one is missing or not connected.
		/// </summary>
		private MelveDexTcpClient tcpClientMain;

		/// <summary>
		/// No XML declaration is written, so the terminal receives only the request element itself,
		/// tab-indented.
		/// </summary>
		private readonly XmlWriterSettings WRITER_SETTINGS = new XmlWriterSettings()
		{
			OmitXmlDeclaration = true,
			IndentChars = "\t",
			Indent = true
		};

		/// <summary>
		/// Fragment conformance accepts a reply without an XML declaration, and CloseInput false
		/// keeps the socket stream open after the reader is done.
		/// </summary>
		private readonly XmlReaderSettings READER_SETTINGS = new XmlReaderSettings()
		{
			CloseInput = false,
			IgnoreWhitespace = true,
			ConformanceLevel = ConformanceLevel.Fragment,
			Async = true
		};

		public IxdaraPointDAL(ISettingsService settingsService, PluginLogger pluginLogger)
		{
			settings = settingsService;
			_pluginLogger = pluginLogger;
		}

		public void ForceDisconnectMainPort()
		{
			// Firing the token runs the callback registered in ProcessRequestAsync, which closes
			// the main socket and makes the pending read fail.
			cts.Cancel();
		}

		/// <summary>
		///  Wrapper for TcpClient.Send() function
		/// </summary>
		/// <param name="request"></param>
		/// <param name="useSecondaryPort"></param>
		/// <returns></returns>
		public async Task<XDocument> ProcessRequestAsync(XDocument request, bool useSecondaryPort)
		{
			// The label goes into every log line and also decides, after the reply, whether the
			// full document or only a progress message is logged.
			var portStream = useSecondaryPort ? "SEC" : "MAIN";

            var disconnectOnExit = false;  //Manage this on a per-transaction basis, so SPIs and other directional transactions can be differentiated 

			_pluginLogger.Log(LoggingLevel.INFO, $"POINT request({portStream}): \r\n {request}");
			_pluginLogger.Log(LoggingLevel.TRACE, $"UseSecondaryPort={useSecondaryPort}; DisconnectOnExit={disconnectOnExit}");

			// Assigns a new cancellation token every transaction
			if (!useSecondaryPort)
			{
                // Only the main path gets a fresh source; secondary requests neither register on
                // nor dispose it.
                cts = new CancellationTokenSource();
			}

			try
			{
				XDocument response;
                if (useSecondaryPort)
                {
                    await ConnectSecondaryAsync();
                    NetworkStream mstXC = tcpClient.GetStream();

                    WriteRequest(request, mstXC);
                    response = await ReadResponseAsync(mstXC);
                }
                else
                {
                    await ConnectMainAsync();
                    NetworkStream mstXC = tcpClientMain.GetStream();

                    WriteRequest(request, mstXC);

                    //Close connection when Cancel() is called from CancellationTokenSource
                    using (cts.Token.Register(() => {
                        _pluginLogger.Log(LoggingLevel.TRACE, "Cancel failed to connect, force closing main socket");
                        tcpClientMain?.Close();
                    }))
                    {
                        response = await ReadResponseAsync(mstXC);
                        //Main Port Response Completed
                        await (tcpClientMain?.Close() ?? Task.CompletedTask);
                        disconnectOnExit = true;
                    }
                }

                if (portStream.Equals("SEC"))
                {
                    // Secondary replies are reduced to the RESPONSE_TEXT value for logging; a
                    // reply without that element logs nothing, but the full document is still
                    // returned.
                    var message = response?.Element("RESPONSE")?.Element("RESPONSE_TEXT")?.Value;
                    if (message != null)
                    {
                        _pluginLogger.Log(LoggingLevel.INFO, "Progress update(" + portStream + "): " + message);
                    }
                }
                else
                {
					_pluginLogger.Log(LoggingLevel.INFO,  $"POINT response({portStream}): \r\n {response}");
				}
                return response;
            }
			catch (SocketException sockEx)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "Socket failure(" + portStream + ") " + sockEx.Message);
				throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal", sockEx);
			}
			catch (IOException ioException)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "Network communication failure (" + portStream + ") " + ioException.Message);
				throw new EAException(EAException.EAErrorCode.ConnectionInterupted, "Connection to the terminal was interrupted", ioException);
			}
			catch (ObjectDisposedException objDEx)
			{
				throw new EAException(EAException.EAErrorCode.ConnectionInterupted, "Connection to the terminal was interrupted", objDEx);
			}
			catch (EAException ex)
			{
				//any EAExceptions stop here
				_pluginLogger.Log(LoggingLevel.ERROR, $"EAException {ex.Message}");
				throw;
			}
			catch (Exception ex)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, $"DAL exception {ex}");
				throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal", ex);
			}
            finally
            {
                // Set only after a main-port reply completes; it then also closes and drops the
                // secondary client, so the next secondary request opens a fresh connection.
                if (disconnectOnExit)
                {
					_pluginLogger.Log(LoggingLevel.DEBUG, $"Disconnecting");
                    if (tcpClient != null && tcpClient.Connected)
                    {
                        await tcpClient.Close();
                        tcpClient = null;
                    }
                }

                if (!useSecondaryPort && cts != null)
                {
                    cts.Dispose();
                }
            }
		}

		public async Task<XDocument> ProcessRequestEncryptedAsync(XDocument request, bool useSecondaryPort, ICryptoService cryptoService, string macLabel, string symmetricKey)
        {
			var portStream = useSecondaryPort ? "SEC" : "MAIN";
			_pluginLogger.Log(LoggingLevel.INFO, $"POINT request to encrypt ({portStream}): \r\n {request}");

			// The envelope is sent through the same plain path, so connection handling and error
			// mapping are identical for encrypted requests.
			var encryptedMsg = EncryptAndWrapMessage(cryptoService, macLabel, symmetricKey, request);
			var encryptedResponse = await ProcessRequestAsync(encryptedMsg, useSecondaryPort);
			var plainTextResponse = DecryptAndUnwrapMessage(cryptoService, symmetricKey, encryptedResponse);
			_pluginLogger.Log(LoggingLevel.INFO, $"POINT decrypted response ({portStream}): \r\n {plainTextResponse}");
			return plainTextResponse;
		}

		/// <summary>
		/// Builds an ETRANSACTION envelope holding MAC_LABEL and a PAYLOAD with the whole request
		/// XML, serialized to text and encrypted with the symmetric key.
		/// </summary>
		private XDocument EncryptAndWrapMessage(ICryptoService cryptoService, string macLabel, string symmetricKey, XDocument requestXml)
        {
			var encryptedXml = new XDocument();

			using (var writer = encryptedXml.CreateWriter())
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("ETRANSACTION");
				writer.WriteElementString("MAC_LABEL", macLabel);
				writer.WriteElementString("PAYLOAD", $"{cryptoService.EncryptSymmetric(symmetricKey, requestXml.ToString())}");			
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			return encryptedXml;
		}

		private XDocument DecryptAndUnwrapMessage(ICryptoService cryptoService, string symmetricKey, XDocument responseXml)
        {
			var plainTextXml = new XDocument();

			// A null reply or one without ERESPONSE/PAYLOAD falls through to the checks below.
			var encryptedPayloadAsBase64String = responseXml?.Element("ERESPONSE")?.Element("PAYLOAD")?.Value;
			if (!string.IsNullOrEmpty(encryptedPayloadAsBase64String))
			{
				var encryptedPayloadAsString = cryptoService.DecryptSymmetric(symmetricKey, encryptedPayloadAsBase64String);
				// DecryptSymmetric returns Base64 text here, which is then turned into the UTF-8
				// XML string.
				var encryptedDataAsString = cryptoService.ConvertBase64StringToUtf8(encryptedPayloadAsString);
				// char.IsControl also matches tab, carriage return and line feed, so those are
				// removed before parsing along with any other control characters.
				var encryptedDataWithoutControlChars = new string(encryptedDataAsString.Where(c => !char.IsControl(c)).ToArray());
				plainTextXml = XDocument.Parse(encryptedDataWithoutControlChars);
			}
			else if (responseXml?.Element("RESPONSE") != null)
			{
				// V15 returns errors unencrypted
				return responseXml;
			}
			else
            {
				// Neither an encrypted ERESPONSE payload nor a plain RESPONSE element was found,
				// so there is nothing to return.
				throw new EAException(EAException.EAErrorCode.Unknown, "Could not parse the response from the terminal");
			}
			
			return plainTextXml;
		}

		private async Task<bool> ConnectSecondaryAsync()
		{
			// An existing connected client is reused; otherwise a new one is created and connected
			// to the configured address and secondary port.
			if (tcpClient == null || !tcpClient.Connected)
			{
				_pluginLogger.Log(LoggingLevel.DEBUG, $"In Ixdara.DAL.ConnectSecondaryAsync");
                var host = settings.GetValueString(SettingType.IPAddress);
                var portNumber = settings.GetValueInt(SettingType.SecondaryPort);
                tcpClient = new MelveDexTcpClient(_pluginLogger.GetLogHandle());
                var connectTask = tcpClient?.Connect(host, portNumber);

                // Connect races a delay of TimeoutValue seconds; a setting of 30 gives 30000 ms,
                // and if the delay finishes first the method throws ConnectionTimeout.
                if (connectTask == await Task.WhenAny(
                        connectTask,
                        Task.Delay(settings.GetValueInt(SettingType.TimeoutValue) * 1000)  //timeout for connection
                    ))
                {
                    // Connect finished in time but the client still reports not connected, which
                    // is reported as FailedToConnect rather than as a timeout.
                    if (tcpClient?.Connected == false)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, $"Could not connect to terminal on secondary port {portNumber}");
                        throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
                    }
                    return true;
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Socket connection timed out");
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out");
                }
            }

			return true;
		}

        private async Task<bool> ConnectMainAsync()
        {
            if (tcpClientMain == null || !tcpClientMain.Connected)
            {
				_pluginLogger.Log(LoggingLevel.DEBUG, $"In Ixdara.DAL.ConnectMainAsync");
				string host = settings.GetValueString(SettingType.IPAddress);
                int portNumber = settings.GetValueInt(SettingType.MainPort);

                tcpClientMain = new MelveDexTcpClient(_pluginLogger.GetLogHandle());
                var connectTask = tcpClientMain.Connect(host, portNumber);

                // Same race as the secondary port: TimeoutValue seconds times 1000 gives the delay
                // in milliseconds that the connect must beat.
                if (connectTask == await Task.WhenAny(
                        connectTask,
                        Task.Delay(settings.GetValueInt(SettingType.TimeoutValue) * 1000)  //timeout for connection
                    ))
                {
                    if (!tcpClientMain.Connected)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, $"Could not connect to terminal");
                        throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
                    }

                    return true;
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Socket connection timed out");
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out");
                }
            }

            return true;
        }

        // Encapsulates Stream.Write
        private void WriteRequest(XDocument request, NetworkStream stream)
		{
			// Disposing the writer flushes the request onto the socket; CloseOutput keeps its
			// default of false, so the stream stays open for the read that follows.
			using (XmlWriter writer = XmlWriter.Create(stream, WRITER_SETTINGS))
			{
				request.WriteTo(writer);
			}
		}

        // Emulates Stream.Async.Read, but returns full XMl message rather than one block of data, uses XmlReader to analyze the xml
        private async Task<XDocument> ReadResponseAsync(NetworkStream readStream)
		{
			// The reply is read node by node because the socket is not closed after the reply, so
			// reading to the end of the stream would block.
			XmlReader reader = XmlReader.Create(readStream, READER_SETTINGS);
			XDocument response = new XDocument();
			bool endOfXML = false;
			using (var writer = response.CreateWriter())
			{
				while (!(endOfXML) && await reader.ReadAsync()) {
                    switch (reader.NodeType) {
							case XmlNodeType.Element:
                                writer.WriteStartElement(reader.Name);
                                writer.WriteAttributes(reader, false);
                                // For a self-closing element the reader reports no EndElement, so
                                // the element is closed here right away.
                                if (reader.IsEmptyElement)
                                    writer.WriteEndElement();
                                break;
                            // Only elements, attributes and text are copied; comments, CDATA and
                            // processing instructions in the reply are dropped.
                            case XmlNodeType.Text:
                                writer.WriteString(reader.Value);
                                break;
                            case XmlNodeType.EndElement:
                                writer.WriteEndElement();
                                // Depth 0 means the root element just closed, which ends the
                                // document. In <RESPONSE><RESULT>OK</RESULT></RESPONSE>, RESULT
                                // closes at depth 1 and reading stops when RESPONSE closes at
                                // depth 0.
                                if (reader.Depth == 0) {
									endOfXML = true;
								}
                                break;
                        }
                    }
				}
			return response;
		}
	}
}
