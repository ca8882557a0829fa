using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Commercial;
using TALRIVO.Domain;

namespace TALRIVO.Commercial;

/// <summary>
/// Shares the session plan between the account's computers and names the one computer that
/// executes it; the executor also publishes its runs. The last document seen is cached so the
/// executor designation holds while offline.
/// </summary>
public sealed class CloudSessionDesk(CommercialSettingsApiClient resources, ISessionPlanStore store, string cachePath,
    Func<CancellationToken, Task<Guid?>> installationId, string machineName) : ISessionDeskCloud
{
    /// <summary>
    /// Serializes sync and designation so _desk, IsExecutor and the cache file change together.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private Desk? _desk;
    public event Action? Changed;
    public bool IsExecutor { get; private set; }
    public string? ExecutorName => _desk?.Executor?.Name;
    /// <summary>
    /// The executor sees no remote runs here. Other computers see the runs the executor published.
    /// </summary>
    public IReadOnlyList<SessionOccurrence> ExecutorRuns => IsExecutor ? [] : _desk?.Runs ?? [];

    public async Task SynchronizeAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // On the first sync the cached desk is applied, so the executor designation is known
            // even if the fetch below fails.
            if (_desk is null) await ApplyAsync(await JsonFile.ReadAsync<Desk>(cachePath, cancellationToken), cancellationToken);
            var remote = await resources.FetchAsync(CloudSettingsResource.SessionDesk, cancellationToken);
            // A missing remote document becomes an empty desk with no executor, no plan and no
            // runs.
            var desk = remote.Document?.Deserialize<Desk>(CommercialHttp.Json) ?? new Desk(null, null, []);
            var local = await store.LoadPlanAsync(cancellationToken);
            // The higher plan revision wins: a newer remote plan is saved here, a newer local one sent.
            if (desk.Plan is { } plan && plan.Revision > local.Revision) await store.SavePlanAsync(plan, cancellationToken);
            // Equal revisions send nothing. Example: local 5 and remote 7 save 7 here and publish
            // nothing. Local 8 and remote 7 publish 8.
            var publish = desk.Plan is null || local.Revision > desk.Plan.Revision;
            if (publish) desk = desk with { Plan = local };
            if (await IsThisComputerAsync(desk, cancellationToken))
            {
                // Only the executor publishes runs, and at most 200 of them.
                var runs = (await store.ReadRunsAsync(200, cancellationToken)).ToList();
                // Runs are compared as serialized JSON, so an unchanged list does not cause a put.
                publish |= JsonSerializer.Serialize(runs, CommercialHttp.Json) != JsonSerializer.Serialize(desk.Runs, CommercialHttp.Json);
                desk = desk with { Runs = runs };
            }
            if (publish)
                await resources.PutAsync(CloudSettingsResource.SessionDesk, JsonSerializer.SerializeToElement(desk, CommercialHttp.Json), remote.ETag, cancellationToken);
            await ApplyAsync(desk, cancellationToken);
        }
        finally { _gate.Release(); }
    }

    public async Task DesignateThisComputerAsync(CancellationToken cancellationToken = default)
    {
        // This throws before taking the gate when the installation has no id.
        var id = await installationId(cancellationToken) ?? throw new InvalidOperationException("Activate DorneRa before choosing the execution computer.");
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var remote = await resources.FetchAsync(CloudSettingsResource.SessionDesk, cancellationToken);
            // Designation replaces any existing executor and keeps the fetched plan unchanged.
            var desk = (remote.Document?.Deserialize<Desk>(CommercialHttp.Json) ?? new Desk(null, null, [])) with
            {
                Executor = new Executor(id, machineName, DateTimeOffset.UtcNow),
                Runs = [.. await store.ReadRunsAsync(200, cancellationToken)],
            };
            await resources.PutAsync(CloudSettingsResource.SessionDesk, JsonSerializer.SerializeToElement(desk, CommercialHttp.Json), remote.ETag, cancellationToken);
            await ApplyAsync(desk, cancellationToken);
        }
        finally { _gate.Release(); }
    }

    private async Task<bool> IsThisComputerAsync(Desk? desk, CancellationToken token) =>
        desk?.Executor is { } executor && await installationId(token) is { } id && executor.InstallationId == id;

    private async Task ApplyAsync(Desk? desk, CancellationToken token)
    {
        if (desk is null) return;
        // Changed fires only when the executor flag or name changes, not for plan or run updates.
        var before = (IsExecutor, ExecutorName);
        _desk = desk;
        IsExecutor = await IsThisComputerAsync(desk, token);
        // Each applied desk is cached, so the designation holds while offline.
        await JsonFile.WriteAsync(cachePath, desk, token);
        if (before != (IsExecutor, ExecutorName)) Changed?.Invoke();
    }

    private sealed record Executor(Guid InstallationId, string Name, DateTimeOffset DesignatedUtc);
    private sealed record Desk(Executor? Executor, SessionPlanDocument? Plan, List<SessionOccurrence> Runs);
}
