/*
 * Keeps order amendment intents as JSON payloads in the SQLite table order_amendments, next to an
 * integer state column that SQL can filter on. CreateAsync and TransitionAsync each run under the
 * journal's capture gate. Each works inside one transaction that writes the amendment row and
 * appends a matching trading event, so the row and its event commit together. Creation first
 * refuses to proceed while other pending work exists for the same account. A transition is a
 * compare-and-set on the stored state. The reads open their own connection with no gate or
 * transaction.
 */
using System.Data.Common;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;
using System.Text.Json;

namespace TALRIVO.Persistence;

/// <summary>Durable amendment ledger kept additively on the broker journal.</summary>
public sealed class SqliteOrderAmendmentStore(SqliteTradingStore journal) : IOrderAmendmentStore {
	SqliteTradingStore _journal = journal;

	async Task<SqliteConnection> OpenAsync(CancellationToken token) {
		// Opening is delegated to an order intent store built over the same journal, so both
		// stores share its connection setup.
		var connection = await new SqliteOrderIntentStore(_journal).OpenAsync(token);
		try { await using var command = connection.CreateCommand();
			// Only rows at version 1 to 4 are raised to 5, and higher values are left alone, so
			// repeating this on every open changes nothing after the first time.
			command.CommandText = "UPDATE trading_info SET version=5 WHERE version IN (1,2,3,4)";
			await command.ExecuteNonQueryAsync(token);
			// If the version update throws, the connection is disposed before rethrowing, so a
			// caller never receives a half-prepared connection.
			return connection; }
		catch { await connection.DisposeAsync(); throw; }
	}

