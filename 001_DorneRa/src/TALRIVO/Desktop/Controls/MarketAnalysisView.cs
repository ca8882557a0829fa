/*
 * A market-analysis panel, built as an Avalonia user control. The constructor fills the fixed
 * market, sort and direction pickers and binds the row list and three instrument pickers to one
 * shared row collection. ConfigureEditing and ConfigureIntradayEditing take save and fetch
 * callbacks, and whether each is null decides which editing controls are shown or enabled. Update
 * runs on the UI thread: it copies the incoming states, rebuilds the market choices when the set
 * of stock currencies changes, and then calls Refresh. The _ready flag keeps FiltersChanged from
 * refreshing while the constructor runs or while the market choices are being replaced.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using System.Collections.ObjectModel;
using Avalonia.Controls;

namespace TALRIVO.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    private MarketAnalysisSnapshot _snapshot = new();
    /// <summary>
    /// One collection feeds the rows list and the daily, week and base-100 instrument pickers, so a
    /// change here shows in all four.
    /// </summary>
    private readonly ObservableCollection<MarketRowPresentation> _rows = [];
    private IReadOnlyList<InstrumentRuntimeState> _states = [];
    private string _industry = "", _activity = "", _editingKey = "", _tileSignature = "";
    private string _marketChoices = "", _benchmarkChoices = "";
    private DateTimeOffset _now;
    private Func<string, string, Task>? _saveDailyBenchmark;
    private bool _ready, _refreshing, _busy;
    private Func<string, string, long, Task>? _saveIntradayBenchmark;
    private long _workspaceRevision = 0, _intradayDraftRevision = -1;
    private bool _configurationChanging, _intradayWasChanging;
    private string _intradayEditingKey = "", _intradayChoices = "";
    private Func<string, MarketClassification, Task>? _saveClassification;
    private Func<ResolvedInstrument, Task>? _fetchDaily;
    private int _base100Page;
    private string _base100Identity = "";
    private long _dashboardLoadedRevision = 0;
    private DashboardLayoutDocument _dashboardLayout = new();
    private string _dashboardTemplate =
        "Default analysis template; not a recording of the historical workspace layout.";
    private readonly List<DashboardCard> _dashboardCards = [];
    private Func<DashboardLayoutDocument, long, Task<DashboardLayoutDocument>>? _saveDashboard;
    private readonly IMarketViewProjection _projection;
    private IReadOnlyList<InstrumentRuntimeState> _incomingStates = [];
    private DateTimeOffset _incomingNow;
    private ProjectionWork? _pendingProjection;
    private CancellationTokenSource? _projectionCancellation;
    /// <summary>
    /// Starts as an already completed signal, so the projection counts as idle before any work is
    /// queued.
    /// </summary>
    private TaskCompletionSource _projectionIdle = CompletedSignal();
    private long _projectionGeneration;
    /// <summary>
    /// Starts at -1, below the initial _projectionGeneration of 0.
    /// </summary>
    private long _publishedGeneration = -1;
    private bool _projecting, _projectionStopped, _projectionActive = true;
    private Exception? _projectionError;
    private InstrumentDailyAnalysis? _selectedDaily;
    private MarketBase100Readout? _selectedBase100;
    private string? _selectedDailyKey;
    private MarketDashboardExport? _dashboardCapture;

    /// <summary>
    /// Uses the default MarketViewProjection when no projection is supplied.
    /// </summary>
    public MarketAnalysisView() : this(new MarketViewProjection()) { }

    public MarketAnalysisView(IMarketViewProjection projection)
    {
        // The projection is checked before InitializeComponent, so a null argument throws before
        // any control is built.
        _projection = projection ?? throw new ArgumentNullException(nameof(projection));
        InitializeComponent();
        MarketInput.ItemsSource = new[] { "All", "EUR stocks", "USD stocks", "Futures", "Other" };
        MarketInput.SelectedIndex = 0;
        SortInput.ItemsSource = new[] { "Change", "Relative strength", "Spread", "Volume/min", "Symbol" };
        SortInput.SelectedIndex = 0;
        DirectionInput.ItemsSource = new[] { "Long", "Short" };
        DirectionInput.SelectedIndex = 0;
        RowsList.ItemsSource = _rows;
        DailyInstrumentInput.ItemsSource = WeekInstrumentInput.ItemsSource = Base100InstrumentInput.ItemsSource = _rows;
        DailyInstrumentInput.DisplayMemberBinding = WeekInstrumentInput.DisplayMemberBinding =
            Base100InstrumentInput.DisplayMemberBinding = new Avalonia.Data.Binding("InstrumentLabel");
        DailyBenchmarkInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        IntradayBenchmarkInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        _ready = true;
        // Starts in read-only mode: the classification actions, fetch button and daily benchmark
        // save stay hidden until callbacks are supplied.
        ConfigureEditing(null, null);
        SetProjectionControls();
    }

    /// <summary>
    /// Each null callback turns its feature off. Because saveDailyBenchmark defaults to null,
    /// calling this with two arguments also disables daily benchmark saving.
    /// </summary>
    public void ConfigureEditing(
        Func<string, MarketClassification, Task>? saveClassification,
        Func<ResolvedInstrument, Task>? fetchDaily,
        Func<string, string, Task>? saveDailyBenchmark = null)
    {
        _saveDailyBenchmark = saveDailyBenchmark;
        DailyBenchmarkInput.IsEnabled = saveDailyBenchmark is not null;
        DailyBenchmarkSave.IsVisible = saveDailyBenchmark is not null;
        _saveClassification = saveClassification;
        _fetchDaily = fetchDaily;
        ClassificationActions.IsVisible = saveClassification is not null;
        FetchButton.IsVisible = fetchDaily is not null;
        IndustryInput.IsReadOnly = ActivityInput.IsReadOnly =
            SubactivityInput.IsReadOnly = saveClassification is null;
        ClassificationLabel.Text = saveClassification is null
            ? "Recorded classification at the replay position (read only)."
            : "Your override is saved with this instrument, synced with its preferences, and included in new recordings.";
    }

    public void ConfigureIntradayEditing(
        Func<string, string, long, Task>? save)
    {
        // A null save hides the intraday benchmark editor.
        _saveIntradayBenchmark = save;
        IntradayBenchmarkEditor.IsVisible = save is not null;
    }

    public void Update(IReadOnlyList<InstrumentRuntimeState> states, DateTimeOffset nowUtc,
        long workspaceRevision = 0,
        bool configurationChanging = false)
    {
        // VerifyAccess throws when Update is called off the UI thread.
        Avalonia.Threading.Dispatcher.UIThread.VerifyAccess();
        // Once projection has stopped, further updates are ignored and the stored revision and
        // states are left unchanged.
        if (_projectionStopped) return;
        _workspaceRevision = workspaceRevision;
        _configurationChanging = configurationChanging;
        // ToArray copies the list, so later changes by the caller do not reach the stored states.
        _incomingStates = states.ToArray();
        _incomingNow = nowUtc;
        // The five fixed choices are followed by one entry per stock currency, and Distinct
        // removes repeats. For example, STK states in "usd" and "chf" add only "CHF stocks",
        // because "USD stocks" is already present.
        var choices = new[] { "All", "EUR stocks", "USD stocks", "Futures", "Other" }.Concat(states
            .Where(state => state.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase))
            .Select(state => state.Instrument.Currency.ToUpperInvariant() + " stocks"))
            .Distinct().ToArray();
        // Comparing the joined choices with the last applied set avoids replacing ItemsSource on
        // every update.
        var signature = string.Join('|', choices);
        if (signature != _marketChoices)
        {
            _marketChoices = signature;
            // Clearing _ready stops FiltersChanged from refreshing while ItemsSource and the
            // selection change.
            _ready = false;
            var selected = MarketInput.SelectedItem;
            MarketInput.ItemsSource = choices;
            // The previous choice is kept if it still exists. Otherwise, including when nothing
            // was selected, the picker falls back to "All".
            MarketInput.SelectedItem = choices.Contains(selected as string) ? selected : "All";
            _ready = true;
        }
        if (_ready)
            Refresh();
    }

    private void FiltersChanged(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Events raised before the constructor finishes, or while the market choices are being
        // swapped, are ignored.
        if (_ready)
            Refresh();
    }
}
