/*
 * Groups a capture time, workspace and instrument states with a portfolio, trades and a ledger
 * that default to null.
 */
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

public sealed record LegacyCurrentSnapshot(
    DateTimeOffset CapturedUtc,
    WorkspacePreset Workspace,
    IReadOnlyList<InstrumentRuntimeState> Instruments,
    PortfolioSnapshot? Portfolio = null,
    TradeAccountingReport? Trades = null,
    TradingLedgerSnapshot? SourceLedger = null);
