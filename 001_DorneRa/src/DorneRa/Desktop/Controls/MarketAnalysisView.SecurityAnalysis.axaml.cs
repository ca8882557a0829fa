/*
 * Hosts the security-analysis side of the market view: a quote-row template, button wiring,
 * dashboard configuration, intraday price and benchmark requests, and rollup persistence. Every
 * button handler runs through GuardAsync, which lets one action run at a time, disables the
 * controls meanwhile and turns exceptions into status text. The handlers share observationFilter,
 * lastIntradayFilter and the signals list of queued intents. RequestBenchmark queues an intent,
 * writes pending signals, then takes the oldest queued intent and turns it into the new
 * observationFilter. ConfigureDashboard rebuilds the metrics panel and the dashboard screen from
 * the saved daily dashboard, then stores the frozen model back on Rat.
 */
using System.Text.Json;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    /// <summary>
    /// Each quote item gets a nine-column Grid whose cells use reflection bindings by property
    /// name, so the item's runtime type must expose Symbol, Type, Name, Last, Change, ChangeBrush,
    /// PreviousClose, TotalVolume, Currency, Freshness and Detail for every cell to show a value.
    /// </summary>
    private static readonly FuncDataTemplate<object> QuoteRowTemplate = new((_, _) =>
    {
        // Column 2 (Name) is the only star column and takes the width left over by the eight fixed
        // columns; the indices 0–8 passed to QuoteCell below must match this definition.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("110,55,*,95,85,100,110,70,100"),
            ColumnSpacing = 6,
            Margin = new Avalonia.Thickness(0, 4, 0, 4)
        };
        // The whole row shows the item's Detail as its tooltip, while single cells can carry their
        // own tooltip.
        row.Bind(ToolTip.TipProperty, new ReflectionBinding("Detail"));
        var symbol = QuoteCell(0, "Symbol", trimmed: true);
        symbol.FontWeight = FontWeight.SemiBold;
        row.Children.Add(symbol);
        row.Children.Add(QuoteCell(1, "Type"));
        row.Children.Add(QuoteCell(2, "Name", trimmed: true));
        // Numeric cells that may be cut off by the ellipsis also bind the same value as a tooltip,
        // so the full text can still be read.
        row.Children.Add(QuoteCell(3, "Last", trimmed: true, tip: true));
        var change = QuoteCell(4, "Change");
        // Colour comes from the item's ChangeBrush rather than from a computed sign, so the item
        // decides how gains and losses look.
        change.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("ChangeBrush"));
        row.Children.Add(change);
        row.Children.Add(QuoteCell(5, "PreviousClose", trimmed: true, tip: true));
        row.Children.Add(QuoteCell(6, "TotalVolume", trimmed: true, tip: true));
        row.Children.Add(QuoteCell(7, "Currency"));
        row.Children.Add(QuoteCell(8, "Freshness"));
        return row;
    });

    /// <summary>
    /// Queue of analysis intents. RequestAnalysis adds its workspace command only if an equal one
    /// is not already present, RequestRollup and RequestBenchmark append without that check, and
    /// RequestBenchmark consumes index 0.
    /// </summary>
    private readonly List<SecurityAnalysisIntent> signals = [];
    /// <summary>
    /// Case-insensitive ids that ConfigureDashboard merges in with UnionWith; the set is extended
    /// rather than replaced on each configuration, so ids accumulate.
    /// </summary>
    private readonly HashSet<string> visible = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> restoredEligible = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, CancellationTokenSource> derivedPriceRequests = new(StringComparer.Ordinal);
    /// <summary>
    /// Capacity of one, so RequestPrices renders run one after another; a second request waits here
    /// until the first releases it.
    /// </summary>
    private readonly SemaphoreSlim derivedPriceQueue = new(1, 1);
    /// <summary>
    /// Starts as the empty projection and is replaced only after SaveRollupAsync has finished
    /// writing the file.
    /// </summary>
    private FundamentalScreeningProjection rollupProjection = FundamentalScreeningProjection.Empty();
    private string? rollupProjectionPath;
    /// <summary>
    /// The current observation projection. RequestPrices compares it by reference to detect that a
    /// new projection was applied while it was waiting.
    /// </summary>
    private SecurityAnalysisProjection? observationFilter;
    private SecurityAnalysisProjection? activeIntradayFilter;
    /// <summary>
    /// Preferred input for the benchmark button, ahead of observationFilter and then an empty
    /// projection.
    /// </summary>
    private SecurityAnalysisProjection? lastIntradayFilter;
    private bool? sortDescending;
    /// <summary>
    /// Single-flight flag for GuardAsync; a click that arrives while it is set is dropped, not
    /// queued.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Written only at the end of ConfigureDashboard; RequestAnalysis passes the current value, so
    /// a refresh from that path leaves it unchanged (0 stays 0).
    /// </summary>
    private long revision;
    /// <summary>
    /// Source for the render in progress; StopRequested cancels it, and RequestPrices clears it
    /// only while it still holds its own source.
    /// </summary>
    private CancellationTokenSource? priceRowCancellation;

    /// <summary>
    /// InitializeComponent runs before Wire so the named controls exist when the handlers are
    /// attached. Changes to the intraday window, the first-session flag or the as-of time each
    /// refresh the status text.
    /// </summary>
    public MarketAnalysisView()
    {
        InitializeComponent();
        Loc.Observe(() => Rat.IntradayWindowMinutes, _ => RefreshText());
        Loc.Observe(() => Rat.IsUsesFirstAvailableSession, _ => RefreshText());
        Loc.Observe(() => Rat.AsOfUtc, _ => RefreshText());
        Wire();
    }

    /// <summary>
    /// Attaches all UI handlers. ModelApplied and StopRequested run directly, outside GuardAsync,
    /// so the busy flag never drops them; every other action goes through the guard.
    /// </summary>
    private void Wire()
    {
        IntradayBenchmarkEditor.MarketData = Kernel.MarketData;
        IntradayBenchmarkEditor.Model = Rat.Ibkr1MinuteConfiguration;
        // The synchronous commit is wrapped in a completed Task so that its
        // InvalidOperationException reaches GuardAsync and is shown as status text.
        DailyBenchmarkSave.Click += async (_, _) => await GuardAsync(() => { CommitDailyBenchmark(); return Task.CompletedTask; });
        IntradayBenchmarkEditor.ModelApplied += model =>
        {
            Rat.Ibkr1MinuteConfiguration = model;
            CommitIntradayBenchmark();
            RefreshText();
        };
        IntradayBenchmarkEditor.StartRequested += async _ => await GuardAsync(RequestPrices);
        IntradayBenchmarkEditor.StopRequested += _ => priceRowCancellation?.Cancel();
        // Fetch and Analyze differ only in IsForcedRefresh and in the force argument passed on to
        // the workspace command.
        FetchButton.Click += async (_, _) => await GuardAsync(() => { Rat.IsLiveRender = true; Rat.IsForcedRefresh = true; return RequestAnalysis(true); });
        AnalyzeButton.Click += async (_, _) => await GuardAsync(() => { Rat.IsLiveRender = true; Rat.IsForcedRefresh = false; return RequestAnalysis(false); });
        // Without an observation this throws, and GuardAsync turns the localized message into
        // status text.
        FocusContextButton.Click += async (_, _) => await GuardAsync(() =>
        {
            if (observationFilter is null)
                throw new InvalidOperationException(Loc.Text("Trade_CS_Open_or_recover_an_observation_first_396e10"));
            FocusContext(observationFilter);
            return Task.CompletedTask;
        });
        // Progress<string> is created on the UI thread here, so its reports are posted back to
        // that context before they set the label.
        RollupButton.Click += async (_, _) => await GuardAsync(() => ApplyRollupAsync(null, new Progress<string>(detail => StatusLabel.Text = detail)));
        // The chain picks the last intraday filter, then the current observation, then an all-null
        // projection, so the button always has a filter to pass.
        BenchmarkButton.Click += async (_, _) => await GuardAsync(() => RequestBenchmark(lastIntradayFilter ?? observationFilter ?? new SecurityAnalysisProjection(null, null, null)));
        Analyzer.Feedback += FeedbackSourceLink.InstallContextMenu;
    }

    /// <summary>
    /// Each attach to the visual tree reruns the non-forced analysis; the method is async void, but
    /// GuardAsync catches anything the refresh throws.
    /// </summary>
    protected override async void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        await GuardAsync(RefreshDashboardAsync);
    }

    /// <summary>
    /// Each call adds another pair of handlers. Status updates from other threads are posted to the
    /// UI thread, and updates already on it are written at once.
    /// </summary>
    public void ObserveTradeCs()
    {
        Rat.StatusUpdated += (_, status) =>
        {
            if (Dispatcher.UIThread.CheckAccess()) StatusLabel.Text = status;
            else Dispatcher.UIThread.Post(() => StatusLabel.Text = status);
        };
        Portfolio.PropertyChanged += (_, _) => RefreshText();
    }

    /// <summary>
    /// Sets busy and disables the editor, classification actions, fetch and daily-save controls
    /// before calling RequireCurrentProjection and the action, so a failure in either ends as
    /// status text. Cancellation shows a localized message, and any other exception shows its
    /// Message. The finally block always clears busy and restores the controls; the early return on
    /// busy changes nothing.
    /// </summary>
    private async Task GuardAsync(Func<Task> action)
    {
        if (busy) return;
        busy = true;
        IntradayBenchmarkEditor.IsEnabled = false;
        ClassificationActions.IsEnabled = FetchButton.IsEnabled = DailyBenchmarkSave.IsEnabled = false;
        try
        {
            RequireCurrentProjection();
            await action();
        }
        catch (OperationCanceledException)
        {
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Operation_cancelled_05f945");
        }
        catch (Exception ex)
        {
            StatusLabel.Text = ex.Message;
        }
        finally
        {
            busy = false;
            // The selection is refreshed only when the projection is ready; SetProjectionControls
            // runs either way to restore the enabled states.
            if (IsProjectionReady) RefreshSelection();
            SetProjectionControls();
        }
    }

    /// <summary>
    /// A dashboard refresh is a non-forced analysis request.
    /// </summary>
    private Task RefreshDashboardAsync() => RequestAnalysis(false);

    /// <summary>
    /// Apply has to run on the UI thread; when the caller is on another thread, InvokeAsync
    /// marshals it there and the await completes after it has run.
    /// </summary>
    private async Task RequestAnalysis(bool force)
    {
        void Apply()
        {
            // The second argument marks whether there is no observation yet, so the command falls
            // back to the workspace scope.
            var command = SecurityAnalysisProjection.WorkspaceCommand(observationFilter, observationFilter is null, force);
            if (!signals.Contains(command)) signals.Add(command);
            // The benchmark conid comes from the text box only when it parses to a positive long:
            // "265598" gives 265598, while "0", "-5", "abc" or empty give null. The status passed
            // on is this type's name.
            ConfigureDashboard(DailyDashboardPolicy.Model(
                Rat.DailyDashboard,
                long.TryParse(DailyBenchmark.Text, out var benchmarkConid) && benchmarkConid > 0
                    ? benchmarkConid
                    : null), GetType().Name, revision);
            // Without an observation the workspace scope is applied instead.
            ApplyAnalysisProjection(observationFilter ?? SecurityAnalysisProjection.WorkspaceScope);
        }
        if (Dispatcher.UIThread.CheckAccess()) Apply();
        else await Dispatcher.UIThread.InvokeAsync((Action)Apply);
    }

    /// <summary>
    /// The filter is captured first so the check after the queue wait can tell whether a different
    /// projection was applied in the meantime.
    /// </summary>
    private async Task RequestPrices()
    {
        var filter = observationFilter;
        if (filter is null) throw new InvalidOperationException(Loc.Text("Trade_CS_Open_or_recover_an_observation_first_396e10"));
        var profile = IntradayBenchmarkEditor.CreateProfile();
        // A missing session window for the chosen unit and profile stops the request before
        // anything is queued.
        var window = MarketQuotePolicy.CreateSessionWindow(filter, IntradayBenchmarkEditor.Model.ToUnit(), profile)
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_The_chosen_intraday_window_has_no_scopeconsistent_IBKR_session_edc96d"));
        IntradayBenchmarkEditor.Detail = AnalysisCoverageDisclosure.VisibleGate(window.ScopedObservation!, window, true);
        // Cancelling the running render first lets it leave the queue sooner, so this request does
        // not wait behind it.
        priceRowCancellation?.Cancel();
        // The using declaration disposes the source when the method ends, after the finally block
        // has already removed it from priceRowCancellation.
        using var waiting = new CancellationTokenSource();
        await derivedPriceQueue.WaitAsync();
        try
        {
            // Reference equality counts even an equal-valued new projection as a change.
            if (!ReferenceEquals(observationFilter, filter))
                throw new InvalidOperationException(Loc.Text("Trade_CS_The_analysis_model_changed_before_the_IBKR_render_started_9350be"));
            priceRowCancellation = waiting;
            await RequestPrices(filter, waiting.Token, IntradayBenchmarkEditor, () => StatusLabel.Text = StatusLabel.Text);
        }
        finally
        {
            // A newer request may already have replaced the field; it is cleared only if it still
            // holds this request's source, and the queue is always released.
            if (ReferenceEquals(priceRowCancellation, waiting)) priceRowCancellation = null;
            derivedPriceQueue.Release();
        }
    }

    /// <summary>
    /// Defaults to the current observation and returns quietly when there is none. An intraday
    /// filter is remembered and rolled up at once with the button disabled; any other filter clears
    /// the intraday memory and queues a rollup intent.
    /// </summary>
    private async Task RequestRollup(SecurityAnalysisProjection? filter = null)
    {
        filter ??= observationFilter;
        if (filter is null) return;
        if (filter.IntradaySampling is not null)
        {
            lastIntradayFilter = filter;
            RollupButton.IsEnabled = false;
            await ApplyRollupAsync(filter);
            RollupButton.IsEnabled = true;
            return;
        }
        lastIntradayFilter = null;
        signals.Add(new SecurityAnalysisIntent(filter, null, ImmutableValuesKey(), FundamentalScreeningProjection.RollupState));
    }

    /// <summary>
    /// Builds a snapshot from the registry and the observation context, with a membership map from
    /// catalog conid to portfolio membership (null when there is no portfolio; ToDictionary throws
    /// on a repeated conid). An intraday filter first links intraday rows into the snapshot. It
    /// then queues an intent, writes pending signals, clears the view, takes the oldest intent and
    /// applies its pivoted, retained projection as the new observation.
    /// </summary>
    private async Task RequestBenchmark(SecurityAnalysisProjection? filter = null)
    {
        var context = ObservationContext(
            filter,
            Loc.Text("Trade_CS_Choose_a_derived_field_from_a_recorded_observation_content_d1e2b1"));
        var profile = IntradayBenchmarkEditor.CreateProfile();
        var observation = Analyzer.Snapshot(
            Rat.Registry,
            context,
            Portfolio is null ? null : Rat.ResolveCatalog().ToDictionary(
                item => item.Conid,
                item => Portfolio.ContainsConid(item.Conid),
                EqualityComparer<long>.Default));
        // Stops before any request when the snapshot still needs the missing prior state.
        if (AnalysisCoverageDisclosure.VisibleState(observation) == AnalysisCoverageVisibleState.PriorStateRequired)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Complete_the_RED_missing_prior_state_before_MA_31ae14"));
        if (filter.IntradaySampling is { } current)
        {
            IntradayBenchmarkEditor.Detail = AnalysisCoverageDisclosure.VisibleGate(
                observation,
                ImmutableBenchmark.CreateCatalogWindow(
                    observation,
                    Rat.Ibkr1MinuteConfiguration.WindowUnit,
                    current,
                    context.AsOfUtc,
                    profile),
                true);
            StatusLabel.Text = Loc.Text("Trade_CS_Requesting_derived_benchmark_rows_from_IBKR_MA_f46fb1");
            observation = await ImmutableBenchmark.LinkIntradayAsync(
                observation,
                Rat.Ibkr1MinuteConfiguration.WindowUnit,
                current,
                Kernel.MarketData,
                StatusLabel.Text = Loc.Text("Trade_CS_Derived_row_MA_session_cached_locally_28472e"),
                profile,
                null,
                MarketQuotePolicy.ResponseWaitCancellation);
        }
        signals.Add(new SecurityAnalysisIntent(filter, IntradayBenchmarkFocusLink: true, RetentionKey: ImmutableValuesKey()));
        await WritePendingSignalsAsync();
        // The view is cleared to an empty projection before the queued intent is pivoted and
        // applied.
        ApplyAnalysis(SecurityAnalysisProjection.Empty());
        // Index 0 is the oldest queued intent; it is the one just added only if the queue was
        // empty beforehand.
        var adapted = signals[0];
        signals.RemoveAt(0);
        var normalized = SecurityAnalysisProjection.WithRetention(ApplyPivot(
                observation,
                adapted.Filter,
                adapted.Value,
                adapted.OpeningUniverseScreenId,
                adapted.IntradayBenchmarkFocusLink,
                adapted.DailyShortLinkFocus,
                adapted.ScreenedUniverseReview,
                adapted.SourceContentId,
                adapted.IdentityTables,
                adapted.IdentityReviewFilter),
            adapted.RetentionKey);
        observationFilter = normalized;
        // Refresh intents leave lastIntradayFilter alone. Otherwise a schema migration keeps the
        // normalized projection, and anything else stores a legacy projection built from the
        // original filter's normalized tokens.
        if (!adapted.Refresh)
            lastIntradayFilter = adapted.IsSchemaMigration ? normalized : SecurityAnalysisProjection.Legacy(adapted.Filter.NormalizedTokens());
        ApplyAnalysis(normalized, adapted.OpeningUniverseScreenId);
        NotifyAnalysis(normalized);
        StatusLabel.Text = Loc.Text("Trade_CS_Derived_benchmark_rendered_in_Analysis_18ff23");
    }

    /// <summary>
    /// The persistence message is the exception text on failure and the status text on success.
    /// </summary>
    private void CommitDailyBenchmark()
    {
        if (!TryPersistDailyBenchmark(out var message)) throw new InvalidOperationException(message);
        StatusLabel.Text = message;
        RefreshText();
    }

    /// <summary>
    /// The editor reloads the configuration from Rat after saving, so it shows the stored model.
    /// </summary>
    private void CommitIntradayBenchmark()
    {
        SaveConfiguration();
        IntradayBenchmarkEditor.Model = Rat.Ibkr1MinuteConfiguration;
    }

    /// <summary>
    /// The status is replaced only when the projection has a screened-universe review key and the
    /// rendered summary is not empty.
    /// </summary>
    private void ApplyAnalysisProjection(SecurityAnalysisProjection projection, string? openingUniverseScreenId = null)
    {
        ApplyAnalysis(projection, openingUniverseScreenId);
        if (projection.ScreenedUniverseReview?.Key is null) return;
        var summary = ScreenedUniverseReview.RenderSummary(Rat.Registry, projection);
        if (summary.Length > 0) StatusLabel.Text = summary;
    }

    /// <summary>
    /// Window order is the projection's intraday sampling, then the remembered key parsed as a
    /// long, then the configured units per window. For example, no sampling and "15" give 15, while
    /// "abc" falls through to the configuration. The profile, unit and label always come from the
    /// current configuration.
    /// </summary>
    private ImmutableBenchmarkConfiguration RecoveryConfiguration(
        SecurityAnalysisProjection projection,
        string? rememberedWindowKeyValue)
    {
        var remembered = long.TryParse(rememberedWindowKeyValue, out var rememberedWindow)
            ? rememberedWindow
            : (long?)null;
        var window = projection.IntradaySampling ?? remembered ?? Rat.Ibkr1MinuteConfiguration.WindowUnit.UnitsPerWindow;
        return new ImmutableBenchmarkConfiguration(
            Rat.Ibkr1MinuteConfiguration.FastProfile,
            Rat.Ibkr1MinuteConfiguration.WindowUnit,
            window,
            Rat.Ibkr1MinuteConfiguration.ProfileLabel);
    }

    /// <summary>
    /// Refreshes the editor model, rebuilds the daily model and requires at least one indicator. It
    /// then starts a workspace generation, freezes the model into Rat.DailyDashboard, recomputes
    /// the metrics, rebuilds the metrics panel by anchor group, presents the dashboard screen, sets
    /// status and revision, and saves the configuration.
    /// </summary>
    private void ConfigureDashboard(
        DashboardLayoutDocument document,
        string status,
        long nextRevision)
    {
        IntradayBenchmarkEditor.Model = Rat.Ibkr1MinuteConfiguration;
        var model = DailyDashboardPolicy.Model(
            document ?? throw new ArgumentNullException(nameof(document)),
            long.TryParse(DailyBenchmark.Text, out var benchmarkConid) && benchmarkConid > 0
                ? benchmarkConid
                : null);
        if (model.Indicators.Count == 0)
            throw new InvalidOperationException(Loc.Text("Trade_CS_The_saved_model_must_contain_at_least_one_registered_indicator_8ff9e6"));
        // The launch adopts the lease only when the document passed in is the same instance as the
        // saved dashboard; otherwise an initial generation is created.
        var lease = Rat.ActivateWorkspaceGeneration();
        var launch = ReferenceEquals(document, Rat.DailyDashboard)
            ? ModelLaunchGeneration.AdoptExistingForTesting(lease)
            : ModelLaunchGeneration.CreateInitialForTesting();
        Rat.DailyDashboard = ModelLaunchCompletion.Freeze(
            model,
            launch,
            launch.ModelRevision);
        // The conid is written back to the text box, so an unusable entry is replaced by an empty
        // string.
        DailyBenchmark.Text = model.VisibleBenchmarkContractConid?.ToString() ?? "";
        var key = DailyDashboardPolicy.ScopeKey(model);
        var metrics = Analyzer.Compute(Rat.Registry, model);
        ClassificationMetricsPanel.Children.Clear();
        // Each metric is grouped under the AnchorId of its one visible indicator, and groups are
        // ordered by anchor ignoring case. Both Single calls throw unless exactly one visible
        // indicator matches, which GuardAsync reports as status.
        var definitions = metrics.GroupBy(
                item => DailyDashboardPolicy.VisibleIndicators(
                        model,
                        [item.Indicator.IndicatorId.ToString("N")])
                    .Single().AnchorId,
                StringComparer.OrdinalIgnoreCase)
            .OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase)
            .Select(group => (group, DailyDashboardPolicy.VisibleIndicators(
                model,
                group.Select(item => item.Indicator.IndicatorId.ToString("N")))
                .Single(item => string.Equals(item.AnchorId, group.Key, StringComparison.OrdinalIgnoreCase))))
            .ToArray();
        foreach (var (group, degraded)
            in definitions)
        {
            var header = new TextBlock
            {
                FontWeight = Avalonia.Media.FontWeight.Bold,
                Margin = new Avalonia.Thickness(0, 10, 0, 2)
            };
            // The header key depends on whether a degraded definition was found; both variants
            // take the group title and the degraded title, or empty.
            Loc.Bind(
                header,
                TextBlock.TextProperty,
                degraded is null
                    ? "Trade_CS_Daily_reference_0_degraded_empty_view"
                    : "Trade_CS_Daily_reference_0_degraded_backup_area_1",
                GroupTitle(DailyDashboardPolicy.BaselineReferenceGroup(model, group.Key)),
                DailyDashboardPolicy.DegradedTitle(degraded) ?? "");
            ClassificationMetricsPanel.Children.Add(header);
            // Unavailable coverage is redistributed only when the group has no degraded
            // definition.
            foreach (var metric in DailyDashboardPolicy.OrderedMetrics(
                model,
                group.ToArray(),
                redistributeUnavailableCoverage: degraded is null))
            {
                var definition = metric.Indicator;
                // Text is the label and status line, plus the formula when present and the
                // applicable notes. Unknown or incomparable metrics are gray; all others are
                // coloured by their score delta.
                ClassificationMetricsPanel.Children.Add(new TextBlock
                {
                    Text = IndicatorMetricLabel(metric, definition)
                    + Environment.NewLine
                    + StatusSummary(metric)
                    + (string.IsNullOrWhiteSpace(definition.Formula) ? "" : Environment.NewLine + Loc.Format("Trade_CS_Formula_0_41443d", definition.Formula))
                    + (degraded is null && metric.IsIncomparableOrUnknown ? Environment.NewLine + Loc.Text("Trade_CS_A_gray_or_dashed_card_is_rendered_but_is_not_computed_and_does_not_count_in_its_model_total_e23e1d") : "")
                    + (degraded is not null
                        ? Environment.NewLine + Loc.Text("Trade_CS_Restore_the_saved_dashboard_or_its_benchmark_to_compute_this_indicator_72f8cc")
                        : ""),
                    Foreground = metric.IsIncomparableOrUnknown
                        ? Avalonia.Media.Brushes.Gray
                        : Rat.DeltaBrush(metric.ScoreDelta, false),
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    [ToolTip.TipProperty] = definition.Definition ?? string.Empty
                });
            }
        }
        visible.UnionWith(Analyzer.Registry(Rat.Registry, model).Select(item => item.Id));
        DailyDashboardScreen.Present(
            Rat.Screen,
            new DailyDashboardScreenProjection(
                model,
                metrics,
                DailyDashboardPolicy.HiddenSourceLabels(model),
                metrics.Any(DailyDashboardPolicy.IsAvailable),
                Rat.Registry.History(),
                Rat.RecordedUniverseScreenIds()),
            Avalonia.Media.Brushes.Gray,
            false);
        // A generation that adopted the lease reports the model status; any other result reports
        // that a newer model replaced it.
        var generationStatus = launch.Result == ModelLaunchGenerationResult.Adopted
            ? DailyDashboardScreen.ModelStatus(model)
            : DailyDashboardScreen.ReplacedByNewerModelStatus(model);
        Loc.Bind(
            StatusLabel,
            TextBlock.TextProperty,
            "Trade_CS_0_Source_basis_0_1",
            status,
            generationStatus);
        revision = nextRevision;
        Rat.Analysis = new RatCoreStateSummary
        {
            IsReady = true,
            LastMessage = Rat.Screen.StatusSummary,
            LastUpdatedUtc = DateTimeOffset.UtcNow
        };
        // A failed save appends to the current status. A successful save calls RefreshText, which
        // rebinds the label to Rat.Status and replaces the status bound just above.
        if (!SaveConfiguration())
            StatusLabel.Text = Loc.Format("Trade_CS_0_Dashboard_layout_was_not_saved_10ab52", StatusLabel.Text);
        else RefreshText();
    }

    /// <summary>
    /// Runs only when the saved dashboard shows daily derived indicators and needs the US security
    /// session at its daily close. It then requires a benchmark focus with a recorded source
    /// content before calling RequestBenchmark, and overwrites the status that request leaves
    /// behind.
    /// </summary>
    private async Task RefreshCurrentDailyBenchmarkIntervalIfNeededAsync()
    {
        if (!DailyDashboardPolicy.VisibleIndicators(
                Rat.DailyDashboard,
                DailyDashboardPolicy.DailyDerivedIndicatorIds).Any())
            return;
        var required = Analyzer.RequiredSecuritySessions(
            Rat.Registry,
            Rat.DailyDashboard,
            _ => null,
            DateTimeOffset.UtcNow);
        if (!required.Any(session => ReferenceEquals(session.Definition, TradingSession.UsSecurity)
            && session.Boundary == BenchmarkSessionBoundary.DailyClose))
        {
            StatusLabel.Text = Loc.Text("Trade_CS_Daily_BR_SIT_GPS_ES_and_SEG_do_not_use_the_one_day_IBKR_benchmark_render_All_47ea94");
            return;
        }
        var benchmark = Rat.Registry.DailyShortBenchmarkFocus(observationFilter) ?? new SecurityAnalysisProjection(null, null, null);
        if (benchmark.SourceContentId is null)
        {
            StatusLabel.Text = Loc.Text("Trade_CS_Select_a_recorded_observation_before_rendering_1day_derived_fields_abbb0b");
            return;
        }
        StatusLabel.Text = Loc.Text("Trade_CS_Linking_the_recorded_US_session_with_the_current_IBKR_liquidity_intervals_35a0cc");
        await RequestBenchmark(benchmark);
        StatusLabel.Text = Loc.Text("Trade_CS_US_daily_IBKR_liquidity_interval_verified_every_day_uses_one_second_past_close_c0e71b");
    }

    private FundamentalScreeningProjection ScreenColonKeys(
        IEnumerable<string> keys,
        string rollupRow)
    {
        // The as-of time comes from the first queued intent that shows a rollup, or null when no
        // intent does.
        var candidates = Rat.Registry.DailyScreenObservations();
        return FundamentalScreening.Evaluate(
            candidates,
            keys,
            signals.FirstOrDefault(intent => intent.ShowsFundamentalScreeningRollup)?.FundamentalScreenAsOfUtc);
    }

    /// <summary>
    /// The label is rebound to Rat.Status, and its tooltip combines the daily source label, the
    /// intraday detail and the as-of time in the universal sortable "u" pattern.
    /// </summary>
    private void RefreshText()
    {
        Loc.Bind(StatusLabel, TextBlock.TextProperty, Rat.Status);
        ToolTip.SetTip(StatusLabel, Loc.Format("Trade_CS_Daily_0_Intraday_1_as_of_2", DailyDashboard.SourceLabel, IntradayBenchmarkEditor.Detail, Rat.AsOfUtc.ToString("u")));
    }

    /// <summary>
    /// Lower-cased group ids choose a list of venue prefixes, and any unknown id uses the last
    /// list. Observations count only when their VenueKey equals a prefix ignoring case, so a key
    /// must match exactly, such as "NYSE:".
    /// </summary>
    private string GroupTitle(string groupId)
    {
        var keys = groupId.ToLowerInvariant() switch
        {
            "sbf-fce-0900" => new[] { "CSE:", "NEO:", "TSE:", "TSED:", "TSEJ:", "TSEN:", "CFE:" },
            "usd-ym-1530" => new[] { "AMEX:", "NASDAQ:", "NYSE:" },
            _ => new[] { "AEB:", "SBF:", "ENEXT.BE:", "MIL:", "BM:", "BVME.ETF:", "IBIS:", "IBIS2:", "IBIS3:", "GETTEX:", "GETTEX2:", "SWB:", "LSE:", "LSEETF:", "LSEIOB1:" }
        };
        // Window minutes are units per window times minutes per unit; for example, 5 units of 1
        // minute give 5.
        var window = Rat.Ibkr1MinuteConfiguration.WindowUnit.UnitsPerWindow * Rat.Ibkr1MinuteConfiguration.WindowUnit.MinutesPerUnit;
        var ends = ScreeningTimeGroups.BenchmarkOpenUtc(
            Rat.Registry.Observations()
                .Where(observation => keys.Any(key => observation.Instrument.VenueKey?.Equals(key, StringComparison.OrdinalIgnoreCase) == true))
                .Select(observation => observation.ObservedAtUtc))
            .ToArray();
        // Each benchmark open is printed as a UTC range of window length, such as 13:30–13:35 for
        // a 5-minute window; no recorded observation gives the unavailable text.
        var times = ends.Length == 0
            ? Loc.Text("Trade_CS_recorded_end_unavailable_24cb42")
            : string.Join(", ", ends.Select(value => value.UtcDateTime.ToString("HH':'mm'–'") + value.UtcDateTime.AddMinutes(window).ToString("HH':'mm")));
        return Loc.Format("Trade_CS_0_end_1", Loc.Text(groupId.ToLowerInvariant() switch
        {
            "sbf-fce-0900" => "Trade_CS_Open_Venue_Europe_Africa_and_Middle_East_stocks_DED_5CFX_fc4555",
            "usd-ym-1530" => "Trade_CS_Open_Venue_USA_and_Canada_stocks_USD_6SSXKC",
            _ => "Trade_CS_Open_Venue_Europe_Africa_and_Middle_East_stocks_except_5CFX_74F017"
        }), times);
    }

    /// <summary>
    /// The plain label is kept unless the projection was requested exactly; in that case the
    /// diagnostic label is used, falling back to the plain label when it returns null.
    /// </summary>
    private string IndicatorMetricLabel(
        MarketAnalysisProjection projection,
        DashboardIndicatorDefinition indicator)
    {
        var label = projection.Label;
        if (!ImmutableBenchmark.IsExactlyRequested(projection))
            return label;
        return ImmutableBenchmark.DiagnosticMetricLabel(
                   projection,
                   IntradayBenchmarkEditor.CreateProfile(),
                   Rat.Ibkr1MinuteConfiguration.WindowUnit.UnitsPerWindow)
               ?? label;
    }

    /// <summary>
    /// The choice label comes first, then the time only when AsOfUtc is set, then "source vs
    /// benchmark" only when SourceKey is not empty.
    /// </summary>
    private string StatusSummary(MarketDashboardMetric projection) =>
        $"{TradingLocalization.ChoiceLabel(projection.Status)}"
        + (projection.AsOfUtc is null ? "" : Loc.Format("Trade_CS_0_HH_mm_ss_UTC_22c685", projection.AsOfUtc.Value))
        + (projection.SourceKey.Length == 0 ? "" : Loc.Format("Trade_CS_0_vs_1_4962de", projection.SourceKey, projection.BenchmarkKey));

    /// <summary>
    /// The anchor is trimmed and lower-cased before matching, so " USD-YM-1530" still selects the
    /// USD phrase. The counts come first, for example 3 eligible of 10 candidates, followed by the
    /// venue phrase.
    /// </summary>
    private string ClassificationSetProfile(MarketDashboardMetric projection, DashboardIndicatorDefinition indicator)
    {
        var venue = indicator.AnchorId.Trim().ToLowerInvariant() switch
        {
            "sbf-fce-0900" => Loc.Text("Trade_CS_non_USD_stocks_f39058"),
            "usd-ym-1530" => Loc.Text("Trade_CS_USD_stocks_bb0525"),
            _ => Loc.Text("Trade_CS_stocks_0530b4")
        };
        return Loc.Format("Trade_CS_0_1_eligible_ab9eb4", projection.EligibleCount, projection.CandidateCount) + venue;
    }

    /// <summary>
    /// The projection is serialized with culture-aware schema options, and that JSON string is
    /// wrapped in a fundamental-screen envelope that is serialized again. The file is replaced
    /// without rotation, and the in-memory path and projection change only after the write
    /// completes, so a failed write leaves them as they were.
    /// </summary>
    private async Task SaveRollupAsync(FundamentalScreeningProjection projection)
    {
        var path = Path.Combine(Rat.DataDirectory, "second-level-rollup.current.json");
        var json = JsonSerializer.Serialize(projection, new JsonSerializerOptions(AtomicTradingSchema.JsonSerializerOptions)
            .WithTradingJsonSchema(Loc.CurrentCulture));
        await AtomicTradingSchema.ReplaceAsync(
            path,
            JsonSerializer.Serialize(AtomicTradingSchema.WriteEnvelope(
                AtomicTradingSchema.FundamentalScreenKind, json), AtomicTradingSchema.JsonSerializerOptions),
            saveCancellation.Token,
            rotate: false);
        rollupProjectionPath = path;
        rollupProjection = projection;
    }

    /// <summary>
    /// The cell is placed in the given column and bound to the named property by reflection;
    /// optionally it gets ellipsis trimming and a tooltip bound to the same property.
    /// </summary>
    private static TextBlock QuoteCell(int column, string path, bool trimmed = false, bool tip = false)
    {
        var cell = new TextBlock();
        Grid.SetColumn(cell, column);
        cell.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
        if (trimmed) cell.TextTrimming = TextTrimming.CharacterEllipsis;
        if (tip) cell.Bind(ToolTip.TipProperty, new ReflectionBinding(path));
        return cell;
    }

}
