using MelveDex.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use ICardData to request card data while processing
    /// a payment. Certain financial institutions require card
    /// data to be sent to thidi party serivces. 
    /// 
    /// To generate the proper payload, use this interface
    /// after a payment is successfully made by passing in card reading destails
    /// from the response.
    /// </summary>
    public interface ICardData
    {
        /// <summary>
        /// Use this method to get card data for the last transaction made.
        /// You MUST use ICheckout.GetCardDetails first to pass in a 
        /// NotificationEntryComplete notification.
        /// </summary>
        /// <returns>
        /// This method returns card data as a key, value dictionary.
        /// </returns>
        Task<Dictionary<string, string>> GetCardData();

        /// <summary>
        /// Use this method to get card data from the card reader to be used for the purchase
        /// This method takes a notification object sent to the POS from the PED and generates a propoer
        /// CardReadDetails object which can then be used for situation where card data is required of proper
        /// </summary>
        /// <param name="notification">The card details notification</param>
        /// <returns>This method returns CardReadDetails</returns>
        Task<CardReadDetails> GetCardDetails(Notification notification);
    }
}
