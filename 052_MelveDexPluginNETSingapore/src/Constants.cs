/*
 * Holds the keys for stored last-transaction data and picks the bank that a transaction's
 * additional data names.
 */
using System;
using System.Collections.Generic;
using MelveDex.Domain.EFT;


namespace MelveDex.Plugin.NETSingapore
{
    static class Constants
    {

        internal const string BankTypeKey = "LastTransactionBankType";

        internal const string OCBCDataKey = "LastOCBCTransactionData";

        internal enum BankType
        {
            NETS,
            OCBC
        }

        internal static BankType GetBankType(List<AdditionalData> additionalData)
        {
            // Key and value are compared upper-cased. A null list, no BANK entry, a null value or
            // any bank other than OCBC falls through to NETS.
            string bankType = additionalData?.Find(x => x.Key.ToUpper() == "BANK")?.Value?.ToUpper();

            if (bankType == "OCBC")
            {
                return BankType.OCBC;
            }

            return BankType.NETS;
        }

	}
}
