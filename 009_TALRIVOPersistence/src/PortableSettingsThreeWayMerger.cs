/*
 * Performs a three-way merge of JSON settings: a common baseline, a local copy and a remote copy.
 * Merge wraps each root as a present Node, and MergeNode recurses from there. At each level it
 * takes whichever side changed. It merges objects property by property, and it merges arrays item
 * by item when every item carries a shared, unique identity property. Values both sides changed
 * differently are recorded by path in the shared conflicts list and resolved in favour of remote.
 * Each merged object or array is rebuilt through WriteElement as a new element.
 */
using System.Text;
using System.Text.Json;

namespace TALRIVO.Persistence;

/// <summary>
/// The merged document and the paths where both sides changed the same value differently.
/// </summary>
internal sealed record PortableSettingsMergeResult(JsonElement Document, IReadOnlyList<string> Conflicts);

internal static class PortableSettingsThreeWayMerger
{
    /// <summary>
    /// Candidate identity keys, tried in this order. The first one that every item on all three
    /// sides has, with a non-blank value unique within each side, keys the array merge.
    /// </summary>
    private static readonly string[] StableIdentityProperties =
    [
        "itemId",
        "persistenceKey",
        "instrumentKey",
        "sourceInstrumentKey",
        "benchmarkInstrumentKey",
        "indicatorId",
        "cardId",
        "id",
        "referenceKey",
        "role",
    ];

    public static PortableSettingsMergeResult Merge(
        JsonElement baseDocument,
        JsonElement local,
        JsonElement remote)
    {
        var conflicts = new List<string>();
        var merged = MergeNode(Present(baseDocument), Present(local), Present(remote), "$", conflicts);
        // The merged root must be an object; a winning side that is an array or scalar makes the
        // whole merge fail.
        if (!merged.Exists || merged.Value.ValueKind != JsonValueKind.Object)
        {
            throw new JsonException("The merged portable settings document is not an object.");
        }

        // Clone keeps the result usable even when it is one of the caller's input elements.
        return new PortableSettingsMergeResult(merged.Value.Clone(), conflicts);
    }

    private static Node MergeNode(
        Node baseline,
        Node local,
        Node remote,
        string path,
        List<string> conflicts)
    {
        // Checks run in this order, so an unchanged side yields to the other. For example, base 1,
        // local 1, remote 2 gives 2. Because absence is a Node with Exists false, a deletion on
        // one side with the other side unchanged also propagates.
        if (Equivalent(local, baseline)) return remote;
        if (Equivalent(remote, baseline)) return local;
        if (Equivalent(local, remote)) return local;
        // One side deleted the value while the other changed it. Remote wins, so the value may be
        // dropped.
        if (!local.Exists || !remote.Exists)
        {
            conflicts.Add(path);
            return remote;
        }
        if (local.Value.ValueKind == JsonValueKind.Object &&
            remote.Value.ValueKind == JsonValueKind.Object)
        {
            return Present(MergeObjects(baseline, local.Value, remote.Value, path, conflicts));
        }
        // Arrays without a usable identity property fall through to a conflict, and the remote
        // array replaces the local one wholesale.
        if (local.Value.ValueKind == JsonValueKind.Array &&
            remote.Value.ValueKind == JsonValueKind.Array &&
            TryMergeStableArrays(baseline, local.Value, remote.Value, path, conflicts) is { } merged)
        {
            return Present(merged);
        }

        conflicts.Add(path);
        return remote;
    }

    private static JsonElement MergeObjects(
        Node baseline,
        JsonElement local,
        JsonElement remote,
        string path,
        List<string> conflicts)
    {
        // A missing or non-object baseline acts as an empty object, so every property counts as
        // added.
        var baseProperties = baseline.Exists && baseline.Value.ValueKind == JsonValueKind.Object
            ? baseline.Value.EnumerateObject().ToDictionary(
                property => property.Name,
                property => property.Value,
                StringComparer.Ordinal)
            : new Dictionary<string, JsonElement>(StringComparer.Ordinal);
        var localProperties = local.EnumerateObject().ToDictionary(
            property => property.Name,
            property => property.Value,
            StringComparer.Ordinal);
        var remoteProperties = remote.EnumerateObject().ToDictionary(
            property => property.Name,
            property => property.Value,
            StringComparer.Ordinal);
        // The sorted ordinal union of names makes the output property order independent of the
        // input order.
        var names = baseProperties.Keys
            .Concat(localProperties.Keys)
            .Concat(remoteProperties.Keys)
            .Distinct(StringComparer.Ordinal)
            .Order(StringComparer.Ordinal);

        return WriteElement(writer =>
        {
            writer.WriteStartObject();
            foreach (var name in names)
            {
                var merged = MergeNode(
                    FromDictionary(baseProperties, name),
                    FromDictionary(localProperties, name),
                    FromDictionary(remoteProperties, name),
                    path + "." + name,
                    conflicts);
                // An absent result means the property was deleted, so it is left out.
                if (!merged.Exists) continue;
                writer.WritePropertyName(name);
                merged.Value.WriteTo(writer);
            }
            writer.WriteEndObject();
        });
    }

