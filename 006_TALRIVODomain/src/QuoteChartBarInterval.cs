/*
 * Chart bar intervals from five seconds to one hour, shortest first.
 */
namespace TALRIVO.Domain;

public enum QuoteChartBarInterval
{
    FiveSeconds = 0,
    OneMinute = 1,
    FiveMinutes = 2,
    FifteenMinutes = 3,
    OneHour = 4
}
