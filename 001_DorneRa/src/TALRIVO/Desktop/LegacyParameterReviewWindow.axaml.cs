/*
 * Shows a legacy parameter review as a paged grid and lets the user refine the proposal through
 * child dialogs for quote screen, Trade screen and desk window positions. Each dialog, and each
 * reset, builds a new review through whichever factory delegate was supplied. Every accepted
 * result goes back through SetReview, which refreshes the labels, the reset buttons, the first
 * page and the create button. The window closes with the trimmed preset name as its result only
 * when the review allows creation and the name has 1 to 80 characters. Cancelling the parent token
 * closes the window, and closing it also closes any open child dialog.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;
public partial class LegacyParameterReviewWindow : Avalonia.Controls.Window
{
    /// <summary>
    /// _review is the proposal on screen. _initialReview is the one passed in, restored by the
    /// screen reset when only the quote-only factory exists.
    /// </summary>
    private LegacyParameterReview? _review, _initialReview;
    /// <summary>
    /// RecalculateAll prefers _windowFactory, then _combinedFactory, then this quote-only factory.
    /// </summary>
    private Func<LegacyQuoteScreenMapping, CancellationToken, Task<LegacyParameterReview>>? _reviewFactory;
    private Func<LegacyQuoteScreenMapping, LegacyTradeScreenMapping?, CancellationToken, Task<LegacyParameterReview>>? _combinedFactory;
    private Func<LegacyQuoteScreenMapping, LegacyTradeScreenMapping?, LegacyDeskWindowMapping?, CancellationToken, Task<LegacyParameterReview>>? _windowFactory;
    /// <summary>
    /// These three fields are non-null only while the matching dialog is open, which blocks a
    /// second copy of the same dialog.
    /// </summary>
    private LegacyDeskPositionsWindow? _deskPositionsReview;
    private LegacyTradePositionsWindow? _tradePositionsReview;
    private LegacyQuotePositionsWindow? _screenPositionsReview;
    /// <summary>
    /// Every recalculation and every child dialog receives this token. The registration is disposed
    /// when the window closes.
    /// </summary>
    private CancellationToken _parentToken;
    private CancellationTokenRegistration _parentCancellation;
    /// <summary>
    /// Set on Closed and checked after each await, so a late result never updates a closed window.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// Zero-based page index. With PageSize 50, page 2 shows review rows 100 to 149.
    /// </summary>
    private int _page;
    private const int PageSize = 50;
    public LegacyParameterReview? ReviewedParameters => _review;
    public LegacyParameterReviewWindow()
    {
        InitializeComponent();
        // Closing the window also closes any open position dialog and stops listening to the
        // parent token.
        Closed += (_, _) => { _closed = true; _screenPositionsReview?.Close(); _tradePositionsReview?.Close(); _deskPositionsReview?.Close(); _parentCancellation.Dispose(); };
        // Header cells in grid row 0 are shifted down by the vertical scroll offset so the header
        // stays pinned at the top while the rows scroll beneath it.
        ParameterReviewScroll.ScrollChanged += (_, _) =>
        {
            foreach (var child in ParameterReviewGrid.Children.Where(child => Avalonia.Controls.Grid.GetRow(child) == 0)) child.RenderTransform = new Avalonia.Media.TranslateTransform(0, ParameterReviewScroll.Offset.Y);
        };
    }
    public LegacyParameterReviewWindow(LegacyParameterReview review, CancellationToken parentToken, Func<LegacyQuoteScreenMapping, CancellationToken, Task<LegacyParameterReview>>? reviewFactory = null, Func<LegacyQuoteScreenMapping, LegacyTradeScreenMapping?, CancellationToken, Task<LegacyParameterReview>>? combinedFactory = null, Func<LegacyQuoteScreenMapping, LegacyTradeScreenMapping?, LegacyDeskWindowMapping?, CancellationToken, Task<LegacyParameterReview>>? windowFactory = null) : this()
    {
        _initialReview = review; _reviewFactory = reviewFactory; _combinedFactory = combinedFactory; _windowFactory = windowFactory; _parentToken = parentToken;
        // The Trade review needs a factory that accepts a trade mapping, and the desk review needs
        // the window factory.
        ReviewScreenPositionsButton.IsEnabled = reviewFactory is not null || combinedFactory is not null || windowFactory is not null;
        ReviewTradePositionsButton.IsEnabled = combinedFactory is not null || windowFactory is not null; ReviewDeskPositionsButton.IsEnabled = windowFactory is not null; SetReview(review);
        // The token callback can run on any thread, so Close is posted to the UI thread and
        // skipped if the window has already closed.
        _parentCancellation = parentToken.Register(() => Avalonia.Threading.Dispatcher.UIThread.Post(() => { if (!_closed) Close(); }));
    }
    private void SetReview(LegacyParameterReview review)
    {
        // The summary counts come straight from the review and are formatted with thousands
        // separators.
        _review = review; ParameterSummaryLabel.Text = $"{review.SourceRows:N0} source rows · {review.Mapped:N0} mapped · {review.Preserved:N0} preserved · {review.Invalid:N0} invalid · {review.Proposed.Instruments.Count:N0} captured instruments";
        // The status message is chosen in order: creatable, then more than 500 captured
        // instruments, then invalid rows, and otherwise nothing mapped.
        ParameterReviewStatusLabel.Text = review.CanCreate ? "Review every mapped and preserved row. Creating saves a new preset; it keeps current instruments, settings and three Records zones until you apply it." : review.Proposed.Instruments.Count > 500 ? "The captured desk exceeds the 500-instrument preset limit. Review a smaller universe." : review.Invalid > 0 ? "Creation blocked. Correct invalid source values or resolve ambiguous instruments, then open and review the source again." : "No settings mapped to this desk. The source can still be preserved and exported.";
        ScreenMappingLabel.Text = review.ScreenMapping is null ? "Screen positions kept in source until explicitly reviewed." : "Reviewed screen positions included in this proposal; the current desk is kept."; ResetScreenPositionsButton.IsEnabled = review.ScreenMapping is not null;
        TradeMappingLabel.Text = review.TradeScreenMapping is null ? "Trade positions kept in source until explicitly reviewed." : "Reviewed Trade positions included in this proposal."; ResetTradePositionsButton.IsEnabled = review.TradeScreenMapping is not null;
        // A new review may have fewer rows, so the view returns to the first page and the top of
        // the scroll area.
        DeskMappingLabel.Text = review.DeskWindowMapping is null ? "Other window positions kept until explicitly reviewed." : "Reviewed screen and legacy desk window positions included."; ResetDeskPositionsButton.IsEnabled = review.DeskWindowMapping is not null; _page = 0; ParameterReviewScroll.Offset = default; ShowPage(); UpdateCreate();
    }
    private async void ReviewScreenPositions(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The handler returns when the window is closed, there is no review or factory, or a
        // screen dialog is already open.
        if (_closed || _review is null || ((_reviewFactory is null && _combinedFactory is null && _windowFactory is null) || _screenPositionsReview is not null)) return;
        // The callback reads _review when the dialog asks for a recalculation, so it keeps
        // whatever Trade mapping is current at that moment.
        var window = new LegacyQuotePositionsWindow(_review, (mapping, token) => Recalculate(mapping, _review.TradeScreenMapping, token), _parentToken); _screenPositionsReview = window; ReviewScreenPositionsButton.IsEnabled = false;
        // A null dialog result means the dialog was dismissed, so the current review stays.
        try { var review = await window.ShowDialog<LegacyParameterReview?>(this); if (!_closed && review is not null) SetReview(review); }
        finally { _screenPositionsReview = null; if (!_closed) ReviewScreenPositionsButton.IsEnabled = true; }
    }
    /// <summary>
    /// Recalculate always carries the current desk window mapping forward unchanged.
    /// </summary>
    private Task<LegacyParameterReview> Recalculate(LegacyQuoteScreenMapping quotes, LegacyTradeScreenMapping? trades, CancellationToken token) => RecalculateAll(quotes, trades, _review?.DeskWindowMapping, token);
    /// <summary>
    /// The quote-only path drops any Trade and desk mappings. Callers return early when all three
    /// factories are null.
    /// </summary>
    private Task<LegacyParameterReview> RecalculateAll(LegacyQuoteScreenMapping quotes, LegacyTradeScreenMapping? trades, LegacyDeskWindowMapping? windows, CancellationToken token) => _windowFactory is null ? (_combinedFactory is null ? _reviewFactory!(quotes, token) : _combinedFactory(quotes, trades, token)) : _windowFactory(quotes, trades, windows, token);
    /// <summary>
    /// With only the quote-only factory, the reset restores the original review. Otherwise it
    /// recalculates without the screen mapping.
    /// </summary>
    private async void ResetScreenPositions(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { if (_combinedFactory is null && _windowFactory is null) { if (_initialReview is not null) SetReview(_initialReview); } else await ResetMappingAsync(false); }
    private async void ResetTradePositions(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await ResetMappingAsync(true);
    /// <summary>
    /// When trades is true, the Trade mapping is cleared and the screen mapping kept. When false,
    /// the screen mapping is cleared and the Trade mapping kept. The desk mapping always survives
    /// through Recalculate.
    /// </summary>
    private async Task ResetMappingAsync(bool trades)
    {
        // The whole window is disabled while the proposal is rebuilt, so the user cannot start
        // another change in the meantime.
        if (_closed || _review is null || _combinedFactory is null && _windowFactory is null) return; IsEnabled = false;
        try { var proposal = await Recalculate(trades ? _review.ScreenMapping : null, trades ? null : _review.TradeScreenMapping, _parentToken); if (!_closed) SetReview(proposal); }
        catch (OperationCanceledException) when (_closed || _parentToken.IsCancellationRequested) { }
        catch (Exception ex) { if (!_closed) ParameterReviewStatusLabel.Text = ex.Message; }
        finally { if (!_closed) IsEnabled = true; }
    }
    private async void ReviewTradePositions(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_closed || _review is null || _combinedFactory is null && _windowFactory is null || _tradePositionsReview is not null) return;
        // The dialog recalculates with the screen mapping that is current when it calls back,
        // together with the new Trade mapping.
        var window = new LegacyTradePositionsWindow(_review, (mapping, token) => Recalculate(_review.ScreenMapping, mapping, token), _parentToken); _tradePositionsReview = window; ReviewTradePositionsButton.IsEnabled = false;
        try { var review = await window.ShowDialog<LegacyParameterReview?>(this); if (!_closed && review is not null) SetReview(review); }
        finally { _tradePositionsReview = null; if (!_closed) ReviewTradePositionsButton.IsEnabled = true; }
    }
    private async void ReviewDeskPositions(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_closed || _review is null || _windowFactory is null || _deskPositionsReview is not null) return;
        // The screen and Trade mappings are read when the dialog calls back, and the desk mapping
        // comes from the dialog.
        var window = new LegacyDeskPositionsWindow(_review, (mapping, token) => RecalculateAll(_review.ScreenMapping, _review.TradeScreenMapping, mapping, token), _parentToken); _deskPositionsReview = window; ReviewDeskPositionsButton.IsEnabled = false;
        try { var review = await window.ShowDialog<LegacyParameterReview?>(this); if (!_closed && review is not null) SetReview(review); }
        finally { _deskPositionsReview = null; if (!_closed) ReviewDeskPositionsButton.IsEnabled = true; }
    }
    private async void ResetDeskPositions(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The desk reset keeps the screen and Trade mappings and recalculates with no desk window
        // mapping.
        if (_closed || _review is null || _windowFactory is null) return; IsEnabled = false;
        try { var proposal = await RecalculateAll(_review.ScreenMapping, _review.TradeScreenMapping, null, _parentToken); if (!_closed) SetReview(proposal); }
        catch (OperationCanceledException) when (_closed || _parentToken.IsCancellationRequested) { }
        catch (Exception ex) { if (!_closed) ParameterReviewStatusLabel.Text = ex.Message; }
        finally { if (!_closed) IsEnabled = true; }
    }
    private void ShowPage()
    {
        // Each call rebuilds the grid from nothing: children, columns and rows.
        if (_review is null) return; ParameterReviewGrid.Children.Clear(); ParameterReviewGrid.ColumnDefinitions.Clear(); ParameterReviewGrid.RowDefinitions.Clear();
        // The eight widths line up with the eight header titles and the eight values written for
        // each row.
        foreach (var width in new[] { 45, 80, 230, 110, 220, 100, 100, 360 }) ParameterReviewGrid.ColumnDefinitions.Add(new global::Avalonia.Controls.ColumnDefinition { Width = new global::Avalonia.Controls.GridLength(width) });
        ParameterReviewGrid.RowDefinitions.Add(new global::Avalonia.Controls.RowDefinition(global::Avalonia.Controls.GridLength.Auto));
        foreach ((string text, int column) in new[] { ("#", 0), ("Review", 1), ("Source parameter", 2), ("Source value", 3), ("Target setting", 4), ("Captured", 5), ("Proposed", 6), ("Reason", 7) }) Cell(0, column, text, true);
        // A page past the end yields an empty array, which the page label reports as 0.
        var rows = _review.Rows.Skip(_page * PageSize).Take(PageSize).ToArray();
        // Data rows start at grid row 1 because row 0 holds the header. The Review column's
        // tooltip is replaced with the row note instead of the disposition text.
        for (int i = 0; i < rows.Length; i++) { var row = rows[i]; ParameterReviewGrid.RowDefinitions.Add(new global::Avalonia.Controls.RowDefinition(global::Avalonia.Controls.GridLength.Auto)); string[] values = [row.Row.ToString(), row.Disposition.ToString(), row.Parameter, row.SourceValue, DescribeTarget(_review.Proposed, row.Target), DescribeValue(row.Before), DescribeValue(row.After), row.Note]; for (int column = 0; column < values.Length; column++) Cell(i + 1, column, values[column]); var reason = ParameterReviewGrid.Children.First(child => Avalonia.Controls.Grid.GetRow(child) == i + 1 && Avalonia.Controls.Grid.GetColumn(child) == 1); Avalonia.Controls.ToolTip.SetTip(reason, row.Note); }
        // Example: with 120 rows on page 2, first is 100 and rows.Length is 20, so the label reads
        // "Rows 101–120 of 120" and Next is disabled.
        int first = _page * PageSize; ParameterPageLabel.Text = $"Rows {(rows.Length == 0 ? 0 : first + 1):N0}–{first + rows.Length:N0} of {_review.Rows.Count:N0}"; PreviousParameterRowsButton.IsEnabled = _page > 0; NextParameterRowsButton.IsEnabled = first + rows.Length < _review.Rows.Count;
    }
    /// <summary>
    /// Known enum and boolean texts get friendly wording. Values starting with "FR: " or "US: "
    /// have every ": True" turned into ": Shown" and every ": False" into ": Hidden". Anything else
    /// passes through unchanged.
    /// </summary>
    private static string DescribeValue(string value) => value switch { "True" => "On", "False" => "Off", "RealTime" => "Real time", "RoundedOnly" => "Rounded prices", "DeltaPoints" => "Change in points", "DeltaPercent" => "Change in percent", "FiveSecondBars" => "5 second bars", _ => value.StartsWith("FR: ", StringComparison.Ordinal) || value.StartsWith("US: ", StringComparison.Ordinal) ? value.Replace(": True", ": Shown").Replace(": False", ": Hidden") : value };
    public static string DescribeTarget(WorkspacePreset preset, string target)
    {
        // A target can take the form "instrument key · setting path". Without the separator, the
        // whole target is treated as the path.
        var separator = target.IndexOf(" · ", StringComparison.Ordinal); string instrumentName = "";
        // The key is matched on StableKey and shown as DisplaySymbol, or Symbol when that is
        // empty, or the raw key when nothing matches. Adding 3 skips the three-character
        // separator.
        if (separator >= 0) { var key = target[..separator]; var instrument = preset.Instruments.FirstOrDefault(item => item.StableKey == key); instrumentName = (instrument is null ? key : string.IsNullOrEmpty(instrument.DisplaySymbol) ? instrument.Symbol : instrument.DisplaySymbol) + " · "; target = target[(separator + 3)..]; }
        // Setting paths without a label here are shown as they stand.
        var description = target switch
        {
            "FloatingTrade.X" => "Saved Trade screen X", "FloatingTrade.Y" => "Saved Trade screen Y", "QuoteCardSets.FR.Visible" => "Saved FR quote visibility", "QuoteCardSets.US.Visible" => "Saved US quote visibility", "QuoteCardSets.FR/US.Visible" => "Saved FR and US quote visibility", "QuoteCardSets.FR.X" => "Saved FR quote X", "QuoteCardSets.FR.Y" => "Saved FR quote Y", "QuoteCardSets.US.X" => "Saved US quote X", "QuoteCardSets.US.Y" => "Saved US quote Y", "Audio.Enabled" => "Audio enabled", "Audio.Volume" => "Master volume", "Audio.MarketEventsEnabled" => "Market event sounds", "Audio.MarketAlertsEnabled" => "Market alert sounds", "Audio.MarketBellEnabled" => "Market bell", "Audio.TradeSoundsEnabled" => "Trade sounds", "Audio.MarketEventSoundPath" => "Market event sound file", "Audio.MarketAlertSoundPath" => "Market alert sound file", "Audio.MarketBellSoundPath" => "Market bell sound file", "Audio.TradeEntrySoundPath" => "Trade entry sound file", "Audio.TradeExitWinSoundPath" => "Winning exit sound file", "Audio.TradeExitLossSoundPath" => "Losing exit sound file", "PerformanceRuntimeLoggingEnabled" => "Performance logs", "QuoteHighlightDurationMs (desk and captured cards)" => "Quote flash duration in ms (desk and cards)", "Display.DeltaDisplayMode" => "Price change unit", "Chart.ShowVolume" => "Chart volumes", "Tape.DisplayMode" => "Tape rows", "Audio.Voice.IncludeInstrumentName" => "Speak contract name", "Audio.Voice.IncludeUnit" => "Speak unit", "Audio.Voice.TimerSeconds" => "Quote speech interval in seconds", "Audio.Voice.FractionDigitsToSpeak" => "Spoken price decimals", "Audio.Voice.Mode" => "Quote speech frequency", "Audio.Voice.ValueMode" => "Spoken quote value", "Audio.Sounds.PRICEMOVEEnabled" => "Price move sound", "Audio.Sounds.PRICEMOVEPath" => "Price move sound file", "Audio.Sounds.QUANTITYMOVEEnabled" => "Quantity move sound", "Audio.Sounds.QUANTITYMOVEPath" => "Quantity move sound file", "Audio.Sounds.NEWHIGHEnabled" => "New high sound", "Audio.Sounds.NEWHIGHPath" => "New high sound file", "Audio.Sounds.NEWLOWEnabled" => "New low sound", "Audio.Sounds.NEWLOWPath" => "New low sound file", "Triggers.BookBlockEventEnabled" => "Book block event", "Triggers.BookBlockEventValue" => "Book block event quantity", "Triggers.BookBlockAlertEnabled" => "Book block alert", "Triggers.BookBlockAlertValue" => "Book block alert quantity", "Triggers.BookSpreadLiquidityEnabled" => "Spread liquidity event", "Triggers.BookSpreadLiquidityValue" => "Liquidity spread in points", "Triggers.BookSpreadAlertEnabled" => "Spread alert", "Triggers.BookSpreadAlertValue" => "Alert spread in points", "Triggers.TapeTransactionEventEnabled" => "Tape transaction event", "Triggers.TapeTransactionEventValue" => "Tape event quantity", "Triggers.TapeTransactionAlertEnabled" => "Tape transaction alert", "Triggers.TapeTransactionAlertValue" => "Tape alert quantity", _ => target
        };
        return instrumentName + description;
    }
    /// <summary>
    /// The scroll offset is reset after the page is redrawn, so the new page starts at its top.
    /// </summary>
    private void PreviousRows(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { if (_page > 0) { _page--; ShowPage(); ParameterReviewScroll.Offset = default; } }
    /// <summary>
    /// Next moves only if at least one row lies beyond the current page. With 100 rows, page 1 is
    /// the last page because (1 + 1) * 50 is not below 100.
    /// </summary>
    private void NextRows(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { if (_review is not null && (_page + 1) * PageSize < _review.Rows.Count) { _page++; ShowPage(); ParameterReviewScroll.Offset = default; } }
    private void NameChanged(object? sender, Avalonia.Controls.TextChangedEventArgs e) => UpdateCreate();
    /// <summary>
    /// Create is enabled only when the review allows creation and the trimmed name has 1 to 80
    /// characters.
    /// </summary>
    private void UpdateCreate() { if (CreateParameterPresetButton is not null) CreateParameterPresetButton.IsEnabled = _review?.CanCreate == true && ParameterPresetNameInput.Text?.Trim().Length is > 0 and <= 80; }
    private void CreatePreset(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var name = ParameterPresetNameInput.Text?.Trim() ?? "";
        // The trimmed name becomes the dialog result for the caller.
        if (_review?.CanCreate == true && name.Length is > 0 and <= 80) { Close(name); return; }
        // On a rejected attempt, the status label explains both requirements and the button state
        // is recomputed.
        ParameterReviewStatusLabel.Text = "Enter a preset name from 1 to 80 characters and resolve all review errors."; UpdateCreate();
    }
    private void CloseReview(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();
    /// <summary>
    /// Display text is cut to 512 characters and the tooltip to 4000, each with an ellipsis added.
    /// Header cells are wrapped in a Border that uses the window background and ZIndex 1, so the
    /// pinned header covers the rows scrolling underneath it. The header padding moves from the
    /// block to the border.
    /// </summary>
    private void Cell(int row, int column, string text, bool header = false)
    {
        var block = new Avalonia.Controls.TextBlock { Text = text, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap, Margin = new Avalonia.Thickness(5, 8), FontWeight = header ? Avalonia.Media.FontWeight.SemiBold : Avalonia.Media.FontWeight.Normal };
        Avalonia.Controls.ToolTip.SetTip(block, text.Length > 4000 ? text[..4000] + "…" : text); block.Text = text.Length > 512 ? text[..512] + "…" : text;
        Avalonia.Controls.Control child = block;
        if (header) { block.Margin = default; child = new Avalonia.Controls.Border { Child = block, Padding = new Avalonia.Thickness(5, 8), Background = Background, ZIndex = 1 }; }
        Avalonia.Controls.Grid.SetRow(child, row); Avalonia.Controls.Grid.SetColumn(child, column); ParameterReviewGrid.Children.Add(child);
    }
}
