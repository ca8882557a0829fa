/*
 * Inspects a staged backup operation through WorkstationBackupRetention, shows its state, files
 * and allowed actions, then runs one explicitly confirmed action and can open the recovered copy.
 * Every asynchronous step goes through Work, which allows only one operation at a time by way of
 * _operation and hands it a cancellation token that closing the window cancels. An inspection must
 * come before Execute, because Execute takes the current _preview and clears it, so each further
 * action needs a fresh inspection. UpdateButtons recomputes which controls are enabled from
 * _closed, _operation, _preview, the selection, the confirmation and LastResult after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

public partial class BackupRecoveryWindow : Window
{
    /// <summary>
    /// Stays null when the parameterless constructor is used; Work then returns at once, so no
    /// inspection or action can run.
    /// </summary>
    private readonly WorkstationBackupRetention? _retention;
    private readonly string _directory = "";
    private BackupRecoveryPreview? _preview;
    private CancellationTokenSource? _operation;
    /// <summary>
    /// Set by the Closed handler and checked after each await, so no label is written once the
    /// window has closed.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// Manifest hash of the preview passed to RecoverAsync, set only after that call returns
    /// without throwing; together with RestoredDirectory it enables opening the copy.
    /// </summary>
    private string? _restoredHash;

    public BackupRecoveryWindow()
    {
        InitializeComponent();
        // Cancelling the in-flight token on close lets a running retention call stop instead of
        // finishing unseen.
        Closed += (_, _) => { _closed = true; _operation?.Cancel(); };
        UpdateButtons();
    }

    public BackupRecoveryWindow(WorkstationBackupRetention retention, string directory) : this()
    {
        _retention = retention;
        _directory = directory;
        FolderLabel.Text = directory;
        UpdateButtons();
    }

    public BackupRecoveryPreview? Preview => _preview;
    public BackupRecoveryResult? LastResult { get; private set; }

    public Task InspectAsync() => Work(async token =>
    {
        ClearPreview();
        StatusLabel.Text = "Checking receipts, every remaining file and retained backups…";
        // The null-forgiving operator holds because Work returns early when _retention is null.
        var preview = await _retention!.InspectRecoveryAsync(_directory, token);
        // The window may have closed during the await, in which case the preview is discarded.
        if (_closed) return;
        _preview = preview;
        var state = preview.State switch
        {
            BackupRecoveryState.Ready => "Complete staged copy verified",
            BackupRecoveryState.Partial => "Partially missing copy",
            BackupRecoveryState.Restored => "Recovered copy verified; receipt still pending",
            _ => "No staged files remain"
        };
        // Counts and the byte total come from Files; for example, three files with two present of
        // 100 and 50 bytes give "2 present files · 1 missing files · 150 bytes remaining".
        SummaryLabel.Text = $"{state}\n" +
            $"Original copy: {preview.OriginalName}\n" +
            $"{preview.Files.Count(f => f.Present):N0} present files · " +
            $"{preview.Files.Count(f => !f.Present):N0} missing files · " +
            $"{preview.Files.Where(f => f.Present).Sum(f => f.Bytes):N0} bytes remaining\n" +
            $"Manifest SHA-256: {preview.ManifestSha256}";
        ExplanationLabel.Text = preview.Explanation;
        FilesList.ItemsSource = preview.Files.Select(f => new FileChoice(f)).ToArray();
        RestorePathLabel.Text = "Recovery destination (existing data is never replaced):\n" + preview.RestoreDirectory;
        RestorePathLabel.IsVisible = preview.State is BackupRecoveryState.Ready or BackupRecoveryState.Restored;
        // Only the actions the preview reports as allowed are offered, in the order Restore,
        // FinishDeletion, Finalize.
        var choices = new List<ActionChoice>();
        if (preview.CanRestore) choices.Add(new(BackupRecoveryAction.Restore, "Restore complete copy", "Move this complete, verified copy into the displayed recovery destination. Live databases and tasks stay separate; open the copy explicitly for historical Replay."));
        if (preview.CanFinishDeletion) choices.Add(new(BackupRecoveryAction.FinishDeletion, "Finish deleting remaining files", "Permanently remove only the remaining files verified against the receipt. The original retention policy must still have enough newer verified copies. Unique history can be lost."));
        if (preview.CanFinalize) choices.Add(new(BackupRecoveryAction.Finalize, "Finalize receipt only", "Keep the receipt as resolved. No backup payload is deleted or activated. An empty staged directory alone does not establish where the missing data went."));
        ActionInput.ItemsSource = choices;
        // No action is preselected, so the user must pick one, and ActionChanged then resets the
        // acknowledgement.
        ActionInput.SelectedIndex = -1;
        StatusLabel.Text = choices.Count == 0 ? "No action is currently available. Read the explanation; all files are kept." : "Preview valid for 30 minutes. Choose and review an action.";
    });

    private void ClearPreview()
    {
        _preview = null;
        Confirmed.IsChecked = false;
        ActionInput.ItemsSource = null;
        FilesList.ItemsSource = null;
        SummaryLabel.Text = "No current recovery preview.";
        ExplanationLabel.Text = "";
        RestorePathLabel.Text = "";
    }

    private void ActionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Returns early if the selection event arrives while Confirmed is still null.
        if (Confirmed == null) return;
        // Changing the action clears the acknowledgement, so a confirmation given for one action
        // never carries over to another.
        Confirmed.IsChecked = false;
        var choice = ActionInput.SelectedItem as ActionChoice;
        ActionExplanation.Text = choice?.Explanation ?? "Choose an available action explicitly.";
        ConfirmationLabel.Text = choice?.Action switch
        {
            BackupRecoveryAction.Restore => "I reviewed the destination and want to restore this complete copy.",
            BackupRecoveryAction.FinishDeletion => "I accept permanently deleting these remaining files, including any unique history.",
            BackupRecoveryAction.Finalize => "I want to mark this reviewed operation as resolved.",
            _ => "Choose an action to review its consequences."
        };
        ExecuteButton!.Content = choice?.Label ?? "Execute reviewed action";
        UpdateButtons();
    }

    /// <summary>
    /// ExecuteButton is checked for null before UpdateButtons runs, the same guard ActionChanged
    /// applies to Confirmed.
    /// </summary>
    private void ConfirmationChanged(object? sender, RoutedEventArgs e) { if (ExecuteButton != null) UpdateButtons(); }
    private async void InspectAgain(object? sender, RoutedEventArgs e) => await InspectAsync();

    private async void Execute(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        // A preview already cleared by an earlier Execute must be inspected again; the exception
        // text ends up in StatusLabel through Work.
        var preview = _preview ?? throw new InvalidOperationException("Inspect this operation again.");
        var choice = ActionInput.SelectedItem as ActionChoice;
        if (choice == null || Confirmed.IsChecked != true)
            throw new InvalidOperationException("Choose and acknowledge a recovery action first.");
        // The preview is cleared before recovering so the same preview cannot be executed twice;
        // the local copy is what RecoverAsync receives.
        ClearPreview();
        LastResult = null;
        ResultLabel.Text = "";
        _restoredHash = null;
        StatusLabel.Text = "Rechecking the preview before recovery…";
        // The operation is captured so that progress reports arriving after this Work has ended,
        // when _operation is null or different, are ignored.
        var operation = _operation;
        var progress = new Progress<BackupRetentionProgress>(p =>
        {
            if (!_closed && operation == _operation) StatusLabel.Text = p.Activity;
        });
        LastResult = await _retention!.RecoverAsync(preview, choice.Action, token, progress);
        _restoredHash = preview.ManifestSha256;
        if (_closed) return;
        // A null Interrupted means the action finished; otherwise its reason is shown after
        // "Stopped: ".
        ResultLabel.Text = $"{(LastResult.Interrupted == null ? "Action complete" : "Stopped: " + LastResult.Interrupted)}\n" +
            $"{LastResult.BytesRemovedThisAttempt:N0} bytes removed during this attempt.\n" +
            $"Receipts: {LastResult.ReceiptDirectory}" +
            (LastResult.RestoredDirectory == null ? "" : "\nRecovered copy: " + LastResult.RestoredDirectory);
        StatusLabel.Text = LastResult.Interrupted == null ? "Recovery complete; its receipts are retained." : "Inspect the remaining state before another action.";
    });

    private async void OpenCopy(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        var path = LastResult?.RestoredDirectory;
        // Nothing to open unless a recovery produced a directory and its manifest hash was
        // recorded.
        if (path == null || _restoredHash == null) return;
        var window = new WorkstationBackupWindow();
        await window.LoadVerifiedDirectoryAsync(path, _restoredHash, token);
        // The dialog is not shown if this window closed while the copy was loading.
        if (!_closed) await window.ShowDialog(this);
    });

    private void Cancel(object? sender, RoutedEventArgs e) => _operation?.Cancel();

    private async Task Work(Func<CancellationToken, Task> action)
    {
        // Allows one operation at a time; a click during a running operation, after closing, or
        // without retention returns without doing anything.
        if (_closed || _operation != null || _retention == null) return;
        using var operation = new CancellationTokenSource();
        try
        {
            // Assigned inside the try so the finally always resets it, even when the action
            // throws.
            _operation = operation;
            UpdateButtons();
            await action(operation.Token);
        }
        catch (OperationCanceledException)
        {
            if (!_closed) StatusLabel.Text = "Inspection or preflight cancelled; inspect again before continuing.";
        }
        catch (Exception ex)
        {
            if (!_closed) StatusLabel.Text = ex.Message;
        }
        finally
        {
            // Reset before UpdateButtons so the buttons reflect that no operation is running.
            _operation = null;
            if (!_closed) UpdateButtons();
        }
    }

    private void UpdateButtons()
    {
        var available = !_closed && _operation == null && _retention != null;
        ActionInput.IsEnabled = available && _preview != null;
        // Enablement is chained: the acknowledgement needs a selected action, and Execute needs
        // the acknowledgement ticked.
        Confirmed.IsEnabled = ActionInput.IsEnabled && ActionInput.SelectedItem is ActionChoice;
        ExecuteButton.IsEnabled = Confirmed.IsEnabled && Confirmed.IsChecked == true;
        // Re-inspection is allowed before any result or after an interrupted one; a completed
        // recovery disables it.
        InspectButton.IsEnabled = available && (LastResult == null || LastResult.Interrupted != null);
        OpenCopyButton.IsEnabled = available && LastResult?.RestoredDirectory != null && _restoredHash != null;
        // Cancel is only enabled while an operation is running.
        CancelButton.IsEnabled = !_closed && _operation != null;
    }

    private sealed record FileChoice(BackupRecoveryFile File)
    {
        /// <summary>
        /// Text shown for each file row, e.g. "Missing · name · 1,024 bytes".
        /// </summary>
        public override string ToString() => $"{(File.Present ? "Present · verified" : "Missing")} · {File.Name} · {File.Bytes:N0} bytes";
    }
    private sealed record ActionChoice(BackupRecoveryAction Action, string Label, string Explanation)
    {
        public override string ToString() => Label;
    }
}
