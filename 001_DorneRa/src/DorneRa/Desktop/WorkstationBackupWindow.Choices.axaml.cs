/*
 * Part of the backup window that shows what a bundle holds and applies saved window positions from
 * it. FileChoice labels each bundle file by kind, name and size. LegacySourceChoice tracks whether
 * a legacy source is selected or already recovered, and calls a shared callback after each change.
 * PositionSourceChoice names either the captured workspace or a saved preset.
 * SelectedWindowPositionsAsync needs the confirmation box ticked, re-inspects the bundle, finds
 * the chosen layout in that fresh result and applies its window positions through the controller.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

/// <summary>
/// Chooses a serialized backup to verify and verifies the one exact bundle shown.
/// </summary>
public partial class WorkstationBackupWindow : Window
{
    private sealed record FileChoice(WorkstationBundleFile File)
    {
        public string DisplayName => File.SourceName;
        public string SizeLabel => FormatBytes(File.Bytes);

        public string KindLabel => File.Kind switch
        {
            WorkstationBundleFileKind.Session => Loc.Text("Replay_Session_settings_and_history_e9293f7"),
            WorkstationBundleFileKind.Recording or WorkstationBundleFileKind.EmptyRecording => Loc.Text("Replay_Recorded_market_or_account_history_9f01bca"),
            WorkstationBundleFileKind.RecordingManifest => Loc.Text("Replay_Recording_inventory_e924bcc"),
            WorkstationBundleFileKind.Observation => Loc.Text("Replay_Strategy_observation_acbf7bb"),
            WorkstationBundleFileKind.Layout => Loc.Text("Replay_Workspace_layout_1ea9649"),
            WorkstationBundleFileKind.StrategyProfiles => Loc.Text("Replay_Strategy_profiles_893e1ea"),
            WorkstationBundleFileKind.Audio => Loc.Text("Replay_Sound_file_97eac9f"),
            WorkstationBundleFileKind.CampaignFile => Loc.Text("Replay_Backtest_campaign_3da445c"),
            WorkstationBundleFileKind.Database => Loc.Text("Replay_Stored_workstation_data_3c86197"),
            WorkstationBundleFileKind.StoredFile when File.Name.StartsWith("data/", StringComparison.Ordinal) &&
                LegacyExchangeLibrary.IsMemberPath(File.Name[5..]) =>
                File.Name.EndsWith("receipt.json", StringComparison.Ordinal)
                    ? Loc.Text("Replay_Legacy_source_copy_receipt_8d29731")
                    : Loc.Text("Replay_Imported_legacy_source_file_d613063"),
            _ => Loc.Text("Replay_Stored_file_8491610")
        };

        /// <summary>
        /// Joins kind, name and size with middle dots.
        /// </summary>
        public override string ToString() => $"{KindLabel} · {DisplayName} · {SizeLabel}";
    }

    private sealed class LegacySourceChoice : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly Action changed;
        private bool _selected;
        public LegacySourceChoice(LegacyExchangeEntry entry, Action changed)
        {
            this.changed = changed;
            Entry = entry;
        }
        public LegacyExchangeEntry Entry { get; }
        public LegacyExchangeEntry? Local { get; private set; }
        public string Name => Entry.Receipt.OriginalName;
        /// <summary>
        /// The "N" format writes the Guid as 32 hex digits without hyphens; [..8] keeps the first
        /// eight as a short id.
        /// </summary>
        public string Description => Loc.Format("Replay_0_1_N0_rows_2_archived_copy_3_97e04e0",
            Entry.Receipt.Family, Entry.Receipt.Rows, FormatBytes(Entry.Receipt.Bytes), Entry.Receipt.Id.ToString("N")[..8]);
        public string Provenance => Loc.Format("Replay_Archived_copy_0_N_Imported_1_u_SHA_256_2_262723d",
            Entry.Receipt.Id, Entry.Receipt.ImportedUtc, Entry.Receipt.Sha256) +
            (Local == null ? "" : Loc.Format("Replay_Local_copy_0_N_Recovered_1_u_8e32f71", Local.Receipt.Id, Local.Receipt.ImportedUtc));
        public string Status => Local != null
            ? Loc.Text("Replay_Recovered_local_copy_cd128cc") + Local.Receipt.Id.ToString("N")[..8]
            : Loc.Text("Replay_Not_recovered_in_this_preview_071f899");
        /// <summary>
        /// Once a local copy exists, the entry can no longer be selected.
        /// </summary>
        public bool CanSelect => Local == null;
        public bool Selected
        {
            get => _selected;
            set
            {
                // The equality check skips the notification and callback when the value does not
                // change.
                if (_selected == value) return;
                _selected = value;
                PropertyChanged?.Invoke(this, new("Selected"));
                changed();
            }
        }
        /// <summary>
        /// Stores the local copy and clears the selection. Clearing it fires "Selected" and the
        /// callback only if it was set. The null property name then signals that every property
        /// changed, and the callback runs once more, so it can run twice.
        /// </summary>
        public void Recovered(LegacyExchangeEntry local)
        {
            Local = local;
            Selected = false;
            PropertyChanged?.Invoke(this, new(null));
            changed();
        }
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }

    private sealed record PositionSourceChoice(bool IsCurrent, WorkspacePreset Preset)
    {
        public string Label => (IsCurrent ? Loc.Text("Replay_Captured_workspace_c988ef3") : Loc.Text("Replay_Saved_preset_6591632")) + Preset.Name;
        public override string ToString() => Label;
    }

    private async Task SelectedWindowPositionsAsync(CancellationToken token)
    {
        // Both the unticked box and positions already applied in this window end here with the
        // same message.
        if (!(PositionsConfirmed.IsChecked ?? false) || _positionsRecovered)
            throw new InvalidOperationException(Loc.Text("Replay_Review_the_selected_positions_and_open_this_b_a4ef28e"));
        if (PositionSourceInput.SelectedItem is not PositionSourceChoice selected || _controller?.RecoverWindowPositions is not { } recover)
            throw new InvalidOperationException(Loc.Text("Replay_Review_the_selected_positions_and_open_this_b_a4ef28e"));

        // The preset is looked up again in a fresh inspection rather than taken from the stored
        // choice. SingleOrDefault throws if two presets share the id; a missing preset gives an
        // IOException.
        var inspection = await Recheck(token);
        var preset = selected.IsCurrent
            ? inspection.Session.CurrentWorkspace
            : inspection.Session.Presets.SingleOrDefault(p => p.Id == selected.Preset.Id) ??
              throw new IOException(Loc.Text("Replay_The_selected_preset_is_missing_Open_the_backu_361459c"));

        await recover(preset.Layout.Window, token);
        // Setting the flag and clearing the box makes any further call fail at the first guard.
        _positionsRecovered = true;
        PositionsConfirmed.IsChecked = false;
        Loc.BindExpression(PositionsRecoveryLabel, TextBlock.TextProperty,
            () => Loc.Format("Replay_Positions_recovered_0", selected.Preset.Name), "Replay_");
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
            () => Loc.Text("Replay_Saved_window_positions_applied_to_this_workst_9e1f2dd"), "Replay_");
    }
}
