/*
 * Supplies the window title and a Major.Minor.Build string from the executing assembly's version.
 * A missing version yields 0.0.0, and an undefined Build (-1) becomes 0.
 */
using System;
using System.Reflection;

namespace TALRIVO.Desktop;

internal static class BuildIdentity
{
    private static readonly Version? AssemblyVersion = Assembly
        .GetExecutingAssembly()
        .GetName()
        .Version;

    public static string Version => AssemblyVersion is null
        ? "0.0.0"
        : $"{AssemblyVersion.Major}.{AssemblyVersion.Minor}.{Math.Max(0, AssemblyVersion.Build)}";

    public static string WindowTitle => "DorneRa";
}
