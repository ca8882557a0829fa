/*
 * Checks stored time zone ids, falling back to the machine's local zone, and formats UTC offsets
 * as UTC±hh:mm.
 */
namespace TALRIVO.Domain;

public static class WorkspaceTimeZone
{
    public static string DefaultId => TimeZoneInfo.Local.Id;

    public static string NormalizeId(string? timeZoneId)
    {
        if (string.IsNullOrWhiteSpace(timeZoneId))
        {
            return DefaultId;
        }

        try
        {
            // Returns the system's own Id for the trimmed input. Unknown or invalid zones fall
            // back to the local zone.
            return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId.Trim()).Id;
        }
        catch (TimeZoneNotFoundException)
        {
            return DefaultId;
        }
        catch (InvalidTimeZoneException)
        {
            return DefaultId;
        }
    }

    public static TimeZoneInfo Resolve(string? timeZoneId) => TimeZoneInfo.FindSystemTimeZoneById(NormalizeId(timeZoneId));

    public static string FormatOffset(TimeSpan offset)
    {
        var sign = offset < TimeSpan.Zero ? "-" : "+";
        var absolute = offset.Duration();
        // An offset of -5:30 gives UTC-05:30, and zero gives UTC+00:00.
        return $"UTC{sign}{absolute.Hours:00}:{absolute.Minutes:00}";
    }
}
