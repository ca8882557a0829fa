/*
 * Works out the lowest schema version a JSON trading payload needs by searching it recursively for
 * marker properties or Method strings, then raises the stored version to match. RequiredVersion
 * checks the markers from highest to lowest: amendment-risk markers give 20, stop-risk markers
 * give 19, combined markers give 18, and otherwise PayloadVersion gives 17, 15 or 0. Before
 * returning 20 or 19 it runs the embedded validators on the whole document. UpgradeAsync writes
 * the result through the caller's connection and transaction.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;
using System.Text.Json;

namespace TALRIVO.Persistence;

internal static class TradingComponentFormat
{
    /// <summary>
    /// Searches the whole tree. Arrays match if any element matches, objects match on a non-null
    /// OcaTarget at any depth, and scalars never match.
    /// </summary>
    internal static bool OcaRequired(JsonElement value)
        => value.ValueKind == JsonValueKind.Array
            ? value.EnumerateArray().Any(OcaRequired)
            : value.ValueKind == JsonValueKind.Object &&
                (value.EnumerateObject().Any(p =>
                    (p.NameEquals("OcaTarget") && p.Value.ValueKind != JsonValueKind.Null) || OcaRequired(p.Value)));

    /// <summary>
    /// The Method comparison is exact and case-sensitive, so only the literal string
    /// "committed-combined-account-priority-v4" counts.
    /// </summary>
    internal static bool CombinedRequired(JsonElement value)
        => value.ValueKind == JsonValueKind.Array ? value.EnumerateArray().Any(CombinedRequired) :
            value.ValueKind == JsonValueKind.Object && value.EnumerateObject().Any(p =>
                ((p.NameEquals("CombinedBatch") || p.NameEquals("CombinedMember")) && p.Value.ValueKind != JsonValueKind.Null) ||
                (p.NameEquals("Method") && p.Value.ValueKind == JsonValueKind.String && p.Value.GetString() == "committed-combined-account-priority-v4") ||
                CombinedRequired(p.Value));

    /// <summary>
    /// An object matches as a schema-4 envelope when Schema is an integer equal to 4 and both
    /// Configuration and Method exist, even if they are null. A Schema of 4.5 fails TryGetInt32 and
    /// so does not match this way. Otherwise a non-null stop-risk property anywhere below it
    /// matches.
    /// </summary>
    internal static bool AccountStopRiskRequired(JsonElement value)
        => value.ValueKind == JsonValueKind.Array ? value.EnumerateArray().Any(AccountStopRiskRequired) :
            value.ValueKind == JsonValueKind.Object && ((value.TryGetProperty("Schema", out var schema) && schema.ValueKind == JsonValueKind.Number && schema.TryGetInt32(out var sv) && sv == 4 &&
                value.TryGetProperty("Configuration", out _) && value.TryGetProperty("Method", out _)) || value.EnumerateObject().Any(p =>
                ((p.NameEquals("MaxAccountStopRisk") || p.NameEquals("AccountStopRisk")) && p.Value.ValueKind != JsonValueKind.Null) ||
                AccountStopRiskRequired(p.Value)));

    internal static bool AmendmentRiskRequired(JsonElement value)
        => value.ValueKind == JsonValueKind.Array ? value.EnumerateArray().Any(AmendmentRiskRequired) :
            value.ValueKind == JsonValueKind.Object && value.EnumerateObject().Any(p =>
                ((p.NameEquals("AmendmentRiskCheck") || p.NameEquals("AmendmentRiskChecks")) && p.Value.ValueKind != JsonValueKind.Null) ||
                AmendmentRiskRequired(p.Value));

    /// <summary>
    /// The order of checks decides the result. A payload carrying both amendment and stop-risk
    /// markers gets 20, after both validators run. Malformed JSON makes Parse throw, which reaches
    /// both callers.
    /// </summary>
    private static int RequiredVersion(string payload)
    {
        using var json = JsonDocument.Parse(payload);
        if (AmendmentRiskRequired(json.RootElement))
        {
            OrderAmendmentRiskCheckValidator.ValidateEmbedded(json.RootElement);
            AccountStopRiskContract.ValidateEmbedded(json.RootElement);
            return 20;
        }

        if (AccountStopRiskRequired(json.RootElement))
        {
            AccountStopRiskContract.ValidateEmbedded(json.RootElement);
            return 19;
        }

        return CombinedRequired(json.RootElement) ? 18 :
            PayloadVersion(json.RootElement);
    }

    /// <summary>
    /// A payload with no recognised marker yields 0, so this returns false.
    /// </summary>
    internal static bool Required(string payload) => RequiredVersion(payload) > 0;

    internal static async Task UpgradeAsync(SqliteConnection connection, SqliteTransaction transaction, string payload, CancellationToken token)
    {
        var version = RequiredVersion(payload);
        // Version 0 means nothing to upgrade, so no SQL runs.
        if (version == 0) return;
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // The WHERE clause only raises the version. For example, a stored 19 with a payload
        // needing 18 stays at 19.
        command.CommandText = "UPDATE trading_info SET version=$version WHERE version<$version";
        command.Parameters.AddWithValue("$version", version);
        await command.ExecuteNonQueryAsync(token);
    }

    /// <summary>
    /// Returns the highest version found: 17 for any non-null OcaTarget, 15 for an object-valued
    /// Components or QuoteComponents or the freshness-v3 Method, and otherwise 0. It stops early at
    /// 17 because nothing here ranks higher.
    /// </summary>
    internal static int PayloadVersion(JsonElement element)
    {
        var version = 0;
        if (element.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in element.EnumerateArray())
            {
                version = Math.Max(version, PayloadVersion(item));
                if (version == 17) return version;
            }
        }
        else if (element.ValueKind == JsonValueKind.Object)
        {
            foreach (var property in element.EnumerateObject())
            {
                if (property.NameEquals("OcaTarget") && property.Value.ValueKind != JsonValueKind.Null) return 17;
                if (((property.NameEquals("Components") || property.NameEquals("QuoteComponents")) && property.Value.ValueKind == JsonValueKind.Object) ||
                    (property.NameEquals("Method") && property.Value.ValueKind == JsonValueKind.String &&
                        property.Value.GetString() == "committed-signal-component-freshness-v3"))
                    version = Math.Max(version, 15);
                // This still recurses after a 15 match, so an OcaTarget nested inside Components
                // raises the result to 17.
                version = Math.Max(version, PayloadVersion(property.Value));
                if (version == 17) return version;
            }
        }

        return version;
    }
}
