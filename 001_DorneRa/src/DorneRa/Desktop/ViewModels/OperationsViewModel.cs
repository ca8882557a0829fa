/*
 * Keeps a bounded list of broker operation entries for display, each wrapping the latest snapshot
 * for one operation id. Upsert finds an entry by id ignoring case, takes it out, lets it reapply
 * the new snapshot, and puts it back by header order; an unseen id gets a fresh entry. Headers
 * start with the update time in the given zone, so the list reads newest first within a day. The
 * zone is passed on each call rather than stored.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class OperationEntryViewModel : ObservableObject
{
    private BrokerOperationSnapshot _snapshot;

    /// <summary>
    /// The source generator turns this field into the bindable Header property; the constructor,
    /// Apply and SetTimeZone assign Header so that change notifications fire.
    /// </summary>
    [ObservableProperty]
    private string header = string.Empty;

    public OperationEntryViewModel(BrokerOperationSnapshot snapshot, TimeZoneInfo timeZone)
    {
        _snapshot = snapshot;
        Header = FormatHeader(snapshot, timeZone);
    }

    public string OperationId => _snapshot.OperationId;
    internal BrokerOperationSnapshot Snapshot => _snapshot;
    public string Message => _snapshot.Message;
    public string Detail => _snapshot.Detail;

    public string StateBrush =>
        _snapshot.State switch
        {
            BrokerOperationState.Running => "#89A6C7",
            BrokerOperationState.Succeeded => "#98DBAE",
            BrokerOperationState.Failed => "#FF8A8A",
            BrokerOperationState.Skipped => "#F5C66C",
            _ => "#B9C5D1"
        };

    /// <summary>
    /// OperationId gets no notification because Upsert only calls this for an entry whose id
    /// already matches the snapshot's, ignoring case.
    /// </summary>
    public void Apply(BrokerOperationSnapshot snapshot, TimeZoneInfo timeZone)
    {
        _snapshot = snapshot;
        Header = FormatHeader(snapshot, timeZone);
        OnPropertyChanged(nameof(Message));
        OnPropertyChanged(nameof(Detail));
        OnPropertyChanged(nameof(StateBrush));
    }

    public void SetTimeZone(TimeZoneInfo timeZone) => Header = FormatHeader(_snapshot, timeZone);

    private static string FormatHeader(BrokerOperationSnapshot snapshot, TimeZoneInfo timeZone)
    {
        var time = TimeZoneInfo.ConvertTime(snapshot.LastUpdatedUtc, timeZone);
        // A blank or whitespace label falls back to the instrument key.
        var label = string.IsNullOrWhiteSpace(snapshot.InstrumentLabel)
            ? snapshot.InstrumentKey
            : snapshot.InstrumentLabel;
        // Yields e.g. "14:03:07 [Running] …"; the leading 24-hour time is what InsertSorted's
        // ordering rests on.
        return $"{time:HH:mm:ss} [{snapshot.State}] {snapshot.Operation} {label}";
    }
}

public sealed class OperationsViewModel : ObservableObject
{
    private const int MaxEntries = 250;
    public ObservableCollection<OperationEntryViewModel> Operations { get; } = [];

    public void Upsert(BrokerOperationSnapshot snapshot, TimeZoneInfo timeZone)
    {
        var existing = Operations.FirstOrDefault(operation =>
            operation.OperationId.Equals(snapshot.OperationId, StringComparison.OrdinalIgnoreCase));
        if (existing is not null)
        {
            // Removing first keeps the entry out of the insertion scan, so its new header alone
            // decides where it lands.
            Operations.Remove(existing);
            existing.Apply(snapshot, timeZone);
            InsertSorted(existing);
        }
        else
        {
            InsertSorted(new OperationEntryViewModel(snapshot, timeZone));
        }

        // Trimming drops the entries with the oldest update time above 250, whatever their
        // position: past midnight the newest header can sort last.
        while (Operations.Count > MaxEntries)
            Operations.Remove(Operations.MinBy(operation => operation.Snapshot.LastUpdatedUtc)!);
    }

    /// <summary>
    /// Headers are reformatted in place; entries keep their current positions.
    /// </summary>
    public void SetTimeZone(TimeZoneInfo timeZone)
    {
        foreach (var operation in Operations)
            operation.SetTimeZone(timeZone);
    }

    /// <summary>
    /// Linear scan for descending ordinal order. With headers "12:00:05…" and "12:00:01…", a new
    /// "12:00:03…" stops at index 1. An equal header stops the scan, so the newcomer goes ahead of
    /// existing ties.
    /// </summary>
    private void InsertSorted(OperationEntryViewModel operation)
    {
        var index = 0;
        while (index < Operations.Count &&
               string.CompareOrdinal(Operations[index].Header, operation.Header) > 0)
            index++;
        Operations.Insert(index, operation);
    }
}
