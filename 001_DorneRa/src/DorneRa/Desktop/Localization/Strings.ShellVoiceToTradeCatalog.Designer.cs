namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Shell_voice_value_updated_a8a9a28 {
            get {
                return ResourceManager.GetString("Shell_voice_value_updated_a8a9a28", resourceCulture);
            }
        }
        
        public static string Shell_VOL_HALT_69cf585 {
            get {
                return ResourceManager.GetString("Shell_VOL_HALT_69cf585", resourceCulture);
            }
        }
        
        public static string Shell_Volume_3b18e8e {
            get {
                return ResourceManager.GetString("Shell_Volume_3b18e8e", resourceCulture);
            }
        }
        
        public static string Shell_VolumeIncomplete {
            get {
                return ResourceManager.GetString("Shell_VolumeIncomplete", resourceCulture);
            }
        }
        
        public static string Shell_VolumeVerified {
            get {
                return ResourceManager.GetString("Shell_VolumeVerified", resourceCulture);
            }
        }
        
        public static string Shell_vs_0_1_b9e9e30 {
            get {
                return ResourceManager.GetString("Shell_vs_0_1_b9e9e30", resourceCulture);
            }
        }
        
        public static string Shell_vs_0_8941784 {
            get {
                return ResourceManager.GetString("Shell_vs_0_8941784", resourceCulture);
            }
        }
        
        public static string Shell_Wait_for_the_current_desk_layout_operation_to_fi_d731812 {
            get {
                return ResourceManager.GetString("Shell_Wait_for_the_current_desk_layout_operation_to_fi_d731812", resourceCulture);
            }
        }
        
        public static string Shell_Wait_for_the_current_preset_or_window_position_a_f242d26 {
            get {
                return ResourceManager.GetString("Shell_Wait_for_the_current_preset_or_window_position_a_f242d26", resourceCulture);
            }
        }
        
        public static string Shell_Wait_for_the_workspace_rollover_to_finish_and_re_19c6acd {
            get {
                return ResourceManager.GetString("Shell_Wait_for_the_workspace_rollover_to_finish_and_re_19c6acd", resourceCulture);
            }
        }
        
        public static string Shell_Waiting_for_broker_quotes_c23c2af {
            get {
                return ResourceManager.GetString("Shell_Waiting_for_broker_quotes_c23c2af", resourceCulture);
            }
        }
        
        public static string Shell_Warning_e9c4556 {
            get {
                return ResourceManager.GetString("Shell_Warning_e9c4556", resourceCulture);
            }
        }
        
        public static string Shell_WAV_file_e1de3c1 {
            get {
                return ResourceManager.GetString("Shell_WAV_file_e1de3c1", resourceCulture);
            }
        }
        
        public static string Shell_Weakest_stock_vs_benchmark_dfae2f9 {
            get {
                return ResourceManager.GetString("Shell_Weakest_stock_vs_benchmark_dfae2f9", resourceCulture);
            }
        }
        
        public static string Shell_WeekView_8bbdd9a {
            get {
                return ResourceManager.GetString("Shell_WeekView_8bbdd9a", resourceCulture);
            }
        }
        
        public static string Shell_Width_a58ddf5 {
            get {
                return ResourceManager.GetString("Shell_Width_a58ddf5", resourceCulture);
            }
        }
        
        public static string Shell_Win_rate_0_1_2_known_net_lots_3d7302e {
            get {
                return ResourceManager.GetString("Shell_Win_rate_0_1_2_known_net_lots_3d7302e", resourceCulture);
            }
        }
        
        public static string Shell_Win_rate_a081411 {
            get {
                return ResourceManager.GetString("Shell_Win_rate_a081411", resourceCulture);
            }
        }
        
        public static string Shell_Window_preferences_fc927f2 {
            get {
                return ResourceManager.GetString("Shell_Window_preferences_fc927f2", resourceCulture);
            }
        }
        
        public static string Shell_Window_settings_saved_6682e02 {
            get {
                return ResourceManager.GetString("Shell_Window_settings_saved_6682e02", resourceCulture);
            }
        }
        
        public static string Shell_Windows_7f9a5b4 {
            get {
                return ResourceManager.GetString("Shell_Windows_7f9a5b4", resourceCulture);
            }
        }
        
        public static string Shell_Winning_exit_8762bd6 {
            get {
                return ResourceManager.GetString("Shell_Winning_exit_8762bd6", resourceCulture);
            }
        }
        
        public static string Shell_With_564f8c6 {
            get {
                return ResourceManager.GetString("Shell_With_564f8c6", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_4ca0a75 {
            get {
                return ResourceManager.GetString("Shell_Workspace_4ca0a75", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_configuration_refreshed_332ee1f {
            get {
                return ResourceManager.GetString("Shell_Workspace_configuration_refreshed_332ee1f", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_default_b81e277 {
            get {
                return ResourceManager.GetString("Shell_Workspace_default_b81e277", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_default_e49161f {
            get {
                return ResourceManager.GetString("Shell_Workspace_default_e49161f", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_not_initialized_99d5616 {
            get {
                return ResourceManager.GetString("Shell_Workspace_not_initialized_99d5616", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_notifications_15d4e9e {
            get {
                return ResourceManager.GetString("Shell_Workspace_notifications_15d4e9e", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_positions_reset_b9fa15a {
            get {
                return ResourceManager.GetString("Shell_Workspace_positions_reset_b9fa15a", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_preset_applied_0_5022cb0 {
            get {
                return ResourceManager.GetString("Shell_Workspace_preset_applied_0_5022cb0", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_ready_b585cce {
            get {
                return ResourceManager.GetString("Shell_Workspace_ready_b585cce", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_refresh_failed_0_b3e3401 {
            get {
                return ResourceManager.GetString("Shell_Workspace_refresh_failed_0_b3e3401", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_refresh_failed_60ada5d {
            get {
                return ResourceManager.GetString("Shell_Workspace_refresh_failed_60ada5d", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_save_failed_f400e0d {
            get {
                return ResourceManager.GetString("Shell_Workspace_save_failed_f400e0d", resourceCulture);
            }
        }
        
        public static string Shell_Workspace_saved_locally_0b5a80f {
            get {
                return ResourceManager.GetString("Shell_Workspace_saved_locally_0b5a80f", resourceCulture);
            }
        }
        
        public static string Shell_WorkspaceUndoArrangement {
            get {
                return ResourceManager.GetString("Shell_WorkspaceUndoArrangement", resourceCulture);
            }
        }
        
        public static string Shell_WorkspaceUndoArrangementHint {
            get {
                return ResourceManager.GetString("Shell_WorkspaceUndoArrangementHint", resourceCulture);
            }
        }
        
        public static string Shell_WorkspaceUndoBlocked {
            get {
                return ResourceManager.GetString("Shell_WorkspaceUndoBlocked", resourceCulture);
            }
        }
        
        public static string Shell_Your_system_clock_differs_significantly_from_ibd_3d0d65c {
            get {
                return ResourceManager.GetString("Shell_Your_system_clock_differs_significantly_from_ibd_3d0d65c", resourceCulture);
            }
        }
        
        public static string Shell_Zoom_9b3cbed {
            get {
                return ResourceManager.GetString("Shell_Zoom_9b3cbed", resourceCulture);
            }
        }
        
        public static string Tape_Empty {
            get {
                return ResourceManager.GetString("Tape_Empty", resourceCulture);
            }
        }
        
        public static string Tape_FiveSecondBars {
            get {
                return ResourceManager.GetString("Tape_FiveSecondBars", resourceCulture);
            }
        }
        
        public static string Tape_Frozen {
            get {
                return ResourceManager.GetString("Tape_Frozen", resourceCulture);
            }
        }
        
        public static string Tape_Live {
            get {
                return ResourceManager.GetString("Tape_Live", resourceCulture);
            }
        }
        
        public static string Tape_Loading {
            get {
                return ResourceManager.GetString("Tape_Loading", resourceCulture);
            }
        }
        
        public static string Tape_Oldest {
            get {
                return ResourceManager.GetString("Tape_Oldest", resourceCulture);
            }
        }
        
        public static string Tape_OpenSession {
            get {
                return ResourceManager.GetString("Tape_OpenSession", resourceCulture);
            }
        }
        
        public static string Tape_Price {
            get {
                return ResourceManager.GetString("Tape_Price", resourceCulture);
            }
        }
        
        public static string Tape_ReadFailed {
            get {
                return ResourceManager.GetString("Tape_ReadFailed", resourceCulture);
            }
        }
        
        public static string Tape_ReturnToLive {
            get {
                return ResourceManager.GetString("Tape_ReturnToLive", resourceCulture);
            }
        }
        
        public static string Tape_Size {
            get {
                return ResourceManager.GetString("Tape_Size", resourceCulture);
            }
        }
        
        public static string Tape_Time {
            get {
                return ResourceManager.GetString("Tape_Time", resourceCulture);
            }
        }
        
        public static string Tape_Title {
            get {
                return ResourceManager.GetString("Tape_Title", resourceCulture);
            }
        }
        
        public static string Tape_Trades {
            get {
                return ResourceManager.GetString("Tape_Trades", resourceCulture);
            }
        }
        
        public static string Tape_Volume {
            get {
                return ResourceManager.GetString("Tape_Volume", resourceCulture);
            }
        }
        
        public static string Trade__67fba2 {
            get {
                return ResourceManager.GetString("Trade__67fba2", resourceCulture);
            }
        }
        
        public static string Trade_A_cancellation_request_does_not_prove_cancellation_1f2cf3 {
            get {
                return ResourceManager.GetString("Trade_A_cancellation_request_does_not_prove_cancellation_1f2cf3", resourceCulture);
            }
        }
        
        public static string Trade_Account_85dfa3 {
            get {
                return ResourceManager.GetString("Trade_Account_85dfa3", resourceCulture);
            }
        }
        
        public static string Trade_Account_admission_39c0e1 {
            get {
                return ResourceManager.GetString("Trade_Account_admission_39c0e1", resourceCulture);
            }
        }
        
        public static string Trade_Account_orders_executions_16931a {
            get {
                return ResourceManager.GetString("Trade_Account_orders_executions_16931a", resourceCulture);
            }
        }
        
        public static string Trade_Account_performance_study_d73513 {
            get {
                return ResourceManager.GetString("Trade_Account_performance_study_d73513", resourceCulture);
            }
        }
        
        public static string Trade_Account_risk_limits_d4fa78 {
            get {
                return ResourceManager.GetString("Trade_Account_risk_limits_d4fa78", resourceCulture);
            }
        }
        
        public static string Trade_Account_stop_risk_budget_for_new_entries_ca5106 {
            get {
                return ResourceManager.GetString("Trade_Account_stop_risk_budget_for_new_entries_ca5106", resourceCulture);
            }
        }
        
        public static string Trade_Account_stop_risk_budget_for_this_entry_af3d38 {
            get {
                return ResourceManager.GetString("Trade_Account_stop_risk_budget_for_this_entry_af3d38", resourceCulture);
            }
        }
        
        public static string Trade_Account_value_age_seconds_0abc7b {
            get {
                return ResourceManager.GetString("Trade_Account_value_age_seconds_0abc7b", resourceCulture);
            }
        }
        
        public static string Trade_Account_values_230ba6 {
            get {
                return ResourceManager.GetString("Trade_Account_values_230ba6", resourceCulture);
            }
        }
        
        public static string Trade_Accounts_positions_eeac94 {
            get {
                return ResourceManager.GetString("Trade_Accounts_positions_eeac94", resourceCulture);
            }
        }
        
        public static string Trade_Activate_automatic_paper_b0dab0 {
            get {
                return ResourceManager.GetString("Trade_Activate_automatic_paper_b0dab0", resourceCulture);
            }
        }
        
        public static string Trade_Activities_e58f7f {
            get {
                return ResourceManager.GetString("Trade_Activities_e58f7f", resourceCulture);
            }
        }
        
        public static string Trade_Activity_81c0d9 {
            get {
                return ResourceManager.GetString("Trade_Activity_81c0d9", resourceCulture);
            }
        }
        
        public static string Trade_Add_flow_ef4232 {
            get {
                return ResourceManager.GetString("Trade_Add_flow_ef4232", resourceCulture);
            }
        }
        
        public static string Trade_After_sending_refresh_complete_Orders_and_Portfoli_ef4185 {
            get {
                return ResourceManager.GetString("Trade_After_sending_refresh_complete_Orders_and_Portfoli_ef4185", resourceCulture);
            }
        }
        
        public static string Trade_After_transmission_refresh_Orders_from_IB_and_wait_30cfd2 {
            get {
                return ResourceManager.GetString("Trade_After_transmission_refresh_Orders_from_IB_and_wait_30cfd2", resourceCulture);
            }
        }
        
        public static string Trade_After_transmission_refresh_Orders_from_IB_and_wait_ec7074 {
            get {
                return ResourceManager.GetString("Trade_After_transmission_refresh_Orders_from_IB_and_wait_ec7074", resourceCulture);
            }
        }
        
        public static string Trade_All_decisions_CSV_1fb529 {
            get {
                return ResourceManager.GetString("Trade_All_decisions_CSV_1fb529", resourceCulture);
            }
        }
        
        public static string Trade_All_issues_aa2af3 {
            get {
                return ResourceManager.GetString("Trade_All_issues_aa2af3", resourceCulture);
            }
        }
        
        public static string Trade_Also_restore_a_linked_take_profit_target_OCA_de3154 {
            get {
                return ResourceManager.GetString("Trade_Also_restore_a_linked_take_profit_target_OCA_de3154", resourceCulture);
            }
        }
        
        public static string Trade_Alternate_colors_65f5d6 {
            get {
                return ResourceManager.GetString("Trade_Alternate_colors_65f5d6", resourceCulture);
            }
        }
        
        public static string Trade_Amend_orders_15e00a {
            get {
                return ResourceManager.GetString("Trade_Amend_orders_15e00a", resourceCulture);
            }
        }
        
        public static string Trade_Amendments_preserve_native_parameters_except_the_r_d77970 {
            get {
                return ResourceManager.GetString("Trade_Amendments_preserve_native_parameters_except_the_r_d77970", resourceCulture);
            }
        }
        
        public static string Trade_Amounts_received_from_IB_s_dedicated_P_L_subscript_1d64fd {
            get {
                return ResourceManager.GetString("Trade_Amounts_received_from_IB_s_dedicated_P_L_subscript_1d64fd", resourceCulture);
            }
        }
        
        public static string Trade_Analyse_d_taill_e_cc9960 {
            get {
                return ResourceManager.GetString("Trade_Analyse_d_taill_e_cc9960", resourceCulture);
            }
        }
        
        public static string Trade_Apply_a_reconstruction_and_its_filters_to_display__894321 {
            get {
                return ResourceManager.GetString("Trade_Apply_a_reconstruction_and_its_filters_to_display__894321", resourceCulture);
            }
        }
        
        public static string Trade_Apply_analysis_limits_1b6ea0 {
            get {
                return ResourceManager.GetString("Trade_Apply_analysis_limits_1b6ea0", resourceCulture);
            }
        }
        
        public static string Trade_Apply_filters_926161 {
            get {
                return ResourceManager.GetString("Trade_Apply_filters_926161", resourceCulture);
            }
        }
        
        public static string Trade_Apply_scan_settings_023ad2 {
            get {
                return ResourceManager.GetString("Trade_Apply_scan_settings_023ad2", resourceCulture);
            }
        }
        
        public static string Trade_Assume_each_contract_was_flat_before_its_first_rec_88dff1 {
            get {
                return ResourceManager.GetString("Trade_Assume_each_contract_was_flat_before_its_first_rec_88dff1", resourceCulture);
            }
        }
        
        public static string Trade_Authorize_future_strategy_entries_e06700 {
            get {
                return ResourceManager.GetString("Trade_Authorize_future_strategy_entries_e06700", resourceCulture);
            }
        }
        
        public static string Trade_Auto_Trade_f9c7a8 {
            get {
                return ResourceManager.GetString("Trade_Auto_Trade_f9c7a8", resourceCulture);
            }
        }
        
        public static string Trade_Automatic_entries_off_43f1e1 {
            get {
                return ResourceManager.GetString("Trade_Automatic_entries_off_43f1e1", resourceCulture);
            }
        }
        
        public static string Trade_Automatic_paper_6fd45b {
            get {
                return ResourceManager.GetString("Trade_Automatic_paper_6fd45b", resourceCulture);
            }
        }
        
        public static string Trade_AutoTrade_activation_stocks_sizing_3af668 {
            get {
                return ResourceManager.GetString("Trade_AutoTrade_activation_stocks_sizing_3af668", resourceCulture);
            }
        }
        
        public static string Trade_AutoTrade_detail_CSV_bf5afc {
            get {
                return ResourceManager.GetString("Trade_AutoTrade_detail_CSV_bf5afc", resourceCulture);
            }
        }
        
        public static string Trade_AutoTrade_exit_amount_b2157c {
            get {
                return ResourceManager.GetString("Trade_AutoTrade_exit_amount_b2157c", resourceCulture);
            }
        }
        
        public static string Trade_AutoTrade_opportunities_6fd401 {
            get {
                return ResourceManager.GetString("Trade_AutoTrade_opportunities_6fd401", resourceCulture);
            }
        }
        
        public static string Trade_AutoTrade_position_size_83dab7 {
            get {
                return ResourceManager.GetString("Trade_AutoTrade_position_size_83dab7", resourceCulture);
            }
        }
        
        public static string Trade_AutoTrade_stop_amount_eee217 {
            get {
                return ResourceManager.GetString("Trade_AutoTrade_stop_amount_eee217", resourceCulture);
            }
        }
        
        public static string Trade_AutoTrade_strategy_enabled_02c384 {
            get {
                return ResourceManager.GetString("Trade_AutoTrade_strategy_enabled_02c384", resourceCulture);
            }
        }
        
        public static string Trade_AutoTrade_strategy_label_5a2eee {
            get {
                return ResourceManager.GetString("Trade_AutoTrade_strategy_label_5a2eee", resourceCulture);
            }
        }
        
        public static string Trade_Available_funds_534fad {
            get {
                return ResourceManager.GetString("Trade_Available_funds_534fad", resourceCulture);
            }
        }
        
        public static string Trade_Badge_CLOSED {
            get {
                return ResourceManager.GetString("Trade_Badge_CLOSED", resourceCulture);
            }
        }
        
        public static string Trade_Badge_DELAYED {
            get {
                return ResourceManager.GetString("Trade_Badge_DELAYED", resourceCulture);
            }
        }
        
        public static string Trade_Badge_FROZEN {
            get {
                return ResourceManager.GetString("Trade_Badge_FROZEN", resourceCulture);
            }
        }
        
        public static string Trade_Badge_HALT {
            get {
                return ResourceManager.GetString("Trade_Badge_HALT", resourceCulture);
            }
        }
        
        public static string Trade_Badge_HALTUnknown {
            get {
                return ResourceManager.GetString("Trade_Badge_HALTUnknown", resourceCulture);
            }
        }
        
        public static string Trade_Badge_HOURSUnknown {
            get {
                return ResourceManager.GetString("Trade_Badge_HOURSUnknown", resourceCulture);
            }
        }
        
        public static string Trade_Badge_NO_DATA {
            get {
                return ResourceManager.GetString("Trade_Badge_NO_DATA", resourceCulture);
            }
        }
        
        public static string Trade_Badge_OFFLINE {
            get {
                return ResourceManager.GetString("Trade_Badge_OFFLINE", resourceCulture);
            }
        }
        
        public static string Trade_Badge_PENDING {
            get {
                return ResourceManager.GetString("Trade_Badge_PENDING", resourceCulture);
            }
        }
        
        public static string Trade_Badge_QUOTEUnknown {
            get {
                return ResourceManager.GetString("Trade_Badge_QUOTEUnknown", resourceCulture);
            }
        }
        
        public static string Trade_Badge_STALE {
            get {
                return ResourceManager.GetString("Trade_Badge_STALE", resourceCulture);
            }
        }
        
        public static string Trade_Balances_margin_4f5955 {
            get {
                return ResourceManager.GetString("Trade_Balances_margin_4f5955", resourceCulture);
            }
        }
        
        public static string Trade_Balances_positions_and_saved_account_histories_0759e3 {
            get {
                return ResourceManager.GetString("Trade_Balances_positions_and_saved_account_histories_0759e3", resourceCulture);
            }
        }
        
        public static string Trade_Base100_108da1 {
            get {
                return ResourceManager.GetString("Trade_Base100_108da1", resourceCulture);
            }
        }
        
        public static string Trade_Base100_Trend_c64bb2 {
            get {
                return ResourceManager.GetString("Trade_Base100_Trend_c64bb2", resourceCulture);
            }
        }
        
        public static string Trade_Base100ChannelBreakAbove {
            get {
                return ResourceManager.GetString("Trade_Base100ChannelBreakAbove", resourceCulture);
            }
        }
        
        public static string Trade_Base100ChannelBreakBelow {
            get {
                return ResourceManager.GetString("Trade_Base100ChannelBreakBelow", resourceCulture);
            }
        }
        
        public static string Trade_Base100ChannelConfirmed {
            get {
                return ResourceManager.GetString("Trade_Base100ChannelConfirmed", resourceCulture);
            }
        }
        
        public static string Trade_Base100CurrentSpread {
            get {
                return ResourceManager.GetString("Trade_Base100CurrentSpread", resourceCulture);
            }
        }
        
        public static string Trade_Base100MarketFilters {
            get {
                return ResourceManager.GetString("Trade_Base100MarketFilters", resourceCulture);
            }
        }
        
        public static string Trade_Base100SeriesLegend {
            get {
                return ResourceManager.GetString("Trade_Base100SeriesLegend", resourceCulture);
            }
        }
        
        public static string Trade_Base100Session {
            get {
                return ResourceManager.GetString("Trade_Base100Session", resourceCulture);
            }
        }
        
        public static string Trade_Base100SpreadAtPoint {
            get {
                return ResourceManager.GetString("Trade_Base100SpreadAtPoint", resourceCulture);
            }
        }
        
        public static string Trade_Base100SpreadUnavailable {
            get {
                return ResourceManager.GetString("Trade_Base100SpreadUnavailable", resourceCulture);
            }
        }
        
        public static string Trade_Base100Status_Available {
            get {
                return ResourceManager.GetString("Trade_Base100Status_Available", resourceCulture);
            }
        }
        
        public static string Trade_Base100Status_Base100Inconsistent {
            get {
                return ResourceManager.GetString("Trade_Base100Status_Base100Inconsistent", resourceCulture);
            }
        }
        
        public static string Trade_Base100Status_Base100Missing {
            get {
                return ResourceManager.GetString("Trade_Base100Status_Base100Missing", resourceCulture);
            }
        }
        
        public static string Trade_Base100Status_BenchmarkQuoteUnavailable {
            get {
                return ResourceManager.GetString("Trade_Base100Status_BenchmarkQuoteUnavailable", resourceCulture);
            }
        }
        
        public static string Trade_Base100Status_CommonMinuteStale {
            get {
                return ResourceManager.GetString("Trade_Base100Status_CommonMinuteStale", resourceCulture);
            }
        }
        
        public static string Trade_Base100Status_SourceQuoteUnavailable {
            get {
                return ResourceManager.GetString("Trade_Base100Status_SourceQuoteUnavailable", resourceCulture);
            }
        }
        
        public static string Trade_Base100TrendChannel {
            get {
                return ResourceManager.GetString("Trade_Base100TrendChannel", resourceCulture);
            }
        }
        
        public static string Trade_Base100TrendChannelHelp {
            get {
                return ResourceManager.GetString("Trade_Base100TrendChannelHelp", resourceCulture);
            }
        }
        
        public static string Trade_Base100TrendChannelLegend {
            get {
                return ResourceManager.GetString("Trade_Base100TrendChannelLegend", resourceCulture);
            }
        }
        
        public static string Trade_Before_enabling_submission_verify_the_selected_acc_140a64 {
            get {
                return ResourceManager.GetString("Trade_Before_enabling_submission_verify_the_selected_acc_140a64", resourceCulture);
            }
        }
        
        public static string Trade_Benchmark_9ed99e {
            get {
                return ResourceManager.GetString("Trade_Benchmark_9ed99e", resourceCulture);
            }
        }
        
        public static string Trade_Blue_recorded_values_dashed_orange_continuity_brea_3678e2 {
            get {
                return ResourceManager.GetString("Trade_Blue_recorded_values_dashed_orange_continuity_brea_3678e2", resourceCulture);
            }
        }
        
        public static string Trade_Both_strategies_assess_the_same_account_snapshot_E_3291c6 {
            get {
                return ResourceManager.GetString("Trade_Both_strategies_assess_the_same_account_snapshot_E_3291c6", resourceCulture);
            }
        }
        
        public static string Trade_Bracket_evidence_7af4f4 {
            get {
                return ResourceManager.GetString("Trade_Bracket_evidence_7af4f4", resourceCulture);
            }
        }
        
        public static string Trade_Broker_account_values_retain_their_native_reported_c832f6 {
            get {
                return ResourceManager.GetString("Trade_Broker_account_values_retain_their_native_reported_c832f6", resourceCulture);
            }
        }
        
        public static string Trade_Broker_classification_is_used_unless_an_override_i_4f90fd {
            get {
                return ResourceManager.GetString("Trade_Broker_classification_is_used_unless_an_override_i_4f90fd", resourceCulture);
            }
        }
        
        public static string Trade_Broker_journal_984c8c {
            get {
                return ResourceManager.GetString("Trade_Broker_journal_984c8c", resourceCulture);
            }
        }
        
        public static string Trade_Broker_observations_and_analysis_limits_remain_rea_daa0f8 {
            get {
                return ResourceManager.GetString("Trade_Broker_observations_and_analysis_limits_remain_rea_daa0f8", resourceCulture);
            }
        }
        
        public static string Trade_Broker_P_L_345340 {
            get {
                return ResourceManager.GetString("Trade_Broker_P_L_345340", resourceCulture);
            }
        }
        
        public static string Trade_Broker_P_L_current_positions_slots_and_stop_risk_r_465f32 {
            get {
                return ResourceManager.GetString("Trade_Broker_P_L_current_positions_slots_and_stop_risk_r_465f32", resourceCulture);
            }
        }
        
        public static string Trade_Broker_portfolio_989dfa {
            get {
                return ResourceManager.GetString("Trade_Broker_portfolio_989dfa", resourceCulture);
            }
        }
        
        public static string Trade_Broker_time_zone_when_a_timestamp_has_no_zone_7276cd {
            get {
                return ResourceManager.GetString("Trade_Broker_time_zone_when_a_timestamp_has_no_zone_7276cd", resourceCulture);
            }
        }
        
        public static string Trade_BUY_6bb45f {
            get {
                return ResourceManager.GetString("Trade_BUY_6bb45f", resourceCulture);
            }
        }
        
        public static string Trade_BUY_SELL_b57f70 {
            get {
                return ResourceManager.GetString("Trade_BUY_SELL_b57f70", resourceCulture);
            }
        }
        
        public static string Trade_Calculate_estimate_f8ee1f {
            get {
                return ResourceManager.GetString("Trade_Calculate_estimate_f8ee1f", resourceCulture);
            }
        }
        
        public static string Trade_Calculate_suggestion_d55a7d {
            get {
                return ResourceManager.GetString("Trade_Calculate_suggestion_d55a7d", resourceCulture);
            }
        }
        
        public static string Trade_Calculated_flow_weights_51caf6 {
            get {
                return ResourceManager.GetString("Trade_Calculated_flow_weights_51caf6", resourceCulture);
            }
        }
        
        public static string Trade_Calendar_day_observations_d5d063 {
            get {
                return ResourceManager.GetString("Trade_Calendar_day_observations_d5d063", resourceCulture);
            }
        }
        
        public static string Trade_Calendar_day_reporting_time_zone_eae8eb {
            get {
                return ResourceManager.GetString("Trade_Calendar_day_reporting_time_zone_eae8eb", resourceCulture);
            }
        }
        
        public static string Trade_Cancel_77dfd2 {
            get {
                return ResourceManager.GetString("Trade_Cancel_77dfd2", resourceCulture);
            }
        }
        
        public static string Trade_Cancel_an_order_815fcb {
            get {
                return ResourceManager.GetString("Trade_Cancel_an_order_815fcb", resourceCulture);
            }
        }
        
        public static string Trade_Cancel_work_93e7b3 {
            get {
                return ResourceManager.GetString("Trade_Cancel_work_93e7b3", resourceCulture);
            }
        }
        
        public static string Trade_Cancelling_the_stop_removes_protection_Market_exec_b9d075 {
            get {
                return ResourceManager.GetString("Trade_Cancelling_the_stop_removes_protection_Market_exec_b9d075", resourceCulture);
            }
        }
        
        public static string Trade_Candidates_are_a_screening_result_no_orders_are_cr_e41da9 {
            get {
                return ResourceManager.GetString("Trade_Candidates_are_a_screening_result_no_orders_are_cr_e41da9", resourceCulture);
            }
        }
        
        public static string Trade_Candidates_b5bf80 {
            get {
                return ResourceManager.GetString("Trade_Candidates_b5bf80", resourceCulture);
            }
        }
        
        public static string Trade_Candidates_only_b03d62 {
            get {
                return ResourceManager.GetString("Trade_Candidates_only_b03d62", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_talrivo_fr_Description {
            get {
                return ResourceManager.GetString("Trade_Catalog_talrivo_fr_Description", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_talrivo_fr_Name {
            get {
                return ResourceManager.GetString("Trade_Catalog_talrivo_fr_Name", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_talrivo_us_Description {
            get {
                return ResourceManager.GetString("Trade_Catalog_talrivo_us_Description", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_talrivo_us_Name {
            get {
                return ResourceManager.GetString("Trade_Catalog_talrivo_us_Name", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_autotrade_Description {
            get {
                return ResourceManager.GetString("Trade_Catalog_autotrade_Description", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_autotrade_Name {
            get {
                return ResourceManager.GetString("Trade_Catalog_autotrade_Name", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_discretionary_Description {
            get {
                return ResourceManager.GetString("Trade_Catalog_discretionary_Description", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_discretionary_Name {
            get {
                return ResourceManager.GetString("Trade_Catalog_discretionary_Name", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_ftf_Description {
            get {
                return ResourceManager.GetString("Trade_Catalog_ftf_Description", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_ftf_Name {
            get {
                return ResourceManager.GetString("Trade_Catalog_ftf_Name", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_gap_fr_Description {
            get {
                return ResourceManager.GetString("Trade_Catalog_gap_fr_Description", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_gap_fr_Name {
            get {
                return ResourceManager.GetString("Trade_Catalog_gap_fr_Name", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_gap_us_Description {
            get {
                return ResourceManager.GetString("Trade_Catalog_gap_us_Description", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_gap_us_Name {
            get {
                return ResourceManager.GetString("Trade_Catalog_gap_us_Name", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_manual_fr_Description {
            get {
                return ResourceManager.GetString("Trade_Catalog_manual_fr_Description", resourceCulture);
            }
        }
        
        public static string Trade_Catalog_manual_fr_Name {
            get {
                return ResourceManager.GetString("Trade_Catalog_manual_fr_Name", resourceCulture);
            }
        }
    }
}
