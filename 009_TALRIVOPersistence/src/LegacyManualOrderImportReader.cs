/*
 * Reads up to five per-account Manual order amounts from a legacy SQLite PARAMETERS table and
 * returns them as a preview, along with the labels of amounts that fell back to defaults.
 * InspectAsync checks the account and path, then opens the file read-only and matches trimmed
 * parameter names. It rejects duplicate keys and an empty result, then parses each amount through
 * the local Amount helper, which records any missing keys.
 */
using System.Globalization;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Services;

namespace TALRIVO.Persistence;
public sealed record LegacyManualOrderImportPreview(
    string Account, LegacyManualOrderAmounts Amounts, IReadOnlyList<string> DefaultedFields);

// Reads only WinForms' documented PARAMETERS amounts for one connected account.
// The result is explicit staged data, never an implicit replacement of saved values.
public static class LegacyManualOrderImportReader
{
    public static async Task<LegacyManualOrderImportPreview> InspectAsync(
        string path, string account, CancellationToken cancellationToken = default)
    {
        // The account is embedded in the parameter names, so it must already be trimmed and at
        // most 128 characters long; an input such as " ACC1" is rejected rather than normalized.
        if (string.IsNullOrWhiteSpace(account) || account != account.Trim() || account.Length > 128)
            throw new ArgumentException("Choose an exact connected account before inspecting legacy settings.", nameof(account));
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            throw new FileNotFoundException("Choose an existing legacy db/Local.db file.", path);
        string[] names =
        [
            $"TRADING_STRATEGY_AUTOTRADE_{account}_SIZE",
            $"TRADING_STRATEGY_AUTOTRADE_{account}_STOP",
            $"TRADING_STRATEGY_AUTOTRADE_{account}_EXIT",
            $"TRADING_STRATEGY_FUTURETRENDFOLLOWING_{account}_STOP",
            $"TRADING_STRATEGY_FUTURETRENDFOLLOWING_{account}_EXIT",
        ];
        // With pooling off, the file handle is closed when the connection is disposed.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = Path.GetFullPath(path), Mode = SqliteOpenMode.ReadOnly,
            Pooling = false, DefaultTimeout = 10,
        };
        await using var connection = new SqliteConnection(builder.ToString());
        await connection.OpenAsync(cancellationToken);
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT parameter,value FROM PARAMETERS WHERE trim(parameter) IN ($size,$autoStop,$autoExit,$futureStop,$futureExit)
            """;
        // SQL parameter names pair by position with names, so their order must match the indexes
        // that Amount uses below.
        for (int i = 0; i < names.Length; i++)
            command.Parameters.AddWithValue(new[] { "$size", "$autoStop", "$autoExit", "$futureStop", "$futureExit" }[i], names[i]);
        var found = new Dictionary<string, string>(StringComparer.Ordinal);
        try
        {
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                // Keys are trimmed to match the SQL trim comparison, so two rows that trim to the
                // same name count as duplicates.
                string key = reader.GetString(0).Trim();
                // A NULL value becomes an empty string, which Amount then rejects as not a whole
                // number.
                string value = reader.IsDBNull(1) ? "" : reader.GetString(1);
                if (!found.TryAdd(key, value))
                    throw new InvalidDataException("The legacy database has duplicate Manual amount keys for this account.");
            }
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == 1)
        { throw new InvalidDataException("This file has no compatible WinForms PARAMETERS table.", ex); }
        if (found.Count == 0)
            throw new InvalidDataException(
                $"No saved AutoTrade or FutureTrendFollowing amounts were found for account {account}.");
        // Defaults align by index with names: size 100, AutoTrade stop 50 and exit 100,
        // FutureTrend stop 100 and exit 500.
        var defaults = new[] { 100m, 50m, 100m, 100m, 500m };
        var defaulted = new List<string>();
        var amounts = new LegacyManualOrderAmounts
        {
            AutoTradeSize = Amount(0, "AutoTrade size"), AutoTradeStop = Amount(1, "AutoTrade stop"),
            AutoTradeTarget = Amount(2, "AutoTrade exit"), FutureTrendStop = Amount(3, "FutureTrend stop"),
            FutureTrendTarget = Amount(4, "FutureTrend exit"),
        };
        return new LegacyManualOrderImportPreview(account, amounts, defaulted);
        decimal Amount(int index, string label)
        {
            // For example, if there is no FutureTrend exit row, this returns 500 and adds
            // "FutureTrend exit" to the defaulted list.
            if (!found.TryGetValue(names[index], out var text)) { defaulted.Add(label); return defaults[index]; }
            // NumberStyles.Integer refuses decimals and thousands separators, so "12.5" or "1,000"
            // throw, and "-5" parses but fails the range check.
            if (!decimal.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ||
                value < 0 || value > 100_000_000)
                throw new InvalidDataException($"The legacy {label} amount for {account} is not a supported whole number.");
            return value;
        }
    }
}
