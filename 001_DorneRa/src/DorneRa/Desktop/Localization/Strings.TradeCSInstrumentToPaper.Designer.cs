namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Trade_CS_Instrument_last_price_unavailable_or_not_fresh_7c1758 {
            get {
                return ResourceManager.GetString("Trade_CS_Instrument_last_price_unavailable_or_not_fresh_7c1758", resourceCulture);
            }
        }
        
        public static string Trade_CS_Insufficient_8909bf {
            get {
                return ResourceManager.GetString("Trade_CS_Insufficient_8909bf", resourceCulture);
            }
        }
        
        public static string Trade_CS_Intraday_benchmark_saved_for_0_Other_effective_92c617 {
            get {
                return ResourceManager.GetString("Trade_CS_Intraday_benchmark_saved_for_0_Other_effective_92c617", resourceCulture);
            }
        }
        
        public static string Trade_CS_Last_broker_data_0_snapshot_completed_1_4bd7bc {
            get {
                return ResourceManager.GetString("Trade_CS_Last_broker_data_0_snapshot_completed_1_4bd7bc", resourceCulture);
            }
        }
        
        public static string Trade_CS_Last_d1c69a {
            get {
                return ResourceManager.GetString("Trade_CS_Last_d1c69a", resourceCulture);
            }
        }
        
        public static string Trade_CS_last_observed_0_HH_mm_ss_UTC_30df09 {
            get {
                return ResourceManager.GetString("Trade_CS_last_observed_0_HH_mm_ss_UTC_30df09", resourceCulture);
            }
        }
        
        public static string Trade_CS_Last_signal_938486 {
            get {
                return ResourceManager.GetString("Trade_CS_Last_signal_938486", resourceCulture);
            }
        }
        
        public static string Trade_CS_lastPositiveBar_0_completedMinute_1_e26f63 {
            get {
                return ResourceManager.GetString("Trade_CS_lastPositiveBar_0_completedMinute_1_e26f63", resourceCulture);
            }
        }
        
        public static string Trade_CS_Ledger_changed_during_reconstruction_Reconstru_f4e332 {
            get {
                return ResourceManager.GetString("Trade_CS_Ledger_changed_during_reconstruction_Reconstru_f4e332", resourceCulture);
            }
        }
        
        public static string Trade_CS_Legacy_calculation_copied_to_a_paper_draft_Run_c09e3c {
            get {
                return ResourceManager.GetString("Trade_CS_Legacy_calculation_copied_to_a_paper_draft_Run_c09e3c", resourceCulture);
            }
        }
        
        public static string Trade_CS_Legacy_defaults_used_for_missing_keys_abb55f {
            get {
                return ResourceManager.GetString("Trade_CS_Legacy_defaults_used_for_missing_keys_abb55f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Legacy_observation_method_the_market_leader_al_405837 {
            get {
                return ResourceManager.GetString("Trade_CS_Legacy_observation_method_the_market_leader_al_405837", resourceCulture);
            }
        }
        
        public static string Trade_CS_Legacy_range_gap_today_s_range_compared_with_t_d95ab3 {
            get {
                return ResourceManager.GetString("Trade_CS_Legacy_range_gap_today_s_range_compared_with_t_d95ab3", resourceCulture);
            }
        }
        
        public static string Trade_CS_Legacy_SQLite_database_6b4ae9 {
            get {
                return ResourceManager.GetString("Trade_CS_Legacy_SQLite_database_6b4ae9", resourceCulture);
            }
        }
        
        public static string Trade_CS_Legend_584695 {
            get {
                return ResourceManager.GetString("Trade_CS_Legend_584695", resourceCulture);
            }
        }
        
        public static string Trade_CS_Liquidity_76a3e6 {
            get {
                return ResourceManager.GetString("Trade_CS_Liquidity_76a3e6", resourceCulture);
            }
        }
        
        public static string Trade_CS_liquidity_still_measuring_5a5945 {
            get {
                return ResourceManager.GetString("Trade_CS_liquidity_still_measuring_5a5945", resourceCulture);
            }
        }
        
        public static string Trade_CS_Live_65c821 {
            get {
                return ResourceManager.GetString("Trade_CS_Live_65c821", resourceCulture);
            }
        }
        
        public static string Trade_CS_Live_df2299 {
            get {
                return ResourceManager.GetString("Trade_CS_Live_df2299", resourceCulture);
            }
        }
        
        public static string Trade_CS_Load_dashboard_model_or_dashboard_export_651b63 {
            get {
                return ResourceManager.GetString("Trade_CS_Load_dashboard_model_or_dashboard_export_651b63", resourceCulture);
            }
        }
        
        public static string Trade_CS_Loaded_0_r_1_Review_instruments_and_limits_cho_7a49e2 {
            get {
                return ResourceManager.GetString("Trade_CS_Loaded_0_r_1_Review_instruments_and_limits_cho_7a49e2", resourceCulture);
            }
        }
        
        public static string Trade_CS_Loaded_saved_Manual_amounts_for_0_d0b509 {
            get {
                return ResourceManager.GetString("Trade_CS_Loaded_saved_Manual_amounts_for_0_d0b509", resourceCulture);
            }
        }
        
        public static string Trade_CS_Loading_daily_sessions_e6c1c8 {
            get {
                return ResourceManager.GetString("Trade_CS_Loading_daily_sessions_e6c1c8", resourceCulture);
            }
        }
        
        public static string Trade_CS_Loading_Manual_amounts_for_0_d9ac31 {
            get {
                return ResourceManager.GetString("Trade_CS_Loading_Manual_amounts_for_0_d9ac31", resourceCulture);
            }
        }
        
        public static string Trade_CS_Loading_market_5d26e3 {
            get {
                return ResourceManager.GetString("Trade_CS_Loading_market_5d26e3", resourceCulture);
            }
        }
        
        public static string Trade_CS_Management_0_recorded_action_s_1_broker_outcom_18a19e {
            get {
                return ResourceManager.GetString("Trade_CS_Management_0_recorded_action_s_1_broker_outcom_18a19e", resourceCulture);
            }
        }
        
        public static string Trade_CS_Management_status_latest_actions_details_remai_61f954 {
            get {
                return ResourceManager.GetString("Trade_CS_Management_status_latest_actions_details_remai_61f954", resourceCulture);
            }
        }
        
        public static string Trade_CS_Management_status_no_cancellation_amendment_li_2f40f8 {
            get {
                return ResourceManager.GetString("Trade_CS_Management_status_no_cancellation_amendment_li_2f40f8", resourceCulture);
            }
        }
        
        public static string Trade_CS_Manual_amount_storage_is_unavailable_in_this_s_42b012 {
            get {
                return ResourceManager.GetString("Trade_CS_Manual_amount_storage_is_unavailable_in_this_s_42b012", resourceCulture);
            }
        }
        
        public static string Trade_CS_Manual_review_c48a68 {
            get {
                return ResourceManager.GetString("Trade_CS_Manual_review_c48a68", resourceCulture);
            }
        }
        
        public static string Trade_CS_Market_analysis_failed_Refresh_the_view_before_844396 {
            get {
                return ResourceManager.GetString("Trade_CS_Market_analysis_failed_Refresh_the_view_before_844396", resourceCulture);
            }
        }
        
        public static string Trade_CS_Market_analysis_unavailable_0_cab412 {
            get {
                return ResourceManager.GetString("Trade_CS_Market_analysis_unavailable_0_cab412", resourceCulture);
            }
        }
        
        public static string Trade_CS_market_context_unavailable_e120f4 {
            get {
                return ResourceManager.GetString("Trade_CS_market_context_unavailable_e120f4", resourceCulture);
            }
        }
        
        public static string Trade_CS_market_eligible_candidates_3268b5 {
            get {
                return ResourceManager.GetString("Trade_CS_market_eligible_candidates_3268b5", resourceCulture);
            }
        }
        
        public static string Trade_CS_market_excluded_stocks_db9fb1 {
            get {
                return ResourceManager.GetString("Trade_CS_market_excluded_stocks_db9fb1", resourceCulture);
            }
        }
        
        public static string Trade_CS_Market_exclusions_and_observed_evidence_first__c4c40f {
            get {
                return ResourceManager.GetString("Trade_CS_Market_exclusions_and_observed_evidence_first__c4c40f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Market_gate_OutsideTradingHours_61af12 {
            get {
                return ResourceManager.GetString("Trade_CS_Market_gate_OutsideTradingHours_61af12", resourceCulture);
            }
        }
        
        public static string Trade_CS_MARKET_LEADER_c0d845 {
            get {
                return ResourceManager.GetString("Trade_CS_MARKET_LEADER_c0d845", resourceCulture);
            }
        }
        
        public static string Trade_CS_Market_observation_ages_Last_0_c6ea1d {
            get {
                return ResourceManager.GetString("Trade_CS_Market_observation_ages_Last_0_c6ea1d", resourceCulture);
            }
        }
        
        public static string Trade_CS_Market_observation_bd9dad {
            get {
                return ResourceManager.GetString("Trade_CS_Market_observation_bd9dad", resourceCulture);
            }
        }
        
        public static string Trade_CS_Market_ranking_numeric_relative_strength_desce_9c87c8 {
            get {
                return ResourceManager.GetString("Trade_CS_Market_ranking_numeric_relative_strength_desce_9c87c8", resourceCulture);
            }
        }
        
        public static string Trade_CS_Market_source_EUR_future_5040e2 {
            get {
                return ResourceManager.GetString("Trade_CS_Market_source_EUR_future_5040e2", resourceCulture);
            }
        }
        
        public static string Trade_CS_Markets_paused_while_this_view_is_hidden_867382 {
            get {
                return ResourceManager.GetString("Trade_CS_Markets_paused_while_this_view_is_hidden_867382", resourceCulture);
            }
        }
        
        public static string Trade_CS_Maximum_0_s_Session_1_suspension_2_An_unchange_7e44ef {
            get {
                return ResourceManager.GetString("Trade_CS_Maximum_0_s_Session_1_suspension_2_An_unchange_7e44ef", resourceCulture);
            }
        }
        
        public static string Trade_CS_meanBarIntervalSec_0_lastCompletedMinuteVolume_569464 {
            get {
                return ResourceManager.GetString("Trade_CS_meanBarIntervalSec_0_lastCompletedMinuteVolume_569464", resourceCulture);
            }
        }
        
        public static string Trade_CS_Measuring_13a40d {
            get {
                return ResourceManager.GetString("Trade_CS_Measuring_13a40d", resourceCulture);
            }
        }
        
        public static string Trade_CS_measuring_82396d {
            get {
                return ResourceManager.GetString("Trade_CS_measuring_82396d", resourceCulture);
            }
        }
        
        public static string Trade_CS_minimum_bd164f {
            get {
                return ResourceManager.GetString("Trade_CS_minimum_bd164f", resourceCulture);
            }
        }
        
        public static string Trade_CS_minute_volume_too_low_dcf2e3 {
            get {
                return ResourceManager.GetString("Trade_CS_minute_volume_too_low_dcf2e3", resourceCulture);
            }
        }
        
        public static string Trade_CS_n_a_50f013 {
            get {
                return ResourceManager.GetString("Trade_CS_n_a_50f013", resourceCulture);
            }
        }
        
        public static string Trade_CS_Name_709a23 {
            get {
                return ResourceManager.GetString("Trade_CS_Name_709a23", resourceCulture);
            }
        }
        
        public static string Trade_CS_New_entries_0_Pending_orders_1_Open_positions__8df331 {
            get {
                return ResourceManager.GetString("Trade_CS_New_entries_0_Pending_orders_1_Open_positions__8df331", resourceCulture);
            }
        }
        
        public static string Trade_CS_New_entry_decisions_must_become_available_afte_c56ff0 {
            get {
                return ResourceManager.GetString("Trade_CS_New_entry_decisions_must_become_available_afte_c56ff0", resourceCulture);
            }
        }
        
        public static string Trade_CS_new_relative_high_59dced {
            get {
                return ResourceManager.GetString("Trade_CS_new_relative_high_59dced", resourceCulture);
            }
        }
        
        public static string Trade_CS_new_relative_high_needed_075b63 {
            get {
                return ResourceManager.GetString("Trade_CS_new_relative_high_needed_075b63", resourceCulture);
            }
        }
        
        public static string Trade_CS_new_relative_low_87cf29 {
            get {
                return ResourceManager.GetString("Trade_CS_new_relative_low_87cf29", resourceCulture);
            }
        }
        
        public static string Trade_CS_new_relative_low_needed_96a83d {
            get {
                return ResourceManager.GetString("Trade_CS_new_relative_low_needed_96a83d", resourceCulture);
            }
        }
        
        public static string Trade_CS_new_trigger_needed_688218 {
            get {
                return ResourceManager.GetString("Trade_CS_new_trigger_needed_688218", resourceCulture);
            }
        }
        
        public static string Trade_CS_Next_due_0_HH_mm_ss_fff_UTC_bd71e6 {
            get {
                return ResourceManager.GetString("Trade_CS_Next_due_0_HH_mm_ss_fff_UTC_bd71e6", resourceCulture);
            }
        }
        
        public static string Trade_CS_Next_entry_boundary_committed_frame_index_0_de_610b8a {
            get {
                return ResourceManager.GetString("Trade_CS_Next_entry_boundary_committed_frame_index_0_de_610b8a", resourceCulture);
            }
        }
        
        public static string Trade_CS_Next_FTF_block_0_13_positive_volume_bars_a2b0eb {
            get {
                return ResourceManager.GetString("Trade_CS_Next_FTF_block_0_13_positive_volume_bars_a2b0eb", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_applied_reconstruction_Choose_assumptions_a_094c71 {
            get {
                return ResourceManager.GetString("Trade_CS_No_applied_reconstruction_Choose_assumptions_a_094c71", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_automatic_paper_mandate_f3fdba {
            get {
                return ResourceManager.GetString("Trade_CS_No_automatic_paper_mandate_f3fdba", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_AutoTrade_decision_in_this_event_6bee7e {
            get {
                return ResourceManager.GetString("Trade_CS_No_AutoTrade_decision_in_this_event_6bee7e", resourceCulture);
            }
        }
        
        public static string Trade_CS_no_available_daily_benchmark_79987c {
            get {
                return ResourceManager.GetString("Trade_CS_no_available_daily_benchmark_79987c", resourceCulture);
            }
        }
        
        public static string Trade_CS_no_broker_call_recorded_5959f3 {
            get {
                return ResourceManager.GetString("Trade_CS_no_broker_call_recorded_5959f3", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_checks_014812 {
            get {
                return ResourceManager.GetString("Trade_CS_No_checks_014812", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_committed_decision_is_available_c28041 {
            get {
                return ResourceManager.GetString("Trade_CS_No_committed_decision_is_available_c28041", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_current_estimate_Calculate_after_completing_03e188 {
            get {
                return ResourceManager.GetString("Trade_CS_No_current_estimate_Calculate_after_completing_03e188", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_daily_benchmark_d31bab {
            get {
                return ResourceManager.GetString("Trade_CS_No_daily_benchmark_d31bab", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_daily_sessions_returned_for_0_1_4e4d6b {
            get {
                return ResourceManager.GetString("Trade_CS_No_daily_sessions_returned_for_0_1_4e4d6b", resourceCulture);
            }
        }
        
        public static string Trade_CS_no_effective_relation_1ed2f7 {
            get {
                return ResourceManager.GetString("Trade_CS_no_effective_relation_1ed2f7", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_eligible_period_9f8b12 {
            get {
                return ResourceManager.GetString("Trade_CS_No_eligible_period_9f8b12", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_eligible_segment_Two_distinct_receipt_times_be2b1b {
            get {
                return ResourceManager.GetString("Trade_CS_No_eligible_segment_Two_distinct_receipt_times_be2b1b", resourceCulture);
            }
        }
        
        public static string Trade_CS_no_fd1286 {
            get {
                return ResourceManager.GetString("Trade_CS_no_fd1286", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_FTF_block_decision_in_this_event_98c30b {
            get {
                return ResourceManager.GetString("Trade_CS_No_FTF_block_decision_in_this_event_98c30b", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_further_snapshot_is_scheduled_7d8eb9 {
            get {
                return ResourceManager.GetString("Trade_CS_No_further_snapshot_is_scheduled_7d8eb9", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_instrument_matches_these_filters_7bdf4d {
            get {
                return ResourceManager.GetString("Trade_CS_No_instrument_matches_these_filters_7bdf4d", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_intention_selected_19b710 {
            get {
                return ResourceManager.GetString("Trade_CS_No_intention_selected_19b710", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_interruption_diagnosis_is_available_until_a_b76bfd {
            get {
                return ResourceManager.GetString("Trade_CS_No_interruption_diagnosis_is_available_until_a_b76bfd", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_matched_closes_in_this_selection_91a75d {
            get {
                return ResourceManager.GetString("Trade_CS_No_matched_closes_in_this_selection_91a75d", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_matching_portfolio_snapshot_is_available_Re_0e4c54 {
            get {
                return ResourceManager.GetString("Trade_CS_No_matching_portfolio_snapshot_is_available_Re_0e4c54", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_non_zero_position_is_present_in_the_current_fc73a9 {
            get {
                return ResourceManager.GetString("Trade_CS_No_non_zero_position_is_present_in_the_current_fc73a9", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_nonzero_positions_are_present_in_the_select_d45b9c {
            get {
                return ResourceManager.GetString("Trade_CS_No_nonzero_positions_are_present_in_the_select_d45b9c", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_observed_common_minutes_447638 {
            get {
                return ResourceManager.GetString("Trade_CS_No_observed_common_minutes_447638", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_order_rows_are_present_in_the_selected_ledg_3cd8d3 {
            get {
                return ResourceManager.GetString("Trade_CS_No_order_rows_are_present_in_the_selected_ledg_3cd8d3", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_prepared_entry_selected_71996b {
            get {
                return ResourceManager.GetString("Trade_CS_No_prepared_entry_selected_71996b", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_recent_volume_c7d213 {
            get {
                return ResourceManager.GetString("Trade_CS_No_recent_volume_c7d213", resourceCulture);
            }
        }
        
        public static string Trade_CS_no_recent_volume_c81fc0 {
            get {
                return ResourceManager.GetString("Trade_CS_no_recent_volume_c81fc0", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_recorded_amendment_risk_checks_5195eb {
            get {
                return ResourceManager.GetString("Trade_CS_No_recorded_amendment_risk_checks_5195eb", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_recorded_history_was_selected_Indicators_mu_643a2f {
            get {
                return ResourceManager.GetString("Trade_CS_No_recorded_history_was_selected_Indicators_mu_643a2f", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_results_b993b0 {
            get {
                return ResourceManager.GetString("Trade_CS_No_results_b993b0", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_saved_Manual_amounts_for_0_enter_and_save_t_d615e7 {
            get {
                return ResourceManager.GetString("Trade_CS_No_saved_Manual_amounts_for_0_enter_and_save_t_d615e7", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_stocks_configured_for_this_market_4bae3b {
            get {
                return ResourceManager.GetString("Trade_CS_No_stocks_configured_for_this_market_4bae3b", resourceCulture);
            }
        }
        
        public static string Trade_CS_No_usable_observations_cf1df2 {
            get {
                return ResourceManager.GetString("Trade_CS_No_usable_observations_cf1df2", resourceCulture);
            }
        }
        
        public static string Trade_CS_no_volume_b1e921 {
            get {
                return ResourceManager.GetString("Trade_CS_no_volume_b1e921", resourceCulture);
            }
        }
        
        public static string Trade_CS_Nominal_stop_risk_0_1_2_86d4a8 {
            get {
                return ResourceManager.GetString("Trade_CS_Nominal_stop_risk_0_1_2_86d4a8", resourceCulture);
            }
        }
        
        public static string Trade_CS_non_USD_stocks_f39058 {
            get {
                return ResourceManager.GetString("Trade_CS_non_USD_stocks_f39058", resourceCulture);
            }
        }
        
        public static string Trade_CS_None_6eef66 {
            get {
                return ResourceManager.GetString("Trade_CS_None_6eef66", resourceCulture);
            }
        }
        
        public static string Trade_CS_none_71f8e7 {
            get {
                return ResourceManager.GetString("Trade_CS_none_71f8e7", resourceCulture);
            }
        }
        
        public static string Trade_CS_not_configured_67f214 {
            get {
                return ResourceManager.GetString("Trade_CS_not_configured_67f214", resourceCulture);
            }
        }
        
        public static string Trade_CS_not_evaluated_4bb5e3 {
            get {
                return ResourceManager.GetString("Trade_CS_not_evaluated_4bb5e3", resourceCulture);
            }
        }
        
        public static string Trade_CS_not_evaluated_after_an_earlier_admissible_cand_75af7e {
            get {
                return ResourceManager.GetString("Trade_CS_not_evaluated_after_an_earlier_admissible_cand_75af7e", resourceCulture);
            }
        }
        
        public static string Trade_CS_not_observed_858b88 {
            get {
                return ResourceManager.GetString("Trade_CS_not_observed_858b88", resourceCulture);
            }
        }
        
        public static string Trade_CS_not_shortable_4f723e {
            get {
                return ResourceManager.GetString("Trade_CS_not_shortable_4f723e", resourceCulture);
            }
        }
        
        public static string Trade_CS_Notional_0_N2_Stop_risk_fees_1_N2_Account_gros_0dc711 {
            get {
                return ResourceManager.GetString("Trade_CS_Notional_0_N2_Stop_risk_fees_1_N2_Account_gros_0dc711", resourceCulture);
            }
        }
        
        public static string Trade_CS_Numeric_variant_observation_only_26c86e {
            get {
                return ResourceManager.GetString("Trade_CS_Numeric_variant_observation_only_26c86e", resourceCulture);
            }
        }
        
        public static string Trade_CS_O_08a914 {
            get {
                return ResourceManager.GetString("Trade_CS_O_08a914", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observation_0_Method_1_Decision_SHA_256_2_Sour_a9105f {
            get {
                return ResourceManager.GetString("Trade_CS_Observation_0_Method_1_Decision_SHA_256_2_Sour_a9105f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observation_cleanup_6a6778 {
            get {
                return ResourceManager.GetString("Trade_CS_Observation_cleanup_6a6778", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observation_error_0_New_entries_remain_blocked_ec99be {
            get {
                return ResourceManager.GetString("Trade_CS_Observation_error_0_New_entries_remain_blocked_ec99be", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observation_session_stopped_0_No_automatic_aut_f9d3fa {
            get {
                return ResourceManager.GetString("Trade_CS_Observation_session_stopped_0_No_automatic_aut_f9d3fa", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observe_both_strategies_against_one_account_wi_d40574 {
            get {
                return ResourceManager.GetString("Trade_CS_Observe_both_strategies_against_one_account_wi_d40574", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observe_stock_candidates_and_account_admission_acb20f {
            get {
                return ResourceManager.GetString("Trade_CS_Observe_stock_candidates_and_account_admission_acb20f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observed_0_HH_mm_ss_UTC_read_only_hover_a_valu_649335 {
            get {
                return ResourceManager.GetString("Trade_CS_Observed_0_HH_mm_ss_UTC_read_only_hover_a_valu_649335", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observed_2e159b {
            get {
                return ResourceManager.GetString("Trade_CS_Observed_2e159b", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observed_bracket_exposure_0_1_Preparation_chec_118bbb {
            get {
                return ResourceManager.GetString("Trade_CS_Observed_bracket_exposure_0_1_Preparation_chec_118bbb", resourceCulture);
            }
        }
        
        public static string Trade_CS_observed_contact_bar_0_yyyy_MM_dd_HH_mm_ss_UTC_d29958 {
            get {
                return ResourceManager.GetString("Trade_CS_observed_contact_bar_0_yyyy_MM_dd_HH_mm_ss_UTC_d29958", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observed_ledger_changed_Reconstruct_to_use_the_e7798a {
            get {
                return ResourceManager.GetString("Trade_CS_Observed_ledger_changed_Reconstruct_to_use_the_e7798a", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observed_protection_0_open_1_b992fe {
            get {
                return ResourceManager.GetString("Trade_CS_Observed_protection_0_open_1_b992fe", resourceCulture);
            }
        }
        
        public static string Trade_CS_observed_rows_0_1_direction_2_d8577a {
            get {
                return ResourceManager.GetString("Trade_CS_observed_rows_0_1_direction_2_d8577a", resourceCulture);
            }
        }
        
        public static string Trade_CS_Observed_strategy_0_session_1_decision_2_Sourc_0b82e3 {
            get {
                return ResourceManager.GetString("Trade_CS_Observed_strategy_0_session_1_decision_2_Sourc_0b82e3", resourceCulture);
            }
        }
        
        public static string Trade_CS_observed_structure_only_8a554d {
            get {
                return ResourceManager.GetString("Trade_CS_observed_structure_only_8a554d", resourceCulture);
            }
        }
        
        public static string Trade_CS_Open_0_previous_recorded_daily_close_1_2_bars__500952 {
            get {
                return ResourceManager.GetString("Trade_CS_Open_0_previous_recorded_daily_close_1_2_bars__500952", resourceCulture);
            }
        }
        
        public static string Trade_CS_Open_complete_account_performance_study_e638d3 {
            get {
                return ResourceManager.GetString("Trade_CS_Open_complete_account_performance_study_e638d3", resourceCulture);
            }
        }
        
        public static string Trade_CS_Open_exposure_0_1_exit_quantities_to_repair_6272b5 {
            get {
                return ResourceManager.GetString("Trade_CS_Open_exposure_0_1_exit_quantities_to_repair_6272b5", resourceCulture);
            }
        }
        
        public static string Trade_CS_Open_exposure_0_Active_exit_quantities_already_2491c3 {
            get {
                return ResourceManager.GetString("Trade_CS_Open_exposure_0_Active_exit_quantities_already_2491c3", resourceCulture);
            }
        }
        
        public static string Trade_CS_Open_prefix_9720ea {
            get {
                return ResourceManager.GetString("Trade_CS_Open_prefix_9720ea", resourceCulture);
            }
        }
        
        public static string Trade_CS_Open_strategy_observation_recording_0bd1e3 {
            get {
                return ResourceManager.GetString("Trade_CS_Open_strategy_observation_recording_0bd1e3", resourceCulture);
            }
        }
        
        public static string Trade_CS_Open_the_dashboard_in_a_window_first_b44d22 {
            get {
                return ResourceManager.GetString("Trade_CS_Open_the_dashboard_in_a_window_first_b44d22", resourceCulture);
            }
        }
        
        public static string Trade_CS_Open_the_dashboard_tab_and_wait_for_its_analys_0c9a86 {
            get {
                return ResourceManager.GetString("Trade_CS_Open_the_dashboard_tab_and_wait_for_its_analys_0c9a86", resourceCulture);
            }
        }
        
        public static string Trade_CS_Opening_dates_need_an_explicit_UTC_offset_446cda {
            get {
                return ResourceManager.GetString("Trade_CS_Opening_dates_need_an_explicit_UTC_offset_446cda", resourceCulture);
            }
        }
        
        public static string Trade_CS_Opening_inventory_cannot_be_null_c4f8a5 {
            get {
                return ResourceManager.GetString("Trade_CS_Opening_inventory_cannot_be_null_c4f8a5", resourceCulture);
            }
        }
        
        public static string Trade_CS_Operation_cancelled_05f945 {
            get {
                return ResourceManager.GetString("Trade_CS_Operation_cancelled_05f945", resourceCulture);
            }
        }
        
        public static string Trade_CS_Operation_cancelled_no_partial_result_publishe_2a6e69 {
            get {
                return ResourceManager.GetString("Trade_CS_Operation_cancelled_no_partial_result_publishe_2a6e69", resourceCulture);
            }
        }
        
        public static string Trade_CS_Operator_confirmed_PAPER_account_0_1_enabled_u_064fb1 {
            get {
                return ResourceManager.GetString("Trade_CS_Operator_confirmed_PAPER_account_0_1_enabled_u_064fb1", resourceCulture);
            }
        }
        
        public static string Trade_CS_Optional_inspect_the_old_WinForms_db_Local_db__4b37c2 {
            get {
                return ResourceManager.GetString("Trade_CS_Optional_inspect_the_old_WinForms_db_Local_db__4b37c2", resourceCulture);
            }
        }
        
        public static string Trade_CS_Order_notional_0_nominal_stop_risk_fees_1_acco_bfc2b4 {
            get {
                return ResourceManager.GetString("Trade_CS_Order_notional_0_nominal_stop_risk_fees_1_acco_bfc2b4", resourceCulture);
            }
        }
        
        public static string Trade_CS_Orders_0_Portfolio_1_Connection_2_Input_3_102fc5 {
            get {
                return ResourceManager.GetString("Trade_CS_Orders_0_Portfolio_1_Connection_2_Input_3_102fc5", resourceCulture);
            }
        }
        
        public static string Trade_CS_other_market_regime_a8b75e {
            get {
                return ResourceManager.GetString("Trade_CS_other_market_regime_a8b75e", resourceCulture);
            }
        }
        
        public static string Trade_CS_outside_entry_hours_5dd403 {
            get {
                return ResourceManager.GetString("Trade_CS_outside_entry_hours_5dd403", resourceCulture);
            }
        }
        
        public static string Trade_CS_Owned_account_capture_automatic_entries_paused_865bfc {
            get {
                return ResourceManager.GetString("Trade_CS_Owned_account_capture_automatic_entries_paused_865bfc", resourceCulture);
            }
        }
        
        public static string Trade_CS_Paper_mandate_stopped_0_No_automatic_authority_091fde {
            get {
                return ResourceManager.GetString("Trade_CS_Paper_mandate_stopped_0_No_automatic_authority_091fde", resourceCulture);
            }
        }
        
        public static string Trade_CS_Paper_ticket_could_not_be_opened_No_order_was__5ed9e0 {
            get {
                return ResourceManager.GetString("Trade_CS_Paper_ticket_could_not_be_opened_No_order_was__5ed9e0", resourceCulture);
            }
        }
    }
}
