/*
 * Turns any caught exception into a thrown one of a known kind. Engine exceptions with an error
 * code are rebuilt with the code appended to their message, argument exceptions are rethrown as
 * new argument exceptions, and anything else is wrapped in an EngineException. Every path throws,
 * so the EngineException return type only lets callers write "throw HandleBasicException(...)",
 * and that outer throw is never reached.
 */
using System;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelraRen.Core;

namespace MelraRen.Core
{
        public static class ExceptionHandler
        {
                public static EngineException HandleBasicException(Exception ex)
                {
                        if (ex is EngineException)
                        {
                                if (ex is EFTException eftException)
                                {
                                        // Example: message "Declined" with code C becomes
                                        // "Declined [C]", keeping the inner exception. Passing the
                                        // rebuilt exception through again appends a second tag.
                                        var message = eftException.Message + " [" + eftException.ErrorCode.ToString() + "]";
                                        var e = new EFTException(eftException.ErrorCode, message, eftException.InnerException);
                                        throw e;
                                }

                                if (ex is EAException eaException)
                                {
                                        var message = eaException.Message + " [" + eaException.ErrorCode.ToString() + "]";
                                        var e = new EAException(eaException.ErrorCode, message, eaException.InnerException);
                                        throw e;
                                }

                                if (ex is ServiceException serviceException)
                                {
                                        var message = serviceException.Message + " [" + serviceException.ErrorCode.ToString() + "]";
                                        var e = new ServiceException(serviceException.ErrorCode, message, serviceException.InnerException);
                                        throw e;
                                }

                                // Any other EngineException is rethrown as the same object, with
                                // no code tag.
                                throw (EngineException)ex;
                        }
                        else if (ex is ArgumentException)
                        {
                                var message = ex.Message;
                                // Only the message carries over; the inner exception is dropped.
                                var e = new ArgumentException(message);
                                throw e;
                        }
                        else { throw new EngineException("Unexpected error occurred", ex); }
                }

                public static EngineException HandleException(AggregateException ex)
                {
                        // Unwraps one level only. If InnerException is null, neither type test
                        // matches, so the caller gets EngineException("Unexpected error occurred")
                        // with no inner exception.
                        throw HandleBasicException(ex.InnerException);
                }
        }
}
