/*
 * Two immutable result records: one holds the task and preset counts from a recovery, and the
 * other holds an inspected archive's hash, capture time, plan, presets and run and event totals.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

using TALRIVO.Application;
using TALRIVO.Domain;

using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>
/// When both counts are zero, LayoutReplaced is false.
/// </summary>
public sealed record SessionDeskRecoveryResult(int Tasks, int Presets)
{
    /// <summary>True when the recovery added tasks or presets to the current plan.</summary>
    public bool LayoutReplaced => Tasks > 0 || Presets > 0;
}

public sealed record SessionDeskArchiveInspection(string Path, string Sha256, DateTimeOffset CapturedUtc, string ProductVersion, SessionPlanDocument Plan, IReadOnlyList<WorkspacePreset> Presets, WorkspacePreset CurrentWorkspace, long Runs, long Events);
