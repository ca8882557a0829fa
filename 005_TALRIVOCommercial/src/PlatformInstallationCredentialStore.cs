namespace TALRIVO.Commercial;

/// <summary>
/// Keeps the installation credential as one owner-only file in the application data directory;
/// on macOS the Keychain store is used instead.
/// </summary>
public sealed class PlatformInstallationCredentialStore(string path) : IInstallationCredentialStore
{
    public const string FileName = "installation-credential.json";

    /// <summary>
    /// A relative path is fixed against the working directory at construction.
    /// </summary>
    public string Path { get; } = System.IO.Path.GetFullPath(path);

    public static IInstallationCredentialStore CreateDefault(string dataDirectory) =>
        OperatingSystem.IsMacOS()
            ? new MacOsKeychainCredentialStore()
            : new PlatformInstallationCredentialStore(System.IO.Path.Combine(dataDirectory, FileName));

    public async Task<InstallationCredentialState?> LoadAsync(CancellationToken cancellationToken = default)
    {
        byte[] bytes;
        try
        {
            // A missing file means no credential yet and returns null. A file that disappears
            // before the read surfaces as an IOException instead.
            if (!File.Exists(Path)) return null;
            bytes = await File.ReadAllBytesAsync(Path, cancellationToken);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            throw new CredentialStoreUnavailableException("The DorneRa credential file could not be read.", exception);
        }
        return CredentialSerialization.Deserialize(bytes);
    }

    public async Task SaveAsync(InstallationCredentialState state, CancellationToken cancellationToken = default)
    {
        // The temporary file sits beside the target, so File.Move is a rename within one directory
        // and a reader sees either the old credential or the new one, never a half-written file.
        var temporary = Path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
            // CreateNew fails rather than reuse an existing temporary file. On Unix the owner-only
            // mode is applied when the file is created, so the credential never exists with wider
            // permissions.
            var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, Share = FileShare.None };
            if (!OperatingSystem.IsWindows()) options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            await using (var stream = new FileStream(temporary, options))
                await stream.WriteAsync(CredentialSerialization.Serialize(state), cancellationToken);
            File.Move(temporary, Path, overwrite: true);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            throw new CredentialStoreUnavailableException("The DorneRa credential file could not be written.", exception);
        }
        finally
        {
            // This only finds a file after a failure, because a successful move has already
            // consumed the temporary file.
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }

    public Task DeleteAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // This runs synchronously, so cancellation is observed only before the delete.
        File.Delete(Path);
        return Task.CompletedTask;
    }
}
