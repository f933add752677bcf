/*
 * Keys for terminal properties, which IProperties reads as a whole dictionary and writes one at a
 * time, with each value carried as a string whatever its real type.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Contains generic terminal properties
    /// </summary>
    [System.Serializable]
    public enum EAMProperties {
        Version,
        Type,
        Currency,
        MerchantId,
        DeviceModel,
        OfflineFunctionality,
        TerminalId,
        DateTime,
        UpdateEarliestDate,
        UpdateLatestDate,
        Status,
        SerialNumber,
        BatchNumber,
        DepartmentTable,
        TerminalLogUploadTimeSpan,
        TerminalLogUploadStatus
    }
}
