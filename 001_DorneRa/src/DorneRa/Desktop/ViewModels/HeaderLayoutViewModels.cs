/*
 * View models for the configured header layout: each row holds its height and blocks, and each
 * block wraps its definition, the workspace and an optional market projection. Sizes, the label
 * and the block kind are all derived from the definition's width, label and kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Input;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>One configured header row and its blocks.</summary>
public sealed record HeaderRowViewModel(double Height, IReadOnlyList<HeaderBlockViewModel> Blocks);

/// <summary>Projection of one configured header block.</summary>
public sealed class HeaderBlockViewModel
{
    public HeaderBlockViewModel(
        HeaderBlockDefinition definition,
        MainWindowViewModel workspace,
        MarketPulseItemViewModel? market)
    {
        Definition = definition;
        Workspace = workspace;
        Market = market;
    }

    public HeaderBlockDefinition Definition { get; }
    public MainWindowViewModel Workspace { get; }

    /// <summary>Market projection of this block, if any.</summary>
    public MarketPulseItemViewModel? Market { get; }

    public double Width => Definition.Width;
    /// <summary>
    /// For clock blocks this returns NaN, which Avalonia treats as an unset width so the control
    /// sizes itself.
    /// </summary>
    public double LayoutWidth => IsClock ? double.NaN : Width;
    /// <summary>
    /// The title width is the block width minus 80, with a floor of 40, for example 100 gives 40
    /// and 200 gives 120.
    /// </summary>
    public double TitleWidth => Math.Max(40d, Width - 80d);

    /// <summary>
    /// The font size is (Width − 24) / 4.8, clamped to the range 18 to 26. For example, a width of
    /// 120 gives 20, and a width of 200 gives about 36.7, which is capped at 26.
    /// </summary>
    public double ClockFontSize => Math.Clamp((Width - 24d) / 4.8d, 18d, 26d);

    /// <summary>Explicit label when present.</summary>
    public string Label => !string.IsNullOrWhiteSpace(Definition.Label)
        ? Definition.Label
        : IsClock ? "Clock" : (Market?.Label ?? "Market");

    /// <summary>
    /// Kind is compared exactly and case-sensitively, so any other kind is neither a clock nor a
    /// market.
    /// </summary>
    public bool IsClock => Definition.Kind == "Clock";
    public bool IsMarket => Definition.Kind == "Market";
}
