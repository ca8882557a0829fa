/*
 * Turns successive snapshots of each instrument's runtime state into a list of audio cues (sounds,
 * spoken prices and market alerts) for a player to act on. Observe is called on each update. It
 * compares the new state with the one stored under the same instrument key, adds sound,
 * market-event and realtime speech cues in that order, then stores the new state. GetDueTimerCues
 * is polled separately for timer-mode speech and shares the per-instrument last-speech time with
 * realtime speech. The test, bell and trade methods each build one cue on demand and ignore the
 * stored states.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class AudioCueCoordinator
{
    /// <summary>
    /// Debounce window per instrument and cue kind: a second PriceMove for the same instrument 100
    /// ms after the first is dropped, while one 300 ms later plays.
    /// </summary>
    private static readonly TimeSpan SoundMinimumInterval = TimeSpan.FromMilliseconds(250);

    private readonly PriceSpeechFormatter _formatter;
    /// <summary>
    /// Last state seen per instrument key, compared case-insensitively. Every change test in
    /// Observe reads it as the "before" side.
    /// </summary>
    private readonly Dictionary<string, InstrumentRuntimeState> _previousStates = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Written only by AddSpeechCue and read by both timer and realtime speech, so the two modes
    /// throttle against each other.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _lastSpeechUtc = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, decimal> _lastRoundedSpeech = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keys are "instrument:kind" for instrument sounds and "global:instrument:kind" for market
    /// events and alerts, so the two families never share a debounce entry.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _lastSoundUtc = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Default settings apply until ApplySettings is called.
    /// </summary>
    private WorkspaceAudioSettings _settings = new();

    public AudioCueCoordinator(PriceSpeechFormatter? formatter = null)
    {
        _formatter = formatter ?? new PriceSpeechFormatter();
    }

    public void ApplySettings(WorkspaceAudioSettings settings)
    {
        // Every cue built afterwards reads its volume, paths and switches from this normalized
        // copy.
        _settings = settings.Normalize();
    }

    public IReadOnlyList<AudioCue> Observe(InstrumentRuntimeState state, DateTimeOffset nowUtc)
    {
        var cues = new List<AudioCue>();
        if (!_settings.Enabled)
        {
            // The state is still recorded while audio is off. Turning audio back on then compares
            // against the latest snapshot and does not replay changes made while muted.
            _previousStates[state.Instrument.StableKey] = state;
            return cues;
        }

        // For an instrument's first state, previous stays null and each helper returns without
        // adding a cue, so the first snapshot only primes the comparison.
        _previousStates.TryGetValue(state.Instrument.StableKey, out var previous);
        AddSoundCues(cues, previous, state, nowUtc);
        AddMarketEventCues(cues, previous, state, nowUtc);
        AddRealtimeSpeechCue(cues, previous, state, nowUtc);
        // Stored only after the helpers run, because they all need the old state.
        _previousStates[state.Instrument.StableKey] = state;
        return cues;
    }

    public IReadOnlyList<AudioCue> GetDueTimerCues(IEnumerable<InstrumentRuntimeState> states, DateTimeOffset nowUtc)
    {
        if (!_settings.Enabled)
        {
            return Array.Empty<AudioCue>();
        }

        var cues = new List<AudioCue>();
        foreach (var state in states)
        {
            var voice = state.Preferences.Audio.Voice;
            if (voice.Mode != QuoteVoiceMode.Timer || state.Quote is null)
            {
                continue;
            }
            // TimerSeconds is clamped to 1..3600, so 0 becomes a one-second interval and 7200
            // becomes one hour.
            var interval = TimeSpan.FromSeconds(Math.Clamp(voice.TimerSeconds, 1, 3600));
            // An instrument not yet spoken has no entry and speaks on the first poll. With 10 s
            // and a last speech at 12:00:00, a poll at 12:00:09 is skipped and one at 12:00:10
            // speaks.
            if (_lastSpeechUtc.TryGetValue(state.Instrument.StableKey, out var lastSpeech) && nowUtc - lastSpeech < interval)
            {
                continue;
            }
            AddSpeechCue(cues, state, nowUtc);
        }
        return cues;
    }

    public AudioCue? CreateTestSpeechCue(InstrumentRuntimeState state, DateTimeOffset nowUtc)
    {
        // Test speech ignores the mode, the interval and the enabled switch, and it does not
        // update the last-speech time.
        var text = _formatter.Format(state);
        if (string.IsNullOrWhiteSpace(text))
        {
            text = "trois cent soixante-sept virgule neuf cinq un";
        }

        return new AudioCue
        {
            Kind = AudioCueKind.TestSpeech,
            InstrumentKey = state.Instrument.StableKey,
            DisplaySymbol = state.Instrument.DisplaySymbol,
            SpeechText = text,
            VoiceId = ResolveVoiceId(state.Preferences.Audio.Voice),
            Volume = _settings.Volume,
            TimestampUtc = nowUtc
        };
    }

    public AudioCue? CreateTestSoundCue(InstrumentRuntimeState state, AudioCueKind kind, DateTimeOffset nowUtc)
    {
        var sounds = state.Preferences.Audio.Sounds;
        // Only the four instrument sound kinds map to a path; any other kind gives a null path and
        // so no cue.
        var path = kind switch
        {
            AudioCueKind.PriceMove => sounds.PriceMovePath,
            AudioCueKind.QuantityMove => sounds.QuantityMovePath,
            AudioCueKind.NewHigh => sounds.NewHighPath,
            AudioCueKind.NewLow => sounds.NewLowPath,
            _ => null
        };
        return string.IsNullOrWhiteSpace(path)
            ? null
            : new AudioCue
            {
                Kind = AudioCueKind.TestSound,
                InstrumentKey = state.Instrument.StableKey,
                DisplaySymbol = state.Instrument.DisplaySymbol,
                SoundPath = path,
                Volume = _settings.Volume,
                TimestampUtc = nowUtc
            };
    }

    public AudioCue? CreateMarketBellCue(DateTimeOffset nowUtc)
    {
        // The bell needs the global switch, its own switch and a nonblank path; otherwise the
        // result is null.
        return _settings.Enabled && _settings.MarketBellEnabled && !string.IsNullOrWhiteSpace(_settings.MarketBellSoundPath)
            ? new AudioCue
            {
                Kind = AudioCueKind.MarketBell,
                SoundPath = _settings.MarketBellSoundPath,
                Volume = _settings.Volume,
                TimestampUtc = nowUtc
            }
            : null;
    }

    /// <summary>
    /// The sound of a bracket reaching the broker: needs audio and trade sounds enabled and an
    /// entry sound path, otherwise null.
    /// </summary>
    public AudioCue? CreateTradeEntryCue(ResolvedInstrument instrument, DateTimeOffset nowUtc)
        => CreateTradeCue(AudioCueKind.TradeEntry, _settings.TradeEntrySoundPath, instrument, nowUtc);

    /// <summary>
    /// The sound of a closed trade: the win sound for a net profit above zero, the loss sound
    /// otherwise (a flat trade counts as a loss). Null under the same conditions as the entry cue.
    /// </summary>
    public AudioCue? CreateTradeExitCue(CompletedTradeClosure closure, DateTimeOffset nowUtc)
        => closure.NetProfit > 0m
            ? CreateTradeCue(AudioCueKind.TradeExitWin, _settings.TradeExitWinSoundPath, closure.Instrument, nowUtc)
            : CreateTradeCue(AudioCueKind.TradeExitLoss, _settings.TradeExitLossSoundPath, closure.Instrument, nowUtc);

    /// <summary>
    /// Shared by the entry and exit cues. Unlike instrument sounds, these cues are not debounced.
    /// </summary>
    private AudioCue? CreateTradeCue(AudioCueKind kind, string path, ResolvedInstrument instrument, DateTimeOffset nowUtc)
        => _settings.Enabled && _settings.TradeSoundsEnabled && !string.IsNullOrWhiteSpace(path)
            ? new AudioCue
            {
                Kind = kind,
                InstrumentKey = instrument.StableKey,
                DisplaySymbol = instrument.DisplaySymbol,
                SoundPath = path,
                Volume = _settings.Volume,
                TimestampUtc = nowUtc
            }
            : null;

    private void AddSoundCues(List<AudioCue> cues, InstrumentRuntimeState? previous, InstrumentRuntimeState state, DateTimeOffset nowUtc)
    {
        // Sound cues need a quote in both the previous and the current state.
        if (previous?.Quote is not { } oldQuote || state.Quote is not { } quote)
        {
            return;
        }

        var sounds = state.Preferences.Audio.Sounds;
        // A move counts only when the old and new values are both above zero and differ. For
        // example, bid 0 to 10.5 is silent, 10.5 to 10.6 plays, and 10.6 to 0 is silent.
        if (sounds.PriceMoveEnabled && ((HasChanged(oldQuote.Bid, quote.Bid) && oldQuote.Bid > 0m) || (HasChanged(oldQuote.Ask, quote.Ask) && oldQuote.Ask > 0m)))
        {
            AddSoundCue(cues, state, AudioCueKind.PriceMove, sounds.PriceMovePath, nowUtc);
        }

        if (sounds.QuantityMoveEnabled && ((HasChanged(oldQuote.BidSize, quote.BidSize) && oldQuote.BidSize > 0m) || (HasChanged(oldQuote.AskSize, quote.AskSize) && oldQuote.AskSize > 0m)))
        {
            AddSoundCue(cues, state, AudioCueKind.QuantityMove, sounds.QuantityMovePath, nowUtc);
        }

        // New highs and lows are detected by growing revision counters rather than by price. Any
        // increase between two snapshots gives a single cue, even if several revisions passed in
        // between.
        if (sounds.NewHighEnabled && previous.Indicators.NewHighRevision < state.Indicators.NewHighRevision)
        {
            AddSoundCue(cues, state, AudioCueKind.NewHigh, sounds.NewHighPath, nowUtc);
        }

        if (sounds.NewLowEnabled && previous.Indicators.NewLowRevision < state.Indicators.NewLowRevision)
        {
            AddSoundCue(cues, state, AudioCueKind.NewLow, sounds.NewLowPath, nowUtc);
        }
    }

    private void AddRealtimeSpeechCue(List<AudioCue> cues, InstrumentRuntimeState? previous, InstrumentRuntimeState state, DateTimeOffset nowUtc)
    {
        if (state.Quote is null || previous?.Quote is null)
        {
            return;
        }
        var voice = state.Preferences.Audio.Voice;
        // None disables speech, and Timer speech is produced by GetDueTimerCues, so only the
        // remaining modes speak on change.
        if (voice.Mode is QuoteVoiceMode.None or QuoteVoiceMode.Timer)
        {
            return;
        }
        // Speech follows only the last price. A change to bid or ask alone is silent, and so is a
        // drop to zero or below.
        if (!HasChanged(previous.Quote.Last, state.Quote.Last))
        {
            return;
        }

        if (voice.Mode == QuoteVoiceMode.RoundedOnly)
        {
            // Truncation keeps only the 10-cent part, so 367.95 and 367.91 both give 367.9 and
            // are spoken once between them. Moving from 367.95 to 368.01 is spoken.
            var rounded = Math.Truncate(state.Quote.Last * 10m) / 10m;
            if (_lastRoundedSpeech.TryGetValue(state.Instrument.StableKey, out var lastRounded) && lastRounded == rounded)
            {
                return;
            }
            _lastRoundedSpeech[state.Instrument.StableKey] = rounded;
        }

        // MinimumIntervalMs is clamped to 250..60000, so a setting of 100 still waits 250 ms.
        var minimumInterval = TimeSpan.FromMilliseconds(Math.Clamp(voice.MinimumIntervalMs, 250, 60000));
        if (_lastSpeechUtc.TryGetValue(state.Instrument.StableKey, out var lastSpeech) && nowUtc - lastSpeech < minimumInterval)
        {
            return;
        }

        AddSpeechCue(cues, state, nowUtc);
    }

    private void AddMarketEventCues(List<AudioCue> cues, InstrumentRuntimeState? previous, InstrumentRuntimeState state, DateTimeOffset nowUtc)
    {
        if (previous is null)
        {
            return;
        }

        // An event or alert sounds only when an indicator turns from inactive to active, so
        // staying active never repeats it. Any one of the listed indicators turning on is enough.
        if (_settings.MarketEventsEnabled &&
            (BecameActive(previous.Indicators.BookBlockEventActive, state.Indicators.BookBlockEventActive) ||
             BecameActive(previous.Indicators.TapeEventActive, state.Indicators.TapeEventActive)))
        {
            AddGlobalSoundCue(cues, state, AudioCueKind.MarketEvent, _settings.MarketEventSoundPath, nowUtc);
        }

        if (_settings.MarketAlertsEnabled &&
            (BecameActive(previous.Indicators.BookBlockAlertActive, state.Indicators.BookBlockAlertActive) ||
             BecameActive(previous.Indicators.SpreadAlertActive, state.Indicators.SpreadAlertActive) ||
             BecameActive(previous.Indicators.TapeAlertActive, state.Indicators.TapeAlertActive)))
        {
            AddGlobalSoundCue(cues, state, AudioCueKind.MarketAlert, _settings.MarketAlertSoundPath, nowUtc);
        }
    }

    private void AddSpeechCue(List<AudioCue> cues, InstrumentRuntimeState state, DateTimeOffset nowUtc)
    {
        var text = _formatter.Format(state);
        // When the formatter returns nothing, no cue is added and the last-speech time stays as it
        // was, so the next attempt is not throttled.
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        _lastSpeechUtc[state.Instrument.StableKey] = nowUtc;
        cues.Add(new AudioCue
        {
            Kind = AudioCueKind.Speech,
            InstrumentKey = state.Instrument.StableKey,
            DisplaySymbol = state.Instrument.DisplaySymbol,
            SpeechText = text,
            VoiceId = ResolveVoiceId(state.Preferences.Audio.Voice),
            Volume = _settings.Volume,
            TimestampUtc = nowUtc
        });
    }

    private void AddSoundCue(List<AudioCue> cues, InstrumentRuntimeState state, AudioCueKind kind, string? path, DateTimeOffset nowUtc)
    {
        // With a blank path, no cue is added and no debounce time is recorded.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // The key combines instrument and kind, so a price move and a new high in the same update
        // both play.
        var debounceKey = $"{state.Instrument.StableKey}:{kind}";
        if (_lastSoundUtc.TryGetValue(debounceKey, out var lastSound) && nowUtc - lastSound < SoundMinimumInterval)
        {
            return;
        }

        _lastSoundUtc[debounceKey] = nowUtc;
        cues.Add(new AudioCue
        {
            Kind = kind,
            InstrumentKey = state.Instrument.StableKey,
            DisplaySymbol = state.Instrument.DisplaySymbol,
            SoundPath = path,
            Volume = _settings.Volume,
            TimestampUtc = nowUtc
        });
    }

    private void AddGlobalSoundCue(List<AudioCue> cues, InstrumentRuntimeState state, AudioCueKind kind, string? path, DateTimeOffset nowUtc)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        var debounceKey = $"global:{state.Instrument.StableKey}:{kind}";
        if (_lastSoundUtc.TryGetValue(debounceKey, out var lastSound) && nowUtc - lastSound < SoundMinimumInterval)
        {
            return;
        }

        _lastSoundUtc[debounceKey] = nowUtc;
        cues.Add(new AudioCue
        {
            Kind = kind,
            InstrumentKey = state.Instrument.StableKey,
            DisplaySymbol = state.Instrument.DisplaySymbol,
            SoundPath = path,
            Volume = _settings.Volume,
            TimestampUtc = nowUtc
        });
    }

    private string? ResolveVoiceId(QuoteVoicePreferences voice)
    {
        // A blank per-instrument voice falls back to the workspace default, which may itself be
        // null.
        return string.IsNullOrWhiteSpace(voice.VoiceId) ? _settings.DefaultVoiceId : voice.VoiceId;
    }

    private static bool HasChanged(decimal left, decimal right)
    {
        // The new value must be positive. Sound cues also require the old value to be positive, so
        // both sides of a counted change are above zero.
        return left != right && right > 0m;
    }

    private static bool BecameActive(bool previous, bool current)
    {
        // True only for a false-to-true transition.
        return !previous && current;
    }
}
