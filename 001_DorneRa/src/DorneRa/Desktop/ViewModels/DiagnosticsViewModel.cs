/*
 * Holds the shared diagnostic list, newest first and capped at 250. Insert places and trims, and
 * SetTimeZone re-renders every entry.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>Collects broker diagnostics as the concrete process receives callbacks.</summary>
public sealed class DiagnosticsViewModel : ObservableObject
{
    private const int MaxEntries = 250;

    public ObservableCollection<DiagnosticEntryViewModel> Diagnostics { get; } = [];

    public void Insert(IBrokerDiagnosticsEvent entry, TimeZoneInfo timeZone)
    {
        var view = new DiagnosticEntryViewModel(entry, timeZone);
        var index = 0;
        while (index < Diagnostics.Count && Diagnostics[index].Entry.TimestampUtc > entry.TimestampUtc) index++;
        Diagnostics.Insert(index, view);
        // Trimming from the end drops the oldest entries.
        while (Diagnostics.Count > MaxEntries)
            Diagnostics.RemoveAt(Diagnostics.Count - 1);
    }

    public void SetTimeZone(TimeZoneInfo timeZone)
    {
        foreach (var entry in Diagnostics)
            entry.SetTimeZone(timeZone);
    }
}
