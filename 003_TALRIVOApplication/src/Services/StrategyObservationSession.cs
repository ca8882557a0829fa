using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// One live strategy observation: every committed market event goes through the observation
/// engine, is appended to the journal and then handed on. Proposals start disabled and follow
/// EnableProposals / StopNewProposals. The journal is closed when the run ends; disposing releases
/// the market subscription (the journal's owner disposes the journal).
/// </summary>
public sealed class StrategyObservationSession : IAsyncDisposable
{
    private readonly IPrimedCommittedMarketSubscription _subscription;
    private readonly IStrategyObservationJournal _journal;
    private readonly Func<OrderRiskContext> _capture;
    private readonly Func<StrategyObservationFrame, CancellationToken, Task> _onCommitted;
    private readonly Func<IBenchmarkPriceIndex> _benchmarkIndex;
    private readonly object _sync = new();
    private StrategyObservationSnapshot _snapshot;
    private StrategyObservationFrame? _lastDecision;
    private bool _proposalsEnabled;

    public StrategyObservationSession(
        IPrimedCommittedMarketSubscription subscription,
        IStrategyObservationJournal journal,
        Func<OrderRiskContext> capture,
        Func<StrategyObservationFrame, CancellationToken, Task> onCommitted,
        Func<IBenchmarkPriceIndex> benchmarkIndex)
    {
        _subscription = subscription;
        _journal = journal;
        _capture = capture;
        _onCommitted = onCommitted;
        _benchmarkIndex = benchmarkIndex;
        _snapshot = new StrategyObservationSnapshot(StrategyObservationState.Idle, 0, 0, false, null, "Waiting to start.")
        {
            WarmupEventCount = subscription.History.EventCount
        };
    }

    public StrategyObservationSnapshot? Snapshot
    {
        get { lock (_sync) return _snapshot; }
    }

    /// <summary>The last committed frame whose decision is more than "no signal".</summary>
    public StrategyObservationFrame? LastCommittedDecision
    {
        get { lock (_sync) return _lastDecision; }
    }

    public void EnableProposals() => SetProposals(true);

    public void StopNewProposals() => SetProposals(false);

    private void SetProposals(bool enabled)
    {
        lock (_sync)
        {
            _proposalsEnabled = enabled;
            _snapshot = _snapshot with { ProposalsEnabled = enabled };
        }
    }

    /// <summary>
    /// Runs until the subscription ends (Completed), the token is cancelled (Stopped) or a step
    /// fails (Faulted); the journal is closed with that terminal state.
    /// </summary>
    public async Task RunAsync(CancellationToken token)
    {
        var terminal = new StrategyObservationTerminal(StrategyObservationState.Completed, "The committed market stream ended.");
        using var index = _benchmarkIndex();
        try
        {
            var engine = new StrategyObservationEngine(_journal.Header.Configuration, _journal.Header.Method, index);
            Update(snapshot => snapshot with { State = StrategyObservationState.Observing, Message = "Observing committed market events." });
            await foreach (var item in _subscription.ReadAllAsync(token))
            {
                bool proposals;
                lock (_sync) proposals = _proposalsEnabled;
                var frame = engine.Process(item, proposals, _capture);
                await _journal.AppendAsync(frame, token);
                // A frame without a signal carries no decision.
                var decided = frame.Decision is { Disposition: not StrategyObservationDisposition.NoSignal };
                lock (_sync)
                {
                    if (decided) _lastDecision = frame;
                    _snapshot = _snapshot with
                    {
                        EventsCommitted = _snapshot.EventsCommitted + 1,
                        DecisionsCommitted = _snapshot.DecisionsCommitted + (decided ? 1 : 0),
                        LastDecision = decided ? frame.Decision : _snapshot.LastDecision,
                        LastDecisionFrameIndex = decided ? frame.Index : _snapshot.LastDecisionFrameIndex
                    };
                }

                await _onCommitted(frame, token);
            }

            if (_subscription.Failure is { } failure)
                terminal = new(StrategyObservationState.Faulted, failure.Message);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            terminal = new(StrategyObservationState.Stopped, "The observation was stopped.");
            throw;
        }
        catch (Exception exception)
        {
            terminal = new(StrategyObservationState.Faulted, exception.Message);
            throw;
        }
        finally
        {
            Update(snapshot => snapshot with { State = terminal.State, ProposalsEnabled = false, Message = terminal.Message });
            lock (_sync) _proposalsEnabled = false;
            await _journal.CloseAsync(terminal, CancellationToken.None);
        }
    }

    private void Update(Func<StrategyObservationSnapshot, StrategyObservationSnapshot> change)
    {
        lock (_sync) _snapshot = change(_snapshot);
    }

    public ValueTask DisposeAsync() => _subscription.DisposeAsync();
}
