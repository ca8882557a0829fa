/*
 * Handles the order desk's paper-session confirmations, its five numbered actions and the manual
 * order amounts stored per account. Legacy import has two steps: PrepareLegacyImportAsync inspects
 * a file and keeps a preview stamped with the current amounts revision, and
 * OnImportLegacyAmountsClick saves that preview only if the account and revision still match.
 * After each await, the amount handlers recheck the lifetime token, the selected account and the
 * revision counter. Results that arrive after the account changed, the amounts moved on or the
 * window's lifetime ended are dropped instead of shown.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class OrderDeskWindow : Window
{
    /// <summary>
    /// The synchronous confirmation runs inside Perform by returning a completed task. Null typed
    /// text is passed as an empty string, and an indeterminate checkbox counts as unchecked.
    /// </summary>
    private async void OnConfirmLiquidationPaperClick(object? sender, RoutedEventArgs routedEventArgs)
    {
        await Perform(() =>
        {
            _service.ConfirmPaperSession(SelectedLiquidation().Plan.Parent.Plan.Draft.Account, LiquidationTypedAccount.Text ?? "", LiquidationPaper.IsChecked == true);
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Works like the liquidation confirmation, but the account comes from the selected
    /// protection's exposure.
    /// </summary>
    private async void OnConfirmProtectionPaperClick(RoutedEventArgs routedEventArgs)
    {
        await Perform(() =>
        {
            _service.ConfirmPaperSession(SelectedProtection().Plan.Exposure.Parent.Plan.Draft.Account, ProtectionTypedAccount.Text ?? "", ProtectionPaper.IsChecked == true);
            return Task.CompletedTask;
        });
    }

    private async void OnImportLegacyAmountsClick(object? sender, RoutedEventArgs _)
    {
        LegacyManualOrderImportPreview importedSettings = _legacyImportPreview;
        // A missing preview, missing storage, a different selected account or a revision that
        // moved since inspection all discard the preview rather than save it.
        if (importedSettings == null || _manualOrderAmounts is null || AccountInput.SelectedItem as string != importedSettings.Account || _legacyAmountsRevision != _legacyImportRevision)
        {
            ClearLegacyImport();
        }
        else
        {
            // The button is turned back on only in the failure branch when the preview is still
            // current; after success or cancellation it stays off.
            ImportLegacyAmountsButton.IsEnabled = false;
            try
            {
                await _manualOrderAmounts.SaveAsync(importedSettings.Account, importedSettings.Amounts, _lifetime.Token);
                // This recheck after the save drops the result if the user switched account or the
                // amounts changed while saving.
                if (!_lifetime.IsCancellationRequested && (AccountInput.SelectedItem as string == importedSettings.Account && _legacyAmountsRevision == _legacyImportRevision))
                {
                    SetLegacyAmounts(importedSettings.Amounts);
                    // Bumping the revision makes older pending work stale. For example, a save
                    // captured at revision 5 that finishes after this step moves the counter to 6
                    // will not report its status.
                    _legacyAmountsRevision++;
                    ClearLegacySuggestion();
                    ClearLegacyImport();
                    Loc.Bind(LegacyImportLabel, TextBlock.TextProperty, "Trade_CS_Imported_and_saved_five_Manual_amounts_for_0_R_2a67f1", importedSettings.Account);
                    Loc.Bind(LegacyAmountsStatusLabel, TextBlock.TextProperty, "Trade_CS_Saved_imported_Manual_amounts_for_0_7d8062", importedSettings.Account);
                }
            }
            catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                // Errors are shown only while the preview still belongs to the selected account
                // and revision.
                if (AccountInput.SelectedItem as string == importedSettings.Account && _legacyAmountsRevision == _legacyImportRevision)
                {
                    Loc.Bind(LegacyImportLabel, TextBlock.TextProperty, "Trade_CS_Could_not_import_legacy_settings_0_1321db", ex.Message);
                    ImportLegacyAmountsButton.IsEnabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Each numbered action is routed through Perform with its own preparation task.
    /// </summary>
    private async void OnPerformAction1Click(object? sender, RoutedEventArgs e)
    {
        await Perform(CancelParentAsync);
    }

    private async void OnPerformAction2Click(object? sender, RoutedEventArgs e)
    {
        await Perform(PrepareProtectionAsync);
    }

    private async void OnPerformAction3Click(object? sender, RoutedEventArgs e)
    {
        await Perform(PrepareProtectionCancellationAsync);
    }

    private async void OnPerformAction4Click(object? sender, RoutedEventArgs e)
    {
        await Perform(PrepareProtectionAmendmentAsync);
    }

    private async void OnPerformAction5Click(object? sender, RoutedEventArgs e)
    {
        await Perform(PrepareLiquidationAsync);
    }

    private async void OnSaveLegacyAmountsClick(object? sender, RoutedEventArgs _)
    {
        if (_manualOrderAmounts != null)
        {
            // A null selection means no account is chosen, and the save is refused.
            string account = AccountInput.SelectedItem as string;
            if (account == null)
            {
                Loc.Bind(LegacyAmountsStatusLabel, TextBlock.TextProperty, "Trade_CS_Choose_a_connected_account_before_saving_Manua_bdb739");
            }
            else
            {
                LegacyManualOrderAmounts value = ReadLegacyAmounts();
                // The revision is captured so the outcome is reported only if no import replaced
                // the amounts during the save.
                long revision = _legacyAmountsRevision;
                SaveLegacyAmountsButton.IsEnabled = false;
                try
                {
                    await _manualOrderAmounts.SaveAsync(account, value, _lifetime.Token);
                    if (!_lifetime.IsCancellationRequested && AccountInput.SelectedItem as string == account && revision == _legacyAmountsRevision)
                    {
                        Loc.Bind(LegacyAmountsStatusLabel, TextBlock.TextProperty, "Trade_CS_Saved_Manual_amounts_for_0_217409", account);
                    }
                }
                catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
                {
                }
                catch (Exception ex)
                {
                    if (AccountInput.SelectedItem as string == account && revision == _legacyAmountsRevision)
                    {
                        Loc.Bind(LegacyAmountsStatusLabel, TextBlock.TextProperty, "Trade_CS_Could_not_save_Manual_amounts_for_0_1_6598e7", account, ex.Message);
                    }
                }
                finally
                {
                    // Unlike import, the save button is always turned back on, even after
                    // cancellation or a stale result.
                    SaveLegacyAmountsButton.IsEnabled = true;
                }
            }
        }
        else
        {
            // Without amount storage, nothing is read or saved.
            Loc.Bind(LegacyAmountsStatusLabel, TextBlock.TextProperty, "Trade_CS_Manual_amount_storage_is_unavailable_in_this_s_42b012");
        }
    }

    private async Task<bool> PrepareLegacyImportAsync(string path)
    {
        // Any earlier preview is cleared first, so a failed or stale inspection leaves nothing to
        // import.
        ClearLegacyImport();
        string account = AccountInput.SelectedItem as string;
        if (account == null)
        {
            Loc.Bind(LegacyImportLabel, TextBlock.TextProperty, "Trade_CS_Choose_a_connected_account_before_reading_lega_e66568");
            return false;
        }

        long revision = _legacyAmountsRevision;
        try
        {
            LegacyManualOrderImportPreview preview = await LegacyManualOrderImportReader.InspectAsync(path, account, _lifetime.Token);
            if (!_lifetime.IsCancellationRequested && AccountInput.SelectedItem as string == account && _legacyAmountsRevision == revision)
            {
                _legacyImportPreview = preview;
                // The preview is stamped with the revision it was read against, which the import
                // handler compares later.
                _legacyImportRevision = revision;
                // Import is enabled only when amount storage exists.
                ImportLegacyAmountsButton.IsEnabled = !(_manualOrderAmounts == null);
                // The label is bound to an expression, so its text comes from LegacyAmountsSummary
                // for this path, account and preview.
                Loc.BindExpression(LegacyImportLabel, TextBlock.TextProperty, () => LegacyAmountsSummary(path, account, preview), "Trade_");
                return true;
            }
            // A stale result returns false without touching the label.
            return false;
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
        {
            // Cancellation caused by the window's lifetime is silent.
            return false;
        }
        catch (Exception ex)
        {
            // Inspection errors are shown only if the account and revision are unchanged.
            if (AccountInput.SelectedItem as string == account && _legacyAmountsRevision == revision)
            {
                Loc.Bind(LegacyImportLabel, TextBlock.TextProperty, "Trade_CS_Could_not_inspect_legacy_settings_0_424431", ex.Message);
            }
            return false;
        }
    }
}
