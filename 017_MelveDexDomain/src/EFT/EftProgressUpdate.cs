namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Event Handler for when the PIS PED is notificated about hte status of the
    /// current request being processed
    /// </summary>
    /// <param name="message">the notification status</param>
    public delegate void EFTProgressUpdate(string message);
}
