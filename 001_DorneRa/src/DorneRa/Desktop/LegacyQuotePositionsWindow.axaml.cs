/*
 * Lets the user enter an FR frame, a US frame or both, each an integer origin plus a scale. It
 * asks the supplied factory for a parameter review of that mapping and shows the review's
 * coordinate rows in a paged grid. Any input change bumps a revision counter and drops the draft,
 * so a preview that finishes after an edit is thrown away. Use is enabled only when the draft can
 * be created, at least one position row is Mapped, no preview is running and the confirmation box
 * is ticked. The window then closes and returns the draft. Closing cancels pending work, and
 * cancelling the parent token closes the window.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Threading;
using System.Linq;

namespace DorneRa.Desktop;

public partial class LegacyQuotePositionsWindow : Window
{
    /// <summary>
    /// A row counts as a position when its parameter name contains either marker, matched ordinally
    /// so the culture never changes the result.
    /// </summary>
    private static bool IsPosition(LegacyParameterReviewRow row)
        => row.Parameter.Contains("_FORM_LOCATION_", System.StringComparison.Ordinal)
           || row.Parameter.Contains("_FORM_ALTERNATIVE_LOCATION_", System.StringComparison.Ordinal);

    /// <summary>
    /// Cancelled on close so that a factory call still in flight can stop.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    private Func<LegacyQuoteScreenMapping, CancellationToken, Task<LegacyParameterReview>>? _reviewFactory;
    private CancellationTokenRegistration _parentCancellation;
    private LegacyParameterReview? _draft;
    private bool _busy;
    private bool _closed;
    /// <summary>
    /// PreviewPositions compares this after its await to detect edits made while the review was
    /// running.
    /// </summary>
    private int _revision;
    /// <summary>
    /// Zero-based page index into the position rows, PageSize rows per page.
    /// </summary>
    private int _page;
    private const int PageSize = 50;

    public LegacyQuotePositionsWindow()
    {
        InitializeComponent();
        // Rebuilds the grid when the language changes so headers and disposition text follow it;
        // ShowPage returns at once while there is no draft.
        ReplayLocalization.FollowLanguage(this, () => ShowPage());
        // Sets _closed before cancelling, so the async continuations and the posted parent
        // callback see the window as gone.
        Closed += (_, _) => { _closed = true; _lifetime.Cancel(); _parentCancellation.Dispose(); };
        // Header cells sit in grid row 0; shifting them down by the vertical offset pins them at
        // the top while body rows scroll beneath.
        ScreenPositionsScroll.ScrollChanged += (_, _) =>
        {
            foreach (var child in ScreenPositionsGrid.Children.Where(child => Grid.GetRow(child) == 0))
                child.RenderTransform = new Avalonia.Media.TranslateTransform(0, ScreenPositionsScroll.Offset.Y);
        };
    }

    public LegacyQuotePositionsWindow(LegacyParameterReview review,
        Func<LegacyQuoteScreenMapping, CancellationToken, Task<LegacyParameterReview>> factory,
        CancellationToken parentToken)
        : this()
    {
        _reviewFactory = factory;
        ApplyFrame(review.ScreenMapping?.FR, ConvertFrInput, FrOriginXInput, FrOriginYInput, FrScaleInput);
        ApplyFrame(review.ScreenMapping?.US, ConvertUsInput, UsOriginXInput, UsOriginYInput, UsScaleInput);
        // The parent token may be cancelled on any thread, so Close is posted to the UI thread and
        // skipped when the window is already closed.
        _parentCancellation = parentToken.Register(() => Avalonia.Threading.Dispatcher.UIThread.Post(() => { if (!_closed) Close(); }));
    }

    private void InputsChanged(object? sender, RoutedEventArgs e)
    {
        _revision++;
        _draft = null;
        // This handler can fire during InitializeComponent before the named controls exist;
        // revision and draft are still reset first.
        if (ConfirmScreenPositionsInput is null) return;
        // Unticking forces a fresh confirmation after the next preview.
        ConfirmScreenPositionsInput.IsChecked = false;
        ScreenPositionsGrid.Children.Clear();
        Loc.BindExpression(ScreenPositionsSummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Inputs_changed_Review_the_proposed_positions__2c3e371"), "Replay_");
        ScreenPositionPageLabel.Text = "";
        PreviousScreenRowsButton.IsEnabled = NextScreenRowsButton.IsEnabled = false;
        UpdateUse();
    }

    private static LegacyQuoteScreenFrame Frame(NumericUpDown x, NumericUpDown y, NumericUpDown scale)
    {
        // Rejects a missing value or a fractional origin: 12.5 truncates to 12 and fails, while
        // 12.0 passes.
        if (x.Value is not { } originX || y.Value is not { } originY || scale.Value is not { } unitScale
            || decimal.Truncate(originX) != originX || decimal.Truncate(originY) != originY)
            throw new System.ArgumentException(Loc.Text("Replay_Enter_both_integer_origin_coordinates_and_a_s_28e37d7"));
        var value = new LegacyQuoteScreenFrame((int)originX, (int)originY, StableNumerics.ToDouble(unitScale));
        value.Validate();
        return value;
    }

    private async void PreviewPositions(object? sender, RoutedEventArgs e)
    {
        // This is an async void handler, so every failure is caught below rather than left to
        // escape.
        if (_busy || _closed || _reviewFactory is null) return;
        _draft = null;
        ConfirmScreenPositionsInput!.IsChecked = false;
        _busy = true;
        PreviewScreenPositionsButton.IsEnabled = false;
        UpdateUse();
        var referenceRevision = _revision;
        try
        {
            if (ConvertFrInput.IsChecked != true && ConvertUsInput.IsChecked != true)
                throw new System.ArgumentException(Loc.Text("Replay_Choose_FR_US_or_both_before_reviewing_positio_3b8ad7b"));
            var mapping = new LegacyQuoteScreenMapping(
                ConvertFrInput.IsChecked == true ? Frame(FrOriginXInput, FrOriginYInput, FrScaleInput) : null,
                ConvertUsInput.IsChecked == true ? Frame(UsOriginXInput, UsOriginYInput, UsScaleInput) : null);
            // Checking the boxes first means a frame is only built, and only validated, for a
            // selected side.
            var draft = await _reviewFactory(mapping, _lifetime.Token);
            // With revision 3 captured and an edit raising it to 4, this result is dropped;
            // finally still clears _busy.
            if (_closed || referenceRevision != _revision) return;
            _draft = draft;
            _page = 0;
            ShowPage();
            // These counts feed the summary, which counts only position rows; the invalid count
            // comes from the draft as a whole.
            var rows = draft.Rows.Where(IsPosition).ToArray();
            Loc.BindExpression(ScreenPositionsSummaryLabel, TextBlock.TextProperty,
                () => Loc.Format("Replay_0_source_coordinate_rows_1_mapped_2_preserved_c66850a",
                    rows.Length, rows.Count(row => row.Disposition == LegacyParameterDisposition.Mapped),
                    rows.Count(row => row.Disposition == LegacyParameterDisposition.Preserved), draft.Invalid), "Replay_");
            Loc.BindExpression(ScreenPositionsStatusLabel, TextBlock.TextProperty,
                () => CanUse ? Loc.Text("Replay_Review_all_converted_positions_and_preserved__4564b07")
                    : Loc.Text("Replay_No_complete_positions_mapped_or_errors_block__661d827"), "Replay_");
        }
        catch (OperationCanceledException) when (_closed) { }
        catch (System.Exception exception)
        {
            // After close, errors are ignored; otherwise the grid is cleared so old rows don't sit
            // beside the error message.
            if (!_closed)
            {
                ScreenPositionsGrid.Children.Clear();
                ReplayLocalization.BindText(ScreenPositionsStatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(exception.Message));
            }
        }
        finally
        {
            // Runs on every exit, including a stale-result return, so the preview button never
            // stays disabled.
            _busy = false;
            if (!_closed)
            {
                PreviewScreenPositionsButton.IsEnabled = true;
                UpdateUse();
            }
        }
    }

    /// <summary>
    /// Errors that stop creation, or a review with no mapped position row, both keep Use disabled.
    /// </summary>
    private bool CanUse => _draft?.CanCreate == true &&
        _draft.Rows.Any(row => IsPosition(row) && row.Disposition == LegacyParameterDisposition.Mapped);
    private void UpdateUse()
    {
        // Guards against the call from InputsChanged during initialization, before the button
        // exists.
        if (UseScreenPositionsButton is not null)
            UseScreenPositionsButton.IsEnabled = !_busy && CanUse &&
                ConfirmScreenPositionsInput.IsChecked == true;
    }
    private void ConfirmationChanged(object? sender, RoutedEventArgs e) => UpdateUse();

    /// <summary>
    /// Rebuilds the whole grid, including rows and columns, on each call, so page changes and
    /// language changes redraw from the draft.
    /// </summary>
    private void ShowPage()
    {
        if (_draft is null) return;
        ScreenPositionsGrid.Children.Clear();
        ScreenPositionsGrid.RowDefinitions.Clear();
        ScreenPositionsGrid.ColumnDefinitions.Clear();
        foreach (var width in new[] { 55, 90, 240, 110, 110, 110, 360 })
            ScreenPositionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
        ScreenPositionsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        void Cell(int row, int column, string text, bool header = false)
        {
            var value = new TextBlock { Text = text, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Margin = new Avalonia.Thickness(5, 8), FontWeight = header ? Avalonia.Media.FontWeight.SemiBold : Avalonia.Media.FontWeight.Normal };
            ToolTip.SetTip(value, text);
            Control control = value;
            if (header)
            {
                value.Margin = default;
                // The header border takes the window background so body rows scrolling under the
                // pinned header stay hidden.
                control = new Border { Child = value, Padding = new Avalonia.Thickness(5, 8), Background = Background, ZIndex = 1 };
            }
            Grid.SetRow(control, row); Grid.SetColumn(control, column); ScreenPositionsGrid.Children.Add(control);
        }
        string[] headers = { "#", Loc.Text("Replay_Review_e29a79f"), Loc.Text("Replay_Source_coordinate_6f17426"), Loc.Text("Replay_Source_value_5038212"), Loc.Text("Replay_Captured_e3d85d3"), Loc.Text("Replay_Proposed_70cbd1d"), Loc.Text("Replay_Reason_f219cc0") };
        for (var column = 0; column < headers.Length; column++) Cell(0, column, headers[column], true);
        var all = _draft.Rows.Where(IsPosition).ToArray();
        // With 120 position rows, page 2 skips 100 and takes 20.
        var entries = all.Skip(_page * PageSize).Take(PageSize).ToArray();
        for (var index = 0; index < entries.Length; index++)
        {
            var row = entries[index];
            ScreenPositionsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var values = new[] { row.Row.ToString(CultureInfo.InvariantCulture), ReplayLocalization.Choice(row.Disposition), row.Parameter, row.SourceValue, row.Before, row.After, ReplayLocalization.Text(row.Note) };
            for (var column = 0; column < values.Length; column++) Cell(index + 1, column, values[column]);
        }
        // Page 2 of 120 rows reads 101 to 120 of 120; an empty review reads 0 to 0 of 0.
        Loc.BindExpression(ScreenPositionPageLabel, TextBlock.TextProperty,
            () => Loc.Format("Replay_Rows_0_1_of_2_0e5f46e", entries.Length == 0 ? 0 : _page * PageSize + 1, _page * PageSize + entries.Length, all.Length), "Replay_");
        PreviousScreenRowsButton.IsEnabled = _page > 0;
        // Next is enabled only while later rows remain: page 1 of 120 gives 100 < 120.
        NextScreenRowsButton.IsEnabled = (_page + 1) * PageSize < all.Length;
    }
    /// <summary>
    /// Resets the scroll offset so the new page starts at its top.
    /// </summary>
    private void PreviousRows(object? sender, RoutedEventArgs e) { if (_page > 0) { _page--; ShowPage(); ScreenPositionsScroll.Offset = default; } }
    private void NextRows(object? sender, RoutedEventArgs e) { if (NextScreenRowsButton.IsEnabled) { _page++; ShowPage(); ScreenPositionsScroll.Offset = default; } }
    /// <summary>
    /// Re-checks IsEnabled so that only a draft meeting every Use condition is returned as the
    /// dialog result.
    /// </summary>
    private void UsePositions(object? sender, RoutedEventArgs e) { if (UseScreenPositionsButton.IsEnabled) Close(_draft); }
    private void CloseReview(object? sender, RoutedEventArgs e) => Close();

    internal static void ApplyFrame(LegacyQuoteScreenFrame? frame, CheckBox enabled, NumericUpDown x, NumericUpDown y,
        NumericUpDown scale)
    {
        // A null frame leaves the inputs at their defaults and the box unticked.
        if (frame is null) return;
        x.Value = frame.OriginX; y.Value = frame.OriginY;
        scale.Value = StableNumerics.ToDecimal(frame.UnitsPerCanvasUnit);
        enabled.IsChecked = true;
    }
}
