/*
 * Holds the bindable text, flags and settings shown for one selected instrument and fills them
 * from an InstrumentCardViewModel and its latest runtime state. Apply copies the card's
 * preformatted price texts and the instrument's preferences. It also derives the status badge,
 * feed summary and rows, benchmark block, broker message and fixed-width listings of trades, depth
 * and bars, while Clear puts back the idle defaults. Feed states all pass through FormatFeedState,
 * and its exact label strings are then matched again to pick row brushes, the live flag and
 * lowercase detail wording, so renaming a label changes all of these. Every public property is
 * generated by the MVVM toolkit from its private field, so each assignment below raises change
 * notification.
 */
using System.Linq;
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TALRIVO.Desktop.ViewModels;

public sealed partial class SelectedInstrumentDetailViewModel : ObservableObject
{
    /// <summary>
    /// The initial values of these fields are the idle state, and Clear writes the same values
    /// back, so a changed default has to be changed in both places.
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
    /// Starts as an empty array rather than null; Apply always replaces it with exactly four rows,
    /// and Clear empties it again.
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

    /// <summary>
    /// Holds either a header line plus up to ten bar rows from FormatBars, or a single empty-feed
    /// line such as "5 sec: pending".
    /// </summary>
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
    private QuoteTapeDisplayMode tapeDisplayMode = QuoteTapeDisplayMode.Bligh;

    [ObservableProperty]
    private QuoteChartBarInterval chartBarInterval = QuoteChartBarInterval.FiveSeconds;

    [ObservableProperty]
    private bool chartVolumeEnabled = true;

    /// <summary>
    /// Only true when DepthToggleEnabled is also true; Apply enforces this whatever the stored
    /// preference says.
    /// </summary>
    [ObservableProperty]
    private bool depthEnabled;

    [ObservableProperty]
    private bool depthToggleEnabled;

    [ObservableProperty]
    private QuoteVoiceMode voiceMode = QuoteVoiceMode.PriceOnly;

    [ObservableProperty]
    private QuoteVoiceValueMode voiceValueMode = QuoteVoiceValueMode.Last;

    [ObservableProperty]
    private string voiceId = string.Empty;

