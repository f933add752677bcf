// Replacement for the vendor's GMPSmartDLL wrapper (P/Invoke calls into the native library that
// drives the fiscal register): the calls the Sybeno Turkey plugin makes, answered by the
// in-process FiscalDevice kept for each interface.
using System;
using System.Linq;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal static class GMPSmartDLL
    {
        public static void SetIniFilePath(string path)
        {
            lock (FiscalDevice.Sync) FiscalDevice.IniFilePath = path;
        }

        /// <summary>The interface list is kept in memory for the process, not written to this file.</summary>
        public static void SetXmlFilePath(string path)
        {
            lock (FiscalDevice.Sync) FiscalDevice.XmlFilePath = path;
        }

        public static uint FP3_GetInterfaceHandleList(uint[] buffer, uint length)
        {
            lock (FiscalDevice.Sync)
            {
                var handles = FiscalDevice.Interfaces.Keys.OrderBy(h => h).ToArray();
                for (int i = 0; i < handles.Length && i < length; i++)
                    buffer[i] = handles[i];
                return (uint)handles.Length;
            }
        }

        /// <summary>Removing an interface that is not there changes nothing and succeeds.</summary>
        public static uint FP3_RemoveInterfaceByID(string id)
        {
            lock (FiscalDevice.Sync)
            {
                foreach (var handle in FiscalDevice.Interfaces.Where(i => i.Value.Id == id).Select(i => i.Key).ToList())
                    FiscalDevice.Interfaces.Remove(handle);
                return 0;
            }
        }

        /// <summary>Opens a ticket; the register holds one open ticket at a time.</summary>
        public static uint FP3_Start(uint iface, ref ulong tranHandle, byte isBackground, byte[] uniqueId, int uniqueIdLen, byte[] uniqueIdSign, int uniqueIdSignLen, byte[] userData, int userDataLen, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return FiscalDevice.Code(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                if (!device.Paired)
                    return FiscalDevice.Code(EReturnCode.GMP_EXT_TRAN_RCD_PAIRING_NEEDED);
                if (device.Open.Count > 0)
                    return FiscalDevice.Code(EReturnCode.GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE);
                tranHandle = device.StartTicket();
                if (uniqueId != null)
                    GenerateUniqueID(uniqueId);
                return 0;
            }
        }

        public static uint FP3_OptionFlags(uint iface, ulong tranHandle, ref ulong flags, ulong flagsToSet, ulong flagsToClear, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out _, out var open);
                if (rc != 0)
                    return rc;
                open.Flags = (open.Flags | flagsToSet) & ~flagsToClear;
                flags = open.Flags;
                return 0;
            }
        }

        /// <summary>The header goes first: once items are on the ticket it cannot change.</summary>
        public static uint FP3_TicketHeader(uint iface, ulong tranHandle, TTicketType type, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out _, out var open);
                if (rc != 0)
                    return rc;
                if (open.Ticket.numberOfItemsInThis > 0)
                    return FiscalDevice.Code(EReturnCode.GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE);
                open.Ticket.ticketType = type;
                return 0;
            }
        }

        /// <summary>Prints the fiscal footer and books the ticket; a sale must be fully paid first.</summary>
        public static uint FP3_PrintMF(uint iface, ulong tranHandle, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out var device, out var open);
                if (rc != 0)
                    return rc;
                if (open.Ticket.numberOfItemsInThis > 0 && FiscalDevice.Remaining(open.Ticket) > 0)
                    return FiscalDevice.Code(EReturnCode.GMP_EXT_TRAN_RCD_TICKET_NOT_PAID);
                open.Printed = true;
                device.DailyTotal += open.Ticket.TotalReceiptPayment;
                device.Last = FiscalDevice.Copy(open.Ticket);
                device.Closed.Add(device.Last);
                return 0;
            }
        }

        public static uint FP3_Close(uint iface, ulong tranHandle, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out var device, out _);
                if (rc != 0)
                    return rc;
                device.Open.Remove(tranHandle);
                return 0;
            }
        }

        /// <summary>
        /// Prints nothing in this stub and only checks the handle; the register behind the vendor
        /// library prints the totals and payments.
        /// </summary>
        public static uint FP3_PrintTotalsAndPayments(uint iface, ulong tranHandle, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                return FiscalDevice.TryGetOpen(iface, tranHandle, out _, out _);
            }
        }

        /// <summary>
        /// Likewise prints nothing in this stub; only the handle is checked.
        /// </summary>
        public static uint FP3_PrintBeforeMF(uint iface, ulong tranHandle, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                return FiscalDevice.TryGetOpen(iface, tranHandle, out _, out _);
            }
        }

        public static uint FP3_IsGmpPairingDone(uint iface)
        {
            lock (FiscalDevice.Sync)
            {
                return FiscalDevice.TryGet(iface, out var device) && device.Paired ? 1U : 0U;
            }
        }

        /// <summary>Fills the buffer with a new hexadecimal id, NUL-terminated.</summary>
        public static void GenerateUniqueID(byte[] buffer)
        {
            var id = Guid.NewGuid().ToString("N").ToUpperInvariant();
            for (int i = 0; i < buffer.Length - 1; i++)
                buffer[i] = (byte)id[i % id.Length];
            buffer[buffer.Length - 1] = 0;
        }

        public static void GetErrorMessage(uint code, byte[] buffer)
        {
            var text = System.Text.Encoding.UTF8.GetBytes(FiscalDevice.ErrorText(code));
            Array.Copy(text, buffer, Math.Min(text.Length, buffer.Length - 1));
        }
    }
}
