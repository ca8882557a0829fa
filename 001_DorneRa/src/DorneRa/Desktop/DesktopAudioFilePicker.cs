/*
 * Opens the owner window's file dialog for one WAVE file, with an all-files filter as a fallback,
 * and returns the choice in the persisted form that DesktopAudioPath produces. A relative current
 * value is read against the app base directory, which is the same base that form is relative to,
 * so the dialog can start beside the file already chosen.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public sealed class DesktopAudioFilePicker : IDesktopAudioFilePicker
{
    private readonly Window owner;

    public DesktopAudioFilePicker(Window owner)
    {
        this.owner = owner;
    }

    private static FilePickerFileType WaveFileType
        => new(Loc.Text("Core_WaveAudio_dba5cd"))
        {
            Patterns = ["*.wav", "*.wave"],
            MimeTypes = ["audio/wav", "audio/wave", "audio/x-wav"],
            AppleUniformTypeIdentifiers = ["com.microsoft.waveform-audio"]
        };

    public async Task<string?> PickWaveFileAsync(string? currentPath, CancellationToken cancellationToken)
    {
        // Without file-open support the method returns null, the same result as picking nothing.
        if (!owner.StorageProvider.CanOpen)
            return null;

        var options = new FilePickerOpenOptions
        {
            Title = Loc.Text("Core_SelectWavSound_2d4460"),
            AllowMultiple = false,
            FileTypeFilter = [WaveFileType, FilePickerFileTypes.All]
        };
        if (await ResolveStartLocationAsync(currentPath) is { } startLocation)
            options.SuggestedStartLocation = startLocation;

        var files = await owner.StorageProvider.OpenFilePickerAsync(options);
        // The dialog call takes no token, so cancellation is checked after it closes, and throwing
        // here discards any selection.
        cancellationToken.ThrowIfCancellationRequested();
        var selected = files.FirstOrDefault();
        return DesktopAudioPath.ToPersistedPath(selected?.TryGetLocalPath(), AppContext.BaseDirectory);
    }

    private async Task<IStorageFolder?> ResolveStartLocationAsync(string? currentPath)
    {
        if (string.IsNullOrWhiteSpace(currentPath))
            return null;

        try
        {
            var absolutePath = Path.IsPathRooted(currentPath)
                ? currentPath
                : Path.Combine(AppContext.BaseDirectory, currentPath);
            absolutePath = Path.GetFullPath(absolutePath);
            // An existing file yields its folder and an existing folder yields itself; a missing
            // path yields its parent, so a deleted sounds/a.wav still starts in sounds.
            var directory = File.Exists(absolutePath)
                ? Path.GetDirectoryName(absolutePath)
                : Directory.Exists(absolutePath) ? absolutePath : Path.GetDirectoryName(absolutePath);
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
                return null;
            return await owner.StorageProvider.TryGetFolderFromPathAsync(directory);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
