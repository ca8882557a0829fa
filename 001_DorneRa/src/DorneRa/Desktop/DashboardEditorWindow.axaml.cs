/*
 * Edits a dashboard layout in a dialog. The constructor fills the metric, anchor and instrument
 * pickers, then Load copies the document's indicators into a working list, and RefreshList shows
 * one selected indicator in the form. Form values are written back to that list only when
 * CaptureSelected runs: before a selection change, an add, a duplicate or a full capture, so an
 * invalid field blocks those actions. The _loading flag mutes change handlers while code sets
 * controls, and _saving blocks closing and re-entry while the apply callback is awaited. Action
 * errors are shown in ErrorLabel instead of propagating.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Loc = DorneRa.Desktop.Localization.Loc;

namespace DorneRa.Desktop;

public partial class DashboardEditorWindow : Window
{
    /// <summary>
    /// Working copy of the indicators; form edits reach it only through CaptureSelected.
    /// </summary>
    private readonly List<DashboardIndicatorDefinition> _items = [];
    private readonly Func<DashboardLayoutDocument, Task>? _apply;
    private readonly Func<DashboardLayoutDocument>? _reload;
    /// <summary>
    /// Index of the indicator shown in the form, or -1 for none; RefreshList keeps it equal to the
    /// list's selection.
    /// </summary>
    private int _selected = -1;
    /// <summary>
    /// Set while code writes to controls, so the selection and text handlers do not treat those
    /// writes as user edits.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// True while the apply callback is awaited; the Closing handler and Cancel refuse to close
    /// during that time.
    /// </summary>
    private bool _saving;

    /// <summary>
    /// Builds only the controls: with no callbacks, Apply simply closes and ReloadCurrent reports
    /// that reload is unavailable.
    /// </summary>
    public DashboardEditorWindow()
    {
        this.InitializeComponent();
    }

    public DashboardEditorWindow(
        DashboardLayoutDocument document,
        IReadOnlyList<InstrumentRuntimeState> states,
        string description,
        string action,
        Func<DashboardLayoutDocument, Task> apply,
        Func<DashboardLayoutDocument>? reload)
        : this()
    {
        _apply = apply;
        _reload = reload;
        EditorDescription.Bind(TextBlock.TextProperty, Loc.DisplayBinding(description, "Shell_,Core_"));
        ApplyButton.Bind(Avalonia.Controls.ContentControl.ContentProperty, Loc.DisplayBinding(action, "Shell_,Core_"));
        MetricInput.ItemsSource = new[]
        {
            new MetricChoice(DashboardIndicatorMetricKind.RelativeStrengthDelta, "Base100 delta · pp"),
            new MetricChoice(DashboardIndicatorMetricKind.RelativeStrengthVelocity, "Delta velocity · pp/min"),
            new MetricChoice(DashboardIndicatorMetricKind.RelativeStrengthHighLow, "Delta minimum / maximum · pp"),
            new MetricChoice(DashboardIndicatorMetricKind.StrongestRelativeStrength, "Strongest stock vs benchmark"),
            new MetricChoice(DashboardIndicatorMetricKind.WeakestRelativeStrength, "Weakest stock vs benchmark"),
            new MetricChoice(DashboardIndicatorMetricKind.FeedHealth, "Live quote coverage · %")
        };
        AnchorInput.ItemsSource = new[]
        {
            new Choice("", "Automatic per source"),
            new Choice("fce-ym-0800", "08:00 Paris · futures / all stocks"),
            new Choice("sbf-fce-0900", "09:00 Paris · non-USD stocks for ranking"),
            new Choice("usd-ym-1530", "15:30 Paris · USD stocks for ranking")
        };
        // Both instrument pickers share this one array, sorted by display symbol, with the stable
        // key as each choice's key.
        var choices = states.OrderBy(state => state.Instrument.DisplaySymbol)
            .Select(state => new Choice(state.Instrument.StableKey, state.Instrument.DisplaySymbol + " · " + state.Instrument.StableKey))
            .ToArray();
        BenchmarkChoices.ItemsSource = SourceChoices.ItemsSource = choices;
        Load(document);
        // Prevents the window from closing while an apply is still in progress.
        Closing += (_, e) =>
        {
            if (_saving)
            {
                e.Cancel = true;
            }
        };
    }

    /// <summary>
    /// Resets _selected to -1 before refreshing so no stale index from the previous list is
    /// captured, then selects the first indicator or none.
    /// </summary>
    private void Load(DashboardLayoutDocument document)
    {
        _loading = true;
        ColumnsInput.Value = document.ColumnCount;
        _items.Clear();
        _items.AddRange(document.Indicators);
        _selected = -1;
        _loading = false;
        RefreshList(_items.Count > 0 ? 0 : -1);
    }

    private void RefreshList(int selected)
    {
        _loading = true;
        // For example, a hidden third indicator labelled CAC is listed as "3 · CAC · hidden".
        IndicatorList.ItemsSource = _items.Select((item, index) => $"{index + 1} · {item.Label}" + (item.IsVisible ? "" : " · hidden")).ToArray();
        IndicatorList.SelectedIndex = selected;
        _selected = selected;
        IndicatorForm.IsEnabled = selected >= 0;
        if (selected >= 0)
        {
            var item = _items[selected];
            LabelInput.Text = item.Label;
            SourceInput.Text = item.SourceInstrumentKey;
            BenchmarkInput.Text = item.BenchmarkInstrumentKey;
            MetricInput.SelectedItem = MetricInput.Items.OfType<MetricChoice>().FirstOrDefault(choice => choice.Kind == item.MetricKind);
            // The anchor is matched after trimming and lower-casing. With no match, the picker is
            // left empty, and a later CaptureSelected throws "Choose an anchor.".
            AnchorInput.SelectedItem = AnchorInput.Items.OfType<Choice>().FirstOrDefault(choice => choice.Key == item.AnchorId.Trim().ToLowerInvariant());
            // Rows and columns are stored zero-based but shown one-based, so stored Row 0 appears
            // as 1.
            RowInput.Value = item.Row + 1;
            ColumnInput.Value = item.Column + 1;
            SpanInput.Value = item.ColumnSpan;
            VisibleInput.IsChecked = item.IsVisible;
            // Instrument keys are matched case-insensitively after trimming; an unknown key leaves
            // the picker empty but keeps the typed text.
            SourceChoices.SelectedItem = SourceChoices.Items.OfType<Choice>().FirstOrDefault(choice => choice.Key.Equals(item.SourceInstrumentKey.Trim(), StringComparison.OrdinalIgnoreCase));
            BenchmarkChoices.SelectedItem = BenchmarkChoices.Items.OfType<Choice>().FirstOrDefault(choice => choice.Key.Equals(item.BenchmarkInstrumentKey.Trim(), StringComparison.OrdinalIgnoreCase));
        }
        _loading = false;
        // Runs after _loading is cleared, so the panels' enabled state follows the metric that was
        // just shown.
        UpdateMetricFields();
    }

    /// <summary>
    /// Rejects an empty box or a fractional value: 2.5 throws, while 3.0 gives 3. decimal.ToInt32
    /// throws for values outside the int range.
    /// </summary>
    private static int Integer(NumericUpDown input, string name)
    {
        if (input.Value is not { } value || value != decimal.Truncate(value))
        {
            throw new ArgumentException("Enter a whole number for " + name + ".");
        }
        return decimal.ToInt32(value);
    }

    private void CaptureSelected()
    {
        if (_selected < 0)
        {
            return;
        }
        // The whole with-expression is evaluated before the assignment, so any throw below leaves
        // the stored entry unchanged. Displayed row 1 becomes Row 0.
        _items[_selected] = _items[_selected] with
        {
            Label = LabelInput.Text ?? "",
            SourceInstrumentKey = SourceInput.Text ?? "",
            BenchmarkInstrumentKey = BenchmarkInput.Text ?? "",
            MetricKind = (MetricInput.SelectedItem as MetricChoice ?? throw new ArgumentException("Choose a metric.")).Kind,
            AnchorId = (AnchorInput.SelectedItem as Choice)?.Key ?? throw new ArgumentException("Choose an anchor."),
            Row = Integer(RowInput, "row") - 1,
            Column = Integer(ColumnInput, "column") - 1,
            ColumnSpan = Integer(SpanInput, "span"),
            IsVisible = VisibleInput.IsChecked == true
        };
    }

    /// <summary>
    /// Commits the form first, then validates the complete document; validation errors propagate to
    /// the caller.
    /// </summary>
    public DashboardLayoutDocument CaptureConfiguration()
    {
        CaptureSelected();
        return DashboardConfiguration.Validate(new DashboardLayoutDocument
        {
            ColumnCount = Integer(ColumnsInput, "columns"),
            Indicators = _items.ToList()
        });
    }

    /// <summary>
    /// Clears the error text on success or shows the exception message on failure. Changes made
    /// before a throw are not undone.
    /// </summary>
    private void Execute(Action action)
    {
        try
        {
            action();
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding("", "Shell_,Core_"));
        }
        catch (Exception exception)
        {
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding(exception.Message, "Shell_,Core_"));
        }
    }

    private void SelectIndicator(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        if (_loading)
        {
            return;
        }
        // The new index is read before CaptureSelected and RefreshList, because RefreshList
        // rebuilds the list and resets its selection.
        var selected = IndicatorList.SelectedIndex;
        try
        {
            CaptureSelected();
            RefreshList(selected);
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding("", "Shell_,Core_"));
        }
        catch (Exception exception)
        {
            // Restores the previous selection under _loading so this handler does not run again,
            // keeping the form on the indicator with the bad value.
            _loading = true;
            IndicatorList.SelectedIndex = _selected;
            _loading = false;
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding(exception.Message, "Shell_,Core_"));
        }
    }

    private void AddIndicator(object? sender, RoutedEventArgs e) => Execute(() =>
    {
        CaptureSelected();
        if (_items.Count >= 128)
        {
            throw new ArgumentException("The dashboard already has 128 indicators.");
        }
        _items.Add(new()
        {
            Id = Guid.NewGuid().ToString("N"),
            Label = "New indicator",
            SourceInstrumentKey = "FUT:CAC40",
            BenchmarkInstrumentKey = "FUT:YM",
            AnchorId = "fce-ym-0800",
            Row = Math.Min(999, _items.Count == 0 ? 0 : _items.Max(item => item.Row) + 1),
            ColumnSpan = Integer(ColumnsInput, "columns")
        });
        RefreshList(_items.Count - 1);
    });

    private void DuplicateIndicator(object? sender, RoutedEventArgs e) => Execute(() =>
    {
        CaptureSelected();
        if (_selected < 0)
        {
            return;
        }
        if (_items.Count >= 128)
        {
            throw new ArgumentException("The dashboard already has 128 indicators.");
        }
        // The copy keeps every field except a fresh Id and a new bottom row, using the same 999
        // cap as AddIndicator.
        _items.Add(_items[_selected] with { Id = Guid.NewGuid().ToString("N"), Row = Math.Min(999, _items.Max(item => item.Row) + 1) });
        RefreshList(_items.Count - 1);
    });

    /// <summary>
    /// Does not capture the form first; any pending edits to the removed indicator are simply
    /// discarded. Selection stays at the same index or moves to the new last item, or -1 when the
    /// list empties.
    /// </summary>
    private void RemoveIndicator(object? sender, RoutedEventArgs e) => Execute(() =>
    {
        if (_selected < 0)
        {
            return;
        }
        var removed = _selected;
        _items.RemoveAt(removed);
        RefreshList(Math.Min(removed, _items.Count - 1));
    });

    /// <summary>
    /// Discards every unsaved edit and loads a new default document.
    /// </summary>
    private void UseDefaults(object? sender, RoutedEventArgs e) => Execute(() => Load(new DashboardLayoutDocument()));
    /// <summary>
    /// With no reload callback, the thrown message is shown in ErrorLabel.
    /// </summary>
    private void ReloadCurrent(object? sender, RoutedEventArgs e) => Execute(() => Load(_reload?.Invoke() ?? throw new InvalidOperationException("Reload is unavailable.")));
    private void SourceKeyChanged(object? sender, Avalonia.Controls.TextChangedEventArgs e) => SynchronizeChoice(SourceInput, SourceChoices);
    private void BenchmarkKeyChanged(object? sender, Avalonia.Controls.TextChangedEventArgs e) => SynchronizeChoice(BenchmarkInput, BenchmarkChoices);

    /// <summary>
    /// Typing a key selects the matching picker entry or clears the picker. _loading stops
    /// ChooseSource or ChooseBenchmark from writing back into the text box mid-typing.
    /// </summary>
    private void SynchronizeChoice(TextBox input, ComboBox choices)
    {
        if (_loading)
        {
            return;
        }
        _loading = true;
        choices.SelectedItem = choices.Items.OfType<Choice>().FirstOrDefault(choice => choice.Key.Equals(input.Text?.Trim(), StringComparison.OrdinalIgnoreCase));
        _loading = false;
        ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding("", "Shell_,Core_"));
    }

    /// <summary>
    /// Choosing from the picker writes its key into the text box, which then runs
    /// SynchronizeChoice.
    /// </summary>
    private void ChooseSource(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        if (!_loading && SourceChoices.SelectedItem is Choice choice)
        {
            SourceInput.Text = choice.Key;
        }
    }

    private void ChooseBenchmark(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        if (!_loading && BenchmarkChoices.SelectedItem is Choice choice)
        {
            BenchmarkInput.Text = choice.Key;
        }
    }

    private void MetricChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        if (!_loading)
        {
            UpdateMetricFields();
        }
    }

    private void UpdateMetricFields()
    {
        var kind = (MetricInput.SelectedItem as MetricChoice)?.Kind;
        // The source panel is enabled only for the three relative-strength metrics. Benchmark and
        // anchor are enabled for every metric except feed health, and nothing is enabled when no
        // metric is selected.
        SourcePanel.IsEnabled = kind is DashboardIndicatorMetricKind.RelativeStrengthDelta or DashboardIndicatorMetricKind.RelativeStrengthVelocity or DashboardIndicatorMetricKind.RelativeStrengthHighLow;
        AnchorInput.IsEnabled = BenchmarkPanel.IsEnabled = kind is not null and not DashboardIndicatorMetricKind.FeedHealth;
    }

    private void Cancel(object? sender, RoutedEventArgs e)
    {
        if (!_saving)
        {
            Close();
        }
    }

    /// <summary>
    /// Async void event handler: every exception is caught here and shown in ErrorLabel.
    /// </summary>
    private async void Apply(object? sender, RoutedEventArgs e)
    {
        if (_saving)
        {
            return;
        }
        try
        {
            // Captured before _saving is set, so a validation error leaves the window fully
            // editable.
            var document = CaptureConfiguration();
            _saving = true;
            EditorRoot.IsEnabled = false;
            // A missing apply callback counts as an immediately completed apply.
            await (_apply?.Invoke(document) ?? Task.CompletedTask);
            // Cleared before Close, so the Closing handler does not cancel this close.
            _saving = false;
            Close();
        }
        catch (Exception exception)
        {
            ErrorLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding(exception.Message, "Shell_,Core_"));
        }
        finally
        {
            // Re-enables the editor after a failed apply, so the user can correct the error and
            // try again.
            _saving = false;
            EditorRoot.IsEnabled = true;
        }
    }

    private sealed record Choice(string Key, string Label);
    private sealed record MetricChoice(DashboardIndicatorMetricKind Kind, string Label);
}
