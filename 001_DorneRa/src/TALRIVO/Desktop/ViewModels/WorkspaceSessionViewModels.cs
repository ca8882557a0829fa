/*
 * Holds small helpers that the workspace window uses for session commands, status-bar promotion,
 * summary text, time display and window placement. Connect and disconnect receive the broker call
 * and a snapshot getter as delegates. They run the call, then report the snapshot's status
 * message. The summary view model builds one line of text from the card states and the session
 * snapshot, and publishes it through a generated observable property. The time formatter resolves
 * a display zone and converts server times between that zone and UTC. The time-zone and placement
 * workflows turn stored choices into result records for the caller to apply.
 */
using TALRIVO.Application;
using TALRIVO.Domain;
using TALRIVO.Desktop.Runtime;
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace TALRIVO.Desktop.ViewModels;

public sealed class WorkspaceSessionCommandWorkflow
{
    public async Task<WorkspaceSessionCommandResult> ConnectAsync(
        BrokerSessionOptions options,
        Func<BrokerSessionOptions, CancellationToken, Task> connectAsync,
        Func<BrokerSessionSnapshot> getSessionSnapshot,
        CancellationToken cancellationToken = default)
    {
        // Any exception from the connect delegate or the snapshot getter, cancellation included,
        // becomes a Failure carrying its message, so callers get a result instead of a throw.
        try
        {
            await connectAsync(options, cancellationToken);
            return WorkspaceSessionCommandResult.Success(getSessionSnapshot().StatusMessage);
        }
        catch (Exception exception)
        {
            return WorkspaceSessionCommandResult.Failure(exception.Message);
        }
    }

    public async Task<WorkspaceSessionCommandResult> DisconnectAsync(
        Func<CancellationToken, Task> disconnectAsync,
        Func<BrokerSessionSnapshot> getSessionSnapshot,
        CancellationToken cancellationToken = default)
    {
        // There is no catch here, so exceptions from the disconnect delegate or the snapshot
        // getter reach the caller.
        await disconnectAsync(cancellationToken);
        return WorkspaceSessionCommandResult.Success(getSessionSnapshot().StatusMessage);
    }
}

public sealed class WorkspaceStatusPromotionViewModel
{
    /// <summary>
    /// Diagnostics without an instrument key count as workspace-wide and are always promoted;
    /// instrument-scoped ones are promoted only for errors, rate limits or control events.
    /// </summary>
    public bool ShouldPromoteDiagnostic(IBrokerDiagnosticsEvent entry)
    {
        return string.IsNullOrWhiteSpace(entry.InstrumentKey)
            || entry.Kind is BrokerDiagnosticKind.Error or BrokerDiagnosticKind.RateLimit or BrokerDiagnosticKind.Control;
    }

    public bool ShouldPromoteSession(BrokerSessionSnapshot snapshot)
    {
        // Faulted, reconnecting and disconnected states are promoted, and so is any message
        // containing "Reconnected" in any letter case, whatever the state.
        return snapshot.State is BrokerConnectionState.Faulted or BrokerConnectionState.Reconnecting or BrokerConnectionState.Disconnected
            || snapshot.StatusMessage.Contains("Reconnected", StringComparison.OrdinalIgnoreCase);
    }
}

public sealed partial class WorkspaceSummaryViewModel : ObservableObject
{
    /// <summary>
    /// The toolkit generates a public Summary property with change notification from this field;
    /// this initial text shows until the first Refresh.
    /// </summary>
    [ObservableProperty]
    private string summary = "0 panels · Disconnected";

    /// <summary>
    /// Rebuilds the whole text on each call, with segments in a fixed order and zero counts left
    /// out. For example, three cards with one stale, session text "Connected" and selected symbol
    /// "ES" give "3 panel(s) · Connected · Auto market data · Stale 1 · Selected ES".
    /// </summary>
    public void Refresh(
        IReadOnlyCollection<InstrumentCardViewModel> instruments,
        InstrumentCardViewModel? selectedInstrument,
        BrokerSessionSnapshot session,
        string sessionText,
        bool useDelayedData)
    {
        var selectedSymbol = selectedInstrument?.Instrument.DisplaySymbol;
        var parts = new List<string>
        {
            $"{instruments.Count} panel(s)",
            sessionText,
            "Auto market data",
        };

        if (session.State == BrokerConnectionState.Reconnecting && session.ReconnectAttempt > 0)
        {
            parts.Add($"Retry {session.ReconnectAttempt}");
        }

        var staleCount = instruments.Count(card => card.LatestState.IsStale);
        if (staleCount > 0)
        {
            parts.Add($"Stale {staleCount}");
        }

        // Stale cards are excluded so a card is not counted as both stale and delayed; the issue
        // and feed-limit counts below still include stale cards.
        var quoteDelayedCount = instruments.Count(card => !card.LatestState.IsStale && card.LatestState.QuoteStatus.State == InstrumentFeedStateKind.Delayed);
        if (quoteDelayedCount > 0)
        {
            parts.Add($"Q delayed {quoteDelayedCount}");
        }

        var quoteIssueCount = instruments.Count(card => card.LatestState.QuoteStatus.State is InstrumentFeedStateKind.Rejected or InstrumentFeedStateKind.Failed);
        if (quoteIssueCount > 0)
        {
            parts.Add($"Q issues {quoteIssueCount}");
        }

        // A card counts once even if several of its bars, tape and depth feeds are rejected or
        // failed.
        var optionalLimitCount = instruments.Count(card => HasOptionalFeedLimit(card.LatestState));
        if (optionalLimitCount > 0)
        {
            parts.Add($"Feed limits {optionalLimitCount}");
        }

        if (!string.IsNullOrWhiteSpace(selectedSymbol))
        {
            parts.Add("Selected " + selectedSymbol);
        }

        Summary = string.Join(" · ", parts);
    }

