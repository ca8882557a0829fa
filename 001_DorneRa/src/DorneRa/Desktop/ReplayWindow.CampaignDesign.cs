/*
 * Builds the replay window's annotation preview, opens the campaign design dialog and makes
 * wrapped label items. Both async paths pause the replay session first, so they work on a fixed
 * replay position. The campaign dialog gets the window's case list, and the queue label is rebound
 * to that list's count once the dialog closes.
 */
using System;
using System.Linq;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using System.Threading.Tasks;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    private async Task<object> GetAnnotationPreviewAsync()
    {
        ReplaySnapshot snapshot;
        // Pausing before reading the snapshot keeps the rendered annotations and the reported
        // position in step.
        await _session.PauseAsync();
        snapshot = _session.Snapshot;
        RenderExecutionAnnotations(snapshot);

        // A faulted replay, a recorded session error or zero annotation rows all throw, so a
        // preview is never built from an empty or broken prefix.
        if (snapshot.State == ReplayPlaybackState.Faulted || _session.LastError != null || _annotationRows.Count == 0)
            throw new InvalidOperationException(Loc.Text("Replay_Select_executions_from_a_valid_replay_prefix__8796fdd"));


        // The checkbox tests use == true, so an unset (null) checkbox counts as false.
        return new { SchemaVersion = 1, Version = BuildIdentity.Version, _session.Archive, PositionUtc = snapshot.PositionUtc, EventsProcessed = snapshot.EventsProcessed, ActiveInstrument = InstrumentInput.SelectedItem as ResolvedInstrument, RecordedMarkers = RecordedMarkersInput.IsChecked == true, SimulatedMarkers = SimulatedMarkersInput.IsChecked == true, LedgerKey = _annotationLedgerKey, BrokerTimeNote = "Recorded: first receipt time, raw broker time retained. Simulated: simulator fill time. Neither series asserts broker execution at receipt time.", Annotations = _annotationRows.Select(r => r.Value).ToArray() };
    }
    private async void OpenCampaignDesignButton_Click(object sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            await _session.PauseAsync();

            var window = new BacktestCampaignWindow(
                _campaignCases,
                ExpandDescriptorPaths(_session.Archive).ToArray(),
                _initialDefinitions,
                EstimatedOrderConsent.IsChecked == true,
                _archiveDirectory,
                _bundleLibrary?.BundleDirectory,
                _settingsProfiles,
                null);

            // The await holds the label update until the modal dialog closes.
            await window.ShowDialog(this);
            // The count is read inside the lambda, not captured once, so it follows the current
            // size of _campaignCases.
            Loc.BindExpression(CampaignQueueLabel, TextBlock.TextProperty,
                () => Loc.Format("Replay_0_cases_queued_Creation_uses_the_current_reco_d7ae7b3", _campaignCases.Count),
                "Replay_");
        });
    }

    private static Control BuildLabelItem(IServiceProvider services)
    {
        var label = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(4)
        };
        // ProvideValue can yield either a binding or a plain value; a value that is not a string
        // leaves the text null.
        object text = new DisplayExtension { Path = "Label", Prefix = DisplayPrefix }.ProvideValue(services);
        if (text is BindingBase binding)
            label.Bind(TextBlock.TextProperty, binding);
        else
            label.Text = text as string;
        return label;
    }
}
