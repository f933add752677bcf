namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    /// <summary>
    /// Pairs EKU info with device info; only Device is created here.
    /// </summary>
    internal class ST_EKU_MODULE_INFO
    {
        /** EKU informations */
        public EKU_INFO_t  Eku;
        /** Eku Device informations*/
        public DEVICE_INFO_t Device = new DEVICE_INFO_t();
    }
}
