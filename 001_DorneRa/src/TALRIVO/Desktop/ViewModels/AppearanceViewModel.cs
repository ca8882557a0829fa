/*
 * Defines a fixed set of colour themes as records of hex strings, and a view model that exposes
 * the active theme's colours and the quote-highlight settings as bindable properties. Setting
 * SelectedTheme, whether through binding or SelectTheme, leads to ApplyTheme, which copies the
 * theme's brush strings onto the separate colour properties so that bindings refresh. The starting
 * colours are written as literals equal to the Black theme, because field initializers bypass the
 * change callback. A change hook keeps the highlight duration between 100 and 5000 milliseconds.
 */
using System.Collections.ObjectModel;
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// Each instance holds one theme's colours as "#RRGGBB" strings. ApplyTheme does not copy the dot
/// brushes or PreviewNote.
/// </summary>
public sealed record AppearanceThemeOption(
    string Id,
    string Label,
    string MainBackground,
    string OuterBackground,
    string GroupBackground,
    string BorderBrush,
    string CaptionBrush,
    string ValueBrush,
    string SecondaryBrush,
    string TapeBrush,
    string FooterBrush,
    string DotBaseBrush,
    string DotMidBrush,
    string DotUpBrush,
    string DotDownBrush,
    string PreviewNote)
{
    /// <summary>
    /// Order matters here, because Resolve falls back to the last entry, which makes Black the
    /// default theme.
    /// </summary>
    public static IReadOnlyList<AppearanceThemeOption> All { get; } =
    [
        new(
            Id: "SteelBlue",
            Label: "SteelBlue",
            MainBackground: "#808080",
            OuterBackground: "#4682B4",
            GroupBackground: "#F5F5F5",
            BorderBrush: "#000000",
            CaptionBrush: "#000000",
            ValueBrush: "#000000",
            SecondaryBrush: "#000000",
            TapeBrush: "#000000",
            FooterBrush: "#000000",
            DotBaseBrush: "#707070",
            DotMidBrush: "#2F2F2F",
            DotUpBrush: "#D9FFB7",
            DotDownBrush: "#FFCDCD",
            PreviewNote: "Legacy SteelBlue theme: blue outer shell, WhiteSmoke groups, black text."),
        new(
            Id: "DimGray",
            Label: "DimGray",
            MainBackground: "#808080",
            OuterBackground: "#696969",
            GroupBackground: "#696969",
            BorderBrush: "#F2F2F2",
            CaptionBrush: "#F2F2F2",
            ValueBrush: "#FFFFFF",
            SecondaryBrush: "#F2F2F2",
            TapeBrush: "#FFFFFF",
            FooterBrush: "#F2F2F2",
            DotBaseBrush: "#B9B9B9",
            DotMidBrush: "#2E2E2E",
            DotUpBrush: "#32CD32",
            DotDownBrush: "#DC143C",
            PreviewNote: "Legacy gray workstation mode with white captions and bright signals."),
        new(
            Id: "Black",
            Label: "Black",
            MainBackground: "#808080",
            OuterBackground: "#000000",
            GroupBackground: "#000000",
            BorderBrush: "#DCDCDC",
            CaptionBrush: "#DCDCDC",
            ValueBrush: "#FFFFFF",
            SecondaryBrush: "#AEB7C0",
            TapeBrush: "#DCDCDC",
            FooterBrush: "#B0B7C1",
            DotBaseBrush: "#6C7279",
            DotMidBrush: "#444444",
            DotUpBrush: "#00D000",
            DotDownBrush: "#FF0000",
            PreviewNote: "Legacy black desk mode with gainsboro borders and white quote values.")
    ];

    /// <summary>
    /// Matching ignores case, so "dimgray" yields DimGray. Null, empty or unknown ids such as
    /// "Blue" find no match and return All[^1], the Black theme.
    /// </summary>
    public static AppearanceThemeOption Resolve(string? id) =>
        All.FirstOrDefault(theme => theme.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
        ?? All[^1];
}

public sealed partial class AppearanceViewModel : ObservableObject
{
    /// <summary>
    /// Initializing the backing field does not run OnSelectedThemeChanged. That is why the colour
    /// fields below start with literals equal to the Black theme's values.
    /// </summary>
    [ObservableProperty]
    private AppearanceThemeOption selectedTheme = AppearanceThemeOption.Resolve("Black");

    [ObservableProperty]
    private string mainBackground = "#808080";

    [ObservableProperty]
    private string outerBackground = "#000000";

    [ObservableProperty]
    private string groupBackground = "#000000";

    [ObservableProperty]
    private string borderBrush = "#DCDCDC";

    [ObservableProperty]
    private string captionForeground = "#DCDCDC";

    [ObservableProperty]
    private string valueForeground = "#FFFFFF";

    [ObservableProperty]
    private string secondaryForeground = "#AEB7C0";

    [ObservableProperty]
    private string tapeForeground = "#DCDCDC";

    [ObservableProperty]
    private string footerForeground = "#B0B7C1";

    [ObservableProperty]
    private bool dynamicEnabled;

    [ObservableProperty]
    private bool quoteLegendVisible = true;

    [ObservableProperty]
    private QuoteHighlightMode highlightMode = QuoteHighlightMode.ValueBack;

    [ObservableProperty]
    private int highlightDurationMs = 1000;

    /// <summary>
    /// Copies All into an observable collection for binding. Changes to this collection leave All
    /// and Resolve unaffected.
    /// </summary>
    public ObservableCollection<AppearanceThemeOption> Themes { get; } =
        new(AppearanceThemeOption.All);

    public ObservableCollection<QuoteHighlightModeOptionViewModel> HighlightModes { get; } =
    [
        new(QuoteHighlightMode.Fore, "Fore"),
        new(QuoteHighlightMode.Back, "Back"),
        new(QuoteHighlightMode.ValueBack, "Value Back"),
        new(QuoteHighlightMode.Line, "Line")
    ];

    /// <summary>
    /// Any change to SelectedTheme, including one made by a bound selector, pushes that theme's
    /// colours out through ApplyTheme.
    /// </summary>
    partial void OnSelectedThemeChanged(AppearanceThemeOption value) =>
        ApplyTheme(value);

    /// <summary>
    /// Runs after the new value is stored. Assigning the property again re-enters this hook with an
    /// in-range value, which then does nothing. For example, 50 becomes 100, 8000 becomes 5000, and
    /// 1200 stays as it is.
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

    /// <summary>
    /// The generated setter skips notification when the new theme equals the current one, and
    /// records compare by value. The explicit ApplyTheme call therefore still applies the colours
    /// in that case. For a different theme the same values are written twice.
    /// </summary>
    public void SelectTheme(AppearanceThemeOption theme)
    {
        SelectedTheme = theme;
        ApplyTheme(theme);
    }

    public void ApplyTheme(AppearanceThemeOption theme)
    {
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
}
