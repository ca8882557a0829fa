using System;
using System.Collections.Generic;
using System.Linq;
using TALRIVO.Application;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// The outer record of a backtest campaign archive: the request plus the results each
/// replayed input produced.
/// </summary>
/// <remarks>
/// Diagnostics are deliberately <e>not</e> archived: a shadow release's evidence must be
/// read-only, self-contained and durable, and a diagnostic manifest carries none of
/// <c>BacktestRunManifest</c>'s replay_bundle_id, strategy binding, instrument, settlement window or recording
/// integrity — it could not be opened as a manifest in its own right. Persisting it would also force the
/// recording copy underneath to remain reachable after the campaign completes, which the shadow release's
/// copy-then-inspect-then-delete discipline is specifically designed to prevent; and it would leave a sha256
/// digested twice in this record (here and in each diagnostic's own manifest), one of the two having to
/// replicate the backtest manifest's integrity-validation rules. A diagnostic stays a fully owned, audited
/// artefact of its own <c>DiagnosticRunner.RunWithSchedule</c> call, history-neutral
/// and registered in that run's own manifest under that run's own bundle
/// id.
/// </remarks>
/// <param name="SchemaVersion">On schema; bump for incompatible change.</param>
/// <param name="CampaignId">The campaign being archived; the directory, unlike the manifest, carries no id of its own.</param>
/// <param name="ProductVersion">The TALRIVO build that ran the campaign.</param>
/// <param name="StartedUtc">When evaluation began.</param>
/// <param name="CompletedUtc">When the archive was committed; always after <c>StartedUtc</c>.</param>
/// <param name="InputsManifestSha256">
/// Which copied recordings the campaign ran against, by digest only — that manifest records no paths, so here
/// the paths are superseded by <i>inputs.json</i>, which this record keys each run's input by instead.
/// </param>
/// <param name="Definition">
/// The campaign exactly as requested — the same record the application queries answer from, so an archive
/// carries no second, drift-able copy of the request schema.
/// </param>
/// <param name="Runs">One entry per replay group, not one per report scenario.</param>
public sealed record BacktestCampaignManifest(
    int SchemaVersion,
    Guid CampaignId,
    string ProductVersion,
    DateTimeOffset StartedUtc,
    DateTimeOffset CompletedUtc,
    string InputsManifestSha256,
    BacktestCampaign Definition,
    IReadOnlyList<BacktestCampaignRun> Runs);
