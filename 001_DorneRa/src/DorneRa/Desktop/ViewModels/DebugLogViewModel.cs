/*
 * Keeps Rows as a filtered copy of a shared source collection, in the same order as the source.
 * Refresh is the one rebuild path. The constructor, source collection changes, Header or Time
 * changes on an entry, Filter, ApplySettings, ClearView and RestoreRecent all call it. Each pass
 * re-syncs the PropertyChanged subscriptions, drops cleared marks for entries that have left the
 * source, and then edits Rows in place so it matches the filtered result. Dispose stops all
 * updates and releases every subscription.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>Filtered, newest-first view of recent broker diagnostics, including exceptions.</summary>
public sealed class DebugLogViewModel : ObservableObject, IDisposable
{
    private readonly ObservableCollection<DiagnosticEntryViewModel> _source;
    /// <summary>
    /// Entries hidden by ClearView. Refresh prunes this set to entries still in the source, so
    /// removed entries do not pile up here.
    /// </summary>
    private readonly HashSet<DiagnosticEntryViewModel> _cleared = [];
    /// <summary>
    /// Entries this view has subscribed to. Refresh compares it with the source so it can
    /// unsubscribe entries that have left.
    /// </summary>
    private readonly HashSet<DiagnosticEntryViewModel> _observed = [];
    private string _search = "";
    private BrokerDiagnosticSeverity? _severity;
    private BrokerDiagnosticKind? _kind;
    private DebugWindowSettings _settings = new();
    /// <summary>
    /// Extra predicate from the caller. A row is hidden only when it returns false; null applies no
    /// extra filter.
    /// </summary>
    private Func<DiagnosticEntryViewModel, bool>? _visibility;
    private DiagnosticEntryViewModel? _selected;
    private bool _disposed;

    public bool TypeVisible => _settings.TypeVisible;

    public bool CategoryVisible => _settings.CategoryVisible;

    public bool SourceVisible => _settings.SourceVisible;

    /// <summary>
    /// Hidden optional columns keep a width of 0 instead of being removed, so column indexes stay
    /// fixed. With the type column hidden, the result is "85,0,110,160,*".
    /// </summary>
    public ColumnDefinitions Columns => new($"85,{(_settings.TypeVisible ? 85 : 0)},{(_settings.CategoryVisible ? 110 : 0)},{(_settings.SourceVisible ? 160 : 0)},*");

    public void ApplySettings(DebugWindowSettings settings)
    {
        // Raises the visibility and column notifications first, then calls Refresh so any hidden
        // categories in the new settings take effect.
        _settings = settings.Normalize();
        OnPropertyChanged(nameof(TypeVisible));
        OnPropertyChanged(nameof(CategoryVisible));
        OnPropertyChanged(nameof(SourceVisible));
        OnPropertyChanged(nameof(Columns));
        Refresh();
    }
    public ObservableCollection<DiagnosticEntryViewModel> Rows { get; } = [];

    /// <summary>
    /// The second count is the whole source, including rows that are filtered out or cleared.
    /// </summary>
    public string Summary => $"{Rows.Count} visible · {_source.Count} recent diagnostics · newest first";

    public string Detail => _selected is null ? "Select a log to read its full details." : $"""
        {_selected.Header}
        Kind: {_selected.Entry.Kind} · Source: {_selected.Entry.Source}
        Request: {(_selected.Entry.RequestId?.ToString() ?? "—")} · Error code: {(_selected.Entry.ErrorCode?.ToString() ?? "—")}
        Instrument: {_selected.Entry.InstrumentKey ?? "—"}

        {_selected.Message}
        """ + (string.IsNullOrEmpty(_selected.Entry.Payload) ? "" : "\n\nPayload\n" + _selected.Entry.Payload);

    public DiagnosticEntryViewModel? Selected
    {
        get => _selected;
        set
        {
            // Detail is raised only when the selection actually changes.
            if (SetProperty(ref _selected, value))
                OnPropertyChanged(nameof(Detail));
        }
    }


    public DebugLogViewModel(ObservableCollection<DiagnosticEntryViewModel> source)
    {
        _source = source;
        // The initial Refresh fills Rows from whatever the source already holds.
        _source.CollectionChanged += Changed;
        Refresh();
    }

    public void Filter(
        string search,
        BrokerDiagnosticSeverity? severity,
        BrokerDiagnosticKind? kind,
        Func<DiagnosticEntryViewModel, bool>? visibility = null)
    {
        // A null search becomes empty, which turns text matching off.
        _search = search?.Trim() ?? "";
        _severity = severity;
        _kind = kind;
        _visibility = visibility;
        Refresh();
    }

    /// <summary>Clear the visible table without deleting the shared diagnostics history.</summary>
    public void ClearView()
    {
        // Only entries present now are marked. Entries that arrive later are not in the set, so
        // they still show.
        _cleared.UnionWith(_source);
        Refresh();
    }

    public void RestoreRecent()
    {
        _cleared.Clear();
        Refresh();
    }

    private bool Matches(DiagnosticEntryViewModel row)
    {
        // A null predicate gives null rather than false, so the row passes. A hidden category, a
        // cleared mark, or a mismatched severity or kind rejects the row.
        if (_settings.HiddenCategories.Contains(row.Entry.Kind) || _cleared.Contains(row) || _visibility?.Invoke(row) == false
            || _severity is { } severity && row.Entry.Severity != severity
            || _kind is { } kind && row.Entry.Kind != kind)
            return false;
        // Case-insensitive substring match on any listed field. Null fields are skipped because of
        // the "== true" check.
        return _search.Length == 0 || new[]
        {
            row.Header, row.Message, row.Entry.Source, row.Entry.Kind.ToString(),
            row.Entry.InstrumentKey, row.Entry.RequestId?.ToString(), row.Entry.ErrorCode?.ToString(),
            row.Entry.Payload
        }.Any(text => text?.Contains(_search, StringComparison.OrdinalIgnoreCase) == true);
    }

    private void Changed(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => Refresh();
    private void EntryChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Any other property change on an entry is ignored.
        if (e.PropertyName is nameof(DiagnosticEntryViewModel.Header) or nameof(DiagnosticEntryViewModel.Time))
            Refresh();
    }

    private void Refresh()
    {
        if (_disposed) return;
        var current = _source.ToHashSet();
        // ToArray materialises the lazy Except before _observed is modified. Enumerating the set
        // while changing it would throw.
        foreach (var removed in _observed.Except(current).ToArray())
        {
            removed.PropertyChanged -= EntryChanged;
            _observed.Remove(removed);
        }
        foreach (var added in current.Except(_observed).ToArray())
        {
            added.PropertyChanged += EntryChanged;
            _observed.Add(added);
        }
        // Cleared marks survive only for entries still in the source.
        _cleared.IntersectWith(current);

        var rows = _source.Where(Matches).ToArray();
        // Goes backwards so RemoveAt does not shift rows that have not been checked yet.
        for (var index = Rows.Count - 1; index >= 0; index--)
            if (!rows.Contains(Rows[index]))
                Rows.RemoveAt(index);
        // Rows now holds only wanted items. Each target slot is kept, moved into or inserted. For
        // example, with Rows [B,A] and target [A,B,C], A moves from 1 to 0, B stays and C is
        // inserted.
        for (var index = 0; index < rows.Length; index++)
        {
            if (index < Rows.Count && ReferenceEquals(Rows[index], rows[index])) continue;
            var existing = Rows.IndexOf(rows[index]);
            if (existing >= 0) Rows.Move(existing, index);
            else Rows.Insert(index, rows[index]);
        }
        // Setting the property instead of the field also raises Detail.
        if (_selected is not null && !rows.Contains(_selected)) Selected = null;
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(Detail));
    }

    public void Dispose()
    {
        // Repeated calls do nothing. After disposal, Refresh returns at once.
        if (_disposed) return;
        _disposed = true;
        _source.CollectionChanged -= Changed;
        foreach (var entry in _observed) entry.PropertyChanged -= EntryChanged;
        _observed.Clear();
    }
}
