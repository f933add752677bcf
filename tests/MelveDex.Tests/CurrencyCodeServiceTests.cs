/*
 * Checks the shared CurrencyCodeService: alphabetic codes map whatever their case, and unknown,
 * numeric or null text gives CurrencyCode.Unknown. Two unknown codes are never treated as the same
 * currency.
 */
using MelveDex.Core;
using MelveDex.Domain;
using Xunit;

namespace MelveDex.Tests
{
    public class CurrencyCodeServiceTests
    {
        [Theory]
        [InlineData("usd", CurrencyCode.USD)]
        [InlineData("EUR", CurrencyCode.EUR)]
        [InlineData("ABC", CurrencyCode.Unknown)]
        [InlineData("123", CurrencyCode.Unknown)]
        [InlineData(null, CurrencyCode.Unknown)]
        public void MapsAlphaCodesAndRejectsTheRest(string text, CurrencyCode expected)
        {
            Assert.Equal(expected, CurrencyCodeService.Instance.GetCurrencyCode(text));
        }

        [Fact]
        public void UnknownIs999AndNeverTheSameCurrency()
        {
            Assert.Equal(999, (int)CurrencyCode.Unknown);
            // Enum values follow the ISO 4217 numeric codes, with USD as 840.
            Assert.Equal(840, (int)CurrencyCode.USD);
            Assert.True(CurrencyCodeService.Instance.IsCurrencyTheSame("usd", "USD"));
            // Both "xyz" map to Unknown, and two Unknown values never count as the same currency,
            // even for identical text.
            Assert.False(CurrencyCodeService.Instance.IsCurrencyTheSame("xyz", "xyz"));
        }
    }
}
