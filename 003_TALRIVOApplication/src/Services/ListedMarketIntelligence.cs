namespace TALRIVO.Application.Services;

/// <summary>
/// A listed-market figure (industry, activity) of a stock. No listed-market intelligence source
/// is connected, so every figure reads as unavailable.
/// </summary>
public sealed record ListedMarketIntelligence(string Field, string Value)
{
    public static ListedMarketIntelligence Unavailable(string field) => new(field, "Unavailable");
}
