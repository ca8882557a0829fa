/*
 * Keeps a list of broker connection profiles, an editor for adding, changing and deleting them,
 * and a read-only view of the live session that the broker reports. Profile selection drives the
 * editable Host, PortText and ClientIdText fields through ApplyProfile, and CreateOptions or
 * TryCreateOptions turn the current selection into BrokerSessionOptions. Client ids come from
 * per-profile overrides, or from one shared automatic LocalClientId when a profile has none.
 * ApplySession turns each snapshot into status text, brushes and trading-permission flags. It can
 * also adopt a different automatic client id that the broker accepted after TryCreateOptions
 * recorded the requested one.
 */
namespace DorneRa.Desktop.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;

/// <summary>Edits and applies a reusable broker connection profile while keeping session identity/status visible.</summary>
public sealed partial class ServerSessionViewModel : ObservableObject
{
    [ObservableProperty] private bool realAccountApiWritesEnabled;
    [ObservableProperty] private bool canChangeRealAccountApiWrites;
    [ObservableProperty] private bool tradingPermissionEnabled;
    [ObservableProperty] private bool canChangeTradingPermission;
    [ObservableProperty] private bool isCheckingTradingPermission;
    [ObservableProperty] private BrokerConnectionProfile selectedServerProfile;
    [ObservableProperty] private bool useDelayedData;
    [ObservableProperty] private bool autoConnect;
    [ObservableProperty] private bool isConnectionEditorOpen;
    /// <summary>
    /// Null while the editor is creating a new profile; otherwise the profile being edited, matched
    /// back into ServerProfiles by Id when saving.
    /// </summary>
    private BrokerConnectionProfile? editingProfile;

    /// <summary>
    /// Fallback for CreateOptions when no profile is selected. ApplyOptions and every ApplyProfile
    /// call overwrite it, so it holds whichever happened last.
    /// </summary>
    private BrokerSessionOptions _lastLocalOptions = new();

    /// <summary>Active session identity returned by TWS. This is distinct from editor fields.</summary>
    public BrokerSessionSnapshot ReviewedSession { get; private set; } = new();

    /// <summary>Clears the stored API write permission failure.</summary>
    public void ClearPermissionFailure() => _permissionFailure = "";

    /// <summary>Reports an API write permission refusal in the visible status line.</summary>
    public void SetPermissionFailure(string message)
    {
        // Unlike ClearPermissionFailure, this also shows the message at once. ApplySession keeps
        // showing it ahead of every other permission text until a snapshot with a different
        // connection time, account list or state arrives.
        _permissionFailure = message;
        ApiWritePermissionText = message;
    }
    [ObservableProperty] private string sessionAccountTypeText = "Not identified";
    /// <summary>
    /// The static brushes are declared further down, but static initializers run before any
    /// instance exists, so this initializer can read them.
    /// </summary>
    [ObservableProperty] private IBrush sessionAccountBadgeBrush = StateMuted;
    [ObservableProperty] private string apiWritePermissionText = "API write requests locked until TWS identifies the account.";
    [ObservableProperty] private string tradingPermissionStateText = "Off";
    [ObservableProperty] private IBrush tradingPermissionStateBrush = StateMuted;
    private string _permissionFailure = "";
    private static readonly IBrush StateAccent = Brush.Parse("#85BFFF");
    private static readonly IBrush StateWarning = Brush.Parse("#FFBA76");
    private static readonly IBrush StateMuted = Brush.Parse("#A9B4C2");
    /// <summary>
    /// Typed client ids keyed by profile Id. ApplyOptions admits only positive values, and a
    /// profile missing from this map uses the automatic LocalClientId.
    /// </summary>
    private readonly Dictionary<Guid, int> _clientIdOverrides = new();
    [ObservableProperty] private string host = "127.0.0.1";
    [ObservableProperty] private string portText = "7496";
    [ObservableProperty] private string clientIdText = "1";
    /// <summary>
    /// Drawn once per instance. ApplyOptions replaces it only when BrokerClientIds.IsAutomatic
    /// accepts the stored value, and AdoptAcceptedAutomaticClientId can replace it after a connect.
    /// </summary>
    [ObservableProperty] private int localClientId = BrokerClientIds.Draw();
    /// <summary>
    /// Set by a successful TryCreateOptions that used the automatic id, and cleared by the first
    /// Connected snapshot that follows.
    /// </summary>
    private int? _requestedAutomaticClientId;
    [ObservableProperty] private string sessionClientIdText = "-";
    [ObservableProperty] private string sessionText = "Disconnected";
    [ObservableProperty] private string sessionStatusMessage = "Disconnected";
    [ObservableProperty] private string sessionServerVersionText = "-";
    [ObservableProperty] private string sessionServerTimeText = "-";
    [ObservableProperty] private string sessionAccountsText = "-";
    [ObservableProperty] private string sessionNextOrderIdText = "-";
    [ObservableProperty] private string connectionEditorTitle = "Connection";
    [ObservableProperty] private string connectionEditorNameText = string.Empty;
    [ObservableProperty] private string connectionEditorHostText = string.Empty;
    [ObservableProperty] private string connectionEditorPortText = string.Empty;
    [ObservableProperty] private string connectionEditorClientIdText = string.Empty;
    [ObservableProperty] private string connectionEditorClientIdPlaceholder = string.Empty;
    [ObservableProperty] private string connectionEditorErrorText = string.Empty;

