/*
 * Lists the three lifecycle modes a progress overlay can show, plus the startup steps declared
 * from Version through Dashboard.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop.Controls;

public enum LifecycleProgressMode
{
    Restart,
    Shutdown,
    Startup
}

internal enum StartupProgressStep
{
    Version,
    Access,
    Workspace,
    Tws,
    Cards,
    Dashboard
}
