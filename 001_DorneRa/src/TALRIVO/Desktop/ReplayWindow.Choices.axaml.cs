/*
 * Nested records wrap replay, trading, portfolio, saved-run and profile data as selectable
 * entries, and each one builds the text shown for it. Several also build a Key by joining
 * identifiers with "|". The records only read the values they wrap.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Avalonia.Controls;
using System.Globalization;
namespace TALRIVO.Desktop;
public partial class ReplayWindow : Window
{
    sealed record AnnotationRow(
        ReplayExecutionAnnotation Value,
        DateTimeOffset? Bar)
    {
        /// <summary>
        /// The '#' digits are optional, so trailing zeros are dropped: 1.50m becomes "1.5", using
        /// the current culture's decimal separator. A null value becomes "unknown".
        /// </summary>
        static string F(decimal? value) => value?.ToString(
            "0.############################",
            CultureInfo.CurrentCulture) ?? "unknown";
        /// <summary>
        /// Recorded executions get an extra line with connection, source recording and raw broker
        /// time. A null Bar adds the note that the row is not plotted.
        /// </summary>
        public string Label =>
            $"{Value.Origin.ToString().ToUpperInvariant()}{(Value.Superseded ? " · SUPERSEDED" : "")} · {Value.Side} {F(Value.Quantity)} × {F(Value.Price)} {Value.Currency} · {Value.Strategy}\n{(Value.Origin is ReplayExecutionOrigin.Recorded ? "First received" : "Simulated at")} {Value.KnownAtUtc?.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff 'UTC'") ?? "unknown"} · fee {F(Value.Fee)} {Value.FeeCurrency}\n{Value.Account} · {Value.ExecutionId} · {Value.Reference}{(Value.Origin is ReplayExecutionOrigin.Recorded ? $"\n{Value.Connection} · source {Value.SourceRecordingId} · broker time (unparsed) {Value.BrokerTime}" : "")}\nCurrency basis: {Value.CurrencyBasis}{(Bar is null ? "\nNot plotted: superseded, incomplete metadata or no recorded 5s bar at this time." : "")}";}

    sealed record AutoSimulationChoice(AutoTradeDecision Decision)
    {
        /// <summary>
        /// A null ExecutionReason also passes the "is not ParametersAccepted" test, so it falls
        /// back to Reason. Only an accepted bracket shows the fixed text.
        /// </summary>
        public string Label => $"{Decision.AvailableAtUtc.UtcDateTime:MM-dd HH:mm:ss.fff} UTC · #{Decision.Sequence} · {Decision.Currency ?? "—"} · " +
            (Decision.ExecutionReason is not FutureTrendDecisionReason.ParametersAccepted ? (Decision.ExecutionReason?.ToString() ?? Decision.Reason.ToString()) : "bracket accepted");
        public override string ToString() => Label;
    }
    sealed record TradingChoice(RecordedTradingSnapshot Item)
    {
        /// <summary>
        /// Math.Min keeps the eight-character prefix in the Label from going out of range when a
        /// recording id is shorter than eight characters.
        /// </summary>
        public string Key => Item.SourceRecordingId + "|" + Item.Ledger.Connection + "|" + Item.Ledger.Account;
        public string Label => $"{Item.Ledger.Account} · {Item.Ledger.Connection} · recording {Item.SourceRecordingId[..Math.Min(8, Item.SourceRecordingId.Length)]}";
    }
    sealed record RecordedAccountChoice(string SourceId, PortfolioSnapshot Portfolio)
    {
        /// <summary>
        /// When Connection is empty, Generation stands in for it in the Key.
        /// </summary>
        public string Key => SourceId + "|" + Portfolio.Account + "|" + (Portfolio.Connection.Length>0 ? Portfolio.Connection : Portfolio.Generation);
        public string Label => $"{Portfolio.Account} · {Portfolio.Connection} · recording {SourceId[..Math.Min(8,SourceId.Length)]}";
    }
    sealed record SavedRunChoice(BacktestRunSummary Run, BacktestRunLibrary Library, string Directory, bool Archived)
    {
        /// <summary>
        /// The "N" format prints the Guid as 32 hex digits with no hyphens, and the label keeps the
        /// first 8.
        /// </summary>
        public string Label => (Archived ? "Bundle · " : "") + $"{Run.Label} · {Run.CreatedAtUtc:yyyy-MM-dd HH:mm} UTC · {Run.RunId.ToString("N")[..8]}";
    }

    sealed record ComparisonRow(string Name,string Left,string Right,string Difference,string Unit);
    sealed record SettingsProfileChoice(StrategyProfile Profile)
    { public override string ToString()=>$"{Profile.Name} · r{Profile.Revision} · {Profile.Settings.Signals.Strategy}"; }
}
