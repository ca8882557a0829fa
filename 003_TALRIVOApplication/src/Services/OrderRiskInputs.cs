/*
 * Produces a detached risk-context record by clearing status messages, profit-and-loss values,
 * journal, rejections, scheduled closes, strategy runs and reconciliation evidence, then
 * round-tripping the result through JSON.
 */
using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class OrderRiskInputs
{
    public static OrderRiskContext Capture(OrderRiskContext snapshot) => JsonSerializer.Deserialize<OrderRiskContext>(
        JsonSerializer.Serialize(snapshot with
        {
            Session = snapshot.Session with { StatusMessage = string.Empty },
            Portfolio = snapshot.Portfolio with
            { Message = string.Empty, AccountPnl = null, PositionPnls = [] },
            Ledger = OrderReconciliation.WithoutEvidence(snapshot.Ledger) with
            {
                StrategyPaperRuns = null,
                Journal = [],
                RiskRejections = [],
                ScheduledCloses = [],
                Message = string.Empty
            },
            Market = [.. snapshot.Market.Select(state => new InstrumentRuntimeState
            {
                Instrument = state.Instrument,
                Quote = state.Quote,
                IsSubscribed = state.IsSubscribed,
                IsStale = state.IsStale,
                QuoteStatus = new() {
                    State = state.QuoteStatus.State
                },
                LastUpdatedUtc = state.LastUpdatedUtc
            })]
        }))!;

}
