/*
 * Defines a fixed catalogue of three colour themes, each a record of hex colour strings for named
 * UI roles, plus read-only alias properties that expose the same colours under other role names.
 * Resolve turns a stored or user-supplied id into one catalogue entry. It accepts three alias
 * names as well as the real ids, and falls back to the first entry. The entry it returns is what
 * AppearanceThemeResources.Apply writes into the application resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Every colour parameter is a string that Apply passes to Color.Parse, so each must be a colour
/// format that Avalonia can parse or Apply throws. Record value equality compares all of these
/// fields.
/// </summary>
public sealed record AppearanceThemeOption(
    string Id,
    string Label,
    string CanvasBackground,
    string SurfaceBackground,
    string RaisedSurfaceBackground,
    string FieldBackground,
    string BorderSubtleBrush,
    string BorderStrongBrush,
    string TextPrimaryBrush,
    string TextSecondaryBrush,
    string TextMutedBrush,
    string PositiveBrush,
    string PositiveMutedBrush,
    string NegativeBrush,
    string NegativeMutedBrush,
    string AccentBrush,
    string WarningBrush,
    string ChartGridBrush,
    string ChartAxisBrush,
    string SelectionBrush,
    string PreviewNote)
{
    /// <summary>
    /// Order matters: All[0] is the fallback for any unknown id. Ids are matched
    /// case-insensitively, so of two ids that differ only in case, only the first would ever be
    /// returned.
    /// </summary>
    public static IReadOnlyList<AppearanceThemeOption> All { get; } =
    [
        new(
            Id: "talrivo-dark",
            Label: "IB Desk Graphite",
            CanvasBackground: "#171C23",
            SurfaceBackground: "#1E252E",
            RaisedSurfaceBackground: "#252F3B",
            FieldBackground: "#252F3B",
            BorderSubtleBrush: "#354350",
            BorderStrongBrush: "#657589",
            TextPrimaryBrush: "#ECF1F6",
            TextSecondaryBrush: "#A9B4C2",
            TextMutedBrush: "#A9B4C2",
            PositiveBrush: "#85BFFF",
            PositiveMutedBrush: "#2B4057",
            NegativeBrush: "#FFBA76",
            NegativeMutedBrush: "#493B2E",
            AccentBrush: "#85BFFF",
            WarningBrush: "#FFBA76",
            ChartGridBrush: "#354350",
            ChartAxisBrush: "#A9B4C2",
            SelectionBrush: "#2B4057",
            PreviewNote: "Graphite surfaces, IBM Plex typography and blue charts, shared with the IB Desk website and morning report."),
        new(
            Id: "ocean",
            Label: "Ocean",
            CanvasBackground: "#071118",
            SurfaceBackground: "#0C1922",
            RaisedSurfaceBackground: "#11232E",
            FieldBackground: "#18303B",
            BorderSubtleBrush: "#24404D",
            BorderStrongBrush: "#3B5C69",
            TextPrimaryBrush: "#E8F2F4",
            TextSecondaryBrush: "#A3BBC1",
            TextMutedBrush: "#738F96",
            PositiveBrush: "#5FC69F",
            PositiveMutedBrush: "#16392E",
            NegativeBrush: "#EE807D",
            NegativeMutedBrush: "#3D2327",
            AccentBrush: "#62A9BE",
            WarningBrush: "#DDB66A",
            ChartGridBrush: "#1C3540",
            ChartAxisBrush: "#6F8F98",
            SelectionBrush: "#183E4B",
            PreviewNote: "A low-glare midnight palette with mineral blue, sea-glass green and soft coral signals."),
        new(
            Id: "carbon",
            Label: "Carbon",
            CanvasBackground: "#0D0F11",
            SurfaceBackground: "#141719",
            RaisedSurfaceBackground: "#1A1E21",
            FieldBackground: "#22272B",
            BorderSubtleBrush: "#2E353A",
            BorderStrongBrush: "#485158",
            TextPrimaryBrush: "#ECEFF1",
            TextSecondaryBrush: "#B2BABF",
            TextMutedBrush: "#7D878D",
            PositiveBrush: "#7BC79B",
            PositiveMutedBrush: "#20352A",
            NegativeBrush: "#E08181",
            NegativeMutedBrush: "#3B2527",
            AccentBrush: "#AAB8C2",
            WarningBrush: "#D4AD62",
            ChartGridBrush: "#292F33",
            ChartAxisBrush: "#7A848A",
            SelectionBrush: "#303A40",
            PreviewNote: "A neutral graphite desk that lets typography and market state carry the hierarchy.")
    ];

    /// <summary>
    /// These aliases return constructor values unchanged, except DotReferenceBrush, which is the
    /// same literal for every theme.
    /// </summary>
    public string MainBackground => CanvasBackground;
    public string OuterBackground => SurfaceBackground;
    /// <summary>
    /// Only the talrivo-dark entry places groups on the base surface; ocean and carbon use the
    /// raised surface, so groups stand out from their container there.
    /// </summary>
    public string GroupBackground => Id == "talrivo-dark" ? SurfaceBackground : RaisedSurfaceBackground;
    public string BorderBrush => BorderSubtleBrush;
    public string CaptionBrush => TextSecondaryBrush;
    public string ValueBrush => TextPrimaryBrush;
    public string SecondaryBrush => TextMutedBrush;
    public string TapeBrush => TextSecondaryBrush;
    public string FooterBrush => TextMutedBrush;
    public string DotBaseBrush => TextMutedBrush;
    public string DotReferenceBrush => "#CDD4DC";
    public string DotUpBrush => PositiveBrush;
    public string DotDownBrush => NegativeBrush;

    /// <summary>
    /// Trims the input, maps the aliases Black, SteelBlue and DimGray to their catalogue ids, then
    /// does a case-insensitive lookup. For example, " steelblue " trims to "steelblue", maps to
    /// "ocean" and returns the Ocean entry, while "CARBON" matches "carbon" directly. Null, blank
    /// or unknown input returns All[0].
    /// </summary>
    public static AppearanceThemeOption Resolve(string? id)
    {
        // A null id stays null here. The "== true" comparisons then treat it as no alias rather
        // than throwing.
        var normalizedId = id?.Trim();
        if (normalizedId?.Equals("Black", StringComparison.OrdinalIgnoreCase) == true)
            normalizedId = "talrivo-dark";
        else if (normalizedId?.Equals("SteelBlue", StringComparison.OrdinalIgnoreCase) == true)
            normalizedId = "ocean";
        else if (normalizedId?.Equals("DimGray", StringComparison.OrdinalIgnoreCase) == true)
            normalizedId = "carbon";
        // Equals with a null argument is false, so a null id falls through to All[0]. An empty
        // string after trimming also matches nothing.
        return All.FirstOrDefault(theme => theme.Id.Equals(normalizedId, StringComparison.OrdinalIgnoreCase)) ?? All[0];
    }
}
