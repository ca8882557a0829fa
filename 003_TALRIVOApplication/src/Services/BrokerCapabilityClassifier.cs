/*
 * Maps broker feed names, diagnostic events and subscription results onto instrument feed states,
 * using fixed error-code sets and case-insensitive message phrases. ClassifyDiagnostic and
 * ClassifySubscriptionResult return null when an input says nothing about feed state. The
 * capability helpers decide whether an optional depth feed should be turned off after a support or
 * permission failure. No mutable state is held.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

internal static class BrokerCapabilityClassifier
{
    /// <summary>
    /// A diagnostic carrying any code in this set is ignored for feed state, whatever its severity.
    /// </summary>
    private static readonly HashSet<int> SessionCodes = [2103, 2104, 2106, 2107, 2108, 2158];
    private static readonly HashSet<int> PermissionLimitErrorCodes = [420, 354, 10089, 10189];
    /// <summary>
    /// Used only by ClassifyDiagnostic, where a match yields Error; it holds the same codes as
    /// PermissionLimitErrorCodes.
    /// </summary>
    private static readonly HashSet<int> FeedLevelErrorCodes = [420, 354, 10089, 10189];

    /// <summary>
    /// Matching is trimmed and case-insensitive, and both "quote" and "mktdata" map to Quote. Any
    /// other name returns false with feed set to its default.
    /// </summary>
    public static bool TryMapFeed(string source, out BrokerFeedKind feed)
    {
        switch (source.Trim().ToLowerInvariant())
        {
            case "quote":
            case "mktdata":
                feed = BrokerFeedKind.Quote;
                return true;
            case "bars":
                feed = BrokerFeedKind.Bars;
                return true;
            case "tape":
                feed = BrokerFeedKind.Tape;
                return true;
            case "depth":
                feed = BrokerFeedKind.Depth;
                return true;
            default:
                feed = default;
                return false;
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first hit wins. They are: info severity or a session
    /// code, a market-data-type payload, delayed-data wording, the unsupported code or wording, a
    /// feed-level code, and finally error severity. A warning that matches none of these yields
    /// null.
    /// </summary>
    public static InstrumentFeedStateKind? ClassifyDiagnostic(IBrokerDiagnosticsEvent entry)
    {
        if (entry.Severity == BrokerDiagnosticSeverity.Info ||
            entry.ErrorCode is { } sessionCode && SessionCodes.Contains(sessionCode))
        {
            return null;
        }

        // Non-quote sources and unrecognised payloads fall through to the message and code checks.
        if (TryClassifyMarketDataType(entry, out var marketDataState))
            return marketDataState;

        if (IsDelayedMarketDataMessage(entry.ErrorCode, entry.Message))
            return InstrumentFeedStateKind.Delayed;

        if (entry.ErrorCode == 10092 ||
            entry.Message.Contains("not supported", StringComparison.OrdinalIgnoreCase) ||
            entry.Message.Contains("doesn't support", StringComparison.OrdinalIgnoreCase))
        {
            return InstrumentFeedStateKind.Unsupported;
        }

        if (entry.ErrorCode is { } feedLevelErrorCode && FeedLevelErrorCodes.Contains(feedLevelErrorCode))
            return InstrumentFeedStateKind.Error;

        return entry.Severity is BrokerDiagnosticSeverity.Error
            ? InstrumentFeedStateKind.Error
            : null;
    }

    /// <summary>
    /// Only failed results and broker-capability skips produce a state. Delayed-data detection
    /// applies to the Quote feed alone, and any other failure without an unsupported marker becomes
    /// Error.
    /// </summary>
    public static InstrumentFeedStateKind? ClassifySubscriptionResult(BrokerFeedSubscriptionResult result)
    {
        if (result.State == BrokerFeedSubscriptionState.Skipped)
        {
            return result.IsBrokerCapabilitySkip
                ? InstrumentFeedStateKind.Unsupported
                : null;
        }

        if (result.State != BrokerFeedSubscriptionState.Failed)
            return null;

        if (result.Feed == BrokerFeedKind.Quote &&
            IsDelayedMarketDataMessage(result.ErrorCode, result.Message))
        {
            return InstrumentFeedStateKind.Delayed;
        }

        return result.ErrorCode == 10092 ||
               result.Message.Contains("not supported", StringComparison.OrdinalIgnoreCase) ||
               result.Message.Contains("doesn't support", StringComparison.OrdinalIgnoreCase)
            ? InstrumentFeedStateKind.Unsupported
            : InstrumentFeedStateKind.Error;
    }

    /// <summary>
    /// Only Depth is treated as optional, so other feeds are never disabled here, even when
    /// unsupported.
    /// </summary>
    public static bool ShouldDisableOptionalFeed(BrokerFeedCapability capability)
    {
        return capability.Feed == BrokerFeedKind.Depth &&
            (capability.State == InstrumentFeedStateKind.Unsupported ||
             IsPermissionLimit(capability));
    }

    public static bool IsPermissionLimit(BrokerFeedCapability capability)
    {
        return capability.State == InstrumentFeedStateKind.Error &&
            IsPermissionLimit(capability.ErrorCode, capability.Message);
    }

    private static bool IsDelayedMarketDataMessage(int? errorCode, string message)
    {
        return errorCode == 10167 ||
            message.Contains("displaying delayed market data", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("delayed market data is available", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A code in the set suffices on its own; otherwise any of the three phrases in the message
    /// counts.
    /// </summary>
    private static bool IsPermissionLimit(int? errorCode, string message)
    {
        return errorCode is { } value && PermissionLimitErrorCodes.Contains(value) ||
            message.Contains("permission", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("not subscribed", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("market data subscription", StringComparison.OrdinalIgnoreCase);
    }

    private static bool TryClassifyMarketDataType(IBrokerDiagnosticsEvent entry, out InstrumentFeedStateKind state)
    {
        if (!entry.Source.Equals("mktdata", StringComparison.OrdinalIgnoreCase) &&
            !entry.Source.Equals("quote", StringComparison.OrdinalIgnoreCase))
        {
            state = InstrumentFeedStateKind.Inactive;
            return false;
        }

        // Payloads "1" to "4" map to Live, Frozen, Delayed and DelayedFrozen. Null, blank or any
        // other text gives Inactive and a false return.
        state = entry.Payload?.Trim() switch
        {
            "1" => InstrumentFeedStateKind.Live,
            "2" => InstrumentFeedStateKind.Frozen,
            "3" => InstrumentFeedStateKind.Delayed,
            "4" => InstrumentFeedStateKind.DelayedFrozen,
            _ => InstrumentFeedStateKind.Inactive
        };

        return state is InstrumentFeedStateKind.Live or
            InstrumentFeedStateKind.Frozen or
            InstrumentFeedStateKind.Delayed or
            InstrumentFeedStateKind.DelayedFrozen;
    }
}
