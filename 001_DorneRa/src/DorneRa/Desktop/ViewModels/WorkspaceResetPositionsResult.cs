/*
 * Carries the status message reported after workspace positions are reset.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed record WorkspaceResetPositionsResult(string StatusMessage);
