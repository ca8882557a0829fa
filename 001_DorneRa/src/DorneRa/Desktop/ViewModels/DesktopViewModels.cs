using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Maps one accepted Edge culture to its visible locale label and country flag.
/// Cultures without an unambiguous area, such as Spanish, deliberately get a
/// neutral globe rather than guessing a region from the language.
/// </summary>
public sealed record VoiceLanguageOptionViewModel(string Culture, string Label)
{
    public static IReadOnlyList<VoiceLanguageOptionViewModel> ForCultures(IEnumerable<string> cultures)
    {
        // Case-insensitive de-duplication keeps two spellings of one culture from showing twice or
        // making their region look shared.
        var described = cultures
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(Describe)
            .ToArray();
        // Regions named by more than one culture get a language suffix. An empty region (the globe
        // fallback) is never counted as shared.
        var shared = described
            .GroupBy(entry => entry.Region, StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Key.Length > 0 && group.Count() > 1)
            .Select(group => group.Key)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return described
            .OrderBy(entry => entry.Country, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(entry => entry.Language, StringComparer.CurrentCultureIgnoreCase)
            .Select(entry =>
            {
                var sharedRegion = shared.Contains(entry.Region);
                // For example, two cultures for Canada give labels like "🇨🇦  Canada · Français"
                // and "🇨🇦  Canada · English".
                var suffix = sharedRegion ? $" · {entry.Language}" : string.Empty;
                return new VoiceLanguageOptionViewModel(entry.Culture, $"{entry.Flag}  {entry.Country}{suffix}");
            })
            .ToArray();
    }

    private static (string Culture, string Region, string Flag, string Country, string Language) Describe(string culture)
    {
        var locale = culture;
        try
        {
            var info = System.Globalization.CultureInfo.GetCultureInfo(culture);
            // A specific culture takes its parent's native name, so pt-BR reads as the language
            // rather than the regional variant.
            locale = Capitalize((info.IsNeutralCulture ? info : info.Parent).NativeName);
            // Neutral cultures and names without a region part fall through to the globe entry.
            if (!info.IsNeutralCulture && info.Name.Contains('-'))
            {
                var region = new System.Globalization.RegionInfo(info.Name);
                // Flag only maps the letters A to Z onto regional indicators, so any other region
                // code takes the globe.
                if (region.TwoLetterISORegionName.Length == 2 &&
                    region.TwoLetterISORegionName.All(char.IsAsciiLetter))
                {
                    return (culture, region.TwoLetterISORegionName, Flag(region.TwoLetterISORegionName),
                        Capitalize(region.DisplayName), locale);
                }
            }
        }
        catch (Exception ex) when (ex is System.Globalization.CultureNotFoundException or ArgumentException)
        {
        }
        // If the culture is unknown, the raw culture string becomes both the country and the
        // language label.
        return (culture, string.Empty, "🌐", locale, locale);
    }

    // A pair of regional-indicator code points forms the country flag emoji.
    private static string Flag(string region) => string.Concat(
        region.ToUpperInvariant().Select(letter =>
            char.ConvertFromUtf32(0x1F1E6 + letter - 'A')));

    // Native language names may start in lowercase, for example português;
    // labels read more naturally with a capital first letter.
    private static string Capitalize(string text) =>
        text.Length == 0 ? text : char.ToUpper(text[0], System.Globalization.CultureInfo.CurrentCulture) +
                                  text[1..];
}

public sealed record VoiceChoiceViewModel(string Id, string Label);

public sealed record VoiceValueModeOptionViewModel(QuoteVoiceValueMode Mode, string Label);

public sealed record AudioSoundOptionViewModel(AudioCueKind Kind, string Label);

public sealed record WorkspaceAudioSoundOptionViewModel(AudioCueKind Kind, string Label);
