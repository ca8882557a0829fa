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
        public override string ToString() =>
            Instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
                ? ViewModels.StrategyContractSelection.Describe(Instrument)
                : $"{Instrument.DisplaySymbol} · {Instrument.Currency} {Instrument.SecurityType}";
    }

    public sealed record RecordingChoice(ObservationRecording Recording)
    {
        public override string ToString() => Recording.Label;
    }
    private sealed record ProfileChoice(StrategyProfile Profile)
    {
        public override string ToString() => Loc.Format(
            "Trade_CS_0_r_1_2_015797",
            Profile.Name,
            Profile.Revision,
            Profile.Settings.Signals.Strategy);
    }
    /// <summary>
    /// Reads the attempt count, duration and typed account confirmation, sends the paper activation
    /// request and clears the confirmation inputs only after the request returns without throwing.
    /// </summary>
    private async Task ActivatePaperAsync()
    {
        // Tracks the current step so an error names the step that failed; it stays null until the
        // try block sets it.
        string? phase = null;
        try
        {
            phase = Loc.Text("Trade_CS_Reading_attempts_guards_and_account_confirmati_4180c9");
            var attempts = Number(PaperAttemptsInput);
            // Rejects fractional attempt counts before the (int) cast below, which would otherwise
            // drop the fraction, so 2.5 fails here instead of becoming 2.
            if (attempts != decimal.Truncate(attempts))
                throw new InvalidOperationException(Loc.Text("Trade_CS_Use_a_whole_number_of_attempts_acf2d5"));
            phase = Loc.Text("Trade_CS_Sending_the_Machine_Paper_request_to_Desktopex_997356");
            await _controller.ActivatePaperAsync(
                PaperTypedAccountInput.Text ?? "",
                PaperConfirmedInput.IsChecked == true,
                (int)attempts,
                TimeSpan.FromMinutes(StableNumerics.ToDouble(Number(PaperDurationInput))),
                _lifetime.Token);
            // The typed account and checkbox are cleared only on success, so every new activation
            // needs a fresh confirmation; after a failure they stay filled.
            phase = Loc.Text("Trade_CS_Clearing_the_paper_account_authorization_after_9729d8");
            PaperTypedAccountInput.Text = "";
            PaperConfirmedInput.IsChecked = false;
        }
        catch (Exception exception)
        {
            // Every exception, including cancellation through _lifetime.Token, is shown to the
            // user rather than rethrown.
            ShowError(phase ?? Loc.Text("Trade_CS_Preparing_the_Machine_Paper_request_after_an_unex_987c13"), exception);
        }
    }
}
