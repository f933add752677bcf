/*
 * Throws a chosen exception when given one of a set of exact decimal amounts, so a caller can
 * trigger a specific failure just by the amount it passes. Amounts 101.01 to 101.10 raise EFT
 * errors and 102.01 to 102.12 raise external accessory (EA) errors; every other amount returns
 * normally. No state is kept, so the check can be called any number of times in any order.
 */
using System;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Mock {
  using static EFTException.EFTErrorCode;
  using static EAException.EAErrorCode;


  /// <summary>
  /// Static and internal, so it is used through the class name only within this assembly.
  /// </summary>
  internal static class ErrorCodes {
    /// <summary>
    /// Cases compare decimal values, not their written form, so 101.1m matches the 101.10m case and
    /// 101.010m matches 101.01m. Amounts with more significant digits, such as 101.011m, and any
    /// negative or zero amount fall through to the default. The amount is placed in each exception
    /// message so the thrown error can be traced to the input.
    /// </summary>
    public static void CheckAmountForExceptionHandling(decimal amount) {
      switch (amount) {
        // EFT Exceptions
        case 101.01m:
          throw new EFTException(InvalidOperation, $"EFTException thrown for amount {amount}");
        case 101.02m:
          // This is the only case that carries an inner ArgumentException, named with
          // ParamName.TotalAmount.
          throw new EFTException(RequestArgumentError, $"EFTException thrown for amount {amount}", new ArgumentException("Amount exception thrown", ParamName.TotalAmount.ToString()));
        case 101.03m:
          throw new EFTException(HostConnection, $"EFTException thrown for amount {amount}");
        case 101.04m:
          throw new EFTException(SessionAlreadyStarted, $"EFTException thrown for amount {amount}");
        case 101.05m:
          throw new EFTException(Timeout, $"EFTException thrown for amount {amount}");
        case 101.06m:
          throw new EFTException(UnableToProcessRequest, $"EFTException thrown for amount {amount}");
        case 101.07m:
          // Uses EFTArgumentException rather than EFTException, passing ParamName.TotalAmount
          // directly instead of wrapping an inner ArgumentException as in the 101.02 case.
          throw new EFTArgumentException(RequestArgumentError, ParamName.TotalAmount, $"ArgumentException thrown for amount {amount}");
        case 101.08m:
          throw new EFTException(DataMissing, $"ArgumentException thrown for amount {amount}");
        case 101.09m:
          throw new EFTException(UnexpectedDataReceived, $"ArgumentException thrown for amount {amount}");
        case 101.10m:
          throw new EFTException(CorruptedDataReceived, $"ArgumentException thrown for amount {amount}");

      // EA Exceptions
        case 102.01m:
          // Second block: same pattern, with EA error codes in place of EFT ones.
          throw new EAException(UnknownEAManagementType, $"EAException thrown for amount {amount}");
        case 102.02m:
          throw new EAException(TerminalNotFound, $"EAException thrown for amount {amount}");
        case 102.03m:
          throw new EAException(MissingInformation, $"EAException thrown for amount {amount}");
        case 102.04m:
          throw new EAException(DeviceIsBusy, $"EAException thrown for amount {amount}");
        case 102.05m:
          throw new EAException(CouldNotParseData, $"EAException thrown for amount {amount}");
        case 102.06m:
          throw new EAException(FailedToConnect, $"EAException thrown for amount {amount}");
        case 102.07m:
          throw new EAException(Authentication, $"EAException thrown for amount {amount}");
        case 102.08m:
          throw new EAException(CommunicationFailure, $"EAException thrown for amount {amount}");
        case 102.09m:
          throw new EAException(CouldNotConnectWithHostThroughTerminal, $"EAException thrown for amount {amount}");
        case 102.10m:
          throw new EAException(SessionInProgress, $"EAException thrown for amount {amount}");
        case 102.11m:
          throw new EAException(PairingCodeMismatch, $"EAException thrown for amount {amount}");
        case 102.12m:
          throw new EAException(ConfigurationError, $"EAException thrown for amount {amount}");
      // Ok for everything else
        default:
          // Reached for any amount not listed above; the method returns without throwing, so
          // processing carries on.
          break;
      }
    }
  }
}
