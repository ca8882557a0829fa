/*
 * Verifies, exports and filters trade accounting reports. ReadVerifiedAsync deserializes a report,
 * rebuilds it from its own recorded inputs through TradeAccounting.Build, and accepts it only if
 * both serialize to identical JSON. MatchedLotsCsv and WriteMatchedLotsCsvAsync share Rows and
 * Cell to emit a fully quoted CSV: a header, then one row per closed lot with the report-level
 * fields repeated on each row. TradeAccountingSelection.Build narrows a report by currency,
 * opening strategy and closing day in the report's time zone, then groups the matching closed lots
 * into totals, daily and per-strategy aggregates plus a realized curve.
 */
using TALRIVO.Domain;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace TALRIVO.Application.Services;

public static class TradeAccountingExport
{
    /// <summary>
    /// Used both to read reports and to serialize the two sides of the verification comparison, so
    /// a change here affects both sides alike.
    /// </summary>
    public static JsonSerializerOptions JsonOptions { get; } = new()
    {
        WriteIndented = true
    };

    public static async Task<TradeAccountingReport> ReadVerifiedAsync(
        Stream input,
        CancellationToken token = default)
    {
        var report = await JsonSerializer.DeserializeAsync<TradeAccountingReport>(
            input,
            JsonOptions,
            token) ?? throw new InvalidDataException("Missing trade accounting report.");
        // Any schema version other than 1, or any other method string, is rejected before the
        // rebuild is attempted.
        if (report.SchemaVersion != 1 || report.Method != "observed-execution-fifo-v1") throw new InvalidDataException(
            "Unsupported trade accounting report.");
        // The rebuild uses only inputs, configuration and product version stored in the report
        // itself, so a consistent report reproduces its own derived sections.
        var rebuilt = TradeAccounting.Build(new TradingLedgerSnapshot
        {
            Account = report.Account,
            Connection = report.Connection,
            State = report.SourceState,
            LastReceivedAtUtc = report.ObservedThroughUtc,
            Executions = report.Executions,
            Intents = report.Intentions,
            Liquidations = report.Liquidations,
            Protections = report.Protections
        }, report.Configuration, report.ProductVersion);
        // The comparison is on the full serialized text, so any differing field, including list
        // order, makes the report fail verification.
        if (JsonSerializer.Serialize(report, JsonOptions) != JsonSerializer.Serialize(rebuilt, JsonOptions))
            throw new InvalidDataException(
                "Report fingerprint or derived accounting differs from its recorded inputs.");
        return report;
    }

    public static string MatchedLotsCsv(TradeAccountingReport report)
    {
        var buffer = new StringBuilder();
        // Each row, the last included, ends with CRLF.
        foreach (var row in Rows(report, report.ClosedLots))
            buffer.AppendJoin(',', row.Select(Cell)).Append("\r\n");
        return buffer.ToString();
    }

    public static async Task WriteMatchedLotsCsvAsync(
        Stream output,
        TradeAccountingReport report,
        IReadOnlyList<AccountedTradeLot>? selected = null,
        CancellationToken token = default)
    {
        // UTF-8 without a byte order mark; leaveOpen is true, so disposing the writer leaves the
        // caller's stream open.
        await using var writer = new StreamWriter(output, new UTF8Encoding(false), 8192, true)
        {
            NewLine = "\r\n"
        };
        // A null selection falls back to all closed lots; an empty one writes only the header.
        foreach (var row in Rows(report, selected ?? report.ClosedLots))
        {
            token.ThrowIfCancellationRequested();
            await writer.WriteLineAsync(string.Join(',', row.Select(Cell)).AsMemory(), token);
        }
        await writer.FlushAsync(token);
    }

    /// <summary>
    /// Yields the 22-column header first, then one array per lot; the value order must stay aligned
    /// with the header names.
    /// </summary>
    private static IEnumerable<object[]> Rows(
        TradeAccountingReport report,
        IReadOnlyList<AccountedTradeLot> lots)
    {
        yield return
        [
            "SchemaVersion", "Method", "InputSha256", "Account", "Connection", "Instrument", "Currency", "Multiplier",
            "OpeningExecutionId", "ClosingExecutionId", "OpenedAtUtc", "ClosedAtUtc", "SignedQuantity", "EntryPrice",
            "ExitPrice", "GrossProfit", "EntryFees", "ExitFees", "NetProfit", "OpeningStrategy", "ClosingStrategy",
            "HoldingSeconds"
        ];
        foreach (var lot in lots)
            yield return
            [
                report.SchemaVersion,
                report.Method,
                report.InputSha256,
                report.Account,
                report.Connection,
                lot.InstrumentKey,
                lot.Currency,
                lot.Multiplier,
                lot.OpeningExecutionId,
                lot.ClosingExecutionId,
                lot.OpenedAtUtc,
                lot.ClosedAtUtc,
                lot.SignedQuantity,
                lot.EntryPrice,
                lot.ExitPrice,
                lot.GrossProfit,
                lot.EntryFees,
                lot.ExitFees,
                lot.NetProfit,
                lot.OpeningStrategy,
                lot.ClosingStrategy,
                lot.HoldingTime.TotalSeconds
            ];
    }

