using System.Collections.Generic;
using System.IO;
using System.Linq;
using TALRIVO.Application;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// A fully validated campaign archive, with the request rebound to the copies rather than the originals the
/// campaign was asked to read.
/// </summary>
public sealed record BacktestCampaignInspection(
    string Directory,
    string ManifestSha256,
    BacktestCampaignManifest Manifest,
    RecordingCopyInspection Inputs,
    IReadOnlyList<BacktestRunSummary> Runs)
{
    /// <summary>The campaign as it actually ran — its recordings being the inspected copies, not where they came from.</summary>
    public BacktestCampaign ReplayDefinition => Manifest.Definition with
    {
        Recordings = Inputs.Recordings.Select(static r => r.Path).ToArray(),
    };
}
