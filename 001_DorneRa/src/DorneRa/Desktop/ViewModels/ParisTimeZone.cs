/*
 * Resolves the Paris time zone once, trying the IANA id and then the Windows id, so either
 * platform naming works.
 */
namespace DorneRa.Desktop.ViewModels;

public static class ParisTimeZone
{
    public static TimeZoneInfo Value { get; } = Resolve();

    private static TimeZoneInfo Resolve()
    {
        foreach (var identifier in new[] { "Europe/Paris", "Romance Standard Time" })
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById(identifier); }
            catch (TimeZoneNotFoundException) { }
            catch (InvalidTimeZoneException) { }
        }
        // Falls back to the local zone.
        return TimeZoneInfo.Local;
    }
}
