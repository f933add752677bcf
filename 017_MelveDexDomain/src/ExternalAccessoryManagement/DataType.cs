/*
 * Value type kinds; Unknown is last, so a default DataType is String.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public enum DataType
    {
        String,
        Int,
        Bool,
        Decimal,
        ConnectionType,
        Date,
        Unknown
    }
}
