/*
 * Enumerates the responses to an automatic-shutdown warning, with None as the default zero value.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop.Shutdown;

public enum AutoShutdownWarningChoice
{
    None,
    CloseNow,
    Postpone,
    SkipTonight
}
