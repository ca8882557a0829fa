/*
 * Builds the instrument quote card of the main window in code, and reports pointer activity on the
 * window to the view model. BuildInstrumentCard places group boxes, legends, quote fields, a tape
 * list, a trend chart, a price chart and a range footer on one absolutely positioned canvas. Every
 * part that changes (widths, brushes, texts, visibility, horizontal panel offsets) is a reflection
 * binding by property name against the card's data context, so the view model drives the card and
 * the code keeps no references to the parts. Small static factories build the repeated pieces
 * through the shared BindCard and Place helpers. Pointer input on the card goes to the
 * OnInstrument handlers, and hover over the price chart goes to the OnPriceChart handlers.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using TALRIVO.Application;
using TALRIVO.Desktop.Controls;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Persistence;
using Updates = TALRIVO.Updater.UpdateClient;

namespace TALRIVO.Desktop;

public partial class MainWindow : Window
{
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        // The base handler runs first so normal window pointer processing happens before the view
        // model is told about the activity.
        base.OnPointerMoved(e);
        // Every pointer move that reaches the window counts as activity, not only moves over the
        // card.
        ViewModel.NotePointerActivity();
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        // Presses are reported the same way as moves, so a click with no movement still counts as
        // activity.
        base.OnPointerPressed(e);
        ViewModel.NotePointerActivity();
    }

    /// <summary>
    /// Builds the card once and returns its root Border. All later updates arrive through bindings,
    /// so the caller must give the card (or an ancestor) a data context that exposes the named
    /// properties.
    /// </summary>
    private Control BuildInstrumentCard()
    {
        // The background is fully transparent but not null, so the whole 184-pixel card area is
        // hit-testable and takes pointer events even between the visible parts.
        var card = new Border
        {
            Height = 184,
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            Cursor = new Cursor(StandardCursorType.SizeAll)
        };
        BindCard(card, Layoutable.WidthProperty, "CardWidth");
        // These four handlers are subscribed together. A drag that loses capture, for example to
        // another window, ends in OnInstrumentPointerCaptureLost rather than PointerReleased.
        card.PointerPressed += OnInstrumentPointerPressed;
        card.PointerMoved += OnInstrumentPointerMoved;
        card.PointerReleased += OnInstrumentPointerReleased;
        card.PointerCaptureLost += OnInstrumentPointerCaptureLost;

        // Clips anything drawn outside the card's 184-pixel height and bound width.
        var clip = new Canvas { Height = 184, ClipToBounds = true };
        BindCard(clip, Layoutable.WidthProperty, "CardWidth");
        card.Child = clip;

        // The drawing surface is taller than the clip and is shifted up-left by (8, 18). Parts are
        // placed in surface coordinates, so a part at (8, 18) lands at the card's top-left corner.
        // For example, the trend value text at surface top 184 shows at card y 166, and with a
        // height of 12 it ends at 178, inside the clip.
        var surface = new Canvas
        {
            Height = 216,
            RenderTransform = new TranslateTransform(-8, -18)
        };
        BindCard(surface, Layoutable.WidthProperty, "CardWidth");
        clip.Children.Add(surface);

        var outer = new Border { Height = 184 };
        // At (8, 18) the outer background cancels the surface translation and exactly covers the
        // card.
        Place(outer, 8, 18);
        BindCard(outer, Layoutable.WidthProperty, "CardWidth");
        BindCard(outer, Border.BackgroundProperty, "OuterBackground");
        surface.Children.Add(outer);

        var topBand = new Border { Height = 4 };
        // Placed at the same origin as the outer border, this 4-pixel band is drawn on top of it
        // because it is added later.
        Place(topBand, 8, 18);
        BindCard(topBand, Layoutable.WidthProperty, "CardWidth");
        BindCard(topBand, Border.BackgroundProperty, "TopBandBackground");
        surface.Children.Add(topBand);

        // This box frames the quote area. Children added after it draw over it, so the title and
        // legends below can mask its border.
        var quoteGroup = CreateGroupBox(326, 140);
        Place(quoteGroup, 20, 38);
        surface.Children.Add(quoteGroup);

        var titleText = new TextBlock
        {
            MaxWidth = 150,
            FontSize = 10.5,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        BindCard(titleText, TextBlock.TextProperty, "PanelTitle");
        BindCard(titleText, TextBlock.ForegroundProperty, "CaptionForeground");
        var title = new Border { Padding = new Thickness(7, 0, 7, 0), Child = titleText };
        // The title sits 6 pixels above the group's top edge at 38. Its GroupBackground fill hides
        // the border line behind the text, which gives a captioned-frame look.
        Place(title, 27, 32);
        BindCard(title, Border.BackgroundProperty, "GroupBackground");
        surface.Children.Add(title);

        var lastField = CreateQuoteField(96, 42, "LastBackground", "LastBorderBrush");
        Place(lastField, 27, 60);
        surface.Children.Add(lastField);

        var lastLegend = CreateLegend("Last", "LegendVisible");
        // Each legend is placed 4 pixels above its field's top edge (56 vs 60) and 10 pixels in
        // from its left edge, so the caption interrupts the field's border.
        Place(lastLegend, 37, 56);
        surface.Children.Add(lastLegend);

        // The last and delta values have fixed widths and centered text. The bid and ask values
        // below pass null, so their backing Border sizes to its text.
        var lastValue = CreateQuoteValue(74, "LastValueBackground", "LastText", "LastForeground", 13, true);
        Place(lastValue, 38, 75);
        surface.Children.Add(lastValue);

        var deltaField = CreateQuoteField(97, 42, "DeltaBackground", "DeltaBorderBrush");
        Place(deltaField, 137, 60);
        surface.Children.Add(deltaField);

        var deltaLegend = CreateLegend("∆ %", "LegendVisible");
        Place(deltaLegend, 147, 56);
        surface.Children.Add(deltaLegend);

        var deltaValue = CreateQuoteValue(82, "DeltaValueBackground", "DeltaText", "DeltaForeground", 12.75, true);
        Place(deltaValue, 148, 75);
        surface.Children.Add(deltaValue);

        var volumeGroup = CreateGroupBox(98, 42);
        Place(volumeGroup, 241, 60);
        surface.Children.Add(volumeGroup);

        var volumeLegend = CreateLegend("Volume", "LegendVisible");
        Place(volumeLegend, 251, 56);
        surface.Children.Add(volumeLegend);

        var volumeText = CreateValueText(82, "DayVolumeText");
        Place(volumeText, 249, 75);
        surface.Children.Add(volumeText);

        var bidSizeGroup = CreateGroupBox(77, 42);
        Place(bidSizeGroup, 30, 118);
        surface.Children.Add(bidSizeGroup);

        var bidSizeLegend = CreateLegend("Quantity", "LegendVisible");
        Place(bidSizeLegend, 40, 114);
        surface.Children.Add(bidSizeLegend);

        var bidSizeText = CreateValueText(59, "BidSizeText");
        Place(bidSizeText, 39, 133);
        surface.Children.Add(bidSizeText);

        var bidField = CreateQuoteField(69, 42, "BidBackground", "BidBorderBrush");
        Place(bidField, 115, 118);
        surface.Children.Add(bidField);

        var bidLegend = CreateLegend("Bid", "LegendVisible");
        Place(bidLegend, 125, 114);
        surface.Children.Add(bidLegend);

        var bidValue = CreateQuoteValue(null, "BidValueBackground", "BidPriceText", "BidForeground", 12.75, false);
        Place(bidValue, 126, 133);
        surface.Children.Add(bidValue);

        var askField = CreateQuoteField(69, 42, "AskBackground", "AskBorderBrush");
        Place(askField, 189, 118);
        surface.Children.Add(askField);

        var askLegend = CreateLegend("Ask", "LegendVisible");
        Place(askLegend, 199, 114);
        surface.Children.Add(askLegend);

        var askValue = CreateQuoteValue(null, "AskValueBackground", "AskPriceText", "AskForeground", 12.75, false);
        Place(askValue, 200, 133);
        surface.Children.Add(askValue);

        var askSizeGroup = CreateGroupBox(75, 42);
        Place(askSizeGroup, 264, 118);
        surface.Children.Add(askSizeGroup);

        var askSizeLegend = CreateLegend("Quantity", "LegendVisible");
        Place(askSizeLegend, 274, 114);
        surface.Children.Add(askSizeLegend);

        var askSizeText = CreateValueText(60, "AskSizeText");
        Place(askSizeText, 273, 133);
        surface.Children.Add(askSizeText);

        var tapeGroup = CreateGroupBox(164, 140);
        Place(tapeGroup, 356, 38);
        // The tape group, its scroller and its legend each have their own visibility binding: the
        // group and scroller use TapeVisible, the legend uses TapeLegendVisible.
        BindCard(tapeGroup, Visual.IsVisibleProperty, "TapeVisible");
        surface.Children.Add(tapeGroup);

        var tapeLegend = CreateLegend("Tape", "TapeLegendVisible");
        Place(tapeLegend, 363, 32);
        surface.Children.Add(tapeLegend);

        var tapeRows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildTapeRow())
        };
        BindCard(tapeRows, ItemsControl.ItemsSourceProperty, "TapeRows");
        var tapeScroller = new ScrollViewer
        {
            Width = 151,
            Height = 125,
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = tapeRows
        };
        Place(tapeScroller, 367, 50);
        BindCard(tapeScroller, Visual.IsVisibleProperty, "TapeVisible");
        surface.Children.Add(tapeScroller);

        var trendGroup = CreateGroupBox(254, 140);
        // The trend group, legend, area and value text all bind Canvas.Left to TrendPanelLeft, so
        // moving the panel is one view-model change. Only their margins and fixed tops differ.
        BindCard(trendGroup, Canvas.LeftProperty, "TrendPanelLeft");
        Canvas.SetTop(trendGroup, 38);
        BindCard(trendGroup, Visual.IsVisibleProperty, "TrendPanelVisible");
        surface.Children.Add(trendGroup);

        var trendLegend = CreateLegend("Trend", "TrendLegendVisible");
        BindCard(trendLegend, Canvas.LeftProperty, "TrendPanelLeft");
        Canvas.SetTop(trendLegend, 32);
        // The 7-pixel margin matches the tape legend's offset from its group (363 vs 356), since
        // Canvas.Left here is the group's own left.
        trendLegend.Margin = new Thickness(7, 0, 0, 0);
        surface.Children.Add(trendLegend);

        var trendArea = new Canvas { Width = 238, Height = 125, Margin = new Thickness(8, 0, 0, 0) };
        BindCard(trendArea, Canvas.LeftProperty, "TrendPanelLeft");
        Canvas.SetTop(trendArea, 50);
        BindCard(trendArea, Visual.IsVisibleProperty, "TrendPanelVisible");
        surface.Children.Add(trendArea);

        var trendClip = new Canvas { Width = 228, Height = 125, ClipToBounds = true };
        // With the area's 8-pixel margin, this 5-pixel placement puts the 228-wide clipped chart
        // 13 pixels inside the 254-wide group.
        Place(trendClip, 5, 0);
        trendArea.Children.Add(trendClip);

        var trendChart = new MiniTrendChartControl { Width = 228, Height = 125 };
        BindCard(trendChart, MiniTrendChartControl.PointsProperty, "TrendPoints");
        trendClip.Children.Add(trendChart);

        var trendValue = new TextBlock
        {
            Width = 254,
            Height = 12,
            FontSize = 8.5,
            FontWeight = FontWeight.SemiBold,
            TextAlignment = TextAlignment.Center
        };
        BindCard(trendValue, Canvas.LeftProperty, "TrendPanelLeft");
        // This text is outside the 140-pixel group: its top of 184 lies below the group's bottom
        // at 178 on the surface.
        Canvas.SetTop(trendValue, 184);
        BindCard(trendValue, TextBlock.TextProperty, "TrendCurrentValueText");
        BindCard(trendValue, TextBlock.ForegroundProperty, "TrendDirectionBrush");
        BindCard(trendValue, Visual.IsVisibleProperty, "TrendPanelVisible");
        surface.Children.Add(trendValue);

        var chartGroup = CreateGroupBox(482, 140);
        // The chart panel uses the same shared-offset pattern as the trend panel, driven by
        // ChartPanelLeft and ChartPanelVisible.
        BindCard(chartGroup, Canvas.LeftProperty, "ChartPanelLeft");
        Canvas.SetTop(chartGroup, 38);
        BindCard(chartGroup, Visual.IsVisibleProperty, "ChartPanelVisible");
        surface.Children.Add(chartGroup);

        var chartLegend = CreateLegend("Chart", "ChartLegendVisible");
        BindCard(chartLegend, Canvas.LeftProperty, "ChartPanelLeft");
        Canvas.SetTop(chartLegend, 32);
        chartLegend.Margin = new Thickness(7, 0, 0, 0);
        surface.Children.Add(chartLegend);

        var chartArea = new Canvas { Width = 466, Height = 128, Margin = new Thickness(8, 0, 0, 0) };
        BindCard(chartArea, Canvas.LeftProperty, "ChartPanelLeft");
        Canvas.SetTop(chartArea, 47);
        BindCard(chartArea, Visual.IsVisibleProperty, "ChartPanelVisible");
        surface.Children.Add(chartArea);

        // The transparent non-null background makes the whole 456 by 124 area report pointer moves
        // for the hover readout. Clipping keeps the hover line and label inside it.
        var chartInteraction = new Canvas
        {
            Width = 456,
            Height = 124,
            Background = new ImmutableSolidColorBrush(0x00000000),
            Cursor = new Cursor(StandardCursorType.Cross),
            ClipToBounds = true
        };
        Place(chartInteraction, 5, 0);
        chartInteraction.Classes.Add("chart-interaction");
        // The hover handlers are on this canvas, not on the chart, so the price chart, hover line,
        // label and empty text all sit inside the area that raises them.
        chartInteraction.PointerMoved += OnPriceChartPointerMoved;
        chartInteraction.PointerExited += OnPriceChartPointerExited;
        chartArea.Children.Add(chartInteraction);

        var priceChart = new MiniPriceChartControl { Width = 456, Height = 124 };
        BindCard(priceChart, MiniPriceChartControl.BucketsProperty, "ChartBuckets");
        BindCard(priceChart, MiniPriceChartControl.ShowVolumeProperty, "ChartVolumeVisible");
        BindCard(priceChart, MiniPriceChartControl.LabelBrushProperty, "SecondaryForeground");
        chartInteraction.Children.Add(priceChart);

        var hoverLine = new Border
        {
            Width = 1,
            Height = 124,
            Background = new ImmutableSolidColorBrush(0xFFD8E1EA),
            Opacity = 0.62
        };
        // The hover line and label take their x positions from separate view-model properties,
        // which lets the label be placed independently of the line.
        BindCard(hoverLine, Canvas.LeftProperty, "ChartHoverLeft");
        Canvas.SetTop(hoverLine, 0);
        BindCard(hoverLine, Visual.IsVisibleProperty, "ChartHoverVisible");
        chartInteraction.Children.Add(hoverLine);

        var hoverText = new TextBlock
        {
            FontSize = 7,
            FontWeight = FontWeight.SemiBold,
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindCard(hoverText, TextBlock.TextProperty, "ChartHoverText");
        BindCard(hoverText, TextBlock.ForegroundProperty, "ValueForeground");
        // A fixed 104 by 16 dark box with a 1-pixel border. The hover text is centered in it and
        // longer text is not trimmed.
        var hoverLabel = new Border
        {
            Width = 104,
            Height = 16,
            Background = new ImmutableSolidColorBrush(0xE6000000),
            BorderBrush = new ImmutableSolidColorBrush(0xFF53606D),
            BorderThickness = new Thickness(1),
            Child = hoverText
        };
        BindCard(hoverLabel, Canvas.LeftProperty, "ChartHoverLabelLeft");
        Canvas.SetTop(hoverLabel, 2);
        BindCard(hoverLabel, Visual.IsVisibleProperty, "ChartHoverVisible");
        chartInteraction.Children.Add(hoverLabel);

        // Spans the full chart width with centered text, so the ChartEmptyText message lines up
        // horizontally with the chart's middle.
        var chartEmpty = new TextBlock
        {
            Width = 456,
            FontSize = 9,
            FontWeight = FontWeight.SemiBold,
            TextAlignment = TextAlignment.Center
        };
        Place(chartEmpty, 0, 30);
        BindCard(chartEmpty, TextBlock.TextProperty, "ChartEmptyText");
        BindCard(chartEmpty, TextBlock.ForegroundProperty, "SecondaryForeground");
        chartInteraction.Children.Add(chartEmpty);

        var rangeFooter = new Canvas { Height = 10 };
        // Surface top 188 places the footer at card y 170. With a height of 10 it ends at 180,
        // inside the 184-pixel clip.
        Place(rangeFooter, 20, 188);
        BindCard(rangeFooter, Layoutable.WidthProperty, "RangeFooterWidth");
        surface.Children.Add(rangeFooter);

        var lowText = CreateRangeLabel("LowText", "FooterForeground", TextAlignment.Right);
        Canvas.SetLeft(lowText, 0);
        rangeFooter.Children.Add(lowText);

        // Each range signal is a second label with the same text and position as the plain label.
        // Added after it, the signal draws on top and can fade in over it.
        var lowSignal = CreateRangeSignal("LowText", "LowExtremeSignal", TextAlignment.Right);
        Canvas.SetLeft(lowSignal, 0);
        rangeFooter.Children.Add(lowSignal);

        var rangeDots = new ItemsControl
        {
            Height = 4,
            ItemsPanel = new FuncTemplate<Panel?>(() => BuildRangeDotsPanel()),
            ItemContainerTheme = new ControlTheme(typeof(ContentPresenter))
            {
                Setters =
                {
                    new Setter(Canvas.LeftProperty, new ReflectionBinding("Offset")),
                    new Setter(Canvas.TopProperty, 0d)
                }
            },
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildRangeDot())
        };
        // The top of -1 lifts the 4-pixel dot row by one pixel relative to the footer's origin.
        Place(rangeDots, 0, -1);
        BindCard(rangeDots, Layoutable.WidthProperty, "RangeFooterWidth");
        BindCard(rangeDots, ItemsControl.ItemsSourceProperty, "RangeDots");
        rangeFooter.Children.Add(rangeDots);

        var highText = CreateRangeLabel("HighText", "FooterForeground", TextAlignment.Left);
        // The low labels stay at left 0, while both high labels follow RangeHighLabelLeft so they
        // track the footer's bound width.
        BindCard(highText, Canvas.LeftProperty, "RangeHighLabelLeft");
        rangeFooter.Children.Add(highText);

        var highSignal = CreateRangeSignal("HighText", "HighExtremeSignal", TextAlignment.Left);
        BindCard(highSignal, Canvas.LeftProperty, "RangeHighLabelLeft");
        rangeFooter.Children.Add(highSignal);

        return card;
    }

    /// <summary>
    /// Wraps a name-based ReflectionBinding that is resolved at runtime against the target's data
    /// context. A misspelled path is not caught at compile time and only leaves the property
    /// unbound.
    /// </summary>
    private static void BindCard(AvaloniaObject target, AvaloniaProperty property, string path)
    {
        target.Bind(property, new ReflectionBinding(path));
    }

    /// <summary>
    /// Sets both Canvas attached coordinates. These take effect only when the control's parent is a
    /// Canvas, as every caller's parent here is.
    /// </summary>
    private static void Place(Control control, double left, double top)
    {
        Canvas.SetLeft(control, left);
        Canvas.SetTop(control, top);
    }

    /// <summary>
    /// Group boxes share the GroupBackground and GroupBorderBrush bindings, so all frames restyle
    /// together while each keeps its fixed size.
    /// </summary>
    private static Border CreateGroupBox(double width, double height)
    {
        var box = new Border
        {
            Width = width,
            Height = height,
            BorderThickness = new Thickness(1)
        };
        BindCard(box, Border.BackgroundProperty, "GroupBackground");
        BindCard(box, Border.BorderBrushProperty, "GroupBorderBrush");
        return box;
    }

    /// <summary>
    /// Unlike group boxes, quote fields take their background and border brushes from caller-given
    /// paths, so each field can be colored on its own. The quote-field class is there for styles.
    /// </summary>
    private static Border CreateQuoteField(double width, double height, string backgroundPath, string borderPath)
    {
        var field = new Border
        {
            Width = width,
            Height = height,
            BorderThickness = new Thickness(1)
        };
        field.Classes.Add("quote-field");
        BindCard(field, Border.BackgroundProperty, backgroundPath);
        BindCard(field, Border.BorderBrushProperty, borderPath);
        return field;
    }

    /// <summary>
    /// The caption text is fixed when the legend is built. Only its color, its background and its
    /// visibility (through visiblePath) are bound.
    /// </summary>
    private static Border CreateLegend(string text, string visiblePath)
    {
        var caption = new TextBlock { Text = text, FontSize = 8.25 };
        BindCard(caption, TextBlock.ForegroundProperty, "CaptionForeground");

        var legend = new Border
        {
            Padding = new Thickness(3, 0, 3, 0),
            Child = caption
        };
        BindCard(legend, Border.BackgroundProperty, "GroupBackground");
        BindCard(legend, Visual.IsVisibleProperty, visiblePath);
        return legend;
    }

    /// <summary>
    /// A null width leaves the backing Border without a fixed width, so it sizes to its text. The
    /// centered flag only sets TextAlignment, which has an effect only when the text block is wider
    /// than its text.
    /// </summary>
    private static Border CreateQuoteValue(double? width, string backgroundPath, string textPath, string foregroundPath, double fontSize, bool centered)
    {
        var value = new TextBlock
        {
            FontSize = fontSize,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        if (centered)
        {
            value.TextAlignment = TextAlignment.Center;
        }
        value.Classes.Add("quote-value");
        BindCard(value, TextBlock.TextProperty, textPath);
        BindCard(value, TextBlock.ForegroundProperty, foregroundPath);

        var back = new Border { Height = 18, Child = value };
        if (width.HasValue)
        {
            back.Width = width.Value;
        }
        back.Classes.Add("quote-value-back");
        BindCard(back, Border.BackgroundProperty, backgroundPath);
        return back;
    }

    private static TextBlock CreateValueText(double width, string textPath)
    {
        var text = new TextBlock
        {
            Width = width,
            Height = 18,
            FontSize = 12.75,
            FontWeight = FontWeight.SemiBold,
            TextAlignment = TextAlignment.Center
        };
        BindCard(text, TextBlock.TextProperty, textPath);
        BindCard(text, TextBlock.ForegroundProperty, "ValueForeground");
        return text;
    }

    /// <summary>
    /// A 36 by 10 label raised 4 pixels above the footer's origin. The alignment parameter lets the
    /// low label align right and the high label align left.
    /// </summary>
    private static TextBlock CreateRangeLabel(string textPath, string foregroundPath, TextAlignment alignment)
    {
        var label = new TextBlock
        {
            Width = 36,
            Height = 10,
            FontSize = 8,
            FontWeight = FontWeight.SemiBold,
            TextAlignment = alignment
        };
        Canvas.SetTop(label, -4);
        BindCard(label, TextBlock.TextProperty, textPath);
        BindCard(label, TextBlock.ForegroundProperty, foregroundPath);
        return label;
    }

    /// <summary>
    /// Derives three binding paths from one prefix. For example, "LowExtremeSignal" binds the brush
    /// to LowExtremeSignalBrush, the opacity to LowExtremeSignalOpacity and the visibility to
    /// LowExtremeSignalActive.
    /// </summary>
    private static TextBlock CreateRangeSignal(string textPath, string signalPrefix, TextAlignment alignment)
    {
        var signal = CreateRangeLabel(textPath, signalPrefix + "Brush", alignment);
        BindCard(signal, Visual.OpacityProperty, signalPrefix + "Opacity");
        BindCard(signal, Visual.IsVisibleProperty, signalPrefix + "Active");
        // Not hit-testable, so the overlaid signal never takes pointer input meant for the card
        // underneath.
        signal.IsHitTestVisible = false;
        signal.Transitions = new Transitions
        {
            new DoubleTransition
            {
                // Opacity changes from the binding fade over 160 ms. A change in visibility still
                // shows or hides the signal at once, with no fade.
                Property = Visual.OpacityProperty,
                Duration = TimeSpan.FromMilliseconds(160),
                Easing = new SplineEasing { X1 = 0.25, Y1 = 1, X2 = 0.5, Y2 = 1 }
            }
        };
        return signal;
    }
}
