using Avalonia.Controls;
using Avalonia.Threading;

// ReSharper disable SuggestVarOrType_BuiltInTypes
// ReSharper disable SuggestVarOrType_Elsewhere
namespace DorneRa.Desktop.Controls;

public partial class AccountDashboardView : UserControl
{
    public AccountDashboardView()
    {
        // Loads the XAML card layout; without it the view renders empty.
        InitializeComponent();
    }
}
