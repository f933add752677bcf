// Replacement for the COM interop of the card terminal driver (Spdh40): the members the Transbank
// plugin calls. The real driver talks to a PIN pad on a serial port; this one answers as a plain
// terminal would, computing every value from what the caller set (amount, tip, sale type, unique
// number) and keeping the day's sales for reversals, voucher copies and the end-of-day close.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Interop.SCTCLiente
{
    /// <summary>The driver interface: every call returns 0 when it went well.</summary>
    public interface ISpdh40
    {
        short Abrir(short puerto, short velocidad);
        short Cerrar();
        short IniciarDia();
        short FinalizarDia();
        short IniciarTransaccion(string comando, short tipoVenta);
        short LeerTarjeta();
        short LeerOnUsCifrado();
        short ProcesarTransaccion();
        short CancelarTransaccion();
        short FinalizarTransaccion();
        string get_ValorTexto(string nombre);
        short get_ValorEntero(string nombre);
        int get_ValorEnteroLargo(string nombre);
        void set_ValorTexto(string nombre, string valor);
        void set_ValorEntero(string nombre, short valor);
        void set_ValorEnteroLargo(string nombre, int valor);
        void set_ValorEnteroLargoLargo(string nombre, long valor);
    }

    /// <summary>The coclass interface, as the interop assembly names it.</summary>
    public interface Spdh40 : ISpdh40
    {
    }

    public class Spdh40Class : Spdh40
    {
        public const short Ok = 0;
        public const short NotOpen = 1;
        public const short DayNotStarted = 2;
        public const short InvalidCommand = 3;
        public const short NoTransaction = 4;
        public const short Rejected = 5;
        public const short NotSupported = -1;

        private const short Credit = 1;
        private const short Debit = 2;
        private const short Reversal = 3;

        private sealed class Sale
        {
            public string UniqueNumber;
            public string AuthorizationCode;
            public short SaleType;
            public long Amount;
            public int Tip;
            public bool Reversed;
            public List<string> CustomerVoucher;
            public List<string> MerchantVoucher;
        }

        /// <summary>One terminal per process: the day and its sales outlive a plugin instance.</summary>
        private static readonly object Terminal = new object();
        private static readonly List<Sale> Sales = new List<Sale>();
        private static int sequence;
        private static bool dayStarted;

        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly Dictionary<string, int> voucherCursor = new Dictionary<string, int>(StringComparer.Ordinal);
        private bool open;
        private short saleType;
        private bool inTransaction;
        private Sale pending;

        public short Abrir(short puerto, short velocidad)
        {
            if (puerto <= 0 || !new short[] { 1200, 2400, 4800, 9600, 19200 }.Contains(velocidad))
            {
                Message("ERROR AL ABRIR PUERTO COM" + puerto + " A " + velocidad);
                return NotOpen;
            }
            open = true;
            Message("PUERTO COM" + puerto + " ABIERTO");
            return Ok;
        }

        public short Cerrar()
        {
            open = false;
            return Ok;
        }

        public short IniciarDia()
        {
            if (!open) return NotOpen;
            lock (Terminal) dayStarted = true;
            Message("DIA INICIADO");
            return Ok;
        }

        /// <summary>The close of day: a merchant voucher with the day's count and total, then a new day.</summary>
        public short FinalizarDia()
        {
            if (!open) return NotOpen;
            lock (Terminal)
            {
                if (!dayStarted)
                {
                    Message("ERROR DIA NO INICIADO");
                    return DayNotStarted;
                }
                var approved = Sales.Where(s => !s.Reversed).ToList();
                var lines = new List<string>
                {
                    "CIERRE DE TERMINAL",
                    "VENTAS: " + approved.Count,
                    "TOTAL: " + Money(approved.Sum(s => s.Amount + s.Tip)),
                    "ANULACIONES: " + Sales.Count(s => s.Reversed)
                };
                SetVoucher("VoucherComercio", lines);
                Sales.Clear();
                dayStarted = false;
            }
            Message("CIERRE OK");
            return Ok;
        }

        public short IniciarTransaccion(string comando, short tipoVenta)
        {
            lock (Terminal) return Iniciar(comando, tipoVenta);
        }

        private short Iniciar(string comando, short tipoVenta)
        {
            if (!open) return NotOpen;
            if (!dayStarted)
            {
                Message("ERROR DIA NO INICIADO");
                return DayNotStarted;
            }
            if (comando != "Venta" || tipoVenta < Credit || tipoVenta > Reversal)
            {
                Message("ERROR COMANDO NO VALIDO");
                return InvalidCommand;
            }
            // An authorised transaction not yet finalised is confirmed when the next one starts.
            if (pending != null)
                FinalizarTransaccion();
            values.Clear();
            voucherCursor.Clear();
            saleType = tipoVenta;
            inTransaction = true;
            pending = null;
            Message("INGRESE TARJETA");
            return Ok;
        }

        /// <summary>Reads the card: a chip card for a sale, the original card for a reversal.</summary>
        public short LeerTarjeta()
        {
            if (!inTransaction) return NoTransaction;
            bool debit = saleType == Debit;
            values["BinTarjeta"] = debit ? "627180" : "450799";
            values["UltimosDigitos"] = debit ? "4321" : "1234";
            values["GlosaTarjeta"] = debit ? "REDCOMPRA" : "VISA";
            values["MarcaTarjeta"] = debit ? "DB" : "VI";
            values["TipoLectura"] = "02";
            values["ValidaUltimosDigitos"] = (short)0;
            Message("TARJETA LEIDA");
            return Ok;
        }

        public short LeerOnUsCifrado()
        {
            Message("ERROR FUNCION NO SOPORTADA");
            return NotSupported;
        }

        /// <summary>
        /// Authorises the sale or the reversal: a zero or negative amount is refused, a reversal
        /// must name an unreversed sale of the day by its unique number and not exceed its amount.
        /// </summary>
        public short ProcesarTransaccion()
        {
            if (!inTransaction) return NoTransaction;
            long amount = GetLong("MontoTransaccion");
            int tip = (int)GetLong("MontoPropina");
            if (amount <= 0)
            {
                Message("ERROR MONTO NO VALIDO");
                return Rejected;
            }

            lock (Terminal)
            {
                if (saleType == Reversal)
                {
                    string unique = get_ValorTexto("NumeroUnico");
                    var original = Sales.FirstOrDefault(s => s.UniqueNumber == unique && !s.Reversed);
                    if (original == null)
                    {
                        Message("VENTA NO EXISTE");
                        return Rejected;
                    }
                    if (amount > original.Amount + original.Tip)
                    {
                        Message("MONTO ANULACION NO VALIDO");
                        return Rejected;
                    }
                }

                int number = ++sequence;
                pending = new Sale
                {
                    UniqueNumber = (100000000 + number).ToString(CultureInfo.InvariantCulture),
                    AuthorizationCode = ((amount * 7 + number * 31) % 1000000).ToString("000000", CultureInfo.InvariantCulture),
                    SaleType = saleType,
                    Amount = amount,
                    Tip = tip
                };
                if (saleType == Reversal)
                    pending.UniqueNumber = get_ValorTexto("NumeroUnico");
            }

            values["CodigoAutorizacion"] = pending.AuthorizationCode;
            values["CodigoOperacion"] = "00";
            values["NumeroTransaccion"] = sequence;
            if (saleType != Reversal)
                values["NumeroUnico"] = pending.UniqueNumber;
            pending.CustomerVoucher = Voucher("COPIA CLIENTE");
            pending.MerchantVoucher = Voucher("COPIA COMERCIO");
            SetVoucher("VoucherCliente", pending.CustomerVoucher);
            SetVoucher("VoucherComercio", pending.MerchantVoucher);
            Message(saleType == Reversal ? "ANULACION APROBADA" : "APROBADO");
            return Ok;
        }

        public short CancelarTransaccion()
        {
            lock (Terminal)
            {
                inTransaction = false;
                pending = null;
            }
            return Ok;
        }

        /// <summary>Commits the authorised sale or reversal to the day and keeps its vouchers for copies.</summary>
        public short FinalizarTransaccion()
        {
            lock (Terminal)
            {
                if (pending == null) return NoTransaction;
                if (pending.SaleType == Reversal)
                {
                    // The day may have been closed since the reversal was authorised: then there is nothing to mark.
                    var original = Sales.FirstOrDefault(s => s.UniqueNumber == pending.UniqueNumber && !s.Reversed);
                    if (original != null) original.Reversed = true;
                }
                else
                    Sales.Add(pending);
                SetVoucher("CopiaVoucherCliente", pending.CustomerVoucher);
                SetVoucher("CopiaVoucherComercio", pending.MerchantVoucher);
                inTransaction = false;
                pending = null;
            }
            return Ok;
        }

        /// <summary>A voucher name returns its next line on each read, as the driver does.</summary>
        public string get_ValorTexto(string nombre)
        {
            lock (Terminal) return Texto(nombre);
        }

        private string Texto(string nombre)
        {
            if (values.TryGetValue("Lineas" + nombre, out var count) && values.TryGetValue(nombre, out var v) && v is List<string> lines)
            {
                voucherCursor.TryGetValue(nombre, out int cursor);
                voucherCursor[nombre] = cursor + 1;
                return cursor < lines.Count ? lines[cursor] : null;
            }
            return values.TryGetValue(nombre, out var value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        public short get_ValorEntero(string nombre) => (short)GetLong(nombre);

        public int get_ValorEnteroLargo(string nombre) => (int)GetLong(nombre);

        public void set_ValorTexto(string nombre, string valor) { lock (Terminal) values[nombre] = valor; }

        public void set_ValorEntero(string nombre, short valor) { lock (Terminal) values[nombre] = valor; }

        public void set_ValorEnteroLargo(string nombre, int valor) { lock (Terminal) values[nombre] = valor; }

        public void set_ValorEnteroLargoLargo(string nombre, long valor) { lock (Terminal) values[nombre] = valor; }

        private long GetLong(string nombre)
        {
            lock (Terminal) return Long(nombre);
        }

        private long Long(string nombre)
        {
            if (!values.TryGetValue(nombre, out var value) || value == null) return 0;
            return long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : 0;
        }

        private void Message(string text) => values["MensajeRespuesta"] = text;

        private void SetVoucher(string name, List<string> lines)
        {
            values[name] = lines;
            values["Lineas" + name] = (short)lines.Count;
            voucherCursor.Remove(name);
        }

        private List<string> Voucher(string copy)
        {
            var lines = new List<string>
            {
                saleType == Reversal ? "ANULACION" : "VENTA " + (saleType == Debit ? "DEBITO" : "CREDITO"),
                get_ValorTexto("GlosaTarjeta") + " " + get_ValorTexto("BinTarjeta") + "******" + get_ValorTexto("UltimosDigitos"),
                "MONTO: " + Money(GetLong("MontoTransaccion"))
            };
            if (GetLong("MontoPropina") > 0)
                lines.Add("PROPINA: " + Money(GetLong("MontoPropina")));
            if (GetLong("NumeroBoleta") > 0)
                lines.Add("BOLETA: " + GetLong("NumeroBoleta"));
            if (GetLong("Dependiente") > 0)
                lines.Add("VENDEDOR: " + GetLong("Dependiente"));
            lines.Add("AUTORIZACION: " + pending.AuthorizationCode);
            lines.Add("NUMERO UNICO: " + pending.UniqueNumber);
            lines.Add(copy);
            return lines;
        }

        private static string Money(long cents) => (cents / 100m).ToString("0.00", CultureInfo.InvariantCulture);
    }
}