    /// <summary>
    /// Default spoken-interval value that Clear restores along with the other voice settings.
    /// </summary>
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
    /// Restores every property to the same value as its field initializer; Apply calls it when it
    /// gets a null card, so the panel goes back to its idle look.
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
        TapeDisplayMode = QuoteTapeDisplayMode.Bligh;
        ChartBarInterval = QuoteChartBarInterval.FiveSeconds;
        ChartVolumeEnabled = true;
        DepthEnabled = false;
        DepthToggleEnabled = false;
        VoiceMode = QuoteVoiceMode.PriceOnly;
        VoiceValueMode = QuoteVoiceValueMode.Last;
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
    /// formatDisplayTime converts each UTC timestamp before it is printed as HH:mm:ss, and it is
    /// applied to every trade and bar row built here. Status and preference values come from the
    /// card's LatestState snapshot, while price, size and range texts are taken already formatted
    /// from the card.
    /// </summary>
    public void Apply(
        InstrumentCardViewModel card,
        Func<DateTimeOffset, DateTimeOffset> formatDisplayTime)
    {
        if (card is null)
        {
            Clear();
            return;
        }

        var state = card.LatestState;
        Title = $"{state.Instrument.DisplaySymbol} · {state.Instrument.MarketCode}";
        Summary = $"{state.Instrument.SecurityType} | {state.Instrument.Currency}";
        var statusBadge = ResolveStatusBadge(state);
        StatusBadgeText = statusBadge.Text;
        StatusBadgeBackground = statusBadge.Background;
        StatusBadgeForeground = statusBadge.Foreground;
        StatusBadgeToolTip = BuildStatusBadgeToolTip(state);
        // All four feeds share the one IsStale flag, so a stale instrument can read, for example,
        // "Quote Stale | Bars Stale | Trades Permission | Depth Inactive" when bars are active,
        // trades hit a permission error and depth is off.
        Feeds = $"Quote {FormatFeedState(state.QuoteStatus, state.IsStale)} | " +
            $"Bars {FormatFeedState(state.BarsStatus, state.IsStale)} | " +
            $"Trades {FormatFeedState(state.TapeStatus, state.IsStale)} | " +
            $"Depth {FormatFeedState(state.DepthStatus, state.IsStale)}";
        // Builds the same four feeds in the same order as the Feeds text, each row with its label,
        // state text, brush and live flag.
        FeedRows =
        [
            BuildFeedRow("Quote", state.QuoteStatus, state.IsStale),
            BuildFeedRow("Bars", state.BarsStatus, state.IsStale),
            BuildFeedRow("Trades", state.TapeStatus, state.IsStale),
            BuildFeedRow("Depth", state.DepthStatus, state.IsStale)
        ];
        ApplyBenchmark(state);
        TapeEnabled = state.Preferences.Tape.Visible;
        TrendPanelEnabled = state.Preferences.Trend.Visible;
        ChartPanelEnabled = state.Preferences.Chart.Visible;
        TapeDisplayMode = state.Preferences.Tape.DisplayMode;
        ChartBarInterval = state.Preferences.Chart.BarInterval;
        ChartVolumeEnabled = state.Preferences.Chart.ShowVolume;
        // DepthToggleEnabled is set first because DepthEnabled reads it; an unavailable or
        // permission-limited depth feed turns depth off even when the preference has it on.
        DepthToggleEnabled = CanToggleDepth(state.DepthStatus);
        DepthEnabled = DepthToggleEnabled && state.Preferences.Feeds.DepthEnabled;
        VoiceMode = state.Preferences.Audio.Voice.Mode;
        VoiceValueMode = state.Preferences.Audio.Voice.ValueMode;
        VoiceId = state.Preferences.Audio.Voice.VoiceId;
        VoiceTimerSeconds = state.Preferences.Audio.Voice.TimerSeconds;
        VoiceIncludeInstrumentName = state.Preferences.Audio.Voice.IncludeInstrumentName;
        VoiceIncludeUnit = state.Preferences.Audio.Voice.IncludeUnit;
        VoiceIntegerDigitsToDrop = state.Preferences.Audio.Voice.IntegerDigitsToDrop;
        VoiceFractionDigitsToSpeak = state.Preferences.Audio.Voice.FractionDigitsToSpeak;
        PriceMoveSoundEnabled = state.Preferences.Audio.Sounds.PriceMoveEnabled;
        PriceMoveSoundPath = state.Preferences.Audio.Sounds.PriceMovePath;
        QuantityMoveSoundEnabled = state.Preferences.Audio.Sounds.QuantityMoveEnabled;
        QuantityMoveSoundPath = state.Preferences.Audio.Sounds.QuantityMovePath;
        NewHighSoundEnabled = state.Preferences.Audio.Sounds.NewHighEnabled;
        NewHighSoundPath = state.Preferences.Audio.Sounds.NewHighPath;
        NewLowSoundEnabled = state.Preferences.Audio.Sounds.NewLowEnabled;
        NewLowSoundPath = state.Preferences.Audio.Sounds.NewLowPath;
        LastText = card.LastText;
        DeltaText = card.DeltaText;
        VolumeText = card.DayVolumeText;
        VolumeRateText = card.VolumeRateText;
        BidSizeText = card.BidSizeText;
        BidPriceText = card.BidPriceText;
        AskPriceText = card.AskPriceText;
        AskSizeText = card.AskSizeText;
        FiveSecondBars = FormatBars(state, formatDisplayTime);
        LowText = card.LowText;
        HighText = card.HighText;
        RangeStripText = card.RangeStripText;
        BrokerMessage = BuildBrokerMessage(state);
        // Shows at most the first eight tape entries in stored order. Invariant formatting keeps
        // '.' as the decimal point in any culture; a trade at 14:03:07 for 123.4 with size 1500
        // prints as "14:03:07     123.4     1,500", with price and size right-aligned in eight
        // characters.
        Trades = state.Tape.Count == 0
            ? BuildEmptyFeedText("Trades", state.TapeStatus, state.IsStale)
            : string.Join(
                Environment.NewLine,
                state.Tape
                    .Take(8)
                    .Select(trade => FormattableString.Invariant($"{formatDisplayTime(trade.TimestampUtc):HH:mm:ss}  {trade.Price,8:0.####}  {trade.Size,8:#,##0}")));
        // A missing depth book and an empty one both give the empty-feed text; otherwise up to six
        // levels print as "[position] bidSize @ bidPrice | askPrice @ askSize".
        Depth = state.MarketDepth is null || state.MarketDepth.Levels.Count == 0
            ? BuildEmptyFeedText("Depth", state.DepthStatus, state.IsStale)
            : string.Join(
                Environment.NewLine,
                state.MarketDepth.Levels
                    .Take(6)
                    .Select(level => FormattableString.Invariant($"[{level.Position}]  {level.BidSize,8:#,##0} @ {level.BidPrice,8:0.####}  |  {level.AskPrice,8:0.####} @ {level.AskSize,8:#,##0}")));
    }

