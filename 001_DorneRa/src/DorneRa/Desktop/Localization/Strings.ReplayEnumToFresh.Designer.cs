namespace DorneRa.Desktop.Localization {
    public partial class Strings {

        public static string Replay_Enum_FutureTrendDecisionReason_MissingExecutableQuote {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_MissingExecutableQuote", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_MissingFxRate {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_MissingFxRate", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_MissingInstrument {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_MissingInstrument", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_OccupiedSlot {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_OccupiedSlot", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_OpposedDirections {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_OpposedDirections", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_OutsideTradingHours {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_OutsideTradingHours", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_PortfolioExposureLimit {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_PortfolioExposureLimit", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_PortfolioRiskLimit {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_PortfolioRiskLimit", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_PortfolioSlotLimit {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_PortfolioSlotLimit", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_SessionClosed {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_SessionClosed", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_Signal {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_Signal", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_StrategyDisabled {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_StrategyDisabled", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_TradingDisabled {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_TradingDisabled", resourceCulture);
            }
        }
        
        public static string Replay_Enum_FutureTrendDecisionReason_UnsupportedCurrency {
            get {
                return ResourceManager.GetString("Replay_Enum_FutureTrendDecisionReason_UnsupportedCurrency", resourceCulture);
            }
        }
        
        public static string Replay_Enum_InstrumentFeedStateKind_Delayed {
            get {
                return ResourceManager.GetString("Replay_Enum_InstrumentFeedStateKind_Delayed", resourceCulture);
            }
        }
        
        public static string Replay_Enum_InstrumentFeedStateKind_DelayedFrozen {
            get {
                return ResourceManager.GetString("Replay_Enum_InstrumentFeedStateKind_DelayedFrozen", resourceCulture);
            }
        }
        
        public static string Replay_Enum_InstrumentFeedStateKind_Error {
            get {
                return ResourceManager.GetString("Replay_Enum_InstrumentFeedStateKind_Error", resourceCulture);
            }
        }
        
        public static string Replay_Enum_InstrumentFeedStateKind_Frozen {
            get {
                return ResourceManager.GetString("Replay_Enum_InstrumentFeedStateKind_Frozen", resourceCulture);
            }
        }
        
        public static string Replay_Enum_InstrumentFeedStateKind_Inactive {
            get {
                return ResourceManager.GetString("Replay_Enum_InstrumentFeedStateKind_Inactive", resourceCulture);
            }
        }
        
        public static string Replay_Enum_InstrumentFeedStateKind_Live {
            get {
                return ResourceManager.GetString("Replay_Enum_InstrumentFeedStateKind_Live", resourceCulture);
            }
        }
        
        public static string Replay_Enum_InstrumentFeedStateKind_Pending {
            get {
                return ResourceManager.GetString("Replay_Enum_InstrumentFeedStateKind_Pending", resourceCulture);
            }
        }
        
        public static string Replay_Enum_InstrumentFeedStateKind_Unsupported {
            get {
                return ResourceManager.GetString("Replay_Enum_InstrumentFeedStateKind_Unsupported", resourceCulture);
            }
        }
        
        public static string Replay_Enum_LegacyParameterDisposition_Invalid {
            get {
                return ResourceManager.GetString("Replay_Enum_LegacyParameterDisposition_Invalid", resourceCulture);
            }
        }
        
        public static string Replay_Enum_LegacyParameterDisposition_Mapped {
            get {
                return ResourceManager.GetString("Replay_Enum_LegacyParameterDisposition_Mapped", resourceCulture);
            }
        }
        
        public static string Replay_Enum_LegacyParameterDisposition_Preserved {
            get {
                return ResourceManager.GetString("Replay_Enum_LegacyParameterDisposition_Preserved", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayCoverageStatus_Complete {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayCoverageStatus_Complete", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayCoverageStatus_CompleteWithDuplicates {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayCoverageStatus_CompleteWithDuplicates", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayCoverageStatus_Incomplete {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayCoverageStatus_Incomplete", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayCoverageStatus_Invalid {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayCoverageStatus_Invalid", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayCoverageStatus_Unknown {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayCoverageStatus_Unknown", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayPlaybackState_Completed {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayPlaybackState_Completed", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayPlaybackState_Empty {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayPlaybackState_Empty", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayPlaybackState_Faulted {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayPlaybackState_Faulted", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayPlaybackState_Paused {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayPlaybackState_Paused", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayPlaybackState_Playing {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayPlaybackState_Playing", resourceCulture);
            }
        }
        
        public static string Replay_Enum_ReplayPlaybackState_Ready {
            get {
                return ResourceManager.GetString("Replay_Enum_ReplayPlaybackState_Ready", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SessionRunState_Completed {
            get {
                return ResourceManager.GetString("Replay_Enum_SessionRunState_Completed", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SessionRunState_Failed {
            get {
                return ResourceManager.GetString("Replay_Enum_SessionRunState_Failed", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SessionRunState_Interrupted {
            get {
                return ResourceManager.GetString("Replay_Enum_SessionRunState_Interrupted", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SessionRunState_Running {
            get {
                return ResourceManager.GetString("Replay_Enum_SessionRunState_Running", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SessionRunState_Skipped {
            get {
                return ResourceManager.GetString("Replay_Enum_SessionRunState_Skipped", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SimulatedOrderAction_Accepted {
            get {
                return ResourceManager.GetString("Replay_Enum_SimulatedOrderAction_Accepted", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SimulatedOrderAction_Activated {
            get {
                return ResourceManager.GetString("Replay_Enum_SimulatedOrderAction_Activated", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SimulatedOrderAction_Adjusted {
            get {
                return ResourceManager.GetString("Replay_Enum_SimulatedOrderAction_Adjusted", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SimulatedOrderAction_Cancelled {
            get {
                return ResourceManager.GetString("Replay_Enum_SimulatedOrderAction_Cancelled", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SimulatedOrderAction_Expired {
            get {
                return ResourceManager.GetString("Replay_Enum_SimulatedOrderAction_Expired", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SimulatedOrderAction_Filled {
            get {
                return ResourceManager.GetString("Replay_Enum_SimulatedOrderAction_Filled", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SimulatedOrderAction_PartiallyFilled {
            get {
                return ResourceManager.GetString("Replay_Enum_SimulatedOrderAction_PartiallyFilled", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SimulatedOrderAction_QuantityReduced {
            get {
                return ResourceManager.GetString("Replay_Enum_SimulatedOrderAction_QuantityReduced", resourceCulture);
            }
        }
        
        public static string Replay_Enum_SimulatedOrderAction_Triggered {
            get {
                return ResourceManager.GetString("Replay_Enum_SimulatedOrderAction_Triggered", resourceCulture);
            }
        }
        
        public static string Replay_Envoi_automatique_copie_locale_conservee_jusq_c615799 {
            get {
                return ResourceManager.GetString("Replay_Envoi_automatique_copie_locale_conservee_jusq_c615799", resourceCulture);
            }
        }
        
        public static string Replay_Envoi_automatique_prevu_d19849a {
            get {
                return ResourceManager.GetString("Replay_Envoi_automatique_prevu_d19849a", resourceCulture);
            }
        }
        
        public static string Replay_Envoi_confirme_par_le_serveur_0_N0_1_N0_seque_8673b95 {
            get {
                return ResourceManager.GetString("Replay_Envoi_confirme_par_le_serveur_0_N0_1_N0_seque_8673b95", resourceCulture);
            }
        }
        
        public static string Replay_Envoi_demande_La_seance_en_cours_garde_la_pri_9962263 {
            get {
                return ResourceManager.GetString("Replay_Envoi_demande_La_seance_en_cours_garde_la_pri_9962263", resourceCulture);
            }
        }
        
        public static string Replay_Envoi_en_cours_066b700 {
            get {
                return ResourceManager.GetString("Replay_Envoi_en_cours_066b700", resourceCulture);
            }
        }
        
        public static string Replay_Envoi_non_demande_50d0a76 {
            get {
                return ResourceManager.GetString("Replay_Envoi_non_demande_50d0a76", resourceCulture);
            }
        }
        
        public static string Replay_Envoi_termine_copie_conservee_dans_IB_Desk_Cl_8be9572 {
            get {
                return ResourceManager.GetString("Replay_Envoi_termine_copie_conservee_dans_IB_Desk_Cl_8be9572", resourceCulture);
            }
        }
        
        public static string Replay_Envois_a_verifier_c7c012c {
            get {
                return ResourceManager.GetString("Replay_Envois_a_verifier_c7c012c", resourceCulture);
            }
        }
        
        public static string Replay_Envoyer_a_IB_Desk_Cloud_Storage_40fa004 {
            get {
                return ResourceManager.GetString("Replay_Envoyer_a_IB_Desk_Cloud_Storage_40fa004", resourceCulture);
            }
        }
        
        public static string Replay_Envoyer_puis_liberer_bdba61c {
            get {
                return ResourceManager.GetString("Replay_Envoyer_puis_liberer_bdba61c", resourceCulture);
            }
        }
        
        public static string Replay_Equity_0_1_2_fills_3_closed_trades_d568b7f {
            get {
                return ResourceManager.GetString("Replay_Equity_0_1_2_fills_3_closed_trades_d568b7f", resourceCulture);
            }
        }
        
        public static string Replay_Equity_0_1_Translated_net_realized_2_Unrealiz_3777202 {
            get {
                return ResourceManager.GetString("Replay_Equity_0_1_Translated_net_realized_2_Unrealiz_3777202", resourceCulture);
            }
        }
        
        public static string Replay_error_11f9578 {
            get {
                return ResourceManager.GetString("Replay_error_11f9578", resourceCulture);
            }
        }
        
        public static string Replay_Error_7f2f6a1 {
            get {
                return ResourceManager.GetString("Replay_Error_7f2f6a1", resourceCulture);
            }
        }
        
        public static string Replay_Errors_are_listed_first_followed_by_source_wa_046f453 {
            get {
                return ResourceManager.GetString("Replay_Errors_are_listed_first_followed_by_source_wa_046f453", resourceCulture);
            }
        }
        
        public static string Replay_Errors_block_the_complete_source_Original_XML_58bbf7b {
            get {
                return ResourceManager.GetString("Replay_Errors_block_the_complete_source_Original_XML_58bbf7b", resourceCulture);
            }
        }
        
        public static string Replay_Espace_libre_inconnu_f706f3b {
            get {
                return ResourceManager.GetString("Replay_Espace_libre_inconnu_f706f3b", resourceCulture);
            }
        }
        
        public static string Replay_Espace_utilise_dans_le_cloud_9c25ceb {
            get {
                return ResourceManager.GetString("Replay_Espace_utilise_dans_le_cloud_9c25ceb", resourceCulture);
            }
        }
        
        public static string Replay_Estimation_indisponible_d0f9af4 {
            get {
                return ResourceManager.GetString("Replay_Estimation_indisponible_d0f9af4", resourceCulture);
            }
        }
        
        public static string Replay_EUR_entry_end_55d7165 {
            get {
                return ResourceManager.GetString("Replay_EUR_entry_end_55d7165", resourceCulture);
            }
        }
        
        public static string Replay_EUR_entry_start_47265ed {
            get {
                return ResourceManager.GetString("Replay_EUR_entry_start_47265ed", resourceCulture);
            }
        }
        
        public static string Replay_EUR_liquidation_9b57cc9 {
            get {
                return ResourceManager.GetString("Replay_EUR_liquidation_9b57cc9", resourceCulture);
            }
        }
        
        public static string Replay_Europe_Paris_f84bc26 {
            get {
                return ResourceManager.GetString("Replay_Europe_Paris_f84bc26", resourceCulture);
            }
        }
        
        public static string Replay_Event_0_priority_1_2_3_4_5_Slots_6_7_Stop_ris_7c6b4bd {
            get {
                return ResourceManager.GetString("Replay_Event_0_priority_1_2_3_4_5_Slots_6_7_Stop_ris_7c6b4bd", resourceCulture);
            }
        }
        
        public static string Replay_event_5006ed0 {
            get {
                return ResourceManager.GetString("Replay_event_5006ed0", resourceCulture);
            }
        }
        
        public static string Replay_event_5006ed0_Plural {
            get {
                return ResourceManager.GetString("Replay_event_5006ed0_Plural", resourceCulture);
            }
        }
        
        public static string Replay_Events_c5497bc {
            get {
                return ResourceManager.GetString("Replay_Events_c5497bc", resourceCulture);
            }
        }
        
        public static string Replay_Events_uses_the_legacy_desk_mapping_Debug_and_703fdd2 {
            get {
                return ResourceManager.GetString("Replay_Events_uses_the_legacy_desk_mapping_Debug_and_703fdd2", resourceCulture);
            }
        }
        
        public static string Replay_Exact_source_label_ac57bad {
            get {
                return ResourceManager.GetString("Replay_Exact_source_label_ac57bad", resourceCulture);
            }
        }
        
        public static string Replay_Excluded_4b4f9fc {
            get {
                return ResourceManager.GetString("Replay_Excluded_4b4f9fc", resourceCulture);
            }
        }
        
        public static string Replay_Excluded_9804952 {
            get {
                return ResourceManager.GetString("Replay_Excluded_9804952", resourceCulture);
            }
        }
        
        public static string Replay_Execute_reviewed_action_b779395 {
            get {
                return ResourceManager.GetString("Replay_Execute_reviewed_action_b779395", resourceCulture);
            }
        }
        
        public static string Replay_Execution_details_0bd3e40 {
            get {
                return ResourceManager.GetString("Replay_Execution_details_0bd3e40", resourceCulture);
            }
        }
        
        public static string Replay_Execution_finished_Its_result_is_recorded_in__fa27fd0 {
            get {
                return ResourceManager.GetString("Replay_Execution_finished_Its_result_is_recorded_in__fa27fd0", resourceCulture);
            }
        }
        
        public static string Replay_Execution_model_b1e7006 {
            get {
                return ResourceManager.GetString("Replay_Execution_model_b1e7006", resourceCulture);
            }
        }
        
        public static string Replay_Executions_8999e58 {
            get {
                return ResourceManager.GetString("Replay_Executions_8999e58", resourceCulture);
            }
        }
        
        public static string Replay_Existing_folder_outside_the_active_workstatio_9492df3 {
            get {
                return ResourceManager.GetString("Replay_Existing_folder_outside_the_active_workstatio_9492df3", resourceCulture);
            }
        }
        
        public static string Replay_Exit_price_6a55015 {
            get {
                return ResourceManager.GetString("Replay_Exit_price_6a55015", resourceCulture);
            }
        }
        
        public static string Replay_Exit_text_AM_PM_1cdb440 {
            get {
                return ResourceManager.GetString("Replay_Exit_text_AM_PM_1cdb440", resourceCulture);
            }
        }
        
        public static string Replay_Expiry_to_choose_9249483 {
            get {
                return ResourceManager.GetString("Replay_Expiry_to_choose_9249483", resourceCulture);
            }
        }
        
        public static string Replay_explicit_source_rows_7d88593 {
            get {
                return ResourceManager.GetString("Replay_explicit_source_rows_7d88593", resourceCulture);
            }
        }
        
        public static string Replay_Export_4df2224 {
            get {
                return ResourceManager.GetString("Replay_Export_4df2224", resourceCulture);
            }
        }
        
        public static string Replay_Export_all_matching_archived_rows_2a1eb6e {
            get {
                return ResourceManager.GetString("Replay_Export_all_matching_archived_rows_2a1eb6e", resourceCulture);
            }
        }
        
        public static string Replay_Export_all_matching_rows_807d883 {
            get {
                return ResourceManager.GetString("Replay_Export_all_matching_rows_807d883", resourceCulture);
            }
        }
        
        public static string Replay_Export_all_selected_execution_annotations_f246389 {
            get {
                return ResourceManager.GetString("Replay_Export_all_selected_execution_annotations_f246389", resourceCulture);
            }
        }
        
        public static string Replay_Export_all_shown_executions_d3580da {
            get {
                return ResourceManager.GetString("Replay_Export_all_shown_executions_d3580da", resourceCulture);
            }
        }
        
        public static string Replay_Export_backtest_comparison_d7d94d9 {
            get {
                return ResourceManager.GetString("Replay_Export_backtest_comparison_d7d94d9", resourceCulture);
            }
        }
        
        public static string Replay_Export_backtest_result_92b090d {
            get {
                return ResourceManager.GetString("Replay_Export_backtest_result_92b090d", resourceCulture);
            }
        }
        
        public static string Replay_Export_blocked_Review_the_missing_or_incompat_9f5d9fc {
            get {
                return ResourceManager.GetString("Replay_Export_blocked_Review_the_missing_or_incompat_9f5d9fc", resourceCulture);
            }
        }
        
        public static string Replay_Export_cancelled_The_captured_preview_is_kept_11c0617 {
            get {
                return ResourceManager.GetString("Replay_Export_cancelled_The_captured_preview_is_kept_11c0617", resourceCulture);
            }
        }
        
        public static string Replay_Export_captured_XML_zip_d501d85 {
            get {
                return ResourceManager.GetString("Replay_Export_captured_XML_zip_d501d85", resourceCulture);
            }
        }
        
        public static string Replay_Export_comparison_c2a879d {
            get {
                return ResourceManager.GetString("Replay_Export_comparison_c2a879d", resourceCulture);
            }
        }
        
        public static string Replay_Export_current_data_6de4c6a {
            get {
                return ResourceManager.GetString("Replay_Export_current_data_6de4c6a", resourceCulture);
            }
        }
        
        public static string Replay_Export_current_data_9553b03 {
            get {
                return ResourceManager.GetString("Replay_Export_current_data_9553b03", resourceCulture);
            }
        }
        
        public static string Replay_Export_full_run_A_b7fea15 {
            get {
                return ResourceManager.GetString("Replay_Export_full_run_A_b7fea15", resourceCulture);
            }
        }
        
        public static string Replay_Export_recorded_account_state_d7df16a {
            get {
                return ResourceManager.GetString("Replay_Export_recorded_account_state_d7df16a", resourceCulture);
            }
        }
        
        public static string Replay_Export_recorded_ledger_b407a06 {
            get {
                return ResourceManager.GetString("Replay_Export_recorded_ledger_b407a06", resourceCulture);
            }
        }
        
        public static string Replay_Export_recorded_state_3274fcb {
            get {
                return ResourceManager.GetString("Replay_Export_recorded_state_3274fcb", resourceCulture);
            }
        }
        
        public static string Replay_Export_recorded_trading_ledger_ffec316 {
            get {
                return ResourceManager.GetString("Replay_Export_recorded_trading_ledger_ffec316", resourceCulture);
            }
        }
        
        public static string Replay_Export_result_5a79b41 {
            get {
                return ResourceManager.GetString("Replay_Export_result_5a79b41", resourceCulture);
            }
        }
        
        public static string Replay_Export_saved_run_A_566e0c3 {
            get {
                return ResourceManager.GetString("Replay_Export_saved_run_A_566e0c3", resourceCulture);
            }
        }
        
        public static string Replay_Export_visible_b217bab {
            get {
                return ResourceManager.GetString("Replay_Export_visible_b217bab", resourceCulture);
            }
        }
        
        public static string Replay_Export_visible_events_72e966f {
            get {
                return ResourceManager.GetString("Replay_Export_visible_events_72e966f", resourceCulture);
            }
        }
        
        public static string Replay_Export_XML_zip_14c2cac {
            get {
                return ResourceManager.GetString("Replay_Export_XML_zip_14c2cac", resourceCulture);
            }
        }
        
        public static string Replay_Exported_0_N0_captured_1_rows_in_the_reviewed_dc658c8 {
            get {
                return ResourceManager.GetString("Replay_Exported_0_N0_captured_1_rows_in_the_reviewed_dc658c8", resourceCulture);
            }
        }
        
        public static string Replay_Exported_0_visible_events_e9c9d64 {
            get {
                return ResourceManager.GetString("Replay_Exported_0_visible_events_e9c9d64", resourceCulture);
            }
        }
        
        public static string Replay_Exported_the_verified_source_fields_in_the_or_871d13c {
            get {
                return ResourceManager.GetString("Replay_Exported_the_verified_source_fields_in_the_or_871d13c", resourceCulture);
            }
        }
        
        public static string Replay_False_e4e2a07 {
            get {
                return ResourceManager.GetString("Replay_False_e4e2a07", resourceCulture);
            }
        }
        
        public static string Replay_Family_4efb6cb {
            get {
                return ResourceManager.GetString("Replay_Family_4efb6cb", resourceCulture);
            }
        }
        
        public static string Replay_FCE_CAC40_contract_ef902c0 {
            get {
                return ResourceManager.GetString("Replay_FCE_CAC40_contract_ef902c0", resourceCulture);
            }
        }
        
        public static string Replay_Fee_per_unit_side_contract_currency_e47bebb {
            get {
                return ResourceManager.GetString("Replay_Fee_per_unit_side_contract_currency_e47bebb", resourceCulture);
            }
        }
        
        public static string Replay_Feed_delayed {
            get {
                return ResourceManager.GetString("Replay_Feed_delayed", resourceCulture);
            }
        }
        
        public static string Replay_Feed_delayedfrozen {
            get {
                return ResourceManager.GetString("Replay_Feed_delayedfrozen", resourceCulture);
            }
        }
        
        public static string Replay_Feed_error {
            get {
                return ResourceManager.GetString("Replay_Feed_error", resourceCulture);
            }
        }
        
        public static string Replay_Feed_frozen {
            get {
                return ResourceManager.GetString("Replay_Feed_frozen", resourceCulture);
            }
        }
        
        public static string Replay_Feed_inactive {
            get {
                return ResourceManager.GetString("Replay_Feed_inactive", resourceCulture);
            }
        }
        
        public static string Replay_Feed_live {
            get {
                return ResourceManager.GetString("Replay_Feed_live", resourceCulture);
            }
        }
        
        public static string Replay_Feed_pending {
            get {
                return ResourceManager.GetString("Replay_Feed_pending", resourceCulture);
            }
        }
        
        public static string Replay_Feed_stale {
            get {
                return ResourceManager.GetString("Replay_Feed_stale", resourceCulture);
            }
        }
        
        public static string Replay_Feed_unsupported {
            get {
                return ResourceManager.GetString("Replay_Feed_unsupported", resourceCulture);
            }
        }
        
        public static string Replay_Fichier_temporaire_951e794 {
            get {
                return ResourceManager.GetString("Replay_Fichier_temporaire_951e794", resourceCulture);
            }
        }
        
        public static string Replay_Fichiers_du_format_davant_la_version_0_3_118_b72e9d5 {
            get {
                return ResourceManager.GetString("Replay_Fichiers_du_format_davant_la_version_0_3_118_b72e9d5", resourceCulture);
            }
        }
        
        public static string Replay_Fichiers_recents_ou_actifs_proteges_13660fd {
            get {
                return ResourceManager.GetString("Replay_Fichiers_recents_ou_actifs_proteges_13660fd", resourceCulture);
            }
        }
        
        public static string Replay_Fichiers_temporaires_c5739b4 {
            get {
                return ResourceManager.GetString("Replay_Fichiers_temporaires_c5739b4", resourceCulture);
            }
        }
        
        public static string Replay_Fields_e8b6852 {
            get {
                return ResourceManager.GetString("Replay_Fields_e8b6852", resourceCulture);
            }
        }
        
        public static string Replay_file_selected_c67463a {
            get {
                return ResourceManager.GetString("Replay_file_selected_c67463a", resourceCulture);
            }
        }
        
        public static string Replay_File_verified_Review_its_contents_import_an_i_dc45324 {
            get {
                return ResourceManager.GetString("Replay_File_verified_Review_its_contents_import_an_i_dc45324", resourceCulture);
            }
        }
        
        public static string Replay_Files_will_appear_here_after_a_backup_has_bee_85564b3 {
            get {
                return ResourceManager.GetString("Replay_Files_will_appear_here_after_a_backup_has_bee_85564b3", resourceCulture);
            }
        }
        
        public static string Replay_Filled_triangles_recorded_outlined_triangles__0ad90a1 {
            get {
                return ResourceManager.GetString("Replay_Filled_triangles_recorded_outlined_triangles__0ad90a1", resourceCulture);
            }
        }
        
        public static string Replay_Finalize_receipt_only_ff01419 {
            get {
                return ResourceManager.GetString("Replay_Finalize_receipt_only_ff01419", resourceCulture);
            }
        }
        
        public static string Replay_Find_an_IB_instrument_and_download_its_histor_2981ee5 {
            get {
                return ResourceManager.GetString("Replay_Find_an_IB_instrument_and_download_its_histor_2981ee5", resourceCulture);
            }
        }
        
        public static string Replay_Find_available_contracts_21fb36b {
            get {
                return ResourceManager.GetString("Replay_Find_available_contracts_21fb36b", resourceCulture);
            }
        }
        
        public static string Replay_Finding_future_contracts_current_subscription_a343a35 {
            get {
                return ResourceManager.GetString("Replay_Finding_future_contracts_current_subscription_a343a35", resourceCulture);
            }
        }
        
        public static string Replay_Finding_recordings_98df0aa {
            get {
                return ResourceManager.GetString("Replay_Finding_recordings_98df0aa", resourceCulture);
            }
        }
        
        public static string Replay_Finish_deleting_remaining_files_68e294d {
            get {
                return ResourceManager.GetString("Replay_Finish_deleting_remaining_files_68e294d", resourceCulture);
            }
        }
        
        public static string Replay_Finish_the_current_source_operation_before_op_833d441 {
            get {
                return ResourceManager.GetString("Replay_Finish_the_current_source_operation_before_op_833d441", resourceCulture);
            }
        }
        
        public static string Replay_Finishing_cancellation_before_closing_68bf2cb {
            get {
                return ResourceManager.GetString("Replay_Finishing_cancellation_before_closing_68bf2cb", resourceCulture);
            }
        }
        
        public static string Replay_First_100_candidates_shown_the_saved_result_i_cdfdcfc {
            get {
                return ResourceManager.GetString("Replay_First_100_candidates_shown_the_saved_result_i_cdfdcfc", resourceCulture);
            }
        }
        
        public static string Replay_First_916a78d {
            get {
                return ResourceManager.GetString("Replay_First_916a78d", resourceCulture);
            }
        }
        
        public static string Replay_First_admissible_v2_95fea85 {
            get {
                return ResourceManager.GetString("Replay_First_admissible_v2_95fea85", resourceCulture);
            }
        }
        
        public static string Replay_First_entry_date_64e5ece {
            get {
                return ResourceManager.GetString("Replay_First_entry_date_64e5ece", resourceCulture);
            }
        }
        
        public static string Replay_First_received_5109922 {
            get {
                return ResourceManager.GetString("Replay_First_received_5109922", resourceCulture);
            }
        }
        
        public static string Replay_Five_most_recent_recorded_sessions_through_th_c45fe7a {
            get {
                return ResourceManager.GetString("Replay_Five_most_recent_recorded_sessions_through_th_c45fe7a", resourceCulture);
            }
        }
        
        public static string Replay_flat_unknown_552de18 {
            get {
                return ResourceManager.GetString("Replay_flat_unknown_552de18", resourceCulture);
            }
        }
        
        public static string Replay_Follow_playback_130a321 {
            get {
                return ResourceManager.GetString("Replay_Follow_playback_130a321", resourceCulture);
            }
        }
        
        public static string Replay_For_a_market_close_trigger_choose_a_negative__c1ff383 {
            get {
                return ResourceManager.GetString("Replay_For_a_market_close_trigger_choose_a_negative__c1ff383", resourceCulture);
            }
        }
        
        public static string Replay_Format_review_9c724fd {
            get {
                return ResourceManager.GetString("Replay_Format_review_9c724fd", resourceCulture);
            }
        }
        
        public static string Replay_Free_cash_ac0b06e {
            get {
                return ResourceManager.GetString("Replay_Free_cash_ac0b06e", resourceCulture);
            }
        }
        
        public static string Replay_Free_cash_source_ce1d049 {
            get {
                return ResourceManager.GetString("Replay_Free_cash_source_ce1d049", resourceCulture);
            }
        }
        
        public static string Replay_fresh_67a4c84 {
            get {
                return ResourceManager.GetString("Replay_fresh_67a4c84", resourceCulture);
            }
        }
    }
}
