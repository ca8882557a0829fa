/*
 * Handles the legacy exchange work of this window: exporting an opened dataset, listing saved
 * copies, reviewing a Contracts file and turning it into a preset, and opening a separate
 * current-workspace export window. Most button handlers run through Work, which lets one operation
 * run at a time, links its token to the controller's cancellation and reports failures in
 * StatusLabel. Shared fields such as _dataset, _contractReview, _futureChoices, _sourceCopyId and
 * _createdPreset decide what UpdateButtons enables. A preset can only be created after a review,
 * and creation re-reads the source and checks its hash against that review first.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class LegacyExchangeWindow : Window
{
    /// <summary>
    /// The exceptions thrown here are caught by Work and shown in StatusLabel. A null destination
    /// means the picker was dismissed, so nothing is exported and no message is shown. The export
    /// runs on the thread pool, and ConfigureAwait(true) returns to the UI context before the label
    /// is rebound.
    /// </summary>
    private async void ExportFile(object? sender, RoutedEventArgs e)
        => await Work(async token =>
        {
            if (_dataset is not { } dataset)
                throw new InvalidOperationException(Localization.Loc.Text("Replay_Open_a_file_first_54977be"));
            var destination = await _picker.ChooseDestinationAsync(dataset.Format.Family, token).ConfigureAwait(true);
            if (destination is null) return;
            await Task.Run(() => LegacyExchangeLibrary.ExportAsync(dataset, destination, _workstationRoot, token), token)
                .ConfigureAwait(true);
            Localization.Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Localization.Loc.Text("Replay_Exported_the_verified_source_fields_in_the_or_871d13c"));
        });

    private async void RefreshLibrary(object? sender, RoutedEventArgs e)
        => await Work(LoadLibrary);

    /// <summary>
    /// Leaves the selector unchanged when there is no library. Each entry is wrapped in a
    /// CopyChoice, which is the type UpdateButtons checks for before it enables OpenCopyButton.
    /// </summary>
    private async Task LoadLibrary(CancellationToken token)
    {
        if (_library is not null)
            LibrarySelector.ItemsSource = (await Task.Run(() => _library.ListAsync(token), token).ConfigureAwait(true))
                .Select(entry => new CopyChoice(entry)).ToArray();
    }

    /// <summary>
    /// Cancels only the source of the operation in flight; while idle _operation is null and this
    /// does nothing.
    /// </summary>
    private void Cancel(object? sender, RoutedEventArgs e) => _operation?.Cancel();

    private void CloseWindow(object? sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Runs one user action with a shared busy state, so every wrapped handler disables the other
    /// buttons and enables Cancel while it runs.
    /// </summary>
    private async Task Work(Func<CancellationToken, Task> action)
    {
        // A second click while busy is dropped, not queued, and nothing starts once the window has
        // closed.
        if (_operation is not null || _closed) return;
        // The linked source lets either the Cancel button or the controller's own cancellation
        // stop the action. It is disposed when the method ends, after the finally block has
        // cleared _operation.
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(
            _controller?.Cancellation ?? CancellationToken.None);
        // Must be set before UpdateButtons so that idle evaluates to false and the buttons are
        // disabled.
        _operation = operation;
        UpdateButtons();
        try
        {
            await action(operation.Token).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Caught before the general handler so that cancellation, including
            // TaskCanceledException, gets its own message instead of the exception text.
            Localization.Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Localization.Loc.Text("Replay_Operation_cancelled_Previously_verified_data__260faf0"));
        }
        catch (Exception error)
        {
            ReplayLocalization.BindText(StatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(error.Message));
        }
        finally
        {
            // A close requested while the action ran is carried out here, once the buttons reflect
            // the idle state again.
            _operation = null;
            UpdateButtons();
            if (_closeRequested && !_closed) Close();
        }
    }

    /// <summary>
    /// Recomputes every control's enabled and visible state from the current fields, so it must be
    /// called after any of those fields change. Each conversion card block is skipped when that
    /// card is null, and only the card matching the dataset's family is visible.
    /// </summary>
    private void UpdateButtons()
    {
        var idle = !_closed && _operation is null;
        if (OpenCurrentExportButton is not null)
            OpenCurrentExportButton.IsEnabled = idle && _controller is not null && _workstationRoot is not null;
        UpdateContractButtons(idle);
        UpdateParameterButtons(idle);
        if (DailyConversionCard is not null)
        {
            DailyConversionCard.IsVisible = _dataset?.Format.Family == LegacyExchangeFamily.Daily;
            Localization.Loc.BindExpression(OpenDailyMarketsButton, ContentControl.ContentProperty,
                () => _sourceCopyId is null ? Localization.Loc.Text("Replay_Save_copy_review_in_Markets_b58deff") : Localization.Loc.Text("Replay_Review_copy_in_Markets_ba9e69b"));
            OpenDailyMarketsButton.IsEnabled = idle && _library is not null && _openDaily is not null && _dataset?.Format.Family == LegacyExchangeFamily.Daily;
        }
        if (TradesConversionCard is not null)
        {
            TradesConversionCard.IsVisible = _dataset?.Format.Family == LegacyExchangeFamily.Trades;
            Localization.Loc.BindExpression(OpenTradesHistoryButton, ContentControl.ContentProperty,
                () => _sourceCopyId is null ? Localization.Loc.Text("Replay_Save_copy_review_in_Trading_677fdb8") : Localization.Loc.Text("Replay_Review_copy_in_Trading_991f32c"));
            OpenTradesHistoryButton.IsEnabled = idle && _library is not null && _openTrades is not null
                && _dataset?.Format.Family == LegacyExchangeFamily.Trades;
        }
        if (AccountsConversionCard is not null)
        {
            AccountsConversionCard.IsVisible = _dataset?.Format.Family == LegacyExchangeFamily.Accounts;
            Localization.Loc.BindExpression(OpenAccountsHistoryButton, ContentControl.ContentProperty,
                () => _sourceCopyId is null ? Localization.Loc.Text("Replay_Save_copy_review_in_Accounts_4ded4cd") : Localization.Loc.Text("Replay_Review_copy_in_Accounts_a3845f6"));
            OpenAccountsHistoryButton.IsEnabled = idle && _library is not null && _openAccounts is not null
                && _dataset?.Format.Family == LegacyExchangeFamily.Accounts;
        }
        FamilySelector.IsEnabled = OpenLegacyButton.IsEnabled = idle;
        RefreshLibraryButton.IsEnabled = idle && _library is not null;
        LibrarySelector.IsEnabled = idle;
        // OpenCopyButton needs a real library entry to be selected, not just an idle window.
        OpenCopyButton.IsEnabled = idle && LibrarySelector.SelectedItem is CopyChoice;
        ImportCopyButton.IsEnabled = idle && _dataset is not null && _library is not null && !_imported;
        ExportLegacyButton.IsEnabled = idle && _dataset is not null;
        CancelLegacyButton.IsEnabled = !idle && !_closed;
        PreviousPageButton.IsEnabled = idle && _dataset is not null && _page > 0;
        // With _page 0, 250 rows and a PageSize of 100, this gives 100 < 250, so Next is enabled;
        // on page 2 it gives 300 < 250, so Next is disabled.
        NextPageButton.IsEnabled = idle && _dataset is not null && (_page + 1) * PageSize < _dataset.Rows.Count;
    }

    /// <summary>
    /// Clears the review, the chosen futures, the source copy id and the created preset together,
    /// so contract conversion has to start again from a fresh review. It does not call
    /// UpdateButtons itself.
    /// </summary>
    private void ResetContractReview()
    {
        _contractReview = null;
        _futureChoices.Clear();
        _sourceCopyId = null;
        _createdPreset = null;
        if (ContractReviewLabel is not null)
            Localization.Loc.BindExpression(ContractReviewLabel, TextBlock.TextProperty, () => Localization.Loc.Text("Replay_Review_the_selected_Contracts_universe_to_cre_00363a7"));
    }

    private void UpdateContractButtons(bool idle)
    {
        if (ContractConversionCard is null) return;
        ContractConversionCard.IsVisible = _dataset?.Format.Family == LegacyExchangeFamily.Contracts;
        ReviewContractsButton.IsEnabled = idle && _dataset is not null
            && _dataset.Format.Family == LegacyExchangeFamily.Contracts;
        // When there is no review, the lifted comparison null > 0 is false, so the button stays
        // disabled.
        ChooseLegacyFuturesButton.IsEnabled = idle && _createdPreset is null
            && _contractReview?.FutureRequests.Count > 0;
        ContractPresetNameInput.IsEnabled = idle && _createdPreset is null;
        // Comparing with true also treats a missing review as not creatable.
        CreateContractPresetButton.IsEnabled = idle && _controller is not null
            && _contractReview?.CanCreate == true && _createdPreset is null;
        OpenCreatedPresetButton.IsEnabled = idle && _createdPreset is not null
            && _openPreset is not null;
    }

    /// <summary>
    /// The choices are copied into a new dictionary before Task.Run, so the background review does
    /// not read _futureChoices while later UI code changes it.
    /// </summary>
    private async void ReviewContracts(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        if (_dataset is not { } dataset) return;
        var choices = new Dictionary<int, LegacyFutureContractChoice>(_futureChoices);
        var review = await Task.Run(
                () => LegacyContractPresetConversion.Review(dataset, choices), token)
            .ConfigureAwait(true);
        ShowContractReview(review);
    });

    /// <summary>
    /// Stores the review so the creation and futures buttons can use it. The label shows at most
    /// three errors; with five errors it shows three lines and then a note that two more exist. The
    /// tooltip holds up to 100 errors followed by every selected row that came from a future
    /// choice.
    /// </summary>
    private void ShowContractReview(LegacyContractReview review)
    {
        _contractReview = review;
        var heading = Localization.Loc.Format("Replay_0_N0_compatible_selected_contracts_1_N0_avail_0a6f161",
            review.Selected.Count, review.AvailableRows, review.Errors.Count);
        Localization.Loc.BindExpression(ContractReviewLabel!, TextBlock.TextProperty, () => heading + "\n" + (review.Errors.Count == 0
            ? Localization.Loc.Text("Replay_Selected_universe_only_A_verified_source_copy_620c887")
            : string.Join("\n", review.Errors.Take(3))
                + (review.Errors.Count > 3 ? Localization.Loc.Format("Replay_0_N0_more_errors_see_full_review_in_tooltip_8abcd92", review.Errors.Count - 3) : "")));
        var allRows = review.Errors.Take(100).Concat(review.Selected
            .Where(row => row.Source.FutureChoice is not null)
            .Select(row => row.Source.Stock + " → " + row.Instrument.DisplaySymbol
                + " · " + row.Instrument.LastTradeDateOrContractMonth + " · " + row.Instrument.Exchange));
        ToolTip.SetTip(ContractReviewLabel!, string.Join("\n", allRows));
        // The status asks for a preset name only when CanCreate is true, and it mentions how many
        // future choices were kept when there are any.
        ReplayLocalization.SetText(StatusLabel!, TextBlock.TextProperty, () => review.CanCreate
            ? _futureChoices.Count == 0
                ? Localization.Loc.Text("Replay_Review_ready_Name_the_new_preset_and_create_i_ef191a8")
                : Localization.Loc.Format("Replay_Review_ready_0_future_choices_kept_Name_the_n_9391538", _futureChoices.Count)
            : Localization.Loc.Text("Replay_Conversion_is_blocked_Choose_the_missing_futu_ab9b3c3"));
    }

    /// <summary>
    /// Opens the futures dialog with the pending requests, the current choices, a lookup function
    /// when a controller exists, and the operation token.
    /// </summary>
    private async void ChooseLegacyFutures(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        if (_contractReview is not { FutureRequests.Count: > 0 } initialReview || _dataset is not { } dataset)
            return;
        var dialog = new LegacyFutureContractsWindow(initialReview.FutureRequests, _futureChoices,
            _controller is null ? null : _controller.FindFutureContractsAsync,
            BrokerReady, token);
        var confirmed = await dialog.ShowDialog<bool>(this);
        // A dismissed dialog keeps the earlier choices and review unchanged.
        if (!confirmed) return;
        // If the operation was cancelled while the dialog was open, this throws before the stored
        // choices are replaced.
        token.ThrowIfCancellationRequested();
        _futureChoices.Clear();
        // The dialog's choices replace the old set completely, and the review is then rerun with
        // them.
        foreach (var pair in dialog.Choices) _futureChoices[pair.Key] = pair.Value;
        var choices = new Dictionary<int, LegacyFutureContractChoice>(_futureChoices);
        var review = await Task.Run(
                () => LegacyContractPresetConversion.Review(dataset, choices), token)
            .ConfigureAwait(true);
        ShowContractReview(review);
    });

    private async void CreateContractPreset(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        // Every precondition shares one message, and _createdPreset being set blocks a second
        // preset from the same review.
        if (_controller is null || _library is null || _dataset is not { } initialDataset
            || _contractReview is not { CanCreate: true } initialReview || _createdPreset is not null)
            throw new InvalidOperationException(Localization.Loc.Text("Replay_Review_a_valid_Contracts_file_first_cfdfef3"));
        var name = ContractPresetNameInput.Text?.Trim() ?? "";
        // The name is trimmed first, so a name of only spaces becomes "" and fails the length-0
        // check, as does anything over 80 characters.
        if (name.Length is 0 or > 80)
            throw new ArgumentException(Localization.Loc.Text("Replay_Preset_name_must_contain_180_characters_515c553"));
        ReplayLocalization.SetText(StatusLabel!, TextBlock.TextProperty, () => Localization.Loc.Text("Replay_Verifying_the_reviewed_source_before_creating_f6e78a5"));
        // The file is read again from disk, and its hash must equal the reviewed one, so a file
        // edited after review is not converted.
        var verified = await Task.Run(() => LegacyExchangeReader.ReadAsync(initialDataset.Path,
            LegacyExchangeFamily.Contracts, token), token).ConfigureAwait(true);
        if (verified.Sha256 != initialReview.Sha256)
            throw new IOException(Localization.Loc.Text("Replay_The_source_changed_after_review_Open_and_revi_d16a4f3"));
        // If a copy was already saved, its receipt hash must still match the review instead of
        // importing the data a second time.
        if (_sourceCopyId is { } existingId)
        {
            var existing = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, existingId), token), token).ConfigureAwait(true);
            if (existing.Receipt.Sha256 != initialReview.Sha256)
                throw new IOException(Localization.Loc.Text("Replay_The_source_copy_no_longer_matches_the_reviewe_7fd59b0"));
        }
        else
        {
            // Imports the verified read, records its id and sets _imported, which disables
            // ImportCopyButton. The open dataset is then switched to the imported copy.
            var entry = await Task.Run(() => _library.ImportAsync(verified, token), token).ConfigureAwait(true);
            _sourceCopyId = entry.Receipt.Id.ToString("N");
            _imported = true;
            // CancellationToken.None is used because the import has already completed, so the
            // dataset switch is not interrupted.
            var imported = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(entry.Directory, CancellationToken.None)).ConfigureAwait(true);
            _dataset = imported.Dataset;
        }
        // These checks are the last points where cancellation is honoured; the save below uses
        // CancellationToken.None.
        token.ThrowIfCancellationRequested();
        var currentPreset = await _controller.CapturePresetAsync(Localization.Loc.Text("Replay_Current_desk_for_legacy_conversion_376298b")).ConfigureAwait(true);
        token.ThrowIfCancellationRequested();
        var preset = LegacyContractPresetConversion.Create(initialReview, currentPreset, name, _sourceCopyId);
        await _controller.Store.SavePresetAsync(preset, CancellationToken.None).ConfigureAwait(true);
        // Set only after the save succeeds, which disables further creation and enables
        // OpenCreatedPresetButton.
        _createdPreset = preset;
        ReplayLocalization.SetText(StatusLabel!, TextBlock.TextProperty, () => Localization.Loc.Format("Replay_Created_preset_0_with_1_N0_selected_contracts_faf2805", preset.Name, preset.Instruments.Count));
        // A refresh failure is appended to the status instead of being thrown, so Work does not
        // replace the success message with an error.
        try { await LoadLibrary(CancellationToken.None).ConfigureAwait(true); }
        catch (Exception error)
        {
            ReplayLocalization.AppendText(StatusLabel!, () => Localization.Loc.Text("Replay_Copy_listing_could_not_refresh_6aa8ca6") + ReplayLocalization.Text(error.Message));
        }
    });

    /// <summary>
    /// Runs through Work so the other actions stay disabled while the preset opens.
    /// </summary>
    private async void OpenCreatedPreset(object? sender, RoutedEventArgs e) => await Work(async _ =>
    {
        if (_createdPreset is not null && _openPreset is not null)
            await _openPreset(_createdPreset).ConfigureAwait(true);
    });

    /// <summary>
    /// Builds the default snapshot for the current-workspace export. Each instrument's DailyBars is
    /// copied into a new array so the snapshot does not share a collection with the live
    /// instruments. The snapshot is stamped with the current UTC time and its last three parts are
    /// left null.
    /// </summary>
    private async Task<LegacyCurrentSnapshot> CaptureCurrentWorkspaceAsync(CancellationToken token)
    {
        if (_controller is null)
            throw new InvalidOperationException(Localization.Loc.Text("Replay_Current_workstation_is_unavailable_a126a1c"));
        var preset = await _controller.CapturePresetAsync(
                Localization.Loc.Text("Replay_Legacy_export_capture_42322e2"))
            .ConfigureAwait(true);
        token.ThrowIfCancellationRequested();
        var daily = _controller.Instruments.Select(s => s with
        {
            DailyBars = s.DailyBars.ToArray()
        }).ToArray();
        return new LegacyCurrentSnapshot(DateTimeOffset.UtcNow, preset, daily, null, null, null);
    }

    /// <summary>
    /// Bypasses Work but still refuses to open while an operation runs or the window is closed. At
    /// most one export window is kept: a second click activates the existing one, and the Closed
    /// handler clears the field so the next click creates a new window. An injected _captureCurrent
    /// is used in place of CaptureCurrentWorkspaceAsync when one is present.
    /// </summary>
    private void OpenCurrentExport(object? sender, RoutedEventArgs e)
    {
        if (_operation is not null || _closed || _controller is null || _workstationRoot is null)
            return;
        if (_currentExportWindow is not null)
        {
            _currentExportWindow.Activate();
            return;
        }
        _currentExportWindow = new(_workstationRoot,
            _captureCurrent ?? CaptureCurrentWorkspaceAsync, _picker,
            _controller.Cancellation, Family);
        _currentExportWindow.Closed += (_, _) => _currentExportWindow = null;
        _currentExportWindow.Show(this);
    }
}
