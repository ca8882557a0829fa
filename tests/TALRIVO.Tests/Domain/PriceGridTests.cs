using Xunit;
using TALRIVO.Domain;

namespace TALRIVO.Tests.Domain;

public sealed class PriceGridTests
{
    // Tiers: 0.01 below 1, 0.05 from 1, 0.1 from 10.
    private static readonly ContractPriceRule Rule = new(26, "SMART",
        [new(0m, 0.01m), new(1m, 0.05m), new(10m, 0.1m)]);

    [Theory]
    [InlineData("0.999", "1", "0.99")]      // rounding up crosses into the next tier's low edge
    [InlineData("1.07", "1.1", "1.05")]
    [InlineData("10.17", "10.2", "10.1")]
    [InlineData("10.2", "10.2", "10.2")]
    public void RoundsToTheTierOfThePrice(string price, string up, string down)
    {
        Assert.Equal(decimal.Parse(up), Rule.RoundUp(decimal.Parse(price)));
        Assert.Equal(decimal.Parse(down), Rule.RoundDown(decimal.Parse(price)));
    }

    [Theory]
    [InlineData("1.05", true)]
    [InlineData("1.02", false)]
    [InlineData("10.15", false)]
    [InlineData("0", false)]
    public void AlignmentFollowsTheTierIncrement(string price, bool aligned) =>
        Assert.Equal(aligned, Rule.IsAligned(decimal.Parse(price)));

    [Fact]
    public void AnUnusableRuleNeitherAlignsNorRounds()
    {
        var gap = Rule with { Increments = [new(0.5m, 0.01m)] };        // band does not start at zero
        // The bands must rise; listing 10 before 1 makes the rule unusable.
        var descending = Rule with { Increments = [new(0m, 0.01m), new(10m, 0.1m), new(1m, 0.05m)] };
        Assert.False(gap.IsValid);
        Assert.False(descending.IsValid);
        // An unusable rule reports no price as aligned, and rounding with it throws instead of
        // guessing a tier.
        Assert.False(gap.IsAligned(1m));
        Assert.Throws<InvalidOperationException>(() => descending.RoundUp(1m));
    }

    [Theory]
    [InlineData(null, "0.25", "10.5", true)]         // no rule: plain MinTick grid
    [InlineData(null, "0.25", "10.3", false)]
    [InlineData(null, "0", "10", false)]             // no tick known
    [InlineData("SMART", "0.01", "10.15", false)]    // the rule replaces the plain tick check
    [InlineData("smart", "0.01", "10.2", true)]      // exchange compared ignoring case
    [InlineData("ISLAND", "0.01", "10.2", false)]    // a rule for another exchange never aligns
    public void GridUsesTheRuleOfTheInstrumentsExchange(string? ruleExchange, string minTick, string price, bool aligned)
    {
        var instrument = new ResolvedInstrument
        {
            Exchange = "SMART", MinTick = decimal.Parse(minTick),
            PriceRule = ruleExchange is null ? null : Rule with { Exchange = ruleExchange }
        };
        Assert.Equal(aligned, ContractPriceGrid.IsAligned(instrument, decimal.Parse(price)));
    }

    [Fact]
    public void InstrumentsShareARuleOnlyWhenBothMatchOrBothLackOne()
    {
        ResolvedInstrument With(ContractPriceRule? rule) => new() { PriceRule = rule };
        Assert.True(ContractPriceGrid.HasSameRule(With(null), With(null)));
        Assert.False(ContractPriceGrid.HasSameRule(With(Rule), With(null)));
        // Rules match by content: exchange case and a copied increment list do not matter.
        Assert.True(ContractPriceGrid.HasSameRule(With(Rule), With(Rule with { Exchange = "smart", Increments = [.. Rule.Increments] })));
        // A different rule Id alone is enough to differ.
        Assert.False(ContractPriceGrid.HasSameRule(With(Rule), With(Rule with { Id = 27 })));
    }
}
