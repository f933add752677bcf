namespace MelveDex.Plugin.PrisaRex.Responses
{
    /// <summary>
    /// A row of a provider bill, used in report output. It has no JSON attributes, so it relies on
    /// how property names are mapped by whatever deserialises it.
    /// </summary>
    public class BillTransaction
    {
        /// <summary>
        /// The end time of the transaction, shown as a string in the same form as TransCreateTime
        /// below.
        /// </summary>
        public string TransEndTime { get; set; }
        /// <summary>
        /// 订单下单时间(格式yyyy-MM-dd HH:mm:ss)
        /// </summary>
        public string TransCreateTime { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string MerchantNo { get; set; }
        /// <summary>
        /// 商户名称
        /// </summary>
        public string MerchantName { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public string StoreNo { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string StoreName { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string TerminalSn { get; set; }
        /// <summary>
        /// 行业方订单号
        /// </summary>
        public string TransNo { get; set; }
        /// <summary>
        /// 原行业方订单号
        /// </summary>
        public string OrigTransNo { get; set; }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string MerchanantOrderNo { get; set; }
        /// <summary>
        /// 支付渠道订单号。便于机构内部对帐
        /// </summary>
        public string PayChannelTransNo { get; set; }
        /// <summary>
        /// 支付渠道：ALIPAY支付宝，WEIXIN微信，YUE会员储值，GUEST_PAY费率计算
        /// </summary>
        public string PayMethodId { get; set; }
        /// <summary>
        /// 支付场景：NATIVE： 被扫，示码；JSAPI:微信小程序/公众号支付；JSTAPI:支付宝小程序/公众号支付
        /// </summary>
        public string PayScenario { get; set; }
        /// <summary>
        /// 交易类型：1：消费，2：退款，3：取消，4：查询，5：反扫，6：原行业方订单撤销，7：发红包，8：充值，10：发耗蓝积分，11：发耗黄积分，12：发储值，13：补价差，14:发现金券
        /// </summary>
        public string TransType { get; set; }
        /// <summary>
        /// 用户账户标识。如微信openid
        /// </summary>
        public string PayUserAccount { get; set; }
        /// <summary>
        /// 币种。currency标准编码参考ISO-4217 示例:￥: CNY
        /// </summary>
        public string PriceCurreny { get; set; }
        /// <summary>
        /// 交易金额，单位：元。精确到小数点后2位。
        /// </summary>
        public string TransAmount { get; set; }
        /// <summary>
        /// 金额优惠接口
        /// </summary>
        public string DiscountBmopc { get; set; }
        /// <summary>
        /// 股权优惠接口
        /// </summary>
        public string DiscountBpc { get; set; }
        /// <summary>
        /// 交易手续费。单位：元，精确到小数点后2位。
        /// </summary>
        public string TransFee { get; set; }
        /// <summary>
        /// 交易费率
        /// </summary>
        public string TransRate { get; set; }
        /// <summary>
        /// 清算金额
        /// </summary>
        public string SettlementAmount { get; set; }
        /// <summary>
        /// 订单描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 订单附加数据
        /// </summary>
        public string Attach { get; set; }
        /// <summary>
        /// 订单总金额
        /// </summary>
        public string OrderAmount { get; set; }
        /// <summary>
        /// 发票金额
        /// </summary>
        public string VatAmount { get; set; }
        /// <summary>
        /// 支付手续费，单位：元，精确到小数点后2位
        /// </summary>
        public string TransFeeC { get; set; }
        /// <summary>
        /// 渠道商户号
        /// </summary>
        public string PayChannelMerchantNo { get; set; }
        /// <summary>
        /// 渠道门店号
        /// </summary>
        public string PayChannelTerminalNo { get; set; }
        /// <summary>
        /// 业务流程号、交易指令号、商户跳转外部系统切勿提交的交易组织流水
        /// </summary>
        public string RefNo { get; set; }
    }
}