    public ServerSessionViewModel()
    {
        ServerProfiles = new ObservableCollection<BrokerConnectionProfile>(BrokerConnectionProfile.CreateDefaults());
        // Assigning the backing field skips the generated change hook, so the next line applies
        // the profile explicitly.
        selectedServerProfile = ServerProfiles[0];
        ApplyProfile(selectedServerProfile);
    }

    /// <summary>Available server profiles.</summary>
    public ObservableCollection<BrokerConnectionProfile> ServerProfiles { get; }

    /// <summary>Replaces editable fields and local presentation state without changing connection ownership.</summary>
    public void ApplyOptions(BrokerSessionOptions options, IReadOnlyList<BrokerConnectionProfile>? profiles = null)
    {
        _lastLocalOptions = options;
        // A stored local id that IsAutomatic rejects is ignored, and the id drawn at construction
        // stays.
        if (BrokerClientIds.IsAutomatic(options.LocalClientId))
        {
            LocalClientId = options.LocalClientId;
        }

        _clientIdOverrides.Clear();
        foreach (var (profileId, clientId) in options.ClientIdOverrides ?? [])
        {
            // Zero or negative overrides are dropped, so those profiles fall back to the automatic
            // id.
            if (clientId > 0)
            {
                _clientIdOverrides[profileId] = clientId;
            }
        }

        // The profile list must be replaced before ResolveProfile runs, because resolution
        // searches the new list and may append a "Saved Connection" to it.
        ReplaceProfiles(profiles);
        UseDelayedData = options.UseDelayedData;
        AutoConnect = options.AutoConnect;
        // The generated setter runs ApplyProfile only when the value changes. The explicit call
        // below covers the case where the same profile is selected again.
        SelectedServerProfile = ResolveProfile(options);
        if (SelectedServerProfile is { } selected)
        {
            ApplyProfile(selected);
        }
        else
        {
            // Reached only when options carried a ProfileId that is not in ServerProfiles, because
            // otherwise ResolveProfile returns a match or a new profile.
            Host = options.Host;
            PortText = options.Port.ToString();
            ClientIdText = options.ClientId.ToString();
        }
    }

    /// <summary>Creates options from editable fields only; callers must not signal ownership from read-only displays.</summary>
    public BrokerSessionOptions CreateOptions()
    {
        // With a selection, the client id always comes from EffectiveClientId and never from the
        // profile's own ClientId. Without one, the last applied or loaded options are reused as
        // they are.
        var options = SelectedServerProfile is { } profile
            ? profile.ToOptions(AutoConnect) with { ClientId = EffectiveClientId(profile) }
            : _lastLocalOptions;
        // With no selection, the options count as automatic only if their client id equals
        // LocalClientId and their profile, if any, has no override.
        var automatic = SelectedServerProfile is { } selected
            ? !_clientIdOverrides.ContainsKey(selected.Id)
            : options.ClientId == LocalClientId
              && (options.ProfileId is not { } id || !_clientIdOverrides.ContainsKey(id));
        return options with
        {
            UseDelayedData = UseDelayedData,
            AutoConnect = AutoConnect,
            AutomaticClientId = automatic,
            LocalClientId = LocalClientId,
            ClientIdOverrides = _clientIdOverrides.Count == 0
                ? null
                : new Dictionary<Guid, int>(_clientIdOverrides)
        };
    }

