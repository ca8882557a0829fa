namespace TALRIVO.Domain;

// Progress for a whole sweep: which case of how many, and the replay progress of the case in flight.
public sealed record BacktestCampaignProgress(
    string Phase,
    int CompletedCases,
    int TotalCases,
    string CaseName,
    BacktestJobProgress? Replay = null);
