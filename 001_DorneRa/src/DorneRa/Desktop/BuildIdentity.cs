/*
 * Supplies the window title and a major.minor.build version string read from the running assembly.
 */
using System.Reflection;

namespace DorneRa.Desktop;

internal static class BuildIdentity
{
    private static readonly Version? AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

    /// <summary>
    /// Build is -1 when unset, so version 1.2 gives "1.2.0".
    /// </summary>
    public static string Version => AssemblyVersion is { } version
        ? $"{version.Major}.{version.Minor}.{Math.Max(0, version.Build)}"
        : "0.0.0";
    public static string WindowTitle => "IB Desk";
}
