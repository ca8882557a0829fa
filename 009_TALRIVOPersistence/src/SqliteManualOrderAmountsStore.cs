/*
 * Stores each account's Manual amounts as a JSON payload in the manual_order_amounts table of the
 * journal's SQLite database. LoadAsync returns null when the table or the account's row does not
 * exist. SaveAsync creates the table on demand and upserts the row inside a transaction, while
 * holding the journal's Capture scope. Both methods validate the account name and the five
 * amounts.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using Microsoft.Data.Sqlite;
using System.Text.Json;

namespace TALRIVO.Persistence;

/// <summary>Exact 12-decimal Manual amount authority per trading account.</summary>
public sealed class SqliteManualOrderAmountsStore(SqliteTradingStore journal) : IManualOrderAmountsStore
{
    public async Task<LegacyManualOrderAmounts?> LoadAsync(string account, CancellationToken cancellationToken = default)
    {
        ValidateAccount(account);
        await using var connection = await journal.OpenAsync(cancellationToken);
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT count(*) FROM sqlite_master
            WHERE type='table' AND name='manual_order_amounts'
            """;
        // The table exists only after a first save, so LoadAsync checks for it before querying.
        var present = Convert.ToInt64(await command.ExecuteScalarAsync(cancellationToken));
        if (present == 0) return null;

        command.CommandText = "SELECT payload FROM manual_order_amounts WHERE account=$account";
        command.Parameters.AddWithValue("$account", account);
        // A missing row gives a null scalar, which is treated the same as an absent table.
        var payload = (string?)await command.ExecuteScalarAsync(cancellationToken);
        if (payload is null) return null;
        // A stored JSON literal null deserializes to null and is reported as invalid data.
        var amounts = JsonSerializer.Deserialize<LegacyManualOrderAmounts>(payload)
                      ?? throw new InvalidDataException("Saved Manual amounts are missing.");
        // Loaded values pass the same range check as saves, so an out-of-range stored payload
        // throws instead of being returned.
        ValidateAmounts(amounts);
        return amounts;
    }

    public async Task SaveAsync(
        string account,
        LegacyManualOrderAmounts amounts,
        CancellationToken cancellationToken = default)
    {
        ValidateAccount(account);
        ValidateAmounts(amounts);
        // The Capture scope is entered before the connection opens. Committed is called only after
        // the transaction commits, so an exception before that point never reports it.
        using var write = await journal.Capture.EnterAsync(cancellationToken);
        await using var connection = await journal.OpenAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS manual_order_amounts(
                account TEXT NOT NULL PRIMARY KEY,
                payload TEXT NOT NULL
            );
            INSERT INTO manual_order_amounts(account,payload) VALUES($account,$payload)
            ON CONFLICT(account) DO UPDATE SET payload=excluded.payload;
            """;
        command.Parameters.AddWithValue("$account", account);
        command.Parameters.AddWithValue("$payload", JsonSerializer.Serialize(amounts));
        await command.ExecuteNonQueryAsync(cancellationToken);
        transaction.Commit();
        write.Committed();
    }

    private static void ValidateAccount(string account)
    {
        // The account must be non-blank, have no leading or trailing whitespace and be at most 128
        // characters; for example, " acct" is rejected.
        if (string.IsNullOrWhiteSpace(account) || account != account.Trim() || account.Length > 128)
            throw new ArgumentException("Choose a connected account before saving Manual amounts.", nameof(account));
    }

    private static void ValidateAmounts(LegacyManualOrderAmounts amounts)
    {
        ArgumentNullException.ThrowIfNull(amounts);
        // Only these five values are checked, each against an inclusive range of 0 to 100,000,000.
        // For example, -0.01 is rejected, while 0 and 100,000,000 pass.
        if (new[]
            {
                amounts.AutoTradeSize, amounts.AutoTradeStop, amounts.AutoTradeTarget,
                amounts.FutureTrendStop, amounts.FutureTrendTarget
            }.Any(value => value < 0m || value > 100_000_000m))
            throw new ArgumentOutOfRangeException(nameof(amounts), "Manual amounts must be between 0 and 100,000,000.");
    }
}
