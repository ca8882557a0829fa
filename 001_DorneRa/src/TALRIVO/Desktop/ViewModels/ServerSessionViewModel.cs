/*
 * Keeps a list of broker connection profiles, a selected profile and the text shown for the live
 * broker session, with an editor for adding or changing profiles. Selecting a profile copies its
 * host, port and client ID into the bound text fields through the generated change hook.
 * ApplyOptions swaps in a stored profile list, then selects the profile matching the stored host,
 * port and client ID, appending one if none matches. The editor methods share editingProfile: an
 * Open method fills the editor, and Save or Cancel closes it and clears that field. ApplySession
 * turns a session snapshot into display strings, using "-" for missing values.
 */
using System.Collections.ObjectModel;
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TALRIVO.Desktop.ViewModels;

public sealed partial class ServerSessionViewModel : ObservableObject
{
    /// <summary>
    /// Null while the editor creates a new profile; otherwise the list entry being edited, which
    /// SaveProfileEditor finds again by reference and replaces.
    /// </summary>
    private BrokerConnectionProfile? editingProfile;

    [ObservableProperty]
    private BrokerConnectionProfile? selectedServerProfile;

    [ObservableProperty]
    private string host = "127.0.0.1";

    [ObservableProperty]
    private string portText = "7496";

    [ObservableProperty]
    private string clientIdText = "1";

    [ObservableProperty]
    private bool useDelayedData;

    [ObservableProperty]
    private bool autoConnect;

    [ObservableProperty]
    private bool isConnectionEditorOpen;

    [ObservableProperty]
    private string sessionText = "Disconnected";

    [ObservableProperty]
    private string sessionStatusMessage = "Disconnected";

    [ObservableProperty]
    private string sessionServerVersionText = "-";

    [ObservableProperty]
    private string sessionServerTimeText = "-";

    [ObservableProperty]
    private string sessionAccountsText = "-";

    [ObservableProperty]
    private string sessionNextOrderIdText = "-";

    [ObservableProperty]
    private string connectionEditorTitle = "Connection";

    [ObservableProperty]
    private string connectionEditorNameText = string.Empty;

    [ObservableProperty]
    private string connectionEditorHostText = string.Empty;

    [ObservableProperty]
    private string connectionEditorPortText = string.Empty;

    [ObservableProperty]
    private string connectionEditorClientIdText = string.Empty;

    [ObservableProperty]
    private string connectionEditorErrorText = string.Empty;

    public ServerSessionViewModel()
    {
        ServerProfiles = new ObservableCollection<BrokerConnectionProfile>(
            BrokerConnectionProfile.CreateDefaults());
        // Writing the field bypasses the generated setter, so the change hook does not run and
        // ApplyProfile has to be called here.
        selectedServerProfile = ServerProfiles[0];
        ApplyProfile(selectedServerProfile);
    }

    public ObservableCollection<BrokerConnectionProfile> ServerProfiles { get; }

    public void ApplyOptions(BrokerSessionOptions options, IReadOnlyList<BrokerConnectionProfile>? profiles = null)
    {
        // The list is replaced before the profile is resolved so that the match searches the
        // incoming profiles; a null or empty list leaves the current profiles in place.
        ReplaceProfiles(profiles);
        UseDelayedData = options.UseDelayedData;
        AutoConnect = options.AutoConnect;
        // The generated setter runs ApplyProfile only when the value actually changes.
        SelectedServerProfile = ResolveProfile(options);
    }

    public BrokerSessionOptions CreateOptions()
    {
        // Falls back to the first listed profile, then to the first default, so a result is
        // produced even when nothing is selected.
        BrokerConnectionProfile profile = SelectedServerProfile
            ?? ServerProfiles.FirstOrDefault()
            ?? BrokerConnectionProfile.CreateDefaults()[0];

        // Host, port and client ID come from the profile, not from the Host, PortText and
        // ClientIdText fields; the with expression copies the options and sets only the
        // delayed-data flag.
        return profile.ToOptions(AutoConnect) with { UseDelayedData = UseDelayedData };
    }

