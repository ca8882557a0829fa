/*
 * Checks stored strategy profiles and fingerprints their settings. Names are trimmed,
 * NFC-normalized and limited in length. Settings are hashed as uppercase hex SHA-256 of their
 * default JSON serialization. A profile passes only when its identity fields, its settings limits
 * and that stored hash all agree. Settings validation ends by constructing an observation engine,
 * so anything the engine constructor rejects also fails here.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class StrategyProfileContract
{
    public static string Name(string? name)
    {
        // A null name becomes empty and then fails the length check. For example, "  ab  " returns
        // "ab".
        var value = (name ?? "").Trim().Normalize(NormalizationForm.FormC);
        if (value.Length is < 1 or > 80 || value.Any(char.IsControl)) throw new ArgumentException("Use a profile name of 1–80 characters without control characters.");
        return value;
    }
    public static string Sha256(StrategyProfileSettings settings)
        => Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(settings)));
    public static string Method(StrategyProfileSettings settings)
        => settings.Signals.Strategy == BacktestStrategy.CombinedAccountPriority
            ? "committed-combined-account-priority-v4"
            : "committed-signal-component-freshness-v3";
    public static StrategyProfileSettings Capture(StrategyObservationConfiguration configuration)
        => new(configuration.StrategyLabel, configuration.Signals, configuration.Risk) { CombinedLabels = configuration.CombinedLabels };
    public static void Validate(StrategyProfile profile)
    {
        // Comparing a name with its normalized form rejects names stored with surrounding spaces.
        // A null name throws ArgumentException from Name, not InvalidDataException.
        if (profile.Id == Guid.Empty || profile.Name != Name(profile.Name) || profile.Revision <= 0
            || profile.UpdatedUtc == default || profile.Settings is null) throw new InvalidDataException("Invalid strategy profile identity or revision.");
        Validate(profile.Settings);
        if (profile.SettingsSha256 != Sha256(profile.Settings)) throw new InvalidDataException("Strategy profile settings differ from their fingerprint.");
    }
    public static void Validate(StrategyProfileSettings settings)
    {
        var signals = settings?.Signals; var risk = settings?.Risk;
        if (signals is null || risk is null || signals.AutoTrade is null || signals.AutoTrade.EnabledInstrumentKeys is null
            || signals.AutoTrade.EnabledInstrumentKeys.Length > 2000
            || signals.AutoTrade.EnabledInstrumentKeys.Any(k => string.IsNullOrWhiteSpace(k) || k.Length > 160)
            || signals.AutoTrade.EnabledInstrumentKeys.Distinct(StringComparer.OrdinalIgnoreCase).Count() != signals.AutoTrade.EnabledInstrumentKeys.Length
            || string.IsNullOrWhiteSpace(risk.Currency) || risk.Currency.Length != 3 || risk.Currency.Any(c => c is < 'A' or > 'Z')
            || risk.MaxOrderNotional <= 0 || risk.MaxAccountGrossNotional <= 0 || risk.MaxStopRisk <= 0
            || risk.MaxAccountStopRisk is <= 0 || risk.MaxDailyLoss <= 0 || risk.MaxPositionSlots is < 1 or > 1000
            || risk.MinimumAvailableFunds < 0 || risk.EstimatedFeePerUnitPerSide < 0 || risk.MaxEntryDistancePercent <= 0
            || risk.MaxQuoteAge <= TimeSpan.Zero || risk.MaxAccountAge <= TimeSpan.Zero)
            throw new ArgumentException("Invalid strategy profile settings or risk limits.");
        // The engine is discarded and built only so its constructor checks run, using a fixed
        // validation connection identity.
        _ = new StrategyObservationEngine(settings!.Bind("profile-validation", new BrokerConnectionIdentity("validation", 1, 0, DateTimeOffset.UnixEpoch)), Method(settings), null);
    }
}
