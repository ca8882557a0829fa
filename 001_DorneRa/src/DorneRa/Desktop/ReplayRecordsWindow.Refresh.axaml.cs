using System.IO.Compression;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Threading;
using DorneRa.Desktop.ViewModels;
using Avalonia.Interactivity;
using System.Globalization;

namespace DorneRa.Desktop;

/// <summary>Local record manager for date-only replay sessions.</summary>
public partial class ReplayRecordsWindow : Window
{
    /// <summary>
    /// Runs one cancellable operation at a time and does nothing if another is running or the
    /// window is closing. The finally block always clears the busy flag and hides the cancel
    /// button, even when the operation throws or is cancelled.
    /// </summary>
    private async Task RunOperationAsync(Func<CancellationToken, Task> operation)
    {
        if (_busy || _closing) return;
        _busy = true; _operation = new CancellationTokenSource();
        CancelOperationButton.IsVisible = true;
        // The status is bound through Loc so the in-progress text follows a language change while
        // the operation runs.
        SetOperationMessage(null); Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Operation_in_progress_c80f66b"), "Replay_"); RefreshView();
        try { await operation(_operation.Token); }
        catch (OperationCanceledException) { SetOperationMessage(Loc.Text("Replay_Operation_cancelled_05f9452")); }
        catch (Exception exception) { SetOperationMessage(ReplayLocalization.Text(exception.Message)); }
        finally { _operation.Dispose(); _operation = null; _busy = false; CancelOperationButton.IsVisible = false; RefreshView(); }
    }

    /// <summary>
    /// Redraws the window from the session's current snapshot: seek bar and position, playback
    /// status, the instrument list and the selected instrument's quote, chart and tape. The
    /// refresh timer calls it every 150 ms, and operations call it when they change state.
    /// </summary>
    private void RefreshView()
    {
        if (_closing || _disposed) return;
        var snapshot = DeskPriceFormat.ApplyWorkspacePreferences(_session.Snapshot, _displayWorkspace);
        var archive = _session.Archive;
        // The slider follows playback unless the user has dragged it to a pending target.
        if (_pendingSeekRatio is null && archive is not null
            && (_verifiedRecording?.EndUtc ?? _session.PlaybackEndUtc) is { } end && end > archive.StartUtc)
        {
            _syncingSeek = true;
            SeekSlider.Value = Math.Clamp(100.0 * (snapshot.PositionUtc - archive.StartUtc).Ticks / (end - archive.StartUtc).Ticks, 0, 100);
            _syncingSeek = false;
        }
        RefreshSeekTarget();
        Loc.BindExpression(PositionLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_N0_events_2ecb7ce", snapshot.PositionUtc, snapshot.EventsProcessed), "Replay_");
        // A running operation owns the status line until it ends.
        if (!_busy)
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => snapshot.State switch
            {
                ReplayPlaybackState.Empty => archive is null
                    ? Loc.Text("Replay_No_recording_loaded_c43861b")
                    : Loc.Text("Replay_Recording_is_empty_a8c8c07"),
                ReplayPlaybackState.Ready => Loc.Text("Replay_Recording_ready_81a4f68"),
                ReplayPlaybackState.Playing => Loc.Format("Replay_Playing_0_N0_events_6403331", snapshot.EventsProcessed),
                ReplayPlaybackState.Paused => Loc.Format("Replay_Paused_0_N0_events_1aed200", snapshot.EventsProcessed),
                ReplayPlaybackState.Completed => Loc.Format("Replay_Replay_complete_0_N0_events_8b3e5c9", snapshot.EventsProcessed),
                _ => Loc.Format("Replay_Replay_error_0_e903253", _session.LastError?.Message)
            }, "Replay_");
        // The list is rebuilt only when the set of instruments changes, so the selection survives
        // the timer; the rows themselves are updated in place.
        var rows = snapshot.Instruments
            .Select(state => GetInstrumentRow(state, _coverage?.Find(state.Instrument.StableKey)))
            .ToArray();
        var signature = string.Join("|", rows.Select(row => row.Key));
        if (signature != _instrumentSignature)
        {
            _instrumentSignature = signature;
            InstrumentInput.ItemsSource = rows;
            InstrumentInput.SelectedItem = rows.FirstOrDefault(row => row.Key == _selectedInstrumentKey) ?? rows.FirstOrDefault();
        }
        var key = (InstrumentInput.SelectedItem as InstrumentRow)?.Key;
        var selectedState = snapshot.Instruments.FirstOrDefault(state => state.Instrument.StableKey == key);
        if (selectedState is null)
        {
            SelectedInstrumentLabel.Text = "";
            Loc.BindExpression(QuoteSummaryLabel, TextBlock.TextProperty, () => archive is null
                ? Loc.Text("Replay_Load_a_recording_and_advance_it_to_inspect_th_694d0a5")
                : Loc.Text("Replay_No_quote_at_this_replay_position_Advance_play_ad69013"), "Replay_");
            PriceChart.Buckets = [];
            DetailStatusLabel.Text = "";
        }
        else
        {
            var (format, _) = DeskPriceFormat.Resolve(selectedState);
            var coverage = _coverage?.Find(selectedState.Instrument.StableKey);
            SelectedInstrumentLabel.Text = selectedState.Instrument.DisplaySymbol;
            Loc.BindExpression(QuoteSummaryLabel, TextBlock.TextProperty, () => DescribeQuote(selectedState, format), "Replay_");
            PriceChart.PriceFormat = format;
            PriceChart.Buckets = selectedState.Bars.OrderBy(bar => bar.TimestampUtc).Select(bar =>
                new MiniPriceChartBucket(bar.TimestampUtc, bar.Open, bar.High, bar.Low, bar.Close, bar.Volume, "5s")).ToArray();
            Loc.BindExpression(DetailStatusLabel, TextBlock.TextProperty, () => coverage is null
                ? Loc.Format("Replay_0_N0_recorded_5_sec_bars_1_N0_trade_prints_2_b4b6f88", selectedState.Bars.Count, selectedState.Tape.Count, selectedState.Instrument.StableKey)
                : ReplayLocalization.CoverageInstrument(coverage), "Replay_");
        }
        // The tape shows the latest prints newest first; the fixed rows are rewritten only when the
        // instrument or its newest print changes.
        var prints = selectedState?.Tape.TakeLast(_tapeRows.Length).Reverse().ToArray() ?? [];
        var tapeSignature = $"{key}|{prints.Length}|{prints.FirstOrDefault()?.TimestampUtc.UtcTicks}";
        if (tapeSignature != _tapeSignature)
        {
            _tapeSignature = tapeSignature;
            var tapeFormat = selectedState is null ? default : DeskPriceFormat.Resolve(selectedState).Format;
            for (var index = 0; index < _tapeRows.Length; index++)
            {
                if (index < prints.Length)
                    _tapeRows[index].Update($"{prints[index].TimestampUtc:HH:mm:ss}", tapeFormat.Format(prints[index].Price), prints[index].Size.ToString("N0", CultureInfo.CurrentCulture));
                else
                    _tapeRows[index].Update("", "", "");
            }
        }
        UpdateCommandState();
    }

