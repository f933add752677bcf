/*
 * Names the message codes, each tagged with a Description string that
 * MessageCodeExt.GetDescription reads by reflection to give its lower camel-case text form, such
 * as walletInquiry for WALLET_INQUIRY.
 */
using System;
using System.ComponentModel;

namespace GarvoTo.Enum
{
    public enum MessageCode
    {
        [Description("void")]
        VOID,
        [Description("refund")]
        REFUND,
        [Description("inquiry")]
        INQUIRY,
        [Description("purchase")]
        PURCHASE,
        [Description("walletInquiry")]
        WALLET_INQUIRY,
        [Description("payment")]
        PAYMENT,
        [Description("voidRefund")]
        VOID_REFUND,
        [Description("defaultWallet")]
        DEFAULT_WALLET
    }
}
