namespace DorneRa.Desktop;

/// <summary>
/// The desktop's local data folder: DorneRa under the user's local application data.
/// </summary>
internal static class LocalDataDirectory
{
    public static string Root { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "DorneRa");

    public static string Combine(params string[] parts) => Path.Combine([Root, .. parts]);
}
