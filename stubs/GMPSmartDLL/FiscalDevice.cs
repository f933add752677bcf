// Replacement for the fiscal cash register that the vendor's native GMPSmartDLL drives over a COM
// port (a device we cannot have): one in-process register per interface, keeping its tickets
// (items, payments, totals), counters (Z, F and EJ numbers, STAN, batch), departments and tax
// rates, and answering each SDK call from that state as the device would.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class FiscalDevice
    {
        internal class OpenTicket
        {
            public ST_TICKET Ticket;
            public ulong Flags;
            public bool Printed;
        }

        public uint Handle;
        public string Id;
        public ST_INTERFACE_XML_DATA Xml;
        public bool Paired;
        public string SupervisorPassword = "0000";
        public uint ZNo = 1;
        public uint FNo;
        public uint EJNo = 1;
        public uint Stan;
        public uint BatchNo = 1;
        public ulong DailyTotal;
        public ushort[] TaxRates = { 0, 1, 8, 10, 18, 20, 0, 0 };
        public List<ST_DEPARTMENT> Departments = Enumerable.Range(0, 12).Select(i => new ST_DEPARTMENT
        {
            szDeptName = "DEPARTMAN " + (i + 1),
            u8TaxIndex = (byte)(i % 6),
            iCurrencyType = MelveDex.Domain.CurrencyCode.TRY,
            iUnitType = EItemUnitTypes.ITEM_NUMBER,
        }).ToList();
        public Dictionary<ulong, OpenTicket> Open = new Dictionary<ulong, OpenTicket>();
        public List<ST_TICKET> Closed = new List<ST_TICKET>();
        public ST_TICKET Last;

        private static ulong nextTransactionHandle = 1;
        private static uint nextInterfaceHandle = 1;

        internal static readonly object Sync = new object();
        internal static readonly Dictionary<uint, FiscalDevice> Interfaces = new Dictionary<uint, FiscalDevice>();
        internal static string IniFilePath;
        internal static string XmlFilePath;

        internal static uint NewInterfaceHandle() => nextInterfaceHandle++;

        internal static ulong NewTransactionHandle() => nextTransactionHandle++;

        /// <summary>The data a call copies out to its caller, never the device's own objects.</summary>
        internal static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        internal static uint Code(EReturnCode code) => (uint)code;

        internal static bool TryGet(uint handle, out FiscalDevice device)
        {
            return Interfaces.TryGetValue(handle, out device);
        }

        /// <summary>Finds the device and the open ticket of a transaction handle.</summary>
        internal static uint TryGetOpen(uint iface, ulong tranHandle, out FiscalDevice device, out OpenTicket open)
        {
            open = null;
            if (!TryGet(iface, out device))
                return Code(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE);
            if (!device.Paired)
                return Code(EReturnCode.GMP_EXT_TRAN_RCD_PAIRING_NEEDED);
            if (tranHandle == 0)
                return Code(EReturnCode.GMP_EXT_TRAN_RCD_NO_ACTIVE_TRANSACTION);
            if (!device.Open.TryGetValue(tranHandle, out open))
                return Code(EReturnCode.GMP_EXT_TRAN_RCD_INVALID_TRANSACTION_HANDLE);
            return 0;
        }

        internal ulong StartTicket()
        {
            var handle = NewTransactionHandle();
            FNo++;
            var now = DateTime.Now;
            Open[handle] = new OpenTicket
            {
                Ticket = new ST_TICKET
                {
                    ticketType = TTicketType.TProcessSale,
                    EJNo = EJNo,
                    FNo = FNo,
                    ZNo = ZNo,
                    szTicketDate = now.ToString("yyMMdd"),
                    szTicketTime = now.ToString("HHmmss"),
                }
            };
            return handle;
        }

        /// <summary>The amount still to pay: the items' total less the payments not voided.</summary>
        internal static uint Remaining(ST_TICKET ticket)
        {
            return ticket.TotalReceiptAmount > ticket.TotalReceiptPayment ? ticket.TotalReceiptAmount - ticket.TotalReceiptPayment : 0;
        }

        internal static void AddPayment(ST_TICKET ticket, ST_PAYMENT payment)
        {
            ticket.stPayment = ticket.stPayment.Where(p => p != null).Take(ticket.totalNumberOfPayments).Append(payment).ToArray();
            ticket.totalNumberOfPayments = ticket.stPayment.Length;
        }

        /// <summary>
        /// A payment as the device records it: card payments get bank data (a new STAN, the
        /// batch, RRN and authorisation code made from them); cash payments get empty bank data.
        /// </summary>
        internal ST_PAYMENT MakePayment(ST_PAYMENT_REQUEST req, bool bank)
        {
            var payment = new ST_PAYMENT
            {
                typeOfPayment = req.typeOfPayment,
                subtypeOfPayment = req.subtypeOfPayment,
                payAmount = req.payAmount,
                payAmountCurrencyCode = req.payAmountCurrencyCode,
            };
            if (bank)
            {
                Stan++;
                var terminal = System.Text.Encoding.ASCII.GetString(req.terminalId ?? new byte[0]);
                payment.stBankPayment = new ST_BANK_PAYMENT
                {
                    stan = Stan,
                    batchNo = BatchNo,
                    bankBkmId = req.bankBkmId != 0 ? req.bankBkmId : (ushort)62,
                    rrn = DateTime.Now.ToString("yyMMdd") + Stan.ToString("D6"),
                    authorizeCode = ((Stan * 7919 + req.payAmount) % 1000000).ToString("D6"),
                    referenceCodeOfTransaction = (terminal + Stan.ToString("D6")),
                    stCard = new ST_CARD_INFO { pan = "540061******" + (1000 + Stan % 9000).ToString(), inputType = 2 },
                };
                // The card's bank pays 5.00 TL of a payment whose kurus are 25 with the card's
                // bonus points: one BONUS sub-payment of 500.
                if (req.payAmount % 100 == 25 && req.payAmount > 500)
                {
                    payment.stBankPayment.stBankSubPaymentInfo = new[] { new ST_BankSubPaymentInfo { type = (ushort)EBankSubTransactionTypes.BANK_SUB_TRANSACTION_BONUS, amount = 500 } };
                }
            }
            return payment;
        }

        internal static string ErrorText(uint code)
        {
            switch ((EReturnCode)code)
            {
                case EReturnCode.GMP_EXT_TRAN_RCD_ROC_OK: return "OK";
                case EReturnCode.GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE: return "Illegal transaction state";
                case EReturnCode.GMP_EXT_TRAN_RCD_NO_ACTIVE_TRANSACTION: return "No active transaction";
                case EReturnCode.GMP_EXT_TRAN_RCD_INVALID_TRANSACTION_HANDLE: return "Invalid transaction handle";
                case EReturnCode.GMP_EXT_TRAN_RCD_PAIRING_NEEDED: return "Pairing needed";
                case EReturnCode.GMP_EXT_TRAN_RCD_USB_TERMINAL_PAIRING_NEEDED: return "USB terminal pairing needed";
                case EReturnCode.GMP_EXT_TRAN_RCD_INVALID_INTERFACE: return "Invalid interface";
                case EReturnCode.GMP_EXT_TRAN_RCD_INVALID_PARAMETER: return "Invalid parameter";
                case EReturnCode.GMP_EXT_TRAN_RCD_PAYMENT_EXCEEDS_TOTAL: return "Payment exceeds the ticket total";
                case EReturnCode.GMP_EXT_TRAN_RCD_TICKET_NOT_PAID: return "Ticket is not fully paid";
                case EReturnCode.GMP_EXT_TRAN_RCD_WRONG_PASSWORD: return "Wrong password";
                case EReturnCode.GMP_EXT_TRAN_RCD_RECORD_NOT_FOUND: return "Record not found";
                case EReturnCode.GMP_EXT_TRAN_RCD_PAYMENT_ALREADY_VOIDED: return "Payment already voided";
                default: return "Error " + code.ToString("X4");
            }
        }
    }
}
