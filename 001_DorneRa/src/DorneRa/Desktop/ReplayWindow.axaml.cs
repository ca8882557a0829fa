/*
 * Declares the state shared by the rest of the partial replay window class, and no behaviour of
 * its own. The fields fall into groups: annotation paging and selection, automatic-decision
 * history paging, cached inputs of the last rendered candidate cards, library and archive
 * references, the active session and backtest, a dispatcher timer, a cancellation token source,
 * and boolean flags for busy, closing, disposal and updates in progress.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using DorneRa.Desktop.Controls;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Updater;
using System.Buffers;
using System.Text.Json;
namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    private const int AnnotationPageSize = 100;
    private const int MaximumChartMarkers = 1000;
    /// <summary>
    /// The annotation group keeps its own ReplaySession and FutureTrendBacktest references,
    /// separate from _session and _backtest, so annotations can be tied to a different session than
    /// the active one.
    /// </summary>
    private string? _annotationLedgerKey;
    private string? _selectedAnnotationId;
    private string? _annotationStamp;
    private ReplaySession? _annotationSession;
    private FutureTrendBacktest? _annotationBacktest;
    private int _annotationPage;
    private bool _updatingChartChoices;
    private bool _updatingAnnotationList;
    // One automatic-decision page at a time keeps the desktop surface
    // responsive while full session coverage remains queryable.
    private const int AutoDecisionPageSize = 60;

    /// <summary>
    /// Automatic-decision history has its own backtest engine, display snapshot, configuration and
    /// page index, apart from _backtest.
    /// </summary>
    private FutureTrendBacktest? _autoHistoryEngine;
    private BacktestDisplaySnapshot? _autoHistoryDisplay;
    private BacktestConfiguration? _autoHistoryConfiguration;
    private bool _autoHistoryComplete;
    private bool _updatingAutoHistory;
    private bool _autoUserSelected;
    private int _autoHistoryPage;

    // Candidate inputs are immutable result values, so an identical packet
    // never rebuilds its card list on timer/settings refreshes.
    private AutoTradeDecision? _renderedAutoSimulation;
    private IReadOnlyList<SimulatedBracketPlan>? _renderedAutoPlans;
    private OtherOperationsWindow? _otherOperationsWindow;
    private V4ReplayArchive? _archive;
    /// <summary>
    /// These readonly references can only be assigned in a constructor or initializer, so they stay
    /// fixed for the window's lifetime.
    /// </summary>
    private readonly IReadOnlyList<ReplayInstrument>? _providedDefinitions;
    private readonly Func<IReadOnlyList<InstrumentRuntimeState>>? _displayWorkspace;
    private readonly BacktestRunLibrary? _runLibrary;
    private readonly string? _runLibraryDirectory;
    private readonly ReplayBundleLibrary? _bundleLibrary;
    private readonly BacktestRunLibrary? _archivedRunLibrary;
    private readonly string? _archiveDirectory;
    /// <summary>
    /// Unlike most fields here it is non-nullable and readonly, and a DispatcherTimer raises Tick
    /// on the UI thread.
    /// </summary>
    private readonly DispatcherTimer _refresh;
    private ReplaySession? _session;
    private FutureTrendBacktest? _backtest;
    private SqliteBenchmarkPriceIndex? _benchmarkIndex;
    private CancellationTokenSource? _operation;
    private bool _busy;
    private bool _closing;
    private bool _disposed;
    private IReadOnlyList<ReplayInstrument>? _initialDefinitions;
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
    private string? _settingsSourceKey;
    private string? _settingsBenchmarkKey;
}
