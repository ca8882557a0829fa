/*
 * Builds Avalonia data templates that turn choice items into display text: the general template
 * labels items through ChoiceLabel, and the card-header template looks up localized text for enum
 * values by their type and member name.
 */
using Avalonia.Controls.Templates;
using DorneRa.Desktop.Localization;
using System;
using System.Reflection;

namespace DorneRa.Desktop.Localization;

public static class ShellPresentation
{
    private static string ChoiceLabel(object? item)
    {
        if (item is null)
        {
            return "";
        }

        if (item is LanguageOption { Code: "system" })
        {
            return Loc.Text("Shell_LanguageAutomatic");
        }

        // Items whose type name contains InstrumentChoice show their own ToString text and skip
        // translation.
        if (item.GetType().Name.Contains("InstrumentChoice", StringComparison.Ordinal))
        {
            return item.ToString() ?? "";
        }

        PropertyInfo? labelProperty = item.GetType().GetProperty("Label");
        // A string-typed Label property supplies the text; otherwise, including when Label has
        // another type, ToString is used.
        string? text = labelProperty?.PropertyType == typeof(string)
            ? labelProperty.GetValue(item)?.ToString()
            : item.ToString();

        return PresentationText.Translate(text, "Shell_", "Core_");
    }

    public static IDataTemplate ChoiceTemplate { get; } =
        Loc.ChoiceTemplate(ChoiceLabel);

    public static IDataTemplate CardHeaderChoiceTemplate { get; } =
        Loc.ChoiceTemplate(item => item is Enum value
            ? Loc.Text($"Shell_Enum_{value.GetType().Name}_{value}")
            : String.Empty);
}