    /// <summary>
    /// The benchmark block shows when either the benchmark key or its display symbol has
    /// non-whitespace text; the display symbol is the preferred name and the key is the fallback.
    /// </summary>
    private void ApplyBenchmark(InstrumentRuntimeState state)
    {
        var indicators = state.Indicators;
        BenchmarkVisible = !string.IsNullOrWhiteSpace(indicators.BenchmarkInstrumentKey)
            || !string.IsNullOrWhiteSpace(indicators.BenchmarkDisplaySymbol);
        // The hidden branch writes the same texts as Clear so nothing from an earlier instrument's
        // benchmark stays on screen.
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

        var benchmarkName = string.IsNullOrWhiteSpace(indicators.BenchmarkDisplaySymbol)
            ? indicators.BenchmarkInstrumentKey
            : indicators.BenchmarkDisplaySymbol;
        BenchmarkStatusText = indicators.MainTrendUsesBase100
            ? "Base100 ready"
            : "Benchmark pending";
        BenchmarkDisplayText = benchmarkName;
        // Shows the relative-strength anchor id, or "Fallback" when there is none.
        BenchmarkModeText = string.IsNullOrWhiteSpace(indicators.RelativeStrengthAnchorId)
            ? "Fallback"
            : indicators.RelativeStrengthAnchorId;
        // These nullable values print with up to four decimals in the current culture, unlike the
        // invariant tape rows, and show "-" when absent.
        BenchmarkSourceBase100Text = indicators.SourceBase100?.ToString("0.####") ?? "-";
        BenchmarkBase100Text = indicators.BenchmarkBase100?.ToString("0.####") ?? "-";
        // The three-section format gives positive values a plus sign and zero a bare "0": 1.5
        // prints as "+1.5", and -0.25 as "-0.25".
        BenchmarkDeltaText = indicators.MainTrend.ToString("+0.####;-0.####;0");
        // An explicit relative-strength status wins; otherwise the text depends on whether the
        // main trend already uses Base100.
        BenchmarkDetailText = string.IsNullOrWhiteSpace(indicators.RelativeStrengthStatus)
            ? indicators.MainTrendUsesBase100
                ? "Base100 relative strength is active."
                : "Fallback relative trend until Base100 anchor is ready."
            : indicators.RelativeStrengthStatus;
    }

