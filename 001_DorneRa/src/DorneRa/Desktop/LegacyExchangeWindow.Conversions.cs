/*
 * Turns an opened legacy exchange dataset into a stored library copy and hands that copy on: Daily
 * data goes to the _openDaily callback, Trades to _openTrades, and Parameters become a reviewed
 * preset. Each action runs inside Work with a cancellation token. It first makes sure a source
 * copy exists, either by checking the copy recorded in _sourceCopyId against a hash or by
 * importing the dataset and re-reading it from the library. After an import, _sourceCopyId,
 * _imported and _dataset all describe that copy, so later actions reuse it. The small helpers
 * derive button labels and enabled states from the same shared fields.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class LegacyExchangeWindow : Window
{
        private async void OpenDailyMarkets(object sender, RoutedEventArgs e)
        {
            await Work(async token =>
            {
                // Does nothing unless the library and callback exist and the dataset is Daily; a
                // null _dataset also fails the family test, because the null-conditional yields
                // null.
                if (_library == null || _openDaily == null || _dataset?.Format.Family != LegacyExchangeFamily.Daily)
                {
                    return;
                }
                string existing = _sourceCopyId;
                Guid id;
                if (existing != null)
                {
                    // The id was stored with the "N" format, 32 hex digits with no hyphens, so
                    // ParseExact with the same format reads it back.
                    id = Guid.ParseExact(existing, "N");
                    var (_, current) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, existing), token), token);
                    // A stored copy whose inspected hash differs from the dataset in memory is
                    // refused with an IOException instead of being opened.
                    if (current.Sha256 != _dataset.Sha256)
                    {
                        throw new IOException(Loc.Text("Replay_Daily_copy_changed_Open_it_again_before_analy_d8b7b7e"));
                    }
                }
                else
                {
                    Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Saving_an_independent_Daily_source_copy_befor_6cf4b01"), "Replay_");
                    // The import runs off the UI thread, and its receipt id becomes the copy id
                    // that every later action on this dataset uses.
                    var entry = await Task.Run(() => _library.ImportAsync(_dataset, token), token);
                    id = entry.Receipt.Id;
                    _sourceCopyId = id.ToString("N");
                    _imported = true;
                    // Once the copy is written, the re-read ignores cancellation so that
                    // _sourceCopyId and _dataset cannot end up describing different things; the
                    // token is honoured only afterwards.
                    var (_, verified) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(entry.Directory, CancellationToken.None));
                    _dataset = verified;
                }
                token.ThrowIfCancellationRequested();
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Daily_copy_saved_Markets_will_review_the_comp_806a9a4"), "Replay_");
                // Only the copy id is passed on, never the in-memory dataset.
                await _openDaily(id);
            });
        }

        private void UpdateParameterButtons(bool idle)
        {
            // Exits while the card is null; the two buttons below are touched only when it is
            // present.
            if (ParameterConversionCard == null)
            {
                return;
            }
            ParameterConversionCard.IsVisible = _dataset?.Format.Family == LegacyExchangeFamily.Parameters;
            // Review is offered once: after a preset is created, _createdPreset disables it and
            // only the open button can become enabled.
            ReviewParametersButton.IsEnabled = idle && _controller != null && _dataset?.Format.Family == LegacyExchangeFamily.Parameters && _createdPreset == null;
            OpenParameterPresetButton.IsEnabled = idle && _createdPreset != null && _openPreset != null;
        }

        private async void ReviewParameters(object sender, RoutedEventArgs e)
        {
            await Work(async token =>
            {
                // Same one-shot guard as the button state, so a second click after a preset exists
                // does nothing.
                if (_controller == null || _library == null || _dataset?.Format.Family != LegacyExchangeFamily.Parameters || _createdPreset != null)
                {
                    return;
                }
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Capturing_the_current_desk_for_parameter_revi_f5216df"), "Replay_");
                // The current desk is captured first, because every review run compares the source
                // against this one snapshot.
                var captured = await _controller.CapturePresetAsync(Loc.Text("Replay_Desk_captured_for_legacy_parameter_review_83f2dda"));
                token.ThrowIfCancellationRequested();
                var source = _dataset;
                var review = await Task.Run(() => LegacyParameterPresetConversion.Review(source, captured), token);
                // The dialog receives the first review and a delegate that reruns Review on the
                // same source and captured desk with the chosen quotes, trades and windows, off
                // the UI thread.
                var dialog = new LegacyParameterReviewWindow(review, token, null, null,
                    (quotes, trades, windows, cancellation) => Task.Run(() => LegacyParameterPresetConversion.Review(source, captured, quotes, trades, windows), cancellation));
                var name = await dialog.ShowDialog<string>(this);
                token.ThrowIfCancellationRequested();
                // A null name means the dialog closed without confirming, so nothing is copied or
                // saved.
                if (name == null)
                {
                    Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Parameter_review_closed_Current_settings_and__c0f7ed1"), "Replay_");
                    return;
                }
                // Falls back to the initial review when the dialog produced no reworked one.
                review = dialog.ReviewedParameters ?? review;
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Verifying_the_parameter_source_before_saving__897482a"), "Replay_");
                // The file is read again from its path so the preset matches the file on disk now,
                // not the file as it was when the review began.
                var verified = await Task.Run(() => LegacyExchangeReader.ReadAsync(source.Path, LegacyExchangeFamily.Parameters, token), token);
                if (verified.Sha256 != review.Sha256)
                {
                    throw new IOException(Loc.Text("Replay_The_source_changed_after_review_Open_and_revi_d16a4f3"));
                }
                // Ensure immutable source custody of the same verified Parameter file before
                // writing the preset. A missing copy cannot leave the preset without source.
                string existing = _sourceCopyId;
                if (existing != null)
                {
                    // An existing copy must carry the reviewed hash, or the preset would point at
                    // a different source.
                    var (receipt, _) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, existing), token), token);
                    if (receipt.Sha256 != review.Sha256)
                    {
                        throw new IOException(Loc.Text("Replay_The_source_copy_no_longer_matches_the_reviewe_7fd59b0"));
                    }
                }
                else
                {
                    // The fresh verified reading is imported, not the older _dataset, so the copy
                    // holds the exact bytes that passed the hash check.
                    var entry = await Task.Run(() => _library.ImportAsync(verified, token), token);
                    _sourceCopyId = entry.Receipt.Id.ToString("N");
                    _imported = true;
                    var (_, copied) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(entry.Directory, CancellationToken.None));
                    _dataset = copied;
                }
                token.ThrowIfCancellationRequested();
                // Both branches have set _sourceCopyId by this point, so the preset always names a
                // source copy.
                var preset = LegacyParameterPresetConversion.Create(review, name, _sourceCopyId);
                await _controller.Store.SavePresetAsync(preset);
                // Set only after the save succeeds; if the save throws, the review button stays
                // available.
                _createdPreset = preset;
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Format("Replay_Created_preset_0_1_mapped_settings_2_source_r_442f2bf", preset.Name, review.Mapped, review.Preserved), "Replay_");
                // A failed listing refresh is appended to the status text instead of thrown,
                // because the preset is already saved.
                try { await LoadLibrary(CancellationToken.None); }
                catch (Exception refreshFailure) { StatusLabel.Text += Loc.Text("Replay_Copy_listing_could_not_refresh_6aa8ca6") + ReplayLocalization.Text(refreshFailure.Message); }
            });
        }

        private async void OpenTradesHistory(object sender, RoutedEventArgs e)
        {
            await Work(async token =>
            {
                // Same guard as the Daily action, for the Trades family and the _openTrades
                // callback.
                if (_library == null || _openTrades == null || _dataset?.Format.Family != LegacyExchangeFamily.Trades)
                {
                    return;
                }
                string existing = _sourceCopyId;
                Guid id;
                if (existing != null)
                {
                    id = Guid.ParseExact(existing, "N");
                    var (_, current) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(Path.Combine(_library.DirectoryPath, existing), token), token);
                    // Compares the stored copy with the dataset in memory, as the Daily action
                    // does.
                    if (current.Sha256 != _dataset.Sha256)
                    {
                        throw new IOException(Loc.Text("Replay_Trades_copy_changed_Open_it_again_before_anal_80d9dfb"));
                    }
                }
                else
                {
                    Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Saving_an_independent_Trades_copy_before_revi_1ad9d69"), "Replay_");
                    var entry = await Task.Run(() => _library.ImportAsync(_dataset, token), token);
                    id = entry.Receipt.Id;
                    _sourceCopyId = id.ToString("N");
                    _imported = true;
                    // Cancellation is ignored here for the same reason as in the Daily import.
                    var (_, verified) = await Task.Run(() => LegacyExchangeLibrary.InspectAsync(entry.Directory, CancellationToken.None));
                    _dataset = verified;
                }
                token.ThrowIfCancellationRequested();
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Trades_copy_saved_Its_source_completed_transa_d8a9f83"), "Replay_");
                await _openTrades(id);
            });
        }

        /// <summary>
        /// The labels switch once a copy id exists, because the actions then reuse that copy
        /// instead of saving a new one.
        /// </summary>
        private string DailyActionText()
            => _sourceCopyId == null ? Loc.Text("Replay_Save_copy_review_in_Markets_b58deff") : Loc.Text("Replay_Review_copy_in_Markets_ba9e69b");
        private string TradesActionText()
            => _sourceCopyId == null ? Loc.Text("Replay_Save_copy_review_in_Trading_677fdb8") : Loc.Text("Replay_Review_copy_in_Trading_991f32c");
        private string AccountsActionText()
            => _sourceCopyId == null ? Loc.Text("Replay_Save_copy_review_in_Accounts_4ded4cd") : Loc.Text("Replay_Review_copy_in_Accounts_a3845f6");
        /// <summary>
        /// A null controller gives null, which is not Connected, so the result is false.
        /// </summary>
        private bool BrokerReady()
            => _controller?.BrokerSession.State == BrokerConnectionState.Connected;
}