    public bool TryCreateOptions(out BrokerSessionOptions options, out string errorText)
    {
        options = CreateOptions();

        // Only the host is checked here; port and client ID are taken from the profile as they
        // are.
        if (!IsValidBrokerHost(options.Host))
        {
            errorText = $"Invalid host for connection '{SelectedServerProfile?.Name ?? "Connection"}'. "
                + "Use localhost or a complete IPv4/IPv6 address.";
            return false;
        }

        errorText = string.Empty;
        return true;
    }

    public IReadOnlyList<BrokerConnectionProfile> SnapshotProfiles()
    {
        // Copies the list, so later adds and removes do not change the snapshot, though the
        // profile objects themselves are shared.
        return ServerProfiles.ToList();
    }

    public void OpenNewProfileEditor()
    {
        editingProfile = null;
        ConnectionEditorTitle = "New connection";
        ConnectionEditorNameText = string.Empty;
        ConnectionEditorHostText = "127.0.0.1";
        ConnectionEditorPortText = "7496";
        ConnectionEditorClientIdText = "1";
        ConnectionEditorErrorText = string.Empty;
        IsConnectionEditorOpen = true;
    }

    public void OpenEditProfileEditor()
    {
        if (SelectedServerProfile is null)
        {
            return;
        }

        // Keeping the reference lets the duplicate-name check skip this entry, so saving under its
        // own name, even with different case, is allowed.
        editingProfile = SelectedServerProfile;
        ConnectionEditorTitle = $"Edit {SelectedServerProfile.Name}";
        ConnectionEditorNameText = SelectedServerProfile.Name;
        ConnectionEditorHostText = SelectedServerProfile.Host;
        ConnectionEditorPortText = SelectedServerProfile.Port.ToString();
        ConnectionEditorClientIdText = SelectedServerProfile.ClientId.ToString();
        ConnectionEditorErrorText = string.Empty;
        IsConnectionEditorOpen = true;
    }

    public bool SaveProfileEditor(out string statusMessage)
    {
        statusMessage = string.Empty;
        if (!TryBuildProfileFromEditor(out BrokerConnectionProfile profile, out string errorText))
        {
            ConnectionEditorErrorText = errorText;
            statusMessage = errorText;
            return false;
        }

        // Names are compared ignoring case. For example, with "Paper" and "Live" listed, editing
        // "Live" and saving it as "paper" is rejected.
        BrokerConnectionProfile? duplicate = ServerProfiles.FirstOrDefault(candidate =>
            !ReferenceEquals(candidate, this.editingProfile)
            && candidate.Name.Equals(profile.Name, StringComparison.OrdinalIgnoreCase));

        if (duplicate is not null)
        {
            ConnectionEditorErrorText = $"Connection name already exists: {duplicate.Name}.";
            statusMessage = ConnectionEditorErrorText;
            return false;
        }

        if (this.editingProfile is null)
        {
            ServerProfiles.Add(profile);
        }
        else
        {
            int index = ServerProfiles.IndexOf(this.editingProfile);
            // The edited entry may no longer be in the list, for instance after ApplyOptions
            // replaced it; the new profile is then appended instead of being lost.
            if (index < 0)
            {
                ServerProfiles.Add(profile);
            }
            else
            {
                ServerProfiles[index] = profile;
            }
        }

        // Selecting the saved instance pushes its values into the bound fields through the change
        // hook.
        SelectedServerProfile = profile;
        IsConnectionEditorOpen = false;
        this.editingProfile = null;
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

        // Keeps at least one profile so that there is always something left to select after a
        // delete.
        if (ServerProfiles.Count <= 1)
        {
            statusMessage = "At least one connection profile is required.";
            return false;
        }

        BrokerConnectionProfile profile = SelectedServerProfile;
        int index = ServerProfiles.IndexOf(profile);
        ServerProfiles.Remove(profile);
        // The clamp selects the entry that moved into the removed slot, or the new last one. For
        // example, deleting index 2 of three profiles leaves two, and Clamp(2, 0, 1) selects index
        // 1.
        SelectedServerProfile = ServerProfiles[Math.Clamp(index, 0, ServerProfiles.Count - 1)];
        statusMessage = $"Connection deleted: {profile.Name}.";
        return true;
    }

