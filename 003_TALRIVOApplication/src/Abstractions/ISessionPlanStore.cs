/*
 * Asynchronous, cancellable persistence contract covering the session plan document, claimed and
 * completed session occurrences, a searchable desk event log, and workspace presets, each read or
 * written through its own methods.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public interface ISessionPlanStore
{
    Task<SessionPlanDocument> LoadPlanAsync(CancellationToken cancellationToken = default);
    Task SavePlanAsync(SessionPlanDocument plan, CancellationToken cancellationToken = default);
    /// <summary>
    /// The bool reports whether the claim on this occurrence succeeded, and CompleteAsync later
    /// takes the same occurrence type to finish it.
    /// </summary>
    Task<bool> TryClaimAsync(SessionOccurrence occurrence, CancellationToken cancellationToken = default);
    Task CompleteAsync(SessionOccurrence occurrence, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SessionOccurrence>> ReadRunsAsync(int limit = 200, CancellationToken cancellationToken = default);
    Task AppendEventAsync(DeskEvent item, CancellationToken cancellationToken = default);
    /// <summary>
    /// Callers can narrow the desk event log by search text, by an optional category, or both, and
    /// at most limit events come back.
    /// </summary>
    Task<IReadOnlyList<DeskEvent>> ReadEventsAsync(
        string search = "",
        DeskEventCategory? category = null,
        int limit = 500,
        CancellationToken cancellationToken = default);
    Task<IReadOnlyList<WorkspacePreset>> ReadPresetsAsync(CancellationToken cancellationToken = default);
    Task SavePresetAsync(WorkspacePreset preset, CancellationToken cancellationToken = default);
    Task DeletePresetAsync(string id, CancellationToken cancellationToken = default);
}
