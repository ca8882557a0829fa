/*
 * Converts a UTC clock to Paris time and, on weekdays, reports a key when the clock falls just
 * after one of four fixed bell times. Returns null otherwise.
 */
using System.Globalization;

namespace DorneRa.Desktop.ViewModels;

public static class MarketBellSchedule
{
    private static readonly TimeSpan[] BellTimes =
    [
        new(8, 59, 55),
        new(15, 29, 55),
        new(17, 29, 55),
        new(21, 59, 55)
    ];

    public static string? GetDueKey(DateTimeOffset clockUtc, TimeZoneInfo parisTimeZone)
    {
        var paris = TimeZoneInfo.ConvertTime(clockUtc, parisTimeZone);
        if (paris.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday)
        {
            return null;
        }

        foreach (var bellTime in BellTimes)
        {
            var delta = paris.TimeOfDay - bellTime;
            // The window is [0, 2) seconds after a bell, so 08:59:56.5 matches 08:59:55. Every
            // tick in that window yields the same date-and-bell key.
            if (delta >= TimeSpan.Zero && delta < TimeSpan.FromSeconds(2))
            {
                return $"{paris.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}:{bellTime}";
            }
        }

        return null;
    }
}
