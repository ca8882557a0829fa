/*
 * Loads a session plan from a store, validates it, and on each tick finds enabled tasks whose
 * planned time has just passed, claims each such occurrence through the store and runs it through
 * one of the supplied callbacks. A one-slot semaphore serializes ticks, manual runs, shutdown and
 * idle waits, so only one action runs at a time. A tick that finds the gate busy returns at once.
 * Planned times come from a wall-clock time in a named zone, or from the first session start or
 * last session end of a matched instrument, plus an offset. Each executed occurrence is passed to
 * an optional observer and finally recorded with the store as Completed, Interrupted or Failed.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// The plain execute callback is used only when neither executeDetailedOccurrence nor
/// executeOccurrence is supplied.
/// </summary>
public sealed class SessionTaskScheduler(ISessionPlanStore store, Func<SessionTaskDefinition, CancellationToken, Task> execute,
  TimeProvider? clock = null, Func<SessionTaskDefinition, SessionOccurrence, CancellationToken, Task>? executeOccurrence = null,
  Func<SessionTaskDefinition, SessionOccurrence, CancellationToken, Task>? observeOccurrence = null,
  Func<SessionTaskDefinition, SessionOccurrence, CancellationToken, Task<SessionActionResult>>? executeDetailedOccurrence = null)
{
  /// <summary>
  /// TickAsync tries this gate without waiting, RunNowAsync waits for it, and ShutdownAsync waits
  /// up to ten seconds.
  /// </summary>
  private readonly SemaphoreSlim _tickGate = new(1, 1);
  /// <summary>
  /// Linked into every tick and manual run, so once ShutdownAsync cancels it, no new work is
  /// admitted.
  /// </summary>
  private readonly CancellationTokenSource _shutdown = new();
  /// <summary>
  /// Set only while ExecuteClaimedAsync runs an action, so CancelCurrent has something to cancel
  /// only during that time.
  /// </summary>
  private CancellationTokenSource? _currentAction;
  /// <summary>
  /// Occurrence ids this instance has already tried to claim, whether or not the store accepted
  /// them, keyed to the attempt time.
  /// </summary>
  private readonly Dictionary<string, DateTimeOffset> _claimed = new(StringComparer.Ordinal);
  private readonly TimeProvider _clock = clock ?? TimeProvider.System;
  /// <summary>
  /// Returns why a task may not run on this computer, or null; the flag tells a manual run.
  /// </summary>
  public Func<SessionTaskDefinition, bool, string?> ExecutionBlock { get; set; } = (_, _) => null;
  /// <summary>
  /// Raises the version to the lowest one that supports the plan's actions and never lowers it. A
  /// version 1 plan with a backup task becomes 2. Versions outside 1 to 3 are returned unchanged so
  /// that Validate rejects them.
  /// </summary>
  public static SessionPlanDocument WithRequiredVersion(SessionPlanDocument plan) =>
    plan.Version is 1 or 2 or 3
      ? plan with { Version = Math.Max(plan.Version, plan.Tasks.Any(t => t.Action == SessionTaskAction.ApplyWindowPositions) ? 3 :
        plan.Tasks.Any(t => t.Action == SessionTaskAction.BackupWorkstation) ? 2 : 1) }
      : plan;
  /// <summary>
  /// Wraps one rule in a plan whose version is lifted to what its action needs, so a lone task is
  /// checked without failing on version alone.
  /// </summary>
  public static void ValidateTask(SessionTaskDefinition rule) => Validate(WithRequiredVersion(new() { Tasks = [rule] }));
  /// <summary>
  /// An occurrence without a window-position task passes. Otherwise the embedded task must be
  /// valid, must match the occurrence's id and name, and must carry no backup data.
  /// </summary>
  public static void ValidateWindowPositionOccurrence(SessionOccurrence occurrence)
  {
    if (occurrence.WindowPositionsTask is not { } task) return;
    ValidateTask(task);
    if (task.Action != SessionTaskAction.ApplyWindowPositions || task.Id != occurrence.TaskId || task.Name != occurrence.Name || occurrence.BackupTask is not null || occurrence.BackupResult is not null)
      throw new ArgumentException("The window-position occurrence does not match its reviewed action.");
  }
  public static void Validate(SessionPlanDocument plan)
  {
    // Duplicate ids are found with the default string comparer, so ids differing only in case
    // count as distinct.
    if (plan.Version is not (1 or 2 or 3) || plan.Tasks.Count > 100 || plan.Tasks.Select(rule => rule.Id).Distinct().Count() != plan.Tasks.Count)
      throw new ArgumentException("The plan must use version 1, 2 or 3 and contain at most 100 uniquely identified tasks.");
    foreach (var rule in plan.Tasks)
    {
      if (rule.Action == SessionTaskAction.BackupWorkstation && plan.Version < 2) throw new ArgumentException("Workstation backup tasks require session plan version 2.");
      if (rule.Action == SessionTaskAction.ApplyWindowPositions)
      {
        if (plan.Version < 3) throw new ArgumentException("Window-position tasks require session plan version 3.");
        // The fingerprint must be exactly 64 hexadecimal characters.
        if (string.IsNullOrWhiteSpace(rule.PresetId) || rule.WindowPositionsFingerprint is not { Length: 64 } fingerprint || fingerprint.Any(character => !Uri.IsHexDigit(character)))
          throw new ArgumentException("Review and confirm the selected preset's window positions before saving this action.");
      }
      else if (rule.WindowPositionsFingerprint is not null) throw new ArgumentException("Window-position evidence belongs only to a window-position action.");
      ScheduledWorkstationBackup.ValidateTask(rule);
      // A recovered task must stay disabled until it has been reviewed and saved.
      if (rule.RequiresReview && rule.Enabled) throw new ArgumentException("Review and save a recovered task before enabling it.");
      // Weekdays is a seven-bit mask, so 1 to 127 requires at least one day.
      if (string.IsNullOrWhiteSpace(rule.Id) || rule.Id.Length > 100 || string.IsNullOrWhiteSpace(rule.Name) || rule.Name.Length > 120 || rule.Message.Length > 2000 ||
        !Enum.IsDefined(rule.Action) || !Enum.IsDefined(rule.Trigger) || rule.MaximumLatenessMinutes is < 1 or > 1440 ||
        rule.OffsetMinutes is < -1440 or > 1440 || rule.Weekdays is < 1 or > 127 ||
        (rule.Trigger == SessionTaskTrigger.LocalTime && (MarketSessionResolver.ResolveTimeZone(rule.TimeZoneId) is null || !TryParseLocalTime(rule.LocalTime, out _))))
        throw new ArgumentException($"Invalid schedule settings for {rule.Name}.");
      // Non-local-time triggers always need an instrument, and so do actions whose enum value lies
      // strictly between the default and ApplyPreset, even under a local-time trigger.
      if ((rule.Trigger != SessionTaskTrigger.LocalTime || rule.Action is > default(SessionTaskAction) and < SessionTaskAction.ApplyPreset) && string.IsNullOrWhiteSpace(rule.InstrumentKey)) throw new ArgumentException($"Select an instrument for {rule.Name}.");
      if (rule.Action == SessionTaskAction.ApplyPreset && string.IsNullOrWhiteSpace(rule.PresetId)) throw new ArgumentException("Select a preset.");
      // Target checks for close-bracket tasks are skipped while the task still awaits review.
      if (rule.Action == SessionTaskAction.CloseBracket && !rule.RequiresReview)
        ScheduledCloseContract.ValidateTarget(rule);
    }
  }
  public async Task TickAsync(IReadOnlyList<InstrumentRuntimeState> instruments, CancellationToken cancellationToken = default)
  {
    using var admission = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _shutdown.Token);
    cancellationToken = admission.Token;
    cancellationToken.ThrowIfCancellationRequested();
    // Zero wait means an overlapping tick is dropped, not queued.
    if (!await _tickGate.WaitAsync(0, cancellationToken)) return;
    try
    {
      cancellationToken.ThrowIfCancellationRequested();
      var plan = await store.LoadPlanAsync(cancellationToken);
      // An invalid plan throws out of the tick, and the finally block still releases the gate.
      Validate(plan);
      var now = _clock.GetUtcNow();
      // The candidate window reaches back only three days, so claims older than seven days can no
      // longer recur and are pruned.
      foreach (var key in _claimed.Where(entry => entry.Value < now.AddDays(-7)).Select(entry => entry.Key).ToArray()) _claimed.Remove(key);
      var candidates = new List<(SessionTaskDefinition Rule, SessionOccurrence Occurrence)>();
      foreach (var rule in plan.Tasks.Where(rule => rule.Enabled))
      {
        cancellationToken.ThrowIfCancellationRequested();
        var instrument = instruments.FirstOrDefault(state => state.Instrument.StableKey.Equals(rule.InstrumentKey, StringComparison.OrdinalIgnoreCase))?.Instrument;
        // Local-time rules use their own zone and market rules use the instrument's zone. A rule
        // with no resolvable zone, including one with no matched instrument, is skipped.
        var timeZone = rule.Trigger == SessionTaskTrigger.LocalTime ? MarketSessionResolver.ResolveTimeZone(rule.TimeZoneId) : instrument is null ? null : MarketSessionResolver.ResolveTimeZone(instrument.TimeZoneId);
        if (timeZone is null) continue;
        var localToday = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, timeZone).Date);
        // Six local dates, from three days back to two ahead. Future dates are included because an
        // offset down to -1440 minutes can pull a later date's time to or before now.
        for (var date = localToday.AddDays(-3); date <= localToday.AddDays(2); date = date.AddDays(1))
        {
          // Bit n stands for DayOfWeek n, with Sunday as bit 0. For example, 62 (2+4+8+16+32)
          // selects Monday through Friday.
          if ((rule.Weekdays & (1 << (int)date.DayOfWeek)) == 0) continue;
          var planned = PlannedTime(rule, date, instrument);
          // Times still ahead, or earlier than the rule's creation, are ignored, so a new rule
          // does not fire for times already past.
          if (planned is null || planned > now || planned < rule.CreatedAtUtc) continue;
          // With a planned time of 09:30, a limit of 15 minutes and now at 09:50, the occurrence
          // is 20 minutes late and becomes Skipped.
          var expired = now - planned > TimeSpan.FromMinutes(rule.MaximumLatenessMinutes);
          // The id combines the rule id and local date, so each tick rebuilds the same id for a
          // date, and both _claimed and the store claim dedupe on it.
          candidates.Add((rule, new SessionOccurrence($"{rule.Id}:{date:yyyy-MM-dd}", rule.Id, rule.Name, date, planned.Value,
            expired ? SessionRunState.Skipped : SessionRunState.Running,
            expired ? "Catch-up window expired." : "Execution started; outcome pending.", now)
            { BackupTask = rule.Action == SessionTaskAction.BackupWorkstation ? rule : null,
              WindowPositionsTask = rule.Action == SessionTaskAction.ApplyWindowPositions ? rule : null }));
        }
      }
      // Earliest planned time runs first, with the rule id as an ordinal tiebreak.
      foreach (var candidate in candidates.OrderBy(item => item.Occurrence.PlannedUtc).ThenBy(item => item.Rule.Id, StringComparer.Ordinal))
      {
        cancellationToken.ThrowIfCancellationRequested();
        if (_claimed.ContainsKey(candidate.Occurrence.Id)) continue;
        // The plan is reloaded per candidate. A rule deleted or changed since the candidate was
        // built no longer equals the stored one and is skipped.
        var latest = await store.LoadPlanAsync(cancellationToken);
        if (latest.Tasks.FirstOrDefault(rule => rule.Id == candidate.Rule.Id) != candidate.Rule) continue;
        // Lateness is rechecked with a fresh time, because earlier actions in this loop may have
        // run long.
        var executionTime = _clock.GetUtcNow();
        if (executionTime < candidate.Occurrence.PlannedUtc) continue;
        var expired = executionTime - candidate.Occurrence.PlannedUtc > TimeSpan.FromMinutes(candidate.Rule.MaximumLatenessMinutes);
        var occurrence = candidate.Occurrence with
        {
          State = expired ? SessionRunState.Skipped : SessionRunState.Running,
          Message = expired ? "Catch-up window expired." : "Execution started; outcome pending.",
          UpdatedUtc = executionTime
        };
        var claimed = await store.TryClaimAsync(occurrence, cancellationToken);
        // Recorded even when the claim failed, so this instance never retries an occurrence it
        // lost.
        _claimed[occurrence.Id] = executionTime;
        // Claimed expired occurrences are only passed to the observer, if one exists, and never
        // executed. Their Skipped state is stored by the claim itself.
        if (claimed)
          if (expired && observeOccurrence != null)
            await observeOccurrence(candidate.Rule, occurrence, cancellationToken);
          else if (!expired)
            await ExecuteClaimedAsync(candidate.Rule, occurrence, cancellationToken);
      }
    }
    finally { _tickGate.Release(); }
  }
  /// <summary>
  /// The source may be disposed between the read and Cancel when the action ends, so that exception
  /// is ignored.
  /// </summary>
  public void CancelCurrent() { try { _currentAction?.Cancel(); } catch (ObjectDisposedException) { } }

  public async Task ShutdownAsync(CancellationToken token = default)
  {
    // Cancels admission first, then takes the gate to confirm that running work has stored its
    // outcome. It releases the gate at once so later waiters are not blocked.
    await _shutdown.CancelAsync();
    if (!await _tickGate.WaitAsync(TimeSpan.FromSeconds(10), token))
      throw new TimeoutException("A session task is still recording its outcome. Its capture must remain open.");
    _tickGate.Release();
  }
  /// <summary>
  /// Returns when no tick or manual run holds the gate, without stopping new ones from starting
  /// afterwards.
  /// </summary>
  public async Task WaitForIdleAsync()
  {
    await _tickGate.WaitAsync();
    _tickGate.Release();
  }
  public async Task RunNowAsync(SessionTaskDefinition rule, CancellationToken cancellationToken = default)
  {
    using var admission = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _shutdown.Token);
    cancellationToken = admission.Token;
    cancellationToken.ThrowIfCancellationRequested();
    if (rule.RequiresReview) throw new InvalidOperationException("Review and save the recovered task before running it.");
    ValidateTask(rule);
    // Unlike a tick, a manual run waits its turn instead of being dropped.
    await _tickGate.WaitAsync(cancellationToken);
    try
    {
      cancellationToken.ThrowIfCancellationRequested();
      var now = _clock.GetUtcNow();
      // The "manual:" prefix plus a fresh GUID keeps manual ids apart from scheduled ones. The
      // date here is the UTC date.
      var occurrence = new SessionOccurrence("manual:" + Guid.NewGuid().ToString("N"), rule.Id, rule.Name, DateOnly.FromDateTime(now.UtcDateTime), now, SessionRunState.Running, "Manual execution started.", now)
        { BackupTask = rule.Action == SessionTaskAction.BackupWorkstation ? rule : null,
          WindowPositionsTask = rule.Action == SessionTaskAction.ApplyWindowPositions ? rule : null };
      if (await store.TryClaimAsync(occurrence, cancellationToken)) await ExecuteClaimedAsync(rule, occurrence, cancellationToken);
    } finally { _tickGate.Release(); }
  }
  private async Task ExecuteClaimedAsync(SessionTaskDefinition rule, SessionOccurrence occurrence, CancellationToken cancellationToken)
  {
    // A per-action source lets CancelCurrent stop just this action, while caller and shutdown
    // cancellation still flow in.
    using var actionCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
    _currentAction = actionCancellation;
    WorkstationBackupReceipt? backup = null;
    SessionRunState state;
    string message;
    try
    {
      // The flag is true for manual ids. A returned reason is thrown, so it ends up as a Failed
      // outcome carrying that text.
      if (ExecutionBlock(rule, occurrence.Id.StartsWith("manual:", StringComparison.Ordinal)) is { } blocked)
        throw new InvalidOperationException(blocked);
      // The observer sees the Running occurrence before execution and the final one afterwards.
      if (observeOccurrence != null) await observeOccurrence(rule, occurrence, actionCancellation.Token);
      if (executeDetailedOccurrence is not null)
      {
        var result = await executeDetailedOccurrence(rule, occurrence, actionCancellation.Token);
        message = result.Message;
        backup = result.Backup;
      }
      else
      {
        if (executeOccurrence is not null) await executeOccurrence(rule, occurrence, actionCancellation.Token);
        else await execute(rule, actionCancellation.Token);
        message = "Completed.";
      }
      // A validation failure on the completed form, including its backup result, is caught below
      // and recorded as Failed.
      ScheduledWorkstationBackup.ValidateOccurrence(occurrence with { State = SessionRunState.Completed, UpdatedUtc = _clock.GetUtcNow(), BackupResult = backup });
      state = SessionRunState.Completed;
    }
    catch (OperationCanceledException) when (actionCancellation.IsCancellationRequested)
    {
      // Any backup receipt is discarded when the action did not complete.
      backup = null;
      state = SessionRunState.Interrupted;
      message = "Interrupted. Review the resulting state before retrying.";
    }
    catch (Exception exception)
    {
      backup = null;
      state = SessionRunState.Failed;
      message = exception.Message;
    }
    finally { _currentAction = null; }
    var completed = occurrence with { State = state, Message = message, UpdatedUtc = _clock.GetUtcNow(), BackupResult = backup };
    // CancellationToken.None lets the outcome be reported and stored even after cancellation.
    if (observeOccurrence is not null) await observeOccurrence(rule, completed, CancellationToken.None);
    await store.CompleteAsync(completed);
  }
  /// <summary>
  /// Returns null whenever no time can be computed, and callers treat that as no occurrence for the
  /// date.
  /// </summary>
  public static DateTimeOffset? PlannedTime(SessionTaskDefinition rule, DateOnly date, ResolvedInstrument? instrument)
  {
    DateTimeOffset base_;
    if (rule.Trigger != SessionTaskTrigger.LocalTime)
    {
      if (instrument == null) return null;
      var regularWindows = MarketSessionResolver.GetRegularSessionWindows(instrument, date);
      if (regularWindows.Count == 0) return null;
      // MarketOpen uses the first regular window's start, and any other market trigger uses the
      // last window's end.
      base_ = rule.Trigger == SessionTaskTrigger.MarketOpen ? regularWindows[0].StartUtc : regularWindows[^1].EndUtc;
    }
    else
    {
      var timeZone = MarketSessionResolver.ResolveTimeZone(rule.TimeZoneId);
      if (timeZone is null || !TryParseLocalTime(rule.LocalTime, out var localTime)) return null;
      var local = date.ToDateTime(localTime, DateTimeKind.Unspecified);
      // A wall time inside a daylight-saving gap yields no occurrence that day.
      if (timeZone.IsInvalidTime(local)) return null;
      // For a repeated wall time the larger offset wins, which is the earlier instant. For
      // example, 01:30 with offsets -4h and -5h maps to 05:30 UTC.
      var offset = timeZone.IsAmbiguousTime(local) ? timeZone.GetAmbiguousTimeOffsets(local).Max() : timeZone.GetUtcOffset(local);
      base_ = new DateTimeOffset(local, offset).ToUniversalTime();
    }
    base_ = base_.AddMinutes(rule.OffsetMinutes);
    // A local-time rule that requires a trading day and names an instrument gets null when the
    // instrument is missing, or when the market date of the shifted time has no regular session.
    return rule.Trigger == SessionTaskTrigger.LocalTime && rule.RequireTradingDay && rule.InstrumentKey.Length > 0 &&
      (instrument == null || MarketSessionResolver.GetRegularSessionWindows(instrument, MarketAnalysisService.MarketDate(instrument, base_)).Count == 0) ? null : base_;
  }
  /// <summary>
  /// Only 24-hour times such as "09:30" or "09:30:15" are accepted, parsed with the invariant
  /// culture.
  /// </summary>
  private static readonly string[] LocalTimeFormats = ["HH:mm", "HH:mm:ss"];
  private static bool TryParseLocalTime(string value, out TimeOnly time) => TimeOnly.TryParseExact(value, LocalTimeFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time);
}
