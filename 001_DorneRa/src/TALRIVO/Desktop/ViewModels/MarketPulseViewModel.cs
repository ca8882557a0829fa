/*
 * Keeps an ordered list of per-role market pulse items and a server clock with an event banner for
 * a desktop view. ApplyLayout reconciles the bound Items collection against the enabled
 * definitions of a normalized layout, reusing item view models by role and moving or inserting
 * them in place. ApplySession turns a server time string into clock text and then derives the
 * banner label and colors from that text. ApplyRuntime routes an instrument update to the first
 * item that matches it.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TALRIVO.Desktop.ViewModels;

public sealed partial class MarketPulseViewModel : ObservableObject
{
    private static readonly CultureInfo NumberFormat = CultureInfo.InvariantCulture;

    /// <summary>
    /// Role lookup kept in step with Items: every removal or insertion touches both, so an item is
    /// reused rather than recreated while its role stays enabled.
    /// </summary>
    private readonly Dictionary<MarketPulseRole, MarketPulseItemViewModel> _items = [];

    public ObservableCollection<MarketPulseItemViewModel> Items { get; } = [];

    [ObservableProperty]
    private string serverTimeText = "--:--:--";

    [ObservableProperty]
    private string eventText = string.Empty;

    [ObservableProperty]
    private bool eventVisible;

    [ObservableProperty]
    private string eventBrush = "#9CA8B4";

    [ObservableProperty]
    private string clockAccentBrush = "#2B3846";

    public void ApplyLayout(MarketPulseLayoutDocument layout)
    {
        MarketPulseLayoutDocument normalized = layout.Normalize();
        // Role breaks ties between equal DisplayOrder values, so the resulting order does not
        // depend on the layout's item order.
        MarketPulseItemDefinition[] enabled = normalized.Items
            .Where(item => item.Enabled)
            .OrderBy(item => item.DisplayOrder)
            .ThenBy(item => item.Role)
            .ToArray();
        HashSet<MarketPulseRole> enabledRoles = enabled.Select(item => item.Role).ToHashSet();

        // Snapshotted with ToArray because removing from Items while enumerating it would throw.
        foreach (MarketPulseItemViewModel item in Items
                     .Where(item => !enabledRoles.Contains(item.Role))
                     .ToArray())
        {
            Items.Remove(item);
            _items.Remove(item.Role);
        }

        for (int index = 0; index < enabled.Length; index++)
        {
            MarketPulseItemDefinition definition = enabled[index];
            if (!_items.TryGetValue(definition.Role, out MarketPulseItemViewModel? item))
            {
                item = new MarketPulseItemViewModel(definition.Role);
                _items[definition.Role] = item;
            }

            item.ApplyDefinition(definition);
            if (!Items.Contains(item))
            {
                // Positions before index already hold their final items, so Count is at least
                // index and the clamp only guards Insert; with two items placed and index 2 the
                // item is appended.
                Items.Insert(Math.Min(index, Items.Count), item);
            }
            else
            {
                // After each pass, positions 0 through index match the enabled order, so when the
                // loop ends Items mirrors the layout exactly.
                int oldIndex = Items.IndexOf(item);
                if (oldIndex != index)
                {
                    Items.Move(oldIndex, index);
                }
            }
        }
    }

    public void ApplySession(string formattedServerTime)
    {
        string normalized = FormatClockTime(formattedServerTime);

        // FormatClockTime returns "-" for blank input, which shows here as the placeholder.
        ServerTimeText = string.IsNullOrWhiteSpace(normalized) || normalized == "-"
            ? "--:--:--"
            : normalized;
        ApplyEventState(ServerTimeText);
    }

    public void ApplyRuntime(InstrumentRuntimeState state)
    {
        MarketPulseItemViewModel? item = ResolveItem(state);
        item?.ApplyRuntime(state);
    }

    /// <summary>
    /// Linear scan that returns the first match; with no match ApplyRuntime silently drops the
    /// update.
    /// </summary>
    private MarketPulseItemViewModel? ResolveItem(InstrumentRuntimeState state)
    {
        foreach (MarketPulseItemViewModel item in Items)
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
        // Tries the current culture first, then the invariant one; if both fail the banner is
        // reset to its idle look.
        if (!TimeOnly.TryParse(serverTime, CultureInfo.CurrentCulture, DateTimeStyles.None, out TimeOnly currentTime)
            && !TimeOnly.TryParse(serverTime, NumberFormat, DateTimeStyles.None, out currentTime))
        {
            EventText = string.Empty;
            EventVisible = false;
            EventBrush = "#9CA8B4";
            ClockAccentBrush = "#2B3846";
            return;
        }

        double seconds = currentTime.ToTimeSpan().TotalSeconds;
        // Branches are checked in order, so overlapping windows go to the earlier one: 15:29:55
        // and 15:31:00 are 65 seconds apart, so between 15:30:15 and 15:30:40 the Bell wins over
        // NY open.
        if (IsNear(seconds, new TimeOnly(8, 59, 55).ToTimeSpan().TotalSeconds)
            || IsNear(seconds, new TimeOnly(15, 29, 55).ToTimeSpan().TotalSeconds)
            || IsNear(seconds, new TimeOnly(17, 29, 55).ToTimeSpan().TotalSeconds)
            || IsNear(seconds, new TimeOnly(21, 59, 55).ToTimeSpan().TotalSeconds))
        {
            EventText = "Bell";
            EventVisible = true;
            EventBrush = "#F2D16B";
            ClockAccentBrush = "#5D4B1E";
        }
        else if (IsNear(seconds, new TimeOnly(9, 1, 10).ToTimeSpan().TotalSeconds))
        {
            EventText = "Paris open";
            EventVisible = true;
            EventBrush = "#24E36D";
            ClockAccentBrush = "#145A35";
        }
        else if (IsNear(seconds, new TimeOnly(15, 31, 0).ToTimeSpan().TotalSeconds))
        {
            EventText = "NY open";
            EventVisible = true;
            EventBrush = "#24E36D";
            ClockAccentBrush = "#145A35";
        }
        else if (IsNear(seconds, new TimeOnly(17, 36, 10).ToTimeSpan().TotalSeconds)
            || IsNear(seconds, new TimeOnly(22, 1, 0).ToTimeSpan().TotalSeconds))
        {
            EventText = "Close";
            EventVisible = true;
            EventBrush = "#FF4050";
            ClockAccentBrush = "#6C1721";
        }
        else
        {
            EventText = string.Empty;
            EventVisible = false;
            EventBrush = "#9CA8B4";
            ClockAccentBrush = "#2B3846";
        }
    }

    /// <summary>
    /// Inclusive 45-second window on either side, e.g. a 08:59:55 target matches from 08:59:10 to
    /// 09:00:40.
    /// </summary>
    private static bool IsNear(double seconds, double targetSeconds) =>
        Math.Abs(seconds - targetSeconds) <= 45;

    private static string FormatClockTime(string formattedServerTime)
    {
        if (string.IsNullOrWhiteSpace(formattedServerTime))
        {
            return "-";
        }

        // A full timestamp is reduced to its time of day in its own offset, with no conversion to
        // local time.
        if (DateTimeOffset.TryParse(
                formattedServerTime,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AllowWhiteSpaces,
                out DateTimeOffset timestamp))
        {
            return timestamp.ToString("HH:mm:ss", NumberFormat);
        }

        // Fallback takes the first space-separated token with exactly two colons, so "Mon 09:30:15
        // CET" yields "09:30:15"; otherwise the input is returned unchanged.
        string[] parts = formattedServerTime.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string? timeCandidate = parts.FirstOrDefault(part => part.Count(character => character == ':') == 2);
        if (!string.IsNullOrWhiteSpace(timeCandidate))
        {
            return timeCandidate;
        }

        return formattedServerTime;
    }
}
