/*
 * Builds the display records and the item template for the replay records window's lists. The
 * template created by BuildRecordingChoiceItem reads "Label" and "Summary" through reflection
 * bindings, which RecordingChoice and ManualSearchResult both provide. InstrumentRow.From turns
 * runtime state and optional replay coverage into preformatted text columns.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.ViewModels;
using System;
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public partial class ReplayRecordsWindow : Window
{
    private sealed record RecordingChoice(ReplayArchiveDescriptor Descriptor, string RootDirectory)
    {
        public string Path => Descriptor.Path;
        /// <summary>
        /// The label depends on how many market dates exist. With none, it uses the start time
        /// marked as the reception date. With one, it shows a long French date. With more, it shows
        /// the first-to-last range and the count, so three dates give "dd/MM/yyyy → dd/MM/yyyy · 3
        /// séances".
        /// </summary>
        public string Label => Descriptor.MarketDates.Count switch
        {
            0 => Descriptor.StartUtc.ToString("dddd d MMMM yyyy", CultureInfo.GetCultureInfo("fr-FR")) + " · date de réception",
            1 => Descriptor.MarketDates[0].ToString("dddd d MMMM yyyy", CultureInfo.GetCultureInfo("fr-FR")),
            _ => $"{Descriptor.MarketDates[0]:dd/MM/yyyy} → {Descriptor.MarketDates[^1]:dd/MM/yyyy} · {Descriptor.MarketDates.Count} séances"
        };
        /// <summary>
        /// The path is shown relative to RootDirectory. StartUtc and EndUtc are formatted as they
        /// are, with a literal UTC suffix.
        /// </summary>
        public string Summary => $"{Descriptor.EventCount:N0} events · {Descriptor.StartUtc:HH:mm:ss} → {Descriptor.EndUtc:HH:mm:ss} UTC · {System.IO.Path.GetRelativePath(RootDirectory, Descriptor.Path)}";
    }
    private sealed record SessionDateChoice(DateOnly Date)
    {
        public string Label => Date.ToString("dddd d MMMM yyyy", CultureInfo.GetCultureInfo("fr-FR"));
        /// <summary>
        /// ToString returns Label, so a control that displays the object directly shows the French
        /// date.
        /// </summary>
        public override string ToString() => Label;
    }
    private sealed record ManualSearchResult(ResolvedInstrument Instrument)
    {
        public string Label => $"{Instrument.DisplaySymbol} · {Instrument.SecurityType} · {Instrument.MarketCode} {Instrument.Currency}";
        /// <summary>
        /// When the long name is blank or whitespace, the summary falls back to the symbol, conId
        /// and contract month.
        /// </summary>
        public string Summary => string.IsNullOrWhiteSpace(Instrument.LongName)
            ? $"{Instrument.Symbol} · conId {Instrument.ConId} · {Instrument.LastTradeDateOrContractMonth}"
            : Instrument.LongName + " · " + Instrument.LastTradeDateOrContractMonth;
    }
    private sealed record InstrumentRow(string Key, string Label, string Trades, string Low, string High, string Status)
    {
        public static InstrumentRow From(InstrumentRuntimeState state, ReplayInstrumentCoverage? coverage)
        {
            var quote = state.Quote;
            // A missing coverage or quote value is shown as an em dash instead of zero.
            var trades = coverage?.TradePrints.ToString("N0", CultureInfo.CurrentCulture) ?? "—";
            var low = quote?.SessionLow is { } l ? l.ToString("N2", CultureInfo.CurrentCulture) : "—";
            var high = quote?.SessionHigh is { } h ? h.ToString("N2", CultureInfo.CurrentCulture) : "—";
            // The coverage status label takes priority. Without coverage, a fresh quote shows its
            // lowercase state name and a stale one shows "stale".
            var status = coverage?.StatusLabel ?? (!state.IsStale ? state.QuoteStatus.State.ToString().ToLowerInvariant() : "stale");
            return new InstrumentRow(state.Instrument.StableKey, state.Instrument.DisplaySymbol, trades, low, high, status);
        }
    }
    private sealed record TapeRow(string Time, string Price, string Size);

    private static Control BuildRecordingChoiceItem()
    {
        var panel = new StackPanel
        {
            Margin = new Thickness(2, 4, 2, 4),
            Spacing = 2
        };

        var label = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // ReflectionBinding resolves the property name on the item at runtime, so renaming Label
        // or Summary leaves the text empty without a compile error.
        label.Bind(TextBlock.TextProperty, new ReflectionBinding("Label"));
        // The tooltip repeats the label because the visible text may be cut off with an ellipsis.
        label.Bind(ToolTip.TipProperty, new ReflectionBinding("Label"));
        panel.Children.Add(label);

        var summary = new TextBlock
        {
            FontSize = 11,
            Foreground = new ImmutableSolidColorBrush(Color.FromRgb(0x60, 0x60, 0x60)),
            TextWrapping = TextWrapping.Wrap
        };
        summary.Bind(TextBlock.TextProperty, new ReflectionBinding("Summary"));
        panel.Children.Add(summary);

        return panel;
    }
}
