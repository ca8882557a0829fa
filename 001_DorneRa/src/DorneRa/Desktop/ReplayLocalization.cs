using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Threading;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

internal static class ReplayLocalization
{
    /// <summary>
    /// Associates each target's bound text properties with their renderers.
    /// Keyed by object identity.
    /// </summary>
    private static readonly ConditionalWeakTable<AvaloniaObject, Dictionary<AvaloniaProperty, Func<string>>>
        TextExpressions = new();

    /// <summary>
    /// Translates the whole text, and failing that, its pieces split at line breaks, " · " or ". ";
    /// null returns an empty string.
    /// </summary>
    public static string Text(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value ?? "";
        }

        value = PresentationText.Translate(value, "Replay_", "Trade_", "Shell_");

        // Only the first separator whose split changes something is used; later separators are not
        // tried on the result.
        foreach (var separator in (string[])["\n", " · ", ". "])
        {
            if (!value.Contains(separator, StringComparison.Ordinal)) continue;
            var segments = value.Split(separator);
            for (var index = 0; index < segments.Length; index++)
            {
                // Splitting at ". " drops the period, so it is restored for the
                // lookup and removed again from the result below.
                var terminator = separator == ". " && index < segments.Length - 1 ? "." : "";
                var raw = segments[index] + terminator;
                segments[index] = PresentationText.Translate(raw, "Replay_", "Trade_", "Shell_");

                // Some entries are catalogued with a leading space, so retry with one
                // before leaving the segment untouched.
                if (segments[index] == raw)
                {
                    var withIndent = PresentationText.Translate(" " + raw, "Replay_", "Trade_", "Shell_");
                    if (withIndent != " " + raw)
                    {
                        segments[index] = withIndent.StartsWith(' ') ? withIndent[1..] : withIndent;
                    }
                }

                // The separator supplies the period again when the segments are joined.
                if (terminator.Length > 0 && segments[index].EndsWith('.'))
                {
                    segments[index] = segments[index][..^1];
                }
            }
            var combined = string.Join(separator, segments);
            // An unchanged join means nothing was translated, so the next separator is tried.
            if (combined != value) return combined;
        }

