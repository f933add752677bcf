/*
 * Checks the static AmountService helpers. The strict invariant parser accepts comma or dot as the
 * decimal separator and throws an argument error on bad text. ParseAmount is the lenient parser:
 * it returns 0 instead of throwing and still reads en-US grouping under a comma-decimal culture.
 * The validation guards reject zero, negative, oversized and not-included amounts.
 */
using System.Globalization;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using Xunit;

namespace MelveDex.Tests
{
    public class AmountServiceTests
    {
        /// <summary>
        /// "1,234.56" and "1.234,56" both give 1234.56, so the other separator is read as grouping
        /// in each case. An empty string gives 0 rather than an error.
        /// </summary>
        [Theory]
        [InlineData("12.34", 12.34)]
        [InlineData("1,234.56", 1234.56)]
        [InlineData("1.234,56", 1234.56)]
        [InlineData("", 0)]
        public void ParsesInvariantAmountsWithEitherSeparator(string text, decimal expected)
        {
            Assert.Equal(expected, AmountService.ParseStringToDecimalInvariantCulture(text));
        }

        [Fact]
        public void MalformedAmountThrowsArgumentError()
        {
            var ex = Assert.Throws<EFTArgumentException>(() => AmountService.ParseStringToDecimalInvariantCulture("12a"));
            // The exception names TotalAmount even though the caller passes no parameter name.
            Assert.Equal(ParamName.TotalAmount, ex.ParamName);
        }

        [Fact]
        public void ParseAmountNeverThrows()
        {
            // Unparseable text yields 0m instead of an exception.
            Assert.Equal(0m, AmountService.ParseAmount("abc"));
            Assert.Equal(5.5m, AmountService.ParseAmount("5.5"));
        }

        [Fact]
        public void ParseAmountReadsEnUsGroupingOnACommaDecimalDevice()
        {
            // CurrentCulture belongs to the thread, so it is saved here and restored in the
            // finally block. Without that, a failed assert would leave de-DE in place for later
            // tests on the same thread.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1234.56m, AmountService.ParseAmount("1,234.56"));
                // With only a comma present, "1250,00" is read under de-DE as 1250, not as 125000.
                Assert.Equal(1250m, AmountService.ParseAmount("1250,00"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ValidationRejectsZeroNegativeAndTooLargeAmounts()
        {
            Assert.Throws<EFTArgumentException>(() => AmountService.ValidateIsMissing(ParamName.TotalAmount, 0m));
            Assert.Throws<EFTArgumentException>(() => AmountService.ValidateAmountNotNegative(ParamName.TipAmount, -1m));
            // 42949673 is far below uint.MaxValue (4294967295) yet is rejected. The limit is
            // therefore not a direct comparison with uint.MaxValue; the value is just over one
            // hundredth of it.
            Assert.Throws<EFTArgumentException>(() => AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, 42949673m));
            Assert.Throws<EFTArgumentException>(() => AmountService.ValidateAmountNotIncluded(ParamName.CashbackAmount, 1m));
            // These two calls have no assert: the test fails only if a valid total or a zero
            // cashback throws.
            AmountService.ValidateIsMissing(ParamName.TotalAmount, 1m);
            AmountService.ValidateAmountNotIncluded(ParamName.CashbackAmount, 0m);
        }
    }
}
