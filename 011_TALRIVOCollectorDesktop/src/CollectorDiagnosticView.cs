/*
 * Lets the user pick one instrument group and a session date, then raises Requested so the host
 * can run a one-instrument test, and shows the result of each step. Load fills the picker from the
 * configuration's groups, and _available stays index-aligned with the picker's items. Begin locks
 * the inputs and clears old results, Report adds or updates one line per step name, and Finish
 * unlocks the inputs and relabels lines still in progress as stopped. Cancel only raises
 * CancelRequested and changes no state itself.
 */
using System.Globalization;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace TALRIVO.Collector.Desktop;

/// <summary>One-instrument diagnostic.</summary>
public sealed class CollectorDiagnosticView : UserControl
{
    private readonly ComboBox _groups = new() { MinHeight = 44, HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly TextBox _date = new() { MinHeight = 42 };
    private readonly TextBlock _summary = CollectorStyle.Text("Choose an instrument to check its connection and historical data.", 14);
    private readonly StackPanel _results = new() { Spacing = 10 };
    /// <summary>
    /// Keyed by step name, so repeated reports for the same step rewrite one line instead of
    /// appending new ones.
    /// </summary>
    private readonly Dictionary<string, TextBlock> _lines = [];
    private readonly Button _run = CollectorStyle.Button("Run test", true);
    private readonly Button _cancel = CollectorStyle.Button("Cancel test", false);
    private readonly ActivitySpinner _spinner = new() { Width = 18, Height = 18, IsVisible = false };
    /// <summary>
    /// Index-aligned with the picker's items: SelectedIndex is used directly as an index into this
    /// array.
    /// </summary>
    private CollectionGroup[] _available = [];

    public event Action<CollectionGroup, string>? Requested;
    public event Action? CancelRequested;

    public CollectorDiagnosticView()
    {
        AutomationProperties.SetName(_groups, "Test instrument");
        AutomationProperties.SetName(_date, "Test session date, YYYY-MM-DD");
        _groups.SelectionChanged += (_, _) =>
        {
            if (_groups.SelectedIndex < 0) return;
            // Defaults the date to today in the selected instrument's time zone, not local time;
            // in a zone nine hours ahead of UTC, 23:30 UTC already gives the next day's date.
            TimeZoneInfo zone = SessionClockProjection.Zone(_available[_groups.SelectedIndex].Definition.TimeZoneId);
            _date.Text = TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, zone).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        };
        _run.Click += (_, _) =>
        {
            // Re-checks the enabled state and the selection so a click during a run or with
            // nothing selected does nothing.
            if (!_run.IsEnabled || _groups.SelectedIndex < 0) return;
            // Only an exact yyyy-MM-dd date is accepted. A bad date is reported through Finish
            // with the error colour, so no event is raised.
            if (!DateOnly.TryParseExact(_date.Text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            { Finish("Enter a session date as YYYY-MM-DD.", true); return; }
            // Passes the raw text, which has just been validated, rather than the parsed date.
            Requested?.Invoke(_available[_groups.SelectedIndex], _date.Text);
        };
        _cancel.Click += (_, _) => CancelRequested?.Invoke();
        // Hidden until Begin shows it, and hidden again by Finish.
        _cancel.IsVisible = false;

        Grid summaryRow = new()
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 10,
        };
        summaryRow.Children.Add(_spinner);
        Grid.SetColumn(_summary, 1);
        summaryRow.Children.Add(_summary);

        Content = new StackPanel
        {
            Spacing = 12,
            Children =
            {
                CollectorStyle.Text("Test one instrument", 20, FontWeight.SemiBold),
                CollectorStyle.Text("Uses the Gateway profile currently shown in settings, including unsaved connection edits. Collection pauses while the test runs.", 13),
                CollectorStyle.Text("Test instrument", 13, FontWeight.SemiBold),
                _groups,
                CollectorStyle.Text("Session date · YYYY-MM-DD", 13, FontWeight.SemiBold),
                _date,
                new WrapPanel { ItemSpacing = 10, LineSpacing = 10, Children = { _run, _cancel } },
                summaryRow,
                _results,
                CollectorStyle.Text("Manual test runs now, outside the automatic schedule. One contract, one tick page per stream and up to one minute of bars. Uses shared IB pacing; no data is uploaded or collection jobs created.", 12)
            }
        };
    }

    public void Load(CollectorConfiguration config)
    {
        _available = config.AvailableGroups;
        // Member groups with at least one member are labelled with their first stock's symbol.
        // Every other group is labelled as using the nearest dated future.
        _groups.ItemsSource = _available.Select(g => g.Definition.Kind == "members" && g.Definition.Members.Length > 0
            ? $"{g.Label} · first stock: {g.Definition.Members[0].Symbol}" : $"{g.Label} · nearest dated future").ToArray();
        _groups.SelectedIndex = _available.Length == 0 ? -1 : 0;
        // With no groups, Run stays disabled and the selection is -1, so the click handler's
        // guards never index an empty array.
        _run.IsEnabled = _available.Length != 0;
    }

    public void Begin()
    {
        // Clears both the lookup and the visible lines, so step names from an earlier run start
        // fresh.
        _lines.Clear(); _results.Children.Clear();
        _run.IsEnabled = false; _cancel.IsVisible = true; _groups.IsEnabled = false;
        _date.IsEnabled = false; _spinner.IsVisible = true;
        _summary.Text = "Testing historical data…"; _summary.Foreground = CollectorStyle.Ink;
    }

    public void Report(DiagnosticResult result)
    {
        if (!_lines.TryGetValue(result.Step, out TextBlock? line))
        {
            line = CollectorStyle.Text("", 13); _lines[result.Step] = line; _results.Children.Add(line);
        }
        // Any status not listed, including FAILED, is shown as "Failed".
        string label = result.Status switch { "PASSED" => "✓ Passed", "RUNNING" => "In progress", "DENIED" => "No IB permission", "EMPTY" => "No observations", _ => "Failed" };
        line.Text = $"{result.Step} · {label}\n{result.Message}";
        // Only DENIED, FAILED and EMPTY get the error brush; any other unlisted status shows
        // "Failed" in normal ink.
        line.Foreground = result.Status is "DENIED" or "FAILED" or "EMPTY" ? CollectorStyle.Brush("#943D23") : CollectorStyle.Ink;
    }

    public void Finish(string message, bool error = false)
    {
        // Run is re-enabled only when groups exist, matching Load.
        _spinner.IsVisible = false; _cancel.IsVisible = false; _run.IsEnabled = _available.Length != 0;
        _groups.IsEnabled = true; _date.IsEnabled = true; _summary.Text = message;
        _summary.Foreground = error ? CollectorStyle.Brush("#943D23") : CollectorStyle.Ink;
        // Steps left running when the test ends are relabelled, so a line "Ticks · In progress"
        // followed by its message becomes "Ticks · Stopped" with the same message.
        foreach (TextBlock line in _lines.Values.Where(line => line.Text?.Contains("· In progress", StringComparison.Ordinal) == true))
            line.Text = line.Text!.Replace("· In progress", "· Stopped", StringComparison.Ordinal);
    }
}
