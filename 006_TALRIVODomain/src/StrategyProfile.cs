/*
 * Immutable records for a named, revisioned strategy profile and its JSON envelope;
 * System.Text.Json deserialization fails when any property is absent.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record StrategyProfile(
    [property: JsonRequired] Guid Id,
    [property: JsonRequired] string Name,
    [property: JsonRequired] long Revision,
    [property: JsonRequired] DateTimeOffset UpdatedUtc,
    [property: JsonRequired] StrategyProfileSettings Settings,
    [property: JsonRequired] string SettingsSha256);

/// <summary>
/// Pairs a schema number with one profile, and both must be present.
/// </summary>
public sealed record StrategyProfileDocument(
    [property: JsonRequired] int Schema,
    [property: JsonRequired] StrategyProfile Profile);
