/*
 * Inspects an accessory-management object and reports the capability interfaces and feature flags
 * it offers as a list of InterfaceTypes. The object itself is tested first, then the printer and
 * line-items service objects it hands out. After that come the EFT object from GetEFT and its
 * IPayFeatureFlag properties, where each true flag adds one entry. Entries follow the order of the
 * checks, each at most once per call. The whole scan runs in a Task.Run task, and the list is
 * returned only after that task finishes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Core
{
    public class InterfaceService
    {
        /// <summary>
        /// Precondition: eam must implement IEAManagement, and its GetEFT result must implement
        /// IPayFeatureFlag, because both are cast directly below. A failed cast throws
        /// InvalidCastException and faults the returned task. Example: an object implementing only
        /// IEAManagement and IPair, whose EFT implements IPED and IPayFeatureFlag with only
        /// IsTipOnTerminal true, yields EAManagement, Pair, PED, TipOnTerminal.
        /// </summary>
        public static async Task<List<InterfaceTypes>> GetTypesAsync(object eam)
        {
            // Filled only inside the task; awaiting it before returning means the caller gets the
            // finished list.
            var types = new List<InterfaceTypes>();

            await Task.Run(() =>
            {
                if (eam is IEAManagement)
                {
                    types.Add(InterfaceTypes.EAManagement);
                }

                if (eam is IBarcodeReader)
                {
                    types.Add(InterfaceTypes.BarcodeReader);
                }

                if (eam is IPrinter)
                {
                    types.Add(InterfaceTypes.Printer);

                    // Printer sub-capabilities are read from the service object GetPrinterService
                    // returns, not from eam itself, and only when eam is an IPrinter.
                    var printerService = ((IPrinter)eam).GetPrinterService();

                    if (printerService is IBitmapPrinting)
                    {
                        types.Add(InterfaceTypes.BitmapPrinting);
                    }

                    if (printerService is ILineFeedPrinting)
                    {
                        types.Add(InterfaceTypes.LineFeedPrinting);
                    }

                    if (printerService is IPrinterFontHandle)
                    {
                        types.Add(InterfaceTypes.PrinterFontHandle);
                    }

                    if (printerService is IReceiptPrinting)
                    {
                        types.Add(InterfaceTypes.ReceiptPrinting);
                    }

                    if (printerService is ITextPrinting)
                    {
                        types.Add(InterfaceTypes.TextPrinting);
                    }

                    // ReprintLast and ReprintReceipt are reported only together with Reprint. A
                    // service implementing IReprintLast without IReprint adds neither.
                    if (printerService is IReprint)
                    {
                        types.Add(InterfaceTypes.Reprint);

                        if (printerService is IReprintLast)
                        {
                            types.Add(InterfaceTypes.ReprintLast);
                        }

                        if (printerService is IReprintReceipt)
                        {
                            types.Add(InterfaceTypes.ReprintReceipt);
                        }
                    }
                }

                if (eam is IExternalConfiguration)
                {
                    types.Add(InterfaceTypes.ExternalConfiguration);
                }

                if (eam is ILineItems)
                {
                    types.Add(InterfaceTypes.LineItems);

                    // As in the printer branch, line-items sub-capabilities are checked on the
                    // returned service object.
                    var lineItemsService = ((ILineItems)eam).GetLineItemsService();

                    if (lineItemsService is ILineItemsManagement)
                    {
                        types.Add(InterfaceTypes.LineItemsManagement);
                    }

                    if (lineItemsService is ILineItemsDisplay)
                    {
                        types.Add(InterfaceTypes.LineItemsDisplay);
                    }
                }

                // The three pairing checks are independent, so an object can report any
                // combination of Pair, PairOnPOS and PairOnTerminal.
                if (eam is IPair)
                {
                    types.Add(InterfaceTypes.Pair);
                }

                if (eam is IPairOnPOS)
                {
                    types.Add(InterfaceTypes.PairOnPOS);
                }

                if (eam is IPairOnTerminal)
                {
                    types.Add(InterfaceTypes.PairOnTerminal);
                }

                if (eam is IMobile)
                {
                    types.Add(InterfaceTypes.Mobile);
                }

                if (eam is IProperties)
                {
                    types.Add(InterfaceTypes.Properties);
                }

                if (eam is IReader)
                {
                    types.Add(InterfaceTypes.Reader);
                }

                if (eam is ICaptureCustomerData)
                {
                    types.Add(InterfaceTypes.CaptureCustomerData);
                }

                // This interface comes from the Domain.EAM namespace, unlike the
                // accessory-management interfaces above.
                if (eam is Domain.EAM.IDisplayOnTerminalScreen)
                {
                    types.Add(InterfaceTypes.DisplayOnTerminalScreen);
                }

                // From here on, capabilities come from the EFT object; this cast is unconditional,
                // unlike the is checks above.
                var eft = ((IEAManagement)eam).GetEFT();

                if (eft is Domain.EFT.IPED)
                {
                    types.Add(InterfaceTypes.PED);
                }

                if (eft is Domain.EFT.IPIS)
                {
                    types.Add(InterfaceTypes.PIS);
                }

                if (eft is Domain.EFT.ISession)
                {
                    types.Add(InterfaceTypes.Session);
                }

                if (eft is Domain.EFT.ICancel)
                {
                    types.Add(InterfaceTypes.Cancel);
                }

                if (eft is Domain.EFT.IGetTransaction)
                {
                    types.Add(InterfaceTypes.GetTransaction);
                }

                if (eft is Domain.EFT.IOfflineEFT)
                {
                    types.Add(InterfaceTypes.OfflineEFT);
                }

                if (eft is Domain.EFT.IAdditionalData)
                {
                    types.Add(InterfaceTypes.AdditionalData);
                }

                if (eft is Domain.EFT.ICardData)
                {
                    types.Add(InterfaceTypes.CardData);
                }

                if (eft is Domain.EFT.ISignature)
                {
                    types.Add(InterfaceTypes.Signature);
                }

                if (eft is Domain.EFT.ICardVerification)
                {
                    types.Add(InterfaceTypes.CardVerification);
                }

                if (eft is Domain.EFT.ISignatureVerification)
                {
                    types.Add(InterfaceTypes.SignatureVerification);
                }

                if (eft is Domain.EFT.IVoiceAuthentication)
                {
                    types.Add(InterfaceTypes.VoiceAuthentication);
                }

                if (eft is Domain.EFT.IAmountConfirmation)
                {
                    types.Add(InterfaceTypes.AmountConfirmation);
                }

                if (eft is Domain.EFT.IVerification)
                {
                    types.Add(InterfaceTypes.Verification);
                }

                // UpdatePreAuth and CancelPreAuth are nested under IPreAuth in the same way as the
                // reprint types.
                if (eft is Domain.EFT.IPreAuth)
                {
                    types.Add(InterfaceTypes.PreAuth);

                    if (eft is Domain.EFT.IUpdatePreAuth)
                    {
                        types.Add(InterfaceTypes.UpdatePreAuth);
                    }

                    if (eft is Domain.EFT.ICancelPreAuth)
                    {
                        types.Add(InterfaceTypes.CancelPreAuth);
                    }
                }

                if (eft is Domain.EFT.IGiftCard)
                {
                    types.Add(InterfaceTypes.GiftCard);
                }

                if (eft is Domain.EFT.IQR)
                {
                    types.Add(InterfaceTypes.QR);
                }

                if (eft is Domain.EFT.IInstallments)
                {
                    types.Add(InterfaceTypes.Installments);
                }

                if (eft is Domain.EFT.IReport)
                {
                    types.Add(InterfaceTypes.Report);
                }

                // ECOM is also tested on the EFT object, although its interface lives in
                // Domain.ECOM.
                if (eft is Domain.ECOM.IECOM)
                {
                    types.Add(InterfaceTypes.ECOM);
                }

                if (eft is Domain.EFT.Token.IStoredCredential)
                {
                    types.Add(InterfaceTypes.StoredCredential);
                }

                // Feature flags are property values read at run time rather than interfaces, so
                // the same EFT type can report different sets. Each true flag adds one entry, and
                // eft must implement IPayFeatureFlag or this first cast throws.
                if (((Domain.EFT.IPayFeatureFlag)eft).IsCashbackFromPOS) { types.Add(InterfaceTypes.CashbackFromPOS); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsCashbackOnTerminal) { types.Add(InterfaceTypes.CashbackOnTerminal); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsManualEntryFromPOS) { types.Add(InterfaceTypes.ManualEntryFromPOS); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsMOTOFromPOS) { types.Add(InterfaceTypes.MOTOFromPOS); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsProductLevelBlocking) { types.Add(InterfaceTypes.ProductLevelBlocking); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsReceiptInResponse) { types.Add(InterfaceTypes.ReceiptInResponse); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsReferencedRefund) { types.Add(InterfaceTypes.ReferencedRefund); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsStandaloneRefund) { types.Add(InterfaceTypes.StandaloneRefund); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsSurchargeFromPOS) { types.Add(InterfaceTypes.SurchargeFromPOS); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsTaxFromPOS) { types.Add(InterfaceTypes.TaxFromPOS); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsTipFromPOS) { types.Add(InterfaceTypes.TipFromPOS); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsTipOnTerminal) { types.Add(InterfaceTypes.TipOnTerminal); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsTokenEFT) { types.Add(InterfaceTypes.TokenEFT); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsTokenInResponse) { types.Add(InterfaceTypes.TokenInResponse); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsVoidAny) { types.Add(InterfaceTypes.VoidAny); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsVoucher) { types.Add(InterfaceTypes.Voucher); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsVoidHandledAsRefund) { types.Add(InterfaceTypes.VoidHandledAsRefund); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsForceFlagPossible) { types.Add(InterfaceTypes.ForceFlagPossible); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsInstallmentFromPOS) { types.Add(InterfaceTypes.InstallmentFromPOS); }
                if (((Domain.EFT.IPayFeatureFlag)eft).IsInstallmentFromPED) { types.Add(InterfaceTypes.InstallmentFromPED); }
            });

            return types;
        }
    }
}
