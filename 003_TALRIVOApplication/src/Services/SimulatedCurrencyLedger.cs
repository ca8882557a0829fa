/*
 * Keeps per-currency cash, realized gross profit and fees for a simulated account, seeded with the
 * initial cash in the account currency. Book posts each trade to its native currency, and NetSince
 * compares realized net against a CaptureRealizedNet snapshot. Value combines the balances with
 * position snapshots and converts each currency through the recorded FX rates. A failed conversion
 * or a stale mark makes the affected totals null and adds an issue text; it does not throw.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>Instrument-native currency ledgers; balances convert at recorded FX rates when valued.</summary>
public sealed class SimulatedCurrencyLedger
{
    /// <summary>
    /// Running totals for one native currency: Cash already nets out fees, while RealizedGross and
    /// Fees stay separate so that realized net can be derived.
    /// </summary>
    private sealed class Balance
    {
        public decimal Cash;
        public decimal RealizedGross;
        public decimal Fees;
    }
    private readonly string _accountCurrency;
    private readonly decimal _initialCash;
    private readonly RecordedFxRates _rates;
    private readonly Dictionary<string, Balance> _balances = new(StringComparer.OrdinalIgnoreCase);
    public SimulatedCurrencyLedger(string accountCurrency, decimal initialCash, RecordedFxRates rates)
    {
        _accountCurrency = accountCurrency;
        _initialCash = initialCash;
        _rates = rates;
        Reset();
    }
    public void Reset()
    {
        _balances.Clear();
        // Every other currency starts absent and appears only when Book first posts to it.
        _balances[_accountCurrency] = new Balance { Cash = _initialCash };
    }
    public void Book(string currency, decimal cashChange, decimal realizedGross, decimal fee)
    {
        if (!_balances.TryGetValue(currency, out var balance))
        {
            _balances[currency] = balance = new();
        }
        // For example, cashChange 100 with fee 2 adds 98 to Cash, and realized net later reads
        // RealizedGross minus Fees.
        balance.Cash += cashChange - fee; balance.RealizedGross += realizedGross; balance.Fees += fee;
    }
    public IReadOnlyDictionary<string, decimal> CaptureRealizedNet() =>
        _balances.ToDictionary(pair => pair.Key,
            pair => pair.Value.RealizedGross - pair.Value.Fees, StringComparer.OrdinalIgnoreCase);
    public decimal? NetSince(IReadOnlyDictionary<string, decimal> baseline, DateTimeOffset now)
    {
        decimal total = 0m;
        foreach (var pair in _balances)
        {
            // A currency missing from the baseline counts from zero; for example, a current EUR
            // net of 25 against a baseline of 10 contributes 15.
            decimal delta = pair.Value.RealizedGross - pair.Value.Fees - baseline.GetValueOrDefault(pair.Key);
            if (!_rates.TryConvert(delta, pair.Key, _accountCurrency, now, out var converted, out _))
            {
                // One unconvertible currency voids the whole sum rather than returning a partial
                // total.
                return null;
            }
            total += converted;
        }
        return total;
    }
    public SimulatedAccountValuation Value(DateTimeOffset now, string? positionCurrency, decimal unrealized,
        decimal assetValue, bool markFresh)
    {
        // Wraps the totals in a placeholder snapshot that carries only currency, amounts and
        // freshness; a null currency means no positions.
        var positions = positionCurrency is not null ? new[]
        {
            new SimulatedPositionSnapshot("", "", positionCurrency, "", 0, 0, 0, 0, unrealized,
            assetValue, null, null, markFresh)
        } : Array.Empty<SimulatedPositionSnapshot>();
        return Value(now, positions);
    }

    public SimulatedAccountValuation Value(DateTimeOffset now, IReadOnlyList<SimulatedPositionSnapshot> positions)
    {
        var balances = new List<SimulatedCurrencyBalance>();
        var issues = new HashSet<string>(StringComparer.Ordinal);
        decimal? propertyLiquidation = 0m, realizedTotal = 0m, feeTotal = 0m;
        // Ordinal ordering keeps the balance list deterministic, whatever order the dictionary
        // holds.
        foreach (var pair in _balances.OrderBy(pair => pair.Key, StringComparer.Ordinal))
        {
            string currency = pair.Key; var balance = pair.Value;
            var currencyPositions = positions
                .Where(position => currency.Equals(position.Currency, StringComparison.OrdinalIgnoreCase))
                .ToArray();
            decimal currencyAsset = currencyPositions.Sum(position => position.NativeAssetValue);
            decimal currencyUnrealized = currencyPositions.Sum(position => position.NativeUnrealized);
            // The conversion runs even after a total has gone null, so each missing rate is still
            // reported.
            var propertyInNative = Convert(balance.Cash + currencyAsset, currency, now, issues, out var propertyEvidence);
            if (currencyPositions.Any(position => !position.MarkFresh))
            {
                propertyInNative = null; issues.Add($"Position mark unavailable or stale: {currency}.");
            }
            // Totals are sticky-null: once any currency fails, the account-level value stays null.
            propertyLiquidation = propertyLiquidation is not null && propertyInNative is not null
                ? propertyLiquidation.Value + propertyInNative.Value : null;
            var realizedInNative = Convert(balance.RealizedGross - balance.Fees, currency, now, issues,
                out var _);
            realizedTotal = realizedTotal is not null && realizedInNative is not null
                ? realizedTotal.Value + realizedInNative.Value : null;
            // Fees are converted as a negative amount and then subtracted, so with a rate of 1,
            // fees of 3 add 3 to feeTotal.
            var feesInNative = Convert(-balance.Fees, currency, now, issues, out var _);
            feeTotal = feeTotal is not null && feesInNative is not null
                ? feeTotal.Value - feesInNative.Value : null;
            balances.Add(new SimulatedCurrencyBalance(currency, balance.Cash, balance.RealizedGross,
            balance.Fees, currencyUnrealized, currencyAsset, propertyInNative, propertyEvidence));
        }
        // Lifted arithmetic propagates null; for example, initial cash 1000 and liquidation 1050
        // give a profit of 50, and realized net 30 leaves a difference of 20.
        decimal? profit = propertyLiquidation - _initialCash;
        var propertyRealizationDifference = profit is null || realizedTotal is null
            ? null : (decimal?)(profit.Value - realizedTotal.Value);
        return new SimulatedAccountValuation(now, _accountCurrency, propertyLiquidation, realizedTotal,
        propertyRealizationDifference, feeTotal, balances, issues.OrderBy(x => x, StringComparer.Ordinal).ToArray());
    }
    private decimal? Convert(decimal amount, string currency, DateTimeOffset now,
        ISet<string> issues, out FxConversionEvidence? evidence)
    {
        if (_rates.TryConvert(amount, currency, _accountCurrency, now, out var converted, out evidence))
        {
            return converted;
        }
        // Issues are a set, so repeated failures for one currency produce one message.
        issues.Add($"Missing or stale recorded FX rate: {currency} → {_accountCurrency}.");
        return null;
    }
}
