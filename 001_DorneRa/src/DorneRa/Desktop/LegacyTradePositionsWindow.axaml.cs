/*
 * Lets the user enter source and target screen origins and scales, asks the supplied factory for a
 * parameter review under that mapping, and lists the review's location rows in a paged grid.
 * Editing any input increments a revision counter and drops the draft, so a preview that finishes
 * after an edit is discarded. Use is enabled only when no preview is running, the draft can be
 * created with at least one mapped location row, and the confirmation box is checked. Closing the
 * window, directly or through the parent token, cancels the lifetime token so a running review
 * stops.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class LegacyTradePositionsWindow : Window
{
    /// <summary>
    /// Stays null when the parameterless constructor is used alone, and PreviewPositions then
    /// returns without doing anything.
    /// </summary>
    private Func<LegacyTradeScreenMapping, CancellationToken, Task<LegacyParameterReview>>? _reviewFactory;
    private CancellationTokenRegistration _parentCancellation;
    private LegacyParameterReview? _draft;
    private bool _busy, _closed;
    /// <summary>
    /// _revision counts input edits so an awaited preview can tell whether it is stale; _page is
    /// the zero-based page index into the location rows.
    /// </summary>
    private int _revision, _page;
    private const int PageSize = 50;
    private readonly CancellationTokenSource _lifetime = new();

    public LegacyTradePositionsWindow()
    {
        InitializeComponent();
        // Rebuilds the grid when the language changes so the header and disposition texts follow
        // it.
        ReplayLocalization.FollowLanguage(this, ShowPage);
        Closed += (_, _) =>
        {
            _closed = true;
            _lifetime.Cancel();
            _parentCancellation.Dispose();
        };
        // Header cells sit in grid row 0 and are shifted down by the vertical scroll offset, which
        // keeps them pinned at the top while the data rows scroll underneath.
        ScreenPositionsScroll.ScrollChanged += (_, _) =>
        {
            foreach (var child in ScreenPositionsGrid.Children.Where(child => Grid.GetRow(child) == 0))
            {
                child.RenderTransform = new Avalonia.Media.TranslateTransform(0, ScreenPositionsScroll.Offset.Y);
            }
        };
    }

    public LegacyTradePositionsWindow(
        LegacyParameterReview review,
        Func<LegacyTradeScreenMapping, CancellationToken, Task<LegacyParameterReview>> factory,
        CancellationToken parentToken) : this()
    {
        _reviewFactory = factory;
        // Inputs are prefilled only when the review carries a mapping; otherwise they keep their
        // initial values.
        if (review.TradeScreenMapping is { } mapping)
        {
            SourceOriginXInput.Value = mapping.SourceX;
            SourceOriginYInput.Value = mapping.SourceY;
            SourceScaleInput.Value = StableNumerics.ToDecimal(mapping.SourceScale);
            TargetOriginXInput.Value = mapping.TargetX;
            TargetOriginYInput.Value = mapping.TargetY;
            TargetScaleInput.Value = StableNumerics.ToDecimal(mapping.TargetScale);
        }
        // The token callback can run on any thread, so closing is posted to the UI thread, and
        // _closed stops a second Close after the window has already shut.
        _parentCancellation = parentToken.Register(() => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            if (!_closed) Close();
        }));
    }

    private void InputsChanged(object? sender, RoutedEventArgs e)
    {
        _revision++;
        _draft = null;
        // Named controls may still be null if this handler fires early, so the visible reset is
        // skipped then while the revision bump and draft drop still happen.
        if (ConfirmScreenPositionsInput is null) return;
        ConfirmScreenPositionsInput.IsChecked = false;
        ScreenPositionsGrid.Children.Clear();
        Loc.BindExpression(ScreenPositionsSummaryLabel, TextBlock.TextProperty,
            () => Loc.Text("Replay_Inputs_changed_Review_the_proposed_positions__2c3e371"), "Replay_");
        ScreenPositionPageLabel.Text = "";
        PreviousScreenRowsButton.IsEnabled = NextScreenRowsButton.IsEnabled = false;
        UpdateUse();
    }

    /// <summary>
    /// Accepts only whole numbers, so 12.5 or an empty box throws an ArgumentException whose
    /// localized message ends up in the status label through PreviewPositions.
    /// </summary>
    private static int Origin(NumericUpDown input)
    {
        if (input.Value is not { } value || value != decimal.Truncate(value))
            throw new ArgumentException(Loc.Text("Replay_Enter_both_integer_origins_ef3be87"));
        return (int)value;
    }

    private static double Scale(NumericUpDown input) => StableNumerics.ToDouble(input.Value ?? throw new ArgumentException(Loc.Text("Replay_Enter_both_display_scales_311971b")));

    /// <summary>
    /// A row counts as a screen position when its parameter name contains the location marker,
    /// compared case-sensitively.
    /// </summary>
    private static bool IsPosition(LegacyParameterReviewRow row) => row.Parameter.Contains("_FORM_TWSTRADE_LOCATION_", StringComparison.Ordinal);

    private async void PreviewPositions(object? sender, RoutedEventArgs e)
    {
        if (_busy || _closed || _reviewFactory is null) return;
        _draft = null;
        ConfirmScreenPositionsInput.IsChecked = false;
        _busy = true;
        PreviewScreenPositionsButton.IsEnabled = false;
        UpdateUse();
        // Captured before the await so the result can be matched against edits made while the
        // factory runs.
        var revision = _revision;
        try
        {
            var mapping = new LegacyTradeScreenMapping(
                Origin(SourceOriginXInput), Origin(SourceOriginYInput), Scale(SourceScaleInput),
                Origin(TargetOriginXInput), Origin(TargetOriginYInput), Scale(TargetScaleInput));
            mapping.Validate();
            var draft = await _reviewFactory(mapping, _lifetime.Token);
            // If the window closed or any input changed during the await, the result is thrown
            // away and the grid keeps the changed-inputs state.
            if (_closed || revision != _revision) return;
            _draft = draft;
            // A new draft always starts on the first page.
            _page = 0;
            ShowPage();
            var rows = draft.Rows.Where(IsPosition).ToArray();
            Loc.BindExpression(ScreenPositionsSummaryLabel, TextBlock.TextProperty,
                () => Loc.Format("Replay_0_source_coordinate_rows_1_mapped_2_preserved_c66850a", rows.Length, rows.Count(row => row.Disposition == LegacyParameterDisposition.Mapped), rows.Count(row => row.Disposition == LegacyParameterDisposition.Preserved), draft.Invalid), "Replay_");
            Loc.BindExpression(ScreenPositionsStatusLabel, TextBlock.TextProperty,
                () => CanUse ? Loc.Text("Replay_Review_all_converted_positions_and_preserved__4564b07") : Loc.Text("Replay_No_complete_positions_mapped_or_errors_block__7bb5848"), "Replay_");
        }
        catch (OperationCanceledException) when (_closed) { }
        catch (Exception ex)
        {
            if (!_closed)
            {
                ScreenPositionsGrid.Children.Clear();
                ReplayLocalization.BindText(ScreenPositionsStatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(ex.Message));
            }
        }
        finally
        {
            _busy = false;
            if (!_closed)
            {
                PreviewScreenPositionsButton.IsEnabled = true;
                UpdateUse();
            }
        }
    }

    /// <summary>
    /// Requires the draft to be creatable and at least one location row to be Mapped; rows that are
    /// only Preserved do not count.
    /// </summary>
    private bool CanUse => _draft?.CanCreate == true && _draft.Rows.Any(row => IsPosition(row) && row.Disposition == LegacyParameterDisposition.Mapped);

    private void UpdateUse()
    {
        if (UseScreenPositionsButton is not null)
            UseScreenPositionsButton.IsEnabled = !_busy && CanUse && ConfirmScreenPositionsInput.IsChecked == true;
    }
    private void ConfirmationChanged(object? sender, RoutedEventArgs e) => UpdateUse();

    private void ShowPage()
    {
        // Without a draft there is nothing to page, so the grid is left as InputsChanged cleared
        // it.
        if (_draft is null) return;
        ScreenPositionsGrid.Children.Clear();
        ScreenPositionsGrid.RowDefinitions.Clear();
        ScreenPositionsGrid.ColumnDefinitions.Clear();
        // Seven widths match the seven headers and the seven values built for each row.
        foreach (var width in new[] { 55, 90, 240, 110, 110, 110, 360 })
            ScreenPositionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
        ScreenPositionsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        void Cell(int row, int column, string text, bool header = false)
        {
            var block = new TextBlock { Text = text, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Margin = new Avalonia.Thickness(5, 8), FontWeight = header ? Avalonia.Media.FontWeight.SemiBold : Avalonia.Media.FontWeight.Normal };
            ToolTip.SetTip(block, text);
            Control child = block;
            if (header)
            {
                block.Margin = default;
                // Headers are wrapped in a Border with the window background and ZIndex 1 so data
                // rows scrolling beneath the pinned header are hidden behind it.
                child = new Border { Child = block, Padding = new Avalonia.Thickness(5, 8), Background = Background, ZIndex = 1 };
            }
            Grid.SetRow(child, row);
            Grid.SetColumn(child, column);
            ScreenPositionsGrid.Children.Add(child);
        }
        foreach (var (header, index) in new[] {
            "#", Loc.Text("Replay_Review_e29a79f"), Loc.Text("Replay_Source_coordinate_6f17426"),
            Loc.Text("Replay_Source_value_5038212"), Loc.Text("Replay_Captured_e3d85d3"),
            Loc.Text("Replay_Proposed_70cbd1d"), Loc.Text("Replay_Reason_f219cc0")
        }.Select((value, index) => (value, index))) Cell(0, index, header, true);
        var all = _draft.Rows.Where(IsPosition).ToArray();
        // With 120 location rows and _page 1, Skip 50 and Take 50 yield rows 51 to 100; on _page 2
        // only 20 remain.
        var entries = all.Skip(_page * PageSize).Take(PageSize).ToArray();
        for (var index = 0; index < entries.Length; index++)
        {
            var row = entries[index];
            ScreenPositionsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var values = new[] { row.Row.ToString(System.Globalization.CultureInfo.InvariantCulture), ReplayLocalization.Choice(row.Disposition), row.Parameter, row.SourceValue, row.Before, row.After, ReplayLocalization.Text(row.Note) };
            for (var column = 0; column < values.Length; column++) Cell(index + 1, column, values[column]);
        }
        // An empty page reports a start of 0, so it reads 0 to 0 of 0 instead of 1 to 0.
        Loc.BindExpression(ScreenPositionPageLabel, TextBlock.TextProperty,
            () => Loc.Format("Replay_Rows_0_1_of_2_0e5f46e", entries.Length == 0 ? 0 : _page * PageSize + 1, _page * PageSize + entries.Length, all.Length), "Replay_");
        PreviousScreenRowsButton.IsEnabled = _page > 0;
        // For 120 rows, Next is enabled on pages 0 and 1 because 50 and 100 are below 120, and
        // disabled on page 2 because 150 is not.
        NextScreenRowsButton.IsEnabled = (_page + 1) * PageSize < all.Length;
    }

    private void PreviousRows(object? sender, RoutedEventArgs e)
    {
        if (_page <= 0) return;
        _page--;
        ShowPage();
        // Scrolls back to the top so the new page starts at its first row and the pinned header is
        // back in place.
        ScreenPositionsScroll.Offset = default;
    }
    private void NextRows(object? sender, RoutedEventArgs e)
    {
        // Relies on the enabled state that ShowPage computed, which blocks paging past the last
        // row.
        if (!NextScreenRowsButton.IsEnabled) return;
        _page++;
        ShowPage();
        ScreenPositionsScroll.Offset = default;
    }
    /// <summary>
    /// Rechecks the button state so the window only returns a draft that meets the use conditions;
    /// the draft becomes the window's close result.
    /// </summary>
    private void UsePositions(object? sender, RoutedEventArgs e) { if (UseScreenPositionsButton.IsEnabled) Close(_draft); }
    private void CloseReview(object? sender, RoutedEventArgs e) => Close();
}
