namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Scanning modes supported by EA. Not all terminals support all modes.
    /// If no TCR attached to the terminal you might get invalid data from the terminal or no data at all.
    /// </summary>
    public enum ScanMode
    {
        /// <summary>
        /// Regular scan mode in which the TCR scans 1D barcodes
        /// </summary>
        Scan1DMode,
        /// <summary>
        /// Special mode in which the TCR scans 2D barcodes
        /// </summary>
        Scan2DMode,
        /// <summary>
        /// Special mode only available for OPOS-based TCRs. This is a stand alone scan and does not raise sn event.
        /// </summary>
        SingleScanMode,
        /// <summary>
        /// Not supported
        /// </summary>
        MultiScanMode
    }
}
