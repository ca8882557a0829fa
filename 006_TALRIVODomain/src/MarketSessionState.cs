/*
 * Market session states. The default value is Unknown.
 */
namespace TALRIVO.Domain;

public enum MarketSessionState
{
    Unknown = 0,
    Open = 1,
    AfterHours = 2,
    Closed = 3
}
