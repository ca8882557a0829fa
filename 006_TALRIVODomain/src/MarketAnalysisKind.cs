/*
 * Lists twelve market analysis kinds covering book, spread, tape, trade and session markers.
 */
namespace TALRIVO.Domain;

public enum MarketAnalysisKind
{
    BookEvent,
    BookAlert,
    SpreadAlert,
    TapeEvent,
    TapeAlert,
    TradeSubmission,
    TradeExecution,
    TradeWin,
    TradeLoss,
    TradeBreakEven,
    SessionMarkerOpen,
    SessionMarkerClose
}
