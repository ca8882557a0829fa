/*
 * Persists per-instrument user state: the watchlist as one whole list, quote preferences looked up
 * by instrument key, and broker feed capabilities. Capabilities are loaded as a list per
 * instrument key but saved one capability per call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public interface IInstrumentStateStore
{
    ValueTask<IReadOnlyList<ResolvedInstrument>> LoadWatchlistAsync(CancellationToken cancellationToken = default);
    ValueTask SaveWatchlistAsync(IReadOnlyList<ResolvedInstrument> instruments, CancellationToken cancellationToken = default);
    ValueTask<QuotePreferences> LoadPreferencesAsync(string instrumentKey, CancellationToken cancellationToken = default);
    ValueTask SavePreferencesAsync(QuotePreferences preferences, CancellationToken cancellationToken = default);
    ValueTask<IReadOnlyList<BrokerFeedCapability>> LoadBrokerCapabilitiesAsync(
        string instrumentKey,
        CancellationToken cancellationToken = default);
    ValueTask SaveBrokerCapabilityAsync(BrokerFeedCapability capability, CancellationToken cancellationToken = default);
}
