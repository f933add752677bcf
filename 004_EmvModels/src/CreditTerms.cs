/*
 * Credit-term codes 0, 1, 2, 3, 6 and 8, so 4, 5 and 7 have no member. Each Description is
 * "CreditTerms" plus the value, except for DEFAULT.
 */
using System.ComponentModel;

namespace EmvModels
{
    public enum CreditTerms
    {
        [Description("DefultValue")]
        DEFAULT = 0,
        [Description("CreditTerms1")]
        Regular_1 = 1,
        [Description("CreditTerms2")]
        SpecialCredit_2 = 2,
        [Description("CreditTerms3")]
        DirectDebit_3 = 3,
        [Description("CreditTerms6")]
        Credit_6 = 6,
        [Description("CreditTerms8")]
        Paymnets_8 = 8
        
    };
}
