/*
 * Edits a dashboard layout in a window. The constructor fills the metric, anchor and instrument
 * pickers, then Load copies the document's indicators into a working list, which RefreshList
 * shows. The form holds one selected indicator at a time. CaptureSelected writes the form back
 * before a selection change, add, duplicate or apply, so edits survive moving between items. The
 * _loading flag makes handlers ignore control changes made by code, _saving locks the window while
 * the apply callback runs, and errors from actions and selection changes are shown in ErrorLabel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public partial class DashboardEditorWindow : Window
{
    /// <summary>
    /// Working copy of the indicators. Load replaces it, and CaptureConfiguration hands out a new
    /// list copied from it.
    /// </summary>
    private readonly List<DashboardIndicatorDefinition> _items = [];
    private readonly Func<DashboardLayoutDocument, Task>? _apply;
    private readonly Func<DashboardLayoutDocument>? _reload;
    /// <summary>
    /// Index in _items of the indicator shown in the form, or -1 when none is shown;
    /// CaptureSelected does nothing at -1.
    /// </summary>
    private int _selected = -1;
    /// <summary>
    /// _loading is true while code sets controls itself, so SelectionChanged and TextChanged
    /// handlers skip those changes; _saving is true while the apply callback is awaited.
    /// </summary>
    private bool _loading, _saving;

    /// <summary>
    /// With this constructor alone, _apply and _reload stay null: Apply then closes after
    /// validation without handing the document on, and ReloadCurrent reports that reload is
    /// unavailable.
    /// </summary>
    public DashboardEditorWindow()
    {
        InitializeComponent();
    }

    public DashboardEditorWindow(DashboardLayoutDocument document,
        IReadOnlyList<InstrumentRuntimeState> states, string description,
        string action, Func<DashboardLayoutDocument, Task>? apply,
        Func<DashboardLayoutDocument>? reload) : this()
    {
        _apply = apply;
        _reload = reload;
        EditorDescription.Text = description;
        ApplyButton.Content = action;
        // The combos display each record's Label, while its Kind or Key is the value stored on the
        // indicator.
        MetricInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        MetricInput.ItemsSource = new[]
        {
            new MetricChoice(DashboardIndicatorMetricKind.Base100DeltaPoints,
                "Base100 delta · pp"),
            new MetricChoice(DashboardIndicatorMetricKind.DeltaVelocityPointsPerMinute,
                "Delta velocity · pp/min"),
            new MetricChoice(DashboardIndicatorMetricKind.DeltaEnvelopePoints,
                "Delta minimum / maximum · pp"),
            new MetricChoice(DashboardIndicatorMetricKind.RelativeLeaderBenchmark,
                "Strongest stock vs benchmark"),
            new MetricChoice(DashboardIndicatorMetricKind.RelativeLaggardBenchmark,
                "Weakest stock vs benchmark"),
            new MetricChoice(DashboardIndicatorMetricKind.LiveQuoteCoveragePercent,
                "Live quote coverage · %")
        };
        AnchorInput.DisplayMemberBinding = SourceChoices.DisplayMemberBinding =
            BenchmarkChoices.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        // RefreshList compares each item's trimmed, lowercased AnchorId with these keys, so an
        // unknown anchor leaves nothing selected and CaptureSelected then fails with "Choose an
        // anchor."
        AnchorInput.ItemsSource = new[]
        {
            new Choice("", "Automatic per source"),
            new Choice("fce-ym-0800", "08:00 Paris · futures / all stocks"),
            new Choice("sbf-fce-0900", "09:00 Paris · non-USD stocks for ranking"),
            new Choice("usd-ym-1530", "15:30 Paris · USD stocks for ranking")
        };
        // Sorted by display symbol; the same array feeds both the source and the benchmark
        // pickers, keyed by stable key.
        var instrumentChoices = states.OrderBy(state => state.Instrument.DisplaySymbol)
            .Select(state => new Choice(state.Instrument.StableKey,
                state.Instrument.DisplaySymbol + " · " + state.Instrument.StableKey)).ToArray();
        SourceChoices.ItemsSource = BenchmarkChoices.ItemsSource = instrumentChoices;
        Load(document);
        // Stops the window from closing while an apply is in flight.
        Closing += (_, e) =>
        {
            if (_saving) e.Cancel = true;
        };
    }

    private void Load(DashboardLayoutDocument document)
    {
        _loading = true;
        ColumnsInput.Value = document.ColumnCount;
        _items.Clear();
        _items.AddRange(document.Indicators);
        // The old index refers to the discarded list, so it must not be captured before
        // RefreshList sets the new one.
        _selected = -1;
        _loading = false;
        // Selects the first indicator, or nothing when the document has no indicators.
        RefreshList(_items.Count == 0 ? -1 : 0);
    }

    private void RefreshList(int selected)
    {
        // Setting ItemsSource and SelectedIndex raises SelectionChanged; without the flag,
        // SelectIndicator would capture the form into the new index.
        _loading = true;
        IndicatorList.ItemsSource = _items.Select((item, index) =>
            $"{index + 1} · {item.Label}{(item.IsVisible ? "" : " · hidden")}").ToArray();
        IndicatorList.SelectedIndex = selected;
        _selected = selected;
        IndicatorForm.IsEnabled = selected >= 0;
        if (selected >= 0)
        {
            var item = _items[selected];
            LabelInput.Text = item.Label;
            SourceInput.Text = item.SourceInstrumentKey;
            BenchmarkInput.Text = item.BenchmarkInstrumentKey;
            MetricInput.SelectedItem = MetricInput.Items.OfType<MetricChoice>()
                .FirstOrDefault(choice => choice.Kind == item.MetricKind);
            AnchorInput.SelectedItem = AnchorInput.Items.OfType<Choice>()
                .FirstOrDefault(choice => choice.Key == item.AnchorId.Trim().ToLowerInvariant());
            // Row and Column are stored zero-based but shown one-based: Row 0 shows as 1, and
            // CaptureSelected subtracts 1 again.
            RowInput.Value = item.Row + 1;
            ColumnInput.Value = item.Column + 1;
            SpanInput.Value = item.ColumnSpan;
            VisibleInput.IsChecked = item.IsVisible;
            SourceChoices.SelectedItem = SourceChoices.Items.OfType<Choice>()
                .FirstOrDefault(choice => choice.Key.Equals(item.SourceInstrumentKey.Trim(),
                    StringComparison.OrdinalIgnoreCase));
            BenchmarkChoices.SelectedItem = BenchmarkChoices.Items.OfType<Choice>()
                .FirstOrDefault(choice => choice.Key.Equals(item.BenchmarkInstrumentKey.Trim(),
                    StringComparison.OrdinalIgnoreCase));
        }
        _loading = false;
        UpdateMetricFields();
    }

    private static int Integer(NumericUpDown input, string name)
    {
        // Rejects an empty or fractional value: 2.5 fails because Truncate gives 2. Values beyond
        // the int range make ToInt32 throw OverflowException.
        if (input.Value is not { } value || value != decimal.Truncate(value))
            throw new ArgumentException("Enter a whole number for " + name + ".");
        return decimal.ToInt32(value);
    }

    private void CaptureSelected()
    {
        if (_selected < 0) return;
        // Edits go into a shallow record copy, so a failure partway leaves the stored indicator
        // unchanged; only the last line writes it back.
        var item = _items[_selected] with { };
        item.Label = LabelInput.Text ?? "";
        item.SourceInstrumentKey = SourceInput.Text ?? "";
        item.BenchmarkInstrumentKey = BenchmarkInput.Text ?? "";
        item.MetricKind = (MetricInput.SelectedItem as MetricChoice ??
            throw new ArgumentException("Choose a metric.")).Kind;
        // The automatic choice's empty key is a valid selection; only a missing selection throws.
        item.AnchorId = (AnchorInput.SelectedItem as Choice)?.Key ??
            throw new ArgumentException("Choose an anchor.");
        item.Row = Integer(RowInput, "row") - 1;
        item.Column = Integer(ColumnInput, "column") - 1;
        item.ColumnSpan = Integer(SpanInput, "span");
        item.IsVisible = VisibleInput.IsChecked == true;
        _items[_selected] = item;
    }

    public DashboardLayoutDocument CaptureConfiguration()
    {
        CaptureSelected();
        // Validate's result is returned. Capture runs first, so an invalid indicator field is
        // reported before the column count.
        return DashboardConfiguration.Validate(new()
        {
            ColumnCount = Integer(ColumnsInput, "columns"),
            Indicators = _items.ToList()
        });
    }

    private void Execute(Action action)
    {
        // ErrorLabel is cleared only when the action completes without throwing.
        try { action(); ErrorLabel.Text = ""; }
        catch (Exception exception) { ErrorLabel.Text = exception.Message; }
    }

    private void SelectIndicator(object? sender, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        // Read before CaptureSelected and RefreshList, which reset SelectedIndex.
        var selected = IndicatorList.SelectedIndex;
        try { CaptureSelected(); RefreshList(selected); ErrorLabel.Text = ""; }
        catch (Exception exception)
        {
            // When the form holds invalid input, the list reverts to the previous item so it can
            // be fixed; _loading stops the revert from re-entering this handler.
            _loading = true;
            IndicatorList.SelectedIndex = _selected;
            _loading = false;
            ErrorLabel.Text = exception.Message;
        }
    }

    private void AddIndicator(object? sender, RoutedEventArgs e) => Execute(() =>
    {
        CaptureSelected();
        if (_items.Count >= 128)
            throw new ArgumentException("The dashboard already has 128 indicators.");
        _items.Add(new()
        {
            Id = Guid.NewGuid().ToString("N"), Label = "New indicator",
            SourceInstrumentKey = "FUT:CAC40", BenchmarkInstrumentKey = "FUT:YM",
            AnchorId = "fce-ym-0800",
            Row = Math.Min(999, _items.Count == 0
                ? 0 : _items.Max(item => item.Row) + 1),
            ColumnSpan = Integer(ColumnsInput, "columns")
        });
        RefreshList(_items.Count - 1);
    });

    private void DuplicateIndicator(object? sender, RoutedEventArgs e) => Execute(() =>
    {
        CaptureSelected();
        // The form is captured first; with nothing selected there is nothing to copy.
        if (_selected < 0) return;
        if (_items.Count >= 128)
            throw new ArgumentException("The dashboard already has 128 indicators.");
        // The copy keeps every setting of the selected indicator but gets a fresh Id and a row
        // below all others.
        _items.Add(_items[_selected] with
        {
            Id = Guid.NewGuid().ToString("N"),
            Row = Math.Min(999,
                _items.Max(item => item.Row) + 1)
        });
        RefreshList(_items.Count - 1);
    });

    private void RemoveIndicator(object? sender, RoutedEventArgs e) => Execute(() =>
    {
        // No capture here: unsaved edits of the removed item are dropped.
        if (_selected < 0) return;
        var selected = _selected;
        _items.RemoveAt(selected);
        // Keeps the same position or falls back to the new last item. For example, removing index
        // 2 of three selects index 1, and an emptied list gives -1.
        RefreshList(Math.Min(selected, _items.Count - 1));
    });

    /// <summary>
    /// Loads whatever a default-constructed document contains.
    /// </summary>
    private void UseDefaults(object? sender, RoutedEventArgs e) =>
        Execute(() => Load(new DashboardLayoutDocument()));
    private void ReloadCurrent(object? sender, RoutedEventArgs e) => Execute(() =>
    {
        // Without a reload callback this throws, and Execute shows the message.
        var document = _reload?.Invoke() ?? throw new InvalidOperationException("Reload is unavailable.");
        Load(document);
    });
    // Keeps the combo's selection synced whenever the key is typed by hand.
    private void SourceKeyChanged(object? sender, TextChangedEventArgs e)
    {
        SynchronizeChoice(SourceInput, SourceChoices);
    }

    private void BenchmarkKeyChanged(object? sender, TextChangedEventArgs e)
    {
        SynchronizeChoice(BenchmarkInput, BenchmarkChoices);
    }

    private void SynchronizeChoice(TextBox input, ComboBox choices)
    {
        // Setting SelectedItem fires ChooseSource or ChooseBenchmark; the flag keeps them from
        // overwriting the typed text with the choice's key.
        if (_loading) return;
        _loading = true;
        choices.SelectedItem = choices.Items.OfType<Choice>().FirstOrDefault(choice =>
            choice.Key.Equals(input.Text?.Trim(), StringComparison.OrdinalIgnoreCase));
        _loading = false;
        ErrorLabel.Text = "";
    }

    private void ChooseSource(object? sender, SelectionChangedEventArgs e)
    {
        // The text change this causes runs SynchronizeChoice, which finds the same choice again.
        if (!_loading && SourceChoices.SelectedItem is Choice choice)
            SourceInput.Text = choice.Key;
    }

    private void ChooseBenchmark(object? sender, SelectionChangedEventArgs e)
    {
        if (!_loading && BenchmarkChoices.SelectedItem is Choice choice)
            BenchmarkInput.Text = choice.Key;
    }

    private void MetricChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (!_loading) UpdateMetricFields();
    }

    /// <summary>
    /// The source panel is enabled only for the three delta metrics. The benchmark and anchor are
    /// enabled for every metric except live quote coverage, and with no metric all are disabled.
    /// </summary>
    private void UpdateMetricFields()
    {
        var kind = (MetricInput.SelectedItem as MetricChoice)?.Kind;
        SourcePanel.IsEnabled = kind is DashboardIndicatorMetricKind.Base100DeltaPoints
            or DashboardIndicatorMetricKind.DeltaVelocityPointsPerMinute
            or DashboardIndicatorMetricKind.DeltaEnvelopePoints;
        BenchmarkPanel.IsEnabled = AnchorInput.IsEnabled = kind != null &&
            kind != DashboardIndicatorMetricKind.LiveQuoteCoveragePercent;
    }
    private void Cancel(object? sender, RoutedEventArgs e)
    {
        // Cancel is ignored while a save is running.
        if (!_saving) Close();
    }

    private async void Apply(object? sender, RoutedEventArgs e)
    {
        // Blocks a second click while the first apply is awaited.
        if (_saving) return;
        try
        {
            // Captured before _saving is set, so validation errors leave the window editable.
            var document = CaptureConfiguration();
            _saving = true;
            EditorRoot.IsEnabled = false;
            await (_apply?.Invoke(document) ?? Task.CompletedTask);
            // Cleared before Close because the Closing handler cancels while _saving is true.
            _saving = false;
            Close();
        }
        catch (Exception exception)
        {
            ErrorLabel.Text = exception.Message;
        }
        finally
        {
            // After a failed apply this unlocks the window again; after success it runs on the
            // closed window.
            _saving = false;
            EditorRoot.IsEnabled = true;
        }
    }
    /// <summary>
    /// Key is the stored value, and Label is the text shown in the combo.
    /// </summary>
    private sealed record Choice(string Key, string Label);
    private sealed record MetricChoice(DashboardIndicatorMetricKind Kind, string Label);
}
