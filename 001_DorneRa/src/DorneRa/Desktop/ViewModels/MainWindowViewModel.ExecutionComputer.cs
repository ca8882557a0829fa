using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application.Commercial;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel
{
    /// <summary>
    /// Shows which computer is the executor for the session desk and lets this computer claim that
    /// role. `ConfigureExecutionComputer` must run first; it subscribes to desk changes and
    /// language changes, and each one posts a refresh to the UI thread. The refresh sets the
    /// visibility, the text and the command's enabled state from the desk.
    /// </summary>
    public void ConfigureExecutionComputer(ISessionDeskCloud desk)
    {
        _executionDesk = desk;
        desk.Changed += () => Dispatcher.UIThread.Post(RefreshExecutionComputer);
        LocalizationService.Current.PropertyChanged += (_, _) =>
            Dispatcher.UIThread.Post(RefreshExecutionComputer);
        RefreshExecutionComputer();
    }

    private void RefreshExecutionComputer()
    {
        // Until a desk is configured, the refresh does nothing and all properties keep their prior
        // values.
        if (_executionDesk is { } desk) { ExecutionComputerVisible = true; IsExecutionComputer = desk.IsExecutor;
        // Three cases: this computer, another named computer, or no executor at all.
        ExecutionComputerText = desk.IsExecutor ? Loc.Text("Execution_ThisComputer")
            : desk.ExecutorName is { } name ? Loc.Format("Execution_OtherComputer", name) : Loc.Text("Execution_None");
        DesignateExecutionComputerCommand.NotifyCanExecuteChanged(); }
    }

    /// <summary>
    /// Enabled only when a desk exists and this computer is not already the executor.
    /// </summary>
    private bool CanDesignateExecutionComputer() => _executionDesk is { IsExecutor: false };

    [RelayCommand(CanExecute = nameof(CanDesignateExecutionComputer))]
    private async Task DesignateExecutionComputerAsync()
    {
        if (_executionDesk is not { } desk) return;
        try { await desk.DesignateThisComputerAsync(); }
        catch (Exception ex) { StatusMessage = Loc.Text("Execution_DesignateFailed") + ex.Message; }
        RefreshExecutionComputer();
    }
}
