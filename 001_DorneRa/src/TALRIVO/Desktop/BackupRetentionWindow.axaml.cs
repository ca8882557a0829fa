/*
 * Lets the user preview which published workstation backup copies a retention policy allows
 * deleting, pick some of them by hand, confirm, and delete them through
 * WorkstationBackupRetention. Each async action runs through Work, which keeps one
 * CancellationTokenSource in _operation, so only one action runs at a time and the controls stay
 * disabled until it ends. InvalidatePreview clears _preview when the policy changes, when a
 * deletion starts and after recovery is inspected, so a preview serves at most one deletion.
 * Closing the window sets _closed and cancels the running action, and code that resumes after an
 * await checks _closed before touching controls.
 */
using TALRIVO.Persistence;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using System.IO;

namespace TALRIVO.Desktop;

public partial class BackupRetentionWindow : Window
{
    /// <summary>
    /// Stays null when the parameterless constructor is used; Work then does nothing and
    /// UpdateButtons keeps every input disabled.
    /// </summary>
    private readonly WorkstationBackupRetention? _retention;
    private BackupRetentionPreview? _preview;
    /// <summary>
    /// Non-null only while Work runs an action, so it also serves as the busy flag.
    /// </summary>
    private CancellationTokenSource? _operation;
    private bool _closed;
    public BackupRetentionResult? LastResult { get; private set; }
    public BackupRetentionPreview? Preview => _preview;

    public BackupRetentionWindow()
    {
        InitializeComponent();
        // The flag lets continuations that resume after closing skip their UI updates.
        Closed += (_, _)
        => { _closed = true; _operation?.Cancel(); };
        UpdateButtons();
    }

    public BackupRetentionWindow(string activeDirectory,
        IReadOnlyList<string>? protectedDirectories = null) : this()
    {
        _retention = new WorkstationBackupRetention(activeDirectory,
            protectedDirectories: protectedDirectories);
        // Runs again because the chained constructor ran UpdateButtons while _retention was still
        // null.
        UpdateButtons();
    }
    private async void ChooseParent(object sender, RoutedEventArgs e)
        => await Work(async token =>
        {
            var folders = await StorageProvider.OpenFolderPickerAsync(new() {
                Title = "Parent folder of published workstation backups",
                AllowMultiple = false });
            // An empty pick, or a window closed while the picker was open, ends the action and
            // keeps the current preview.
            if (folders.Count == 0 || _closed) return;
            // A folder with no local path raises IOException, and Work shows its message in
            // StatusLabel.
            await PreviewCore(folders[0].TryGetLocalPath()
                ?? throw new IOException("Choose a local folder."), token);
        });

    public Task PreviewDirectoryAsync(string parent)
        => Work(token => PreviewCore(parent, token));

    private async Task PreviewCore(string parent, CancellationToken token)
    {
        InvalidatePreview();
        LastResult = null;
        ResultLabel.Text = "";
        // The old preview is already cleared at this point. Both values must be present and whole:
        // keep 3 and age 30 pass, while 2.5 throws and the message reaches StatusLabel through
        // Work.
        if (KeepInput.Value is not { } keepDecimal || AgeInput.Value is not { }
            ageDecimal || keepDecimal != decimal.Truncate(keepDecimal)
            || ageDecimal != decimal.Truncate(ageDecimal))
            throw new InvalidOperationException(
                "Newest count and age must be whole numbers.");
        StatusLabel.Text = "Verifying all published copies and their recorded contents…";
        var preview = await _retention!.PreviewAsync(parent,
            new((int)keepDecimal, (int)ageDecimal), token);
        // A result that arrives after the window closed is dropped.
        if (_closed) return; _preview = preview;
        // Only CanDelete entries can be selected; every other entry goes to the retained list,
        // where interrupted operation folders can be inspected.
        var candidates = preview.Entries.Where(e => e.CanDelete).ToArray();
        CandidatesList.ItemsSource = candidates.Select(e => new Choice(e)).ToArray();
        RetainedList.ItemsSource = preview.Entries.Where(e => !e.CanDelete)
            .Select(e => new Choice(e)).ToArray();
        FolderLabel.Text = preview.Parent;
        SummaryLabel.Text = $"Preview {preview.CreatedUtc:u} · keep newest {preview.Policy.KeepNewest} (including timestamp ties) · minimum age {preview.Policy.MinimumAgeDays} days\n{candidates.Length:N0} eligible copies · {candidates.Sum(e => e.Bytes):N0} bytes · {preview.Entries.Count - candidates.Length:N0} retained or excluded entries.";
        StatusLabel.Text = "Preview ready for 30 minutes. Select copies explicitly; all contents will be reverified before deletion.";
    }

