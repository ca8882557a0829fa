/*
 * Builds the Records window's status text and button states from the loaded recording, the
 * recovery service and the session plan, and decides which instruments need an explicit session
 * plan. It also runs long operations one at a time, each under its own cancellation token, and
 * loads a verified backup in read-only mode before the window is shown. The backup is re-inspected
 * and its manifest hash is compared with the hash captured at open time, so later reads fail if
 * the backup has changed.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Avalonia.Controls;
using Avalonia.Threading;

namespace TALRIVO.Desktop;

public partial class ReplayRecordsWindow
{
    // Only FCE and YM need an explicit overnight calendar. All other instruments
    // must continue through the common date selector unchanged.
    private bool CanUseSessionPlan(ResolvedInstrument instrument) =>
        !RequiresExplicitSessionPlan(instrument) ||
        (_sessionPlan?.Find(instrument.StableKey) is not null);

    /// <summary>
    /// True only for futures whose trading class, symbol or a symbol prefix matches, ignoring case;
    /// for example SecurityType "fut" with LocalSymbol "YMZ4" matches through the LocalSymbol
    /// prefix check.
    /// </summary>
    private static bool RequiresExplicitSessionPlan(ResolvedInstrument instrument) =>
        instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase) &&
        (instrument.TradingClass.Equals("FCE", StringComparison.OrdinalIgnoreCase) ||
         instrument.TradingClass.Equals("YM", StringComparison.OrdinalIgnoreCase) ||
         instrument.Symbol.Equals("CAC40", StringComparison.OrdinalIgnoreCase) ||
         instrument.Symbol.Equals("YM", StringComparison.OrdinalIgnoreCase) ||
         instrument.DisplaySymbol.StartsWith("FCE", StringComparison.OrdinalIgnoreCase) ||
         instrument.DisplaySymbol.StartsWith("YM", StringComparison.OrdinalIgnoreCase) ||
         instrument.LocalSymbol.StartsWith("FCE", StringComparison.OrdinalIgnoreCase) ||
         instrument.LocalSymbol.StartsWith("YM", StringComparison.OrdinalIgnoreCase));

    private void RefreshRecoveryState()
    {
        var configuredCount = _providedDefinitions.Count;
        var predecessorCount = configuredCount - MissingConfiguredDefinitions().Count;
        var missingCount = MissingConfiguredDefinitions().Count;
        // Example: with 5 configured definitions and 2 missing, and coverage loaded, this reads "3
        // déjà présent(s) · 2 instrument(s) configuré(s) manquant(s)".
        ConfiguredStatusLabel.Text = configuredCount == 0
            ? "Aucun instrument standard configuré."
            : _coverage is null
                ? "Chargez un enregistrement pour vérifier les instruments configurés."
                : $"{predecessorCount:N0} déjà présent(s) · {missingCount:N0} instrument(s) configuré(s) manquant(s)";
        // While an operation runs, the recovery label and buttons are left as they are, so the
        // in-progress state is not overwritten.
        if (!_busy)
        {
            // Checks run in priority order: a verified backup always wins, then a missing recovery
            // service, then an unloaded selection, then the missing count.
            RecoveryStatusLabel.Text = _bundleLibrary is not null
                ? "Verified backup: recordings are read-only. Historical repair and source compaction are unavailable here."
                : _recovery is null
                ? "Récupération historique disponible après connexion IB."
                : !SelectedRecordingIsLoaded()
                    ? "Chargez le fichier sélectionné avant de compléter ou réparer ses données. Les détails affichés décrivent le fichier actuellement chargé."
                    : missingCount == 0
                        ? "Tous les instruments configurés sont présents. La réparation agit directement sur l'instrument sélectionné lorsqu'il est incomplet ou anormal."
                        : "La récupération et la réparation écrivent directement dans le fichier sélectionné, une transaction par instrument.";
            // The session-plan sentence is appended to whichever message was chosen above, not
            // used in its place.
            if (_sessionPlan is null)
                RecoveryStatusLabel.Text += " Un plan de séance relu est obligatoire pour FCE/YM afin de fixer séparément la date overnight. Les autres instruments utilisent la date commune sélectionnée.";
            else
                RecoveryStatusLabel.Text += " Plan chargé : " + _sessionPlan.PlanId + "; les dates et horaires seront contrôlés avant chaque instrument.";
            RecoverMissingButton.IsEnabled = CanRecoverMissing();
            RepairSelectedButton.IsEnabled = CanRepairSelected();
            SearchInstrumentsButton.IsEnabled = CanSearchInstruments();
            AddSelectedInstrumentButton.IsEnabled = CanAddSelectedInstrument();
        }
    }
    private static string DescribeQuote(InstrumentRuntimeState state)
    {
        if (state.Quote is null) return $"No quote at {state.LastUpdatedUtc:HH:mm:ss} UTC · feed {state.QuoteStatus.State}";
        // The change is shown only when a previous close exists and is nonzero; for example Last
        // 101.5 and previous 100 give "Δ 1.5000".
        var delta = state.Quote.PreviousClose is { } previous && previous != 0
            ? $" · Δ {state.Quote.Last - previous:N4}"
            : "";
        // A missing session low or high prints as a dash instead of a number.
        return $"Last {state.Quote.Last:N4}{delta} · Bid {state.Quote.Bid:N4} × {state.Quote.BidSize:N0} · Ask {state.Quote.Ask:N4} × {state.Quote.AskSize:N0}\n" +
               $"Volume {state.Quote.Volume:N0} · Low {state.Quote.SessionLow?.ToString("N4", System.Globalization.CultureInfo.CurrentCulture) ?? "—"} · High {state.Quote.SessionHigh?.ToString("N4", System.Globalization.CultureInfo.CurrentCulture) ?? "—"}";
    }
    private async Task ExecuteAsync(Func<CancellationToken, Task> operation)
    {
        // Re-entry is ignored while busy or closing, so at most one operation and one token source
        // exist at a time.
        if (_busy || _closing) return;
        _busy = true;
        _operation = new CancellationTokenSource();
        CancelOperationButton.IsVisible = true;
        SetOperationMessage(null);
        StatusLabel.Text = "Operation in progress…";
        // The view is refreshed before awaiting, so buttons reflect the busy state during the
        // operation.
        RefreshView();
        // Failures are shown as the operation message and are not rethrown; cancellation gets its
        // own message.
        try { await operation(_operation.Token); }
        catch (OperationCanceledException) { SetOperationMessage("Operation cancelled."); }
        catch (Exception error) { SetOperationMessage(error.Message); }
        finally
        {
            // The token source is disposed and cleared before _busy resets, so the next call
            // starts with a fresh one.
            _operation.Dispose();
            _operation = null;
            _busy = false;
            CancelOperationButton.IsVisible = false;
            RefreshView();
        }
    }
    private void SetOperationMessage(string? message)
    {
        OperationMessageLabel.Text = message;
        // A null or whitespace message hides both the label and its dismiss button.
        OperationMessageLabel.IsVisible = !string.IsNullOrWhiteSpace(message);
        DismissMessageButton.IsVisible = OperationMessageLabel.IsVisible;
    }

    private void DismissMessage(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => SetOperationMessage(null);

    internal async Task LoadVerifiedBundleBeforeShowingAsync(TALRIVO.Persistence.WorkstationBundleInspection inspected, CancellationToken token)
    {
        // Must run before the window is visible and after the backup library is set.
        if (IsVisible || _bundleLibrary is null)
            throw new InvalidOperationException("Initialize the verified backup before showing Records.");
        // The hash is stored first because the scan below compares the backup against it.
        _verifiedBundleHash = inspected.ManifestSha256;
        try
        {
            await ScanVerifiedBundleAsync(token);
            OpenRecordingButton.IsEnabled = false;
            // Single throws unless exactly one recording is listed; the scan supplies a
            // one-element array.
            await LoadRecordingAsync(_recordings.Single(), token);
        }
        catch
        {
            // On any failure the session is disposed, so an unshown window does not keep it open,
            // and the error is rethrown.
            await DisposeUnshownBundleAsync();
            throw;
        }
    }

    private async Task<TALRIVO.Persistence.WorkstationBundleInspection> RecheckVerifiedBundleAsync(CancellationToken token)
    {
        var current = await new TALRIVO.Persistence.WorkstationBundleStore().InspectAsync(_bundleLibrary!.BundleDirectory, token);
        // Any change to the manifest since opening aborts the read.
        if (current.ManifestSha256 != _verifiedBundleHash)
            throw new IOException("The backup changed since it was opened. Verify it again.");
        return current;
    }

    private async Task ScanVerifiedBundleAsync(CancellationToken token)
    {
        var inspection = await RecheckVerifiedBundleAsync(token);
        // A backup without recordings is rejected instead of showing an empty list.
        var recordings = inspection.Recordings ?? throw new IOException("This backup has no replay recordings.");
        SetRecordings(new[] { new RecordingChoice(recordings.Archive, _archiveDirectory) });
        RecordingDirectoryLabel.Text = "Verified backup · " + inspection.Directory;
        SetOperationMessage("Backup recordings are read-only. Playback and backtests use isolated sessions.");
    }

    internal async Task DisposeUnshownBundleAsync()
    {
        // The refresh timer is stopped before the session is disposed, and the window is then
        // marked as disposed.
        _refresh.Stop();
        await _session.DisposeAsync();
        _disposed = true;
    }
}