    /// <summary>
    /// Example: with overrides {A: 7}, profile A gives 7 and any other profile gives LocalClientId.
    /// </summary>
    public int EffectiveClientId(BrokerConnectionProfile profile)
        => _clientIdOverrides.TryGetValue(profile.Id, out var value) ? value : LocalClientId;

    public bool TryCreateOptions(out BrokerSessionOptions options, out string errorText)
    {
        options = CreateOptions();
        // The host is checked only after the options are built, and a failed check leaves
        // _requestedAutomaticClientId unchanged.
        if (!IsValidBrokerHost(options.Host))
        {
            errorText = $"Invalid host for connection '{SelectedServerProfile?.Name ?? "Connection"}'. Use localhost or a complete IPv4/IPv6 address.";
            return false;
        }
        errorText = string.Empty;
        // Remembers which automatic id was asked for, so AdoptAcceptedAutomaticClientId can tell
        // whether the broker ended up using a different one.
        _requestedAutomaticClientId = options.AutomaticClientId ? options.ClientId : null;
        return true;
    }

    /// <summary>
    /// Copies the items into a new list, so later changes to ServerProfiles do not show up in the
    /// returned list.
    /// </summary>
    public IReadOnlyList<BrokerConnectionProfile> SnapshotProfiles() => [.. ServerProfiles];

    public void OpenNewProfileEditor()
    {
        editingProfile = null;
        ConnectionEditorTitle = "New connection";
        ConnectionEditorNameText = string.Empty;
        ConnectionEditorHostText = "127.0.0.1";
        ConnectionEditorPortText = "7496";
        // An empty client id means automatic. The placeholder shows which automatic id would be
        // used.
        ConnectionEditorClientIdText = string.Empty;
        ConnectionEditorClientIdPlaceholder = AutomaticClientIdPlaceholder();
        ConnectionEditorErrorText = string.Empty;
        IsConnectionEditorOpen = true;
    }

    public void OpenEditProfileEditor()
    {
        if (SelectedServerProfile is null)
        {
            return;
        }
        editingProfile = SelectedServerProfile;
        ConnectionEditorTitle = $"Edit {SelectedServerProfile.Name}";
        ConnectionEditorNameText = SelectedServerProfile.Name;
        ConnectionEditorHostText = SelectedServerProfile.Host;
        ConnectionEditorPortText = SelectedServerProfile.Port.ToString();
        // Only a typed override is put in the field. A profile that uses the automatic id shows an
        // empty field and the placeholder.
        ConnectionEditorClientIdText = _clientIdOverrides.TryGetValue(SelectedServerProfile.Id, out var clientId)
            ? clientId.ToString()
            : string.Empty;
        ConnectionEditorClientIdPlaceholder = AutomaticClientIdPlaceholder();
        ConnectionEditorErrorText = string.Empty;
        IsConnectionEditorOpen = true;
    }

    public bool SaveProfileEditor(out string statusMessage)
    {
        statusMessage = string.Empty;
        if (!TryBuildProfileFromEditor(out var profile, out var clientIdOverride, out var validationError))
        {
            ConnectionEditorErrorText = validationError;
            statusMessage = validationError;
            return false;
        }

        // Names must be unique regardless of case. The profile being edited is left out of the
        // check, so saving it under its own name still works.
        var conflictingProfile = ServerProfiles.FirstOrDefault(
            candidate => (editingProfile is null || candidate.Id != editingProfile.Id)
                && candidate.Name.Equals(profile.Name, StringComparison.OrdinalIgnoreCase));
        if (conflictingProfile is not null)
        {
            ConnectionEditorErrorText = $"Connection name already exists: {conflictingProfile.Name}.";
            statusMessage = ConnectionEditorErrorText;
            return false;
        }

        if (editingProfile is null)
        {
            ServerProfiles.Add(profile);
        }
        else
        {
            // If the edited profile has disappeared, for example because ApplyCatalog replaced the
            // list while the editor was open, the saved profile is appended instead of lost.
            var index = ServerProfiles.ToList().FindIndex(candidate => candidate.Id == editingProfile.Id);
            if (index < 0)
            {
                ServerProfiles.Add(profile);
            }
            else
            {
                ServerProfiles[index] = profile;
            }
        }
        // An empty client id field removes any earlier override, which returns the profile to the
        // automatic id.
        if (clientIdOverride is { } override_)
        {
            _clientIdOverrides[profile.Id] = override_;
        }
        else
        {
            _clientIdOverrides.Remove(profile.Id);
        }

        var editingSelectedProfile = SelectedServerProfile?.Id == profile.Id;
        if (editingSelectedProfile)
        {
            // The saved profile's fields are applied directly, because the assignment below runs
            // the change hook only if the setter sees a different value.
            ApplyProfile(profile);
        }

        // The selection always moves to the saved profile, even when a different profile was
        // selected before.
        SelectedServerProfile = profile;
        IsConnectionEditorOpen = false;
        editingProfile = null;
        statusMessage = $"Connection saved: {profile.Name}.";
        return true;
    }

