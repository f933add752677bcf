/*
 * Turns terminal event codes into readable progress text. A code in the table maps to its phrase,
 * so "CARD_INSERTED" gives "Card inserted". Any code not in the table is returned unchanged, so
 * "FOO" gives "FOO". The table is static and shared by all instances.
 */
using System.Collections.Generic;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver;

internal class DisplayEventCodeMapper
{
    public string GetDisplayMessageByKey(string key)
    {
        // TryGetValue throws ArgumentNullException for a null key, so callers must pass a non-null
        // code.
        return _map.TryGetValue(key, out var message)
            ? message
            : key;
    }

    // The following list contains the key and their corresponding values 
    // '*.terminal.inputs.support'
    private static readonly Dictionary<string, string> _map = new()
    {
        { "APPLICATION_SELECTED", "Application selected" },
        { "ASK_DCC", "Waiting for DCC decision" },
        { "ASK_GRATUITY", "Waiting for gratuity decision" },
        { "ASK_SIGNATURE", "Waiting for signature" },
        { "BALANCE_QUERY_COMPLETED", "Balance check completed" },
        { "BALANCE_QUERY_STARTED", "Balance check started" },
        { "CARD_DETAILS_PROVIDED", "Card details provided" },
        { "CARD_INSERTED", "Card inserted" },
        { "CARD_PRESENTED", "Card presented" },
        { "CARD_REMOVED", "Card removed" },
        { "CARD_SWIPED", "Card swiped" },
        { "CHECK_SIGNATURE", "Check signature" },
        { "DCC_ACCEPTED", "DCC accepted" },
        { "DCC_REJECTED", "DCC rejected" },
        { "GRATUITY_ENTERED", "Gratuity entered" },
        { "LOAD_COMPLETED", "Gift card load completed" },
        { "LOAD_STARTED", "Gift card load initiated" },
        { "PIN_ENTERED", "Pin entered" },
        { "PRINT_RECEIPT", "Printing receipt" },
        { "PROVIDE_CARD_DETAILS", "Waiting for card details" },
        { "RECEIPT_PRINTED", "Receipt printed" },
        { "SIGNATURE_CHECKED", "Signature checked" },
        { "TENDER_CREATED", "Tender started" },
        { "TENDER_FINAL", "Tender finished" },
        { "WAIT_FOR_APP_SELECTION", "Waiting for app selection" },
        { "WAIT_FOR_PIN", "Waiting for PIN" }
    };
}