    /// <summary>
    /// Enables each command for the state the window is in: nothing runs while an operation or
    /// closing is under way, playback needs a loaded recording and backtests a verified one.
    /// </summary>
    private void UpdateCommandState()
    {
        var idle = !_busy && !_closing;
        var loaded = _session.Archive is not null;
        var playing = _session.Snapshot.State == ReplayPlaybackState.Playing;
        OpenRecordingButton.IsEnabled = idle && _bundleLibrary is null;
        RefreshRecordingsButton.IsEnabled = idle;
        LoadRecordingButton.IsEnabled = idle && RecordingInput.SelectedItem is not null;
        PlayButton.IsEnabled = idle && loaded && !playing;
        PauseButton.IsEnabled = idle && playing;
        StepButton.IsEnabled = StopButton.IsEnabled = SeekButton.IsEnabled = idle && loaded;
        FollowPlaybackButton.IsEnabled = idle && _pendingSeekRatio is not null;
        BacktestButton.IsEnabled = idle && _verifiedRecording is not null;
        HeatMapButton.IsEnabled = loaded;
        MoreCloudRecordingsButton.IsEnabled = idle && _nextCloudOffset is not null;
        CompactRecordingButton.IsEnabled = CanCompactRecording();
        RefreshRecoveryState();
    }

    /// <summary>
    /// Shows where a dragged slider would seek to; with no pending drag the label is empty.
    /// </summary>
    private void RefreshSeekTarget()
    {
        var target = _pendingSeekRatio is { } ratio && _session.Archive is { } archive
            && (_verifiedRecording?.EndUtc ?? _session.PlaybackEndUtc) is { } end
                ? archive.StartUtc + TimeSpan.FromTicks((long)((end - archive.StartUtc).Ticks * ratio))
                : (DateTimeOffset?)null;
        Loc.BindExpression(SeekTargetLabel, TextBlock.TextProperty, () => target is { } value
            ? Loc.Format("Replay_Target_0_yyyy_MM_dd_HH_mm_ss_UTC_878f92f", value)
            : "", "Replay_");
    }

    private async void Seek(object? sender, RoutedEventArgs e) => await RunOperationAsync(SeekFromSliderAsync);

    /// <summary>
    /// A stopped verification leaves the recording playable with the figures gathered so far.
    /// </summary>
    private void CancelVerification()
    {
        _verificationRunning = false;
        _verificationPaused = true;
        RefreshView();
    }

    private static void OnMaintenanceWindowKeyDown(Window window, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) window.Close();
    }
}
