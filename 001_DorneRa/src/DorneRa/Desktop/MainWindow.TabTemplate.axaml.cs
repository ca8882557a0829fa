/*
 * Builds, in code, the control template used for tabs: a grid that stacks a rounded tab surface
 * with a centred content presenter and a thin accent line pinned to the top edge. The surface and
 * presenter take their background, border, foreground, padding and content from the templated
 * control through template bindings. Each part is registered under its name in the template scope,
 * so it can be found by name after the template is applied. Three chevron path geometries sit
 * alongside for reuse.
 */
using System.Text.Json;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.Controls.Documents;
using TALRIVO.Application.Services;
using TALRIVO.IB.Session;
using Avalonia.Styling;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// The template object is shared by all tabs, but FuncControlTemplate runs BuildTabTemplate for
    /// each control it is applied to, so every tab gets its own visual tree.
    /// </summary>
    private static readonly IControlTemplate TabTemplate = new FuncControlTemplate<ContentControl>(BuildTabTemplate);

    /// <summary>
    /// Being expression-bodied, each read parses the path again and returns a new Geometry
    /// instance.
    /// </summary>
    private static Geometry ChevronDownGeometry => StreamGeometry.Parse("M 2 3 L 6 7 L 10 3");

    private static Geometry ChevronRightGeometry => StreamGeometry.Parse("M 3 2 L 7 6 L 3 10");

    private static Geometry ChevronUpGeometry => StreamGeometry.Parse("M 2 7 L 6 3 L 10 7");

    private static Control BuildTabTemplate(ContentControl owner, INameScope scope)
    {
        var grid = new Grid();

        var tabSurface = new Border { Name = "TabSurface" };
        tabSurface.RegisterInNameScope(scope);
        tabSurface.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        tabSurface.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        tabSurface.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        // Values set at Template priority lose to local values and to styles with trigger
        // selectors, so such styles can override this radius and the other defaults below.
        tabSurface.SetValue(Border.CornerRadiusProperty, new CornerRadius(4, 4, 0, 0), BindingPriority.Template);

        var contentPresenter = new ContentPresenter { Name = "PART_ContentPresenter" };
        contentPresenter.RegisterInNameScope(scope);
        contentPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        contentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        contentPresenter.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
        contentPresenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        contentPresenter.SetValue(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
        contentPresenter.SetValue(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
        tabSurface.Child = contentPresenter;
        grid.Children.Add(tabSurface);

        var activeTabLine = new Border { Name = "ActiveTabLine" };
        activeTabLine.RegisterInNameScope(scope);
        // Binding to the resource observable rather than reading the brush once lets the line
        // follow changes to ThemeAccentBrush.
        activeTabLine.Bind(Border.BackgroundProperty, activeTabLine.GetResourceObservable("ThemeAccentBrush"));
        activeTabLine.SetValue(Layoutable.HeightProperty, 2d, BindingPriority.Template);
        activeTabLine.SetValue(Layoutable.MarginProperty, new Thickness(1, 0, 1, 0), BindingPriority.Template);
        activeTabLine.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
        activeTabLine.SetValue(Border.CornerRadiusProperty, new CornerRadius(2, 2, 0, 0), BindingPriority.Template);
        // Hidden by default; a triggered style can turn it on because this value is only at
        // Template priority.
        activeTabLine.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
        // Excluded from hit testing so pointer input over the line reaches the tab surface beneath
        // it.
        activeTabLine.SetValue(InputElement.IsHitTestVisibleProperty, false, BindingPriority.Template);
        grid.Children.Add(activeTabLine);

        return grid;
    }
}
