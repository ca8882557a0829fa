/*
 * Immutable display options for an events window, with every toggle defaulting on except SmartTab.
 */
namespace TALRIVO.Domain;

public sealed record EventsWindowSettings
{
    public string ActiveTab { get; init; } = "Events";

    public bool LegendVisible { get; init; } = true;

    public bool NewsVisible { get; init; } = true;

    public bool SmartTab { get; init; }

    public bool AutoScrollEvents { get; init; } = true;

    public bool AutoScrollLogs { get; init; } = true;

    public bool EventsScrollbar { get; init; } = true;

    public bool LogsScrollbar { get; init; } = true;

    public EventsWindowSettings Normalize()
    {
        // The match is exact and case-sensitive, so "logs" or null becomes "Events"; the with
        // expression copies all other settings unchanged.
        EventsWindowSettings normalized = this with
        {
            ActiveTab = ActiveTab is "Events" or "Logs" or "System"
                ? ActiveTab
                : "Events"
        };
        return normalized;
    }
}
