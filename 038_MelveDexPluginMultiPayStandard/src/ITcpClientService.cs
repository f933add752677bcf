namespace MelveDex.Plugin.MultiPay.Standard
{
    using MelveDex.Domain.EFT;

    internal interface ITcpClientService
    {
        /// <summary>
        /// Raised with each message received in the callback tcp connection.
        /// </summary>
        event EFTProgressUpdate ProgressUpdateEvent;

        /// <summary>
        /// This method is used to start the server to listen the incomming requests in the callback tcp ip.
        /// </summary>
        /// <returns>It returns a boolean value after trying to listen from the host.</returns>
        bool StartListening();

        /// <summary>
        /// This method is used to stop the server listening to the incomming requests in the callback tcp ip.
        /// </summary>
        /// <returns>It returns a boolean value after trying to stop listening.</returns>
        bool StopListening();

        /// <summary>
        /// This method invokes all the handlers subscribed to the progress update event with the given message.
        /// </summary>
        /// <param name="message">The message received in the callback tcp.</param>
        void RaiseProgressUpdateEvent(string message);
    }
}
