/*
 * Describes one screen's bounds, scaling factor and primary flag.
 */
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public sealed record WorkspaceScreenArea(int X, int Y, int Width, int Height, double Scaling = 1, bool IsPrimary = false);
