/*
 * Lets the user work out a return for one currency segment of an equity report, or reopen a saved
 * study, and then export it. SetEquity splits the report's points into currency/segment periods.
 * The user picks a period, declares external flows inside it and confirms the list is complete,
 * then Calculate builds the report off the UI thread. Any edit clears the current result, and
 * Export is enabled only while a result exists. Every async action goes through Work, which runs
 * one operation at a time and shares a cancellation source that closing the window cancels.
 */
namespace DorneRa.Desktop;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Globalization;

public partial class PortfolioPerformanceWindow : Window
{
    /// <summary>
    /// Flows declared for the selected period; cleared when the period changes, replaced when a
    /// study is opened, and copied into the declaration on Calculate.
    /// </summary>
    private readonly List<PortfolioExternalFlow> _flows = [];
    /// <summary>
    /// Starts with the constructor's protected files and gains each study path opened; the whole
    /// list is passed to ExportAsync.
    /// </summary>
    private readonly List<string> _openedPaths = [];
    private readonly string? _protectedDirectory;
    private PortfolioEquityReport? _equity;
    /// <summary>
    /// Latest calculated or opened report; Invalidate resets it to null, which disables Export.
    /// </summary>
    private PortfolioPerformanceReport? _study;
    /// <summary>
    /// Non-null only while Work is running, so a second action is ignored until the first finishes.
    /// </summary>
    private CancellationTokenSource? _operation;
    /// <summary>
    /// _closed stops async continuations from touching the UI after close; _rendering mutes change
    /// handlers while code fills the controls.
    /// </summary>
    private bool _closed, _rendering;

