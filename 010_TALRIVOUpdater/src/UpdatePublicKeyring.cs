/*
 * Reads an embedded JSON resource into a dictionary from key id to Ed25519 public-key string.
 * Every failure returns an empty dictionary and sets error, so callers must check error rather
 * than catch exceptions.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

namespace TALRIVO.Updater;

public static class UpdatePublicKeyring
{
    private const string KeyringResourceName = "DorneRa.update-keyring.json";
    /// <summary>
    /// Key ids must be 3 to 64 characters of ASCII letters, digits, dot, underscore or hyphen.
    /// </summary>
    private static readonly Regex KeyIdPattern = new(
        "^[A-Za-z0-9._-]{3,64}$",
        RegexOptions.CultureInvariant);

    public static IReadOnlyDictionary<string, string> LoadKeyring(System.Reflection.Assembly assembly, out string? error)
    {
        error = null;
        using var stream = assembly.GetManifestResourceStream(KeyringResourceName);
        // A missing or empty resource, or one over 128 KiB (131072 bytes), is rejected before
        // parsing.
        if (stream == null || stream.Length <= 0 || stream.Length > 128 * 1024)
        {
            error = "The Ed25519 update public-key keyring is missing or invalid.";
            return new Dictionary<string, string>();
        }

        try
        {
            // Parsing is strict: comments or trailing commas, or nesting deeper than four levels,
            // throw JsonException, which is caught below.
            using var document = JsonDocument.Parse(stream, new JsonDocumentOptions
            {
                AllowTrailingCommas = false,
                CommentHandling = JsonCommentHandling.Disallow,
                MaxDepth = 4,
            });
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                throw new JsonException("The keyring must be an object.");
            }

            var keys = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var property in document.RootElement.EnumerateObject())
            {
                // One bad id, non-string value or repeated id fails the whole keyring instead of
                // skipping that entry; ids compare ordinally, so "key.1" and "KEY.1" are distinct.
                if (!KeyIdPattern.IsMatch(property.Name) ||
                    property.Value.ValueKind != JsonValueKind.String ||
                    !keys.TryAdd(property.Name, property.Value.GetString() ?? string.Empty))
                {
                    throw new JsonException("The keyring contains an invalid or duplicate entry.");
                }
            }

            return keys;
        }
        catch (JsonException)
        {
            error = "The Ed25519 update public-key keyring is invalid.";
            return new Dictionary<string, string>();
        }
    }
}
