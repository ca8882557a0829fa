using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// When several computers share a session plan, only the designated execution computer runs its
/// scheduled actions and automatic trading. A manual run is the operator's own choice and is
/// never blocked.
/// </summary>
public static class SessionExecutionPolicy
{
    public static string? Block(SessionTaskDefinition rule, bool manual, bool isExecutor, string? executorName)
        => manual ? null : AutomaticTradingBlock(isExecutor, executorName);

    public static string? AutomaticTradingBlock(bool isExecutor, string? executorName)
        => isExecutor ? null
            : executorName is null
                ? "No computer is designated to execute the session plan."
                : $"Session actions run on the execution computer {executorName}.";
}
