/*
 * Halt states. Unknown is -1, so the default value is NotHalted, not Unknown.
 */
namespace TALRIVO.Domain;

public enum TradingHaltState
{
    Unknown = -1,
    NotHalted = 0,
    GeneralHalt = 1,
    VolatilityHalt = 2
}
