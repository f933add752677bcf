// Stand-in for the cashier UI client that the Nepting plugin (001) relays the terminal's questions and its
// print questions to, over TCP on loopback: the plugin writes one Question as JSON (DisplayText, Buttons,
// QuestionType, MinLength, MaxLength, TimeoutMilisecond, …) with no framing and reads one reply,
// {"Answered":"…"}, on a connection of its own. The cashier it plays takes the first button offered (the terminal's OUI, a menu's first
// entry, YES to a print question); asked to type an entry (no buttons), it types the digits 1, 2, 3, …
// up to the entry's minimum length (at least one, at most its maximum).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class NeptingUiStandIn : IStandIn
    {
        public string Name => "neptingui";

        public int DefaultPort => 5000;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using var registration = cancellationToken.Register(() => listener.Stop());
            while (!cancellationToken.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(cancellationToken); }
                catch { return; }
                _ = Task.Run(() => Serve(client, cancellationToken));
            }
        }

        private static async Task Serve(TcpClient client, CancellationToken cancellationToken)
        {
            using (client)
            {
                var stream = client.GetStream();
                var received = new List<byte>();
                var buffer = new byte[4096];
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        var n = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                        if (n == 0) return;
                        received.AddRange(new ArraySegment<byte>(buffer, 0, n));
                        JsonDocument question;
                        try { question = JsonDocument.Parse(received.ToArray()); }
                        catch (JsonException) { continue; }
                        using (question)
                        {
                            var reply = JsonSerializer.Serialize(new { Answered = Answer(question.RootElement) });
                            var bytes = Encoding.UTF8.GetBytes(reply);
                            await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
                        }
                        // One question a connection: the plugin connects again for the next one.
                        return;
                    }
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                }
                catch (System.IO.IOException)
                {
                }
            }
        }

        private static string Answer(JsonElement question)
        {
            if (question.TryGetProperty("Buttons", out var buttons) && buttons.ValueKind == JsonValueKind.Array && buttons.GetArrayLength() > 0)
            {
                return buttons[0].GetString();
            }
            var min = Length(question, "MinLength", 1);
            var max = Length(question, "MaxLength", int.MaxValue);
            var length = Math.Max(1, Math.Min(min, max));
            var typed = new StringBuilder();
            for (var i = 0; i < length; i++) typed.Append((char)('1' + i % 9));
            return typed.ToString();
        }

        private static int Length(JsonElement question, string name, int fallback)
        {
            return question.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String && int.TryParse(value.GetString(), out var n) ? n : fallback;
        }
    }
}
