/*
 * Declares the state of an Avalonia window that is a partial class: an observation controller,
 * delegates that supply instrument runtime states and that take a string and return a Task, a
 * dispatcher timer, boolean flags, nullable report and message fields, and a local SQLite strategy
 * profile store.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRIVO.Application;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public partial class StrategyObservationWindow : Window
{
    private readonly StrategyObservationController _controller;
    private readonly Func<IReadOnlyList<InstrumentRuntimeState>> _instruments;
    private readonly Func<string, Task> _reviewPrepared;
    private long _displayedFrameIndex;
    private readonly DispatcherTimer _timer;
    private bool _ready;
    private bool _closing;
    private bool _allowClose;
    private bool _uiBusy;
    private StrategyObservationReport? _renderedReport;
    private string? _error;
    private Task? _closeTask;
    private bool _loadingInstruments;
    private bool _contractsReady;
    private string? _requestedSourceKey;
    private string? _requestedBenchmarkKey;
    private string? _contractErrorMessage;
    /// <summary>
    /// Field initializers run before any constructor body, so the store from Local() already exists
    /// when the constructor starts.
    /// </summary>
    private readonly Persistence.SqliteStrategyProfileStore _profiles =
        Persistence.SqliteStrategyProfileStore.Local();
    private StrategyProfileSettings? _profileTemplate;
    private bool _applyingProfile;

}