    public PortfolioPerformanceWindow()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        // Cancelling on close lets a running calculation, read or export stop early instead of
        // finishing for a window that is gone.
        Closed += (_, _) => { _closed = true; _operation?.Cancel(); };
        // Editing any of the four boxes clears the completeness tick and the result, so the user
        // must confirm again.
        foreach (var input in new[] { EvidenceInput, TimeInput, AmountInput, ReferenceInput })
            input.PropertyChanged += (_, args) => { if (args.Property == TextBox.TextProperty) EditChanged(); };
        SetBusy(false);
    }

    public PortfolioPerformanceWindow(PortfolioEquityReport? equity, IReadOnlyList<string>? protectedFiles = null, string? protectedDirectory = null)
        : this()
    {
        _openedPaths.AddRange(protectedFiles ?? []);
        _protectedDirectory = protectedDirectory;
        // With no equity the editor stays disabled and only Open is usable.
        if (equity != null) SetEquity(equity);
    }

    private void SetEquity(PortfolioEquityReport equity)
    {
        _equity = equity;
        Loc.Bind(SourceLabel, TextBlock.TextProperty, "Trade_CS_0_1_2_3_N0_observations_retained_32435f", equity.Account, equity.Connection, equity.SourceRecordingId, equity.Points.Count);
        // Drops BASE points and groups by currency and segment, keeping a group only when its
        // first point's receipt time is earlier than its last's, in list order. Example: receipts
        // 10:00, 10:05, 10:05 give a period from 10:00 to 10:05; two receipts both at 10:00 give
        // none.
        var periods = equity.Points
            .Where(point => point.Currency != "BASE")
            .GroupBy(point => (point.Currency, point.Segment))
            .Where(group => group.Count() >= 2 && group.First().ValueReceivedAtUtc < group.Last().ValueReceivedAtUtc)
            .Select(group => new Period(group.Key.Item1, group.Key.Item2, group.First().ValueReceivedAtUtc, group.Last().ValueReceivedAtUtc))
            .ToArray();
        PeriodInput.ItemsSource = periods;
        // Selects the last period; with no periods this is -1, which leaves nothing selected and
        // Calculate disabled.
        PeriodInput.SelectedIndex = periods.Length - 1;
        // Keeps the busy state, because SetEquity also runs inside Work when a study is opened.
        SetBusy(_operation != null);
        if (periods.Length == 0)
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_No_eligible_segment_Two_distinct_receipt_times_be2b1b");
    }

    private string PeriodText()
    {
        return PeriodInput.SelectedItem is Period period
            ? Loc.Format("Trade_CS_Flows_strictly_after_0_O_up_to_and_including_1_3d8233", period.Start, period.End)
            : Loc.Text("Trade_CS_No_eligible_period_9f8b12");
    }

    /// <summary>
    /// Flows are tied to one period, so changing it drops them, clears the inputs and prefills the
    /// time with the new period's end.
    /// </summary>
    private void PeriodChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_rendering) return;
        _flows.Clear();
        RefreshFlows();
        CompleteInput.IsChecked = false;
        EvidenceInput.Text = "";
        TimeInput.Text = PeriodInput.SelectedItem is Period period ? period.End.UtcDateTime.ToString("O", CultureInfo.InvariantCulture) : "";
        AmountInput.Text = ReferenceInput.Text = "";
        Loc.BindExpression(PeriodLabel, TextBlock.TextProperty, () =>
            PeriodInput.SelectedItem is not Period p
                ? Loc.Text("Trade_CS_No_eligible_period_9f8b12")
                : Loc.Format("Trade_CS_Flows_strictly_after_0_O_up_to_and_including_1_3d8233", p.Start, p.End));
        Invalidate();
    }

    private void EditChanged()
    {
        if (_rendering) return;
        CompleteInput.IsChecked = false;
        Invalidate();
    }

    private void CompletenessChanged(object? sender, RoutedEventArgs e)
    {
        if (!_rendering) Invalidate();
    }

    /// <summary>
    /// Returns early if the controls do not exist yet, since text-change handlers can fire before
    /// the result controls are ready.
    /// </summary>
    private void Invalidate()
    {
        _study = null;
        if (ExportButton == null || ResultLabel == null || WeightsLabel == null) return;
        ExportButton.IsEnabled = false;
        Loc.Bind(ResultLabel, TextBlock.TextProperty, "Trade_CS_No_current_estimate_Calculate_after_completing_03e188");
        WeightsLabel.Text = "";
    }

    private void RefreshFlows() => FlowsList.ItemsSource = _flows.Select(flow => new FlowRow(flow)).ToArray();

    private void AddFlow(object? sender, RoutedEventArgs e)
    {
        if (PeriodInput.SelectedItem is not Period period) return;
        var text = TimeInput.Text?.Trim() ?? "";
        // The time must end in Z and fall after Start, up to and including End. With a period of
        // 10:00 to 10:05, 10:00Z is rejected and 10:05Z is accepted.
        if (!text.EndsWith('Z') || !DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var effective)
            || effective <= period.Start || effective > period.End)
        {
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Enter_a_UTC_timestamp_ending_in_Z_strictly_aft_af32c4");
            return;
        }
        // Only a leading sign and a decimal point are allowed, so "1,000" and "1e3" fail; zero and
        // a blank reference are rejected too.
        if (!decimal.TryParse(AmountInput.Text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var amount) || amount == 0 || string.IsNullOrWhiteSpace(ReferenceInput.Text))
        {
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Enter_a_nonzero_signed_amount_decimal_point_an_106be5");
            return;
        }
        // Each flow gets a new id of 32 hex digits; the time, amount and trimmed reference come
        // from the checked inputs.
        _flows.Add(new PortfolioExternalFlow(Guid.NewGuid().ToString("N"), effective, amount, ReferenceInput.Text.Trim()));
        RefreshFlows(); AmountInput.Text = ReferenceInput.Text = ""; CompleteInput.IsChecked = false; Invalidate();
        Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_0_N0_declared_flows_5bdf4a", _flows.Count);
    }

    private void RemoveFlow(object? sender, RoutedEventArgs e)
    {
        if (FlowsList.SelectedItem is not FlowRow row) return;
        // Removes the exact flow object the row wraps, then clears the tick and the result, as
        // adding a flow does.
        _flows.Remove(row.Flow); RefreshFlows(); CompleteInput.IsChecked = false; Invalidate();
    }

    private async void Calculate(object? sender, RoutedEventArgs e)
    {
        await Work(async token =>
        {
            Invalidate();
            var equity = _equity;
            if (equity == null || PeriodInput.SelectedItem is not Period period) throw new InvalidOperationException(Loc.Text("Trade_CS_Select_an_eligible_period_first_a78231"));
            // Text left in the amount or reference box stops the calculation, so a flow typed but
            // not added is not silently left out.
            if (!string.IsNullOrWhiteSpace(AmountInput.Text) || !string.IsNullOrWhiteSpace(ReferenceInput.Text))
                throw new InvalidOperationException(Loc.Text("Trade_CS_Add_the_pending_flow_or_clear_its_amount_and_r_c536b8"));
            // Starts from the declaration the library builds for this segment and replaces its
            // evidence, completeness flag and flows with the user's inputs.
            var declaration = PortfolioPerformance.CreateDeclaration(equity, period.Currency, period.Segment) with
            {
                EvidenceReference = EvidenceInput.Text?.Trim() ?? "",
                CompleteExternalFlowsDeclared = CompleteInput.IsChecked == true,
                Flows = _flows.ToArray()
            };
            // Build runs on the thread pool with the token; the check afterwards stops a cancelled
            // run from being shown.
            var result = await Task.Run(() => PortfolioPerformance.Build(equity, declaration, token), token);
            token.ThrowIfCancellationRequested();
            if (!_closed) ShowResult(result);
        });
    }

    private void ShowResult(PortfolioPerformanceReport study)
    {
        _study = study;
        // A null return shows as "unavailable" with no percent sign.
        Loc.BindExpression(ResultLabel, TextBlock.TextProperty, () =>
            Loc.Format("Trade_CS_Estimated_Modified_Dietz_return_0_1_f1afb6", Number(study.EstimatedReturnPercent), study.EstimatedReturnPercent == null ? "" : "%")
            + Loc.Format("Trade_CS_0_1_2_external_flows_3_482881", Number(study.BeginningValue), Number(study.EndingValue), study.Declaration.Currency, Number(study.NetExternalFlows))
            + Loc.Format("Trade_CS_Change_excluding_declared_flows_0_1_Weighted_c_2a94ec", Number(study.ChangeExcludingDeclaredFlows), study.Declaration.Currency, Number(study.WeightedCapital), study.Status));
        // Lists at most 100 weighted rows; the status line gives the full count.
        WeightsLabel.Text = string.Join("\n", study.WeightedFlows.Take(100)
            .Select(row => Loc.Format("Trade_CS_0_u_1_2_3_4_e793fb", row.Flow.EffectiveAtUtc, Number(row.Flow.Amount), Number(row.Weight), Number(row.WeightedAmount), row.Flow.Reference)));
        Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_0_N0_flows_retained_first_100_weights_shown_in_7ef062", study.WeightedFlows.Count, study.InputSha256);
    }

    private async void OpenStudy(object? sender, RoutedEventArgs e)
    {
        await Work(async token =>
        {
            var files = await StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = Loc.Text("Trade_CS_Open_complete_account_performance_study_e638d3"),
                AllowMultiple = false
            });
            if (files.Count == 0 || _closed) return;
            // A picked item that is not a local file throws an IOException, and Work shows its
            // message.
            var path = files[0].TryGetLocalPath() ?? throw new IOException(Loc.Text("Trade_CS_Select_a_local_study_file_44d26c"));
            await OpenPathAsync(path, token);
        });
    }

    private async Task OpenPathAsync(string path, CancellationToken token)
    {
        // The file is opened and checked by ReadVerifiedAsync on a background thread; any failure
        // reaches Work's catch.
        var study = await Task.Run(async () =>
        {
            await using var stream = File.OpenRead(path);
            return await PortfolioPerformance.ReadVerifiedAsync(stream, token);
        }, token);
        token.ThrowIfCancellationRequested();
        if (_closed) return;
        // Muting the handlers stops SetEquity, the period selection and the text assignments from
        // clearing the loaded flows and result.
        _rendering = true;
        try
        {
            SetEquity(study.Equity);
            // Single throws if no period matches the study's currency and segment, so a study
            // whose equity gives no such period is not shown.
            PeriodInput.SelectedItem = ((IEnumerable<Period>)PeriodInput.ItemsSource!).Single(p =>
                p.Currency == study.Declaration.Currency && p.Segment == study.Declaration.Segment);
            // Shows the interval from the study's declaration instead of the period worked out
            // from the equity points.
            Loc.Bind(PeriodLabel, TextBlock.TextProperty, "Trade_CS_Declared_receipt_interval_0_O_1_O_7a137f", study.Declaration.StartUtc, study.Declaration.EndUtc);
            _flows.Clear(); _flows.AddRange(study.Declaration.Flows); RefreshFlows();
            EvidenceInput.Text = study.Declaration.EvidenceReference;
            CompleteInput.IsChecked = study.Declaration.CompleteExternalFlowsDeclared;
            TimeInput.Text = study.Declaration.EndUtc.UtcDateTime.ToString("O", CultureInfo.InvariantCulture);
            AmountInput.Text = ReferenceInput.Text = "";
            // The opened path is added so the export receives it with the other opened paths.
            _openedPaths.Add(path);
            ShowResult(study);
        }
        finally { _rendering = false; }
    }

    private async void ExportStudy(object? sender, RoutedEventArgs e)
    {
        await Work(async token =>
        {
            if (_study == null) return;
            var file = await StorageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = Loc.Text("Trade_CS_Export_complete_account_performance_study_98bc69"),
                SuggestedFileName = "dornera-account-performance.json",
                DefaultExtension = "json"
            });
            if (file == null || _closed) return;
            await ExportPathAsync(file.TryGetLocalPath() ?? throw new IOException(Loc.Text("Trade_CS_Select_a_local_destination_4713b4")), token);
        });
    }

    private async Task ExportPathAsync(string path, CancellationToken token)
    {
        var study = _study ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Calculate_or_open_a_verified_study_first_06a2a6"));
        // Passes the opened paths, the protected directory and a true flag with the study; the
        // success message appears only if this completes.
        await PortfolioPerformanceFile.ExportAsync(path, study, _openedPaths, true, token, _protectedDirectory);
        if (!_closed) Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Complete_study_published_and_verified_All_obse_c27ee6");
    }

    private void Cancel(object? sender, RoutedEventArgs e) => _operation?.Cancel();

    /// <summary>
    /// One operation at a time: a call made while another runs returns at once. Cancellation and
    /// other errors become a status message, and the finally block clears the operation and
    /// restores the buttons.
    /// </summary>
    private async Task Work(Func<CancellationToken, Task> action)
    {
        if (_operation != null) return;
        using var source = new CancellationTokenSource();
        try
        {
            _operation = source;
            SetBusy(true);
            await action(source.Token);
        }
        catch (OperationCanceledException) { if (!_closed) Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Operation_cancelled_no_partial_result_publishe_2a6e69"); }
        catch (Exception ex) { if (!_closed) Loc.BindDisplay(StatusLabel, TextBlock.TextProperty, ex.Message); }
        finally { _operation = null; if (!_closed) SetBusy(false); }
    }

    /// <summary>
    /// Open turns off while busy; the editor also needs equity, Calculate needs a selected period,
    /// and Export needs a current result.
    /// </summary>
    private void SetBusy(bool busy)
    {
        OpenButton.IsEnabled = !busy; EditorPanel.IsEnabled = !busy && _equity != null;
        CalculateButton.IsEnabled = !busy && PeriodInput.SelectedItem is Period; ExportButton.IsEnabled = !busy && _study != null;
        CancelButton.IsEnabled = busy;
    }

    private sealed record Period(string Currency, int Segment, DateTimeOffset Start, DateTimeOffset End)
    {
        public override string ToString() => Loc.Format("Trade_CS_0_segment_1_2_u_3_u_d30828", Currency, Segment, Start, End);
    }
    private sealed record FlowRow(PortfolioExternalFlow Flow)
    {
        /// <summary>
        /// Shows the amount with up to 28 decimals and no trailing zeros, using the invariant
        /// culture.
        /// </summary>
        public override string ToString() => Loc.Format("Trade_CS_0_u_1_2_740303", Flow.EffectiveAtUtc, Flow.Amount.ToString("0.############################", CultureInfo.InvariantCulture), Flow.Reference);
    }

    /// <summary>
    /// Up to eight decimals with trailing zeros dropped: 5.10 gives "5.1" and 12.345678912 gives
    /// "12.34567891"; null gives "unavailable".
    /// </summary>
    internal static string Number(decimal? value) => value?.ToString("0.########", CultureInfo.InvariantCulture) ?? "unavailable";
}
