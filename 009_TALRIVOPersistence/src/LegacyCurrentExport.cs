/*
 * Turns an already captured workstation snapshot into a read-only preview of legacy v1 rows for
 * one exchange family, and can later write that preview as a compressed XML file. BuildAsync fills
 * three lists (rows, notes and errors), building each row inside a local Emit guard so that a bad
 * row becomes a labelled error instead of ending the build. A final pass then checks the row
 * count, field lengths and XML characters. The immutable result exposes CanExport, which
 * PublishAsync requires before it writes the rows and re-reads the staged file to compare it with
 * the preview.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// Explicit conversion of the current native captures to the historical v1 files.
/// This does not change, upgrade or compact the current collection database; it
/// only synthesizes read-only legacy XML copies from an already captured state.
/// </summary>
public sealed class LegacyCurrentExport
{
  public LegacyExchangeFamily Family { get; }
  public DateTimeOffset CapturedUtc { get; }
  public string TimeZoneId { get; }
  public string Currency { get; }
  /// <summary>
  /// Each row maps a legacy column name to text that has already been formatted with the invariant
  /// culture, so publishing writes values exactly as previewed.
  /// </summary>
  public IReadOnlyList<IReadOnlyDictionary<string, string>> Rows { get; }
  public IReadOnlyList<string> Notes { get; }
  public IReadOnlyList<string> Errors { get; }
  /// <summary>
  /// BuildAsync adds an error when no rows were produced, so an empty export is blocked both here
  /// and by that error.
  /// </summary>
  public bool CanExport => Rows.Count > 0 && Errors.Count == 0;

  /// <summary>
  /// AsReadOnly wraps the builder's lists; BuildAsync keeps no reference to them after
  /// construction, so the exposed collections cannot change.
  /// </summary>
  private LegacyCurrentExport(
    LegacyExchangeFamily family,
    DateTimeOffset capturedUtc,
    string zone,
    string currency,
    List<IReadOnlyDictionary<string, string>> rows,
    List<string> notes,
    List<string> errors)
  {
    Family = family; CapturedUtc = capturedUtc; TimeZoneId = zone;
    Currency = currency; Rows = rows.AsReadOnly(); Notes = notes.AsReadOnly(); Errors = errors.AsReadOnly();
  }

  /// <summary>
  /// Returns a preview rather than throwing for bad data, except in a few cases: cancellation, an
  /// unknown family, an unknown time zone id for Accounts or Trades, and a failed trade-report
  /// verification or ledger comparison, all of which propagate to the caller.
  /// </summary>
  public static async Task<LegacyCurrentExport> BuildAsync(
    LegacyExchangeFamily family,
    LegacyCurrentSnapshot snapshot,
    string timeZoneId = "UTC",
    string currency = "",
    CancellationToken token = default)
  {
    // Checked once here and again before each Emit, so a long cohort can be abandoned between
    // rows.
    token.ThrowIfCancellationRequested();
    var rows = new List<IReadOnlyDictionary<string, string>>();
    var notes = new List<string>();
    var errors = new List<string>();
    // Contracts and parameters are market universes, not ET session clocks.
    // They remain in UTC so a maintainer import cannot re-localize them.
    var zone = family is LegacyExchangeFamily.Accounts or LegacyExchangeFamily.Trades
      ? TimeZoneInfo.FindSystemTimeZoneById(timeZoneId) : TimeZoneInfo.Utc;
    notes.Add($"Captured {snapshot.CapturedUtc:u}. The file contains this captured state; later workstation changes require a new preview.");
    notes.Add("Legacy numeric fields use double precision. The preview shows the values that will be written, not an exact decimal archive.");

    // Wrapping each row stops later code from changing it, although the Daily branch still holds
    // the underlying dictionary for duplicate comparison.
    void AddRow(Dictionary<string, string> row) => rows.Add(new ReadOnlyDictionary<string, string>(row));

    // Only data, overflow and argument exceptions are recorded; any other exception type,
    // including cancellation, escapes BuildAsync. Because AddRow is the last step of each builder,
    // a row that fails validation is never half-added.
    void Emit(string label, Action build)
    {
      token.ThrowIfCancellationRequested();
      try { build(); }
      // Reject one malformed/unrepresentable row or value, but never keep an
      // export that silently omits or coerces part of the cohort.
      catch (Exception ex) when (ex is InvalidDataException or OverflowException or ArgumentException)
      { errors.Add($"{label}: {ex.Message}"); }
    }

    switch (family)
    {
      case LegacyExchangeFamily.Contracts:
        notes.Add("The captured workspace universe is selected. tws_id is a new local sequential request ID, never an IB ConId. Legacy category has no separate current equivalent and is empty; current industry/activity/subactivity are kept. Primary exchange, local symbol, time zone and other v4 identity fields are not represented.");
        // Materialized once so that the array index gives each instrument a stable, 1-based
        // request ID.
        var instruments = snapshot.Workspace.Instruments.ToArray();
        // The key comparison ignores case, so "STK abc" and "STK ABC" count as a collision. Rows
        // are still produced, but the recorded error blocks export.
        if (instruments.Select(Stock).Distinct(StringComparer.OrdinalIgnoreCase).Count() != instruments.Length)
          errors.Add("Multiple contracts share a legacy type/symbol. The old format cannot keep their separate identities in this export.");
        for (var id = 0; id < instruments.Length; id++)
        {
          var instrument = instruments[id];
          // The first instrument gets tws_id "1", the third "3", and so on, following the order of
          // the workspace.
          var requestId = id + 1;
          Emit(Stock(instrument), () =>
          {
            ValidateInstrument(instrument);
            // A stored preference classification overrides the instrument's own industry, category
            // and subcategory column by column, through the null-coalescing fallbacks.
            var classification = snapshot.Workspace.Preferences.GetValueOrDefault(instrument.StableKey)?.Classification;
            AddRow(Row(
              ("stock", Stock(instrument)), ("symbol", instrument.Symbol), ("type", instrument.SecurityType),
              ("tws_id", Text(requestId)), ("expiry", instrument.LastTradeDateOrContractMonth),
              ("multiplier", instrument.Multiplier), ("exchange", instrument.Exchange),
              ("currency", instrument.Currency), ("category", ""), ("industry", classification?.Industry ?? instrument.Industry),
              ("activity", classification?.Activity ?? instrument.Category),
              ("subactivity", classification?.Subactivity ?? instrument.Subcategory),
              ("tick", Number(instrument.MinTick)), ("selected", bool.TrueString)));
            // The row has already been added at this point, so a nonpositive tick is still written
            // (for example "0") and only noted.
            if (instrument.MinTick <= 0) notes.Add($"{Stock(instrument)}: minimum tick is unknown/nonpositive in the captured configuration; this value is not resolved through a broker.");
          });
        }
        break;

      case LegacyExchangeFamily.Parameters:
        // Preset conversion is delegated entirely; each returned key/value pair becomes one
        // parameter row, and no Emit guard wraps it.
        var (presetRows, presetNotes) = LegacyParameterPresetConversion.ExportCurrent(snapshot.Workspace);
        foreach (var pair in presetRows)
          AddRow(Row(("parameter", pair.Key), ("value", pair.Value)));
        notes.AddRange(presetNotes);
        break;

      case LegacyExchangeFamily.Daily:
        notes.Add("Only stored daily bars currently loaded in the workspace are exported; no ticks or current partial quote are synthesized. perf follows legacy: round(close × 100 / open, 4) when both are positive, otherwise 0. Volume must fit a legacy integer. Local market dates are kept.");
        // Keyed by the exact legacy stock text and date, this catches the same market date
        // appearing again for one instrument.
        var used = new Dictionary<(string Symbol, DateOnly Date), Dictionary<string, string>>();
        if (snapshot.Instruments.Select(s => Stock(s.Instrument)).Distinct(StringComparer.OrdinalIgnoreCase).Count() != snapshot.Instruments.Count)
          errors.Add("Multiple runtime instruments share a legacy type/symbol. Choose an unambiguous workspace universe.");
        // Bars are sorted by date within each instrument, while instruments keep their snapshot
        // order, so rows are grouped per instrument.
        foreach (var state in snapshot.Instruments)
        foreach (var bar in state.DailyBars.OrderBy(b => b.Date))
          Emit($"{Stock(state.Instrument)} {bar.Date}", () =>
          {
            ValidateInstrument(state.Instrument);
            // Rejects bars that belong to another instrument, have no date, or have inconsistent
            // prices. For example, Open 10, Close 12, High 11 fails because High is below the
            // larger of open and close.
            if (bar.InstrumentKey != state.Instrument.StableKey || bar.Date == default ||
                bar.High < bar.Low || bar.High < Math.Max(bar.Open, bar.Close) ||
                bar.Low > Math.Min(bar.Open, bar.Close) || bar.Volume < 0)
              throw new InvalidDataException("Invalid daily identity/date/OHLC/volume.");
            // Open 50 and Close 55 give 55 × 100 / 50 = 110, written as "110". If either price is
            // zero or negative, the result is 0.
            var result = bar.Open > 0 && bar.Close > 0 ? Math.Round((double)bar.Close * 100d / (double)bar.Open, 4) : 0;
            var row = Row(
              ("date", bar.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
              ("stock", Stock(state.Instrument)), ("ouverture", Number(bar.Open)),
              ("cloture", Number(bar.Close)), ("bas", Number(bar.Low)), ("haut", Number(bar.High)),
              ("volume", Integer(bar.Volume)), ("perf", XmlConvert.ToString(result)));
            var key = (Stock(state.Instrument), bar.Date);
            if (used.TryGetValue(key, out var previous))
            {
              // An identical repeat of a bar is skipped silently; only a repeat whose formatted
              // values differ is an error.
              if (!previous.OrderBy(p => p.Key).SequenceEqual(row.OrderBy(p => p.Key)))
                throw new InvalidDataException("Conflicting bars for the same market date.");
            }
            else { used.Add(key, row); AddRow(row); }
          });
        break;

      case LegacyExchangeFamily.Accounts:
        notes.Add($"One captured account snapshot in the explicitly chosen currency '{currency}'. Export capture date is converted to {timeZoneId}; it is not a valuation date. Currency, original receipt times and snapshot state are lost in the legacy file. NetLiquidation is the current total account field; it is not the legacy securities-only NetLiquidation-S field.");
        Emit("Account snapshot", () =>
        {
          // A missing portfolio becomes a recorded error through Emit rather than an exception
          // from BuildAsync.
          var portfolio = snapshot.Portfolio ??
            throw new InvalidDataException("Open and load an account in Accounts first.");
          if (portfolio.State != PortfolioState.Ready || !portfolio.ValuesComplete || !portfolio.AccountReady ||
              string.IsNullOrWhiteSpace(portfolio.Account) || portfolio.CompletedAtUtc is null)
            throw new InvalidDataException("A complete ready account value snapshot is required.");
          // The note lists the distinct currency labels seen on the five monetary keys, so the
          // user can compare them with the chosen currency.
          notes.Add("Account value currency labels in this capture: " + string.Join(", ", portfolio.Values
            .Where(v => v.Key is "NetLiquidation" or "TotalCashValue" or "BuyingPower" or "RealizedPnL" or "UnrealizedPnL")
            .Select(v => v.Currency).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal)));
          // Needs exactly one entry with a numeric value for the key in the chosen currency. Only
          // for dimensionless keys does an empty match fall back to entries labelled "" or "BASE";
          // zero or several matches throw.
          decimal ValuesFor(
            string key,
            bool dimensionless = false)
          {
            var values = portfolio.Values
              .Where(v => v.Key == key && v.Currency == currency).ToArray();
            if (values.Length == 0 && dimensionless)
              values = portfolio.Values.Where(v => v.Key == key
                && v.Currency is "" or "BASE")
                .ToArray();
            if (values.Length != 1 || values[0].Number is not { } n)
              throw new InvalidDataException($"Missing, ambiguous or unavailable {key} in the chosen currency.");
            return n;
          }
          if (string.IsNullOrWhiteSpace(currency))
            throw new InvalidDataException("Choose the source currency explicitly; the legacy file cannot store it.");
          // Only the capture date is kept. A capture shortly after midnight UTC can therefore land
          // on the previous day in a zone west of UTC.
          AddRow(Row(
            ("datetime", TimeZoneInfo.ConvertTime(
              snapshot.CapturedUtc, zone).ToString(
              "yyyyMMdd", CultureInfo.InvariantCulture)),
            ("account", portfolio.Account),
            ("netvalue", Number(ValuesFor("NetLiquidation"))),
            ("freecash", Number(ValuesFor("TotalCashValue"))),
            ("buyingpower", Number(ValuesFor("BuyingPower"))),
            ("leverage", Number(ValuesFor("Leverage-S", true))),
            ("realised", Number(ValuesFor("RealizedPnL"))),
            ("unrealised", Number(ValuesFor("UnrealizedPnL")))));
        });
        break;

      case LegacyExchangeFamily.Trades:
        notes.Add($"Closed FIFO lots from the reconstruction explicitly applied in Trading. These are matched lots, not broker trade IDs or complete campaigns. New account_1… IDs identify rows in this export only. Dates are converted to {timeZoneId}, then written in the historical twelve-hour format without AM/PM or time zone. Holding duration truncates elapsed minutes as in legacy; original execution IDs, contract multiplier and separate closing strategy are lost.");
        var report = snapshot.Trades;
        // A missing report is recorded as an error, so the branch adds no rows and export stays
        // blocked.
        if (report is null)
          errors.Add("Reconstruct trade accounting in Trading first, with the intended opening inventory and time settings, then capture this export again.");
        else
        {
          // The report is serialized with the shared options and read back through the verified
          // reader; anything that reader throws is not caught here.
          await using (var json = new MemoryStream(System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(
            report, TradeAccountingExport.JsonOptions)))
            await TradeAccountingExport.ReadVerifiedAsync(json, token);
          // This runs only when the snapshot carries its source ledger. The reconstruction is
          // rebuilt from that ledger with the report's own configuration and version, and the two
          // JSON texts must match exactly.
          if (snapshot.SourceLedger is { } source &&
              System.Text.Json.JsonSerializer.Serialize(
                TradeAccounting.Build(source, report.Configuration, report.ProductVersion), TradeAccountingExport.JsonOptions) !=
              System.Text.Json.JsonSerializer.Serialize(report, TradeAccountingExport.JsonOptions))
            throw new InvalidDataException("The applied reconstruction no longer matches the captured current ledger. Reconstruct in Trading and capture again.");
          notes.Add(report.Assumptions);
          notes.Add($"Source account {report.Account} · {report.SourceState} · input {report.InputSha256} · {report.Issues.Count} reconstruction issues · {report.OpenLots.Count} remaining open lots (not exported).");
          // Required because id_trade joins the account and the lot number with an underscore, so
          // an account containing '_' could not be split back apart.
          if (string.IsNullOrWhiteSpace(report.Account) || report.Account.Contains('_'))
            errors.Add("The account label cannot be represented unambiguously as a legacy account_integer identity.");
          // Lot numbers are 1-based positions in ClosedLots, so the fourth lot of account "ACC"
          // gets id_trade "ACC_4".
          for (var id = 0; id < report.ClosedLots.Count; id++)
          {
            var lot = report.ClosedLots[id];
            var requestId = id + 1;
            Emit($"Closed lot {requestId}", () =>
            {
              // Nullable profit, fees or a blank currency reject only this lot; they are never
              // replaced with zero.
              if (lot.NetProfit is not { } net || lot.EntryFees is not { } entryFees ||
                  lot.ExitFees is not { } exitFees || string.IsNullOrWhiteSpace(lot.Currency))
                throw new InvalidDataException("Net result, entry/exit fees and currency must be known; unavailable fields cannot become zero.");
              // The instrument is found by comparing TradeKey values, first among executed
              // instruments and then among opening-lot instruments, and the first match wins.
              var match = report.Executions.Select(e => e.Execution.Instrument)
                .Concat(report.Configuration.OpeningLots.Select(l => l.Instrument))
                .FirstOrDefault(i => TradeKey(i) == lot.InstrumentKey)
                ?? throw new InvalidDataException("Missing instrument definition for the matched lot.");
              ValidateInstrument(match);
              // A positive signed quantity is written as BUY and anything else as SELL. Quantity
              // must be a whole number, holding time is truncated (90.7 minutes becomes 90), and
              // commission is entry plus exit fees.
              AddRow(Row(
                ("id_trade", report.Account + "_" + requestId),
                ("type", match.SecurityType), ("symbol", match.Symbol), ("currency", lot.Currency),
                ("order_action", lot.SignedQuantity > 0 ? "BUY" : "SELL"),
                ("price_entry", Number(lot.EntryPrice)), ("price_exit", Number(lot.ExitPrice)),
                ("quantity", Integer(Math.Abs(lot.SignedQuantity))),
                ("datetime_entry", TimeZoneInfo.ConvertTime(lot.OpenedAtUtc, zone).ToString(@"yyyy-MM-dd hh:mm:ss", CultureInfo.InvariantCulture)),
                ("datetime_exit", TimeZoneInfo.ConvertTime(lot.ClosedAtUtc, zone).ToString(@"yyyy-MM-dd hh:mm:ss", CultureInfo.InvariantCulture)),
                ("timeintrade", Integer(decimal.Truncate((decimal)lot.HoldingTime.TotalMinutes))),
                ("pl_brute", Number(lot.GrossProfit)), ("pl_nette", Number(net)),
                ("commission", Number(entryFees + exitFees)),
                ("strategy", lot.OpeningStrategy)));
            });
          }
        }
        break;

      // Unknown families throw instead of producing an empty preview.
      default: throw new ArgumentOutOfRangeException(nameof(family));
    }

    // These checks run after all families, over every collected row.
    if (rows.Count == 0) errors.Add("No representable rows in the captured source.");
    if (rows.Count > 100_000) errors.Add("The export exceeds the 100,000-row legacy reader limit.");
    // Each offending value adds its own error, so the same message can appear several times.
    foreach (var row in rows)
      foreach (var value in row.Values.Where(v => v is not null))
      {
        if (value.Length > 65_536) errors.Add("A value exceeds the legacy field length limit.");
        // VerifyXmlChars throws XmlException on characters XML cannot carry; here that is turned
        // into a recorded error.
        try { XmlConvert.VerifyXmlChars(value); }
        catch (XmlException) { errors.Add("A captured value contains characters that cannot be represented in legacy XML."); }
      }

    // TimeZoneId stores the requested id even for Contracts, Parameters and Daily, whose
    // conversions use UTC or no conversion at all.
    return new LegacyCurrentExport(family, snapshot.CapturedUtc, timeZoneId, currency, rows, notes, errors);
  }

  /// <summary>
  /// Refuses previews that have errors or no rows, requires a .xml.zip name, and keeps the
  /// destination out of the protected directory before the staged write.
  /// </summary>
  public async Task PublishAsync(string destination, string protectedDirectory, CancellationToken token = default)
  {
    if (!CanExport) throw new InvalidOperationException("Resolve export review errors and capture representable data first.");
    if (!destination.EndsWith(".xml.zip", StringComparison.OrdinalIgnoreCase)) throw new IOException("Choose a .xml.zip destination.");
    AtomicFileExport.ValidateOutsideDirectory(destination, protectedDirectory);
    // Stage, re-read and compare before changing the existing selected file.
    await AtomicFileExport.PublishAsync(destination, async (temporary, ct) =>
    {
      // The family format supplies the root element name, the row element name and the ordered
      // column list that the legacy reader expects.
      var format = LegacyExchangeReader.Format(Family);
      // The temporary file holds GZip-compressed XML.
      await using (var file = File.Create(temporary))
      await using (var zip = new GZipStream(file, CompressionMode.Compress))
      {
        // UTF-8 without a byte-order mark. CloseOutput false leaves the GZip stream to its own
        // await using, which finishes compression after the writer has flushed.
        var settings = new XmlWriterSettings
        {
          Async = true, Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false
        };
        using var writer = XmlWriter.Create(zip, settings);
        await writer.WriteStartDocumentAsync();
        await writer.WriteStartElementAsync(null, format.Root, null);
        foreach (var row in Rows)
        {
          ct.ThrowIfCancellationRequested();
          await writer.WriteStartElementAsync(null, format.Row, null);
          // Columns are written in format order. A row key missing from the format is not written,
          // which would then make the round-trip comparison fail.
          foreach (var column in format.Columns)
            if (row.TryGetValue(column.Name, out var value))
              await writer.WriteElementStringAsync(null, column.Name, null, value ?? "");
          await writer.WriteEndElementAsync();
        }
        await writer.WriteEndElementAsync();
        await writer.WriteEndDocumentAsync();
        await writer.FlushAsync();
      }

      // Rows are compared one by one, in order, as key-sorted pairs, so any dropped, renamed or
      // reformatted value rejects the staged file.
      var roundTrip = await LegacyExchangeReader.ReadAsync(temporary, Family, ct);
      if (roundTrip.Rows.Count != Rows.Count || roundTrip.Rows.Zip(Rows).Any(p =>
            !p.First.OrderBy(v => v.Key).SequenceEqual(p.Second.OrderBy(v => v.Key))))
        throw new IOException("The generated legacy export differs from its preview.");
    }, Array.Empty<string>(), false, token);
  }

  /// <summary>
  /// Uses the invariant culture so integers never gain locale-specific separators; a null result
  /// becomes an empty string.
  /// </summary>
  private static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
  /// <summary>
  /// Converts to double first, so decimals with more precision than double are rounded; 0.1m is
  /// written as "0.1".
  /// </summary>
  private static string Number(decimal value) => XmlConvert.ToString((double)value);
  /// <summary>
  /// 3.0 becomes "3", while 2.5 or any value outside the Int32 range throws InvalidDataException.
  /// </summary>
  private static string Integer(decimal value) =>
    value == decimal.Truncate(value) && value >= int.MinValue && value <= int.MaxValue
      ? Text((int)value) : throw new InvalidDataException($"The legacy integer field cannot represent this value: {Text(value)}");

  /// <summary>
  /// ToDictionary throws ArgumentException on a repeated column name, which Emit then records as a
  /// row error.
  /// </summary>
  private static Dictionary<string, string> Row(params (string Column, string Value)[] fields) =>
    fields.ToDictionary(p => p.Column, p => p.Value, StringComparer.Ordinal);

  /// <summary>
  /// A positive ConId gives "IB:" followed by the ConId. Otherwise the stable key is upper-cased,
  /// so keys that differ only in case match.
  /// </summary>
  private static string TradeKey(ResolvedInstrument i) =>
    i.ConId > 0 ? $"IB:{i.ConId}" : $"KEY:{i.StableKey.ToUpperInvariant()}";

  /// <summary>
  /// The legacy stock key is the type and symbol separated by a space, for example "STK ABC".
  /// </summary>
  private static string Stock(ResolvedInstrument i) => $"{i.SecurityType} {i.Symbol}";
  /// <summary>
  /// Rows need both parts of the Stock key, so a blank type or symbol rejects the row.
  /// </summary>
  private static void ValidateInstrument(ResolvedInstrument i)
  {
    if (string.IsNullOrWhiteSpace(i.SecurityType) || string.IsNullOrWhiteSpace(i.Symbol))
      throw new InvalidDataException("Missing instrument type or symbol.");
  }
}
