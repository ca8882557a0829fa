/*
 * Drives a replay window's recording workflow: it loads a session plan, loads a recording and
 * checks its coverage, writes recovered or manually added instruments into the recording file,
 * compacts duplicate bars, and controls playback. Most handlers run their work through
 * ExecuteAsync with a cancellation token. They share the window fields _session, _archive,
 * _coverage, _sessionPlan, _pendingSeekRatio and _selectedInstrumentKey. Any change to a file
 * needs a loaded recording whose coverage has been computed. Each change closes the current
 * session first, then rescans the recordings and reloads the file so coverage reflects the new
 * contents.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using System.IO;
using System.Text.Json;

namespace TALRIVO.Desktop;

public partial class ReplayRecordsWindow : Window
{
    /// <summary>
    /// Lets the user pick one JSON plan file and deserializes it with case-insensitive property
    /// names. The plan is installed only after it passes validation.
    /// </summary>
    private async void OpenSessionPlan(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async cancellationToken =>
        {
            IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Open a reviewed replay session plan",
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType("DorneRa replay session plan") { Patterns = ["*.json"] }]
            });
            // A cancelled picker returns no files, so the current plan stays as it was.
            if (files.Count == 0) return;
            await using Stream input = await files[0].OpenReadAsync();
            ReplaySessionPlan? loaded = await JsonSerializer.DeserializeAsync<ReplaySessionPlan>(
                input,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true },
                cancellationToken);
            // A file holding the JSON literal null deserializes to null and is rejected here.
            ReplaySessionPlan plan = loaded ?? throw new InvalidDataException("The session plan is empty or invalid.");
            // If validation throws, _sessionPlan keeps its earlier value because the assignment
            // below never runs.
            ReplayRecoverySessionPlanResolver.Validate(plan);
            _sessionPlan = plan;
            SessionPlanLabel.Text = $"Plan: {plan.PlanId} · anchor {plan.AnchorDate:yyyy-MM-dd} · {plan.Instruments.Count} instrument(s)";
            SetOperationMessage($"Session plan loaded: {plan.PlanId}. It will be checked against each recovery target before download.");
            RefreshRecoveryState();
        });
    }

    private void ClearSessionPlan(object? sender, RoutedEventArgs e)
    {
        // Ignored while an operation is running or the window is closing.
        if (_busy || _closing) return;
        _sessionPlan = null;
        SessionPlanLabel.Text = "No reviewed session plan loaded. FCE/YM recovery is disabled until one is selected.";
        RefreshRecoveryState();
    }

    /// <summary>
    /// Only fills the date list from the selected descriptor and does not load anything. Because
    /// the selected path no longer matches the session's archive, SelectedRecordingIsLoaded stays
    /// false until LoadRecording runs. The first date is preselected, or the selection is set to -1
    /// when the recording has no market dates.
    /// </summary>
    private void RecordingChanged(object? sender, SelectionChangedEventArgs e)
    {
        RecordingChoice? choice = RecordingInput.SelectedItem as RecordingChoice;
        IReadOnlyList<DateOnly> dates = choice?.Descriptor.MarketDates ?? [];
        SessionDateInput.ItemsSource = dates.Select(date => new SessionDateChoice(date)).ToArray();
        SessionDateInput.SelectedIndex = dates.Count > 0 ? 0 : -1;
        RefreshView();
    }

    /// <summary>
    /// Each of these predicates requires a selected SessionDateChoice, so a date change can enable
    /// or disable all four buttons.
    /// </summary>
    private void SessionDateChanged(object? sender, SelectionChangedEventArgs e)
    {
        RecoverMissingButton.IsEnabled = CanRecoverMissing();
        RepairSelectedButton.IsEnabled = CanRepairSelected();
        SearchInstrumentsButton.IsEnabled = CanSearchInstruments();
        AddSelectedInstrumentButton.IsEnabled = CanAddSelectedInstrument();
        RefreshRecoveryState();
    }

    private async void LoadRecording(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async cancellationToken =>
        {
            if (RecordingInput.SelectedItem is not RecordingChoice choice)
                throw new InvalidOperationException("Select a v4 recording first.");
            await LoadRecordingAsync(choice, cancellationToken);
        });
    }

    /// <summary>
    /// The session is paused before it is disposed, and a fresh archive and session replace it. The
    /// recording is then loaded and positioned at its start, and its coverage is analysed by
    /// reading the archive again. _coverage is null from the reset until the analysis finishes, so
    /// a load that fails midway leaves every data-changing action blocked.
    /// </summary>
    private async Task LoadRecordingAsync(RecordingChoice choice, CancellationToken cancellationToken)
    {
        // Captured before the date list is replaced below, because replacing ItemsSource loses the
        // current selection.
        DateOnly? recoveryDate = (SessionDateInput.SelectedItem as SessionDateChoice)?.Date;
        await _session.PauseAsync();
        _archive = new V4ReplayArchive(_providedDefinitions);
        await _session.DisposeAsync();
        _session = new ReplaySession(_archive)
        {
            Speed = (double)(SpeedInput.Value ?? 1m)
        };
        _coverage = null;
        _pendingSeekRatio = null;
        await _session.LoadDescriptorAsync(choice.Descriptor, cancellationToken);
        await _session.SeekAsync(choice.Descriptor.StartUtc, cancellationToken);
        _coverage = await ReplayCoverageAnalyzer.AnalyzeAsync(
            _archive.ReadAsync(choice.Descriptor, cancellationToken),
            _providedDefinitions,
            cancellationToken);
        SessionDateChoice[] sessions = choice.Descriptor.MarketDates.Select(date => new SessionDateChoice(date)).ToArray();
        SessionDateInput.ItemsSource = sessions;
        // If the earlier date is still among the recording's market dates it stays selected.
        // Otherwise the first date is chosen, or null when there are none.
        SessionDateInput.SelectedItem = sessions.FirstOrDefault(item => item.Date == recoveryDate) ?? sessions.FirstOrDefault();
        _selectedInstrumentKey = null;
        _instrumentSignature = string.Empty;
        _tapeSignature = string.Empty;
        FileLabel.Text = choice.Path;
        ArchiveQualityLabel.Text = choice.Descriptor.QualityMessage;
        CoverageSummaryLabel.Text = ReplayCoverageFormatter.FormatReport(_coverage);
        SetOperationMessage($"Loaded {choice.Label}. {_coverage.Instruments.Count:N0} instrument(s) checked.");
        RefreshRecoveryState();
    }

    /// <summary>
    /// Targets every configured definition whose key is absent from the current coverage, and
    /// leaves existing instrument data untouched.
    /// </summary>
    private async void RecoverMissing(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(cancellationToken => RunRecoveryAsync(
            MissingConfiguredDefinitions(),
            replaceExistingInstrumentData: false,
            "Récupération",
            cancellationToken));
    }

    /// <summary>
    /// Passes only the selected instrument, and only when it is a configured definition. Otherwise
    /// the list is empty, and RunRecoveryAsync reports that with a message instead of an exception.
    /// </summary>
    private async void RepairSelected(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(cancellationToken => RunRecoveryAsync(
            SelectedConfiguredDefinition() is { } target ? [target] : [],
            replaceExistingInstrumentData: true,
            "Réparation",
            cancellationToken));
    }

    private async void SearchInstruments(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async cancellationToken =>
        {
            if (_broker is null)
                throw new InvalidOperationException("Connect the broker session before searching instruments.");
            // A null box becomes empty, and whitespace-only input clears earlier results rather
            // than querying the broker.
            string query = ManualSearchInput.Text?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(query))
            {
                ManualSearchStatusLabel.Text = "Enter a symbol, company name, or ISIN fragment.";
                ManualSearchResultsInput.ItemsSource = null;
                return;
            }
            IReadOnlyList<ResolvedInstrument> results = await _broker.SearchAsync(query, cancellationToken);
            // Only the first 25 broker results are shown.
            ResolvedInstrument[] candidates = [.. results.Take(25)];
            ManualSearchResultsInput.ItemsSource = candidates.Select(item => new ManualSearchResult(item)).ToArray();
            ManualSearchResultsInput.SelectedIndex = candidates.Length == 0 ? -1 : 0;
            ManualSearchStatusLabel.Text = candidates.Length == 0
                ? "No instrument found."
                : $"{candidates.Length:N0} result(s). Resolve one, then add it to the selected day.";
        });
    }

    private void ManualSearchSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        AddSelectedInstrumentButton.IsEnabled = CanAddSelectedInstrument();
    }

    /// <summary>
    /// Resolves the search candidate through the broker to get its stable key. It stops if coverage
    /// already lists that key, and otherwise records it with default quote preferences and without
    /// replacing existing data.
    /// </summary>
    private async void AddSelectedInstrument(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async cancellationToken =>
        {
            EnsureSelectedRecordingIsLoaded();
            if (_broker is null)
                throw new InvalidOperationException("Connect the broker session before adding an instrument.");
            if (ManualSearchResultsInput.SelectedItem is not ManualSearchResult candidate)
                throw new InvalidOperationException("Search and select an instrument first.");
            ResolvedInstrument resolved = await _broker.ResolveAsync(candidate.Instrument, cancellationToken);
            // An instrument already in the recording is pointed at repair instead of being written
            // a second time.
            if (_coverage?.Find(resolved.StableKey) is not null)
            {
                ManualSearchStatusLabel.Text = resolved.DisplaySymbol + " is already present in this recording. Use repair if its coverage is incomplete.";
                return;
            }
            ReplayInstrument definition = new(resolved, new QuotePreferences());
            await RunRecoveryAsync([definition], replaceExistingInstrumentData: false, "Ajout manuel", cancellationToken);
            ManualSearchStatusLabel.Text = resolved.DisplaySymbol + " added to the selected recording.";
        });
    }

    /// <summary>
    /// The checks run in this order: recording loaded, recovery service present, recording
    /// selected, date selected, targets non-empty, plan coverage. Only after all of them pass is
    /// the session released. After recovery the recording is rescanned and reloaded, and committed
    /// instruments are summarised.
    /// </summary>
    private async Task RunRecoveryAsync(
        IReadOnlyList<ReplayInstrument> targets,
        bool replaceExistingInstrumentData,
        string operationLabel,
        CancellationToken cancellationToken)
    {
        EnsureSelectedRecordingIsLoaded();
        if (_recovery is null)
            throw new InvalidOperationException("Connect the broker session before recovering historical data.");
        if (RecordingInput.SelectedItem is not RecordingChoice choice)
            throw new InvalidOperationException("Select a v4 recording first.");
        if (SessionDateInput.SelectedItem is not SessionDateChoice session)
            throw new InvalidOperationException("Select a market session date first.");
        // The message depends on the mode: in repair mode an empty list means no configured
        // instrument is selected, while in recovery mode it means nothing is missing.
        if (targets.Count == 0)
        {
            SetOperationMessage(replaceExistingInstrumentData
                ? "Select an incomplete or anomalous configured instrument first."
                : "All configured instruments are already present in this recording.");
            return;
        }
        // This is checked when the operation runs, whatever state the buttons were in.
        if (!SessionPlanCovers(targets))
            throw new InvalidOperationException("Load a reviewed session plan covering every FCE/YM recovery target before downloading historical data.");

        await _session.PauseAsync();
        await _session.DisposeAsync();
        // The replacement session has no recording loaded and _coverage is cleared. If recovery
        // throws, the window is left with nothing loaded and the user must load the recording
        // again before making further changes.
        _session = new ReplaySession(new V4ReplayArchive(_providedDefinitions));
        _coverage = null;
        _pendingSeekRatio = null;
        // Progress<T> runs its callback on the context it was created on, here the UI. Updates
        // that arrive after the operation ends or is cancelled are dropped so they cannot
        // overwrite the final message.
        var progress = new Progress<ReplayRecoveryProgress>(update =>
        {
            if (!_busy || cancellationToken.IsCancellationRequested) return;
            // A default SessionDate means no session is known yet, so the date and schedule part
            // is left out.
            string date = update.SessionDate == default ? "" : $" · séance {update.SessionDate:yyyy-MM-dd} · {update.ScheduleSource}";
            SetOperationMessage($"{update.InstrumentIndex}/{update.InstrumentCount} · {update.InstrumentLabel}{date} · {update.Phase} · bars {update.BarCount:N0} · trades {update.TradeCount:N0} · quotes {update.QuoteCount:N0}");
            RecoveryStatusLabel.Text = $"{operationLabel} en cours · écrit directement dans le fichier sélectionné · pages ticks {update.TickPages:N0}";
        });
        ReplayRecoveryResult result = await _recovery.RecoverAsync(new ReplayRecoveryRequest
        {
            RecordingPath = choice.Path,
            SessionDate = session.Date,
            SessionPlan = _sessionPlan,
            Instruments = targets,
            ReplaceExistingInstrumentData = replaceExistingInstrumentData
        }, progress, cancellationToken);
        // Rescanning gives a descriptor that reflects the written data. Reloading then recomputes
        // _coverage and re-enables the actions that depend on it.
        RecordingChoice refreshed = await RefreshRecordingAsync(choice, cancellationToken);
        RecordingInput.SelectedItem = refreshed;
        await LoadRecordingAsync(refreshed, cancellationToken);
        // Only committed instruments are listed, each with its session date and schedule source.
        string changes = string.Join("; ", result.Instruments
            .Where(item => item.Committed)
            .Select(item => $"{item.InstrumentLabel}={item.SessionDate:yyyy-MM-dd} ({item.ScheduleSource})"));
        SetOperationMessage($"{operationLabel} terminée : {result.CommittedCount} instrument(s) traité(s), {result.FailedCount} échec(s). {changes}");
    }

    /// <summary>
    /// Compaction is refused for backup bundles. It needs a loaded recording whose coverage reports
    /// identical bar duplicates. The session is released before the journal file is compacted, and
    /// the file is then rescanned and reloaded.
    /// </summary>
    private async void CompactRecording(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async cancellationToken =>
        {
            if (_bundleLibrary is not null)
                throw new InvalidOperationException("Backup recordings are read-only. Keep the verified copy intact.");
            EnsureSelectedRecordingIsLoaded();
            if (RecordingInput.SelectedItem is not RecordingChoice choice)
                throw new InvalidOperationException("Select a v4 recording first.");
            // The comparison with != true also covers null coverage.
            if (_coverage?.HasIdenticalBarDuplicates != true)
            {
                SetOperationMessage("No identical five-second bars can be compacted; conflicting observations are preserved.");
                return;
            }

            await _session.PauseAsync();
            await _session.DisposeAsync();
            _session = new ReplaySession(new V4ReplayArchive(_providedDefinitions));
            _coverage = null;
            _pendingSeekRatio = null;
            ReplayCompactionResult result = await SqliteReplayJournal.CompactAsync(choice.Path, cancellationToken);
            RecordingChoice refreshed = await RefreshRecordingAsync(choice, cancellationToken);
            RecordingInput.SelectedItem = refreshed;
            await LoadRecordingAsync(refreshed, cancellationToken);
            SetOperationMessage($"Removed {result.RemovedDuplicateEvents:N0} duplicate bar event(s). Backup: {Path.GetFileName(result.BackupPath)}.");
        });
    }

    /// <summary>
    /// Paths are matched case-insensitively against the fresh scan. A file the scan does not list
    /// is inspected directly through _archive and appended to the recording list, so the caller
    /// always gets a choice for the same path.
    /// </summary>
    private async Task<RecordingChoice> RefreshRecordingAsync(RecordingChoice choice, CancellationToken cancellationToken)
    {
        await ScanRecordingsAsync(cancellationToken);
        RecordingChoice? refreshed = _recordings.FirstOrDefault(item => item.Path.Equals(choice.Path, StringComparison.OrdinalIgnoreCase));
        if (refreshed is not null) return refreshed;
        ReplayArchiveDescriptor descriptor = await _archive.InspectAsync(choice.Path, cancellationToken);
        refreshed = new RecordingChoice(descriptor, _archiveDirectory);
        SetRecordings([.. _recordings, refreshed]);
        return refreshed;
    }

    /// <summary>
    /// This runs outside ExecuteAsync and has its own guards. The view is refreshed right after
    /// playback starts and again once it ends or fails. Errors are shown as the operation message.
    /// </summary>
    private async void Play(object? sender, RoutedEventArgs e)
    {
        if (_busy || _closing || _session.Archive is null) return;
        _session.Speed = (double)(SpeedInput.Value ?? 1m);
        try
        {
            Task playback = _session.PlayAsync();
            RefreshView();
            await playback;
        }
        catch (Exception exception)
        {
            SetOperationMessage(exception.Message);
        }
        finally
        {
            RefreshView();
        }
    }

    private async void Pause(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(_ => _session.PauseAsync());
    }

    private async void Step(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(token => _session.StepAsync(token));
    }

    private async void Stop(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            await _session.StopAsync(token);
            _pendingSeekRatio = null;
        });
    }

    private void Cancel(object? sender, RoutedEventArgs e)
    {
        _operation?.Cancel();
    }

    private void SpeedChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        // Applied to the live session immediately, so a running playback picks up the new speed.
        if (_session is not null && SpeedInput.Value is { } speed)
            _session.Speed = (double)speed;
    }

    private async void Seek(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async cancellationToken =>
        {
            if (_session.Archive is not { } descriptor || _session.PlaybackEndUtc is not { } endUtc)
                return;
            // The slider runs from 0 to 100 and is clamped to a 0–1 ratio. For example, with a
            // start at 09:00 and a playback end at 17:00, a slider value of 25 gives a ratio of
            // 0.25, and 0.25 × 8 hours = 2 hours, so the target is 11:00.
            double ratio = Math.Clamp(SeekSlider.Value / 100d, 0d, 1d);
            DateTimeOffset target = descriptor.StartUtc + TimeSpan.FromTicks(
                (long)((endUtc - descriptor.StartUtc).Ticks * ratio));
            // The seek runs on the thread pool rather than the UI thread.
            await Task.Run(() => _session.SeekAsync(target, cancellationToken), cancellationToken);
            _pendingSeekRatio = null;
        });
    }

    private void FollowPlayback(object? sender, RoutedEventArgs e)
    {
        if (_busy || _closing) return;
        // Dropping the pending ratio makes the view track the playback position again.
        _pendingSeekRatio = null;
        RefreshView();
    }

    private void InstrumentChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection keeps the previous key, so repair still targets the last chosen
        // instrument.
        if (InstrumentInput.SelectedItem is InstrumentRow row) _selectedInstrumentKey = row.Key;
        RefreshView();
    }

    private IReadOnlyList<ReplayInstrument> MissingConfiguredDefinitions()
    {
        // With no coverage the set is empty, so every configured definition counts as missing.
        // Keys are compared case-insensitively.
        HashSet<string> present = (_coverage?.Instruments ?? [])
            .Select(item => item.InstrumentKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return _providedDefinitions.Where(definition => !present.Contains(definition.Instrument.StableKey)).ToArray();
    }

    private bool CanRecoverMissing()
    {
        // SessionPlanCovers returns true for an empty list, so the final Count check is what
        // disables the button when nothing is missing.
        return !_busy
            && _recovery is not null
            && SelectedRecordingIsLoaded()
            && SessionDateInput.SelectedItem is SessionDateChoice
            && SessionPlanCovers(MissingConfiguredDefinitions())
            && MissingConfiguredDefinitions().Count > 0;
    }

    private bool CanSearchInstruments()
    {
        return !_busy && _broker is not null;
    }

    private bool CanAddSelectedInstrument()
    {
        return !_busy
            && _recovery is not null
            && _broker is not null
            && SelectedRecordingIsLoaded()
            && SessionDateInput.SelectedItem is SessionDateChoice
            && ManualSearchResultsInput.SelectedItem is ManualSearchResult candidate
            && CanUseSessionPlan(candidate.Instrument);
    }

    private ReplayInstrument? SelectedConfiguredDefinition()
    {
        if (_selectedInstrumentKey is null) return null;
        return _providedDefinitions.FirstOrDefault(item =>
            item.Instrument.StableKey.Equals(_selectedInstrumentKey, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Repair is allowed only for a configured instrument that the plan accepts. The instrument
    /// must also be present in the session snapshot and have coverage that is not Complete.
    /// </summary>
    private bool CanRepairSelected()
    {
        bool configured = SelectedConfiguredDefinition() is { } definition && CanUseSessionPlan(definition);
        ReplayInstrumentCoverage? coverage = _selectedInstrumentKey is null
            ? null
            : _coverage?.Find(_selectedInstrumentKey);
        bool loaded = _session.Snapshot.Instruments.Any(item =>
            item.Instrument.StableKey.Equals(_selectedInstrumentKey, StringComparison.OrdinalIgnoreCase));
        return !_busy
            && _recovery is not null
            && SelectedRecordingIsLoaded()
            && SessionDateInput.SelectedItem is SessionDateChoice
            && configured
            && loaded
            && coverage is not null
            && coverage.Status != ReplayCoverageStatus.Complete;
    }

    private bool SelectedRecordingIsLoaded()
    {
        // _coverage is null during a load, recovery or compaction. A changed selection also fails
        // the case-insensitive path comparison against the session's archive.
        return _coverage is not null
            && RecordingInput.SelectedItem is RecordingChoice selected
            && _session.Archive is { } loaded
            && selected.Path.Equals(loaded.Path, StringComparison.OrdinalIgnoreCase);
    }

    private bool CanCompactRecording()
    {
        // Backup bundles cannot be compacted, and compaction also requires identical duplicate
        // bars in the current coverage.
        return _bundleLibrary is null && !_busy && SelectedRecordingIsLoaded() && _coverage?.HasIdenticalBarDuplicates == true;
    }

    private void EnsureSelectedRecordingIsLoaded()
    {
        if (!SelectedRecordingIsLoaded())
            throw new InvalidOperationException("Load the selected recording and check its coverage before changing its data.");
    }

    private bool SessionPlanCovers(IReadOnlyList<ReplayInstrument> definitions)
    {
        // Every definition must pass, and an empty list passes.
        return definitions.All(CanUseSessionPlan);
    }

    private bool CanUseSessionPlan(ReplayInstrument definition)
    {
        return CanUseSessionPlan(definition.Instrument);
    }
}