    private static JsonElement? TryMergeStableArrays(
        Node baseline,
        JsonElement local,
        JsonElement remote,
        string path,
        List<string> conflicts)
    {
        var baseItems = baseline.Exists && baseline.Value.ValueKind == JsonValueKind.Array
            ? baseline.Value.EnumerateArray().ToArray()
            : [];
        var localItems = local.EnumerateArray().ToArray();
        var remoteItems = remote.EnumerateArray().ToArray();
        var all = baseItems.Concat(localItems).Concat(remoteItems).ToArray();
        // When all three arrays are empty, the result is an empty array.
        if (all.Length == 0) return local.Clone();

        var identityProperty = StableIdentityProperties.FirstOrDefault(candidate =>
            all.All(item => TryGetStableIdentity(item, candidate, out _)) &&
            HasUniqueIdentities(baseItems, candidate) &&
            HasUniqueIdentities(localItems, candidate) &&
            HasUniqueIdentities(remoteItems, candidate));
        if (identityProperty is null) return null;

        var baseMap = ToIdentityMap(baseItems, identityProperty);
        var localMap = ToIdentityMap(localItems, identityProperty);
        var remoteMap = ToIdentityMap(remoteItems, identityProperty);
        // Remote order comes first, then local-only identities, then base-only ones. For example,
        // remote [b,a] and local [a,c] with no base give b,a,c. Item c survives because its remote
        // and base are both absent, so local's copy is returned.
        var order = remoteItems.Select(item => Identity(item, identityProperty))
            .Concat(localItems.Select(item => Identity(item, identityProperty)))
            .Concat(baseItems.Select(item => Identity(item, identityProperty)))
            .Distinct(StringComparer.Ordinal)
            .ToArray();

        return WriteElement(writer =>
        {
            writer.WriteStartArray();
            foreach (var identity in order)
            {
                var merged = MergeNode(
                    FromDictionary(baseMap, identity),
                    FromDictionary(localMap, identity),
                    FromDictionary(remoteMap, identity),
                    $"{path}[{identityProperty}={identity}]",
                    conflicts);
                if (merged.Exists) merged.Value.WriteTo(writer);
            }
            writer.WriteEndArray();
        });
    }

    private static bool HasUniqueIdentities(IEnumerable<JsonElement> items, string property)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // The check fails at the first item that has no identity or repeats one already seen in
        // this list.
        return items.All(item => TryGetStableIdentity(item, property, out var identity) && seen.Add(identity));
    }

    private static Dictionary<string, JsonElement> ToIdentityMap(
        IEnumerable<JsonElement> items,
        string property) => items.ToDictionary(
            item => Identity(item, property),
            item => item,
            StringComparer.Ordinal);

    private static string Identity(JsonElement item, string property)
    {
        // This is only called after every item passed the identity check, so the ignored result is
        // true.
        TryGetStableIdentity(item, property, out var identity);
        return identity;
    }

    private static bool TryGetStableIdentity(JsonElement item, string property, out string identity)
    {
        identity = string.Empty;
        if (item.ValueKind != JsonValueKind.Object || !item.TryGetProperty(property, out var value))
            return false;
        // Numbers compare by raw text, so 1 and 1.0 are different identities. Other kinds, and
        // blank strings, fail the check.
        identity = value.ValueKind switch
        {
            JsonValueKind.String => value.GetString() ?? string.Empty,
            JsonValueKind.Number => value.GetRawText(),
            _ => string.Empty,
        };
        return !string.IsNullOrWhiteSpace(identity);
    }

    private static Node FromDictionary(
        IReadOnlyDictionary<string, JsonElement> values,
        string key) => values.TryGetValue(key, out var value) ? Present(value) : default;

    private static Node Present(JsonElement value) => new(true, value);

    /// <summary>
    /// Two absent nodes are equal whatever their Value holds. Present nodes are compared
    /// structurally.
    /// </summary>
    private static bool Equivalent(in Node left, in Node right) =>
        left.Exists == right.Exists && (!left.Exists || JsonElement.DeepEquals(left.Value, right.Value));

    private static JsonElement WriteElement(Action<Utf8JsonWriter> write)
    {
        using var stream = new MemoryStream();
        // The writer is disposed, and so flushed, before the stream is read; otherwise buffered
        // bytes would be missing.
        using (var writer = new Utf8JsonWriter(stream))
            write(writer);
        using var document = JsonDocument.Parse(stream.ToArray());
        // The parsed document is disposed on return, so the root has to be cloned.
        return document.RootElement.Clone();
    }

    /// <summary>
    /// Exists false with a default Value means a missing property or item, which is distinct from
    /// JSON null.
    /// </summary>
    private readonly record struct Node(bool Exists, JsonElement Value);
}
