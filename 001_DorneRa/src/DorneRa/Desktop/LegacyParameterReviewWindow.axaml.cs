/*
 * Shows a paged table of legacy parameter review rows and lets the user open child dialogs to
 * adjust screen, trade and desk window positions. Each child dialog calls back into
 * RecalculateAll, which asks an injected factory to rebuild the review with the new mappings. The
 * rebuilt review comes back through ShowDialog and replaces the current one in SetReview, which
 * rebinds the labels, returns to page zero and redraws the grid. The _closed flag, set by the
 * Closed handler, is checked after every await so that late results never touch a closed window.
 * Cancelling the parent token closes the window. The dialog closes with the trimmed preset name as
 * its result only when the current review allows creation.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class LegacyParameterReviewWindow : Window
{
    /// <summary>
    /// Current review, replaced on every SetReview and exposed through ReviewedParameters. It stays
    /// null if only the parameterless constructor ran, so handlers check it before use.
    /// </summary>
    private LegacyParameterReview _review;
    /// <summary>
    /// Original review, kept so ResetScreenPositions can restore it when only the single-screen
    /// factory exists and there is nothing to recalculate with.
    /// </summary>
    private readonly LegacyParameterReview? _initialReview;
    /// <summary>
    /// Factories of widening scope: quotes only; quotes and trades (next field); quotes, trades and
    /// desk windows (the field after). Which ones are non-null decides which review buttons the
    /// constructor enables.
    /// </summary>
    private readonly System.Func<LegacyQuoteScreenMapping, System.Threading.CancellationToken, System.Threading.Tasks.Task<LegacyParameterReview>>? _reviewFactory;
    private readonly System.Func<LegacyQuoteScreenMapping, LegacyTradeScreenMapping, System.Threading.CancellationToken, System.Threading.Tasks.Task<LegacyParameterReview>>? _combinedFactory;
    private readonly System.Func<LegacyQuoteScreenMapping, LegacyTradeScreenMapping, LegacyDeskWindowMapping, System.Threading.CancellationToken, System.Threading.Tasks.Task<LegacyParameterReview>>? _windowFactory;
    /// <summary>
    /// Each of these three fields holds a child dialog while it is open. A non-null value blocks a
    /// second copy of that dialog, and the Closed handler closes any dialog still open.
    /// </summary>
    private LegacyDeskPositionsWindow? _deskPositionsReview;
    private LegacyTradePositionsWindow? _tradePositionsReview;
    private LegacyQuotePositionsWindow? _screenPositionsReview;
    /// <summary>
    /// Passed to child dialogs and to every recalculation, so cancelling the parent aborts pending
    /// requests.
    /// </summary>
    private readonly System.Threading.CancellationToken _parentToken;
    /// <summary>
    /// Disposed in the Closed handler so the parent token no longer holds a callback into this
    /// window.
    /// </summary>
    private readonly System.Threading.CancellationTokenRegistration _parentCancellation;
    /// <summary>
    /// Set once by Closed. Code after each await checks it before touching controls or the review.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// Zero-based page index into _review.Rows.
    /// </summary>
    private int _page;
    /// <summary>
    /// Rows per page. Page 2 (index 2) covers rows 101 to 150.
    /// </summary>
    private const int PageSize = 50;

    public LegacyParameterReview? ReviewedParameters => _review;

    public LegacyParameterReviewWindow()
    {
        InitializeComponent();
        ParameterPresetNameInput.Text = DorneRa.Desktop.Localization.Loc.Text("Replay_Legacy_parameters_c295dca");
        // Grid cells hold plain strings rather than bindings, so a language change must rebuild
        // the visible page.
        ReplayLocalization.FollowLanguage(this, () => ShowPage());
        Closed += (_, _) =>
        {
            _closed = true;
            _screenPositionsReview?.Close();
            _tradePositionsReview?.Close();
            _deskPositionsReview?.Close();
            // The registration is a default value when the parameterless constructor is used.
            // Disposing a default registration does nothing.
            _parentCancellation.Dispose();
        };
        ParameterReviewScroll.ScrollChanged += (_, _) =>
        {
            // Keep the header row visible while the review rows scroll beneath it.
            foreach (var child in ParameterReviewGrid.Children.OfType<Control>().Where(child => Grid.GetRow(child) == 0))
                child.RenderTransform = new TranslateTransform(0, ParameterReviewScroll.Offset.Y);
        };
    }

    /// <summary>
    /// The buttons are enabled from which factories were supplied, then the review is shown. Only
    /// after that is the cancellation callback registered.
    /// </summary>
    public LegacyParameterReviewWindow(LegacyParameterReview review, System.Threading.CancellationToken parentToken,
        System.Func<LegacyQuoteScreenMapping, System.Threading.CancellationToken, System.Threading.Tasks.Task<LegacyParameterReview>>? reviewFactory = null,
        System.Func<LegacyQuoteScreenMapping, LegacyTradeScreenMapping, System.Threading.CancellationToken, System.Threading.Tasks.Task<LegacyParameterReview>>? combinedFactory = null,
        System.Func<LegacyQuoteScreenMapping, LegacyTradeScreenMapping, LegacyDeskWindowMapping, System.Threading.CancellationToken, System.Threading.Tasks.Task<LegacyParameterReview>>? windowFactory = null) : this()
    {
        _initialReview = review;
        _reviewFactory = reviewFactory;
        _combinedFactory = combinedFactory;
        _windowFactory = windowFactory;
        _parentToken = parentToken;
        // Screen positions can be recalculated by any factory. Trade positions need at least the
        // combined factory. Desk positions need the window factory.
        ReviewScreenPositionsButton.IsEnabled = reviewFactory is not null || combinedFactory is not null || windowFactory is not null;
        ReviewTradePositionsButton.IsEnabled = combinedFactory is not null || windowFactory is not null;
        ReviewDeskPositionsButton.IsEnabled = windowFactory is not null;
        SetReview(review);
        // The token callback may run on another thread, so closing is posted to the UI thread. The
        // _closed check skips Close when the window already closed before the posted action ran.
        _parentCancellation = parentToken.Register(() => Avalonia.Threading.Dispatcher.UIThread.Post(() => { if (!_closed) Close(); }));
    }

    /// <summary>
    /// Each label binding captures this review instance, so the labels re-evaluate on language
    /// changes but keep showing this review until SetReview runs again. The status message is
    /// chosen in order: CanCreate, then more than 500 instruments, then invalid rows, then nothing
    /// mapped. For example, a review with 600 instruments and 3 invalid rows shows the
    /// 500-instrument message.
    /// </summary>
    private void SetReview(LegacyParameterReview review)
    {
        _review = review;
        DorneRa.Desktop.Localization.Loc.BindExpression(ParameterSummaryLabel, TextBlock.TextProperty, () => DorneRa.Desktop.Localization.Loc.Format("Replay_0_N0_source_rows_1_N0_mapped_2_N0_preserved_3_9202cf8", review.SourceRows, review.Mapped, review.Preserved, review.Invalid, review.Proposed.Instruments.Count));
        DorneRa.Desktop.Localization.Loc.BindExpression(ParameterReviewStatusLabel, TextBlock.TextProperty, () => review.CanCreate
            ? DorneRa.Desktop.Localization.Loc.Text("Replay_Review_every_mapped_and_preserved_row_Creatin_6973241")
            : review.Proposed.Instruments.Count > 500
                ? DorneRa.Desktop.Localization.Loc.Text("Replay_The_captured_desk_exceeds_the_500_instrument__cad5699")
                : review.Invalid > 0
                    ? DorneRa.Desktop.Localization.Loc.Text("Replay_Creation_blocked_Correct_invalid_source_value_dadcafc")
                    : DorneRa.Desktop.Localization.Loc.Text("Replay_No_settings_mapped_to_this_desk_The_source_ca_244e99b"));
        DorneRa.Desktop.Localization.Loc.BindExpression(ScreenMappingLabel, TextBlock.TextProperty, () => review.ScreenMapping is null
            ? DorneRa.Desktop.Localization.Loc.Text("Replay_Screen_positions_kept_in_source_until_explici_7f2a8f8")
            : DorneRa.Desktop.Localization.Loc.Text("Replay_Reviewed_screen_positions_included_in_this_pr_fa77310"));
        // Each reset button is usable only when the review currently carries that mapping.
        ResetScreenPositionsButton.IsEnabled = review.ScreenMapping is not null;
        DorneRa.Desktop.Localization.Loc.BindExpression(TradeMappingLabel, TextBlock.TextProperty, () => review.TradeScreenMapping is null
            ? DorneRa.Desktop.Localization.Loc.Text("Replay_Trade_positions_kept_in_source_until_explicit_ee45748")
            : DorneRa.Desktop.Localization.Loc.Text("Replay_Reviewed_Trade_positions_included_in_this_pro_1ce6873"));
        ResetTradePositionsButton.IsEnabled = review.TradeScreenMapping is not null;
        DorneRa.Desktop.Localization.Loc.BindExpression(DeskMappingLabel, TextBlock.TextProperty, () => review.DeskWindowMapping is null
            ? DorneRa.Desktop.Localization.Loc.Text("Replay_Other_window_positions_kept_until_explicitly__b608752")
            : DorneRa.Desktop.Localization.Loc.Text("Replay_Reviewed_screen_and_legacy_desk_window_positi_a3f08f1"));
        ResetDeskPositionsButton.IsEnabled = review.DeskWindowMapping is not null;
        // A new review may have fewer rows, so the page and scroll position start over before
        // redrawing.
        _page = 0;
        ParameterReviewScroll.Offset = default;
        ShowPage();
        // CanCreate may have changed with the new review, so the create button is re-evaluated.
        UpdateCreate();
    }

    /// <summary>
    /// Opens the quote position dialog. The guard stops a second open dialog or use after close.
    /// The recalculation lambda reads _review when it is invoked, not when the dialog is built, so
    /// it passes along whatever trade mapping is current at that moment.
    /// </summary>
    private async void ReviewScreenPositions(object? sender, RoutedEventArgs e)
    {
        if ((_reviewFactory is null && _combinedFactory is null && _windowFactory is null) || _review is null || _screenPositionsReview is not null || _closed) return;
        var dialog = new LegacyQuotePositionsWindow(_review, (mapping, token) => Recalculate(mapping, _review!.TradeScreenMapping, token), _parentToken);
        _screenPositionsReview = dialog;
        // The button stays disabled while the dialog is open. The finally block re-enables it
        // unless the window closed meanwhile.
        ReviewScreenPositionsButton.IsEnabled = false;
        try
        {
            // A null result means the dialog ended without a new review, so the current one stays.
            var updated = await dialog.ShowDialog<LegacyParameterReview?>(this);
            if (!_closed && updated is not null) SetReview(updated);
        }
        finally
        {
            _screenPositionsReview = null;
            if (!_closed) ReviewScreenPositionsButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Keeps the current desk window mapping, so screen and trade recalculations do not discard it.
    /// </summary>
    private System.Threading.Tasks.Task<LegacyParameterReview> Recalculate(LegacyQuoteScreenMapping? quotes,
        LegacyTradeScreenMapping? trades, System.Threading.CancellationToken token)
        => RecalculateAll(quotes, trades, _review?.DeskWindowMapping, token);

    /// <summary>
    /// Uses the widest factory available: the window factory, else the combined factory, else the
    /// quote-only factory. The narrower factories simply receive fewer mappings. Every caller first
    /// checks that the factory it needs exists, so the final null-forgiving call is reached only
    /// when at least the quote factory is present.
    /// </summary>
    private System.Threading.Tasks.Task<LegacyParameterReview> RecalculateAll(LegacyQuoteScreenMapping? quotes,
        LegacyTradeScreenMapping? trades, LegacyDeskWindowMapping? windows, System.Threading.CancellationToken token)
        => _windowFactory?.Invoke(quotes, trades, windows, token) ?? _combinedFactory?.Invoke(quotes, trades, token)
            ?? _reviewFactory!(quotes, token);

    /// <summary>
    /// With only the quote-only factory there is no recalculation path for a reset, so the original
    /// review is restored instead. Otherwise the review is recalculated without the screen mapping.
    /// </summary>
    private async void ResetScreenPositions(object? sender, RoutedEventArgs e)
    {
        if (_combinedFactory is null && _windowFactory is null)
        {
            if (_initialReview is not null) SetReview(_initialReview);
            return;
        }
        await ResetMappingAsync(false);
    }

    private async void ResetTradePositions(object? sender, RoutedEventArgs e) => await ResetMappingAsync(true);

    /// <summary>
    /// When trades is true, the screen mapping is kept and the trade mapping dropped. When false,
    /// it is the reverse. The desk mapping is kept by Recalculate. The whole window is disabled
    /// while the request runs, so no other action can race with it.
    /// </summary>
    private async System.Threading.Tasks.Task ResetMappingAsync(bool trades)
    {
        if ((_combinedFactory is null && _windowFactory is null) || _review is null || _closed) return;
        IsEnabled = false;
        try
        {
            var updated = await Recalculate(trades ? _review.ScreenMapping : null, trades ? null : _review.TradeScreenMapping, _parentToken);
            if (!_closed) SetReview(updated);
        }
        catch (System.OperationCanceledException) when (_closed || _parentToken.IsCancellationRequested) { }
        catch (System.Exception requestFailure)
        {
            // The failure message replaces the status text until the next SetReview rebinds it.
            if (!_closed) ReplayLocalization.BindText(ParameterReviewStatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(requestFailure.Message));
        }
        finally { if (!_closed) IsEnabled = true; }
    }

    /// <summary>
    /// Same flow as the quote dialog, except that the lambda keeps the screen mapping from _review
    /// at call time and varies the trade mapping.
    /// </summary>
    private async void ReviewTradePositions(object? sender, RoutedEventArgs e)
    {
        if ((_combinedFactory is null && _windowFactory is null) || _review is null || _tradePositionsReview is not null || _closed) return;
        var dialog = new LegacyTradePositionsWindow(_review, (mapping, token) => Recalculate(_review!.ScreenMapping, mapping, token), _parentToken);
        _tradePositionsReview = dialog;
        ReviewTradePositionsButton.IsEnabled = false;
        try
        {
            var updated = await dialog.ShowDialog<LegacyParameterReview?>(this);
            if (!_closed && updated is not null) SetReview(updated);
        }
        finally
        {
            _tradePositionsReview = null;
            if (!_closed) ReviewTradePositionsButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Needs the window factory. The local Recalc keeps the screen and trade mappings current at
    /// call time and applies the desk mapping chosen in the dialog.
    /// </summary>
    private async void ReviewDeskPositions(object? sender, RoutedEventArgs e)
    {
        if (_windowFactory is null || _review is null || _deskPositionsReview is not null || _closed) return;
        System.Threading.Tasks.Task<LegacyParameterReview> Recalc(LegacyDeskWindowMapping mapping, System.Threading.CancellationToken token)
            => RecalculateAll(_review!.ScreenMapping, _review.TradeScreenMapping, mapping, token);
        var dialog = new LegacyDeskPositionsWindow(_review, Recalc, _parentToken);
        _deskPositionsReview = dialog;
        ReviewDeskPositionsButton.IsEnabled = false;
        try
        {
            var updated = await dialog.ShowDialog<LegacyParameterReview?>(this);
            if (!_closed && updated is not null) SetReview(updated);
        }
        finally
        {
            _deskPositionsReview = null;
            if (!_closed) ReviewDeskPositionsButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Recalculates with the desk window mapping removed, keeping the screen and trade mappings.
    /// Failures and cancellation are handled the same way as in ResetMappingAsync.
    /// </summary>
    private async void ResetDeskPositions(object? sender, RoutedEventArgs e)
    {
        if (_windowFactory is null || _review is null || _closed) return;
        IsEnabled = false;
        try
        {
            var updated = await RecalculateAll(_review.ScreenMapping, _review.TradeScreenMapping, null, _parentToken);
            if (!_closed) SetReview(updated);
        }
        catch (System.OperationCanceledException) when (_closed || _parentToken.IsCancellationRequested) { }
        catch (System.Exception requestFailure)
        {
            if (!_closed) ReplayLocalization.BindText(ParameterReviewStatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(requestFailure.Message));
        }
        finally { if (!_closed) IsEnabled = true; }
    }

    /// <summary>
    /// Rebuilds the whole grid on every call: eight fixed-width columns, an auto-height header in
    /// row 0, then one auto-height row per entry on the current page.
    /// </summary>
    private void ShowPage()
    {
        if (_review is null) return;
        ParameterReviewGrid.Children.Clear();
        ParameterReviewGrid.ColumnDefinitions.Clear();
        ParameterReviewGrid.RowDefinitions.Clear();
        foreach (var width in new[] { 45, 80, 230, 110, 220, 100, 100, 360 })
            ParameterReviewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
        ParameterReviewGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        void AddCell(int row, int column, string text, bool header = false)
        {
            var cell = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(5, 8), FontWeight = header ? FontWeight.SemiBold : FontWeight.Normal };
            // The tooltip shows up to 4000 characters and the cell up to 512, each followed by an
            // ellipsis when cut. A 600-character value shows 512 characters plus the ellipsis in
            // the cell and the full text in the tooltip.
            ToolTip.SetTip(cell, text.Length > 4000 ? string.Concat(text.AsSpan(0, 4000), "…") : text);
            cell.Text = text.Length > 512 ? string.Concat(text.AsSpan(0, 512), "…") : text;
            Control control = cell;
            if (header)
            {
                cell.Margin = default;
                control = new Border { Child = cell, Padding = new Thickness(5, 8), Background = Background, ZIndex = 1 };
            }
            Grid.SetRow(control, row);
            Grid.SetColumn(control, column);
            ParameterReviewGrid.Children.Add(control);
        }
        string[] headers = { "#", DorneRa.Desktop.Localization.Loc.Text("Replay_Review_e29a79f"), DorneRa.Desktop.Localization.Loc.Text("Replay_Source_parameter_4cf54d2"), DorneRa.Desktop.Localization.Loc.Text("Replay_Source_value_5038212"), DorneRa.Desktop.Localization.Loc.Text("Replay_Target_setting_af081c3"), DorneRa.Desktop.Localization.Loc.Text("Replay_Captured_e3d85d3"), DorneRa.Desktop.Localization.Loc.Text("Replay_Proposed_70cbd1d"), DorneRa.Desktop.Localization.Loc.Text("Replay_Reason_f219cc0") };
        for (var column = 0; column < headers.Length; column++) AddCell(0, column, headers[column], true);
        // Page index 1 skips 50 rows and takes the next 50. The last page may hold fewer.
        var entries = _review.Rows.Skip(_page * PageSize).Take(PageSize).ToArray();
        for (var row = 0; row < entries.Length; row++)
        {
            var entry = entries[row];
            ParameterReviewGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            // The order of values must match the headers array, column by column.
            string[] values = { entry.Row.ToString(), ReplayLocalization.Choice(entry.Disposition), entry.Parameter, entry.SourceValue, DescribeTarget(_review.Proposed, entry.Target), DescribeValue(entry.Before), DescribeValue(entry.After), ReplayLocalization.Text(entry.Note) };
            for (var column = 0; column < values.Length; column++) AddCell(row + 1, column, values[column]);
            // Replaces the tooltip on the Review cell of this row with the raw note, found by
            // scanning the children for row + 1, column 1.
            ToolTip.SetTip(System.Linq.Enumerable.First(ParameterReviewGrid.Children.OfType<Control>(), child => Grid.GetRow(child) == row + 1 && Grid.GetColumn(child) == 1), entry.Note);
        }
        // The first shown row is 1-based, or 0 when the page is empty. With 120 rows on page index
        // 2, the label reads 101 to 120 of 120.
        DorneRa.Desktop.Localization.Loc.BindExpression(ParameterPageLabel, TextBlock.TextProperty, () => DorneRa.Desktop.Localization.Loc.Format("Replay_Rows_0_N0_1_N0_of_2_N0_656bcf3", entries.Length == 0 ? 0 : _page * PageSize + 1, _page * PageSize + entries.Length, _review.Rows.Count));
        PreviousParameterRowsButton.IsEnabled = _page > 0;
        // Next is enabled only while rows remain beyond this page. With 120 rows on page index 2,
        // 150 is not less than 120, so it is disabled.
        NextParameterRowsButton.IsEnabled = (_page + 1) * PageSize < _review.Rows.Count;
    }

    /// <summary>
    /// Maps raw enum and boolean strings to localized words. Values starting with "FR: " or "US: "
    /// have every True and False inside them replaced with Shown and Hidden. Any other value is
    /// returned unchanged.
    /// </summary>
    private static string DescribeValue(string value) => value switch
    {
        "True" => DorneRa.Desktop.Localization.Loc.Text("Replay_On"),
        "False" => DorneRa.Desktop.Localization.Loc.Text("Replay_Off_e3de5ab"),
        "RealTime" => DorneRa.Desktop.Localization.Loc.Text("Replay_Real_time_2180d08"),
        "RoundedOnly" => DorneRa.Desktop.Localization.Loc.Text("Replay_Rounded_prices_595072d"),
        "DeltaPoints" => DorneRa.Desktop.Localization.Loc.Text("Replay_Change_in_points_4683310"),
        "DeltaPercent" => DorneRa.Desktop.Localization.Loc.Text("Replay_Change_in_percent_4aa688d"),
        "FiveSecondBars" => DorneRa.Desktop.Localization.Loc.Text("Replay_5_second_bars_c23842c"),
        _ => value.StartsWith("FR: ", System.StringComparison.Ordinal) || value.StartsWith("US: ", System.StringComparison.Ordinal)
            ? value.Replace("True", DorneRa.Desktop.Localization.Loc.Text("Replay_Shown_34101c3")).Replace("False", DorneRa.Desktop.Localization.Loc.Text("Replay_Hidden_dec7528"))
            : value
    };

    /// <summary>
    /// A target may be "instrument key · setting". Only the first separator splits it. The key is
    /// looked up by StableKey in the preset and shown as DisplaySymbol, or as Symbol when
    /// DisplaySymbol is empty, or as the raw key when no instrument matches. The separator is three
    /// characters long, hence the +3. Setting names without a localized label are shown as they
    /// are.
    /// </summary>
    public static string DescribeTarget(WorkspacePreset preset, string target)
    {
        var prefix = "";
        var separator = target.IndexOf(" · ", System.StringComparison.Ordinal);
        if (separator >= 0)
        {
            var key = target[..separator];
            var instrument = preset.Instruments.FirstOrDefault(item => item.StableKey == key);
            prefix = (instrument is null ? key : string.IsNullOrEmpty(instrument.DisplaySymbol) ? instrument.Symbol : instrument.DisplaySymbol) + " · ";
            target = target[(separator + 3)..];
        }
        var description = target switch
        {
        "FloatingTrade.X" => DorneRa.Desktop.Localization.Loc.Text("Replay_Saved_Trade_screen_X_76ba8fa"),
        "FloatingTrade.Y" => DorneRa.Desktop.Localization.Loc.Text("Replay_Saved_Trade_screen_Y_fa07ce4"),
        "Layouts.FR.Shown" => DorneRa.Desktop.Localization.Loc.Text("Replay_Saved_FR_quote_visibility_15ce666"),
        "Layouts.US.Shown" => DorneRa.Desktop.Localization.Loc.Text("Replay_Saved_US_quote_visibility_104fe07"),
        "Layouts.FR/US.Shown" => DorneRa.Desktop.Localization.Loc.Text("Replay_Saved_FR_and_US_quote_visibility_23d8c5a"),
        "Layouts.FR.X" => DorneRa.Desktop.Localization.Loc.Text("Replay_Saved_FR_quote_X_80e6e69"),
        "Layouts.FR.Y" => DorneRa.Desktop.Localization.Loc.Text("Replay_Saved_FR_quote_Y_0055de7"),
        "Layouts.US.X" => DorneRa.Desktop.Localization.Loc.Text("Replay_Saved_US_quote_X_74221ce"),
        "Layouts.US.Y" => DorneRa.Desktop.Localization.Loc.Text("Replay_Saved_US_quote_Y_9fc4b4c"),
        "Audio.Enabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Audio_enabled_6e14cb0"),
        "Audio.Volume" => DorneRa.Desktop.Localization.Loc.Text("Replay_Master_volume_a444d63"),
        "Audio.MarketEventsEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Market_event_sounds_3db3666"),
        "Audio.MarketAlertsEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Market_alert_sounds_4629358"),
        "Audio.MarketBellEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Market_bell_46d7984"),
        "Audio.TradeSoundsEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Trade_sounds_2e948fe"),
        "Audio.MarketEventSoundPath" => DorneRa.Desktop.Localization.Loc.Text("Replay_Market_event_sound_file_e147dd9"),
        "Audio.MarketAlertSoundPath" => DorneRa.Desktop.Localization.Loc.Text("Replay_Market_alert_sound_file_92589f5"),
        "Audio.MarketBellSoundPath" => DorneRa.Desktop.Localization.Loc.Text("Replay_Market_bell_sound_file_5dc27e0"),
        "Audio.TradeEntrySoundPath" => DorneRa.Desktop.Localization.Loc.Text("Replay_Trade_entry_sound_file_a268811"),
        "Audio.TradeExitWinSoundPath" => DorneRa.Desktop.Localization.Loc.Text("Replay_Winning_exit_sound_file_be93c5c"),
        "Audio.TradeExitLossSoundPath" => DorneRa.Desktop.Localization.Loc.Text("Replay_Losing_exit_sound_file_6a34a83"),
        "PerformanceRuntimeLoggingEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Performance_logs_2cb6c82"),
        "QuoteHighlightDurationMs (desk and captured cards)" => DorneRa.Desktop.Localization.Loc.Text("Replay_Quote_flash_duration_in_ms_desk_and_cards_a1ed014"),
        "Display.DeltaDisplayMode" => DorneRa.Desktop.Localization.Loc.Text("Replay_Price_change_unit_03a7c7a"),
        "Chart.ShowVolume" => DorneRa.Desktop.Localization.Loc.Text("Replay_Chart_volumes_26d508c"),
        "Tape.DisplayMode" => DorneRa.Desktop.Localization.Loc.Text("Replay_Tape_rows_f94f4ef"),
        "Audio.Voice.IncludeInstrumentName" => DorneRa.Desktop.Localization.Loc.Text("Replay_Speak_contract_name_bf89ac3"),
        "Audio.Voice.IncludeUnit" => DorneRa.Desktop.Localization.Loc.Text("Replay_Speak_unit_60b1cc7"),
        "Audio.Voice.TimerSeconds" => DorneRa.Desktop.Localization.Loc.Text("Replay_Quote_speech_interval_in_seconds_783d474"),
        "Audio.Voice.FractionDigitsToSpeak" => DorneRa.Desktop.Localization.Loc.Text("Replay_Spoken_price_decimals_8cd718b"),
        "Audio.Voice.Mode" => DorneRa.Desktop.Localization.Loc.Text("Replay_Quote_speech_frequency_c17b8c4"),
        "Audio.Voice.ValueMode" => DorneRa.Desktop.Localization.Loc.Text("Replay_Spoken_quote_value_579f21c"),
        "Audio.Sounds.PRICEMOVEEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Price_move_sound_4035a0c"),
        "Audio.Sounds.PRICEMOVEPath" => DorneRa.Desktop.Localization.Loc.Text("Replay_Price_move_sound_file_349d460"),
        "Audio.Sounds.QUANTITYMOVEEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Quantity_move_sound_ddff6c1"),
        "Audio.Sounds.QUANTITYMOVEPath" => DorneRa.Desktop.Localization.Loc.Text("Replay_Quantity_move_sound_file_6642f4a"),
        "Audio.Sounds.NEWHIGHEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_New_high_sound_ad78abc"),
        "Audio.Sounds.NEWHIGHPath" => DorneRa.Desktop.Localization.Loc.Text("Replay_New_high_sound_file_c36d87f"),
        "Audio.Sounds.NEWLOWEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_New_low_sound_6187baf"),
        "Audio.Sounds.NEWLOWPath" => DorneRa.Desktop.Localization.Loc.Text("Replay_New_low_sound_file_5835cc3"),
        "Triggers.BookBlockEventEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Book_block_event_bd32078"),
        "Triggers.BookBlockEventValue" => DorneRa.Desktop.Localization.Loc.Text("Replay_Book_block_event_quantity_1bb0c38"),
        "Triggers.BookBlockAlertEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Book_block_alert_53accea"),
        "Triggers.BookBlockAlertValue" => DorneRa.Desktop.Localization.Loc.Text("Replay_Book_block_alert_quantity_34ba8b5"),
        "Triggers.BookSpreadLiquidityEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Spread_liquidity_event_cfd399a"),
        "Triggers.BookSpreadLiquidityValue" => DorneRa.Desktop.Localization.Loc.Text("Replay_Liquidity_spread_in_points_0066ae9"),
        "Triggers.BookSpreadAlertEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Spread_alert_f092aff"),
        "Triggers.BookSpreadAlertValue" => DorneRa.Desktop.Localization.Loc.Text("Replay_Alert_spread_in_points_4aabdd2"),
        "Triggers.TapeTransactionEventEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Tape_transaction_event_dce4836"),
        "Triggers.TapeTransactionEventValue" => DorneRa.Desktop.Localization.Loc.Text("Replay_Tape_event_quantity_d6fda76"),
        "Triggers.TapeTransactionAlertEnabled" => DorneRa.Desktop.Localization.Loc.Text("Replay_Tape_transaction_alert_d56ef85"),
        "Triggers.TapeTransactionAlertValue" => DorneRa.Desktop.Localization.Loc.Text("Replay_Tape_alert_quantity_6b4dc53"),
        _ => target
        };
        return prefix + description;
    }

    /// <summary>
    /// The offset is reset after redrawing, so the new page starts at its top.
    /// </summary>
    private void PreviousRows(object? sender, RoutedEventArgs e)
    {
        if (_page > 0)
        {
            _page--;
            ShowPage();
            ParameterReviewScroll.Offset = default;
        }
    }

    /// <summary>
    /// Applies the same bound as the Next button, so a stale click cannot move past the last page.
    /// </summary>
    private void NextRows(object? sender, RoutedEventArgs e)
    {
        if (_review is not null && (_page + 1) * PageSize < _review.Rows.Count)
        {
            _page++;
            ShowPage();
            ParameterReviewScroll.Offset = default;
        }
    }

    private void NameChanged(object? sender, TextChangedEventArgs e) => UpdateCreate();

    /// <summary>
    /// The null check lets this run before the button field is assigned. Creation needs CanCreate
    /// and a trimmed name of 1 to 80 characters.
    /// </summary>
    private void UpdateCreate()
    {
        if (CreateParameterPresetButton is not null)
            CreateParameterPresetButton.IsEnabled = _review?.CanCreate == true && (ParameterPresetNameInput.Text?.Trim().Length ?? 0) is > 0 and <= 80;
    }

    /// <summary>
    /// Re-checks the same rule as UpdateCreate. On success the window closes with the trimmed name
    /// as its dialog result. Otherwise the status shows the name-length message and the button
    /// state is refreshed.
    /// </summary>
    private void CreatePreset(object? sender, RoutedEventArgs e)
    {
        var name = ParameterPresetNameInput.Text?.Trim() ?? "";
        if (_review?.CanCreate == true && name.Length is > 0 and <= 80) { Close(name); return; }
        DorneRa.Desktop.Localization.Loc.BindExpression(ParameterReviewStatusLabel, TextBlock.TextProperty, () => DorneRa.Desktop.Localization.Loc.Text("Replay_Enter_a_preset_name_from_1_to_80_characters_a_97c5867"));
        UpdateCreate();
    }

    /// <summary>
    /// Closes without a result, which the caller receives as no preset name.
    /// </summary>
    private void CloseReview(object? sender, RoutedEventArgs e) => Close();
}
