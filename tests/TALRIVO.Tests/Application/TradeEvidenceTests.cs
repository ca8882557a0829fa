using System.Net;
using System.Security.Cryptography;
using System.Text;
using TALRIVO.Application.Coordinators;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Xunit;

namespace TALRIVO.Tests.Application;

/// <summary>
/// Other operations: prints that form no price stay off the tape until a published trade record qualifies them.
/// </summary>
public sealed class TradeEvidenceTests
{
    /// <summary>
    /// The published record's executedAtUtc is 250 ms after this time.
    /// </summary>
    private static readonly DateTimeOffset At = new(2025, 1, 6, 15, 0, 1, TimeSpan.Zero);
    /// <summary>
    /// The published price of 12.5 matches neither observed print. The test checks that the
    /// evidence keeps 12.5 and the tape keeps the observed price.
    /// </summary>
    private const string Record = """{"tradeId":"T-1","venue":"EDGX","price":12.5,"size":200,"executedAtUtc":"2025-01-06T15:00:01.250Z","publisher":"Cboe","tradingSystem":"EDGX","flags":[]}""";

    /// <summary>
    /// The handler answers only the path /trades/T-1, and only with Record. Every other path gets
    /// 404, whatever the host.
    /// </summary>
    private sealed class Publisher : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(request.RequestUri!.AbsolutePath == "/trades/T-1"
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(Record) }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
    }

    /// <summary>
    /// Of the two prints at the same time, exactly one must land in other operations, or Single()
    /// throws.
    /// </summary>
    private static (InstrumentRuntimeCoordinator Runtime, TradePrint Observed) Observe()
    {
        var instrument = new ResolvedInstrument { ConId = 7, Symbol = "S7", DisplaySymbol = "S7", SecurityType = "STK", Exchange = "SMART", Currency = "USD" };
        var runtime = new InstrumentRuntimeCoordinator();
        runtime.EnsureInstrument(instrument, new QuotePreferences());
        runtime.ApplyTradePrint(new TradePrint { InstrumentKey = instrument.StableKey, TimestampUtc = At, Price = 12.49m, Size = 200, SpecialConditions = "I" });
        runtime.ApplyTradePrint(new TradePrint { InstrumentKey = instrument.StableKey, TimestampUtc = At, Price = 12.48m, Size = 100 });
        return (runtime, runtime.GetState(instrument.StableKey)!.OtherOperations.Single());
    }

    [Fact]
    public async Task A_confirmed_regular_trade_moves_from_other_operations_to_the_tape()
    {
        var (runtime, observed) = Observe();
        Assert.Equal(TradePriceEligibility.Unqualified, TradePricePolicy.Eligibility(observed));
        var verifier = new CboeTradeEvidenceVerifier(new HttpClient(new Publisher()), new Uri("http://127.0.0.1:5099/"));
        // This is the lowercase hex SHA-256 of Record's exact UTF-8 bytes. Any edit to Record
        // changes it.
        var sha = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(Record)));

        var evidence = await verifier.VerifyAsync(new TradeEvidenceImport
        {
            Observation = TradePricePolicy.OriginalIdentity(observed), SourceUrl = "/trades/T-1", ProviderTradeId = "T-1", Sha256 = sha
        }, observed, TestContext.Current.CancellationToken);
        // Applying the evidence moves the print from other operations onto the tape, where it sits
        // beside the print that was already there.
        runtime.ApplyTradeEvidence(observed, evidence);

        var state = runtime.GetState(observed.InstrumentKey)!;
        Assert.Empty(state.OtherOperations);
        // The prices are sorted because the test checks which prices are on the tape, not their
        // order.
        Assert.Equal([12.48m, 12.49m], state.Tape.Select(print => print.Price).Order());
        Assert.Equal(12.5m, state.Tape.Single(print => print.QualificationEvidence is not null).QualificationEvidence!.ReportedPrice);
    }

    /// <summary>
    /// The rows give a hash of "00", a trade id T-2 against a record for T-1, and a source on a
    /// host other than the verifier's base.
    /// </summary>
    [Theory]
    [InlineData("/trades/T-1", "T-1", "00")]
    [InlineData("/trades/T-1", "T-2", "")]
    [InlineData("http://example.invalid/trades/T-1", "T-1", "")]
    public async Task Evidence_that_does_not_match_its_record_or_origin_is_refused(string source, string tradeId, string sha)
    {
        var (_, observed) = Observe();
        var verifier = new CboeTradeEvidenceVerifier(new HttpClient(new Publisher()), new Uri("http://127.0.0.1:5099/"));
        await Assert.ThrowsAsync<InvalidDataException>(() => verifier.VerifyAsync(new TradeEvidenceImport
        {
            Observation = TradePricePolicy.OriginalIdentity(observed), SourceUrl = source, ProviderTradeId = tradeId, Sha256 = sha
        }, observed, TestContext.Current.CancellationToken));
    }
}
