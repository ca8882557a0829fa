using System;
using System.Collections.Generic;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>One immutable account projection.</summary>
/// <param name="PositionUtc">The position snapshot observation time.</param>
/// <param name="Account">The exact account identity.</param>
/// <param name="Connection">The exact connection identity.</param>
/// <param name="CompleteSnapshots">Whether the account snapshots are complete.</param>
/// <param name="ObservedPositions">The number of observed positions.</param>
/// <param name="ObservedEntryOrders">The number of observed entry orders.</param>
/// <param name="OccupiedSlots">The occupied slot count, or null when unknown.</param>
/// <param name="AvailableSlots">The remaining slots.</param>
/// <param name="StopRisk">The stop risk evidence.</param>
/// <param name="Values">The account values.</param>
/// <param name="Strategies">The strategy projections.</param>
/// <param name="Brackets">The bracket protection assessments.</param>
/// <param name="Reasons">The rendering reasons.</param>
public sealed record AccountDashboardSnapshot(DateTimeOffset PositionUtc, string Account, string Connection,
    bool CompleteSnapshots, int ObservedPositions, int ObservedEntryOrders, int? OccupiedSlots, int? AvailableSlots,
    AccountStopRiskEvidence StopRisk, IReadOnlyList<AccountDashboardValue> Values,
    IReadOnlyList<AccountDashboardStrategy> Strategies, IReadOnlyList<BracketProtectionAssessment> Brackets,
    IReadOnlyList<string> Reasons);

/// <summary>A complete input/result envelope for one passive dashboard calculation.</summary>
/// <param name="SchemaVersion">The dashboard input schema.</param>
/// <param name="Method">The dashboard method.</param>
/// <param name="ProductVersion">The product version.</param>
/// <param name="InputSha256">The input fingerprint.</param>
/// <param name="Configuration">The render configuration.</param>
/// <param name="Input">The account snapshots and optional valuation.</param>
/// <param name="Result">The dashboard result.</param>
public sealed record AccountDashboardExport(int SchemaVersion, string Method, string ProductVersion, string InputSha256,
    AccountDashboardConfiguration Configuration, AccountDashboardInput Input, AccountDashboardSnapshot Result);

/// <summary>Writes an account dashboard export as indented JSON, replacing the file.</summary>
public static class AccountDashboardExportFile
{
    private static readonly System.Text.Json.JsonSerializerOptions Options = new() { WriteIndented = true };

    public static async Task WriteAsync(string path, AccountDashboardExport report, CancellationToken cancellationToken = default)
    {
        await using var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
        await WriteAsync(stream, report, cancellationToken);
    }

    /// <summary>Writes the same JSON to a stream the caller owns, leaving it open.</summary>
    public static Task WriteAsync(Stream destination, AccountDashboardExport report, CancellationToken cancellationToken = default) =>
        System.Text.Json.JsonSerializer.SerializeAsync(destination, report, Options, cancellationToken);
}
