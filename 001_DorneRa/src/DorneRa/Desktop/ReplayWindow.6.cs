using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Platform.Storage;
using Avalonia.Input.Platform;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Updater;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    private sealed record SettingsProfileChoice(StrategyProfile Profile)
    {
        /// <summary>
        /// Profiles with unsaved changes show a trailing " *" in the list.
        /// </summary>
        public override string ToString() => Profile.HasChanges
            ? Profile.Name + " *"
            : Profile.Name;
    }

    private async Task OnManageCampaignCases()
    {
        // Playback is paused before the modal dialog opens so the session does not advance while
        // cases are edited.
        await _session.PauseAsync();
        BacktestCampaignWindow window = new(_campaignCases,
            RecordingIds(_session.Archive).ToArray(),
            _initialDefinitions,
            EstimatedOrderConsent.IsChecked == true,
            _archiveDirectory,
            _bundleLibrary?.BundleDirectory,
            _settingsProfiles);
        await window.ShowDialog(this);
        // Re-binding after the dialog closes makes the label re-evaluate the lambda, so the count
        // reflects cases added or removed in the dialog; the lambda reads _campaignCases.Count on
        // each evaluation, not once.
        Loc.BindExpression(CampaignQueueLabel, TextBlock.TextProperty,
            () => Loc.Format("Replay_0_cases_queued_Creation_uses_the_current_reco_d7ae7b3",
                _campaignCases.Count),
            "Replay_");
    }
}
