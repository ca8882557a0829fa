/*
 * Lets a user open a legacy XML.zip file of one chosen family, read it on a background thread, and
 * page through its rows in a grid. It can save that file as a copy in a library folder under the
 * workstation root, export it, and turn Contracts or Parameters files into new saved presets.
 * Daily, Trades and Accounts copies are handed to caller-supplied callbacks by copy id. Every
 * button action runs through Work, which allows one operation at a time, links cancellation to the
 * controller and turns failures into status text. _dataset, _sourceCopyId, _imported and
 * _createdPreset are shared by all flows, are cleared whenever a new dataset is shown, and
 * UpdateButtons re-derives every enabled state from them after each change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using TALRIVO.Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Desktop;

/// <summary>Imports, reviews and exports the original legacy XML.zip formats without changing current settings.</summary>
public partial class LegacyExchangeWindow : Window
{
    /// <summary>
    /// Receives the id of a saved Accounts copy. The constructor assigns it with a null-forgiving
    /// operator and the parameterless constructor leaves it null, so every use checks for null
    /// first.
    /// </summary>
    private readonly Func<Guid, Task> _openAccounts;
    /// <summary>
    /// Future contract choices keyed by int, kept across repeated reviews of the same Contracts
    /// dataset. Each review gets a copy, so the background review never reads this live dictionary.
    /// </summary>
    private readonly Dictionary<int, TALRIVO.Persistence.LegacyFutureContractChoice> _futureChoices = new();
    /// <summary>
    /// Rows per grid page; also the cap on error lines placed in the contract review tooltip.
    /// </summary>
    private const int PageSize = 100;
    private readonly ILegacyExchangeFilePicker _picker;
    /// <summary>
    /// Null unless the workstation-root constructor ran; import, copy and conversion actions are
    /// disabled or refused without it.
    /// </summary>
    private readonly LegacyExchangeLibrary? _library;
    private readonly string? _workstationRoot;
    private readonly SessionDeskController? _controller;
    private readonly Func<TALRIVO.Domain.WorkspacePreset, Task>? _openPreset;
    /// <summary>
    /// Dataset currently shown. After an import it is replaced by the dataset read back from the
    /// saved copy.
    /// </summary>
    private LegacyExchangeDataset? _dataset;
    private LegacyContractReview? _contractReview;
    /// <summary>
    /// Id of the library copy behind the shown dataset, in Guid "N" format, which is also its
    /// directory name under the library path. Null means no copy exists yet, so conversion flows
    /// must import one first.
    /// </summary>
    private string? _sourceCopyId;
    /// <summary>
    /// Once set, blocks creating another preset from the same dataset until a different dataset is
    /// shown.
    /// </summary>
    private TALRIVO.Domain.WorkspacePreset? _createdPreset;
    /// <summary>
    /// Non-null exactly while Work is running an action; serves as the busy flag for buttons,
    /// closing and re-entry.
    /// </summary>
    private CancellationTokenSource? _operation;
    /// <summary>
    /// _closed is set once the window has closed, _closeRequested when a close was deferred until
    /// the running operation ends, and _imported stops a second import of the same dataset.
    /// </summary>
    private bool _closed, _closeRequested, _imported;
    /// <summary>
    /// Zero-based page index into _dataset.Rows.
    /// </summary>
    private int _page;
    /// <summary>
    /// Optional override for capturing the current desk; CaptureCurrentWorkspaceAsync is used when
    /// it is null.
    /// </summary>
    private Func<CancellationToken, Task<LegacyCurrentSnapshot>>? _captureCurrent;
    /// <summary>
    /// The single open current-export window, cleared when it closes.
    /// </summary>
    private LegacyCurrentExportWindow? _currentExportWindow;
    private readonly Func<Guid, Task> _openDaily;
    private readonly Func<Guid, Task> _openTrades;

    /// <summary>
    /// Makes sure an Accounts library copy exists and matches the shown dataset, then passes its id
    /// to the Accounts callback. An existing copy is re-inspected and its Sha256 compared;
    /// otherwise the dataset is imported and read back from the saved directory.
    /// </summary>
    private async void OpenAccountsHistory(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        if (_library is null || _openAccounts is null || _dataset?.Format.Family != LegacyExchangeFamily.Accounts) return;
        string? existing = _sourceCopyId; Guid id;
        if (existing is not null)
        {
            // Parses in the same "N" format that _sourceCopyId was written in.
            id = Guid.ParseExact(existing, "N");
            var inspected = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, existing), token), token);
            if (inspected.Dataset.Sha256 != _dataset.Sha256) throw new IOException("Accounts copy changed. Open it again before analysis.");
        }
        else
        {
            StatusLabel.Text = "Saving an independent Accounts copy before review…";
            var saved = await Task.Run(() => _library.ImportAsync(_dataset, token), token);
            id = saved.Receipt.Id; _sourceCopyId = id.ToString("N"); _imported = true;
            // Reading back uses CancellationToken.None, so once the save has finished, a cancel
            // still lets the shown dataset become the saved copy.
            var reloaded = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(saved.Directory, CancellationToken.None));
            _dataset = reloaded.Dataset;
        }
        // Checked after the save and reload so a cancelled run keeps the copy but does not open
        // the Accounts view.
        token.ThrowIfCancellationRequested();
        StatusLabel.Text = "Accounts copy saved. Its source observations remain separate from broker balances.";
        await _openAccounts(id);
    });
    /// <summary>
    /// Builds the controls and wires scrolling and closing behaviour. With this constructor alone
    /// there is no library, controller or callback, so only reading, paging and export are enabled.
    /// </summary>
    public LegacyExchangeWindow()
    {
        InitializeComponent();
        // Default picker backed by this window's StorageProvider; the other constructor may
        // replace it.
        _picker = new FilePicker(this);
        FamilySelector.ItemsSource = Enum.GetValues<LegacyExchangeFamily>();
        FamilySelector.SelectedIndex = 0;
        LibrarySelector.SelectionChanged += (_, _) => UpdateButtons();
        // Keeps the header row pinned: each row-0 cell is shifted down by the vertical scroll
        // offset. Cell gives header cells a background and higher ZIndex so they cover the body
        // rows beneath.
        RowsScroll.ScrollChanged += (_, _) =>
        {
            foreach (var child in RowsGrid.Children.OfType<Control>().Where(child => Grid.GetRow(child) == 0))
                child.RenderTransform = new TranslateTransform(0, RowsScroll.Offset.Y);
        };
        // While an operation runs, closing is refused and the operation is cancelled instead.
        // Work's finally block calls Close again once the action has unwound.
        Closing += (_, e) => { if (_operation is not null)
            {
                e.Cancel = true;
                _closeRequested = true;
                _operation.Cancel();
                StatusLabel.Text = "Finishing cancellation before closing…";
            } };
        // Marks the window closed so Work refuses new operations, and cancels any operation still
        // running.
        Closed += (_, _) => { _closed = true; _operation?.Cancel(); };
        UpdateButtons();
    }

    /// <summary>
    /// Full constructor. The base constructor already ran UpdateButtons before these fields were
    /// set, so it is called again at the end.
    /// </summary>
    public LegacyExchangeWindow(
        string workstationRoot,
        ILegacyExchangeFilePicker? picker = null,
        SessionDeskController? controller = null,
        Func<TALRIVO.Domain.WorkspacePreset, Task>? openPreset = null,
        Func<Guid, Task>? openDaily = null,
        Func<Guid, Task>? openAccounts = null,
        Func<Guid, Task>? openTrades = null,
        Func<CancellationToken, Task<LegacyCurrentSnapshot>>? captureCurrent = null) : this()
    {
        // Stored as an absolute path, and the library lives in its "legacy-exchanges" subfolder.
        _workstationRoot = Path.GetFullPath(workstationRoot);
        _library = new LegacyExchangeLibrary(Path.Combine(_workstationRoot, "legacy-exchanges"));
        _picker = picker ?? _picker;
        _controller = controller;
        _openPreset = openPreset;
        _openDaily = openDaily!;
        _openAccounts = openAccounts!;
        _openTrades = openTrades!; _captureCurrent = captureCurrent;
        UpdateButtons();
    }

    /// <summary>
    /// Falls back to Daily when the selector holds no LegacyExchangeFamily value.
    /// </summary>
    private LegacyExchangeFamily Family => FamilySelector.SelectedItem is LegacyExchangeFamily family ? family : LegacyExchangeFamily.Daily;

    /// <summary>
    /// Discards the shown dataset, its review state and the grid when the family changes, and shows
    /// that family's scope text with no file loaded.
    /// </summary>
    private void FamilyChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Returns while the named controls are not yet assigned, which leaves nothing to clear.
        if (DatasetScopeLabel is null) return;
        _dataset = null; _imported = false; ResetContractReview();
        RowsGrid.Children.Clear(); RowsGrid.ColumnDefinitions.Clear(); RowsGrid.RowDefinitions.Clear();
        DatasetSummaryLabel.Text = $"No {Family} file selected.";
        DatasetScopeLabel.Text = LegacyExchangeReader.Format(Family).Scope;
        DatasetWarningsLabel.Text = ""; DatasetWarningsLabel.IsVisible = false; PageLabel.Text = "No rows loaded.";
        UpdateButtons();
    }

    /// <summary>
    /// Asks the picker for a source of the selected family; a null path (dialog dismissed) leaves
    /// everything as it was. Reading and verification run on the thread pool, and ShowDataset runs
    /// after the await.
    /// </summary>
    private async void OpenFile(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        var path = await _picker.ChooseSourceAsync(Family, token);
        if (path is null) return;
        StatusLabel.Text = "Reading and verifying the legacy file…";
        var dataset = await Task.Run(() => LegacyExchangeReader.ReadAsync(path, Family, token), token);
        ShowDataset(dataset);
    });

    /// <summary>
    /// Re-inspects the selected library copy and refuses it if its receipt no longer equals the
    /// receipt captured when the list was loaded.
    /// </summary>
    private async void OpenCopy(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        if (LibrarySelector.SelectedItem is not CopyChoice choice) throw new InvalidOperationException("Choose an imported copy first.");
        var (receipt, dataset) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(choice.Entry.Directory, token), token);
        if (receipt != choice.Entry.Receipt) throw new IOException("The imported copy changed since listing. Refresh copies.");
        // The family is set before ShowDataset, so any reset caused by the family change happens
        // before the copy is shown.
        FamilySelector.SelectedItem = receipt.Family;
        ShowDataset(dataset, receipt.OriginalName);
        // Set after ShowDataset because ShowDataset clears both _imported and _sourceCopyId.
        _imported = true; _sourceCopyId = receipt.Id.ToString("N");
    });

    /// <summary>
    /// Public entry for opening a copy by id. Unlike Work's silent return, it throws at once when
    /// busy or closed. It loads the copy's directory under the library path and shows it as already
    /// imported.
    /// </summary>
    public Task ShowSourceCopyAsync(Guid id) =>
        _operation is not null || _closed ? throw new InvalidOperationException("Finish the current source operation before opening another copy.") :
        Work(async token =>
        {
            if (_library is null) throw new InvalidOperationException("This source review has no local library.");
            var (receipt, dataset) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, id.ToString("N")), token), token);
            token.ThrowIfCancellationRequested();
            FamilySelector.SelectedItem = receipt.Family;
            ShowDataset(dataset, receipt.OriginalName);
            _imported = true; _sourceCopyId = receipt.Id.ToString("N");
            StatusLabel.Text = "Saved source copy verified. Review its contents or export the original format.";
        });

    /// <summary>
    /// Makes the dataset current, returns to page 0, clears import and conversion state, and fills
    /// the summary and warnings. Example: Bytes 2560 shows as "2.5 KB".
    /// </summary>
    private void ShowDataset(LegacyExchangeDataset dataset, string? originalName = null)
    {
        _dataset = dataset; _page = 0; _imported = false; ResetContractReview();
        DatasetSummaryLabel.Text = $"{dataset.Format.Family} · {dataset.Rows.Count:N0} rows · {dataset.Bytes / 1024d:N1} KB · {originalName ?? Path.GetFileName(dataset.Path)}";
        DatasetScopeLabel.Text = dataset.Format.Scope;
        var warnings = new List<string>();
        if (dataset.ExtraColumns.Count > 0) warnings.Add($"{dataset.ExtraColumns.Count:N0} additional source fields are preserved and shown as columns.");
        // The tooltip lists the extra column names even when there are none.
        ToolTip.SetTip(DatasetWarningsLabel, string.Join(", ", dataset.ExtraColumns));
        if (dataset.NonFiniteNumbers > 0) warnings.Add($"{dataset.NonFiniteNumbers:N0} numeric values are non-finite (NaN/INF) and remain explicit source values.");
        DatasetWarningsLabel.Text = string.Join("\n", warnings);
        DatasetWarningsLabel.IsVisible = warnings.Count > 0;
        ShowPage();
        StatusLabel.Text = "File verified. Review its contents, import an independent copy or export the original format.";
    }

    /// <summary>
    /// Rebuilds the grid for the current page: a 55-px row-number column, then the format's columns
    /// followed by the extra source columns. Widths are 380 for "parameter", 300 for "value", 180
    /// for names starting with "datetime", and 140 otherwise.
    /// </summary>
    private void ShowPage()
    {    if (_dataset is null) return;
        var columns = _dataset.Format.Columns.Select(column => column.Name).Concat(_dataset.ExtraColumns).ToArray();
        var skip = _page * PageSize;
        RowsGrid.Children.Clear(); RowsGrid.ColumnDefinitions.Clear(); RowsGrid.RowDefinitions.Clear();
        RowsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(55)));
        foreach (var column in columns) RowsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(column == "parameter" ? 380 : column == "value" ? 300 : column.StartsWith("datetime") ? 180 : 140)));
        RowsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        Cell(0, 0, "#", true);
        for (var i = 0; i < columns.Length; i++) Cell(0, i + 1, columns[i], true);
        var outputRow = 0;
        foreach (var row in _dataset.Rows.Skip(skip).Take(PageSize))
        {
            outputRow++;
            RowsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            // Row numbers are one-based across pages: with _page 1, the first row shows 101.
            Cell(outputRow, 0, (skip + outputRow).ToString());
            for (var i = 0; i < columns.Length; i++)
                Cell(outputRow, i + 1, row.TryGetValue(columns[i], out var value) ? value ?? "(null)" : "—");
        }
        // Returns to the top so the pinned header translation restarts from zero.
        RowsScroll.Offset = default;
        // Example: 250 rows on _page 2 gives skip 200 and "Rows 201–250 of 250".
        PageLabel.Text = _dataset.Rows.Count == 0
            ? "0 rows." : $"Rows {skip + 1:N0}–{Math.Min(skip + PageSize, _dataset.Rows.Count):N0} of {_dataset.Rows.Count:N0}";
        UpdateButtons();
    }

    /// <summary>
    /// Adds one bordered text cell; the tooltip repeats the text because long values are trimmed
    /// with an ellipsis. Header cells take the window background and ZIndex 1 so they hide body
    /// cells scrolled beneath them.
    /// </summary>
    private void Cell(int row, int column, string text, bool header = false)
    {
        var label = new TextBlock
        {
            Text = text, TextTrimming = TextTrimming.CharacterEllipsis,
            FontWeight = header ? FontWeight.SemiBold : FontWeight.Normal, VerticalAlignment = VerticalAlignment.Center
        };
        ToolTip.SetTip(label, text);
        var border = new Border
        {
            Child = label, Padding = new Thickness(8), BorderThickness = new Thickness(0, 0, 0, 0.5), BorderBrush = Brushes.DimGray,
            Background = header ? Background : null, ZIndex = header ? 1 : 0
        };
        Grid.SetRow(border, row); Grid.SetColumn(border, column);
        RowsGrid.Children.Add(border);
    }
    private void PreviousPage(object? sender, RoutedEventArgs e) { if (_page > 0) { _page--; ShowPage(); } }
    /// <summary>
    /// Advances only while the next page would start before the row count: with 250 rows, _page 2
    /// gives 300, which is not below 250, so it stays.
    /// </summary>
    private void NextPage(object? sender, RoutedEventArgs e) { if (_dataset is not null && (_page + 1) * PageSize < _dataset.Rows.Count) { _page++; ShowPage(); } }

    /// <summary>
    /// Imports the shown dataset as a library copy, reads it back, shows the saved version, reloads
    /// the list and selects the new entry.
    /// </summary>
    private async void ImportCopy(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        var dataset = _dataset;
        if (dataset is null || _library is null || _imported) throw new InvalidOperationException("Open a source file and review it before importing a copy.");
        StatusLabel.Text = "Importing and verifying an independent source copy…";
        var entry = await Task.Run(() => _library.ImportAsync(dataset, token), token);
        // Set right after the import so a failure in the later steps still leaves the import
        // button disabled.
        _imported = true;
        try
        {
            // Verification and the list reload ignore cancellation so an already written copy is
            // always read back.
            var verified = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(entry.Directory, CancellationToken.None));
            ShowDataset(verified.Dataset, entry.Receipt.OriginalName);
            // ShowDataset cleared these, so they are restored for the saved copy.
            _imported = true; _sourceCopyId = entry.Receipt.Id.ToString("N");
            await LoadLibrary(CancellationToken.None);
            LibrarySelector.SelectedItem = LibrarySelector.Items.OfType<CopyChoice>().FirstOrDefault(choice => choice.Entry.Receipt.Id == entry.Receipt.Id);
        }
        catch (Exception ex)
        {
            // The copy exists even though verification or listing failed, so the message asks for
            // a refresh instead of presenting it as a failure.
            _imported = true;
            StatusLabel.Text = "Copy imported; refresh the library after resolving: " + ex.Message;
            return;
        }
        StatusLabel.Text = $"Imported {entry.Receipt.Rows:N0} {entry.Receipt.Family} rows as a verified source copy. Current desk data is kept.";
    });

    /// <summary>
    /// Writes the shown dataset in its original format to a user-chosen path; a dismissed dialog
    /// does nothing. The workstation root is passed to the export call.
    /// </summary>
    private async void ExportFile(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        var dataset = _dataset ?? throw new InvalidOperationException("Open a file first.");
        var destination = await _picker.ChooseDestinationAsync(dataset.Format.Family, token);
        if (destination is null) return;
        await Task.Run(() => LegacyExchangeLibrary.ExportAsync(dataset, destination, _workstationRoot!, token), token);
        StatusLabel.Text = "Exported the verified source fields in the original XML.zip format.";
    });

    private async void RefreshLibrary(object? sender, RoutedEventArgs e) => await Work(LoadLibrary);
    /// <summary>
    /// Lists library copies on the thread pool and wraps each in a CopyChoice for display. Does
    /// nothing without a library.
    /// </summary>
    private async Task LoadLibrary(CancellationToken token)
    {
        if (_library is not null) LibrarySelector.ItemsSource = (await Task.Run(() => _library.ListAsync(token), token))
            .Select(entry => new CopyChoice(entry)).ToArray();
    }
    private void Cancel(object? sender, RoutedEventArgs e) => _operation?.Cancel();
    private void CloseWindow(object? sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Runs one action at a time. Its token is cancelled by the Cancel button, by closing, or by
    /// the controller's Cancellation token. Cancellation and any other exception end up as status
    /// text rather than escaping the async void handlers.
    /// </summary>
    private async Task Work(Func<CancellationToken, Task> action)
    {
        // A second click while busy, or any call after closing, is ignored without a message.
        if (_operation is not null || _closed) return;
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_controller?.Cancellation ?? CancellationToken.None);
        _operation = operation;
        UpdateButtons();
        try
        {
            await action(operation.Token);
        }
        catch (OperationCanceledException)
        {
            StatusLabel.Text = "Operation cancelled. Previously verified data is kept.";
        }
        catch (Exception exception)
        {
            StatusLabel.Text = exception.Message;
        }
        finally
        {
            _operation = null;
            UpdateButtons();
            // Completes a close that was deferred while the action ran.
            if (_closeRequested && !_closed) Close();
        }
    }

    /// <summary>
    /// Re-derives every control's enabled and visible state. idle means not closed and no operation
    /// running. Each conversion card appears only for its own dataset family, and its button label
    /// depends on whether a library copy already exists.
    /// </summary>
    private void UpdateButtons()
    {
        var idle = !_closed && _operation is null;
        if (OpenCurrentExportButton is not null)
            OpenCurrentExportButton.IsEnabled = idle && _controller is not null && _workstationRoot is not null;
        UpdateContractButtons(idle);
        UpdateParameterButtons(idle);
        if (DailyConversionCard is not null)
        {
            DailyConversionCard.IsVisible = _dataset?.Format.Family == LegacyExchangeFamily.Daily;
            OpenDailyMarketsButton.Content = _sourceCopyId is null ? "Save copy & review in Markets" : "Review copy in Markets";
            OpenDailyMarketsButton.IsEnabled = idle && _library is not null && _openDaily is not null && _dataset?.Format.Family == LegacyExchangeFamily.Daily;
        }
        if (TradesConversionCard is not null)
        {
            TradesConversionCard.IsVisible = _dataset?.Format.Family == LegacyExchangeFamily.Trades;
            OpenTradesHistoryButton.Content = _sourceCopyId is null ? "Save copy & review in Trading" : "Review copy in Trading";
            OpenTradesHistoryButton.IsEnabled = idle && _library is not null && _openTrades is not null && _dataset?.Format.Family == LegacyExchangeFamily.Trades;
        }
        if (AccountsConversionCard is not null)
        {
            AccountsConversionCard.IsVisible = _dataset?.Format.Family == LegacyExchangeFamily.Accounts;
            OpenAccountsHistoryButton.Content = _sourceCopyId is null ? "Save copy & review in Accounts" : "Review copy in Accounts";
            OpenAccountsHistoryButton.IsEnabled = idle && _library is not null && _openAccounts is not null && _dataset?.Format.Family == LegacyExchangeFamily.Accounts;
        }
        FamilySelector.IsEnabled = OpenLegacyButton.IsEnabled = idle;
        RefreshLibraryButton.IsEnabled = idle && _library is not null;
        LibrarySelector.IsEnabled = idle;
        OpenCopyButton.IsEnabled = idle && LibrarySelector.SelectedItem is CopyChoice;
        ImportCopyButton.IsEnabled = idle && _dataset is not null && _library is not null && !_imported;
        ExportLegacyButton.IsEnabled = idle && _dataset is not null;
        // Cancel is usable only while an operation is running.
        CancelLegacyButton.IsEnabled = !idle && !_closed;
        PreviousPageButton.IsEnabled = idle && _dataset is not null && _page > 0;
        NextPageButton.IsEnabled = idle && _dataset is not null && (_page + 1) * PageSize < _dataset.Rows.Count;
    }

    /// <summary>
    /// Clears the review, future choices, copy id and created preset together, so any newly shown
    /// dataset needs its own copy and preset.
    /// </summary>
    private void ResetContractReview()
    {
        _contractReview = null;
        _futureChoices.Clear();
        _sourceCopyId = null;
        _createdPreset = null;
        if (ContractReviewLabel is not null)
            ContractReviewLabel.Text = "Review the selected Contracts universe to create a new workspace preset. Local request ids remain provenance; IB identities are resolved when applying while connected, or at the next connection.";
    }
    /// <summary>
    /// Futures can be chosen only while the review reports future requests and no preset exists.
    /// Creating also needs a controller and a review that allows creation.
    /// </summary>
    private void UpdateContractButtons(bool idle)
    {
        if (ContractConversionCard is null) return;
        ContractConversionCard.IsVisible = _dataset?.Format.Family == LegacyExchangeFamily.Contracts;
        ReviewContractsButton.IsEnabled = idle && _dataset?.Format.Family == LegacyExchangeFamily.Contracts;
        ChooseLegacyFuturesButton.IsEnabled = idle && _createdPreset is null && _contractReview?.FutureRequests.Count > 0;
        ContractPresetNameInput.IsEnabled = idle && _createdPreset is null;
        CreateContractPresetButton.IsEnabled = idle && _controller is not null && (_contractReview?.CanCreate ?? false) && _createdPreset is null;
        OpenCreatedPresetButton.IsEnabled = idle && _createdPreset is not null && _openPreset is not null;
    }

    /// <summary>
    /// Reviews the shown Contracts dataset on the thread pool with a snapshot of the current future
    /// choices.
    /// </summary>
    private async void ReviewContracts(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        var dataset = _dataset;
        if (dataset is null) return;
        var choices = new Dictionary<int, TALRIVO.Persistence.LegacyFutureContractChoice>(_futureChoices);
        var review = await Task.Run(() => LegacyContractPresetConversion.Review(dataset, choices), token);
        ShowContractReview(review);
    });

    /// <summary>
    /// Stores the review and summarises it. At most three errors are shown inline: five errors show
    /// three lines plus "… 2 more errors". The tooltip holds up to PageSize errors followed by one
    /// line per future mapping.
    /// </summary>
    private void ShowContractReview(LegacyContractReview review)
    {
        _contractReview = review;
        var summary = $"{review.Selected.Count:N0} compatible selected contracts · {review.AvailableRows:N0} available rows retained in source · {review.Errors.Count:N0} review errors.";
        ContractReviewLabel.Text = summary + "\n" + (review.Errors.Count == 0 ? "Selected universe only. A verified source copy and a new preset will be saved. Current desk, connection and three Records zones are kept until you apply the preset."
            : string.Join("\n", review.Errors.Take(3)) + (review.Errors.Count > 3 ? $"\n… {review.Errors.Count - 3:N0} more errors; see full review in tooltip." : ""));
        var futureRows = review.Selected.Where(row => row.Source.FutureChoice is not null)
            .Select(row => $"{row.Source.Stock} → {row.Instrument.DisplaySymbol} · {row.Instrument.LastTradeDateOrContractMonth} · {row.Instrument.Exchange}");
        ToolTip.SetTip(ContractReviewLabel, string.Join("\n", review.Errors.Take(PageSize).Concat(futureRows)));
        StatusLabel.Text = review.CanCreate
            ? (_futureChoices.Count > 0
                ? $"Review ready · {_futureChoices.Count} future choices kept. Name the new preset and create it."
                : "Review ready. Name the new preset and create it.")
            : "Conversion is blocked. Choose the missing future contracts here, or correct other source fields. No partial preset is saved.";
    }
    /// <summary>
    /// Opens the future contract dialog with the review's requests, the current choices, the
    /// controller's lookup (null without a controller) and a probe for an attached broker session.
    /// On a true result the choices are replaced as a whole and the dataset is reviewed again.
    /// </summary>
    private async void ChooseLegacyFutures(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        if (_contractReview is not { FutureRequests.Count: > 0 } review || _dataset is not { } dataset) return;
        var dialog = new LegacyFutureContractsWindow(review.FutureRequests, _futureChoices,
            _controller is null ? null : _controller.FindFutureContractsAsync, () => _controller?.BrokerSession.State == TALRIVO.Domain.BrokerConnectionState.Attached, token);
        if (await dialog.ShowDialog<bool>(this))
        {
            token.ThrowIfCancellationRequested();
            _futureChoices.Clear();
            foreach (var choice in dialog.Choices) _futureChoices[choice.Key] = choice.Value;
            var choices = new Dictionary<int, TALRIVO.Persistence.LegacyFutureContractChoice>(_futureChoices);
            var revised = await Task.Run(() => LegacyContractPresetConversion.Review(dataset, choices), token);
            ShowContractReview(revised);
        }
    });

    /// <summary>
    /// Creates a Contracts preset in order: re-read the source path and require the reviewed
    /// Sha256, then reuse or create the library copy, capture the current desk, build and save the
    /// preset. An error at any step before saving leaves no preset.
    /// </summary>
    private async void CreateContractPreset(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        if (_controller is null || _library is null || _dataset is null || _contractReview is not { CanCreate: true } review || _createdPreset is not null)
            throw new InvalidOperationException("Review a valid Contracts file first.");
        var name = ContractPresetNameInput.Text?.Trim() ?? "";
        // Trimmed first, so an all-space name counts as empty and is rejected.
        if (name.Length is 0 or > 80) throw new ArgumentException("Preset name must contain 1–80 characters.");
        StatusLabel.Text = "Verifying the reviewed source before creating the preset…";
        var verified = await Task.Run(() => LegacyExchangeReader.ReadAsync(_dataset.Path, LegacyExchangeFamily.Contracts, token), token);
        if (verified.Sha256 != review.Sha256) throw new IOException("The source changed after review. Open and review it again.");
        string? existingId = _sourceCopyId;
        if (existingId is not null)
        {
            var existing = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, existingId), token), token);
            if (existing.Receipt.Sha256 != review.Sha256) throw new IOException("The source copy no longer matches the reviewed file.");
        }
        else
        {
            var entry = await Task.Run(() => _library.ImportAsync(verified, token), token);
            _sourceCopyId = entry.Receipt.Id.ToString("N"); _imported = true;
            var reloaded = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(entry.Directory, CancellationToken.None));
            _dataset = reloaded.Dataset;
        }
        token.ThrowIfCancellationRequested();
        // The desk is captured only after the copy is settled, with cancellation checked on both
        // sides.
        var current = await _controller.CapturePresetAsync("Current desk for legacy conversion");
        token.ThrowIfCancellationRequested();
        var preset = LegacyContractPresetConversion.Create(review, current, name, _sourceCopyId);
        await _controller.Store.SavePresetAsync(preset);
        _createdPreset = preset;
        StatusLabel.Text = $"Created preset “{preset.Name}” with {preset.Instruments.Count:N0} selected contracts. Open Presets to review and apply it. The current desk is kept.";
        // A failed list refresh only adds to the status; the saved preset stays.
        try { await LoadLibrary(CancellationToken.None); }
        catch (Exception exception) { StatusLabel.Text += " Copy listing could not refresh: " + exception.Message; }
    });

    /// <summary>
    /// Runs inside Work so the open is blocked while another operation is in progress.
    /// </summary>
    private async void OpenCreatedPreset(object? sender, RoutedEventArgs e) => await Work(async _ =>
    {
        if (_createdPreset is not null && _openPreset is not null) await _openPreset(_createdPreset);
    });
    /// <summary>
    /// Default desk capture for the export window. Each instrument's DailyBars is copied into a new
    /// array, and the last three snapshot members are left null.
    /// </summary>
    private async Task<LegacyCurrentSnapshot> CaptureCurrentWorkspaceAsync(CancellationToken token)
    {
        if (_controller is null) throw new InvalidOperationException("Current workstation is unavailable.");
        var preset = await _controller.CapturePresetAsync("Legacy export capture"); token.ThrowIfCancellationRequested();
        return new LegacyCurrentSnapshot(DateTimeOffset.UtcNow, preset,
            _controller.Instruments.Select(state => state with { DailyBars = state.DailyBars.ToArray() }).ToArray(),
            null, null, null);
    }

    /// <summary>
    /// Opens the export window outside Work, so it is non-modal. Only one instance is kept: a
    /// second click activates the existing window.
    /// </summary>
    private void OpenCurrentExport(object? sender, RoutedEventArgs e)
    {
        if (_operation is not null || _closed || _controller is null || _workstationRoot is null) return;
        if (_currentExportWindow is not null) { _currentExportWindow.Activate(); return; }
        // The export window gets the controller's cancellation token and the family selected now.
        _currentExportWindow = new LegacyCurrentExportWindow(_workstationRoot, _captureCurrent ?? CaptureCurrentWorkspaceAsync, _picker, _controller.Cancellation, Family);
        _currentExportWindow.Closed += (_, _) => _currentExportWindow = null;
        _currentExportWindow.Show(this);
    }

    /// <summary>
    /// Same pattern as the Accounts flow: verify an existing Daily copy by Sha256 or save one
    /// first, then pass its id to the Markets callback.
    /// </summary>
    private async void OpenDailyMarkets(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        if (_library is null || _openDaily is null || _dataset?.Format.Family != LegacyExchangeFamily.Daily) return;
        var dataset = _dataset; string? existing = _sourceCopyId; Guid id;
        if (existing is not null)
        {
            id = Guid.ParseExact(existing, "N");
            var inspected = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, existing), token), token);
            if (inspected.Dataset.Sha256 != dataset.Sha256) throw new IOException("Daily copy changed. Open it again before analysis.");
        }
        else
        {
            StatusLabel.Text = "Saving an independent Daily source copy before review…";
            var saved = await Task.Run(() => _library.ImportAsync(dataset, token), token);
            id = saved.Receipt.Id; _sourceCopyId = id.ToString("N"); _imported = true;
            var reloaded = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(saved.Directory, CancellationToken.None));
            _dataset = reloaded.Dataset;
        }
        token.ThrowIfCancellationRequested();
        StatusLabel.Text = "Daily copy saved. Markets will review the complete source before showing its historical analysis.";
        await _openDaily(id);
    });
    /// <summary>
    /// The parameter card shows for Parameters datasets; review needs a controller and no preset
    /// created yet.
    /// </summary>
    private void UpdateParameterButtons(bool idle)
    {
        if (ParameterConversionCard is null) return;
        ParameterConversionCard.IsVisible = _dataset?.Format.Family == LegacyExchangeFamily.Parameters;
        ReviewParametersButton.IsEnabled = idle && _controller is not null && _dataset?.Format.Family == LegacyExchangeFamily.Parameters && _createdPreset is null;
        OpenParameterPresetButton.IsEnabled = idle && _createdPreset is not null && _openPreset is not null;
    }
    /// <summary>
    /// Captures the current desk, reviews the parameters against it, and lets the dialog return a
    /// preset name. A null name ends the flow with nothing saved. Otherwise the source is
    /// re-verified, the copy is reused or created, and the preset is saved.
    /// </summary>
    private async void ReviewParameters(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        if (_controller is null || _library is null || _dataset?.Format.Family != LegacyExchangeFamily.Parameters || _createdPreset is not null) return;
        StatusLabel.Text = "Capturing the current desk for parameter review…";
        var captured = await _controller.CapturePresetAsync("Desk captured for legacy parameter review");
        token.ThrowIfCancellationRequested();
        var dataset = _dataset;
        var review = await Task.Run(() => LegacyParameterPresetConversion.Review(dataset, captured), token);
        // The re-review callback closes over the same dataset and captured desk, so adjusted
        // quotes, trades and windows are reviewed against one fixed snapshot.
        var dialog = new LegacyParameterReviewWindow(review, token, null, null, (quotes, trades, windows, cancellation) => Task.Run(() => LegacyParameterPresetConversion.Review(dataset, captured, quotes, trades, windows), cancellation));
        var name = await dialog.ShowDialog<string?>(this);
        token.ThrowIfCancellationRequested();
        if (name is null)
        {
            StatusLabel.Text = "Parameter review closed. Current settings and saved presets are kept.";
            return;
        }
        // Uses the dialog's revised review when it produced one; its Sha256 is what the re-read
        // source must match.
        review = dialog.ReviewedParameters ?? review;
        StatusLabel.Text = "Verifying the parameter source before saving its reviewed preset…";
        var verified = await Task.Run(() => LegacyExchangeReader.ReadAsync(dataset.Path, LegacyExchangeFamily.Parameters, token), token);
        if (verified.Sha256 != review.Sha256) throw new IOException("The source changed after review. Open and review it again.");
        string? existing = _sourceCopyId;
        if (existing is not null)
        {
            var inspected = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, existing), token), token);
            if (inspected.Receipt.Sha256 != review.Sha256) throw new IOException("The source copy no longer matches the reviewed file.");
        }
        else
        {
            var entry = await Task.Run(() => _library.ImportAsync(verified, token), token);
            _sourceCopyId = entry.Receipt.Id.ToString("N"); _imported = true;
            var reloaded = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(entry.Directory, CancellationToken.None));
            _dataset = reloaded.Dataset;
        }
        token.ThrowIfCancellationRequested();
        var preset = LegacyParameterPresetConversion.Create(review, name, _sourceCopyId);
        await _controller.Store.SavePresetAsync(preset);
        _createdPreset = preset;
        StatusLabel.Text = $"Created preset “{preset.Name}” · {review.Mapped} mapped settings · {review.Preserved} source rows preserved. Open Presets to review and apply. Current desk is kept.";
        try { await LoadLibrary(CancellationToken.None); }
        catch (Exception exception) { StatusLabel.Text += " Copy listing could not refresh: " + exception.Message; }
    });
    /// <summary>
    /// Same pattern for Trades: verify or save the copy, then pass its id to the Trading callback.
    /// </summary>
    private async void OpenTradesHistory(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        if (_library is null || _openTrades is null || _dataset?.Format.Family != LegacyExchangeFamily.Trades) return;
        string? existing = _sourceCopyId; Guid id;
        var dataset = _dataset;
        if (existing is not null)
        {
            id = Guid.ParseExact(existing, "N");
            var inspected = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, existing), token), token);
            if (inspected.Dataset.Sha256 != dataset.Sha256) throw new IOException("Trades copy changed. Open it again before analysis.");
        }
        else
        {
            StatusLabel.Text = "Saving an independent Trades copy before review…";
            var saved = await Task.Run(() => _library.ImportAsync(dataset, token), token);
            id = saved.Receipt.Id; _sourceCopyId = id.ToString("N"); _imported = true;
            var reloaded = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(saved.Directory, CancellationToken.None));
            _dataset = reloaded.Dataset;
        }
        token.ThrowIfCancellationRequested();
        StatusLabel.Text = "Trades copy saved. Its source completed transactions remain separate from broker executions.";
        await _openTrades(id);
    });
    /// <summary>
    /// List entry for one library copy; ToString supplies the text shown in LibrarySelector.
    /// </summary>
    private sealed record CopyChoice(LegacyExchangeEntry Entry)
    {
        public override string ToString() => $"{Entry.Receipt.Family} · {Entry.Receipt.Rows:N0} rows · {Entry.Receipt.OriginalName}";
    }

    /// <summary>
    /// Default picker using Avalonia storage dialogs filtered to *.xml.zip. The token is checked
    /// only after a dialog returns, so a cancelled choice is discarded rather than the dialog
    /// closed. A file with no local path yields null, which callers treat like a dismissed dialog.
    /// </summary>
    private sealed class FilePicker : ILegacyExchangeFilePicker
    {
        private readonly Window _window;
    private static readonly FilePickerFileType Type = new("Legacy XML.zip") { Patterns = ["*.xml.zip"] };
        public FilePicker(Window window) => _window = window;

        public async Task<string?> ChooseSourceAsync(LegacyExchangeFamily family, CancellationToken token)
        {
            var files = await _window.StorageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions { Title = "Open " + family + " legacy file", AllowMultiple = false, FileTypeFilter = [Type] });
            token.ThrowIfCancellationRequested();
            return files.FirstOrDefault()?.TryGetLocalPath();
        }
        public async Task<string?> ChooseDestinationAsync(LegacyExchangeFamily family, CancellationToken token)
        {
            // The suggested name combines the family with today's local date in yyyy-MM-dd form.
            var file = await _window.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Export " + family, SuggestedFileName = family + " - " + DateTimeOffset.Now.ToString("yyyy-MM-dd") + ".xml.zip",
                FileTypeChoices = [Type]
            });
            token.ThrowIfCancellationRequested();
            return file?.TryGetLocalPath();
        }
    }
}
