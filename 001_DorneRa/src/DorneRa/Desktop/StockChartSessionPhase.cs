/*
 * Classifies a stock chart's session phase, with Unknown, the first member, as the default value.
 */
namespace DorneRa.Desktop;

public enum StockChartSessionPhase
{
    Unknown,
    Regular,
    Extended,
    Closed
}
