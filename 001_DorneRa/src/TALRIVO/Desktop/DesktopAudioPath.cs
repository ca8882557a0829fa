/*
 * Converts a chosen audio file path into its stored form: null when blank, a forward-slash
 * relative path under the base directory, or otherwise the full path.
 */
namespace TALRIVO.Desktop;

internal static class DesktopAudioPath
{
	public static string? ToPersistedPath(string? selectedPath, string baseDirectory)
	{
		if (string.IsNullOrWhiteSpace(selectedPath))
		{
			return null;
		}

		var baseFullPath = Path.GetFullPath(baseDirectory);
		var selectedFullPath = Path.GetFullPath(selectedPath);
		var relativePath = Path.GetRelativePath(baseFullPath, selectedFullPath);

		// For example, base C:\app with C:\music\a.wav gives ..\music\a.wav, so the full path is
		// kept.
		if (relativePath == ".." ||
			relativePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) ||
			Path.IsPathRooted(relativePath))
		{
			return selectedFullPath;
		}

		return relativePath
			.Replace(Path.DirectorySeparatorChar, '/')
			.Replace(Path.AltDirectorySeparatorChar, '/');
	}
}
