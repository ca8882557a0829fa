/*
 * Shows the window's native pickers so the user can choose a parent folder for a new workstation
 * backup or an existing backup manifest. Both methods return the chosen item's local path, null if
 * nothing was chosen, or throw IOException when the item has no local path.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace TALRIVO.Desktop;

internal sealed class WorkstationBackupFilePicker : IWorkstationBackupFilePicker
{
	private readonly Window _window;

	public WorkstationBackupFilePicker(Window window)
	{
		_window = window;
	}

	public async Task<string?> ChooseDestinationParentAsync(CancellationToken token)
	{
		var storage = _window.StorageProvider;
		var folders = await storage.OpenFolderPickerAsync(new FolderPickerOpenOptions
		{
			Title = "Save a workstation backup in a new subfolder",
			AllowMultiple = false
		});
		// The token is checked only after the dialog closes; it does not close an open picker.
		token.ThrowIfCancellationRequested();
		return folders.Count == 0
			? null
			: folders[0].TryGetLocalPath()
				?? throw new IOException("Choose a local folder.");
	}

	public async Task<string?> ChooseManifestAsync(CancellationToken token)
	{
		var storage = _window.StorageProvider;
		var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
		{
			Title = "Open a workstation backup",
			AllowMultiple = false,
			FileTypeFilter =
			[
				new FilePickerFileType("DorneRa workstation backup")
				{
					// Matches this exact file name, not an extension.
					Patterns = ["dornera-workstation.json"]
				}
			]
		});
		token.ThrowIfCancellationRequested();
		return files.Count == 0
			? null
			: files[0].TryGetLocalPath()
				?? throw new IOException("Choose a local backup.");
	}
}
