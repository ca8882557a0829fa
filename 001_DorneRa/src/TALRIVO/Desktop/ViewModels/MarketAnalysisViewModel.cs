/*
 * Keeps a journal of diagnostic event rows ordered newest first and capped at 250 entries. Each
 * row formats its event time in a time zone that can be changed later. Append places each event by
 * timestamp, and SetTimeZone passes the new zone to every row so that its time-dependent
 * properties notify the view.
 */
using System.Collections.ObjectModel;
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TALRIVO.Desktop.ViewModels;

/// <summary>Local-time row over an observation-only diagnostic event.</summary>
public sealed class MarketAnalysisEntryViewModel : ObservableObject
{
    /// <summary>
    /// Kept mutable so that SetTimeZone can swap zones without rebuilding the row.
    /// </summary>
    private TimeZoneInfo _zone;

    public MarketAnalysisEntryViewModel(MarketAnalysisEvent entry, TimeZoneInfo zone)
    {
        Entry = entry;
        _zone = zone;
    }

    public MarketAnalysisEvent Entry { get; }
    public string Time => TimeZoneInfo.ConvertTime(Entry.TimestampUtc, _zone).ToString("HH:mm:ss");
    public string Sender => Entry.DisplaySymbol;
    public string Message => Entry.Message;
    public string Kind => Entry.Kind.ToString();
    public string Detail => $"{Time} · {Sender} · {Kind}\nEvent UTC: {Entry.TimestampUtc:O}\nObserved UTC: {Entry.ObservedUtc:O}\nInstrument: {Entry.InstrumentKey}\n\n{Entry.Message}";

    public void SetTimeZone(TimeZoneInfo zone)
    {
        _zone = zone;
        // Detail also includes Time, so both must be raised; the other properties do not depend on
        // the zone.
        OnPropertyChanged(nameof(Time));
        OnPropertyChanged(nameof(Detail));
    }
}

/// <summary>Bounded, descending diagnostic journal rendered above the tape.</summary>
public sealed class MarketAnalysisViewModel
{
    public ObservableCollection<MarketAnalysisEntryViewModel> Rows { get; } = new();

    public void Append(IEnumerable<MarketAnalysisEvent> events, TimeZoneInfo zone)
    {
        foreach (var entry in events)
        {
            // The scan stops at the first row that is not newer, so a new event goes ahead of
            // existing rows with an equal timestamp.
            var index = 0;
            while (index < Rows.Count && Rows[index].Entry.TimestampUtc > entry.TimestampUtc) index++;
            Rows.Insert(index, new MarketAnalysisEntryViewModel(entry, zone));
            while (Rows.Count > 250) Rows.RemoveAt(Rows.Count - 1);
        }
    }

    public void SetTimeZone(TimeZoneInfo zone)
    {
        foreach (var row in Rows) row.SetTimeZone(zone);
    }
}
