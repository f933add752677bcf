// Replacement for the PayClient SDK's PosClient and TransactionModule. The real SDK speaks to the vendor's
// PayServer over a WebSocket; this one does the same with JSON messages (LOGIN, TRANSACTION, ABORT), so the
// terminal's answers come from the server it is pointed at (the "payworks" stand-in in a local run).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Payworks.PayClient.Devices;
using Payworks.PayClient.Errors;
using Payworks.PayClient.Modules;

namespace Payworks.PayClient
{
    public class PosClient
    {
        private readonly Uri uri;
        private ClientWebSocket socket;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private TransactionModule transactionModule;

        public PosClient(string url, int port)
        {
            uri = new Uri("ws://" + url + ":" + port);
        }

        public void ConnectAndLogin(string accessToken, string merchantIdentifier, Environment environment, Action<List<Device>, Error> callback)
        {
            Task.Run(async () =>
            {
                try
                {
                    socket = new ClientWebSocket();
                    await socket.ConnectAsync(uri, CancellationToken.None);
                    await SendAsync(new JObject
                    {
                        ["tag"] = Guid.NewGuid().ToString(),
                        ["type"] = "LOGIN_REQUEST",
                        ["loginRequest"] = new JObject { ["accessToken"] = accessToken, ["merchantIdentifier"] = merchantIdentifier, ["environment"] = environment.ToString().ToUpperInvariant() }
                    });
                    var answer = await ReceiveAsync();
                    var error = ErrorOf(answer);
                    if (error != null)
                    {
                        callback(null, error);
                        return;
                    }
                    var devices = new List<Device>();
                    foreach (var d in (JArray)answer["loginResponse"]["devices"])
                        devices.Add(new Device { Name = (string)d["name"] });
                    callback(devices, null);
                }
                catch (Exception e)
                {
                    callback(null, new Error { Type = ErrorType.ServerUnavailable, Message = "Could not reach the PayServer", DeveloperMessage = e.Message });
                }
            });
        }

        public void Disconnect(Action<Error> callback)
        {
            try
            {
                socket?.Abort();
                socket?.Dispose();
                socket = null;
            }
            catch (Exception e)
            {
                callback(new Error { Type = ErrorType.Unknown, Message = e.Message });
            }
        }

        public TransactionModule GetTransactionModule() => transactionModule ??= new TransactionModule(this);

        internal async Task SendAsync(JObject message)
        {
            var bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            await sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sendLock.Release();
            }
        }

        internal async Task<JObject> ReceiveAsync()
        {
            var buffer = new ArraySegment<byte>(new byte[8192]);
            using var ms = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                    throw new IOException("The PayServer closed the connection");
                ms.Write(buffer.Array, 0, result.Count);
            } while (!result.EndOfMessage);
            return JObject.Parse(Encoding.UTF8.GetString(ms.ToArray()));
        }

        internal static Error ErrorOf(JObject answer)
        {
            var e = answer["error"];
            if (e == null || e.Type == JTokenType.Null)
                return null;
            Enum.TryParse((string)e["type"], true, out ErrorType type);
            return new Error { Type = type, Message = (string)e["message"], DeveloperMessage = (string)e["developerMessage"] };
        }
    }
}

namespace Payworks.PayClient.Processes
{
    public interface IInteractiveProcess
    {
    }

    public interface IAbortableProcess
    {
        void Abort(Action<AbortStatus, Error> callback);
    }
}

namespace Payworks.PayClient.Modules
{
    using Payworks.PayClient.Processes;
    using Payworks.PayClient.Transactions;
    using Payworks.PayClient.Transactions.Actions;
    using Payworks.PayClient.Transactions.Process;

    public class TransactionModule
    {
        private readonly PosClient client;

        internal TransactionModule(PosClient client)
        {
            this.client = client;
        }

        public IInteractiveProcess StartTransaction(Device device, TransactionParameters parameters, TransactionProcessParameters processParameters,
            Action<Transaction, TransactionProcessDetails, bool> statusChanged, Action<ActionType> actionRequired,
            Action<Transaction, TransactionProcessDetails, Error> completed)
        {
            var process = new TransactionProcess(client);
            process.Run(device?.Name, parameters, statusChanged, completed);
            return process;
        }

        /// <summary>Changes an earlier transaction (a refund of it by identifier); no abortable process.</summary>
        public void AmendTransaction(TransactionParameters parameters, Action<Transaction, TransactionProcessDetails, bool> statusChanged,
            Action<Transaction, TransactionProcessDetails, Error> completed)
        {
            new TransactionProcess(client).Run(null, parameters, statusChanged, completed);
        }

        private class TransactionProcess : IInteractiveProcess, IAbortableProcess
        {
            private readonly PosClient client;
            private Action<AbortStatus, Error> abortCallback;

            public TransactionProcess(PosClient client)
            {
                this.client = client;
            }

            public void Run(string deviceName, TransactionParameters parameters, Action<Transaction, TransactionProcessDetails, bool> statusChanged,
                Action<Transaction, TransactionProcessDetails, Error> completed)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await client.SendAsync(new JObject
                        {
                            ["tag"] = Guid.NewGuid().ToString(),
                            ["type"] = "TRANSACTION_REQUEST",
                            ["transactionRequest"] = new JObject { ["deviceName"] = deviceName, ["parameters"] = JObject.FromObject(parameters) }
                        });
                        while (true)
                        {
                            var answer = await client.ReceiveAsync();
                            var details = new TransactionProcessDetails { Information = answer["information"]?.ToObject<string[]>() ?? new string[0] };
                            var transaction = answer["transaction"]?.Type == JTokenType.Object ? answer["transaction"].ToObject<Transaction>() : null;
                            switch ((string)answer["type"])
                            {
                                case "TRANSACTION_UPDATE":
                                    statusChanged(transaction, details, (bool?)answer["abortable"] ?? false);
                                    break;
                                case "ABORT_RESPONSE":
                                    abortCallback?.Invoke((bool?)answer["aborted"] == true ? AbortStatus.Aborted : AbortStatus.Failed, null);
                                    break;
                                default:
                                    completed(transaction, details, PosClient.ErrorOf(answer));
                                    return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        completed(null, new TransactionProcessDetails { Information = new[] { e.Message } },
                            new Error { Type = ErrorType.ServerUnavailable, Message = "Lost the connection to the PayServer", DeveloperMessage = e.Message });
                    }
                });
            }

            public void Abort(Action<AbortStatus, Error> callback)
            {
                abortCallback = callback;
                client.SendAsync(new JObject { ["tag"] = Guid.NewGuid().ToString(), ["type"] = "ABORT_REQUEST" }).Wait();
            }
        }
    }
}
