using TALRIVO.Application.Services;

namespace DorneRa.Desktop;

internal sealed record SessionRecoveryProgress(
    string Summary,
    int Loaded,
    int Total,
    int Incomplete,
    string Message,
    string Details,
    bool IsComplete);

/// <summary>
/// Folds the recovery service's progress events, one instrument at a time, into the totals the
/// recovery panel shows. An instrument counts once, at its latest stage.
/// </summary>
internal sealed class SessionRecoveryProgressTracker
{
    private readonly Dictionary<string, SessionRecoveryStatus> _latest = new(StringComparer.OrdinalIgnoreCase);

    public SessionRecoveryProgress Observe(SessionRecoveryStatus status)
    {
        _latest[status.InstrumentKey] = status;
        var loaded = _latest.Values.Count(item => item.Stage is "Complete" or "Empty");
        var incomplete = _latest.Values.Count(item => item.Stage == "Incomplete");
        var waiting = _latest.Values.Count(item => item.Stage == "Waiting");
        return new SessionRecoveryProgress(
            $"{status.Symbol} · {status.Stage}",
            loaded,
            _latest.Count,
            incomplete,
            status.Message,
            string.Join(Environment.NewLine, _latest.Values.Select(item =>
                $"{item.Symbol}: {item.Stage} {item.CompletedWindows}/{item.TotalWindows}")),
            loaded + incomplete + waiting == _latest.Count);
    }
}
