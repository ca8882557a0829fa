/*
 * Lists replay recordings from a verified bundle, a cloud source or a local folder, lets the user
 * load one into a replay session, and opens backtest windows over a verified recording. Scans and
 * other long steps run through RunOperationAsync with a cancellation token, and a 150 ms
 * background timer keeps the view current. Every scan result passes through SetRecordings, which
 * keeps the previous selection by path and recomputes which buttons are enabled. Closing happens
 * in two passes: the first close is cancelled while child windows, the session and cloud playback
 * are shut down, then Close runs again and goes through because _disposed is set.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System.Security.Cryptography;
using System.Text.Json;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.ViewModels;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Commercial;
namespace DorneRa.Desktop;
public partial class ReplayRecordsWindow : Window
    {
        /// <summary>
        /// Passes an empty directory and no definitions, so the label shows the choose-a-recording
        /// prompt and a scan only reports that no default folder exists.
        /// </summary>
        public ReplayRecordsWindow() : this(string.Empty, [])
        {
        }

        private readonly string _archiveDirectory;
        private readonly IReadOnlyList<ReplayInstrument> _providedDefinitions;
        private readonly Func<IReadOnlyList<InstrumentRuntimeState>>? _displayWorkspace;
        /// <summary>
        /// Exactly ten row objects are created once, and the tape list is bound to a read-only
        /// wrapper over this same array.
        /// </summary>
        private readonly TapePrintRowViewModel[] _tapeRows = [.. Enumerable.Range(0, 10).Select(_ => new TapePrintRowViewModel())];
        /// <summary>
        /// Keys that differ only in letter case map to the same row.
        /// </summary>
        private readonly Dictionary<string, InstrumentRow> _instrumentRows = new(StringComparer.OrdinalIgnoreCase);
        private readonly IBrokerSessionClient? _broker;
        private readonly ReplayRecoveryService? _recovery;
        private readonly DispatcherTimer _refresh;
        /// <summary>
        /// Each entry pairs a backtest window with the descriptor it was opened for; OpenBacktest
        /// uses it to reuse a window, and each window's Closed handler removes its own entry.
        /// </summary>
        private readonly List<(ReplayArchiveDescriptor Archive, ReplayWindow Window)> _backtestWindows = [];
        private readonly string _cloudCacheDirectory =
            LocalDataDirectory.Combine("cache", "cloud-replay-v1");
        private V4ReplayArchive _archive;
        private ReplaySession _session;
        private IReadOnlyList<RecordingChoice> _recordings = [];
        private readonly ReplayInspectionCache _inspectionCache;
        private CancellationTokenSource? _operation;
        private bool _busy;
        private bool _settingRecordings;
        private bool _loadingSelection;
        private int _recordingSelectionVersion;
        private string? _loadedChoicePath;
        private bool _closing;
        private bool _disposed;
        private bool _syncingSeek;
        /// <summary>
        /// Ratio in the 0 to 1 range taken from the slider, e.g. a slider value of 37.5 becomes
        /// 0.375 and anything above 100 becomes 1.
        /// </summary>
        private double? _pendingSeekRatio;
        private string _instrumentSignature = string.Empty;
        private string _tapeSignature = string.Empty;
        private string? _selectedInstrumentKey;
        private ReplayCoverageReport? _coverage;
        private ReplaySessionPlan? _sessionPlan;
        private HeatMapWindow? _heatMapWindow;
        private readonly SqliteStrategyProfileStore? _profiles;
        private readonly ReplayBundleLibrary? _bundleLibrary; private string? _verifiedBundleHash;
        private readonly MarketReplayClient? _cloud;
        private ProgressiveCloudReplayArchive? _cloudPlayback;
        private IReadOnlyList<ReplayCoverageAnalyzer.InstrumentProgress> _analysisFigures = [];
        private int? _nextCloudOffset;
        private int _sourceChangeVersion;
        private bool _changingSource;
        private (DateOnly From, DateOnly To)? _cloudRange;
        private string? _loadedCloudLabel;
        private CancellationTokenSource? _verification;
        private Task _verificationTask = Task.CompletedTask;
        private ReplayArchiveDescriptor? _verifiedRecording;
        private string? _verificationError;
        private bool _verificationRunning;
        private bool _verificationPaused;
        private Window? _maintenanceWindow;
        public ReplayRecordsWindow(
            string archiveDirectory,
            IReadOnlyList<ReplayInstrument> definitions,
            IBrokerSessionClient? broker = null,
            SqliteStrategyProfileStore? profiles = null,
            ReplayBundleLibrary? bundleLibrary = null,
            MarketReplayClient? cloud = null,
            Func<IReadOnlyList<InstrumentRuntimeState>>? displayWorkspace = null)
        {
            InitializeComponent();
            SessionDateInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
            ManualSearchResultsInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
            TapeInput.ItemsSource = Array.AsReadOnly(_tapeRows);
            _archiveDirectory = archiveDirectory;
            _displayWorkspace = displayWorkspace;
            _cloud = cloud;
            CloudFromInput.SelectedDate = DateTime.UtcNow.AddDays(-7);
            CloudToInput.SelectedDate = DateTime.UtcNow;
            // The source picker is hidden when a bundle library is given, because recordings then
            // come from the bundle.
            RecordingSourcePanel.IsVisible = bundleLibrary is null;
            _providedDefinitions = [.. definitions];
            _inspectionCache = new(
                LocalDataDirectory.Combine("cache", "replay-inspection-v1"),
                _providedDefinitions);
            // A broker is kept only without a bundle library, and the recovery service below needs
            // a broker, so in bundle mode both stay null.
            _broker = bundleLibrary is null ? broker : null;
            _profiles = profiles;
            _bundleLibrary = bundleLibrary;
            _recovery = _broker is null ? null :
                new(_broker, new SqliteReplayJournal(archiveDirectory));
            _archive = new();
            _session = new(_archive);
            SeekSlider.PropertyChanged += (_, e) =>
            {
                // Changes to other properties are ignored, and so are slider updates made while
                // _syncingSeek is set, so that moving the slider from code does not count as a
                // user seek.
                if (e.Property != RangeBase.ValueProperty || _syncingSeek)
                {
                    return;
                }
                _pendingSeekRatio = Math.Clamp(SeekSlider.Value / 100, 0, 1);
                RefreshSeekTarget();
            };
            RecordingDirectoryLabel.BindExpression(
                TextBlock.TextProperty,
                () => string.IsNullOrWhiteSpace(_archiveDirectory)
                    ? Loc.Text("Replay_Choose_a_v4_SQLite_recording_02f96ca")
                    : _archiveDirectory,
                "Replay_");
            // Background priority lets input and layout go first; each tick calls RefreshView.
            _refresh = new(TimeSpan.FromMilliseconds(150), DispatcherPriority.Background, (_,__)=>RefreshView());
            _refresh.Start();
            // The first scan starts only once the window has opened.
            Opened += async (_,__)=>await RunOperationAsync(ScanRecordingsAsync);
            PropertyChanged += (_, e) =>
            {
                if (e.Property == IsVisibleProperty && IsVisible)
                {
                    RefreshView();
                }
            };
            Closing += async (_, e) =>
            {
                if (_disposed)
                {
                    return;
                }
                // Every close attempt is cancelled until cleanup has finished; _closing makes a
                // repeated close while cleanup runs return at once.
                e.Cancel = true;
                if (_closing)
                {
                    return;
                }
                _closing = true;
                _operation?.Cancel();
                await StopVerificationAsync();
                _maintenanceWindow?.Close();
                _refresh.Stop();
                _heatMapWindow?.Close();
                foreach (var entry in _backtestWindows.ToArray())
                {
                    entry.Window.Close();
                }
                // Cancel only asks the running operation to stop, so this polls every 20 ms until
                // it has cleared _busy before the session is disposed.
                while (_busy)
                {
                    await Task.Delay(20);
                }
                try
                {
                    await _session.DisposeAsync();
                }
                catch (Exception exception)
                {
                    // When the session fails to dispose, the window stays open, refreshing starts
                    // again and the user can try to close once more.
                    _closing = false;
                    _refresh.Start();
                    SetOperationMessage(Loc.Format(
                        "Replay_Replay_stopped_but_cleanup_failed_0_b00a497",
                        ReplayLocalization.Text(exception.Message)));
                    return;
                }
                // Set before Close so that the Closing handler it triggers returns at the top
                // without cancelling.
                _disposed = true;
                if (_cloudPlayback is not null)
                {
                    await _cloudPlayback.DisposeAsync();
                }
                CleanCloudCache();
                Close();
            };
        }
        private async Task ScanRecordingsAsync(CancellationToken cancellationToken)
        {
            // The source is chosen in a fixed order: a verified bundle first, then the cloud, then
            // the local folder.
            if (_verifiedBundleHash is not null)
            {
                await ScanVerifiedBundleAsync(cancellationToken);
                return;
            }
            if (IsCloudSource)
            {
                await ScanCloudRecordingsAsync(0, cancellationToken);
                return;
            }
            if (string.IsNullOrWhiteSpace(_archiveDirectory) || !Directory.Exists(_archiveDirectory))
            {
                SetRecordings([]);
                SetOperationMessage(Loc.Text("Replay_No_default_recordings_folder_was_found_Open_a_7b2146e"));
                return;
            }
            StatusLabel.BindExpression(TextBlock.TextProperty,
                () => Loc.Text("Replay_Finding_recordings_98df0aa"), "Replay_");
            string scanDirectory = await Task.Run(
                SelectAutomaticScanDirectory,
                cancellationToken);
            RecordingDirectoryLabel.Text = scanDirectory;
            // File names are sorted in descending order, case-insensitive ordinal, searching every
            // subfolder of the chosen directory.
            string[] paths = await Task.Run(
                () => Directory.EnumerateFiles(
                    scanDirectory,
                    "*.sqlite",
                    SearchOption.AllDirectories)
                    .OrderByDescending(path => path, StringComparer.OrdinalIgnoreCase)
                    .ToArray(),
                cancellationToken);
            List<RecordingChoice> choices = [];
            int rejected = 0;
            foreach (string path in paths)
            {
                // Checked once per file, so cancelling stops the loop between files.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // Files that are not replayable are skipped and do not count as rejected.
                    if (!await Task.Run(
                            () => MarketJournalRetention.IsReplayableAsync(
                                path,
                                cancellationToken),
                            cancellationToken))
                    {
                        continue;
                    }
                    // The shown index is accepted plus rejected plus one, so skipped files do not
                    // advance it; with 10 paths of which 3 are skipped, the last index shown is 7
                    // of 10.
                    StatusLabel.BindExpression(TextBlock.TextProperty, () =>
                        Loc.Format("Replay_Inspecting_recording_0_1_2_cancellation_avail_bf87fa4", choices.Count + rejected + 1, paths.Length, Path.GetFileName(path)), "Replay_");
                    var descriptor = await Task.Run(
                        () => new ReplayPreviewArchive().InspectAsync(
                            path,
                            cancellationToken),
                        cancellationToken);
                    choices.Add(new RecordingChoice(
                        descriptor,
                        _archiveDirectory));
                }
                catch (Exception)
                    when (!cancellationToken.IsCancellationRequested) { rejected++; }
            }
            SetRecordings(choices);
            // No choices and no rejects gives "none found", no choices with rejects gives the
            // ignored count, and otherwise the message gives the available count.
            SetOperationMessage(choices.Count == 0
                ? rejected == 0
                    ? Loc.Text("Replay_No_v4_recordings_found_40ee0dd")
                    : Loc.Format(
                        "Replay_No_readable_v4_recordings_found_0_file_s_igno_7c3df4c",
                        rejected)
                : Loc.Format(
                    "Replay_0_recording_s_available_Select_one_then_load__274f472",
                    choices.Count));
        }
        /// <summary>
        /// Prefers the "market" subfolder when it holds at least one .sqlite file at any depth,
        /// otherwise the root folder; a missing or blank root is returned as is.
        /// </summary>
        private string SelectAutomaticScanDirectory()
        {
            if (string.IsNullOrWhiteSpace(_archiveDirectory)
                || !Directory.Exists(_archiveDirectory))
            {
                return _archiveDirectory;
            }
            string market = Path.Combine(_archiveDirectory, "market");
            return Directory.Exists(market)
                && Directory.EnumerateFiles(
                    market,
                    "*.sqlite",
                    SearchOption.AllDirectories).Any()
                ? market
                : _archiveDirectory;
        }
        private void SetRecordings(IReadOnlyList<RecordingChoice> choices)
        {
            string? previous = (RecordingInput.SelectedItem as RecordingChoice)?.Path;
            _recordings = choices;
            // Raised only while ItemsSource and SelectedItem are assigned, and cleared in finally
            // even if either assignment throws.
            _settingRecordings = true;
            try
            {
                RecordingInput.ItemsSource = choices;
                // The previous choice is kept when its path is still listed, otherwise the first
                // one is selected, or nothing when the list is empty.
                RecordingInput.SelectedItem = choices.FirstOrDefault(choice =>
                    choice.Path == previous) ?? choices.FirstOrDefault();
            }
            finally
            {
                _settingRecordings = false;
            }
            // Loading needs a selection and no running operation; the label reads Reload when the
            // selected path is the last one loaded.
            LoadRecordingButton.IsEnabled = RecordingInput.SelectedItem is not null && !_busy;
            LoadRecordingButton.BindExpression(ContentControl.ContentProperty, () =>
                RecordingInput.SelectedItem is RecordingChoice selected &&
                selected.Path == _loadedChoicePath
                    ? Loc.Text("Replay_Reload_recording_9e760c4")
                    : Loc.Text("Replay_Load_selected_recording_ac50a0d"),
                "Replay_");
            CompactRecordingButton.IsEnabled = CanCompactRecording();
            RecoverMissingButton.IsEnabled = CanRecoverMissing();
            RepairSelectedButton.IsEnabled = CanRepairSelected();
            SearchInstrumentsButton.IsEnabled = CanSearchInstruments();
            AddSelectedInstrumentButton.IsEnabled = CanAddSelectedInstrument();
        }
        private async void RefreshRecordings(object? sender, RoutedEventArgs e)
            => await RunOperationAsync(ScanRecordingsAsync);
        private async void OpenBacktest(object? sender, RoutedEventArgs e) =>
            await RunOperationAsync(async token =>
            {
                // A backtest needs a recording that passed the integrity check; until then this
                // throws with a localized message.
                var archive = _verifiedRecording ?? throw new InvalidOperationException(Loc.Text("Replay_Wait_for_the_recording_integrity_check_before_ab5f78e"));
                // Reuse needs the same descriptor instance and the same JSON for both the
                // recording and the session plan, so changing the plan opens a new window.
                var existing = _backtestWindows.FirstOrDefault(entry =>
                    ReferenceEquals(entry.Archive, archive) &&
                    JsonSerializer.Serialize(entry.Window.BacktestRecording)
                        == JsonSerializer.Serialize(archive) &&
                    JsonSerializer.Serialize(entry.Window.BacktestSessionPlan)
                        == JsonSerializer.Serialize(_sessionPlan));
                if (existing.Window is not null)
                {
                    existing.Window.Activate();
                    return;
                }
                if (_verifiedBundleHash is not null)
                {
                    // The bundle is checked again before a new window is built, but not when an
                    // existing window is reused.
                    await RecheckVerifiedBundleAsync(token);
                }
                var window = new ReplayWindow(
                    _archiveDirectory,
                    _providedDefinitions,
                    _bundleLibrary,
                    _profiles,
                    _displayWorkspace);
                // Loading happens before the window is shown or recorded, so a failed load leaves
                // no entry and shows no window.
                await window.LoadBacktestBeforeShowingAsync(
                    archive,
                    _sessionPlan,
                    token);
                _backtestWindows.Add((archive, window));
                // For a cloud manifest the archive path is pinned for as long as this backtest
                // window is open; the lease is released in Closed.
                IDisposable? cacheLease = archive.Kind ==
                    ReplayRecordingKind.CloudManifest
                        ? ProgressiveCloudReplayArchive.Pin(archive.Path)
                        : null;
                window.Closed += (_, _) =>
                {
                    cacheLease?.Dispose();
                    _backtestWindows.RemoveAll(entry =>
                        ReferenceEquals(entry.Window, window));
                };
                // Shown as an owned child of this window, which closes it during its own close.
                window.Show(this);
                SetOperationMessage(Loc.Format(
                    "Replay_Backtest_opened_for_0_Records_keeps_its_own_p_610c6fd",
                    Path.GetFileName(archive.Path)));
            });
    }
