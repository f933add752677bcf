/*
 * Twenty-nine members valued 0 to 28 without gaps, each Description repeating its name. ASHTVR_1
 * to ASHTVR_14 sit one below their number, and splitting entries 15 and 24 into suffixed parts
 * shifts the later ones.
 */
using System.ComponentModel;

namespace EmvModels
{
    public enum Ashtvr
    {
        [Description("ASHTVR_1")]
        ASHTVR_1 = 0 ,
        [Description("ASHTVR_2")]
        ASHTVR_2 = 1 ,
        [Description("ASHTVR_3")]
        ASHTVR_3 = 2 ,
        [Description("ASHTVR_4")]
        ASHTVR_4 = 3 ,
        [Description("ASHTVR_5")]
        ASHTVR_5 = 4 ,
        [Description("ASHTVR_6")]
        ASHTVR_6 = 5 ,
        [Description("ASHTVR_7")]
        ASHTVR_7 = 6 ,
        [Description("ASHTVR_8")]
        ASHTVR_8 = 7 ,
        [Description("ASHTVR_9")]
        ASHTVR_9 = 8 ,
        [Description("ASHTVR_10")]
        ASHTVR_10 = 9 ,
        [Description("ASHTVR_11")]
        ASHTVR_11 = 10 ,
        [Description("ASHTVR_12")]
        ASHTVR_12 = 11 ,
        [Description("ASHTVR_13")]
        ASHTVR_13 = 12 ,
        [Description("ASHTVR_14")]
        ASHTVR_14 = 13 ,
        /// <summary>
        /// Entry 15 is split in two, which closes the offset: ASHTVR_15_1 is 14 and ASHTVR_15_2 is
        /// 15. After that, ASHTVR_16 through ASHTVR_23 equal their own number.
        /// </summary>
        [Description("ASHTVR_15_1")]
        ASHTVR_15_1 = 14 ,
        [Description("ASHTVR_15_2")]
        ASHTVR_15_2 = 15 ,
        [Description("ASHTVR_16")]
        ASHTVR_16 = 16 ,
        [Description("ASHTVR_17")]
        ASHTVR_17 = 17 ,
        [Description("ASHTVR_18")]
        ASHTVR_18 = 18 ,
        [Description("ASHTVR_19")]
        ASHTVR_19 = 19 ,
        [Description("ASHTVR_20")]
        ASHTVR_20 = 20 ,
        [Description("ASHTVR_21")]
        ASHTVR_21 = 21 ,
        [Description("ASHTVR_22")]
        ASHTVR_22 = 22 ,
        [Description("ASHTVR_23")]
        ASHTVR_23 = 23 ,
        /// <summary>
        /// Entry 24 is split in three, valued 24 to 26, which pushes later members two above their
        /// number: ASHTVR_25 is 27 and ASHTVR_26 is 28.
        /// </summary>
        [Description("ASHTVR_24_1")]
        ASHTVR_24_1 = 24 ,
        [Description("ASHTVR_24_2")]
        ASHTVR_24_2 = 25 ,
        [Description("ASHTVR_24_3")]
        ASHTVR_24_3 = 26 ,
        [Description("ASHTVR_25")]
        ASHTVR_25 = 27 ,
        [Description("ASHTVR_26")]
        ASHTVR_26 = 28
    }
}
