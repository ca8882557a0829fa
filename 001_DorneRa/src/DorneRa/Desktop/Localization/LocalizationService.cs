/*
 * Keeps the app's UI language choice and serves localized strings in the matching culture through
 * one shared instance. Initialize reads a saved JSON preference, falling back to "system" when the
 * file is absent or cannot be read or parsed, then applies it. ChangeLanguage normalizes the code,
 * optionally saves it, resolves the culture and raises change events, so Initialize must run first
 * for anything to be saved.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text.Json;

namespace DorneRa.Desktop.Localization;

public sealed record LanguageOption(string Code, string Label);

public sealed class LocalizationService : INotifyPropertyChanged
{
    public static LocalizationService Current { get; } = new();
    private readonly ResourceManager _resources = Strings.ResourceManager;
    private string? _settingsPath;
    private CultureInfo _systemCulture = CultureInfo.CurrentUICulture;
    private CultureInfo _culture = CultureInfo.GetCultureInfo("en");
    private string _language = "en";

    public string Language => _language;

    public CultureInfo Culture => _culture;

    public IReadOnlyList<LanguageOption> Languages { get; } =
    [
        new("system", "Automatique / Automatic"),
        new("fr", "Français"),
        new("en", "English")
    ];

    /// <summary>
    /// Any French culture maps to "fr": fr-CA gives "fr", while en-GB gives "en".
    /// </summary>
    public string ResolvedLanguage => _culture.TwoLetterISOLanguageName == "fr" ? "fr" : "en";

    public event PropertyChangedEventHandler? PropertyChanged;

    public event EventHandler? LanguageChanged;

    /// <summary>
    /// A missing key comes back wrapped in brackets, so an untranslated string shows up on screen
    /// instead of failing.
    /// </summary>
    public string this[string key] => _resources.GetString(key, _culture) ?? $"⟦{key}⟧";

    public void Initialize(string path, CultureInfo? systemCulture = null)
    {
        _settingsPath = Path.GetFullPath(path);
        _systemCulture = systemCulture ?? CultureInfo.CurrentUICulture;
        var language = "system";
        try
        {
            if (File.Exists(_settingsPath))
                language = JsonSerializer.Deserialize<Preference>(File.ReadAllText(_settingsPath))?.Language ?? "system";
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            // Settings are non-critical; an unreadable preference must not prevent the app from starting.
            Trace.WriteLine($"UI language preference could not be read: {error.Message}");
        }
        // Passing persist false keeps startup from rewriting the file it just read.
        ChangeLanguage(language, persist: false);
    }

    public void ChangeLanguage(string language, bool persist = true)
    {
        // Unknown codes fall back to "system": "de" or null both become "system".
        language = language is "en" or "fr" ? language : "system";
        if (persist && _settingsPath is { } path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Writing to a uniquely named temporary file and moving it over the target replaces
            // the preference in one step; the finally removes the temporary file if the write or
            // move throws.
            var temporaryPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllText(temporaryPath, JsonSerializer.Serialize(new Preference(language)));
                File.Move(temporaryPath, path, overwrite: true);
            }
            finally
            {
                if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
            }
        }
        _language = language;
        // A system culture of de-DE resolves to English, while fr-CA is kept as it is.
        _culture = language == "system"
            ? _systemCulture.TwoLetterISOLanguageName is "fr" or "en" ? _systemCulture : CultureInfo.GetCultureInfo("en")
            : CultureInfo.GetCultureInfo(language);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }

    private sealed record Preference(string Language);
}
