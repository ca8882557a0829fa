/*
 * Keeps a capped list of broker operation entries ordered by header. Upsert finds an entry by
 * operation id, refreshes it from the new snapshot and re-inserts it by header, then drops the
 * entries with the oldest update time past the cap. Each entry formats its header in a time zone
 * the caller supplies. SetTimeZone re-formats every header in place without re-sorting.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public sealed partial class OperationEntryViewModel : ObservableObject
{
    /// <summary>
    /// Apply replaces this snapshot whole. Message, Detail and StateBrush read it directly, so
    /// bindings refresh only when Apply raises their change notifications.
    /// </summary>
    private BrokerOperationSnapshot _snapshot;

    public OperationEntryViewModel(BrokerOperationSnapshot snapshot, TimeZoneInfo timeZone)
    {
        _snapshot = snapshot;
        Header = FormatHeader(snapshot, timeZone);
    }

    public string OperationId => _snapshot.OperationId;

    internal BrokerOperationSnapshot Snapshot => _snapshot;

    public string Message => _snapshot.Message;

    public string Detail => _snapshot.Detail;

    public string StateBrush => _snapshot.State switch
    {
        BrokerOperationState.Pending => "#89A6C7",
        BrokerOperationState.Success => "#98DBAE",
        BrokerOperationState.Failed => "#FF8A8A",
        BrokerOperationState.TimedOut => "#F5C66C",
        _ => "#B9C5D1"
    };

    [ObservableProperty]
    private string header = string.Empty;

    public void Apply(BrokerOperationSnapshot snapshot, TimeZoneInfo timeZone)
    {
        _snapshot = snapshot;
        Header = FormatHeader(snapshot, timeZone);
        OnPropertyChanged(nameof(Message));
        OnPropertyChanged(nameof(Detail));
        OnPropertyChanged(nameof(StateBrush));
    }

    public void SetTimeZone(TimeZoneInfo timeZone)
    {
        Header = FormatHeader(_snapshot, timeZone);
    }

    private static string FormatHeader(BrokerOperationSnapshot snapshot, TimeZoneInfo timeZone)
    {
        // The header holds local time, state, operation and label, e.g. '14:03:07 [Pending] ...'.
        // An empty or whitespace instrument label falls back to the instrument key.
        var local = TimeZoneInfo.ConvertTime(snapshot.LastUpdatedUtc, timeZone);
        var label = string.IsNullOrWhiteSpace(snapshot.InstrumentLabel)
            ? snapshot.InstrumentKey
            : snapshot.InstrumentLabel;
        return $"{local:HH:mm:ss} [{snapshot.State}] {snapshot.Operation} {label}";
    }
}

public sealed partial class OperationsViewModel : ObservableObject
{
    public ObservableCollection<OperationEntryViewModel> Operations { get; } = [];

    private const int MaxEntries = 250;

    public void Upsert(BrokerOperationSnapshot snapshot, TimeZoneInfo timeZone)
    {
        // Ids match ignoring case. An existing entry is removed before it is re-inserted, because
        // its header, and so its position, may have changed.
        var existing = Operations.FirstOrDefault(operation => operation.OperationId.Equals(snapshot.OperationId, StringComparison.OrdinalIgnoreCase));
        if (existing is not null)
        {
            Operations.Remove(existing);
            existing.Apply(snapshot, timeZone);
            InsertSorted(existing);
        }
        else
        {
            InsertSorted(new OperationEntryViewModel(snapshot, timeZone));
        }

        // Trimming drops the entries with the oldest update time, whatever their position.
        // The list is capped at MaxEntries (250).
        while (Operations.Count > MaxEntries)
        {
            Operations.Remove(Operations.MinBy(operation => operation.Snapshot.LastUpdatedUtc)!);
        }
    }

    public void SetTimeZone(TimeZoneInfo timeZone)
    {
        foreach (var operation in Operations)
        {
            operation.SetTimeZone(timeZone);
        }
    }

    private void InsertSorted(OperationEntryViewModel operation)
    {
        var index = 0;
        // Entries with an ordinally greater header stay ahead, so the list stays in descending
        // header order. Because headers start with HH:mm:ss, later local times come first, and a
        // new entry goes before any entry with an equal header.
        while (index < Operations.Count && string.CompareOrdinal(Operations[index].Header, operation.Header) > 0)
        {
            index++;
        }

        Operations.Insert(index, operation);
    }
}
