/*
 * Gives code-behind access to localized text through LocalizationService.Current: direct lookup
 * and formatting, plus bindings that refresh on language change. Key bindings read the service
 * indexer. Display and expression bindings pass source text through PresentationText.Translate
 * with optional prefixes. The choice template renders list items. Enum format arguments are first
 * looked up under per-area enum keys and otherwise translated by name.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DorneRa.Desktop.Localization;

/// <summary>User-facing text access for manual localization.</summary>
public static class Loc
{
    public static string Text(string key) => LocalizationService.Current[key];

    /// <summary>
    /// The key's text is the format pattern; enum arguments are swapped for their localized names
    /// first.
    /// </summary>
    public static string Format(string key, params object?[] arguments) =>
        string.Format(CultureInfo.CurrentCulture, Text(key), FormatArguments(key, arguments));

    public static void Bind(AvaloniaObject target, AvaloniaProperty property, string key, params object?[] arguments) =>
        target.Bind(property, Binding(key, arguments));

    /// <summary>
    /// Path "[key]" reads the service indexer. With arguments, ArgumentsConverter formats the
    /// looked-up pattern on every conversion. Without them the text is shown as is.
    /// </summary>
    public static Binding Binding(string key, params object?[] arguments) => new("[" + key + "]")
    {
        Source = LocalizationService.Current,
        Converter = arguments.Length == 0 ? null : new ArgumentsConverter(key, arguments),
        Mode = BindingMode.OneWay
    };

    /// <summary>
    /// A null value becomes an empty source string; the Language binding only forces reconversion.
    /// </summary>
    public static MultiBinding DisplayBinding(string value, string prefix = "") => new()
    {
        Bindings =
        {
            new Binding(".") { Source = value ?? "" },
            new Binding(nameof(LocalizationService.Language))
            {
                Source = LocalizationService.Current
            }
        },
        Converter = new DisplayConverter(prefix)
    };

    public static void BindDisplay(AvaloniaObject target, AvaloniaProperty property, string value, string prefix = "") =>
        target.Bind(property, DisplayBinding(value, prefix));

    /// <summary>Tracks the active language without translating a repository value.</summary>
    public static Binding ExpressionBinding(Func<string> render, string prefix = "") => new(nameof(LocalizationService.Language))
    {
        Source = LocalizationService.Current,
        Converter = new ExpressionConverter(render, prefix),
        Mode = BindingMode.OneWay
    };

    public static void BindExpression(this AvaloniaObject target, AvaloniaProperty property, Func<string> render, string prefix = "") =>
        target.Bind(property, ExpressionBinding(render, prefix));

    /// <summary>
    /// Passing true lets Avalonia reuse the TextBlock for other items, since "." rebinds to the new
    /// item. A display function, when given, replaces ToString.
    /// </summary>
    public static IDataTemplate ChoiceTemplate(Func<object, string>? display = null) => new FuncDataTemplate<object?>((_, _) =>
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new MultiBinding
        {
            Bindings =
            {
                new Binding("."),
                new Binding(nameof(LocalizationService.Language))
                {
                    Source = LocalizationService.Current
                }
            },
            Converter = new ChoiceConverter(display)
        });
        return text;
    }, true);

    private static object[] FormatArguments(string key, object?[] arguments)
    {
        var separator = key.IndexOf('_');
        // The prefix is the key up to and including its first underscore: "Trade_Fill" gives
        // "Trade_", while a key with no underscore gives "".
        var prefix = separator < 0 ? "" : key[..(separator + 1)];
        // Arguments that are not enums pass through unchanged.
        return arguments.Select(value =>
        {
            if (value is not Enum enumValue)
                return value;
            // Durable contracts retain enum identity and are localized at the
            // presentation boundary, independent of their C# type namespace.
            string[] prefixes = new[] { prefix, "Trade_", "Replay_", "Shell_", "Core_" }.Distinct(StringComparer.Ordinal).ToArray();
            foreach (var candidatePrefix in prefixes)
            {
                // For an enum Side.Buy under "Trade_Fill", this tries Trade_Enum_Side_Buy, then
                // Replay_, Shell_ and Core_; Distinct drops a repeated prefix.
                var exact = candidatePrefix + "Enum_" + enumValue.GetType().Name + "_" + enumValue;
                var resolved = Text(exact);
                // A lookup echoed back as the key wrapped in ⟦⟧ counts as missing, so the next
                // prefix is tried.
                if (resolved != "⟦" + exact + "⟧") return resolved;
            }
            // If no enum key resolves, the enum's name is translated with the same prefixes.
            return PresentationText.Translate(enumValue.ToString(), prefixes);
        }).ToArray();
    }

    private sealed class ExpressionConverter(Func<string> render, string prefix) : IValueConverter
    {
        private readonly string[] _prefixes = prefix.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>
        /// The bound Language value is ignored; render runs again on each language change, so it
        /// picks up current state.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            PresentationText.Translate(render(), _prefixes);

        public object ConvertBack(
            object? value,
            Type targetType,
            object? parameter,
            CultureInfo culture) =>
            throw new NotSupportedException();
    }

    private sealed class ChoiceConverter(Func<object, string>? display) : IMultiValueConverter
    {
        public object Convert(System.Collections.Generic.IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
            display?.Invoke(values[0]!) ?? values[0]?.ToString() ?? "";
    }

    private sealed class ArgumentsConverter(string key, object?[] arguments) : IValueConverter
    {
        /// <summary>
        /// value is the pattern read from the indexer, and null gives an empty pattern.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            string.Format(CultureInfo.CurrentCulture, value?.ToString() ?? "", FormatArguments(key, arguments));

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
