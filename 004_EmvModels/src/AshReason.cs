/*
 * Reason codes valued -1 and then 0 to 67. Each member carries a Description attribute that
 * repeats its own name exactly, so text read through System.ComponentModel matches the member
 * name.
 */
using System.ComponentModel;
using EmvModels;
namespace EmvModels
{
    /// <summary>
    /// Values come in runs of eight per group of ten: 0–7, 10–17, up to 60–67. Values ending in 8
    /// or 9, such as 8, 9, 18 and 19, have no member. A cast such as (AshReason)8 therefore gives
    /// an undefined value that Enum.IsDefined rejects and that ToString prints as "8".
    /// </summary>
    public enum AshReason
    {
        /// <summary>
        /// DEFAULT sits at -1, below every other member. A field left at the zero default therefore
        /// holds ASH_REASON_0, not DEFAULT.
        /// </summary>
        [Description("DEFAULT")]
        DEFAULT =  -1 ,
        [Description("ASH_REASON_0")]
        ASH_REASON_0 = 0 ,
        [Description("ASH_REASON_1")]
        ASH_REASON_1 = 1 ,
        [Description("ASH_REASON_2")]
        ASH_REASON_2 = 2 ,
        [Description("ASH_REASON_3")]
        ASH_REASON_3 = 3 ,
        [Description("ASH_REASON_4")]
        ASH_REASON_4 = 4 ,
        [Description("ASH_REASON_5")]
        ASH_REASON_5 = 5 ,
        [Description("ASH_REASON_6")]
        ASH_REASON_6 = 6 ,
        [Description("ASH_REASON_7")]
        ASH_REASON_7 = 7 ,
        /// <summary>
        /// Jumps from 7 to 10 because each value matches the number in its name; ASH_REASON_10 is
        /// 10, not the next free value 8.
        /// </summary>
        [Description("ASH_REASON_10")]
        ASH_REASON_10 = 10 ,
        [Description("ASH_REASON_11")]
        ASH_REASON_11 = 11 ,
        [Description("ASH_REASON_12")]
        ASH_REASON_12 = 12 ,
        [Description("ASH_REASON_13")]
        ASH_REASON_13 = 13 ,
        [Description("ASH_REASON_14")]
        ASH_REASON_14 = 14 ,
        [Description("ASH_REASON_15")]
        ASH_REASON_15 = 15 ,
        [Description("ASH_REASON_16")]
        ASH_REASON_16 = 16 ,
        [Description("ASH_REASON_17")]
        ASH_REASON_17 = 17 ,
        [Description("ASH_REASON_20")]
        ASH_REASON_20 = 20 ,
        [Description("ASH_REASON_21")]
        ASH_REASON_21 = 21 ,
        [Description("ASH_REASON_22")]
        ASH_REASON_22 = 22 ,
        [Description("ASH_REASON_23")]
        ASH_REASON_23 = 23 ,
        [Description("ASH_REASON_24")]
        ASH_REASON_24 = 24 ,
        [Description("ASH_REASON_25")]
        ASH_REASON_25 = 25 ,
        [Description("ASH_REASON_26")]
        ASH_REASON_26 = 26 ,
        [Description("ASH_REASON_27")]
        ASH_REASON_27 = 27 ,
        [Description("ASH_REASON_30")]
        ASH_REASON_30 = 30 ,
        [Description("ASH_REASON_31")]
        ASH_REASON_31 = 31 ,
        [Description("ASH_REASON_32")]
        ASH_REASON_32 = 32 ,
        [Description("ASH_REASON_33")]
        ASH_REASON_33 = 33 ,
        [Description("ASH_REASON_34")]
        ASH_REASON_34 = 34 ,
        [Description("ASH_REASON_35")]
        ASH_REASON_35 = 35 ,
        [Description("ASH_REASON_36")]
        ASH_REASON_36 = 36 ,
        [Description("ASH_REASON_37")]
        ASH_REASON_37 = 37 ,
        [Description("ASH_REASON_40")]
        ASH_REASON_40 = 40 ,
        [Description("ASH_REASON_41")]
        ASH_REASON_41 = 41 ,
        [Description("ASH_REASON_42")]
        ASH_REASON_42 = 42 ,
        [Description("ASH_REASON_43")]
        ASH_REASON_43 = 43 ,
        [Description("ASH_REASON_44")]
        ASH_REASON_44 = 44 ,
        [Description("ASH_REASON_45")]
        ASH_REASON_45 = 45 ,
        [Description("ASH_REASON_46")]
        ASH_REASON_46 = 46 ,
        [Description("ASH_REASON_47")]
        ASH_REASON_47 = 47 ,
        [Description("ASH_REASON_50")]
        ASH_REASON_50 = 50 ,
        [Description("ASH_REASON_51")]
        ASH_REASON_51 = 51 ,
        [Description("ASH_REASON_52")]
        ASH_REASON_52 = 52 ,
        [Description("ASH_REASON_53")]
        ASH_REASON_53 = 53 ,
        [Description("ASH_REASON_54")]
        ASH_REASON_54 = 54 ,
        [Description("ASH_REASON_55")]
        ASH_REASON_55 = 55 ,
        [Description("ASH_REASON_56")]
        ASH_REASON_56 = 56 ,
        [Description("ASH_REASON_57")]
        ASH_REASON_57 = 57 ,
        [Description("ASH_REASON_60")]
        ASH_REASON_60 = 60 ,
        [Description("ASH_REASON_61")]
        ASH_REASON_61 = 61 ,
        [Description("ASH_REASON_62")]
        ASH_REASON_62 = 62 ,
        [Description("ASH_REASON_63")]
        ASH_REASON_63 = 63 ,
        [Description("ASH_REASON_64")]
        ASH_REASON_64 = 64 ,
        [Description("ASH_REASON_65")]
        ASH_REASON_65 = 65 ,
        [Description("ASH_REASON_66")]
        ASH_REASON_66 = 66 ,
        /// <summary>
        /// Highest member at 67, so any stored value above 67, or below -1, is undefined.
        /// </summary>
        [Description("ASH_REASON_67")]
        ASH_REASON_67 = 67 
    };
}