    /// <summary>
    /// Staleness only changes Active and Delayed feeds to "Stale"; Frozen, DelayedFrozen and the
    /// other states keep their own labels. Error becomes "Permission" when IsPermissionLimit
    /// matches, and Inactive or any unlisted kind becomes "Inactive". Callers match on these exact
    /// strings, so a change here has to be made there as well.
    /// </summary>
    internal static string FormatFeedState(InstrumentFeedStatus status, bool isStale)
    {
        return status.State switch
        {
            InstrumentFeedStateKind.Active when isStale => "Stale",
            InstrumentFeedStateKind.Active => "Live",
            InstrumentFeedStateKind.Frozen => "Frozen",
            InstrumentFeedStateKind.Delayed when isStale => "Stale",
            InstrumentFeedStateKind.Delayed => "Delayed",
            InstrumentFeedStateKind.DelayedFrozen => "Delayed frozen",
            InstrumentFeedStateKind.Pending => "Pending",
            InstrumentFeedStateKind.Unavailable => "Unavailable",
            InstrumentFeedStateKind.Error when IsPermissionLimit(status) => "Permission",
            InstrumentFeedStateKind.Error => "Error",
            _ => "Inactive"
        };
    }

    /// <summary>
    /// The live flag is true only for the "Live" label, so an active but stale feed is not marked
    /// live.
    /// </summary>
    private static FeedStatusRowViewModel BuildFeedRow(string label, InstrumentFeedStatus status, bool isStale)
    {
        var state = FormatFeedState(status, isStale);
        return new FeedStatusRowViewModel(
            label,
            state,
            ResolveFeedBrush(status, state),
            state == "Live");
    }

    /// <summary>
    /// Checks run on the label from FormatFeedState, plus the raw state for Inactive. "Stale"
    /// matches none of the label checks and reaches the final return, so it shares the brush of
    /// unavailable and inactive feeds.
    /// </summary>
    private static string ResolveFeedBrush(InstrumentFeedStatus status, string state)
    {
        if (state == "Live")
        {
            return "#41D17D";
        }

        if (state is "Delayed" or "Frozen" or "Delayed frozen" or "Pending")
        {
            return "#D6A94A";
        }

        if (state == "Unavailable" || status.State == InstrumentFeedStateKind.Inactive)
        {
            return "#6F7A84";
        }

        if (state is "Permission" or "Error")
        {
            return "#E45858";
        }

        return "#6F7A84";
    }

    /// <summary>
    /// Appends the error code whenever one is set, whatever the state: an Error status with code
    /// 354 under the label "Trades" gives "Trades: permission limit (354)".
    /// </summary>
    internal static string BuildEmptyFeedText(string label, InstrumentFeedStatus status, bool isStale)
    {
        return $"{label}: {FormatFeedDetailState(status, isStale)}{(status.ErrorCode is { } code ? $" ({code})" : string.Empty)}";
    }

    /// <summary>
    /// The checks run in order and the first match decides the message. The first branch needs the
    /// quote in one of four usable states and at least one of bars, trades or depth limited by
    /// permissions. "is" binds tighter than "&amp;&amp;", so the permission test applies to all
    /// four states.
    /// </summary>
    private static string BuildBrokerMessage(InstrumentRuntimeState state)
    {
        if (state.QuoteStatus.State is InstrumentFeedStateKind.Active
            or InstrumentFeedStateKind.Frozen
            or InstrumentFeedStateKind.Delayed
            or InstrumentFeedStateKind.DelayedFrozen
            && HasOptionalPermissionLimit(state))
        {
            var qualifier = state.QuoteStatus.State switch
            {
                InstrumentFeedStateKind.Frozen => "Quote is frozen and usable",
                InstrumentFeedStateKind.Delayed => "Quote is delayed and usable",
                InstrumentFeedStateKind.DelayedFrozen => "Quote is delayed frozen and usable",
                _ => "Quote is usable"
            };
            return $"Broker: {qualifier}; optional bars/trades/depth need market-data permissions or exchange support.";
        }

        // Covers frozen or delayed quotes with no optional permission limit; an Active quote
        // without one falls through to the later checks. A stale delayed quote reads "Broker:
        // Quote is stale and usable."
        if (state.QuoteStatus.State is InstrumentFeedStateKind.Frozen
            or InstrumentFeedStateKind.Delayed
            or InstrumentFeedStateKind.DelayedFrozen)
        {
            return $"Broker: Quote is {FormatFeedDetailState(state.QuoteStatus, state.IsStale)} and usable.";
        }

        // Matches on message text only inside an Error state; the phrase test itself lives in
        // IsDelayedModeDisabled.
        if (state.QuoteStatus.State == InstrumentFeedStateKind.Error && IsDelayedModeDisabled(state.QuoteStatus))
        {
            return "Broker: Live market data was requested and IB did not provide delayed fallback for this quote.";
        }

        // Otherwise repeats the last broker message, with its code in parentheses when one is set,
        // or gives an empty string when there is no message.
        if (string.IsNullOrWhiteSpace(state.LastBrokerMessage))
        {
            return string.Empty;
        }

        return state.LastBrokerErrorCode is { } code
            ? $"Broker: {state.LastBrokerMessage} ({code})"
            : $"Broker: {state.LastBrokerMessage}";
    }