    public void CancelProfileEditor()
    {
        IsConnectionEditorOpen = false;
        editingProfile = null;
        ConnectionEditorErrorText = string.Empty;
    }

    public bool DeleteSelectedProfile(out string statusMessage)
    {
        statusMessage = string.Empty;
        if (SelectedServerProfile is null)
        {
            statusMessage = "No connection selected.";
            return false;
        }

        // At least one profile must remain, so that the code below always has a profile to select.
        if (ServerProfiles.Count <= 1)
        {
            statusMessage = "At least one connection profile is required.";
            return false;
        }

        var deletedProfile = SelectedServerProfile;
        var index = ServerProfiles.IndexOf(deletedProfile);
        ServerProfiles.Remove(deletedProfile);
        _clientIdOverrides.Remove(deletedProfile.Id);
        // Selects the profile that moved into the deleted slot, or the new last one. Example: with
        // three profiles, deleting index 2 leaves two, and Clamp(2, 0, 1) selects index 1.
        SelectedServerProfile = ServerProfiles[Math.Clamp(index, 0, ServerProfiles.Count - 1)];
        statusMessage = $"Connection deleted: {deletedProfile.Name}.";
        return true;
    }

    public void ApplySession(BrokerSessionSnapshot session, string formattedServerTime)
    {
        // Any change in connection time, account list or state counts as a new session. It
        // discards a stored refusal, which would otherwise keep priority in
        // ApiWritePermissionText.
        if (session.ConnectedAtUtc != ReviewedSession.ConnectedAtUtc
            || session.ManagedAccounts != ReviewedSession.ManagedAccounts
            || session.State != ReviewedSession.State)
        {
            _permissionFailure = "";
        }
        ReviewedSession = session;
        SessionAccountTypeText = BrokerAccountAccess.Label(session.AccountKind);
        SessionAccountBadgeBrush = session.AccountKind switch
        {
            BrokerAccountKind.Paper => StateAccent,
            BrokerAccountKind.Real => StateWarning,
            _ => StateMuted
        };
        // This protected preference may be changed only when the connected account is real.
        RealAccountApiWritesEnabled = session.RealAccountApiWritesEnabled && session.ApiWriteRequestsAllowed;
        CanChangeRealAccountApiWrites = session.AccountKind == BrokerAccountKind.Real
            && session.CapturePause is null;

        TradingPermissionEnabled = session.ApiWriteRequestsAllowed;
        // Raises the notification even when the value did not change, so bound controls read it
        // again.
        OnPropertyChanged(nameof(TradingPermissionEnabled));
        IsCheckingTradingPermission = session.ApiWriteAccessCheck == ApiWriteAccessCheck.Checking;
        // The toggle can be used only when connected, not paused for recording, on a paper or real
        // account, and with no check in progress or reported unavailable.
        CanChangeTradingPermission = session.State == BrokerConnectionState.Connected
            && session.CapturePause is null
            && session.AccountKind is BrokerAccountKind.Paper or BrokerAccountKind.Real
            && session.ApiWriteAccessCheck is not ApiWriteAccessCheck.Checking and
                not ApiWriteAccessCheck.Unavailable and not ApiWriteAccessCheck.RequestCorrelationUnavailable;
        TradingPermissionStateText = IsCheckingTradingPermission
            ? "Checking TWS…"
            : session.ApiWriteAccessCheck == ApiWriteAccessCheck.Unavailable
                ? "Blocked by TWS"
                : TradingPermissionEnabled ? "On" : "Off";
        TradingPermissionStateBrush = TradingPermissionEnabled || IsCheckingTradingPermission
            ? StateAccent
            : session.ApiWriteAccessCheck is ApiWriteAccessCheck.Unavailable or ApiWriteAccessCheck.RequestCorrelationUnavailable
                ? StateWarning
                : StateMuted;
        // Precedence, highest first: a stored refusal, the session's own access message, the
        // recording pause, and then text chosen by account kind and whether trading is enabled.
        ApiWritePermissionText = !string.IsNullOrEmpty(_permissionFailure)
            ? _permissionFailure
            : !string.IsNullOrEmpty(session.ApiWriteAccessMessage)
                ? session.ApiWriteAccessMessage
                : session.CapturePause is not null
                    ? "Recording is paused. Resolve it before enabling trading."
                    : session.AccountKind switch
                    {
                        BrokerAccountKind.Real => TradingPermissionEnabled
                            ? "Real trading enabled for this connection."
                            : "Real trading is off. Enable it to check TWS API access.",
                        BrokerAccountKind.Paper => TradingPermissionEnabled
                            ? "Simulated trading is enabled."
                            : "Simulated trading is off.",
                        _ => "Connect to an identified account to enable trading."
                    };
        SessionText = FormatSessionState(session);
        SessionStatusMessage = string.IsNullOrWhiteSpace(session.StatusMessage)
            ? SessionText
            : FormatSessionStatusMessage(session);
        SessionServerVersionText = session.ServerVersion?.ToString() ?? "-";
        SessionServerTimeText = formattedServerTime;
        SessionAccountsText = string.IsNullOrWhiteSpace(session.ManagedAccounts) ? "-" : session.ManagedAccounts;
        SessionNextOrderIdText = session.NextValidOrderId?.ToString() ?? "-";
        // The snapshot's client id is hidden while disconnected, when it would not describe a live
        // connection.
        SessionClientIdText = session.State == BrokerConnectionState.Disconnected
            ? "-"
            : session.ClientId.ToString();
        // Runs last, after the snapshot has been stored and displayed.
        AdoptAcceptedAutomaticClientId(session);
    }

