/*
 * Edits a header layout as a modal window: it copies a HeaderLayoutDocument into a
 * HeaderSettingsDraft, lets the user add, reorder, remove and edit clock and market blocks, and
 * passes the captured document to an apply callback before closing. Most edit handlers follow one
 * pattern: CaptureSelected writes the form into the draft, then RefreshList rebuilds the list and
 * form from the draft, with the _loading flag muting the change events that rebuilding fires.
 * Instrument choices come from six fixed market roles, the supplied instruments and instruments
 * already referenced by blocks, and optional search and resolve callbacks add more. _saving locks
 * the editor while applying, and _lookingUp with a cancellation source keeps lookups one at a time
 * and stops them on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class HeaderSettingsWindow : Window
{
    /// <summary>
    /// Holds the editable blocks, row count and row height; the form controls are only a view of it
    /// and reach it through CaptureSelected and the draft's update methods.
    /// </summary>
    private readonly HeaderSettingsDraft _draft;
    /// <summary>
    /// Choices offered by both instrument pickers; keys compare ignoring case, and AddChoice
    /// replaces an entry with a matching key instead of adding a second one.
    /// </summary>
    private readonly List<InstrumentChoice> _choices = [];
    /// <summary>
    /// Null when the parameterless constructor is used on its own; Apply then does nothing.
    /// </summary>
    private readonly Func<HeaderLayoutDocument, Task>? _apply;
    /// <summary>
    /// When null, the Find button is hidden.
    /// </summary>
    private readonly Func<string, CancellationToken, Task<IReadOnlyList<ResolvedInstrument>>>? _search;
    /// <summary>
    /// When null, a chosen search result is added as it is, without a resolve step.
    /// </summary>
    private readonly Func<ResolvedInstrument, CancellationToken, Task<ResolvedInstrument>>? _resolve;
    /// <summary>
    /// Replaced for each lookup; the Closed handler cancels and disposes the current one.
    /// </summary>
    private CancellationTokenSource? _lookupCancellation;
    /// <summary>
    /// Index of the block shown in the form, or -1 for none; the draft's Update, Add, Move and
    /// Remove return the index to use next.
    /// </summary>
    private int _selected = -1;
    /// <summary>
    /// True while controls are filled from code, so the change handlers this triggers do not write
    /// half-filled form values back into the draft.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// True while the apply callback is awaited; it blocks closing, edits and adding blocks.
    /// </summary>
    private bool _saving;
    private bool _lookingUp;
    /// <summary>
    /// Lets lookups that finish after the window has closed skip touching the controls.
    /// </summary>
    private bool _closed;

    /// <summary>
    /// The other constructors chain through this one, so the closing, close and search-result hooks
    /// are attached in every case; on its own it shows a default layout with Apply disabled.
    /// </summary>
    public HeaderSettingsWindow()
    {
        _draft = new HeaderSettingsDraft(HeaderLayoutDocument.CreateDefault());
        _loading = true;
        InitializeComponent();
        ApplyButton.IsEnabled = false;
        // Refusing to close while saving keeps the window open until the awaited apply finishes.
        Closing += (_, args) => { if (_saving) args.Cancel = true; };
        Closed += (_, _) =>
        {
            _closed = true;
            _lookupCancellation?.Cancel();
            _lookupCancellation?.Dispose();
        };
        // Adding a search result is possible only for a selected result and not during a lookup.
        SearchResultsInput.SelectionChanged += (_, _) =>
            AddSearchButton.IsEnabled = !_lookingUp && SearchResultsInput.SelectedItem is InstrumentChoice;
    }

    /// <summary>
    /// Uses the workspace's current layout, the instrument of each instrument card, and its save,
    /// search and resolve operations.
    /// </summary>
    public HeaderSettingsWindow(MainWindowViewModel workspace) : this(
        workspace.HeaderLayout,
        workspace.Instruments.Select(card => card.Instrument).ToArray(),
        workspace.SaveHeaderLayoutAsync,
        workspace.SearchHeaderInstrumentsAsync,
        workspace.ResolveHeaderInstrumentAsync)
    {
    }

    public HeaderSettingsWindow(HeaderLayoutDocument document,
        IReadOnlyList<ResolvedInstrument> instruments,
        Func<HeaderLayoutDocument, Task> apply,
        Func<string, CancellationToken, Task<IReadOnlyList<ResolvedInstrument>>>? search = null,
        Func<ResolvedInstrument, CancellationToken, Task<ResolvedInstrument>>? resolve = null) : this()
    {
        _apply = apply;
        _search = search;
        _resolve = resolve;
        _draft = new HeaderSettingsDraft(document);
        // A document without system card settings is shown with a new HeaderSystemCards.
        var systemCards = document.SystemCards ?? new HeaderSystemCards();
        ShowVersionCardInput.IsChecked = systemCards.ShowVersion;
        ShowProfileCardInput.IsChecked = systemCards.ShowProfile;
        ProfileCardFirstInput.IsChecked = systemCards.ProfileFirst;
        // The six fixed roles come first with an empty key; a block without an instrument key is
        // matched to one of these by its role.
        _choices.AddRange(
        [
            new(MarketPulseRole.Cac40, "", "CAC 40", "CAC 40 · Market"),
            new(MarketPulseRole.DowJones, "", "Dow Jones", "Dow Jones · Market"),
            new(MarketPulseRole.EurUsd, "", "EUR/USD", "EUR/USD · Market"),
            new(MarketPulseRole.Oil, "", "Oil", "Oil · Market"),
            new(MarketPulseRole.Gold, "", "Gold", "Gold · Market"),
            new(MarketPulseRole.Bitcoin, "", "Bitcoin", "Bitcoin · Market")
        ]);
        // Sorted by display symbol; AddChoice replaces an earlier entry with the same key.
        foreach (var instrument in instruments.OrderBy(item => item.DisplaySymbol))
            AddChoice(instrument);
        // Market blocks that already reference an instrument stay selectable: a resolved
        // instrument becomes a full choice, otherwise a choice is built from the block's role, key
        // and label unless one with that key already exists.
        foreach (var block in _draft.Blocks.Where(block => block.Kind == "Market" && block.InstrumentKey.Length > 0))
        {
            if (block.Instrument is { } instrument)
                AddChoice(instrument);
            else if (!_choices.Any(choice => SameKey(choice.Key, block.InstrumentKey)))
                _choices.Add(new(block.Role, block.InstrumentKey, block.Label, $"{block.Label} · {block.InstrumentKey}"));
        }
        RowsInput.Value = _draft.Rows;
        RowHeightInput.Value = StableNumerics.ToDecimal(_draft.RowHeight);
        // Runs while _loading is still true, so setting the picker selections does not reach
        // SourceChanged.
        RefreshChoices();
        _loading = false;
        // Selects the first block when there is one; otherwise the empty hint is shown.
        RefreshList(_draft.Blocks.Count > 0 ? 0 : -1);
        ApplyButton.IsEnabled = true;
        FindButton.IsVisible = _search is not null;
        AddSearchButton.IsEnabled = false;
    }

    /// <summary>
    /// Input errors surface here before anything is saved: the selected block is written back
    /// first, then rows and row height, which throw ArgumentException when empty or, for rows, not
    /// whole. System cards that compare equal to a new HeaderSystemCards are stored as null.
    /// </summary>
    public HeaderLayoutDocument CaptureConfiguration()
    {
        CaptureSelected();
        _draft.SetRows(Integer(RowsInput, "rows"));
        _draft.SetRowHeight(Number(RowHeightInput, "row height"));
        var systemCards = new HeaderSystemCards
        {
            ShowVersion = ShowVersionCardInput.IsChecked == true,
            ShowProfile = ShowProfileCardInput.IsChecked == true,
            ProfileFirst = ProfileCardFirstInput.IsChecked == true
        };
        var document = _draft.Capture();
        return document with { SystemCards = systemCards == new HeaderSystemCards() ? null : systemCards };
    }

    /// <summary>
    /// Gives both pickers fresh arrays so they see added choices, restores the source picker's
    /// selection and resets the add picker to its first entry.
    /// </summary>
    private void RefreshChoices()
    {
        var selected = SourceInput.SelectedItem as InstrumentChoice;
        SourceInput.ItemsSource = _choices.ToArray();
        AddInstrumentInput.ItemsSource = _choices.ToArray();
        if (selected is not null)
            SourceInput.SelectedItem = selected;
        AddInstrumentInput.SelectedIndex = 0;
    }

    /// <summary>
    /// Rebuilds the block list, the buttons and the summaries, and unless populateForm is false
    /// refills the form for the selected block. Everything runs with _loading set, so the list and
    /// form changes do not loop back into the handlers.
    /// </summary>
    private void RefreshList(int selected, bool populateForm = true)
    {
        _loading = true;
        try
        {
            // An index outside the draft clears the selection; with three blocks, both 3 and -1
            // give -1.
            _selected = selected >= 0 && selected < _draft.Blocks.Count ? selected : -1;
            BlockList.ItemsSource = _draft.Blocks.Select(block => new BlockListItem(
                BlockTitle(block),
                $"{KindText(block.Kind)} · Row {block.Row + 1} · {block.Width:0} px")).ToArray();
            BlockList.SelectedIndex = _selected;
            SelectedForm.IsVisible = _selected >= 0;
            EmptyHint.IsVisible = _selected < 0;
            EarlierButton.IsEnabled = _draft.CanMove(_selected, -1);
            LaterButton.IsEnabled = _draft.CanMove(_selected, 1);
            RemoveButton.IsEnabled = _selected >= 0;
            BlockCount.Bind(TextBlock.TextProperty, Loc.DisplayBinding($"{_draft.Blocks.Count} / 24", "Shell_,Core_"));
            // Rows times row height: 2 rows of 40 read "2 rows · 80 px total".
            LayoutSummary.Bind(TextBlock.TextProperty, Loc.DisplayBinding($"{_draft.Rows} {(_draft.Rows == 1 ? "row" : "rows")} · {_draft.Rows * _draft.RowHeight:0} px total", "Shell_,Core_"));
            // With populateForm false, the name and width boxes keep what the user is typing.
            if (!populateForm || _selected < 0)
                return;
            var block = _draft.Blocks[_selected];
            KindLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding(KindText(block.Kind), "Shell_,Core_"));
            NameInput.Text = BlockTitle(block);
            // One entry per draft row, so the picker's index equals the block's zero-based Row.
            RowInput.ItemsSource = Enumerable.Range(1, _draft.Rows).Select(row => $"Row {row}").ToArray();
            RowInput.SelectedIndex = block.Row;
            WidthInput.Value = StableNumerics.ToDecimal(block.Width);
            SourcePanel.IsVisible = block.Kind == "Market";
            // A block with an instrument key is matched by key, ignoring case; a block without one
            // is matched to the fixed role entry with its role. No match leaves the picker empty.
            SourceInput.SelectedItem = _choices.FirstOrDefault(choice => block.InstrumentKey.Length > 0
                ? SameKey(choice.Key, block.InstrumentKey)
                : choice.Key.Length == 0 && choice.Role == block.Role);
            SelectedHint.Bind(TextBlock.TextProperty, Loc.DisplayBinding(block.Kind == "Clock"
                ? "Uses the workspace display timezone. The width is a maximum: the block follows its time."
                : "Quotes update live. Adding an instrument here does not add a quote card.", "Shell_,Core_"));
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Writes the form into the selected block through the draft's Update and keeps the index it
    /// returns. The label is trimmed and a null text becomes empty, which BlockTitle shows as the
    /// kind. Number throws on an empty width box before Update is called. Role, key and instrument
    /// change only for a market block with a chosen source.
    /// </summary>
    private void CaptureSelected()
    {
        if (_selected < 0) return;
        var block = _draft.Blocks[_selected];
        var choice = SourceInput.SelectedItem as InstrumentChoice;
        _selected = _draft.Update(_selected, block with
        {
            Label = NameInput.Text?.Trim() ?? "",
            Row = RowInput.SelectedIndex,
            Width = Number(WidthInput, "block width"),
            Role = block.Kind == "Market" && choice is not null ? choice.Role : block.Role,
            InstrumentKey = block.Kind == "Market" && choice is not null ? choice.Key : block.InstrumentKey,
            Instrument = block.Kind == "Market" && choice is not null ? choice.Instrument : block.Instrument
        });
    }

    /// <summary>
    /// Saves the form into the previously selected block before switching. If that throws, the list
    /// selection goes back to the old block and the error is shown, so the invalid form values stay
    /// for the user to correct.
    /// </summary>
    private void SelectionChanged(object? sender, SelectionChangedEventArgs args)
    {
        if (_loading) return;
        var selected = BlockList.SelectedIndex;
        try { CaptureSelected(); RefreshList(selected); ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding("", "Shell_,Core_")); }
        catch (Exception error)
        {
            // Set so that putting the selection back does not re-enter this handler.
            _loading = true;
            try { BlockList.SelectedIndex = _selected; }
            finally { _loading = false; }
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding(error.Message, "Shell_,Core_"));
        }
    }

    /// <summary>
    /// Each keystroke updates the draft but refreshes only the list, so the text box is not
    /// rewritten under the cursor.
    /// </summary>
    private void NameChanged(object? sender, TextChangedEventArgs args)
    {
        if (!_loading && _selected >= 0)
            Execute(() => { CaptureSelected(); RefreshList(_selected, populateForm: false); });
    }

    private void RowChanged(object? sender, SelectionChangedEventArgs args)
    {
        if (!_loading && _selected >= 0)
            Execute(() => { CaptureSelected(); RefreshList(_selected); });
    }

    /// <summary>
    /// An empty width box is ignored until a value is entered; otherwise Number would report an
    /// error on every cleared box.
    /// </summary>
    private void WidthChanged(object? sender, NumericUpDownValueChangedEventArgs args)
    {
        if (!_loading && _selected >= 0 && WidthInput.Value.HasValue)
            Execute(() => { CaptureSelected(); RefreshList(_selected, populateForm: false); });
    }

    /// <summary>
    /// Choosing a source writes it straight into the draft and also replaces the block's label with
    /// the choice's label.
    /// </summary>
    private void SourceChanged(object? sender, SelectionChangedEventArgs args)
    {
        if (_loading || _selected < 0 || SourceInput.SelectedItem is not InstrumentChoice choice) return;
        Execute(() =>
        {
            var block = _draft.Blocks[_selected];
            _selected = _draft.Update(_selected, block with
            {
                Role = choice.Role,
                InstrumentKey = choice.Key,
                Instrument = choice.Instrument,
                Label = choice.Label
            });
            RefreshList(_selected);
        });
    }

    /// <summary>
    /// The selection is remembered by block Id and looked up again after rows or row height change,
    /// so it follows the block even if its index moves; an Id not found gives -1 and clears the
    /// selection.
    /// </summary>
    private void LayoutChanged(object? sender, NumericUpDownValueChangedEventArgs args)
    {
        if (_loading || !RowsInput.Value.HasValue || !RowHeightInput.Value.HasValue) return;
        Execute(() =>
        {
            CaptureSelected();
            var selectedId = _selected >= 0 ? _draft.Blocks[_selected].Id : null;
            _draft.SetRows(Integer(RowsInput, "rows"));
            _draft.SetRowHeight(Number(RowHeightInput, "row height"));
            RefreshList(selectedId is null ? -1 : _draft.Blocks.ToList().FindIndex(block => block.Id == selectedId));
        });
    }

    private void AddClock(object? sender, RoutedEventArgs args)
    {
        AddBlock(new HeaderBlockDefinition { Kind = "Clock", Label = "Clock", Width = 200 });
    }

    private void AddInstrument(object? sender, RoutedEventArgs args)
    {
        if (AddInstrumentInput.SelectedItem is InstrumentChoice choice)
            AddMarket(choice);
        else
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding("Choose a market or instrument first.", "Shell_,Core_"));
    }

    /// <summary>
    /// Returns whether the block was added; the search path uses this to pick its status message.
    /// </summary>
    private bool AddMarket(InstrumentChoice choice) => AddBlock(new HeaderBlockDefinition
    {
        Kind = "Market",
        Role = choice.Role,
        InstrumentKey = choice.Key,
        Instrument = choice.Instrument,
        Label = choice.Label,
        Width = 170
    });

    /// <summary>
    /// New blocks go into the selected block's row, or row 0 when nothing is selected, and the
    /// index returned by the draft's Add becomes the selection. While saving it adds nothing and
    /// returns false; draft errors show in the error label.
    /// </summary>
    private bool AddBlock(HeaderBlockDefinition block)
    {
        if (_saving) return false;
        try
        {
            CaptureSelected();
            var row = _selected >= 0 ? _draft.Blocks[_selected].Row : 0;
            RefreshList(_draft.Add(block with { Row = row }));
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding("", "Shell_,Core_"));
            return true;
        }
        catch (Exception error)
        {
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding(error.Message, "Shell_,Core_"));
            return false;
        }
    }

    private void MoveEarlier(object? sender, RoutedEventArgs args) => Move(-1);
    private void MoveLater(object? sender, RoutedEventArgs args) => Move(1);

    /// <summary>
    /// The draft returns the moved block's new index, so the selection follows the block.
    /// </summary>
    private void Move(int direction)
    {
        Execute(() =>
        {
            CaptureSelected();
            RefreshList(_draft.Move(_selected, direction));
        });
    }

    /// <summary>
    /// The form is not captured first because the selected block is discarded; the index returned
    /// by Remove becomes the new selection.
    /// </summary>
    private void RemoveBlock(object? sender, RoutedEventArgs args)
    {
        Execute(() => RefreshList(_draft.Remove(_selected)));
    }

    private void ToggleSearch(object? sender, RoutedEventArgs args)
    {
        SearchPanel.IsVisible = !SearchPanel.IsVisible;
        if (SearchPanel.IsVisible) SearchInput.Focus();
    }

    private async void Search(object? sender, RoutedEventArgs args) => await SearchAsync();

    /// <summary>
    /// Marking Enter handled keeps it from going further, then starts the search.
    /// </summary>
    private async void SearchKeyDown(object? sender, KeyEventArgs args)
    {
        if (args.Key != Key.Enter) return;
        args.Handled = true;
        await SearchAsync();
    }

    /// <summary>
    /// Does nothing during another lookup or without a search callback. Results arriving after the
    /// window closed or the lookup was cancelled are dropped. Only a cancellation of this lookup's
    /// own token reads as cancelled; any other OperationCanceledException is reported as a failure.
    /// </summary>
    private async Task SearchAsync()
    {
        if (_lookingUp || _search is null) return;
        var query = SearchInput.Text?.Trim() ?? "";
        if (query.Length == 0)
        {
            SearchStatus.Bind(TextBlock.TextProperty, Loc.DisplayBinding("Enter a symbol or company name.", "Shell_,Core_"));
            return;
        }
        var cancellation = BeginLookup();
        SearchStatus.Bind(TextBlock.TextProperty, Loc.DisplayBinding("Searching Interactive Brokers…", "Shell_,Core_"));
        try
        {
            var matches = await _search(query, cancellation);
            if (_closed || cancellation.IsCancellationRequested) return;
            // Results with the same stable key, contract id, expiry and local symbol collapse into
            // one choice, keeping the first of them.
            SearchResultsInput.ItemsSource = matches.GroupBy(instrument => (instrument.StableKey, instrument.ConId, instrument.LastTradeDateOrContractMonth, instrument.LocalSymbol))
                .Select(group => Choice(group.First())).ToArray();
            SearchResultsInput.SelectedIndex = matches.Count > 0 ? 0 : -1;
            SearchStatus.Bind(TextBlock.TextProperty, Loc.DisplayBinding(matches.Count == 0
                ? "No matching contracts. Try another symbol."
                : "Choose the exact contract, then add it to the draft.", "Shell_,Core_"));
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            if (!_closed) SearchStatus.Bind(TextBlock.TextProperty, Loc.DisplayBinding("Search cancelled.", "Shell_,Core_"));
        }
        catch (Exception error)
        {
            if (!_closed) SearchStatus.Bind(TextBlock.TextProperty, Loc.DisplayBinding("Search failed: " + error.Message, "Shell_,Core_"));
        }
        finally { EndLookup(); }
    }

    /// <summary>
    /// Resolves the chosen result (or uses it as is without _resolve), adds or replaces it in the
    /// choices, refreshes the pickers under _loading and then appends a market block. The status
    /// tells whether the block was added.
    /// </summary>
    private async void AddSearchInstrument(object? sender, RoutedEventArgs args)
    {
        // Only choices that carry an instrument can be resolved.
        if (_lookingUp || SearchResultsInput.SelectedItem is not InstrumentChoice { Instrument: { } candidate }) return;
        var cancellation = BeginLookup();
        SearchStatus.Bind(TextBlock.TextProperty, Loc.DisplayBinding("Resolving contract…", "Shell_,Core_"));
        try
        {
            var resolved = _resolve is null ? candidate : await _resolve(candidate, cancellation);
            if (_closed || cancellation.IsCancellationRequested) return;
            AddChoice(resolved);
            _loading = true;
            try { RefreshChoices(); }
            finally { _loading = false; }
            SearchStatus.Bind(TextBlock.TextProperty, Loc.DisplayBinding(AddMarket(Choice(resolved))
                ? "Added to the draft. Apply changes to update the header."
                : "Contract resolved. The block could not be added; check the message below.", "Shell_,Core_"));
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            if (!_closed) SearchStatus.Bind(TextBlock.TextProperty, Loc.DisplayBinding("Contract lookup cancelled.", "Shell_,Core_"));
        }
        catch (Exception error)
        {
            if (!_closed) SearchStatus.Bind(TextBlock.TextProperty, Loc.DisplayBinding("Could not add instrument: " + error.Message, "Shell_,Core_"));
        }
        finally { EndLookup(); }
    }

    /// <summary>
    /// Disposes the previous source without cancelling it and disables the search controls until
    /// EndLookup runs.
    /// </summary>
    private CancellationToken BeginLookup()
    {
        _lookupCancellation?.Dispose();
        _lookupCancellation = new CancellationTokenSource();
        _lookingUp = true;
        SearchButton.IsEnabled = AddSearchButton.IsEnabled = false;
        SearchInput.IsEnabled = SearchResultsInput.IsEnabled = false;
        return _lookupCancellation.Token;
    }

    /// <summary>
    /// Called from each lookup's finally; after close it only clears the flag.
    /// </summary>
    private void EndLookup()
    {
        _lookingUp = false;
        if (_closed) return;
        SearchButton.IsEnabled = true;
        SearchInput.IsEnabled = SearchResultsInput.IsEnabled = true;
        AddSearchButton.IsEnabled = SearchResultsInput.SelectedItem is InstrumentChoice;
    }

    /// <summary>
    /// Captures first so form errors show before saving starts, then cancels any lookup, locks the
    /// editor, awaits the callback and closes on success. _saving is cleared before Close because
    /// the Closing handler refuses to close while it is set. On failure the editor is unlocked and
    /// the list refreshed, which resets the move and remove buttons to match the selection.
    /// </summary>
    private async void Apply(object? sender, RoutedEventArgs args)
    {
        if (_saving || _apply is null) return;
        try
        {
            var document = CaptureConfiguration();
            _lookupCancellation?.Cancel();
            _saving = true;
            SetEditorEnabled(false);
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding("Saving header…", "Shell_,Core_"));
            await _apply(document);
            _saving = false;
            Close();
        }
        catch (Exception error)
        {
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding("Could not save header: " + error.Message, "Shell_,Core_"));
        }
        finally
        {
            _saving = false;
            if (!_closed)
            {
                SetEditorEnabled(true);
                RefreshList(_selected, populateForm: false);
            }
        }
    }

    private void SetEditorEnabled(bool enabled)
    {
        // Locks or unlocks the whole editor; enabling also turns on the move and remove buttons,
        // so callers refresh the list afterwards.
        LayoutControls.IsEnabled = BlockList.IsEnabled = EditorControls.IsEnabled = enabled;
        EarlierButton.IsEnabled = LaterButton.IsEnabled = RemoveButton.IsEnabled = ApplyButton.IsEnabled = enabled;
        CancelButton.IsEnabled = enabled;
    }

    private void Cancel(object? sender, RoutedEventArgs args)
    {
        if (!_saving) Close();
    }

    /// <summary>
    /// Runs an edit unless saving, clearing the error label when it succeeds and showing the
    /// exception message when it throws.
    /// </summary>
    private void Execute(Action action)
    {
        if (_saving) return;
        try { action(); ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding("", "Shell_,Core_")); }
        catch (Exception error) { ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding(error.Message, "Shell_,Core_")); }
    }

    private void AddChoice(ResolvedInstrument instrument)
    {
        var index = _choices.FindIndex(choice => SameKey(choice.Key, instrument.StableKey));
        if (index >= 0)
            _choices[index] = Choice(instrument);
        else
            _choices.Add(Choice(instrument));
    }

    /// <summary>
    /// Every choice built from an instrument carries the Cac40 role, so for these the key and
    /// instrument identify the source. The label falls back to Symbol when DisplaySymbol is blank;
    /// the description reads like "ABC · FUT · XYZ · EUR", plus " · " and the expiry when one is
    /// set.
    /// </summary>
    private static InstrumentChoice Choice(ResolvedInstrument instrument)
    {
        var label = string.IsNullOrWhiteSpace(instrument.DisplaySymbol) ? instrument.Symbol : instrument.DisplaySymbol;
        var expiry = string.IsNullOrWhiteSpace(instrument.LastTradeDateOrContractMonth) ? "" : $" · {instrument.LastTradeDateOrContractMonth}";
        return new InstrumentChoice(MarketPulseRole.Cac40, instrument.StableKey, label,
            $"{label} · {instrument.SecurityType} · {instrument.MarketCode} · {instrument.Currency}{expiry}", instrument);
    }

    private static bool SameKey(string first, string second)
        => string.Equals(first, second, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A blank label shows the kind instead.
    /// </summary>
    private static string BlockTitle(HeaderBlockDefinition block)
        => string.IsNullOrWhiteSpace(block.Label) ? KindText(block.Kind) : block.Label;

    /// <summary>
    /// Known kinds map to their display text; any other kind is shown as it is.
    /// </summary>
    private static string KindText(string kind) => kind switch
    {
        "Clock" => "Clock",
        "Market" => "Market",
        _ => kind
    };

    /// <summary>
    /// An empty box throws ArgumentException naming the field.
    /// </summary>
    private static double Number(NumericUpDown input, string label)
        => input.Value is { } value ? StableNumerics.ToDouble(value) : throw new ArgumentException("Enter a value for " + label + ".");

    /// <summary>
    /// 3.0 gives 3 and 2.5 is rejected; a value outside the int range makes decimal.ToInt32 throw
    /// OverflowException.
    /// </summary>
    private static int Integer(NumericUpDown input, string label)
        => input.Value is { } value && value == decimal.Truncate(value)
            ? decimal.ToInt32(value)
            : throw new ArgumentException("Enter a whole number for " + label + ".");

    private sealed record BlockListItem(string Title, string Detail);

    /// <summary>
    /// ToString returns Description, so pickers that display items as text show the description.
    /// </summary>
    private sealed record InstrumentChoice(MarketPulseRole Role, string Key, string Label, string Description,
        ResolvedInstrument? Instrument = null)
    {
        public override string ToString() => Description;
    }
}
