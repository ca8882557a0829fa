using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop;

public partial class StrategyObservationWindow : Window
{
    /// <summary>
    /// Starts paper evidence from this exact rendered form. The stored
    /// observation remains authoritative; these controls are only their
    /// explicit double-entry authority gestures.
    /// </summary>
    private async void StartPaper(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        // The attempt count is read as a decimal so a fractional entry can be rejected here
        // instead of being silently truncated by the int cast below.
        decimal rawAttempts = Number(PaperAttemptsInput);
        if (rawAttempts != decimal.Truncate(rawAttempts))
        {
            throw new InvalidOperationException(Loc.Text("Trade_CS_Use_a_whole_number_of_attempts_acf2d5"));
        }
        // The account text and checkbox are passed unjudged; matching them against the observed
        // account is left to the controller.
        await _controller.ActivatePaperAsync(
            PaperTypedAccountInput.Text ?? "",
            PaperConfirmedInput.IsChecked == true,
            (int)rawAttempts,
            TimeSpan.FromMinutes(StableNumerics.ToDouble(Number(PaperDurationInput))),
            _lifetime.Token);
        // The typed account and confirmation are cleared only after activation succeeds, so each
        // start needs a fresh double entry.
        PaperTypedAccountInput.Text = "";
        PaperConfirmedInput.IsChecked = false;
    });
}
