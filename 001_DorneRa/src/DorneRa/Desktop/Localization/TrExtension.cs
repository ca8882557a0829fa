using Avalonia.Markup.Xaml;

namespace DorneRa.Desktop.Localization;

/// <summary>
/// {loc:Tr Key}: the text of a key, bound so it follows a language change. It reads nothing from
/// the service provider, so code may pass none.
/// </summary>
public sealed class TrExtension : MarkupExtension
{
    public TrExtension() { }

    public TrExtension(string key) => Key = key;

    public string Key { get; set; } = "";

    public override object ProvideValue(IServiceProvider serviceProvider) => Loc.Binding(Key);
}
