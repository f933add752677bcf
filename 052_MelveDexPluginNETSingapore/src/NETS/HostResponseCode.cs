namespace MelveDex.Plugin.NETSingapore.NETS
{
    /// <summary>
    /// Host response codes, read from the HC field.
    /// </summary>
    static class HostResponseCode
    {
        internal const string Approved = "00"; //Transaction Approved
        internal const string UserCancelled = "US"; //User cancelled transaction
    }
}
