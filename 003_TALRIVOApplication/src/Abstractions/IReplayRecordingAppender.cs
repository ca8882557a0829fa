/*
 * Adds recovered replay events for one instrument definition to the recording at a path and
 * returns a result, replacing existing instrument data only when asked.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public interface IReplayRecordingAppender
{
    Task<ReplayRecordingAppendResult> AppendRecoveredAsync(
        string recordingPath,
        ReplayInstrument definition,
        IReadOnlyList<ReplayEvent> events,
        bool replaceExistingInstrumentData = false,
        CancellationToken cancellationToken = default);
}
