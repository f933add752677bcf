/*
 * String codes that mark a settlement request as either a pre-settlement or a full settlement.
 */
namespace MelveDex.Plugin.Linkly.Cloud.Constants
{
    public class SettlementType
    {
        public const string PreSettlement = "P";

        public const string FullSettlement = "S";
    }
}
