/*
 * Lets the user choose a legacy exchange family, read and verify a source file, page through its
 * rows in a grid, import it as a copy into a library under the workstation root, and reopen stored
 * copies. The loaded dataset, its page, whether it is already stored and the id of its stored copy
 * live in fields shared by every handler. ShowDataset resets that state and ShowPage rebuilds the
 * grid from it, so callers that reopen a stored copy must set the import flags after calling
 * ShowDataset. Async handlers run inside Work with a cancellation token, and closing the window
 * during a running operation cancels it first.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using TALRIVO.Application;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class LegacyExchangeWindow : Window
{
    /// <summary>
    /// Receives the library id of an Accounts copy. OpenAccountsHistory calls it only after that
    /// copy is confirmed or newly imported.
    /// </summary>
    private readonly Func<Guid, Task>? _openAccounts;
    /// <summary>
    /// Set to a FilePicker over this window by the parameterless constructor. The workstation
    /// constructor replaces it only when a picker is passed.
    /// </summary>
    private readonly ILegacyExchangeFilePicker _picker;
    /// <summary>
    /// Null when only the parameterless constructor ran. Import, Accounts history and opening
    /// copies by id then refuse or do nothing.
    /// </summary>
    private readonly LegacyExchangeLibrary? _library;
    private readonly string? _workstationRoot;
    /// <summary>
    /// Dataset shown in the grid. It is null until a file is read or a copy inspected, and
    /// FamilyChanged clears it again.
    /// </summary>
    private LegacyExchangeDataset? _dataset;
    /// <summary>
    /// Id of the stored copy behind the current dataset, in the 32-hex-digit "N" format, which is
    /// also its directory name in the library.
    /// </summary>
    private string? _sourceCopyId;
    /// <summary>
    /// Non-null means an operation is in progress. ShowSourceCopyAsync refuses to start while it is
    /// set, and Closing cancels it.
    /// </summary>
    private CancellationTokenSource? _operation;
    private bool _closed;
    private bool _closeRequested;
    /// <summary>
    /// True once the current dataset exists in the library. ImportCopy refuses to import it a
    /// second time.
    /// </summary>
    private bool _imported;
    /// <summary>
    /// Zero-based page index. The first row shown is _page * PageSize.
    /// </summary>
    private int _page;
    private const int PageSize = 100;
    private readonly SessionDeskController? _controller;
    private readonly Func<WorkspacePreset, Task>? _openPreset;
    private LegacyContractReview? _contractReview;
    private WorkspacePreset? _createdPreset;
    private Func<CancellationToken, Task<LegacyCurrentSnapshot>>? _captureCurrent;
    private LegacyCurrentExportWindow? _currentExportWindow;
    private readonly Func<Guid, Task>? _openDaily;
    private readonly Func<Guid, Task>? _openTrades;
    private readonly Dictionary<int, LegacyFutureContractChoice> _futureChoices = [];

    /// <summary>
    /// Opens an Accounts history for the loaded Accounts data. It reuses a known copy after
    /// checking its SHA-256 against the dataset; otherwise it imports the dataset first and then
    /// passes the copy id to _openAccounts.
    /// </summary>
    private async void OpenAccountsHistory(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await Work(async token =>
        {
            // Returns silently without a library, a callback, a dataset, or when the dataset is
            // not Accounts.
            if (_library is null || _openAccounts is null || _dataset is not { } dataset || dataset.Format.Family != LegacyExchangeFamily.Accounts)
            {
                return;
            }
            var existing = _sourceCopyId;
            Guid id;
            if (existing is not null)
            {
                // ParseExact with "N" reverses the ToString("N") used when _sourceCopyId was
                // stored.
                id = Guid.ParseExact(existing, "N");
                // Re-reads the stored copy so that a copy changed on disk is caught by the hash
                // comparison.
                var (_, files) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, existing), token), token);
                if (files.Sha256 != dataset.Sha256)
                {
                    throw new IOException(Loc.Text("Replay_Accounts_copy_changed_Open_it_again_before_an_cc98bfc"));
                }
            }
            else
            {
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Saving_an_independent_Accounts_copy_before_re_1b225f0"));
                var entry = await Task.Run(() => _library.ImportAsync(dataset, token), token);
                id = entry.Receipt.Id;
                _sourceCopyId = id.ToString("N");
                _imported = true;
                (_, _dataset) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(entry.Directory, CancellationToken.None));
            }
            // Cancellation is checked only after any import, just before handing off to the
            // callback.
            token.ThrowIfCancellationRequested();
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Accounts_copy_saved_Its_source_observations_r_8c6f46c"));
            await _openAccounts(id);
        });
    }
    public LegacyExchangeWindow()
    {
        InitializeComponent();
        ContractPresetNameInput.Text = Loc.Text("Replay_Legacy_contracts_350e4a1");
        FamilySelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        LibrarySelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        _picker = new FilePicker(this);
        FamilySelector.ItemsSource = Enum.GetValues<LegacyExchangeFamily>();
        FamilySelector.SelectedIndex = 0;
        LibrarySelector.SelectionChanged += (_, _) => UpdateButtons();
        // Keeps the header row visible by shifting every row-0 cell down by the vertical scroll
        // offset. For example, an offset of 250 moves the headers down 250.
        RowsScroll.ScrollChanged += (_, _) =>
        {
            foreach (var header in RowsGrid.Children.Where(child => Grid.GetRow(child) == 0))
            {
                header.RenderTransform = new TranslateTransform(0, RowsScroll.Offset.Y);
            }
        };
        // While an operation runs, the close is cancelled, recorded in _closeRequested, and the
        // operation is asked to cancel instead.
        Closing += (_, e) =>
        {
            if (_operation is not null)
            {
                e.Cancel = true;
                _closeRequested = true;
                _operation.Cancel();
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Finishing_cancellation_before_closing_68bf2cb"));
            }
        };
        // Marks the window closed so ShowSourceCopyAsync refuses later calls, and cancels anything
        // still running.
        Closed += (_, _) => { _closed = true; _operation?.Cancel(); };
        UpdateButtons();
    }
    /// <summary>
    /// Chains to the parameterless constructor, so the controls and default picker exist before the
    /// library is created at &lt;root&gt;/legacy-exchanges.
    /// </summary>
    public LegacyExchangeWindow(string workstationRoot, ILegacyExchangeFilePicker? picker = null, SessionDeskController? controller = null, Func<WorkspacePreset, Task>? openPreset = null, Func<Guid, Task>? openDaily = null, Func<Guid, Task>? openAccounts = null, Func<Guid, Task>? openTrades = null, Func<CancellationToken, Task<LegacyCurrentSnapshot>>? captureCurrent = null) : this()
    {
        _workstationRoot = Path.GetFullPath(workstationRoot);
        _library = new LegacyExchangeLibrary(Path.Combine(_workstationRoot, "legacy-exchanges"));
        _picker = picker ?? _picker;
        _controller = controller;
        _openPreset = openPreset;
        _openDaily = openDaily;
        _openAccounts = openAccounts;
        _openTrades = openTrades;
        _captureCurrent = captureCurrent;
        UpdateButtons();
    }

    /// <summary>
    /// Falls back to Trades when the selector holds no family.
    /// </summary>
    private LegacyExchangeFamily Family => FamilySelector.SelectedItem is LegacyExchangeFamily value ? value : LegacyExchangeFamily.Trades;

    private void FamilyChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Returns early while DatasetScopeLabel is still null, guarding against the event firing
        // before the named controls are set up.
        if (DatasetScopeLabel is null) { return; }
        // Changing family discards the loaded dataset, its import state and the grid.
        _dataset = null;
        _imported = false; ResetContractReview();
        RowsGrid.Children.Clear();
        RowsGrid.ColumnDefinitions.Clear();
        RowsGrid.RowDefinitions.Clear();
        Loc.BindExpression(DatasetSummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_No_85cdebe") + Family + Loc.Text("Replay_file_selected_c67463a"));
        DatasetScopeLabel.Text = LegacyExchangeReader.Format(Family).Scope;
        DatasetWarningsLabel.Text = "";
        DatasetWarningsLabel.IsVisible = false;
        Loc.BindExpression(PageLabel, TextBlock.TextProperty, () => Loc.Text("Replay_No_rows_loaded_7c1e174"));
        UpdateButtons();
    }
    private async void OpenFile(object sender, Avalonia.Interactivity.RoutedEventArgs e) => await Work(async token =>
    {
        var path = await _picker.ChooseSourceAsync(Family, token);
        // A null path means the picker was dismissed; nothing changes.
        if (path is null) { return; }
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Reading_and_verifying_the_legacy_file_8787f7b"));
        var dataset = await Task.Run(() => LegacyExchangeReader.ReadAsync(path, Family, token), token);
        ShowDataset(dataset);
    });
    private async void OpenCopy(object sender, Avalonia.Interactivity.RoutedEventArgs e) => await Work(async token =>
    {
        if (LibrarySelector.SelectedItem is not CopyChoice choice) { throw new InvalidOperationException(Loc.Text("Replay_Choose_an_imported_copy_first_e4fd763")); }
        var (receipt, dataset) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(choice.Entry.Directory, token), token);
        // Compares the fresh receipt with the listed one. A difference means the copy changed
        // since the library was listed.
        if (receipt != choice.Entry.Receipt) { throw new IOException(Loc.Text("Replay_The_imported_copy_changed_since_listing_Refre_4dd6dc0")); }
        // Setting the family can raise FamilyChanged, which clears the dataset, so ShowDataset and
        // the import flags must come after it.
        FamilySelector.SelectedItem = receipt.Family;
        // _imported and _sourceCopyId are set after ShowDataset because ShowDataset resets
        // _imported to false.
        ShowDataset(dataset, receipt.OriginalName); _imported = true; _sourceCopyId = receipt.Id.ToString("N");
    });
    /// <summary>
    /// Throws synchronously instead of starting while another operation runs or after the window
    /// has closed.
    /// </summary>
    public Task ShowSourceCopyAsync(Guid id) => _operation is not null || _closed
        ? throw new InvalidOperationException(Loc.Text("Replay_Finish_the_current_source_operation_before_op_833d441"))
        : Work(async token =>
        {
            if (_library is null)
            {
                throw new InvalidOperationException(Loc.Text("Replay_This_source_review_has_no_local_library_e36a787"));
            }
            var (receipt, dataset) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, id.ToString("N")), token), token);
            token.ThrowIfCancellationRequested();
            FamilySelector.SelectedItem = receipt.Family;
            ShowDataset(dataset, receipt.OriginalName);
            _imported = true;
            _sourceCopyId = receipt.Id.ToString("N");
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Saved_source_copy_verified_Review_its_content_17e3adf"));
        });
    /// <summary>
    /// Shows a dataset from page zero. It clears _imported and the contract review and lists
    /// warnings for extra source columns and non-finite numbers.
    /// </summary>
    private void ShowDataset(LegacyExchangeDataset dataset, string? originalName = null)
    {
        _dataset = dataset; _page = 0; _imported = false; ResetContractReview();
        // Size is shown in KB as Bytes / 1024.0, so 2048 bytes shows as 2.0. The original name
        // wins over the file name when given.
        Loc.BindExpression(DatasetSummaryLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_1_N0_rows_2_N1_KB_3_7cf48ad", dataset.Format.Family, dataset.Rows.Count, dataset.Bytes / 1024.0, originalName ?? Path.GetFileName(dataset.Path)));
        ReplayLocalization.BindText(DatasetScopeLabel, TextBlock.TextProperty, dataset.Format.Scope);
        var warnings = new List<string>();
        if (dataset.ExtraColumns.Count > 0) { warnings.Add(Loc.Format("Replay_0_N0_additional_source_fields_are_preserved_a_6d58b0e", dataset.ExtraColumns.Count)); }
        // The tooltip names the extra columns, comma-separated, even when there are none.
        ToolTip.SetTip(DatasetWarningsLabel, string.Join(", ", dataset.ExtraColumns));
        if (dataset.NonFiniteNumbers > 0) { warnings.Add(Loc.Format("Replay_0_N0_numeric_values_are_non_finite_NaN_INF_an_22b19ce", dataset.NonFiniteNumbers)); }
        ReplayLocalization.BindText(DatasetWarningsLabel, TextBlock.TextProperty, string.Join("\n", warnings));
        DatasetWarningsLabel.IsVisible = warnings.Count > 0;
        ShowPage();
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_File_verified_Review_its_contents_import_an_i_dc45324"));
    }
    private void ShowPage()
    {
        if (_dataset is not { } dataset) { return; }
        // Columns are the format's declared columns followed by the extra columns found in the
        // file.
        var columns = dataset.Format.Columns.Select(column => column.Name).Concat(dataset.ExtraColumns).ToArray();
        var start = _page * PageSize; RowsGrid.Children.Clear(); RowsGrid.ColumnDefinitions.Clear(); RowsGrid.RowDefinitions.Clear();
        RowsGrid.ColumnDefinitions.Add(new() { Width = new(55) });
        // Widths: "parameter" 380, "value" 300, names starting with "datetime" 180, all others
        // 140; the row-number column is 55.
        foreach (var column in columns) { RowsGrid.ColumnDefinitions.Add(new() { Width = new(column == "parameter" ? 380 : column == "value" ? 300 : column.StartsWith("datetime") ? 180 : 140) }); }
        RowsGrid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        Cell(0, 0, "#", true);
        for (int column = 0; column < columns.Length; column++) { Cell(0, column + 1, columns[column], true); }
        var count = 0;
        // On page 2, start is 200, so the rows are numbered 201 to 300.
        foreach (var row in dataset.Rows.Skip(start).Take(PageSize))
        {
            count++; RowsGrid.RowDefinitions.Add(new() { Height = GridLength.Auto }); Cell(count, 0, (start + count).ToString(), false);
            // A column missing from the row shows "—"; a present null value shows the localized
            // null text.
            for (int column = 0; column < columns.Length; column++) { Cell(count, column + 1, row.TryGetValue(columns[column], out var value) ? value ?? Loc.Text("Replay_null_fde49aa") : "—", false); }
        }
        RowsScroll.Offset = default;
        // The range is start+1 to min(start+100, count). With 250 rows on page 2 it shows 201–250
        // of 250; an empty dataset shows 0–0 of 0.
        Loc.BindExpression(PageLabel, TextBlock.TextProperty, () => Loc.Format("Replay_1_2_N0_3_N0_4_N0_of_N0_rows_d5585a1", Math.Min(start + 1, dataset.Rows.Count), Math.Min(start + PageSize, dataset.Rows.Count), dataset.Rows.Count));
        UpdateButtons();
    }
    private void PreviousPage(object sender, Avalonia.Interactivity.RoutedEventArgs e) { if (_page > 0) { _page--; ShowPage(); } }
    /// <summary>
    /// Advances only while rows remain. With 250 rows, page 2 gives (2+1)*100 = 300, which is not
    /// below 250, so it stops.
    /// </summary>
    private void NextPage(object sender, Avalonia.Interactivity.RoutedEventArgs e) { if (_dataset is not null && (_page + 1) * PageSize < _dataset.Rows.Count) { _page++; ShowPage(); } }
    private async void ImportCopy(object sender, Avalonia.Interactivity.RoutedEventArgs e) => await Work(async token =>
    {
        // Refuses when nothing is loaded, there is no library, or this dataset is already stored.
        if (_dataset is not { } dataset || _library is null || _imported) { throw new InvalidOperationException(Loc.Text("Replay_Open_a_source_file_and_review_it_before_impor_652b5c5")); }
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Importing_and_verifying_an_independent_source_33d5954"));
        var entry = await Task.Run(() => _library.ImportAsync(dataset, token), token);
        // Set right after the copy is written, so a later failure cannot allow a duplicate import.
        _imported = true;
        try
        {
            // After a successful import, the verification and library refresh ignore cancellation
            // and use CancellationToken.None.
            var (_, verified) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(entry.Directory, CancellationToken.None));
            ShowDataset(verified, entry.Receipt.OriginalName);
            // Set again because ShowDataset just reset it.
            _imported = true;
            _sourceCopyId = entry.Receipt.Id.ToString("N");
            await LoadLibrary(CancellationToken.None);
            // Selects the new copy by receipt id; FirstOrDefault leaves the selection null if the
            // copy is not listed.
            LibrarySelector.SelectedItem = LibrarySelector.Items.OfType<CopyChoice>().FirstOrDefault(choice => choice.Entry.Receipt.Id == entry.Receipt.Id);
        }
        catch (Exception error)
        {
            // A failure after the copy was written only reports the error in the status; the copy
            // stays marked imported.
            _imported = true;
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Copy_imported_refresh_the_library_after_resol_94745a1") + ReplayLocalization.Text(error.Message));
            return;
        }
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Format("Replay_Imported_0_N0_1_rows_as_a_verified_source_cop_ceb76dd", entry.Receipt.Rows, entry.Receipt.Family));
    });
}
