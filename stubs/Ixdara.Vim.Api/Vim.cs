// Replacement for the VIM SDK's entry points (VimFactory, IVim, the terminal API). The real VIM listens on a port for the
// terminal to connect in; here one plain terminal per listening port lives in the process and "connects" as soon as the
// VIM is initialised. Every callback is raised asynchronously, as the real SDK raises them from its own threads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;

namespace Ixdara.Vim.Api
{
    public static class VimFactory
    {
        public static IVim CreateVim(VimConfig config) => new Vim(config);
    }

    public interface IVim
    {
        void Initialise();
        void UnInitialise();
        void SetTerminalConnectListener(ITerminalConnectListener listener);
        void RemoveTerminalConnectListener();
        void AddVimListener(IVimListener listener);
        void RemoveVimListener(IVimListener listener);
    }

    /// <summary>The services a connected terminal offers the ECR.</summary>
    public interface IVimApi
    {
        void Login(LoginParameters parameters, ILoginResultListener listener);
        void Logout(LogoutParameters parameters, ILogoutResultListener listener);
        void StartTransaction(TransactionParameters parameters, ITransactionResultListener listener);
        void TransactionStatus(TransactionStatusParameters parameters, ITransactionStatusResultListener listener);
        void StartAdmin(AdminParameters parameters, IAdminResultListener listener);
        void StartReconciliation(ReconciliationParameters parameters, IReconciliationResultListener listener);
        void Abort(AbortParameters parameters);
    }

    internal sealed class Vim : IVim
    {
        private static readonly Dictionary<int, Terminal> Terminals = new Dictionary<int, Terminal>();

        private readonly VimConfig config;
        private readonly List<IVimListener> vimListeners = new List<IVimListener>();
        private ITerminalConnectListener connectListener;
        private bool initialised;

        internal Vim(VimConfig config)
        {
            this.config = config;
        }

        public void Initialise()
        {
            if (initialised)
            {
                throw new InvalidOperationException("VIM already initialised");
            }
            initialised = true;
            Log("VIM initialised, listening on port " + config.TerminalListeningPort);

            Terminal terminal;
            lock (Terminals)
            {
                if (!Terminals.TryGetValue(config.TerminalListeningPort, out terminal))
                {
                    terminal = new Terminal("T" + config.TerminalListeningPort);
                    Terminals[config.TerminalListeningPort] = terminal;
                }
            }

            var listener = connectListener;
            Terminal.Post(() =>
            {
                Log("Terminal " + terminal.TerminalId + " connected");
                listener?.OnTerminalConnected(terminal);
            });
        }

        public void UnInitialise()
        {
            if (!initialised)
            {
                return;
            }
            initialised = false;
            Log("VIM uninitialised");
            foreach (var listener in vimListeners.ToArray())
            {
                listener.OnTerminalDisconnected("T" + config.TerminalListeningPort);
            }
        }

        public void SetTerminalConnectListener(ITerminalConnectListener listener) => connectListener = listener;

        public void RemoveTerminalConnectListener() => connectListener = null;

        public void AddVimListener(IVimListener listener)
        {
            if (!vimListeners.Contains(listener))
            {
                vimListeners.Add(listener);
            }
        }

        public void RemoveVimListener(IVimListener listener) => vimListeners.Remove(listener);

        private void Log(string line)
        {
            if (string.IsNullOrEmpty(config.LogLocation) || !Directory.Exists(config.LogLocation))
            {
                return;
            }
            try
            {
                File.AppendAllText(Path.Combine(config.LogLocation, "vim.log"), DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }
    }
}
