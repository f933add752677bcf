// Replacement for the vendor's Json_GMPSmartDLL wrapper (the structured calls of the native
// library that drives the fiscal register): the calls the Sybeno Turkey plugin makes, answered
// by the in-process FiscalDevice kept for each interface, computed from the request and the
// ticket the register holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal static class Json_GMPSmartDLL
    {
        private static uint Ok => 0;

        private static uint Err(EReturnCode code) => (uint)code;

        /// <summary>Creates the interface for a port id; an id already there keeps its register.</summary>
        public static uint FP3_CreateInterface(ref uint iface, string id, ushort isDefault, ST_INTERFACE_XML_DATA xml)
        {
            lock (FiscalDevice.Sync)
            {
                var existing = FiscalDevice.Interfaces.Values.FirstOrDefault(d => d.Id == id);
                if (existing != null)
                {
                    existing.Xml = FiscalDevice.Copy(xml);
                    iface = existing.Handle;
                    return Ok;
                }
                var device = new FiscalDevice { Handle = FiscalDevice.NewInterfaceHandle(), Id = id, Xml = FiscalDevice.Copy(xml) };
                FiscalDevice.Interfaces[device.Handle] = device;
                iface = device.Handle;
                return Ok;
            }
        }

        public static uint FP3_GetInterfaceXmlDataByHandle(uint iface, ref ST_INTERFACE_XML_DATA xml)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                xml = FiscalDevice.Copy(device.Xml);
                return Ok;
            }
        }

        public static uint FP3_UpdateInterfaceXmlDataByHandle(uint iface, ref ST_INTERFACE_XML_DATA xml)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                device.Xml = FiscalDevice.Copy(xml);
                return Ok;
            }
        }

        public static uint FP3_Echo(uint iface, ref ST_ECHO echo, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                if (!device.Paired)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_PAIRING_NEEDED);
                // Date and time come from the host clock in this stub, while the real call reports
                // the register's own clock.
                echo.ecrDate = DateTime.Now.ToString("dd.MM.yy");
                echo.ecrTime = DateTime.Now.ToString("HH:mm:ss");
                return Ok;
            }
        }

        public static uint FP3_StartPairingInit(uint iface, ref ST_GMP_PAIR pair, ref ST_GMP_PAIR_RESP response, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                if (string.IsNullOrEmpty(pair.szProcDate) || string.IsNullOrEmpty(pair.szProcTime))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                // Any request with a date and time pairs in this stub. Brand and serial number are
                // fixed values built from the handle, not read from a device.
                device.Paired = true;
                response.szEcrBrand = "OKC";
                response.szEcrSerialNumber = "OKC" + device.Handle.ToString("D8");
                return Ok;
            }
        }

        /// <summary>
        /// The item's command as the register takes it in FP3_MultipleCommand: a two-byte length
        /// and the item. Returns the command's size, or 0 when it does not fit.
        /// </summary>
        public static int prepare_ItemSale(byte[] buffer, int bufferLen, ref ST_ITEM item)
        {
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(item));
            if (body.Length + 2 > bufferLen || body.Length > ushort.MaxValue)
                return 0;
            buffer[0] = (byte)(body.Length >> 8);
            buffer[1] = (byte)body.Length;
            Array.Copy(body, 0, buffer, 2, body.Length);
            return body.Length + 2;
        }

        /// <summary>
        /// Runs the item commands of the buffer on the ticket (opening one when no handle is
        /// given), one return code per command; an item whose department is not defined is refused.
        /// </summary>
        public static uint FP3_MultipleCommand(uint iface, ref ulong tranHandle, ref ST_MULTIPLE_RETURN_CODE[] returnCodes, ref ushort totalExecuted, byte[] buffer, ushort bufferLen, ref ST_TICKET ticket, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                if (!device.Paired)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_PAIRING_NEEDED);
                if (tranHandle == 0)
                {
                    if (device.Open.Count > 0)
                        return Err(EReturnCode.GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE);
                    tranHandle = device.StartTicket();
                }
                if (!device.Open.TryGetValue(tranHandle, out var open))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_TRANSACTION_HANDLE);

                int executed = 0;
                int offset = 0;
                var items = open.Ticket.SaleInfo.ToList();
                while (offset + 2 <= bufferLen && executed < totalExecuted && executed < returnCodes.Length)
                {
                    int len = (buffer[offset] << 8) | buffer[offset + 1];
                    if (len == 0 || offset + 2 + len > bufferLen)
                        break;
                    var item = JsonConvert.DeserializeObject<ST_ITEM>(Encoding.UTF8.GetString(buffer, offset + 2, len));
                    offset += 2 + len;
                    uint rc = Ok;
                    if (item.deptIndex >= device.Departments.Count || item.count == 0)
                    {
                        rc = Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                    }
                    else
                    {
                        long line = (long)item.amount * item.count;
                        if (item.promotion != null && item.promotion.type == (byte)EItemPromotionType.ITEM_PROMOTION_DISCOUNT)
                            line -= item.promotion.amount;
                        else if (item.promotion != null && item.promotion.type == (byte)EItemPromotionType.ITEM_PROMOTION_INCREASE)
                            line += item.promotion.amount;
                        if (line < 0)
                        {
                            rc = Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                        }
                        else
                        {
                            items.Add(item);
                            open.Ticket.TotalReceiptAmount += (uint)line;
                        }
                    }
                    returnCodes[executed] = new ST_MULTIPLE_RETURN_CODE { indexOfSubCommand = (ushort)executed, retcode = rc };
                    executed++;
                }
                open.Ticket.SaleInfo = items.ToArray();
                open.Ticket.numberOfItemsInThis = items.Count(i => !i.voided);
                totalExecuted = (ushort)executed;
                ticket = FiscalDevice.Copy(open.Ticket);
                return Ok;
            }
        }

        /// <summary>A discount on one item line, by its index on the ticket.</summary>
        public static uint FP3_Minus(uint iface, ulong tranHandle, int amount, string description, ref ST_TICKET ticket, ushort itemIndex, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out _, out var open);
                if (rc != 0)
                    return rc;
                if (itemIndex >= open.Ticket.SaleInfo.Length || open.Ticket.SaleInfo[itemIndex].voided || amount <= 0)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                var item = open.Ticket.SaleInfo[itemIndex];
                if ((long)amount > (long)item.amount * item.count || (uint)amount > open.Ticket.TotalReceiptAmount)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                open.Ticket.TotalReceiptAmount -= (uint)amount;
                ticket = FiscalDevice.Copy(open.Ticket);
                return Ok;
            }
        }

        /// <summary>Voids every item; not once a payment stands on the ticket.</summary>
        public static uint FP3_VoidAll(uint iface, ulong tranHandle, ref ST_TICKET ticket, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out _, out var open);
                if (rc != 0)
                    return rc;
                if (open.Ticket.stPayment.Any(p => p != null && (p.flags & (uint)EBankPaymentFlags.PAYMENT_FLAGS_VOIDED) == 0))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE);
                foreach (var item in open.Ticket.SaleInfo)
                    item.voided = true;
                open.Ticket.numberOfItemsInThis = 0;
                open.Ticket.TotalReceiptAmount = 0;
                ticket = FiscalDevice.Copy(open.Ticket);
                return Ok;
            }
        }

        /// <summary>
        /// A payment on the open ticket: the ticket must hold items, and a non-cash payment may not
        /// exceed what is left to pay (cash may, the rest is change).
        /// </summary>
        public static uint FP3_Payment(uint iface, ulong tranHandle, ref ST_PAYMENT_REQUEST req, ref ST_TICKET ticket, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out var device, out var open);
                if (rc != 0)
                    return rc;
                if (req.payAmount == 0)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                if (open.Ticket.numberOfItemsInThis == 0)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE);
                var remaining = FiscalDevice.Remaining(open.Ticket);
                if (remaining == 0)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE);
                bool cash = req.typeOfPayment == (uint)EPaymentTypes.PAYMENT_NAKIT;
                if (!cash && req.payAmount > remaining)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_PAYMENT_EXCEEDS_TOTAL);
                var payment = device.MakePayment(req, !cash);
                FiscalDevice.AddPayment(open.Ticket, payment);
                open.Ticket.TotalReceiptPayment += Math.Min(req.payAmount, remaining);
                ticket = FiscalDevice.Copy(open.Ticket);
                return Ok;
            }
        }

        /// <summary>A cash pay-back inside the open ticket, booked as a payment of the ticket.</summary>
        public static uint FP3_ReversePayment(uint iface, ulong tranHandle, ref ST_PAYMENT_REQUEST req, int numberOfPayments, ref ST_TICKET ticket, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out var device, out var open);
                if (rc != 0)
                    return rc;
                if (req.payAmount == 0 || numberOfPayments < 1)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                FiscalDevice.AddPayment(open.Ticket, device.MakePayment(req, false));
                ticket = FiscalDevice.Copy(open.Ticket);
                return Ok;
            }
        }

        /// <summary>
        /// A bank refund outside any ticket: answered with new bank data for the amount; a refund
        /// that names the original transaction (subtype 6) must carry its reference.
        /// </summary>
        public static uint FP3_FunctionBankingRefundExt(uint iface, ref ST_PAYMENT_REQUEST req, ref ST_PAYMENT_RESPONSE response, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                if (!device.Paired)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_PAIRING_NEEDED);
                if (req.payAmount == 0)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                if (req.subtypeOfPayment == 6 && (req.OrgTransData?.rrn == null || req.OrgTransData.rrn.Length == 0))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                var payment = device.MakePayment(req, true);
                if (req.OrgTransData?.rrn != null && req.OrgTransData.rrn.Length > 0)
                    payment.stBankPayment.referenceCodeOfTransaction = Encoding.ASCII.GetString(req.OrgTransData.rrn);
                response = JsonConvert.DeserializeObject<ST_PAYMENT_RESPONSE>(JsonConvert.SerializeObject(payment));
                return Ok;
            }
        }

        /// <summary>Voids one payment of the open ticket by its index.</summary>
        public static uint FP3_VoidPayment(uint iface, ulong tranHandle, ushort index, ref ST_TICKET ticket, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out _, out var open);
                if (rc != 0)
                    return rc;
                if (index >= open.Ticket.totalNumberOfPayments)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                var payment = open.Ticket.stPayment[index];
                if ((payment.flags & (uint)EBankPaymentFlags.PAYMENT_FLAGS_VOIDED) != 0)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_PAYMENT_ALREADY_VOIDED);
                payment.flags |= (uint)EBankPaymentFlags.PAYMENT_FLAGS_VOIDED;
                open.Ticket.TotalReceiptPayment -= Math.Min(payment.payAmount, open.Ticket.TotalReceiptPayment);
                ticket = FiscalDevice.Copy(open.Ticket);
                return Ok;
            }
        }

        /// <summary>The open ticket of the handle, or with no handle the last booked ticket.</summary>
        public static uint FP3_GetTicket(uint iface, ulong tranHandle, ref ST_TICKET ticket, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                if (tranHandle == 0)
                {
                    if (!FiscalDevice.TryGet(iface, out var device))
                        return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                    if (device.Last == null)
                        return Err(EReturnCode.GMP_EXT_TRAN_RCD_RECORD_NOT_FOUND);
                    ticket = FiscalDevice.Copy(device.Last);
                    return Ok;
                }
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out _, out var open);
                if (rc != 0)
                    return rc;
                ticket = FiscalDevice.Copy(open.Ticket);
                return Ok;
            }
        }

        /// <summary>
        /// Reports: 2 = Z (supervisor password; closes the day), 3 = X, 19 = copy of the receipt
        /// named by EJ, Z and F numbers, 20 = copy of the last receipt. None while a ticket is open.
        /// </summary>
        public static uint FP3_FunctionReports(uint iface, int functionId, ref ST_FUNCTION_PARAMETERS parameters, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                if (!device.Paired)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_PAIRING_NEEDED);
                if (device.Open.Count > 0)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE);
                switch (functionId)
                {
                    case 2:
                        if (parameters.Password.supervisor != device.SupervisorPassword)
                            return Err(EReturnCode.GMP_EXT_TRAN_RCD_WRONG_PASSWORD);
                        device.ZNo++;
                        device.FNo = 0;
                        device.DailyTotal = 0;
                        return Ok;
                    // The X report does nothing in this stub beyond the checks above, where a
                    // register would print it.
                    case 3:
                        return Ok;
                    case 19:
                        if (parameters.EKUNo == 0 && parameters.start.ZNo == 0 && parameters.start.FNo == 0)
                            return device.Last == null ? Err(EReturnCode.GMP_EXT_TRAN_RCD_RECORD_NOT_FOUND) : Ok;
                        if (parameters.Password.supervisor != device.SupervisorPassword)
                            return Err(EReturnCode.GMP_EXT_TRAN_RCD_WRONG_PASSWORD);
                        var p = parameters;
                        return device.Closed.Any(t => t.EJNo == p.EKUNo && t.ZNo >= p.start.ZNo && t.ZNo <= p.finish.ZNo && t.FNo >= p.start.FNo && t.FNo <= p.finish.FNo)
                            ? Ok : Err(EReturnCode.GMP_EXT_TRAN_RCD_RECORD_NOT_FOUND);
                    case 20:
                        return device.Last == null ? Err(EReturnCode.GMP_EXT_TRAN_RCD_RECORD_NOT_FOUND) : Ok;
                    default:
                        return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                }
            }
        }

        public static uint FP3_GetTaxRates(uint iface, ref int numberOfDepartments, ref int numberOfTaxRates, ref ST_TAX_RATE[] rates, int requested)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                int n = Math.Min(Math.Min(requested, rates.Length), device.TaxRates.Length);
                for (int i = 0; i < n; i++)
                    rates[i] = new ST_TAX_RATE { taxRate = device.TaxRates[i] };
                numberOfTaxRates = n;
                numberOfDepartments = device.Departments.Count;
                return Ok;
            }
        }

        public static uint FP3_GetDepartments(uint iface, ref int numberOfDepartments, ref int numberOfTaxRates, ref ST_DEPARTMENT[] departments, int requested)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                int n = Math.Min(Math.Min(requested, departments.Length), device.Departments.Count);
                for (int i = 0; i < n; i++)
                    departments[i] = FiscalDevice.Copy(device.Departments[i]);
                numberOfDepartments = n;
                numberOfTaxRates = device.TaxRates.Length;
                return Ok;
            }
        }

        /// <summary>Replaces the department table; the supervisor password and valid tax indexes are required.</summary>
        public static uint FP3_SetDepartments(uint iface, ref ST_DEPARTMENT[] departments, byte count, string password)
        {
            lock (FiscalDevice.Sync)
            {
                if (!FiscalDevice.TryGet(iface, out var device))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
                if (password != device.SupervisorPassword)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_WRONG_PASSWORD);
                var table = departments.Take(count).ToList();
                if (table.Count == 0 || table.Any(d => d == null || d.u8TaxIndex >= device.TaxRates.Length || string.IsNullOrEmpty(d.szDeptName)))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                device.Departments = table.Select(FiscalDevice.Copy).ToList();
                return Ok;
            }
        }

        /// <summary>The expense slip's details; the ticket must carry the expense slip header.</summary>
        public static uint FP3_SendGiderPusulasi(uint iface, ulong tranHandle, ref ST_Gider_Pusulasi details, ref ST_TICKET ticket, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out _, out var open);
                if (rc != 0)
                    return rc;
                if (open.Ticket.ticketType != TTicketType.TGiderPusulasi)
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE);
                if (string.IsNullOrEmpty(details.AliciAdiSoyadi))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                open.Ticket.giderPusulasi = details;
                ticket = FiscalDevice.Copy(open.Ticket);
                return Ok;
            }
        }

        /// <summary>The buyer of an online invoice; a name and a tax id are required.</summary>
        public static uint FP3_SetOnlineInvoice(uint iface, ulong tranHandle, ref ST_ONLINE_INVIOCE_INFO info, ref ST_TICKET ticket, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out _, out var open);
                if (rc != 0)
                    return rc;
                if (string.IsNullOrEmpty(info.CustomerName) || string.IsNullOrEmpty(info.VKN))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                open.Ticket.onlineInvoice = FiscalDevice.Copy(info);
                ticket = FiscalDevice.Copy(open.Ticket);
                return Ok;
            }
        }

        public static uint FP3_PrintUserMessage_Ex(uint iface, ulong tranHandle, ref ST_USER_MESSAGE[] messages, int count, ref ST_TICKET ticket, int timeout)
        {
            lock (FiscalDevice.Sync)
            {
                var rc = FiscalDevice.TryGetOpen(iface, tranHandle, out _, out var open);
                if (rc != 0)
                    return rc;
                if (count > messages.Length || messages.Take(count).Any(m => m == null || m.len != (m.message ?? "").Length))
                    return Err(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER);
                open.Ticket.userMessages = open.Ticket.userMessages.Concat(messages.Take(count).Select(m => m.message)).ToArray();
                ticket = FiscalDevice.Copy(open.Ticket);
                return Ok;
            }
        }
    }
}
