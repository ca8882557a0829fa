using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

/// <summary>
/// The saved strategy profiles; SaveAsync and DeleteAsync check the expected stored copy.
/// </summary>
public interface IStrategyProfileStore
{
    Task<IReadOnlyList<StrategyProfile>> ListAsync(CancellationToken token = default);
    Task<StrategyProfile> SaveAsync(string name, StrategyProfileSettings settings,
        StrategyProfile? expected = null, CancellationToken token = default);
    Task DeleteAsync(StrategyProfile expected, CancellationToken token = default);
}
