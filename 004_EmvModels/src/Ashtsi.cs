/*
 * Forty-seven members named ASHTSI_1 to ASHTSI_47, valued 0 to 46, so each value is one less than
 * the number in its name.
 */
using System.ComponentModel;

namespace EmvModels
{
    /// <summary>
    /// Values are contiguous with no gaps, so a value v is defined exactly when 0 &lt;= v &lt;= 46.
    /// Its name is "ASHTSI_" plus v+1; for example, 9 is ASHTSI_10. Each Description repeats the
    /// member name, so reading it gives the name, not the number.
    /// </summary>
    public enum Ashtsi
    {
        /// <summary>
        /// The first member is 0, so a default-initialised field of this type reads as ASHTSI_1,
        /// not as an empty state.
        /// </summary>
        [Description("ASHTSI_1")]
        ASHTSI_1 = 0 ,
        [Description("ASHTSI_2")]
        ASHTSI_2 = 1 ,
        [Description("ASHTSI_3")]
        ASHTSI_3 = 2 ,
        [Description("ASHTSI_4")]
        ASHTSI_4 = 3 ,
        [Description("ASHTSI_5")]
        ASHTSI_5 = 4 ,
        [Description("ASHTSI_6")]
        ASHTSI_6 = 5 ,
        [Description("ASHTSI_7")]
        ASHTSI_7 = 6 ,
        [Description("ASHTSI_8")]
        ASHTSI_8 = 7 ,
        [Description("ASHTSI_9")]
        ASHTSI_9 = 8 ,
        [Description("ASHTSI_10")]
        ASHTSI_10 = 9 ,
        [Description("ASHTSI_11")]
        ASHTSI_11 = 10 ,
        [Description("ASHTSI_12")]
        ASHTSI_12 = 11 ,
        [Description("ASHTSI_13")]
        ASHTSI_13 = 12 ,
        [Description("ASHTSI_14")]
        ASHTSI_14 = 13 ,
        [Description("ASHTSI_15")]
        ASHTSI_15 = 14 ,
        [Description("ASHTSI_16")]
        ASHTSI_16 = 15 ,
        [Description("ASHTSI_17")]
        ASHTSI_17 = 16 ,
        [Description("ASHTSI_18")]
        ASHTSI_18 = 17 ,
        [Description("ASHTSI_19")]
        ASHTSI_19 = 18 ,
        [Description("ASHTSI_20")]
        ASHTSI_20 = 19 ,
        [Description("ASHTSI_21")]
        ASHTSI_21 = 20 ,
        [Description("ASHTSI_22")]
        ASHTSI_22 = 21 ,
        [Description("ASHTSI_23")]
        ASHTSI_23 = 22 ,
        [Description("ASHTSI_24")]
        ASHTSI_24 = 23 ,
        [Description("ASHTSI_25")]
        ASHTSI_25 = 24 ,
        [Description("ASHTSI_26")]
        ASHTSI_26 = 25 ,
        [Description("ASHTSI_27")]
        ASHTSI_27 = 26 ,
        [Description("ASHTSI_28")]
        ASHTSI_28 = 27 ,
        [Description("ASHTSI_29")]
        ASHTSI_29 = 28 ,
        [Description("ASHTSI_30")]
        ASHTSI_30 = 29 ,
        [Description("ASHTSI_31")]
        ASHTSI_31 = 30 ,
        [Description("ASHTSI_32")]
        ASHTSI_32 = 31 ,
        [Description("ASHTSI_33")]
        ASHTSI_33 = 32 ,
        [Description("ASHTSI_34")]
        ASHTSI_34 = 33 ,
        [Description("ASHTSI_35")]
        ASHTSI_35 = 34 ,
        [Description("ASHTSI_36")]
        ASHTSI_36 = 35 ,
        [Description("ASHTSI_37")]
        ASHTSI_37 = 36 ,
        [Description("ASHTSI_38")]
        ASHTSI_38 = 37 ,
        [Description("ASHTSI_39")]
        ASHTSI_39 = 38 ,
        [Description("ASHTSI_40")]
        ASHTSI_40 = 39 ,
        [Description("ASHTSI_41")]
        ASHTSI_41 = 40 ,
        [Description("ASHTSI_42")]
        ASHTSI_42 = 41 ,
        [Description("ASHTSI_43")]
        ASHTSI_43 = 42 ,
        [Description("ASHTSI_44")]
        ASHTSI_44 = 43 ,
        [Description("ASHTSI_45")]
        ASHTSI_45 = 44 ,
        [Description("ASHTSI_46")]
        ASHTSI_46 = 45 ,
        /// <summary>
        /// Last member at 46; a cast from 47 or higher gives an undefined value.
        /// </summary>
        [Description("ASHTSI_47")]
        ASHTSI_47 = 46
    }
}
