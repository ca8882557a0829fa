/*
 * Drives replay of recorded SQLite archives and the backtests run over them inside an Avalonia
 * window. The constructor fills the pickers and display bindings, hooks export publishers and
 * chart events, and starts a 150 ms background timer that calls Refresh. Opening a recording or
 * starting a backtest first disposes the current session, then builds a new one, and does the
 * heavy loading on the thread pool. Each long action goes through ExecuteAsync with a cancellation
 * token. Closing is held back until any busy work ends and the session is disposed, and only then
 * does the window actually close.
 */
using System.Collections.ObjectModel;
using System.IO;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.Controls;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Window
{
    /// <summary>
    /// Built from the given instrument definitions. OpenRecording rebuilds it, and each new
    /// ReplaySession is built on it.
    /// </summary>
    private V4ReplayArchive _archive;
    /// <summary>
    /// Reset to _providedDefinitions every time a recording is opened.
    /// </summary>
    private IReadOnlyList<ReplayInstrument> _initialDefinitions;
    private readonly IReadOnlyList<ReplayInstrument> _providedDefinitions;
    private readonly BacktestRunLibrary _runLibrary;
    private readonly string _runLibraryDirectory;
    private readonly ReplayBundleLibrary? _bundleLibrary;
    private readonly BacktestRunLibrary? _archivedRunLibrary;
    private readonly string _archiveDirectory;
    private readonly DispatcherTimer _refresh;
    /// <summary>
    /// Replaced on each open and each backtest. DisposeSessionAsync must run on the old session
    /// before the field is overwritten.
    /// </summary>
    private ReplaySession _session;
    private FutureTrendBacktest? _backtest;
    /// <summary>
    /// Owned by the window only while a backtest session uses it. DisposeSessionAsync disposes it
    /// and clears the field.
    /// </summary>
    private SqliteBenchmarkPriceIndex? _benchmarkIndex;
    /// <summary>
    /// Cancelled by the Cancel button and when closing begins.
    /// </summary>
    private CancellationTokenSource? _operation;
    private IReadOnlyList<MiniPriceChartMarker> _availableMarkers = [];
    private string _chartChoiceSignature = "";
    /// <summary>
    /// _closing is set once closing starts and blocks a second run of the close handler. _disposed
    /// lets the final Close() through without being cancelled again.
    /// </summary>
    private bool _busy, _closing, _disposed;
    /// <summary>
    /// Set to 0 whenever the window becomes visible and not minimized, just before Refresh runs.
    /// </summary>
    private long _lastMarketRefresh;
    private IReadOnlyList<AutoTradeDecision> _autoHistory = [];
    private IReadOnlyList<SimulatedBracketPlan> _autoHistoryPlans = [];
    private string _tradingSignature = "";
    private string _portfolioSignature = "";
    private string _choiceSignature = "";
    private IReadOnlyList<ResolvedInstrument> _backtestInstruments = [];
    internal ReplayArchiveDescriptor? BacktestRecording => _session?.Archive;
    private ReplaySessionPlan? _backtestSessionPlan;
    private readonly ObservableCollection<BacktestCampaignCase> _campaignCases = [];
    /// <summary>
    /// Compared case-insensitively, so paths that differ only in letter case count as one entry.
    /// </summary>
    private readonly HashSet<string> _observedExportSources = new(StringComparer.OrdinalIgnoreCase);
    private readonly SqliteStrategyProfileStore? _settingsProfiles;
    private IReadOnlyList<AnnotationRow> _annotationRows = [];
    private string[] _missingSettingsStocks = [];
    private string[] _settingsStockOrder = [];

    /// <summary>
    /// The empty directory makes the main constructor fall back to the local application data
    /// folder.
    /// </summary>
    public ReplayWindow()
        : this("", [])
    {
    }

    public ReplayWindow(
        string archiveDirectory,
        IReadOnlyList<ReplayInstrument> definitions,
        ReplayBundleLibrary? bundleLibrary = null,
        SqliteStrategyProfileStore? profiles = null)
    {
        InitializeComponent();
        // Every export from the analysis and trading views is routed through
        // PublishReplayFileAsync.
        MarketAnalysis.TableExportPublisher = PublishReplayFileAsync;
        MarketAnalysis.DailyExportPublisher = PublishReplayFileAsync;
        MarketAnalysis.DashboardExportPublisher = PublishReplayFileAsync;
        RecordedTrading.AccountingExportPublisher = PublishReplayFileAsync;
        RecordedPortfolio.EquityHistoryRequested += OpenRecordedEquityHistory;
        StrategyInput.ItemsSource = new[]
        {
            "Future Trend Following",
            "AutoTrade · stock selection",
            "FTF + AutoTrade · shared portfolio"};
        PriorityInput.ItemsSource = new[]
        {
            "Future Trend Following first",
            "AutoTrade first"};
        PriorityInput.SelectedIndex = 0;
        StrategyInput.SelectedIndex = 0;
        AutoSimulationDecisionInput.DisplayMemberBinding = new Avalonia.Data.Binding
        {
            Converter = new Avalonia.Data.Converters.FuncValueConverter<
                AutoSimulationChoice?, string>(
                choice => choice?.Label ?? string.Empty)
        };
        AutoTradeStocksInput.DisplayMemberBinding = new Avalonia.Data.Binding
        {
            Converter = new Avalonia.Data.Converters.FuncValueConverter<
                ResolvedInstrument?, string>(
                instrument => instrument is null ? ""
                    : $"{instrument.DisplaySymbol} · {instrument.Currency}")
        };
        RulesInput.ItemsSource = new[]
        {
            "WinForms FTF · 13-bar blocks · v1",
            "Relative-strength rolling study · v1"
        };
        RulesInput.SelectedIndex = 0;
        ExecutionInput.ItemsSource = new[]
        {
            "Limit brackets · v1",
            "Next-quote market study · v1"
        };
        ProtectionInput.ItemsSource = new[]
        {
            "Money per position",
            "Price points"
        };
        ProtectionInput.SelectedIndex = 0;
        ExecutionInput.SelectedIndex = 0;
        // ToArray takes a snapshot, so later changes to the caller's list do not reach the window.
        _initialDefinitions = definitions.ToArray();
        _providedDefinitions = _initialDefinitions;
        // A blank directory becomes LocalApplicationData/DorneRa/archives. Any other value is used
        // as given.
        var root = string.IsNullOrWhiteSpace(archiveDirectory)
            ? Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData),
                "DorneRa",
                "archives")
            : archiveDirectory;
        // For example, a root of D:/rec gives saved backtest runs in D:/rec/backtests.
        _runLibraryDirectory = Path.Combine(root, "backtests");
        _runLibrary = new BacktestRunLibrary(_runLibraryDirectory);
        _bundleLibrary = bundleLibrary;
        // Without a bundle library there is no archived run library, so both stay null.
        _archivedRunLibrary = bundleLibrary is null
            ? null
            : new(bundleLibrary.Directory);
        SavedLeftInput.DisplayMemberBinding =
            SavedRightInput.DisplayMemberBinding = new Avalonia.Data.Binding(
                nameof(SavedResearchRun.Label));
        _settingsProfiles = profiles;
        SettingsLibraryPanel.IsVisible = profiles is not null;
        // On first open, saved runs load first and settings profiles second, under one shared
        // token.
        Opened += async (_, _) => await ExecuteAsync(async token =>
        {
            await ReloadRunsAsync(token);
            await ReloadSettingsProfilesAsync(token);
        });
        // The raw argument is stored, not root. A blank value therefore fails Directory.Exists in
        // OpenRecording, and the picker gets no start folder.
        _archiveDirectory = archiveDirectory;
        _archive = new(definitions);
        _session = new(_archive);
        InstrumentInput.DisplayMemberBinding = new Avalonia.Data.Binding(
            nameof(ResolvedInstrument.DisplaySymbol));
        // Matches the instrument by stable key, ignoring case. An unknown key changes nothing. A
        // match selects the instrument and switches to the first tab.
        MarketAnalysis.ConfigureInstrumentNavigation(key =>
        {
            var instrument = InstrumentInput.Items
                .OfType<ResolvedInstrument>()
                .FirstOrDefault(item => item.StableKey.Equals(
                    key, StringComparison.OrdinalIgnoreCase));
            if (instrument is null)
            {
                return;
            }
            InstrumentInput.SelectedItem = instrument;
            MainTabs.SelectedIndex = 0;
        });
        // Futures are labelled through StrategyContractSelection.Describe. Every other security
        // type shows its display symbol, and a null item shows an empty string.
        foreach (var benchmarkInput in new[] { SourceInput, BenchmarkInput })
        {
            benchmarkInput.DisplayMemberBinding = new Avalonia.Data.Binding
            {
                Converter = new Avalonia.Data.Converters.FuncValueConverter<
                    ResolvedInstrument?, string>(
                    instrument =>
                        instrument is null
                            ? ""
                            : instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
                                ? Desktop.ViewModels.StrategyContractSelection.Describe(instrument)
                                : instrument.DisplaySymbol)
            };
        }
        TradingLedgerInput.DisplayMemberBinding = new Avalonia.Data.Binding(
            nameof(AccountLedgerChoice.Label));
        ChartLedgerInput.DisplayMemberBinding = new Avalonia.Data.Binding(
            nameof(AccountLedgerChoice.Label));
        PriceChart.MarkerSelected += (_, id) => SelectChartAnnotation(id);
        RecordedAccountInput.DisplayMemberBinding = new Avalonia.Data.Binding(
            nameof(AccountLedgerChoice.Label));
        SetChoices(definitions.Select(item => item.Instrument).ToArray());
        // Background priority keeps the periodic refresh behind input and layout work.
        _refresh = new DispatcherTimer(
            TimeSpan.FromMilliseconds(150),
            DispatcherPriority.Background,
            (_, _) => Refresh());
        _refresh.Start();
        MarketAnalysis.SetProjectionActive(false);
        MainTabs.SelectionChanged += (_, e) =>
        {
            // SelectionChanged bubbles up from nested selectors, so only events raised by MainTabs
            // itself are handled, and none once closing has started.
            if (!ReferenceEquals(e.Source, MainTabs) || _closing)
            {
                return;
            }
            UpdateBacktestPresentation();
            MarketAnalysis.SetProjectionActive(false);
            var snapshot = _session.Snapshot;
            // Pushes the current snapshot to the analysis view with projection switched off first.
            // Projection is switched back on only on tab index 1, when not busy and not minimized.
            MarketAnalysis.Update(
                snapshot.Instruments,
                snapshot.PositionUtc,
                0,
                false);
            MarketAnalysis.SetProjectionActive(
                MainTabs.SelectedIndex == 1 && !_busy &&
                WindowState != WindowState.Minimized);
        };
        PropertyChanged += (_, e) =>
        {
            // Only window-state and visibility changes matter here. Projection is paused on each
            // change and a refresh is forced when the window shows again.
            if (e.Property != WindowStateProperty && e.Property != IsVisibleProperty)
            {
                return;
            }
            MarketAnalysis.SetProjectionActive(false);
            if (IsVisible && WindowState != WindowState.Minimized)
            {
                _lastMarketRefresh = 0;
                Refresh();
            }
        };
        Closed += (_, _) => MarketAnalysis.StopProjection();
        Closing += async (_, e) =>
        {
            if (_disposed)
            {
                return;
            }
            // The first close request is always cancelled so cleanup can run asynchronously.
            // Close() is called again only after _disposed is set, and that call is not cancelled.
            e.Cancel = true;
            if (_closing)
            {
                return;
            }
            _closing = true;
            MarketAnalysis.SetProjectionActive(false);
            _operation?.Cancel();
            _refresh.Stop();
            // Polls every 20 ms until the running operation, already asked to cancel, clears
            // _busy.
            while (_busy)
            {
                await Task.Delay(20);
            }
            try
            {
                await DisposeSessionAsync();
            }
            catch (Exception error)
            {
                // On failure the close is abandoned: the flags and timer are restored so the user
                // can close again and retry the cleanup.
                _closing = false;
                _refresh.Start();
                StatusLabel.Text =
                    $"Replay stopped, but cleanup failed: {error.Message}. Close again to retry.";
                return;
            }
            _disposed = true;
            Close();
        };
    }

    private async void OpenRecording(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var files = await StorageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions
                {
                    Title = "Open DorneRa recordings",
                    AllowMultiple = true,
                    SuggestedStartLocation = Directory.Exists(_archiveDirectory)
                        ? await StorageProvider.TryGetFolderFromPathAsync(_archiveDirectory)
                        : null,
                    FileTypeFilter =
                    [
                        new FilePickerFileType("DorneRa SQLite recording")
                        { Patterns = ["*.sqlite"] }
                    ]
                });
            // Picked items that have no local file path are dropped. If none are left, the current
            // session stays untouched.
            string[] paths =
            [
                .. files.Select(file => file.TryGetLocalPath()).OfType<string>()
            ];
            if (paths.Length == 0)
            {
                return;
            }
            // The old session and any benchmark index are released before the fields are replaced
            // with a fresh archive built from the provided definitions.
            await DisposeSessionAsync();
            _initialDefinitions = _providedDefinitions;
            _archive = new(_initialDefinitions);
            _backtest = null;
            _session = new(_archive);
            _backtestSessionPlan = null;
            BacktestSessionPlanLabel.IsVisible = false;
            // Loading and the seek to the archive start run on the thread pool, so the UI thread
            // stays free while files are read.
            await Task.Run(() => _session.LoadAsync(paths, token), token);
            await LoadBacktestChoicesAsync(token);
            RecordingCopyLabel.Text = "";
            FileLabel.Text = string.Join(" · ", paths.Select(Path.GetFileName));
            QualityLabel.Text = _session.Archive.QualityMessage;
            await Task.Run(
                () => _session.SeekAsync(_session.Archive.StartUtc, token),
                token);
            UpdateBacktestPresentation();
        });
    }

    private void Play(object? sender, RoutedEventArgs e)
    {
        // Play is refused while another operation is running or before a recording is loaded.
        if (_busy || _session.Archive is null)
        {
            return;
        }
        // An empty speed box falls back to 1x.
        _session.Speed = (double)(SpeedInput.Value ?? 1m);
        try
        {
            // Fire-and-forget: the catch only sees exceptions thrown synchronously before
            // PlayAsync first yields.
            _ = _session.PlayAsync();
        }
        catch (Exception error)
        {
            StatusLabel.Text = error.Message;
        }
    }

    private async void Pause(object? sender, RoutedEventArgs e) =>
        await ExecuteAsync(_ => _session.PauseAsync());

    private async void Step(object? sender, RoutedEventArgs e) =>
        await ExecuteAsync(token => _session.StepAsync(token));

    private async void Stop(object? sender, RoutedEventArgs e) =>
        await ExecuteAsync(token => _session.StopAsync(token));

    private void Cancel(object? sender, RoutedEventArgs e)
    {
        if (_busy)
        {
            _operation?.Cancel();
        }
    }

    private void SpeedChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        // Speed changes apply live to the running session. A cleared box leaves the speed
        // unchanged.
        if (_session is not null && SpeedInput.Value is { } value)
        {
            _session.Speed = (double)value;
        }
    }

    private async void Seek(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(token =>
        {
            var descriptor = _session.Archive;
            if (descriptor is null)
            {
                return Task.CompletedTask;
            }
            // The slider is a percentage of the playback span. For example, a start of 10:00, a
            // playback end of 12:00 and a slider value of 25 give a target of 10:30.
            var target = descriptor.StartUtc + TimeSpan.FromTicks(
                (long)((_session.PlaybackEndUtc!.Value - descriptor.StartUtc).Ticks *
                    SeekSlider.Value / 100));
            return Task.Run(() => _session.SeekAsync(target, token), token);
        });
    }

    private async void RunBacktest(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            // The configuration is captured and validated first, so invalid input throws before
            // the current session is disposed.
            var config = CaptureBacktestConfiguration();
            // The descriptor is kept before disposal so the new backtest session can load the same
            // recording.
            var archive = _session.Archive!;
            var benchmarkIndex = new SqliteBenchmarkPriceIndex(null, 8192);
            FutureTrendBacktest backtest;
            try
            {
                backtest = new(config, benchmarkIndex);
                // Here DisposeSessionAsync still disposes the previous benchmark index, because
                // the new one is stored in _benchmarkIndex only afterwards. Storing it earlier
                // would dispose the index the new backtest is about to use.
                await DisposeSessionAsync();
            }
            catch
            {
                // If building the backtest or disposing the old session fails, the new index is
                // owned by nobody and is released here.
                benchmarkIndex.Dispose();
                throw;
            }
            _benchmarkIndex = benchmarkIndex;
            _backtest = backtest;
            // The new session carries the backtest and stops at the study end date. Loading and
            // running to the end happen off the UI thread.
            _session = new(_archive, backtest, config.StudyEndUtc);
            await Task.Run(async () =>
            {
                await _session.LoadDescriptorAsync(archive, token);
                await _session.RunToEndAsync(token);
            }, token);
        });
    }

    private async Task DisposeSessionAsync()
    {
        try
        {
            await _session.DisposeAsync();
        }
        finally
        {
            // The finally block releases the index even when disposing the session throws.
            _benchmarkIndex?.Dispose();
            _benchmarkIndex = null;
        }
    }

    private BacktestConfiguration CaptureBacktestConfiguration()
    {
        var descriptor = _session.Archive
            ?? throw new InvalidOperationException("Open a recording first.");
        // Archives without a recorded reception order are rejected unless the
        // estimated-availability checkbox is ticked.
        if (!descriptor.HasReceptionOrder &&
            EstimatedOrderConsent.IsChecked != true)
        {
            throw new InvalidOperationException(
                "This archive has estimated availability. Enable the explicit option to use it for a backtest.");
        }
        var source = SourceInput.SelectedItem as ResolvedInstrument
            ?? throw new InvalidOperationException("Select the source and benchmark instruments.");
        var benchmark = BenchmarkInput.SelectedItem as ResolvedInstrument
            ?? throw new InvalidOperationException("Select the source and benchmark instruments.");
        // ParseUtc and Validate throw for unusable dates or a period outside the recording. The
        // parsed values are used only for this check.
        var start = BacktestStudyPeriod.ParseUtc(StudyStartInput.Text);
        var end = BacktestStudyPeriod.ParseUtc(StudyEndInput.Text);
        BacktestStudyPeriod.Validate(descriptor, start, end);

        // The returned configuration comes entirely from ReadBacktestSettings.
        return ReadBacktestSettings();
    }
}
