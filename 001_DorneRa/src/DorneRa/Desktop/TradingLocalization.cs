/*
 * Turns the program's fixed English labels, enum values and runtime reason text into the selected
 * interface language, only at the point where they are shown. ChoiceLabel resolves one option
 * through a label-to-key table or enum-derived keys, and Display and Reasons build on it. SetText
 * and AppendText store a render function per control property in a weak table, so appended text
 * can stack on whatever expression came before. Attach installs translating item templates on list
 * and combo boxes when a window opens or a control joins the visual tree, and it forwards language
 * changes to a caller-supplied refresh action until the control closes or detaches.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using ABind = Avalonia.Data.Binding;
using DorneRa.Desktop.Localization;
using System.Runtime.CompilerServices;

namespace DorneRa.Desktop;

/// <summary>
/// Translates AutoTrade's governed technical taxonomy at the presentation boundary only:
/// journals, strategies, and broker contracts remain durable English evidence.
/// </summary>
internal static class TradingLocalization
{
    /// <summary>
    /// Keys match exactly, because the comparison is ordinal and case-sensitive. A label that is
    /// not listed is returned unchanged by ChoiceLabel.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> ChoiceKeys =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Active market"] = "Trade_Choice_Active_market",
            ["All markets"] = "Trade_Choice_All_markets",
            ["All stocks"] = "Trade_Choice_All_stocks",
            ["Preselected"] = "Trade_Choice_Preselected",
            ["Awaiting setup"] = "Trade_Choice_Awaiting_setup",
            ["Signals"] = "Trade_Choice_Signals",
            ["Excluded"] = "Trade_Choice_Excluded",
            ["All"] = "Trade_Choice_All",
            ["EUR stocks"] = "Trade_Choice_EUR_stocks",
            ["USD stocks"] = "Trade_Choice_USD_stocks",
            ["Futures"] = "Trade_Choice_Futures",
            ["Other"] = "Trade_Choice_Other",
            ["Change"] = "Trade_Choice_Change",
            ["Relative strength"] = "Trade_Choice_Relative_strength",
            ["Spread"] = "Trade_Choice_Spread",
            ["Volume/min"] = "Trade_Choice_Volume_min",
            ["Symbol"] = "Trade_Choice_Symbol",
            ["Long"] = "Trade_Choice_Long",
            ["Short"] = "Trade_Choice_Short",
            ["Recorded intentions"] = "Trade_Choice_Recorded_intentions",
            ["Cancellations"] = "Trade_Choice_Cancellations",
            ["Amendments"] = "Trade_Choice_Amendments",
            ["Amendment risk"] = "Trade_Choice_Amendment_risk",
            ["Risk refusals"] = "Trade_Choice_Risk_refusals",
            ["Liquidations"] = "Trade_Choice_Liquidations",
            ["Replacement protections"] = "Trade_Choice_Replacement_protections",
            ["Scheduled closes"] = "Trade_Choice_Scheduled_closes",
            ["Journal"] = "Trade_Choice_Journal",
            ["Strategy paper"] = "Trade_Choice_Strategy_paper",
            ["Automatic · only if unique"] = "Trade_Choice_Automatic_only_if_unique",
            ["Future trend following"] = "Trade_Choice_Future_trend_following",
            ["FTF + AutoTrade · account arbitration"] = "Trade_Choice_FTF_AutoTrade_account_arbitration",
            ["Future Trend Following first"] = "Trade_Choice_Future_Trend_Following_first",
            ["AutoTrade first"] = "Trade_Choice_AutoTrade_first",
            ["Price points"] = "Trade_Choice_Price_points",
            ["Native amount per position"] = "Trade_Choice_Native_amount_per_position",
            ["All currencies"] = "Trade_Choice_All_currencies",
            ["All opening strategies"] = "Trade_Choice_All_opening_strategies",
            ["No daily benchmark"] = "Trade_Choice_No_daily_benchmark"
        };

    /// <summary>
    /// The table holds no strong reference to the control it is keyed by, so a discarded control's
    /// render functions can be collected with it. Each entry keeps the latest render function per
    /// property, which is what AppendText chains onto.
    /// </summary>
    private static readonly ConditionalWeakTable<AvaloniaObject, Dictionary<AvaloniaProperty, Func<string>>> TextExpressions =
        new ConditionalWeakTable<AvaloniaObject, Dictionary<AvaloniaProperty, Func<string>>>();

    /// <summary>
    /// Gives null an empty string, and gives an unknown non-enum item its own ToString text.
    /// </summary>
    public static string ChoiceLabel(object? item)
    {
        if (item is Enum value)
        {
            // For example, value Open of an enum type named Phase looks up
            // "Trade_Enum_Phase_Open".
            string typed = "Trade_Enum_" + value.GetType().Name + "_" + value;
            string text = Loc.Text(typed);
            // A result starting with ⟦ is treated as a missing translation, which triggers the
            // Replay_ fallback.
            if (!text.StartsWith("⟦", StringComparison.Ordinal)) return text;

            // Reuse terms already naming the same stable session phases. The qualified
            // keys remain preferred where coincidental names must retain distinct meanings.
            text = Loc.Text("Replay_Enum_" + value.GetType().Name + "_" + value);
            // If neither key resolves, the enum member name is shown as-is.
            return text.StartsWith("⟦", StringComparison.Ordinal) ? value.ToString() : text;
        }

        string option = item?.ToString() ?? "";
        return ChoiceKeys.TryGetValue(option, out string? key) ? Loc.Text(key) : option;
    }

    /// <summary>Attaches a producer-owned text expression which re-renders on language change.</summary>
    public static void SetText(AvaloniaObject target, AvaloniaProperty property,
                               Func<string> render, string prefix = "Trade_")
    {
        // Stored before binding and overwriting any earlier entry for the property, so the next
        // AppendText composes on this render.
        TextExpressions.GetOrCreateValue(target)[property] = render;
        Loc.BindExpression(target, property, render, prefix);
    }

    /// <summary>Appends translated producer output to an existing control value.</summary>
    public static void AppendText(AvaloniaObject target, AvaloniaProperty property,
                                  Func<string> suffix, string prefix = "Trade_")
    {
        var table = TextExpressions.GetOrCreateValue(target);
        Func<string>? previous = table.GetValueOrDefault(property);
        // The control's current value is captured once, and only when no expression exists yet.
        // With an existing expression, that expression is re-run on every render instead, so
        // repeated appends stack in call order.
        string? original = previous is null ? target.GetValue(property)?.ToString() : null;
        // The captured static value is passed through Display on each render, so it is translated
        // again whenever the language changes.
        SetText(target, property, () => (previous?.Invoke() ?? Display(original)) + suffix(), prefix);
    }

    /// <summary>Renders one runtime field or reason value in the selected interface language.</summary>
    public static string Display(object? value)
        => value is Enum choice
            ? ChoiceLabel(choice)
            : PresentationText.Translate(value?.ToString(), "Trade_");

    /// <summary>Joins runtime reasons without changing their governed counters.</summary>
    public static string Reasons<T>(IEnumerable<T> values, string separator = " · ")
        => string.Join(separator, values.Select(value => value is Enum choice
                                                         ? ChoiceLabel(choice)
                                                         : Display(value?.ToString())));

    /// <summary>
    /// Refreshes approved AutoTrade control templates and producer-owned text expressions
    /// without owning or mutating journal, strategy, account, timer or order state.
    /// </summary>
    public static void Attach(Control root, Action? refresh = null)
    {
        void Localize()
        {
            // Only lists without their own template get one, and a later pass skips them, so
            // re-running Localize affects only newly added lists.
            foreach (ListBox list in root.GetLogicalDescendants().OfType<ListBox>())
                if (list.ItemTemplate is null)
                    list.ItemTemplate = Loc.ChoiceTemplate(item => Display(item));

            foreach (ComboBox combo in root.GetLogicalDescendants().OfType<ComboBox>())
            {
                // An existing template is left alone, which also makes later passes over the same
                // combo a no-op.
                if (combo.ItemTemplate is not null) continue;
                ABind? binding = combo.DisplayMemberBinding as ABind;
                // Nested paths such as "A.B" are skipped because the template below resolves only
                // one public property name.
                if (binding?.Path?.Contains('.') == true && binding.Path != ".")
                    continue;
                string? path = binding?.Path;

                // DisplayMemberBinding is only a visual convenience. Authoritative handlers read
                // SelectedValue/SelectedItem, whose identity must never become display text.
                combo.DisplayMemberBinding = null;
                combo.ItemTemplate = Loc.ChoiceTemplate(item =>
                {
                    // A missing property yields null, which ChoiceLabel renders as an empty
                    // string. A null path or "." uses the item itself.
                    object? raw = path is not null && path != "." && item is not null
                                  ? item.GetType().GetProperty(path,
                                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)?.GetValue(item)
                                  : item;
                    // Items that expose a Value or Key property, such as key/value pairs, are
                    // inspected here.
                    object? visual = item?.GetType().GetProperty("Value")?.GetValue(item)
                                  ?? item?.GetType().GetProperty("Key")?.GetValue(item);
                    // Option lists whose visual slot is an identifier must retain exact runtime
                    // identity.
                    if (visual is string optionId && optionId.Length > 0 && item is not string)
                        return raw?.ToString() ?? "";

                    // The binding's converter runs with the invariant culture, so conversion does
                    // not depend on the UI language before the result is translated.
                    if (binding?.Converter is { } conversion)
                        raw = conversion.Convert(raw, typeof(string), binding.ConverterParameter,
                                                 System.Globalization.CultureInfo.InvariantCulture);
                    return ChoiceLabel(raw);
                });
            }
        }

        // Guards against subscribing twice when a control is attached or opened again without an
        // End in between.
        bool listening = false;
        void Begin()
        {
            // Runs on every attach or open, even when already listening, so controls added since
            // the last pass get templates.
            Localize();
            if (listening) return;
            listening = true;
            LocalizationService.Current.LanguageChanged += Refresh;
        }

        void End()
        {
            listening = false;
            LocalizationService.Current.LanguageChanged -= Refresh;
        }

        // Language changes only invoke the caller's refresh. With no refresh supplied, the handler
        // does nothing.
        void Refresh(object? sender, EventArgs args) => refresh?.Invoke();

        // Windows are wired to Opened and Closed and return early, so the visual-tree events below
        // are never also attached for them.
        if (root is Window window)
        {
            window.Opened += (_, _) => Begin();
            window.Closed += (_, _) => End();
            return;
        }

        root.AttachedToVisualTree += (_, _) => Begin();
        root.DetachedFromVisualTree += (_, _) => End();
    }
}

/// <summary>
/// Render-on-ToString text retained by a logic-assembly producer until the Desktop
/// owner copies the current language into a native control property.
/// </summary>
internal sealed class TradingDisplayText(Func<string> render)
{
    /// <summary>
    /// The render function runs on each ToString call, so the text follows the current language,
    /// and a null result becomes an empty string.
    /// </summary>
    public override string ToString() => render() ?? "";
}
