/*
 * Presents market scan rows and filters in an Avalonia control whose table is computed elsewhere
 * and handed back as a projection result. Update must run on the UI thread: it stores a copy of
 * the incoming states, rebuilds the market filter list when the set of stock currencies changes,
 * and then calls Refresh. ApplyProjection merges a result into the shared row collection in place,
 * restores the selection, and updates the coverage text and tiles before refreshing the selection
 * and dashboard panels. The _ready flag stops Refresh while controls are being repopulated, and
 * _refreshing marks the span in which rows and selection are rewritten.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using System.Collections.ObjectModel;

namespace DorneRa.Desktop.Controls;

/// <summary>
/// Operator analysis surface for the already-pure market projection. It never
/// reads provider or persistence state directly; normalized states are filtered,
/// ranked and serialized off the UI thread, then presented in bounded rows.
/// </summary>
public partial class MarketAnalysisView : UserControl
{
    /// <summary>
    /// Declared non-null but assigned only in ApplyProjection, so anything that reads it before the
    /// first projection is applied gets null.
    /// </summary>
    private MarketAnalysisSnapshot _snapshot = null!;
    private DateTimeOffset _now;
    private Func<string, string, Task>? _saveDailyBenchmark;
    /// <summary>
    /// False while the constructor fills the pickers and while Update swaps the market list.
    /// FiltersChanged and Update only call Refresh while it is true, so selection events caused by
    /// those rebuilds do not start a refresh.
    /// </summary>
    private bool _ready;
    /// <summary>
    /// True only while ApplyProjection rewrites the rows and selection. It is cleared in a finally
    /// block, so an exception cannot leave it set.
    /// </summary>
    private bool _refreshing;
    private bool _busy;
    private Func<string, string, long, Task>? _saveIntradayBenchmark;
    private long _workspaceRevision;
    private bool _configurationChanging;
    private bool _intradayWasChanging;
    private Func<string, MarketClassification, Task>? _saveClassification;
    private Func<ResolvedInstrument, Task>? _fetchDaily;
    private int _base100Page;
    private long _dashboardLoadedRevision;
    private Func<DashboardLayoutDocument, long, Task<DashboardLayoutDocument>>? _saveDashboard;
    private readonly IMarketViewProjection _projection;
    private IReadOnlyList<InstrumentRuntimeState>? _incomingStates;
    private DateTimeOffset _incomingNow;
    private ProjectionWork? _pendingProjection;
    private CancellationTokenSource? _projectionCancellation;
    private long _projectionGeneration;
    private bool _projecting;
    private bool _projectionStopped;
    private Exception? _projectionError;
    private InstrumentDailyAnalysis? _selectedDaily;
    private MarketBase100Readout? _selectedBase100;
    private string? _selectedDailyKey;
    private MarketDashboardExport? _dashboardCapture;

    /// <summary>
    /// The same collection is the ItemsSource of the row list and of the three instrument pickers,
    /// so every in-place insert, move or removal shows up in all four.
    /// </summary>
    private readonly ObservableCollection<MarketRowPresentation> _rows = new();
    private IReadOnlyList<InstrumentRuntimeState> _states = Array.Empty<InstrumentRuntimeState>();
    private string _industry = "";
    private string _activity = "";
    private string _editingKey = "";
    private string _tileSignature = "";
    /// <summary>
    /// Pipe-joined signature of the last market list. It starts empty, so the first Update always
    /// replaces the five items the constructor installed.
    /// </summary>
    private string _marketChoices = "";
    private string _benchmarkChoices = "";
    private long _intradayDraftRevision = -1;
    private string _intradayEditingKey = "";
    private string _intradayChoices = "";
    private string _base100Identity = "";
    private DashboardLayoutDocument _dashboardLayout = new();
    private string _dashboardTemplate = Loc.Text("Trade_Readout_Default_analysis_template_not_a_recording_of__8b5f9752");
    private readonly List<DashboardCard> _dashboardCards = new();
    private TaskCompletionSource _projectionIdle = CompletedSignal();
    private long _publishedGeneration = -1;
    private bool _projectionActive = true;

    public MarketAnalysisView() : this(new MarketViewProjection()) { }

    public MarketAnalysisView(IMarketViewProjection projection)
    {
        // Rejects a null projection before any control is initialised.
        _projection = projection ?? throw new ArgumentNullException(nameof(projection));
        InitializeComponent();
        TradingLocalization.Attach(this);
        MarketInput.ItemsSource = new[] { "All", "EUR stocks", "USD stocks", "Futures", "Other" };
        MarketInput.SelectedIndex = 0;
        SortInput.ItemsSource = new[] { "Change", "Relative strength", "Spread", "Volume/min", "Symbol" };
        SortInput.SelectedIndex = 0;
        DirectionInput.ItemsSource = new[] { "Long", "Short" };
        DirectionInput.SelectedIndex = 0;
        RowsList.ItemsSource = _rows;
        DailyInstrumentInput.ItemsSource = WeekInstrumentInput.ItemsSource = Base100InstrumentInput.ItemsSource = _rows;
        DailyInstrumentInput.DisplayMemberBinding = WeekInstrumentInput.DisplayMemberBinding = Base100InstrumentInput.DisplayMemberBinding = new Avalonia.Data.Binding("InstrumentLabel");
        DailyBenchmarkInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        IntradayBenchmarkInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        // The SelectedIndex assignments above run while _ready is still false, so a filter handler
        // fired by them skips Refresh.
        _ready = true;
        // Starts in read-only mode, with no writers, until the shell supplies them.
        ConfigureEditing(null, null);
        SetProjectionControls();
    }

    /// <summary>
    /// The classification writer and optional Yahoo backfill are connected by the
    /// desktop shell. They remain absent in replay views, where rendering an editor
    /// would imply that a recorded decision can be overwritten.
    /// </summary>
    public void ConfigureEditing(
        Func<string, MarketClassification, Task>? saveClassification,
        Func<ResolvedInstrument, Task>? fetchDaily,
        Func<string, string, Task>? saveDailyBenchmark = null)
    {
        _saveDailyBenchmark = saveDailyBenchmark;
        // The benchmark picker is enabled and its save button shown only when a writer exists.
        DailyBenchmarkInput.IsEnabled = saveDailyBenchmark is not null;
        DailyBenchmarkSave.IsVisible = saveDailyBenchmark is not null;
        _saveClassification = saveClassification;
        _fetchDaily = fetchDaily;
        ClassificationActions.IsVisible = saveClassification is not null;
        FetchButton.IsVisible = fetchDaily is not null;
        // Without a classification writer, the three text fields stay read-only instead of hidden.
        IndustryInput.IsReadOnly = ActivityInput.IsReadOnly = SubactivityInput.IsReadOnly = saveClassification is null;
        // The lambda captures the parameter, so whenever the binding re-evaluates the label keeps
        // the same recorded-or-override choice.
        Loc.BindExpression(ClassificationLabel, TextBlock.TextProperty, () => saveClassification is null
            ? Loc.Text("Trade_CS_Recorded_classification_at_the_replay_position_04e5d9")
            : Loc.Text("Trade_CS_Your_override_is_saved_with_this_instrument_sy_6cb155"),
            "Trade_");
    }

    /// <summary>
    /// Connected by the desktop shell.
    /// </summary>
    public void ConfigureIntradayEditing(Func<string, string, long, Task>? save)
    {
        _saveIntradayBenchmark = save;
        // Passing null hides the intraday editor again.
        IntradayBenchmarkEditor.IsVisible = save is not null;
    }

    public void Update(
        IReadOnlyList<InstrumentRuntimeState> states,
        DateTimeOffset nowUtc,
        long workspaceRevision = 0,
        bool configurationChanging = false)
    {
        // Throws when called off the UI thread. All the fields below are written without locking.
        Avalonia.Threading.Dispatcher.UIThread.VerifyAccess();
        // Once projection has stopped, incoming updates are dropped entirely, including the
        // revision and configuration flags.
        if (_projectionStopped)
        {
            return;
        }
        _workspaceRevision = workspaceRevision;
        _configurationChanging = configurationChanging;
        // Copies into a new collection so later changes to the caller's list cannot affect the
        // pending projection.
        _incomingStates = [.. states];
        _incomingNow = nowUtc;
        // Five fixed entries plus one "<CURRENCY> stocks" entry per STK instrument, matched
        // case-insensitively, with Distinct dropping repeats. For example, USD and CHF stocks give
        // All|EUR stocks|USD stocks|Futures|Other|CHF stocks, where only CHF is new.
        var markets = new[] { "All", "EUR stocks", "USD stocks", "Futures", "Other" }
            .Concat(states.Where(static state => state.Instrument.SecurityType
                .Equals("STK", StringComparison.OrdinalIgnoreCase))
                .Select(static state => $"{state.Instrument.Currency.ToUpperInvariant()} stocks"))
            .Distinct()
            .ToArray();
        // Provider snapshots can arrive before their subscription identities are
        // connected. Keep the operator's visible choice stable when the identity
        // list grows by rebuilding this transient control only during that change.
        string choiceSignature = string.Join('|', markets);
        if (choiceSignature != _marketChoices)
        {
            _marketChoices = choiceSignature;
            // _ready is cleared so the ItemsSource and SelectedItem changes do not trigger Refresh
            // midway. The earlier choice is kept if it is still listed; otherwise the list falls
            // back to All.
            _ready = false;
            object? selected = MarketInput.SelectedItem;
            MarketInput.ItemsSource = markets;
            MarketInput.SelectedItem = markets.Contains(selected as string) ? selected : "All";
            _ready = true;
        }
        if (_ready)
        {
            Refresh();
        }
    }

    private void FiltersChanged(object? _, Avalonia.Interactivity.RoutedEventArgs __)
    {
        if (_ready)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Merges rows into the existing collection rather than replacing it, so presentation objects
    /// and list selection survive between projections.
    /// </summary>
    private void ApplyProjection(MarketViewProjectionResult result)
    {
        _refreshing = true;
        try
        {
            _snapshot = result.Table;
            string selectedKey = result.SelectedKey;
            var visibleRows = result.VisibleRows;
            var visible = visibleRows
                .Select(static row => row.InstrumentKey)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Removes rows from the end backwards so removals do not shift indices that have not
            // been checked yet.
            for (int index = _rows.Count - 1; index >= 0; index--)
            {
                if (!visible.Contains(_rows[index].Row.InstrumentKey))
                {
                    _rows.RemoveAt(index);
                }
            }
            // Each visible row is updated and moved to, or inserted at, its target index, so
            // afterwards _rows matches visibleRows in order. Example: [A,B,C] with visible [C,A,D]
            // becomes [A,C] after removal, then [C,A], then [C,A,D].
            for (int index = 0; index < visibleRows.Count; index++)
            {
                MarketScanRow row = visibleRows[index];
                MarketRowPresentation? existing = _rows.FirstOrDefault(item =>
                    item.Row.InstrumentKey == row.InstrumentKey);
                if (existing is null)
                {
                    _rows.Insert(index, new MarketRowPresentation(row));
                    continue;
                }
                existing.Update(row);
                int current = _rows.IndexOf(existing);
                if (current != index)
                {
                    _rows.Move(current, index);
                }
            }
            // Falls back to the first row, or to null when no rows are visible.
            RowsList.SelectedItem = _rows.FirstOrDefault(item =>
                item.Row.InstrumentKey == selectedKey) ?? _rows.FirstOrDefault();
            var breadth = _snapshot.Breadth;
            // Bound as an expression so the text is rebuilt whenever the binding re-evaluates. The
            // industry/activity suffix appears only while a sector filter is set.
            Loc.BindExpression(CoverageLabel, TextBlock.TextProperty, () =>
                $"{Loc.Format("Trade_CS_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_fresh_observatio_dd4441", _now, breadth.Observed, breadth.Total, breadth.Gainers, breadth.Losers, breadth.Unchanged, breadth.Unavailable, visibleRows.Count, _snapshot.Rows.Count(row => row.IsEligible))}{(_industry.Length > 0 ? $" · {_industry} / {_activity}" : "")}");
            // Shown only while a sector filter is active.
            ClearSectorButton.IsVisible = _industry.Length > 0;
            UpdateTiles(_snapshot);
        }
        finally
        {
            _refreshing = false;
        }
        // Runs after _refreshing is cleared, so these refreshes see the completed rows and
        // selection.
        RefreshSelection();
        RefreshDashboard();
    }
}
