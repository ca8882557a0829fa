/*
 * Defines the row, column and choice records the trading desk window's table is built from, plus
 * two small controls that draw liquidity and spread as eight rising bars. Each column reads its
 * cell text from a row through its value function.
 */
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class TradingDeskWindow : Window
{
    internal sealed record Column(string Key, string SourceTitle, double Width,
        Func<Row, string> Value, bool Hidden = false)
    {
        /// <summary>
        /// The title is looked up again on every read, under the key prefixed with "Trade_Column_".
        /// </summary>
        public string Title => Loc.Text("Trade_Column_" + Key);
    }

    internal sealed record Row(MarketOpportunity Opportunity, InstrumentRuntimeState Runtime)
    {
        public QuoteTick Quote => Runtime.Quote;
        /// <summary>
        /// Resolved once per row from the runtime state; only the first item of the resolved pair
        /// is kept.
        /// </summary>
        private DeskPriceFormat PriceFormat { get; } = DeskPriceFormat.Resolve(Runtime).Item1;
        /// <summary>
        /// Null, zero and negative prices all render as a dash.
        /// </summary>
        public string Price(decimal? value) => PriceFormat.Format(value is > 0 ? value : null, "—");
        public AutoTradeCandidateInput? Input => Opportunity.CurrentInput ?? Opportunity.CapturedInput;
    }

    private sealed record ContractChoice(string Key, string Label)
    {
        public override string ToString() => Label;
    }

    private sealed class LiquidityBars(decimal? multiple) : Avalonia.Controls.Control
    {
        private static readonly decimal[] Levels =
        [
            0.125m, 0.25m, 0.5m, 1m, 2m, 4m, 8m, 16m
        ];

        public override void Render(Avalonia.Media.DrawingContext context)
        {
            base.Render(context);
            for (var index = 0; index < Levels.Length; index++)
            {
                var height = 5 + index * 3;
                // The first bar is always lit; a multiple of 3 lights the first five bars, up to
                // the 2 level.
                var active = index == 0 || multiple >= Levels[index];
                context.FillRectangle(active ? LiquidityColors[index] : EmptyBar,
                    new Avalonia.Rect(index * 8, 26 - height, 5, height));
            }
            context.DrawLine(new Avalonia.Media.Pen(Quiet), new Avalonia.Point(27, 29),
                new Avalonia.Point(27, 32));
        }
    }

    private sealed class SpreadBars(decimal? cost) : Avalonia.Controls.Control
    {
        public override void Render(Avalonia.Media.DrawingContext context)
        {
            base.Render(context);
            // A cost of 0.5 gives ceiling(3.5) + 1 = 5 bars, a cost of 0 gives one bar and null
            // gives none.
            var active = cost is null ? 0 : 1 + (int)decimal.Ceiling(cost.Value * 7m);
            for (var index = 0; index < 8; index++)
            {
                context.FillRectangle(index < active ? SpreadColors[index] : EmptyBar,
                    new Avalonia.Rect(index * 8, 26 - (5 + index * 3), 5, 5 + index * 3));
            }
        }
    }
}
