/*
 * Builds a settings form that edits a draft copy of gateway connection profiles, market-group
 * choices and an optional daily request window, and passes a validated settings object to
 * SaveRequested subscribers only when Save is clicked. Load copies a configuration into the
 * controls and records a JSON fingerprint of the form as the baseline. Every edit calls MarkDirty,
 * which compares a fresh fingerprint with that baseline. The text boxes show one profile at a
 * time, so CommitProfile must write them back into the draft list before switching, adding or
 * reading profiles, and _loading suppresses change handling while controls are filled in code.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace TALRIVO.Collector.Desktop;

/// <summary>Gateway-profile and market-group draft with explicit save and unsaved-change state.</summary>
public sealed class CollectorSettingsView : UserControl
{
    /// <summary>
    /// The last loaded configuration; its Revision and CatchUpDays are passed through unchanged by
    /// ReadSettings.
    /// </summary>
    private CollectorConfiguration _config = new();
    private readonly ComboBox _profiles = new() { HorizontalAlignment = HorizontalAlignment.Stretch, MinHeight = 44 };
    private readonly TextBox _label = new(), _host = new(), _port = new(), _client = new(), _from = new(), _to = new();
    private readonly TextBlock _zoneDescription = CollectorStyle.Text("", 12);
    private readonly TimeZoneInfo _localTimeZone;
    /// <summary>
    /// Normalized zone id stored with the request window; only Load sets it, so the form offers no
    /// way to edit it.
    /// </summary>
    private string _windowTimeZone = "UTC";
    private readonly CheckBox _enabled = new() { Content = "Enable automatic collection", MinHeight = 44 };
    private readonly CheckBox _scheduled = new() { Content = "Limit requests to a daily time window", MinHeight = 44 };
    private readonly StackPanel _groups = new() { Spacing = 4 }, _window = new() { Spacing = 12 };
    private readonly TextBlock _error = CollectorStyle.Text("");
    private readonly TextBlock _assignment = CollectorStyle.Text("Collection is assigned to another computer. Saving these settings moves collection to this computer; the other Collector will pause.");
    private readonly Button _add = CollectorStyle.Button("Add profile", false), _save = CollectorStyle.Button("Save settings", true);
    /// <summary>
    /// Pairs each catalogue group id with its checkbox in catalogue order; Load rebuilds it.
    /// </summary>
    private readonly List<(string Id, CheckBox Box)> _choices = [];
    private readonly List<GatewayProfile> _draftProfiles = [];
    /// <summary>
    /// Index into _draftProfiles of the profile the text boxes show; it stays -1 until the first
    /// Load, and while it is -1 CommitProfile does nothing.
    /// </summary>
    private int _profileIndex = -1;
    /// <summary>
    /// True while controls are set from code, so their change events neither mark the form dirty
    /// nor switch profiles.
    /// </summary>
    private bool _loading;
    private string _baseline = "";
    public bool Dirty { get; private set; }
    public event Action? Changed;
    public event Action<CollectorSettings>? SaveRequested;

    /// <summary>
    /// Uses the machine's zone; the other constructor lets the caller choose the zone used as the
    /// window default and for the "Local time" label.
    /// </summary>
    public CollectorSettingsView() : this(TimeZoneInfo.Local)
    {
    }

    public CollectorSettingsView(TimeZoneInfo localTimeZone)
    {
        _localTimeZone = localTimeZone;
        _add.Click += (_, _) =>
        {
            // Caps the draft at 10 profiles, the same limit at which RefreshProfiles disables this
            // button.
            if (_draftProfiles.Count >= 10) return;
            // Edits to the shown profile are committed first so they are kept; invalid input shows
            // its message and adds nothing.
            try { CommitProfile(); }
            catch (FormatException exception) { ShowError(exception.Message); return; }
            // The id is a new GUID written as 32 hex digits with no hyphens.
            _draftProfiles.Add(new GatewayProfile(Guid.NewGuid().ToString("N"), "New connection", "127.0.0.1", 7496, 71));
            // _loading covers the SelectedIndex change inside RefreshProfiles so the selection
            // handler ignores it; MarkDirty then sees the longer list.
            _loading = true; RefreshProfiles(_draftProfiles.Count - 1); _loading = false; MarkDirty();
        };
        _profiles.SelectionChanged += (_, _) =>
        {
            // Ignores changes made in code, a cleared selection (-1) and reselecting the profile
            // already shown.
            if (_loading || _profiles.SelectedIndex < 0 || _profiles.SelectedIndex == _profileIndex) return;
            int next = _profiles.SelectedIndex;
            try { CommitProfile(); SelectProfile(next); MarkDirty(); }
            catch (FormatException exception) { _loading = true; _profiles.SelectedIndex = _profileIndex; _loading = false; ShowError(exception.Message); }
        };
        foreach (TextBox input in new[] { _label, _host, _port, _client, _from, _to })
            input.TextChanged += (_, _) => MarkDirty();
        _enabled.IsCheckedChanged += (_, _) => MarkDirty();
        // IsChecked is nullable, so any value other than true hides the time fields.
        _scheduled.IsCheckedChanged += (_, _) => { _window.IsVisible = _scheduled.IsChecked == true; MarkDirty(); };
        _save.Click += (_, _) =>
        {
            // Clears any earlier message first; only the three listed validation exception types
            // become messages, and anything else propagates.
            try { ShowError(""); SaveRequested?.Invoke(ReadSettings()); }
            catch (Exception exception) when (exception is FormatException or TimeZoneNotFoundException or InvalidTimeZoneException) { ShowError(exception.Message); }
        };
        _error.Foreground = CollectorStyle.Brush("#943D23");
        _error.IsVisible = false;
        _window.Children.Add(new WrapPanel
        {
            ItemSpacing = 12, LineSpacing = 12,
            Children = { Field("From · HH:mm", _from, 135), Field("Until · HH:mm", _to, 135) }
        });
        _window.Children.Add(_zoneDescription);
        var form = new StackPanel
        {
            Spacing = 18,
            Children =
            {
                _assignment,
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,*"),
                    RowDefinitions = new RowDefinitions("Auto,Auto"),
                    ColumnSpacing = 28,
                    RowSpacing = 28,
                    Children =
                    {
                        new StackPanel
                        {
                            Spacing = 12,
                            Children =
                            {
                                CollectorStyle.Text("01 / CONNECTION", 12, FontWeight.Bold),
                                CollectorStyle.Text("TWS or IB Gateway", 20, FontWeight.SemiBold),
                                CollectorStyle.Text("Keep the API enabled. Use a client ID distinct from your trading app.", 13),
                                Field("Gateway profile", _profiles),
                                new WrapPanel
                                {
                                    ItemSpacing = 12, LineSpacing = 10,
                                    Children = { _add }
                                },
                                Field("Profile name", _label),
                                Field("Host", _host),
                                new WrapPanel
                                {
                                    ItemSpacing = 12, LineSpacing = 12,
                                    Children = { Field("Port", _port, 135), Field("API client ID", _client, 150) }
                                }
                            }
                        },
                        new StackPanel
                        {
                            Spacing = 12,
                            Children =
                            {
                                CollectorStyle.Text("02 / MARKETS", 12, FontWeight.Bold),
                                CollectorStyle.Text("Choose your groups", 20, FontWeight.SemiBold),
                                CollectorStyle.Text("Select markets covered by your IB subscriptions. Permissions are checked against your own IB account.", 13),
                                _groups,
                                CollectorStyle.Rule(),
                                CollectorStyle.Text("03 / SCHEDULE", 12, FontWeight.Bold),
                                _enabled, _scheduled,
                                _window,
                                CollectorStyle.Text("Sessions are collected automatically using each contract’s IB trading calendar. Closed days are skipped; saved data is retained.", 13)
                            }
                        }
                    }
                },
                CollectorStyle.Rule(), _error, _save,
                CollectorStyle.Text("Saved to your DorneRa account · private market history · no paid snapshots", 12)
            }
        };
        // These casts depend on child order: form child 1 is the grid, and its child 1 is the
        // markets panel, so reordering those children breaks them.
        var markets = (StackPanel)((Grid)form.Children[1]).Children[1];
        var columns = (Grid)form.Children[1];
        Grid.SetColumn(markets, 1);
        // Below 620 pixels wide the grid collapses to one column and the markets panel moves to
        // row 1 under the connection panel; otherwise the panels sit side by side in row 0.
        SizeChanged += (_, _) =>
        {
            bool compact = Bounds.Width < 620;
            columns.ColumnDefinitions = new ColumnDefinitions(compact ? "*" : "*,*");
            Grid.SetColumn(markets, compact ? 0 : 1);
            Grid.SetRow(markets, compact ? 1 : 0);
        };
        Content = form;
    }

    public void Load(CollectorConfiguration config)
    {
        // _loading stays true throughout so the Text and IsChecked assignments below do not mark
        // the form dirty.
        _loading = true;
        _config = config;
        _draftProfiles.Clear();
        _draftProfiles.AddRange(config.Profiles);
        // An empty list gets a default profile so _profileIndex always points at a real entry.
        if (_draftProfiles.Count == 0) _draftProfiles.Add(new GatewayProfile("local", "Local TWS", "127.0.0.1", 7496, 71));
        // FindIndex gives -1 when the selected id is absent, and Math.Max turns that into the
        // first profile.
        RefreshProfiles(Math.Max(0, _draftProfiles.FindIndex(p => p.Id == config.SelectedProfileId)));
        // CollectionEnabled wins when it has a value; otherwise Enabled is used.
        _enabled.IsChecked = config.CollectionEnabled ?? config.Enabled;
        _assignment.IsVisible = config.AssignedElsewhere;
        _save.Content = config.AssignedElsewhere ? "Use this computer and save settings" : "Save settings";
        _scheduled.IsChecked = config.CollectionWindow is not null;
        _from.Text = config.CollectionWindow?.Start ?? "00:15";
        _to.Text = config.CollectionWindow?.End ?? "07:45";
        // On failure _loading is reset before the exception is rethrown to the caller, so later
        // edits are still tracked.
        try { _windowTimeZone = NormalizeTimeZone(config.CollectionWindow?.TimeZoneId ?? _localTimeZone.Id); }
        catch { _loading = false; throw; }
        // Shows the last path segment with underscores as spaces, for example "America/New_York"
        // becomes "New York".
        string zoneName = _windowTimeZone.Split('/').Last().Replace('_', ' ');
        // Both sides are normalized, so a Windows id and its IANA equivalent count as the same
        // local zone.
        string place = _windowTimeZone == NormalizeTimeZone(_localTimeZone.Id) ? "Local time" : "Schedule time";
        _zoneDescription.Text = $"{place} · {zoneName}";
        _window.IsVisible = _scheduled.IsChecked == true;
        _groups.Children.Clear();
        _choices.Clear();
        foreach (var group in config.AvailableGroups)
        {
            int contracts = group.Definition.ContractCount;
            string detail = $"{contracts} futures contract{(contracts == 1 ? "" : "s")}";
            // Member-list groups show a stock count instead of a contract count; Members is taken
            // to be non-null for that kind.
            if (group.Definition.Kind == "members") detail = $"{group.Definition.Members!.Length} stocks";
            var box = new CheckBox
            {
                Content = new StackPanel
                {
                    Spacing = 2,
                    Children =
                    {
                        CollectorStyle.Text(group.Label, 15, FontWeight.SemiBold),
                        CollectorStyle.Text(detail, 12)
                    }
                },
                IsChecked = config.Groups.Any(g => g.Id == group.Id),
                MinHeight = 52,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            box.IsCheckedChanged += (_, _) => MarkDirty();
            AutomationProperties.SetName(box, $"{group.Label}, {detail}");
            _choices.Add((group.Id, box));
            _groups.Children.Add(box);
        }
        if (_choices.Count == 0)
            _groups.Children.Add(CollectorStyle.Text("No market groups are available yet. Reload after the administrator updates the catalogue."));
        // The baseline is taken after every control is set, so Dirty starts false, and Changed is
        // not raised here.
        _baseline = Fingerprint();
        Dirty = false;
        _loading = false;
        ShowError("");
    }

    public void ShowError(string message) { _error.Text = message; _error.IsVisible = message.Length > 0; }
    /// <summary>
    /// Commits the shown profile and returns it, throwing FormatException on invalid input; before
    /// any Load the index is -1 and the list lookup throws.
    /// </summary>
    public GatewayProfile ReadTestProfile() { CommitProfile(); return _draftProfiles[_profileIndex]; }

    public CollectorSettings ReadSettings()
    {
        CommitProfile();
        string[] selected = _choices.Where(c => c.Box.IsChecked == true).Select(c => c.Id).ToArray();
        // Enabling collection needs at least one group, but saving with collection off and no
        // groups is accepted.
        if (_enabled.IsChecked == true && selected.Length == 0)
            throw new FormatException("Choose at least one market group before enabling collection.");
        CollectorRequestWindow? window = null;
        if (_scheduled.IsChecked == true)
        {
            // Both times are canonicalized, for example " 00:15 " is trimmed and comes back as
            // "00:15".
            string from = ReadHour(_from.Text), until = ReadHour(_to.Text);
            // Only equal times are rejected; a start later than the end, as in the default 00:15
            // to 07:45 reversed, is not checked here.
            if (from == until) throw new FormatException("The collection window must have different start and end times.");
            window = new CollectorRequestWindow(from, until, _windowTimeZone);
        }
        // The profiles are copied into a new array, and the selected id comes from the profile
        // currently shown.
        return new CollectorSettings(_config.Revision, _enabled.IsChecked == true, _draftProfiles.ToArray(), _draftProfiles[_profileIndex].Id, selected, _config.CatchUpDays, window);
    }

    private static string NormalizeTimeZone(string id)
    {
        // A Windows id is converted to its IANA form, for example "Pacific Standard Time" to
        // "America/Los_Angeles"; any other id passes through unchanged.
        string normalized = TimeZoneInfo.TryConvertWindowsIdToIanaId(id, out string? ianaId) ? ianaId! : id;
        // Called only as a check: it throws TimeZoneNotFoundException or InvalidTimeZoneException
        // for an unknown id, and its result is discarded.
        TimeZoneInfo.FindSystemTimeZoneById(normalized);
        // An id that still contains a space is a Windows-style name that was not converted, so it
        // is rejected.
        if (normalized.Contains(' ')) throw new FormatException("Your computer's time zone could not be determined. Check its date and time settings.");
        return normalized;
    }

    private static string ReadHour(string? value)
    {
        // Requires the exact HH:mm pattern in the invariant culture after trimming; a null value
        // simply fails to parse.
        if (!TimeOnly.TryParseExact(value?.Trim(), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
            throw new FormatException("Enter the collection times as HH:mm, for example 00:15.");
        return time.ToString("HH:mm", CultureInfo.InvariantCulture);
    }

    private void CommitProfile()
    {
        if (_profileIndex < 0) return;
        string label = _label.Text?.Trim() ?? "", host = _host.Text?.Trim() ?? "";
        // Label must be 1 to 120 characters and host 1 to 253 characters drawn from letters,
        // digits, dot, colon, underscore and hyphen, which admits IPv4 addresses and host names.
        if (label.Length is < 1 or > 120 || host.Length is < 1 or > 253 || !Regex.IsMatch(host, "^[A-Za-z0-9.:_-]+$"))
            throw new FormatException("Enter a profile name and a valid Gateway host, for example 127.0.0.1.");
        if (!int.TryParse(_port.Text, out int port) || port is < 1 or > 65535) throw new FormatException("Gateway port must be between 1 and 65535.");
        if (!int.TryParse(_client.Text, out int client) || client < 1) throw new FormatException("API client ID must be a positive integer.");
        // The with expression copies the record, replacing these four values and keeping its Id.
        _draftProfiles[_profileIndex] = _draftProfiles[_profileIndex] with { Label = label, Host = host, Port = port, ClientId = client };
    }

    private void RefreshProfiles(int index)
    {
        _add.IsEnabled = _draftProfiles.Count < 10;
        // Rebuilding the item list from labels shows renamed profiles under their new names.
        _profiles.ItemsSource = _draftProfiles.Select(p => p.Label).ToArray();
        // This assignment raises SelectionChanged; every caller holds _loading true so the handler
        // returns early.
        _profiles.SelectedIndex = index;
        SelectProfile(index);
    }

    private void SelectProfile(int index)
    {
        // The previous value is restored afterwards so a caller that already set _loading, such as
        // Load, keeps it set; setting it here stops the text assignments from marking the form
        // dirty.
        bool previous = _loading; _loading = true; _profileIndex = index;
        var profile = _draftProfiles[index];
        _label.Text = profile.Label;
        _host.Text = profile.Host;
        _port.Text = profile.Port.ToString(CultureInfo.InvariantCulture);
        _client.Text = profile.ClientId.ToString(CultureInfo.InvariantCulture);
        _loading = previous;
    }

    /// <summary>
    /// Includes raw text box contents and the shown index, so uncommitted typing and switching
    /// profiles both count as changes, and typing back the original values restores equality.
    /// </summary>
    private string Fingerprint()
    {
        return JsonSerializer.Serialize(new
        {
            _profileIndex, _draftProfiles, Label = _label.Text, Host = _host.Text, Port = _port.Text, Client = _client.Text,
            Enabled = _enabled.IsChecked, Scheduled = _scheduled.IsChecked, From = _from.Text, To = _to.Text,
            TimeZone = _windowTimeZone,
            Groups = _choices.Where(c => c.Box.IsChecked == true).Select(c => c.Id).ToArray()
        });
    }

    private void MarkDirty()
    {
        if (_loading) return;
        bool dirty = Fingerprint() != _baseline;
        if (dirty == Dirty) return;
        Dirty = dirty;
        Changed?.Invoke();
    }

    private static StackPanel Field(string label, Control input, double? width = null)
    {
        // Gives the input the label text as its accessible name.
        AutomationProperties.SetName(input, label);
        // A NaN width leaves the field sized by the layout instead of fixed.
        return new StackPanel { Spacing = 6, Width = width ?? double.NaN, Children = { CollectorStyle.Text(label, 13, FontWeight.SemiBold), input } };
    }
}
