using Avalonia.Controls;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Window
{
}
