/*
 * Copies the fields of one SPDH40 response from the SCTC interop object into typed properties:
 * text fields become strings, counts become shorts, and amounts are converted from integers to
 * decimals. All reading happens in the constructor. Each voucher is read as a line count followed
 * by that many text reads. ToString renders the snapshot as JSON.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Interop.SCTCLiente;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Transbank.Standard
{

    /// <summary>
    /// Represents the SPDH40 response object from Transbank SCTC .net library
    /// </summary>
    internal class SPDHData
    {
        /// <summary>
        /// Every field is read eagerly here, so a null spdh40 throws NullReferenceException at the
        /// first read.
        /// </summary>
        public SPDHData(ISpdh40 spdh40)
        {
            // When the field is null or empty, MensajeRespuesta stays null, and EFT tests for
            // exactly that before it raises a progress update.
            if (!string.IsNullOrEmpty(spdh40.get_ValorTexto("MensajeRespuesta")))
            {
                var mensajeRespuesta = spdh40.get_ValorTexto("MensajeRespuesta");

                // Tag <WAIT> has no official documentation by neither SCTC or Transbank#s MelveDex it just
                // confuses the auditor since it indicates to the customer to wait while Spdh40.AutorizarVenta is processed.
                // 
                // See SCTC OOBB page 33, "5.20. Tipo TSpdh40.MensajeRespuesta"
                mensajeRespuesta = Regex.Replace(mensajeRespuesta, @"[<>]", string.Empty);
                // Trimming after the brackets are stripped turns, for example, " <WAIT> " into
                // "WAIT".
                mensajeRespuesta = mensajeRespuesta.Trim();
                MensajeRespuesta = mensajeRespuesta;
            }

            ValidaUltimosDigitos = spdh40.get_ValorEntero("ValidaUltimosDigitos");
            UltimosDigitos = spdh40.get_ValorTexto("UltimosDigitos");
            BinTarjeta = spdh40.get_ValorTexto("BinTarjeta");
            CodigoAutorizacion = spdh40.get_ValorTexto("CodigoAutorizacion");
            GlosaTarjeta = spdh40.get_ValorTexto("GlosaTarjeta");
            NumeroUnico = spdh40.get_ValorTexto("NumeroUnico");
            // The raw integers are treated as hundredths and divided by the decimal 100M, so
            // 150050 becomes 1500.50 with no floating-point rounding.
            MontoCuota = spdh40.get_ValorEnteroLargo("MontoCuota") / 100M;
            // The amount sent excludes the tip, which goes apart.
            MontoTransaccion = spdh40.get_ValorEnteroLargo("MontoTransaccion") / 100M;
            MontoPropina = spdh40.get_ValorEnteroLargo("MontoPropina") / 100M;
            CantidadCuotas = spdh40.get_ValorEntero("CantidadCuotas");
            TipoCuotas = spdh40.get_ValorTexto("TipoCuotas");
            CodigoOperacion = spdh40.get_ValorTexto("CodigoOperacion");
            Track2 = spdh40.get_ValorTexto("Track2");
            TipoLectura = spdh40.get_ValorTexto("TipoLectura");
            PinBlock = spdh40.get_ValorTexto("PinBlock");
            Criptograma = spdh40.get_ValorTexto("Criptograma");
            LineasVoucherPromocion = spdh40.get_ValorEntero("LineasVoucherPromocion");
            // Each line count is read before its voucher because GetVoucher uses it as the number
            // of reads. A count of zero or less leaves the voucher null rather than empty.
            VoucherPromocion = GetVoucher(LineasVoucherPromocion, "VoucherPromocion", spdh40);
            LineasVoucherCliente = spdh40.get_ValorEntero("LineasVoucherCliente");
            VoucherCliente = GetVoucher(LineasVoucherCliente, "VoucherCliente", spdh40);
            LineasVoucherComercio = spdh40.get_ValorEntero("LineasVoucherComercio");
            VoucherComercio = GetVoucher(LineasVoucherComercio, "VoucherComercio", spdh40);
            LineasCopiaVoucherComercio = spdh40.get_ValorEntero("LineasCopiaVoucherComercio");
            CopiaVoucherComercio = GetVoucher(LineasCopiaVoucherComercio, "CopiaVoucherComercio", spdh40);
            LineasCopiaVoucherCliente = spdh40.get_ValorEntero("LineasCopiaVoucherCliente");
            CopiaVoucherCliente = GetVoucher(LineasCopiaVoucherCliente, "CopiaVoucherCliente", spdh40);
        }
        /// <summary>
        /// The JSON leaves out every [JsonIgnore] member, so the response message, the customer and
        /// merchant vouchers and their copies, the track 2 data, PIN block and cryptogram are absent
        /// from this text.
        /// </summary>
        public override string ToString()
        {
            // Newtonsoft.Json serializes the public properties that are not ignored, and a null
            // VoucherPromocion appears as a null value.
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Returns null when length is zero or negative. Otherwise it calls get_ValorTexto with the
        /// same parameter name once per line and keeps only the non-null results, so the list can
        /// be shorter than length; for example, 3 reads with one null give 2 entries.
        /// </summary>
        private List<string> GetVoucher(int length, string parameter, ISpdh40 spdh40)
        {
            if (length > 0)
            {
                var lines = new List<string>();
                for (var i = 0; i < length; i++)
                {
                    var value = spdh40.get_ValorTexto(parameter);
                    if (value != null)
                    {
                        lines.Add(value);
                    }
                }
                return lines;
            }

            return null;
        }

        /// <summary>
        /// This is the only property with a setter; the others are get-only and are assigned only
        /// in the constructor.
        /// </summary>
        [JsonIgnore]
        public string MensajeRespuesta { get; set; }
        public short ValidaUltimosDigitos { get; }
        public string UltimosDigitos { get; }
        public string BinTarjeta { get; }
        public string CodigoAutorizacion { get; }
        public string GlosaTarjeta { get; }
        public string NumeroUnico { get; }
        public decimal MontoCuota { get; }
        public decimal MontoTransaccion { get; }
        public decimal MontoPropina { get; }
        public short CantidadCuotas { get; }
        public string TipoCuotas { get; }
        public string CodigoOperacion { get; }
        /// <summary>
        /// The promotion voucher and its line count are the only voucher data left in the JSON
        /// output.
        /// </summary>
        public short LineasVoucherPromocion { get; }
        [JsonIgnore]
        public short LineasVoucherCliente { get; }
        [JsonIgnore]
        public short LineasVoucherComercio { get; }
        public List<string> VoucherPromocion { get; }
        [JsonIgnore]
        public List<string> VoucherCliente { get; }
        [JsonIgnore]
        public List<string> VoucherComercio { get; }
        [JsonIgnore]
        public short LineasCopiaVoucherComercio { get; }
        [JsonIgnore]
        public short LineasCopiaVoucherCliente { get; }
        [JsonIgnore]
        public List<string> CopiaVoucherComercio { get; }
        [JsonIgnore]
        public List<string> CopiaVoucherCliente { get; }
        [JsonIgnore]
        public string Track2 { get; }
        public string TipoLectura { get; }
        [JsonIgnore]
        public string PinBlock { get; }
        [JsonIgnore]
        public string Criptograma { get; }
    }
}
