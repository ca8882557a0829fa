using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;

namespace TALRIVO.Desktop;

public partial class MainWindow : Window
{
    // Chevron nach unten (eingeklappt)
    private static Geometry CreateChevronDownGeometry()
    {
        // Apex (6,7) sits below both ends (y=3).
        return StreamGeometry.Parse("M 2 3 L 6 7 L 10 3");
    }

    // Chevron nach oben (ausgeklappt)
    private static Geometry CreateChevronUpGeometry()
    {
        return StreamGeometry.Parse("M 2 7 L 6 3 L 10 7");
    }

    // Item-Template; der Inhalt wird je Element neu aufgebaut
    private static IDataTemplate CreateItemTemplate()
    {
        // Both lambda arguments are ignored, so the built content never depends on the item.
        return new FuncDataTemplate<object>((_, _) => BuildItemTemplateContent());
    }
}
