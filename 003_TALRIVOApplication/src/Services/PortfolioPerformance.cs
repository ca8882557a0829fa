/*
 * Produces and checks Modified Dietz return evidence for one currency segment of a verified equity
 * report. CreateDeclaration fixes a declaration's window to the segment's first and last receipt
 * times. Build round-trips its inputs through JSON and hands them to Reconstruct. Reconstruct
 * re-verifies the equity, validates the declaration and its flows, recomputes every result and
 * fingerprints the inputs. ReadVerifiedAsync accepts a stored report only when it serializes
 * identically to its reconstruction.
 */
namespace TALRIVO.Application.Services;

using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Domain;

/// <summary>Integrity-bound Modified Dietz account-return evidence.</summary>
public static class PortfolioPerformance
{
    /// <summary>Starts a field-by-field declaration at the selected equity segment's observed boundaries.</summary>
    public static PortfolioFlowDeclaration CreateDeclaration(
        PortfolioEquityReport equity, string currency, int segment)
    {
        // Keeps the report's point order, so the first and last matches in that order become the
        // window boundaries.
        var evidence = equity.Points.Where(point =>
            point.Currency == currency && point.Segment == segment).ToArray();
        // Requiring the first receipt to come strictly before the last keeps the window duration
        // positive, which protects the later division by duration.
        if (evidence.Length < 2 || evidence[0].ValueReceivedAtUtc >= evidence[^1].ValueReceivedAtUtc)
        {
            throw new ArgumentException("Select a segment with at least two observations at distinct receipt times.");
        }
        return new PortfolioFlowDeclaration
        {
            Account = equity.Account,
            Connection = equity.Connection,
            SourceRecordingId = equity.SourceRecordingId,
            Currency = currency,
            Segment = segment,
            StartUtc = evidence[0].ValueReceivedAtUtc,
            EndUtc = evidence[^1].ValueReceivedAtUtc
        };
    }

    /// <summary>
    /// Builds a verified Modified Dietz return from recorded account values and
    /// user-declared complete external flows. Return is unavailable when the
    /// denominator or any observed value is not positive.
    /// </summary>
    public static PortfolioPerformanceReport Build(
        PortfolioEquityReport equity, PortfolioFlowDeclaration declaration,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        // The JSON round trip builds new objects from bytes, so Reconstruct sees the same shape a
        // report loaded from storage would have.
        var serialized = JsonSerializer.SerializeToUtf8Bytes(new PortfolioPerformanceReport
        {
            Equity = equity, Declaration = declaration
        });
        var unverified = JsonSerializer.Deserialize<PortfolioPerformanceReport>(serialized)!;
        return Reconstruct(unverified, token);
    }

