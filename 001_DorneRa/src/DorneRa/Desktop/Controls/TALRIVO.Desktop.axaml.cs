using Avalonia.Markup.Xaml;

namespace DorneRa.Desktop.Controls;

public partial class TradingView : Avalonia.Controls.UserControl
{
    public TradingView()
    {
        // Loads the markup, whose Click and SelectionChanged handler names must exist on this
        // class.
        InitializeComponent();
    }
}
