namespace TALRIVO.Domain;

/// <summary>
/// Per-instrument quote settings: feeds, display, chart, audio and trigger thresholds.
/// </summary>
public sealed record QuotePreferences
{
    public string InstrumentKey { get; init; } = string.Empty;
    /// <summary>
    /// Each section starts as a new instance, so a default record has no null sections.
    /// </summary>
    public QuoteFeedPreferences Feeds { get; init; } = new();
    public QuoteDisplayPreferences Display { get; init; } = new();
    public QuoteChartPreferences Chart { get; init; } = new();
    public QuoteTapePreferences Tape { get; init; } = new();
    public QuoteTrendPreferences Trend { get; init; } = new();
    public QuoteAudioPreferences Audio { get; init; } = new();
    public QuoteTriggerPreferences Triggers { get; init; } = new();
    public MarketClassification? Classification { get; init; }
    /// <summary>Benchmark of the daily relative change; null uses the workspace benchmark.</summary>
    public string? DailyBenchmarkInstrumentKey { get; init; }

    /// <summary>
    /// Only the key is set; every other value comes from the initializers below.
    /// </summary>
    public static QuotePreferences CreateDefault(string instrumentKey) => new() { InstrumentKey = instrumentKey };
}

public sealed record QuoteFeedPreferences
{
    public bool DepthEnabled { get; init; }
    public bool ExtendedSessionEnabled { get; init; }
    public bool TransactionPrecisionEnabled { get; init; }
}

public sealed record QuoteTapePreferences
{
    /// <summary>
    /// The tape and trend panels start visible, the chart hidden.
    /// </summary>
    public bool Visible { get; init; } = true;
    public QuoteTapeDisplayMode DisplayMode { get; init; }
}

public sealed record QuoteTrendPreferences
{
    public bool Visible { get; init; } = true;
}

public sealed record QuoteDisplayPreferences
{
    /// <summary>Null shows prices automatically at the contract's tick resolution.</summary>
    public QuotePriceDisplayPreferences? PriceDisplay { get; init; }
    public DeltaDisplayMode DeltaDisplayMode { get; init; }
    /// <summary>
    /// Zero unless set.
    /// </summary>
    public int HighlightDurationMs { get; init; }
}

/// <summary>How many decimals quote prices show.</summary>
public enum QuotePriceDisplayMode
{
    /// <summary>
    /// Automatic is the zero value, so an unset mode shows prices automatically.
    /// </summary>
    Automatic,
    Precision,
    Manual,
    /// <summary>
    /// Aliases share their values, so older names still parse. Formatting a shared value may return
    /// either name, and a switch cannot list both.
    /// </summary>
    Full = Precision,
    CustomDecimals = Manual
}

/// <summary>Price display of one instrument; Decimals applies in Manual mode.</summary>
public sealed record QuotePriceDisplayPreferences(QuotePriceDisplayMode Mode, int Decimals);

/// <summary>How the quote chart draws prices.</summary>
public enum QuoteChartRenderMode
{
    Candles,
    PriceLine,
    Ticks,
    IbLiveBar1Min,
    /// <summary>
    /// Standard and Line alias Candles and PriceLine; Candles is the zero value and so the default.
    /// </summary>
    Standard = Candles,
    Line = PriceLine
}

public sealed record QuoteChartPreferences
{
    public bool Visible { get; init; }
    /// <summary>
    /// Applies unless BarIntervalOverride is set.
    /// </summary>
    public QuoteChartBarInterval BarInterval { get; init; } = QuoteChartBarInterval.OneMinute;
    public bool NativeAutoInterval { get; init; }
    public QuoteChartRenderMode RenderMode { get; init; }
    /// <summary>Null lets the chart choose the bar interval.</summary>
    public QuoteChartBarInterval? BarIntervalOverride { get; init; }
    public bool ShowVolume { get; init; } = true;
    public bool ShowCurrentPrice { get; init; } = true;
    public bool ShowHigh { get; init; } = true;
    public bool ShowLow { get; init; } = true;
    public bool ShowPreviousClose { get; init; } = true;
}

public sealed record QuoteAudioPreferences
{
    public QuoteVoicePreferences Voice { get; init; } = new();
    public QuoteSoundPreferences Sounds { get; init; } = new();
}

public sealed record QuoteVoicePreferences
{
    public QuoteVoiceMode Mode { get; init; }
    public QuoteVoiceValueMode ValueMode { get; init; }
    public string VoiceId { get; init; } = string.Empty;
    /// <summary>
    /// Announces every 60 seconds, at most one utterance per 1000 ms, with two fractional digits by
    /// default.
    /// </summary>
    public int TimerSeconds { get; init; } = 60;
    public int MinimumIntervalMs { get; init; } = 1000;
    public bool IncludeInstrumentName { get; init; }
    public bool IncludeUnit { get; init; }
    public int FractionDigitsToSpeak { get; init; } = 2;
    public int IntegerDigitsToDrop { get; init; }
}

public sealed record QuoteSoundPreferences
{
    public bool PriceMoveEnabled { get; init; }
    public string PriceMovePath { get; init; } = string.Empty;
    public bool QuantityMoveEnabled { get; init; }
    public string QuantityMovePath { get; init; } = string.Empty;
    public bool NewHighEnabled { get; init; }
    public string NewHighPath { get; init; } = string.Empty;
    public bool NewLowEnabled { get; init; }
    public string NewLowPath { get; init; } = string.Empty;
}

public sealed record QuoteTriggerPreferences
{
    public bool BookBlockEventEnabled { get; init; }
    public bool BookBlockAlertEnabled { get; init; }
    public bool BookSpreadAlertEnabled { get; init; }
    public bool BookSpreadLiquidityEnabled { get; init; }
    public bool TapeTransactionEventEnabled { get; init; }
    public bool TapeTransactionAlertEnabled { get; init; }
    /// <summary>
    /// Every threshold defaults to 0 and every trigger to off.
    /// </summary>
    public int BookBlockEventValue { get; init; }
    public int BookBlockAlertValue { get; init; }
    public decimal BookSpreadAlertValue { get; init; }
    public decimal BookSpreadLiquidityValue { get; init; }
    public decimal TapeTransactionEventValue { get; init; }
    public decimal TapeTransactionAlertValue { get; init; }
}