    private void AdoptAcceptedAutomaticClientId(BrokerSessionSnapshot session)
    {
        // Nothing is pending unless TryCreateOptions recorded an automatic request. Non-connected
        // snapshots leave the request pending.
        if (session.State != BrokerConnectionState.Connected || _requestedAutomaticClientId is not { } requested)
        {
            return;
        }
        // The request is used up by the first Connected snapshot, whether or not its id is
        // adopted.
        _requestedAutomaticClientId = null;
        // Adoption happens only if the broker used a different id, IsAutomatic accepts that id,
        // and LocalClientId has not changed since the request. Example: request 5 with
        // LocalClientId 5, and a session reporting 9 that IsAutomatic accepts, sets LocalClientId
        // to 9.
        if (session.ClientId == requested || !BrokerClientIds.IsAutomatic(session.ClientId)
            || requested != LocalClientId)
        {
            return;
        }
        LocalClientId = session.ClientId;
        // Profiles with an override do not use LocalClientId, so only an automatic selection needs
        // its displayed fields refreshed.
        if (SelectedServerProfile is { } profile && !_clientIdOverrides.ContainsKey(profile.Id))
        {
            ApplyProfile(profile);
        }
    }

    private string AutomaticClientIdPlaceholder() => $"Auto ({LocalClientId})";

    public void ApplyCatalog(IReadOnlyList<BrokerConnectionProfile> profiles)
    {
        // With nothing selected, the profile id from the last loaded options is tried, and the
        // host, port and client id match below is the last fallback.
        var selectedProfileId = SelectedServerProfile?.Id ?? _lastLocalOptions.ProfileId;
        ServerProfiles.Clear();
        foreach (var profile in profiles)
        {
            // Unlike ReplaceProfiles, this keeps profiles whose names repeat. The override map is
            // left as it is.
            ServerProfiles.Add(NormalizeProfile(profile));
        }
        SelectedServerProfile = selectedProfileId is { } id
            ? ServerProfiles.FirstOrDefault(profile => profile.Id == id)
            : null;
        // Runs only if the Id lookup found nothing. If nothing matches either, the selection stays
        // null.
        SelectedServerProfile ??= ServerProfiles.FirstOrDefault(
            profile => profile.Host.Equals(_lastLocalOptions.Host, StringComparison.OrdinalIgnoreCase)
                && profile.Port == _lastLocalOptions.Port
                && profile.ClientId == _lastLocalOptions.ClientId);
    }