        return value;
    }

    /// <summary>
    /// Binds one text property to a renderer and records that renderer for
    /// <see cref="AppendText"/>. This is deliberately the only path, so the stored
    /// expression is guaranteed to be the one actually bound.
    /// </summary>
    public static void SetText(this AvaloniaObject target, AvaloniaProperty property, Func<string> render, string prefix = "Replay_")
    {
        TextExpressions.GetOrCreateValue(target)[property] = render;
        Loc.BindExpression(target, property, render, prefix);
    }

    /// <summary>
    /// Extends a label's live text by combining its registered renderer with
    /// another one, so the whole text is re-evaluated on every refresh.
    /// </summary>
    public static void AppendText(this TextBlock target, Func<string> render)
    {
        // The stored renderer is needed so the combined text re-renders both parts on each
        // refresh.
        if (!TextExpressions.GetOrCreateValue(target).TryGetValue(TextBlock.TextProperty, out var previous))
        {
            throw new InvalidOperationException("Register the base renderer with ReplayLocalization.SetText before appending.");
        }

        // Re-registering replaces the stored renderer with the combined one, so repeated appends
        // keep chaining.
        SetText(target, TextBlock.TextProperty, () => previous() + render());
    }

    /// <summary>
    /// Binds a fixed text that is translated again whenever the binding refreshes.
    /// </summary>
    public static void BindText(this AvaloniaObject target, AvaloniaProperty property, string value)
        => SetText(target, property, () => Text(value));

    /// <summary>
    /// Summarises a coverage report; an empty instrument list gives a dedicated message instead of
    /// zero counts.
    /// </summary>
    public static string CoverageReport(ReplayCoverageReport report)
    {
        if (report.Instruments.Count == 0)
        {
            return Loc.Text("Replay_CoverageEmpty");
        }

        var complete = report.Instruments.Count(item => item.Status == ReplayCoverageStatus.Complete);
        var duplicate = report.Instruments.Count(item => item.Status == ReplayCoverageStatus.CompleteWithDuplicates);
        var partial = report.Instruments.Count(item => item.Status == ReplayCoverageStatus.Incomplete);
        var anomalous = report.Instruments.Count(item => item.Status == ReplayCoverageStatus.Invalid);
        var unknown = report.Instruments.Count(item => item.Status == ReplayCoverageStatus.Unknown);
        // Worst status wins: anomalies, then partial or unknown, then duplicate-only, otherwise
        // complete.
        var overall = anomalous > 0 ? Loc.Text("Replay_CoverageAnomalies")
            : partial > 0 || unknown > 0 ? Loc.Text("Replay_CoveragePartial")
            : duplicate > 0 ? Loc.Text("Replay_CoverageDuplicate")
            : Loc.Text("Replay_CoverageComplete");
        var statuses = new List<string>();
        AddStatus(complete, "Replay_CoverageComplete");
        AddStatus(duplicate, "Replay_CoverageDuplicate");
        AddStatus(partial, "Replay_CoverageIncomplete");
        AddStatus(anomalous, "Replay_CoverageAnomalous");
        AddStatus(unknown, "Replay_CoverageUnknown");
        // Only statuses with a non-zero count are listed.
        void AddStatus(int count, string key)
        {
            if (count > 0)
            {
                statuses.Add(Loc.Format("Replay_CoverageCount", Loc.Text(key), count));
            }
        }
        return Loc.Format(
            "Replay_CoverageReport",
            overall,
            report.Instruments.Count,
            string.Join(" · ", statuses),
            report.UniqueBars,
            report.BarEvents,
            report.DuplicateBars,
            report.ContextBarEvents == 0
                ? ""
                : Loc.Format("Replay_CoverageWarmup", report.ContextBarEvents));
    }

    public static string CoverageInstrument(ReplayInstrumentCoverage coverage)
        => Loc.Format(
            "Replay_CoverageInstrument",
            Choice(coverage.Status),
            Text(coverage.Detail),
            coverage.TradePrints,
            coverage.QuoteEvents);

    public static string Choice(object? value)
    {
        // Enum values are looked up in the replay catalogue first, then in the
        // trade catalogue; Text remains the source-preserving fallback.
        if (value is Enum enumeration)
        {
            var key = $"Replay_Enum_{enumeration.GetType().Name}_{enumeration}";
            var translated = Loc.Text(key);
            // An unknown key comes back wrapped in ⟦ ⟧, which is how a missing entry is detected.
            if (translated != "⟦" + key + "⟧")
            {
                return translated;
            }

            var tradeKey = $"Trade_Enum_{enumeration.GetType().Name}_{enumeration}";
            translated = Loc.Text(tradeKey);
            if (translated != "⟦" + tradeKey + "⟧")
            {
                return translated;
            }
        }

        return Text(value?.ToString());
    }

    /// <summary>
    /// Reruns a redraw on language change while the control is shown, marshalled onto the UI
    /// thread.
    /// </summary>
    public static void FollowLanguage(Control control, Action redraw)
    {
        void Redraw(object? sender, EventArgs args)
        {
            // Already on the UI thread, the redraw runs at once instead of being posted.
            if (Dispatcher.UIThread.CheckAccess())
            {
                redraw();
                return;
            }

            Dispatcher.UIThread.Post(redraw);
        }

        void Attach()
        {
            // Removing first keeps a single subscription when the control is attached more than
            // once.
            LocalizationService.Current.LanguageChanged -= Redraw;
            LocalizationService.Current.LanguageChanged += Redraw;
            // Draws once immediately so text reflects the current language without waiting for a
            // change.
            redraw();
        }

        // Windows are never attached to a visual tree, so open and close events are used instead.
        if (control is Window window)
        {
            window.Opened += (_, _) => Attach();
            window.Closed += (_, _) => LocalizationService.Current.LanguageChanged -= Redraw;
        }
        else
        {
            control.AttachedToVisualTree += (_, _) => Attach();
            control.DetachedFromVisualTree += (_, _) => LocalizationService.Current.LanguageChanged -= Redraw;
        }
    }

    /// <summary>
    /// Binding Language as a second source makes the converter run again when the language changes.
    /// </summary>
    public static MultiBinding Member(string path) => new()
    {
        Bindings = { new Binding(path), new Binding(nameof(LocalizationService.Language)) { Source = LocalizationService.Current } },
        Converter = new DisplayConverter("Replay_")
    };
}
