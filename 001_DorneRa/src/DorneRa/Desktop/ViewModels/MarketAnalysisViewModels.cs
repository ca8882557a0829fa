/*
 * Wraps market analysis events as display rows and keeps them in a list ordered newest first. Each
 * row builds its text on demand from the wrapped event, its time zone and the current localization
 * culture. Session-marker events get localized labels, messages and evidence, while other events
 * show their raw message and evidence. When the time zone or language changes, existing rows are
 * not rebuilt; they raise change notifications for the properties that depend on that setting.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using System.Collections.ObjectModel;

namespace DorneRa.Desktop.ViewModels;

public sealed class MarketAnalysisEntryViewModel : ObservableObject
{
    /// <summary>
    /// Not readonly: SetTimeZone swaps it, and Time and Detail read it on each access.
    /// </summary>
    private TimeZoneInfo _zone;

    public MarketAnalysisEvent Entry { get; }
    public string Time => TimeZoneInfo.ConvertTime(Entry.TimestampUtc, _zone).ToString("HH:mm:ss");
    public string Sender => Entry.DisplaySymbol;
    /// <summary>
    /// A session marker's message is built from localized resources at read time, so it follows
    /// language changes; other events show their stored message unchanged.
    /// </summary>
    public string Message => Entry.SessionMarker is { } marker ? FormatSessionMarker(marker) : Entry.Message;
    public string Kind => IsSessionMarker
        ? SessionMarkerLabel
        : Entry.Kind.ToString();
    public bool IsSessionMarker => Entry.SessionMarker is not null;
    public bool IsAlert => Entry.IsAlert;
    public bool IsUp => Entry.Direction == MarketAnalysisDirection.Up;
    public bool IsDown => Entry.Direction == MarketAnalysisDirection.Down;
    public string DirectionMark => Entry.Direction switch
    {
        MarketAnalysisDirection.Up => "▲",
        MarketAnalysisDirection.Down => "▼",
        _ => ""
    };
    /// <summary>
    /// Session markers append the full-precision price and previous close, while other events
    /// append their raw evidence on a new line only when it is non-empty.
    /// </summary>
    public string Detail => $"{Time} · {Sender} · {Kind}\nEvent UTC: {Entry.TimestampUtc:O}\nObserved UTC: {Entry.ObservedUtc:O}\nInstrument: {Entry.InstrumentKey}\n\n{Message}" +
        (Entry.SessionMarker is { } marker ? FormatSessionEvidence(marker) : Entry.Evidence.Length > 0 ? "\n" + Entry.Evidence : "");

    public MarketAnalysisEntryViewModel(MarketAnalysisEvent entry, TimeZoneInfo zone)
    {
        Entry = entry;
        _zone = zone;
    }

    /// <summary>
    /// Time and Detail are computed rather than stored, so raising their notifications is enough
    /// for bound views to re-read them in the new zone.
    /// </summary>
    public void SetTimeZone(TimeZoneInfo zone)
    {
        _zone = zone;
        OnPropertyChanged(nameof(Time));
        OnPropertyChanged(nameof(Detail));
    }
    public void RefreshLanguage()
    {
        // Only session-marker rows produce localized Message and Detail text, so other rows have
        // nothing to refresh.
        if (!IsSessionMarker) return;
        OnPropertyChanged(nameof(Message));
        OnPropertyChanged(nameof(Detail));
    }

    private string SessionMarkerLabel => Loc.Text(
        Entry.Kind == MarketAnalysisKind.SessionMarkerOpen ? "Shell_SessionMarkerOpen" : "Shell_SessionMarkerClose");

    private string FormatSessionMarker(MarketSessionMarkerObservation marker)
    {
        var culture = LocalizationService.Current.Culture;
        var price = marker.Price.ToString("N2", culture);
        // The custom format prefixes positives with a plus and negatives with a minus sign, so
        // 1.234 becomes "+1.23"; a missing percentage shows a dash instead.
        var variation = marker.VariationPercent.HasValue
            ? Loc.Format(
                "Shell_SessionMarkerVariation",
                marker.VariationPercent.Value.ToString("+0.00;−0.00;0.00", culture))
            : "—";
        return Loc.Format("Shell_SessionMarkerMessage", SessionMarkerLabel, price, variation);
    }

    private static string FormatSessionEvidence(MarketSessionMarkerObservation marker)
    {
        var culture = LocalizationService.Current.Culture;
        // Evidence uses G29 to show the decimals at full precision, unlike the two-place N2 price
        // in the message.
        return "\n" + Loc.Format(
            "Shell_SessionMarkerEvidence",
            marker.Price.ToString("G29", culture),
            marker.PreviousClose?.ToString("G29", culture) ?? "—");
    }
}

public sealed class MarketAnalysisViewModel
{
    public ObservableCollection<MarketAnalysisEntryViewModel> Rows { get; } = [];

    /// <summary>
    /// Performs an insertion sort that keeps rows newest first: the scan skips every row with a
    /// later timestamp. For example, with rows at 10:05 and 10:00, an event at 10:02 lands at index
    /// 1. An event whose timestamp equals an existing one goes before it. After each insert, the
    /// oldest rows at the tail are dropped to stay at 250.
    /// </summary>
    public void Append(IEnumerable<MarketAnalysisEvent> events, TimeZoneInfo zone)
    {
        foreach (var item in events)
        {
            var index = 0;
            while (index < Rows.Count && Rows[index].Entry.TimestampUtc > item.TimestampUtc) index++;
            Rows.Insert(index, new MarketAnalysisEntryViewModel(item, zone));
            while (Rows.Count > 250) Rows.RemoveAt(Rows.Count - 1);
        }
    }

    public void SetTimeZone(TimeZoneInfo zone)
    {
        // Only existing rows are updated; Append takes its zone as an argument for new rows.
        foreach (var item in Rows) item.SetTimeZone(zone);
    }
}
