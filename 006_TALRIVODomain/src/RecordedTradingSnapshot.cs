/*
 * Positional record tying a ledger snapshot to its source recording identifier.
 */
namespace TALRIVO.Domain;

public sealed record RecordedTradingSnapshot(
    string SourceRecordingId,
    TradingLedgerSnapshot Ledger);
