namespace TALRIVO.Commercial;

/// <summary>
/// Two-way sync of keyed items against the versions both sides had at the last sync: a side that
/// kept the known version takes the other side's change or deletion; when both changed, the more
/// recently updated copy wins. Returns the new known versions.
/// </summary>
internal static class TwoWaySync
{
    public static async Task<Dictionary<string, string>> RunAsync<T>(
        IReadOnlyList<T> local, IReadOnlyList<T> remote, IReadOnlyDictionary<string, string> known,
        Func<T, string> key, Func<T, string> version, Func<T, DateTimeOffset> updated,
        Func<T, Task> upload, Func<T, Task> removeRemote, Func<T, T?, Task> download, Func<T, Task> removeLocal)
    {
        var mine = local.ToDictionary(key, StringComparer.Ordinal);
        var theirs = remote.ToDictionary(key, StringComparer.Ordinal);
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var name in mine.Keys.Union(theirs.Keys))
        {
            mine.TryGetValue(name, out var l);
            theirs.TryGetValue(name, out var r);
            var basis = known.GetValueOrDefault(name);
            if (l is not null && r is not null)
            {
                if (version(l) == version(r)) { }
                else if (version(l) == basis || version(r) != basis && updated(r) > updated(l)) await download(r, l);
                else await upload(l);
                result[name] = version(version(l) == basis || version(r) != basis && updated(r) > updated(l) ? r : l);
            }
            else if (l is not null)
            {
                if (basis is not null && version(l) == basis) { await removeLocal(l); continue; }
                await upload(l);
                result[name] = version(l);
            }
            else if (r is not null)
            {
                if (basis is not null && version(r) == basis) { await removeRemote(r); continue; }
                await download(r, default);
                result[name] = version(r);
            }
        }
        return result;
    }
}
