using MelveDex.Domain.EFT.Objects;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// A PIS that requires the application to be boarded before use.
    /// </summary>
    public interface IPISBoardingFlow : IPIS
    {
        /// <summary>
        /// Creates an android intent that can be launched to check if the app has been boarded
        /// </summary>
        object GetCheckIfAppNeedsBoardedIntent(string applicationName, string schema);
        /// <summary>
        /// Creates an android intent that can be launched to board the app
        /// </summary>
        object GetBoardAppIntent(string applicationName, string schema);
        /// <summary>
        /// Processes the response of a boarding request
        /// </summary>
        BoardedResponse ProcessBoardingResponse(AndroidResponse androidResponse);
    }
}
