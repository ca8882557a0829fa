/*
 * Drives the replay window: it wires up choice lists, export publishers and tab and window-state
 * handlers, then loads SQLite recordings into a ReplaySession and plays, steps, seeks or stops
 * them. Backtests replace the session with one built around a FutureTrendBacktest and a benchmark
 * price index, and run to the end on the thread pool. Almost every session action goes through
 * ExecuteAsync, so a cancellation token and the _busy flag guard it. A 150 ms dispatcher timer
 * refreshes the display. Closing is deferred until running work has stopped and the session and
 * benchmark index are disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

/// <summary>
/// Operator surface for the recording-only V4 replay. The window itself does
/// not evaluate strategies. Optional observers feed the same recorded snapshots
/// used for display, avoiding second timeline semantics.
/// </summary>
public partial class ReplayWindow
{
    private IReadOnlyList<AnnotationRow> _annotationRows = Array.Empty<AnnotationRow>();
    private IReadOnlyList<MiniPriceChartMarker> _availableMarkers = Array.Empty<MiniPriceChartMarker>();
    private string _chartChoiceSignature = "";
    private IReadOnlyList<AutoTradeDecision> _autoHistory = Array.Empty<AutoTradeDecision>();
    private IReadOnlyList<SimulatedBracketPlan> _autoHistoryPlans = Array.Empty<SimulatedBracketPlan>();
    private string _tradingSignature = "";
    private string _portfolioSignature = "";
    private string _choiceSignature = "";
    private IReadOnlyList<ResolvedInstrument> _backtestInstruments = Array.Empty<ResolvedInstrument>();
    private readonly ObservableCollection<BacktestCampaignCase> _campaignCases = new();
    /// <summary>
    /// Export source names are matched case-insensitively, so two paths that differ only by letter
    /// case count as one entry.
    /// </summary>
    private readonly HashSet<string> _observedExportSources = new(StringComparer.OrdinalIgnoreCase);
    private string[] _missingSettingsStocks = Array.Empty<string>();
    private string[] _settingsStockOrder = Array.Empty<string>();

    /// <summary>
    /// Handles selection in both the ranked and the excluded candidate lists, so that only one list
    /// shows a selection at a time and the details panel follows the last pick.
    /// </summary>
    private void AutoSimulationCandidateChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not ListBox source || source.SelectedItem is not AutoTradeCandidateReadout selected)
        {
            return;
        }

        // Clearing the other list raises its own SelectionChanged, but that call returns at once
        // because its SelectedItem is then null.
        ListBox other = ReferenceEquals(source, AutoSimulationRankedList)
            ? AutoSimulationExcludedList : AutoSimulationRankedList;
        other.SelectedItem = null;
        AutoSimulationCandidateDetails.Text = selected.Details;
        AutoSimulationCandidateDetailsExpander.IsExpanded = true;
    }

    /// <summary>
    /// Keeps at most one operations window: a repeat click brings the open one forward.
    /// </summary>
    private void OpenOtherOperations(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_otherOperationsWindow is not null)
        {
            _otherOperationsWindow.Activate();
            return;
        }

        // The instrument source is a lambda, so the child window reads the current display
        // snapshot each time rather than a copy taken at open time.
        _otherOperationsWindow = new OtherOperationsWindow(
            () => DisplaySnapshot().Instruments,
            WorkspaceTimeZone.Resolve(WorkspaceTimeZone.DefaultId));
        // Dropping the reference on close lets the next click create a new window.
        _otherOperationsWindow.Closed += (_, _) => _otherOperationsWindow = null;
        _otherOperationsWindow.Show(this);
    }

    internal ReplaySessionPlan? BacktestSessionPlan => _backtestSessionPlan;
    internal ReplayArchiveDescriptor? BacktestRecording => _session?.Archive;

    /// <summary>
    /// The parameterless constructor delegates with an empty archive directory, so run libraries
    /// fall back to the local data directory.
    /// </summary>
    public ReplayWindow() : this("", Array.Empty<ReplayInstrument>(), null, null, null)
    {
    }

    public ReplayWindow(
        string archiveDirectory,
        IReadOnlyList<ReplayInstrument> definitions,
        ReplayBundleLibrary? bundleLibrary = null,
        SqliteStrategyProfileStore? profiles = null,
        Func<IReadOnlyList<InstrumentRuntimeState>>? displayWorkspace = null)
    {
        InitializeComponent();
        StrategyInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        PriorityInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        RulesInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        ExecutionInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        ProtectionInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        SettingsProfileInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        MarketAnalysis.TableExportPublisher = PublishReplayFileAsync;
        MarketAnalysis.DailyExportPublisher = PublishReplayFileAsync;
        MarketAnalysis.DashboardExportPublisher = PublishReplayFileAsync;
        RecordedTrading.AccountingExportPublisher = PublishReplayFileAsync;
        RecordedPortfolio.EquityHistoryRequested += OpenRecordedEquityHistory;
        // Each selector gets its ItemsSource before its SelectedIndex, because index 0 only
        // selects something once the items exist.
        StrategyInput.ItemsSource = new[]
        {
            Loc.Text("Replay_Future_Trend_Following_f22b7c1"),
            Loc.Text("Replay_AutoTrade_stock_selection_d9f48d6"),
            Loc.Text("Replay_FTF_AutoTrade_shared_portfolio_406f2e0")
        };
        PriorityInput.ItemsSource = new[]
        {
            Loc.Text("Replay_Future_Trend_Following_first_a878dab"),
            Loc.Text("Replay_AutoTrade_first_93fc51e")
        };
        PriorityInput.SelectedIndex = 0;
        StrategyInput.SelectedIndex = 0;
        AutoSimulationDecisionInput.DisplayMemberBinding =
            ReplayLocalization.Member("Label");
        AutoTradeStocksInput.DisplayMemberBinding = new Binding
        {
            Converter = new FuncValueConverter<ResolvedInstrument?, string>(
                instrument => instrument is null
                    ? ""
                    : $"{instrument.DisplaySymbol} · {instrument.Currency}")
        };
        RulesInput.ItemsSource = new[]
        {
            Loc.Text("Replay_WinForms_FTF_13_bar_blocks_v1_1d64445"),
            Loc.Text("Replay_Relative_strength_rolling_study_v1_f6c6fd3")
        };
        RulesInput.SelectedIndex = 0;
        ExecutionInput.ItemsSource = new[]
        {
            Loc.Text("Replay_Limit_brackets_v1_d78c8d7"),
            Loc.Text("Replay_Next_quote_market_study_v1_2be30dc")
        };
        ProtectionInput.ItemsSource = new[] { Loc.Text("Replay_Money_per_position_f93e8a9"), Loc.Text("Replay_Price_points_a92abdf") };
        ProtectionInput.SelectedIndex = 0;
        ExecutionInput.SelectedIndex = 0;
        _initialDefinitions = definitions.ToArray();
        _providedDefinitions = _initialDefinitions;
        _displayWorkspace = displayWorkspace;
        // An empty or whitespace archiveDirectory resolves to LocalDataDirectory's "archives"
        // folder, and saved runs always go to a "backtests" subfolder beneath it.
        _runLibraryDirectory = Path.Combine(string.IsNullOrWhiteSpace(archiveDirectory)
            ? LocalDataDirectory.Combine("archives")
            : archiveDirectory, "backtests");
        _runLibrary = new BacktestRunLibrary(_runLibraryDirectory);
        _bundleLibrary = bundleLibrary;
        // A second run library, over the bundle directory, exists only when a bundle library was
        // supplied.
        _archivedRunLibrary = bundleLibrary is null
            ? null
            : new BacktestRunLibrary(bundleLibrary.Directory);
        SavedLeftInput.DisplayMemberBinding = SavedRightInput.DisplayMemberBinding
            = ReplayLocalization.Member("Label");
        _settingsProfiles = profiles;
        SettingsLibraryPanel.IsVisible = profiles is not null;
        // Saved runs and settings profiles load once the window opens, inside ExecuteAsync, so
        // they share its cancellation and busy handling.
        Opened += async (_, _) => await ExecuteAsync(async token =>
        {
            await ReloadRunsAsync(token);
            await ReloadSettingsProfilesAsync(token);
        });
        _archiveDirectory = archiveDirectory;
        _archive = new V4ReplayArchive();
        _session = new ReplaySession(_archive);
        InstrumentInput.DisplayMemberBinding = new Binding(nameof(ResolvedInstrument.DisplaySymbol));
        // Navigation from market analysis matches the key against StableKey, ignoring case. An
        // unknown key is ignored; a match selects the instrument and switches to the first tab.
        MarketAnalysis.ConfigureInstrumentNavigation(key =>
        {
            ResolvedInstrument? target = InstrumentInput.Items.OfType<ResolvedInstrument>().FirstOrDefault(item =>
                item.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (target is null)
            {
                return;
            }

            InstrumentInput.SelectedItem = target;
            MainTabs.SelectedIndex = 0;
        });
        foreach (ComboBox selector in new[] { SourceInput, BenchmarkInput })
        {
            // Futures contracts are labelled through StrategyContractSelection.Describe so that
            // contracts of one symbol can be told apart; other instruments show only their display
            // symbol.
            selector.DisplayMemberBinding = new Binding
            {
                Converter = new FuncValueConverter<ResolvedInstrument?, string>(instrument =>
                    instrument is null ? ""
                    : instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
                        ? StrategyContractSelection.Describe(instrument)
                        : instrument.DisplaySymbol)
            };
        }
        TradingLedgerInput.DisplayMemberBinding = ReplayLocalization.Member(
            "Label");
        ChartLedgerInput.DisplayMemberBinding = ReplayLocalization.Member(
            "Label");
        PriceChart.MarkerSelected += (_, id) => SelectChartAnnotation(id);
        RecordedAccountInput.DisplayMemberBinding = ReplayLocalization.Member(
            "Label");
        SetChoices(definitions.Select(item => item.Instrument).ToArray());
        _refresh = new DispatcherTimer(TimeSpan.FromMilliseconds(150), DispatcherPriority.Background, (_, _) => Refresh());
        _refresh.Start();
        MarketAnalysis.SetProjectionActive(false);
        // SelectionChanged is a routed event that bubbles, so the Source check ignores selectors
        // nested inside the tabs.
        MainTabs.SelectionChanged += (_, e) =>
        {
            if (!ReferenceEquals(e.Source, MainTabs) || _closing)
            {
                return;
            }

            // Projection is paused while analysis is updated from the current snapshot. It resumes
            // only on the second tab, when nothing is running and the window is not minimized.
            UpdateBacktestPresentation();
            MarketAnalysis.SetProjectionActive(false);
            ReplaySnapshot snapshot = _session.Snapshot;
            MarketAnalysis.Update(snapshot.Instruments, snapshot.PositionUtc, 0, false);
            MarketAnalysis.SetProjectionActive(MainTabs.SelectedIndex == 1 && !_busy
                && WindowState != WindowState.Minimized);
        };
        PropertyChanged += (_, e) =>
        {
            if (e.Property != WindowStateProperty && e.Property != IsVisibleProperty)
            {
                return;
            }

            // Minimizing, restoring or hiding the window first pauses projection. When the window
            // becomes visible again, the market refresh marker is cleared and a refresh runs at
            // once instead of waiting for the timer.
            MarketAnalysis.SetProjectionActive(false);
            if (IsVisible && WindowState != WindowState.Minimized)
            {
                _lastMarketRefresh = 0;
                Refresh();
            }
        };
        Closed += (_, _) =>
        {
            _otherOperationsWindow?.Close();
            MarketAnalysis.StopProjection();
        };
        Closing += async (_, e) =>
        {
        // The first close request is always cancelled so that cleanup can run asynchronously.
        // Close is called again only after _disposed is set, and that second request passes
        // straight through.
        if (_disposed) return; e.Cancel = true;
            // The _closing flag makes repeated close clicks during cleanup do nothing.
            if (_closing) return; _closing = true;
            MarketAnalysis.SetProjectionActive(false);
            _operation?.Cancel(); _refresh.Stop();
            while (_busy) await Task.Delay(20);
            try { await DisposeSessionAsync(); }
            catch (Exception ex)
            {
                // If cleanup fails, the window stays open with the timer running again, and the
                // status explains that closing can be retried.
                _closing = false; _refresh.Start();
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
                    () => Loc.Format("Replay_Replay_stopped_but_cleanup_failed_0_Close_aga_400e688",
                        ReplayLocalization.Text(ex.Message)), "Replay_");
                return;
            }
            _disposed = true; Close();
        };
    }

    /// <summary>
    /// Loads one or more recordings picked by the user, replacing the current session and any
    /// backtest state.
    /// </summary>
    private async void OpenRecording(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            IReadOnlyList<Avalonia.Platform.Storage.IStorageFile> files =
                await StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
                {
                    Title = Loc.Text("Replay_Open_IB_Desk_recordings_51f9b9d"),
                    AllowMultiple = true,
                    SuggestedStartLocation = Directory.Exists(_archiveDirectory)
                        ? await StorageProvider.TryGetFolderFromPathAsync(_archiveDirectory)
                        : null,
                    FileTypeFilter = new[] { new Avalonia.Platform.Storage.FilePickerFileType(
                        Loc.Text("Replay_IB_Desk_SQLite_recording_803189d")) { Patterns = new[] { "*.sqlite" } } }
                });
            // Files without a local path are dropped. If none remain, the method returns before
            // the old session is touched.
            string[] paths = files.Select(file => file.TryGetLocalPath()).OfType<string>().ToArray();
            if (paths.Length == 0) return;

            await DisposeSessionAsync();
            // Definitions reset to those passed to the constructor, so choices from a previous
            // recording do not carry over.
            _initialDefinitions = _providedDefinitions;
            _archive = new V4ReplayArchive();
            _backtest = null;
            _session = new ReplaySession(_archive);
            _backtestSessionPlan = null;
            BacktestSessionPlanLabel.IsVisible = false;
            // Loading and seeking run on the thread pool to keep the UI thread responsive; the
            // token still cancels them.
            await Task.Run(() => _session.LoadAsync(paths, token), token);
            await LoadBacktestChoicesAsync(token);
            RecordingCopyLabel.Text = "";
            FileLabel.Text = string.Join(" · ", paths.Select(Path.GetFileName));
            ReplayLocalization.BindText(QualityLabel, TextBlock.TextProperty, _session.Archive.QualityMessage);
            // Seeking to the archive start positions the new recording at its beginning before
            // presentation is updated.
            await Task.Run(() => _session.SeekAsync(_session.Archive.StartUtc, token), token);
            UpdateBacktestPresentation();
        });
    }

    private void Play(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Ignored while an operation runs or when no recording is loaded.
        if (_busy || _session.Archive is null)
        {
            return;
        }

        // An empty speed box counts as 1.
        _session.Speed = StableNumerics.ToDouble(SpeedInput.Value ?? 1m);
        // PlayAsync is not awaited, so playback continues in the background, and only exceptions
        // thrown before its first await reach this catch.
        try { _session.PlayAsync(); }
        catch (Exception exception) { ReplayLocalization.BindText(StatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(exception.Message)); }
    }

    private async void Pause(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        await ExecuteAsync(_ => _session.PauseAsync());

    private async void Step(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        await ExecuteAsync(token => Task.Run(() => _session.StepAsync(token), token));

    private async void Stop(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        await ExecuteAsync(token => Task.Run(() => _session.StopAsync(token), token));

    private void Cancel(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Cancellation only applies to work started through ExecuteAsync; when idle the click does
        // nothing.
        if (_busy)
        {
            _operation?.Cancel();
        }
    }

    private void SpeedChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        // Applies speed changes during playback; a cleared box leaves the current speed in place.
        if (_session is not null && SpeedInput.Value is { } speed)
        {
            _session.Speed = StableNumerics.ToDouble(speed);
        }
    }

    private async void Seek(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(token =>
        {
            if (_session.Archive is not { } archive)
            {
                return Task.CompletedTask;
            }
            // The slider value is a percentage of the span from archive start to playback end. For
            // example, a start of 09:00, an end of 10:00 and a slider at 25 give a target of
            // 09:15.
            DateTimeOffset target = archive.StartUtc +
                TimeSpan.FromTicks((long)((_session.PlaybackEndUtc.Value - archive.StartUtc).Ticks *
                    SeekSlider.Value / 100.0));
            return Task.Run(() => _session.SeekAsync(target, token), token);
        });
    }

    private async void RunBacktest(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            // Capturing and validating the configuration first means invalid input throws before
            // the current session is disposed.
            BacktestConfiguration config = CaptureBacktestConfiguration();
            // The descriptor is taken before disposal because the replacement session is loaded
            // from it.
            ReplayArchiveDescriptor archive = _session.Archive!;
            // Construct every potentially failing dependency before disposing
            // the previous session. Result identity and benchmark state follow
            // the same lifetime as the completed run they describe.
            SqliteBenchmarkPriceIndex index = new(null, 8192);
            FutureTrendBacktest backtest;
            try
            {
                backtest = new FutureTrendBacktest(config, index);
                await DisposeSessionAsync();
            }
            catch
            {
                index.Dispose();
                throw;
            }
            _benchmarkIndex = index;
            _backtest = backtest;
            // The new session carries the backtest and ends at the configured study end rather
            // than the end of the recording.
            _session = new ReplaySession(_archive, backtest, config.StudyEndUtc);
            await Task.Run(async () =>
            {
                await _session.LoadDescriptorAsync(archive, token);
                await _session.RunToEndAsync(token);
            }, token);
        });
    }

    private async Task DisposeSessionAsync()
    {
        // The benchmark index is released even when disposing the session throws, and the field is
        // cleared so a later call does not dispose it twice.
        try { await _session.DisposeAsync(); }
        finally { _benchmarkIndex?.Dispose(); _benchmarkIndex = null; }
    }

    /// <summary>
    /// Checks, in order, that a recording is open, that consent is given when order is only
    /// estimated, that both instruments are selected and that the study period fits the archive.
    /// Each failure throws InvalidOperationException with a localized message.
    /// </summary>
    private BacktestConfiguration CaptureBacktestConfiguration()
    {
        ReplayArchiveDescriptor archive = _session.Archive
            ?? throw new InvalidOperationException(Loc.Text("Replay_Open_a_recording_first_831a17d"));

        // Archives without a recorded reception order require the estimated-order box to be ticked
        // before a backtest may run.
        if (!archive.HasReceptionOrder && EstimatedOrderConsent.IsChecked != true)
        {
            throw new InvalidOperationException(Loc.Text("Replay_This_archive_has_estimated_availability_Enabl_8b10f76"));
        }

        if (SourceInput.SelectedItem is not ResolvedInstrument source ||
            BenchmarkInput.SelectedItem is not ResolvedInstrument benchmark)
        {
            throw new InvalidOperationException(Loc.Text("Replay_Select_the_source_and_benchmark_instruments_00384be"));
        }

        DateTimeOffset? start = BacktestStudyPeriod.ParseUtc(StudyStartInput.Text);
        DateTimeOffset? end = BacktestStudyPeriod.ParseUtc(StudyEndInput.Text);
        // Blank period fields may parse to null and are passed to Validate as they are; the
        // settings returned below are read separately from the inputs.
        BacktestStudyPeriod.Validate(archive, start, end);

        return ReadBacktestSettings();
    }
}
