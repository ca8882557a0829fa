namespace TALRIVO.Domain;

/// <summary>
/// Conversions between decimal prices and double screen geometry that never throw: a non-finite
/// double becomes zero and an out-of-range one the nearest decimal limit.
/// </summary>
public static class StableNumerics
{
    public static double ToDouble(this decimal value) => (double)value;

    public static decimal ToDecimal(this double value) =>
        !double.IsFinite(value) ? 0m
        : value >= (double)decimal.MaxValue ? decimal.MaxValue
        : value <= (double)decimal.MinValue ? decimal.MinValue
        : (decimal)value;

    /// <summary>Rounds half away from zero unless another mode is given.</summary>
    public static double Round(double value, int digits, MidpointRounding mode = MidpointRounding.AwayFromZero) =>
        Math.Round(value, digits, mode);
}
