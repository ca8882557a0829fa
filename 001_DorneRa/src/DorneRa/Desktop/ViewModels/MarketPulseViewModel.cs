/*
 * Drives the market pulse strip. ApplyLayout syncs the ordered Items collection with the layout's
 * enabled definitions, reusing item view models kept by role in _items. ApplySession reduces the
 * server time text to a clock string, then sets an event label and brushes when that clock is near
 * a scheduled time. ApplyRuntime hands instrument state to the first item in Items that matches
 * it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public partial class MarketPulseViewModel : ObservableObject
{
    private static readonly CultureInfo NumberFormat = CultureInfo.InvariantCulture;
    /// <summary>
    /// Lookup by role that holds the same instances as Items, so reapplying a layout reuses
    /// existing items instead of replacing them.
    /// </summary>
    private readonly Dictionary<MarketPulseRole, MarketPulseItemViewModel> _items = [];

    [ObservableProperty]
    private string serverTimeText = "--:--:--";

    [ObservableProperty]
    private string eventText = string.Empty;

    [ObservableProperty]
    private bool eventVisible;

    [ObservableProperty]
    private string eventBrush = "#9CA8B4";

    [ObservableProperty]
    private string clockAccentBrush = "#354350";

    public ObservableCollection<MarketPulseItemViewModel> Items { get; } = [];

    public void ApplyLayout(MarketPulseLayoutDocument layout)
    {
        var normalized = layout.Normalize();
        // Sorts by DisplayOrder, with Role as the tiebreak so that equal orders still give a
        // stable sequence.
        var definitions = normalized.Items
            .Where(item => item.Enabled)
            .OrderBy(item => item.DisplayOrder)
            .ThenBy(item => item.Role)
            .ToArray();
        var enabledRoles = definitions.Select(item => item.Role).ToHashSet();

        // Takes a snapshot with ToArray because Items is modified inside the loop. Roles that are
        // no longer enabled are removed from both collections.
        foreach (var stale in Items
                     .Where(item => !enabledRoles.Contains(item.Role))
                     .ToArray())
        {
            Items.Remove(stale);
            _items.Remove(stale.Role);
        }

        // After each pass, Items[index] holds definitions[index]. Existing items are moved rather
        // than removed and reinserted, so the same instance stays bound. Math.Min keeps Insert
        // within the collection's bounds.
        for (var index = 0; index < definitions.Length; index++)
        {
            var definition = definitions[index];
            if (!_items.TryGetValue(definition.Role, out var item))
            {
                item = new MarketPulseItemViewModel(definition.Role);
                _items[definition.Role] = item;
            }

            item.ApplyDefinition(definition);
            if (!Items.Contains(item))
            {
                Items.Insert(Math.Min(index, Items.Count), item);
            }
            else
            {
                var currentIndex = Items.IndexOf(item);
                if (currentIndex != index)
                {
                    Items.Move(currentIndex, index);
                }
            }
        }
    }

    public void ApplySession(string formattedServerTime)
    {
        var clock = FormatClockTime(formattedServerTime);
        // "-" is what FormatClockTime returns for blank input; both cases show the placeholder
        // clock.
        ServerTimeText = string.IsNullOrWhiteSpace(clock) || clock == "-"
            ? "--:--:--"
            : clock;

        ApplyEventState(ServerTimeText);
    }

    public void ApplyRuntime(InstrumentRuntimeState state)
    {
        var item = ResolveItem(state);
        item?.ApplyRuntime(state);
    }

    /// <summary>
    /// Items are scanned in display order and the first match wins. With no match, null is returned
    /// and ApplyRuntime does nothing.
    /// </summary>
    private MarketPulseItemViewModel? ResolveItem(InstrumentRuntimeState state)
    {
        foreach (var item in Items)
        {
            if (item.Matches(state.Instrument.StableKey, state.Instrument))
            {
                return item;
            }
        }

        return null;
    }

    private void ApplyEventState(string serverTime)
    {
        // Tries the current culture, then the invariant culture. If neither parses, the event is
        // hidden.
        if (!TimeOnly.TryParse(serverTime, CultureInfo.CurrentCulture, DateTimeStyles.None, out var time)
            && !TimeOnly.TryParse(serverTime, NumberFormat, DateTimeStyles.None, out time))
        {
            EventText = string.Empty;
            EventVisible = false;
            EventBrush = "#9CA8B4";
            ClockAccentBrush = "#5D4B1E";
            return;
        }

        // The order of the checks decides overlaps, since each window spans ±45 s. The 08:59:55
        // bell covers 08:59:10–09:00:40 and Paris open at 09:01:10 covers 09:00:25–09:01:55. A
        // time of 09:00:30 therefore shows "bell" because the bell is checked first. The same
        // happens between the 15:29:55 bell and the 15:31:00 open.
        var seconds = time.ToTimeSpan().TotalSeconds;
        if (IsNear(seconds, new TimeOnly(8, 59, 55).ToTimeSpan().TotalSeconds)
            || IsNear(seconds, new TimeOnly(15, 29, 55).ToTimeSpan().TotalSeconds)
            || IsNear(seconds, new TimeOnly(17, 29, 55).ToTimeSpan().TotalSeconds)
            || IsNear(seconds, new TimeOnly(21, 59, 55).ToTimeSpan().TotalSeconds))
        {
            EventText = "bell";
            EventVisible = true;
            EventBrush = "#FFBA76";
            ClockAccentBrush = "#5D4B1E";
            return;
        }

        if (IsNear(seconds, new TimeOnly(9, 1, 10).ToTimeSpan().TotalSeconds))
        {
            EventText = "paris open";
            EventVisible = true;
            EventBrush = "#85BFFF";
            ClockAccentBrush = "#2B4057";
            return;
        }

        if (IsNear(seconds, new TimeOnly(15, 31, 0).ToTimeSpan().TotalSeconds))
        {
            EventText = "ny open";
            EventVisible = true;
            EventBrush = "#85BFFF";
            ClockAccentBrush = "#2B4057";
            return;
        }

        if (IsNear(seconds, new TimeOnly(17, 36, 10).ToTimeSpan().TotalSeconds)
            || IsNear(seconds, new TimeOnly(22, 1, 0).ToTimeSpan().TotalSeconds))
        {
            EventText = "close";
            EventVisible = true;
            EventBrush = "#FFBA76";
            ClockAccentBrush = "#FFBA76";
            return;
        }

        // No window matched, so the event is hidden and the idle brushes return.
        EventText = string.Empty;
        EventVisible = false;
        EventBrush = "#9CA8B4";
        ClockAccentBrush = "#354350";
    }

    /// <summary>
    /// Inclusive on both sides, giving a 90-second window. Times are compared as plain seconds
    /// since midnight, with no wraparound.
    /// </summary>
    private static bool IsNear(double seconds, double targetSeconds)
    {
        return Math.Abs(seconds - targetSeconds) <= 45;
    }

    private static string FormatClockTime(string formattedServerTime)
    {
        if (string.IsNullOrWhiteSpace(formattedServerTime))
        {
            return "-";
        }

        // A full timestamp is reduced to its clock time in its own offset. For example, "…
        // 14:03:07 +01:00" becomes "14:03:07".
        if (DateTimeOffset.TryParse(
                formattedServerTime,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AllowWhiteSpaces,
                out var parsed))
        {
            return parsed.ToString("HH:mm:ss", NumberFormat);
        }

        // Fallback: returns the first space-separated token with exactly two colons, so "Server
        // 14:03:07 CET" gives "14:03:07". If there is none, the input is returned unchanged.
        var displayTimePart = formattedServerTime.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var firstTime = displayTimePart.FirstOrDefault(part => part.Count(character => character == ':') == 2);
        if (!string.IsNullOrWhiteSpace(firstTime))
        {
            return firstTime;
        }

        return formattedServerTime;
    }
}
