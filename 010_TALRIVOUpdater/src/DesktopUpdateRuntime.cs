/*
 * Maps the running OS and process architecture to one of four runtime identifiers, and maps the
 * channel enum to the lowercase name used in manifest file names.
 */
using System.Runtime.InteropServices;
using TALRIVO.Application.Updates;

namespace TALRIVO.Updater;

public static class DesktopUpdateRuntime
{
    public static string? ResolveCurrentRuntimeIdentifier()
    {
        Architecture architecture = RuntimeInformation.ProcessArchitecture;
        // Any other pairing, such as Windows on Arm64, yields null.
        return OperatingSystem.IsWindows() && architecture == Architecture.X64 ? "win-x64" :
            OperatingSystem.IsMacOS() && architecture == Architecture.X64 ? "osx-x64" :
            OperatingSystem.IsMacOS() && architecture == Architecture.Arm64 ? "osx-arm64" :
            OperatingSystem.IsLinux() && architecture == Architecture.X64 ? "linux-x64" :
            null;
    }

    /// <summary>
    /// An enum value outside Stable and Beta throws ArgumentOutOfRangeException.
    /// </summary>
    public static string FormatChannel(DesktopUpdateChannel channel) => channel switch
    {
        DesktopUpdateChannel.Stable => "stable",
        DesktopUpdateChannel.Beta => "beta",
        _ => throw new ArgumentOutOfRangeException(nameof(channel), channel, null)
    };
}
