/*
 * Runs a commercial access check when the window opens and shows the gate's snapshot. When sign-in
 * is required, it starts a browser pairing and polls until the pairing resolves. Each operation
 * gets its own cancellation source from StartOperation, which first cancels any earlier one; the
 * Cancel button, closing the window or a new operation ends it. Present maps each snapshot state
 * onto the busy indicator, code panel, buttons and status text. It raises AccessGranted once the
 * gate is Ready with an allowed decision. Without a gate, the primary button raises
 * RetryBootstrapRequested instead, so the owner can rebuild it.
 */
using System;
using TALRIVO.Application.Commercial;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace TALRIVO.Desktop.Commercial;

internal partial class ActivationWindow : Window
{
    private readonly CommercialAccessGate? _gate;
    private readonly InstallationRegistration _registration;
    private readonly IExternalUriLauncher _uriLauncher;
    /// <summary>
    /// When set, OnOpened shows this text as a failure and never calls the gate.
    /// </summary>
    private readonly string? _configurationError;
    /// <summary>
    /// StartOperation replaces this and CancelOperation nulls it, so at most one gate call holds a
    /// live token at a time.
    /// </summary>
    private System.Threading.CancellationTokenSource? _operationCancellation;

    public ActivationWindow(
        CommercialAccessGate? gate,
        InstallationRegistration registration,
        IExternalUriLauncher uriLauncher,
        string? configurationError)
    {
        _gate = gate;
        _registration = registration;
        _uriLauncher = uriLauncher;
        _configurationError = configurationError;
        InitializeComponent();
        Opened += OnOpened;
        // Closing cancels any pending gate call so that polling does not outlive the window.
        Closed += (_, _) => CancelOperation();
    }

    public event Action<EntitlementAccessDecision, string>? AccessGranted;
    public event Action? RetryBootstrapRequested;

    private async void OnOpened(object? sender, EventArgs e)
    {
        if (_configurationError is not null || _gate is null)
        {
            ShowFailure(_configurationError ?? "Secure commercial access is unavailable.");
            return;
        }
        await InitializeGateAsync();
    }

    private async System.Threading.Tasks.Task InitializeGateAsync()
    {
        StartOperation("Checking your DorneRa access…");
        try
        {
            // The null-forgiving operators rely on callers reaching this only when _gate exists,
            // and on StartOperation having just created the source.
            var snapshot = await _gate!.InitializeAsync(_registration, _operationCancellation!.Token);
            Present(snapshot);
        }
        catch (OperationCanceledException)
        {
            ShowFailure("The access check was cancelled. Retry when you are ready.");
        }
    }

    private async void OnPrimaryClick(object? sender, RoutedEventArgs e)
    {
        if (_gate is null)
        {
            RetryBootstrapRequested?.Invoke();
            return;
        }
        // SignInRequired starts pairing, and every other state, such as Failed, reruns
        // initialization.
        if (_gate.Snapshot.State == CommercialGateState.SignInRequired)
            await ActivateAsync();
        else
            await InitializeGateAsync();
    }

    private async System.Threading.Tasks.Task ActivateAsync()
    {
        StartOperation("Creating a secure activation code…");
        try
        {
            var snapshot = await _gate!.BeginPairingAsync(_operationCancellation!.Token);
            Present(snapshot);
            // A snapshot without a pairing carries no code. Its message is already shown, so no
            // browser page is opened.
            if (snapshot.Pairing is null) return;

            _uriLauncher.Open(snapshot.Pairing.VerificationUri);
            // Polling uses the same token, so the Cancel button that StartOperation made visible
            // also stops this wait.
            snapshot = await _gate.PollPairingUntilResolvedAsync(_operationCancellation.Token);
            Present(snapshot);
        }
        catch (OperationCanceledException)
        {
            ShowFailure("Activation was cancelled. Your local DorneRa data was not changed.");
        }
        catch (System.Exception)
        {
            ShowFailure("The activation page could not be opened or completed. Retry or contact support.");
        }
    }

    private void Present(CommercialGateSnapshot snapshot)
    {
        StatusText.Text = snapshot.Message;
        // For example, WaitingForBrowser shows the busy indicator and Cancel and disables the
        // primary button labelled Retry, while SignInRequired enables it as Activate.
        BusyIndicator.IsVisible = snapshot.State is CommercialGateState.Bootstrapping or CommercialGateState.WaitingForBrowser;
        CodePanel.IsVisible = snapshot.Pairing is not null;
        UserCodeText.Text = snapshot.Pairing?.UserCode ?? string.Empty;
        CancelButton.IsVisible = snapshot.State == CommercialGateState.WaitingForBrowser;
        PrimaryButton.IsEnabled = snapshot.State is CommercialGateState.SignInRequired or CommercialGateState.Failed;
        PrimaryButton.Content = snapshot.State == CommercialGateState.SignInRequired ? "Activate" : "Retry";
        // Both checks are needed. A Ready snapshot with a denied or absent decision leaves the
        // window open, showing its message.
        if (snapshot.State == CommercialGateState.Ready && snapshot.Access?.IsAllowed == true)
            AccessGranted?.Invoke(snapshot.Access, snapshot.Message);
    }

    private void StartOperation(string message)
    {
        CancelOperation();
        _operationCancellation = new System.Threading.CancellationTokenSource();
        StatusText.Text = message;
        BusyIndicator.IsVisible = true;
        PrimaryButton.IsEnabled = false;
        CancelButton.IsVisible = true;
    }

    private void ShowFailure(string message)
    {
        BusyIndicator.IsVisible = false;
        CancelButton.IsVisible = false;
        PrimaryButton.Content = "Retry";
        PrimaryButton.IsEnabled = true;
        StatusText.Text = message;
        // Hides the user code so that a code from an earlier pairing is not left visible after a
        // failure.
        CodePanel.IsVisible = false;
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e) => CancelOperation();

    private void OnSupportClick(object? sender, RoutedEventArgs e)
    {
        try { _uriLauncher.Open(new Uri("https://helpdesk.example/support")); }
        catch (System.Exception) { StatusText.Text = "Open https://helpdesk.example/support in your browser."; }
    }

    private void CancelOperation()
    {
        // The source is cancelled before it is disposed so awaiting calls observe the token, and
        // nulling it makes repeated calls do nothing.
        _operationCancellation?.Cancel();
        _operationCancellation?.Dispose();
        _operationCancellation = null;
    }
}
