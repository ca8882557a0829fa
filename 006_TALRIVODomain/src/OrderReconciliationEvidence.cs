/*
 * Bundles the inputs and outcome of a single order reconciliation evaluation.
 */
namespace TALRIVO.Domain;

public sealed record OrderReconciliationEvidence(
	OrderReconciliationMethod Method,
	OrderIntentState PreviousState,
	DateTimeOffset EvaluatedAtUtc,
	BrokerSessionSnapshot Session,
	TradingLedgerSnapshot Ledger,
	OrderReconciliationAssessment Assessment);
