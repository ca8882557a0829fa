using Avalonia.Controls;
using Avalonia;
using DorneRa.Desktop.Localization;


namespace DorneRa.Desktop.Controls;

public partial class WorkspaceSettingsView : UserControl
{
}
