/*
 * Names the audio cues, from speech and market moves to trade, test, alert and failure sounds.
 * Each member has an explicit number, so reordering the members keeps every value.
 */
namespace TALRIVO.Domain;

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
    TestSpeech = 12,
    CriticalPositionAlert = 13,
    CriticalProfitAndLossAlert = 14,
    StartupFailure = 15,
    ProtectionFailure = 16,
    RecoverablePositionAlert = 17,
    RecoverableProfitAndLossAlert = 18,
    CriticalOperatorAttention = 19,
    RecoverableOperatorAttention = 20,
    Blocking = 21,
    PriceAlert = 22
}
