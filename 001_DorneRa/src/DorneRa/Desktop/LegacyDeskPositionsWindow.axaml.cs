/*
 * Builds a modal review of how legacy desk screen coordinates would be remapped, and returns the
 * reviewed draft only after the user confirms it. The user edits origins, scales and conversion
 * flags, then asks for a preview; a supplied factory turns those inputs into a draft review
 * asynchronously. The draft's position rows are shown fifty per page, with a header row that stays
 * pinned while scrolling. A revision counter discards results that arrive after the inputs
 * changed. Closing the window, or cancelling the parent token, cancels any pending preview.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

public partial class LegacyDeskPositionsWindow : Window
{
    /// <summary>
    /// Selects the rows that every count, page and the Use check are based on; other parameter rows
    /// in a draft are never shown here.
    /// </summary>
    private static bool IsPosition(LegacyParameterReviewRow row) =>
        LegacyParameterPresetConversion.IsDeskPositionParameter(row.Parameter);
    /// <summary>
    /// Cancelled when the window closes, so a pending factory call started by a preview can stop.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Stays null when the parameterless constructor is used, and then previewing does nothing.
    /// </summary>
    private Func<LegacyDeskWindowMapping, CancellationToken, Task<LegacyParameterReview>>? _reviewFactory;
    private CancellationTokenRegistration _parentCancellation;
    private LegacyParameterReview? _draft;
    /// <summary>
    /// _busy blocks a second preview while one is awaiting; _closed stops any work against the
    /// window after it has closed.
    /// </summary>
    private bool _busy, _closed;
    /// <summary>
    /// _revision goes up on every input edit; _page is zero-based.
    /// </summary>
    private int _revision, _page;
    private const int PageSize = 50;

    /// <summary>
    /// Header cells sit in grid row 0 and are shifted down by the vertical scroll offset, so they
    /// stay visible while data rows scroll under them. On close, the handler cancels pending work
    /// and removes the parent-token callback.
    /// </summary>
    public LegacyDeskPositionsWindow() { InitializeComponent(); ReplayLocalization.FollowLanguage(this, () => ShowPage()); Closed += (_, _) => { _closed = true; _lifetime.Cancel(); _parentCancellation.Dispose(); }; ScreenPositionsScroll.ScrollChanged += (_, _) => { foreach (Control child in ScreenPositionsGrid.Children.Where(child => Grid.GetRow(child) == 0)) child.RenderTransform = new Avalonia.Media.TranslateTransform(0, ScreenPositionsScroll.Offset.Y); }; }

    public LegacyDeskPositionsWindow(
        LegacyParameterReview review,
        Func<LegacyDeskWindowMapping, CancellationToken, Task<LegacyParameterReview>> factory,
        CancellationToken parentToken)
        : this()
    {
        _reviewFactory = factory;
        // When the review carries no earlier mapping, the inputs keep their designer defaults.
        var mapping = review.DeskWindowMapping;
        if (mapping is not null)
        {
            SourceOriginXInput.Value = mapping.Screen.SourceX;
            SourceOriginYInput.Value = mapping.Screen.SourceY;
            SourceScaleInput.Value = StableNumerics.ToDecimal(mapping.Screen.SourceScale);
            TargetOriginXInput.Value = mapping.Screen.TargetX;
            TargetOriginYInput.Value = mapping.Screen.TargetY;
            TargetScaleInput.Value = StableNumerics.ToDecimal(mapping.Screen.TargetScale);
            MdiSourceScaleInput.Value = StableNumerics.ToDecimal(mapping.Mdi.SourceScale);
            MdiTargetOriginXInput.Value = mapping.Mdi.TargetX;
            MdiTargetOriginYInput.Value = mapping.Mdi.TargetY;
            MdiTargetScaleInput.Value = StableNumerics.ToDecimal(mapping.Mdi.TargetScale);
            ConvertHeatMapFrInput.IsChecked = mapping.ConvertHeatMapFr;
            ConvertHeatMapUsInput.IsChecked = mapping.ConvertHeatMapUs;
            ConvertDebugInput.IsChecked = mapping.ConvertDebug;
            ConvertEventsInput.IsChecked = mapping.ConvertEvents;
        }
        // The token callback may run on any thread, so closing is posted to the UI thread, and
        // _closed avoids closing a window that is already shut.
        _parentCancellation = parentToken.Register(() => Dispatcher.UIThread.Post(() => { if (!_closed) Close(); }));
    }

    /// <summary>
    /// Any edit invalidates the current draft and confirmation, so the Use button cannot apply
    /// positions computed from older inputs. The early return covers the case where the handler
    /// fires before the named controls are assigned.
    /// </summary>
    private void InputsChanged(object? sender, RoutedEventArgs e) { _revision++; _draft = null; if (ConfirmScreenPositionsInput is null) return; ConfirmScreenPositionsInput.IsChecked = false; ScreenPositionsGrid.Children.Clear(); Loc.BindExpression(ScreenPositionsSummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Inputs_changed_Review_the_proposed_positions__2c3e371"), prefix: "Replay_"); ScreenPositionPageLabel.Text = ""; PreviousScreenRowsButton.IsEnabled = NextScreenRowsButton.IsEnabled = false; UpdateUse(); }

    /// <summary>
    /// Accepts only whole numbers: 12.0 gives 12, while 12.5 or an empty box throws. A value
    /// outside the int range throws OverflowException from the cast; PreviewPositions catches
    /// either error and shows it as the status text.
    /// </summary>
    private static int Origin(NumericUpDown input) => input.Value is { } value && decimal.Truncate(value) == value ? (int)value : throw new ArgumentException(Loc.Text("Replay_Enter_both_integer_origins_ef3be87"));
    /// <summary>
    /// An empty box throws with a localized message.
    /// </summary>
    private static double Scale(NumericUpDown input) => StableNumerics.ToDouble(input.Value ?? throw new ArgumentException(Loc.Text("Replay_Enter_both_display_scales_311971b")));

    /// <summary>
    /// The captured revision is compared after the await, so a result computed from inputs that
    /// were edited meanwhile is dropped.
    /// </summary>
    private async void PreviewPositions(object? sender, RoutedEventArgs e)
    {
        if (_busy || _closed || _reviewFactory is null) return;
        _draft = null;
        ConfirmScreenPositionsInput.IsChecked = false;
        _busy = true; PreviewScreenPositionsButton.IsEnabled = false; UpdateUse();
        int revision = _revision;
        try
        {
            // The MDI mapping always uses a source origin of (0, 0); only its source scale comes
            // from the inputs.
            var mapping = new LegacyDeskWindowMapping(
                new LegacyTradeScreenMapping(Origin(SourceOriginXInput), Origin(SourceOriginYInput), Scale(SourceScaleInput), Origin(TargetOriginXInput), Origin(TargetOriginYInput), Scale(TargetScaleInput)),
                new LegacyTradeScreenMapping(0, 0, Scale(MdiSourceScaleInput), Origin(MdiTargetOriginXInput), Origin(MdiTargetOriginYInput), Scale(MdiTargetScaleInput)),
                ConvertHeatMapFrInput.IsChecked == true, ConvertHeatMapUsInput.IsChecked == true,
                ConvertDebugInput.IsChecked == true, ConvertEventsInput.IsChecked == true);
            // Runs before the factory is called, and anything it throws ends up in the status
            // label through the general catch.
            mapping.Validate();
            var draft = await _reviewFactory(mapping, _lifetime.Token);
            // For example, if revision 3 was captured and an edit raised it to 4 during the await,
            // this result is discarded.
            if (_closed || revision != _revision) return;
            _draft = draft; _page = 0; ShowPage();
            var rows = draft.Rows.Where(IsPosition).ToArray();
            // Shows the number of position rows, how many were mapped and preserved, and the
            // draft's Invalid value. The lambda captures this draft's rows.
            Loc.BindExpression(ScreenPositionsSummaryLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_source_coordinate_rows_1_mapped_2_preserved_c66850a", rows.Length, rows.Count(row => row.Disposition == LegacyParameterDisposition.Mapped), rows.Count(row => row.Disposition == LegacyParameterDisposition.Preserved), draft.Invalid), prefix: "Replay_");
            Loc.BindExpression(ScreenPositionsStatusLabel, TextBlock.TextProperty, () => CanUse ? Loc.Text("Replay_Review_all_converted_positions_and_preserved__4564b07") : Loc.Text("Replay_No_complete_positions_mapped_or_errors_block__7bb5848"), prefix: "Replay_");
        }
        catch (OperationCanceledException) when (_closed) { }
        catch (Exception error) { if (!_closed) { ScreenPositionsGrid.Children.Clear(); ReplayLocalization.BindText(ScreenPositionsStatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(error.Message)); } }
        finally { _busy = false; if (!_closed) { PreviewScreenPositionsButton.IsEnabled = true; UpdateUse(); } }
    }

    /// <summary>
    /// Use requires a draft that can be created and at least one mapped position row.
    /// </summary>
    private bool CanUse => _draft?.CanCreate == true && _draft.Rows.Any(row => IsPosition(row) && row.Disposition == LegacyParameterDisposition.Mapped);
    /// <summary>
    /// The null check covers calls made before the named controls exist.
    /// </summary>
    private void UpdateUse() { if (UseScreenPositionsButton is not null) UseScreenPositionsButton.IsEnabled = !_busy && CanUse && ConfirmScreenPositionsInput.IsChecked == true; }
    private void ConfirmationChanged(object? sender, RoutedEventArgs e) => UpdateUse();
    /// <summary>
    /// Rebuilds the whole grid on every call. The eight column widths match the eight headers and
    /// the eight values per row.
    /// </summary>
    private void ShowPage()
    {
        if (_draft is null) return;
        ScreenPositionsGrid.Children.Clear(); ScreenPositionsGrid.RowDefinitions.Clear(); ScreenPositionsGrid.ColumnDefinitions.Clear();
        foreach (int width in new[] { 55, 90, 240, 110, 200, 110, 110, 360 }) ScreenPositionsGrid.ColumnDefinitions.Add(new() { Width = new(width) });
        void Cell(int row, int column, string text, bool header = false)
        {
            var field = new TextBlock { Text = text, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Margin = new(5, 8), FontWeight = header ? Avalonia.Media.FontWeight.SemiBold : Avalonia.Media.FontWeight.Normal };
            ToolTip.SetTip(field, text);
            Control cell = field;
            if (header)
            {
                field.Margin = default;
                // The opaque window background and a higher ZIndex let the shifted header cover
                // rows that scroll beneath it.
                cell = new Border { Child = field, Padding = new(5, 8), Background = Background, ZIndex = 1 };
            }
            Grid.SetRow(cell, row); Grid.SetColumn(cell, column); ScreenPositionsGrid.Children.Add(cell);
        }
        ScreenPositionsGrid.RowDefinitions.Add(new(Avalonia.Controls.GridLength.Auto));
        string[] headers = { "#", Loc.Text("Replay_Review_e29a79f"), Loc.Text("Replay_Source_coordinate_6f17426"), Loc.Text("Replay_Source_value_5038212"), Loc.Text("Replay_Target_window_43a6556"), Loc.Text("Replay_Captured_e3d85d3"), Loc.Text("Replay_Proposed_70cbd1d"), Loc.Text("Replay_Reason_f219cc0") };
        for (int column = 0; column < headers.Length; column++) Cell(0, column, headers[column], true);
        var rows = _draft.Rows.Where(IsPosition).ToArray();
        // Page 2 skips 100 rows and takes up to 50.
        var entries = rows.Skip(_page * PageSize).Take(PageSize).ToArray();
        int displayRow = 1;
        for (int index = 0; index < entries.Length; index++)
        {
            var row = entries[index]; ScreenPositionsGrid.RowDefinitions.Add(new(Avalonia.Controls.GridLength.Auto));
            string[] values = { row.Row.ToString(System.Globalization.CultureInfo.InvariantCulture), ReplayLocalization.Choice(row.Disposition), row.Parameter, row.SourceValue, ReplayLocalization.Text(row.Target), ReplayLocalization.Text(row.Before), ReplayLocalization.Text(row.After), ReplayLocalization.Text(row.Note) };
            for (int column = 0; column < values.Length; column++) Cell(displayRow, column, values[column]);
            displayRow++;
        }
        // With 120 rows on page 2 this reads rows 101 to 120 of 120; an empty page shows 0 to 0.
        Loc.BindExpression(ScreenPositionPageLabel, TextBlock.TextProperty, () => Loc.Format("Replay_Rows_0_1_of_2_0e5f46e", entries.Length == 0 ? 0 : _page * PageSize + 1, _page * PageSize + entries.Length, rows.Length), prefix: "Replay_");
        // Next is enabled while rows remain beyond this page, e.g. 150 < 120 is false on page 2 of
        // 120 rows.
        PreviousScreenRowsButton.IsEnabled = _page > 0; NextScreenRowsButton.IsEnabled = (_page + 1) * PageSize < rows.Length;
    }
    /// <summary>
    /// The scroll offset is reset so the new page starts at its top.
    /// </summary>
    private void PreviousRows(object? sender, RoutedEventArgs e) { if (_page > 0) { _page--; ShowPage(); ScreenPositionsScroll.Offset = default; } }
    /// <summary>
    /// The button's enabled state is used as the bound check, because it was computed from the row
    /// count in ShowPage.
    /// </summary>
    private void NextRows(object? sender, RoutedEventArgs e) { if (NextScreenRowsButton.IsEnabled) { _page++; ShowPage(); ScreenPositionsScroll.Offset = default; } }
    /// <summary>
    /// The draft becomes the dialog result only under the same conditions that enable the button.
    /// </summary>
    private void UsePositions(object? sender, RoutedEventArgs e) { if (UseScreenPositionsButton.IsEnabled) Close(_draft); }
    /// <summary>
    /// Closes without a result, so no positions are applied.
    /// </summary>
    private void CloseReview(object? sender, RoutedEventArgs e) => Close();
}
