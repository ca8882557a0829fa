/*
 * Holds a reduced-motion preference, stored as the presence of a marker file under local
 * application data. Reveal uses it to either show a control at once or fade it from 0.65 to full
 * opacity over 180 ms.
 */
namespace TALRIVO.Collector.Desktop;

using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;

internal static class CollectorMotion
{
    private static readonly string Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        "TALRIVO.v4", "market-collector", "reduce-motion");
    /// <summary>
    /// Read once when the type is first used; later changes come only through SetReduced.
    /// </summary>
    public static bool Reduced { get; private set; } = File.Exists(Path);

    public static void SetReduced(bool reduced)
    {
        Reduced = reduced;
        // IO and permission errors are swallowed, so the in-memory setting still applies for this
        // session even if the file cannot be written.
        try
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
            if (reduced) File.WriteAllText(Path, "1");
            else if (File.Exists(Path)) File.Delete(Path);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    public static void Reveal(Control control)
    {
        if (Reduced) { control.Transitions = null; control.Opacity = 1; return; }
        // Transitions are cleared before the drop to 0.65, so the drop itself is not animated. The
        // posted change to 1 then runs with the new transition attached and fades in.
        control.Transitions = null; control.Opacity = .65;
        control.Transitions = [new DoubleTransition { Property = Visual.OpacityProperty, Duration = TimeSpan.FromMilliseconds(180), Easing = new CubicEaseOut() }];
        Avalonia.Threading.Dispatcher.UIThread.Post(() => control.Opacity = 1);
    }
}
