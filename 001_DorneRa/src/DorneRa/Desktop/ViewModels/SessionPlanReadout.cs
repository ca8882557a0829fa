/*
 * Builds the display model for a saved session plan by projecting each task definition into a row
 * of readable scope, schedule, state, next-occurrence and last-run text, then sorting the rows.
 * Create drives the projection and adds two summary lines over the tasks and loaded run history.
 * Project matches each task against the passed instrument states, presets and runs, and previews
 * its next occurrence through the scheduler's validation and planned-time calculation.
 */
using System.Globalization;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed record SessionPlanReadout(
    IReadOnlyList<SessionTaskReadout> Tasks,
    string Summary,
    string HistorySummary)
{
    /// <summary>
    /// Active tasks (enabled and not awaiting review) sort first, then by next planned time with
    /// rows lacking a preview last, then by name; a missing preset list counts as empty.
    /// </summary>
    public static SessionPlanReadout Create(
        SessionPlanDocument plan,
        IReadOnlyList<InstrumentRuntimeState> instruments,
        IReadOnlyList<SessionOccurrence> runs,
        DateTimeOffset now,
        TimeZoneInfo displayZone,
        IReadOnlyList<WorkspacePreset>? presets = null)
    {
        var rows = plan.Tasks
            .Select(rule => Project(rule, instruments, runs, now, displayZone, presets ?? []))
            .OrderBy(row => row.Definition.Enabled && !row.Definition.RequiresReview ? 0 : 1)
            .ThenBy(row => row.NextUtc ?? DateTimeOffset.MaxValue)
            .ThenBy(row => row.Name, StringComparer.Ordinal)
            .ToArray();
        // Disabled is whatever is neither active nor in review, e.g. 5 tasks with 2 active and 1
        // in review show 2 disabled.
        var enabled = plan.Tasks.Count(rule => rule.Enabled && !rule.RequiresReview);
        var review = plan.Tasks.Count(rule => rule.RequiresReview);
        return new SessionPlanReadout(
            rows,
            $"{rows.Length} saved actions · {enabled} enabled · {rows.Length - enabled - review} disabled · {review} requiring review",
            $"Recent history ({runs.Count} loaded, up to 200): {runs.Count(run => run.State == SessionRunState.Running)} pending · " +
            $"{runs.Count(run => run.State == SessionRunState.Failed)} failed · " +
            $"{runs.Count(run => run.State == SessionRunState.Interrupted)} interrupted · " +
            $"{runs.Count(run => run.State == SessionRunState.Skipped)} skipped. Open History to review outcomes.");
    }

    /// <summary>
    /// The preview comes from the try block; any ArgumentException there turns the row into an
    /// invalid-settings row with no next time.
    /// </summary>
    private static SessionTaskReadout Project(
        SessionTaskDefinition rule,
        IReadOnlyList<InstrumentRuntimeState> instruments,
        IReadOnlyList<SessionOccurrence> runs,
        DateTimeOffset now,
        TimeZoneInfo displayZone,
        IReadOnlyList<WorkspacePreset> presets)
    {
        // Stable keys are compared ignoring case; null when no loaded state matches.
        var instrument = instruments.FirstOrDefault(state => state.Instrument.StableKey.Equals(
            rule.InstrumentKey, StringComparison.OrdinalIgnoreCase))?.Instrument;
        // Only the most recently updated run of this task feeds the last-run text.
        var run = runs.Where(run => run.TaskId == rule.Id).OrderByDescending(run => run.UpdatedUtc).FirstOrDefault();
        var lastText = run is null ? "No execution in the loaded history." :
            $"Last recorded: {run.State} · {Format(run.UpdatedUtc, displayZone)} · {run.Message}";
        // An empty instrument key means a workspace-wide task; an unmatched key stays visible as
        // raw text.
        var scope = rule.InstrumentKey.Length == 0 ? "Workspace" :
            instrument is null ? "Missing instrument · " + rule.InstrumentKey :
            instrument.DisplaySymbol + " · " + instrument.StableKey;
        if (rule.Action is SessionTaskAction.ApplyPreset or SessionTaskAction.ApplyWindowPositions)
        {
            var preset = presets.FirstOrDefault(preset => preset.Id == rule.PresetId);
            scope += preset is not null ? " · Preset " + preset.Name : " · Preset unavailable · " + rule.PresetId;
        }
        if (rule.Action == SessionTaskAction.ApplyWindowPositions)
        {
            scope += " · Reviewed window positions only";
        }
        if (rule.Action == SessionTaskAction.CloseBracket &&
            rule.CloseTarget is { } target)
        {
            scope += $" · Account {target.Account} · Bracket {target.ParentIntentId}";
        }
        if (rule.Action == SessionTaskAction.BackupWorkstation &&
            rule.BackupTarget is { } backup)
        {
            scope += $" · Destination {backup.ParentDirectory}";
        }
        // Market triggers take the instrument's zone, falling back to placeholder text that is
        // later passed to ResolveTimeZone like any zone id.
        var timezone = rule.Trigger == SessionTaskTrigger.LocalTime
            ? rule.TimeZoneId
            : instrument?.TimeZoneId ?? "Unknown zone";
        var timing = rule.Trigger == SessionTaskTrigger.LocalTime
            ? rule.LocalTime + " " + timezone
            : (rule.Trigger == SessionTaskTrigger.MarketOpen ? "Market open" : "Market close") + " · " + timezone;
        // Bit 0 of Weekdays is Sunday, matching both AbbreviatedDayNames and DayOfWeek; e.g. 62
        // (bits 1 to 5) lists Mon, Tue, Wed, Thu, Fri.
        var days = string.Join(", ", Enumerable.Range(0, 7)
            .Where(day => (rule.Weekdays & (1u << day)) != 0)
            .Select(day => CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames[day]));
        // The offset format forces a sign: 15 prints "+15", -10 prints "-10", zero prints "0".
        var exactSchedule = $"{timing} · {days} · offset {rule.OffsetMinutes:+0;-0;0} min · catch-up {rule.MaximumLatenessMinutes} min";
        if (rule.RequireTradingDay && rule.InstrumentKey.Length > 0)
        {
            exactSchedule += " · known trading day required";
        }

        var state = rule.RequiresReview ? "Review required" : rule.Enabled ? "Enabled" : "Disabled";
        var brush = rule.RequiresReview ? "#F1C46B" : rule.Enabled ? "#8DD9B0" : "#A8B5C1";
        DateTimeOffset? nextUtc = null;
        string next;
        try
        {
            SessionTaskScheduler.ValidateTask(rule);
            // Window-position tasks also need the preset to exist and its current window
            // fingerprint to equal the saved one, ignoring case.
            if (rule.Action == SessionTaskAction.ApplyWindowPositions)
            {
                var preset = presets.FirstOrDefault(preset => preset.Id == rule.PresetId) ??
                             throw new ArgumentException("The selected preset is unavailable. Reload and review this action.");
                if (!string.Equals(rule.WindowPositionsFingerprint,
                        PresetWindowPositionReadout.Fingerprint(preset.Layout.Window),
                        StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("The preset's positions changed. Review and save this action again.");
                }
            }
            var zone = MarketSessionResolver.ResolveTimeZone(timezone);
            if (zone is null)
            {
                next = "No preview: time zone unavailable.";
            }
            else
            {
                // Today is taken in the schedule's zone, not the display zone, so weekday bits
                // follow that zone.
                var localNow = TimeZoneInfo.ConvertTime(now, zone);
                var today = DateOnly.FromDateTime(localNow.Date);
                // Dates whose occurrence id (task id, colon, date) already appears among loaded
                // runs are skipped.
                var recorded = runs.Select(run => run.Id).ToHashSet(StringComparer.Ordinal);
                // Candidates span three days back through sixteen ahead, so a recently missed
                // occurrence can still be caught up.
                nextUtc = Enumerable.Range(-3, 20)
                    .Select(offset => today.AddDays(offset))
                    .Where(date => (rule.Weekdays & (1u << (int)date.DayOfWeek)) != 0 &&
                                   !recorded.Contains($"{rule.Id}:{date:yyyy-MM-dd}"))
                    .Select(date => SessionTaskScheduler.PlannedTime(rule, date, instrument))
                    .Where(due => due is not null &&
                                  due.Value >= rule.CreatedAtUtc &&
                                  (due.Value >= now || rule.Enabled && !rule.RequiresReview &&
                                      now - due.Value <= TimeSpan.FromMinutes(rule.MaximumLatenessMinutes)))
                    .Order()
                    .FirstOrDefault();
                // Past times survive only for active tasks, so only they can show the catch-up
                // label.
                var label = !rule.Enabled || rule.RequiresReview
                    ? "Preview only"
                    : (nextUtc < now ? "Due within catch-up window" : "Next planned");
                next = nextUtc is null
                    ? "No occurrence in the next 16 days / available calendar."
                    : $"{label}: {Format(nextUtc.Value, displayZone)} · {nextUtc.Value:yyyy-MM-dd HH:mm} UTC";
            }
        }
        catch (ArgumentException invalid)
        {
            // nextUtc stays null here, so invalid rows sort after previewed rows in their group.
            state = "Invalid settings";
            brush = "#F1C46B";
            next = "No preview: " + invalid.Message;
        }

        return new SessionTaskReadout(
            rule,
            rule.Name,
            ActionText(rule.Action),
            scope,
            exactSchedule,
            state,
            brush,
            nextUtc,
            next,
            lastText);
    }

    /// <summary>
    /// Converts to the given zone, formats with the offset in invariant culture, then appends the
    /// zone id.
    /// </summary>
    public static string Format(DateTimeOffset utc, TimeZoneInfo zone) =>
        TimeZoneInfo.ConvertTime(utc, zone).ToString("yyyy-MM-dd HH:mm zzz", CultureInfo.InvariantCulture) + " " + zone.Id;

    /// <summary>
    /// Values without a case fall through to "Unknown action".
    /// </summary>
    public static string ActionText(SessionTaskAction action) => action switch
    {
        SessionTaskAction.Notification => "Notification",
        SessionTaskAction.Subscribe => "Subscribe instrument",
        SessionTaskAction.Unsubscribe => "Unsubscribe instrument",
        SessionTaskAction.RefreshDaily => "Refresh daily history",
        SessionTaskAction.ApplyPreset => "Apply workspace preset",
        SessionTaskAction.CloseBracket => "Close selected bracket (paper)",
        SessionTaskAction.BackupWorkstation => "Back up workstation",
        SessionTaskAction.ApplyWindowPositions => "Apply reviewed window positions",
        _ => "Unknown action"
    };
}
