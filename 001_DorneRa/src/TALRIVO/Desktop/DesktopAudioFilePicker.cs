/*
 * Lets the user pick a WAV file through the owner window's storage provider and returns its path
 * in persisted form. The dialog opens in a folder derived from the current path, which is resolved
 * against the app base directory when relative. Errors while finding that folder only drop the
 * suggestion. Returns null when the provider cannot open files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Domain.Services;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace TALRIVO.Desktop;

public sealed class DesktopAudioFilePicker : IDesktopAudioFilePicker
{
    /// <summary>
    /// Listed first in the filter, with the catch-all type after it, so other files can still be
    /// chosen.
    /// </summary>
    private static readonly FilePickerFileType WaveFileType =
        new("Wave audio")
        {
            Patterns = ["*.wav", "*.wave"],
            MimeTypes = ["audio/wav", "audio/wave", "audio/x-wav"],
            AppleUniformTypeIdentifiers = ["com.microsoft.waveform-audio"]
        };

    private readonly Window _owner;

    public DesktopAudioFilePicker(Window owner) => _owner = owner;

    public async Task<string?> PickWaveFileAsync(string? currentPath, CancellationToken cancellationToken)
    {
        if (!_owner.StorageProvider.CanOpen)
            return null;

        var options = new FilePickerOpenOptions
        {
            Title = "Select WAV sound",
            AllowMultiple = false,
            FileTypeFilter = [WaveFileType, FilePickerFileTypes.All]
        };

        var startLocation = await ResolveStartLocationAsync(currentPath);

        if (startLocation is not null)
            options.SuggestedStartLocation = startLocation;

        var files = await _owner.StorageProvider.OpenFilePickerAsync(options);

        // Cancellation is checked only after the dialog closes, so a cancelled request throws
        // instead of returning the chosen file.
        cancellationToken.ThrowIfCancellationRequested();

        var file = files.FirstOrDefault();

        // With no selection or no local path, null is passed to ToPersistedPath.
        return DesktopAudioPath.ToPersistedPath(file?.TryGetLocalPath(), AppContext.BaseDirectory);
    }

    private async Task<IStorageFolder?> ResolveStartLocationAsync(string? currentPath)
    {
        if (string.IsNullOrWhiteSpace(currentPath))
            return null;

        try
        {
            var candidate = Path.IsPathRooted(currentPath)
                ? currentPath
                : Path.Combine(AppContext.BaseDirectory, currentPath);

            candidate = Path.GetFullPath(candidate);

            // An existing file gives its folder and an existing directory is used as is. Anything
            // else falls back to the parent, so a missing sounds/beep.wav gives sounds.
            var directory = File.Exists(candidate)
                ? Path.GetDirectoryName(candidate)
                : Directory.Exists(candidate)
                    ? candidate
                    : Path.GetDirectoryName(candidate);

            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
                return null;

            return await _owner.StorageProvider.TryGetFolderFromPathAsync(directory);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
