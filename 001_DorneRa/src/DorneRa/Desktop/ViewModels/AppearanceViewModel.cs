/*
 * Holds the appearance settings that the desktop views bind to: the selected theme, the brush
 * colour strings copied from it, the card header options, and the quote highlight options. Each
 * theme change goes through ApplyTheme, which pushes the theme into AppearanceThemeResources and
 * then copies its colours into the bindable string properties. The constructor applies the default
 * theme once, so the resources and properties agree from the start. The highlight duration clamps
 * itself into the range 100 to 5000 ms whenever it is set.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class AppearanceViewModel : ObservableObject
{
    [ObservableProperty]
    private AppearanceThemeOption selectedTheme = AppearanceThemeOption.Resolve("talrivo-dark");

    [ObservableProperty]
    private string mainBackground = "#0A0E13";

    [ObservableProperty]
    private string outerBackground = "#10161D";

    [ObservableProperty]
    private string groupBackground = "#151D26";

    [ObservableProperty]
    private string borderBrush = "#263442";

    [ObservableProperty]
    private string captionForeground = "#AAB7C4";

    [ObservableProperty]
    private string valueForeground = "#EDF2F7";

    [ObservableProperty]
    private string secondaryForeground = "#788897";

    [ObservableProperty]
    private string tapeForeground = "#AAB7C4";

    [ObservableProperty]
    private string footerForeground = "#788897";

    [ObservableProperty]
    private CardHeaderColorMode cardHeaderColor;

    [ObservableProperty]
    private CardHeaderContent cardHeaderContent;

    [ObservableProperty]
    private bool quoteLegendVisible = true;

    [ObservableProperty]
    private QuoteHighlightMode highlightMode = QuoteHighlightMode.ValueBackground;

    [ObservableProperty]
    private int highlightDurationMs = 1000;

    [ObservableProperty]
    private bool quoteBidAskPriceHighlightEnabled = true;

    [ObservableProperty]
    private bool quoteBidAskSizeHighlightEnabled = true;

    [ObservableProperty]
    private bool quoteLastPriceHighlightEnabled = true;

    public ObservableCollection<AppearanceThemeOption> Themes { get; } =
        new(AppearanceThemeOption.All);

    public ObservableCollection<QuoteHighlightModeOptionViewModel> HighlightModes { get; } =
        new()
        {
            new QuoteHighlightModeOptionViewModel(QuoteHighlightMode.Foreground, "Fore"),
            new QuoteHighlightModeOptionViewModel(QuoteHighlightMode.Background, "Back"),
            new QuoteHighlightModeOptionViewModel(QuoteHighlightMode.ValueBackground, "Value Back"),
            new QuoteHighlightModeOptionViewModel(QuoteHighlightMode.Line, "Line")
        };

    public AppearanceViewModel()
    {
        // Without this call, the shared resources and the colour properties would keep their
        // initial values until the theme was first changed.
        ApplyTheme(SelectedTheme);
    }

    public void SelectTheme(AppearanceThemeOption theme)
    {
        SelectedTheme = theme;
        // If the theme differs, the setter above has already applied it through
        // OnSelectedThemeChanged, so it is applied twice. If it is the same theme, the setter
        // raises no change, and only this call re-applies it.
        ApplyTheme(theme);
    }

    public void ApplyTheme(AppearanceThemeOption theme)
    {
        AppearanceThemeResources.Apply(theme);

        MainBackground = theme.MainBackground;
        OuterBackground = theme.OuterBackground;
        GroupBackground = theme.GroupBackground;
        BorderBrush = theme.BorderBrush;
        CaptionForeground = theme.CaptionBrush;
        ValueForeground = theme.ValueBrush;
        SecondaryForeground = theme.SecondaryBrush;
        TapeForeground = theme.TapeBrush;
        FooterForeground = theme.FooterBrush;
    }

    partial void OnSelectedThemeChanged(AppearanceThemeOption value)
    {
        ApplyTheme(value);
    }

    /// <summary>
    /// Assigning the clamped value re-enters this handler once with an in-range value, which stops
    /// there. For example, 50 becomes 100 and 8000 becomes 5000.
    /// </summary>
    partial void OnHighlightDurationMsChanged(int value)
    {
        if (value < 100)
        {
            HighlightDurationMs = 100;
        }
        else if (value > 5000)
        {
            HighlightDurationMs = 5000;
        }
    }
}
