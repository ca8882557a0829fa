/*
 * Declares two nested immutable records on the view model: a public one with text fields and two
 * flags for a card layout, and a private pair of workspace card layouts.
 */
using System.Collections.Concurrent;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using DorneRa.Desktop.Commercial;
using DorneRa.Desktop.Localization;
using DLoc = DorneRa.Desktop.Localization.Loc;
using TALRIVO.Persistence;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{

    /// <summary>
    /// Positional record with value-based equality; Shown and Active are independent flags.
    /// </summary>
    public sealed record CardLayoutChip(string Id, string Name, string Icon, bool Shown, bool Active);

    /// <summary>
    /// Private, so only MainWindowViewModel code can create or read it.
    /// </summary>
    private sealed record Arrangement(WorkspaceCardLayout Before, WorkspaceCardLayout After);
}
