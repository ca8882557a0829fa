/*
 * Converts a bound value into display text with PresentationText.Translate. The value binding is
 * paired with a binding on LocalizationService.Current's Language in one MultiBinding, so the
 * conversion runs again whenever the language changes. The markup extension builds that binding,
 * and the converter holds the parsed prefixes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace DorneRa.Desktop.Localization;

public sealed class DisplayExtension : MarkupExtension
{
    /// <summary>
    /// The default "." binds to the DataContext itself.
    /// </summary>
    public string Path { get; set; } = ".";

    public DisplayExtension() { }

    public DisplayExtension(string path) => Path = path;

    public string? Prefix { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider) => new MultiBinding
    {
        Bindings =
        {
            new Binding(Path),
            new Binding(nameof(LocalizationService.Language))
            {
                Source = LocalizationService.Current
            }
        },
        Converter = new DisplayConverter(Prefix)
    };
}

internal sealed class DisplayConverter : IMultiValueConverter
{
    private readonly string[] _prefixes;

    /// <summary>
    /// Prefix is a comma list: "Shell_, Core_" becomes ["Shell_", "Core_"], and null or blank
    /// becomes no prefixes.
    /// </summary>
    public DisplayConverter(string? prefix) =>
        _prefixes = prefix?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    ?? Array.Empty<string>();

    /// <summary>
    /// Only values[0] is translated; the Language value is never read. A null or unset first value
    /// gives an empty string.
    /// </summary>
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count > 0 && values[0] is not null and not Avalonia.UnsetValueType
            ? PresentationText.Translate(values[0]?.ToString(), _prefixes)
            : "";
}
