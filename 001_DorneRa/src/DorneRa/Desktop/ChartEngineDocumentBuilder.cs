/*
 * Builds a self-contained chart page from a web bundle on disk. Resolve takes the first candidate
 * index file that exists, and BuildHtml rewrites its HTML before it is paired with the bundle
 * directory's file URI. The rewrite runs in a fixed order. First, a classic script that sets
 * window globals (instrument, initial bars, localized labels, language, debug flag) goes ahead of
 * the module script tag. Then matching stylesheet links become inline style blocks. Last, the
 * module script tag is removed and its file's text is added back as an inline script.
 */
using Avalonia;
using Avalonia.Controls;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

internal static class ChartEngineDocumentBuilder
{
    /// <summary>
    /// Candidates are tried in enumeration order and only the first existing file is used; null
    /// means none existed. A stylesheet or script named by that file but absent on disk surfaces as
    /// a file exception from File.ReadAllText, not as null.
    /// </summary>
    public static ChartEngineDocument? Resolve(
        IEnumerable<string> indexCandidates,
        ChartEngineHostOptions options,
        System.Text.Json.JsonSerializerOptions jsonOptions)
    {
        foreach (var candidate in indexCandidates)
        {
            if (File.Exists(candidate))
            {
                var root = Path.GetDirectoryName(candidate)!;
                var html = File.ReadAllText(candidate);
                html = BuildHtml(html, root, options, jsonOptions);
                // The directory URI travels with the HTML, so references that are not inlined can
                // still resolve against the bundle folder.
                return new ChartEngineDocument(html, CreateDirectoryFileUri(root));
            }
        }

        return null;
    }

    public static string BuildHtml(
        string html,
        string distRoot,
        ChartEngineHostOptions options,
        System.Text.Json.JsonSerializerOptions jsonOptions)
    {
        // The engine expects relative assets. Inline the generated build
        // artifacts so the document does not depend on serving disk files.
        html = InjectChartHostOptions(html, options, jsonOptions);
        // Injection must run before InlineScript, because it anchors on the module script tag that
        // InlineScript deletes; reversed, it would fall back to </head> or the document start.
        html = InlineStylesheet(html, distRoot);
        html = InlineScript(html, distRoot);
        return html;
    }

    /// <summary>
    /// A new dictionary is built on each call, so the texts match whatever Loc.Text returns at that
    /// moment. The keys become property names of window.__talrivoChartLabels.
    /// </summary>
    internal static IReadOnlyDictionary<string, string> Labels()
    {
        return new Dictionary<string, string>
        {
            ["market"] = Loc.Text("Core_Chart_market"),
            ["candles"] = Loc.Text("Core_Chart_candles"),
            ["waiting"] = Loc.Text("Core_Chart_waiting"),
            ["emptyHorizon"] = Loc.Text("Core_Chart_emptyHorizon"),
            ["barCount"] = Loc.Text("Core_Chart_barCount"),
            ["barRange"] = Loc.Text("Core_Chart_barRange"),
            ["last"] = Loc.Text("Core_Chart_last"),
            ["resolution"] = Loc.Text("Core_Chart_resolution"),
            ["horizon"] = Loc.Text("Core_Chart_horizon"),
            ["financialChart"] = Loc.Text("Core_Chart_financialChart"),
            ["session"] = Loc.Text("Core_Chart_session"),
            ["executionStateFaulted"] = Loc.Text("Core_Chart_executionStateFaulted"),
            ["all"] = Loc.Text("Core_Chart_all"),
            ["executionSummary"] = Loc.Text("Core_Chart_executionSummary"),
            ["noAccount"] = Loc.Text("Core_Chart_noAccount"),
            ["showFills"] = Loc.Text("Core_Chart_showFills"),
            ["previous"] = Loc.Text("Core_Chart_previous"),
            ["next"] = Loc.Text("Core_Chart_next"),
            ["executionHelp"] = Loc.Text("Core_Chart_executionHelp"),
            ["chartableHelp"] = Loc.Text("Core_Chart_chartableHelp"),
            ["noFills"] = Loc.Text("Core_Chart_noFills"),
            ["executionDetails"] = Loc.Text("Core_Chart_executionDetails"),
            ["invalidExecutions"] = Loc.Text("Core_Chart_invalidExecutions"),
            ["executionChoose"] = Loc.Text("Core_Chart_executionChoose"),
            ["executionIncomplete"] = Loc.Text("Core_Chart_executionIncomplete"),
            ["executionReceipt"] = Loc.Text("Core_Chart_executionReceipt"),
            ["firstReceived"] = Loc.Text("Core_Chart_firstReceived"),
            ["fee"] = Loc.Text("Core_Chart_fee"),
            ["brokerTime"] = Loc.Text("Core_Chart_brokerTime"),
            ["executionStateUnavailable"] = Loc.Text("Core_Chart_executionStateUnavailable"),
            ["executionStateIncomplete"] = Loc.Text("Core_Chart_executionStateIncomplete"),
            ["executionStateReady"] = Loc.Text("Core_Chart_executionStateReady"),
            ["executionStateLoading"] = Loc.Text("Core_Chart_executionStateLoading"),
            ["executionStateError"] = Loc.Text("Core_Chart_executionStateError"),
            ["executionStateInvalid"] = Loc.Text("Core_Chart_executionStateInvalid"),
            ["executionStateDisconnected"] = Loc.Text("Core_Chart_executionStateDisconnected")
        };
    }

