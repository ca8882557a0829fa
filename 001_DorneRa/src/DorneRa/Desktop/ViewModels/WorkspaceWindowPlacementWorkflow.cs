using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceWindowPlacementWorkflow
{
    /// <summary>
    /// Produces the Avalonia restore request for a saved main-window layout.
    /// This intentionally contains no Avalonia objects, making it safe to unit
    /// test and reusable if another Settings surface needs the same behavior.
    /// </summary>
    public WorkspaceWindowPlacementResult Apply(WindowLayoutDocument window)
    {
        // Zero, negative, NaN or infinite sizes become null so the caller keeps its own default
        // size.
        var width = double.IsFinite(window.Width) && window.Width > 0
            ? window.Width
            : (double?)null;
        var height = double.IsFinite(window.Height) && window.Height > 0
            ? window.Height
            : (double?)null;
        // A position is restored only when both coordinates are present and fit in an int, which
        // keeps the int casts from overflowing.
        var position = window.X is { } x
            && window.Y is { } y
            && ValidCoordinate(x)
            && ValidCoordinate(y)
            ? new WorkspaceWindowPosition((int)Math.Round(x), (int)Math.Round(y))
            : null;

        return new WorkspaceWindowPlacementResult(width, height, position, window.IsMaximized);
    }

    /// <summary>
    /// Adapts a saved shell restore to the displays that currently exist. The
    /// display with the largest overlap keeps the saved position when the
    /// overlap is positive. Otherwise the window is centred on the primary
    /// display, or on the first usable display when none is primary. The requested
    /// size is capped so it cannot exceed that display, but Avalonia's declared
    /// minimum is passed through because the platform operates in view units.
    /// </summary>
    public WorkspaceWindowPlacementResult Apply(
        WindowLayoutDocument window,
        IReadOnlyList<WorkspaceScreenArea> screens,
        double minimumWidth = 0,
        double minimumHeight = 0)
    {
        var saved = Apply(window);
        // Displays with no area or an unusable scaling are dropped because they would break the
        // size division and the centring.
        var candidates = screens.Where(screen =>
            screen.Width > 0
            && screen.Height > 0
            && double.IsFinite(screen.Scaling)
            && screen.Scaling > 0).ToArray();
        if (candidates.Length == 0)
        {
            // With no usable display the saved values pass through without clamping.
            return saved;
        }

        // A missing saved size falls back to the default of a new layout document.
        var width = saved.Width ?? new WindowLayoutDocument().Width;
        var height = saved.Height ?? new WindowLayoutDocument().Height;
        // With no saved position every overlap is zero, so the primary display is picked below.
        var target = candidates.OrderByDescending(OverlapArea).First();
        var preserveSavedPlacement = saved.Position is not null && OverlapArea(target) > 0;
        if (!preserveSavedPlacement)
        {
            target = candidates.FirstOrDefault(screen => screen.IsPrimary) ?? candidates[0];
        }

        // The size is capped in view units. Example: a 1920-pixel display at scaling 1.5 caps the
        // width at 1280. The minimum is applied last, so it wins over the cap.
        width = Math.Max(minimumWidth, Math.Min(width, target.Width / target.Scaling));
        height = Math.Max(minimumHeight, Math.Min(height, target.Height / target.Scaling));

        var placedWidth = width * target.Scaling;
        var placedHeight = height * target.Scaling;
        // A saved position is used only when it overlaps the target display; otherwise the window
        // is centred on it.
        var x = preserveSavedPlacement
            ? saved.Position!.X
            : target.X + Math.Max(0, (target.Width - placedWidth) / 2);
        var y = preserveSavedPlacement
            ? saved.Position!.Y
            : target.Y + Math.Max(0, (target.Height - placedHeight) / 2);

        // Keep the window within the target display.
        x = Math.Clamp(x, target.X, target.X + Math.Max(0, target.Width - placedWidth));
        // Math.Max keeps the upper bound at or above the lower one when the window is larger than
        // the display, so Clamp does not throw.
        y = Math.Clamp(y, target.Y, target.Y + Math.Max(0, target.Height - placedHeight));

        // Maximize is passed through, so the restored size remains the size used when leaving
        // maximized.
        return new WorkspaceWindowPlacementResult(
            width,
            height,
            new WorkspaceWindowPosition((int)Math.Round(x), (int)Math.Round(y)),
            saved.ShouldMaximize);

        double OverlapArea(WorkspaceScreenArea screen)
        {
            if (saved.Position is null)
            {
                return 0;
            }

            // Overlap is measured in device pixels, so the view-unit size is scaled by each
            // display's own factor.
            var requestedWidth = width * screen.Scaling;
            var requestedHeight = height * screen.Scaling;
            var overlapWidth = Math.Max(
                0,
                Math.Min(saved.Position.X + requestedWidth, (double)screen.X + screen.Width)
                - Math.Max(saved.Position.X, screen.X));
            var overlapHeight = Math.Max(
                0,
                Math.Min(saved.Position.Y + requestedHeight, (double)screen.Y + screen.Height)
                - Math.Max(saved.Position.Y, screen.Y));
            return overlapWidth * overlapHeight;
        }
    }

    private static bool ValidCoordinate(double value)
    {
        return double.IsFinite(value)
            && value >= int.MinValue
            && value <= int.MaxValue;
    }
}

/// <summary>
/// A UI-free monitor area in Avalonia virtual/device pixels. <paramref name="Scaling"/>
/// converts the application's view-unit window size into those same virtual pixels.
/// </summary>
public sealed record WorkspaceScreenArea(
    int X,
    int Y,
    int Width,
    int Height,
    double Scaling = 1,
    bool IsPrimary = false);
