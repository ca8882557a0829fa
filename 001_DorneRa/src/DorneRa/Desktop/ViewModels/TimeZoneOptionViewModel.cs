/*
 * Builds the time zone choices for a picker and maps a stored zone id back to one of them,
 * creating a new option when the list lacks it.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed class TimeZoneOptionViewModel
{
    public TimeZoneOptionViewModel(TimeZoneInfo timeZone, string label)
    {
        TimeZone = timeZone;
        Id = timeZone.Id;
        Label = label;
    }

    public string Id { get; }
    public string Label { get; }
    public TimeZoneInfo TimeZone { get; }

    public override string ToString() => Label;

    public static IReadOnlyList<TimeZoneOptionViewModel> CreateDefaultList()
    {
        var items = new List<TimeZoneOptionViewModel>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Local and UTC go first; the seen set keys on Id, so their later system-list entries are
        // skipped and these labels win.
        Add(TimeZoneInfo.Local, $"Local ({TimeZoneInfo.Local.Id})");
        Add(TimeZoneInfo.Utc, "UTC");
        foreach (var zone in TimeZoneInfo.GetSystemTimeZones()
                     .OrderBy(entry => entry.BaseUtcOffset)
                     .ThenBy(entry => entry.Id, StringComparer.Ordinal))
        {
            Add(zone, $"{WorkspaceTimeZone.FormatOffset(zone.BaseUtcOffset)} · {zone.Id}");
        }

        return items;

        void Add(TimeZoneInfo zone, string label)
        {
            if (seen.Add(zone.Id)) items.Add(new TimeZoneOptionViewModel(zone, label));
        }
    }

    public static TimeZoneOptionViewModel Resolve(
        IEnumerable<TimeZoneOptionViewModel> options,
        string timeZoneId)
    {
        var normalizedId = WorkspaceTimeZone.NormalizeId(timeZoneId);
        // The fallback option comes from WorkspaceTimeZone.Resolve, is labelled with the bare
        // normalized id, and is returned without being added to options.
        return options.FirstOrDefault(option => option.Id.Equals(normalizedId, StringComparison.Ordinal))
               ?? new TimeZoneOptionViewModel(WorkspaceTimeZone.Resolve(normalizedId), normalizedId);
    }
}
