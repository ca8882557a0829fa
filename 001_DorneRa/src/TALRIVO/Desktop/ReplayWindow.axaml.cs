/*
 * Holds the state of one part of an Avalonia replay window: constants, flags, nullable engine and
 * session references, and the libraries and stores that the window's code in other partial
 * declarations reads and updates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Window
{
    private const int AnnotationPageSize = 100;
    private const int MaximumChartMarkers = 1_000;
    private string _annotationLedgerKey = "recorded";
    private string? _selectedAnnotationId;
    private string _annotationStamp = "";
    private ReplaySession? _annotationSession;
    private FutureTrendBacktest? _annotationBacktest;
    private int _annotationPage;
    private bool _updatingChartChoices;
    private bool _updatingAnnotationList;

    private const int AutoDecisionPageSize = 60;
    private FutureTrendBacktest? _autoHistoryEngine;
    private BacktestDisplaySnapshot? _autoHistoryDisplay;
    private BacktestConfiguration? _autoHistoryConfiguration;
    private bool _autoHistoryComplete;
    private bool _updatingAutoHistory;
    private bool _autoUserSelected;
    private int _autoHistoryPage;
    private AutoTradeDecision? _renderedAutoSimulation;
    private IReadOnlyList<SimulatedBracketPlan>? _renderedAutoPlans;

    /// <summary>
    /// Not readonly, unlike the libraries below, so the archive can be replaced after construction.
    /// </summary>
    private V4ReplayArchive _archive;
    /// <summary>
    /// Mutable counterpart of _providedDefinitions: the readonly field below can only be set during
    /// construction, while this one can be reassigned later.
    /// </summary>
    private IReadOnlyList<ReplayInstrument>? _initialDefinitions;
    private readonly IReadOnlyList<ReplayInstrument>? _providedDefinitions;
    private readonly BacktestRunLibrary _runLibrary;
    private readonly string _runLibraryDirectory;
    private readonly ReplayBundleLibrary _bundleLibrary;
    private readonly BacktestRunLibrary _archivedRunLibrary;
    private readonly string _archiveDirectory;
    /// <summary>
    /// DispatcherTimer raises its ticks on the UI thread, so handlers can touch controls directly;
    /// creating it does not start it, and it ticks every 100 ms only once started.
    /// </summary>
    private readonly DispatcherTimer _refresh = new() { Interval = TimeSpan.FromMilliseconds(100) };
    private ReplaySession? _session;
    private FutureTrendBacktest? _backtest;
    private SqliteBenchmarkPriceIndex? _benchmarkIndex;
    private CancellationTokenSource? _operation;
    private bool _busy;
    private bool _closing;
    private bool _disposed;
    private long _lastMarketRefresh;
    private long _lastPortfolioRefresh;
    private bool _updatingPortfolioChoices;
    private bool _updatingTradingChoices;
    private bool _updatingInstrumentChoices;
    private ReplaySessionPlan? _backtestSessionPlan;
    private bool _focusedBacktest;
    private BacktestStrategy? _resultSummaryStrategy;
    private bool _updatingRuns;
    private ReplayArchiveDescriptor? _exportSourceArchive;
    private readonly SqliteStrategyProfileStore _settingsProfiles;
    private BacktestConfiguration? _settingsTemplate;
    /// <summary>
    /// Starts as an empty string rather than null, so it can be compared or used without a null
    /// check.
    /// </summary>
    private string _settingsSourceKey = "";
    private string? _settingsBenchmarkKey;
}
