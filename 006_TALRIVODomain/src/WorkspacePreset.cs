using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record WorkspacePreset
{
    /// <summary>
    /// New presets get a dashless GUID id; deserialized presets keep their stored id.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public string Name { get; init; } = string.Empty;
    public DateTimeOffset SavedAtUtc { get; init; } = DateTimeOffset.UtcNow;
    public WorkspaceLayoutDocument Layout { get; init; } = new();
    public List<ResolvedInstrument> Instruments { get; init; } = [];
    /// <summary>
    /// Keys match regardless of case, so keys differing only by case are treated as duplicates.
    /// </summary>
    public Dictionary<string, QuotePreferences> Preferences { get; init; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Identifies workspace presets that originally looked like contract presets.
    /// Older saved presets omit this value and remain loadable; variables are
    /// prepared when one is explicitly opened.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public LegacyContractPresetOrigin? LegacyContracts { get; init; }

    /// <summary>
    /// Written only when set, matching LegacyContracts above.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public LegacyParameterPresetOrigin? LegacyParameters { get; init; }
}
