/*
 * Shows a modal recording-tools dialog by moving a shared maintenance panel out of a parking host
 * into a new window, then back once the dialog closes. A change of recording refills the
 * session-date list, cancels any running operation and verification, waits for the busy flag to
 * clear, and loads the new recording only if no newer selection arrived meanwhile. The recording
 * picker's items show a label and summary whose text is either bound or set directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Interactivity;
using Avalonia.Styling;
using TALRIVO.Commercial;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;
using System.Text.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
namespace DorneRa.Desktop;
public partial class ReplayRecordsWindow : Window
{

    private async void OnRecordingToolsClick(object? sender, RoutedEventArgs e)
    {
        // A non-null _maintenanceWindow means a dialog is already open, so a second click is
        // ignored.
        if (_maintenanceWindow != null || _closing || _busy || !CanUseLocalRecordingTools())
        {
            return;
        }
        SetOperationMessage(null);
        RefreshView();
        // The panel can have only one visual parent, so it is detached from the parking host
        // before it becomes the window content.
        MaintenanceParkingHost.Child = null;
        // The size is capped at 760 by 680 and shrinks with the owner: an owner 700 wide gives
        // 652, though MinWidth can still raise it to 560.
        var window = new Window
        {
            Title = Loc.Text("Replay_IB_Desk_Recording_tools_9157c7a"),
            Width = Math.Min(760.0, Bounds.Width - 48.0),
            Height = Math.Min(680.0, Bounds.Height - 40.0),
            MinWidth = 560.0,
            MinHeight = 420.0,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ShowInTaskbar = false,
            RequestedThemeVariant = ThemeVariant.Light,
            Background = Brushes.White,
            Foreground = InkBrush,
            Content = MaintenancePanel
        };
        window.Styles.Add(new StyleInclude(new Uri("avares://TALRIVO.Desktop/"))
        {
            Source = new Uri("avares://TALRIVO.Desktop/Styles/RecordsLightControls.axaml")
        });
        _maintenanceWindow = window;
        window.KeyDown += (_, args) => OnMaintenanceWindowKeyDown(window, args);
        try
        {
            await window.ShowDialog(this);
        }
        finally
        {
            // The order is the reverse of opening: the window releases the panel before the
            // parking host takes it back.
            window.Content = null;
            MaintenanceParkingHost.Child = MaintenancePanel;
            _maintenanceWindow = null;
            if (!_closing)
            {
                RecordingToolsButton.Focus();
            }
        }
    }

    private async void OnRecordingInputSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Selection events bubble up from nested selectors, so only those raised by RecordingInput
        // itself are handled.
        if (e.Source != RecordingInput)
        {
            return;
        }
        var choice = RecordingInput.SelectedItem as RecordingChoice;
        IReadOnlyList<DateOnly> dates = choice?.Descriptor.MarketDates ?? Array.Empty<DateOnly>();
        SessionDateInput.ItemsSource = dates.Select(date => new SessionDateChoice(date)).ToArray();
        SessionDateInput.SelectedIndex = dates.Count > 0 ? 0 : -1;
        RefreshView();
        // Dates refresh even while lists are filled in code, but no load starts then.
        if (_settingRecordings || _changingSource || _session == null || _closing)
        {
            return;
        }
        // Each change takes a new version before the same-path check, so reselecting the loaded
        // recording still makes any waiting load stale. For example, picking A and then B while
        // busy gives A version 1 and B version 2, so A returns after its wait.
        int version = ++_recordingSelectionVersion;
        if (choice == null || choice.Path == _loadedChoicePath)
        {
            return;
        }
        _operation?.Cancel();
        _verification?.Cancel();
        // Polls every 20 ms until the cancelled work clears _busy.
        while (_busy && !_closing)
        {
            await Task.Delay(20);
        }
        if (_closing || version != _recordingSelectionVersion)
        {
            return;
        }
        _loadingSelection = true;
        try
        {
            await RunOperationAsync(token => LoadRecordingAsync(choice, token));
        }
        finally
        {
            _loadingSelection = false;
            if (!_closing)
            {
                RefreshView();
            }
        }
    }


    private static Control BuildRecordingChoiceItem(IServiceProvider serviceProvider)
    {
        var panel = new StackPanel
        {
            Margin = new Thickness(2.0, 4.0, 2.0, 4.0),
            Spacing = 2.0
        };
        var label = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // ProvideValue may return a binding or a plain value, so SetDisplayValue handles both. The
        // tooltip binds the raw Label.
        SetDisplayValue(label, TextBlock.TextProperty, new DisplayExtension { Path = "Label", Prefix = "Replay_,Trade_,Shell_" }.ProvideValue(serviceProvider));
        label.Bind(ToolTip.TipProperty, new ReflectionBinding("Label"));
        panel.Children.Add(label);
        var summary = new TextBlock
        {
            FontSize = 11.0,
            Foreground = SubtleBrush,
            TextWrapping = TextWrapping.Wrap
        };
        SetDisplayValue(summary, TextBlock.TextProperty, new DisplayExtension { Path = "Summary", Prefix = "Replay_,Trade_,Shell_" }.ProvideValue(serviceProvider));
        panel.Children.Add(summary);
        return panel;
    }

    private static void SetDisplayValue(TextBlock target, AvaloniaProperty property, object? value)
    {
        if (value is BindingBase binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }
}
