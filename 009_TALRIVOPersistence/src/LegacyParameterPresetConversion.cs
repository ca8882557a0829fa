/*
 * Turns a legacy Parameters dataset of name/value rows into a proposed WorkspacePreset plus one
 * review row per source row, and also exports a captured preset back to legacy name/value pairs.
 * Review first matches each row against full-name global rules or instrument-prefix suffix rules,
 * applying parsed values to a copy of the captured preset. It then runs follow-up passes in a
 * fixed order: voice radio groups, voice truncation, quote visibility, quote screen positions,
 * Trade positions and desk window positions. These passes share the mutable rows list by index and
 * pass the proposed preset from one to the next. Create stamps a finished review into a named
 * preset, and ExportCurrent reuses the same Rule parse/set/get delegates to check that each
 * exported value round-trips.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// Holds no instance state: the only shared data are the static tables below, built once at type
/// initialization and only read afterwards.
/// </summary>
public static class LegacyParameterPresetConversion
{
    /// <summary>
    /// Each entry gives the legacy name stem (X and Y parameters are Id +
    /// "_LOCATION_X"/"_LOCATION_Y"), the label used as the desk-window key and review target, and
    /// whether the MDI mapping applies instead of the screen mapping. ReviewDeskWindowPositions
    /// branches on these exact label strings, so renaming a label changes where its position is
    /// written.
    /// </summary>
    private static readonly (string Id, string Label, bool Mdi)[] DeskPositionTargets =
    {
        ("MAIN_FORM", "Main desk", false),
        ("FORM_MARKETS", "Markets", false),
        ("FORM_TRADING", "Trading", false),
        ("FORM_PARAMETERS", "Parameters", true),
        ("FORM_ACCOUNT", "Accounts", true),
        ("FORM_RECORDS", "Replay", true),
        ("FORM_CLOCK", "Clock", true),
        ("FORM_DASHBOARD", "Dashboard", true),
        ("FORM_WEEKVIEW", "WeekView", false),
        ("FORM_EVENTS", "Events", true),
        ("FORM_DEBUG", "Debug", false),
        ("FORM_HEATMAP", "Heatmap · FR", false),
        ("FORM_HEATMAP_ALTERNATIVE", "Heatmap · US", false)
    };

    /// <summary>
    /// Ordinal, so case matters. For example "FORM_EVENTS_LOCATION_Y" and "MAIN_FORM_LOCATION_X"
    /// match, while "MAIN_FORM_WIDTH" and an instrument row like "FUT_FCE_FORM_LOCATION_X" do not,
    /// because the latter does not start with FORM_. PreservedReason and ReviewDeskWindowPositions
    /// both rely on it.
    /// </summary>
    public static bool IsDeskPositionParameter(string parameter)
        => (parameter.StartsWith("FORM_", StringComparison.Ordinal) ||
            parameter.StartsWith("MAIN_FORM_", StringComparison.Ordinal)) &&
           (parameter.EndsWith("_LOCATION_X", StringComparison.Ordinal) ||
            parameter.EndsWith("_LOCATION_Y", StringComparison.Ordinal));

    /// <summary>
    /// Last review pass. It converts each listed desk window's X/Y pair through the MDI or screen
    /// origin/scale mapping and writes the rounded position into the main window, a regional
    /// Heatmap, a floating window or the DeskWindows dictionary. It then rewrites the pair's rows
    /// in place, and only rows still Preserved are ever converted.
    /// </summary>
    private static WorkspacePreset ReviewDeskWindowPositions(WorkspacePreset captured, WorkspacePreset proposed, List<LegacyParameterReviewRow> rows, LegacyDeskWindowMapping? mapping)
    {
        // Without a mapping, rows keep the note PreservedReason gave them and the preset is
        // returned untouched.
        if (mapping is null) return proposed;
        // Validation runs before this pass changes any row or layout value.
        mapping.Validate();
        // Desk-position rows whose stem is not in DeskPositionTargets (for example an unknown
        // FORM_X_LOCATION_X) stay Preserved and only receive an explanatory note.
        for (var i = 0; i < rows.Count; i++)
            if (IsDeskPositionParameter(rows[i].Parameter) && rows[i].Disposition == LegacyParameterDisposition.Preserved &&
                !DeskPositionTargets.Any(target => rows[i].Parameter == target.Id + "_LOCATION_X" || rows[i].Parameter == target.Id + "_LOCATION_Y"))
                rows[i] = rows[i] with { Note = "This window or regional HeatMap frame requires its own placement review. Source coordinates kept; no desk-window identity inferred." };
        // The window record is replaced step by step through the loop. DeskWindows is copied into
        // a case-insensitive dictionary so the captured dictionary is never written to, and the
        // copy is put back only in the final return.
        var window = proposed.Layout.Window;
        var windows = new Dictionary<string, DeskWindowLayout>(window.DeskWindows, StringComparer.OrdinalIgnoreCase);
        foreach (var target in DeskPositionTargets)
        {
            // && binds tighter than ||, so each line pairs one optional label with its opt-in
            // flag. Events, Debug and the two Heatmap frames are converted only when the mapping
            // explicitly enables them.
            var optionalVisibilityDisabled = target.Label == "Events" && !mapping.ConvertEvents ||
                                             target.Label == "Debug" && !mapping.ConvertDebug ||
                                             target.Label == "Heatmap · FR" && !mapping.ConvertHeatMapFr ||
                                             target.Label == "Heatmap · US" && !mapping.ConvertHeatMapUs;
            if (optionalVisibilityDisabled)
            {
                // Only Preserved rows get the note, and their disposition stays Preserved. Rows
                // already Invalid, such as duplicates, keep their own note.
                for (var i = 0; i < rows.Count; i++)
                    if (rows[i].Disposition == LegacyParameterDisposition.Preserved && (rows[i].Parameter == target.Id + "_LOCATION_X" || rows[i].Parameter == target.Id + "_LOCATION_Y"))
                        rows[i] = rows[i] with { Note = "This optional window requires its own placement review and explicit selection. Source coordinates and captured local geometry kept." };
                continue;
            }

            // Review targets show "Records" for the Replay entry, but the DeskWindows key and the
            // dispatch below still use target.Label ("Replay").
            var label = target.Label == "Replay" ? "Records" : target.Label;
            // Collects every row named exactly as this target's X or Y parameter, together with
            // its list index. Review marks repeated names Invalid but keeps them in rows, so pair
            // can hold more than two entries.
            var pair = rows.Select((row, index) => (Row: row, Index: index))
                .Where(item => item.Row.Parameter == target.Id + "_LOCATION_X" || item.Row.Parameter == target.Id + "_LOCATION_Y").ToArray();
            if (pair.Length == 0) continue;
            // Rewrites only the Preserved entries in pair and sets their target to the display
            // label. Entries that are already Invalid keep their existing disposition and note.
            void Mark(LegacyParameterDisposition disposition, string note)
            {
                foreach (var item in pair.Where(item => item.Row.Disposition == LegacyParameterDisposition.Preserved))
                    rows[item.Index] = item.Row with { Disposition = disposition, Target = label, Note = note };
            }
            // A duplicate or otherwise non-Preserved row blocks the whole window: the remaining
            // Preserved X/Y rows are turned Invalid too, so no half-converted position is
            // produced.
            if (pair.Any(item => item.Row.Disposition != LegacyParameterDisposition.Preserved)) { Mark(LegacyParameterDisposition.Invalid, "Duplicate or invalid source row prevents this complete window position from being converted."); continue; }
            // After the previous check, every entry is Preserved with a distinct name, so two
            // entries means exactly one X and one Y. A lone axis stays Preserved.
            if (pair.Length != 2) { Mark(LegacyParameterDisposition.Preserved, "Incomplete window X/Y pair. Captured position kept; no missing axis inferred."); continue; }

            // Single cannot throw here, because the two names differ only in their final _X or _Y.
            var xRow = pair.Single(item => item.Row.Parameter.EndsWith("_X", StringComparison.Ordinal));
            var yRow = pair.Single(item => item.Row.Parameter.EndsWith("_Y", StringComparison.Ordinal));
            // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -8 "
            // parses but "12.0" or "1e3" makes both rows Invalid.
            if (!int.TryParse(xRow.Row.SourceValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var sourceX)
                || !int.TryParse(yRow.Row.SourceValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var sourceY))
            { Mark(LegacyParameterDisposition.Invalid, "Expected two signed WinForms integer coordinates."); continue; }
            // The check runs on the raw source values before mapping, and either axis equal to
            // -32000 keeps the pair Preserved.
            if (sourceX == -32000 || sourceY == -32000)
            { Mark(LegacyParameterDisposition.Preserved, "Legacy -32000 placeholder coordinate. Captured position kept; no normal position inferred."); continue; }

            // MDI child windows use mapping.Mdi and all other listed windows use mapping.Screen.
            // The chosen mapping's numbers are also echoed in the row note.
            var coordinateMapping = target.Mdi ? mapping.Mdi : mapping.Screen;
            // The double cast keeps the arithmetic in floating point. Example: source X 1000,
            // source origin 0, source scale 1, target scale 1.5 and target origin 100 give 100 +
            // (1000 - 0) / 1 × 1.5 = 1600.
            var x = coordinateMapping.TargetX + (sourceX - (double)coordinateMapping.SourceX) / coordinateMapping.SourceScale * coordinateMapping.TargetScale;
            var y = coordinateMapping.TargetY + (sourceY - (double)coordinateMapping.SourceY) / coordinateMapping.SourceScale * coordinateMapping.TargetScale;
            // The range check runs on the unrounded doubles, so the int casts below always receive
            // values within ±1,000,000. Out-of-range results are rejected instead of clamped.
            if (x is < -1_000_000 or > 1_000_000 || y is < -1_000_000 or > 1_000_000)
            { Mark(LegacyParameterDisposition.Invalid, "Converted window position exceeds -1000000–1000000. Review origins and scales; no clipping applied."); continue; }

            // AwayFromZero turns 2.5 into 3 and -2.5 into -3, where the default banker's rounding
            // would give 2 and -2.
            var roundedX = (int)Math.Round(x, MidpointRounding.AwayFromZero);
            var roundedY = (int)Math.Round(y, MidpointRounding.AwayFromZero);
            // The captured layout is read only for the Before column. The new positions are
            // written to the proposed window.
            var capturedWindow = captured.Layout.Window;
            // Entries are looked up by label ("Replay", not "Records"). A missing entry starts
            // from a default DeskWindowLayout, so only X and Y come from the source.
            var old = windows.GetValueOrDefault(target.Label) ?? new DeskWindowLayout();
            var id = target.Label;
            // Main desk writes the top-level window X/Y. Labels starting with "Heatmap · " set a
            // regional position whose region is "FR" or "US", taken from the label suffix. Clock,
            // Dashboard and WeekView go through FloatingWindowPositions. Every other label lands
            // in the local DeskWindows copy.
            if (id == "Main desk")
                window = window with { X = roundedX, Y = roundedY };
            else if (id.StartsWith("Heatmap · ", StringComparison.Ordinal))
                window = window with { HeatMap = HeatMapRegionalPositions.Set(window.HeatMap, new HeatMapRegionPosition(target.Label.EndsWith(" · FR", StringComparison.Ordinal) ? "FR" : "US", roundedX, roundedY)) };
            else if (id == "Clock" || id == "Dashboard" || id == "WeekView")
                window = FloatingWindowPositions.Set(window, new FloatingWindowPosition(target.Label, roundedX, roundedY));
            else
                windows[target.Label] = old with { X = roundedX, Y = roundedY };

            // Both rows become Mapped. Before is read from the same captured location the dispatch
            // above wrote to, so the review compares like with like.
            foreach (var item in pair)
            {
                var isX = item.Row.Parameter.EndsWith("_X", StringComparison.Ordinal);
                id = target.Label;
                // Before stays null only in the DeskWindows branch when the captured dictionary
                // has no entry for the label. That case is shown as "Not saved".
                object? before;
                if (id == "Main desk")
                    before = isX ? capturedWindow.X : capturedWindow.Y;
                else if (id == "Clock")
                    before = isX ? capturedWindow.FloatingClock.X : capturedWindow.FloatingClock.Y;
                else if (id == "Dashboard")
                    before = isX ? capturedWindow.FloatingDashboard.X : capturedWindow.FloatingDashboard.Y;
                else if (id == "WeekView")
                    before = isX ? capturedWindow.FloatingWeekView.X : capturedWindow.FloatingWeekView.Y;
                else if (id == "Heatmap · FR")
                    before = isX ? capturedWindow.HeatMap.X : capturedWindow.HeatMap.Y;
                else if (id == "Heatmap · US")
                    before = isX ? capturedWindow.HeatMap.AlternativeX : capturedWindow.HeatMap.AlternativeY;
                else
                    before = capturedWindow.DeskWindows.GetValueOrDefault(target.Label) is { } orientation ? (isX ? orientation.X : orientation.Y) : null;
                // FormattableString.Invariant keeps origins and scales in the note
                // culture-independent, for example "1.5" rather than "1,5". Heatmap and Replay
                // rows get an extra sentence appended.
                rows[item.Index] = item.Row with
                {
                    Disposition = LegacyParameterDisposition.Mapped,
                    Target = $"{label} · Saved screen {(isX ? "X" : "Y")}",
                    Before = before is null ? "Not saved" : Text(before),
                    After = Text(isX ? roundedX : roundedY),
                    Note = FormattableString.Invariant($"{(target.Mdi ? "Legacy MDI child" : "Legacy screen window")} mapping: source origin ({coordinateMapping.SourceX}, {coordinateMapping.SourceY}), scale {coordinateMapping.SourceScale}; target origin ({coordinateMapping.TargetX}, {coordinateMapping.TargetY}), scale {coordinateMapping.TargetScale}. Target = target origin + (source - source origin) / source scale × target scale; rounded to screen pixels. Captured dimensions, maximized state and opening choices kept.") + (target.Label.StartsWith("Heatmap · ", StringComparison.Ordinal) ? " This selected regional Heatmap position uses the screen mapping above. Captured FR/US sizes, market, grouping, refresh interval, hidden quotes and resize option kept." : "") + (target.Label == "Replay" ? " Records maps to the existing Replay window, with its three zones unchanged." : "")
                };
            }
        }
        // The window starts from proposed.Layout.Window, so quote-card sets and Trade positions
        // set by earlier passes survive. DeskWindows is replaced last with the local dictionary
        // that holds this pass's updates.
        return proposed with { Layout = proposed.Layout with { Window = window with { DeskWindows = windows } } };
    }

    /// <summary>
    /// Adds the Events and Debug window rules to the same full-name dictionary GlobalRules fills.
    /// Dictionary.Add throws on a repeated name, so every source name must be unique across both
    /// methods, or type initialization fails.
    /// </summary>
    private static void AddOperatorWindowRules(Dictionary<string, Rule> rules)
    {
        // Both set and get fall back to a default EventsWindowSettings when none is saved, so
        // Before shows the default values. Normalize runs on every write.
        void Events(string source, string target, Func<string, string> parse, Func<EventsWindowSettings, string, EventsWindowSettings> set, Func<EventsWindowSettings, object> get)
            => rules.Add(source, new Rule("Window.EventsSettings." + target, parse, (p, _, v) => p with { Layout = p.Layout with { Window = p.Layout.Window with { EventsSettings = set(p.Layout.Window.EventsSettings ?? new EventsWindowSettings(), v).Normalize() } } }, (p, _) => Text(get(p.Layout.Window.EventsSettings ?? new EventsWindowSettings()))));
        // Int accepts 0–2 and returns the canonical text, so " 02 " becomes "2". "1" maps to Logs,
        // "2" to System, and 0 to Events.
        Events("FORM_EVENTS_ACTIVETAB", "ActiveTab", value => Int(value, 0, 2), (a, v) => a with { ActiveTab = v == "1" ? "Logs" : v == "2" ? "System" : "Events" }, a => a.ActiveTab);
        // Bool returns "True" or "False", which bool.Parse in the setter always accepts.
        Events("FORM_EVENTS_LEGEND", "LegendVisible", Bool, (a, v) => a with { LegendVisible = bool.Parse(v) }, a => a.LegendVisible);
        Events("FORM_EVENTS_ANALOG_NEWSBULLETIN", "NewsVisible", Bool, (a, v) => a with { NewsVisible = bool.Parse(v) }, a => a.NewsVisible);
        Events("PARAMETERS_SYSTEM_DISPLAY_SMARTTAB", "SmartTab", Bool, (a, v) => a with { SmartTab = bool.Parse(v) }, a => a.SmartTab);
        Events("FORM_EVENTS_EVENTS_SCROLLBAR", "EventsScrollbar", Bool, (a, v) => a with { EventsScrollbar = bool.Parse(v) }, a => a.EventsScrollbar);
        Events("FORM_EVENTS_LOGS_SCROLLBAR", "LogsScrollbar", Bool, (a, v) => a with { LogsScrollbar = bool.Parse(v) }, a => a.LogsScrollbar);

        // Every Debug rule parses with Bool, so the setter receives an already parsed bool.
        // Missing DebugSettings fall back to defaults and are normalized after each write, as with
        // Events.
        void Debug(string source, string target, Func<DebugWindowSettings, bool, DebugWindowSettings> set, Func<DebugWindowSettings, object> get)
            => rules.Add(source, new Rule("Window.DebugSettings." + target, Bool, (p, _, v) => p with { Layout = p.Layout with { Window = p.Layout.Window with { DebugSettings = set(p.Layout.Window.DebugSettings ?? new DebugWindowSettings(), bool.Parse(v)).Normalize() } } }, (p, _) => Text(get(p.Layout.Window.DebugSettings ?? new DebugWindowSettings()))));
        Debug("FORM_DEBUG_ONTOP", "Topmost", (a, v) => a with { Topmost = v }, a => a.Topmost);
        Debug("FORM_DEBUG_COLUMNS_TYPE", "TypeVisible", (a, v) => a with { TypeVisible = v }, a => a.TypeVisible);
        Debug("FORM_DEBUG_ALTERNATE_COLORS", "AlternateColors", (a, v) => a with { AlternateColors = v }, a => a.AlternateColors);
        Debug("FORM_DEBUG_AUTOSCROLL", "AutoScroll", (a, v) => a with { AutoScroll = v }, a => a.AutoScroll);
        Debug("FORM_DEBUG_RECORD_FILE", "RecordFile", (a, v) => a with { RecordFile = v }, a => a.RecordFile);
        Debug("FORM_DEBUG_RECORD_SQLITE", "RecordSqlite", (a, v) => a with { RecordSqlite = v }, a => a.RecordSqlite);
    }

    /// <summary>
    /// Trims the text and returns the canonical "True"/"False". bool.TryParse ignores case, so "
    /// TRUE " is accepted, but "1" or "yes" throws ArgumentException, which Review records as
    /// Invalid.
    /// </summary>
    private static string Bool(string text)
        => bool.TryParse(text.Trim(), out var value) ? value.ToString() : throw new ArgumentException("Expected true or false.");

    /// <summary>
    /// Both bounds are inclusive. Parsing is invariant and returns canonical text, so "+05" with
    /// 0–100 gives "5". Text that overflows int fails TryParse and gets the same range message.
    /// </summary>
    private static string Int(string text, int min, int max)
        => int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) && value >= min && value <= max ? value.ToString(CultureInfo.InvariantCulture) : throw new ArgumentException($"Expected an integer from {min} to {max}.");

    /// <summary>
    /// Accepts either a comma or a period as the decimal mark but not both. "1,5" becomes "1.5",
    /// while "1,000.5" is rejected. AllowDecimalPoint forbids signs and thousands separators, so
    /// "-1" fails, and "0" fails the value &gt; 0 test.
    /// </summary>
    private static string PositiveDecimal(string text)
    {
        text = text.Trim();
        if (text.Contains(',') && text.Contains('.')) throw new ArgumentException("Mixed decimal separators are ambiguous.");
        return decimal.TryParse(text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value) && value > 0
            ? value.ToString(CultureInfo.InvariantCulture)
            : throw new ArgumentException("Expected a positive decimal without grouping separators.");
    }

    /// <summary>
    /// Backslashes are turned into slashes so Windows paths split the same way. The file name must
    /// equal a listed sound ignoring case, a parent folder (if any) must be "wav", and "." or ".."
    /// segments are rejected. For example "C:\App\WAV\bell.wav" gives "wav/BELL.wav", while
    /// "custom/BELL.wav" throws NotSupportedException.
    /// </summary>
    private static string Sound(string text)
    {
        var normalized = text.Trim().Replace('\\', '/');
        var parts = normalized.Split('/');
        var file = Sounds.FirstOrDefault(name => name.Equals(parts[^1], StringComparison.OrdinalIgnoreCase));
        return file is null || parts.Length > 1 && !parts[^2].Equals("wav", StringComparison.OrdinalIgnoreCase) || parts.Any(part => part is "." or "..")
            ? throw new NotSupportedException("Custom or unavailable sound path retained in source; current sound kept. Choose its replacement in Audio.")
            : "wav/" + file;
    }

    /// <summary>
    /// Only these file names are accepted by Sound, and the returned path takes its casing from
    /// this list, not from the source.
    /// </summary>
    private static readonly string[] Sounds = { "Iceberg.wav", "KNOCK.wav", "ENGAGED.wav", "LOSS2.wav", "Connected.wav", "EVENT.wav", "BELL.wav", "EVENT2.wav", "Bibip.wav", "NewHigh.wav", "LOSS.wav", "NewLow.wav", "Alert2.wav", "Connected2.wav", "WIN.wav", "ALERT.wav" };
    /// <summary>
    /// Each legacy voice-mode option is a separate boolean row whose parameter ends with one of
    /// these suffixes. Review chooses the mode from the one row that is true, and ExportCurrent
    /// writes one row per entry.
    /// </summary>
    private static readonly Dictionary<string, QuoteVoiceMode> Frequency = new(StringComparer.Ordinal) { ["_FREQUENCY_NONE"] = QuoteVoiceMode.None, ["_FREQUENCY_REALTIME"] = QuoteVoiceMode.RealTime, ["_FREQUENCY_ROUNDEDONLY"] = QuoteVoiceMode.RoundedOnly, ["_FREQUENCY_TIMER"] = QuoteVoiceMode.Timer };
    /// <summary>
    /// Radio group for the spoken value. The two delta units also force two fractional digits when
    /// Review selects them.
    /// </summary>
    private static readonly Dictionary<string, QuoteVoiceValueMode> VoiceUnits = new(StringComparer.Ordinal) { ["_UNIT_VALUE"] = QuoteVoiceValueMode.Last, ["_UNIT_PERCENTAGE"] = QuoteVoiceValueMode.DeltaPercent, ["_UNIT_POINT"] = QuoteVoiceValueMode.DeltaPoints };
    /// <summary>
    /// Globals is keyed by full parameter name. Quotes is keyed by a suffix that follows an
    /// instrument prefix such as "FUT_FCE", and its rules need an instrument key.
    /// </summary>
    private static readonly Dictionary<string, Rule> Globals = GlobalRules();
    private static readonly Dictionary<string, Rule> Quotes = QuoteRules();
    /// <summary>
    /// "_FORM_VISIBLE" feeds region FR, "_FORM_ALTERNATIVE_VISIBLE" feeds US, and "_FORM_SHOW"
    /// (legacy auto-hide) applies to both. None of these names is in Globals or Quotes, so their
    /// rows reach the visibility pass still Preserved.
    /// </summary>
    private static readonly string[] VisibilitySuffixes = { "_FORM_ALTERNATIVE_VISIBLE", "_FORM_VISIBLE", "_FORM_SHOW" };
    /// <summary>
    /// Suffixes containing ALTERNATIVE are placed in region US and the others in FR by
    /// ReviewQuoteScreenPositions.
    /// </summary>
    private static readonly string[] PositionSuffixes = { "_FORM_ALTERNATIVE_LOCATION_X", "_FORM_ALTERNATIVE_LOCATION_Y", "_FORM_LOCATION_X", "_FORM_LOCATION_Y" };
    /// <summary>
    /// None of these names matches a rule, so Review keeps them Preserved until
    /// ReviewTradeScreenPositions maps them.
    /// </summary>
    private static readonly string[] TradePositionSuffixes = { "_FORM_TWSTRADE_LOCATION_X", "_FORM_TWSTRADE_LOCATION_Y" };

    /// <summary>
    /// Builds the full-name rules. The Audio helper reads and writes Layout.Audio, and every setter
    /// receives the canonical text its parse function returned.
    /// </summary>
    private static Dictionary<string, Rule> GlobalRules()
    {
        var rules = new Dictionary<string, Rule>(StringComparer.Ordinal);
        void Audio(string source, string target, Func<string, string> parse, Func<WorkspaceAudioSettings, string, WorkspaceAudioSettings> set, Func<WorkspaceAudioSettings, object> get)
            => rules.Add(source, new Rule("Audio." + target, parse, (p, _, v) => p with { Layout = p.Layout with { Audio = set(p.Layout.Audio, v) } }, (p, _) => Text(get(p.Layout.Audio))));
        Audio("PARAMETERS_ACTIVATE_AUDIO", "Enabled", Bool, (a, v) => a with { Enabled = bool.Parse(v) }, a => a.Enabled);
        // Volume must be 0–100. Outside that range the row is Invalid and the captured volume
        // stays.
        Audio("PARAMETERS_AUDIO_VOLUME", "Volume", v => Int(v, 0, 100), (a, v) => a with { Volume = int.Parse(v, CultureInfo.InvariantCulture) }, a => a.Volume);
        Audio("PARAMETERS_NOTIFICATIONS_MARKET_EVENTS", "MarketEventsEnabled", Bool, (a, v) => a with { MarketEventsEnabled = bool.Parse(v) }, a => a.MarketEventsEnabled);
        Audio("PARAMETERS_NOTIFICATIONS_MARKET_ALERTS", "MarketAlertsEnabled", Bool, (a, v) => a with { MarketAlertsEnabled = bool.Parse(v) }, a => a.MarketAlertsEnabled);
        Audio("PARAMETERS_NOTIFICATIONS_MARKET_BELL", "MarketBellEnabled", Bool, (a, v) => a with { MarketBellEnabled = bool.Parse(v) }, a => a.MarketBellEnabled);
        Audio("PARAMETERS_NOTIFICATIONS_TRADES_SOUNDS", "TradeSoundsEnabled", Bool, (a, v) => a with { TradeSoundsEnabled = bool.Parse(v) }, a => a.TradeSoundsEnabled);
        // Sound paths outside the known list throw NotSupportedException, so the row stays
        // Preserved with the current path as both Before and After.
        Audio("PARAMETERS_NOTIFICATIONS_MARKET_EVENTS_SOUND", "MarketEventSoundPath", Sound, (a, v) => a with { MarketEventSoundPath = v }, a => a.MarketEventSoundPath);
        Audio("PARAMETERS_NOTIFICATIONS_MARKET_ALERTS_SOUND", "MarketAlertSoundPath", Sound, (a, v) => a with { MarketAlertSoundPath = v }, a => a.MarketAlertSoundPath);
        Audio("PARAMETERS_NOTIFICATIONS_MARKET_BELL_SOUND", "MarketBellSoundPath", Sound, (a, v) => a with { MarketBellSoundPath = v }, a => a.MarketBellSoundPath);
        Audio("PARAMETERS_NOTIFICATIONS_TRADES_ENTRY_SOUND", "TradeEntrySoundPath", Sound, (a, v) => a with { TradeEntrySoundPath = v }, a => a.TradeEntrySoundPath);
        Audio("PARAMETERS_NOTIFICATIONS_TRADES_EXIT_WIN_SOUND", "TradeExitWinSoundPath", Sound, (a, v) => a with { TradeExitWinSoundPath = v }, a => a.TradeExitWinSoundPath);
        Audio("PARAMETERS_NOTIFICATIONS_TRADES_EXIT_LOSS_SOUND", "TradeExitLossSoundPath", Sound, (a, v) => a with { TradeExitLossSoundPath = v }, a => a.TradeExitLossSoundPath);
        // This debug-form name writes a layout-level flag, not DebugSettings.
        rules.Add("FORM_DEBUG_LOGS_PERFORMANCE", new Rule("PerformanceRuntimeLoggingEnabled", Bool, (p, _, v) => p with { Layout = p.Layout with { PerformanceRuntimeLoggingEnabled = bool.Parse(v) } }, (p, _) => Text(p.Layout.PerformanceRuntimeLoggingEnabled)));
        AddOperatorWindowRules(rules);
        // One source value, 100–5000 ms, sets the desk duration and every card preference's
        // HighlightDurationMs together. The preferences dictionary is rebuilt case-insensitively.
        // Before and After use the FlashDurations summary, not a single number.
        rules.Add("PARAMETERS_SYSTEM_DISPLAY_EFFECTS_DURATION", new Rule("QuoteHighlightDurationMs (desk and captured cards)", value => Int(value, 100, 5000), (p, _, v) => p with
        {
            Layout = p.Layout with { QuoteHighlightDurationMs = int.Parse(v, CultureInfo.InvariantCulture) },
            Preferences = p.Preferences.ToDictionary(pair => pair.Key, pair => pair.Value with { Display = pair.Value.Display with { HighlightDurationMs = int.Parse(v, CultureInfo.InvariantCulture) } }, StringComparer.OrdinalIgnoreCase)
        },
        (p, _) => FlashDurations(p)));
        return rules;
    }

    /// <summary>
    /// Example: a desk value of 300 and cards at 300, 300 and 500 give "Desk 300; cards 300 ms (2),
    /// 500 ms (1)". With no preferences the list after "cards " is empty.
    /// </summary>
    private static string FlashDurations(WorkspacePreset preset)
        => "Desk " + preset.Layout.QuoteHighlightDurationMs + "; cards " + string.Join(", ",
            preset.Preferences.Values.GroupBy(p => p.Display.HighlightDurationMs).OrderBy(group => group.Key).Select(group => group.Key + " ms (" + group.Count() + ")"));

    /// <summary>
    /// Invariant formatting, so bools become "True"/"False" and numbers use '.'. Null yields an
    /// empty string.
    /// </summary>
    private static string Text(object? value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

    /// <summary>
    /// Returns a review without changing captured. The mappings are optional: each missing mapping
    /// skips its position pass, and those rows keep their Preserved notes.
    /// </summary>
    public static LegacyParameterReview Review(LegacyExchangeDataset dataset, WorkspacePreset captured, LegacyQuoteScreenMapping? screenMapping = null, LegacyTradeScreenMapping? tradeScreenMapping = null, LegacyDeskWindowMapping? deskWindowMapping = null)
    {
        if (dataset.Format.Family != LegacyExchangeFamily.Parameters) throw new ArgumentException("Choose a Parameters file.");
        // The instruments list and the preferences dictionary are copied, so the TryAdd below and
        // later indexer writes never reach captured's collections. Individual preferences are
        // records and are only replaced through with.
        var proposed = captured with
        {
            Instruments = captured.Instruments.ToList(),
            Preferences = new Dictionary<string, QuotePreferences>(captured.Preferences, StringComparer.OrdinalIgnoreCase)
        };
        // Ensures every instrument has a preference entry before any Quotes rule indexes
        // p.Preferences[key]. TryAdd keeps captured entries and ignores a repeated StableKey.
        foreach (var instrument in proposed.Instruments) proposed.Preferences.TryAdd(instrument.StableKey, QuotePreferences.CreateDefault(instrument.StableKey));
        // Rows are appended in dataset order, and later passes address them by list index. Rows
        // may be rewritten in place, but none is ever inserted or removed.
        var rows = new List<LegacyParameterReviewRow>();
        // Name comparison is ordinal and case-sensitive, so "A" and "a" are both accepted as
        // distinct parameters.
        var names = new HashSet<string>(StringComparer.Ordinal);
        // Reserves each target field once, ignoring case. For example, the aliases "FUT_CAC40_…"
        // and "FUT_FCE_…" for one instrument cannot both write the same field.
        var targets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Row numbers become 1-based. SMTP_ values are never copied into the review, even as
        // SourceValue.
        void Add(int row, string parameter, LegacyParameterDisposition disposition, string target, string before, string after, string note)
        {
            var item = new LegacyParameterReviewRow(row + 1, parameter, disposition, target, before, after, note)
            {
                SourceValue = parameter.StartsWith("SMTP_", StringComparison.Ordinal) ? "Kept in source" : dataset.Rows[row].GetValueOrDefault("value") ?? "(missing)"
            };
            rows.Add(item);
        }
        // Radio-group rows are parked here with their review-row index, instrument key and
        // canonical "True"/"False" until every sibling has been read.
        var voiceRows = new List<(int Index, string Prefix, string Frequency, string Instrument, string Selected)>();
        for (var index = 0; index < dataset.Rows.Count; index++)
        {
            var row = dataset.Rows[index];
            // Only the name is trimmed. Each parse function trims the value itself.
            var parameter = row.GetValueOrDefault("parameter")?.Trim() ?? "";
            var value = row.GetValueOrDefault("value");
            // An empty name, a name over 256 characters, or a row without a value column is
            // Invalid before any rule lookup.
            if (parameter.Length is > 256 or 0 || value is null) { Add(index, parameter, LegacyParameterDisposition.Invalid, "", "", "", "Missing name/value or name exceeds 256 characters."); continue; }
            // The first occurrence is processed normally and each later one becomes an Invalid
            // row.
            if (!names.Add(parameter)) { Add(index, parameter, LegacyParameterDisposition.Invalid, "", "", "", "Duplicate parameter name."); continue; }
            string? key = null;
            string prefix = "";
            // A full-name global rule wins. Otherwise the name is split into an instrument prefix
            // and a known suffix.
            if (!Globals.TryGetValue(parameter, out var rule))
            {
                // Suffixes are tried longest first, so when several end the name, the most
                // specific one is chosen.
                var radioSuffix = Quotes.Keys.Concat(Frequency.Keys).Concat(VoiceUnits.Keys).OrderByDescending(s => s.Length).FirstOrDefault(s => parameter.EndsWith(s, StringComparison.Ordinal)) ?? "";
                if (radioSuffix.Length == 0) { Add(index, parameter, LegacyParameterDisposition.Preserved, "", "", "", PreservedReason(parameter)); continue; }
                // For example "FUT_FCE_TRIGGERS_BOOK_BLOCK_EVENT_CHECK" with suffix
                // "_TRIGGERS_BOOK_BLOCK_EVENT_CHECK" gives the prefix "FUT_FCE".
                prefix = parameter[..^radioSuffix.Length];
                // Matches against every alias Prefixes yields, ignoring case. An instrument
                // matching through either of its two aliases counts once.
                var matches = proposed.Instruments.Where(i => Prefixes(i).Contains(prefix, StringComparer.OrdinalIgnoreCase)).ToArray();
                if (matches.Length == 0) { Add(index, parameter, LegacyParameterDisposition.Preserved, "", "", "", "No matching type/symbol in the captured desk. Source kept; apply the desired universe and review again."); continue; }
                if (matches.Length != 1) { Add(index, parameter, LegacyParameterDisposition.Invalid, "", "", "", "Ambiguous type/symbol: multiple contracts or expiries in the captured desk. Review a desk with one explicit target."); continue; }
                key = matches[0].StableKey;
                // Radio rows are only checked as booleans here and left Preserved. Which option
                // wins is decided after the loop, when the whole group is known.
                if (Frequency.ContainsKey(radioSuffix) || VoiceUnits.ContainsKey(radioSuffix))
                {
                    try
                    {
                        var selected = Bool(value);
                        // The index is read before Add appends, so it points at the row this call
                        // creates.
                        var itemIndex = rows.Count;
                        Add(index, parameter, LegacyParameterDisposition.Preserved, key, "", "", "Radio group awaiting review.");
                        voiceRows.Add((itemIndex, prefix, radioSuffix, key, selected));
                    }
                    catch (ArgumentException exception) { Add(index, parameter, LegacyParameterDisposition.Invalid, key, "", "", exception.Message); }
                    continue;
                }
                // The suffix is in Quotes here, because the Frequency and VoiceUnits suffixes were
                // handled above.
                rule = Quotes[radioSuffix];
            }
            // Instrument targets take the form "key · Target". The truncation pass below splits on
            // " · " to recover the key.
            var target = (key is null ? "" : key + " · ") + rule!.Target;
            // Parse runs first, so a bad value becomes Invalid without reserving the target, and a
            // later row may still claim it. The target is reserved before Set, so a duplicate is
            // never applied. NotSupportedException (from Sound) keeps the row Preserved with the
            // current value as Before and After, and ArgumentException makes it Invalid.
            try
            {
                var converted = rule.Parse(value);
                var before = rule.Get(proposed, key);
                if (!targets.Add(target)) throw new ArgumentException("Two source parameters map to the same target.");
                proposed = rule.Set(proposed, key, converted);
                Add(index, parameter, LegacyParameterDisposition.Mapped, target, before, rule.Get(proposed, key), "Documented equivalent; absent fields keep the captured value.");
            }
            catch (NotSupportedException exception) { Add(index, parameter, LegacyParameterDisposition.Preserved, target, rule.Get(proposed, key), rule.Get(proposed, key), exception.Message); }
            catch (ArgumentException exception) { Add(index, parameter, LegacyParameterDisposition.Invalid, target, "", "", exception.Message); }
        }

        // Groups by instrument and by which radio family the suffix belongs to: true for voice
        // mode, false for value unit.
        foreach (var group in voiceRows.GroupBy(row => (row.Instrument, Frequency.ContainsKey(row.Frequency))))
        {
            var selected = group.Where(row => bool.Parse(row.Selected)).ToArray();
            var field = group.Key.Item2 ? "Audio.Voice.Mode" : "Audio.Voice.ValueMode";
            var target = group.Key.Instrument + " · " + field;
            // A group with zero or several true options, or whose target is already taken, is not
            // applied. All its rows are rewritten: Invalid when several are selected, otherwise
            // Preserved.
            if (selected.Length != 1 || !targets.Add(target))
            {
                foreach (var entry in group)
                    rows[entry.Index] = rows[entry.Index] with
                    {
                        Disposition = selected.Length > 1 ? LegacyParameterDisposition.Invalid : LegacyParameterDisposition.Preserved,
                        Target = target,
                        Note = selected.Length > 1 ? "Conflicting selected radio options." : "No explicit selected radio option; captured value kept."
                    };
                continue;
            }
            // The entry exists because every instrument received a preference before the loop.
            var preference = proposed.Preferences[group.Key.Instrument];
            var voice = preference.Audio.Voice;
            var before = group.Key.Item2 ? voice.Mode.ToString() : voice.ValueMode.ToString();
            // Selecting a delta unit sets two fractional digits, while Last keeps the current
            // digit count.
            var newVoice = group.Key.Item2
                ? voice with { Mode = Frequency[selected[0].Frequency] }
                : voice with { ValueMode = VoiceUnits[selected[0].Frequency], FractionDigitsToSpeak = VoiceUnits[selected[0].Frequency] == QuoteVoiceValueMode.Last ? voice.FractionDigitsToSpeak : 2 };
            proposed.Preferences[group.Key.Instrument] = preference with { Audio = preference.Audio with { Voice = newVoice } };
            foreach (var entry in group)
                rows[entry.Index] = rows[entry.Index] with
                {
                    Disposition = LegacyParameterDisposition.Mapped,
                    Target = target,
                    Before = before,
                    After = group.Key.Item2 ? newVoice.Mode.ToString() : newVoice.ValueMode.ToString(),
                    Note = "Explicit radio selection; delta speech uses two decimals as in legacy. No voice identity inferred from a legacy index."
                };
        }
        // A mapped truncation row applies only to last-price speech. When the resulting value mode
        // is a delta, the digit count becomes 2 if a value-unit row was mapped for the instrument,
        // otherwise the captured count, or 3 when no captured preference exists. The row turns
        // Preserved with the digits as After.
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            if (row.Disposition != LegacyParameterDisposition.Mapped || !row.Parameter.EndsWith("_VOICE_TRUNCATE_Y", StringComparison.Ordinal)) continue;
            // Mapped truncation rows always come from a Quotes rule, so their target has the "key
            // · " prefix written above.
            var key = row.Target[..row.Target.IndexOf(" · ", StringComparison.Ordinal)];
            if (proposed.Preferences[key].Audio.Voice.ValueMode == QuoteVoiceValueMode.Last) continue;
            var delta = rows.Any(entry => entry.Disposition == LegacyParameterDisposition.Mapped && entry.Target == key + " · Audio.Voice.ValueMode") ? 2 : captured.Preferences.GetValueOrDefault(key)?.Audio.Voice.FractionDigitsToSpeak ?? 3;
            var preference = proposed.Preferences[key];
            proposed.Preferences[key] = preference with { Audio = preference.Audio with { Voice = preference.Audio.Voice with { FractionDigitsToSpeak = delta } } };
            rows[i] = row with { Disposition = LegacyParameterDisposition.Preserved, After = Text(delta), Note = "Legacy truncation applies only to last-price speech; captured precision is kept unless a delta unit selection supplies two decimals." };
        }
        // Order matters. Visibility and screen-position passes build on each other's
        // QuoteCardSets, and every pass reads only rows still Preserved, so a row mapped by one
        // pass is not taken by another.
        proposed = ReviewQuoteSetVisibility(captured, proposed, rows);
        proposed = ReviewQuoteScreenPositions(captured, proposed, rows, screenMapping);
        proposed = ReviewTradeScreenPositions(captured, proposed, rows, tradeScreenMapping);
        proposed = ReviewDeskWindowPositions(captured, proposed, rows, deskWindowMapping);
        // The mappings are returned alongside the review so the same inputs can be shown or
        // reused.
        return new LegacyParameterReview(dataset.Sha256, dataset.Rows.Count, proposed, rows.AsReadOnly())
        {
            ScreenMapping = screenMapping,
            TradeScreenMapping = tradeScreenMapping,
            DeskWindowMapping = deskWindowMapping
        };
    }

    /// <summary>
    /// Suffix-keyed rules that need an instrument key. Each setter replaces a single preference
    /// entry.
    /// </summary>
    private static Dictionary<string, Rule> QuoteRules()
    {
        var rules = new Dictionary<string, Rule>(StringComparer.Ordinal);
        // Every write copies the preferences dictionary case-insensitively before replacing entry
        // k. p.Preferences[k!] throws when the key is absent, which Review prevents by seeding
        // entries and ExportCurrent prevents with TryGetValue.
        void Root(string suffix, string target, Func<string, string> parse, Func<QuotePreferences, string, QuotePreferences> set, Func<QuotePreferences, object> get)
            => rules.Add(suffix, new Rule(target, parse, (p, k, v) => p with { Preferences = new Dictionary<string, QuotePreferences>(p.Preferences, StringComparer.OrdinalIgnoreCase) { [k!] = set(p.Preferences[k!], v) } }, (p, k) => Text(get(p.Preferences[k!]))));
        // Trigger rules are Root rules under "_TRIGGERS_" whose set and get act on Triggers only.
        void Trigger(string name, string property, Func<string, string> parse, Func<QuoteTriggerPreferences, string, QuoteTriggerPreferences> set, Func<QuoteTriggerPreferences, object> get)
            => Root("_TRIGGERS_" + name, "Triggers." + property, parse, (p, v) => p with { Triggers = set(p.Triggers, v) }, p => get(p.Triggers));
        // True means percentage and anything else means points. Get returns the enum name, so
        // ExportCurrent supplies a bool text for this suffix instead.
        Root("_UNIT_POURCENT", "Display.DeltaDisplayMode", Bool, (p, v) => p with { Display = p.Display with { DeltaDisplayMode = bool.Parse(v) ? DeltaDisplayMode.Percentage : DeltaDisplayMode.Points } }, p => p.Display.DeltaDisplayMode);
        Root("_CHARTS_VOLUMES", "Chart.ShowVolume", Bool, (p, v) => p with { Chart = p.Chart with { ShowVolume = bool.Parse(v) } }, p => p.Chart.ShowVolume);
        Root("_OPTIONS_CONTRACTNAME", "Audio.Voice.IncludeInstrumentName", Bool, (p, v) => p with { Audio = p.Audio with { Voice = p.Audio.Voice with { IncludeInstrumentName = bool.Parse(v) } } }, p => p.Audio.Voice.IncludeInstrumentName);
        Root("_OPTIONS_UNIT", "Audio.Voice.IncludeUnit", Bool, (p, v) => p with { Audio = p.Audio with { Voice = p.Audio.Voice with { IncludeUnit = bool.Parse(v) } } }, p => p.Audio.Voice.IncludeUnit);
        Root("_FREQUENCY_TIMERVALUE", "Audio.Voice.TimerSeconds", value => Int(value, 1, 3600), (p, v) => p with { Audio = p.Audio with { Voice = p.Audio.Voice with { TimerSeconds = int.Parse(v, CultureInfo.InvariantCulture) } } }, p => p.Audio.Voice.TimerSeconds);
        // The stored digit count is 3 minus the legacy value: legacy 0 gives 3 digits and legacy 3
        // gives 0. ExportCurrent applies the same subtraction in reverse.
        Root("_VOICE_TRUNCATE_Y", "Audio.Voice.FractionDigitsToSpeak", value => Int(value, 0, 3), (p, v) => p with { Audio = p.Audio with { Voice = p.Audio.Voice with { FractionDigitsToSpeak = 3 - int.Parse(v, CultureInfo.InvariantCulture) } } }, p => p.Audio.Voice.FractionDigitsToSpeak);
        // Registers two rules per name: "_SOUND_{name}_ENABLE" (Bool) and "_SOUND_{name}_PATH"
        // (Sound).
        foreach (var name in new[] { "PRICEMOVE", "QUANTITYMOVE", "NEWHIGH", "NEWLOW" })
        {
            // The local functions capture the foreach variable, which is a fresh variable per
            // iteration, so each rule keeps its own name. The default branches handle NEWLOW.
            QuoteSoundPreferences Set(QuoteSoundPreferences a, string v, bool path) => name switch
            {
                "PRICEMOVE" when !path => a with { PriceMoveEnabled = bool.Parse(v) },
                "PRICEMOVE" => a with { PriceMovePath = v },
                "QUANTITYMOVE" when !path => a with { QuantityMoveEnabled = bool.Parse(v) },
                "QUANTITYMOVE" => a with { QuantityMovePath = v },
                "NEWHIGH" when !path => a with { NewHighEnabled = bool.Parse(v) },
                "NEWHIGH" => a with { NewHighPath = v },
                _ when !path => a with { NewLowEnabled = bool.Parse(v) },
                _ => a with { NewLowPath = v }
            };
            object Get(QuoteSoundPreferences a, bool path) => name switch
            {
                "PRICEMOVE" => path ? a.PriceMovePath : a.PriceMoveEnabled,
                "QUANTITYMOVE" => path ? a.QuantityMovePath : a.QuantityMoveEnabled,
                "NEWHIGH" => path ? a.NewHighPath : a.NewHighEnabled,
                _ => path ? a.NewLowPath : a.NewLowEnabled
            };
            foreach (var isPath in new[] { false, true })
                Root("_SOUND_" + name + (isPath ? "_PATH" : "_ENABLE"), "Audio.Sounds." + name + (isPath ? "Path" : "Enabled"), isPath ? Sound : Bool,
                    (p, v) => p with { Audio = p.Audio with { Sounds = Set(p.Audio.Sounds, v, isPath) } }, p => Get(p.Audio.Sounds, isPath));
        }
        Trigger("BOOK_BLOCK_EVENT_CHECK", "BookBlockEventEnabled", Bool, (p, v) => p with { BookBlockEventEnabled = bool.Parse(v) }, p => p.BookBlockEventEnabled);
        // Value triggers accept 1 to int.MaxValue, so zero and negatives are Invalid.
        Trigger("BOOK_BLOCK_EVENT_VALUE", "BookBlockEventValue", v => Int(v, 1, int.MaxValue), (p, v) => p with { BookBlockEventValue = int.Parse(v, CultureInfo.InvariantCulture) }, p => p.BookBlockEventValue);
        Trigger("BOOK_BLOCK_ALERT_CHECK", "BookBlockAlertEnabled", Bool, (p, v) => p with { BookBlockAlertEnabled = bool.Parse(v) }, p => p.BookBlockAlertEnabled);
        Trigger("BOOK_BLOCK_ALERT_VALUE", "BookBlockAlertValue", v => Int(v, 1, int.MaxValue), (p, v) => p with { BookBlockAlertValue = int.Parse(v, CultureInfo.InvariantCulture) }, p => p.BookBlockAlertValue);
        Trigger("BOOK_SPREAD_LIQUIDITY_CHECK", "BookSpreadLiquidityEnabled", Bool, (p, v) => p with { BookSpreadLiquidityEnabled = bool.Parse(v) }, p => p.BookSpreadLiquidityEnabled);
        // PositiveDecimal already produced invariant text with a '.' separator, so this parse uses
        // the same culture.
        Trigger("BOOK_SPREAD_LIQUIDITY_VALUE", "BookSpreadLiquidityValue", PositiveDecimal, (p, v) => p with { BookSpreadLiquidityValue = decimal.Parse(v, CultureInfo.InvariantCulture) }, p => p.BookSpreadLiquidityValue);
        Trigger("BOOK_SPREAD_ALERT_CHECK", "BookSpreadAlertEnabled", Bool, (p, v) => p with { BookSpreadAlertEnabled = bool.Parse(v) }, p => p.BookSpreadAlertEnabled);
        Trigger("BOOK_SPREAD_ALERT_VALUE", "BookSpreadAlertValue", PositiveDecimal, (p, v) => p with { BookSpreadAlertValue = decimal.Parse(v, CultureInfo.InvariantCulture) }, p => p.BookSpreadAlertValue);
        Trigger("TAPE_TRANSACTION_EVENT_CHECK", "TapeTransactionEventEnabled", Bool, (p, v) => p with { TapeTransactionEventEnabled = bool.Parse(v) }, p => p.TapeTransactionEventEnabled);
        Trigger("TAPE_TRANSACTION_EVENT_VALUE", "TapeTransactionEventValue", v => Int(v, 1, int.MaxValue), (p, v) => p with { TapeTransactionEventValue = int.Parse(v, CultureInfo.InvariantCulture) }, p => p.TapeTransactionEventValue);
        Trigger("TAPE_TRANSACTION_ALERT_CHECK", "TapeTransactionAlertEnabled", Bool, (p, v) => p with { TapeTransactionAlertEnabled = bool.Parse(v) }, p => p.TapeTransactionAlertEnabled);
        Trigger("TAPE_TRANSACTION_ALERT_VALUE", "TapeTransactionAlertValue", v => Int(v, 1, int.MaxValue), (p, v) => p with { TapeTransactionAlertValue = int.Parse(v, CultureInfo.InvariantCulture) }, p => p.TapeTransactionAlertValue);
        return rules;
    }

    /// <summary>
    /// Parse checks and canonicalizes source text, throwing ArgumentException or
    /// NotSupportedException. Set applies that text to a preset for an optional instrument key. Get
    /// renders the current value as text and is used for Before/After and for the export round-trip
    /// comparison.
    /// </summary>
    private sealed record Rule(string Target, Func<string, string> Parse, Func<WorkspacePreset, string?, string, WorkspacePreset> Set, Func<WorkspacePreset, string?, string> Get);

    /// <summary>
    /// Index points into the review rows, and Suffix tells which visibility field and regions the
    /// value drives.
    /// </summary>
    private sealed record VisibilitySource(int Index, string Key, string Suffix, bool Value);

    /// <summary>
    /// Region is "FR" or "US" and X tells the axis. Prefix is kept to detect two aliases feeding
    /// one instrument.
    /// </summary>
    private sealed record PositionSource(int Index, string Key, string Prefix, string Region, bool X, int Value);

    /// <summary>
    /// Every instrument yields "{SecurityType}_{Symbol}". A FUT with trading class FCE, or symbol
    /// CAC40 with multiplier "10", also yields the alias "FUT_FCE", so two different legacy names
    /// can reach the same instrument.
    /// </summary>
    private static IEnumerable<string> Prefixes(ResolvedInstrument instrument)
    {
        yield return instrument.SecurityType + "_" + instrument.Symbol;
        if (instrument.SecurityType == "FUT" && (instrument.TradingClass == "FCE" || instrument.Symbol == "CAC40" && instrument.Multiplier == "10")) yield return "FUT_FCE";
    }

    /// <summary>
    /// The first matching test wins. For example "FORM_TRADING_LOCATION_X" gets the
    /// window-coordinate message before the TRADING test, and "FUT_FCE_FORM_LOCATION_X" gets the
    /// WinForms stored-coordinates message.
    /// </summary>
    private static string PreservedReason(string name)
        => name.Contains("_FORM_TWSTRADE_LOCATION_", StringComparison.Ordinal)
            ? "Trade screen coordinates retained until their source and target origins/scales are explicitly reviewed."
            : IsDeskPositionParameter(name)
            ? "Window coordinates retained until screen and legacy desk positions are explicitly reviewed separately. Captured geometry kept."
            : name is "MAIN_FORM_WIDTH" or "MAIN_FORM_HEIGHT"
            ? "WinForms outer dimensions retained in source. Captured v4 window dimensions kept; no client-size or border conversion inferred."
            : name.EndsWith("_TAPE_SHOW_TRADES", StringComparison.Ordinal)
            ? "Legacy Trades column visibility is retained; it does not select the v4 trade/bar data mode."
            : name.EndsWith("_FORM_LOCATION_X", StringComparison.Ordinal) || name.EndsWith("_FORM_LOCATION_Y", StringComparison.Ordinal) ||
              name.EndsWith("_FORM_ALTERNATIVE_LOCATION_X", StringComparison.Ordinal) || name.EndsWith("_FORM_ALTERNATIVE_LOCATION_Y", StringComparison.Ordinal)
            ? "WinForms stored coordinates retained. They need review of their source origin and scale before becoming canvas positions." :
            name.StartsWith("SMTP_", StringComparison.Ordinal) ? "Legacy mail setting retained in source; not copied into the preset." :
            name.Contains("TRADING", StringComparison.Ordinal) ? "Trading activation or strategy settings require their dedicated review; retained in source." :
            name.StartsWith("TWS_", StringComparison.Ordinal) ? "Broker connection settings stay local to this post; retained in source." :
            "No established equivalent in this conversion: colors, window state, voice indexes, chart horizons and other settings remain in the source.";

    /// <summary>
    /// Produces the savable preset. Every call creates a new Id, so two calls with the same review
    /// give two distinct presets.
    /// </summary>
    public static WorkspacePreset Create(LegacyParameterReview review, string name, string sourceCopyId)
    {
        name = name.Trim();
        // The review's CanCreate must be true, otherwise nothing is built.
        if (!review.CanCreate) throw new InvalidOperationException("Resolve review errors and map at least one setting before creating a preset.");
        // The length limit applies after trimming, so "  " counts as empty.
        if (name.Length is > 80 or 0) throw new ArgumentException("Preset name must contain 1–80 characters.");
        // The id must be a 32-digit hex GUID in "N" form. The original string, not a reparsed
        // value, is stored.
        if (!Guid.TryParseExact(sourceCopyId, "N", out _)) throw new ArgumentException("A verified source-copy id is required.");
        // Each review row is copied with its disposition as text, so the origin record does not
        // depend on the enum type.
        return review.Proposed with
        {
            Id = Guid.NewGuid().ToString("N"),
            Name = name,
            SavedAtUtc = DateTimeOffset.UtcNow,
            LegacyParameters = new LegacyParameterPresetOrigin(review.Sha256, sourceCopyId, review.SourceRows,
                review.Rows.Select(row => new LegacyParameterPresetRow(row.Row, row.Parameter, row.Disposition.ToString(), row.Target, row.Before, row.After, row.Note)).ToList())
        };
    }

    /// <summary>
    /// Maps saved FR/US visibility and auto-hide rows onto quote-card sets. Instruments, base
    /// placements and the starting sets are read from captured, and the result replaces proposed's
    /// QuoteCardSets.
    /// </summary>
    private static WorkspacePreset ReviewQuoteSetVisibility(WorkspacePreset captured, WorkspacePreset proposed, List<LegacyParameterReviewRow> rows)
    {
        var visibility = new List<VisibilitySource>();
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // Only rows still Preserved qualify.
            var suffix = VisibilitySuffixes.FirstOrDefault(value => row.Parameter.EndsWith(value, StringComparison.Ordinal));
            if (suffix is null || row.Disposition != LegacyParameterDisposition.Preserved) continue;
            var prefix = row.Parameter[..^suffix.Length];
            var instruments = captured.Instruments.Where(instrument => Prefixes(instrument).Contains(prefix, StringComparer.OrdinalIgnoreCase)).ToArray();
            // No match keeps the row Preserved with a note, while several matching instruments
            // make it Invalid.
            if (instruments.Length != 1)
            {
                rows[i] = row with { Disposition = instruments.Length > 1 ? LegacyParameterDisposition.Invalid : LegacyParameterDisposition.Preserved, Note = instruments.Length > 1 ? "Ambiguous type/symbol: review one explicit contract or expiry." : "No matching type/symbol in the captured desk. Source kept." };
                continue;
            }
            // A non-boolean value becomes Invalid for the matched instrument and takes no further
            // part.
            try { visibility.Add(new VisibilitySource(i, instruments[0].StableKey, suffix, bool.Parse(Bool(row.SourceValue)))); }
            catch (ArgumentException exception) { rows[i] = row with { Disposition = LegacyParameterDisposition.Invalid, Target = instruments[0].StableKey, Note = exception.Message }; }
        }
        // Starts from the captured sets, normalized. Each applied row replaces this value.
        var sets = QuoteCardSetLayouts.Normalize(captured.Layout.Window.QuoteCardSets);
        foreach (var group in visibility.GroupBy(input => input.Key, StringComparer.OrdinalIgnoreCase))
        {
            // The same suffix twice for one instrument (for example through both aliases)
            // invalidates every visibility row of that instrument.
            if (group.GroupBy(input => input.Suffix).Any(group => group.Count() > 1))
            {
                foreach (var input in group) rows[input.Index] = rows[input.Index] with { Disposition = LegacyParameterDisposition.Invalid, Target = input.Key, Note = "Multiple legacy aliases target the same quote visibility field." };
                continue;
            }
            // At most one _FORM_SHOW row remains after the check above, so SingleOrDefault does
            // not throw.
            var autoHide = group.SingleOrDefault(input => input.Suffix == "_FORM_SHOW");
            foreach (var input in group)
            {
                var regions = input.Suffix == "_FORM_SHOW" ? new[] { "FR", "US" } : new[] { input.Suffix == "_FORM_VISIBLE" ? "FR" : "US" };
                // Auto-hide off gives no visibility to write. The row keeps Preserved with a note.
                if (input.Suffix == "_FORM_SHOW" && !input.Value)
                {
                    rows[input.Index] = rows[input.Index] with { Target = input.Key, Note = "Auto-hide off supplies no visibility override. Its ongoing behavior remains in the source." };
                    continue;
                }
                // Every region the row touches needs a base placement. Without one, no card is
                // created and the row stays Preserved.
                var placements = regions.Select(region => (Region: region, Placement: BaseQuotePlacement(captured, region, input.Key))).ToArray();
                if (placements.Any(item => item.Placement is null))
                {
                    rows[input.Index] = rows[input.Index] with { Target = input.Key, Note = "No captured canvas placement for this card. Save its local quote layouts before reviewing again; no default position is invented." };
                    continue;
                }
                // A full 500-card set can still have an existing card updated but cannot take a
                // new one.
                if (regions.Any(region =>
                    {
                        var set = QuoteCardSetLayouts.Get(sets, region);
                        return set is not null && set.Cards.Count >= 500 && !set.Cards.Any(card => card.InstrumentKey.Equals(input.Key, StringComparison.OrdinalIgnoreCase));
                    }))
                {
                    rows[input.Index] = rows[input.Index] with { Disposition = LegacyParameterDisposition.Invalid, Target = input.Key, Note = "The local quote layout already contains 500 cards. Review a smaller layout before adding this target." };
                    continue;
                }
                // A _FORM_SHOW row set true writes hidden for both regions. A VISIBLE row copies
                // its value unless auto-hide is true: _FORM_VISIBLE=True together with
                // _FORM_SHOW=True gives FR hidden.
                var visible = input.Suffix != "_FORM_SHOW" && autoHide?.Value != true && input.Value;
                foreach (var item in placements)
                {
                    // A missing set is created with the captured save time, and existing sets are
                    // re-stamped with it too.
                    var set = QuoteCardSetLayouts.Get(sets, item.Region) ?? new QuoteCardSet { SavedAtUtc = captured.SavedAtUtc };
                    var updated = item.Placement! with { Visible = visible };
                    // The card for this key is removed and the updated one appended, so each set
                    // keeps one card per instrument.
                    var cards = set.Cards.Where(card => !card.InstrumentKey.Equals(input.Key, StringComparison.OrdinalIgnoreCase)).Append(updated).ToList();
                    sets = QuoteCardSetLayouts.Put(sets, item.Region, set with { SavedAtUtc = captured.SavedAtUtc, Cards = cards });
                }
                rows[input.Index] = rows[input.Index] with { Disposition = LegacyParameterDisposition.Mapped, Target = input.Key + " · QuoteCardSets." + string.Join("/", regions) + ".Visible", Before = string.Join("; ", placements.Select(item => item.Region + ": " + item.Placement!.Visible)), After = string.Join("; ", regions.Select(region => region + ": " + visible)), Note = "Captured regional/canvas coordinates and stacking are kept. " + (autoHide?.Value == true || input.Suffix == "_FORM_SHOW" ? "Legacy auto-hide forces the recorded visibility off; its timer is not imported." : "Only the documented saved visibility is copied; WinForms screen coordinates remain in the source.") };
            }
        }
        return proposed with { Layout = proposed.Layout with { Window = proposed.Layout.Window with { QuoteCardSets = sets } } };
    }

    /// <summary>
    /// Prefers the card already in the captured set for the region. Otherwise it needs exactly one
    /// TwsPanel item for the key; US reads the Alternative values and falls back to the base ones.
    /// It returns null when there is no such item, a non-finite or out-of-range coordinate, or a
    /// negative ZIndex.
    /// </summary>
    private static QuoteCardPlacement? BaseQuotePlacement(WorkspacePreset captured, string region, string key)
    {
        var existing = QuoteCardSetLayouts.Get(captured.Layout.Window.QuoteCardSets, region)?.Cards.SingleOrDefault(card => card.InstrumentKey.Equals(key, StringComparison.OrdinalIgnoreCase));
        if (existing is not null) return existing;
        var items = captured.Layout.Items.Where(item => item.ItemKind == WorkspaceItemKind.TwsPanel && item.ReferenceKey.Equals(key, StringComparison.OrdinalIgnoreCase)).ToArray();
        if (items.Length != 1) return null;
        var item = items[0];
        var x = region == "US" ? item.AlternativeX ?? item.X : item.X;
        var y = region == "US" ? item.AlternativeY ?? item.Y : item.Y;
        // Accepted coordinates lie in 0–1,000,000, the same canvas range the screen-position pass
        // enforces.
        if (!double.IsFinite(x) || !double.IsFinite(y) || x is < 0 or > 1_000_000 || y is < 0 or > 1_000_000 || item.ZIndex < 0) return null;
        var visible = region == "US" ? item.AlternativeVisible ?? item.Visible : item.Visible;
        // A card hidden in the Heatmap's HiddenQuoteKeys starts as not visible even if the panel
        // is visible.
        return new QuoteCardPlacement(key, x, y, item.ZIndex, visible && !captured.Layout.Window.HeatMap.HiddenQuoteKeys.Contains(key, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Converts FR/US quote-card X/Y rows through the region's frame. A region without a frame is
    /// skipped and its rows keep their earlier state.
    /// </summary>
    private static WorkspacePreset ReviewQuoteScreenPositions(WorkspacePreset captured, WorkspacePreset proposed, List<LegacyParameterReviewRow> rows, LegacyQuoteScreenMapping? mapping)
    {
        if (mapping is null) return proposed;
        mapping.FR?.Validate();
        mapping.US?.Validate();
        var sources = new List<PositionSource>();
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            var suffix = PositionSuffixes.FirstOrDefault(value => row.Parameter.EndsWith(value, StringComparison.Ordinal));
            if (suffix is null || row.Disposition != LegacyParameterDisposition.Preserved) continue;
            // Any suffix containing ALTERNATIVE is US, all others FR.
            var region = suffix.Contains("ALTERNATIVE", StringComparison.Ordinal) ? "US" : "FR";
            var frame = region == "FR" ? mapping.FR : mapping.US;
            // Rows for a region with no frame are left untouched, not rewritten.
            if (frame is null) continue;
            var prefix = row.Parameter[..^suffix.Length];
            var instruments = captured.Instruments.Where(instrument => Prefixes(instrument).Contains(prefix, StringComparer.OrdinalIgnoreCase)).ToArray();
            if (instruments.Length != 1)
            {
                rows[i] = row with { Disposition = instruments.Length > 1 ? LegacyParameterDisposition.Invalid : LegacyParameterDisposition.Preserved, Note = instruments.Length > 1 ? "Ambiguous type/symbol: review one explicit contract or expiry." : "No matching type/symbol in the captured desk. Screen coordinates kept in source." };
                continue;
            }
            if (!int.TryParse(row.SourceValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            {
                rows[i] = row with { Disposition = LegacyParameterDisposition.Invalid, Target = instruments[0].StableKey, Note = "Expected a signed WinForms integer coordinate. Correct the source and review again." };
                continue;
            }
            sources.Add(new PositionSource(i, instruments[0].StableKey, prefix, region, suffix.EndsWith("_X", StringComparison.Ordinal), value));
        }
        // Starts from proposed, so visibility written by the previous pass is kept on the cards
        // moved here.
        var sets = QuoteCardSetLayouts.Normalize(proposed.Layout.Window.QuoteCardSets);
        foreach (var group in sources.GroupBy(input => (input.Key, input.Region)))
        {
            var pair = group.ToArray();
            void Mark(LegacyParameterDisposition disposition, string note)
            {
                foreach (var input in pair) rows[input.Index] = rows[input.Index] with { Disposition = disposition, Target = input.Key, Note = note };
            }
            // Two rows on one axis, or rows from two different prefixes, mean aliases collided.
            // The whole regional pair becomes Invalid.
            if (pair.GroupBy(input => input.X).Any(axis => axis.Count() > 1) || pair.Select(input => input.Prefix).Distinct(StringComparer.OrdinalIgnoreCase).Count() > 1)
            {
                Mark(LegacyParameterDisposition.Invalid, "Multiple legacy aliases target this regional position. Review a single source X/Y pair.");
                continue;
            }
            if (pair.Length != 2)
            {
                Mark(LegacyParameterDisposition.Preserved, "Incomplete source X/Y pair. Both coordinates are required; no missing coordinate is inferred.");
                continue;
            }
            var key = pair[0].Key;
            var region = pair[0].Region;
            // The frame is non-null, because rows of a frameless region were never added to
            // sources.
            var frame = region == "FR" ? mapping.FR! : mapping.US!;
            // The base placement comes from captured and is required for stacking. It also
            // provides the Before values.
            var basePlacement = BaseQuotePlacement(captured, region, key);
            if (basePlacement is null)
            {
                Mark(LegacyParameterDisposition.Preserved, "No captured placement or stacking for this card. Save its local quote layout before reviewing again.");
                continue;
            }
            // Canvas = (source − origin) / units per canvas unit, with no target offset. Example:
            // source 1250, origin 50 and 2 units give 600. Negative results are rejected below.
            var x = ((double)pair.Single(input => input.X).Value - (double)frame.OriginX) / frame.UnitsPerCanvasUnit;
            var y = ((double)pair.Single(input => !input.X).Value - (double)frame.OriginY) / frame.UnitsPerCanvasUnit;
            if (x is < 0 or > 1_000_000 || y is < 0 or > 1_000_000)
            {
                Mark(LegacyParameterDisposition.Invalid, "Converted position is outside the canvas range 0–1000000. Review the origin and scale; no clipping is applied.");
                continue;
            }
            var set = QuoteCardSetLayouts.Get(sets, region) ?? new QuoteCardSet { SavedAtUtc = captured.SavedAtUtc };
            if (set.Cards.Count >= 500 && !set.Cards.Any(card => card.InstrumentKey.Equals(key, StringComparison.OrdinalIgnoreCase)))
            {
                Mark(LegacyParameterDisposition.Invalid, "The local quote layout already contains 500 cards. Review a smaller layout.");
                continue;
            }
            // Uses the card already in the current sets, which may carry this review's visibility,
            // before the base placement. X and Y are then snapped to the grid, so After can differ
            // from the raw quotient.
            var existing = set.Cards.SingleOrDefault(card => card.InstrumentKey.Equals(key, StringComparison.OrdinalIgnoreCase)) ?? basePlacement;
            existing = existing with { X = WorkspacePanelLayout.Snap(x), Y = WorkspacePanelLayout.Snap(y) };
            sets = QuoteCardSetLayouts.Put(sets, region, set with { SavedAtUtc = captured.SavedAtUtc, Cards = set.Cards.Where(card => !card.InstrumentKey.Equals(key, StringComparison.OrdinalIgnoreCase)).Append(existing).ToList() });
            foreach (var input in pair)
                rows[input.Index] = rows[input.Index] with { Disposition = LegacyParameterDisposition.Mapped, Target = key + " · QuoteCardSets." + region + (input.X ? ".X" : ".Y"), Before = Text(input.X ? basePlacement.X : basePlacement.Y), After = Text(input.X ? existing.X : existing.Y), Note = FormattableString.Invariant($"Explicit {region} screen mapping: origin ({frame.OriginX}, {frame.OriginY}), scale {frame.UnitsPerCanvasUnit}. Canvas = (source - origin) / scale, aligned to the canvas grid. Captured stacking and reviewed visibility kept; no sizes, active mode or monitor inferred.") };
        }
        return proposed with { Layout = proposed.Layout with { Window = proposed.Layout.Window with { QuoteCardSets = sets } } };
    }

    /// <summary>
    /// Converts per-instrument Trade window X/Y rows with the same origin/scale formula as desk
    /// windows, producing one rounded position per instrument.
    /// </summary>
    private static WorkspacePreset ReviewTradeScreenPositions(WorkspacePreset captured, WorkspacePreset proposed, List<LegacyParameterReviewRow> rows, LegacyTradeScreenMapping? mapping)
    {
        if (mapping is null) return proposed;
        mapping.Validate();
        // Index points into rows, X tells the axis, and Prefix is kept to detect alias collisions.
        var sources = new List<(int Index, string Key, string Prefix, bool X, int Value)>();
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            var suffix = TradePositionSuffixes.FirstOrDefault(s => row.Parameter.EndsWith(s, StringComparison.Ordinal));
            if (suffix is null || row.Disposition != LegacyParameterDisposition.Preserved) continue;
            var prefix = row.Parameter[..^suffix.Length];
            var instruments = captured.Instruments.Where(instrument => Prefixes(instrument).Contains(prefix, StringComparer.OrdinalIgnoreCase)).ToArray();
            if (instruments.Length != 1)
            {
                rows[i] = row with { Disposition = instruments.Length > 1 ? LegacyParameterDisposition.Invalid : LegacyParameterDisposition.Preserved, Note = instruments.Length > 1 ? "Ambiguous type/symbol: review one explicit contract or expiry." : "No matching captured instrument. Trade coordinates kept in source." };
                continue;
            }
            if (!int.TryParse(row.SourceValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            {
                rows[i] = row with { Disposition = LegacyParameterDisposition.Invalid, Target = instruments[0].StableKey, Note = "Expected a signed WinForms integer coordinate." };
                continue;
            }
            sources.Add((i, instruments[0].StableKey, prefix, suffix.EndsWith("_X", StringComparison.Ordinal), value));
        }
        // A working copy of proposed's positions. Entries are replaced by instrument key, and the
        // copy is written back at the end.
        var positions = proposed.Layout.Window.FloatingTrade.Positions.ToList();
        // Instrument keys are compared ignoring case, matching the position lookups below.
        foreach (var group in sources.GroupBy(input => input.Key, StringComparer.OrdinalIgnoreCase))
        {
            var pair = group.ToArray();
            void Mark(LegacyParameterDisposition disposition, string note)
            {
                foreach (var input in pair) rows[input.Index] = rows[input.Index] with { Disposition = disposition, Target = input.Key, Note = note };
            }
            // Two rows on one axis, or two prefixes for one instrument, invalidate all of that
            // instrument's Trade rows.
            if (pair.GroupBy(input => input.X).Any(axis => axis.Count() > 1) || pair.Select(input => input.Prefix).Distinct(StringComparer.OrdinalIgnoreCase).Count() > 1)
            {
                Mark(LegacyParameterDisposition.Invalid, "Multiple legacy aliases target this Trade position. Review one complete X/Y pair.");
                continue;
            }
            if (pair.Length != 2) { Mark(LegacyParameterDisposition.Preserved, "Incomplete source X/Y pair. No missing coordinate is inferred."); continue; }
            // Example: source X 500, source origin 100, source scale 2, target scale 1 and target
            // origin 0 give 0 + (500 − 100) / 2 × 1 = 200.
            var x = mapping.TargetX + (pair.Single(input => input.X).Value - (double)mapping.SourceX) / mapping.SourceScale * mapping.TargetScale;
            var y = mapping.TargetY + (pair.Single(input => !input.X).Value - (double)mapping.SourceY) / mapping.SourceScale * mapping.TargetScale;
            if (x is < -1_000_000 or > 1_000_000 || y is < -1_000_000 or > 1_000_000)
            {
                Mark(LegacyParameterDisposition.Invalid, "Converted screen position exceeds -1000000–1000000. Review the origins and scales; no clipping is applied.");
                continue;
            }
            // The captured position only supplies Before. When absent, Before shows "Not saved".
            var old = captured.Layout.Window.FloatingTrade.Positions.SingleOrDefault(p => p.InstrumentKey.Equals(group.Key, StringComparison.OrdinalIgnoreCase));
            // The cap counts positions including ones added earlier in this pass, and replacing an
            // existing instrument is always allowed.
            if (positions.Count >= 500 && !positions.Any(p => p.InstrumentKey.Equals(group.Key, StringComparison.OrdinalIgnoreCase)))
            {
                Mark(LegacyParameterDisposition.Invalid, "The captured layout already contains 500 Trade positions.");
                continue;
            }
            // Coordinates are rounded away from zero, so 10.5 becomes 11, and the range check
            // above keeps the casts within int.
            var created = new FloatingTradeWindowPosition { InstrumentKey = group.Key, X = (int)Math.Round(x, MidpointRounding.AwayFromZero), Y = (int)Math.Round(y, MidpointRounding.AwayFromZero) };
            positions.RemoveAll(p => p.InstrumentKey.Equals(group.Key, StringComparison.OrdinalIgnoreCase));
            positions.Add(created);
            foreach (var input in pair)
                rows[input.Index] = rows[input.Index] with { Disposition = LegacyParameterDisposition.Mapped, Target = group.Key + (input.X ? " · FloatingTrade.X" : " · FloatingTrade.Y"), Before = old is null ? "Not saved" : Text(input.X ? old.X : old.Y), After = Text(input.X ? created.X : created.Y), Note = FormattableString.Invariant($"Trade screen mapping: source origin ({mapping.SourceX}, {mapping.SourceY}), scale {mapping.SourceScale}; target origin ({mapping.TargetX}, {mapping.TargetY}), scale {mapping.TargetScale}. Target = target origin + (source - source origin) / source scale × target scale; rounded to physical pixels. One position per instrument; no window opened or monitor inferred.") };
        }
        // Only the Positions list changes. Other FloatingTrade settings come from proposed
        // unchanged.
        return proposed with { Layout = proposed.Layout with { Window = proposed.Layout.Window with { FloatingTrade = proposed.Layout.Window.FloatingTrade with { Positions = positions } } } };
    }

    /// <summary>
    /// Writes legacy name/value pairs for the captured preset plus notes on what was left out. Each
    /// rule-based value is parsed and applied to captured, and it is kept only if Get then reads
    /// the same text as before.
    /// </summary>
    public static (IReadOnlyDictionary<string, string> Values, IReadOnlyList<string> Notes) ExportCurrent(WorkspacePreset captured)
    {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        var notes = new List<string> { "Only the documented parameter equivalents are exported. Broker/server settings, SMTP, voice indexes, geometry, colors, unsupported chart/trading options and other v4-only fields are not represented. Saved FR/US visibility is represented when available; no legacy auto-hide timer or screen coordinates are inferred." };
        // A value is kept only when Set followed by Get leaves the text unchanged. For example, a
        // volume of 150 fails Int, and a custom sound path fails Sound; both become notes.
        void Add(string name, Rule rule, string? key, string value)
        {
            try
            {
                var converted = rule.Parse(value);
                var imported = rule.Set(captured, key, converted);
                if (rule.Get(imported, key) != rule.Get(captured, key)) throw new NotSupportedException("This value cannot round-trip through its documented legacy equivalent.");
                if (name.Length > 256) throw new NotSupportedException("The generated parameter name exceeds 256 characters.");
                values.Add(name, converted);
            }
            catch (Exception exception) when (exception is ArgumentException or NotSupportedException)
            {
                notes.Add(name + ": omitted — " + exception.Message);
            }
        }
        // The effects-duration Get returns a summary like "Desk 300; cards …", which Int cannot
        // parse, so the desk value is exported instead.
        foreach (var pair in Globals) Add(pair.Key, pair.Value, null, pair.Key == "PARAMETERS_SYSTEM_DISPLAY_EFFECTS_DURATION" ? Text(captured.Layout.QuoteHighlightDurationMs) : pair.Value.Get(captured, null));
        // Groups by the primary "{type}_{symbol}" prefix ignoring case. The FUT_FCE alias is never
        // exported.
        foreach (var instruments in captured.Instruments.GroupBy(i => i.SecurityType + "_" + i.Symbol, StringComparer.OrdinalIgnoreCase))
        {
            // Several contracts sharing a prefix would produce duplicate names, so that prefix is
            // skipped entirely.
            if (instruments.Count() != 1) { notes.Add(instruments.Key + ": instrument parameters omitted because multiple contracts share a legacy prefix."); continue; }
            var instrument = instruments.Single();
            var prefix = instruments.Key;
            var key = instrument.StableKey;
            // Reserves 40 characters for appended suffixes, so prefixes longer than 216 characters
            // skip the instrument.
            if (prefix.Length + 40 > 256) { notes.Add(prefix + ": generated parameter names exceed the legacy limit; instrument settings omitted."); continue; }
            // No default preference is created here, unlike in Review.
            if (!captured.Preferences.TryGetValue(key, out var preference)) { notes.Add(prefix + ": no captured preferences; no default values invented."); continue; }
            foreach (var field in Quotes)
            {
                // Truncation only applies to last-price speech, so it is not exported in delta
                // modes.
                if (field.Key == "_VOICE_TRUNCATE_Y" && preference.Audio.Voice.ValueMode != QuoteVoiceValueMode.Last) continue;
                // Two Gets return text the legacy parse cannot read back. The percentage flag
                // becomes a bool, and two digits becomes truncation "1" (3 − 2).
                var value = field.Key switch
                {
                    "_UNIT_POURCENT" => Text(preference.Display.DeltaDisplayMode == DeltaDisplayMode.Percentage),
                    "_VOICE_TRUNCATE_Y" => Text(3 - preference.Audio.Voice.FractionDigitsToSpeak),
                    _ => field.Value.Get(captured, key)
                };
                Add(prefix + field.Key, field.Value, key, value);
            }
            // Visibility comes only from saved card sets, not from panel items. These values
            // bypass the round-trip check.
            foreach (var region in new[] { "FR", "US" })
            {
                var cards = QuoteCardSetLayouts.Get(captured.Layout.Window.QuoteCardSets, region);
                var placement = cards?.Cards.SingleOrDefault(card => card.InstrumentKey.Equals(key, StringComparison.OrdinalIgnoreCase));
                if (placement is not null) values.Add(prefix + (region == "FR" ? "_FORM_VISIBLE" : "_FORM_ALTERNATIVE_VISIBLE"), Text(placement.Visible));
            }
            // Each option is written as its own row, "True" when it equals the current mode and
            // "False" otherwise.
            foreach (var (suffix, voiceMode) in Frequency) values.Add(prefix + suffix, Text(preference.Audio.Voice.Mode == voiceMode));
            foreach (var (suffix, unit) in VoiceUnits) values.Add(prefix + suffix, Text(preference.Audio.Voice.ValueMode == unit));
            // A delta mode whose digit count is not 2 cannot be written in legacy form, so only a
            // note is added.
            if (preference.Audio.Voice.ValueMode != QuoteVoiceValueMode.Last && preference.Audio.Voice.FractionDigitsToSpeak != 2)
                notes.Add(prefix + ": legacy delta speech uses two fractional digits; its stored v4 fractional-digit option is not represented.");
        }
        // The results are returned as read-only wrappers, so callers cannot add to the dictionary
        // or list.
        return (new ReadOnlyDictionary<string, string>(values), notes.AsReadOnly());
    }
}
