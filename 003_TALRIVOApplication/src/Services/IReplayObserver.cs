/*
 * Defines a receiver that can be reset, gets each replay event with the current instrument states,
 * and by default ignores replay completion.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public interface IReplayObserver
{
    void Reset();

    void OnEvent(ReplayEvent item, IReadOnlyList<InstrumentRuntimeState> states);

    void OnCompleted(DateTimeOffset positionUtc)
    {
    }
}
