namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// The value tells the implementation which runtime type to expect in the untyped bitmap
    /// argument of IBitmapPrinting.PrintAsync.
    /// </summary>
    public enum BitmapType
    {
        /// <summary>
        /// Use native functions of the platform
        /// </summary>
        Android_Bitmap,

        /// <summary>
        /// Use native functions of the platform
        /// </summary>
        iOS_UIImage,

        /// <summary>
        /// Use native functions of the platform
        /// </summary>
        NET_Bitmap
    }
}
