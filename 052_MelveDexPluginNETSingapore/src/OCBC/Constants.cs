namespace MelveDex.Plugin.NETSingapore.OCBC
{
    /// <summary>
    /// Field widths for OCBC terminal messages.
    /// </summary>
    internal static class Constants
    {
        internal static string SenderIndicator = "P";
        
        /// <summary>
        /// The lengths of the fields of a transaction message, in message order.
        /// </summary>
        internal static int[] TransactionParameterLengths = { 
            //General header
            1 /*MessageCode*/, 
            2 /*MessageLength*/, 
            1 /*SenderIndicator*/, 
            1 /*SenderId*/, 
            3 /*ccc-PaymentScheme*/,
            
            20 /*cccc-Amount*/,
            12,
            2 /*00-TransactionDataIndicator*/,
            15 /*bbbbbbbbbbbbbbb-TransactionData*/,
            8 /*ddddddddd-InvoiceNo*/,
            20,
            4,
            6,
            10,
            12,
            12,
            6  /*tttttt-trace number*/,
            2  /*oo-response code*/,
            27,
            1,
            2,
            6,
            12,
            12,
        };
        
        /// <summary>
        /// Settlement message widths in message order; after the 8-byte header the first field,
        /// card type and amount, takes bytes 8 to 21.
        /// </summary>
        internal static int[] SettlementParameterLengths = { 
            //General header
            1 /*MessageCode*/, 
            2 /*MessageLength*/, 
            1 /*SenderIndicator*/, 
            1 /*SenderId*/, 
            3 /*ccc-PaymentScheme*/,
            
            14 /*uussssssssssss (card type, amount)*/,
            6 /*cnt count of purchase*/,
            3 /*refcnt count of refund*/,
            9 /*reference number*/,
            
            2,
        };
    }
}