    /// <summary>
    /// Dates become UTC round-trip text, and formattable values use the invariant culture, so 1.5
    /// is never written as 1,5.
    /// </summary>
    private static string Cell(object? value)
    {
        var text = value switch
        {
            null => "",
            DateTimeOffset time => time.ToUniversalTime().ToString("O",
                System.Globalization.CultureInfo.InvariantCulture),
            IFormattable format => format.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            _ => value.ToString() ?? ""
        };
        // Only string values get the apostrophe prefix, so a number such as -3.5 stays as written
        // while a strategy name starting with = or a tab does not.
        if (value is string && text.TrimStart().FirstOrDefault() is '+' or '-' or '=' or '@' || value is string &&
            text.Length > 0 && text[0] is '\t' or '\n' or '\r') text = "'" + text;
        // Every cell is quoted and embedded quotes are doubled, so a"b becomes "a""b".
        return "\"" + text.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
    }
}

/// <summary>
/// A null field places no restriction; FromDay and ThroughDay are both inclusive.
/// </summary>
public sealed record TradeAccountingFilter(
    string? Currency = null,
    string? OpeningStrategy = null,
    DateOnly? FromDay = null,
    DateOnly? ThroughDay = null);

public sealed record TradeAccountingSelection(
    TradeAccountingFilter Filter,
    IReadOnlyList<AccountedTradeLot> ClosedLots,
    IReadOnlyList<AccountedOpenLot> RemainingLots,
    IReadOnlyList<TradeAccountingAggregate> Totals,
    IReadOnlyList<TradeAccountingAggregate> Daily,
    IReadOnlyList<TradeAccountingAggregate> Strategies,
    IReadOnlyList<RealizedTradePoint> Curve)
{
    public static TradeAccountingSelection Build(TradeAccountingReport report, TradeAccountingFilter filter)
    {
        // Equal days are allowed and select a single day.
        if (filter.FromDay is { } from && filter.ThroughDay is { } through && from > through)
            throw new ArgumentException("The closing-date interval is reversed.");
        // FindSystemTimeZoneById throws when the configured id is unknown on the host.
        var zone = TimeZoneInfo.FindSystemTimeZoneById(report.Configuration.ReportingTimeZoneId);
        bool Filtered(string currency, string strategy)
        {
            return (filter.Currency == null || currency == filter.Currency) &&
                   (filter.OpeningStrategy == null || strategy == filter.OpeningStrategy);
        }

        // The close instant is shifted into the reporting zone before taking its date, so a lot
        // closed at 23:30 UTC in a +02:00 zone counts for the following day.
        DateOnly Day(AccountedTradeLot lot) =>
            DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(lot.ClosedAtUtc, zone).DateTime);
        // Currency and strategy matches are exact, case-sensitive string equality.
        var closed = report.ClosedLots.Where(lot =>
            Filtered(lot.Currency, lot.OpeningStrategy) &&
            (filter.FromDay is not { } from || Day(lot) >= from) &&
            (filter.ThroughDay is not { } through || Day(lot) <= through)).ToArray();
        // Open lots ignore the day range and are filtered only by currency and strategy.
        var remaining = report.OpenLots.Where(lot => Filtered(lot.Currency, lot.Strategy)).ToArray();
        // One aggregate per currency in ordinal order, with no day or strategy key.
        var totals = closed.GroupBy(lot => lot.Currency).OrderBy(group => group.Key, StringComparer.Ordinal)
            .Select(group => TradeAccounting.Aggregate(group, group.Key, null, null))
            .ToArray();
        // Sorted by day first, then by currency.
        var daily = closed.GroupBy(lot => (lot.Currency, Day: Day(lot)))
            .OrderBy(group => group.Key.Day).ThenBy(group => group.Key.Currency, StringComparer.Ordinal)
            .Select(group => TradeAccounting.Aggregate(group, group.Key.Currency, group.Key.Day, null))
            .ToArray();
        var strategies = closed
            .GroupBy(lot => (lot.Currency, lot.OpeningStrategy))
            .OrderBy(group => group.Key.Currency, StringComparer.Ordinal)
            .ThenBy(group => group.Key.OpeningStrategy, StringComparer.Ordinal)
            .Select(group => TradeAccounting.Aggregate(
                group, group.Key.Currency, null, group.Key.OpeningStrategy))
            .ToArray();
        // The curve is built from the filtered closed lots only.
        return new TradeAccountingSelection(
            filter,
            closed,
            remaining,
            totals,
            daily,
            strategies,
            TradeAccounting.RealizedCurve(closed));
    }
}
