/*
 * Persists liquidation intentions in order_liquidations, reusing the intent store's OpenAsync so
 * the shared schema exists before each call. Creation requires the parent intention to be stored
 * in state 4 with a payload that matches exactly, and no pending intention, cancellation,
 * amendment or protection on the account; the insert's constraint refuses a second pending
 * liquidation. Transitions follow the same read, check and guarded update pattern as intentions.
 * Every write appends a trading event in the same transaction and reports its outcome to the
 * journal's capture scope, but no change event is raised.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>Durable SQLite authority for reactive parent-account clearing.</summary>
public sealed class SqliteOrderLiquidationStore: IOrderLiquidationStore
{
    private readonly SqliteTradingStore journal;
    public SqliteOrderLiquidationStore(SqliteTradingStore journal)=>this.journal=journal;

    /// <summary>
    /// A new intent store is built on each call only to reach its OpenAsync; that store holds
    /// nothing but the journal.
    /// </summary>
    private Task<SqliteConnection> Open(CancellationToken token)=>new SqliteOrderIntentStore(journal).OpenAsync(token);

    public async Task CreateAsync(OrderLiquidationIntent intent, CancellationToken cancellationToken = default)
    {
        using var write = await journal.Capture.EnterAsync(cancellationToken);
        // Contract validation and the Prepared check throw inside the capture scope but before the
        // try, so they skip Failed.
        OrderLiquidationContract.Validate(intent);if(intent.State!=OrderLiquidationState.Prepared)throw new InvalidOperationException("Only a prepared liquidation can be created.");
        try{
            var connection = await Open(cancellationToken);
            try{
                using var transaction=connection.BeginTransaction();
                await using var command=connection.CreateCommand();command.Transaction=transaction;
                command.CommandText="SELECT payload FROM order_intents WHERE id=$parent AND state=4";
                command.Parameters.AddWithValue("$parent",intent.Plan.Parent.Id);
                // Stored text is compared with a fresh serialization of intent.Plan.Parent, so the
                // caller's copy must serialize to exactly the stored JSON; a parent that has
                // changed, or is not in state 4, fails here.
                if(await command.ExecuteScalarAsync(cancellationToken) is not string parentText || parentText != JsonSerializer.Serialize(intent.Plan.Parent))
                    throw new InvalidOperationException("Reconcile and reload the exact parent intention before liquidation.");
                command.Parameters.Clear();
                // Liquidations are left out of this count; a second pending liquidation is refused
                // by the insert's constraint instead.
                command.CommandText="SELECT (SELECT COUNT(*) FROM order_intents WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_cancellations WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_amendments WHERE account=$account AND state IN (0,1,2,3)) + (SELECT COUNT(*) FROM order_protections WHERE account=$account AND state IN (0,1,2,3))";
                command.Parameters.AddWithValue("$account",intent.Plan.Parent.Plan.Draft.Account);
                if(Convert.ToInt64(await command.ExecuteScalarAsync(cancellationToken))!=0)throw new InvalidOperationException("Resolve other pending account commands before liquidation.");
                command.Parameters.Clear();
                command.CommandText="INSERT INTO order_liquidations(id,account,state,payload) VALUES($id,$account,$state,$payload)";Bind(command,intent);
                // Code 19 is SQLite's constraint error, reported here as an existing pending
                // liquidation.
                try{await command.ExecuteNonQueryAsync(cancellationToken);}
                catch(SqliteException exception) when(exception.SqliteErrorCode==19){throw new InvalidOperationException("An account liquidation is already prepared or unresolved.",exception);}
                // The event row and the liquidation row commit together or not at all.
                await Append(connection,transaction,intent,cancellationToken);transaction.Commit();
                write.Committed();
            }finally{await connection.DisposeAsync();}
        }
        catch(Exception exception){write.Failed(exception);throw;}
    }
    /// <summary>
    /// The pair is checked before any database access; the comment below lists the legal pairs.
    /// </summary>
    public async Task TransitionAsync(OrderLiquidationIntent intent,OrderLiquidationState expectedState,CancellationToken cancellationToken = default)
    {
        using var write = await journal.Capture.EnterAsync(cancellationToken);
        // Legal: Prepared to TransmissionClaimed or Discarded; TransmissionClaimed to Uncertain,
        // SentAwaitingBroker, Filled, TerminalPartialOrUnfilled or StoppedBeforeSend; Uncertain or
        // SentAwaitingBroker to Filled or TerminalPartialOrUnfilled.
        OrderLiquidationContract.Validate(intent);bool allowed=(expectedState,intent.State)is (OrderLiquidationState.Prepared,OrderLiquidationState.TransmissionClaimed or OrderLiquidationState.Discarded) or (OrderLiquidationState.TransmissionClaimed,OrderLiquidationState.Uncertain or OrderLiquidationState.SentAwaitingBroker or OrderLiquidationState.Filled or OrderLiquidationState.TerminalPartialOrUnfilled or OrderLiquidationState.StoppedBeforeSend) or (OrderLiquidationState.Uncertain or OrderLiquidationState.SentAwaitingBroker,OrderLiquidationState.Filled or OrderLiquidationState.TerminalPartialOrUnfilled);
        if(!allowed)throw new InvalidOperationException("Invalid liquidation transition.");
        try{
            var connection = await Open(cancellationToken);
            try{
                using var transaction=connection.BeginTransaction();
                await using var command=connection.CreateCommand();command.Transaction=transaction;
                command.CommandText="SELECT payload FROM order_liquidations WHERE id=$id AND state=$expected";command.Parameters.AddWithValue("$id",intent.Id);command.Parameters.AddWithValue("$expected",(int)expectedState);
                // A missing row means the id is unknown or no longer in expectedState; the throw
                // sits inside the expression, so Deserialize never receives null.
                var existing=JsonSerializer.Deserialize<OrderLiquidationIntent>(await command.ExecuteScalarAsync(cancellationToken) is not string text?throw new InvalidOperationException("Liquidation changed concurrently. Reload it."):text)!;
                // Plan and CreatedAtUtc may never change; TransmissionClaimedAtUtc and
                // PaperConfirmation may change only on the step out of Prepared. Example: Prepared
                // to TransmissionClaimed may set them, but TransmissionClaimed to Filled must
                // carry the same values or it throws.
                if(existing.CreatedAtUtc!=intent.CreatedAtUtc||JsonSerializer.Serialize(existing.Plan)!=JsonSerializer.Serialize(intent.Plan) || (expectedState!=OrderLiquidationState.Prepared && (existing.TransmissionClaimedAtUtc!=intent.TransmissionClaimedAtUtc||JsonSerializer.Serialize(existing.PaperConfirmation)!=JsonSerializer.Serialize(intent.PaperConfirmation))))throw new InvalidOperationException("Liquidation plan and claimed evidence are immutable.");
                // Clearing removes the SELECT's parameters so Bind can add $id again and $expected
                // is added only once.
                command.Parameters.Clear();command.CommandText="UPDATE order_liquidations SET state=$state,payload=$payload WHERE id=$id AND state=$expected";Bind(command,intent);command.Parameters.AddWithValue("$expected",(int)expectedState);
                // The state guard in the WHERE clause makes a racing transition update zero rows
                // and fail before its event is appended.
                if(await command.ExecuteNonQueryAsync(cancellationToken)!=1)throw new InvalidOperationException("Concurrent liquidation transition.");
                await Append(connection,transaction,intent,cancellationToken);transaction.Commit();
                write.Committed();
            }finally{await connection.DisposeAsync();}
        }
        catch(Exception exception){write.Failed(exception);throw;}
    }
    /// <summary>
    /// Returns null when the id has no row, and opens through the schema-ensuring path like every
    /// other call.
    /// </summary>
    public async Task<OrderLiquidationIntent?> GetAsync(string id,CancellationToken cancellationToken = default)
    {var connection=await Open(cancellationToken);try{await using var command=connection.CreateCommand();command.CommandText="SELECT payload FROM order_liquidations WHERE id=$id";command.Parameters.AddWithValue("$id",id);return await command.ExecuteScalarAsync(cancellationToken) is not string text?null:JsonSerializer.Deserialize<OrderLiquidationIntent>(text);}finally{await connection.DisposeAsync();}}
    /// <summary>
    /// Lists newest inserted first by rowid; an empty table gives an empty list.
    /// </summary>
    public async Task<IReadOnlyList<OrderLiquidationIntent>> ListAsync(CancellationToken cancellationToken = default)
    {var connection=await Open(cancellationToken);try{await using var command=connection.CreateCommand();command.CommandText="SELECT payload FROM order_liquidations ORDER BY rowid DESC";var result=new List<OrderLiquidationIntent>();await using var reader=await command.ExecuteReaderAsync(cancellationToken);while(await reader.ReadAsync(cancellationToken))result.Add(JsonSerializer.Deserialize<OrderLiquidationIntent>(reader.GetString(0))!);return result;}finally{await connection.DisposeAsync();}}
    /// <summary>
    /// The account column is taken from the parent intention's draft, the same account the creation
    /// checks count against.
    /// </summary>
    private static void Bind(SqliteCommand command,OrderLiquidationIntent intent){command.Parameters.AddWithValue("$id",intent.Id);command.Parameters.AddWithValue("$account",intent.Plan.Parent.Plan.Draft.Account);command.Parameters.AddWithValue("$state",(int)intent.State);command.Parameters.AddWithValue("$payload",JsonSerializer.Serialize(intent));}
    /// <summary>
    /// Builds an OrderLiquidationChanged event stamped with the liquidation's UpdatedAtUtc and
    /// "liquidation:" plus its id, then runs the capture hook and the format upgrade before
    /// executing the insert.
    /// </summary>
    private async Task Append(SqliteConnection connection,SqliteTransaction transaction,OrderLiquidationIntent intent,CancellationToken token)
    {
        var item=new TradingEvent{Kind=TradingEventKind.OrderLiquidationChanged,Account=intent.Plan.Parent.Plan.Draft.Account,Connection=intent.Plan.Connection.Key,Generation="liquidation:"+intent.Id,ReceivedAtUtc=intent.UpdatedAtUtc,Liquidation=intent};
        var json=BusinessJournalPayload.Serialize(item);await journal.Capture.BeforeAppendAsync(connection,transaction,item.ReceivedAtUtc,token);
        await using var command=connection.CreateCommand();command.Transaction=transaction;
        // One command raises trading_info to version 7 from any version 1 to 6 and inserts the
        // event; higher versions are left as they are.
        command.CommandText="UPDATE trading_info SET version=7 WHERE version IN (1,2,3,4,5,6); INSERT INTO trading_events(id,account,payload,capture_segment) VALUES($id,$account,$payload,$segment)";
        // A null capture segment is stored as SQL NULL.
        command.Parameters.AddWithValue("$id",item.Id);command.Parameters.AddWithValue("$account",item.Account);await TradingComponentFormat.UpgradeAsync(connection,transaction,json,token);command.Parameters.AddWithValue("$segment",(object?)journal.Capture.Segment ?? DBNull.Value);command.Parameters.AddWithValue("$payload",json);await command.ExecuteNonQueryAsync(token);
    }
}
