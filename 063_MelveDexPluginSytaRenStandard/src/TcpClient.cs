using System;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using MelveDex.Domain;

namespace MelveDex.Plugin.SytaRen.Standard
{
	/// <summary>
	/// Despite the name, this class runs a local listener that receives terminal status text and
	/// forwards it as progress updates.
	/// </summary>
	internal class TcpClient
	{
		// TcpListener server object
		TcpListener server = null;
		private readonly EFT eft;
		private readonly PluginLogger _pluginLogger;

		public TcpClient(EFT eft, PluginLogger pluginLogger)
		{
			this.eft = eft;
			_pluginLogger = pluginLogger;
		}

		// It is important to have this task fire and forget 
		public void ConnectStatusMessageServer()
		{
			_pluginLogger.Log(LoggingLevel.DEBUG, "ConnectStatusMessageServiceAsync()");

			// We use a task that we will never wait for
			// This means that we do not await this task later in the code
			// Tasks can go on a threadpool thread, so it uses a background thread
			try
			{
				// Started without awaiting, so the caller is never blocked by the accept loop.
				// Exceptions inside the task are caught and logged within it, not by the outer
				// catch.
					// Listen on localhost port and read incoming data
					// This will be blocking and wait for incoming data. It will wait on background thread
					Int32 port = 2570;
					// Bound to loopback on port 2570, so it accepts only local connections. A
					// second start while the port is held fails at server.Start.
					IPAddress localAddr = IPAddress.Parse("127.0.0.1");

					// TcpListener server object
					// Started before the task, so a StopTcpServer that comes before the task runs
					// still finds the listener to stop.
					var server = this.server = new TcpListener(localAddr, port);
					server.Start();
				Task.Run(() =>
				{
					// Buffer for reading data
					Byte[] bytes = new Byte[256];
					string data = null;

					try
					{
						// Clients are served one at a time. Each connection is read until the peer
						// closes it, and then the next one is accepted.
						while (true)
						{
							// Perform a blocking call to accept requests.
							using (System.Net.Sockets.TcpClient tcpClient = server.AcceptTcpClient())
							{
								// Get a stream object for reading and writing
								NetworkStream stream = tcpClient.GetStream();

								// A message that comes in several reads is gathered until its end
								// (LF, or NUL) and published as one update.
								data = null;
								int i;
								// Loop to receive all the data sent by the client.
								// The reason for doing it this way is that we are waiting for incoming messages for this stream
								// It is important that we only break out of the message loop if we actually receive something (this does always happen), else we will break out before reading new data
								while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
								{

									// Translate data bytes to a Latin-1 string.
									data += Encoding.GetEncoding("ISO8859-1").GetString(bytes, 0, i);
									if (!data.EndsWith('\n') && !data.EndsWith('\0'))
									{
										continue;
									}
									_pluginLogger.Log(LoggingLevel.INFO, "Received: " + data);

									// Process the data sent by the client.
									// Clean it to avoid the null and \r\n characters
									data = data.TrimEnd('\0').TrimEnd('\n').TrimEnd('\r');
									eft.PublishProgressUpdate(data);


									// A chunk that is empty after trimming ends the whole listener
									// task, not just this connection.
									if (string.IsNullOrEmpty(data))
									{
										return;
									}
									data = null;
								}
							}
						}
					}
					catch (Exception exception)
					{
						// StopTcpServer makes the blocked accept throw, which ends the loop here
						// and is logged at Info level.
						_pluginLogger.Log(LoggingLevel.INFO, string.Format("Status message: {0}", exception.Message));
					}
				});
			}
			catch (Exception e)
			{
				_pluginLogger.Log(LoggingLevel.INFO, e.Message);
			}
		}

		public void StopTcpServer()
		{
			_pluginLogger.Log(LoggingLevel.DEBUG, "StopTcpServer()");
			// Setting the field to null allows a later ConnectStatusMessageServer call to create a
			// new listener.
			if (server != null)
			{
				server.Stop();
				server = null;
			}
		}
	}
}
