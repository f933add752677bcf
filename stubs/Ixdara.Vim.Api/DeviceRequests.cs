// Replacement for the VIM SDK's device requests (display, input, print) that the terminal sends to the ECR.
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.ReceiptData;

namespace Ixdara.Vim.Api.DeviceRequests.Display
{
    public enum DisplayFormatType { PLAINTEXT }

    public class DisplayContent
    {
        public DisplayFormatType Format { get; set; }
        public ContentText Text { get; set; }
    }

    public class DisplayOutput
    {
        public DisplayContent Content { get; set; }
    }

    public class DisplayRequestData
    {
        public IEnumerable<DisplayOutput> DisplayOutput { get; set; }
    }
}

namespace Ixdara.Vim.Api.DeviceRequests.Input
{
    using Ixdara.Vim.Api.DeviceRequests.Display;

    /// <summary>What the terminal asks the ECR for: a yes/no confirmation or a text.</summary>
    public enum InputCommandType { CONFIRMATION, PASSWORD }

    public class InputRequestData
    {
        public InputCommandType InputCommand { get; set; }
        public DisplayOutput DisplayOutput { get; set; }
    }

    public class InputRequestAbortedData { }

    public interface IInputReceiver
    {
        void InputConfirmation(ConfirmType confirmType);
        void InputText(string text);
    }
}

namespace Ixdara.Vim.Api.DeviceRequests.Print
{
    public class PrintRequestData
    {
        public DocumentType DocumentType { get; set; }
        public ReceiptContent Content { get; set; }
    }

    public interface IPrintReceiver
    {
        void PrintSuccess();
    }
}
