/*
 * Wraps domain values such as strategies, priorities, protection units, instruments, recordings
 * and profiles in small records whose ToString supplies the display text, so the window keeps the
 * underlying value next to its label.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using TALRIVO.IB.Session;
using System;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

public partial class StrategyObservationWindow : Window
{
    /// <summary>
    /// Record equality compares both Value and Label, so two choices with the same value but
    /// different labels are not equal.
    /// </summary>
    public sealed record StrategyChoice(BacktestStrategy Value, string Label)
    {
        public override string ToString() => Label;
    }

    public sealed record PriorityChoice(BacktestStrategyPriority Value, string Label)
    {
        public override string ToString() => Label;
    }

    public sealed record ProtectionChoice(BacktestProtectionUnit Value, string Label)
    {
        public override string ToString() => Label;
    }

    public sealed record InstrumentChoice(ResolvedInstrument Instrument)
    {
        /// <summary>
        /// A "FUT" security type in any letter case uses the contract description; any other type
        /// renders as symbol, middle dot, currency and type, for example "XYZ · USD STK".
        /// </summary>
        public override string ToString() =>
            Instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
                ? ViewModels.StrategyContractSelection.Describe(Instrument)
                : $"{Instrument.DisplaySymbol} · {Instrument.Currency} {Instrument.SecurityType}";
    }

    public sealed record RecordingChoice(ObservationRecording Recording)
    {
        public override string ToString() => Recording.Label;
    }
    /// <summary>
    /// The label is a localized format filled with the profile's name, its revision and the
    /// strategy from its signal settings.
    /// </summary>
    private sealed record ProfileChoice(StrategyProfile Profile)
    {
        public override string ToString() => Loc.Format(
            "Trade_CS_0_r_1_2_015797",
            Profile.Name,
            Profile.Revision,
            Profile.Settings.Signals.Strategy);
    }
}