    /// <summary>
    /// The null check skips events raised before the named controls are assigned, for example
    /// during InitializeComponent.
    /// </summary>
    private void PolicyChanged(object sender, NumericUpDownValueChangedEventArgs e)
    { if (CandidatesList != null) { InvalidatePreview(); StatusLabel.Text = "Policy changed. Preview the folder again."; UpdateButtons(); } }

    private void InvalidatePreview()
    {
        _preview = null;
        // Clearing the checkbox means each new preview needs a fresh acknowledgment.
        DeleteConfirmed.IsChecked = false;
        CandidatesList.ItemsSource = null; RetainedList.ItemsSource = null;
        SelectionLabel.Text = "No copies selected.";
        SummaryLabel.Text = "No current preview.";
    }

    private Choice[] Selection()
        => CandidatesList.SelectedItems?.OfType<Choice>().ToArray() ?? [];
    private void SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DeleteConfirmed == null) return;
        // Any change in selection clears the acknowledgment, so the copies deleted are the ones
        // that were reviewed with their hashes.
        DeleteConfirmed.IsChecked = false;
        var selected = Selection();
        SelectionLabel.Text = selected.Length == 0 ? "No copies selected."
            : $"Selected {selected.Length:N0} copies · {selected.Sum(c => c.Entry.Bytes):N0} bytes\n" + string.Join("\n",
            selected.Select(c => c.Entry.Name + " · SHA-256 " + c.Entry.ManifestSha256));
        UpdateButtons();
    }
    private void ConfirmationChanged(object sender, RoutedEventArgs e)
    { if (DeleteButton != null) UpdateButtons(); }

    private async void DeleteSelected(object sender, RoutedEventArgs e)
        => await Work(async token =>
        {
            var preview = _preview ?? throw new InvalidOperationException(
                "Preview the folder again.");
            if (DeleteConfirmed.IsChecked != true)
                throw new InvalidOperationException(
                    "Review and acknowledge the selected copies first.");
            // The names are read before InvalidatePreview resets ItemsSource, which would also
            // clear the selection.
            var selections = Selection().Select(c => c.Entry.Name).ToArray();
            // The preview is consumed before the deletion, so a failed or cancelled deletion still
            // requires a new preview.
            InvalidatePreview();
            StatusLabel.Text = "Rechecking the preview, then deleting the selected copies…";
            // Progress callbacks are posted to the UI thread and can arrive after Work has ended.
            // Comparing against the captured source drops reports once _operation is null or
            // belongs to a later action.
            var operation = _operation;
            var progress = new Progress<BackupRetentionProgress>(p =>
            { if (!_closed && ReferenceEquals(operation, _operation))
            StatusLabel.Text = $"{p.Activity} · {p.CompletedCopies}/{p.SelectedCopies} copies"; });
            LastResult = await _retention!.DeleteAsync(preview, selections, token, progress);
            if (_closed) return;
            // Only fully deleted copies are counted in BytesDeleted; an interruption and any
            // pending directory are appended as extra lines.
            ResultLabel.Text = $"Deleted {LastResult.Deleted.Count:N0} complete copies · {LastResult.BytesDeleted:N0} bytes in those copies.\n"
                + string.Join("\n", LastResult.Deleted.Select(n => Path.Combine(preview.Parent, n)))
                + (LastResult.Deleted.Count == 0 ? "" :
                "\nDeletion receipts are retained in .dornera-retention-done-* folders under the backup parent.")
                + (LastResult.Interrupted == null ? "" : "\nStopped: " + LastResult.Interrupted)
                + (LastResult.PendingDirectory == null ? "" : "\nPartial operation retained at: " + LastResult.PendingDirectory + "\nUse Inspect last interrupted operation to review recovery options. Partial deletions are not included in the byte count.");
            StatusLabel.Text = "Preview consumed. Preview the folder again before another deletion.";
        });
    private void CancelOperation(object sender, RoutedEventArgs e) => _operation?.Cancel();

    private void RetainedChanged(object sender, SelectionChangedEventArgs e)
    { if (InspectRecoveryButton != null) UpdateButtons(); }

    private async void InspectSelectedRecovery(object sender, RoutedEventArgs e)
    {
        // The conditions that enable the button are checked again here, because the state can
        // change between enabling and clicking.
        if (_preview == null || RetainedList.SelectedItem is not Choice selected
            || !WorkstationBackupRetention.IsInterruptedDirectoryName(selected.Entry.Name)) return;
        await OpenRecovery(Path.Combine(_preview.Parent, selected.Entry.Name));
    }

    private async void InspectLastRecovery(object sender, RoutedEventArgs e)
    { if (LastResult?.PendingDirectory is { } pending) await OpenRecovery(pending); }

    private Task OpenRecovery(string directory) => Work(async _ =>
    {
        var dialog = new BackupRecoveryWindow(_retention!, directory);
        // The dialog is shown first so that it is open while InspectAsync runs; the outer action
        // then waits for it to close, and this window stays busy the whole time.
        var owner = dialog.ShowDialog(this); await dialog.InspectAsync(); await owner;
        if (_closed) return;
        // Recovery can change the folder contents, so the preview and the last result are both
        // discarded.
        InvalidatePreview(); LastResult = null;
        StatusLabel.Text = "Inspect the parent folder again after reviewing recovery.";
    });

    private async Task Work(Func<CancellationToken, Task> action)
    {
        // Calls made while closed, while busy or without a retention service return at once, which
        // blocks reentrant actions.
        if (_closed || _operation != null || _retention == null) return;
        // The source is disposed when Work returns; _operation is reset in the finally block
        // first, so CancelOperation never reaches a disposed source.
        using var operation = new CancellationTokenSource(); _operation = operation; UpdateButtons();
        try { await action(operation.Token); }
        catch (OperationCanceledException) { if (!_closed) StatusLabel.Text = "Cancelled before deletion started. Preview again."; }
        catch (Exception exc) { if (!_closed) StatusLabel.Text = exc.Message; }
        finally { _operation = null; if (!_closed) UpdateButtons(); }
    }
    /// <summary>
    /// Every enabled state is worked out from _closed, _operation, _preview, the selections and
    /// LastResult.
    /// </summary>
    private void UpdateButtons()
    {
        var idle = !_closed && _operation == null && _retention != null;
        KeepInput.IsEnabled = AgeInput.IsEnabled = PreviewButton.IsEnabled = CandidatesList.IsEnabled = idle;
        DeleteConfirmed.IsEnabled = idle && _preview != null && Selection().Length > 0;
        // Delete needs both an enabled confirmation checkbox and a tick in it.
        DeleteButton.IsEnabled = DeleteConfirmed.IsEnabled && DeleteConfirmed.IsChecked == true;
        CancelButton.IsEnabled = !_closed && _operation != null;
        InspectRecoveryButton.IsEnabled = idle && _preview != null
            && RetainedList.SelectedItem is Choice retained
            && WorkstationBackupRetention.IsInterruptedDirectoryName(retained.Entry.Name);
        InspectLastRecoveryButton.IsEnabled = idle && LastResult?.PendingDirectory != null;
    }
    /// <summary>
    /// The lists display ToString. Entries with no manifest hash show only their name and reason.
    /// </summary>
    private sealed record Choice(BackupRetentionEntry Entry)
    { public override string ToString() => Entry.ManifestSha256 == null
        ? $"{Entry.Name} · {Entry.Reason}" : $"{Entry.Name} · {Entry.CompletedUtc:u} · {Entry.Bytes:N0} bytes · {Entry.ReplayEvents:N0} replay events\n{Entry.Reason}"; }
}
