// Starts the stand-in named on the command line (`<name> [port]`), or every one on its default port (`all`).
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public static class Program
    {
        public static IStandIn[] All() => typeof(Program).Assembly.GetTypes()
            .Where(t => typeof(IStandIn).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
            .Select(t => (IStandIn)Activator.CreateInstance(t))
            .OrderBy(s => s.Name)
            .ToArray();

        public static async Task<int> Main(string[] args)
        {
            var all = All();
            if (args.Length == 0)
            {
                Console.WriteLine("usage: StandIns <name> [port] | all");
                foreach (var s in all) Console.WriteLine($"  {s.Name,-24} {s.DefaultPort}");
                return 1;
            }
            var picked = args[0] == "all" ? all : all.Where(s => s.Name.Equals(args[0], StringComparison.OrdinalIgnoreCase)).ToArray();
            if (picked.Length == 0)
            {
                Console.Error.WriteLine($"no stand-in named {args[0]}");
                return 1;
            }
            using var cts = new CancellationTokenSource();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; cts.Cancel(); };
            await Task.WhenAll(picked.Select(s =>
            {
                var port = args.Length > 1 && picked.Length == 1 ? int.Parse(args[1]) : s.DefaultPort;
                Console.WriteLine($"{s.Name} listening on 127.0.0.1:{port}");
                return s.RunAsync(port, cts.Token);
            }));
            return 0;
        }
    }
}
