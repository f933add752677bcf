/*
 * Spanish status texts that EFT raises through ProgressUpdate while a purchase or void is sent and
 * its reply is processed.
 */
namespace MelveDex.Plugin.Redeban
{
    static class ProgressStrings
    {
        internal const string ProcessingPurchaseRequest = "Procesando compra, seguir instrucciones en Datafono.";
        internal const string ProcessingResponse = "Procesando respuesta, seguir instrucciones en Datafono.";
        internal const string ProcessingVoidRequest = "Procesando anulacion, seguir instrucciones en Datafono.";
    }
}
