// Replacement for the VIM SDK's listener interfaces, which the ECR implements to receive the terminal's callbacks.
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    /// <summary>Told when a terminal has connected to the VIM's listening port.</summary>
    public interface ITerminalConnectListener
    {
        void OnTerminalConnected(IVimApi vimApi);
    }

    /// <summary>Told when the link to a terminal breaks.</summary>
    public interface IVimListener
    {
        void OnTerminalDisconnected(string terminalId);
    }

    public interface ILoginResultListener
    {
        void OnSuccess(LoginResult result);
        void OnFailure(LoginFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }

    public interface ILogoutResultListener
    {
        void OnSuccess(LogoutResult result);
        void OnFailure(LogoutFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }

    public interface ITransactionStatusResultListener
    {
        void OnSuccess(TransactionStatusResult result);
        void OnFailure(TransactionStatusFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }

    /// <summary>The device requests a terminal can make while it runs a service.</summary>
    public interface IDeviceRequestListener
    {
        void OnDisplayRequest(DisplayRequestData requestData);
        void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver);
        void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData);
        void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver);
    }

    public interface ITransactionResultListener : IDeviceRequestListener
    {
        void OnSuccess(TransactionResult result);
        void OnFailure(TransactionFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }

    public interface IAdminResultListener : IDeviceRequestListener
    {
        void OnSuccess(AdminResult result);
        void OnFailure(AdminFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }

    public interface IReconciliationResultListener : IDeviceRequestListener
    {
        void OnSuccess(ReconciliationResult result);
        void OnFailure(ReconciliationFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }
}
