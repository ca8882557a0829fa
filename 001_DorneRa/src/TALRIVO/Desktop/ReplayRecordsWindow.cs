/*
 * Lists v4 SQLite replay recordings, either found under the archive folder or picked by the user,
 * and reads each one's descriptor through a V4ReplayArchive. It drives a ReplaySession with a seek
 * slider and a view refresh that runs every 150 ms. User actions run through ExecuteAsync as
 * delegates that take a cancellation token. The close handler cancels the shared _operation and
 * waits until _busy clears before disposing the session. Heat map and backtest windows opened from
 * here are closed along with this window. When a bundle library is supplied, no broker recovery
 * service is built, and scans go through the verified-bundle path whenever a verified hash is set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Model;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using System.Linq;
using TALRIVO.Persistence;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Desktop;

public partial class ReplayRecordsWindow : Window
{
    private readonly string _archiveDirectory;
    private readonly IReadOnlyList<ReplayInstrument> _providedDefinitions;
    /// <summary>
    /// Kept only when no bundle library is given, and the recovery service exists only when this is
    /// non-null.
    /// </summary>
    private readonly IBrokerSessionClient? _broker;
    private readonly ReplayRecoveryService? _recovery;
    private readonly DispatcherTimer _refresh;
    private V4ReplayArchive _archive;
    private ReplaySession _session;
    private CancellationTokenSource? _operation;
    private bool _busy;
    private bool _closing;
    private bool _disposed;
    /// <summary>
    /// While set, slider value changes are not treated as seek requests by the slider handler.
    /// </summary>
    private bool _syncingSeek;
    /// <summary>
    /// Seek target as a fraction from 0 to 1, taken from the 0–100 slider; a slider value of 25
    /// gives 0.25.
    /// </summary>
    private double? _pendingSeekRatio;
    private string? _selectedInstrumentKey;
    private ReplayCoverageReport? _coverage;
    private ReplaySessionPlan? _sessionPlan;
    private HeatMapWindow? _heatMapWindow;
    private readonly SqliteStrategyProfileStore? _profiles;
    private readonly ReplayBundleLibrary? _bundleLibrary;
    /// <summary>
    /// When non-null, scans and backtest opening go through the verified-bundle checks instead of
    /// the folder scan.
    /// </summary>
    private string? _verifiedBundleHash;
    private IReadOnlyList<RecordingChoice> _recordings = [];
    private string _instrumentSignature = string.Empty;
    private string _tapeSignature = string.Empty;
    /// <summary>
    /// Pairs each open backtest window with the archive object it was loaded from; an entry is
    /// removed when its window closes.
    /// </summary>
    private readonly List<(ReplayArchiveDescriptor Archive, ReplayWindow Window)> _backtestWindows = [];

    public ReplayRecordsWindow() : this(string.Empty, Array.Empty<ReplayInstrument>(), null, null, null) { }

    public ReplayRecordsWindow(string archiveDirectory, IReadOnlyList<ReplayInstrument> definitions, IBrokerSessionClient? broker = null, SqliteStrategyProfileStore? profiles = null, ReplayBundleLibrary? bundleLibrary = null)
    {
        InitializeComponent();
        _archiveDirectory = archiveDirectory;
        _providedDefinitions = definitions.ToArray();
        // A window backed by a bundle library drops the broker, so it never gets a recovery
        // service.
        _broker = bundleLibrary is null ? broker : null;
        _profiles = profiles;
        _bundleLibrary = bundleLibrary;
        // The journal is opened on the same archive directory with book data excluded.
        _recovery = _broker is null ? null : new ReplayRecoveryService(_broker, new SqliteReplayJournal(archiveDirectory, includeBook: false));
        _archive = new V4ReplayArchive(_providedDefinitions);
        _session = new ReplaySession(_archive);
        SeekSlider.PropertyChanged += (_, e) =>
        {
            if (e.Property != RangeBase.ValueProperty || _syncingSeek) return;
            // Values outside 0–100 are clamped, so the ratio stays within 0 to 1.
            _pendingSeekRatio = Math.Clamp(SeekSlider.Value / 100d, 0, 1);
            RefreshSeekTarget();
        };
        RecordingDirectoryLabel.Text = string.IsNullOrWhiteSpace(_archiveDirectory) ? "Choose a v4 SQLite recording." : _archiveDirectory;
        _refresh = new DispatcherTimer(TimeSpan.FromMilliseconds(150), DispatcherPriority.Background, (_, _) => RefreshView());
        _refresh.Start();
        // Each time the window opens, it scans for recordings straight away.
        Opened += async (_, _) => await ExecuteAsync(ScanRecordingsAsync);
        PropertyChanged += (_, e) => { if (e.Property == Visual.IsVisibleProperty && IsVisible) RefreshView(); };
        // The first close request is cancelled so that cleanup can await. After the session is
        // disposed, _disposed is set and Close() re-enters this handler, which then returns early
        // and lets the window close. Further requests made while cleanup is running are cancelled
        // and ignored.
        Closing += async (_, e) =>
        {
            if (_disposed) return;
            e.Cancel = true;
            if (_closing) return;
            _closing = true;
            _operation?.Cancel();
            _refresh.Stop();
            _heatMapWindow?.Close();
            // The loop iterates over a copy because each window's Closed handler removes its entry
            // from _backtestWindows.
            foreach (var backtest in _backtestWindows.ToArray()) backtest.Window.Close();
            while (_busy) await Task.Delay(20);
            try { await _session.DisposeAsync(); }
            catch (Exception ex)
            {
                // Resets the closing state and restarts the timer, which keeps the window usable
                // and lets the user try closing again.
                _closing = false;
                _refresh.Start();
                SetOperationMessage("Replay stopped, but cleanup failed: " + ex.Message);
                return;
            }
            _disposed = true;
            Close();
        };
    }

    private async Task ScanRecordingsAsync(CancellationToken cancellationToken)
    {
        if (_verifiedBundleHash is not null)
        {
            await ScanVerifiedBundleAsync(cancellationToken);
            return;
        }
        if (
            string.IsNullOrWhiteSpace(_archiveDirectory) || !Directory.Exists(_archiveDirectory))
        {
            SetRecordings([]);
            SetOperationMessage("No default recordings folder was found. Open a v4 recording file.");
            return;
        }
        // Prefers the replay subfolder only when it holds at least one .sqlite file at any depth.
        var scanDirectory = SelectAutomaticScanDirectory();
        RecordingDirectoryLabel.Text = scanDirectory;
        // File names are ordered descending, ignoring case, across all subfolders, so
        // later-sorting names come first.
        var paths = Directory.EnumerateFiles(scanDirectory, "*.sqlite", SearchOption.AllDirectories).OrderByDescending(path => path, StringComparer.OrdinalIgnoreCase).ToArray();
        var choices = new List<RecordingChoice>();
        var rejected = 0;
        foreach (var path in paths)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var descriptor = await _archive.InspectAsync(path, cancellationToken);
                choices.Add(new RecordingChoice(descriptor, _archiveDirectory));
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            { rejected++; }
        }
        SetRecordings(choices);
        // For example, no choices and 3 rejected files gives "No readable v4 recordings found (3
        // file(s) ignored)."
        SetOperationMessage(choices.Count == 0 ? rejected == 0 ? "No v4 recordings found." : $"No readable v4 recordings found ({rejected} file(s) ignored)." : $"{choices.Count} recording(s) available. Select one, then load it.");
    }
    private string SelectAutomaticScanDirectory()
    {
        // A missing or blank directory is returned unchanged.
        if (string.IsNullOrWhiteSpace(_archiveDirectory) || !Directory.Exists(_archiveDirectory)) return _archiveDirectory;
        var replayDirectory = Path.Combine(_archiveDirectory, "replay");
        return Directory.Exists(replayDirectory) && Directory.EnumerateFiles(replayDirectory, "*.sqlite", SearchOption.AllDirectories).Any()
            ? replayDirectory
            : _archiveDirectory;
    }

    private void SetRecordings(IReadOnlyList<RecordingChoice> choices)
    {
        // The previously selected path stays selected if it is still listed. Otherwise the first
        // choice is selected, or nothing when the list is empty.
        var previous = (RecordingInput.SelectedItem as RecordingChoice)?.Path;
        _recordings = choices;
        RecordingInput.ItemsSource = choices;
        RecordingInput.SelectedItem = choices.FirstOrDefault(choice => choice.Path == previous) ?? choices.FirstOrDefault();
        // Loading is only offered when a recording is selected and no operation is running.
        LoadRecordingButton.IsEnabled = RecordingInput.SelectedItem is not null && !_busy;
        CompactRecordingButton.IsEnabled = CanCompactRecording();
        RecoverMissingButton.IsEnabled = CanRecoverMissing();
        RepairSelectedButton.IsEnabled = CanRepairSelected();
        SearchInstrumentsButton.IsEnabled = CanSearchInstruments();
        AddSelectedInstrumentButton.IsEnabled = CanAddSelectedInstrument();
    }

    private async void RefreshRecordings(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await ExecuteAsync(ScanRecordingsAsync);

    private async void OpenBacktest(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await ExecuteAsync(async token =>
    {
        var archive = _session.Archive ?? throw new InvalidOperationException("Load a recording first.");
        // An existing window is reused only when it holds the same archive object and its
        // recording and session plan serialize to the same JSON as the current ones.
        var existingEntry = _backtestWindows.FirstOrDefault(entry =>
            ReferenceEquals(entry.Archive, archive)
            && JsonSerializer.Serialize(entry.Window.BacktestRecording) == JsonSerializer.Serialize(archive)
            && JsonSerializer.Serialize(entry.Window.BacktestSessionPlan) == JsonSerializer.Serialize(_sessionPlan));
        if (existingEntry.Window is not null)
        {
            existingEntry.Window.Activate();
            return;
        }
        if (_verifiedBundleHash is not null)
        {
            // A verified bundle is checked again before each new backtest window is created.
            await RecheckVerifiedBundleAsync(token);
        }
        var window = new ReplayWindow(_archiveDirectory, _providedDefinitions, _bundleLibrary, _profiles);
        // The window is loaded before it is registered or shown, so a failed load leaves no entry
        // in _backtestWindows.
        await window.LoadBacktestBeforeShowingAsync(archive, _sessionPlan, token);
        _backtestWindows.Add((archive, window));
        // Removal matches by reference, so closing one window never removes another window's
        // entry.
        window.Closed += (_, _) => _backtestWindows.RemoveAll(entry => ReferenceEquals(entry.Window, window));
        window.Show(this);
        SetOperationMessage("Backtest opened for " + Path.GetFileName(archive.Path) + ". Records keeps its own playback position.");
    });

    private void OpenHeatMap(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_session.Archive is null) return;
        if (_heatMapWindow is not null)
        {
            _heatMapWindow.Activate();
            return;
        }
        _heatMapWindow = new HeatMapWindow(
            () => { var snapshot = _session.Snapshot; return new HeatMapFrame(snapshot.Instruments, snapshot.PositionUtc, snapshot.EventsProcessed, _session); },
            SelectFromHeatMap,
            showPlaybackCursor: true);
        // Clearing the field lets the next OpenHeatMap call create a fresh window.
        _heatMapWindow.Closed += (_, _) => _heatMapWindow = null;
        _heatMapWindow.Show(this);
    }

    /// <summary>
    /// Returns null when closing, disposed or when the key is not in the instrument list, and true
    /// after selecting the row. Keys are compared ignoring case.
    /// </summary>
    private bool? SelectFromHeatMap(string instrumentKey)
    {
        if (_closing || _disposed) return null;
        var row = InstrumentInput.Items.OfType<InstrumentRow>()
            .FirstOrDefault(item => item.Key.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase));
        if (row is null) return null;
        _selectedInstrumentKey = instrumentKey;
        InstrumentInput.SelectedItem = row;
        Activate();
        return true;
    }

    private async void OpenRecording(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await ExecuteAsync(async cancellationToken =>
    {
        // A bundle-backed window refuses picked files. The exception carries the message shown to
        // the user.
        if (_bundleLibrary is not null)
        {
            throw new InvalidOperationException(
                "This Records window reads the verified backup. Open other files from the main desk.");
        }
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Open v4 recordings",
            AllowMultiple = true,
            FileTypeFilter = [new FilePickerFileType("DorneRa v4 SQLite recording") { Patterns = ["*.sqlite"] }]
        });
        // Files without a local path are dropped, and duplicate paths are removed ignoring case.
        var paths = files.Select(file => file.TryGetLocalPath()).OfType<string>().Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        if (paths.Length == 0) return;
        var choices = new List<RecordingChoice>(_recordings);
        foreach (var path in paths)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // If inspection throws here, the operation ends before SetRecordings runs, so none of
            // the picked files is added.
            var descriptor = await _archive.InspectAsync(path, cancellationToken);
            // A file already listed under the same path, ignoring case, is not added again.
            if (choices.All(choice => !string.Equals(choice.Path, descriptor.Path, StringComparison.OrdinalIgnoreCase)))
                choices.Add(new RecordingChoice(descriptor, _archiveDirectory));
        }
        SetRecordings(choices.OrderByDescending(choice => choice.Descriptor.StartUtc).ToArray());
        // The unsorted list keeps existing entries first. A picked path that was already listed is
        // therefore selected ahead of a newly added one.
        RecordingInput.SelectedItem = choices.FirstOrDefault(choice => paths.Contains(choice.Path, StringComparer.OrdinalIgnoreCase));
        SetOperationMessage($"{paths.Length} recording(s) added. Select one, then load it.");
    });
}
