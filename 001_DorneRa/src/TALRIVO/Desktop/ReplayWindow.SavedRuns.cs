/*
 * Saves a finished backtest to a local run library and lists saved runs, plus read-only bundle
 * runs, in two pickers (A and B). It compares the chosen pair and exports either run A or the
 * comparison as JSON. While the pickers are refilled, `_updatingRuns` is set so their selection
 * events do not render. The comparison is rendered once after the refill. Every export goes
 * through one publish path that checks the destination against the bundle directory and hands an
 * atomic writer a list of protected files. The rest queues campaign cases, opens the campaign
 * dialog, and prepares a backtest or verified copy before the window is shown, disposing the
 * session if that fails.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Window
{
    /// <summary>
    /// Returns an empty string when the decision has no execution selection. Otherwise it builds a
    /// block that starts with a blank line and names the market candidate and the admitted key,
    /// using "none" for either when null. It then lists at most AnnotationPageSize evaluated
    /// candidates with rank, quantity, reason, and slots used before → after. Stop risk and gross
    /// exposure are added only when the candidate's plan carries admission risk. A closing note is
    /// added only when more candidates exist than were listed.
    /// </summary>
    private static string DescribeAdmission(AutoTradeDecision decision)
    {
        return decision.ExecutionSelection is { } selection
            ? $"""

                Market candidate {decision.CandidateKey ?? "none"} · admitted {selection.SelectedKey ?? "none"}{string.Concat(selection.EvaluatedCandidates.Take(AnnotationPageSize).Select(c => $"\n  #{c.Rank} {c.InstrumentKey} · quantity {c.Quantity} · {Words(c.Admission.Reason)} · slots {c.Admission.RiskBefore.UsedSlots} → {c.Admission.RiskAfter.UsedSlots}" + (c.Admission.Plan?.AdmissionRisk is { } risk ? $" · proposed stop risk {AdmissionAmount(risk.ReservedStopRisk)} · gross {AdmissionAmount(risk.GrossExposure)}" : "")))}{(selection.EvaluatedCandidates.Count > AnnotationPageSize ? "\n  First 100 candidates shown; the saved result includes all evaluations." : "")}
              """
            : "";
    }

    /// <summary>
    /// Needs both a finished backtest and an open archive. A null run name is captured as an empty
    /// string, and the capture time is the current UTC time.
    /// </summary>
    private BacktestRunDocument CaptureCurrentRun()
    {
        if (_backtest is null || _session.Archive is null)
            throw new InvalidOperationException("Complete a backtest first.");
        return BacktestRunCapture.Create(
            _backtest.Result, _session.Snapshot, _session.Archive, _initialDefinitions,
            BuildIdentity.Version, RunNameInput.Text ?? "", DateTimeOffset.UtcNow, _backtestSessionPlan);
    }

    /// <summary>
    /// The capture runs before Task.Run because it reads RunNameInput, a UI control. Only the
    /// library write moves off the UI thread.
    /// </summary>
    private async void SaveRun(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var captured = CaptureCurrentRun();
            var saved = await Task.Run(() => _runLibrary.SaveAsync(captured, token), token);
            await ReloadRunsAsync(token);
            // After the reload, the new run is selected as B by matching its RunId among
            // non-archived entries. First throws if the reloaded list does not contain it.
            SavedRightInput.SelectedItem = SavedRightInput.Items.Cast<SavedRunChoice>()
                .First(item => item.Run.RunId == saved.RunId && !item.Archived);
            LibraryStatusLabel.Text = $"Saved “{saved.Label}”. Choose two runs below to compare; the complete result is stored locally.";
        });
    }

    private async void ReloadRuns(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await ExecuteAsync(ReloadRunsAsync);

    /// <summary>
    /// The current A and B picks are read first because replacing ItemsSource below would lose
    /// them. They are restored afterwards by RunId plus the Archived flag.
    /// </summary>
    private async Task ReloadRunsAsync(CancellationToken token)
    {
        var left = SavedLeftInput.SelectedItem as SavedRunChoice;
        var right = SavedRightInput.SelectedItem as SavedRunChoice;
        var listed = await Task.Run(() => _runLibrary.ListAsync(token), token);
        var choices = listed.Runs.Select(run => new SavedRunChoice(
            run, _runLibrary, _runLibraryDirectory, Archived: false)).ToList();
        var issues = listed.Issues.ToList();
        // Archived runs are listed only when an archived library exists. They are tagged Archived
        // and point at the bundle library's directory, so a run with the same RunId can appear
        // once live and once archived.
        if (_archivedRunLibrary is not null)
        {
            var archived = await Task.Run(() => _archivedRunLibrary.ListAsync(token), token);
            choices.AddRange(archived.Runs.Select(run => new SavedRunChoice(
                run, _archivedRunLibrary, _bundleLibrary!.Directory, Archived: true)));
            issues.AddRange(archived.Issues);
        }
        // Suppresses ComparisonChanged while both pickers change source and selection. The finally
        // block clears the flag even if a selection assignment throws.
        _updatingRuns = true;
        try
        {
            SavedLeftInput.ItemsSource = SavedRightInput.ItemsSource = choices;
            // Example: if A was run X (live) and B was run Y (archived), each keeps its pick when
            // still listed. Otherwise A falls back to the first entry, and B falls back to the
            // second, or to the first when only one run exists.
            SavedLeftInput.SelectedItem = choices.FirstOrDefault(item => left is not null &&
                item.Run.RunId == left.Run.RunId && item.Archived == left.Archived) ?? choices.FirstOrDefault();
            SavedRightInput.SelectedItem = choices.FirstOrDefault(item => right is not null &&
                item.Run.RunId == right.Run.RunId && item.Archived == right.Archived) ??
                choices.Skip(1).FirstOrDefault() ?? choices.FirstOrDefault();
        }
        finally { _updatingRuns = false; }
        // Any listing issues from either library are appended one per line after the count.
        LibraryStatusLabel.Text =
            $"{choices.Count} saved runs. Saving is explicit; changing or resetting a replay does not alter saved results." +
            (_bundleLibrary is null ? "" : " Bundle entries are read-only; new runs are saved in this installation's library.") +
            (issues.Count > 0 ? "\n" + string.Join("\n", issues) : "");
        // Rendered once here, because the selection events were ignored during the refill.
        RenderComparison();
    }

    private void ComparisonChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Skips renders triggered by a reload in progress, and any that arrive while
        // ComparisonStatusLabel is still null.
        if (!_updatingRuns && ComparisonStatusLabel is not null)
            RenderComparison();
    }

    /// <summary>
    /// Throws unless both pickers hold a SavedRunChoice. The export handlers rely on this check
    /// before casting the selected items.
    /// </summary>
    private BacktestComparison SelectedComparison()
    {
        if (SavedLeftInput.SelectedItem is not SavedRunChoice left ||
            SavedRightInput.SelectedItem is not SavedRunChoice right)
            throw new InvalidOperationException("Choose two saved runs.");
        return BacktestRunComparison.Compare(left.Run, right.Run);
    }

    private void RenderComparison()
    {
        // When either pick is missing, the metrics grid and text labels are cleared instead of
        // showing a stale comparison.
        if (SavedLeftInput.SelectedItem is not SavedRunChoice || SavedRightInput.SelectedItem is not SavedRunChoice)
        {
            ComparisonStatusLabel.Text = "Save a completed backtest, change its parameters, run it again and save a second result.";
            ComparisonMetrics.ItemsSource = null;
            ComparisonParametersLabel.Text = ComparisonNotesLabel.Text = "";
            return;
        }
        var comparison = SelectedComparison();
        // Comparable runs get a B − A note; otherwise the comparison's issues are listed. Signal
        // and execution evidence are reported in both cases.
        ComparisonStatusLabel.Text = comparison.Comparable
            ? "Same recorded inputs, period, currency, capital and product version. Differences below are B − A; no automatic ranking is applied."
            : "Side-by-side values only; differences are unavailable:\n" + string.Join("\n", comparison.Issues);
        ComparisonStatusLabel.Text += $"\nSignal evidence: {Yes(comparison.Evidence.SignalsMatch)} · Execution evidence: {Yes(comparison.Evidence.ExecutionMatch)}";
        // Regular and fee metrics share one grid. Left, right and difference values are each
        // formatted with the metric's own unit.
        ComparisonMetrics.ItemsSource = comparison.Metrics
            .Concat(comparison.FeeMetrics)
            .Select(metric => new ComparisonRow(
                metric.Name, Metric(metric.Left, metric.Unit),
                Metric(metric.Right, metric.Unit), Metric(metric.Difference, metric.Unit), metric.Unit))
            .ToArray();
        // An empty parameter list is reported as identical configuration; otherwise each differing
        // parameter shows its A and B values.
        ComparisonParametersLabel.Text = comparison.Parameters.Count == 0
            ? "Identical configuration and signal/execution versions."
            : string.Join("\n", comparison.Parameters.Select(item => $"[{item.Category}] {item.Parameter}\nA: {item.Left}\nB: {item.Right}\n"));
        ComparisonNotesLabel.Text = $"{Summarize("A", comparison.Left)}\n\n{Summarize("B", comparison.Right)}";
    }

    private async void ExportSavedRun(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            if (SavedLeftInput.SelectedItem is not SavedRunChoice choice)
                throw new InvalidOperationException("Choose run A first.");
            // The verified result is opened before the save dialog, so a failed open stops the
            // export before any prompt. `await using` disposes the stream on every exit path,
            // including cancel.
            await using var input = await choice.Library.OpenVerifiedResultAsync(choice.Run, token);
            var destination = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Export saved run A",
                SuggestedFileName = $"dornera-run-{choice.Run.RunId:N}.json",
                DefaultExtension = "json"
            });
            // A null destination means the picker was dismissed; the handler returns without
            // writing anything.
            if (destination is null) return;
            // A destination with no local path throws IOException, because the atomic publisher
            // works on file-system paths.
            await PublishReplayFileAsync(destination.TryGetLocalPath()
                ?? throw new IOException("Choose a local export destination."),
                (stream, cancellation) => input.CopyToAsync(stream, cancellation), token);
        });
    }

    private async void ExportComparison(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            // Calling SelectedComparison first guarantees both picks are SavedRunChoice, which
            // backs the casts and null-forgiving operators below.
            var comparison = SelectedComparison();
            await using var left = await ((SavedRunChoice)SavedLeftInput.SelectedItem!).Library.OpenVerifiedResultAsync(comparison.Left, token);
            await using var right = await ((SavedRunChoice)SavedRightInput.SelectedItem!).Library.OpenVerifiedResultAsync(comparison.Right, token);
            var destination = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Export backtest comparison",
                SuggestedFileName = "dornera-comparison.json",
                DefaultExtension = "json"
            });
            if (destination is null) return;
            // The payload is an anonymous object with schemaVersion 1, the product version, the
            // comparison and a fixed interpretation text, serialized with the comparison's JSON
            // options.
            await PublishReplayJsonAsync(destination, new
            {
                schemaVersion = 1,
                productVersion = BuildIdentity.Version,
                comparison,
                interpretation = "Differences are B minus A, only for matching recorded prefixes/order/initial definitions, effective and observed study periods, capital, currency and product version. Signal and execution evidence are reported separately; missing historical evidence stays unavailable. A run without observations is not a performance sample. Missing values stay null. Configuration changes are explicit experiments, not proof of out-of-sample superiority. Positions may remain open. Full saved run exports contain coverage, decisions and execution assumptions."
            }, BacktestRunComparison.JsonOptions, token);
        });
    }

    private async void AddCampaignCase(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(_ =>
        {
            var configuration = CaptureBacktestConfiguration();
            // A blank run name gets a numbered default. With two cases already queued, the label
            // is "Case 3".
            var label = string.IsNullOrWhiteSpace(RunNameInput.Text) ? $"Case {_campaignCases.Count + 1}" : RunNameInput.Text.Trim();
            // The whole campaign, existing cases plus the new one, goes through
            // BacktestCampaignValidation.Capture before the queue changes. If validation throws,
            // _campaignCases is left untouched.
            var campaign = BacktestCampaignValidation.Capture(new BacktestCampaign
            {
                SchemaVersion = 1,
                Recordings = ["selected-recording"],
                InitialDefinitions = _initialDefinitions,
                Cases = [.. _campaignCases, new BacktestCampaignCase(label, configuration)]
            });
            // The queued case is the last case of the captured campaign rather than the object
            // built above.
            _campaignCases.Add(campaign.Cases[^1]);
            CampaignQueueLabel.Text = $"{_campaignCases.Count} cases queued. Edit the settings and add another case, then open Campaigns. The current recording selection is used at creation.";
            return Task.CompletedTask;
        });
    }

    private async void OpenCampaigns(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            // Playback is paused before the modal campaign dialog opens.
            await _session.PauseAsync();
            // The dialog receives the same _campaignCases list instance, and the consent checkbox
            // counts only when it is explicitly checked. The queue count is read again after the
            // dialog closes.
            var window = new BacktestCampaignWindow(_campaignCases,
                GetSelectedRecordingInputs(_session.Archive).ToArray(),
                _initialDefinitions, EstimatedOrderConsent.IsChecked == true, _archiveDirectory,
                _bundleLibrary?.BundleDirectory, _settingsProfiles, null);
            await window.ShowDialog(this);
            CampaignQueueLabel.Text = $"{_campaignCases.Count} cases queued. Creation uses the current recording selection; saved campaigns keep their own verified inputs.";
        });
    }

    private void RememberReplayExportSources()
    {
        var archive = _session.Archive;
        // Work is repeated only when the session's archive object changes. Sources from each
        // archive seen are added to _observedExportSources and kept, so inputs from earlier
        // recordings stay protected.
        if (ReferenceEquals(archive, _exportSourceArchive)) return;
        _exportSourceArchive = archive;
        foreach (var source in GetRecordingInputsToProtect(archive))
            _observedExportSources.Add(source);
    }

    /// <summary>
    /// JSON form of PublishReplayFileAsync: the payload is serialized straight into the temporary
    /// file stream.
    /// </summary>
    private Task PublishReplayJsonAsync(IStorageFile file, object payload, JsonSerializerOptions options, CancellationToken token)
        => PublishReplayFileAsync(file.TryGetLocalPath() ?? throw new IOException("Choose a local export destination."),
            (stream, cancellation) => JsonSerializer.SerializeAsync(stream, payload, options, cancellation), token);

    private string[] GetReplayProtectedFiles()
    {
        RememberReplayExportSources();
        // The protected list joins recording inputs seen so far, the bundle's protected files, and
        // result.json and summary.json under each listed run's directory, named by its RunId in N
        // format.
        return _observedExportSources
            .Concat(_bundleLibrary?.ProtectedFiles ?? Array.Empty<string>())
            .Concat(SavedLeftInput.Items.OfType<SavedRunChoice>().SelectMany(choice =>
                new[] { Path.Combine(choice.Directory, choice.Run.RunId.ToString("N"), "result.json"),
                    Path.Combine(choice.Directory, choice.Run.RunId.ToString("N"), "summary.json") })).ToArray();
    }

    private Task PublishReplayFileAsync(
        string path, Func<Stream, CancellationToken, Task> write, CancellationToken token)
    {
        // The destination is validated against the bundle directory, and the protected list is
        // gathered, on the calling thread. Only the publish itself runs on the thread pool.
        if (_bundleLibrary is not null) AtomicFileExport.ValidateOutsideDirectory(path, _bundleLibrary.BundleDirectory);
        var protectedFiles = GetReplayProtectedFiles();
        // The publisher supplies a temporary path; the callback creates that file and writes into
        // it before AtomicFileExport.PublishAsync places it at the destination.
        return Task.Run(() => AtomicFileExport.PublishAsync(path,
            async (temporary, cancellation) => { await using var output = File.Create(temporary); await write(output, cancellation); },
            protectedFiles, true, token), token);
    }

    internal async Task LoadBacktestBeforeShowingAsync(
        ReplayArchiveDescriptor recording, ReplaySessionPlan? sessionPlan, CancellationToken token)
    {
        // Must be called before the window is shown.
        if (IsVisible) throw new InvalidOperationException("Initialize the backtest recording before showing the window.");
        try
        {
            // Steps run in order: validate the plan, load the descriptor, store the plan, build
            // instrument choices (which needs the loaded archive), then seek to the recording
            // start.
            if (sessionPlan is not null) ReplayRecoverySessionPlanResolver.Validate(sessionPlan);
            await _session.LoadDescriptorAsync(recording, token);
            _backtestSessionPlan = sessionPlan;
            await LoadBacktestChoicesAsync(token);
            await _session.SeekAsync(recording.StartUtc, token);
            FileLabel.Text = Path.GetFileName(recording.Path);
            QualityLabel.Text = recording.QualityMessage;
            BacktestSessionPlanLabel.IsVisible = sessionPlan is not null;
            BacktestSessionPlanLabel.Text = sessionPlan is null ? ""
                : "Reviewed session plan: " + sessionPlan.PlanId + ". Study bounds remain explicit in the form.";
            _focusedBacktest = true;
            // Switches to the tab at index 4 and marks the window as focused on backtesting.
            MainTabs.SelectedIndex = 4;
            UpdateBacktestPresentation();
            Refresh();
        }
        catch { await DisposeUnshownCopyAsync(); throw; }
    }

    private async Task LoadBacktestChoicesAsync(CancellationToken token)
    {
        var recording = _session.Archive ?? throw new InvalidOperationException("Open a recording first.");
        // The instrument list is built on the thread pool by reading the whole recording once.
        _backtestInstruments = await Task.Run(async () =>
        {
            // Initial definitions are keyed case-insensitively. A definition found in the
            // recording overwrites the one with the same key.
            var definitions = _initialDefinitions.ToDictionary(item => item.Instrument.StableKey, item => item.Instrument, StringComparer.OrdinalIgnoreCase);
            var recordedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            await foreach (var envelope in _archive.ReadAsync(recording, token))
            {
                if (!string.IsNullOrWhiteSpace(envelope.InstrumentKey)) recordedKeys.Add(envelope.InstrumentKey);
                if (envelope.Definition is { } definition) definitions[definition.Instrument.StableKey] = definition.Instrument;
            }
            // Only instruments whose key appears in some envelope are kept, sorted by display
            // symbol. Example: initial definitions for keys a and b, with envelopes only for B,
            // yield just b's instrument, taken from the recording if it carries one.
            return definitions.Where(item => recordedKeys.Contains(item.Key)).Select(item => item.Value)
                .OrderBy(item => item.DisplaySymbol, StringComparer.OrdinalIgnoreCase).ToArray();
        }, token);
        // _choiceSignature is cleared before SetChoices is called with the snapshot's instruments.
        _choiceSignature = "";
        SetChoices(_session.Snapshot.Instruments.Select(item => item.Instrument).ToArray());
    }

    internal async Task LoadVerifiedCopyBeforeShowingAsync(string directory, CancellationToken token)
    {
        if (IsVisible) throw new InvalidOperationException("Initialize a recording copy before showing the replay window.");
        // As with the backtest load, a failure disposes the unshown session before the exception
        // is rethrown.
        try { await OpenCopyDirectoryAsync(directory, token); }
        catch { await DisposeUnshownCopyAsync(); throw; }
    }

    /// <summary>
    /// Stops market projection and the refresh timer before disposing the session.
    /// </summary>
    internal async Task DisposeUnshownCopyAsync()
    {
        MarketAnalysis.StopProjection();
        _refresh.Stop();
        await _session.DisposeAsync();
    }
}
