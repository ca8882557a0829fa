/*
 * Builds an operator telemetry readout from the current process and a MainWindowViewModel. Each
 * Refresh samples the process, takes CPU from the difference against the previous sample, formats
 * memory, the operation count and capture queue health, then rebuilds a searchable variable table.
 * Samples carry over between calls, so call cadence sets the CPU averaging window.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class OperatorTelemetryViewModel : ObservableObject
{
    public ObservableCollection<OperatorVariable> Variables { get; } = [];
    /// <summary>
    /// The dash placeholders show until the first Refresh.
    /// </summary>
    public string Cpu { get; private set; } = "—";
    public string Memory { get; private set; } = "—";
    public string Operations { get; private set; } = "—";
    public string Updated { get; private set; } = "—";
    public string Capture { get; private set; } = "No capture queue measurement available.";

    /// <summary>
    /// The previous sample's time and CPU time; a null time marks that no sample has been taken
    /// yet.
    /// </summary>
    private DateTimeOffset? _previousTime;
    private TimeSpan _previousCpu;

    public void Refresh(MainWindowViewModel workspace, string? search = null)
    {
        var now = DateTimeOffset.UtcNow;
        using var process = Process.GetCurrentProcess();
        process.Refresh();
        // On the first call the elapsed time is zero, so CPU reads "Measuring…".
        var elapsedMilliseconds = (now - (_previousTime ?? now)).TotalMilliseconds;
        var cpuTime = process.TotalProcessorTime;
        // Average share of all cores. Example: 500 ms of CPU over 1000 ms on 2 cores gives 500 /
        // 1000 / 2 × 100 = 25.0%, clamped to 0–100.
        Cpu = elapsedMilliseconds <= 0
            ? "Measuring…"
            : $"{Math.Clamp((cpuTime - _previousCpu).TotalMilliseconds / elapsedMilliseconds / Environment.ProcessorCount * 100.0, 0, 100):0.0}%";
        Memory = $"{process.WorkingSet64 / 1_048_576.0:0.0} MiB";
        Operations = $"{workspace.Operations.Count} recent broker operations";
        var queues = workspace.CaptureHealth;
        // One line per queue. Capacity, archive write counts and error type are appended only when
        // present, e.g. "3 queued / 100 capacity" after the stage name.
        Capture = queues.Count == 0 ? "No capture queue measurement available." : string.Join(
            "\n",
            queues.Select(queue =>
                $"{queue.Stage}: {queue.Queued} queued{(queue.Capacity is { } capacity ? $" / {capacity} capacity" : "")}{(queue.ArchiveWrites is { } writes ? $" · {writes.InFlightRecords} records writing · {writes.ConfirmedRecords} confirmed · {writes.UnconfirmedFailedRecords} unconfirmed after failure" : "")}{(queue.ErrorType is { } error ? " · " + error : "")}"));
        Updated = now.ToLocalTime().ToString("HH:mm:ss");
        _previousTime = now;
        _previousCpu = cpuTime;

        // The three process rows reuse the strings just computed. The search is trimmed and
        // matched case-insensitively against name plus value, and results are sorted by name in
        // ordinal order.
        var diagnostics = workspace.ReadOperatorVariables()
            .Concat([
                new OperatorVariable("Process.Cpu", Cpu),
                new OperatorVariable("Process.WorkingSet", Memory),
                new OperatorVariable("Process.Threads", process.Threads.Count.ToString())
            ])
            .Where(row => string.IsNullOrWhiteSpace(search) ||
                          (row.Name + " " + row.Value).Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
            .OrderBy(row => row.Name, StringComparer.Ordinal)
            .ToArray();
        Variables.Clear();
        foreach (var row in diagnostics) Variables.Add(row);
        // These are plain properties, so notifications are raised by hand once every value is set.
        OnPropertyChanged(nameof(Cpu));
        OnPropertyChanged(nameof(Memory));
        OnPropertyChanged(nameof(Operations));
        OnPropertyChanged(nameof(Updated));
        OnPropertyChanged(nameof(Capture));
    }
}