    private void ApplyProfile(BrokerConnectionProfile profile)
    {
        // The change hook can pass null, for example after ApplyCatalog finds no match.
        if (profile is null)
        {
            return;
        }
        var effectiveClientId = EffectiveClientId(profile);
        // Keeps the CreateOptions fallback in step with the profile shown last.
        _lastLocalOptions = profile.ToOptions(AutoConnect) with { ClientId = effectiveClientId };
        Host = profile.Host;
        PortText = profile.Port.ToString();
        ClientIdText = effectiveClientId.ToString();
    }

    private BrokerConnectionProfile? ResolveProfile(BrokerSessionOptions options)
    {
        // When a ProfileId is given, only the Id lookup is done. A miss returns null and never
        // falls back to matching the connection.
        if (options.ProfileId is { } id)
        {
            return ServerProfiles.FirstOrDefault(profile => profile.Id == id);
        }
        var normalizedOptions = NormalizeConnection(options);
        // Matches on the profile's stored ClientId, not the effective one, with host compared
        // regardless of case.
        var profile = ServerProfiles.FirstOrDefault(profile =>
            profile.Host.Equals(normalizedOptions.Host, StringComparison.OrdinalIgnoreCase)
            && profile.Port == normalizedOptions.Port
            && profile.ClientId == normalizedOptions.ClientId);
        if (profile is not null)
        {
            return profile;
        }

        // Options that match no profile become a new profile, added to the list so that they can
        // still be selected.
        var customProfile = new BrokerConnectionProfile
        {
            Name = "Saved Connection",
            Host = normalizedOptions.Host,
            Port = normalizedOptions.Port,
            ClientId = normalizedOptions.ClientId
        }.WithStableId();
        ServerProfiles.Add(customProfile);
        return customProfile;
    }

    private void ReplaceProfiles(IReadOnlyList<BrokerConnectionProfile>? profiles)
    {
        // Null keeps the current list untouched.
        if (profiles is null)
        {
            return;
        }
        ServerProfiles.Clear();
        foreach (var profile in profiles
                     .Select(NormalizeProfile)
                     .DistinctBy(profile => profile.Name, StringComparer.OrdinalIgnoreCase))
        {
            ServerProfiles.Add(profile);
        }
    }

    private bool TryBuildProfileFromEditor(out BrokerConnectionProfile profile, out int? typedClientId, out string errorText)
    {
        typedClientId = null;
        var name = ConnectionEditorNameText.Trim();
        var hostText = ConnectionEditorHostText.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            profile = new BrokerConnectionProfile();
            errorText = "Connection name is required.";
            return false;
        }

        // Longer names are rejected with localized text. The other messages here are fixed
        // strings.
        if (name.Length > 120)
        {
            profile = new BrokerConnectionProfile();
            errorText = Loc.Text("ConnectionCatalog_NameTooLong");
            return false;
        }

        if (string.IsNullOrWhiteSpace(hostText))
        {
            profile = new BrokerConnectionProfile();
            errorText = "Host is required.";
            return false;
        }
        if (!IsValidBrokerHost(hostText))
        {
            profile = new BrokerConnectionProfile();
            errorText = "Host must be localhost or a complete IPv4/IPv6 address.";
            return false;
        }

        // The valid range is 1 to 65535. Anything else, including text that does not parse, is
        // rejected.
        if (!int.TryParse(ConnectionEditorPortText, out var port) || port is < 1 or > 65535)
        {
            profile = new BrokerConnectionProfile();
            errorText = "Port must be a positive number.";
            return false;
        }

        var clientIdText = ConnectionEditorClientIdText.Trim();
        // An empty field yields a null override, which means automatic. A zero, a negative number
        // or text that does not parse is an error.
        if (clientIdText.Length > 0)
        {
            if (!int.TryParse(clientIdText, out var clientId) || clientId <= 0)
            {
                profile = new BrokerConnectionProfile();
                errorText = "Client ID must be a positive number, or empty for automatic.";
                return false;
            }
            typedClientId = clientId;
        }
        else
        {
            typedClientId = null;
        }

