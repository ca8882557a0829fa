/*
 * Turns a trading ledger snapshot into chart markers for one instrument. It builds execution
 * annotations, snaps each plottable one to a bar start time and caps the result. Every return is
 * the same unavailable template altered with with-expressions, so the context, instrument, account
 * and connection fields are set up front.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace TALRIVO.Desktop;
internal sealed record ChartExecutionRow(string Id,long BarTimestamp,decimal Price,bool Buy,string Description);
internal sealed record ChartExecutionBatch(string ContextId,string InstrumentKey,string Account,string Connection,string State,string Message,int TotalExecutions,int ChartableExecutions,IReadOnlyList<ChartExecutionRow> Rows);
internal static class ChartExecutionProjection
{
    public const int MaximumMarkers=1000;
    public static ChartExecutionBatch Build(string contextId,ResolvedInstrument instrument,TradingLedgerSnapshot? ledger,IReadOnlyList<RealtimeBarSnapshot> bars,DateTimeOffset now)
    {
        var unavailable=new ChartExecutionBatch(contextId,instrument.StableKey,ledger?.Account??"",ledger?.Connection??"",ledger?.State.ToString()??"Unavailable",
            "Choose and refresh an account in Trading to see its recorded executions.",0,0,[]);
        if(ledger==null)return unavailable;
        // A live ledger that is incomplete or lacks an account reports Incomplete. Any other
        // non-live state keeps its own name, and the ledger message is appended to the text.
        if(ledger.State!=TradingLedgerState.Live||!ledger.ExecutionsComplete||string.IsNullOrWhiteSpace(ledger.Account))
            return unavailable with{State=ledger.State==TradingLedgerState.Live?"Incomplete":unavailable.State,
                Message="Execution snapshot unavailable or incomplete. Refresh the account in Trading. "+ledger.Message};
        var all=ReplayExecutionAnnotations.Build(instrument,now,new RecordedTradingSnapshot("",ledger),null,null,long.MaxValue);
        // Keeps bar starts for this instrument only, deduplicated and ascending; for example,
        // 10:02, 10:00, 10:00 becomes 10:00, 10:02.
        var starts=bars.Where(b=>b.InstrumentKey==instrument.StableKey).Select(b=>b.TimestampUtc).Distinct().Order().ToArray();
        // Fills that cannot plot, or that get no bar from BarFor, are dropped here but still count
        // in TotalExecutions.
        var chartable=all.Where(r=>r.CanPlot).Select(r=>(r,At:ReplayExecutionAnnotations.BarFor(r.KnownAtUtc!.Value,starts))).Where(r=>r.At.HasValue).ToArray();
        // Keeps the first MaximumMarkers items in sequence order; 1,500 chartable fills give 1,000
        // rows, while ChartableExecutions still reports 1,500.
        var rows=chartable.Take(MaximumMarkers)
            .Select(r=>new ChartExecutionRow(r.r.Id,r.At!.Value.ToUnixTimeSeconds(),r.r.Price,r.r.IsBuy!.Value,
            $"{r.r.Side} {Fmt(r.r.Quantity)} × {Fmt(r.r.Price)} {r.r.Currency} · {r.r.Strategy}\n"+
            $"First received {r.r.KnownAtUtc!.Value.ToUniversalTime():yyyy-MM-dd HH:mm:ss.fffffff} UTC\n"+
            $"Fee {Fmt(r.r.Fee)} {r.r.FeeCurrency} · {r.r.ExecutionId} · {r.r.Reference}\n"+
            $"Broker time (unparsed): {r.r.BrokerTime}")).ToArray();
        return unavailable with{TotalExecutions=all.Count,ChartableExecutions=chartable.Length,
            Message="Recorded executions at first receipt time (UTC), not broker execution time. Latest 1,000 chartable fills at most; full ledger remains in Trading and Replay.",Rows=rows};
    }
    /// <summary>
    /// Uses the invariant culture and drops trailing zeros: 1.50 prints 1.5, 2.000 prints 2, and
    /// null prints unknown.
    /// </summary>
    internal static string Fmt(decimal? v)=>v?.ToString("0.############################",CultureInfo.InvariantCulture)??"unknown";
}
