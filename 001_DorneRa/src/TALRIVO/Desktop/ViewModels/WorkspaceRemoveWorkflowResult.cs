/*
 * Records a finished instrument removal: the removed instrument, the watchlist left behind,
 * whether it was unsubscribed, and a status message.
 */
namespace TALRIVO.Desktop.ViewModels;

using TALRIVO.Domain;

public sealed record WorkspaceRemoveWorkflowResult(
    ResolvedInstrument Instrument,
    IReadOnlyList<ResolvedInstrument> RemainingWatchlist,
    bool WasUnsubscribed,
    string StatusMessage)
{
    /// <summary>
    /// Reads through to Instrument.StableKey rather than storing its own copy.
    /// </summary>
    public string InstrumentKey => Instrument.StableKey;

    /// <summary>
    /// Always sets the same fixed status message, whatever wasUnsubscribed is.
    /// </summary>
    public static WorkspaceRemoveWorkflowResult Removed(
        ResolvedInstrument instrument,
        IReadOnlyList<ResolvedInstrument> remainingWatchlist,
        bool wasUnsubscribed)
    {
        return new WorkspaceRemoveWorkflowResult(
            instrument,
            remainingWatchlist,
            wasUnsubscribed,
            "Instrument removed from workspace.");
    }
}
