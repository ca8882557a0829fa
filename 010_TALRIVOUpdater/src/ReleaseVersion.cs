using Velopack;

namespace TALRIVO.Updater;

/// <summary>
/// Release versions use the semantic versions Velopack itself compares, so the signed manifest and
/// the installed package order the same way.
/// </summary>
internal static class ReleaseVersion
{
    public static SemanticVersion Parse(string value) =>
        SemanticVersion.TryParse(value, out var version)
            ? version
            : throw new UpdateSecurityException("The release version is not a semantic version.");
}
