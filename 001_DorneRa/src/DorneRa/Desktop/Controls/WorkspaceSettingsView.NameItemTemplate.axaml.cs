/*
 * Supplies a shared template that renders each item as a text block showing its Name.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;

namespace DorneRa.Desktop.Controls;

public partial class WorkspaceSettingsView : UserControl
{
    private static readonly FuncDataTemplate<object> NameItemTemplate = new((_, _) =>
    {
        var text = new TextBlock();
        // Reflection resolves Name at runtime, so the item type need not be known when compiling.
        text.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        return text;
    });
}
