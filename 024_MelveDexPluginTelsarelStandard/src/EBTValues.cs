namespace MelveDex.Plugin.Telsarel.Standard
{
    /// <summary>
    /// EBT Values used when calling and Telsarel methods
    /// </summary>
    public class EBTValues
    {
        /// <summary>
        /// EBT Food value
        /// </summary>
        public const string EBTFOOD = "FOOD";

        /// <summary>
        /// EBT Withdrawal value
        /// </summary>
        public const string EBTWITHDRAWAL = "WITHDRAWAL";

        /// <summary>
        /// EBT Cash Benefits value
        /// </summary>
        public const string EBTCASH = "CASH";
    }
}
