/*
 * Immutable row of display text for one session task, keeping its definition for sorting.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed record SessionTaskReadout(
    SessionTaskDefinition Definition,
    string Name,
    string Action,
    string Scope,
    string Timing,
    string State,
    string StateBrush,
    DateTimeOffset? NextUtc,
    string NextText,
    string LastText);
