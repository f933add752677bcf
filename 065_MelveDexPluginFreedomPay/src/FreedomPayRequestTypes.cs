namespace MelveDex.Plugin.FreedomPay
{
    /// <summary>
    /// The request types stored with the last request; their names are the RequestType values
    /// the device takes (see Constants), so a stored request can be sent again as it was.
    /// </summary>
    internal enum FreedomPayRequestTypes
    {
        Sale,
        Refund,
        Auth
    }
}
