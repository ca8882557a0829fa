/*
 * Shows recent trade prints from instrument runtime states in a list that refreshes every second
 * from a dispatcher timer, filtered by minimum size, minimum gross amount, an excluded-only switch
 * and free-text search. The snapshot function and time zone are given at construction; the
 * workspace constructor also enables loading an archived day for one instrument and importing JSON
 * evidence, and both call Refresh once the workspace call completes. A set of seen observation ids
 * marks prints as new, so that after the first refresh newly arriving excluded prints can raise an
 * alert in the status line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Domain;
using DorneRa.Desktop.ViewModels;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class OtherOperationsWindow : Window
{
    private readonly MainWindowViewModel? _workspace;
    /// <summary>
    /// An empty default lets the parameterless constructor build a window that lists nothing.
    /// </summary>
    private readonly Func<IReadOnlyList<InstrumentRuntimeState>> _snapshot = () => Array.Empty<InstrumentRuntimeState>();
    /// <summary>
    /// Holds the id of every print met in any refresh, including prints later filtered out, so a
    /// print hidden by a filter never counts as new once shown.
    /// </summary>
    private readonly HashSet<string> _seen = new(StringComparer.Ordinal);
    private readonly TimeZoneInfo _zone = TimeZoneInfo.Utc;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Rows currently bound to the list; records compare by value, so an unchanged refresh leaves
    /// ItemsSource untouched.
    /// </summary>
    private Row[] _rows = [];
    private bool _initialized;
    public OtherOperationsWindow()
    {
        InitializeComponent();
        _timer.Tick += (_, _) => Refresh();
        Closed += (_, _) => _timer.Stop();
    }
    /// <summary>
    /// _workspace is assigned only after the chained constructors run, which is why the archive and
    /// import controls are shown from the Opened handler, not from the constructor body.
    /// </summary>
    public OtherOperationsWindow(MainWindowViewModel workspace) : this(workspace.OtherOperationsSnapshot, workspace.OtherOperationsTimeZone)
    {
        _workspace = workspace;
    }
    public OtherOperationsWindow(Func<IReadOnlyList<InstrumentRuntimeState>> snapshot, TimeZoneInfo zone) : this()
    {
        _snapshot = snapshot;
        _zone = zone;
        ArchiveDateInput.SelectedDate = DateTimeOffset.Now;
        InstrumentInput.ItemsSource = snapshot().Select(s => new InstrumentChoice(s.Instrument.StableKey, s.Instrument.DisplaySymbol)).ToArray();
        LoadArchiveButton.IsVisible = ArchiveDateInput.IsVisible = InstrumentInput.IsVisible = ImportEvidenceButton.IsVisible = false;
        Opened += (_, _) =>
        {
            LoadArchiveButton.IsVisible = ArchiveDateInput.IsVisible = InstrumentInput.IsVisible = ImportEvidenceButton.IsVisible = _workspace is not null;
            Refresh();
            _timer.Start();
        };
    }
    /// <summary>
    /// Filter events can fire during InitializeComponent before the list exists, hence the null
    /// guard.
    /// </summary>
    private void FiltersChanged(object? sender, RoutedEventArgs e) { if (OperationsList is not null) Refresh(); }
    private void Refresh()
    {
        var snapshot = _snapshot();
        var minQuantity = Decimal(QuantityInput.Text);
        var minGross = Decimal(NotionalInput.Text);
        var filter = SearchInput.Text?.Trim() ?? "";
        var rows = new List<Row>();
        var newExcluded = 0;
        foreach (var state in snapshot)
        {
            var (format, _) = DeskPriceFormat.Resolve(state);
            foreach (var print in state.OtherOperations)
            {
                // Without an ObservationId, prints with the same instrument, time, price and size
                // share one id and count as new only once.
                var id = print.ObservationId ?? $"{print.InstrumentKey}/{print.TimestampUtc:O}/{print.Price}/{print.Size}";
                var fresh = _seen.Add(id);
                var eligibility = TradePricePolicy.Eligibility(print);
                var evidence = print.QualificationEvidence;
                var searchable = $"{state.Instrument.DisplaySymbol} {evidence?.Venue} {print.Exchange} {TradePricePolicy.Reason(print)} {print.Source}";
                // A positive invariant-culture multiplier wins, otherwise STK and ETF use 1 and
                // anything else yields null; e.g. reported price 10.5, size 200, multiplier "100"
                // gives 210,000, while a null multiplier makes the amount null.
                var multiplier = decimal.TryParse(state.Instrument.Multiplier, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsedMultiplier) && parsedMultiplier > 0 ? parsedMultiplier : state.Instrument.SecurityType switch { "STK" or "ETF" => 1m, _ => (decimal?)null };
                var amount = ((evidence?.ReportedPrice ?? print.Price) * print.Size) * multiplier;
                // Prints of unknown amount are dropped only when a gross threshold is set.
                if (print.Size < minQuantity || (minGross > 0 && (amount is null || amount < minGross))) continue;
                if (ExcludedOnlyInput.IsChecked == true && eligibility != TradePriceEligibility.Excluded) continue;
                if (!searchable.Contains(filter, StringComparison.OrdinalIgnoreCase)) continue;
                // Nothing counts as new on the first pass, so prints already present when the
                // window opens raise no alert.
                if (fresh && _initialized && eligibility == TradePriceEligibility.Excluded) newExcluded++;
                // The amount is prefixed "≈ " when it comes from the IB price rather than a
                // reported evidence price.
                rows.Add(new Row(print.TimestampUtc, $"{state.Instrument.DisplaySymbol} · {FormatTime(print.TimestampUtc)} · {format.Format(print.Price, "—")} × {print.Size:G29} · {(amount is not null ? $"{((evidence?.ReportedPrice is null) ? "≈ " : Loc.Text("Shell_Access_a190b4405"))}{amount.Value:N2}" : "montant inconnu")} {state.Instrument.Currency}", $"{TradePricePolicy.Reason(print)} · source IB {(print.Source == MarketTradeSource.Unknown ? Loc.Text("Shell_Access_c8ceeac0d") : print.Source.ToString())} · marché {evidence?.Venue ?? (print.Exchange.Length == 0 ? "inconnu" : print.Exchange)} · routage {print.RequestedExchange ?? "inconnu"} · principal {print.PrimaryExchange ?? state.Instrument.PrimaryExchange} · conditions {(evidence is null ? (print.SpecialConditions.Length == 0 ? "inconnues" : print.SpecialConditions) : string.Join(", ", evidence.Flags))}", $"Exécution déclarée : {FormatTime(evidence?.ExecutionTimestampUtc)} · publication : {FormatTime(evidence?.PublicationTimestampUtc)} · réception IB Desk : {FormatTime(print.ReceivedAtUtc)} · fuseau {_zone.Id}" + (evidence is null ? "" : $"\nPrix exact publié : {evidence.ReportedPrice:G29} · diffuseur {evidence.Publisher} · système {evidence.TradingSystem} · transaction {evidence.ProviderTradeId}\n{evidence.SourceUrl} · SHA-256 {evidence.Sha256}") + "\nObservation : " + TradePricePolicy.OriginalIdentity(print)));
            }
        }
        // Clearing the set also resets _initialized, so the next refresh re-marks every print as
        // seen without counting it as new.
        if (_seen.Count > 20_000) { _seen.Clear(); _initialized = false; }
        // Keeps the 2,000 newest rows across all instruments.
        var final = rows.OrderByDescending(r => r.At).Take(2000).ToArray();
        if (!_rows.SequenceEqual(final)) { _rows = final; OperationsList.ItemsSource = final; }
        // The count shown is that of all matching rows, before the 2,000 cap; when neither branch
        // applies, the previous status text stays.
        if (AlertInput.IsChecked == true && newExcluded > 0)
            StatusText.Bind(TextBlock.TextProperty, Loc.DisplayBinding($"Alerte distincte : {newExcluded} nouvelle(s) opération(s) exclue(s) satisfont les seuils.", "Shell_,Core_"));
        else if (!_initialized)
            StatusText.Bind(TextBlock.TextProperty, Loc.DisplayBinding($"{rows.Count:N0} opérations · vue limitée aux 1 000 dernières par instrument et par statut · seuils exprimés dans la devise de chaque instrument.", "Shell_,Core_"));
        _initialized = true;
    }
    private async void LoadArchive(object? sender, RoutedEventArgs e)
    {
        // Needs the workspace, a chosen instrument and a date; otherwise the click does nothing.
        if (_workspace is null || InstrumentInput.SelectedItem is not InstrumentChoice choice || ArchiveDateInput.SelectedDate is not { } date) return;
        LoadArchiveButton.IsEnabled = false;
        // The date part of the picked value's DateTime is used, without time-zone conversion.
        try { StatusText.Bind(TextBlock.TextProperty, Loc.DisplayBinding(await _workspace.LoadOtherOperationsAsync(choice.Key, DateOnly.FromDateTime(date.DateTime)), "Shell_,Core_")); Refresh(); }
        catch (Exception ex) { StatusText.Bind(TextBlock.TextProperty, Loc.DisplayBinding(ex.Message, "Shell_,Core_")); }
        finally { LoadArchiveButton.IsEnabled = true; }
    }
    private async void ImportEvidence(object? sender, RoutedEventArgs e)
    {
        if (_workspace is null) return;
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { Title = Loc.Text("Shell_Import_evidence_linked_to_IB_observations_857aad3"), AllowMultiple = false, FileTypeFilter = [new("Preuves JSON") { Patterns = ["*.json"] }] });
        if (files.Count == 0) return;
        ImportEvidenceButton.IsEnabled = false;
        // The 1,000,000-byte limit is checked only on seekable streams; a JSON null body throws
        // "Fichier vide.".
        try { await using var input = await files[0].OpenReadAsync(); if (input.CanSeek && input.Length > 1_000_000) throw new InvalidDataException("Fichier de preuves trop volumineux."); TradeEvidenceImport[] imports = await System.Text.Json.JsonSerializer.DeserializeAsync<TradeEvidenceImport[]>(input) ?? throw new InvalidDataException("Fichier vide."); await _workspace.ImportTradeEvidenceAsync(imports); Refresh(); StatusText.Bind(TextBlock.TextProperty, Loc.DisplayBinding($"{imports.Length} preuve(s) enregistrée(s) séparément ; observations IB conservées.", "Shell_,Core_")); }
        catch (Exception ex) { StatusText.Bind(TextBlock.TextProperty, Loc.DisplayBinding(ex.Message, "Shell_,Core_")); }
        finally { ImportEvidenceButton.IsEnabled = true; }
    }
    /// <summary>
    /// Parses with the current culture; unparsable, zero or negative input gives 0, which disables
    /// the threshold (e.g. "-5" → 0).
    /// </summary>
    internal static decimal Decimal(string? value) => decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out var n) && n > 0 ? n : 0;
    /// <summary>
    /// Converts to the window's zone and formats with millisecond precision; a null value gives the
    /// localized "unknown" text.
    /// </summary>
    private string FormatTime(DateTimeOffset? value) => value is { } time ? TimeZoneInfo.ConvertTime(time, _zone).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : Loc.Text("Shell_inconnue_1345768");
    public sealed record Row(DateTimeOffset At, string Summary, string Detail, string Evidence);
    /// <summary>
    /// ToString returns the symbol so the instrument picker displays it while Key carries the
    /// stable key.
    /// </summary>
    private sealed record InstrumentChoice(string Key, string Symbol) { public override string ToString() => Symbol; }
}