    public void ApplySession(BrokerSessionSnapshot session, string formattedServerTime)
    {
        SessionText = FormatSessionState(session);
        // When the snapshot has no message, the status shows the formatted state instead.
        SessionStatusMessage = string.IsNullOrWhiteSpace(session.StatusMessage)
            ? SessionText
            : FormatSessionStatusMessage(session);
        SessionServerVersionText = session.ServerVersion?.ToString() ?? "-";
        SessionServerTimeText = formattedServerTime;
        // The null-forgiving operator is sound here because a null value takes the "-" branch.
        SessionAccountsText = string.IsNullOrWhiteSpace(session.ManagedAccounts)
            ? "-"
            : session.ManagedAccounts!;
        SessionNextOrderIdText = session.NextValidOrderId?.ToString() ?? "-";
    }

    partial void OnSelectedServerProfileChanged(BrokerConnectionProfile? value)
    {
        ApplyProfile(value);
    }

    private void ApplyProfile(BrokerConnectionProfile? profile)
    {
        // A null selection leaves the previous host, port and client ID on screen.
        if (profile is null)
        {
            return;
        }

        Host = profile.Host;
        PortText = profile.Port.ToString();
        ClientIdText = profile.ClientId.ToString();
    }

    private BrokerConnectionProfile? ResolveProfile(BrokerSessionOptions options)
    {
        // Matching ignores the name and compares the normalized host (ignoring case), port and
        // client ID. Options with port 0 are therefore matched against port 7496.
        BrokerSessionOptions normalizedOptions = NormalizeConnection(options);
        BrokerConnectionProfile? existingProfile = ServerProfiles
            .FirstOrDefault(profile =>
                profile.Host.Equals(normalizedOptions.Host, StringComparison.OrdinalIgnoreCase) &&
                profile.Port == normalizedOptions.Port &&
                profile.ClientId == normalizedOptions.ClientId);

        if (existingProfile is not null)
        {
            return existingProfile;
        }

        // The appended profile always uses the same name and is not checked against existing
        // names.
        BrokerConnectionProfile savedProfile = new()
        {
            Name = "Saved Connection",
            Host = normalizedOptions.Host,
            Port = normalizedOptions.Port,
            ClientId = normalizedOptions.ClientId
        };

        ServerProfiles.Add(savedProfile);
        return savedProfile;
    }

    private void ReplaceProfiles(IReadOnlyList<BrokerConnectionProfile>? profiles)
    {
        if (profiles is null || profiles.Count == 0)
        {
            return;
        }

        ServerProfiles.Clear();
        // Profiles are normalized before duplicates are removed, so trimmed and defaulted names
        // are compared and the first occurrence wins. For example, "Paper " and "paper" collapse
        // to "Paper", and all blank names become one "Connection".
        foreach (BrokerConnectionProfile profile in profiles
                     .Select(NormalizeProfile)
                     .DistinctBy(profile => profile.Name, StringComparer.OrdinalIgnoreCase))
        {
            ServerProfiles.Add(profile);
        }

        if (ServerProfiles.Count == 0)
        {
            foreach (BrokerConnectionProfile defaultProfile in BrokerConnectionProfile.CreateDefaults())
            {
                ServerProfiles.Add(defaultProfile);
            }
        }
    }

