/*
 * Integer X and Y coordinates applied to the workspace window.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed record WorkspaceWindowPosition(int X, int Y);
