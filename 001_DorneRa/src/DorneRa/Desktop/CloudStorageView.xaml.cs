/*
 * Shows the user's cloud storage: a total size, a bar and a list split by category, and a month
 * calendar of stored days. The user can select a day, export it to a file, or remove it after a
 * preview and a consent checkbox. Configure must supply the client and token before RefreshAsync
 * can load anything. Every client call goes through Run, which sets the busy flag, shows a status
 * line and turns exceptions into status text. The fields _data, _month, _selectedDay and _preview
 * drive both rendering and SetButtons, which recomputes enabled states after each change.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using TALRIVO.Commercial;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class CloudStorageView : UserControl
{
    private ICloudStorageClient? _client;
    /// <summary>
    /// Passed to every client call and to the export copy; it stays the default token until
    /// Configure sets it.
    /// </summary>
    private CancellationToken _token;
    /// <summary>
    /// Last inventory returned by InspectAsync; it is null until the first successful refresh, and
    /// the render methods return early while it is null.
    /// </summary>
    private CloudStorageInventory? _data;
    /// <summary>
    /// Removal plan from PreviewAsync; confirmation proceeds only while it is set, and it is
    /// cleared on cancel or after removal.
    /// </summary>
    private CloudRemovalPreview? _preview;
    /// <summary>
    /// Set only inside Run; it blocks overlapping operations and disables most controls.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Always the first day of the displayed month.
    /// </summary>
    private DateOnly? _month;
    /// <summary>
    /// Day key in "yyyy-MM-dd" form, matched by plain string equality against CloudStorageDay.Day
    /// and the calendar keys.
    /// </summary>
    private string? _selectedDay;

    public CloudStorageView()
    {
        InitializeComponent();
        // Rebuilds both views on a language change, because some texts are assigned directly
        // rather than bound.
        ReplayLocalization.FollowLanguage(this, () =>
        {
            RenderInventory();
            RenderCalendar();
        });
        // Before Configure, _client is null, so this disables every action.
        SetButtons();
    }

    public void Configure(ICloudStorageClient client,
        CancellationToken token,
        Func<CloudStorageEntry, Task> browse)
    {
        _client = client;
        _token = token;
        SetButtons();
    }

    /// <summary>
    /// Null when there is no data or the selected day has no stored entry, such as an empty
    /// calendar cell.
    /// </summary>
    private CloudStorageDay? Selected =>
        _data?.Days?.FirstOrDefault(d => d.Day == _selectedDay);

    /// <summary>
    /// Byte counts arrive as invariant-culture strings; null means no estimate, and "≈" marks the
    /// shown size as approximate.
    /// </summary>
    private static string Size(string? value) =>
        value is null
            ? Loc.Text("Replay_Estimation_indisponible_d0f9af4")
            : "≈ " + StorageWindow.Size(long.Parse(value,
                System.Globalization.CultureInfo.InvariantCulture));

    private static string DateLabel(string day) =>
        DateOnly.Parse(day).ToString(Loc.Text("Replay_d_MMMM_yyyy_b2a825c"),
            LocalizationService.Current.Culture);

    public async Task RefreshAsync(int offset = 0)
    {
        if (_busy) return;
        await Run(async () =>
        {
            if (_client is null)
                throw new InvalidOperationException(
                    Loc.Text("Replay_Activer_IB_Desk_et_se_connecter_au_serveur_po_41cd3dd"));
            // Requests every scope; the result feeds the inventory, the calendar and the status
            // line.
            _data = await _client.InspectAsync(scope: "all", cancellationToken: _token);
            RenderInventory();
            // Takes the maximum by string; for "yyyy-MM-dd" keys, alphabetical order is the same
            // as chronological order.
            var latest = _data.Days?.MaxBy(d => d.Day)?.Day;
            // ??= keeps the month the user navigated to across refreshes; only the first load
            // jumps to the latest stored month, or to the current UTC month when no days exist.
            _month ??= new DateOnly(
                DateOnly.Parse(latest ?? DateTime.UtcNow.ToString("yyyy-MM-dd")).Year,
                DateOnly.Parse(latest ?? DateTime.UtcNow.ToString("yyyy-MM-dd")).Month, 1);
            // Keeps an existing selection even if a refresh no longer lists that day.
            _selectedDay ??= latest;
            RenderCalendar();
            Loc.BindExpression(CloudStatus, TextBlock.TextProperty, () =>
                Loc.Text("Replay_Bilan_actualise_a_b10fc77") +
                _data.SnapshotUtc.ToLocalTime().ToString("g",
                    LocalizationService.Current.Culture) +
                Loc.Text("Replay_recalcule_environ_toutes_les_5_minutes_a76cb19"), "Replay_");
        });
    }

    private void RenderInventory()
    {
        if (_data is null) return;
        CloudTotalText.Text = Size(_data.EstimatedCompressedBytes);
        // DayCount is a string, so it is compared with "1" to choose the plural suffix.
        Loc.BindExpression(CloudSummaryText, TextBlock.TextProperty, () =>
            Loc.Format("Replay_0_journee_1_conservee_2_Volume_estime_dans_le_c787c15",
            _data.Total.DayCount, _data.Total.DayCount == "1" ? "" : "s",
            _data.Total.DayCount == "1" ? "" : "s"), "Replay_");
        // Cleared before rebuilding so that repeated renders do not stack old segments and labels.
        CloudSpaceBar.Children.Clear();
        CloudSpaceBar.ColumnDefinitions.Clear();
        CloudCategories.Children.Clear();
        foreach (var c in _data.Categories)
        {
            // Any category other than trades or quotes falls into the third label and color.
            var (name, color) = c.Category switch
            {
                "trades" => (Loc.Text("Replay_Transactions_1e3281a"), "#85BFFF"),
                "quotes" => (Loc.Text("Replay_Cotations_et_carnet_409c6d9"), "#FFBA76"),
                _ => (Loc.Text("Replay_Historique_et_bougies_363ef10"), "#8793A2")
            };
            // Falls back to logical bytes when no compressed estimate exists, so the bar still has
            // a width to use.
            var value = long.Parse(c.EstimatedCompressedBytes ?? c.LogicalBytes,
                System.Globalization.CultureInfo.InvariantCulture);
            // Star widths make segments proportional: categories of 300 and 100 bytes get a 3:1
            // split. A zero-size category gets no segment but is still listed.
            if (value > 0)
            {
                CloudSpaceBar.ColumnDefinitions.Add(
                    new ColumnDefinition(value, GridUnitType.Star));
                var segment = new Border
                {
                    Background = new SolidColorBrush(Color.Parse(color))
                };
                ToolTip.SetTip(segment, name + " · " + Size(c.EstimatedCompressedBytes));
                // The column index equals the number of segments already added, matching the
                // column definition just created.
                Grid.SetColumn(segment, CloudSpaceBar.Children.Count);
                CloudSpaceBar.Children.Add(segment);
            }
            CloudCategories.Children.Add(new TextBlock
            {
                Text = "● " + name + " · " + Size(c.EstimatedCompressedBytes),
                Foreground = new SolidColorBrush(Color.Parse(color)),
                Margin = new Avalonia.Thickness(0, 0, 16, 0),
                FontSize = 12
            });
        }
    }

    private void RenderCalendar()
    {
        // No month exists until the first refresh, so nothing is drawn before then.
        if (_month is not { } month) return;
        Loc.BindExpression(CloudMonth, TextBlock.TextProperty, () =>
            month.ToString(Loc.Text("Replay_MMMM_yyyy_1d5fb13"),
                LocalizationService.Current.Culture), "Replay_");
        CloudCalendar.Children.Clear();
        // Steps back to the Monday on or before the 1st: Sunday (0) gives (0+6)%7 = 6 days back,
        // and Monday gives 0. Forty-two cells, six weeks, always cover a whole month.
        var first = month.AddDays(-((((int)month.DayOfWeek) + 6) % 7));
        for (var i = 0; i < 42; i++)
        {
            var date = first.AddDays(i);
            var key = date.ToString("yyyy-MM-dd");
            var day = _data?.Days?.FirstOrDefault(d => d.Day == key);
            var cell = new StackPanel { Spacing = 0 };
            cell.Children.Add(new TextBlock { Text = date.Day.ToString(), FontSize = 14,
                FontWeight = FontWeight.SemiBold });
            cell.Children.Add(new TextBlock
            {
                [!TextBlock.TextProperty] = Loc.ExpressionBinding(() =>
                    day is null ? "—" :
                    day.EstimatedCompressedBytes is null
                        ? Loc.Text("Replay_Data_e5e429b")
                        : StorageWindow.Size(long.Parse(day.EstimatedCompressedBytes)), "Replay_"),
                FontSize = 10,
                Opacity = .75
            });
            // Cells from the neighbouring months are created but hidden; the highlighted border
            // marks the selected day.
            var button = new Button
            {
                Name = "CloudDay_" + key,
                Content = cell,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Padding = new Avalonia.Thickness(4),
                Margin = new Avalonia.Thickness(2),
                IsVisible = date.Month == month.Month,
                BorderThickness = new Avalonia.Thickness(key == _selectedDay ? 2 : 1),
                BorderBrush = new SolidColorBrush(
                    Color.Parse(key == _selectedDay ? "#85BFFF" : "#344452"))
            };
            Loc.BindExpression(button, AutomationProperties.NameProperty, () => DateLabel(key) +
                (day is null ? Loc.Text("Replay_aucune_donnee_5d73a10")
                    : ", " + Size(day.EstimatedCompressedBytes)), "Replay_");
            // A click rebuilds the whole calendar so the highlight moves, then updates the button
            // states for the new selection.
            button.Click += (_, _) =>
            {
                _selectedDay = key;
                RenderCalendar();
                SetButtons();
            };
            CloudCalendar.Children.Add(button);
        }
        Loc.BindExpression(CloudDayTitle, TextBlock.TextProperty, () =>
            _selectedDay is null
                ? Loc.Text("Replay_Choisir_une_journee_ec38756")
                : DateLabel(_selectedDay), "Replay_");
        CloudDaySize.Text = Selected is null ? "—" : Size(Selected.EstimatedCompressedBytes);
        // A removal record for the selected day overrides the availability text; an unfinished one
        // also gets a button that reruns the preview.
        var removal = _data?.Removals.FirstOrDefault(r => r.Day == _selectedDay);
        Loc.BindExpression(CloudDayStatus, TextBlock.TextProperty, () =>
            removal is not null
                ? Loc.Text("Replay_Journee_supprimee_envoi_automatique_bloque_26da800")
                : Selected is not null
                    ? Loc.Text("Replay_Donnees_disponibles_Tous_vos_appareils_et_ins_cfb3549")
                    : Loc.Text("Replay_Aucune_donnee_conservee_pour_cette_journee_bee68f9"), "Replay_");
        CloudRemovals.Children.Clear();
        if (removal is not null && !removal.Completed)
        {
            var resume = new Button
            {
                [!ContentControl.ContentProperty] = Loc.ExpressionBinding(
                    () => Loc.Text("Replay_Relancer_le_nettoyage_c5a212a"), "Replay_")
            };
            resume.HorizontalAlignment = HorizontalAlignment.Stretch;
            resume.Click += async (_, _) => await Preview(removal.Day);
            CloudRemovals.Children.Add(resume);
        }
    }

    /// <summary>
    /// Returns at once if another operation is running. Cancellation and other errors end up in the
    /// status line instead of propagating, and finally always clears the busy flag.
    /// </summary>
    private async Task Run(Func<Task> work)
    {
        if (_busy) return;
        _busy = true;
        SetButtons();
        Loc.BindExpression(CloudStatus, TextBlock.TextProperty, () =>
            Loc.Text("Replay_Lecture_de_votre_espace_cloud_7b3c84a"), "Replay_");
        try
        {
            await work();
        }
        catch (OperationCanceledException)
        {
            Loc.BindExpression(CloudStatus, TextBlock.TextProperty,
                () => Loc.Text("Replay_Operation_annulee_1d7c51d"), "Replay_");
        }
        catch (Exception exception)
        {
            ReplayLocalization.BindText(CloudStatus,
                TextBlock.TextProperty,
                ReplayLocalization.Text(exception.Message));
        }
        finally
        {
            _busy = false;
            SetButtons();
        }
    }

    private void SetButtons()
    {
        if (CloudCalendar is null)
            return;
        // Everything except the confirmation controls locks while the confirmation panel is
        // visible.
        var enabled = !_busy && _client is not null && !CloudConfirmation.IsVisible;
        CloudCategories.IsEnabled = CloudCalendar.IsEnabled = CloudRefresh.IsEnabled = enabled;
        CloudExport.IsEnabled = enabled && Selected is not null;
        // Removal is allowed only for days strictly before today in UTC, so the current day cannot
        // be removed.
        CloudRemove.IsEnabled = enabled && Selected is { } selectedDay &&
            DateOnly.Parse(selectedDay.Day) < DateOnly.FromDateTime(DateTime.UtcNow);
        // Previous stops at the month of the first stored day; the length check avoids parsing an
        // empty FirstDay.
        CloudPrevious.IsEnabled = enabled && _month is { } month && _data?.Total.FirstDay.Length > 0 &&
            month > new DateOnly(DateOnly.Parse(_data.Total.FirstDay).Year, DateOnly.Parse(_data.Total.FirstDay).Month, 1);
        // Next is allowed while the following month has already started in UTC.
        CloudNext.IsEnabled = enabled && _month is { } next &&
            next.AddMonths(1) <= DateOnly.FromDateTime(DateTime.UtcNow);
        // Confirm needs a preview and a ticked consent box, independent of the other controls.
        CloudConfirm.IsEnabled = !_busy && _preview is not null && CloudConsent.IsChecked == true;
        CloudCancel.IsEnabled = !_busy;
    }

    private void SelectedChanged(object? sender, RoutedEventArgs e) => SetButtons();
    private async void RefreshClicked(object? sender, RoutedEventArgs e) =>
        await RefreshAsync();

    private void PreviousClicked(object? sender, RoutedEventArgs e)
    {
        if (_month is { } month)
        {
            _month = month.AddMonths(-1);
            RenderCalendar();
            SetButtons();
        }
    }

    private void NextClicked(object? sender, RoutedEventArgs e)
    {
        if (_month is { } month)
        {
            _month = month.AddMonths(1);
            RenderCalendar();
            SetButtons();
        }
    }

    private async void RemoveClicked(object? sender, RoutedEventArgs e)
    {
        if (Selected is { } day)
            await Preview(day.Day);
    }

    /// <summary>
    /// Fetches the removal plan and opens the confirmation panel; the user must then tick consent
    /// and press Confirm.
    /// </summary>
    private Task Preview(string day) => Run(async () =>
    {
        _preview = await _client!.PreviewAsync(day, _token);
        Loc.BindExpression(CloudPreviewText, TextBlock.TextProperty, () =>
            Loc.Text("Replay_Supprimer_le_cf2398f") + DateLabel(day) + " ?", "Replay_");
        // Resets consent on each preview so that a tick given for an earlier day does not carry
        // over.
        CloudConsent.IsChecked = false;
        CloudConfirmation.IsVisible = true;
        Loc.BindExpression(CloudStatus, TextBlock.TextProperty, () =>
            Loc.Text("Replay_Verifier_la_journee_entiere_avant_de_confirme_e8c5912"), "Replay_");
    });

    private void CancelClicked(object? sender, RoutedEventArgs e)
    {
        _preview = null;
        CloudConfirmation.IsVisible = false;
        Loc.BindExpression(CloudStatus, TextBlock.TextProperty,
            () => Loc.Text("Replay_Suppression_annulee_07c6fa1"), "Replay_");
        SetButtons();
    }

    private async void ConfirmClicked(object? sender, RoutedEventArgs e)
    {
        // Rechecks the guard because the handler can run whatever the button's enabled state was.
        if (_preview is null || CloudConsent.IsChecked != true)
            return;
        // Stays null if Run was busy or caught an error, which skips the refresh; otherwise true
        // or false chooses the final message.
        bool? completed = null;
        await Run(async () =>
        {
            completed = await _client!.RemoveAsync(_preview!, _token);
            _preview = null;
            CloudConfirmation.IsVisible = false;
        });
        if (completed is null)
            return;
        // The refresh overwrites the status line, so the removal result is bound after it.
        await RefreshAsync();
        Loc.BindExpression(CloudStatus, TextBlock.TextProperty, () =>
            completed.Value
                ? Loc.Text("Replay_Journee_retiree_du_cloud_c405f94")
                : Loc.Text("Replay_Journee_retiree_de_votre_espace_Nettoyage_ser_df985f0"), "Replay_");
    }

    private async void ExportClicked(object? sender, RoutedEventArgs e)
    {
        if (Selected is not { } day || _data is null ||
            TopLevel.GetTopLevel(this) is not { } top)
            return;
        // Captured before the file picker so that the export matches the inventory the user saw.
        var snapshot = _data.SnapshotUtc;
        var file = await top.StorageProvider.SaveFilePickerAsync(
            new FilePickerSaveOptions
            {
                Title = Loc.Text("Replay_Telecharger_une_journee_cloud_7e2a0bb"),
                SuggestedFileName = "dornera-" + day.Day + ".ndjson",
                DefaultExtension = "ndjson"
            });
        if (file is null)
            return;
        await Run(async () =>
        {
            // Downloads to a uniquely named temporary file first (CreateNew, owner-only on Unix),
            // so the chosen file is opened only after the whole day has arrived.
            var temporary = Path.Combine(Path.GetTempPath(),
                "dornera-cloud-export-" + Guid.NewGuid().ToString("N"));
            try
            {
                var options = new FileStreamOptions
                {
                    Mode = FileMode.CreateNew,
                    Access = FileAccess.ReadWrite,
                    Share = FileShare.None
                };
                if (!OperatingSystem.IsWindows())
                    options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
                await using (var stage = new FileStream(temporary, options))
                {
                    await _client!.ExportDayAsync(day, snapshot, stage, _token);
                    stage.Position = 0;
                    await using var destination = await file.OpenWriteAsync();
                    // Truncates the target, so leftover bytes from a longer existing file cannot
                    // remain after the copy.
                    destination.SetLength(0);
                    await stage.CopyToAsync(destination, _token);
                }
                Loc.BindExpression(CloudStatus, TextBlock.TextProperty, () =>
                    Loc.Text("Replay_Donnees_telechargees_Les_prix_dorigine_sont_c_942327e"), "Replay_");
            }
            finally
            {
                // Removes the staging file whether the export succeeded or failed.
                File.Delete(temporary);
            }
        });
    }
}
