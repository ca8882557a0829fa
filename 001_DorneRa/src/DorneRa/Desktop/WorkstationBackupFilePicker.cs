/*
 * Lets the user pick, through the host window's storage dialogs, either a parent folder for a new
 * backup or an existing backup manifest, and returns its local path. Each method allows one
 * selection, returns null when nothing is chosen, and throws IOException when the choice has no
 * local path.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

internal sealed class WorkstationBackupFilePicker : IWorkstationBackupFilePicker {
    /// <summary>
    /// Both dialogs come from this window's StorageProvider.
    /// </summary>
    private readonly Window _window;

    public WorkstationBackupFilePicker(Window window) {
        _window = window;
    }

    public async Task<string?> ChooseDestinationParentAsync(CancellationToken token) {
        var storage = _window.StorageProvider;
        var folders = await storage.OpenFolderPickerAsync(new FolderPickerOpenOptions {
            Title = Loc.Text("Replay_Save_a_workstation_backup_in_a_new_subfolder_9ce0055"),
            AllowMultiple = false,
        });
        // The token is not given to the dialog, so cancellation is only seen after it closes, and
        // any choice is then discarded.
        token.ThrowIfCancellationRequested();
        return folders.Count == 0 ? null : folders[0].TryGetLocalPath() ?? throw new IOException(Loc.Text("Replay_Choose_a_local_folder_3e0dca4"));
    }

    public async Task<string?> ChooseManifestAsync(CancellationToken token) {
        var storage = _window.StorageProvider;
        var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions {
            Title = Loc.Text("Replay_Open_a_workstation_backup_fd37aa5"),
            AllowMultiple = false,
            FileTypeFilter = new[] {
                new FilePickerFileType(Loc.Text("Replay_IB_Desk_workstation_backup_24c724c")) {
                    // Only files with exactly this name match, not just this extension.
                    Patterns = new[] { "dornera-workstation.json" },
                },
            },
        });
        token.ThrowIfCancellationRequested();
        return files.Count == 0 ? null : files[0].TryGetLocalPath() ?? throw new IOException(Loc.Text("Replay_Choose_a_local_backup_79a947b"));
    }
}
