/*
 * Records for a backtest campaign draft: the saved draft with its identifiers, hashes, definition
 * and run IDs, plus an inspection pairing it with its folder, inputs, completed runs and
 * interrupted writes.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Application;
using TALRIVO.Domain;
namespace TALRIVO.Persistence;

public sealed record BacktestCampaignDraftInspection(
    string Directory, string ManifestSha256, BacktestCampaignDraft Draft,
    RecordingCopyInspection Inputs, IReadOnlyList<BacktestRunSummary> CompletedRuns, int InterruptedWrites);

public sealed record BacktestCampaignDraft(
    int SchemaVersion, Guid CampaignId, string ProductVersion, string RuntimeSha256,
    DateTimeOffset CreatedUtc, string InputsManifestSha256, BacktestCampaign Definition,
    IReadOnlyList<Guid> RunIds);
