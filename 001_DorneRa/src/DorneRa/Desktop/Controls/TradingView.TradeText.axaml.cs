/*
 * Builds wrapping text blocks for the trade view, filled from a DisplayExtension with the "Trade_"
 * prefix, and the two builders differ only in vertical margin; SetDisplayText applies whatever the
 * extension returns.
 */
using DorneRa.Desktop.Localization;
using System;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;

namespace DorneRa.Desktop.Controls;

public partial class TradingView : UserControl
{
    /// <summary>
    /// Puts six pixels above and below the text, the tighter of the two layouts.
    /// </summary>
    private static Control BuildTradeTextCompact(IServiceProvider services)
    {
        var textBlock = new TextBlock();
        var display = new DisplayExtension { Prefix = "Trade_" };
        SetDisplayText(textBlock, display.ProvideValue(services));
        textBlock.TextWrapping = TextWrapping.Wrap;
        textBlock.Margin = new Thickness(0, 6, 0, 6);
        return textBlock;
    }

    /// <summary>
    /// Same as the compact builder but with eight pixels above and below.
    /// </summary>
    private static Control BuildTradeTextSpaced(IServiceProvider services)
    {
        var textBlock = new TextBlock();
        var display = new DisplayExtension { Prefix = "Trade_" };
        SetDisplayText(textBlock, display.ProvideValue(services));
        textBlock.TextWrapping = TextWrapping.Wrap;
        textBlock.Margin = new Thickness(0, 8, 0, 8);
        return textBlock;
    }

    private static void SetDisplayText(TextBlock textBlock, object value)
    {
        // A binding result is bound to Text so the text follows its source rather than holding one
        // snapshot.
        if (value is BindingBase binding)
        {
            textBlock.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            // Strings are used as they are, other objects through ToString, and a null value
            // leaves Text null.
            textBlock.Text = value as string ?? value?.ToString();
        }
    }
}
