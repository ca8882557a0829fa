/*
 * Three market pages with no explicit values, so Futures is zero and the default.
 */
namespace TALRIVO.Application.Services;

public enum LegacyMarketsPage
{
    Futures,
    France,
    UnitedStates
}
