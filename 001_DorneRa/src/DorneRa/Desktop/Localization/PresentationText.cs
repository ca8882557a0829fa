/*
 * Translates display text that may already be in English or French into the current culture by
 * finding which resource entry the text came from. Resource entries whose keys start with the
 * given prefixes are indexed once per prefix set, and then matched in order: exact text first,
 * then a leading "label: " prefix, then format templates turned into regexes. Lines of multi-line
 * text are translated one by one when the whole text finds no match. Results are cached per
 * culture, prefix set and input, and a multi-value binding re-runs the lookup whenever the
 * service's Language changes.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.VisualTree;

namespace DorneRa.Desktop.Localization;

public static class PresentationText
{
    private static readonly System.Resources.ResourceManager Resources = new("DorneRa.Desktop.Localization.Strings", typeof(PresentationText).Assembly);
    /// <summary>
    /// Maps culture, prefix list and input to the final result, and is read and written only under
    /// Sync.
    /// </summary>
    private static readonly Dictionary<string, string> Cache = new(StringComparer.Ordinal);
    private static readonly object Sync = new();
    /// <summary>
    /// Built indexes keyed by the comma-joined prefix list, so each distinct prefix set is loaded
    /// from resources once.
    /// </summary>
    private static readonly Dictionary<string, Scope> Scopes = new(StringComparer.Ordinal);

    private sealed record Scope(Dictionary<string, Entry[]> Literals, Lazy<(Entry Entry, Template Pattern)[]> Templates, (Entry Entry, string Source)[] Prefixes);

    public static string Translate(string value, params string[] prefixes)
    {
        return TranslateCore(value, prefixes, 0, null);
    }

    private static string TranslateCore(string value, string[] prefixes, int depth, MatchBudget? budget)
    {
        // Null becomes "", and empty text, text over 8192 chars or text with no letters is
        // returned untranslated without caching.
        if (string.IsNullOrEmpty(value) || value.Length > 8192 || !value.Any(char.IsLetter)) return value ?? "";
        prefixes = prefixes.Length == 0 ? ["Shell_", "Core_"] : prefixes;
        var culture = LocalizationService.Current.Culture;
        // Null characters separate the parts, so a prefix list and a value containing commas
        // cannot run into each other in the key.
        var key = $"{culture.Name}\0{string.Join(',', prefixes)}\0{value}";
        lock (Sync)
        {
            if (Cache.TryGetValue(key, out var cached)) return cached;
        }

        var scopeKey = string.Join(',', prefixes);
        Scope scope;
        lock (Sync)
        {
            if (!Scopes.TryGetValue(scopeKey, out var created))
            {
                // The index is built while holding the lock, so callers that start together with
                // the same prefixes share one Scope.
                var allowed = Load(prefixes);
                // Each entry is indexed by its English, its French and English with "IB Desk"
                // written as "DorneRa", so text already in either language maps back to the same
                // key.
                var literals = allowed.SelectMany(entry => new[] { (Key: entry.English, Entry: entry), (Key: entry.French, Entry: entry), (Key: entry.English.Replace("IB Desk", "DorneRa", StringComparison.Ordinal), Entry: entry) })
                    .GroupBy(item => item.Key, StringComparer.Ordinal)
                    .ToDictionary(group => group.Key, group => group.Select(item => item.Entry).Distinct().ToArray(), StringComparer.Ordinal);
                // Template regexes are built only the first time literal and prefix lookups both
                // fail for this scope, and are sorted so the most letter-heavy templates come
                // first.
                var templates = new Lazy<(Entry Entry, Template Pattern)[]>(() => allowed
                    .SelectMany(entry => new[] { entry.English, entry.French, entry.English.Replace("IB Desk", "DorneRa", StringComparison.Ordinal) }.Distinct(StringComparer.Ordinal).Select(Compile).Where(pattern => pattern is not null).Select(pattern => (entry, pattern: pattern!)))
                    .OrderByDescending(item => item.pattern.Specificity).ThenBy(item => item.entry.Priority)
                    .ToArray());
                // Only sources ending in ": " act as prefixes, so "Error: disk full" can map
                // "Error: " to its translation and keep "disk full" as written.
                var prefixEntries = allowed.SelectMany(entry => new[] { entry.English, entry.French, entry.English.Replace("IB Desk", "DorneRa", StringComparison.Ordinal) }.Distinct(StringComparer.Ordinal).Select(source => (entry, source)))
                    .Where(item => item.source.EndsWith(": ", StringComparison.Ordinal)).ToArray();
                scope = new Scope(literals, templates, prefixEntries);
                Scopes[scopeKey] = scope;
            }
            else scope = created;
        }

        var exact = scope.Literals.GetValueOrDefault(value) ?? [];
        var translations = new HashSet<string>(StringComparer.Ordinal);
        if (exact.Length > 0)
        {
            // Lower priority means an earlier prefix, so with ["Shell_", "Core_"] a Shell_ entry
            // beats a Core_ entry with the same text.
            var priority = exact.Min(entry => entry.Priority);
            foreach (var entry in exact.Where(entry => entry.Priority == priority))
                translations.Add(Resources.GetString(entry.Key, culture) ?? value);
        }
        else
        {
            var matchedPrefix = -1;
            var matchedPriority = int.MaxValue;
            foreach (var (entry, source) in scope.Prefixes)
            {
                if (source.Length < matchedPrefix) continue;
                if (source.Length == matchedPrefix && entry.Priority > matchedPriority) continue;
                if (!value.StartsWith(source, StringComparison.Ordinal)) continue;
                if (source.Length > matchedPrefix || entry.Priority < matchedPriority)
                {
                    translations.Clear();
                    matchedPrefix = source.Length;
                    matchedPriority = entry.Priority;
                }
                translations.Add((Resources.GetString(entry.Key, culture) ?? source) + value[source.Length..]);
            }
        }

        if (exact.Length == 0 && translations.Count == 0)
        {
            var matchedSpecificity = -1;
            var matchedPriority = int.MaxValue;
            budget ??= new MatchBudget();
            foreach (var (entry, template) in scope.Templates.Value)
            {
                // Templates are sorted by specificity, so once one has matched, no less specific
                // template can replace it and the loop can stop.
                if (template.Specificity < matchedSpecificity) break;
                if (template.Specificity == matchedSpecificity && entry.Priority > matchedPriority) continue;
                // Plain substring check on the longest literal piece, which avoids running a regex
                // that cannot match.
                if (!value.Contains(template.RequiredLiteral, StringComparison.Ordinal)) continue;
                // One budget is shared by every line of a multi-line call, and running out returns
                // the text untranslated and not cached.
                if (budget.Remaining-- <= 0) return value;
                Match m;
                try { m = template.Pattern.Value.Match(value); }
                catch (RegexMatchTimeoutException) { return value; }
                if (!m.Success) continue;
                // Indexes the template never uses get an empty string, because a missing group
                // name yields an empty Value.
                var args = new object[template.ArgumentCount];
                for (var i = 0; i < args.Length; i++) args[i] = m.Groups["a" + i].Value;
                string translated;
                // A translation whose placeholders do not fit the captured arguments throws
                // FormatException, and that template is skipped.
                try { translated = string.Format(CultureInfo.InvariantCulture, Resources.GetString(entry.Key, culture) ?? entry.English, args); }
                catch (FormatException) { continue; }
                if (template.Specificity > matchedSpecificity || entry.Priority < matchedPriority)
                {
                    translations.Clear();
                    matchedSpecificity = template.Specificity;
                    matchedPriority = entry.Priority;
                }
                translations.Add(translated);
            }
        }

        // Only the top-level call splits lines, at most 12, and each line keeps its trailing "\r"
        // so CRLF text is rebuilt as it came in.
        if (depth == 0 && translations.Count == 0 && value.Contains('\n'))
        {
            budget ??= new MatchBudget();
            var parts = value.Split('\n');
            if (parts.Length <= 12)
            {
                for (var i = 0; i < parts.Length; i++)
                {
                    var carriageReturn = parts[i].EndsWith('\r');
                    var line = carriageReturn ? parts[i][..^1] : parts[i];
                    parts[i] = TranslateCore(line, prefixes, depth + 1, budget) + (carriageReturn ? "\r" : "");
                }
                value = string.Join('\n', parts);
            }
        }
        // Two or more differing candidates count as ambiguous, so the input (or its line-by-line
        // translation) is returned instead.
        var result = translations.Count == 1 ? translations.Single() : value;

        lock (Sync)
        {
            // The cache is emptied all at once when it reaches 2048 entries, rather than evicting
            // single entries.
            if (Cache.Count >= 2048) Cache.Clear();
            Cache[key] = result;
        }
        return result;
    }

    private sealed class MatchBudget
    {
        /// <summary>
        /// Maximum number of regex match attempts for one top-level Translate call.
        /// </summary>
        public int Remaining = 8;
    }

    /// <summary>
    /// The second binding makes the converter run again when LocalizationService.Current's Language
    /// changes, even though the source text is the same.
    /// </summary>
    public static MultiBinding Binding(string value, params string[] prefixes) => new()
    {
        Bindings = { new Binding { Source = value ?? "" }, new Binding("Language") { Source = LocalizationService.Current } },
        Converter = new SnapshotConverter(prefixes)
    };

    private sealed record Entry(string Key, string English, string French, int Priority);

    private static Entry[] Load(string[] prefixes)
    {
        // The English resource set is the catalogue of keys, and French is looked up per key in
        // Load.
        var set = Resources.GetResourceSet(CultureInfo.GetCultureInfo("en"), true, true);
        if (set is null) return [];
        return set.Cast<DictionaryEntry>()
            .Where(e => e.Key is string key && e.Value is string && prefixes.Any(prefix => key.StartsWith(prefix, StringComparison.Ordinal)))
            .Select(e =>
            {
                var key = (string)e.Key;
                var english = (string)e.Value!;
                var french = Resources.GetString(key, CultureInfo.GetCultureInfo("fr")) ?? english;
                // Priority is the index of the first prefix the key starts with.
                return new Entry(key, english, french, Array.FindIndex(prefixes, prefix => key.StartsWith(prefix, StringComparison.Ordinal)));
            })
            .ToArray();
    }

    private sealed record Template(Lazy<Regex> Pattern, int ArgumentCount, int Specificity, string RequiredLiteral);

    private static Template? Compile(string value)
    {
        if (!value.Contains('{')) return null;
        // Matches {n}, {n,align} and {n:format}, but not braces next to another brace, so escaped
        // "{{" and "}}" stay literal.
        var placeholders = Regex.Matches(value, @"(?<!\{)\{(?<n>\d+)(?:,-?\d+)?(?::[^{}]*)?\}(?!\})");
        if (placeholders.Count == 0) return null;
        var pattern = new StringBuilder(@"\A");
        var start = 0;
        var literalSpecificity = 0;
        var argumentCount = 0;
        var requiredLiteral = "";
        var numberedArguments = new HashSet<int>();
        foreach (Match placeholder in placeholders)
        {
            var literal = value[start..placeholder.Index].Replace("{{", "{").Replace("}}", "}");
            // Specificity counts letters in the literal text, so "Saved {0} of {1}" scores 5 + 2 =
            // 7 and gives \ASaved (?<a0>[\s\S]*?) of (?<a1>[\s\S]*?)\z.
            literalSpecificity += literal.Count(char.IsLetter);
            pattern.Append(Regex.Escape(literal));
            if (literal.Length > requiredLiteral.Length) requiredLiteral = literal;
            var index = int.Parse(placeholder.Groups["n"].Value, CultureInfo.InvariantCulture);
            argumentCount = Math.Max(argumentCount, index + 1);
            // A placeholder index of 32 or more makes the text not count as a template.
            if (argumentCount > 32) return null;
            // The first use of an index captures lazily, and a repeat back-references it, so both
            // places must hold the same text.
            pattern.Append(numberedArguments.Add(index) ? $@"(?<a{index}>[\s\S]*?)" : $@"\k<a{index}>");
            start = placeholder.Index + placeholder.Length;
        }
        var tail = value[start..].Replace("{{", "{").Replace("}}", "}");
        literalSpecificity += tail.Count(char.IsLetter);
        pattern.Append(Regex.Escape(tail)).Append(@"\z");
        if (tail.Length > requiredLiteral.Length) requiredLiteral = tail;
        // Avoid broad fragments; require at least twelve letters when the
        // template begins with a placeholder.
        if (literalSpecificity < 3 || placeholders[0].Index == 0 && literalSpecificity < 12) return null;
        return new Template(new Lazy<Regex>(() => new Regex(pattern.ToString(), RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(1))), argumentCount, literalSpecificity, requiredLiteral);
    }

    private sealed class SnapshotConverter(string[] prefixes) : IMultiValueConverter
    {
        /// <summary>
        /// Null, unset or missing source values show as empty text instead of being translated.
        /// </summary>
        public object? Convert(System.Collections.Generic.IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
            values.Count == 0 || values[0] is null || ReferenceEquals(values[0], AvaloniaProperty.UnsetValue) ? "" : Translate(values[0]?.ToString()!, prefixes);
    }
}
