/*
 * Defines the private row and choice records that the replay window uses to turn replay
 * annotations, auto-trade decisions, recorded snapshots, portfolios, saved runs and settings
 * profiles into display text. Each record wraps one domain value and builds its label on demand
 * through the localization helpers, so the text follows the current culture and translation
 * tables. Several records also expose a Key made by joining identifying fields with "|".
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using DorneRa.Desktop.ViewModels;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    private sealed record AnnotationRow(ReplayExecutionAnnotation Value, DateTimeOffset? Bar, DeskPriceFormat PriceFormat)
    {
        /// <summary>
        /// The custom format drops trailing zeros and keeps up to 28 decimals, so 1.5000 shows as
        /// "1.5". A null value shows the localized unknown text.
        /// </summary>
        private static string FormatNumber(decimal? value) =>
            value?.ToString("0.############################", CultureInfo.CurrentCulture) ?? Loc.Text("Replay_unknown_50d8b4a");
        /// <summary>
        /// The label has two lines. Recorded executions also get connection, source recording and
        /// broker time, and a null Bar appends the not-plotted note.
        /// </summary>
        public string Label => Value.Origin.ToString().ToUpperInvariant() + (Value.Superseded ? Loc.Text("Replay_SUPERSEDED_4cbe2c8") : "") +
            " · " + Value.Side + " " + FormatNumber(Value.Quantity) + " × " + PriceFormat.Format(Value.Price, "—") + " " + Value.Currency +
            " · " + Value.Strategy + "\n" +
            Loc.Format("Replay_0_1_fee_2_3_c00df3f",
                Value.Origin == ReplayExecutionOrigin.Recorded ? Loc.Text("Replay_First_received_5109922") : Loc.Text("Replay_Simulated_at_6da90a3"),
                Value.KnownAtUtc?.ToUniversalTime().ToString(Loc.Text("Replay_yyyy_MM_dd_HH_mm_ss_fff_UTC_b614c70")) ?? Loc.Text("Replay_unknown_50d8b4a"),
                FormatNumber(Value.Fee), Value.FeeCurrency) +
            $"{Value.Account} · {Value.ExecutionId} · {Value.Reference}" +
            (Value.Origin == ReplayExecutionOrigin.Recorded ? Loc.Format("Replay_0_source_1_broker_time_unparsed_2_2bebe2e", Value.Connection, Value.SourceRecordingId, Value.BrokerTime) : "") +
            Loc.Format("Replay_Currency_basis_0_402948f", Value.CurrencyBasis) +
            (Bar.HasValue ? "" : Loc.Text("Replay_Not_plotted_superseded_incomplete_metadata_or_1d6da64"));
    }
    private sealed record AutoSimulationChoice(AutoTradeDecision Decision)
    {
        /// <summary>
        /// An accepted execution shows the bracket text. Otherwise, boxing to object lets the ??
        /// fall back from a null ExecutionReason to Reason, even though the two have different
        /// types.
        /// </summary>
        public string Label =>
            Loc.Format("Replay_0_MM_dd_HH_mm_ss_fff_UTC_1_2_935b3e2",
                Decision.AvailableAtUtc.UtcDateTime, Decision.Sequence,
                Decision.Currency ?? "—") +
            (Decision.ExecutionReason == FutureTrendDecisionReason.Accepted
                ? Loc.Text("Replay_bracket_accepted_7215719") : ReplayLocalization.Choice((object?)Decision.ExecutionReason ?? Decision.Reason));

        /// <summary>
        /// Returning Label means any control that renders the object as text shows the formatted
        /// choice.
        /// </summary>
        public override string ToString() => Label;
    }

    private sealed record TradingChoice(RecordedTradingSnapshot Item)
    {
        public string Key => Item.SourceRecordingId + "|" + Item.Ledger.Connection + "|" + Item.Ledger.Account;
        /// <summary>
        /// Math.Min keeps the slice in range: a 3-character id stays whole, while longer ids are
        /// cut to 8 characters.
        /// </summary>
        public string Label => Item.Ledger.Account + " · " + Item.Ledger.Connection + Loc.Text("Replay_recording_d1952c7") + Item.SourceRecordingId[..Math.Min(8, Item.SourceRecordingId.Length)];
    }

    private sealed record RecordedAccountChoice(string SourceId, PortfolioSnapshot Portfolio)
    {
        /// <summary>
        /// When Connection is empty, Generation takes its place, so the key still tells portfolios
        /// apart.
        /// </summary>
        public string Key => SourceId + "|" + Portfolio.Account + "|" + (Portfolio.Connection.Length > 0 ? Portfolio.Connection : Portfolio.Generation);
        public string Label => Loc.Format("Replay_0_1_recording_2_608dfb4", Portfolio.Account, Portfolio.Connection, SourceId[..Math.Min(8, SourceId.Length)]);
    }

    private sealed record SavedRunChoice(BacktestRunSummary Run, BacktestRunLibrary Library, string Directory, bool Archived)
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, and only the first 8 are shown.
        /// </summary>
        public string Label => (Archived ? Loc.Text("Replay_Bundle_47cd5c9") : "") +
            Loc.Format("Replay_0_1_yyyy_MM_dd_HH_mm_UTC_2_0d90803", Run.Label, Run.CreatedAtUtc, Run.RunId.ToString("N")[..8]);
    }

    private sealed record ComparisonRow(string Name, string Left, string Right, string Difference, string Unit);

    private sealed partial record SettingsProfileChoice(StrategyProfile Profile)
    {
        /// <summary>
        /// Shows the profile name, its revision prefixed with "r", and the signal strategy.
        /// </summary>
        public override string ToString() =>
            $"{Profile.Name} · r{Profile.Revision} · {Profile.Settings.Signals.Strategy}";
    }
}