    /// <summary>Reconstructs and compares a performance report without trusting an embedded equity payload.</summary>
    public static PortfolioPerformanceReport Reconstruct(
        PortfolioPerformanceReport input, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        // The only accepted Method is the default value a freshly constructed report carries.
        if (input.SchemaVersion != 1 || input.Method != new PortfolioPerformanceReport().Method)
        {
            throw new InvalidDataException("Unsupported account performance format.");
        }
        if (input.Equity is null || input.Declaration is null)
        {
            throw new InvalidDataException("Missing performance evidence.");
        }
        // The embedded equity is replaced by the verified result, and every later step reads the
        // verified copy.
        var equity = PortfolioEquityExport.Verify(input.Equity, token);
        var declaration = input.Declaration;
        if (declaration.Account != equity.Account || declaration.Connection != equity.Connection ||
            declaration.SourceRecordingId != equity.SourceRecordingId)
        {
            throw new InvalidDataException("Cash-flow declaration belongs to a different recorded account, connection or source.");
        }
        if (string.IsNullOrWhiteSpace(declaration.Currency) || declaration.Currency == "BASE")
        {
            throw new InvalidDataException("An explicit recorded currency is required; BASE cannot be converted or assumed.");
        }
        // Recomputing the boundaries from verified equity also guarantees at least two points
        // exist for the indexing below. For an unusable segment it throws ArgumentException rather
        // than InvalidDataException.
        var expected = CreateDeclaration(equity, declaration.Currency, declaration.Segment);
        if (declaration.StartUtc != expected.StartUtc || declaration.EndUtc != expected.EndUtc)
        {
            throw new InvalidDataException("Declared coverage must exactly match the selected segment's first and last receipt times.");
        }
        if (!declaration.CompleteExternalFlowsDeclared || string.IsNullOrWhiteSpace(declaration.EvidenceReference) ||
            declaration.EvidenceReference.Length > 2000)
        {
            throw new InvalidDataException("Declare complete external flows for this interval and identify the supporting evidence (up to 2000 characters).");
        }
        const int MaxFlows = 100_000;
        if (declaration.Flows is null || declaration.Flows.Count > MaxFlows)
        {
            throw new InvalidDataException($"Invalid cash-flow collection (maximum {MaxFlows}).");
        }
        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (var flow in declaration.Flows)
        {
            token.ThrowIfCancellationRequested();
            // Short-circuit order means ids.Add only runs after the null and length checks pass. A
            // second flow with the same ordinal ID fails the check.
            if (flow is null || string.IsNullOrWhiteSpace(flow.Id) || flow.Id.Length > 200 || !ids.Add(flow.Id) ||
                flow.Amount == 0 || string.IsNullOrWhiteSpace(flow.Reference) || flow.Reference.Length > 2000)
            {
                throw new InvalidDataException("Each flow needs a unique ID, nonzero signed amount and evidence reference.");
            }
            // The accepted window is (StartUtc, EndUtc], so a flow at EndUtc gets weight 0 and
            // flows just after the start approach weight 1.
            if (flow.EffectiveAtUtc <= declaration.StartUtc || flow.EffectiveAtUtc > declaration.EndUtc)
            {
                throw new InvalidDataException("Flows must occur strictly after the opening value and at or before the closing value.");
            }
        }
        var points = equity.Points.Where(point =>
            point.Currency == declaration.Currency && point.Segment == declaration.Segment).ToArray();
        var begin = points[0].Value;
        var end = points[^1].Value;
        var duration = declaration.EndUtc.UtcTicks - declaration.StartUtc.UtcTicks;
        var weighted = new List<PortfolioWeightedFlow>();
        decimal net = 0, weightedTotal = 0;
        // Sorting by time, then by ordinal ID, makes WeightedFlows independent of declaration
        // order, which the serialized comparison in ReadVerifiedAsync depends on.
        foreach (var flow in declaration.Flows.OrderBy(flow => flow.EffectiveAtUtc).ThenBy(flow => flow.Id, StringComparer.Ordinal))
        {
            token.ThrowIfCancellationRequested();
            // Casting to decimal before dividing avoids integer division. For a 10-day window, a
            // +100 flow on day 4 gets weight 0.6 and contribution 60.
            var weight = (decimal)(declaration.EndUtc.UtcTicks - flow.EffectiveAtUtc.UtcTicks) / duration;
            var contribution = weight * flow.Amount;
            weighted.Add(new PortfolioWeightedFlow(flow, weight, contribution));
            net += flow.Amount;
            weightedTotal += contribution;
        }
        // Continuing the example with begin 1000 and end 1200 gives change 1200 - 1000 - 100 = 100
        // and capital 1060, so the return is about 9.43%.
        var change = end - begin - net;
        var capital = begin + weightedTotal;
        // When this is false, EstimatedReturnPercent is null but the monetary figures are still
        // reported.
        var available = capital > 0 && points.All(point => point.Value > 0);
        // Only inputs are hashed, namely schema, method, the equity's own hash and the
        // declaration. Computed figures are checked by recomputation instead.
        var fingerprint = Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(new
        {
            input.SchemaVersion, input.Method, InputSha256 = equity.InputSha256, declaration
        })));
        token.ThrowIfCancellationRequested();
        // The copy keeps the input's other properties, while Status and Assumptions are reset to
        // this code's fixed text.
        return input with
        {
            Equity = equity, InputSha256 = fingerprint, BeginningValue = begin, EndingValue = end,
            NetExternalFlows = net, ChangeExcludingDeclaredFlows = change, WeightedCapital = capital,
            EstimatedReturnPercent = available ? change / capital * 100m : null,
            WeightedFlows = weighted,
            Status = available
                ? "Estimated period return using declared complete external flows; no independent reconciliation."
                : "Return unavailable: weighted capital and every observed account value must be positive. Monetary change is retained.",
            Assumptions = new PortfolioPerformanceReport().Assumptions
        };
    }

    /// <summary>
    /// Any edited figure, fingerprint, status or assumption text in the stream causes rejection. On
    /// success the caller gets the rebuilt report.
    /// </summary>
    public static async Task<PortfolioPerformanceReport> ReadVerifiedAsync(Stream stream, CancellationToken token = default)
    {
        var input = await JsonSerializer.DeserializeAsync<PortfolioPerformanceReport>(stream, PortfolioEquityExport.JsonOptions, token)
            ?? throw new InvalidDataException("Missing account performance report.");
        var rebuilt = Reconstruct(input, token);
        // Both sides are serialized with default options and compared as exact strings.
        if (JsonSerializer.Serialize(input) != JsonSerializer.Serialize(rebuilt))
        {
            throw new InvalidDataException("Performance evidence fingerprint or calculated results differ from reconstruction.");
        }
        return rebuilt;
    }
}
