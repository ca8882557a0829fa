/*
 * A review-then-export window for one data family. The user sets the family and an optional zone
 * and currency, then captures a snapshot through the supplied delegate. A preview is built off the
 * UI thread and shown in a grid 100 rows per page, and it can be exported only after the user
 * ticks a confirmation on an exportable preview. Capture and export both go through Work, which
 * runs one operation at a time under a token linked to the lifetime token. Any change to the
 * settings discards the preview, and a close requested mid-operation waits until that operation
 * finishes cancelling.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using TALRIVO.Persistence;
using System.Collections.Generic;
using System.Linq;

namespace TALRIVO.Desktop;

public partial class LegacyCurrentExportWindow : Window
{
    /// <summary>
    /// When null, the capture button stays disabled and CaptureCurrent throws before doing any
    /// work.
    /// </summary>
    private readonly Func<CancellationToken, Task<LegacyCurrentSnapshot>>? _capture;
    private readonly ILegacyExchangeFilePicker? _picker;
    private readonly CancellationToken _lifetime;
    private readonly string _root = "";
    /// <summary>
    /// Non-null exactly while Work is running an action; UpdateButtons and the Closing handler
    /// treat it as the busy flag.
    /// </summary>
    private CancellationTokenSource? _operation;
    private LegacyCurrentExport? _preview;
    /// <summary>
    /// Zero-based page index into the preview rows, at 100 rows per page.
    /// </summary>
    private int _page;
    /// <summary>
    /// _closed is set once Closed fires, after which Work refuses to start anything;
    /// _closeRequested marks a close that was deferred by an operation that was still running.
    /// </summary>
    private bool _closed, _closeRequested;
    /// <summary>
    /// Set only when the owner's closing pulled this window down mid-operation, so the owner can be
    /// closed again once cancellation completes.
    /// </summary>
    private Window? _ownerAwaitingClose;

    public LegacyCurrentExportWindow()
    {
        InitializeComponent();
        FamilyInput.ItemsSource = Enum.GetValues<LegacyExchangeFamily>();
        FamilyInput.SelectedIndex = 0;
        // Editing zone or currency text drops the preview, so a confirmed export never uses rows
        // built from older settings.
        foreach (var input in new[] { ZoneInput, CurrencyInput })
            input.PropertyChanged += (_, e) =>
            { if (e.Property == TextBox.TextProperty) ClearPreview(); };
        // Pins the header row by shifting every row-0 cell down by the vertical scroll offset;
        // header cells have ZIndex 1 so they paint over the body rows.
        CurrentRowsScroll.ScrollChanged += (_, _) =>
        {
            foreach (var control in CurrentRowsGrid.Children.Where(c => Grid.GetRow(c) == 0))
                control.RenderTransform = new TranslateTransform(0, CurrentRowsScroll.Offset.Y);
        };
        Closing += (_, e) =>
        {
            // Capture/export work is not abandoned. Close only after it honours
            // cancellation, so it cannot continue against disposed UI or session state.
            if (_operation is not null)
            {
                // The owner is remembered because cancelling this close also stalls the owner's
                // close, which Work then repeats.
                if (e.CloseReason == WindowCloseReason.OwnerWindowClosing)
                    _ownerAwaitingClose = Owner as Window;
                e.Cancel = true;
                _closeRequested = true;
                _operation.Cancel();
                CurrentExportStatus.Text = "Finishing cancellation before closing…";
                return;
            }
        };
        Closed += (_, _) =>
        {
            _closed = true;
            _operation?.Cancel();
        };
        UpdateButtons();
    }

    public LegacyCurrentExportWindow(
        string root,
        Func<CancellationToken, Task<LegacyCurrentSnapshot>>? capture,
        ILegacyExchangeFilePicker? picker,
        CancellationToken lifetime,
        LegacyExchangeFamily family)
        : this()
    {
        _root = root; _capture = capture; _picker = picker; _lifetime = lifetime;
        FamilyInput.SelectedItem = family;
        UpdateButtons();
    }

    /// <summary>
    /// An empty selection falls back to the enum's default member.
    /// </summary>
    private LegacyExchangeFamily Family => (LegacyExchangeFamily?)FamilyInput.SelectedItem ?? default(LegacyExchangeFamily);
    private void SettingsChanged(object? sender, SelectionChangedEventArgs e) => ClearPreview();
    private void ClearPreview()
    {
        // Returns early while the named controls are not yet assigned.
        if (CurrentRowsGrid is null) return;
        _preview = null; _page = 0;
        CurrentExportConfirmed.IsChecked = false;
        CurrentRowsGrid.Children.Clear();
        CurrentRowsGrid.RowDefinitions.Clear(); CurrentRowsGrid.ColumnDefinitions.Clear();
        CurrentReviewList.ItemsSource = null;
        CurrentPageLabel.Text = "No captured rows";
        CurrentSummaryLabel.Text = $"Capture {Family} data to review the proposed file.";
        CurrentExportStatus.Text = "Capture again after changing export settings.";
        UpdateButtons();
    }
    private async void CaptureCurrent(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Work(async token =>
    {
        if (_capture is null) throw new InvalidOperationException("Current workstation capture is unavailable.");
        // Settings are read before the first await and passed to BuildAsync by value.
        var family = Family; var zone = ZoneInput.Text?.Trim() ?? ""; var currency = CurrencyInput.Text?.Trim() ?? "";
        CurrentExportConfirmed.IsChecked = false;
        var snapshot = await _capture(token);
        // Builds on a thread-pool thread; Task.Run unwraps the inner task, so build exceptions and
        // cancellations reach Work's handlers.
        var preview = await Task.Run(() => LegacyCurrentExport.BuildAsync(
            family, snapshot, zone, currency, token), token);
        // Rechecked so that a cancelled operation never installs its preview, even if the build
        // returned normally.
        token.ThrowIfCancellationRequested();
        _preview = preview; _page = 0;
        CurrentExportConfirmed.IsChecked = false;
        CurrentSummaryLabel.Text = $"{family} · {preview.Rows.Count:N0} captured rows · {preview.CapturedUtc:u} · {preview.Errors.Count:N0} blocking errors";
        // Blocking errors come first, each with a prefix, followed by the informational notes.
        CurrentReviewList.ItemsSource = preview.Errors.Select(c => "Cannot export: " + c).Concat(preview.Notes).ToArray();
        RenderPage();
        CurrentExportTabs.SelectedItem = CurrentReviewTab;
        CurrentExportStatus.Text = preview.CanExport ? "Review the fields and format losses, then confirm to export this capture." : "Export blocked. Review the missing or incompatible data, then capture again.";
    });
    private void RenderPage()
    {
        var preview = _preview; if (preview is null) return;
        var columns = LegacyExchangeReader.Format(preview.Family).Columns
            .Select(c => c.Name).ToArray();
        CurrentRowsGrid.Children.Clear();
        CurrentRowsGrid.ColumnDefinitions.Clear(); CurrentRowsGrid.RowDefinitions.Clear();
        // Column 0 holds row numbers. Data column widths are 380 for parameter, 300 for value, 180
        // for any column starting with datetime, and 140 otherwise.
        CurrentRowsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(55)));
        foreach (var column in columns)
            CurrentRowsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(column == "parameter" ? 380 : column == "value" ? 300 : column.StartsWith("datetime") ? 180 : 140)));
        CurrentRowsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        Cell(0, 0, "#", header: true);
        for (var i = 0; i < columns.Length; i++) Cell(0, i + 1, columns[i], header: true);
        var row = 0;
        // Example with 250 rows and _page 2: 200 rows are skipped, 50 are shown, numbered 201 to
        // 250, and the label reads "201–250 of 250".
        foreach (var values in preview.Rows.Skip(_page * 100).Take(100))
        {
            row++; CurrentRowsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            Cell(row, 0, (_page * 100 + row).ToString());
            // Absent fields show as an em dash.
            for (var i = 0; i < columns.Length; i++) Cell(row, i + 1, values.GetValueOrDefault(columns[i]) ?? "—");
        }
        // Scrolling back to the top also resets the header translation on the next scroll event.
        CurrentRowsScroll.Offset = default;
        CurrentPageLabel.Text = preview.Rows.Count == 0 ? "No representable rows" : $"{_page*100+1:N0}–{Math.Min((_page+1)*100, preview.Rows.Count):N0} of {preview.Rows.Count:N0}";
        UpdateButtons();
    }
    private void PreviousPage(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { if (_page > 0) { _page--; RenderPage(); } }
    /// <summary>
    /// Advances only if another page remains; with 200 rows on page 1, (1+1)*100 = 200 is not less
    /// than 200, so nothing happens.
    /// </summary>
    private void NextPage(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { if (_preview is { } p && (_page + 1) * 100 < p.Rows.Count) { _page++; RenderPage(); } }
    private void ConfirmationChanged(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => UpdateButtons();
    private async void ExportCurrent(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Work(async token =>
    {
        var preview = _preview;
        // Repeats the conditions UpdateButtons enforces, so the export fails with a message
        // instead of running on an unconfirmed or blocked preview.
        if (preview?.CanExport != true || CurrentExportConfirmed.IsChecked != true || _picker is null)
            throw new InvalidOperationException("Capture and confirm a valid export review first.");
        var path = await _picker.ChooseDestinationAsync(preview.Family, token);
        // A null path means the picker was dismissed; this returns normally and leaves the preview
        // in place.
        if (path is null) { CurrentExportStatus.Text = "Export cancelled. The captured preview is kept."; return; }
        await Task.Run(() => preview.PublishAsync(path, _root, token), token);
        CurrentExportStatus.Text = $"Exported {preview.Rows.Count:N0} captured {preview.Family} rows in the reviewed legacy format. Current workstation data is kept.";
    });
    private void Cancel(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => _operation?.Cancel();
    private void CloseWindow(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();
    private async Task Work(Func<CancellationToken, Task> action)
    {
        if (_operation is not null || _closed) return;
        // Linking to _lifetime means shutdown cancels the action as well as the Cancel button; the
        // source is disposed when Work returns.
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime);
        _operation = operation; UpdateButtons();
        try { await action(operation.Token); }
        catch (OperationCanceledException) { CurrentExportStatus.Text = "Operation cancelled. The previous capture and existing files are kept."; }
        catch (Exception exception) { CurrentExportStatus.Text = exception.Message + (_preview is null ? "" : " The previous captured preview is kept."); }
        finally
        {
            // Cleared before Close is called so the Closing handler lets this close through
            // instead of deferring it again.
            _operation = null; UpdateButtons();
            if (_closeRequested && !_closed)
            {
                var remembered = _ownerAwaitingClose;
                _ownerAwaitingClose = null; Close();
                // Escape the modal window.Closed continuation. Closing a modal owner
                // while the secondary is still locking its page would strand export.
                if (remembered is not null)
                    Avalonia.Threading.Dispatcher.UIThread.Post(remembered.Close);
            }
        }
    }
    private void UpdateButtons()
    {
        if (ExportCurrentButton is null) return;
        // Busy or closed windows disable every input except Cancel.
        var idle = _operation is null && !_closed;
        CaptureCurrentButton.IsEnabled = idle && _capture is not null;
        FamilyInput.IsEnabled = idle;
        // Zone applies only to Accounts and Trades, and currency only to Accounts.
        ZoneInput.IsEnabled = idle && Family is LegacyExchangeFamily.Accounts or LegacyExchangeFamily.Trades;
        CurrencyInput.IsEnabled = idle && Family == LegacyExchangeFamily.Accounts;
        CurrentExportConfirmed.IsEnabled = idle && _preview?.CanExport == true;
        // Export needs an enabled confirmation box, which implies idle and exportable, and the box
        // must also be ticked.
        ExportCurrentButton.IsEnabled = CurrentExportConfirmed.IsEnabled && CurrentExportConfirmed.IsChecked == true;
        PreviousCurrentButton.IsEnabled = idle && _page > 0;
        NextCurrentButton.IsEnabled = idle && _preview is { } p && (_page + 1) * 100 < p.Rows.Count;
        CancelCurrentButton.IsEnabled = !idle && !_closed;
    }
    private void Cell(int row, int column, string value, bool header = false)
    {
        // Long values are trimmed with an ellipsis, so the tooltip carries the full text.
        var text = new TextBlock { Text = value, TextTrimming = TextTrimming.CharacterEllipsis, FontWeight = header ? FontWeight.SemiBold : FontWeight.Normal };
        ToolTip.SetTip(text, value);
        // Header cells use the window background so body rows scrolling underneath stay hidden.
        var border = new Border { Child = text, Padding = new Thickness(8), Background = header ? Background : null, ZIndex = header ? 1 : 0 };
        Grid.SetRow(border, row); Grid.SetColumn(border, column);
        CurrentRowsGrid.Children.Add(border);
    }
}
