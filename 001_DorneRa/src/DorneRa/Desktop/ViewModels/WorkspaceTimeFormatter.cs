/*
 * Converts timestamps into the workspace display time zone and formats session server times for
 * display. The zone comes from the user's selection, else from the persisted id via
 * WorkspaceTimeZone.Resolve. Server time text is parsed first as general date text, then as an
 * unzoned "yyyyMMdd HH:mm:ss" prefix read in the display zone, and reformatted with an explicit
 * offset; text failing both parses is shown unchanged.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceTimeFormatter
{
    public TimeZoneInfo ResolveDisplayTimeZone(TimeZoneOptionViewModel? selectedTimeZone, string? persistedTimeZoneId)
    {
        return selectedTimeZone?.TimeZone ?? WorkspaceTimeZone.Resolve(persistedTimeZoneId);
    }

    public DateTimeOffset FormatDisplayTime(DateTimeOffset timestampUtc, TimeZoneInfo displayTimeZone)
    {
        return TimeZoneInfo.ConvertTime(timestampUtc, displayTimeZone);
    }

    public string FormatSessionServerTime(string? value, TimeZoneInfo displayTimeZone)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "-";
        }

        return TryParseSessionServerTimeUtc(value, displayTimeZone, out var parsedUtc)
            ? FormatSessionServerTime(parsedUtc, displayTimeZone)
            : value;
    }

    public string FormatSessionServerTime(DateTimeOffset timestampUtc, TimeZoneInfo displayTimeZone)
    {
        var display = FormatDisplayTime(timestampUtc, displayTimeZone);
        // Example: 14:30 UTC in a UTC+2 zone gives 16:30:00 followed by the offset text from
        // WorkspaceTimeZone.FormatOffset.
        return display.ToString("yyyy-MM-dd HH:mm:ss ") + WorkspaceTimeZone.FormatOffset(display.Offset);
    }

    public bool TryParseSessionServerTimeUtc(string value, TimeZoneInfo displayTimeZone, out DateTimeOffset timestampUtc)
    {
        timestampUtc = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Any text this parser accepts is normalized to UTC here, so the fallback below only sees
        // strings it rejects.
        if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var offsetAware))
        {
            timestampUtc = offsetAware.ToUniversalTime();
            return true;
        }

        // Only the first two space-separated tokens are used, so any trailing token such as a zone
        // name is ignored and the wall time is read in the display zone.
        var separator = value.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (separator.Length >= 2
            && DateTime.TryParseExact(
                separator[0] + " " + separator[1],
                "yyyyMMdd HH:mm:ss",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var unzoned))
        {
            // Unspecified kind makes ConvertTimeToUtc apply the display zone's rules; a wall time
            // inside a daylight-saving gap makes that call throw.
            timestampUtc = new DateTimeOffset(
                TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(unzoned, DateTimeKind.Unspecified), displayTimeZone),
                TimeSpan.Zero);
            return true;
        }

        return false;
    }
}
