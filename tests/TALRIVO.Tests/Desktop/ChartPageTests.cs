using System.Reflection;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using DorneRa.Desktop;

namespace TALRIVO.Tests.Desktop;

public sealed class ChartPageTests
{
    /// <summary>
    /// The card's chart, connected to the gateway stand-in: the page shipped beside the program is
    /// found, built into one document that inlines its style and script and carries the card's
    /// bars, and handed to the web view (the pane no longer reports missing assets).
    /// </summary>
    [AvaloniaFact]
    public async Task OpeningACardsChartBuildsTheShippedPageWithTheCardsBars()
    {
        using var workspace = await GatewayWorkspace.OpenAsync("AAPL");
        var viewModel = workspace.ViewModel;
        viewModel.SelectedInstrument = workspace.Card("AAPL");
        await GatewayWorkspace.Until(() => ChartBarMaterializer.FromRuntimeState(workspace.Card("AAPL").LatestState, 720, 5).Count > 0);

        var open = typeof(MainWindow).GetMethod("OpenChartFromButtonAsync", BindingFlags.Instance | BindingFlags.NonPublic)!;
        await (Task)open.Invoke(workspace.Window, [null, "lightweight"])!;
        Dispatcher.UIThread.RunJobs();

        Assert.True(viewModel.ChartPaneVisible);
        Assert.DoesNotContain("ChartAssetsNotFound", viewModel.StatusMessage ?? string.Empty);
        Assert.IsType<NativeWebView>(workspace.Window.ChartWebViewHost.Content);

        var resolve = typeof(MainWindow).GetMethod("ResolveChartEngineDocument", BindingFlags.Instance | BindingFlags.NonPublic)!;
        var html = ((ChartEngineDocument?)resolve.Invoke(workspace.Window, ["lightweight", "context"]))!.Value.Html;
        Assert.Contains("<style>", html);
        Assert.DoesNotContain("./assets/", html);
        Assert.Contains("window.talrivoChartBridge", html);
        var barsLine = html.Split('\n').Single(line => line.TrimStart().StartsWith("window.__talrivoInitialBars", StringComparison.Ordinal));
        var bars = JsonDocument.Parse(barsLine[(barsLine.IndexOf('=') + 1)..].Trim().TrimEnd(';')).RootElement;
        Assert.True(bars.GetArrayLength() > 0);
        Assert.True(bars[0].GetProperty("timestamp").GetInt64() > 0);
    }
}
