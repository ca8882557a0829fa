/*
 * Runs the access-check and activation screen, walking the user through browser-based code pairing
 * and subscription management and reporting the result. Every user action starts an operation
 * through StartOperation, which cancels the previous one and creates a new cancellation source.
 * Async results reach the UI only when IsCurrent confirms that source is still active and the
 * panel has not been stopped. Present maps each gate snapshot onto headings, buttons and
 * visibility, remembers it for support reports, and raises AccessGranted when access is allowed.
 * ShowFailure is the fallback screen when there is no usable snapshot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using TALRIVO.Application.Commercial;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop.Commercial;

internal partial class ActivationPanel : UserControl
{
    /// <summary>
    /// Start, OnPrimaryClick and ShowFailure check this for null. Without a gate, the primary
    /// button asks the host to retry bootstrapping instead of contacting the gate.
    /// </summary>
    private readonly CommercialAccessGate _gate;
    private readonly InstallationRegistration _registration;
    private readonly IExternalUriLauncher _uriLauncher;
    /// <summary>
    /// A non-null value makes Start show a failure at once instead of running the access check.
    /// </summary>
    private readonly string? _configurationError;
    /// <summary>
    /// Source of the single active operation. StartOperation replaces it, and CancelOperation
    /// cancels and clears it. Async continuations compare their own source against it to learn
    /// whether they are stale.
    /// </summary>
    private CancellationTokenSource? _operationCancellation;
    /// <summary>
    /// Only Stop sets this. Once it is true, IsCurrent returns false, and ShowFailure and the copy
    /// handler stop changing the UI.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// OnPrimaryClick switches on this to choose the primary action. Present sets it, and
    /// ShowFailure resets it to None so the button becomes a plain retry.
    /// </summary>
    private CommercialResolution _resolution = CommercialResolution.None;

    public ActivationPanel(
        CommercialAccessGate gate,
        InstallationRegistration registration,
        IExternalUriLauncher uriLauncher,
        string? configurationError)
    {
        _gate = gate;
        _registration = registration;
        _uriLauncher = uriLauncher;
        _configurationError = configurationError;
        InitializeComponent();
        VersionText.Text = registration.MachineName + " · IB Desk " + registration.AppVersion;
        // Before any snapshot exists, a null snapshot binds the unverified account wording.
        BindAccount(null);
    }

    public event Action<EntitlementAccessDecision, string>? AccessGranted;

    public event Action? RetryBootstrapRequested;

    public event Action<bool>? AttentionChanged;

    public bool NeedsAttention { get; private set; }

    public void Stop()
    {
        // This is set before cancelling, so any continuation woken by the cancellation already
        // sees the panel as closed.
        _closed = true;
        CancelOperation();
    }

    /// <summary>
    /// Handlers should be attached before calling this, because the first Present can raise
    /// AccessGranted.
    /// </summary>
    public async void Start()
    {
        if (_configurationError is not null || _gate is null)
        {
            ShowFailure(_configurationError ?? "Secure commercial access is unavailable.");
            return;
        }

        await InitializeGateAsync();
    }

    private async Task InitializeGateAsync()
    {
        // Starting a check cancels any pairing or subscription polling that is still running.
        var operation = StartOperation("Checking your IB Desk access…");
        try
        {
            var snapshot = await _gate.InitializeAsync(_registration, operation.Token);
            // Skips Present if Stop or a newer operation took over during the await.
            if (IsCurrent(operation))
            {
                Present(snapshot);
            }
        }
        catch (OperationCanceledException)
        {
            // The operation was cancelled because the panel stopped or restarted.
        }
    }

    /// <summary>
    /// The action depends on the _resolution left by the last Present or ShowFailure.
    /// </summary>
    private async void OnPrimaryClick(object? sender, RoutedEventArgs e)
    {
        if (_gate is null)
        {
            RetryBootstrapRequested?.Invoke();
            return;
        }
        switch (_resolution)
        {
            case CommercialResolution.CreateCode:
            case CommercialResolution.ReplaceLink:
                await ActivateAsync();
                break;
            case CommercialResolution.ManageSubscription:
                await ManageAccountAsync();
                break;
            case CommercialResolution.ContactSupport:
                OpenSupport();
                break;
            // None and any unlisted resolution simply rerun the access check.
            default:
                await InitializeGateAsync();
                break;
        }
    }

    private async void OnCheckClick(object? sender, RoutedEventArgs e)
    {
        await InitializeGateAsync();
    }

    private async Task ActivateAsync()
    {
        var operation = StartOperation("Creating a secure activation code…");
        // The token is taken once, so beginning, launching and polling are all cancelled together
        // by Cancel or Stop.
        var token = operation.Token;
        try
        {
            var begin = await _gate.BeginPairingAsync(token);
            if (!IsCurrent(operation))
            {
                return;
            }

            // The user code and link are shown before the browser opens, so they stay available if
            // launching fails.
            Present(begin);
            // Without pairing details there is nothing to open or poll, and the snapshot is
            // already on screen.
            if (begin.Pairing is null)
            {
                return;
            }

            var activationUri = begin.Pairing.VerificationUri;
            // For example, with French resolved and path /activate, only the path becomes
            // /fr/activate while host and query stay the same. Other paths and languages are left
            // unchanged.
            if (LocalizationService.Current.ResolvedLanguage == "fr" &&
                activationUri.AbsolutePath == "/activate")
            {
                var frenchUriBuilder = new UriBuilder(activationUri) { Path = "/fr/activate" };
                activationUri = frenchUriBuilder.Uri;
            }
            _uriLauncher.Open(activationUri);
            var resolved = await _gate.PollPairingUntilResolvedAsync(token);
            if (IsCurrent(operation))
            {
                Present(resolved);
            }
        }
        catch (OperationCanceledException)
        {
            // The user cancelled or the panel stopped; newer UI state owns the surface.
        }
        catch (Exception)
        {
            if (IsCurrent(operation))
            {
                // keepCode leaves the code panel visible so the user can copy the link shown
                // there.
                ShowFailure(
                    "The activation page could not be opened. Copy the activation link below into your browser, then check access again.",
                    keepCode: true);
            }
        }
    }

    private async Task ManageAccountAsync()
    {
        var operation = StartOperation(
            "Manage your subscription on the website. IB Desk will check access automatically.");
        var token = operation.Token;
        try
        {
            _uriLauncher.Open(WebsiteUri("/account"));
            // Polls every 5 seconds for up to 10 minutes, roughly 120 checks. The delay comes
            // first, so the first check runs 5 seconds after the browser opens.
            var deadline = DateTimeOffset.UtcNow.AddMinutes(10);
            while (DateTimeOffset.UtcNow < deadline)
            {
                await Task.Delay(TimeSpan.FromSeconds(5), token);
                var snapshot = await _gate.InitializeAsync(_registration, token);
                if (!IsCurrent(operation))
                {
                    return;
                }
                // Stops as soon as access is allowed or the gate no longer asks for subscription
                // management. Otherwise the waiting message stays.
                if (snapshot.State == CommercialGateState.AccessAllowed ||
                    snapshot.Resolution != CommercialResolution.ManageSubscription)
                {
                    Present(snapshot);
                    return;
                }
            }
            if (IsCurrent(operation))
            {
                // When the deadline passes, the gate's current snapshot is shown so the panel
                // leaves its busy state.
                Present(_gate.Snapshot);
            }
        }
        catch (OperationCanceledException)
        {
            // The user cancelled or the panel stopped; newer UI state owns the surface.
        }
        catch (Exception)
        {
            if (IsCurrent(operation))
            {
                ShowFailure("The account page could not be opened. Open vendor.example/account in your browser, then check access again.");
            }
        }
    }

    private void Present(CommercialGateSnapshot snapshot)
    {
        // Kept so that ShowFailure and the copy button can build a support report later.
        _presented = snapshot;
        BindAccount(snapshot);
        _resolution = snapshot.Resolution;
        Loc.BindDisplay(StatusText, TextBlock.TextProperty, snapshot.Message);
        // A PairingPending state always shows the waiting heading, whatever the resolution is.
        var heading = snapshot.State == CommercialGateState.PairingPending
            ? "Activation_Waiting"
            : snapshot.Resolution switch
            {
                CommercialResolution.CreateCode => "Activation_Unfinished",
                CommercialResolution.ReplaceLink => "Activation_Removed",
                CommercialResolution.ManageSubscription => "Activation_Subscription",
                CommercialResolution.ContactSupport => "Activation_AccessRestricted",
                _ => "Activation_CheckFailed",
            };
        Loc.Bind(HeadingText, TextBlock.TextProperty, heading);
        // Unlisted resolutions get the retry label, which matches the default branch in
        // OnPrimaryClick that reruns the check.
        var primary = snapshot.Resolution switch
        {
            CommercialResolution.CreateCode => "Activation_FinishOnSite",
            CommercialResolution.ReplaceLink => "Activation_LinkAgain",
            CommercialResolution.ManageSubscription => "Activation_ManageSubscription",
            CommercialResolution.ContactSupport => "Activation_OpenSupport",
            _ => "Shell_Retry_9f5cd8a",
        };
        Loc.Bind(PrimaryButton, ContentControl.ContentProperty, primary);
        BusyIndicator.IsVisible =
            snapshot.State == CommercialGateState.Checking ||
            snapshot.State == CommercialGateState.PairingPending;
        CodePanel.IsVisible = snapshot.Pairing is not null;
        UserCodeText.Text = snapshot.Pairing?.UserCode ?? string.Empty;
        VerificationLink.Text = snapshot.Pairing?.VerificationUri.ToString() ?? string.Empty;
        CancelButton.IsVisible = snapshot.State == CommercialGateState.PairingPending;
        // The primary button is usable only in states where the user can act (ActivationRequired or
        // Failed). In Checking, PairingPending and AccessAllowed it stays disabled.
        PrimaryButton.IsEnabled =
            snapshot.State == CommercialGateState.ActivationRequired ||
            snapshot.State == CommercialGateState.Failed;
        // The Check button appears only when the primary button is usable and has a specific
        // action. With None, the primary button is already the retry.
        CheckButton.IsVisible = PrimaryButton.IsEnabled && snapshot.Resolution != CommercialResolution.None;
        SupportDetails.IsVisible = snapshot.State == CommercialGateState.Failed;
        // The report is rebuilt after StatusText is bound, because it includes the status text.
        SupportReportText.Text = BuildSupportReport(snapshot);
        // Resets the label left by an earlier copied or copy-manually result.
        Loc.Bind(CopySupportButton, ContentControl.ContentProperty, "Activation_CopySupport");
        // Attention is raised in every state except Checking and AccessAllowed, including
        // PairingPending.
        SetAttention(
            snapshot.State != CommercialGateState.Checking &&
            snapshot.State != CommercialGateState.AccessAllowed);

        // Both the state and the decision's IsAllowed must hold; an AccessAllowed snapshot without
        // an allowed decision raises nothing.
        if (snapshot.State == CommercialGateState.AccessAllowed &&
            snapshot.Access is { IsAllowed: true } access)
        {
            AccessGranted?.Invoke(access, snapshot.Message);
        }
    }

    private void BindAccount(CommercialGateSnapshot? snapshot)
    {
        // An email takes precedence. Otherwise AccountContextKnown separates a known missing
        // account from an unverified one, and a null snapshot counts as unverified.
        if (snapshot?.AccountEmail is { } email)
        {
            Loc.Bind(AccountText, TextBlock.TextProperty, "Activation_Account", email);
            return;
        }

        Loc.Bind(
            AccountText,
            TextBlock.TextProperty,
            snapshot?.AccountContextKnown == true
                ? "Activation_NoAccount"
                : "Activation_AccountUnverified");
    }

    /// <summary>
    /// One line per fact, joined with the platform newline; absent values show as a dash. For
    /// example, a null HttpStatus gives "HTTP: —". The category falls back from FailureKind to
    /// State.
    /// </summary>
    private string BuildSupportReport(CommercialGateSnapshot? snapshot)
    {
        var newLine = Environment.NewLine;
        return string.Join(
            newLine,
            "IB Desk " + _registration.AppVersion,
            Loc.Text("Activation_ReportComputer") + ": " + _registration.MachineName,
            $"{Loc.Text("Activation_ReportSystem")}: {_registration.Platform} {_registration.Architecture} · {_registration.OsVersion}",
            snapshot?.AccountEmail is { } email
                ? Loc.Format("Activation_Account", email)
                : Loc.Text(
                    snapshot?.AccountContextKnown == true
                        ? "Activation_NoAccount"
                        : "Activation_AccountUnverified"),
            Loc.Text("Activation_ReportStep") + ": " + Loc.Text(
                "Shell_Secure_access_check_66e8796"),
            Loc.Text("Activation_ReportStatus") + ": " + StatusText.Text,
            "HTTP: " + (snapshot?.HttpStatus?.ToString() ?? "—"),
            Loc.Text("Activation_ReportCategory") + ": " + (snapshot?.FailureKind?.ToString() ?? snapshot?.State.ToString() ?? "—"),
            Loc.Text("Activation_ReportProblem") + ": " + (snapshot?.ProblemType ?? "—"),
            Loc.Text("Activation_ReportReference") + ": " + (snapshot?.CorrelationId ?? "—"));
    }

    private async void OnCopySupportClick(object? sender, RoutedEventArgs e)
    {
        // Rebuilt first so the copied text matches the current status line.
        SupportReportText.Text = BuildSupportReport(_presented);
        try
        {
            // A missing clipboard throws so it follows the same manual-copy path as a failed
            // clipboard write.
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard
                ?? throw new InvalidOperationException("Clipboard unavailable");
            await clipboard.SetTextAsync(SupportReportText.Text);
            if (!_closed)
            {
                Loc.Bind(CopySupportButton, ContentControl.ContentProperty, "Activation_SupportCopied");
            }
        }
        catch (Exception)
        {
            if (!_closed)
            {
                // Expands the details and selects the report so the user can copy it by hand.
                SupportDetails.IsExpanded = true;
                SupportReportText.SelectAll();
                Loc.Bind(CopySupportButton, ContentControl.ContentProperty, "Activation_CopyManually");
            }
        }
    }

    private void OnAccountClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            _uriLauncher.Open(WebsiteUri("/account"));
        }
        catch (Exception)
        {
            // Only the status line changes; the heading, buttons and resolution stay as they were.
            Loc.BindDisplay(
                StatusText,
                TextBlock.TextProperty,
                "The account page could not be opened. Open vendor.example/account in your browser, then check access again.");
        }
    }

    private CancellationTokenSource StartOperation(string message)
    {
        // The previous operation is cancelled first, so its continuations fail IsCurrent and
        // cannot overwrite this one.
        CancelOperation();
        _operationCancellation = new CancellationTokenSource();
        Loc.BindDisplay(StatusText, TextBlock.TextProperty, message);
        BusyIndicator.IsVisible = true;
        PrimaryButton.IsEnabled = false;
        CheckButton.IsVisible = false;
        SupportDetails.IsVisible = false;
        // Cancel is offered during every operation; Present and ShowFailure later set its final
        // visibility.
        CancelButton.IsVisible = true;
        return _operationCancellation;
    }

    private bool IsCurrent(CancellationTokenSource operation)
    {
        // Each operation owns a distinct source, so an older one never matches once StartOperation
        // or CancelOperation has replaced or cleared the field.
        return !_closed && ReferenceEquals(operation, _operationCancellation);
    }

    internal void ShowStartupFailure(string message)
    {
        ShowFailure("The desk could not load its settings: " + message);
    }

    private void ShowFailure(string message, bool keepCode = false)
    {
        // After Stop, failures are not shown.
        if (_closed)
        {
            return;
        }
        _resolution = CommercialResolution.None;
        BusyIndicator.IsVisible = false;
        CancelButton.IsVisible = false;
        // Checking needs a gate; without one, the primary retry raises RetryBootstrapRequested
        // instead.
        CheckButton.IsVisible = _gate is not null;
        Loc.Bind(HeadingText, TextBlock.TextProperty, "Activation_CheckFailed");
        Loc.Bind(PrimaryButton, ContentControl.ContentProperty, "Shell_Retry_9f5cd8a");
        PrimaryButton.IsEnabled = true;
        Loc.BindDisplay(StatusText, TextBlock.TextProperty, message);
        if (!keepCode)
        {
            CodePanel.IsVisible = false;
        }
        SupportDetails.IsVisible = true;
        // Uses the last presented snapshot. If there is none, the snapshot fields appear as
        // dashes.
        SupportReportText.Text = BuildSupportReport(_presented);
        SetAttention(true);
    }

    private CommercialGateSnapshot? _presented;

    private void SetAttention(bool value)
    {
        // AttentionChanged fires only when the value actually flips.
        if (NeedsAttention == value)
        {
            return;
        }

        NeedsAttention = value;
        AttentionChanged?.Invoke(value);
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        // Cancelling first makes the running operation stale, so its results cannot replace the
        // cancelled state shown below.
        CancelOperation();
        if (_gate is not null)
        {
            // The cancelled state is shown as Failed with no resolution. This
            // enables the primary button as a plain Retry, which runs a fresh InitializeGateAsync.
            Present(_gate.Snapshot with
            {
                State = CommercialGateState.Failed,
                Pairing = null,
                Resolution = CommercialResolution.None,
                Message = "The access check was cancelled. Retry when you are ready.",
            });
        }
    }

    private void OnSupportClick(object? sender, RoutedEventArgs e)
    {
        OpenSupport();
    }

    private void OpenSupport()
    {
        try
        {
            _uriLauncher.Open(WebsiteUri("/support"));
        }
        catch (Exception)
        {
            Loc.BindDisplay(
                StatusText,
                TextBlock.TextProperty,
                "Open https://vendor.example/support in your browser.");
        }
    }

    private static Uri WebsiteUri(string path)
    {
        // For example, French with "/account" gives the site root plus "/fr/account"; any other
        // language gives "/account".
        var language = LocalizationService.Current.ResolvedLanguage == "fr"
            ? "/fr"
            : string.Empty;
        return new Uri("https://vendor.example" + language + path);
    }

    private void CancelOperation()
    {
        // Cancel comes before Dispose, and clearing the field makes IsCurrent false for every
        // older operation.
        _operationCancellation?.Cancel();
        _operationCancellation?.Dispose();
        _operationCancellation = null;
    }
}
