using System.Collections.Concurrent;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorneRa.Application.Broker;
using DorneRa.Application.Community;
using DorneRa.Application.Health;
using DorneRa.Commercial;
using DorneRa.Commercial.Community;
using DorneRa.Domain;
using DorneRa.Desktop.Commercial;
using DorneRa.Desktop.Diagnostics;
using DorneRa.Desktop.Layout;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.Services;
using DLoc = DorneRa.Desktop.Localization.Loc;
using DorneRa.Persistence;
using DorneRa.Application.Workspace;
using DorneRa.Desktop.Analysis;
using DorneRa.Desktop.Revision;
using DorneRa.Domain.Analyses;
using DorneRa.IB.Orders;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    public sealed partial record DisplayProfileChoice;

    /// <summary>
    /// One chip per market-card layout; Shown and Active are separate flags, so a chip can be
    /// listed without being the layout in use.
    /// </summary>
    public sealed record CardLayoutChip(string Id, string Name, string Icon, bool Shown, bool Active);

    /// <summary>
    /// Holds the card layout before and after a change together, so both states are available when
    /// arrangements change.
    /// </summary>
    private sealed record Arrangement(WorkspaceCardLayout Before, WorkspaceCardLayout After);
}
