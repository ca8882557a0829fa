using System.Globalization;

namespace TALRIVO.Desktop.ViewModels;

/// <summary>Evaluates the fixed French market bells in a named local zone.</summary>
public static class MarketBellSchedule
{
    /// <summary>
    /// Each bell is five seconds before a minute boundary, in the local time of the given zone.
    /// </summary>
    private static readonly TimeSpan[] BellTimes = [
        new(8, 59, 55), new(15, 29, 55), new(17, 29, 55), new(21, 59, 55)];

    /// <summary>Returns a stable due identity during the first two seconds of a scheduled local bell.</summary>
    public static string? GetDueKey(DateTimeOffset clockUtc, TimeZoneInfo parisTimeZone)
    {
        var local = TimeZoneInfo.ConvertTime(clockUtc, parisTimeZone);
        // Weekday is judged in the local zone, not UTC, so a late UTC Friday can already be
        // Saturday locally.
        if (local.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) return null;
        foreach (var bell in BellTimes)
        {
            var elapsed = local.TimeOfDay - bell;
            // The two-second window [bell, bell+2s) lets a polling caller see the same key more
            // than once; the key is date plus bell time, so repeats can be deduplicated.
            if (elapsed >= TimeSpan.Zero && elapsed < TimeSpan.FromSeconds(2))
                return $"{local.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}:{bell:hh\\:mm\\:ss}";
        }
        return null;
    }
}
