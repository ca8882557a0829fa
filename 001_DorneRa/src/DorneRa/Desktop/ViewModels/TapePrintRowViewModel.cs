/*
 * Holds one tape print's preformatted time, price and size as bindable text, refreshed in place
 * through Update.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class TapePrintRowViewModel : ObservableObject
{
    [ObservableProperty]
    private string timeText = string.Empty;

    [ObservableProperty]
    private string priceText = string.Empty;

    [ObservableProperty]
    private string sizeText = string.Empty;

    /// <summary>
    /// Each generated setter raises its own change notification.
    /// </summary>
    public void Update(string time, string price, string size)
    {
        TimeText = time;
        PriceText = price;
        SizeText = size;
    }
}