    private static string InjectChartHostOptions(
        string html,
        ChartEngineHostOptions options,
        System.Text.Json.JsonSerializerOptions jsonOptions)
    {
        // Writing "</script>" as "<\/script>" keeps any string value from ending the inline script
        // element early. JavaScript still reads it as the same text.
        var instrumentJson = System.Text.Json.JsonSerializer.Serialize(
            new
            {
                title = options.Title,
                symbol = options.Symbol,
                exchange = options.Exchange,
                currency = options.Currency,
                instrumentKey = options.InstrumentKey,
                contextId = options.ContextId,
                tickSize = options.TickSize,
                priceDigits = options.PriceDigits,
                truncatePrices = options.TruncatePrices
            },
            jsonOptions)
            .Replace("</script>", "<\\/script>", StringComparison.OrdinalIgnoreCase);
        var initialBarsJson = System.Text.Json.JsonSerializer.Serialize(options.InitialBars, jsonOptions)
            .Replace("</script>", "<\\/script>", StringComparison.OrdinalIgnoreCase);
        // Chart-engine JavaScript has no access to the .NET localization
        // catalog, so the display labels are sent with the document.
        var labelsJson = System.Text.Json.JsonSerializer.Serialize(Labels(), jsonOptions)
            .Replace("</script>", "<\\/script>", StringComparison.OrdinalIgnoreCase);
        var languageJson = System.Text.Json.JsonSerializer.Serialize(LocalizationService.Current.ResolvedLanguage, jsonOptions);
        // The $$ raw string makes {{...}} the interpolation holes, so the emitted JavaScript is
        // plain text apart from the serialized values.
        var script = $$"""
<script>
  window.__talrivoChartEngine = "lightweight";
  window.__talrivoChartEmbed = true;
  window.__talrivoChartDebug = {{System.Text.Json.JsonSerializer.Serialize(options.Debug, jsonOptions)}};
  window.__talrivoChartInstrument = {{instrumentJson}};
  window.__talrivoInitialBars = {{initialBarsJson}};
  window.__talrivoChartLabels = {{labelsJson}};
  window.__talrivoChartLanguage = {{languageJson}};
</script>
""";
        // The globals script is a classic script placed before the module tag, so it has already
        // run when the engine code starts.
        if (System.Text.RegularExpressions.Regex.IsMatch(
                html,
                @"<script\s+type=""module""",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant))
        {
            // Every matching tag gets its own copy of the block in front of it. The matched text
            // is rewritten as a single-spaced lowercase `<script type="module"`, so `<SCRIPT
            // type="module" src=…>` continues as `<script type="module" src=…>`.
            return System.Text.RegularExpressions.Regex.Replace(
                html,
                @"<script\s+type=""module""",
                _ => script + Environment.NewLine + @"<script type=""module""",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant,
                TimeSpan.FromSeconds(1));
        }

        // Without a module tag, the block goes before each </head> (any case). With no </head>
        // either, it is prepended to the whole document.
        return html.Contains("</head>", StringComparison.OrdinalIgnoreCase)
            ? System.Text.RegularExpressions.Regex.Replace(
                html,
                "</head>",
                _ => script + Environment.NewLine + "</head>",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)
            : script + Environment.NewLine + html;
    }

    private static string InlineStylesheet(string html, string distRoot)
    {
        // Only links that list rel="stylesheet" before an href under ./assets/ ending in .css are
        // inlined. Links in another attribute order or with other paths stay as they are.
        return System.Text.RegularExpressions.Regex.Replace(
            html,
            """<link\s+rel="stylesheet"[^>]*href="(?<href>\./assets/[^"]+\.css)"[^>]*>""",
            match =>
            {
                // TrimStart strips every leading dot and slash, so "./assets/index-a1.css" becomes
                // "assets/index-a1.css", which is then combined with distRoot.
                var href = match.Groups["href"].Value.TrimStart('.', '/');
                var css = File.ReadAllText(Path.Combine(distRoot, href));
                return "<style>\n" + css + "\n</style>";
            },
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
    }

    private static string InlineScript(string html, string distRoot)
    {
        // The match evaluator fills this captured variable. When several tags match, all are
        // removed and it keeps the text of the last file read.
        var script = string.Empty;
        var withoutModule = System.Text.RegularExpressions.Regex.Replace(
            html,
            """<script\s+type="module"[^>]*src="(?<src>\./assets/[^"]+\.js)"[^>]*></script>""",
            match =>
            {
                var src = match.Groups["src"].Value.TrimStart('.', '/');
                script = File.ReadAllText(Path.Combine(distRoot, src))
                    .Replace("</script>", "<\\/script>", StringComparison.OrdinalIgnoreCase);
                return string.Empty;
            },
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

        // No matching tag, or an empty or whitespace-only file, returns the HTML with any matched
        // tags stripped and nothing appended.
        if (string.IsNullOrWhiteSpace(script))
        {
            return withoutModule;
        }

        // The code is re-emitted as a classic script at the end of the body, so it runs after the
        // globals script placed earlier.
        var scriptTag = "<script>\n" + script + "\n</script>";
        return withoutModule.Contains("</body>", StringComparison.OrdinalIgnoreCase)
            ? System.Text.RegularExpressions.Regex.Replace(
                withoutModule,
                "</body>",
                _ => scriptTag + Environment.NewLine + "</body>",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)
            : withoutModule + Environment.NewLine + scriptTag;
    }

    private static Uri CreateDirectoryFileUri(string directory)
    {
        // Example: "C:\app\dist\" becomes "C:/app/dist" after the full path is taken, the trailing
        // separator is trimmed and separators become forward slashes.
        var normalized = Path.TrimEndingDirectorySeparator(Path.GetFullPath(directory))
            .Replace(Path.DirectorySeparatorChar, '/');
        return new UriBuilder
        {
            Scheme = Uri.UriSchemeFile,
            Host = string.Empty,
            Path = normalized + "/"
        }.Uri;
    }
}