    /// <summary>
    /// Looks only at the optional feeds; a permission problem on the quote feed is handled by the
    /// badge and FormatFeedState instead.
    /// </summary>
    private static bool HasOptionalPermissionLimit(InstrumentRuntimeState state)
    {
        return IsPermissionLimit(state.BarsStatus)
            || IsPermissionLimit(state.TapeStatus)
            || IsPermissionLimit(state.DepthStatus);
    }

    /// <summary>
    /// A plain Error without a permission match still allows the toggle; only Unavailable or a
    /// permission limit block it.
    /// </summary>
    private static bool CanToggleDepth(InstrumentFeedStatus status)
    {
        return status.State != InstrumentFeedStateKind.Unavailable && !IsPermissionLimit(status);
    }

    /// <summary>
    /// True only in the Error state, either for one of the listed codes or for a message with one
    /// of the three phrases, matched without regard to case.
    /// </summary>
    private static bool IsPermissionLimit(InstrumentFeedStatus status)
    {
        return status.State == InstrumentFeedStateKind.Error
            && (status.ErrorCode is 354 or 420 or 10089 or 10189
                || status.Message.Contains("permission", StringComparison.OrdinalIgnoreCase)
                || status.Message.Contains("not subscribed", StringComparison.OrdinalIgnoreCase)
                || status.Message.Contains("market data subscription", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Pure substring check with no state test; BuildBrokerMessage pairs it with the Error check.
    /// </summary>
    private static bool IsDelayedModeDisabled(InstrumentFeedStatus status)
    {
        return status.Message.Contains("delayed market data is not enabled", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Lowercases the short label for use inside sentences, so "Delayed frozen" becomes "delayed
    /// frozen", except "Permission", which becomes "permission limit".
    /// </summary>
    private static string FormatFeedDetailState(InstrumentFeedStatus status, bool isStale)
    {
        return FormatFeedState(status, isStale) switch
        {
            "Permission" => "permission limit",
            var value => value.ToLowerInvariant()
        };
    }

    /// <summary>
    /// The first matching rule wins. Quote halt states come first, and a null quote skips them.
    /// Next come after-hours, closed and stale, but each only while the quote is Active or Delayed.
    /// A stale active quote after hours therefore shows "AFTER HOURS", and a frozen quote after
    /// hours shows "FROZEN".
    /// </summary>
    private static StatusBadge ResolveStatusBadge(InstrumentRuntimeState state)
    {
        if (state.Quote?.HaltState == TradingHaltState.Halted)
        {
            return new StatusBadge("HALTED", "#6F1D1B", "#FFE0DE");
        }

        if (state.Quote?.HaltState == TradingHaltState.VolatilityHalt)
        {
            return new StatusBadge("VOL HALT", "#7A4F00", "#FFE7B0");
        }

        if (state.SessionState == MarketSessionState.AfterHours
            && state.QuoteStatus.State is InstrumentFeedStateKind.Active or InstrumentFeedStateKind.Delayed)
        {
            return new StatusBadge("AFTER HOURS", "#3E3420", "#F2D384");
        }

        if (state.SessionState == MarketSessionState.Closed
            && state.QuoteStatus.State is InstrumentFeedStateKind.Active or InstrumentFeedStateKind.Delayed)
        {
            return new StatusBadge("CLOSED", "#302F35", "#D8DCE3");
        }

        if (state.IsStale
            && state.QuoteStatus.State is InstrumentFeedStateKind.Active or InstrumentFeedStateKind.Delayed)
        {
            return new StatusBadge("STALE", "#503B13", "#FFE3A3");
        }

        // Fallback by quote state alone, with permission errors split from other errors the same
        // way as in FormatFeedState.
        return state.QuoteStatus.State switch
        {
            InstrumentFeedStateKind.Active => new StatusBadge("LIVE", "#143C2A", "#90E0B5"),
            InstrumentFeedStateKind.Frozen => new StatusBadge("FROZEN", "#20364C", "#B9D7F4"),
            InstrumentFeedStateKind.Delayed => new StatusBadge("DELAYED", "#3D3216", "#F2D384"),
            InstrumentFeedStateKind.DelayedFrozen => new StatusBadge("D-FROZEN", "#342B43", "#D8C5FF"),
            InstrumentFeedStateKind.Pending => new StatusBadge("PENDING", "#303844", "#D7E2EC"),
            InstrumentFeedStateKind.Error when IsPermissionLimit(state.QuoteStatus) =>
                new StatusBadge("PERMISSION", "#4D2B16", "#FFC59F"),
            InstrumentFeedStateKind.Error => new StatusBadge("ERROR", "#4A1F1F", "#FFC1C1"),
            _ => new StatusBadge("NO QUOTE", "#26303A", "#D4DCE4")
        };
    }

    /// <summary>
    /// Builds a multi-line tooltip of session, time zone and the trading and liquid schedules, each
    /// schedule entry on its own line. Session states not listed show "Unknown".
    /// </summary>
    private static string BuildStatusBadgeToolTip(InstrumentRuntimeState state)
    {
        var sessionText = state.SessionState switch
        {
            MarketSessionState.Open => "Open",
            MarketSessionState.AfterHours => "After hours",
            MarketSessionState.Closed => "Closed",
            _ => "Unknown"
        };
        var timeZoneText = string.IsNullOrWhiteSpace(state.Instrument.TimeZoneId)
            ? "-"
            : state.Instrument.TimeZoneId;
        return $"Session: {sessionText}{Environment.NewLine}Time zone: {timeZoneText}{Environment.NewLine}Trading hours:{Environment.NewLine}{FormatScheduleForToolTip(state.Instrument.TradingHours)}{Environment.NewLine}Liquid hours:{Environment.NewLine}{FormatScheduleForToolTip(state.Instrument.LiquidHours)}";
    }

    /// <summary>
    /// Null or blank schedules show "-"; otherwise entries split on ';', with empty pieces dropped
    /// and whitespace trimmed, each formatted on its own line.
    /// </summary>
    private static string FormatScheduleForToolTip(string? schedule)
    {
        if (string.IsNullOrWhiteSpace(schedule))
        {
            return "-";
        }

        return string.Join(
            Environment.NewLine,
            schedule
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(FormatScheduleSegment));
    }

    /// <summary>
    /// Only the first colon separates the date from the hours. A segment with no colon, or with the
    /// colon first or last, is returned unchanged. For example "ABCDEFGH:0930-1600" becomes "GH/EF:
    /// 09:30-16:00".
    /// </summary>
    private static string FormatScheduleSegment(string segment)
    {
        var separatorIndex = segment.IndexOf(':', StringComparison.Ordinal);
        if (separatorIndex <= 0 || separatorIndex >= segment.Length - 1)
        {
            return segment;
        }

        var segmentDate = FormatScheduleDate(segment[..separatorIndex]);
        var rawValue = segment[(separatorIndex + 1)..];
        if (rawValue.Equals("CLOSED", StringComparison.OrdinalIgnoreCase))
        {
            return $"{segmentDate}: closed";
        }

        // Windows split on ',' and each gets the raw segment date rather than the formatted one,
        // because FormatScheduleWindow compares raw date strings.
        var windows = string.Join(
            ", ",
            rawValue
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(window => FormatScheduleWindow(window, segment[..separatorIndex])));
        return $"{segmentDate}: {windows}";
    }

    /// <summary>
    /// Splits only at the first '-'; a window without one is returned as it stands. A bound without
    /// its own date prefix takes the segment date. When the two dates differ, only the end date is
    /// shown: "ABCDEFGH:1700-IJKLMNOP:0930" becomes "17:00-OP/MN 09:30".
    /// </summary>
    private static string FormatScheduleWindow(string window, string segmentDate)
    {
        var bounds = window.Split('-', 2, StringSplitOptions.TrimEntries);
        if (bounds.Length != 2)
        {
            return window;
        }

        var start = bounds[0];
        var end = bounds[1];
        var startDate = ExtractSchedulePointDate(start) ?? segmentDate;
        var endDate = ExtractSchedulePointDate(end) ?? segmentDate;
        var startTime = FormatScheduleTime(start);
        var endTime = FormatScheduleTime(end);
        if (startDate.Equals(endDate, StringComparison.Ordinal))
        {
            return $"{startTime}-{endTime}";
        }

        return $"{startTime}-{FormatScheduleDate(endDate)} {endTime}";
    }

    /// <summary>
    /// Any value that is not exactly eight characters passes through; otherwise it prints its last
    /// two characters, a slash, then characters five and six.
    /// </summary>
    private static string FormatScheduleDate(string value)
    {
        if (value.Length != 8)
        {
            return value;
        }

        return $"{value[6..]}/{value[4..6]}";
    }

    /// <summary>
    /// Returns the text before the first colon of the trimmed bound, or null when there is no colon
    /// or the colon is first.
    /// </summary>
    private static string? ExtractSchedulePointDate(string value)
    {
        var separatorIndex = value.Trim().IndexOf(':', StringComparison.Ordinal);
        return separatorIndex > 0 ? value.Trim()[..separatorIndex] : null;
    }

    /// <summary>
    /// Drops any date prefix and inserts a colon into a four-character time, so "0930" becomes
    /// "09:30". Any other length returns the original untrimmed input, date prefix included.
    /// </summary>
    private static string FormatScheduleTime(string value)
    {
        var trimmed = value.Trim();
        var separatorIndex = trimmed.IndexOf(':', StringComparison.Ordinal);
        if (separatorIndex > 0)
        {
            trimmed = trimmed[(separatorIndex + 1)..];
        }

        return trimmed.Length == 4
            ? $"{trimmed[..2]}:{trimmed[2..]}"
            : value;
    }

    /// <summary>
    /// An empty bar list gives the empty-feed text labelled "5 sec". Otherwise the output is a
    /// fixed header over the first ten bars, each showing time, close, volume and a three-wide
    /// trade count in invariant format; the header spacing is hand-aligned to those column widths.
    /// </summary>
    private static string FormatBars(InstrumentRuntimeState state, Func<DateTimeOffset, DateTimeOffset> formatDisplayTime)
    {
        if (state.Bars.Count == 0)
        {
            return BuildEmptyFeedText("5 sec", state.BarsStatus, state.IsStale);
        }

        var rows = state.Bars
            .Take(10)
            .Select(bar => FormattableString.Invariant($"{formatDisplayTime(bar.TimestampUtc):HH:mm:ss}  {bar.Close,8:0.####}  {bar.Volume,8:#,##0}  {bar.TradeCount,3}"));
        return $"Time         Last       Volume    N{Environment.NewLine}{string.Join(Environment.NewLine, rows)}";
    }

    /// <summary>
    /// Carries the badge text and its two colour strings, which Apply copies into the three badge
    /// properties.
    /// </summary>
    private sealed record StatusBadge(string Text, string Background, string Foreground);
}
