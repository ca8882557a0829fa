using System.Net.Sockets;
using System.Text.Json;
using IbGateway;
using TALRIVO.Collector;
using Xunit;

namespace TALRIVO.Tests.Collector;

/// <summary>
/// Each test gets its own temporary folder and a gateway listening on a free port. Dispose stops
/// the gateway and deletes the folder with everything the collector wrote.
/// </summary>
public sealed class CollectionTests : IDisposable
{
    private readonly string _directory = Directory.CreateTempSubdirectory("collector-").FullName;
    private readonly GatewayServer _gateway = new();
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    /// <summary>
    /// Passing 0 lets the listener take whatever port is free. Profile reads the port back from
    /// Port, so test classes running side by side don't collide.
    /// </summary>
    public CollectionTests() => _gateway.Start(0);

    public void Dispose()
    {
        _gateway.Stop();
        Directory.Delete(_directory, true);
    }

    private GatewayProfile Profile => new("local", "Stand-in Gateway", "127.0.0.1", _gateway.Port, 71);

    // Waits are skipped; the pacing rule itself is tested on its own below.
    private static HistoricalRequestLimiter Limiter() => new(delay: (_, _) => Task.CompletedTask);

    [Fact]
    public async Task CollectionRunFillsTheStoreAndCheckpointAndResumesFromTheCheckpoint()
    {
        var backend = new CollectorApiClient(_directory);
        var checkpoint = Path.Combine(_directory, "checkpoint.json");
        await backend.SaveSettingsAsync(new CollectorSettings(0, false, [Profile], "local", [], 2, null!), Token);
        // Go back two days, then step back past a weekend, so the enqueued day is a weekday that
        // has already ended. For example, a Sunday two days back becomes the Friday before it.
        var day = DateTime.UtcNow.Date.AddDays(-2);
        while (day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) day = day.AddDays(-1);
        await backend.EnqueueAsync(["us-tech"], [day.ToString("yyyy-MM-dd")], Token);
        // Empty job and lease ids claim the next queued job. The resume below passes the
        // checkpoint's ids instead.
        var job = await backend.ClaimAsync("", "", Token);

        // The run stops at the first page boundary after rows were stored, as a closed app would.
        using var interrupt = CancellationTokenSource.CreateLinkedTokenSource(Token);
        await using (var broker = new HistoricalIbClient(Limiter()))
        {
            await broker.ConnectAsync(job.Profile, Token);
            var executor = new CollectionExecutor(backend, broker, checkpoint, pageBoundary: async ct =>
            {
                // The hook returns until at least one row is recorded, so the interruption always
                // falls after some rows were stored.
                if ((await backend.QueueDetailAsync(job.Id, ct)).Records == 0) return;
                interrupt.Cancel();
                // Throwing here ends the run at this exact boundary, not at the next place the
                // executor happens to check the token.
                ct.ThrowIfCancellationRequested();
            });
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => executor.ExecuteAsync(job, interrupt.Token));
        }
        var saved = await CollectorFiles.ReadAsync<CollectionCheckpoint>(checkpoint, Token);
        // The checkpoint must hold the accepted plan, a non-zero upload count and all three
        // contracts of the group.
        Assert.True(saved is { PlanAccepted: true, UploadedRows: > 0, Contracts.Length: 3 });
        var store = Path.Combine(backend.StorePath, job.Id);
        // Write times are captured so the resumed run can be shown to leave these files untouched.
        var stored = Directory.GetFiles(store).ToDictionary(file => file, File.GetLastWriteTimeUtc);

        var resumed = await backend.ClaimAsync(saved.Job.Id, saved.Job.LeaseId, Token);
        // Claiming with the checkpoint's lease hands back the same lease rather than a fresh one.
        Assert.Equal(job.LeaseId, resumed.LeaseId);
        await using (var broker = new HistoricalIbClient(Limiter()))
        {
            await broker.ConnectAsync(resumed.Profile, Token);
            await new CollectionExecutor(backend, broker, checkpoint).ExecuteAsync(resumed, Token);
        }

        var item = await backend.QueueDetailAsync(job.Id, Token);
        Assert.Equal("COMPLETE", item.Status);
        // A completed job removes its checkpoint file.
        Assert.False(File.Exists(checkpoint));
        // Pages stored before the interruption are not fetched and stored again.
        Assert.All(stored, file => Assert.Equal(file.Value, File.GetLastWriteTimeUtc(file.Key)));
        var rows = Directory.GetFiles(store)
            .Select(file => JsonSerializer.Deserialize<CollectionBatch>(File.ReadAllText(file), CollectorApiClient.JsonOptions)!)
            .SelectMany(batch => batch.Rows.Select(row => (batch.ConId, batch.Stream, row.Timestamp))).ToArray();
        Assert.Equal(item.Records, rows.Length);
        // The stand-in's 24-hour regular session: every second once per tick stream, every fifth
        // second for bars, and nothing stored twice across the interruption.
        Assert.Equal(3 * (86400 + 86400 + 17280), rows.Distinct().Count());
        // Total equal to distinct means no row was stored twice.
        Assert.Equal(rows.Length, rows.Distinct().Count());
    }

    /// <summary>
    /// Each case gives the recent history, the fingerprint of the next request and the expected
    /// wait in seconds, where 0 means it may go now. Tick requests in the history do not hold back
    /// a tick request the way bar requests hold back a bar request.
    /// </summary>
    [Theory]
    [InlineData("bars:a@1", "bars:b", 1.1)]
    [InlineData("bars:a@5", "bars:a", 10)]
    [InlineData("ib:pacing-cooldown@60", "ticks:a", 540)]
    [InlineData("bars:a@540*45", "bars:b", 60.02)]
    [InlineData("ticks:a@540*45", "ticks:b", 0)]
    [InlineData("bars:a@601", "bars:a", 0)]
    public void RequestLimiterSpacesRepeatsCooldownsAndTheSmallBarBudget(string recent, string fingerprint, double seconds)
    {
        var now = DateTimeOffset.UtcNow;
        var requests = recent.Split(';').SelectMany(entry =>
        {
            var parts = entry.Split('@', '*');
            // An entry reads "fingerprint@secondsAgo*count". It becomes count reservations of
            // weight 1 at now minus secondsAgo, and count defaults to 1.
            return Enumerable.Repeat(new HistoricalReservation(now.AddSeconds(-double.Parse(parts[1])), 1, parts[0]),
                parts.Length > 2 ? int.Parse(parts[2]) : 1);
        }).ToArray();
        // Compared to three decimals, so a value like 60.02 must match to the millisecond.
        Assert.Equal(seconds, HistoricalRequestLimiter.RequiredDelay(requests, now, 1, fingerprint).TotalSeconds, 3);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task ConnectFailsWhenTheGatewayRefusesTheConnection(bool listening)
    {
        // Listening, the Gateway refuses a client id already in use (IB error 326); stopped, the
        // port refuses the socket.
        await using var holder = new HistoricalIbClient(Limiter());
        // The holder keeps the client id from Profile connected, so the second client with that
        // same id is the one refused.
        if (listening) await holder.ConnectAsync(Profile, Token);
        else _gateway.Stop();
        await using var client = new HistoricalIbClient(Limiter());
        var error = await Record.ExceptionAsync(() => client.ConnectAsync(Profile, Token));
        Assert.True(listening ? error is HistoricalIbException { Code: 326 } : error is SocketException, error?.ToString());
    }
}
