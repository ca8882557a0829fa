/*
 * Tape display modes, trades or five-second bars. Trades is the default.
 */
namespace TALRIVO.Domain;

public enum QuoteTapeDisplayMode
{
    Trades = 0,
    FiveSecondBars = 1
}
