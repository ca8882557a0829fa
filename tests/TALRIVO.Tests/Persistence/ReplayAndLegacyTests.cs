using System.IO.Compression;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Xunit;

namespace TALRIVO.Tests.Persistence;

public sealed class ReplayAndLegacyTests : IDisposable
{
    private readonly string _directory = Directory.CreateTempSubdirectory("talrivo-replay-").FullName;
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    public void Dispose() => Directory.Delete(_directory, true);

    [Fact]
    public async Task ContextBarsReachOnlyTheJournalAndAreReadBackAsRestoredBars()
    {
        var archive = new DailySqliteMarketDataArchiveStore(Path.Combine(_directory, "archives"), "UTC");
        var time = new DateTimeOffset(2025, 3, 4, 14, 30, 0, TimeSpan.Zero);
        var bar = new RealtimeBarSnapshot { InstrumentKey = "IB:7", TimestampUtc = time, Open = 10, High = 11, Low = 9, Close = 10.5m, Wap = 10, Volume = 5, TradeCount = 2 };
        await archive.AppendBatchAsync([MarketDataArchiveRecord.FromRealtimeBar(bar) with { IsContext = true, Ingress = new("s", 1, time) }], Token);
        var day = new DateOnly(2025, 3, 4);

        Assert.Empty(await archive.ReadRealtimeBarsAsync(day, "IB:7", cancellationToken: Token).ToListAsync(Token));
        Assert.Equal(10.5m, Assert.Single(await archive.ReadRestoredRealtimeBarsAsync(day, "IB:7", time, time.AddSeconds(5), Token).ToListAsync(Token)).Close);
        Assert.Empty(await archive.ReadRestoredRealtimeBarsAsync(day, "IB:8", cancellationToken: Token).ToListAsync(Token));
    }

    [Fact]
    public async Task JournalIsListedAsAPreviewAndItsVerificationIsKeptWhileTheFileIsUnchanged()
    {
        var archive = new DailySqliteMarketDataArchiveStore(Path.Combine(_directory, "archives"), "UTC");
        var time = new DateTimeOffset(2025, 3, 4, 14, 30, 0, TimeSpan.Zero);
        await archive.AppendBatchAsync([MarketDataArchiveRecord.FromQuote(new QuoteTick { InstrumentKey = "IB:7", TimestampUtc = time, Last = 5 }) with { Ingress = new("s", 1, time) }], Token);
        var recording = Path.Combine(_directory, "archives", "market", "2025-03-04.sqlite");
        Assert.True(await MarketJournalRetention.IsReplayableAsync(recording, Token));

        var preview = await new ReplayPreviewArchive().InspectAsync(recording, Token);
        Assert.True(ReplayPreviewArchive.IsPreview(preview));
        Assert.Equal((1L, time, new DateOnly(2025, 3, 4)), (preview.EventCount, preview.StartUtc, Assert.Single(preview.MarketDates)));
        Assert.Equal(5m, Assert.Single(await new ReplayPreviewArchive().ReadAsync(preview, Token).ToListAsync(Token)).Quote!.Last);

        var cache = new ReplayInspectionCache(Path.Combine(_directory, "inspections"), []);
        Assert.Null(await cache.TryLoadAsync(preview, Token));
        var stamp = ReplayInspectionCache.Stamp(recording);
        var verified = await new V4ReplayArchive().InspectAsync(recording, Token);
        var coverage = await ReplayCoverageAnalyzer.AnalyzeAsync(new V4ReplayArchive().ReadAsync(verified, Token), null, Token);
        await cache.SaveAsync(new(verified, coverage, []), stamp, Token);
        Assert.Equal(verified.SourceFingerprint, (await cache.TryLoadAsync(preview, Token))!.Descriptor.SourceFingerprint);
        await archive.AppendBatchAsync([MarketDataArchiveRecord.FromQuote(new QuoteTick { InstrumentKey = "IB:7", TimestampUtc = time, Last = 6 }) with { Ingress = new("s", 2, time) }], Token);
        Assert.Null(await cache.TryLoadAsync(preview, Token));
    }

    [Fact]
    public async Task RepairedInstrumentKeepsADefinitionAndItsSameInstantQuotesInOrder()
    {
        var journal = new SqliteReplayJournal(_directory);
        var definition = new ReplayInstrument(new ResolvedInstrument { ConId = 7 }, QuotePreferences.CreateDefault("IB:7"));
        await journal.AppendAsync([MarketDataArchiveRecord.FromInstrument(definition.Instrument, definition.Preferences)], Token);
        var recording = Assert.Single(Directory.GetFiles(_directory, "*.sqlite"));
        var time = new DateTimeOffset(2025, 3, 4, 14, 30, 0, TimeSpan.Zero);
        ReplayEvent Quote(decimal last) => new() { Kind = ReplayEventKind.Quote, InstrumentKey = "IB:7", AvailableAtUtc = time, Quote = new QuoteTick { InstrumentKey = "IB:7", TimestampUtc = time, Last = last } };

        await journal.AppendRecoveredAsync(recording, definition, [Quote(1), Quote(2)], replaceExistingInstrumentData: true, Token);

        var read = await journal.ReadAsync(await journal.InspectAsync(recording, Token), Token).ToListAsync(Token);
        Assert.Equal("IB:7", Assert.Single(read, e => e.Kind == ReplayEventKind.Instrument).Definition!.Instrument.StableKey);
        Assert.Equal([1m, 2m], read.Where(e => e.Kind == ReplayEventKind.Quote).Select(e => e.Quote!.Last));
    }

