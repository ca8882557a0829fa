/*
 * Describes a finished removal: the removed instrument, the watchlist left afterwards, whether an
 * unsubscribe ran, and the fixed message that Removed always supplies.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed record WorkspaceRemoveWorkflowResult(
    ResolvedInstrument Instrument,
    IReadOnlyList<ResolvedInstrument> RemainingWatchlist,
    bool WasUnsubscribed,
    string StatusMessage)
{
    public string InstrumentKey => Instrument.StableKey;

    public static WorkspaceRemoveWorkflowResult Removed(
        ResolvedInstrument instrument,
        IReadOnlyList<ResolvedInstrument> remainingWatchlist,
        bool wasUnsubscribed) =>
        new(instrument, remainingWatchlist, wasUnsubscribed, "Instrument removed from workspace.");
}
