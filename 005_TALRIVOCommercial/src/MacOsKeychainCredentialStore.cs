/*
 * Keeps the installation credential state as a single generic password item in the default
 * keychain. It calls Security.framework through P/Invoke, keyed by a fixed service and account
 * pair. Each operation first looks the item up, then reads, adds, modifies or deletes it. It frees
 * any returned data buffer and item reference in a finally block. CredentialSerialization turns
 * the state into bytes, and the managed copies are zeroed after use. A not-found status counts as
 * an empty store; any other non-zero status raises CredentialStoreUnavailableException.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace TALRIVO.Commercial;

[SupportedOSPlatform("macos")]
public sealed class MacOsKeychainCredentialStore : IInstallationCredentialStore
{
    /// <summary>
    /// The code treats this status as no item for this service and account: load returns null, save
    /// adds instead of modifying, and delete does nothing.
    /// </summary>
    private const int ItemNotFound = -25300;
    /// <summary>
    /// Service and account go to the Security API as raw UTF-8 bytes with their lengths passed
    /// separately.
    /// </summary>
    private static readonly byte[] Service = Encoding.UTF8.GetBytes("com.dornera.desktop");
    private static readonly byte[] Account = Encoding.UTF8.GetBytes("installation");

    [DllImport("/System/Library/Frameworks/Security.framework/Security")]
    private static extern int SecKeychainFindGenericPassword(
        nint keychainOrArray, uint serviceNameLength, byte[] serviceName,
        uint accountNameLength, byte[] accountName,
        out uint passwordLength, out nint passwordData, out nint itemRef);

    [DllImport("/System/Library/Frameworks/Security.framework/Security")]
    private static extern int SecKeychainAddGenericPassword(
        nint keychain, uint serviceNameLength, byte[] serviceName,
        uint accountNameLength, byte[] accountName,
        uint passwordLength, byte[] passwordData, out nint itemRef);

    [DllImport("/System/Library/Frameworks/Security.framework/Security")]
    private static extern int SecKeychainItemModifyAttributesAndData(
        nint itemRef, nint attrList, uint length, byte[] data);

    [DllImport("/System/Library/Frameworks/Security.framework/Security")]
    private static extern int SecKeychainItemDelete(nint itemRef);

    /// <summary>
    /// Frees the password data buffers returned by the find call. Zero is passed for the attribute
    /// list because none is requested.
    /// </summary>
    [DllImport("/System/Library/Frameworks/Security.framework/Security")]
    private static extern int SecKeychainItemFreeContent(nint attrList, nint data);

    /// <summary>
    /// Releases item references returned by the find and add calls. Each non-zero reference is
    /// released once.
    /// </summary>
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    private static extern void CFRelease(nint cf);

    public Task<InstallationCredentialState?> LoadAsync(CancellationToken cancellationToken = default)
    {
        // The platform check runs before any P/Invoke, so other systems get
        // PlatformNotSupportedException rather than a library-loading failure.
        EnsureMacOs();
        cancellationToken.ThrowIfCancellationRequested();

        int status = SecKeychainFindGenericPassword(
            nint.Zero,
            (uint)Service.Length, Service,
            (uint)Account.Length, Account,
            out uint length, out nint data, out nint itemRef);
        try
        {
            // On the not-found path the finally block still runs, and its zero checks skip handles
            // that were never set.
            if (status == ItemNotFound)
                return Task.FromResult<InstallationCredentialState?>(null);
            EnsureSuccess(status, "read");
            byte[] bytes = new byte[(int)length];
            try
            {
                // The checked conversion makes an oversized length throw instead of wrapping.
                Marshal.Copy(data, bytes, 0, checked((int)length));
                // Deserialization reads the managed copy, which is zeroed afterwards whether it
                // succeeds or throws.
                return Task.FromResult(CredentialSerialization.Deserialize(bytes));
            }
            finally { CryptographicOperations.ZeroMemory(bytes); }
        }
        finally
        {
            if (data != nint.Zero) SecKeychainItemFreeContent(nint.Zero, data);
            if (itemRef != nint.Zero) CFRelease(itemRef);
        }
    }

    public Task SaveAsync(InstallationCredentialState state, CancellationToken cancellationToken = default)
    {
        EnsureMacOs();
        cancellationToken.ThrowIfCancellationRequested();

        // The finally block zeroes this array after both the add and modify paths, including on
        // failure.
        byte[] payload = CredentialSerialization.Serialize(state);
        nint attrsHandle = nint.Zero, existing = nint.Zero;
        try
        {
            // This lookup decides between add and modify. Its password data is not used but is
            // still freed below.
            int find = SecKeychainFindGenericPassword(
                nint.Zero,
                (uint)Service.Length, Service,
                (uint)Account.Length, Account,
                out _, out attrsHandle, out existing);

            int save;
            if (find == ItemNotFound)
            {
                save = SecKeychainAddGenericPassword(
                    nint.Zero,
                    (uint)Service.Length, Service,
                    (uint)Account.Length, Account,
                    (uint)payload.Length, payload, out nint created);
                // The new item's reference is not needed, so it is released at once.
                if (created != nint.Zero) CFRelease(created);
            }
            else
            {
                // Any status other than success or not-found stops here, before a modify is
                // attempted.
                EnsureSuccess(find, "locate");
                // Passing zero for the attribute list replaces only the stored data.
                save = SecKeychainItemModifyAttributesAndData(
                    existing, nint.Zero, (uint)payload.Length, payload);
            }
            // Add and modify results share the same check.
            EnsureSuccess(save, "save");
            return Task.CompletedTask;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(payload);
            if (attrsHandle != nint.Zero) SecKeychainItemFreeContent(nint.Zero, attrsHandle);
            if (existing != nint.Zero) CFRelease(existing);
        }
    }

    public Task DeleteAsync(CancellationToken cancellationToken = default)
    {
        EnsureMacOs();
        cancellationToken.ThrowIfCancellationRequested();

        // The item reference is needed for deletion, so the item is found first.
        int status = SecKeychainFindGenericPassword(
            nint.Zero,
            (uint)Service.Length, Service,
            (uint)Account.Length, Account,
            out _, out nint data, out nint itemRef);
        try
        {
            if (status == ItemNotFound) return Task.CompletedTask;
            EnsureSuccess(status, "locate");
            // The reference itself is still released by CFRelease in the finally block.
            EnsureSuccess(SecKeychainItemDelete(itemRef), "delete");
            return Task.CompletedTask;
        }
        finally
        {
            if (data != nint.Zero) SecKeychainItemFreeContent(nint.Zero, data);
            if (itemRef != nint.Zero) CFRelease(itemRef);
        }
    }

    /// <summary>
    /// The operation word and the raw status go into the message, so a failure shows which step
    /// broke.
    /// </summary>
    private static void EnsureSuccess(int status, string operation)
    {
        if (status != 0)
            throw new CredentialStoreUnavailableException(
                $"macOS Keychain could not {operation} the DorneRa credential (status {status}).");
    }

    private static void EnsureMacOs()
    {
        if (!OperatingSystem.IsMacOS())
            throw new PlatformNotSupportedException("Keychain credential storage is available only on macOS.");
    }
}
