using Avalonia.Headless.XUnit;
using DorneRa.Desktop;

namespace TALRIVO.Tests.Desktop;

public sealed class ResearchWindowsTests
{
    /// <summary>The backtest form shows the AutoTrade settings for AutoTrade and pins it to legacy bracket rules.</summary>
    [AvaloniaFact]
    public void ReplayBacktestFormFollowsTheChosenStrategy()
    {
        var window = new ReplayWindow();
        window.Show();
        window.StrategyInput.SelectedIndex = 1;
        Assert.True(window.AutoTradeSettings.IsVisible);
        Assert.False(window.RulesInput.IsEnabled);
        Assert.Equal(0, window.ExecutionInput.SelectedIndex);
        window.StrategyInput.SelectedIndex = 0;
        Assert.False(window.AutoTradeSettings.IsVisible);
        Assert.True(window.BacktestFtfQuantityPanel.IsVisible);
        window.Close();
    }

    /// <summary>The observation form opens with its checked-in controls filled and switches to AutoTrade's settings.</summary>
    [AvaloniaFact]
    public void StrategyObservationFormSwitchesToAutoTrade()
    {
        var window = new StrategyObservationWindow();
        Assert.False(window.AutoSettings.IsVisible);
        window.StrategyInput.SelectedIndex = 1;
        Assert.True(window.AutoSettings.IsVisible);
        Assert.False(window.FtfQuantityPanel.IsVisible);
        Assert.Equal("Auto Trade", window.StrategyLabelInput.Text);
    }
}
