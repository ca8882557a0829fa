/*
 * Pairs a success flag with a status message; Success and Failure build the two outcomes.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed record WorkspaceSessionCommandResult(bool Succeeded, string StatusMessage)
{
    public static WorkspaceSessionCommandResult Success(string statusMessage) => new(true, statusMessage);

    public static WorkspaceSessionCommandResult Failure(string statusMessage) => new(false, statusMessage);
}
