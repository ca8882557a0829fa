/*
 * Shows one instrument's trades or five-second bars for the current market session, read page by
 * page from SessionTapeHistory off the UI thread. Opening the window starts a one-second timer and
 * a first read. Each tick reads again only while following live and the card's tape, bars or
 * other-operations object has changed by reference. Scrolling down freezes the view, and reaching
 * the bottom either reveals more rows of the current page or reads the page before that page's
 * Before point. The _loading flag keeps reads one at a time; a request for older rows that arrives
 * during a live read is queued and replayed afterwards.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Loc = DorneRa.Desktop.Localization.Loc;

namespace DorneRa.Desktop
{
    /// <summary>
    /// 单个合约本次会话的成交记录列表。数据按会话边界分页读取,向下滚动到底部时加载更早
    /// 的数据,跟随实时时每秒检查一次是否有新数据。
    /// </summary>
    public partial class SessionTapeWindow : Window
    {
        /// <summary>
        /// Number of rows revealed per step. It is also how many leading rows ApplyPage compares to
        /// decide that a live read brought nothing new.
        /// </summary>
        private const int RowsPerScroll = 200;

        private readonly InstrumentCardViewModel? _card;
        /// <summary>
        /// Null only when the parameterless constructor is used; every read and load then returns
        /// early.
        /// </summary>
        private readonly SessionTapeHistory? _history;
        /// <summary>
        /// Fixed at construction from the card's preferences, so the mode chosen when the window
        /// opens stays in force.
        /// </summary>
        private readonly QuoteTapeDisplayMode _mode;
        private readonly CancellationTokenSource _lifetime = new();
        private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
        private readonly ObservableCollection<TapePrintRowViewModel> _rows = new();
        // Raw prices, parallel to _rows, so a price-format change reformats
        // the shown rows without a re-read.
        private readonly System.Collections.Generic.List<decimal> _rowPrices = new();

        /// <summary>
        /// Session windows of the last applied page; older reads reuse them so paging stays inside
        /// that session instead of resolving one at the current time.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<MarketSessionWindow> _session =
            Array.Empty<MarketSessionWindow>();
        private SessionTapeHistory.Page? _page;
        /// <summary>
        /// How many rows of _page are already in _rows. Once it reaches the page's row count, more
        /// rows need a new read, which is possible only while HasMore is true.
        /// </summary>
        private int _shownInPage;
        /// <summary>
        /// Set when older rows are asked for during a live read; ReadAsync replays it once after
        /// that read finishes.
        /// </summary>
        private bool _olderRequested;
        private bool _loadingOlder;
        private bool CanLoadOlder => _page is not null &&
            (_shownInPage < _page.Rows.Count || _page.HasMore);
        private bool _following = true;
        private bool _loading;
        private bool _closed;
        private bool _loadFailed;
        /// <summary>
        /// References captured at the last live read; OnLiveTick compares them by reference, so
        /// only a replaced object triggers another read.
        /// </summary>
        private object? _lastSource;
        private object? _lastOtherOperations;

        public SessionTapeWindow()
        {
            InitializeComponent();
        }

        internal SessionTapeWindow(InstrumentCardViewModel card, SessionTapeHistory history) : this()
        {
            _card = card;
            card.PropertyChanged += OnCardPropertyChanged;
            _history = history;
            _mode = card.LatestState.Preferences.Tape.DisplayMode;
            Loc.Bind(this, TitleProperty, "Tape_Title", card.PanelTitle);
            InstrumentHeading.Text = card.PanelTitle;
            Loc.Bind(SizeHeading, TextBlock.TextProperty,
                _mode == QuoteTapeDisplayMode.Trades ? "Tape_Size" : "Tape_Volume");
            Loc.Bind(SessionHeading, TextBlock.TextProperty,
                _mode == QuoteTapeDisplayMode.Trades ? "Tape_Trades" : "Tape_FiveSecondBars");
            Localization.LocalizationService.Current.PropertyChanged += OnLanguageChanged;
            TapeList.ItemsSource = _rows;
            // Direct and Bubble let the ScrollChanged raised by the list's inner ScrollViewer
            // reach the handler.
            TapeList.AddHandler(ScrollViewer.ScrollChangedEvent, OnScrollChanged,
                RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // Tunnel sees the wheel first. At the bottom the offset cannot grow, so no
            // ScrollChanged fires, and the wheel becomes the trigger for older rows.
            TapeList.AddHandler(InputElement.PointerWheelChangedEvent, OnWheel,
                RoutingStrategies.Tunnel);
            Opened += OnOpened;
            Closed += OnClosed;
            _timer.Tick += OnLiveTick;
            UpdateStatus();
        }

        private async void OnOpened(object? sender, EventArgs e)
        {
            _timer.Start();
            await ReadAsync(false);
        }

        private void OnClosed(object? sender, EventArgs e)
        {
            _closed = true;
            _timer.Stop();
            if (_card is not null) _card.PropertyChanged -= OnCardPropertyChanged;
            Localization.LocalizationService.Current.PropertyChanged -= OnLanguageChanged;
            // Cancel runs before Dispose so a pending read sees a cancelled token and ends quietly
            // in its OperationCanceledException filter.
            _lifetime.Cancel();
            _lifetime.Dispose();
        }

        private async void OnLiveTick(object? sender, EventArgs e)
        {
            // No polling while frozen, during a read, or after a failure; after a failure, Return
            // to live restarts reading.
            if (_card is null || !_following || _loading || _loadFailed) return;
            var state = _card.LatestState;
            var source = _mode == QuoteTapeDisplayMode.Trades
                ? (object)state.Tape : state.Bars;
            if (!ReferenceEquals(_lastSource, source)
                || (_mode == QuoteTapeDisplayMode.Trades
                    && !ReferenceEquals(_lastOtherOperations, state.OtherOperations)))
            {
                await ReadAsync(false);
            }
        }

        private async void OnScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            // Only downward movement away from the top counts, so ScrollToHome in OnReturnToLive
            // does not freeze the view again.
            if (e.Source is not ScrollViewer scroll || e.OffsetDelta.Y <= 0 || scroll.Offset.Y <= 0) return;
            Freeze();
            if (AtBottom(scroll)) await LoadOlderAsync();
        }

        private async void OnWheel(object? sender, PointerWheelEventArgs e)
        {
            if (!(e.Delta.Y < 0) || !CanLoadOlder
                || TapeList.Scroll is not ScrollViewer scroll
                || !AtBottom(scroll)) return;
            e.Handled = true;
            await LoadOlderAsync();
        }

        private async Task LoadOlderAsync()
        {
            if (_card is null || !CanLoadOlder) return;
            Freeze();
            if (_loading)
            {
                // During a live read the request is queued. During an older read it is dropped,
                // because that read already extends the list.
                _olderRequested = !_loadingOlder;
                return;
            }
            var page = _page;
            // Rows already held in memory are revealed first; the store is read only when the page
            // is used up.
            if (page is not null && _shownInPage < page.Rows.Count)
                AppendNextRows(page.Rows);
            else
                await ReadAsync(true);
        }

        private void Freeze()
        {
            if (!_following || _page == null) return;
            _following = false;
            UpdateStatus();
        }

        private async void OnReturnToLive(object? sender, RoutedEventArgs e)
        {
            if (_loading) return;
            _olderRequested = false;
            _following = true;
            // Clearing _page makes ApplyPage rebuild the rows instead of keeping them as
            // unchanged.
            _page = null;
            if (TapeList.Scroll is ScrollViewer scroll) scroll.ScrollToHome();
            await ReadAsync(false);
        }

        /// <summary>
        /// Allows one pixel of slack: extent 5000, viewport 600 and offset 4399.5 leave 0.5, which
        /// counts as the bottom.
        /// </summary>
        private static bool AtBottom(ScrollViewer scroll) =>
            scroll.Extent.Height - scroll.Viewport.Height - scroll.Offset.Y <= 1;

        private async Task ReadAsync(bool older)
        {
            if (_card is null || _history is null || _closed || _loading
                || (older && _page?.HasMore != true)) return;
            var state = _card.LatestState;
            var now = DateTimeOffset.UtcNow;
            // Older reads keep the stored session and read back from the page's Before. Live reads
            // resolve the session at now and read back from now.
            var session = older ? _session : SessionTapeHistory.ResolveSession(state, now);
            var before = older ? _page!.Before : now;
            var token = _lifetime.Token;
            _loading = true;
            _loadingOlder = older;
            _loadFailed = false;
            if (!older)
            {
                // Recorded before the read starts, so a tape change during the read triggers
                // another read on the next tick.
                _lastSource = _mode == QuoteTapeDisplayMode.Trades
                    ? (object)state.Tape : state.Bars;
                _lastOtherOperations = state.OtherOperations;
            }
            UpdateStatus();
            try
            {
                var page = await Task.Run(
                    () => _history!.ReadPageAsync(state, _mode, session, before, token), token);
                // A live result is dropped if the user froze the view during the read, so the rows
                // being inspected are not replaced.
                if (!_closed && (older || _following))
                    ApplyPage(session, page, older);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                // The failure is logged and flagged, so the status shows the read failure and
                // Return to live becomes enabled.
                Trace.TraceWarning("Session tape: {0}", ex);
                _loadFailed = true;
            }
            finally
            {
                _loading = false;
                if (!_closed) UpdateStatus();
            }
            // Runs after _loading is cleared, so the queued LoadOlderAsync can proceed.
            if (_olderRequested)
            {
                _olderRequested = false;
                await LoadOlderAsync();
            }
        }

        private void ApplyPage(System.Collections.Generic.IReadOnlyList<MarketSessionWindow> session,
                               SessionTapeHistory.Page page, bool older)
        {
            var previous = _page;
            _page = page;
            _session = session;
            // A periodic reread whose first 200 rows equal the previous page keeps the shown rows
            // and scroll position; _page is still replaced.
            if (!older && previous is not null
                && previous.Rows.Take(RowsPerScroll).SequenceEqual(page.Rows.Take(RowsPerScroll)))
                return;
            _shownInPage = 0;
            // Older pages are appended below the existing rows; a live page replaces them.
            if (!older)
            {
                _rows.Clear();
                _rowPrices.Clear();
            }
            AppendNextRows(page.Rows);
        }

        private void AppendNextRows(System.Collections.Generic.IReadOnlyList<SessionTapeHistory.Entry> rows)
        {
            // With 200 rows shown and 450 in the page, end is 400; the next call stops at 450.
            var end = Math.Min(_shownInPage + RowsPerScroll, rows.Count);
            var format = _card?.PriceDisplayFormat ?? default(DeskPriceFormat);
            while (_shownInPage < end)
            {
                var entry = rows[_shownInPage];
                var row = new TapePrintRowViewModel();
                row.Update(
                    entry.Time.ToLocalTime().ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                    format.Format(entry.Price > 0 ? entry.Price : (decimal?)null, "-"),
                    InstrumentCardViewModel.FormatWholeNumber(entry.Size));
                // Keeps _rowPrices index-aligned with _rows for reformatting.
                _rowPrices.Add(entry.Price);
                _rows.Add(row);
                _shownInPage++;
            }
            UpdateStatus();
        }

        private void OnCardPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "PriceDisplayFormat" || _card is null) return;
            for (var i = 0; i < _rows.Count; i++)
            {
                var price = _rowPrices[i];
                _rows[i].PriceText = _card.PriceDisplayFormat.Format(
                    price > 0 ? price : (decimal?)null, "-");
            }
        }

        private void OnLanguageChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Language") UpdateStatus();
        }

        private void UpdateStatus()
        {
            // Enabled when frozen or after a failure, and never while a read is running.
            ReturnToLive.IsEnabled = !_loading && (!_following || _loadFailed);
            // Failure outranks loading, loading shows only when frozen or empty, and a frozen view
            // with nothing older reports the oldest rows.
            Status.Text = Loc.Text(
                _loadFailed ? "Tape_ReadFailed"
                : _loading && (!_following || _rows.Count == 0) ? "Tape_Loading"
                : _rows.Count == 0 ? "Tape_Empty"
                : _following ? "Tape_Live"
                : CanLoadOlder ? "Tape_Frozen"
                : "Tape_Oldest");
        }
    }
}
