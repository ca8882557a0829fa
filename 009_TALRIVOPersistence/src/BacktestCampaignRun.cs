using System;
using TALRIVO.Application;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// The per-replay results a campaign carries into its archive. One per physically distinct replayed input,
/// because several report scenarios may evaluate the same replay — denormalising that into the archive would
/// store identical files repeatedly under different names.
/// </summary>
public sealed record BacktestCampaignRun(
    string Name,
    Guid RunId,
    string ResultSha256,
    string SummarySha256);
