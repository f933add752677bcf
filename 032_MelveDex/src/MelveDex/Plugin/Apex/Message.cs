/*
 * Groups of integer and string codes: verification methods, entry sources, approval status,
 * sale/refund/void names, print positions, copy selections and report or no-transaction markers.
 * Values repeat across groups (UNKNOWN, UN_KNOWN, DECLINED, NO_PRINTING and NONE are all 0), so a
 * value only has meaning when read against its own group.
 */
using System;

namespace MelveDex.Plugin.Apex
{
    // ReSharper disable once InconsistentNaming
    internal class Message
    {
        public const int UNKNOWN =                    0;
        public const int SIGNATURE =                  1;
        public const int ONLINE_PIN =                 2;
        public const int OFLLINE_PIN =                3;
        public const int NO_CVM =                     9;
    
        // ReSharper disable CommentTypo
        //ENTRY_SOURCE in transtype
        public const int UN_KNOWN =                0;
        /// <summary>
        /// Entry-source codes run from 1 to 6, with 0 (UN_KNOWN above) for an unknown source.
        /// </summary>
        public const int MANUAL   =                1;
        public const int SWIPE    =                2;
        public const int CHIP     =                3;
        public const int FALLBACK =                4;
        public const int CONTACTLESS =             5;
        public const int MOBILE =                  6;
    
        /// <summary>
        /// Status uses -1 for unknown so that it stays distinct from DECLINED at 0.
        /// </summary>
        public const int UNKNOWN_STATUS = -1;
        public const int DECLINED =        0;
        public const int APPROVED =        1;
    
        public const String SALE =    "Sale";
        public const String REFUND =  "Refund";
        public const String VOID =    "Void";
    
        /// <summary>
        /// Print-position codes, with 0 meaning no printing.
        /// </summary>
        public const int NO_PRINTING =		0;
        public const int BEFORE_HEADER =	1;
        public const int AFTER_HEADER =		2;
        public const int BEFORE_FOOTER =	3;
        public const int AFTER_FOOTER =		4;
    
        public const int NONE =             0;	// print no copies
        public const int MERCHANT_COPY =    1;	// print merchant copy
        public const int CUSTOMER_COPY =    2;	// print customer copy
        public const int BOTH =             3;	// print merchant & customer copy
    
        /// <summary>
        /// One- and two-letter string markers, separate from the integer codes above.
        /// </summary>
        public const string  NO_TRANSACTION = "NT";
        public const string  Z_REPORT = "Z";
        public const string  X_REPORT = "X";
        // ReSharper restore CommentTypo
    }
}