    private static bool HasOptionalFeedLimit(InstrumentRuntimeState state)
    {
        return state.BarsStatus.State is InstrumentFeedStateKind.Rejected or InstrumentFeedStateKind.Failed
            || state.TapeStatus.State is InstrumentFeedStateKind.Rejected or InstrumentFeedStateKind.Failed
            || state.DepthStatus.State is InstrumentFeedStateKind.Rejected or InstrumentFeedStateKind.Failed;
    }
}

public sealed class WorkspaceTimeFormatter
{
    public TimeZoneInfo ResolveDisplayTimeZone(TimeZoneOptionViewModel? selectedTimeZone, string? persistedTimeZoneId)
    {
        // An explicit selection wins; otherwise the persisted id goes to
        // WorkspaceTimeZone.Resolve.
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

        // Text that neither parse path accepts is shown exactly as received.
        if (!TryParseSessionServerTimeUtc(value, displayTimeZone, out var timestampUtc))
        {
            return value;
        }

        return FormatSessionServerTime(timestampUtc, displayTimeZone);
    }

    public string FormatSessionServerTime(DateTimeOffset timestampUtc, TimeZoneInfo displayTimeZone)
    {
        var timestamp = FormatDisplayTime(timestampUtc, displayTimeZone);
        return $"{timestamp:yyyy-MM-dd HH:mm:ss} {WorkspaceTimeZone.FormatOffset(timestamp.Offset)}";
    }

    public bool TryParseSessionServerTimeUtc(string? value, TimeZoneInfo displayTimeZone, out DateTimeOffset timestampUtc)
    {
        timestampUtc = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // First tries a general parse with the invariant culture; an offset written in the text is
        // honoured, and the result is normalised to UTC.
        if (DateTimeOffset.TryParse(
                value,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind,
                out var parsed))
        {
            timestampUtc = parsed.ToUniversalTime();
            return true;
        }

        // Fallback for the compact "yyyyMMdd HH:mm:ss" form; tokens after the first two, such as a
        // zone label, are ignored.
        var parts = value.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2 &&
            DateTime.TryParseExact(
                parts[0] + " " + parts[1],
                "yyyyMMdd HH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None,
                out var parsedLocal))
        {
            // The wall-clock value is read as display-zone time rather than machine-local time,
            // then converted to UTC; ConvertTimeToUtc throws for a time that falls in that zone's
            // daylight-saving gap.
            timestampUtc = new DateTimeOffset(
                TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(parsedLocal, DateTimeKind.Unspecified), displayTimeZone),
                TimeSpan.Zero);
            return true;
        }

        return false;
    }
}

public sealed class WorkspaceTimeZoneCommandWorkflow
{
    public WorkspaceTimeZoneCommandResult ApplySelection(
        TimeZoneOptionViewModel? selected,
        IEnumerable<TimeZoneOptionViewModel> availableTimeZones,
        bool initialized)
    {
        // A cleared selection falls back to the default zone from the available list, so a zone is
        // always chosen.
        if (selected is null)
        {
            return WorkspaceTimeZoneCommandResult.Fallback(
                TimeZoneOptionViewModel.Resolve(availableTimeZones, WorkspaceTimeZone.DefaultId));
        }

        return WorkspaceTimeZoneCommandResult.Apply(initialized);
    }
}

public sealed class WorkspaceWindowPlacementWorkflow
{
    public WorkspaceWindowPlacementResult Apply(WindowLayoutDocument window)
    {
        // Zero or negative stored sizes become null, meaning no size to apply.
        var width = window.Width > 0 ? (double?)window.Width : null;
        var height = window.Height > 0 ? (double?)window.Height : null;
        // A position is produced only when both X and Y are stored. Coordinates are rounded
        // half-to-even, so 10.5 becomes 10 and 11.5 becomes 12.
        var position = window.X is { } x && window.Y is { } y
            ? new WorkspaceWindowPosition((int)Math.Round(x), (int)Math.Round(y))
            : null;

        return new WorkspaceWindowPlacementResult(width, height, position, window.IsMaximized);
    }
}
