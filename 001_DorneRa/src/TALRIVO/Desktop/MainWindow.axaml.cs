/*
 * Drives the main window's panel dragging, tool-pane layout and an embedded web chart. Pointer
 * handlers turn a move past a small dead zone into a view-model panel drag, and cancel it when
 * pointer capture is lost. For charts, a card's persisted history is loaded and the NativeWebView
 * is navigated to a generated HTML document tagged with a new version number. Once that page
 * reports it has loaded, and again on a one-second timer and in a short retry burst, the current
 * bars are merged and converted, then checked against the last sent signature. They are sent as
 * either a single-bar upsert or a full setBars script call. Messages coming back from the page
 * become status text, and a bridgeReady message marks the document loaded and triggers a push.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using TALRIVO.Application.Instruments;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace TALRIVO.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// Moves the dragged card's preview using the drag fields (_dragCard, _dragControl and the two
    /// origins), which must already hold a drag in progress.
    /// </summary>
    private void OnInstrumentPointerMoved(object? sender, PointerEventArgs e)
    {
        // Only the control that owns the current drag may move the card; moves routed from any
        // other control return without being marked handled.
        if (DataContext is not MainWindowViewModel viewModel ||
            _dragCard is null ||
            sender is not Control control ||
            control != _dragControl)
        {
            return;
        }

        var point = GetWorkspaceLogicalPoint(e);
        var delta = point - _dragPointerOrigin;
        if (!_dragStarted)
        {
            // Dead zone: if the pointer has moved 4 or less on both axes, the gesture stays a
            // click, so a delta of (3, -4) returns while (5, 0) starts the drag. Because
            // _dragStarted is then set, BeginPanelDrag runs once per drag.
            if (Math.Abs(delta.X) <= 4 && Math.Abs(delta.Y) <= 4)
            {
                return;
            }

            _dragStarted = true;
            viewModel.BeginPanelDrag(_dragCard);
        }

        // Positions are clamped at zero but have no upper bound here; an origin X of 10 with a
        // delta of -25 gives 0 rather than -15.
        var x = Math.Max(0, _dragCardOrigin.X + delta.X);
        var y = Math.Max(0, _dragCardOrigin.Y + delta.Y);
        viewModel.UpdatePanelPreviewPosition(_dragCard, x, y);
        // Marking the event handled stops it routing further while the card is being dragged.
        e.Handled = true;
    }

    /// <summary>
    /// Passes the pointer's X, relative to the chart control, to the card bound to that control;
    /// the card turns the X into hover state.
    /// </summary>
    private void OnPriceChartPointerMoved(object? sender, PointerEventArgs e)
    {
        if (sender is not Control control ||
            control.DataContext is not InstrumentCardViewModel card)
        {
            return;
        }

        var point = e.GetPosition(control);
        card.UpdatePriceChartHover(point.X);
        e.Handled = true;
    }

    /// <summary>
    /// Clears the card's hover state when the pointer leaves its chart, so no stale hover remains.
    /// </summary>
    private void OnPriceChartPointerExited(object? sender, PointerEventArgs e)
    {
        if (sender is Control { DataContext: InstrumentCardViewModel card })
        {
            card.ClearPriceChartHover();
        }
    }

    /// <summary>
    /// While _releasingPointerCapture is set, capture loss is ignored and the drag state is left
    /// untouched.
    /// </summary>
    private void OnInstrumentPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
        if (_releasingPointerCapture ||
            DataContext is not MainWindowViewModel viewModel ||
            _dragCard is null)
        {
            return;
        }

        // A drag that never passed the dead zone was never begun in the view model, so there is
        // nothing to cancel; the local drag state is still cleared below.
        if (_dragStarted)
        {
            viewModel.CancelPanelDrag(_dragCard);
        }

        if (sender is Control control)
        {
            ClearDragState(control);
        }
    }

    private void OnWorkspaceViewportChanged(object? sender, SizeChangedEventArgs e)
    {
        if (DataContext is MainWindowViewModel viewModel)
        {
            SyncWorkspaceViewport(viewModel);
        }
    }

    /// <summary>
    /// After the splitter is released, the new height is stored and then layout and viewport sizes
    /// are reapplied from it. The handler is skipped while the pane is collapsed, so a collapsed
    /// size is never stored as the height.
    /// </summary>
    private void OnToolPaneSplitterReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel ||
            viewModel.ToolPaneCollapsed)
        {
            return;
        }

        CaptureToolPaneHeight(viewModel);
        ApplyToolPaneLayout(viewModel);
        SyncToolPaneViewport(viewModel);
    }

    private void OnToolPaneContentHostSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        if (DataContext is MainWindowViewModel viewModel)
        {
            SyncToolPaneViewport(viewModel);
        }
    }

    private void OnToggleToolPaneClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        // Height is captured only while the pane is expanded and before the command runs, since
        // the toggle changes the pane's state.
        if (viewModel.ToolPaneExpanded)
        {
            CaptureToolPaneHeight(viewModel);
        }

        if (viewModel.ToggleToolPaneCommand.CanExecute(null))
        {
            viewModel.ToggleToolPaneCommand.Execute(null);
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not MainWindowViewModel viewModel)
        {
            return;
        }

        switch (e.PropertyName)
        {
            case nameof(MainWindowViewModel.ToolPaneCollapsed):
            case nameof(MainWindowViewModel.ToolPaneHeight):
                // Collapse and height changes move the boundary between workspace and tool pane,
                // so both viewports are resynced after the layout is applied.
                ApplyToolPaneLayout(viewModel);
                SyncWorkspaceViewport(viewModel);
                SyncToolPaneViewport(viewModel);
                break;
            case nameof(MainWindowViewModel.CompactServerSettingsLayout):
                ApplyServerSettingsLayout(viewModel);
                break;
            case nameof(MainWindowViewModel.WorkspaceZoom):
                // The zoom resync is posted at Background priority, so it runs after the
                // dispatcher's higher-priority work, such as layout caused by the zoom change.
                Dispatcher.UIThread.Post(() => SyncWorkspaceViewport(viewModel), DispatcherPriority.Background);
                break;
        }
    }

    /// <summary>
    /// On failure, the status is set and _chartDocumentLoaded stays false, as NavigateChart left
    /// it. On success the document is marked loaded, bars are pushed, and retries are scheduled for
    /// this document version.
    /// </summary>
    private async Task OnChartWebViewNavigationCompletedAsync(bool isSuccess)
    {
        if (!isSuccess)
        {
            ChartTrace("Chart navigation failed.");
            if (DataContext is MainWindowViewModel viewModel)
            {
                viewModel.StatusMessage = "Chart WebView navigation failed.";
            }

            return;
        }

        _chartDocumentLoaded = true;
        ChartTrace($"Chart navigation completed for v{_chartDocumentVersion}.");
        await PushCurrentChartStateAsync();
        ScheduleChartBridgeRetry(_chartDocumentVersion);
    }

    private async Task OpenChartFromButtonAsync(object? sender, string engine)
    {
        if (!TryResolveActionCard(sender, out var viewModel, out var card))
        {
            return;
        }

        // The active card must be set and history loaded before navigating, because
        // ResolveChartEngineDocument reads both to build the page and its initial bars.
        _activeChartCard = card;
        _pendingChartBars = await viewModel.LoadChartHistoryAsync(card);
        ChartTrace($"{ResolveChartSymbol(card.Instrument)}: opening {engine} chart with {_pendingChartBars.Count} persisted bars.");
        viewModel.ShowChart(card, engine);
        NavigateChart(engine);
        StartChartRefreshTimer();
    }

    /// <summary>
    /// The card bound to the sender is preferred, and the view model's selected instrument is the
    /// fallback. Returns true only when both the view model and a card are found.
    /// </summary>
    private bool TryResolveActionCard(object? sender, [NotNullWhen(true)] out MainWindowViewModel? viewModel, [NotNullWhen(true)] out InstrumentCardViewModel? card)
    {
        viewModel = DataContext as MainWindowViewModel;
        card = sender is Control { DataContext: InstrumentCardViewModel routedCard }
            ? routedCard
            : viewModel?.SelectedInstrument;
        return viewModel is not null && card is not null;
    }

    /// <summary>
    /// Re-navigates with the new engine, keeping the current active card and pending history.
    /// </summary>
    private void SwitchChartEngine(string engine)
    {
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        viewModel.SwitchChartEngine(engine);
        NavigateChart(engine);
        StartChartRefreshTimer();
    }

    private void NavigateChart(string engine)
    {
        var document = ResolveChartEngineDocument(engine);
        // When no asset document is found, nothing is reset and the page that is already loaded
        // stays as it is.
        if (!document.HasValue)
        {
            if (DataContext is MainWindowViewModel viewModel)
            {
                viewModel.StatusMessage = "Chart assets not found. Build TALRIVO.Desktop first.";
            }

            return;
        }

        // Marking the document unloaded and bumping the version stops retry loops from the earlier
        // page. Clearing the last-sent signature and bars makes the first push to the new page a
        // full setBars.
        _chartDocumentLoaded = false;
        _chartDocumentVersion++;
        _lastSentChartBarsSignature = string.Empty;
        _lastSentChartBars = Array.Empty<ChartBridgeBar>();
        ChartTrace($"Navigating {engine} chart document v{_chartDocumentVersion}: {document.Value.Html.Length} chars.");
        var webView = EnsureChartWebView();
        webView.NavigateToString(document.Value.Html, document.Value.BaseUri);
    }

    private void StartChartRefreshTimer()
    {
        // Stops any earlier timer before replacing it, so only one timer pushes bars. A tick does
        // nothing while the chart pane is hidden or the page isn't loaded, and unchanged bars are
        // filtered out by signature in SendBarsToChartAsync.
        _chartRefreshTimer?.Stop();
        _chartRefreshTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _chartRefreshTimer.Tick += async (_, _) =>
        {
            if (DataContext is not MainWindowViewModel viewModel ||
                !viewModel.ChartPaneVisible ||
                !_chartDocumentLoaded)
            {
                return;
            }

            await PushCurrentChartStateAsync();
        };
        _chartRefreshTimer.Start();
    }

    private void StopChartRefreshTimer()
    {
        _chartRefreshTimer?.Stop();
        _chartRefreshTimer = null;
    }

    /// <summary>
    /// Every message is traced. The status changes only for a non-empty text that differs from the
    /// last one, so repeated identical messages don't rewrite it.
    /// </summary>
    private async Task HandleChartWebMessageAsync(string body)
    {
        ChartTrace($"Chart WebView message: {body}");
        if (DataContext is MainWindowViewModel viewModel)
        {
            var status = FormatChartWebMessage(body);
            if (!string.IsNullOrWhiteSpace(status) &&
                !status.Equals(_lastChartStatusSignature, StringComparison.Ordinal))
            {
                _lastChartStatusSignature = status;
                viewModel.StatusMessage = status;
            }
        }

        if (!TryReadChartMessageType(body, out var messageType))
        {
            return;
        }

        // A bridgeReady message marks the document loaded even without a navigation-completed
        // event, and bars are pushed right away.
        if (messageType.Equals("bridgeReady", StringComparison.OrdinalIgnoreCase))
        {
            _chartDocumentLoaded = true;
            await PushCurrentChartStateAsync();
        }
    }

    /// <summary>
    /// Maps a page message to a one-line status. Malformed JSON, a missing type, and renderProbe
    /// messages while tracing is off all give an empty string, which leaves the status unchanged.
    /// Unknown types become "Chart: &lt;type&gt;.".
    /// </summary>
    private static string FormatChartWebMessage(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            var root = document.RootElement;
            var type = GetString(root, "type");
            var instrument = GetString(root, "instrument");
            var enginePayload = GetString(root, "engine");
            var engine = FormatChartEngine(enginePayload);
            var instrumentLabel = string.IsNullOrWhiteSpace(instrument) ? "chart" : instrument;

            return type switch
            {
                "bridgeReady" => $"Chart ready: {instrumentLabel} · {engine} · {GetInt(root, "barCount")} initial bars.",
                "barsAccepted" => FormatBarsAccepted(root, instrumentLabel, engine),
                "renderProbe" => ChartTraceEnabled ? FormatRenderProbe(root, instrumentLabel, engine) : string.Empty,
                "barAppended" => $"Chart live: {instrumentLabel} · {engine} · {GetInt(root, "count")} visible bars.",
                "barUpserted" => $"Chart live: {instrumentLabel} · {engine} · delta applied.",
                "chartError" => $"Chart error: {instrumentLabel} · {engine} · {GetString(root, "message")}",
                "drawingChanged" => $"Chart drawings updated: {instrumentLabel}.",
                _ when string.IsNullOrWhiteSpace(type) => string.Empty,
                _ => $"Chart: {type}."
            };
        }
        catch (JsonException)
        {
            return string.Empty;
        }
    }

    private static string FormatBarsAccepted(JsonElement root, string instrumentLabel, string engineLabel)
    {
        var total = GetInt(root, "count");
        var visible = GetInt(root, "visibleCount");
        // With count 720 and visibleCount 300 this gives "300/720"; a visibleCount of 0, or one
        // equal to count, gives just "720".
        var acceptedLabel = visible > 0 && visible != total ? $"{visible}/{total}" : total.ToString(System.Globalization.CultureInfo.InvariantCulture);
        return $"Chart data: {instrumentLabel} · {engineLabel} · {acceptedLabel} bars accepted.";
    }

    /// <summary>
    /// Sums nonBlackPixels over every entry in the canvases array. A missing array leaves both the
    /// canvas count and the sum at 0.
    /// </summary>
    private static string FormatRenderProbe(JsonElement root, string instrumentLabel, string engineLabel)
    {
        var bars = GetInt(root, "barCount");
        var hostRect = FormatRect(root, "host");
        var canvasCount = 0;
        var litPixels = 0;

        if (root.TryGetProperty("canvases", out var canvases) &&
            canvases.ValueKind == JsonValueKind.Array)
        {
            canvasCount = canvases.GetArrayLength();
            foreach (var canvas in canvases.EnumerateArray())
            {
                litPixels += GetInt(canvas, "nonBlackPixels");
            }
        }

        return $"Chart render: {instrumentLabel} · {engineLabel} · {bars} bars · host {hostRect} · {canvasCount} canvases · {litPixels} lit samples.";
    }

    private static string FormatRect(JsonElement root, string propertyName)
    {
        // A missing or null rectangle gives "n/a"; otherwise the result is width x height, with
        // any missing dimension read as 0.
        if (!root.TryGetProperty(propertyName, out var rect) ||
            rect.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return "n/a";
        }

        return $"{GetInt(rect, "width")}x{GetInt(rect, "height")}";
    }

    private static string FormatChartEngine(string engine)
    {
        return "Lightweight Charts";
    }

    /// <summary>
    /// Returns an empty string for a missing property or one that is not a string.
    /// </summary>
    private static string GetString(JsonElement root, string propertyName)
    {
        return root.TryGetProperty(propertyName, out var value) &&
               value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? string.Empty
            : string.Empty;
    }

    /// <summary>
    /// Returns 0 when the property is missing, is not a number, or does not fit an Int32, as with
    /// 3.5 or 5e10.
    /// </summary>
    private static int GetInt(JsonElement root, string propertyName)
    {
        return root.TryGetProperty(propertyName, out var value) &&
               value.ValueKind == JsonValueKind.Number &&
               value.TryGetInt32(out var result)
            ? result
            : 0;
    }

    /// <summary>
    /// Returns true only when the root has a non-blank string "type". Parse failures and other
    /// shapes give false, with messageType left empty.
    /// </summary>
    private static bool TryReadChartMessageType(string body, out string messageType)
    {
        messageType = string.Empty;
        try
        {
            using var document = JsonDocument.Parse(body);
            if (document.RootElement.TryGetProperty("type", out var value) &&
                value.ValueKind == JsonValueKind.String)
            {
                messageType = value.GetString() ?? string.Empty;
                return !string.IsNullOrWhiteSpace(messageType);
            }
        }
        catch (JsonException)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// After navigation, pushes bars up to 8 times, 150 ms apart, about 1.2 s in all. The loop
    /// stops once a newer navigation bumps the version or the document is marked unloaded. Pushes
    /// with unchanged bars are dropped by the signature check.
    /// </summary>
    private void ScheduleChartBridgeRetry(int version)
    {
        _ = Dispatcher.UIThread.InvokeAsync(async () =>
        {
            for (var attempt = 0; attempt < 8; attempt++)
            {
                if (version != _chartDocumentVersion || !_chartDocumentLoaded)
                {
                    return;
                }

                await Task.Delay(150);
                await PushCurrentChartStateAsync();
            }
        });
    }

    private async Task PushCurrentChartStateAsync()
    {
        await SendBarsToChartAsync(ResolveCurrentChartBars());
    }

    private IReadOnlyList<TALRIVO.Domain.RealtimeBarSnapshot> ResolveCurrentChartBars()
    {
        // Runtime bars come from the active card's latest state; with no active card there are
        // none.
        var materialized = _activeChartCard is null
            ? Array.Empty<TALRIVO.Domain.RealtimeBarSnapshot>()
            : ChartBarMaterializer.FromRuntimeState(_activeChartCard.LatestState, 720, 5);

        var persisted = _pendingChartBars;
        // Persisted history is the base, and only runtime bars newer than its latest timestamp are
        // appended. For example, with persisted data ending 10:00 and runtime bars at 9:55, 10:00
        // and 10:05, only 10:05 is added. The result is sorted and capped at the newest 1500 bars.
        if (persisted is { Count: > 0 })
        {
            if (materialized.Count == 0)
            {
                return persisted;
            }

            var persistedLast = persisted.Max(bar => bar.TimestampUtc);
            return persisted
                .Concat(materialized.Where(bar => bar.TimestampUtc > persistedLast))
                .OrderBy(bar => bar.TimestampUtc)
                .TakeLast(1500)
                .ToArray();
        }

        return materialized;
    }

    private async Task SendBarsToChartAsync(IReadOnlyList<TALRIVO.Domain.RealtimeBarSnapshot> bars)
    {
        var chartBars = ToChartBridgeBars(bars);
        var signature = CreateChartBarsSignature(chartBars);
        // When the signature matches the last one sent, the push is dropped, so repeated timer
        // ticks with unchanged bars send nothing.
        if (signature.Equals(_lastSentChartBarsSignature, StringComparison.Ordinal))
        {
            return;
        }

        _lastSentChartBarsSignature = signature;
        ChartBridgeMessage message;
        // A single changed or appended last bar goes as an upsertBar; any other change resends the
        // whole list with setBars.
        if (TryCreateChartDelta(_lastSentChartBars, chartBars, out var deltaBar))
        {
            message = new ChartBridgeMessage(
                Type: "upsertBar",
                Bars: null,
                Bar: deltaBar,
                Drawings: null);
        }
        else
        {
            message = new ChartBridgeMessage(
                Type: "setBars",
                Bars: chartBars,
                Bar: null,
                Drawings: null);
        }

        // The sent list is kept as the baseline for the next delta comparison.
        _lastSentChartBars = chartBars;
        ChartTrace(message.Type.Equals("upsertBar", StringComparison.Ordinal)
            ? $"Sending chart delta bar {deltaBar!.Timestamp}."
            : $"Sending {chartBars.Length} chart bars.");
        await SendChartMessageAsync(message);
    }

    /// <summary>
    /// With the same count, every timestamp must match and only the last bar's values may differ,
    /// giving an in-place update. With one more bar, every earlier timestamp must match, giving an
    /// append. For example, starting from [100,160,220], [100,160,220] with a new close upserts 220
    /// and [100,160,220,280] upserts 280. A shifted window such as [160,220,280] fails and needs
    /// setBars.
    /// </summary>
    private static bool TryCreateChartDelta(
        IReadOnlyList<ChartBridgeBar> previous,
        IReadOnlyList<ChartBridgeBar> next,
        out ChartBridgeBar deltaBar)
    {
        deltaBar = null!;
        if (previous.Count == 0 || next.Count == 0)
        {
            return false;
        }

        if (next.Count == previous.Count)
        {
            // This first-bar check covers single-bar lists, where the loop below does not run.
            if (next[0].Timestamp != previous[0].Timestamp)
            {
                return false;
            }

            for (var index = 0; index < next.Count - 1; index++)
            {
                if (next[index].Timestamp != previous[index].Timestamp)
                {
                    return false;
                }
            }

            // deltaBar is assigned before the final comparison, so it may be set even when false
            // is returned; callers use it only on true.
            deltaBar = next[^1];
            return next[^1].Timestamp == previous[^1].Timestamp;
        }

        if (next.Count == previous.Count + 1)
        {
            for (var index = 0; index < previous.Count; index++)
            {
                if (next[index].Timestamp != previous[index].Timestamp)
                {
                    return false;
                }
            }

            deltaBar = next[^1];
            return true;
        }

        return false;
    }

    /// <summary>
    /// The signature covers the count, the first and last timestamps, and the last bar's OHLCV, so
    /// only changes to those parts produce a new signature.
    /// </summary>
    private static string CreateChartBarsSignature(IReadOnlyList<ChartBridgeBar> bars)
    {
        if (bars.Count == 0)
        {
            return "empty";
        }

        var first = bars[0];
        var last = bars[^1];
        return string.Create(
            System.Globalization.CultureInfo.InvariantCulture,
            $"{bars.Count}|{first.Timestamp}|{last.Timestamp}|{last.Open}|{last.High}|{last.Low}|{last.Close}|{last.Volume}");
    }

    /// <summary>
    /// Sorts by time and converts to Unix seconds; bid and ask closes are always sent as 0.
    /// </summary>
    private static ChartBridgeBar[] ToChartBridgeBars(IReadOnlyList<TALRIVO.Domain.RealtimeBarSnapshot> bars)
    {
        return bars
            .OrderBy(bar => bar.TimestampUtc)
            .Select(bar => new ChartBridgeBar(
                Timestamp: bar.TimestampUtc.ToUnixTimeSeconds(),
                Open: bar.Open,
                High: bar.High,
                Low: bar.Low,
                Close: bar.Close,
                Volume: bar.Volume,
                BidClose: 0m,
                AskClose: 0m))
            .ToArray();
    }

    /// <summary>
    /// Sends a fixed drawing state: three session index ranges, one date range and no markers.
    /// </summary>
    private async Task SendDefaultDrawingsAsync()
    {
        await SendChartMessageAsync(new ChartBridgeMessage(
            Type: "setDrawings",
            Bars: null,
            Bar: null,
            Drawings: new ChartBridgeDrawingState(
                SessionRanges:
                [
                    new ChartBridgeIndexRange(8, 62),
                    new ChartBridgeIndexRange(18, 84),
                    new ChartBridgeIndexRange(0, 48)
                ],
                DateRange: new ChartBridgeIndexRange(16, 74),
                Markers: [])));
    }

    private async Task SendChartMessageAsync(ChartBridgeMessage message)
    {
        // Messages are dropped, with only a trace, until the page is loaded and the WebView
        // exists.
        if (!_chartDocumentLoaded)
        {
            ChartTrace($"Chart message {message.Type} skipped: document not loaded.");
            return;
        }

        if (_chartWebView is null)
        {
            ChartTrace($"Chart message {message.Type} skipped: WebView not created.");
            return;
        }

        var messageJson = JsonSerializer.Serialize(message, ChartJsonOptions);
        // The page may not have registered talrivoChartBridge yet; the message is then queued in
        // window.__talrivoPendingMessages. The JSON is put straight into the script as a literal, so
        // the serialized message must stay a valid JavaScript expression.
        var script = """
(() => {
  const message = __TALRIVO_CHART_MESSAGE__;
  window.__talrivoPendingMessages = window.__talrivoPendingMessages || [];
  if (window.talrivoChartBridge && typeof window.talrivoChartBridge.dispatch === 'function') {
    window.talrivoChartBridge.dispatch(message);
    return 'dispatched';
  }

  window.__talrivoPendingMessages.push(message);
  return 'queued';
})();
""".Replace("__TALRIVO_CHART_MESSAGE__", messageJson, StringComparison.Ordinal);
        try
        {
            // The traced result is the script's return value, "dispatched" or "queued".
            var result = await _chartWebView.InvokeScript(script);
            ChartTrace($"Chart message {message.Type} invoke result: {result}");
        }
        catch (Exception ex)
        {
            ChartTrace($"Chart message {message.Type} invoke failed: {ex.Message}");
            if (DataContext is MainWindowViewModel viewModel)
            {
                viewModel.StatusMessage = $"Chart bridge invoke failed: {ex.Message}";
            }
        }
    }

    /// <summary>
    /// Creates the WebView once and reuses it. Navigation and message events are marshalled to the
    /// UI thread, because their handlers touch view-model state and chart fields.
    /// </summary>
    private NativeWebView EnsureChartWebView()
    {
        if (_chartWebView is not null)
        {
            return _chartWebView;
        }

        _chartWebView = new NativeWebView();
        _chartWebView.NavigationCompleted += (_, args) =>
        {
            _ = Dispatcher.UIThread.InvokeAsync(async () => await OnChartWebViewNavigationCompletedAsync(args.IsSuccess));
        };
        _chartWebView.WebMessageReceived += (_, args) =>
        {
            _ = Dispatcher.UIThread.InvokeAsync(async () => await HandleChartWebMessageAsync(args.Body ?? string.Empty));
        };
        ChartWebViewHost.Content = _chartWebView;
        ChartTrace("NativeWebView created.");
        return _chartWebView;
    }

    /// <summary>
    /// Detaches the WebView from its host and marks the document unloaded; the version is left as
    /// it is.
    /// </summary>
    private void DestroyChartWebView()
    {
        if (_chartWebView is null)
        {
            return;
        }

        ChartWebViewHost.Content = null;
        _chartWebView = null;
        _chartDocumentLoaded = false;
        ChartTrace("NativeWebView destroyed.");
    }

    /// <summary>
    /// Writes a timestamped console line only when ChartTraceEnabled is set.
    /// </summary>
    private static void ChartTrace(string message)
    {
        if (!ChartTraceEnabled)
        {
            return;
        }

        Console.WriteLine($"{DateTimeOffset.Now:HH:mm:ss.fff} [chart] {message}");
    }

    private ChartEngineDocument? ResolveChartEngineDocument(string engine)
    {
        var instrument = _activeChartCard?.Instrument;
        // A missing or non-positive MinTick falls back to 1, and the price digits are derived from
        // the resulting tick.
        var minTick = instrument?.MinTick is > 0m ? instrument.MinTick : 1m;
        var priceDigits = ResolvePriceDigits(minTick);
        return ChartEngineDocumentBuilder.Resolve(
            EnumerateChartEngineIndexCandidates(),
            new ChartEngineHostOptions(
                Engine: engine,
                PanelTitle: _activeChartCard?.PanelTitle ?? instrument?.DisplaySymbol ?? "Instrument",
                Symbol: ResolveChartSymbol(instrument),
                Exchange: instrument?.Exchange ?? string.Empty,
                Currency: instrument?.Currency ?? string.Empty,
                MinTick: minTick,
                PriceDigits: priceDigits,
                Bars: ToChartBridgeBars(ResolveCurrentChartBars()),
                Trace: ChartTraceEnabled),
            ChartJsonOptions);
    }

    /// <summary>
    /// Candidates are yielded lazily: first the bundled ChartAssets copy beside the executable,
    /// then spikes/chart-engine/dist/index.html in the base directory and in each of its ancestors
    /// up to the root.
    /// </summary>
    private static IEnumerable<string> EnumerateChartEngineIndexCandidates()
    {
        yield return Path.Combine(AppContext.BaseDirectory, "ChartAssets", "chart-engine", "index.html");
        var current = new DirectoryInfo(AppContext.BaseDirectory);
        while (current is not null)
        {
            yield return Path.Combine(current.FullName, "spikes", "chart-engine", "dist", "index.html");
            current = current.Parent;
        }
    }
}
