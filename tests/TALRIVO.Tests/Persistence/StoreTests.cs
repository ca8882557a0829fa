using System.Text.Json;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Xunit;

namespace TALRIVO.Tests.Persistence;

public sealed class StoreTests : IDisposable
{
    private readonly string _directory = Directory.CreateTempSubdirectory("talrivo-persistence-").FullName;
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    public void Dispose() => Directory.Delete(_directory, true);

    [Fact]
    public async Task WorkspaceLayoutRoundTripsAndAMissingFileMeansNoLayout()
    {
        var store = new JsonWorkspaceLayoutStore(Path.Combine(_directory, "workspace.json"));
        Assert.Null(await store.LoadAsync(Token));
        var layout = new WorkspaceLayoutDocument { WorkspaceName = "Desk", Items = [new WorkspaceItemLayout { ItemId = "IB:1", X = 12 }] };
        await store.SaveAsync(layout, Token);
        Assert.Equal(JsonSerializer.Serialize(layout), JsonSerializer.Serialize(await store.LoadAsync(Token)));
    }

    [Fact]
    public async Task CorruptWorkspaceFileIsReportedAndLeftInPlace()
    {
        var path = Path.Combine(_directory, "workspace.json");
        await File.WriteAllTextAsync(path, "{ not json", Token);
        await Assert.ThrowsAnyAsync<JsonException>(async () => await new JsonWorkspaceLayoutStore(path).LoadAsync(Token));
        Assert.Equal("{ not json", await File.ReadAllTextAsync(path, Token));
    }

    [Fact]
    public async Task InstrumentStateKeepsWatchlistOrderPreferencesAndLatestCapability()
    {
        var store = new SqliteInstrumentStateStore(Path.Combine(_directory, "workspace.sqlite"));
        ResolvedInstrument a = new() { ConId = 2, Symbol = "B" }, b = new() { ConId = 1, Symbol = "A" };
        await store.SaveWatchlistAsync([a, b], Token);
        Assert.Equal([a.StableKey, b.StableKey], (await store.LoadWatchlistAsync(Token)).Select(i => i.StableKey));
        Assert.Equal(QuotePreferences.CreateDefault(a.StableKey), await store.LoadPreferencesAsync(a.StableKey, Token));
        var preferences = QuotePreferences.CreateDefault(a.StableKey) with { Feeds = new() { DepthEnabled = true } };
        await store.SavePreferencesAsync(preferences, Token);
        Assert.True((await store.LoadPreferencesAsync(a.StableKey, Token)).Feeds.DepthEnabled);
        var capability = new BrokerFeedCapability { InstrumentKey = a.StableKey, Feed = default, Message = "first" };
        await store.SaveBrokerCapabilityAsync(capability, Token);
        await store.SaveBrokerCapabilityAsync(capability with { Message = "latest" }, Token);
        Assert.Equal("latest", Assert.Single(await store.LoadBrokerCapabilitiesAsync(a.StableKey, Token)).Message);
    }

    [Fact]
    public async Task MarketArchiveWritesThroughTheBufferToTheDailyFileAndTheReplayJournal()
    {
        var archive = new DailySqliteMarketDataArchiveStore(Path.Combine(_directory, "archives"), "UTC");
        await using var buffered = new BufferedMarketDataArchiveStore(archive);
        var quote = new QuoteTick { InstrumentKey = "IB:7", TimestampUtc = new DateTimeOffset(2025, 3, 4, 14, 30, 0, TimeSpan.Zero), Last = 101.25m, Bid = 101m, Ask = 101.5m, Volume = 900 };
        await buffered.AppendQuoteAsync(quote, Token);
        await buffered.FlushAsync(Token);

        var read = Assert.Single(await buffered.ReadQuotesAsync(new DateOnly(2025, 3, 4), "IB:7", cancellationToken: Token).ToListAsync(Token));
        Assert.Equal((quote.Last, quote.Bid, quote.Ask, quote.Volume, quote.TimestampUtc), (read.Last, read.Bid, read.Ask, read.Volume, read.TimestampUtc));
        Assert.Empty(await buffered.ReadQuotesAsync(new DateOnly(2025, 3, 5), "IB:7", cancellationToken: Token).ToListAsync(Token));

        var journal = new SqliteReplayJournal(Path.Combine(_directory, "archives", "market"));
        var recording = Assert.Single(Directory.GetFiles(Path.Combine(_directory, "archives", "market"), "*.sqlite"));
        var descriptor = await journal.InspectAsync(recording, Token);
        Assert.Equal(1, descriptor.EventCount);
        var replayed = Assert.Single(await journal.ReadAsync(descriptor, Token).ToListAsync(Token));
        Assert.Equal((ReplayEventKind.Quote, 101.25m), (replayed.Kind, replayed.Quote!.Last));
    }

