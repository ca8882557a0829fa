using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>
/// Archive-only origin of loaded preset values. It never backfills a session parameter row.
/// </summary>
/// <param name="SourceSha256">SHA-256 of the source CSV, or a stable compatibility sentinel for legacy copies that predate hash capture.</param>
/// <param name="SourceCopyId">Source preset copy identifier.</param>
/// <param name="SourceRows">Total rows inspected in the source CSV.</param>
/// <param name="AvailableRows">Rows that matched the effective session and admissibility rules.</param>
/// <param name="SelectedRows">Rows selected as preset candidates.</param>
public sealed record LegacyContractPresetOrigin(
    string SourceSha256,
    string SourceCopyId,
    int SourceRows,
    int AvailableRows,
    List<LegacyContractPresetRow> SelectedRows);

/// <summary>
/// A stock row from a parameter preset. It is metadata only; workbook option rows remain authoritative.
/// </summary>
public sealed record LegacyContractPresetRow(
    int Row,
    int LocalRequestId,
    string Stock,
    string Group,
    string LookupKey)
{
    /// <summary>A preserved legacy future-contract choice, if the source row recorded one.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public LegacyFuturePresetChoice? FutureChoice { get; init; }
}

/// <summary>
/// Future-contract selection preserved from a legacy preset row.
/// </summary>
public sealed record LegacyFuturePresetChoice(
    string Method,
    string SourceLookupKey,
    string SourceExpiry,
    string SourceExchange,
    string ChosenExpiry,
    string ChosenExchange,
    string ChosenMultiplier,
    int ConId,
    DateTimeOffset ChosenAtUtc);

/// <summary>
/// Half-open UTC market-session window.
/// </summary>
public sealed record MarketSessionWindow(
    DateOnly SessionDate,
    DateTimeOffset StartUtc,
    DateTimeOffset EndUtc);

/// <summary>
/// Archive-only origin of a compatible parameter preset.
/// It annotates a successfully saved session and is never merged back into the preset CSV.
/// </summary>
/// <param name="SourceSha256">SHA-256 of the source CSV, or a stable legacy sentinel retained for 19h Vol.CSV compatibility.</param>
/// <param name="SourceCopyId">Source copy identifier.</param>
/// <param name="SourceRows">Total rows inspected, including non-session and non-compatible rows.</param>
/// <param name="Rows">Matching session rows retained as archive metadata.</param>
public sealed record LegacyParameterPresetOrigin(
    string SourceSha256,
    string SourceCopyId,
    int SourceRows,
    List<LegacyParameterPresetRow> Rows);
