using TALRIVO.Application.Services;
using Xunit;

namespace TALRIVO.Tests.Application;

/// <summary>
/// The French phrase the quote voice speaks for a price.
/// </summary>
public sealed class PriceSpeechTests
{
    [Theory]
    [InlineData("12.05", 2, "douze virgule zéro cinq")]
    [InlineData("12.35", 2, "douze virgule trente-cinq")]
    public void A_price_is_spoken_with_its_fraction_digits(string price, int digits, string spoken) =>
        Assert.Equal(spoken, PriceSpeechFormatter.FormatDecimal(decimal.Parse(price, System.Globalization.CultureInfo.InvariantCulture), digits));
}