    [Fact]
    public async Task TradingStoreKeepsOneOpenIntentPerAccountAndJournalsEveryStep()
    {
        var trading = new SqliteTradingStore(Path.Combine(_directory, "trading.sqlite"), useWalJournal: true);
        var intents = new SqliteOrderIntentStore(trading);
        var intent = Intent("a");
        await intents.CreateAsync(intent, Token);
        await Assert.ThrowsAsync<InvalidOperationException>(() => intents.CreateAsync(Intent("b"), Token));
        await Assert.ThrowsAsync<InvalidOperationException>(() => intents.TransitionAsync(intent with { State = OrderIntentState.Reconciled }, OrderIntentState.Prepared, Token));
        var claimed = intent with { State = OrderIntentState.TransmissionClaimed, TransmissionClaimedAtUtc = intent.CreatedAtUtc, UpdatedAtUtc = intent.CreatedAtUtc.AddSeconds(1) };
        await intents.TransitionAsync(claimed, OrderIntentState.Prepared, Token);
        await Assert.ThrowsAsync<InvalidOperationException>(() => intents.TransitionAsync(claimed, OrderIntentState.Prepared, Token));

        Assert.Equal(OrderIntentState.TransmissionClaimed, (await intents.GetAsync("a", Token))!.State);
        Assert.Single(await intents.ListAsync(Token));
        var journal = await trading.ReadAsync(Token).ToListAsync(Token);
        Assert.Equal([OrderIntentState.Prepared, OrderIntentState.TransmissionClaimed], journal.Select(entry => entry.Event.Intent!.State));
        Assert.True(journal[0].Sequence < journal[1].Sequence);
    }

    private static OrderIntent Intent(string id)
    {
        var now = new DateTimeOffset(2025, 3, 4, 14, 30, 0, TimeSpan.Zero);
        var draft = new BracketDraft { Account = "DU1", Instrument = new ResolvedInstrument { ConId = 7, Symbol = "XYZ", SecurityType = "STK" }, Quantity = 1, EntryLimit = 10, StopPrice = 9, TargetPrice = 12, GoodTillUtc = now.AddHours(1) };
        var plan = new PreparedBracket(id, draft, new BrokerConnectionIdentity("127.0.0.1", 7496, 1, now), new OrderIdReservation("token", "epoch", 100, 3, 1));
        return new OrderIntent { Id = id, Plan = plan, CreatedAtUtc = now, UpdatedAtUtc = now };
    }

    [Fact]
    public async Task ReplayJournalRefusesAFileThatIsNotARecording()
    {
        var path = Path.Combine(_directory, "2025-03-04.sqlite");
        await File.WriteAllTextAsync(path, "not a database", Token);
        await Assert.ThrowsAnyAsync<Exception>(() => new SqliteReplayJournal(_directory).InspectAsync(path, Token));
    }

    [Fact]
    public async Task SessionRunIsClaimedOnceAndAStalePlanIsRefused()
    {
        var store = new SqliteSessionPlanStore(Path.Combine(_directory, "session-desk.sqlite"));
        var run = new SessionOccurrence("task:2025-03-04", "task", "Open", new DateOnly(2025, 3, 4), DateTimeOffset.UnixEpoch, SessionRunState.Running, "", DateTimeOffset.UnixEpoch);
        Assert.True(await store.TryClaimAsync(run, Token));
        Assert.False(await store.TryClaimAsync(run, Token));
        var plan = await store.LoadPlanAsync(Token);
        await store.SavePlanAsync(plan, Token);
        Assert.Equal(plan.Revision + 1, (await store.LoadPlanAsync(Token)).Revision);
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.SavePlanAsync(plan, Token));
    }

    [Fact]
    public async Task DiagnosticsReturnTheNewestEntriesFirst()
    {
        var store = new SqliteDiagnosticsStore(Path.Combine(_directory, "workspace.sqlite"));
        Assert.Empty(await store.LoadRecentAsync(5, Token));
        await store.AppendAsync(new IBrokerDiagnosticsEvent { Source = "a", Message = "old" }, Token);
        await store.AppendAsync(new IBrokerDiagnosticsEvent { Source = "b", Message = "new", Severity = BrokerDiagnosticSeverity.Warning }, Token);
        var recent = Assert.Single(await store.LoadRecentAsync(1, Token));
        Assert.Equal(("new", BrokerDiagnosticSeverity.Warning), (recent.Message, recent.Severity));
    }
}
