/*
 * Builds one self-contained chart page from the first candidate index file that exists. Host
 * options become a script that sets window globals. That script is placed before the module script
 * tag, so the globals are set before the chart code runs. Then a matching ./assets stylesheet link
 * and module script are replaced by the contents of their files, read from the index's directory.
 * Resolve pairs the page with a file URI for that directory, or returns null when no candidate
 * exists.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

namespace TALRIVO.Desktop;

internal static class ChartEngineDocumentBuilder
{
	public static ChartEngineDocument? Resolve(IEnumerable<string> indexCandidates, ChartEngineHostOptions options, JsonSerializerOptions jsonOptions)
	{
		foreach (var path in indexCandidates)
		{
			if (!File.Exists(path))
			{
				continue;
			}

			var directory = Path.GetDirectoryName(path)!;
			var html = File.ReadAllText(path);
			html = BuildHtml(html, directory, options, jsonOptions);

			return new ChartEngineDocument(html, CreateDirectoryFileUri(directory));
		}

		return null;
	}

	public static string BuildHtml(
		string html,
		string distRoot,
		ChartEngineHostOptions options,
		JsonSerializerOptions jsonOptions)
	{
		html = InjectChartHostOptions(html, options, jsonOptions);
		html = InlineStylesheet(html, distRoot);
		html = InlineScript(html, distRoot);

		return html;
	}

	private static string InjectChartHostOptions(
		string html,
		ChartEngineHostOptions options,
		JsonSerializerOptions jsonOptions)
	{
		// Replacing "</script>" with "<\/script>" stops a string value from closing the inline
		// script early; JavaScript reads the escaped slash as the same text.
		var instrument = JsonSerializer.Serialize(new
			{
				title = options.Title,
				symbol = options.Symbol,
				exchange = options.Exchange,
				currency = options.Currency,
				tickSize = options.TickSize,
				priceDigits = options.PriceDigits,
			}, jsonOptions)
			.Replace("</script>", "<\\/script>", StringComparison.OrdinalIgnoreCase);

		var initialBars = JsonSerializer.Serialize(options.InitialBars, jsonOptions)
			.Replace("</script>", "<\\/script>", StringComparison.OrdinalIgnoreCase);

		var script = $$"""
		<script>
		  window.__talrivoChartEngine = "lightweight";
		  window.__talrivoChartEmbed = true;
		  window.__talrivoChartDebug = {{JsonSerializer.Serialize(options.Debug, jsonOptions)}};
		  window.__talrivoChartInstrument = {{instrument}};
		  window.__talrivoInitialBars = {{initialBars}};
		</script>
		""";

		// The options script goes before every module script tag. With no such tag it goes before
		// </head>, or at the very start when there is no </head>.
		if (Regex.IsMatch(html, "<script\\s+type=\"module\"", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
		{
			return Regex.Replace(
				html,
				"<script\\s+type=\"module\"",
				_ => script + Environment.NewLine + "<script type=\"module\"",
				RegexOptions.IgnoreCase | RegexOptions.CultureInvariant,
				TimeSpan.FromSeconds(1));
		}

		if (!html.Contains("</head>", StringComparison.OrdinalIgnoreCase))
		{
			return script + Environment.NewLine + html;
		}

		return Regex.Replace(
			html,
			"</head>",
			_ => script + Environment.NewLine + "</head>",
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
	}

	private static string InlineStylesheet(string html, string distRoot)
	{
		return Regex.Replace(
			html,
			"""<link\s+rel="stylesheet"[^>]*href="(?<href>\./assets/[^"]+\.css)"[^>]*>""",
			match =>
			{
				// TrimStart strips leading dots and slashes, so "./assets/index.css" becomes
				// "assets/index.css" under distRoot.
				var relativePath = match.Groups["href"].Value.TrimStart('.', '/');
				var css = File.ReadAllText(Path.Combine(distRoot, relativePath));

				return $"<style>\n{css}\n</style>";
			},
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
	}

	private static string InlineScript(string html, string distRoot)
	{
		// Filled inside the match callback; each matching module tag is removed from the HTML.
		var script = string.Empty;

		var scriptless = Regex.Replace(
			html,
			"""<script\s+type="module"[^>]*src="(?<src>\./assets/[^"]+\.js)"[^>]*></script>""",
			match =>
			{
				var relativePath = match.Groups["src"].Value.TrimStart('.', '/');
				script = File.ReadAllText(Path.Combine(distRoot, relativePath))
					.Replace("</script>", "<\\/script>", StringComparison.OrdinalIgnoreCase);

				return string.Empty;
			},
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		// With no match or a blank file there is nothing to append, but the tag of a blank file
		// has still been removed.
		if (string.IsNullOrWhiteSpace(script))
		{
			return scriptless;
		}

		// The code is appended as a classic script without type="module", placed just before
		// </body> or at the end.
		var scriptTag = "<script>\n" + script + "\n</script>";

		if (!scriptless.Contains("</body>", StringComparison.OrdinalIgnoreCase))
		{
			return scriptless + Environment.NewLine + scriptTag;
		}

		return Regex.Replace(
			scriptless,
			"</body>",
			_ => scriptTag + Environment.NewLine + "</body>",
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
	}

	private static Uri CreateDirectoryFileUri(string directory)
	{
		var normalizedPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(directory))
			.Replace(Path.DirectorySeparatorChar, '/');

		return new UriBuilder
		{
			Scheme = Uri.UriSchemeFile,
			Host = string.Empty,
			Path = normalizedPath + "/",
		}.Uri;
	}
}
