/*
 * Declares a thin wrapper over the native payment library in which every call returns an int
 * status code and messages pass as raw pointers. A message is created, filled field by field,
 * sent, received with a timeout in milliseconds, and then freed. The field getters return
 * pointers, and repeatable fields and field names are read by index. Log path, level, file size
 * and file count are set here as well.
 */
namespace MelveDex.Plugin.Nepting
{
    internal interface INeptingSDK
    {
        int DoTransaction(string eftAddress, string Type, string Amount, string currencyCode, string posNumber, string merchantTransactionId, string eftNumber);
        int DoPing(string eftAddress);
        int DoLogin(string eftAddress, string user, string password, string url, string merchantCode, string posNumber);
        int InitNepLib(string eftAdress);
        int CloseNepLib();
        int GetEftComNumber();
        IntPtr CreateNepMessage();
        int SetNepField(IntPtr message, string fieldName, string fieldValue);
        IntPtr GetNepField(IntPtr message, string fieldName);
        IntPtr GetRepeatableNepField(IntPtr message, string fieldName, int index);
        IntPtr GetNepFieldNameAt(IntPtr message, int index);
        int FreeNepMessage(IntPtr message);
        int SendNepMessage(IntPtr message);
        int ReceiveNepMessage(IntPtr message, uint timeoutMS);
        int SetLogPath(string logPath);
        int SetLogLevel(int logLevel);
        int SetLogFileSize(uint fileSize);
        int SetLogFileCount(uint fileCount);
    }
}
