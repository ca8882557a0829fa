namespace TALRIVO.Domain;

/// <summary>
/// Explicit numbers keep each member's value fixed if members are reordered.
/// </summary>
public enum AudioCueKind
{
    Speech = 0,
    PriceMove = 1,
    QuantityMove = 2,
    NewHigh = 3,
    NewLow = 4,
    MarketBell = 5,
    MarketEvent = 6,
    MarketAlert = 7,
    TradeEntry = 8,
    TradeExitWin = 9,
    TradeExitLoss = 10,
    TestSound = 11,
    TestSpeech = 12
}
