// Stand-in for the product's cloud API: what it keeps. Items (JSON) per account, area and key, in
// memory and, when a folder is given, one file per item there, read back at the next start.
using System.Text.Json.Nodes;

namespace CloudApi;

public sealed class CloudStore
{
    private readonly Dictionary<(string Account, string Area, string Key), JsonNode> _items = [];
    private readonly string? _folder;

    /// <summary>Held by a caller that reads and then writes, so the two are one step.</summary>
    public object Sync { get; } = new();

    public CloudStore(string? folder)
    {
        _folder = folder is null ? null : Path.GetFullPath(folder);
        if (_folder is null || !Directory.Exists(_folder)) return;
        foreach (var file in Directory.EnumerateFiles(_folder, "*.json", SearchOption.AllDirectories))
        {
            var parts = Path.GetRelativePath(_folder, file).Split(Path.DirectorySeparatorChar);
            if (parts.Length == 3 && JsonNode.Parse(File.ReadAllText(file)) is { } value)
                _items[(Uri.UnescapeDataString(parts[0]), parts[1], Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(parts[2])))] = value;
        }
    }

    public JsonNode? Get(string account, string area, string key)
    {
        lock (Sync) return _items.GetValueOrDefault((account, area, key))?.DeepClone();
    }

    public List<JsonNode> List(string account, string area)
    {
        lock (Sync) return _items.Where(item => item.Key.Account == account && item.Key.Area == area).Select(item => item.Value.DeepClone()).ToList();
    }

    public void Put(string account, string area, string key, JsonNode value)
    {
        lock (Sync)
        {
            _items[(account, area, key)] = value.DeepClone();
            if (PathOf(account, area, key) is not { } path) return;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path + ".tmp", value.ToJsonString());
            File.Move(path + ".tmp", path, overwrite: true);
        }
    }

    public bool Delete(string account, string area, string key)
    {
        lock (Sync)
        {
            if (PathOf(account, area, key) is { } path) File.Delete(path);
            return _items.Remove((account, area, key));
        }
    }

    private string? PathOf(string account, string area, string key) =>
        _folder is null ? null : Path.Combine(_folder, Uri.EscapeDataString(account), area, Uri.EscapeDataString(key) + ".json");
}