	public async Task CreateAsync(OrderAmendmentIntent intent, CancellationToken cancellationToken = default) {
		// Validation and the identity checks run before the try block, so their exceptions skip
		// write.Failed. The amendment must be in the Prepared state, have a non-blank id and carry
		// a PermanentId above zero.
		using var write = await _journal.Capture.EnterAsync(cancellationToken); OrderAmendmentContract.Validate(intent); if (intent.State != OrderAmendmentState.Prepared || string.IsNullOrWhiteSpace(intent.Id) || intent.Plan?.Target?.Order is not { PermanentId: > 0 } order || !OrderCancellationContract.OwnsTarget(OrderAmendmentContract.Baseline(intent.Plan))) throw new ArgumentException("Only a prepared amendment with an exact permanent order identity can be created."); try { var connection = await OpenAsync(cancellationToken); try { using var transaction = connection.BeginTransaction(); using var command = connection.CreateCommand(); command.Transaction = transaction;
				// The supplied stop must match, as serialized JSON, a stored protection row in
				// state 4. A missing row yields null and also fails. Its revision must be exactly
				// one above the highest recorded for that stop: recorded revisions 1 and 2 give
				// max 2, so the intent must carry 3, and with none recorded COALESCE gives 0, so
				// the first must be 1.
				if(intent.Plan.ReplacementStop is { } source){command.CommandText="SELECT payload FROM order_protections WHERE id=$source AND state=4";command.Parameters.AddWithValue("$source",source.Id);var payload=await command.ExecuteScalarAsync(cancellationToken) as string;if(payload!=System.Text.Json.JsonSerializer.Serialize(source))throw new InvalidOperationException("Reload the exact persisted replacement stop before amending it.");command.CommandText="SELECT COALESCE(MAX(json_extract(payload,'$.Plan.ReplacementRevision')),0) FROM order_amendments WHERE json_extract(payload,'$.Plan.ReplacementStop.Id')=$source";if(Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken))+1!=intent.Plan.ReplacementRevision)throw new InvalidOperationException("Replacement-stop revision changed concurrently. Review again.");command.Parameters.Clear();}
				// Any intent on the account in state 0, or in states 1 to 3 other than the
				// amendment's parent, blocks creation. The parent is excluded so it doesn't block
				// its own amendment.
				command.CommandText = "SELECT COUNT(*) FROM order_intents WHERE account=$account AND (state=0 OR (state IN (1,2,3) AND id<>$parent))";
				command.Parameters.AddWithValue("$account", order.Account); command.Parameters.AddWithValue("$parent", intent.Plan.ParentIntentId); if (Convert.ToInt64(await command.ExecuteScalarAsync(cancellationToken)) > 0) throw new InvalidOperationException("Resolve or discard the other pending entry before preparing an amendment.");
				command.Parameters.Clear(); command.CommandText = "SELECT COUNT(*) FROM order_cancellations WHERE account=$account AND state IN (0,1,2,3)";
				command.Parameters.AddWithValue("$account", order.Account); if (Convert.ToInt64(await command.ExecuteScalarAsync(cancellationToken)) > 0) throw new InvalidOperationException("Resolve the pending cancellation before amending.");
				// Both subqueries are summed, so a single pending liquidation or protection in
				// states 0 to 3 is enough to refuse. A replacement stop accepted above sits in
				// state 4 and is not counted here.
				command.Parameters.Clear(); command.CommandText = "SELECT (SELECT COUNT(*) FROM order_liquidations WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_protections WHERE account=$account AND state IN (0,1,2,3))";
				command.Parameters.AddWithValue("$account", order.Account); if (Convert.ToInt64(await command.ExecuteScalarAsync(cancellationToken)) > 0) throw new InvalidOperationException("Resolve or discard the pending liquidation or replacement stop first.");
				// Parameters were cleared first because Bind adds $account again.
				command.Parameters.Clear(); command.CommandText = "INSERT INTO order_amendments(id,account,state,payload) VALUES($id,$account,$state,$payload)"; Bind(command, intent);
				// SQLite result code 19 is a constraint violation, which this store reports as an
				// existing unresolved amendment for the account.
				try { await command.ExecuteNonQueryAsync(cancellationToken); } catch (SqliteException error) when (error.SqliteErrorCode == 19) { throw new InvalidOperationException("This account already has a prepared or unresolved amendment. Reconcile or discard it first.", error); }
				// The event goes into the same transaction, and the capture is marked committed
				// only after Commit. If anything throws before that, the transaction is disposed
				// uncommitted and its writes are rolled back.
				await AppendEvent(connection, transaction, intent, cancellationToken); transaction.Commit(); write.Committed(); } finally { if (connection is not null) await connection.DisposeAsync(); } } catch(Exception error){write.Failed(error);throw;} }

	public async Task TransitionAsync(OrderAmendmentIntent intent, OrderAmendmentState expectedState, CancellationToken cancellationToken = default) {
		// The state change is checked against the transition table before any database work, using
		// the state the caller expects to replace.
		using var write = await _journal.Capture.EnterAsync(cancellationToken); OrderAmendmentContract.Validate(intent); if (!Allowed(expectedState, intent.State)) throw new InvalidOperationException("Invalid amendment state transition."); try { var connection = await OpenAsync(cancellationToken); try { using var transaction = connection.BeginTransaction(); using var command = connection.CreateCommand(); command.Transaction = transaction;
				command.CommandText = "SELECT payload FROM order_amendments WHERE id=$id AND state=$expected"; command.Parameters.AddWithValue("$id", intent.Id); command.Parameters.AddWithValue("$expected", (int)expectedState);
				// No row means the id is unknown or its state already moved past expectedState.
				var current = await command.ExecuteScalarAsync(cancellationToken) as string ?? throw new InvalidOperationException("The amendment changed in another operation. Reload it.");
				// Plan and CreatedAtUtc may never change. Once past Prepared, the claim time and
				// paper confirmation recorded at the claim are frozen too. All comparisons use
				// serialized JSON.
				var durable = JsonSerializer.Deserialize<OrderAmendmentIntent>(current)!; if (JsonSerializer.Serialize(durable.Plan) != JsonSerializer.Serialize(intent.Plan) || durable.CreatedAtUtc != intent.CreatedAtUtc || (expectedState != OrderAmendmentState.Prepared && (durable.TransmissionClaimedAtUtc != intent.TransmissionClaimedAtUtc || JsonSerializer.Serialize(durable.PaperConfirmation) != JsonSerializer.Serialize(intent.PaperConfirmation)))) throw new InvalidOperationException("The reviewed amendment and transmission evidence are immutable.");
				command.Parameters.Clear();
				// The update repeats the state predicate, so a writer that changed the row after
				// the read above makes it match nothing.
				command.CommandText = "UPDATE order_amendments SET state=$state,payload=$payload WHERE id=$id AND state=$expected"; Bind(command, intent); command.Parameters.AddWithValue("$expected", (int)expectedState);
				// Exactly one row must change, and zero means another transition won.
				if (await command.ExecuteNonQueryAsync(cancellationToken) != 1) throw new InvalidOperationException("Concurrent amendment transition.");
				await AppendEvent(connection, transaction, intent, cancellationToken); transaction.Commit(); write.Committed(); } finally { if (connection is not null) await connection.DisposeAsync(); } } catch(Exception error){write.Failed(error);throw;} }

	public async Task<OrderAmendmentIntent?> GetAsync(string id, CancellationToken cancellationToken = default) {
		// A missing id makes ExecuteScalarAsync return no string, so the method returns null
		// instead of throwing.
		var connection = await OpenAsync(cancellationToken); try { await using var command = connection.CreateCommand(); command.CommandText = "SELECT payload FROM order_amendments WHERE id=$id"; command.Parameters.AddWithValue("$id", id);
			return await command.ExecuteScalarAsync(cancellationToken) is string json ? JsonSerializer.Deserialize<OrderAmendmentIntent>(json) : null; } finally { if (connection is not null) await connection.DisposeAsync(); } }

	public async Task<IReadOnlyList<OrderAmendmentIntent>> ListAsync(CancellationToken cancellationToken = default) {
		// Rows are listed in descending rowid order.
		var connection = await OpenAsync(cancellationToken); try { await using var command = connection.CreateCommand(); command.CommandText = "SELECT payload FROM order_amendments ORDER BY rowid DESC"; var result = new List<OrderAmendmentIntent>();
			await using var reader = await command.ExecuteReaderAsync(cancellationToken); while (await reader.ReadAsync(cancellationToken)) result.Add(JsonSerializer.Deserialize<OrderAmendmentIntent>(reader.GetString(0))!); return result; } finally { if (connection is not null) await connection.DisposeAsync(); } }

	static void Bind(SqliteCommand command, OrderAmendmentIntent intent) {
		// The state is stored both as this integer column and inside the payload. The account
		// comes from the plan's target order.
		command.Parameters.AddWithValue("$id", intent.Id); command.Parameters.AddWithValue("$account", intent.Plan.Target.Order.Account); command.Parameters.AddWithValue("$state", (int)intent.State); command.Parameters.AddWithValue("$payload", JsonSerializer.Serialize(intent)); }

	async Task AppendEvent(SqliteConnection connection, SqliteTransaction transaction, OrderAmendmentIntent intent, CancellationToken token) {
		// The event time is the amendment's UpdatedAtUtc, and its generation is the amendment id
		// with an "amend:" prefix.
		var item = new TradingEvent { Kind = TradingEventKind.OrderAmendmentChanged, Account = intent.Plan.Target.Order.Account, Connection = intent.Plan.Connection.Key, Generation = "amend:" + intent.Id, ReceivedAtUtc = intent.UpdatedAtUtc, Amendment = intent };
		// When a replacement stop is present, the same batch first raises the info version to 9
		// from any of 1 to 8, then inserts the event.
		await using var command = connection.CreateCommand(); command.Transaction = transaction; command.CommandText = (intent.Plan.ReplacementStop is null ? string.Empty : "UPDATE trading_info SET version=9 WHERE version IN (1,2,3,4,5,6,7,8); ") + "INSERT INTO trading_events(id,account,payload,capture_segment) VALUES($id,$account,$payload,$segment)"; var json = BusinessJournalPayload.Serialize(item);
		// The capture hook sees the connection, transaction and event time before the insert
		// executes.
		await _journal.Capture.BeforeAppendAsync(connection, transaction, item.ReceivedAtUtc, token); command.Parameters.AddWithValue("$id", item.Id); command.Parameters.AddWithValue("$account", item.Account);
		// The format upgrade receives the already serialized payload inside the open transaction,
		// before the row is written.
		await TradingComponentFormat.UpgradeAsync(connection, transaction, json, token);
		// A null capture segment is stored as SQL NULL through DBNull.
		command.Parameters.AddWithValue("$segment", (object?)_journal.Capture.Segment ?? System.DBNull.Value); command.Parameters.AddWithValue("$payload", json);
		await command.ExecuteNonQueryAsync(token); }

	/// <summary>
	/// Prepared can go to TransmissionClaimed or Discarded. TransmissionClaimed can go to any
	/// outcome. SentAwaitingBroker and Uncertain can still settle to TerminalBeforeConfirmation or an
	/// observation. Every other starting state is terminal, so any transition from it is refused.
	/// </summary>
	static bool Allowed(OrderAmendmentState before, OrderAmendmentState after) => before switch {OrderAmendmentState.Prepared=>after is OrderAmendmentState.TransmissionClaimed or OrderAmendmentState.Discarded,OrderAmendmentState.TransmissionClaimed=>after is OrderAmendmentState.TerminalBeforeConfirmation or OrderAmendmentState.StoppedBeforeSend or OrderAmendmentState.ObservedRebalancedQuantity or OrderAmendmentState.ObservedRequestedParameters or OrderAmendmentState.SentAwaitingBroker or OrderAmendmentState.Uncertain,OrderAmendmentState.Uncertain or OrderAmendmentState.SentAwaitingBroker=>after is OrderAmendmentState.ObservedRebalancedQuantity or OrderAmendmentState.ObservedRequestedParameters or OrderAmendmentState.TerminalBeforeConfirmation,_=>false};
}