    [Fact]
    public async Task CloudRecordingIsCachedPageByPageAndPrunedOnceReleased()
    {
        var cache = Path.Combine(_directory, "cloud");
        var start = new DateTimeOffset(2025, 3, 4, 14, 30, 0, TimeSpan.Zero);
        var events = Enumerable.Range(0, 3).Select(i => new ReplayEvent { Kind = ReplayEventKind.Quote, InstrumentKey = "IB:7", AvailableAtUtc = start.AddSeconds(i) }).ToArray();
        var calls = 0;
        var definition = new ReplayInstrument(new ResolvedInstrument { ConId = 7 }, QuotePreferences.CreateDefault("IB:7"));
        ProgressiveCloudReplayArchive Open() => new(Path.Combine(cache, "a.sqlite"), "sig", definition, 3, start.AddDays(1),
            (offset, _) => { calls++; return Task.FromResult<IReadOnlyList<ReplayEvent>>(events.Skip((int)offset).Take(2).ToArray()); });

        await using (var first = Open())
        {
            var descriptor = await first.InspectAsync(first.CachePath, Token);
            Assert.Equal((start, 3L), (descriptor.StartUtc, descriptor.EventCount));
            var read = await first.ReadAsync(descriptor, Token).ToListAsync(Token);
            Assert.Equal([ReplayEventKind.Instrument, ReplayEventKind.Quote, ReplayEventKind.Quote, ReplayEventKind.Quote], read.Select(e => e.Kind));
            Assert.Equal(2, calls);
            ProgressiveCloudReplayArchive.Prune(cache);
            Assert.True(File.Exists(first.CachePath));
        }
        await using (var second = Open())
            Assert.Equal(4, (await second.ReadAsync(await second.InspectAsync(second.CachePath, Token), Token).ToListAsync(Token)).Count);
        Assert.Equal(2, calls);
        ProgressiveCloudReplayArchive.Prune(cache);
        Assert.Empty(Directory.GetFiles(cache, "*.sqlite"));
    }

    [Fact]
    public async Task LegacyContractsKeepExtraFieldsAndBlockTheReviewUntilEachSelectedFutureIsChosen()
    {
        var path = Path.Combine(_directory, "contracts.xml.gz");
        await using (var file = File.Create(path))
        await using (var zip = new GZipStream(file, CompressionLevel.Fastest))
        await using (var writer = new StreamWriter(zip))
            await writer.WriteAsync("""
                <Contracts>
                <Row><stock>STK AAA</stock><symbol>AAA</symbol><type>STK</type><tws_id>1</tws_id><exchange>SMART</exchange><currency>USD</currency><tick>NaN</tick><note>x</note><selected>True</selected></Row>
                <Row><stock>FUT ES</stock><symbol>ES</symbol><type>FUT</type><tws_id>2</tws_id><expiry>202003</expiry><multiplier>50</multiplier><exchange>CME</exchange><currency>USD</currency><selected>True</selected></Row>
                <Row><stock>STK BBB</stock><symbol>BBB</symbol><type>STK</type><exchange>SMART</exchange><currency>USD</currency><selected>False</selected></Row>
                </Contracts>
                """);
        var dataset = await LegacyExchangeReader.ReadAsync(path, LegacyExchangeFamily.Contracts, Token);
        Assert.Equal(["note"], dataset.ExtraColumns);
        Assert.Equal(1, dataset.NonFiniteNumbers);
        Assert.Equal("x", dataset.Rows[0]["note"]);

        var review = LegacyContractPresetConversion.Review(dataset, new Dictionary<int, LegacyFutureContractChoice>());
        Assert.Equal((3, 3, "AAA"), (review.SourceRows, review.AvailableRows, Assert.Single(review.Selected).Instrument.Symbol));
        var request = Assert.Single(review.FutureRequests);
        Assert.False(review.CanCreate);

        var choice = LegacyFutureContractChoices.ExactExpiry(request, "20260320", "CME", DateTimeOffset.UnixEpoch);
        review = LegacyContractPresetConversion.Review(dataset, new Dictionary<int, LegacyFutureContractChoice> { [2] = choice });
        Assert.True(review.CanCreate);
        Assert.Equal("20260320", review.Selected.Single(row => row.Source.Row == 2).Source.FutureChoice!.ChosenExpiry);
    }

    [Fact]
    public async Task TradeClosureIsClaimedOnceAcrossStoresSharingTheJournal()
    {
        var path = Path.Combine(_directory, "trading.sqlite");
        var closure = new CompletedTradeClosure("DU1", "127.0.0.1:7496/client:1", "intent-1", new ResolvedInstrument { ConId = 7 }, 12.5m, "USD", DateTimeOffset.UnixEpoch);
        Assert.True(await new SqliteTradingStore(path).TryClaimAsync(closure, Token));
        Assert.False(await new SqliteTradingStore(path).TryClaimAsync(closure, Token));
        Assert.True(await new SqliteTradingStore(path).TryClaimAsync(closure with { ParentIntentId = "intent-2" }, Token));
    }
}
