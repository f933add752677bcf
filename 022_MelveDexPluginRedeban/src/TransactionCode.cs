/*
 * Numeric Redeban transaction codes from 0 to 12, covering purchase, cash advance, void, bond,
 * points and miles operations, private-card payment and unified-flow start.
 */
namespace MelveDex.Plugin.Redeban
{
    enum TransactionCode
    {
      StandardPurchase = 0,
      PurchaseWithReferenceExitoMobile = 1,
      WithdrawalCashAdvance = 2,
      RedemptionLifeMiles = 3,
      Void = 4,
      EnableBond = 5,
      RedeemBond = 6,
      ReloadBond = 7,
      RedemptionPuntosColombia = 8,
      LoadLifeMiles = 9,
      LoadPuntosColombia = 10,
      PaymentWithPrivateCard = 11,
      UnifiedFlowInit = 12
    }
}
