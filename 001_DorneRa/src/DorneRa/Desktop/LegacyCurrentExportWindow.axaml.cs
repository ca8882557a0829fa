/*
 * Lets a user capture a snapshot of the workstation's current data, turn it into a paged preview
 * for the chosen legacy exchange family, review its errors and notes, confirm it, and publish it
 * to a picked file. Capture and export both run through Work, which allows one operation at a time
 * under a cancellation source linked to the injected lifetime token and reports cancellation or
 * failure in the status text. Changing the family, zone or currency clears the preview, so only a
 * capture made with the current settings can be exported. Closing while an operation runs is
 * deferred: the close is cancelled, the operation is cancelled, and Work closes the window, and an
 * owner that was closing, once the operation finishes. UpdateButtons recomputes the enabled state
 * of the controls after each state change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

/// <summary>Captures, previews, and publishes this workstation's current data in a legacy exchange format.</summary>
public partial class LegacyCurrentExportWindow : Window
{
    /// <summary>
    /// Null when built by the parameterless constructor; that keeps the capture button disabled and
    /// makes CaptureCurrent throw.
    /// </summary>
    private readonly Func<CancellationToken, Task<LegacyCurrentSnapshot>>? _capture;
    private readonly ILegacyExchangeFilePicker? _picker;
    /// <summary>
    /// The parameterless constructor leaves this as the default token, which is never cancelled.
    /// </summary>
    private readonly CancellationToken _lifetime;
    private readonly string _root = "";
    /// <summary>
    /// Non-null exactly while Work is running; it serves both as the busy flag and as the handle
    /// that Cancel and the closing handler use.
    /// </summary>
    private CancellationTokenSource? _operation;
    private LegacyCurrentExport? _preview;
    /// <summary>
    /// Zero-based index of the displayed page of 100 rows.
    /// </summary>
    private int _page;
    /// <summary>
    /// _closed is set by the Closed event; _closeRequested records a close that was postponed until
    /// the running operation ends.
    /// </summary>
    private bool _closed, _closeRequested;
    /// <summary>
    /// Owner whose own closing triggered this window's close; Work closes it after the operation
    /// ends.
    /// </summary>
    private Window? _ownerAwaitingClose;

    /// <summary>Creates a view whose capture is unavailable.</summary>
    public LegacyCurrentExportWindow()
    {
        InitializeComponent();
        FamilyInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        CurrentReviewList.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        FamilyInput.ItemsSource = Enum.GetValues<LegacyExchangeFamily>();
        FamilyInput.SelectedIndex = 0;
        // Any text edit in zone or currency invalidates the preview, because both values feed
        // BuildAsync.
        foreach (var input in new[] { ZoneInput, CurrencyInput })
            input.PropertyChanged += delegate(object? _, AvaloniaPropertyChangedEventArgs e)
            {
                if (e.Property == TextBox.TextProperty) ClearPreview();
            };
        // Keeps the header row visible by shifting the row-0 cells down by the vertical scroll
        // offset; their ZIndex of 1 from Cell draws them over the data cells.
        CurrentRowsScroll.ScrollChanged += delegate { foreach (var header in CurrentRowsGrid.Children.OfType<Control>().Where(c => Grid.GetRow(c) == 0)) header.RenderTransform = new TranslateTransform(0, CurrentRowsScroll.Offset.Y); };
        Closing += delegate(object? _, WindowClosingEventArgs e)
        {
            // With no operation running, the window closes normally.
            if (_operation is null) return;
            if (e.CloseReason == WindowCloseReason.OwnerWindowClosing) _ownerAwaitingClose = Owner as Window;
            // The close is vetoed and the operation is cancelled; Work's finally block then
            // finishes the close.
            e.Cancel = true; _closeRequested = true; _operation.Cancel();
            Loc.BindExpression(CurrentExportStatus, TextBlock.TextProperty, () => Loc.Text("Replay_Finishing_cancellation_before_closing_68bf2cb"), "Replay_");
        };
        Closed += delegate
        {
            _closed = true;
            // Stops an operation that is still running; _closed already prevents Work from
            // starting a new one.
            _operation?.Cancel();
        };
        UpdateButtons();
    }

    /// <summary>Creates the current-data exporter with one injected snapshot action and file picker.</summary>
    public LegacyCurrentExportWindow(string root,
            Func<CancellationToken, Task<LegacyCurrentSnapshot>> capture,
            ILegacyExchangeFilePicker picker,
            CancellationToken lifetime,
            LegacyExchangeFamily family) : this()
    {
        _root = root;
        _capture = capture; _picker = picker; _lifetime = lifetime;
        // UpdateButtons runs again because _capture is now set and the capture button can be
        // enabled.
        FamilyInput.SelectedItem = family;
        UpdateButtons();
    }

    /// <summary>
    /// Falls back to the enum's default value when nothing is selected.
    /// </summary>
    private LegacyExchangeFamily Family => (LegacyExchangeFamily?)FamilyInput.SelectedItem ?? default;

    private void SettingsChanged(object? sender, SelectionChangedEventArgs e)
    {
        ClearPreview();
    }

    private void ClearPreview()
    {
        // Returns if the grid field is not yet assigned.
        if (CurrentRowsGrid is null) return;
        _preview = null;
        _page = 0;
        CurrentExportConfirmed.IsChecked = false;
        CurrentRowsGrid.Children.Clear(); CurrentRowsGrid.RowDefinitions.Clear(); CurrentRowsGrid.ColumnDefinitions.Clear();
        CurrentReviewList.ItemsSource = null;
        Loc.BindExpression(CurrentPageLabel, TextBlock.TextProperty, () => Loc.Text("Replay_No_captured_rows_74ebc23"), "Replay_");
        Loc.BindExpression(CurrentSummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Capture_f9708e7") + Family + Loc.Text("Replay_data_to_review_the_proposed_file_2b34be1"), "Replay_");
        Loc.BindExpression(CurrentExportStatus, TextBlock.TextProperty, () => Loc.Text("Replay_Capture_again_after_changing_export_settings_a7b72bd"), "Replay_");
        UpdateButtons();
    }

    private async void CaptureCurrent(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await Work(async token =>
        {
            // Thrown inside Work, so the message appears in the status text instead of escaping.
            if (_capture is null) throw new InvalidOperationException(Loc.Text("Replay_Current_workstation_capture_is_unavailable_beebb55"));
            var family = Family;
            // Settings are read before the first await, so the preview reflects the values present
            // when capture started.
            var zone = ZoneInput.Text?.Trim() ?? "";
            var currency = CurrencyInput.Text?.Trim() ?? "";
            CurrentExportConfirmed.IsChecked = false;
            var snapshot = await _capture(token);
            // The preview is built on the thread pool to keep the UI responsive; if it is
            // cancelled, _preview keeps the previous capture.
            var preview = await Task.Run(() => LegacyCurrentExport.BuildAsync(family, snapshot, zone, currency, token), token);
            token.ThrowIfCancellationRequested();
            _preview = preview;
            _page = 0;
            CurrentExportConfirmed.IsChecked = false;
            Loc.BindExpression(CurrentSummaryLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_1_N0_captured_rows_2_u_3_N0_blocking_errors_dfb3aea", family, preview.Rows.Count, preview.CapturedUtc, preview.Errors.Count), "Replay_");
            // Blocking errors come first, each with a prefix, and the notes follow.
            CurrentReviewList.ItemsSource = preview.Errors.Select(e => Loc.Text("Replay_Cannot_export_b1c1788") + e).Concat(preview.Notes).ToArray();
            RenderPage();
            CurrentExportTabs.SelectedItem = CurrentReviewTab;
            Loc.BindExpression(CurrentExportStatus, TextBlock.TextProperty, () => preview.CanExport ? Loc.Text("Replay_Review_the_fields_and_format_losses_then_conf_010d177") : Loc.Text("Replay_Export_blocked_Review_the_missing_or_incompat_9f5d9fc"), "Replay_");
        });
    }

    private void RenderPage()
    {
        var p = _preview;
        if (p is null) return;
        // Column names come from the family's format and are used as keys into each row's
        // dictionary.
        var columns = LegacyExchangeReader.Format(p.Family).Columns.Select(c => c.Name).ToArray();
        CurrentRowsGrid.Children.Clear();
        CurrentRowsGrid.ColumnDefinitions.Clear(); CurrentRowsGrid.RowDefinitions.Clear();
        // A 55-pixel row-number column, then widths by name: "parameter" 380, "value" 300, names
        // starting with "datetime" 180, all others 140.
        CurrentRowsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(55)));
        foreach (var column in columns)
            CurrentRowsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(column == "parameter" ? 380 :
                column == "value" ? 300 : column.StartsWith("datetime") ? 180 : 140)));
        CurrentRowsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        Cell(0, 0, "#", true);
        for (var c = 0; c < columns.Length; c++) Cell(0, c + 1, columns[c], true);
        var row = 0;
        // Page 2 shows source rows 201 to 300; row numbers are _page * 100 + row, so the first one
        // is 201.
        foreach (var source in p.Rows.Skip(_page * 100).Take(100))
        {
            row++;
            CurrentRowsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            Cell(row, 0, (_page * 100 + row).ToString());
            // A column missing from the row appears as an em dash.
            for (var c = 0; c < columns.Length; c++) Cell(row, c + 1, source.GetValueOrDefault(columns[c]) ?? "—");
        }
        // Each new page starts scrolled back to the top.
        CurrentRowsScroll.Offset = default;
        // With 250 rows on page 2, the arguments are 201, Math.Min(300, 250) = 250 and 250.
        Loc.BindExpression(CurrentPageLabel, TextBlock.TextProperty, () => p.Rows.Count == 0 ? Loc.Text("Replay_No_representable_rows_bbc88db") : Loc.Format("Replay_0_N0_1_N0_of_2_N0_3f29e2c", _page * 100 + 1, Math.Min((_page + 1) * 100, p.Rows.Count), p.Rows.Count), "Replay_");
        UpdateButtons();
    }

    private void Cell(int row, int column, string value, bool header = false)
    {
        // Header cells take the window's background so the data scrolled underneath them stays
        // hidden.
        var cell = new Border { Child = new TextBlock { Text = value, TextTrimming = TextTrimming.CharacterEllipsis, FontWeight = header ? FontWeight.SemiBold : FontWeight.Normal }, Padding = new Avalonia.Thickness(8), Background = header ? Background : null, ZIndex = header ? 1 : 0 };
        // The tooltip shows the full value, which the ellipsis trimming may cut off.
        ToolTip.SetTip(cell.Child, value);
        Grid.SetRow(cell, row); Grid.SetColumn(cell, column);
        CurrentRowsGrid.Children.Add(cell);
    }

    private void PreviousPage(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { if (_page > 0) { _page--; RenderPage(); } }
    /// <summary>
    /// Advances only while another row exists: with 250 rows on page 2, (2 + 1) * 100 = 300 is not
    /// below 250, so it stops.
    /// </summary>
    private void NextPage(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { var p = _preview; if (p is not null && (_page + 1) * 100 < p.Rows.Count) { _page++; RenderPage(); } }
    private void ConfirmationChanged(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => UpdateButtons();

    private async void ExportCurrent(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await Work(async token =>
        {
            var preview = _preview;
            // The same conditions that enable the button are checked again; a failure becomes a
            // status message through Work.
            if (preview?.CanExport != true || CurrentExportConfirmed.IsChecked != true || _picker is null)
                throw new InvalidOperationException(Loc.Text("Replay_Capture_and_confirm_a_valid_export_review_fir_a9b31e1"));
            var path = await _picker.ChooseDestinationAsync(preview.Family, token);
            // A null path means the picker was dismissed; the preview and confirmation stay in
            // place.
            if (path is null)
            {
                Loc.BindExpression(CurrentExportStatus, TextBlock.TextProperty, () => Loc.Text("Replay_Export_cancelled_The_captured_preview_is_kept_11c0617"), "Replay_");
                return;
            }
            // Publishing runs on the thread pool with the root directory given at construction.
            await Task.Run(() => preview.PublishAsync(path, _root, token), token);
            Loc.BindExpression(CurrentExportStatus, TextBlock.TextProperty, () => Loc.Format("Replay_Exported_0_N0_captured_1_rows_in_the_reviewed_dc658c8", preview.Rows.Count, preview.Family), "Replay_");
        });
    }

    /// <summary>
    /// This only signals cancellation; Work reports the result and resets its state.
    /// </summary>
    private void Cancel(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => _operation?.Cancel();
    private void CloseWindow(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();

    private async Task Work(Func<CancellationToken, Task> action)
    {
        // Calls made while an operation is running, or after the window has closed, are silently
        // ignored.
        if (_operation is not null || _closed) return;
        // Linked to the lifetime token, so cancelling either one stops the action; the source is
        // disposed when Work returns.
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime);
        _operation = operation;
        UpdateButtons();
        // Cancellation gets its own message; any other exception shows its message, with a note
        // appended when a preview still exists.
        try { await action(operation.Token); }
        catch (OperationCanceledException)
        { Loc.BindExpression(CurrentExportStatus, TextBlock.TextProperty, () => Loc.Text("Replay_Operation_cancelled_The_previous_capture_and__eba9df6"), "Replay_"); }
        catch (Exception ex)
        { Loc.BindExpression(CurrentExportStatus, TextBlock.TextProperty, () => ex.Message + (_preview is null ? "" : Loc.Text("Replay_The_previous_captured_preview_is_kept_d78988e")), "Replay_"); }
        finally
        {
            // Cleared before UpdateButtons so that the controls become enabled again.
            _operation = null;
            UpdateButtons();
            // Completes a close that was postponed; the _closed check avoids closing a window that
            // has already closed.
            if (_closeRequested && !_closed)
            {
                var owner = _ownerAwaitingClose;
                _ownerAwaitingClose = null;
                Close();
                // The owner's close is posted so that it runs after this window's close has been
                // handled.
                if (owner is not null) Dispatcher.UIThread.Post(owner.Close);
            }
        }
    }

    private void UpdateButtons()
    {
        if (ExportCurrentButton is null) return;
        // Ready means the window is idle and still open.
        var ready = _operation is null && !_closed;
        CaptureCurrentButton.IsEnabled = ready && _capture is not null;
        FamilyInput.IsEnabled = ready;
        // The zone applies only to the Accounts and Trades families, and the currency applies only
        // to Accounts.
        ZoneInput.IsEnabled = ready && Family is LegacyExchangeFamily.Accounts or LegacyExchangeFamily.Trades;
        CurrencyInput.IsEnabled = ready && Family == LegacyExchangeFamily.Accounts;
        CurrentExportConfirmed.IsEnabled = ready && _preview?.CanExport == true;
        // Export needs a preview that can be exported and has been explicitly confirmed.
        ExportCurrentButton.IsEnabled = CurrentExportConfirmed.IsEnabled && CurrentExportConfirmed.IsChecked == true;
        PreviousCurrentButton.IsEnabled = ready && _page > 0;
        NextCurrentButton.IsEnabled = ready && _preview is { } p && (_page + 1) * 100 < p.Rows.Count;
        // Cancel is available only while an operation is running in an open window.
        CancelCurrentButton.IsEnabled = !ready && !_closed;
    }
}
