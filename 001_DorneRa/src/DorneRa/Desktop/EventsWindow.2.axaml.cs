using Avalonia.Controls;

namespace DorneRa.Desktop;

public partial class EventsWindow : Window
{
}
