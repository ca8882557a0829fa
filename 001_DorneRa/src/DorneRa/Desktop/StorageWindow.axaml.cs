/*
 * Shows how much local disk space the market storage uses, and lets the user request uploads,
 * prioritize one day's upload and plan deletions. Refresh takes an inventory from
 * LocalMarketStorage every ten seconds and at open. RenderOverview draws a proportional usage bar
 * and one button per category from that inventory. OpenCategory and Filter build Row items for the
 * file list, and UpdateRow fills their progress and status text, also when cloud activity changes.
 * Cleanup takes two steps: Preview stores the selection and mode, and ConfirmClicked acts on that
 * stored snapshot. The shared _busy flag keeps async operations from overlapping, and SetButtons
 * enables or disables the controls to match.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRIVO.Application.Abstractions;
using TALRIVO.Commercial;
using TALRIVO.Persistence;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class StorageWindow : Window
{
    /// <summary>
    /// List item for one storage file. UpdateRow sets Detail, Progress, ShowsProgress and
    /// CanPrioritize through plain setters, which raise nothing, so it must call Notify afterwards
    /// for the list to show the new values.
    /// </summary>
    public sealed class Row(LocalStorageItem item, string title) : System.ComponentModel.INotifyPropertyChanged
    {
        public LocalStorageItem Item { get; } = item;
        /// <summary>
        /// Recomputed on every read so that it follows the current culture. When Day is set, the
        /// date and size replace the title argument entirely. Otherwise the title argument is shown
        /// through ReplayLocalization.
        /// </summary>
        public string Title => item.Day is { } day
            ? Loc.Format("Replay_0_1_sur_ce_poste_e3f6db0", day.ToString(Loc.Text("Replay_dd_MMM_yyyy_d0eb7a6"), LocalizationService.Current.Culture), Size(item.Bytes))
            : ReplayLocalization.Text(title);
        public string Detail { get; set; } = "";
        public double Progress { get; set; }
        public bool ShowsProgress { get; set; }
        public bool CanPrioritize { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A null property name in PropertyChangedEventArgs tells bindings that every property
        /// changed, so a single call refreshes them all.
        /// </summary>
        public void Notify() => PropertyChanged?.Invoke(this, new(null));
    }

    /// <summary>
    /// Both stay null when the parameterless constructor is used alone. Refresh and ConfirmClicked
    /// then return early, and the upload and prioritize actions stay disabled.
    /// </summary>
    private LocalMarketStorage _storage;
    private MarketCloudSync _cloud;
    /// <summary>
    /// Cancelled when the window closes. Every storage and cloud call receives its token, and
    /// CloudActivity checks it to drop updates posted after close.
    /// </summary>
    private readonly CancellationTokenSource _stop = new();
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(10) };
    private LocalStorageInventory _inventory;
    private StorageCategory _category;
    /// <summary>
    /// Keyed by category id. The buttons are created once in the constructor, and RenderOverview
    /// replaces their content on each render.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, Button> _categoryButtons = [];
    /// <summary>
    /// Snapshot of the selection taken by Preview. ConfirmClicked acts on this array, not on
    /// whatever is selected at confirm time.
    /// </summary>
    private LocalStorageItem[] _preview = [];
    /// <summary>
    /// Set while an inventory, upload, cleanup or cancel operation is awaiting. Refresh,
    /// OpenCategory, Preview and the other handlers return early while it is true.
    /// </summary>
    private bool _busy;
    private bool _confirmedOnly;
    private bool _sendFirst;
    /// <summary>
    /// File name, not full key, of the one priority request in flight. PrioritizeClicked refuses a
    /// second request while this is non-null.
    /// </summary>
    private string _requestingPriority;

    public StorageWindow()
    {
        InitializeComponent();
        // Runs again when the language changes. It rebuilds the overview, rebinds the open
        // category's texts and recomputes each row, because the row texts are formatted strings
        // rather than bindings.
        ReplayLocalization.FollowLanguage(this, () =>
        {
            RenderOverview();
            if (_category is { } category)
            {
                Loc.BindDisplay(CategoryTitle, TextBlock.TextProperty, category.Title, "Replay_");
                Loc.BindDisplay(CategoryDescription, TextBlock.TextProperty, category.Description, "Replay_");
            }
            foreach (var row in FilesList.Items.OfType<Row>())
                UpdateRow(row);
        });
        // One button per category, built before any inventory exists. RenderOverview later fills
        // its content and hides it when the category holds no items.
        foreach (var category in StoragePresentation.Categories)
        {
            var button = new Button { Name = "StorageCategory_" + category.Id, Tag = category };
            button.Classes.Add("category");
            button.Click += (_, _) => OpenCategory(category);
            _categoryButtons.Add(category.Id, button);
            CategoriesPanel.Children.Add(button);
        }
        // Skips the tick while an operation runs or the confirmation panel is open, so a refresh
        // does not rebuild the rows and selection under the user.
        _timer.Tick += async (_, _) => { if (!_busy && !ConfirmationPanel.IsVisible) await Refresh(); };
        // The first refresh is awaited before the timer starts, so the first tick comes ten
        // seconds after the initial inventory.
        Opened += async (_, _) => { await Refresh(); _timer.Start(); };
        // Stops the timer, cancels pending work and unsubscribes from the cloud event, so the
        // cloud object no longer calls into this closed window.
        Closed += (_, _) =>
        {
            _timer.Stop();
            _stop.Cancel();
            if (_cloud is not null) _cloud.ActivityChanged -= CloudActivity;
        };
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the controls and category buttons exist before
    /// storage and cloud are assigned. The ActivityChanged subscription made here is removed in the
    /// Closed handler.
    /// </summary>
    public StorageWindow(
        LocalMarketStorage storage,
        MarketCloudSync cloud,
        ICloudStorageClient remote = null,
        Func<CloudStorageEntry, Task> browse = null) : this()
    {
        _storage = storage;
        _cloud = cloud;
        if (cloud is not null) cloud.ActivityChanged += CloudActivity;
        RemoteStorageView.Configure(remote, _stop.Token, browse);
    }

    /// <summary>
    /// SelectionChanged bubbles up from nested selectors such as FilesList. The source check keeps
    /// only changes of StorageTabs itself, and index 1 is the remote storage tab, which reloads
    /// each time it is chosen.
    /// </summary>
    private async void StorageTabChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!ReferenceEquals(e.Source, StorageTabs) || StorageTabs.SelectedIndex != 1 || RemoteStorageView is null)
            return;
        await RemoteStorageView.RefreshAsync();
    }

    /// <summary>
    /// ActivityChanged may be raised off the UI thread, so the row updates are posted to the
    /// dispatcher.
    /// </summary>
    private void CloudActivity(MarketSyncActivity activity) => Dispatcher.UIThread.Post(() =>
    {
        if (_stop.IsCancellationRequested) return;
        foreach (var row in FilesList.Items.OfType<Row>())
            UpdateRow(row);
    });

    /// <summary>
    /// Binary thresholds, where 1073741824 is 1024³ and 1048576 is 1024². For example, 1572864
    /// bytes gives 1.5 in MiB and 512 bytes gives 0.5 in KiB. Zero and negative values fall to the
    /// KiB branch.
    /// </summary>
    public static string Size(long bytes) => bytes switch
    {
        >= 1073741824L => Loc.Format("Replay_SizeGiB", bytes / 1073741824.0),
        >= 1048576 => Loc.Format("Replay_SizeMiB", bytes / 1048576.0),
        _ => Loc.Format("Replay_SizeKiB", bytes / 1024.0)
    };

    /// <summary>
    /// Gives the grouping key for the usage bar. Replay and Journal map to the same text, so they
    /// share one segment. Any other kind, Config included, falls to the default text.
    /// </summary>
    private static string Label(LocalStorageKind kind) => kind switch
    {
        LocalStorageKind.Data => Loc.Text("Replay_Donnees_de_marche_919e865"),
        LocalStorageKind.Chart => Loc.Text("Replay_Historique_et_graphiques_dd23253"),
        LocalStorageKind.Replay => Loc.Text("Replay_Fichiers_temporaires_c5739b4"),
        LocalStorageKind.Journal => Loc.Text("Replay_Fichiers_temporaires_c5739b4"),
        LocalStorageKind.Log => Loc.Text("Replay_Logs_et_diagnostics_1ad5ea7"),
        LocalStorageKind.Legacy => Loc.Text("Replay_Ancien_format_plus_lu_a3f0c41"),
        _ => Loc.Text("Replay_Reglages_et_fonctionnement_d7a8952")
    };

    /// <summary>
    /// Status shown on each preview line. Confirmed and PendingUpload give the confirmed and last
    /// sequence numbers. The default case gives Chart items their own text.
    /// </summary>
    private static string Upload(LocalStorageItem item) => item.UploadState switch
    {
        LocalUploadState.Confirmed => Loc.Format("Replay_Envoi_confirme_par_le_serveur_0_N0_1_N0_seque_8673b95", item.ConfirmedSequence, item.LastSequence),
        LocalUploadState.PendingUpload => Loc.Format("Replay_A_envoyer_0_N0_1_N0_sequences_traitees_reste__6725fbe", item.ConfirmedSequence, item.LastSequence, item.PendingSequences),
        LocalUploadState.NotEligible => Loc.Text("Replay_Non_inscrit_a_la_synchronisation_utiliser_Env_8a3e9f4"),
        LocalUploadState.Unknown => Loc.Text("Replay_Confirmation_denvoi_indisponible_ou_identite__fe58b05"),
        _ => item.Kind == LocalStorageKind.Chart ? Loc.Text("Replay_Sauvegarde_independante_non_verifiee_36e91e3") : Loc.Text("Replay_Pas_de_confirmation_denvoi_propre_a_ce_fichie_61459cb")
    };

    /// <summary>
    /// Returns at once while busy or without storage. The catch blocks keep a failed inventory from
    /// leaving _busy set, because finally always clears it.
    /// </summary>
    private async Task Refresh()
    {
        if (_busy || _storage is null)
            return;
        _busy = true;
        SetButtons();
        try
        {
            // Task.Run keeps the inspection off the UI thread. The awaits that follow resume on
            // the UI thread, where the controls are then updated.
            _inventory = await Task.Run(() => _storage.InspectAsync(_stop.Token), _stop.Token);
            // The closure reads the _inventory field each time it is evaluated, so a language
            // change reformats the latest inventory.
            Loc.BindExpression(TotalText, TextBlock.TextProperty, () => Loc.Format("Replay_0_utilises_par_IB_Desk_b6d914c", Size(_inventory.TotalBytes)), "Replay_");
            Loc.BindExpression(FreeText, TextBlock.TextProperty, () => _inventory.FreeBytes is { } free ? Size(free) + Loc.Text("Replay_libres_sur_le_disque_6d8fd17") : Loc.Text("Replay_Espace_libre_inconnu_f706f3b"), "Replay_");
            RenderOverview();
            var pending = await _storage.PendingSummaryAsync(_stop.Token);
            Loc.BindExpression(PendingText, TextBlock.TextProperty, () => pending is null ? Loc.Text("Replay_Aucune_suppression_prevue_Vos_donnees_dans_IB_9ad1224") : ReplayLocalization.Text(pending), "Replay_");
            // Hiding the button when no cleanup is planned keeps it in step with storage after
            // each refresh.
            CancelPlanButton.IsVisible = _storage.HasPendingCleanup;
            // Rebuilds the rows from the new inventory and keeps the selection, matching rows by
            // key.
            Filter();
            var lastResult = await _storage.LastResultAsync(_stop.Token);
            Loc.BindExpression(StatusText, TextBlock.TextProperty, () => lastResult is null ? Loc.Text("Replay_Les_fichiers_recents_et_ceux_en_cours_dutilis_83039b4") : ReplayLocalization.Text(lastResult), "Replay_");
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            Loc.BindExpression(StatusText, TextBlock.TextProperty, () => Loc.Text("Replay_Inventaire_indisponible_e6f824e") + ReplayLocalization.Text(error.Message), "Replay_");
        }
        finally
        {
            _busy = false;
            SetButtons();
        }
    }

    /// <summary>
    /// Returns until the first inventory arrives. Each control is cleared first because the method
    /// runs on every refresh and on every language change.
    /// </summary>
    private void RenderOverview()
    {
        if (_inventory is null) return;
        SpaceBar.Children.Clear();
        SpaceBar.ColumnDefinitions.Clear();
        SpaceLegend.Children.Clear();
        var groups = _inventory.Items.GroupBy(i => Label(i.Kind));
        foreach (var group in groups)
        {
            // One star column per group, so segment widths follow byte totals. Groups of 300 MB
            // and 100 MB give a 3:1 split. Empty groups get neither a segment nor a legend entry.
            var bytes = group.Sum(i => i.Bytes);
            if (bytes <= 0) continue;
            // First needs a category whose Includes accepts the group's first item; otherwise it
            // throws.
            var category = StoragePresentation.Categories.First(c => c.Includes(group.First()));
            var representative = group.First();
            // Data items always get the fixed blue. Other groups take the colour of the category
            // that holds their first item.
            var color = representative.Kind == LocalStorageKind.Data ? "#85BFFF" : category.Color;
            var brush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(color));
            SpaceBar.ColumnDefinitions.Add(new(bytes, GridUnitType.Star));
            var segment = new Border { Background = brush };
            var label = group.Key + " · " + Size(bytes);
            Loc.BindDisplay(segment, ToolTip.TipProperty, label, "Replay_");
            Loc.BindDisplay(segment, Avalonia.Automation.AutomationProperties.NameProperty, label, "Replay_");
            // Places the segment in the column just added.
            Grid.SetColumn(segment, SpaceBar.ColumnDefinitions.Count - 1);
            SpaceBar.Children.Add(segment);
            var legend = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 6, Margin = new(0, 0, 16, 4) };
            legend.Children.Add(new Border { Width = 9, Height = 9, CornerRadius = new(5), Background = brush, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center });
            legend.Children.Add(new TextBlock { [!TextBlock.TextProperty] = Loc.DisplayBinding(label, "Replay_"), FontSize = 12 });
            SpaceLegend.Children.Add(legend);
        }
        // Refills each category button with a colour dot, title, availability text, total size and
        // an arrow.
        foreach (var category in StoragePresentation.Categories)
        {
            var items = _inventory.Items.Where(category.Includes).ToArray();
            var availability = StoragePresentation.Availability(category, items);
            var panel = new Grid { ColumnDefinitions = Avalonia.Controls.ColumnDefinitions.Parse("Auto,*,Auto,Auto"), ColumnSpacing = 14 };
            panel.Children.Add(new Border { Width = 10, Height = 10, CornerRadius = new(5), Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(category.Color)), VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center });
            var text = new StackPanel { Spacing = 3 };
            text.Children.Add(new TextBlock { [!TextBlock.TextProperty] = Loc.DisplayBinding(category.Title, "Replay_"), FontSize = 16, FontWeight = Avalonia.Media.FontWeight.SemiBold });
            // An expression binding, so the availability text is recomputed on a language change
            // without a full render.
            text.Children.Add(new TextBlock { [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => StoragePresentation.Availability(category, items), "Replay_"), FontSize = 12, Opacity = 0.75 });
            Grid.SetColumn(text, 1);
            panel.Children.Add(text);
            var size = new TextBlock { Text = Size(items.Sum(i => i.Bytes)), VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, FontSize = 16 };
            Grid.SetColumn(size, 2);
            panel.Children.Add(size);
            var cue = new TextBlock { Text = "›", FontSize = 22, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Opacity = 0.65 };
            Grid.SetColumn(cue, 3);
            panel.Children.Add(cue);
            var button = _categoryButtons[category.Id];
            button.Content = panel;
            // A category with no items gets no visible button.
            button.IsVisible = items.Length > 0;
            // The accessible name joins title, size and availability so a screen reader announces
            // the whole button.
            Loc.BindExpression(button, Avalonia.Automation.AutomationProperties.NameProperty,
                () => ReplayLocalization.Text(category.Title) + ", " + size.Text + ". " + StoragePresentation.Availability(category, items), "Replay_");
        }
    }

    /// <summary>
    /// Ignored while busy or confirming. The selection and search are cleared before Filter, so
    /// nothing selected in another view carries over by key.
    /// </summary>
    private void OpenCategory(StorageCategory category)
    {
        if (_busy || ConfirmationPanel.IsVisible) return;
        _category = category;
        FilesList.SelectedItems?.Clear();
        SearchInput.Text = "";
        OverviewPanel.IsVisible = false;
        DetailsPanel.IsVisible = true;
        Loc.BindDisplay(CategoryTitle, TextBlock.TextProperty, category.Title, "Replay_");
        Loc.BindDisplay(CategoryDescription, TextBlock.TextProperty, category.Description, "Replay_");
        Loc.BindExpression(SelectConfirmedButton, ContentControl.ContentProperty,
            () => category.Id == "sent" ? Loc.Text("Replay_Selectionner_les_copies_liberables_018de90") : Loc.Text("Replay_Selectionner_les_fichiers_supprimables_4a750a1"), "Replay_");
        // The action buttons depend on category id. "send" and "local" offer upload and
        // send-then-release, "sent" offers release, and delete is hidden for "system" and "sent".
        SelectConfirmedButton.IsVisible = category.Id is not "send" and not "local" and not "check" and not "system";
        UploadButton.IsVisible = SendReleaseButton.IsVisible = category.Id is "send" or "local";
        ReleaseButton.IsVisible = category.Id == "sent";
        DeleteButton.IsVisible = category.Id is not "system" and not "sent";
        Filter();
    }

    /// <summary>
    /// Clearing _category makes Filter list every item again.
    /// </summary>
    private void BackClicked(object sender, RoutedEventArgs e)
    {
        if (_busy || ConfirmationPanel.IsVisible) return;
        _category = null;
        FilesList.SelectedItems?.Clear();
        SearchInput.Text = "";
        DetailsPanel.IsVisible = false;
        OverviewPanel.IsVisible = true;
        Filter();
    }

    /// <summary>
    /// FilesList is null until the named controls are bound, so events raised before then are
    /// skipped.
    /// </summary>
    private void FilterChanged(object sender, RoutedEventArgs e)
    {
        if (FilesList is not null) Filter();
    }

    /// <summary>
    /// Returns until an inventory exists. The selected keys are captured first because the new rows
    /// are fresh Row objects, and selection is restored by ordinal key match.
    /// </summary>
    private void Filter()
    {
        if (_inventory is null) return;
        var selected = Selected().Select(i => i.Key).ToHashSet(StringComparer.Ordinal);
        var search = SearchInput.Text?.Trim() ?? "";
        // With no open category, every item passes.
        var items = _inventory.Items.Where(i => _category?.Includes(i) ?? true).ToArray();
        CategorySize.Text = Size(items.Sum(i => i.Bytes));
        // Matches the search text anywhere in Key, ignoring case. An empty search matches all
        // items, since Contains("") is true.
        var rows = items
            .Where(i => i.Key.Contains(search, StringComparison.OrdinalIgnoreCase))
            .Select(i => new Row(i, Loc.Format("Replay_0_1_sur_ce_poste_e3f6db0", i.Day?.ToString(Loc.Text("Replay_dd_MMM_yyyy_d0eb7a6"), LocalizationService.Current.Culture) ?? System.IO.Path.GetFileName(i.Key), Size(i.Bytes))))
            .ToArray();
        // Rows are filled before being assigned, so the list never shows them empty.
        foreach (var row in rows) UpdateRow(row);
        FilesList.ItemsSource = rows;
        EmptyText.IsVisible = rows.Length == 0;
        FilesList.SelectedItems?.Clear();
        foreach (var row in rows.Where(r => selected.Contains(r.Item.Key)))
            FilesList.SelectedItems?.Add(row);
        SetButtons();
    }

    /// <summary>
    /// Computes a row's progress, prioritize flag and status text from its item and the current
    /// cloud activity. File names, not full keys, are compared with the activity and with the
    /// pending priority request.
    /// </summary>
    private void UpdateRow(Row row)
    {
        var item = row.Item;
        var file = System.IO.Path.GetFileName(item.Key);
        var activity = _cloud?.Activity;
        var acknowledged = item.ConfirmedSequence;
        var waiting = item.UploadState == LocalUploadState.PendingUpload;
        // Percentage of acknowledged sequences. Confirmed 250 of last 1000 gives 25. A null or
        // zero LastSequence gives 0, which avoids dividing by zero, and the clamp keeps the result
        // between 0 and 100.
        row.Progress = item.LastSequence is > 0 ? Math.Clamp(100.0 * acknowledged / item.LastSequence!.Value, 0, 100) : 0;
        row.ShowsProgress = waiting;
        // Only pending items can be prioritized, and only when a cloud exists. The item must also
        // be neither the file being requested now nor the current priority file.
        row.CanPrioritize = waiting && _cloud is not null && file != _requestingPriority && file != activity?.PriorityFile;
        // For pending Data items the checks run in order: own priority request, blocked sync,
        // uploading or preparing this file, already prioritized, then plain waiting. The first
        // match wins.
        var upload = item.Kind == LocalStorageKind.Data
            ? item.UploadState switch
            {
                LocalUploadState.Confirmed => Loc.Text("Replay_Envoi_termine_copie_conservee_dans_IB_Desk_Cl_8be9572"),
                LocalUploadState.PendingUpload => _requestingPriority == file ? Loc.Text("Replay_Demande_de_priorite_en_cours_1e5643e")
                    : activity?.Phase == MarketSyncPhase.Blocked ? Loc.Text("Replay_En_attente_de_reprise_automatique_179756b")
                    : activity?.File == file && activity.Phase == MarketSyncPhase.Uploading ? Loc.Text("Replay_Envoi_en_cours_066b700")
                    : activity?.File == file && activity.Phase == MarketSyncPhase.Preparing ? Loc.Text("Replay_Preparation_de_lenvoi_b895a81")
                    : activity?.PriorityFile == file ? Loc.Text("Replay_Prioritaire_apres_la_seance_en_cours_be5c16e")
                    : Loc.Text("Replay_En_attente_envoi_automatique_8ab96be"),
                LocalUploadState.NotEligible => Loc.Text("Replay_Envoi_non_demande_50d0a76"),
                _ => Loc.Text("Replay_Copie_distante_a_verifier_369b620")
            }
            : item.Kind switch
            {
                LocalStorageKind.Chart => Loc.Text("Replay_Historique_et_graphiques_conserves_sur_ce_pos_5e0e4f9"),
                LocalStorageKind.Log => Loc.Text("Replay_Journal_de_diagnostic_f8ff069"),
                LocalStorageKind.Config => Loc.Text("Replay_Necessaire_au_fonctionnement_dIB_Desk_b2585de"),
                LocalStorageKind.Legacy => Loc.Text("Replay_Ancien_format_plus_lu_par_IB_Desk_c81d4a7"),
                _ => Loc.Text("Replay_Fichier_temporaire_951e794")
            };
        // Detail is built from the status text, then the percentage for pending items, then the
        // protection and read-error notes when those are set.
        row.Detail = upload
            + (waiting ? Loc.Format("Replay_0_0_traites_f606701", row.Progress) : "")
            + (item.Protection is null ? "" : Loc.Text("Replay_Copie_locale_protegee_5ac4283"))
            + (item.Error is null ? "" : Loc.Text("Replay_Lecture_indisponible_e7c2136"));
        row.Notify();
    }

    /// <summary>
    /// The button's Tag carries the item. Marking the event handled stops the click from routing
    /// further.
    /// </summary>
    private async void PrioritizeClicked(object sender, RoutedEventArgs e)
    {
        if (_cloud is null || _requestingPriority is not null
            || sender is not Button { Tag: LocalStorageItem item }) return;
        e.Handled = true;
        // Setting the name before updating the rows hides every prioritize button's target and
        // shows the request text while the call runs. Finally clears it and restores the rows.
        _requestingPriority = System.IO.Path.GetFileName(item.Key);
        foreach (var row in FilesList.Items.OfType<Row>()) UpdateRow(row);
        try
        {
            await _cloud.RequestStorageUploadAsync(_requestingPriority, _stop.Token);
            Loc.BindExpression(StatusText, TextBlock.TextProperty,
                () => Loc.Text("Replay_Journee_priorisee_La_seance_la_plus_recente_c_b58e84f"), "Replay_");
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { ReplayLocalization.BindText(StatusText, TextBlock.TextProperty, ReplayLocalization.Text(error.Message)); }
        finally
        {
            _requestingPriority = null;
            foreach (var row in FilesList.Items.OfType<Row>()) UpdateRow(row);
        }
    }

    /// <summary>
    /// Returns an empty array when SelectedItems is null.
    /// </summary>
    private LocalStorageItem[] Selected() => FilesList.SelectedItems?.OfType<Row>().Select(r => r.Item).ToArray() ?? [];

    /// <summary>
    /// Selection events can arrive before the buttons are bound, so the null check skips them.
    /// </summary>
    private void SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (UploadButton is not null) SetButtons();
    }

    /// <summary>
    /// Recomputes every control's state. Actions are unavailable while busy or while the
    /// confirmation panel is open. Release, send-and-release and delete are also disabled while a
    /// cleanup is already pending.
    /// </summary>
    private void SetButtons()
    {
        var selected = Selected();
        var available = !_busy && !ConfirmationPanel.IsVisible;
        // The closure captures this call's selected array, so a language change reformats the same
        // count and size.
        Loc.BindExpression(SelectionText, TextBlock.TextProperty, () => Loc.Format("Replay_0_selectionnes_1_f2a4992", selected.Length, Size(selected.Sum(i => i.Bytes))), "Replay_");
        SelectionText.IsVisible = selected.Length > 0;
        ActionsPanel.IsVisible = selected.Length > 0;
        // Upload needs every selected item to be readable Data with a SourceId and a known upload
        // state.
        var uploadable = selected.Length > 0
            && selected.All(i => i.Kind == LocalStorageKind.Data && i.Error is null && i.SourceId is not null && i.UploadState != LocalUploadState.Unknown);
        UploadButton.IsEnabled = available && uploadable && _cloud is not null;
        ReleaseButton.IsEnabled = available && selected.Length > 0 && selected.All(i => i.CanRelease) && !(_storage?.HasPendingCleanup ?? false);
        SendReleaseButton.IsEnabled = available && uploadable && selected.All(i => i.CanDelete) && _cloud is not null && !(_storage?.HasPendingCleanup ?? false);
        DeleteButton.IsEnabled = available && selected.Length > 0 && selected.All(i => i.CanDelete) && !(_storage?.HasPendingCleanup ?? false);
        RefreshButton.IsEnabled = SelectConfirmedButton.IsEnabled = BackButton.IsEnabled = SearchInput.IsEnabled = available;
        foreach (var button in _categoryButtons.Values) button.IsEnabled = available;
        // Confirm needs the consent box ticked; Dismiss only needs no operation running.
        ConfirmButton.IsEnabled = !_busy && ConfirmInput.IsChecked == true;
        DismissButton.IsEnabled = !_busy;
        FilesList.IsEnabled = available;
    }

    private void ConsentChanged(object sender, RoutedEventArgs e)
    {
        if (ConfirmButton is not null) SetButtons();
    }

    private async void RefreshClicked(object sender, RoutedEventArgs e)
        => await Refresh();

    /// <summary>
    /// In the "sent" category this selects every releasable row; elsewhere it selects every
    /// deletable row.
    /// </summary>
    private void SelectConfirmed(object sender, RoutedEventArgs e)
    {
        FilesList.SelectedItems?.Clear();
        foreach (var row in FilesList.Items.OfType<Row>().Where(r => _category?.Id == "sent" ? r.Item.CanRelease : r.Item.CanDelete))
            FilesList.SelectedItems?.Add(row);
        SetButtons();
    }

    /// <summary>
    /// Requests run one by one by file name, so the first failure stops the rest and its exception
    /// reaches the caller.
    /// </summary>
    private async Task Send(LocalStorageItem[] items)
    {
        if (_cloud is null)
            throw new InvalidOperationException(Loc.Text("Replay_Synchronisation_cloud_indisponible_6638607"));
        foreach (var item in items)
            await _cloud.RequestStorageUploadAsync(System.IO.Path.GetFileName(item.Key), _stop.Token);
    }

    /// <summary>
    /// Works on the live selection. On success or failure, the status text reports the outcome, and
    /// finally re-enables the buttons.
    /// </summary>
    private async void UploadClicked(object sender, RoutedEventArgs e)
    {
        if (_busy) return;
        _busy = true;
        SetButtons();
        Loc.BindExpression(StatusText, TextBlock.TextProperty, () => Loc.Text("Replay_Inscription_a_lenvoi_en_cours_77c2906"), "Replay_");
        try
        {
            await Send(Selected());
            Loc.BindExpression(StatusText, TextBlock.TextProperty, () => Loc.Text("Replay_Envoi_demande_La_seance_en_cours_garde_la_pri_9962263"), "Replay_");
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            ReplayLocalization.BindText(StatusText, TextBlock.TextProperty, ReplayLocalization.Text(error.Message));
        }
        finally
        {
            _busy = false;
            SetButtons();
        }
    }

    private void ReleaseClicked(object sender, RoutedEventArgs e)
    {
        Preview(true, false);
    }

    private void SendReleaseClicked(object sender, RoutedEventArgs e)
    {
        Preview(true, true);
    }

    private void DeleteClicked(object sender, RoutedEventArgs e)
    {
        Preview(false, false);
    }

    /// <summary>
    /// Release and send-and-release set confirmedOnly. Only send-and-release sets sendFirst. The
    /// explanation uses the first text that fits: confirmed-only, all logs, all temporary files,
    /// all legacy files, otherwise the general warning.
    /// </summary>
    private void Preview(bool confirmedOnly, bool sendFirst)
    {
        if (_busy) return;
        _preview = Selected();
        if (_preview.Length == 0) return;
        _confirmedOnly = confirmedOnly;
        _sendFirst = sendFirst;
        Loc.BindExpression(ConfirmationText, TextBlock.TextProperty, () =>
            Loc.Format("Replay_Supprimer_0_fichiers_de_ce_poste_et_liberer_1_309fd93", _preview.Length, Size(_preview.Sum(i => i.Bytes)))
            + (confirmedOnly ? Loc.Text("Replay_Seules_les_copies_inchangees_dont_lenvoi_de_m_e9553d2") : _preview.All(i => i.Kind == LocalStorageKind.Log) ? Loc.Text("Replay_Ces_logs_ne_seront_plus_disponibles_pour_rech_840ceb6") : _preview.All(i => i.Kind is LocalStorageKind.Replay or LocalStorageKind.Journal) ? Loc.Text("Replay_Ces_fichiers_temporaires_seront_recrees_si_le_ec2db73") : _preview.All(i => i.Kind == LocalStorageKind.Legacy) ? Loc.Text("Replay_IB_Desk_ne_lit_plus_ces_fichiers_Leurs_donnee_d93b6e0") : Loc.Text("Replay_Les_donnees_sans_copie_distante_verifiee_peuv_144c87a"))
            + (sendFirst ? Loc.Text("Replay_Lenvoi_est_demande_dabord_Sans_confirmation_a_95e5ff8") : "")
            + Loc.Text("Replay_Vos_donnees_dans_IB_Desk_Cloud_Storage_resten_8cc2ed1"), "Replay_");
        // One line per file, made of key, size and upload status.
        PreviewText.Text = string.Join("\n", _preview.Select(i => i.Key + " · " + Size(i.Bytes) + " · " + Upload(i)));
        // Unticking the box makes each confirmation need fresh consent before ConfirmButton
        // enables.
        ConfirmInput.IsChecked = false;
        ConfirmationPanel.IsVisible = true;
        SetButtons();
    }

    /// <summary>
    /// Refused while an operation runs. Clearing _preview drops the snapshot so a later confirm
    /// cannot reuse it.
    /// </summary>
    private void DismissConfirmation(object sender, RoutedEventArgs e)
    {
        if (_busy) return;
        ConfirmationPanel.IsVisible = false;
        _preview = [];
        SetButtons();
    }

    /// <summary>
    /// When sendFirst is set, the uploads are requested before the cleanup is queued. If Send
    /// throws, nothing is queued and the panel stays open with the error in the status text.
    /// </summary>
    private async void ConfirmClicked(object sender, RoutedEventArgs e)
    {
        if (_busy || ConfirmInput.IsChecked != true || _storage is null) return;
        _busy = true;
        SetButtons();
        try
        {
            if (_sendFirst) await Send(_preview);
            await _storage.QueueCleanupAsync(_preview, _confirmedOnly, _stop.Token, _sendFirst);
            ConfirmationPanel.IsVisible = false;
            var pending = await _storage.PendingSummaryAsync(_stop.Token);
            // Shows the storage summary of the newly planned cleanup.
            ReplayLocalization.BindText(PendingText, TextBlock.TextProperty, pending);
            CancelPlanButton.IsVisible = true;
            Loc.BindExpression(StatusText, TextBlock.TextProperty, () => Loc.Text("Replay_Suppression_planifiee_Redemarrer_IB_Desk_quan_700c40c"), "Replay_");
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            ReplayLocalization.BindText(StatusText, TextBlock.TextProperty, ReplayLocalization.Text(error.Message));
        }
        finally
        {
            _busy = false;
            SetButtons();
        }
    }

    /// <summary>
    /// Cancels the planned cleanup and hides its button on success. Any exception, cancellation
    /// included, is caught here and shown as status text, and finally clears _busy and refreshes
    /// the buttons.
    /// </summary>
    private async void CancelPlanClicked(object sender, RoutedEventArgs e)
    {
        if (_busy || _storage is null) return;
        _busy = true;
        try
        {
            await _storage.CancelCleanupAsync(_stop.Token);
            Loc.BindExpression(PendingText, TextBlock.TextProperty, () => Loc.Text("Replay_Suppression_annulee_07c6fa1"), "Replay_");
            CancelPlanButton.IsVisible = false;
        }
        catch (Exception error)
        {
            ReplayLocalization.BindText(StatusText, TextBlock.TextProperty, ReplayLocalization.Text(error.Message));
        }
        finally
        {
            _busy = false;
            SetButtons();
        }
    }
}
