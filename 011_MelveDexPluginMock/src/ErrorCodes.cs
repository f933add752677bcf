using System;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Mock {
  using static EFTException.EFTErrorCode;
  using static EAException.EAErrorCode;


  /// <summary>
  /// Maps chosen test amounts to exceptions so that callers can exercise their error handling.
  /// Matching uses decimal equality, which ignores trailing zeros, so 101.1m also hits the 101.10m
  /// case.
  /// </summary>
  internal static class ErrorCodes {
    /// <summary>
    /// Returns normally for every amount not listed, including zero and negative values. It throws
    /// only for 101.01 to 101.10 (EFT errors) and 102.01 to 102.12 (EA errors).
    /// </summary>
    public static void CheckAmountForExceptionHandling(decimal amount) {
      switch (amount) {
        // EFT Exceptions
        case 101.01m:
          throw new EFTException(GeneralError, $"EFTException thrown for amount {amount}");
        case 101.02m:
          // This is the only case that carries an inner ArgumentException, named with
          // ParamName.Amount.
          throw new EFTException(InvalidArgument, $"EFTException thrown for amount {amount}", new ArgumentException("Amount exception thrown", ParamName.Amount.ToString()));
        case 101.03m:
          throw new EFTException(DeviceNotConnected, $"EFTException thrown for amount {amount}");
        case 101.04m:
          throw new EFTException(DeviceBusy, $"EFTException thrown for amount {amount}");
        case 101.05m:
          throw new EFTException(Timeout, $"EFTException thrown for amount {amount}");
        case 101.06m:
          throw new EFTException(Cancelled, $"EFTException thrown for amount {amount}");
        case 101.07m:
          // Unlike 101.02, this throws the EFTArgumentException type itself instead of wrapping an
          // inner exception.
          throw new EFTArgumentException(InvalidArgument, ParamName.Amount, $"ArgumentException thrown for amount {amount}");
        case 101.08m:
          throw new EFTException(MissingArgument, $"ArgumentException thrown for amount {amount}");
        case 101.09m:
          throw new EFTException(OutOfRange, $"ArgumentException thrown for amount {amount}");
        case 101.10m:
          throw new EFTException(InvalidFormat, $"ArgumentException thrown for amount {amount}");

      // EA Exceptions
        case 102.01m:
          throw new EAException(EAErrorUnknown, $"EAException thrown for amount {amount}");
        case 102.02m:
          throw new EAException(EADeviceNotFound, $"EAException thrown for amount {amount}");
        case 102.03m:
          throw new EAException(EAErrorLineItemNotFound, $"EAException thrown for amount {amount}");
        case 102.04m:
          throw new EAException(EAErrorLineItemCountLow, $"EAException thrown for amount {amount}");
        case 102.05m:
          throw new EAException(EAErrorLineItemReadOnly, $"EAException thrown for amount {amount}");
        case 102.06m:
          throw new EAException(EAErrorPaymentAmountNonDue, $"EAException thrown for amount {amount}");
        case 102.07m:
          throw new EAException(EAErrorPaymentAmountOver, $"EAException thrown for amount {amount}");
        case 102.08m:
          throw new EAException(EAErrorPaymentAmountUnder, $"EAException thrown for amount {amount}");
        case 102.09m:
          throw new EAException(EAErrorDeviceReportedError, $"EAException thrown for amount {amount}");
        case 102.10m:
          throw new EAException(EAErrorTransactionInProgress, $"EAException thrown for amount {amount}");
        case 102.11m:
          throw new EAException(EAErrorMaxWheelDropPayments, $"EAException thrown for amount {amount}");
        case 102.12m:
          throw new EAException(EAErrorTenderNotActive, $"EAException thrown for amount {amount}");
      // Ok for everything else
        default:
          break;
      }
    }
  }
}
