using System;
using System.Collections.ObjectModel;
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// User-facing diagnostics list, kept newest first and capped at <see cref="MaxEntries"/> entries.
/// </summary>
public sealed class DiagnosticsViewModel : ObservableObject
{
    private const int MaxEntries = 250;

    public ObservableCollection<DiagnosticEntryViewModel> Diagnostics { get; } = new();

    public void Insert(IBrokerDiagnosticsEvent entry, TimeZoneInfo timeZone)
    {
        var viewModel = new DiagnosticEntryViewModel(entry, timeZone);
        var insertIndex = 0;

        // Walk past every entry strictly newer than the new one, so an entry with an equal
        // timestamp lands ahead of the existing ones. Out-of-order arrivals still keep the list
        // newest first.
        while (insertIndex < Diagnostics.Count && Diagnostics[insertIndex].Entry.TimestampUtc > entry.TimestampUtc)
        {
            insertIndex++;
        }

        Diagnostics.Insert(insertIndex, viewModel);

        // Trimming after the insert drops the oldest tail. An entry older than all 250 kept ones
        // is inserted at the end and removed at once.
        while (Diagnostics.Count > MaxEntries)
        {
            Diagnostics.RemoveAt(Diagnostics.Count - 1);
        }
    }

    /// <summary>
    /// The existing headers are rebuilt in place. Entries inserted later must be given the same
    /// zone by the caller.
    /// </summary>
    public void SetTimeZone(TimeZoneInfo timeZone)
    {
        foreach (var diagnostic in Diagnostics)
        {
            diagnostic.SetTimeZone(timeZone);
        }
    }
}

public sealed partial class DiagnosticEntryViewModel : ObservableObject
{
    [ObservableProperty]
    private string header = string.Empty;

    public DiagnosticEntryViewModel(IBrokerDiagnosticsEvent entry, TimeZoneInfo timeZone)
    {
        Entry = entry;
        Header = FormatHeader(entry, timeZone);
    }

    public IBrokerDiagnosticsEvent Entry { get; }

    public string Message => Entry.Message;

    /// <summary>
    /// Severity → text colour: red for errors, amber for warnings, blue for info,
    /// green for everything else.
    /// </summary>
    public string SeverityBrush => Entry.Severity switch
    {
        BrokerDiagnosticSeverity.Error   => "#FF8A8A",
        BrokerDiagnosticSeverity.Warning => "#F5C66C",
        BrokerDiagnosticSeverity.Info    => "#89A6C7",
        _                                => "#98DBAE",
    };

    public void SetTimeZone(TimeZoneInfo timeZone)
    {
        Header = FormatHeader(Entry, timeZone);
    }

    private static string FormatHeader(IBrokerDiagnosticsEvent entry, TimeZoneInfo timeZone)
    {
        // ConvertTime honours the DateTime Kind of TimestampUtc. A Local or Unspecified kind would
        // convert from a different base than UTC.
        var localized = TimeZoneInfo.ConvertTime(entry.TimestampUtc, timeZone);
        var source = string.IsNullOrWhiteSpace(entry.Source) ? "broker" : entry.Source;
        var instrument = ExtractInstrumentLabel(entry.Message);
        // A null RequestId omits the " #n" suffix entirely rather than printing an empty number.
        var requestDecoration = entry.RequestId.HasValue ? $" #{entry.RequestId.Value}" : string.Empty;
        return string.IsNullOrWhiteSpace(instrument)
            ? $"{localized:HH:mm:ss} [{entry.Severity}] {source}{requestDecoration}"
            : $"{localized:HH:mm:ss} [{entry.Severity}] {source} {instrument}{requestDecoration}";
    }

    /// <summary>
    /// Per-contract errors arrive as messages of the form <c>"NKD/CME: ..."</c>.
    /// When the prefix looks like an instrument code it is surfaced as its own
    /// header chip so the user can tell at a glance which subscription is failing.
    /// </summary>
    private static string ExtractInstrumentLabel(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return string.Empty;
        }

        // Capping the prefix length avoids matching longer narrative lines that also contain a colon.
        var colonIndex = message.IndexOf(':', StringComparison.Ordinal);
        // A colon at index 0 means an empty prefix. Beyond index 32 the text is treated as prose.
        // For example, "NKD/CME: no data" has its colon at 7 and yields "NKD/CME".
        if (colonIndex <= 0 || colonIndex > 32)
        {
            return string.Empty;
        }

        var prefix = message[..colonIndex].Trim();
        // These are severity or source words, not instruments. Showing them as a chip would repeat
        // what the header already shows.
        if (prefix.Length == 0
            || prefix.Equals("Warning", StringComparison.OrdinalIgnoreCase)
            || prefix.Equals("Error", StringComparison.OrdinalIgnoreCase)
            || prefix.Equals("Broker", StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        return prefix;
    }
}
