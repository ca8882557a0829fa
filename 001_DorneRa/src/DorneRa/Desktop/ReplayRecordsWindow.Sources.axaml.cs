/*
 * Lets the replay window take recordings from a verified backup bundle, a local archive directory
 * or cloud storage, and manages loading and background verification. Switching sources clears the
 * loaded recording and rescans. Cloud results arrive in pages of 20, and `_nextCloudOffset`
 * records where the next page starts. A cloud choice plays back through an archive cached on disk
 * under a file name derived from a hash. Verification runs on the thread pool, saves its result to
 * the inspection cache, and then publishes the descriptor, coverage and session dates on the UI
 * thread unless it was cancelled or the window is closing.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.IB;
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace DorneRa.Desktop;

public partial class ReplayRecordsWindow : Window
{
    private void SetOperationMessage(string message)
    {
        ReplayLocalization.BindText(OperationMessageLabel, TextBlock.TextProperty, message);
        // A null or whitespace message hides the label, and the dismiss button is shown only while
        // the label is.
        OperationMessageLabel.IsVisible = !string.IsNullOrWhiteSpace(message);
        DismissMessageButton.IsVisible = OperationMessageLabel.IsVisible;
    }

    private void DismissMessage(object? sender, RoutedEventArgs e)
    {
        SetOperationMessage(null);
    }

    private InstrumentRow GetInstrumentRow(InstrumentRuntimeState state, ReplayInstrumentCoverage coverage)
    {
        string key = state.Instrument.StableKey;
        // Rows are cached by the instrument's stable key, so a refresh updates the same row object
        // in place and creates one only for a new key.
        if (!_instrumentRows.TryGetValue(key, out InstrumentRow? row)) _instrumentRows[key] = row = new InstrumentRow(key);
        row.Update(state, coverage);
        return row;
    }

    internal async Task LoadVerifiedBundleBeforeShowingAsync(WorkstationBundleInspection inspected, CancellationToken token)
    {
        // The hash must be stored before scanning, because every recheck compares a fresh
        // inspection against this value.
        _verifiedBundleHash = inspected.ManifestSha256;
        await ScanVerifiedBundleAsync(token);
        UpdateCommandState();
    }

    private async Task<WorkstationBundleInspection> RecheckVerifiedBundleAsync(CancellationToken token)
    {
        // Inspection runs on the thread pool. Ordinal comparison means any change to the manifest
        // hash since opening becomes an IOException.
        WorkstationBundleInspection inspected = await Task.Run(() => new WorkstationBundleStore().InspectAsync(_bundleLibrary.BundleDirectory, token), token);
        if (!string.Equals(inspected.ManifestSha256, _verifiedBundleHash, StringComparison.Ordinal))
            throw new IOException(Loc.Text("Replay_The_backup_changed_since_it_was_opened_Verify_71de442"));
        return inspected;
    }

    private async Task ScanVerifiedBundleAsync(CancellationToken token)
    {
        WorkstationBundleInspection inspected = await RecheckVerifiedBundleAsync(token);
        RecordingCopyInspection archive = inspected.Recordings ?? throw new IOException(Loc.Text("Replay_This_backup_has_no_replay_recordings_9f17f7b"));
        // The bundle yields exactly one choice, its archive; the null cloud record and null label
        // mark it as a non-cloud choice.
        SetRecordings([new RecordingChoice(archive.Archive, _archiveDirectory, null, null)]);
        Loc.BindExpression(RecordingDirectoryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Verified_backup_3433d73") + inspected.Directory, "Replay_");
        SetOperationMessage(Loc.Text("Replay_Backup_recordings_are_read_only_Playback_and__d503d15"));
    }

    internal async Task DisposeUnshownBundleAsync()
    {
        // This path is for a window that was never shown: the refresh timer stops first, and
        // `_disposed` is set only after the session finishes disposing.
        _refresh.Stop();
        await _session.DisposeAsync();
        _disposed = true;
    }

    /// <summary>
    /// Selector index 1 means cloud; every other index is treated as the local source.
    /// </summary>
    private bool IsCloudSource => RecordingSourceInput.SelectedIndex == 1;

    public async Task ShowCloudRecordingAsync(CloudStorageEntry entry)
    {
        // Setting both pickers to the entry's day limits the cloud scan to that one day; an
        // unparsable `Day` string throws here.
        DateTime day = DateOnly.Parse(entry.Day).ToDateTime(TimeOnly.MinValue);
        CloudFromInput.SelectedDate = CloudToInput.SelectedDate = day;
        if (!IsCloudSource)
        {
            // Changing the index raises `RecordingSourceChanged`, which sets `_changingSource` and
            // scans. The loop polls every 20 ms until that handler finishes or the window closes.
            RecordingSourceInput.SelectedIndex = 1;
            while (_changingSource && !_closing) await Task.Delay(20);
        }
        else
        {
            // The source is already cloud, so no selection event will fire, and the first page is
            // scanned directly.
            await RunOperationAsync(token => ScanCloudRecordingsAsync(0, token));
        }

        // Each pass looks for the entry in the current page and otherwise fetches the next one.
        // For example, page 0 reports NextOffset 20, so offset 20 is scanned; if that page reports
        // a negative offset, `_nextCloudOffset` becomes null and the search ends with a message.
        int? previousOffset = null;
        while (!_closing)
        {
            // A match requires all five of date, contract id, source id, origin and installation
            // id to be equal.
            RecordingChoice? match = _recordings.FirstOrDefault(r => r.Cloud is { } c
                && c.Date == DateOnly.Parse(entry.Day)
                && c.ConId == entry.ConId
                && c.SourceId == entry.SourceId
                && c.Origin == entry.Origin
                && c.InstallationId == entry.InstallationId);
            if (match is not null)
            {
                RecordingInput.SelectedItem = match;
                return;
            }

            if (_nextCloudOffset is not { } next)
            {
                SetOperationMessage(Loc.Text("Replay_Cette_source_ne_contient_pas_de_donnees_compa_a39c83d"));
                return;
            }

            // If the same offset comes back twice, the search stops instead of requesting that
            // page forever.
            if (previousOffset == next) return;
            previousOffset = next;
            await RunOperationAsync(token => ScanCloudRecordingsAsync(next, token));
        }
    }

    private async void RecordingSourceChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Selection changes raised before the window has loaded are ignored.
        if (!IsLoaded) return;
        // `ShowCloudRecordingAsync` waits on this flag, so it must stay set until the scan below
        // completes.
        _changingSource = true;
        try
        {
            CloudDatePanel.IsVisible = MoreCloudRecordingsButton.IsVisible = IsCloudSource;
            RecordingDirectoryLabel.Text = Loc.Text("Replay_Local_2c3055e");
            LoadRecordingButton.Content = Loc.Text("Replay_Load");
            // The tools button and its hint depend on the source, showing the cache path for cloud
            // and the archive path, or a placeholder, for local.
            Loc.Bind(RecordingToolsButton, Button.ContentProperty, IsCloudSource ? "Replay_Cache_maintenance" : "Replay_Backup_and_repair", null, "Replay_");
            Loc.Bind(RecordingToolsHint, TextBlock.TextProperty, IsCloudSource ? "Replay_Old_chart_cache_files_are_removed_on_this_compute_e09c849" : "Replay_Open_existing_backups_or_check_the_loaded_local_e42808c",
                IsCloudSource
                    ? () => string.Format(CultureInfo.InvariantCulture, Loc.Text("Replay_Cache_path_0"), _cloudCacheDirectory)
                    : () => string.Format(CultureInfo.InvariantCulture, Loc.Text("Replay_Archive_path_0"), string.IsNullOrWhiteSpace(_archiveDirectory) ? Loc.Text("Replay_no_active_configured_local_source") : _archiveDirectory),
                "Replay_");
            await RunOperationAsync(async ct =>
            {
                if (IsCloudSource)
                {
                    // For cloud, the maintenance window is closed and the cache pruned before the
                    // old recording is cleared and page 0 is scanned.
                    _maintenanceWindow?.Close();
                    CleanCloudCache();
                    await ClearLoadedRecordingAsync();
                    await ScanCloudRecordingsAsync(0, ct);
                }
                else
                {
                    // For local, the loaded recording is cleared before the directory is
                    // rescanned.
                    await ClearLoadedRecordingAsync(); await ScanRecordingsAsync(ct);
                }
            });
        }
        catch (Exception error) { SetOperationMessage(Loc.Format("Replay_Unable_to_use_this_source_0_0f5621c", new object[]{error.Message})); }
        finally { _changingSource = false; UpdateCommandState(); }
    }

    private async void MoreCloudRecordings(object? sender, RoutedEventArgs e)
    {
        await RunOperationAsync(async token =>
        {
            // This does nothing if the source is no longer cloud or no further page exists.
            if (IsCloudSource && _nextCloudOffset is { } offset) await ScanCloudRecordingsAsync(offset, token);
        });
    }

    private async Task ScanCloudRecordingsAsync(int offset, CancellationToken token)
    {
        SetOperationMessage(Loc.Text("Replay_Searching_cloud_replay_recordings_64f5c9a"));
        // Both date pickers must hold a value. Only their date parts are sent, with a page size of
        // 20.
        CloudReplayPage page = await _cloud.ReadReplayRecordingsAsync(CloudFromInput.SelectedDate!.Value.Date, CloudToInput.SelectedDate!.Value.Date, offset, 20, token);
        // A negative NextOffset means there are no further pages.
        _nextCloudOffset = page.NextOffset < 0 ? null : page.NextOffset;
        SetRecordings(page.Recordings.Select(CreateCloudChoice).ToArray());
        MoreCloudRecordingsButton.IsEnabled = _nextCloudOffset is not null;
        // An empty result with no more pages reports that nothing was found. The availability
        // message appears when the first page has items or a selection exists; otherwise the
        // searching message stays.
        if (RecordingInput.ItemCount == 0 && _nextCloudOffset is null)
            SetOperationMessage(Loc.Text("Replay_No_cloud_recording_found_for_this_date_range_f41bee7"));
        else if ((RecordingInput.ItemCount > 0 && offset == 0) || RecordingInput.SelectedItem is not null)
            SetOperationMessage(Loc.Text("Replay_Availability_is_confirmed_Load_downloads_and_v_865bd35"));
    }

    private RecordingChoice CreateCloudChoice(CloudMarketRecording recording)
    {
        // The label is the configured display symbol, or a generic contract label when the
        // contract is not configured.
        ReplayInstrument? definition = _providedDefinitions.FirstOrDefault(item => item.Instrument.ConId == recording.ConId);
        string label = definition?.Instrument.DisplaySymbol ?? Loc.Format("Replay_IB_contract_0_0da0939", new object[]{recording.ConId});
        // The recording spans one UTC day, from midnight to the next midnight.
        DateTimeOffset day = new DateTimeOffset(recording.Date.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
        // `EventCount` arrives as text. A non-numeric, zero or negative value throws, which aborts
        // mapping of the whole page.
        if (!long.TryParse(recording.EventCount, out long count) || count <= 0) throw new InvalidDataException(Loc.Text("Replay_Invalid_cloud_recording_count_c84e572"));
        // The path is a synthetic identifier built from origin, source, contract and date, and the
        // count fills both count fields.
        ReplayArchiveDescriptor descriptor = new($"cloud:{recording.Origin}:{recording.SourceId}:{recording.ConId}:{recording.Date}",
            day, day.AddDays(1), count, count, false, Loc.Text("Replay_Cloud_market_history_download_before_playback_fd76b93"));
        // An empty directory together with an attached cloud record marks this as a cloud choice.
        return new RecordingChoice(descriptor, "", recording, label);
    }

    private async Task<ProgressiveCloudReplayArchive> CreateCloudPlaybackAsync(RecordingChoice choice, CancellationToken cancellationToken)
    {
        CloudMarketRecording recording = choice.Cloud!;
        if (_cloud is null) throw new InvalidOperationException(Loc.Text("Replay_Cloud_replay_requires_activation_da7fee1"));
        // Playback needs the contract to be configured in this workspace; finding nothing throws
        // instead of guessing a definition.
        ReplayInstrument definition = _providedDefinitions.FirstOrDefault(item => item.Instrument.ConId == recording.ConId)
            ?? throw new InvalidOperationException(Loc.Format("Replay_Contract_0_is_not_configured_in_this_workspac_3595ecc", new object[]{recording.ConId}));
        string scope = await _cloud.CacheScopeAsync(cancellationToken);
        // The definition is serialized to JSON and hashed, so changing the instrument definition
        // leads to a different cache file.
        string definitionHash = Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(definition)));
        // The signature covers cache scope, definition, recording identity, count, last sequence,
        // and the revision, or the round-trip snapshot time when there is none. Any change to
        // these yields a new cache entry.
        string signature = $"v1/{scope}/{definitionHash}/{recording.Origin}/{recording.SourceId}/{recording.InstallationId}/{recording.ConId}/{recording.Date:yyyy-MM-dd}/{recording.EventCount}/{recording.LastSequence}/{recording.Revision ?? recording.SnapshotUtc.ToString("O")}";
        // The file name is the 64-character hex SHA-256 of the signature, which keeps it
        // filesystem-safe.
        string fileName = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(signature)));
        // The cursor and the offset it belongs to are captured by the batch delegate and carried
        // from one call to the next.
        string? cursor = null;
        long cursorOffset = 0;
        // The known end is the later of the next UTC midnight and the snapshot time.
        DateTimeOffset knownEnd = new DateTimeOffset(recording.Date.AddDays(1).ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
        return new ProgressiveCloudReplayArchive(Path.Combine(_cloudCacheDirectory, fileName + ".sqlite"), signature, definition,
            long.Parse(recording.EventCount, CultureInfo.InvariantCulture), recording.SnapshotUtc > knownEnd ? recording.SnapshotUtc : knownEnd,
            async (offset, token) =>
            {
                (IReadOnlyList<ReplayEvent> Events, string? Cursor) page = await _cloud.ReadBatchAsync(recording, definition.Instrument, offset, cursorOffset == offset ? cursor : null, token);
                // A cursor is reused only when a read continues where the last batch ended. For
                // example, offset 0 returning 500 events sets `cursorOffset` to 500, so a read at
                // 500 sends the cursor and a read at 300 sends null.
                cursor = page.Cursor;
                cursorOffset = offset + page.Events.Count;
                return page.Events;
            });
    }

    private void CleanCloudCache() => ProgressiveCloudReplayArchive.Prune(_cloudCacheDirectory);

    /// <summary>
    /// The figures list is swapped atomically because the verification thread writes it while other
    /// code reads it with `Volatile.Read`.
    /// </summary>
    private void UpdateAnalysisFigures(IReadOnlyList<ReplayCoverageAnalyzer.InstrumentProgress> figures)
        => Interlocked.Exchange(ref _analysisFigures, figures);

    /// <summary>
    /// Verification is stopped first, because its completion callback writes the verified recording,
    /// its coverage and the dates. The old session is disposed before a new empty archive and
    /// session replace it.
    /// </summary>
    private async Task ClearLoadedRecordingAsync()
    {
        await StopVerificationAsync();
        // The session is paused before it is disposed, and the cloud playback is disposed only
        // after the session.
        await _session.PauseAsync();
        await _session.DisposeAsync();
        if (_cloudPlayback is not null) await _cloudPlayback.DisposeAsync();
        _cloudPlayback = null;
        _archive = new V4ReplayArchive();
        _session = new ReplaySession(_archive);
        UpdateAnalysisFigures([]);
        _coverage = null;
        _verifiedRecording = null;
        _verificationError = null;
        _loadedCloudLabel = _loadedChoicePath = null;
        _selectedInstrumentKey = null;
        _instrumentSignature = "\0";
        _tapeSignature = string.Empty;
        RefreshView();
    }

    private async Task StopVerificationAsync()
    {
        // The verification task catches its own exceptions, so awaiting it after cancelling simply
        // waits for it to finish.
        _verification?.Cancel();
        await _verificationTask;
        _verification?.Dispose();
        _verification = null;
    }

    private void StartVerification(ReplayArchiveDescriptor preview, ProgressiveCloudReplayArchive? cloud = null)
    {
        // The flags are set before the task starts, so the UI shows verification as running at
        // once.
        _verificationRunning = true;
        _verificationPaused = false;
        UpdateAnalysisFigures([]);
        _verification = new CancellationTokenSource();
        CancellationToken token = _verification.Token;
        // `CancellationToken.None` ensures the task body always runs, so its catch blocks can
        // report cancellation and errors.
        _verificationTask = Task.Run(async () =>
        {
            try
            {
                var stamp = ReplayInspectionCache.Stamp(preview.Path);
                ReplayCoverageReport coverage;
                ReplayArchiveDescriptor descriptor;
                if (cloud is not null)
                {
                    // For cloud, streaming through `cloud.ReadAsync` fills the cache file first;
                    // only then is the file inspected and tagged as a cloud manifest.
                    coverage = await ReplayCoverageAnalyzer.AnalyzeAsync(cloud.ReadAsync(preview, token), _providedDefinitions, token, UpdateAnalysisFigures);
                    // For cloud sources the stamp is taken again after streaming, because reading
                    // extended the local cache file that the entry describes.
                    stamp = ReplayInspectionCache.Stamp(preview.Path);
                    descriptor = await _archive.InspectAsync(preview.Path, token) with { Kind = ReplayRecordingKind.CloudManifest };
                }
                else
                {
                    // For local, the file is inspected first and its descriptor drives the
                    // coverage read.
                    descriptor = await _archive.InspectAsync(preview.Path, token);
                    coverage = await ReplayCoverageAnalyzer.AnalyzeAsync(_archive.ReadAsync(descriptor, token), _providedDefinitions, token, UpdateAnalysisFigures);
                }
                // The result is cached with the latest figures and the file stamp, so a matching
                // stamp can reuse this inspection.
                await _inspectionCache.SaveAsync(
                    new ReplayInspectionCache.Inspection(descriptor, coverage, Volatile.Read(ref _analysisFigures)),
                    stamp,
                    token);
                if (token.IsCancellationRequested) return;
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // Cancellation is checked again on the UI thread, because it may arrive or the
                    // window may begin closing after the background check.
                    if (token.IsCancellationRequested || _closing) return;
                    _verifiedRecording = descriptor; _coverage = coverage;
                    var dates = descriptor.MarketDates.Select(date => new SessionDateChoice(date)).ToArray();
                    SessionDateInput.ItemsSource = dates;
                    // The first market date is selected, or none if the descriptor lists no dates.
                    SessionDateInput.SelectedItem = dates.FirstOrDefault();
                    _verificationRunning = false; _verificationPaused = false; RefreshView();
                    UpdateCommandState();
                });
            }
            catch (OperationCanceledException)
            {
                // Cancellation is handed to `CancelVerification` on the UI thread.
                await Dispatcher.UIThread.InvokeAsync(CancelVerification);
            }
            catch (Exception error)
            {
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // After a verification failure, the recording stays loaded without coverage.
                    _verificationError = error.Message;
                    _verificationRunning = false; _verificationPaused = false;
                    UpdateAnalysisFigures([]);
                    RefreshView();
                    UpdateCommandState();
                });
            }
        }, CancellationToken.None);
    }


    /// <summary>
    /// This closes the maintenance window only if one is open.
    /// </summary>
    private void CloseRecordingTools(object? sender, RoutedEventArgs e) => _maintenanceWindow?.Close();
}
