/*
 * Turns a numeric log-upload status code into a readable message. Code 0 is idle. Codes 1 to 12
 * form four stages of three codes each: in progress, completed, then failed. The stages are
 * retrieving device log data, merging it, retrieving the merged entries, and uploading. Any other
 * value, including negatives, gives "Unknown".
 */
namespace MelveDex.Plugin.Velletix.Standard
{
    internal static class LogUploadManagerStatus
    {
        internal static string GetStatusMessage(int status)
        {
            switch (status)
            {
                case 0:
                    return "Idle";
                case 1:
                    return "Retrieving device log data";
                case 2:
                    return "Completed device log data retrieval";
                case 3:
                    return "Failed device log data retrieval. Try again";
                case 4:
                    return "Merging device log data";
                case 5:
                    return "Completed device log data merge";
                case 6:
                    return "Failed device log data merge. Try again";
                case 7:
                    return "Retrieving merged log entries";
                case 8:
                    return "Completed merged log entry retrieval";
                case 9:
                    return "Failed merged log entry retrieval. Try again";
                case 10:
                    return "Uploading the log data";
                case 11:
                    return "Completed uploading the log data";
                case 12:
                    return "Failed uploading the log data";
                // Out-of-range codes land here instead of throwing, so every input returns a
                // printable string.
                default:
                    return "Unknown";
            }
        }
    }
}