        var originalProfile = editingProfile is null
            ? null
            : ServerProfiles.FirstOrDefault(candidate => candidate.Id == editingProfile.Id);
        // For each field left as the editor opened it, the value comes from the list's current
        // copy of the profile with that Id. Host is compared regardless of case, so changing only
        // its case is discarded.
        if (originalProfile is not null && editingProfile is not null)
        {
            if (name == editingProfile.Name)
            {
                name = originalProfile.Name;
            }
            if (hostText.Equals(editingProfile.Host, StringComparison.OrdinalIgnoreCase))
            {
                hostText = originalProfile.Host;
            }
            if (port == editingProfile.Port)
            {
                port = originalProfile.Port;
            }
        }
        // The typed client id is not stored on the profile. ClientId keeps the existing profile's
        // value, or 1 for a new profile, and the typed value goes to the override map.
        profile = new BrokerConnectionProfile
        {
            Id = editingProfile?.Id ?? Guid.NewGuid(),
            Name = name,
            Host = hostText,
            Port = port,
            ClientId = originalProfile?.ClientId ?? editingProfile?.ClientId ?? 1
        };
        errorText = string.Empty;
        return true;
    }

    public static bool IsValidBrokerHost(string value)
    {
        var host = value.Trim();
        // && binds tighter than ||, so IPv6 is accepted only when the text contains a colon and
        // parses as an InterNetworkV6 address.
        return host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
            || IsStrictIpv4Address(host)
            || host.Contains(':', StringComparison.Ordinal)
            && IPAddress.TryParse(host, out var address)
            && address.AddressFamily == AddressFamily.InterNetworkV6;
    }

    private static bool IsStrictIpv4Address(string value)
    {
        var parts = value.Split('.');
        if (parts.Length != 4)
        {
            return false;
        }
        foreach (var part in parts)
        {
            // Each of the four parts must be non-empty digits within 0 to 255. Three parts, an
            // empty part between two dots, or a part of 256 fail, while a leading zero is allowed.
            if (part.Length == 0 || part.Any(character => !char.IsDigit(character))
                || !int.TryParse(part, out var octet) || octet is < 0 or > 255)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A blank host, a non-positive port or a non-positive client id is replaced with the same
    /// defaults as a new profile before matching.
    /// </summary>
    private static BrokerSessionOptions NormalizeConnection(BrokerSessionOptions options) => new()
    {
        ProfileId = options.ProfileId,
        Host = string.IsNullOrWhiteSpace(options.Host) ? "127.0.0.1" : options.Host.Trim(),
        Port = options.Port > 0 ? options.Port : 7496,
        ClientId = options.ClientId > 0 ? options.ClientId : 1,
        UseDelayedData = options.UseDelayedData,
        AutoConnect = options.AutoConnect
    };

    /// <summary>
    /// Builds a new profile with a stable Id, a trimmed name and host, and defaults in place of
    /// blank or non-positive values.
    /// </summary>
    private static BrokerConnectionProfile NormalizeProfile(BrokerConnectionProfile profile) => new()
    {
        Id = profile.WithStableId().Id,
        Name = string.IsNullOrWhiteSpace(profile.Name) ? "Connection" : profile.Name.Trim(),
        Host = string.IsNullOrWhiteSpace(profile.Host) ? "127.0.0.1" : profile.Host.Trim(),
        Port = profile.Port > 0 ? profile.Port : 7496,
        ClientId = profile.ClientId > 0 ? profile.ClientId : 1
    };

    /// <summary>
    /// Example: Reconnecting with attempt 3 shows "Reconnecting #3". Other states show the enum
    /// name.
    /// </summary>
    private static string FormatSessionState(BrokerSessionSnapshot session)
        => session.State == BrokerConnectionState.Reconnecting && session.ReconnectAttempt > 0
            ? $"Reconnecting #{session.ReconnectAttempt}"
            : session.State.ToString();

    /// <summary>
    /// Example: with attempt 3, the text " Attempt 3." is appended unless the message already
    /// contains "attempt 3" in any case.
    /// </summary>
    private static string FormatSessionStatusMessage(BrokerSessionSnapshot session)
        => session.State == BrokerConnectionState.Reconnecting && session.ReconnectAttempt > 0
            && !session.StatusMessage.Contains($"attempt {session.ReconnectAttempt}", StringComparison.OrdinalIgnoreCase)
            ? $"{session.StatusMessage} Attempt {session.ReconnectAttempt}."
            : session.StatusMessage;

    /// <summary>
    /// Runs on every change to the selection, including ones made from the UI, so picking a profile
    /// rewrites the editable fields and the fallback options.
    /// </summary>
    partial void OnSelectedServerProfileChanged(BrokerConnectionProfile value) => ApplyProfile(value);
}