    private bool TryBuildProfileFromEditor(out BrokerConnectionProfile profile, out string errorText)
    {
        // Only the name and host are trimmed; int.TryParse in its default form already accepts
        // spaces around the port and client ID.
        string name = ConnectionEditorNameText.Trim();
        string host = ConnectionEditorHostText.Trim();

        if (string.IsNullOrWhiteSpace(name))
        {
            profile = new BrokerConnectionProfile();
            errorText = "Connection name is required.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(host))
        {
            profile = new BrokerConnectionProfile();
            errorText = "Host is required.";
            return false;
        }

        if (!IsValidBrokerHost(host))
        {
            profile = new BrokerConnectionProfile();
            errorText = "Host must be localhost or a complete IPv4/IPv6 address.";
            return false;
        }

        // Text that is not a number, that overflows an int, or that is zero or negative is
        // rejected; there is no upper limit on the port.
        if (!int.TryParse(ConnectionEditorPortText, out int port) || port <= 0)
        {
            profile = new BrokerConnectionProfile();
            errorText = "Port must be a positive number.";
            return false;
        }

        if (!int.TryParse(ConnectionEditorClientIdText, out int clientId) || clientId <= 0)
        {
            profile = new BrokerConnectionProfile();
            errorText = "Client ID must be a positive number.";
            return false;
        }

        profile = new BrokerConnectionProfile
        {
            Name = name,
            Host = host,
            Port = port,
            ClientId = clientId
        };
        errorText = string.Empty;
        return true;
    }

    /// <summary>
    /// Accepts only "localhost", a dotted four-part IPv4 address or an IPv6 literal, so other host
    /// names fail. IPv4 goes through the strict check because IPAddress.TryParse also accepts
    /// shortened forms such as "1.2".
    /// </summary>
    public static bool IsValidBrokerHost(string value)
    {
        string host = value.Trim();
        if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            return true;
        if (IsStrictIpv4Address(host))
            return true;
        return host.Contains(':', StringComparison.Ordinal)
            && System.Net.IPAddress.TryParse(host, out System.Net.IPAddress? ip)
            && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
    }

    private static bool IsStrictIpv4Address(string value)
    {
        string[] octets = value.Split('.');
        if (octets.Length != 4)
            return false;
        foreach (string octet in octets)
        {
            if (octet.Length == 0 || octet.Any(character => !char.IsDigit(character)) || !int.TryParse(octet, out int parsed) || parsed > 255)
                return false;
        }
        return true;
    }

    private static BrokerSessionOptions NormalizeConnection(BrokerSessionOptions options)
    {
        return new BrokerSessionOptions
        {
            Host = string.IsNullOrWhiteSpace(options.Host) ? "127.0.0.1" : options.Host.Trim(),
            Port = options.Port > 0 ? options.Port : 7496,
            ClientId = options.ClientId > 0 ? options.ClientId : 1,
            UseDelayedData = options.UseDelayedData,
            AutoConnect = options.AutoConnect
        };
    }

    /// <summary>
    /// Builds a new instance with defaults for blank or non-positive values, so the caller's
    /// objects are not modified.
    /// </summary>
    private static BrokerConnectionProfile NormalizeProfile(BrokerConnectionProfile profile)
    {
        return new BrokerConnectionProfile
        {
            Name = string.IsNullOrWhiteSpace(profile.Name) ? "Connection" : profile.Name.Trim(),
            Host = string.IsNullOrWhiteSpace(profile.Host) ? "127.0.0.1" : profile.Host.Trim(),
            Port = profile.Port > 0 ? profile.Port : 7496,
            ClientId = profile.ClientId > 0 ? profile.ClientId : 1
        };
    }

    private static string FormatSessionState(BrokerSessionSnapshot session)
    {
        // For example, Reconnecting with attempt 3 gives "Reconnecting #3", while attempt 0, or
        // any other state, gives the enum name.
        if (session.State != BrokerConnectionState.Reconnecting || session.ReconnectAttempt <= 0)
        {
            return session.State.ToString();
        }

        return $"Reconnecting #{session.ReconnectAttempt}";
    }

    private static string FormatSessionStatusMessage(BrokerSessionSnapshot session)
    {
        // Adds the attempt number unless the message already mentions it, ignoring case. For
        // example, "Connection lost." at attempt 2 becomes "Connection lost. Attempt 2.".
        if (session.State == BrokerConnectionState.Reconnecting
            && session.ReconnectAttempt > 0
            && !session.StatusMessage.Contains(
                $"attempt {session.ReconnectAttempt}",
                StringComparison.OrdinalIgnoreCase))
        {
            return $"{session.StatusMessage} Attempt {session.ReconnectAttempt}.";
        }

        return session.StatusMessage;
    }
}
