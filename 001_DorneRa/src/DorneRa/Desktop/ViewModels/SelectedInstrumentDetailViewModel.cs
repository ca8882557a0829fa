/*
 * Holds what a detail pane shows for one selected instrument card, as properties that
 * CommunityToolkit generates with change notification. Apply copies a card's runtime state into
 * these properties. It sets the header, refreshes the session badge, builds feed status text and
 * rows, and fills the benchmark, panel, audio and quote fields. It also renders short text
 * listings of trades, depth levels and five-second bars. A null card resets everything through
 * Clear, and RefreshSession can run alone to update only the badge and its tooltip. Static helpers
 * map feed states to labels and colors, and turn semicolon-separated trading-hour schedules into
 * readable lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class SelectedInstrumentDetailViewModel : ObservableObject
{
    /// <summary>
    /// Each field below becomes a PascalCase property (title becomes Title). Its initializer is the
    /// idle value, and Clear restores that same value.
    /// </summary>
    [ObservableProperty]
    private string title = "No instrument selected";

    [ObservableProperty]
    private string summary = "Select a panel to inspect the quote surface and feed detail.";

    [ObservableProperty]
    private string statusBadgeText = "IDLE";

    [ObservableProperty]
    private string statusBadgeBackground = "#26303A";

    [ObservableProperty]
    private string statusBadgeForeground = "#D4DCE4";

    [ObservableProperty]
    private string statusBadgeToolTip = string.Empty;

    [ObservableProperty]
    private string feeds = string.Empty;

    /// <summary>
    /// Starts as an empty array rather than null, so bindings can enumerate it before any card is
    /// applied.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<FeedStatusRowViewModel> feedRows = Array.Empty<FeedStatusRowViewModel>();

    [ObservableProperty]
    private bool benchmarkVisible;

    [ObservableProperty]
    private string benchmarkStatusText = "No benchmark";

    [ObservableProperty]
    private string benchmarkDisplayText = "None";

    [ObservableProperty]
    private string benchmarkModeText = "-";

    [ObservableProperty]
    private string benchmarkSourceBase100Text = "-";

    [ObservableProperty]
    private string benchmarkBase100Text = "-";

    [ObservableProperty]
    private string benchmarkDeltaText = "-";

    [ObservableProperty]
    private string benchmarkDetailText = "No benchmark relation.";

    [ObservableProperty]
    private string lastText = "-";

    [ObservableProperty]
    private string deltaText = "-";

    [ObservableProperty]
    private string volumeText = "-";

    [ObservableProperty]
    private string volumeRateText = "-";

    [ObservableProperty]
    private string bidSizeText = "-";

    [ObservableProperty]
    private string bidPriceText = "-";

    [ObservableProperty]
    private string askPriceText = "-";

    [ObservableProperty]
    private string askSizeText = "-";

    [ObservableProperty]
    private string fiveSecondBars = string.Empty;

    [ObservableProperty]
    private string lowText = "-";

    [ObservableProperty]
    private string highText = "-";

    [ObservableProperty]
    private string rangeStripText = string.Empty;

    [ObservableProperty]
    private string brokerMessage = string.Empty;

    [ObservableProperty]
    private string trades = string.Empty;

    [ObservableProperty]
    private string depth = string.Empty;

    [ObservableProperty]
    private bool tapeEnabled;

    [ObservableProperty]
    private bool trendPanelEnabled;

    [ObservableProperty]
    private bool chartPanelEnabled;

    [ObservableProperty]
    private TALRIVO.Domain.QuoteTapeDisplayMode tapeDisplayMode = TALRIVO.Domain.QuoteTapeDisplayMode.Trades;

    [ObservableProperty]
    private TALRIVO.Domain.QuoteChartBarInterval chartBarInterval = TALRIVO.Domain.QuoteChartBarInterval.FiveMinutes;

    [ObservableProperty]
    private bool chartVolumeEnabled = true;

    [ObservableProperty]
    private bool depthEnabled;

    [ObservableProperty]
    private bool depthToggleEnabled;

    [ObservableProperty]
    private TALRIVO.Domain.QuoteVoiceMode voiceMode = TALRIVO.Domain.QuoteVoiceMode.None;

    [ObservableProperty]
    private TALRIVO.Domain.QuoteVoiceValueMode voiceValueMode = TALRIVO.Domain.QuoteVoiceValueMode.Last;

    [ObservableProperty]
    private string voiceId = string.Empty;

    [ObservableProperty]
    private int voiceTimerSeconds = 60;

    [ObservableProperty]
    private bool voiceIncludeInstrumentName;

    [ObservableProperty]
    private bool voiceIncludeUnit;

    [ObservableProperty]
    private int voiceIntegerDigitsToDrop;

    [ObservableProperty]
    private int voiceFractionDigitsToSpeak = 3;

    [ObservableProperty]
    private bool priceMoveSoundEnabled;

    [ObservableProperty]
    private string priceMoveSoundPath = string.Empty;

    [ObservableProperty]
    private bool quantityMoveSoundEnabled;

    [ObservableProperty]
    private string quantityMoveSoundPath = string.Empty;

    [ObservableProperty]
    private bool newHighSoundEnabled;

    [ObservableProperty]
    private string newHighSoundPath = string.Empty;

    [ObservableProperty]
    private bool newLowSoundEnabled;

    [ObservableProperty]
    private string newLowSoundPath = string.Empty;

    /// <summary>
    /// Repeats every field initializer by hand. A field added above without a matching line here
    /// would keep the previous instrument's value after Apply receives a null card.
    /// </summary>
    public void Clear()
    {
        Title = "No instrument selected";
        Summary = "Select a panel to inspect the quote surface and feed detail.";
        StatusBadgeText = "IDLE";
        StatusBadgeBackground = "#26303A";
        StatusBadgeForeground = "#D4DCE4";
        StatusBadgeToolTip = string.Empty;
        Feeds = string.Empty;
        FeedRows = Array.Empty<FeedStatusRowViewModel>();
        BenchmarkVisible = false;
        BenchmarkStatusText = "No benchmark";
        BenchmarkDisplayText = "None";
        BenchmarkModeText = "-";
        BenchmarkSourceBase100Text = "-";
        BenchmarkBase100Text = "-";
        BenchmarkDeltaText = "-";
        BenchmarkDetailText = "No benchmark relation.";
        LastText = "-";
        DeltaText = "-";
        VolumeText = "-";
        VolumeRateText = "-";
        BidSizeText = "-";
        BidPriceText = "-";
        AskPriceText = "-";
        AskSizeText = "-";
        FiveSecondBars = string.Empty;
        LowText = "-";
        HighText = "-";
        RangeStripText = string.Empty;
        BrokerMessage = string.Empty;
        Trades = string.Empty;
        Depth = string.Empty;
        TapeEnabled = false;
        TrendPanelEnabled = false;
        ChartPanelEnabled = false;
        TapeDisplayMode = TALRIVO.Domain.QuoteTapeDisplayMode.Trades;
        ChartBarInterval = TALRIVO.Domain.QuoteChartBarInterval.FiveMinutes;
        ChartVolumeEnabled = true;
        DepthEnabled = false;
        DepthToggleEnabled = false;
        VoiceMode = TALRIVO.Domain.QuoteVoiceMode.None;
        VoiceValueMode = TALRIVO.Domain.QuoteVoiceValueMode.Last;
        VoiceId = string.Empty;
        VoiceTimerSeconds = 60;
        VoiceIncludeInstrumentName = false;
        VoiceIncludeUnit = false;
        VoiceIntegerDigitsToDrop = 0;
        VoiceFractionDigitsToSpeak = 3;
        PriceMoveSoundEnabled = false;
        PriceMoveSoundPath = string.Empty;
        QuantityMoveSoundEnabled = false;
        QuantityMoveSoundPath = string.Empty;
        NewHighSoundEnabled = false;
        NewHighSoundPath = string.Empty;
        NewLowSoundEnabled = false;
        NewLowSoundPath = string.Empty;
    }

    /// <summary>
    /// Copies the voice and sound preferences one-to-one with no range checks. A TimerSeconds of 0
    /// is shown as 0.
    /// </summary>
    public void ApplyAudio(TALRIVO.Domain.QuoteAudioPreferences audio)
    {
        VoiceMode = audio.Voice.Mode;
        VoiceValueMode = audio.Voice.ValueMode;
        VoiceId = audio.Voice.VoiceId;
        VoiceTimerSeconds = audio.Voice.TimerSeconds;
        VoiceIncludeInstrumentName = audio.Voice.IncludeInstrumentName;
        VoiceIncludeUnit = audio.Voice.IncludeUnit;
        VoiceIntegerDigitsToDrop = audio.Voice.IntegerDigitsToDrop;
        VoiceFractionDigitsToSpeak = audio.Voice.FractionDigitsToSpeak;
        PriceMoveSoundEnabled = audio.Sounds.PriceMoveEnabled;
        PriceMoveSoundPath = audio.Sounds.PriceMovePath;
        QuantityMoveSoundEnabled = audio.Sounds.QuantityMoveEnabled;
        QuantityMoveSoundPath = audio.Sounds.QuantityMovePath;
        NewHighSoundEnabled = audio.Sounds.NewHighEnabled;
        NewHighSoundPath = audio.Sounds.NewHighPath;
        NewLowSoundEnabled = audio.Sounds.NewLowEnabled;
        NewLowSoundPath = audio.Sounds.NewLowPath;
    }

    public void Apply(InstrumentCardViewModel card, Func<DateTimeOffset, DateTimeOffset> formatDisplayTime)
    {
        // A null card clears the pane instead of throwing, unlike RefreshSession, which leaves the
        // pane untouched on null.
        if (card is null)
        {
            Clear();
            return;
        }

        var state = card.SessionDisplayState;
        Title = $"{state.Instrument.DisplaySymbol} · {state.Instrument.MarketCode}";
        Summary = $"{state.Instrument.SecurityType} | {state.Instrument.Currency}";
        // The badge reads card.LatestState and card.TrackedSessionPhase. Everything else here
        // reads card.SessionDisplayState.
        RefreshSession(card);
        // One stale flag applies to all four feeds. Precision reads "Off" whenever transaction
        // precision is disabled, whatever the tape status is.
        Feeds =
            $"Quote {FormatFeedState(state.QuoteStatus, state.IsStale)} | " +
            $"Bars {FormatFeedState(state.BarsStatus, state.IsStale)} | " +
            $"Precision {(state.Preferences.Feeds.TransactionPrecisionEnabled ? FormatFeedState(state.TapeStatus, state.IsStale) : "Off")} | " +
            $"Depth {FormatFeedState(state.DepthStatus, state.IsStale)}";
        // Rows keep the order Quote, Bars, Precision, Depth. The disabled Precision row is grey
        // with its flag false, which matches what BuildFeedRow passes for any label other than
        // Live.
        FeedRows = new[]
        {
            BuildFeedRow("Quote", state.QuoteStatus, state.IsStale),
            BuildFeedRow("Bars", state.BarsStatus, state.IsStale),
            state.Preferences.Feeds.TransactionPrecisionEnabled
                ? BuildFeedRow("Precision", state.TapeStatus, state.IsStale)
                : new FeedStatusRowViewModel("Precision", "Off", "#6F7A84", false),
            BuildFeedRow("Depth", state.DepthStatus, state.IsStale)
        };
        ApplyBenchmark(state);
        TapeEnabled = state.Preferences.Tape.Visible;
        TrendPanelEnabled = state.Preferences.Trend.Visible;
        ChartPanelEnabled = state.Preferences.Chart.Visible;
        TapeDisplayMode = state.Preferences.Tape.DisplayMode;
        ChartBarInterval = state.Preferences.Chart.BarInterval;
        ChartVolumeEnabled = state.Preferences.Chart.ShowVolume;
        // The toggle is always enabled once a card is applied. Only Clear disables it.
        DepthToggleEnabled = true;
        // Error code 2152 keeps depth on even in the Error state. With the preference on and the
        // state Error, code 2152 gives true and code 309 gives false. A Pending or Live depth feed
        // gives true.
        DepthEnabled = state.Preferences.Feeds.DepthEnabled
            && (state.DepthStatus.ErrorCode == 2152
                || state.DepthStatus.State is not (InstrumentFeedStateKind.Unsupported or InstrumentFeedStateKind.Error));
        ApplyAudio(state.Preferences.Audio);
        LastText = card.LastText;
        DeltaText = card.DeltaText;
        VolumeText = card.DayVolumeText;
        VolumeRateText = card.VolumeRateText;
        BidSizeText = card.BidSizeText;
        BidPriceText = card.BidPriceText;
        AskPriceText = card.AskPriceText;
        AskSizeText = card.AskSizeText;
        FiveSecondBars = FormatBars(state, formatDisplayTime, card.PriceDisplayFormat);
        LowText = card.LowText;
        HighText = card.HighText;
        RangeStripText = card.RangeStripText;
        BrokerMessage = BuildBrokerMessage(state);
        // An empty tape shows a status line such as "Trades: pending". Otherwise the first 8
        // trades are listed in tape order as time, price right-aligned to 8 characters, and size
        // with thousands separators. Invariant culture fixes those separators whatever the user's
        // locale is.
        Trades = state.Tape.Count == 0
            ? BuildEmptyFeedText("Trades", state.TapeStatus, state.IsStale)
            : string.Join(Environment.NewLine, state.Tape.Take(8).Select(trade =>
            {
                // The caller's converter turns the UTC timestamp into the display time before it
                // is formatted as HH:mm:ss.
                var displayTime = formatDisplayTime(trade.TimestampUtc);
                return string.Create(
                    System.Globalization.CultureInfo.InvariantCulture,
                    $"{displayTime:HH:mm:ss}  {card.PriceDisplayFormat.Format(trade.Price, "—"),8}  {trade.Size,8:#,##0}");
            }));
        // Lists at most 6 levels as "[position] bid size @ bid | ask @ ask size". Prices use the
        // card's depth format rather than its quote format, and missing prices show an em dash.
        Depth = state.MarketDepth is null || state.MarketDepth.Levels.Count == 0
            ? BuildEmptyFeedText("Depth", state.DepthStatus, state.IsStale)
            : string.Join(Environment.NewLine, state.MarketDepth.Levels.Take(6).Select(level => string.Create(
                System.Globalization.CultureInfo.InvariantCulture,
                $"[{level.Position}]  {level.BidSize,8:#,##0} @ {card.DepthPriceFormat.Format(level.BidPrice, "—"),8}  |  {card.DepthPriceFormat.Format(level.AskPrice, "—"),8} @ {level.AskSize,8:#,##0}")));
    }

    /// <summary>
    /// Updates only the badge text, colors and tooltip, so it can run on session changes without
    /// rebuilding the other fields.
    /// </summary>
    public void RefreshSession(InstrumentCardViewModel card)
    {
        if (card is null)
        {
            return;
        }

        var badge = ResolveStatusBadge(card.LatestState, card.TrackedSessionPhase);
        StatusBadgeText = badge.Text;
        StatusBadgeBackground = badge.Background;
        StatusBadgeForeground = badge.Foreground;
        StatusBadgeToolTip = BuildStatusBadgeToolTip(card.LatestState, card.TrackedSessionPhase);
    }

    /// <summary>
    /// Badge label plus background and foreground colors as hex strings.
    /// </summary>
    private sealed record StatusBadge(string Text, string Background, string Foreground);

    /// <summary>
    /// The benchmark shows when either the key or the display symbol is non-blank. Otherwise the
    /// fields go back to the same defaults that Clear uses.
    /// </summary>
    private void ApplyBenchmark(TALRIVO.Domain.InstrumentRuntimeState state)
    {
        var indicators = state.Indicators;
        BenchmarkVisible = !string.IsNullOrWhiteSpace(indicators.BenchmarkInstrumentKey)
            || !string.IsNullOrWhiteSpace(indicators.BenchmarkDisplaySymbol);
        if (!BenchmarkVisible)
        {
            BenchmarkStatusText = "No benchmark";
            BenchmarkDisplayText = "None";
            BenchmarkModeText = "-";
            BenchmarkSourceBase100Text = "-";
            BenchmarkBase100Text = "-";
            BenchmarkDeltaText = "-";
            BenchmarkDetailText = "No benchmark relation.";
            return;
        }

        // Prefers the display symbol over the key. The visibility check guarantees that at least
        // one of them is non-blank.
        var displayName = string.IsNullOrWhiteSpace(indicators.BenchmarkDisplaySymbol)
            ? indicators.BenchmarkInstrumentKey
            : indicators.BenchmarkDisplaySymbol;
        // Three states: Base100 in use, a MainTrend value available without Base100, or neither.
        BenchmarkStatusText = indicators.MainTrendUsesBase100
            ? "Base100 ready"
            : indicators.MainTrend.HasValue ? "Fallback available" : "Trend unavailable";
        BenchmarkDisplayText = displayName;
        BenchmarkModeText = string.IsNullOrWhiteSpace(indicators.RelativeStrengthAnchorId)
            ? "Fallback"
            : indicators.RelativeStrengthAnchorId;
        // "0.####" keeps up to four decimals and drops trailing zeros, so 100.50 gives "100.5". No
        // culture is passed, so the decimal separator follows the current culture, unlike the
        // invariant trade and depth lines.
        BenchmarkSourceBase100Text = indicators.SourceBase100?.ToString("0.####") ?? "-";
        BenchmarkBase100Text = indicators.BenchmarkBase100?.ToString("0.####") ?? "-";
        // The three-section format signs the value explicitly: 1.23456 gives "+1.2346", -0.5 gives
        // "-0.5" and zero gives "0". A missing trend shows an em dash, not the hyphen used by the
        // other benchmark fields.
        BenchmarkDeltaText = indicators.MainTrend?.ToString("+0.####;-0.####;0") ?? "—";
        // A non-blank RelativeStrengthStatus is shown as it is. Otherwise the text depends on
        // whether Base100 is active.
        BenchmarkDetailText = string.IsNullOrWhiteSpace(indicators.RelativeStrengthStatus)
            ? indicators.MainTrendUsesBase100
                ? "Base100 relative strength is active."
                : "Fallback relative trend until Base100 anchor is ready."
            : indicators.RelativeStrengthStatus;
    }

    /// <summary>
    /// Staleness changes only Live and Delayed into "Stale". A Frozen feed stays "Frozen". Any kind
    /// not listed reads "Inactive". ResolveFeedBrush, FormatFeedDetailState and BuildFeedRow
    /// compare these exact strings, so renaming one changes colors and texts elsewhere.
    /// </summary>
    internal static string FormatFeedState(TALRIVO.Domain.InstrumentFeedStatus status, bool isStale)
        => status.State switch
        {
            InstrumentFeedStateKind.Live when isStale => "Stale",
            InstrumentFeedStateKind.Live => "Live",
            InstrumentFeedStateKind.Frozen => "Frozen",
            InstrumentFeedStateKind.Delayed when isStale => "Stale",
            InstrumentFeedStateKind.Delayed => "Delayed",
            InstrumentFeedStateKind.DelayedFrozen => "Delayed frozen",
            InstrumentFeedStateKind.Pending => "Pending",
            InstrumentFeedStateKind.Unsupported => "Unavailable",
            InstrumentFeedStateKind.Error when IsPermissionLimit(status) => "Permission",
            InstrumentFeedStateKind.Error => "Error",
            _ => "Inactive"
        };

    /// <summary>
    /// The row is flagged only when the label is exactly "Live". A stale live feed is therefore not
    /// flagged.
    /// </summary>
    private static FeedStatusRowViewModel BuildFeedRow(string label, TALRIVO.Domain.InstrumentFeedStatus status, bool isStale)
    {
        var state = FormatFeedState(status, isStale);
        return new FeedStatusRowViewModel(label, state, ResolveFeedBrush(status, state), state == "Live");
    }

    /// <summary>
    /// Colors are chosen from the label string. "Stale" is not listed, so it takes the default
    /// grey.
    /// </summary>
    private static string ResolveFeedBrush(TALRIVO.Domain.InstrumentFeedStatus status, string state)
        => state switch
        {
            "Live" => "#41D17D",
            "Delayed" or "Frozen" or "Delayed frozen" or "Pending" => "#D6A94A",
            "Unavailable" or "Inactive" => "#6F7A84",
            "Permission" or "Error" => "#E45858",
            _ => "#6F7A84"
        };

    /// <summary>
    /// Appends the error code when one exists. A Pending feed with no code gives "Trades: pending".
    /// A Depth error with code 309 gives "Depth: error (309)" unless its message matches a
    /// permission phrase.
    /// </summary>
    internal static string BuildEmptyFeedText(string label, TALRIVO.Domain.InstrumentFeedStatus status, bool isStale)
        => $"{label}: {FormatFeedDetailState(status, isStale)}{(status.ErrorCode is { } code ? $" ({code})" : string.Empty)}";

    /// <summary>
    /// The checks run in priority order: the depth limit code 309, then a usable quote alongside
    /// optional-feed permission limits, then a frozen or delayed quote, then the
    /// delayed-mode-disabled error, then the last broker message. The first match wins.
    /// </summary>
    private static string BuildBrokerMessage(TALRIVO.Domain.InstrumentRuntimeState state)
    {
        if (state.DepthStatus.ErrorCode == 309)
        {
            return "IB refused an order book because its limit was reached (309). The quota is shared with TWS and other API clients. Disable an unused book, then click Depth again.";
        }

        // The "is" pattern covers all four states before "&&" applies. A Live quote with no
        // optional limits falls past the next check to the last broker message.
        if (state.QuoteStatus.State is InstrumentFeedStateKind.Live or InstrumentFeedStateKind.Frozen or InstrumentFeedStateKind.Delayed or InstrumentFeedStateKind.DelayedFrozen
            && HasOptionalPermissionLimit(state))
        {
            var state_text = state.QuoteStatus.State switch
            {
                InstrumentFeedStateKind.Frozen => "Quote is frozen and usable",
                InstrumentFeedStateKind.Delayed => "Quote is delayed and usable",
                InstrumentFeedStateKind.DelayedFrozen => "Quote is delayed frozen and usable",
                _ => "Quote is usable"
            };
            return "Broker: " + state_text
                + "; optional bars/trades/depth need market-data permissions or exchange support.";
        }

        // Uses the detail label, so a stale delayed quote reads "Broker: Quote is stale and
        // usable."
        if (state.QuoteStatus.State is InstrumentFeedStateKind.Frozen or InstrumentFeedStateKind.Delayed or InstrumentFeedStateKind.DelayedFrozen)
            return "Broker: Quote is " + FormatFeedDetailState(state.QuoteStatus, state.IsStale) + " and usable.";

        // Matches on the message text alone, so only an Error whose message holds that phrase
        // reaches this text.
        if (state.QuoteStatus.State == InstrumentFeedStateKind.Error && IsDelayedModeDisabled(state.QuoteStatus))
            return "Broker: Live market data was requested and IB did not provide delayed fallback for this quote.";

        // A blank last message yields an empty string rather than a "Broker:" prefix with nothing
        // after it.
        if (string.IsNullOrWhiteSpace(state.LastBrokerMessage))
            return string.Empty;

        return state.LastBrokerErrorCode is { } code
            ? $"Broker: {state.LastBrokerMessage} ({code})"
            : $"Broker: {state.LastBrokerMessage}";
    }

    /// <summary>
    /// Checks only the bars, tape and depth feeds. A permission limit on the quote itself does not
    /// count here.
    /// </summary>
    private static bool HasOptionalPermissionLimit(TALRIVO.Domain.InstrumentRuntimeState state)
        => IsPermissionLimit(state.BarsStatus) || IsPermissionLimit(state.TapeStatus) || IsPermissionLimit(state.DepthStatus);

    /// <summary>
    /// Requires the Error state and excludes code 2152 even when the message mentions permission.
    /// Codes 354, 420, 10089 or 10189 match, and so do the three phrases, compared without regard
    /// to case.
    /// </summary>
    private static bool IsPermissionLimit(TALRIVO.Domain.InstrumentFeedStatus status)
        => status.ErrorCode != 2152
           && status.State == InstrumentFeedStateKind.Error
           && (status.ErrorCode is 354 or 420 or 10089 or 10189
               || status.Message.Contains("permission", StringComparison.OrdinalIgnoreCase)
               || status.Message.Contains("not subscribed", StringComparison.OrdinalIgnoreCase)
               || status.Message.Contains("market data subscription", StringComparison.OrdinalIgnoreCase));

    private static bool IsDelayedModeDisabled(TALRIVO.Domain.InstrumentFeedStatus status)
        => status.Message.Contains("delayed market data is not enabled", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Lowercases the short label, so "Delayed frozen" becomes "delayed frozen". "Permission" is
    /// widened to "permission limit" so it reads as a sentence.
    /// </summary>
    private static string FormatFeedDetailState(TALRIVO.Domain.InstrumentFeedStatus status, bool isStale)
    {
        var label = FormatFeedState(status, isStale);
        return label == "Permission" ? "permission limit" : label.ToLowerInvariant();
    }

    /// <summary>
    /// Precedence: a general halt, then a volatility halt, regardless of feed state. A null quote
    /// skips both halt checks. Next come the non-regular session phases, then staleness, then the
    /// quote feed state. The Regular phase goes straight to the staleness and feed-state checks.
    /// </summary>
    private static StatusBadge ResolveStatusBadge(TALRIVO.Domain.InstrumentRuntimeState state, TrackedSessionPhase phase)
    {
        if (state.Quote?.HaltState == TradingHaltState.GeneralHalt)
        {
            return new StatusBadge("HALTED", "#6F1D1B", "#FFE0DE");
        }

        if (state.Quote?.HaltState == TradingHaltState.VolatilityHalt)
        {
            return new StatusBadge("VOL HALT", "#7A4F00", "#FFE7B0");
        }

        // A session phase sets the badge only while the quote is not in error.
        if (phase == TrackedSessionPhase.PreMarket && state.QuoteStatus.State != InstrumentFeedStateKind.Error)
        {
            return new StatusBadge("PRE-MARKET", "#3E3420", "#F2D384");
        }

        if (phase == TrackedSessionPhase.AfterHours && state.QuoteStatus.State != InstrumentFeedStateKind.Error)
        {
            return new StatusBadge("AFTER HOURS", "#3E3420", "#F2D384");
        }

        if (phase == TrackedSessionPhase.Closed && state.QuoteStatus.State != InstrumentFeedStateKind.Error)
        {
            return new StatusBadge("CLOSED", "#302F35", "#D8DCE3");
        }

        // Equivalent to IsStale && (Live or Delayed). A stale Frozen quote still shows FROZEN.
        if (state.IsStale && state.QuoteStatus.State is InstrumentFeedStateKind.Live or InstrumentFeedStateKind.Delayed)
        {
            return new StatusBadge("STALE", "#503B13", "#FFE3A3");
        }

        // An Error with code 354 shows PERMISSION. Kinds not listed show NO QUOTE in the same
        // colors as the idle badge set by Clear.
        return state.QuoteStatus.State switch
        {
            InstrumentFeedStateKind.Live => new StatusBadge("LIVE", "#143C2A", "#90E0B5"),
            InstrumentFeedStateKind.Frozen => new StatusBadge("FROZEN", "#20364C", "#B9D7F4"),
            InstrumentFeedStateKind.Delayed => new StatusBadge("DELAYED", "#3D3216", "#F2D384"),
            InstrumentFeedStateKind.DelayedFrozen => new StatusBadge("D-FROZEN", "#342B43", "#D8C5FF"),
            InstrumentFeedStateKind.Pending => new StatusBadge("PENDING", "#303844", "#D7E2EC"),
            InstrumentFeedStateKind.Error when IsPermissionLimit(state.QuoteStatus) => new StatusBadge("PERMISSION", "#4D2B16", "#FFC59F"),
            InstrumentFeedStateKind.Error => new StatusBadge("ERROR", "#4A1F1F", "#FFC1C1"),
            _ => new StatusBadge("NO QUOTE", "#26303A", "#D4DCE4")
        };
    }

    /// <summary>
    /// Builds a multi-line tooltip: session and hours name, time zone, then the trading and liquid
    /// schedules, each under its own heading. Phases outside the four listed read "Unknown", and a
    /// blank time zone shows "-".
    /// </summary>
    private static string BuildStatusBadgeToolTip(TALRIVO.Domain.InstrumentRuntimeState state, TrackedSessionPhase phase)
    {
        var sessionLabel = phase switch
        {
            TrackedSessionPhase.Regular => "Open",
            TrackedSessionPhase.PreMarket => "Pre-market",
            TrackedSessionPhase.AfterHours => "After hours",
            TrackedSessionPhase.Closed => "Closed",
            _ => "Unknown"
        };
        var tradingHoursName = InstrumentAcquisitionHours.Name(state.Preferences.Feeds);
        var timeZone = string.IsNullOrWhiteSpace(state.Instrument.TimeZoneId) ? "-" : state.Instrument.TimeZoneId;
        return $"Session: {sessionLabel} · {tradingHoursName}{Environment.NewLine}" +
               $"Time zone: {timeZone}{Environment.NewLine}" +
               $"Trading hours:{Environment.NewLine}" +
               $"{FormatScheduleForToolTip(state.Instrument.TradingHours)}{Environment.NewLine}" +
               $"Liquid hours:{Environment.NewLine}" +
               $"{FormatScheduleForToolTip(state.Instrument.LiquidHours)}";
    }

    /// <summary>
    /// Splits on ';', trims entries and drops empty ones, then puts each formatted segment on its
    /// own line. A null or blank schedule gives "-".
    /// </summary>
    private static string FormatScheduleForToolTip(string? schedule)
    {
        if (string.IsNullOrWhiteSpace(schedule))
        {
            return "-";
        }

        return string.Join(
            Environment.NewLine,
            schedule.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Select(FormatScheduleSegment));
    }

    /// <summary>
    /// Splits at the first colon into a date part and an hours part. A segment with no colon, or
    /// with the colon first or last, is returned unchanged.
    /// </summary>
    private static string FormatScheduleSegment(string segment)
    {
        var separatorIndex = segment.IndexOf(':', StringComparison.Ordinal);
        if (separatorIndex <= 0 || separatorIndex >= segment.Length - 1)
        {
            return segment;
        }

        var date = FormatScheduleDate(segment[..separatorIndex]);
        var hours = segment[(separatorIndex + 1)..];
        // A CLOSED hours part, in any case, renders as "<date>: closed".
        if (hours.Equals("CLOSED", StringComparison.OrdinalIgnoreCase))
        {
            return $"{date}: closed";
        }

        // Windows are comma-separated. Each one receives the raw segment date, not the reformatted
        // one, so FormatScheduleWindow compares raw strings.
        var windows = string.Join(", ", hours
            .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Select(window => FormatScheduleWindow(window, segment[..separatorIndex])));
        return $"{date}: {windows}";
    }

    private static string FormatScheduleWindow(string window, string segmentDate)
    {
        // Splits on the first hyphen only. A window with no hyphen is returned unchanged.
        // "0930-1600" becomes "09:30-16:00".
        var points = window.Split('-', 2, StringSplitOptions.TrimEntries);
        if (points.Length != 2)
        {
            return window;
        }

        // Points without a date take the segment's date; the end date is shown
        // only when it differs from the start date.
        var startDate = ExtractSchedulePointDate(points[0]) ?? segmentDate;
        var endDate = ExtractSchedulePointDate(points[1]) ?? segmentDate;
        var startTime = FormatScheduleTime(points[0]);
        var endTime = FormatScheduleTime(points[1]);
        return startDate.Equals(endDate, StringComparison.Ordinal)
            ? $"{startTime}-{endTime}"
            : $"{startTime}-{FormatScheduleDate(endDate)} {endTime}";
    }

    /// <summary>
    /// An eight-character value is reordered as its last two characters, a slash, then characters
    /// five and six: "abcdefgh" becomes "gh/ef". Any other length is returned as it is.
    /// </summary>
    private static string FormatScheduleDate(string value)
        => value.Length == 8 ? $"{value[6..8]}/{value[4..6]}" : value;

    /// <summary>
    /// Returns the text before the first colon, or null when there is no colon or it comes first. A
    /// null lets the caller fall back to the segment date.
    /// </summary>
    private static string? ExtractSchedulePointDate(string value)
    {
        var trimmed = value.Trim();
        var separatorIndex = trimmed.IndexOf(':', StringComparison.Ordinal);
        return separatorIndex <= 0 ? null : trimmed[..separatorIndex];
    }

    /// <summary>
    /// Strips any date prefix before the first colon, then inserts a colon into a four-character
    /// time: "0930" becomes "09:30". Any other length returns the original untrimmed input, date
    /// prefix included.
    /// </summary>
    private static string FormatScheduleTime(string value)
    {
        var trimmed = value.Trim();
        var separatorIndex = trimmed.IndexOf(':', StringComparison.Ordinal);
        if (separatorIndex > 0)
        {
            trimmed = trimmed[(separatorIndex + 1)..];
        }

        return trimmed.Length == 4 ? $"{trimmed[..2]}:{trimmed[2..]}" : value;
    }

    /// <summary>
    /// An empty bar list gives a status line such as "5 sec: pending". Otherwise the method lists
    /// at most 10 bars as time, close, volume and trade count.
    /// </summary>
    private static string FormatBars(
        TALRIVO.Domain.InstrumentRuntimeState state,
        Func<DateTimeOffset, DateTimeOffset> formatDisplayTime,
        DeskPriceFormat priceFormat)
    {
        if (state.Bars.Count == 0)
        {
            return BuildEmptyFeedText("5 sec", state.BarsStatus, state.IsStale);
        }

        var lines = state.Bars.Take(10).Select(bar =>
        {
            var displayTime = formatDisplayTime(bar.TimestampUtc);
            return string.Create(
                System.Globalization.CultureInfo.InvariantCulture,
                $"{displayTime:HH:mm:ss}  {priceFormat.Format(bar.Close, "—"),8}  {bar.Volume,8:#,##0}  {bar.TradeCount,3}");
        });
        // The header is spaced by hand to line up with the 8-, 8- and 3-character columns used for
        // each bar.
        return "Time         Last       Volume    N" + Environment.NewLine + string.Join(Environment.NewLine, lines);
    }
}
