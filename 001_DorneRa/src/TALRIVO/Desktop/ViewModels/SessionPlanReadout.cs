/*
 * Builds an immutable preview of the saved session plan. Create projects each task rule through
 * Project, orders the rows and composes summary counts for the plan and the loaded run history.
 * Project resolves the rule's instrument, preset and last run, then builds target and schedule
 * text. It validates the rule and searches a window of dates for the next planned time. An
 * ArgumentException from any of these steps becomes an "Invalid settings" row instead of failing
 * the whole readout. Format and ActionText are the shared text helpers.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

/// <summary>Immutable operator preview for the offline session plan; execution state remains history.</summary>
public sealed record SessionPlanReadout(
    IReadOnlyList<SessionTaskReadout> Tasks,
    string Summary,
    string HistorySummary)
{
    public static SessionPlanReadout Create(
        SessionPlanDocument plan,
        IReadOnlyList<InstrumentRuntimeState> instruments,
        IReadOnlyList<SessionOccurrence> runs,
        DateTimeOffset now,
        TimeZoneInfo displayZone,
        IReadOnlyList<WorkspacePreset>? presets = null)
    {
        // Active rules (enabled and not under review) rank first. Rows with no next time sort last
        // through MaxValue, and ties fall back to the ordinal name.
        var tasks = plan.Tasks.Select(rule =>
                Project(rule, instruments, runs, now, displayZone, presets ?? Array.Empty<WorkspacePreset>()))
            .OrderBy(row => row.Definition.Enabled && !row.Definition.RequiresReview ? 0 : 1)
            .ThenBy(row => row.NextUtc ?? DateTimeOffset.MaxValue)
            .ThenBy(row => row.Name, StringComparer.Ordinal)
            .ToArray();
        // A rule that needs review is excluded here even if Enabled, so disabled is derived as
        // total minus enabled minus review. For example, 5 rules with 2 enabled and 1 under review
        // give 2 disabled.
        var enabled = plan.Tasks.Count(rule => rule.Enabled && !rule.RequiresReview);
        var review = plan.Tasks.Count(rule => rule.RequiresReview);
        return new(
            tasks,
            $"{tasks.Length} saved actions · {enabled} enabled · {tasks.Length - enabled - review} disabled · {review} requiring review",
            $"Recent history ({runs.Count} loaded, up to 200): {runs.Count(run => run.State == SessionRunState.Planned)} pending · {runs.Count(run => run.State == SessionRunState.Failed)} failed · {runs.Count(run => run.State == SessionRunState.Interrupted)} interrupted · {runs.Count(run => run.State == SessionRunState.Skipped)} skipped. Open History to review outcomes.");
    }

    private static SessionTaskReadout Project(
        SessionTaskDefinition rule,
        IReadOnlyList<InstrumentRuntimeState> instruments,
        IReadOnlyList<SessionOccurrence> runs,
        DateTimeOffset now,
        TimeZoneInfo displayZone,
        IReadOnlyList<WorkspacePreset> presets)
    {
        // Null when the rule's instrument is not among the loaded runtime states.
        var instrument = instruments.FirstOrDefault(state => state.Instrument.StableKey.Equals(rule.InstrumentKey, StringComparison.OrdinalIgnoreCase))?.Instrument;
        // The latest run for this rule, chosen by UpdatedUtc.
        var lastRun = runs.Where(run => run.TaskId == rule.Id).OrderByDescending(run => run.UpdatedUtc).FirstOrDefault();
        var lastText = lastRun is null
            ? "No execution in the loaded history."
            : $"Last recorded: {lastRun.State} · {Format(lastRun.UpdatedUtc, displayZone)} · {lastRun.Message}";
        // An empty InstrumentKey marks a workspace-wide rule.
        var target = rule.InstrumentKey.Length == 0
            ? "Workspace"
            : instrument is null ? $"Missing instrument · {rule.InstrumentKey}" : $"{instrument.DisplaySymbol} · {instrument.StableKey}";
        if (rule.Action is SessionTaskAction.ApplyPreset or SessionTaskAction.ApplyPresetWindowPositions)
        {
            var preset = presets.FirstOrDefault(candidate => candidate.Id == rule.PresetId);
            target += preset is null ? " · Preset unavailable · " + rule.PresetId : " · Preset " + preset.Name;
        }
        if (rule.Action == SessionTaskAction.ApplyPresetWindowPositions)
            target += " · Reviewed window positions only";
        if (rule.Action == SessionTaskAction.CloseBracket && rule.CloseTarget is { } closeTarget)
            target += " · Account " + closeTarget.Account + " · Bracket " + closeTarget.ParentIntentId;
        if (rule.Action == SessionTaskAction.BackupWorkstation && rule.BackupTarget is { } backupTarget)
            target += " · Destination " + backupTarget.ParentDirectory;

        // Fixed-time rules use their own zone id. Market triggers use the instrument's zone, and
        // fall back to a placeholder text when the instrument is missing.
        var zoneText = rule.Trigger == SessionTaskTrigger.FixedTime
            ? rule.TimeZoneId : instrument?.TimeZoneId ?? "Unknown zone";
        var triggerText = rule.Trigger == SessionTaskTrigger.FixedTime
            ? rule.LocalTime + " " + zoneText
            : (rule.Trigger == SessionTaskTrigger.MarketOpen ? "Market open" : "Market close") + " · " + zoneText;
        // Weekdays is a bit mask with bit 0 for Sunday, matching DayOfWeek and
        // AbbreviatedDayNames. For example, 62 (bits 1 to 5) gives "Mon, Tue, Wed, Thu, Fri".
        var weekdays = string.Join(", ",
            Enumerable.Range(0, 7).Where(day => (rule.Weekdays & (1 << day)) != 0)
                .Select(day => System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames[day]));
        // The format shows an explicit sign: 15 gives "+15", -10 gives "-10" and 0 gives "0".
        var schedule = $"{triggerText} · {weekdays} · offset {rule.OffsetMinutes:+0;-0;0} min · catch-up {rule.MaximumLatenessMinutes} min";
        if (rule.RequireTradingDay && rule.InstrumentKey.Length > 0) schedule += " · known trading day required";
        var status = rule.RequiresReview ? "Review required" : rule.Enabled ? "Enabled" : "Disabled";
        var color = rule.RequiresReview ? "#F1C46B" : rule.Enabled ? "#8DD9B0" : "#A8B5C1";
        DateTimeOffset? next = null;
        string preview;
        // Only ArgumentException is caught below; any other exception escapes Create.
        try
        {
            SessionTaskScheduler.ValidateTask(rule);
            if (rule.Action == SessionTaskAction.ApplyPresetWindowPositions)
            {
                var preset = presets.FirstOrDefault(candidate => candidate.Id == rule.PresetId)
                    ?? throw new ArgumentException("The selected preset is unavailable. Reload and review this action.");
                // The stored fingerprint must still match the preset's current window layout, so a
                // changed layout blocks the preview until the rule is saved again.
                if (!string.Equals(rule.WindowPositionsFingerprint,
                        PresetWindowPositionReadout.Fingerprint(preset.Layout.Window),
                        StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("The preset's positions changed. Review and save this action again.");
            }
            var zone = MarketSessionResolver.ResolveTimeZone(zoneText);
            if (zone is null) preview = "No preview: time zone unavailable.";
            else
            {
                var local = TimeZoneInfo.ConvertTime(now, zone);
                var today = DateOnly.FromDateTime(local.Date);
                // A date whose "{rule id}:{yyyy-MM-dd}" key is already among the loaded run ids is
                // skipped.
                var recorded = runs.Select(run => run.Id).ToHashSet(StringComparer.Ordinal);
                // Covers the zone-local dates from three days before today to sixteen days after
                // it; for example, today the 10th scans the 7th to the 26th. A due time counts if
                // it is not before the rule's creation and lies in the future. A past time counts
                // only for an active rule still within its catch-up minutes. The earliest
                // qualifying time wins.
                next = Enumerable.Range(-3, 20)
                    .Select(offset => today.AddDays(offset))
                    .Where(date => (rule.Weekdays & (1 << (int)date.DayOfWeek)) != 0 && !recorded.Contains($"{rule.Id}:{date:yyyy-MM-dd}"))
                    .Select(date => SessionTaskScheduler.PlannedTime(rule, date, instrument))
                    .Where(due => due is not null && due >= rule.CreatedAtUtc
                        && (due >= now || (rule.Enabled && !rule.RequiresReview
                            && now - due <= TimeSpan.FromMinutes(rule.MaximumLatenessMinutes))))
                    .Order()
                    .FirstOrDefault();
                // The label is read only when next is not null. A past next time can only come
                // from the catch-up branch.
                var label = rule.Enabled && !rule.RequiresReview
                    ? next < now ? "Due within catch-up window" : "Next planned"
                    : "Preview only";
                preview = next is null ? "No occurrence in the next 16 days / available calendar." : $"{label}: {Format(next.Value, displayZone)} · {next.Value:yyyy-MM-dd HH:mm} UTC";
            }
        }
        catch (ArgumentException exception)
        {
            // These override the status and color set above. next stays null if the throw happened
            // before it was assigned.
            status = "Invalid settings";
            color = "#F1C46B";
            preview = "No preview: " + exception.Message;
        }
        return new(rule, rule.Name, ActionText(rule.Action), target, schedule, status, color, next, preview, lastText);
    }

    /// <summary>
    /// Converts to the zone, formats with the invariant culture, and appends the zone id after the
    /// offset.
    /// </summary>
    public static string Format(DateTimeOffset utc, TimeZoneInfo zone)
        => TimeZoneInfo.ConvertTime(utc, zone).ToString("yyyy-MM-dd HH:mm zzz", System.Globalization.CultureInfo.InvariantCulture) + " " + zone.Id;

    /// <summary>
    /// Any action value not listed maps to "Unknown action".
    /// </summary>
    public static string ActionText(SessionTaskAction action) => action switch
    {
        SessionTaskAction.Notification => "Notification",
        SessionTaskAction.Subscribe => "Subscribe instrument",
        SessionTaskAction.Unsubscribe => "Unsubscribe instrument",
        SessionTaskAction.RefreshHistory => "Refresh daily history",
        SessionTaskAction.ApplyPreset => "Apply workspace preset",
        SessionTaskAction.CloseBracket => "Close selected bracket (paper)",
        SessionTaskAction.BackupWorkstation => "Back up workstation",
        SessionTaskAction.ApplyPresetWindowPositions => "Apply reviewed window positions",
        _ => "Unknown action"
    };
}
