/*
 * Holds the state and control references for an Avalonia window and connects the references to the
 * loaded markup. InitializeComponent loads the markup, then uses reflection to set every internal
 * instance field whose type is a Control, finding each control by the field's own name. Private
 * fields are left out of that pass. They keep whatever the constructor or later code gives them.
 * Until InitializeComponent has run, the control fields are null, so code that reads them must
 * come after that call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using TALRIVO.Application;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class StrategyObservationWindow : Window
{
    /// <summary>
    /// Private and readonly: InitializeComponent's reflection pass only selects internal fields, so
    /// it never overwrites this one, and only a constructor can assign it.
    /// </summary>
    private readonly StrategyObservationController _controller;
    /// <summary>
    /// Each invocation runs the delegate again, so every read gets whatever list it returns at that
    /// moment rather than a copy taken when the window was built.
    /// </summary>
    private readonly Func<IReadOnlyList<InstrumentRuntimeState>> _instruments;
    /// <summary>
    /// Takes a string and returns a Task, so a caller can await the work it starts.
    /// </summary>
    private readonly Func<string, Task> _reviewPrepared;
    private long _displayedFrameIndex;
    /// <summary>
    /// DispatcherTimer is not a Control, so the name-based lookup would skip it even if it were
    /// internal. Avalonia raises its ticks on the UI thread, so tick handlers can touch the control
    /// fields directly.
    /// </summary>
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// These flags all start false, since bool fields default to false until code sets them.
    /// </summary>
    private bool _ready;
    private bool _closing;
    private bool _allowClose;
    private bool _uiBusy;
    /// <summary>
    /// Reference-typed state like this report, the error text and the close task stays null until
    /// assigned, so reads must allow for null.
    /// </summary>
    private StrategyObservationReport _renderedReport;
    private string _error;
    private Task _closeTask;
    private bool _loadingInstruments;
    private bool _contractsReady;
    private string _requestedSourceKey;
    private string _requestedBenchmarkKey;
    private string _contractErrorMessage;
    /// <summary>
    /// Readonly, so one profile store instance serves the window for its whole life.
    /// </summary>
    private readonly SqliteStrategyProfileStore _profiles;
    private StrategyProfileSettings _profileTemplate;
    private bool _applyingProfile;

    /// <summary>
    /// From here on, every field is internal and of a Control type, which is exactly what
    /// InitializeComponent's filter selects. Each field name must match a Name in the markup,
    /// because the lookup uses the field name and Avalonia's FindControl returns null when no
    /// control has that name.
    /// </summary>
    internal TextBlock ObservationTitle;
    internal TextBlock ObservationSubtitle;
    internal TextBlock StateLabel;
    internal ScrollViewer ConfigurationScroll;
    internal StackPanel ConfigurationPanel;
    internal Expander ProfilesPanel;
    internal ComboBox ProfileInput;
    internal TextBox ProfileNameInput;
    internal TextBlock ProfileStatusLabel;
    internal ComboBox AccountInput;
    internal DatePicker HistoryInput;
    internal ComboBox StrategyInput;
    internal StackPanel CombinedSettings;
    internal ComboBox PriorityInput;
    internal TextBox FutureTrendLabelInput;
    internal TextBox AutoTradeLabelInput;
    internal TextBlock ContractPairTitle;
    internal TextBlock SourceRoleLabel;
    internal ComboBox SourceInput;
    internal TextBlock BenchmarkRoleLabel;
    internal ComboBox BenchmarkInput;
    internal TextBlock ContractPairSummary;
    internal Expander AutoSettings;
    internal ListBox StocksInput;
    internal NumericUpDown NotionalInput;
    internal NumericUpDown PaceInput;
    internal NumericUpDown ExtremeInput;
    internal NumericUpDown TrendAgeInput;
    internal TextBox EuroStartInput;
    internal TextBox EuroEndInput;
    internal TextBox DollarStartInput;
    internal TextBox DollarEndInput;
    internal ComboBox ProtectionInput;
    internal StackPanel FtfQuantityPanel;
    internal NumericUpDown QuantityInput;
    internal NumericUpDown ExpiryInput;
    internal NumericUpDown StopInput;
    internal NumericUpDown TargetInput;
    internal TextBox ZoneInput;
    internal TextBox StartTimeInput;
    internal TextBox EndTimeInput;
    internal NumericUpDown SignalAgeInput;
    internal TextBox StrategyLabelInput;
    internal TextBox CurrencyInput;
    internal NumericUpDown OrderNotionalInput;
    internal NumericUpDown GrossInput;
    internal NumericUpDown StopRiskInput;
    internal NumericUpDown AccountStopBudgetInput;
    internal NumericUpDown LossInput;
    internal NumericUpDown FundsInput;
    internal NumericUpDown SlotsInput;
    internal NumericUpDown FeeInput;
    internal NumericUpDown DistanceInput;
    internal NumericUpDown QuoteAgeInput;
    internal NumericUpDown AccountAgeInput;
    internal TextBlock SessionIdentityLabel;
    internal TextBlock SessionAuthorityLabel;
    internal TextBlock WarmupHeadline;
    internal ProgressBar WarmupProgress;
    internal TextBlock InterruptionHeadlineLabel;
    internal TextBlock PositionsHeadlineLabel;
    /// <summary>
    /// TabControl and TabItem both derive from Control, so this field and the TabItem fields below
    /// are filled by the same lookup.
    /// </summary>
    internal TabControl ResultTabs;
    internal ScrollViewer DecisionScroll;
    internal Border FtfDecisionPanel;
    internal TextBlock FtfDecisionStatus;
    internal TextBlock FtfSignalReason;
    internal TextBlock FtfChecksLabel;
    internal TextBlock FtfRecordedAt;
    internal StackPanel FtfBlockPanel;
    internal TextBlock FtfBlockLabel;
    internal TextBlock FtfSourcePrices;
    internal TextBlock FtfBenchmarkPrices;
    internal TextBlock FtfPerformanceGap;
    internal TextBlock FtfCandidateLabel;
    internal TextBlock FtfProposalLabel;
    internal TextBlock FtfRiskLabel;
    internal Border AutoDecisionPanel;
    internal TextBlock AutoDecisionStatus;
    internal TextBlock AutoDecisionReason;
    internal TextBlock AutoRecordedAt;
    internal StackPanel AutoDecisionContent;
    internal TextBlock AutoMarketLabel;
    internal TextBlock AutoLeaderLabel;
    internal TextBlock AutoSelectedLabel;
    internal Expander AutoProposalDetailsExpander;
    internal TextBlock AutoProposalLabel;
    internal TextBlock AutoRiskLabel;
    internal TextBlock AutoChecksLabel;
    internal TabControl AutoCandidateTabs;
    internal TextBlock AutoRankedCountLabel;
    internal ListBox AutoRankedList;
    internal TextBlock AutoExcludedCountLabel;
    internal ListBox AutoExcludedList;
    internal TextBlock AutoGroupCountLabel;
    internal ListBox AutoGroupsList;
    internal TextBlock AutoRankingNotice;
    internal Expander AutoCandidateDetailsExpander;
    internal TextBox AutoCandidateDetails;
    internal Expander DecisionDetailsExpander;
    internal TextBox LiveDetails;
    internal TabItem RecordedSessionsTab;
    internal ComboBox RecordingInput;
    internal TextBlock ReportSummary;
    internal TextBox ReportDetails;
    internal TabItem SessionStatusTab;
    internal ScrollViewer SessionStatusScroll;
    internal TextBlock ProgressLabel;
    internal TextBlock BoundLabel;
    internal TextBlock LifecycleSummaryLabel;
    internal TextBlock LifecycleEffectsLabel;
    internal TextBlock OwnedCaptureNotice;
    internal TextBlock InterruptionLabel;
    internal TextBlock PositionsSummaryLabel;
    internal TextBox RemainingPositionsDetails;
    internal TabItem AutomaticPaperTab;
    internal TextBlock PaperLimitsLabel;
    internal NumericUpDown PaperAttemptsInput;
    internal NumericUpDown PaperDurationInput;
    internal TextBox PaperTypedAccountInput;
    internal TextBlock PaperStatusLabel;
    internal TextBlock StatusLabel;
    internal CheckBox AutoTradeStrategyEnabledInput;
    internal CheckBox TrailingInput;
    internal CheckBox AccountStopBudgetEnabledInput;
    internal CheckBox PaperConfirmedInput;
    /// <summary>
    /// Buttons are looked up by name like every other control field, so renaming one here without
    /// renaming it in the markup leaves it null.
    /// </summary>
    internal Button StartButton;
    internal Button EnableButton;
    internal Button DisableButton;
    internal Button EndButton;
    internal Button CancelButton;
    internal Button PrepareProposalButton;
    internal Button ArmPaperButton;
    internal Button StopPaperButton;
    internal Button ListButton;
    internal Button OpenButton;
    internal Button VerifyButton;
    internal Button VerifyCurrentButton;
    internal Button RecordingExportButton;
    internal Button ReportExportButton;
    internal Button CsvExportButton;
    internal Button AutoTradeEvidenceCsvExportButton;

    /// <summary>
    /// Loads StrategyObservationWindow.axaml and fills each control field above from the control of
    /// the same name.
    /// </summary>
    private void InitializeComponent()
    {
        Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        foreach (var field in typeof(StrategyObservationWindow).GetFields(
                     System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                 .Where(field => field.IsAssembly && typeof(Control).IsAssignableFrom(field.FieldType)))
            field.SetValue(this, this.FindControl<Control>(field.Name));
    }

    /// <summary>
    /// Static, so one value is shared by every window instance. The reflection pass asks only for
    /// instance fields, so it never touches this one.
    /// </summary>
    private static Action<object> _sharedCallback;
}
