using TALRIVO.Application.Coordinators;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Xunit;

namespace TALRIVO.Tests.Desktop;

/// <summary>
/// Replay research over recordings: the AutoTrade backtest, a campaign whose case trades, and the
/// workspace recorder's instrument definitions and status.
/// </summary>
public sealed class ReplayResearchJobsTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, and Dispose deletes it with everything
    /// inside, including SQLite archives and campaign output.
    /// </summary>
    private readonly string _directory = Directory.CreateTempSubdirectory("talrivo-research-").FullName;
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    public void Dispose() => Directory.Delete(_directory, true);

    private static readonly ResolvedInstrument Fce = new()
    {
        ConId = 1001, Symbol = "FCE", DisplaySymbol = "FCE", SecurityType = "FUT", Exchange = "MONEP", Currency = "EUR", Multiplier = "10", MinTick = 0.5m
    };
    private static readonly ResolvedInstrument Ym = new()
    {
        ConId = 1002, Symbol = "YM", DisplaySymbol = "YM", SecurityType = "FUT", Exchange = "CBOT", Currency = "USD", Multiplier = "5", MinTick = 1m
    };

    private static readonly ResolvedInstrument Strong = new()
    {
        ConId = 2001, Symbol = "ADS", DisplaySymbol = "ADS", SecurityType = "STK", Exchange = "IBIS", Currency = "EUR", MinTick = 0.01m, Industry = "Consumer", Category = "Apparel"
    };
    private static readonly ResolvedInstrument Flat = new()
    {
        ConId = 2002, Symbol = "BNP", DisplaySymbol = "BNP", SecurityType = "STK", Exchange = "SBF", Currency = "EUR", MinTick = 0.01m, Industry = "Financial", Category = "Banks"
    };

    private static BacktestConfiguration Ftf => new()
    {
        SourceKey = Fce.StableKey, BenchmarkKey = Ym.StableKey, MaximumPortfolioStopRisk = null, MaximumGrossExposure = null
    };

    /// <summary>
    /// A recorded morning (Paris 08:00 to 09:30) of FCE against YM: each instrument's definition
    /// and live status, then a quote and a five-second bar every five seconds, both zigzagging up, FCE faster.
    /// </summary>
    private async Task<string> RecordMorningAsync()
    {
        var archive = new DailySqliteMarketDataArchiveStore(Path.Combine(_directory, "archives"), "UTC");
        // 07:00 UTC is 08:00 in Paris on this date, since Paris is at UTC+1 before the March clock
        // change.
        var start = new DateTimeOffset(2025, 3, 4, 7, 0, 0, TimeSpan.Zero);
        var sequence = 0L;
        // Every record gets its own timestamp and an ingress sequence that rises strictly, from 1,
        // in the order the records are added.
        MarketDataArchiveRecord Stamp(MarketDataArchiveRecord record, DateTimeOffset time) =>
            record with { TimestampUtc = time, Ingress = new("test", ++sequence, time) };
        var live = new InstrumentFeedStatus { State = InstrumentFeedStateKind.Live };
        var status = new ReplayRuntimeStatus(true, true, false, live, live, live, live, "", null, start);
        // FCE is benchmarked against YM, and both stocks against FCE.
        var benchmarks = new[] { (Fce, Ym), (Strong, Fce), (Flat, Fce) }
            .Select(pair => new BenchmarkRelation { SourceInstrumentKey = pair.Item1.StableKey, BenchmarkInstrumentKey = pair.Item2.StableKey }).ToArray();
        var records = new List<MarketDataArchiveRecord>();
        // Definitions and statuses are stamped at the start, so replay meets each instrument
        // before any of its bars or quotes.
        foreach (var instrument in new[] { Ym, Fce, Strong, Flat })
            records.Add(Stamp(MarketDataArchiveRecord.FromInstrument(instrument, QuotePreferences.CreateDefault(instrument.StableKey), benchmarks, false, status), start));
        // 90 × 12 = 1080 steps of five seconds, which is 90 minutes from 08:00 to 09:30 Paris.
        for (var step = 1; step <= 90 * 12; step++)
        {
            var time = start.AddSeconds(5 * step);
            foreach (var (instrument, open, move) in new[] { (Strong, 100m, 0.01m), (Flat, 50m, 0m), (Ym, 40000m, 1m), (Fce, 8000m, 0.5m) })
            {
                // Even steps sit at open + move × step, and odd steps sit three moves lower. For
                // FCE, steps 1 to 4 give 7999, 8001, 8000 and 8002. This zigzags upward by one
                // move per step on average. Flat has move 0 and stays at 50.
                var price = open + move * (step % 2 == 0 ? step : step - 3);
                var tick = instrument.MinTick;
                // Each bar covers the five seconds that end at the quote's time. Its low is one
                // move under the close.
                records.Add(Stamp(MarketDataArchiveRecord.FromRealtimeBar(new RealtimeBarSnapshot
                {
                    InstrumentKey = instrument.StableKey, TimestampUtc = time.AddSeconds(-5), Open = price - move, High = price, Low = price - move, Close = price, Wap = price, Volume = 20, TradeCount = 5
                }), time));
                // The bid is one tick under the price and the ask is at it. Volume is cumulative,
                // at 20 per step.
                records.Add(Stamp(MarketDataArchiveRecord.FromQuote(new QuoteTick
                {
                    InstrumentKey = instrument.StableKey, TimestampUtc = time, LastTradeTimestampUtc = time, Last = price, LastSize = 1, Bid = price - tick, Ask = price,
                    BidSize = 50, AskSize = 50, Open = open, PreviousClose = open, Volume = 20 * step, HaltState = TradingHaltState.NotHalted, FeedState = InstrumentFeedStateKind.Live
                }), time));
            }
        }
        await archive.AppendBatchAsync(records, Token);
        // The store writes one file per UTC day under archives/market. The whole morning falls on
        // 2025-03-04.
        return Path.Combine(_directory, "archives", "market", "2025-03-04.sqlite");
    }

    private static Task<BacktestRunDocument> RunAsync(string recording, BacktestConfiguration configuration) =>
        HeadlessBacktestRunner.RunAsync(new BacktestJob { SchemaVersion = 1, Recordings = [recording], Configuration = configuration },
            new V4ReplayArchive(), "test", cancellationToken: Token);

    /// <summary>A campaign whose FTF case fills on a recording is saved, and read back with its fills.</summary>
    [Fact]
    public async Task CampaignWithATradingFtfCaseIsSavedAndReadBack()
    {
        var recording = await RecordMorningAsync();
        var store = new BacktestCampaignStore();
        var created = await store.CreateAsync(new BacktestCampaign { SchemaVersion = 1, Recordings = [recording], Cases = [new("FTF", Ftf)] },
            Path.Combine(_directory, "campaign"), "test", token: Token);

        var run = Assert.Single((await store.InspectAsync(created.Directory, Token)).Runs);
        Assert.True(run.Fills > 0 && run.ClosedTrades > 0);
    }

    /// <summary>AutoTrade picks the strong EUR stock while FCE leads YM, and its brackets fill and close.</summary>
    [Fact]
    public async Task AutoTradeBacktestOverARecordingGivesTrades()
    {
        // 0.05 is five ticks at ADS's 0.01 minimum tick.
        var run = await RunAsync(await RecordMorningAsync(), Ftf with
        {
            Strategy = BacktestStrategy.AutoTrade, TargetPoints = 0.05m, AutoTrade = new() { EnabledInstrumentKeys = [Strong.StableKey] }
        });

        Assert.NotEmpty(run.Result.ClosedTrades);
        // Only ADS is enabled for AutoTrade, so no fill may be on any other instrument.
        Assert.All(run.Result.Fills, fill => Assert.Equal(Strong.StableKey, fill.InstrumentKey));
    }

    /// <summary>
    /// The workspace's recorder, joined to the runtime as the program joins it, journals each
    /// subscribed instrument's definition and status before its bars, so FTF counts its blocks.
    /// </summary>
    [Fact]
    public async Task WorkspaceRecordingHoldsDefinitionAndStatusAndFtfDecidesBlocksOnIt()
    {
        var runtime = new InstrumentRuntimeCoordinator();
        var recorder = new BufferedMarketDataArchiveStore(new DailySqliteMarketDataArchiveStore(Path.Combine(_directory, "live"), "UTC"));
        // The recorder consumes runtime updates in the background until the test's token ends.
        _ = recorder.RecordInstrumentsAsync(runtime.ReadUpdatesAsync(Token));
        foreach (var instrument in new[] { Ym, Fce })
        {
            runtime.EnsureInstrument(instrument, QuotePreferences.CreateDefault(instrument.StableKey), selected: false, subscribed: false);
            runtime.MarkSubscriptionRequested(instrument.StableKey, [], []);
        }
        // This waits up to 200 × 10 ms, about two seconds, until both instruments' updates are
        // enqueued, so that definitions precede the bars below.
        for (var i = 0; i < 200 && recorder.GetMarketCaptureHealth()[0].Enqueued < 2; i++) await Task.Delay(10, Token);
        // end is rounded down to a five-second boundary. Each instrument then gets 13 bars, from
        // end − 65 s to end − 5 s.
        var end = DateTimeOffset.FromUnixTimeSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 5 * 5);
        for (var step = 13; step > 0; step--)
            foreach (var instrument in new[] { Ym, Fce })
            {
                var bar = new RealtimeBarSnapshot { InstrumentKey = instrument.StableKey, TimestampUtc = end.AddSeconds(-5 * step), Open = 100, High = 101, Low = 99, Close = 100 + step, Volume = 10 };
                runtime.ApplyRealtimeBar(bar);
                await recorder.AppendRealtimeBarAsync(bar, Token);
            }
        // The recorder is disposed before the file is read back, so nothing it buffered is still
        // outstanding.
        await recorder.DisposeAsync();

        var recording = Assert.Single(Directory.GetFiles(Path.Combine(_directory, "live", "market"), "*.sqlite"));
        var archive = new V4ReplayArchive();
        var events = await archive.ReadAsync(await archive.InspectAsync(recording, Token), Token).ToListAsync(Token);
        var definitions = events.Where(item => item.Kind == ReplayEventKind.Instrument).Select(item => item.Definition!);
        Assert.Contains(definitions, definition => definition.Instrument.Symbol == "FCE" && definition.RuntimeStatus!.IsSubscribed);
        Assert.NotEmpty((await RunAsync(recording, Ftf)).Result.Decisions);
    }
}
