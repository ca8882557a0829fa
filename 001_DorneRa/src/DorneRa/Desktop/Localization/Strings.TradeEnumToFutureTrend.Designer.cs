namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Trade_Enum_MarketOpportunityState_Expired {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketOpportunityState_Expired", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketOpportunityState_Invalidated {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketOpportunityState_Invalidated", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketOpportunityState_Ready {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketOpportunityState_Ready", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketOpportunityState_Unavailable {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketOpportunityState_Unavailable", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketOpportunityState_Waiting {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketOpportunityState_Waiting", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketSessionState_AfterHours {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketSessionState_AfterHours", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketSessionState_Closed {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketSessionState_Closed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketSessionState_Open {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketSessionState_Open", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketSessionState_Unknown {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketSessionState_Unknown", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OpeningGapState_Filled {
            get {
                return ResourceManager.GetString("Trade_Enum_OpeningGapState_Filled", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OpeningGapState_NoGap {
            get {
                return ResourceManager.GetString("Trade_Enum_OpeningGapState_NoGap", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OpeningGapState_Open {
            get {
                return ResourceManager.GetString("Trade_Enum_OpeningGapState_Open", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OpeningGapState_PartiallyFilled {
            get {
                return ResourceManager.GetString("Trade_Enum_OpeningGapState_PartiallyFilled", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OpeningGapState_Unknown {
            get {
                return ResourceManager.GetString("Trade_Enum_OpeningGapState_Unknown", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentRiskStage_AfterNativeReview {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentRiskStage_AfterNativeReview", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentRiskStage_BeforeClaim {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentRiskStage_BeforeClaim", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentRiskStage_BeforeTransport {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentRiskStage_BeforeTransport", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentRiskStage_Preparation {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentRiskStage_Preparation", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentState_Discarded {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentState_Discarded", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentState_ObservedRebalancedQuantity {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentState_ObservedRebalancedQuantity", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentState_ObservedRequestedParameters {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentState_ObservedRequestedParameters", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentState_Prepared {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentState_Prepared", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentState_SentAwaitingBroker {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentState_SentAwaitingBroker", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentState_StoppedBeforeSend {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentState_StoppedBeforeSend", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentState_TerminalBeforeConfirmation {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentState_TerminalBeforeConfirmation", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentState_TransmissionClaimed {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentState_TransmissionClaimed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderAmendmentState_Uncertain {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderAmendmentState_Uncertain", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderCancellationState_ConfirmedCancelled {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderCancellationState_ConfirmedCancelled", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderCancellationState_Discarded {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderCancellationState_Discarded", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderCancellationState_FilledBeforeCancellation {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderCancellationState_FilledBeforeCancellation", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderCancellationState_Prepared {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderCancellationState_Prepared", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderCancellationState_SentAwaitingBroker {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderCancellationState_SentAwaitingBroker", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderCancellationState_StoppedBeforeSend {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderCancellationState_StoppedBeforeSend", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderCancellationState_TransmissionClaimed {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderCancellationState_TransmissionClaimed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderCancellationState_Uncertain {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderCancellationState_Uncertain", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderDirection_Buy {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderDirection_Buy", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderDirection_Sell {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderDirection_Sell", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderIntentState_Discarded {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderIntentState_Discarded", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderIntentState_Prepared {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderIntentState_Prepared", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderIntentState_Reconciled {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderIntentState_Reconciled", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderIntentState_SentAwaitingBroker {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderIntentState_SentAwaitingBroker", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderIntentState_StoppedBeforeSend {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderIntentState_StoppedBeforeSend", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderIntentState_TransmissionClaimed {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderIntentState_TransmissionClaimed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderIntentState_Uncertain {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderIntentState_Uncertain", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderLiquidationState_Discarded {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderLiquidationState_Discarded", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderLiquidationState_Filled {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderLiquidationState_Filled", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderLiquidationState_Prepared {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderLiquidationState_Prepared", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderLiquidationState_SentAwaitingBroker {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderLiquidationState_SentAwaitingBroker", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderLiquidationState_StoppedBeforeSend {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderLiquidationState_StoppedBeforeSend", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderLiquidationState_TerminalPartialOrUnfilled {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderLiquidationState_TerminalPartialOrUnfilled", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderLiquidationState_TransmissionClaimed {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderLiquidationState_TransmissionClaimed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderLiquidationState_Uncertain {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderLiquidationState_Uncertain", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderProtectionState_Discarded {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderProtectionState_Discarded", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderProtectionState_ObservedProtection {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderProtectionState_ObservedProtection", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderProtectionState_Prepared {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderProtectionState_Prepared", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderProtectionState_SentAwaitingBroker {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderProtectionState_SentAwaitingBroker", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderProtectionState_StoppedBeforeSend {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderProtectionState_StoppedBeforeSend", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderProtectionState_TerminalBeforeProtection {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderProtectionState_TerminalBeforeProtection", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderProtectionState_TransmissionClaimed {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderProtectionState_TransmissionClaimed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderProtectionState_Uncertain {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderProtectionState_Uncertain", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderRiskCheckStage_BeforeClaim {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderRiskCheckStage_BeforeClaim", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderRiskCheckStage_BeforeTransport {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderRiskCheckStage_BeforeTransport", resourceCulture);
            }
        }
        
        public static string Trade_Enum_OrderRiskCheckStage_Preparation {
            get {
                return ResourceManager.GetString("Trade_Enum_OrderRiskCheckStage_Preparation", resourceCulture);
            }
        }
        
        public static string Trade_Enum_PortfolioState_Empty {
            get {
                return ResourceManager.GetString("Trade_Enum_PortfolioState_Empty", resourceCulture);
            }
        }
        
        public static string Trade_Enum_PortfolioState_Faulted {
            get {
                return ResourceManager.GetString("Trade_Enum_PortfolioState_Faulted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_PortfolioState_Historical {
            get {
                return ResourceManager.GetString("Trade_Enum_PortfolioState_Historical", resourceCulture);
            }
        }
        
        public static string Trade_Enum_PortfolioState_Loading {
            get {
                return ResourceManager.GetString("Trade_Enum_PortfolioState_Loading", resourceCulture);
            }
        }
        
        public static string Trade_Enum_PortfolioState_Ready {
            get {
                return ResourceManager.GetString("Trade_Enum_PortfolioState_Ready", resourceCulture);
            }
        }
        
        public static string Trade_Enum_PortfolioState_Unavailable {
            get {
                return ResourceManager.GetString("Trade_Enum_PortfolioState_Unavailable", resourceCulture);
            }
        }
        
        public static string Trade_Enum_RangeGapState_Bearish {
            get {
                return ResourceManager.GetString("Trade_Enum_RangeGapState_Bearish", resourceCulture);
            }
        }
        
        public static string Trade_Enum_RangeGapState_Bullish {
            get {
                return ResourceManager.GetString("Trade_Enum_RangeGapState_Bullish", resourceCulture);
            }
        }
        
        public static string Trade_Enum_RangeGapState_Filled {
            get {
                return ResourceManager.GetString("Trade_Enum_RangeGapState_Filled", resourceCulture);
            }
        }
        
        public static string Trade_Enum_RangeGapState_Unknown {
            get {
                return ResourceManager.GetString("Trade_Enum_RangeGapState_Unknown", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyObservationDisposition_Disabled {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyObservationDisposition_Disabled", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyObservationDisposition_Eligible {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyObservationDisposition_Eligible", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyObservationDisposition_NoSignal {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyObservationDisposition_NoSignal", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyObservationDisposition_Rejected {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyObservationDisposition_Rejected", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyObservationState_Completed {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyObservationState_Completed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyObservationState_Faulted {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyObservationState_Faulted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyObservationState_Idle {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyObservationState_Idle", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyObservationState_Observing {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyObservationState_Observing", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyObservationState_Stopped {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyObservationState_Stopped", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_Activated {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_Activated", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_AttemptClaimed {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_AttemptClaimed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_CombinedBatchCompleted {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_CombinedBatchCompleted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_CombinedBatchStarted {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_CombinedBatchStarted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_CombinedMemberSkipped {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_CombinedMemberSkipped", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_Completed {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_Completed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_Faulted {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_Faulted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_IdleRefreshCompleted {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_IdleRefreshCompleted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_IdleRefreshStarted {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_IdleRefreshStarted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_Prepared {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_Prepared", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_RefreshCompleted {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_RefreshCompleted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_RefreshStarted {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_RefreshStarted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_Skipped {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_Skipped", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_Stopped {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_Stopped", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperOutcome_Submitted {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperOutcome_Submitted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperState_Active {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperState_Active", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperState_Completed {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperState_Completed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperState_Faulted {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperState_Faulted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_StrategyPaperState_Stopped {
            get {
                return ResourceManager.GetString("Trade_Enum_StrategyPaperState_Stopped", resourceCulture);
            }
        }
        
        public static string Trade_Enum_TradingHaltState_GeneralHalt {
            get {
                return ResourceManager.GetString("Trade_Enum_TradingHaltState_GeneralHalt", resourceCulture);
            }
        }
        
        public static string Trade_Enum_TradingHaltState_NotHalted {
            get {
                return ResourceManager.GetString("Trade_Enum_TradingHaltState_NotHalted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_TradingHaltState_Unknown {
            get {
                return ResourceManager.GetString("Trade_Enum_TradingHaltState_Unknown", resourceCulture);
            }
        }
        
        public static string Trade_Enum_TradingHaltState_VolatilityHalt {
            get {
                return ResourceManager.GetString("Trade_Enum_TradingHaltState_VolatilityHalt", resourceCulture);
            }
        }
        
        public static string Trade_Est_unrealized_P_L_b42820 {
            get {
                return ResourceManager.GetString("Trade_Est_unrealized_P_L_b42820", resourceCulture);
            }
        }
        
        public static string Trade_Est_value_notional_0e7dbe {
            get {
                return ResourceManager.GetString("Trade_Est_value_notional_0e7dbe", resourceCulture);
            }
        }
        
        public static string Trade_Estimate_a_period_return_from_recorded_account_val_b3a09a {
            get {
                return ResourceManager.GetString("Trade_Estimate_a_period_return_from_recorded_account_val_b3a09a", resourceCulture);
            }
        }
        
        public static string Trade_Estimated_fee_per_unit_and_side_c7f5ae {
            get {
                return ResourceManager.GetString("Trade_Estimated_fee_per_unit_and_side_c7f5ae", resourceCulture);
            }
        }
        
        public static string Trade_Estimated_fee_per_unit_side_d1e3f3 {
            get {
                return ResourceManager.GetString("Trade_Estimated_fee_per_unit_side_d1e3f3", resourceCulture);
            }
        }
        
        public static string Trade_EUR_d06e07 {
            get {
                return ResourceManager.GetString("Trade_EUR_d06e07", resourceCulture);
            }
        }
        
        public static string Trade_EUR_entry_hours_HH_mm_9c5770 {
            get {
                return ResourceManager.GetString("Trade_EUR_entry_hours_HH_mm_9c5770", resourceCulture);
            }
        }
        
        public static string Trade_Europe_Paris_f84bc2 {
            get {
                return ResourceManager.GetString("Trade_Europe_Paris_f84bc2", resourceCulture);
            }
        }
        
        public static string Trade_Every_row_is_reachable_in_pages_of_50_Full_JSON_in_172d64 {
            get {
                return ResourceManager.GetString("Trade_Every_row_is_reachable_in_pages_of_50_Full_JSON_in_172d64", resourceCulture);
            }
        }
        
        public static string Trade_Evidence_reference_statement_name_period_and_notes_3f2fc2 {
            get {
                return ResourceManager.GetString("Trade_Evidence_reference_statement_name_period_and_notes_3f2fc2", resourceCulture);
            }
        }
        
        public static string Trade_Excluded_980495 {
            get {
                return ResourceManager.GetString("Trade_Excluded_980495", resourceCulture);
            }
        }
        
        public static string Trade_Execution_ID_instrument_side_quantity_price_report_70d4ce {
            get {
                return ResourceManager.GetString("Trade_Execution_ID_instrument_side_quantity_price_report_70d4ce", resourceCulture);
            }
        }
        
        public static string Trade_Executions_8999e5 {
            get {
                return ResourceManager.GetString("Trade_Executions_8999e5", resourceCulture);
            }
        }
        
        public static string Trade_Export_all_matched_lots_CSV_160254 {
            get {
                return ResourceManager.GetString("Trade_Export_all_matched_lots_CSV_160254", resourceCulture);
            }
        }
        
        public static string Trade_Export_all_points_CSV_38d6af {
            get {
                return ResourceManager.GetString("Trade_Export_all_points_CSV_38d6af", resourceCulture);
            }
        }
        
        public static string Trade_Export_complete_dashboard_JSON_206b30 {
            get {
                return ResourceManager.GetString("Trade_Export_complete_dashboard_JSON_206b30", resourceCulture);
            }
        }
        
        public static string Trade_Export_complete_JSON_ec9e36 {
            get {
                return ResourceManager.GetString("Trade_Export_complete_JSON_ec9e36", resourceCulture);
            }
        }
        
        public static string Trade_Export_complete_study_d15d12 {
            get {
                return ResourceManager.GetString("Trade_Export_complete_study_d15d12", resourceCulture);
            }
        }
        
        public static string Trade_Export_daily_sessions_1fbc4e {
            get {
                return ResourceManager.GetString("Trade_Export_daily_sessions_1fbc4e", resourceCulture);
            }
        }
        
        public static string Trade_Export_dashboard_9e88f1 {
            get {
                return ResourceManager.GetString("Trade_Export_dashboard_9e88f1", resourceCulture);
            }
        }
        
        public static string Trade_Export_f3e4fa {
            get {
                return ResourceManager.GetString("Trade_Export_f3e4fa", resourceCulture);
            }
        }
        
        public static string Trade_Export_full_recording_10b6ef {
            get {
                return ResourceManager.GetString("Trade_Export_full_recording_10b6ef", resourceCulture);
            }
        }
        
        public static string Trade_Export_ledger_3cf1c7 {
            get {
                return ResourceManager.GetString("Trade_Export_ledger_3cf1c7", resourceCulture);
            }
        }
        
        public static string Trade_Export_observed_series_2c53f3 {
            get {
                return ResourceManager.GetString("Trade_Export_observed_series_2c53f3", resourceCulture);
            }
        }
        
        public static string Trade_Export_selected_lots_CSV_82a068 {
            get {
                return ResourceManager.GetString("Trade_Export_selected_lots_CSV_82a068", resourceCulture);
            }
        }
        
        public static string Trade_Export_snapshot_b15f0d {
            get {
                return ResourceManager.GetString("Trade_Export_snapshot_b15f0d", resourceCulture);
            }
        }
        
        public static string Trade_Export_table_68a4c7 {
            get {
                return ResourceManager.GetString("Trade_Export_table_68a4c7", resourceCulture);
            }
        }
        
        public static string Trade_Exposure_estimates_79928c {
            get {
                return ResourceManager.GetString("Trade_Exposure_estimates_79928c", resourceCulture);
            }
        }
        
        public static string Trade_External_deposits_transfers_in_positive_Withdrawal_6fb348 {
            get {
                return ResourceManager.GetString("Trade_External_deposits_transfers_in_positive_Withdrawal_6fb348", resourceCulture);
            }
        }
        
        public static string Trade_Extreme_lifetime_seconds_f12c15 {
            get {
                return ResourceManager.GetString("Trade_Extreme_lifetime_seconds_f12c15", resourceCulture);
            }
        }
        
        public static string Trade_FCE_CAC40_780b7b {
            get {
                return ResourceManager.GetString("Trade_FCE_CAC40_780b7b", resourceCulture);
            }
        }
        
        public static string Trade_FCE_CAC40_contract_ef902c {
            get {
                return ResourceManager.GetString("Trade_FCE_CAC40_contract_ef902c", resourceCulture);
            }
        }
        
        public static string Trade_FCE_YM_317951 {
            get {
                return ResourceManager.GetString("Trade_FCE_YM_317951", resourceCulture);
            }
        }
        
        public static string Trade_Fee_unit_side_3743ae {
            get {
                return ResourceManager.GetString("Trade_Fee_unit_side_3743ae", resourceCulture);
            }
        }
        
        public static string Trade_Fees_72abbc {
            get {
                return ResourceManager.GetString("Trade_Fees_72abbc", resourceCulture);
            }
        }
        
        public static string Trade_FIFO_matches_the_oldest_lot_of_each_contract_acros_b606d1 {
            get {
                return ResourceManager.GetString("Trade_FIFO_matches_the_oldest_lot_of_each_contract_acros_b606d1", resourceCulture);
            }
        }
        
        public static string Trade_Fill_candidate_ticket_eed481 {
            get {
                return ResourceManager.GetString("Trade_Fill_candidate_ticket_eed481", resourceCulture);
            }
        }
        
        public static string Trade_Fill_ticket_0448c0 {
            get {
                return ResourceManager.GetString("Trade_Fill_ticket_0448c0", resourceCulture);
            }
        }
        
        public static string Trade_Filter_IB_keys_e_g_NetLiquidation_Cash_BuyingPower_8ffac7 {
            get {
                return ResourceManager.GetString("Trade_Filter_IB_keys_e_g_NetLiquidation_Cash_BuyingPower_8ffac7", resourceCulture);
            }
        }
        
        public static string Trade_Find_a_stock_4d1dcc {
            get {
                return ResourceManager.GetString("Trade_Find_a_stock_4d1dcc", resourceCulture);
            }
        }
        
        public static string Trade_First_closing_date_ff7c51 {
            get {
                return ResourceManager.GetString("Trade_First_closing_date_ff7c51", resourceCulture);
            }
        }
        
        public static string Trade_Flow_reference_9906ad {
            get {
                return ResourceManager.GetString("Trade_Flow_reference_9906ad", resourceCulture);
            }
        }
        
        public static string Trade_For_price_changes_select_a_bracket_leg_and_enter_o_3c9709 {
            get {
                return ResourceManager.GetString("Trade_For_price_changes_select_a_bracket_leg_and_enter_o_3c9709", resourceCulture);
            }
        }
        
        public static string Trade_FTF_FCE_YM_476f06 {
            get {
                return ResourceManager.GetString("Trade_FTF_FCE_YM_476f06", resourceCulture);
            }
        }
        
        public static string Trade_FTF_from_HH_mm_2ecbf6 {
            get {
                return ResourceManager.GetString("Trade_FTF_from_HH_mm_2ecbf6", resourceCulture);
            }
        }
        
        public static string Trade_FTF_quantity_02d8d5 {
            get {
                return ResourceManager.GetString("Trade_FTF_quantity_02d8d5", resourceCulture);
            }
        }
        
        public static string Trade_FTF_signal_entry_3ed870 {
            get {
                return ResourceManager.GetString("Trade_FTF_signal_entry_3ed870", resourceCulture);
            }
        }
        
        public static string Trade_FTF_strategy_label_41a065 {
            get {
                return ResourceManager.GetString("Trade_FTF_strategy_label_41a065", resourceCulture);
            }
        }
        
        public static string Trade_FTF_until_HH_mm_796507 {
            get {
                return ResourceManager.GetString("Trade_FTF_until_HH_mm_796507", resourceCulture);
            }
        }
        
        public static string Trade_FUT_05f997 {
            get {
                return ResourceManager.GetString("Trade_FUT_05f997", resourceCulture);
            }
        }
        
        public static string Trade_Future_Trend_Following_f22b7c {
            get {
                return ResourceManager.GetString("Trade_Future_Trend_Following_f22b7c", resourceCulture);
            }
        }
        
        public static string Trade_FutureTrend_exit_amount_647024 {
            get {
                return ResourceManager.GetString("Trade_FutureTrend_exit_amount_647024", resourceCulture);
            }
        }
        
        public static string Trade_FutureTrend_stop_amount_a21db1 {
            get {
                return ResourceManager.GetString("Trade_FutureTrend_stop_amount_a21db1", resourceCulture);
            }
        }
    }
}
