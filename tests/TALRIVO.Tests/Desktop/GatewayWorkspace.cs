using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using DorneRa.Desktop;
using DorneRa.Desktop.Commercial;
using DorneRa.Desktop.ViewModels;
using IbGateway;
using TALRIVO.Domain;

namespace TALRIVO.Tests.Desktop;

/// <summary>
/// The main window as App.CreateMainWindow builds it behind the gate (no commercial result, or the
/// one given), connected through a saved connection profile to the in-process gateway stand-in,
/// with the given symbols added by search.
/// </summary>
internal sealed record GatewayWorkspace(GatewayServer Gateway, string Data, MainWindow Window, MainWindowViewModel ViewModel) : IDisposable
{
    public static async Task Until(Func<bool> done, int seconds = 30)
    {
        for (var wait = 0; wait < seconds * 20 && !done(); wait++)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
        }
        Assert.True(done());
    }

    public InstrumentCardViewModel Card(string symbol) => ViewModel.Instruments.Single(item => item.Instrument.Symbol == symbol);

    /// <summary>The main window the program builds on the data folder, opened and ready.</summary>
    public static async Task<(MainWindow Window, MainWindowViewModel ViewModel)> OpenWindowAsync(string data, CommercialBootstrapResult? commercial = null)
    {
        var window = App.CreateMainWindow(new ClassicDesktopStyleApplicationLifetime(), data, commercial, null, null);
        await window.PreparePresentationAsync(CancellationToken.None);
        window.Show();
        var viewModel = Assert.IsType<MainWindowViewModel>(window.DataContext);
        await Until(() => window.RootLayoutGrid.IsEnabled);
        return (window, viewModel);
    }

    /// <summary>Saves a connection profile for the gateway stand-in, selects it and connects.</summary>
    public static async Task ConnectAsync(MainWindowViewModel viewModel, GatewayServer gateway)
    {
        viewModel.NewServerConnectionCommand.Execute(null);
        viewModel.ConnectionEditorNameText = "Stand-in";
        viewModel.ConnectionEditorHostText = "127.0.0.1";
        viewModel.ConnectionEditorPortText = gateway.Port.ToString();
        await viewModel.SaveServerConnectionCommand.ExecuteAsync(null);
        viewModel.SelectedServerProfile = viewModel.ServerProfiles.Single(profile => profile.Name == "Stand-in");
        await viewModel.ConnectCommand.ExecuteAsync(null);
        await Until(() => viewModel.ClockSession.State == BrokerConnectionState.Connected);
    }

    /// <summary>Adds each symbol by search, as the workspace's search box does.</summary>
    public static async Task AddAsync(MainWindowViewModel viewModel, params string[] symbols)
    {
        foreach (var symbol in symbols)
        {
            viewModel.SearchText = symbol;
            await viewModel.SearchCommand.ExecuteAsync(null);
            viewModel.SelectedSearchResult = viewModel.SearchResults.First(result => result.Instrument.Symbol == symbol);
            await viewModel.AddSelectedSearchResultCommand.ExecuteAsync(null);
        }
    }

    public static async Task<GatewayWorkspace> OpenAsync(params string[] symbols)
    {
        var gateway = new GatewayServer();
        gateway.Start(0);
        var data = Directory.CreateTempSubdirectory("talrivo-workspace-").FullName;
        var (window, viewModel) = await OpenWindowAsync(data);
        await ConnectAsync(viewModel, gateway);
        await AddAsync(viewModel, symbols);
        return new GatewayWorkspace(gateway, data, window, viewModel);
    }

    public void Dispose()
    {
        Window.Close();
        Gateway.Stop();
    }
}
