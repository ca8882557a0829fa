namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Trade_Readout_Paper_activation_recorded_Current_authority_l_17837541 {
            get {
                return ResourceManager.GetString("Trade_Readout_Paper_activation_recorded_Current_authority_l_17837541", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Partially_filled_bd89d7ef {
            get {
                return ResourceManager.GetString("Trade_Readout_Partially_filled_bd89d7ef", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Portfolio_0_orders_1_captured_2_executions_3__557769a7 {
            get {
                return ResourceManager.GetString("Trade_Readout_Portfolio_0_orders_1_captured_2_executions_3__557769a7", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Prepared_0_closed_1_unverified_2_1af1094f {
            get {
                return ResourceManager.GetString("Trade_Readout_Prepared_0_closed_1_unverified_2_1af1094f", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Prepared_0_Review_the_exact_bracket_in_the_or_40d252a8 {
            get {
                return ResourceManager.GetString("Trade_Readout_Prepared_0_Review_the_exact_bracket_in_the_or_40d252a8", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Preparing_the_complete_AutoTrade_candidate_an_6562506c {
            get {
                return ResourceManager.GetString("Trade_Readout_Preparing_the_complete_AutoTrade_candidate_an_6562506c", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Preparing_the_complete_decision_export_ce884d8f {
            get {
                return ResourceManager.GetString("Trade_Readout_Preparing_the_complete_decision_export_ce884d8f", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Previous_session_0_yyyy_MM_dd_1_2_today_3_4_cd4b4c1d {
            get {
                return ResourceManager.GetString("Trade_Readout_Previous_session_0_yyyy_MM_dd_1_2_today_3_4_cd4b4c1d", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Projected_bracket_0_open_entry_basis_1_stop_2_ec100ab9 {
            get {
                return ResourceManager.GetString("Trade_Readout_Projected_bracket_0_open_entry_basis_1_stop_2_ec100ab9", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Reconstructing_every_event_and_checking_all_r_a1f4099f {
            get {
                return ResourceManager.GetString("Trade_Readout_Reconstructing_every_event_and_checking_all_r_a1f4099f", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Recorded_calculation_only_A_passed_check_does_072359e3 {
            get {
                return ResourceManager.GetString("Trade_Readout_Recorded_calculation_only_A_passed_check_does_072359e3", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Recorded_history_is_loading_New_proposals_rem_9ecc20da {
            get {
                return ResourceManager.GetString("Trade_Readout_Recorded_history_is_loading_New_proposals_rem_9ecc20da", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Save_workspace_dashboard_87b86913 {
            get {
                return ResourceManager.GetString("Trade_Readout_Save_workspace_dashboard_87b86913", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Setups_no_trigger_c6584ebe {
            get {
                return ResourceManager.GetString("Trade_Readout_Setups_no_trigger_c6584ebe", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Showing_50_current_brackets_the_recorded_chec_2c1e1ceb {
            get {
                return ResourceManager.GetString("Trade_Readout_Showing_50_current_brackets_the_recorded_chec_2c1e1ceb", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Spread_unavailable_bid_ask_missing_or_crossed_a0f5ca6e {
            get {
                return ResourceManager.GetString("Trade_Readout_Spread_unavailable_bid_ask_missing_or_crossed_a0f5ca6e", resourceCulture);
            }
        }
        
        public static string Trade_Readout_SQLite_observation_a85dd1c6 {
            get {
                return ResourceManager.GetString("Trade_Readout_SQLite_observation_a85dd1c6", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Stale_quote_93e3ad0e {
            get {
                return ResourceManager.GetString("Trade_Readout_Stale_quote_93e3ad0e", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Startup_did_not_finish_ce1aef14 {
            get {
                return ResourceManager.GetString("Trade_Readout_Startup_did_not_finish_ce1aef14", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Status_0_observed_1_u_anchor_2_benchmark_3_483ee73d {
            get {
                return ResourceManager.GetString("Trade_Readout_Status_0_observed_1_u_anchor_2_benchmark_3_483ee73d", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Stop_only_no_target_recreated_7352c8e1 {
            get {
                return ResourceManager.GetString("Trade_Readout_Stop_only_no_target_recreated_7352c8e1", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Strategy_profile_dac28d03 {
            get {
                return ResourceManager.GetString("Trade_Readout_Strategy_profile_dac28d03", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Strategy_profile_library_fd2559be {
            get {
                return ResourceManager.GetString("Trade_Readout_Strategy_profile_library_fd2559be", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Suspension_status_not_supplied_by_IB_this_is__8838ec83 {
            get {
                return ResourceManager.GetString("Trade_Readout_Suspension_status_not_supplied_by_IB_this_is__8838ec83", resourceCulture);
            }
        }
        
        public static string Trade_Readout_The_bound_account_order_snapshots_are_not_com_9bb29643 {
            get {
                return ResourceManager.GetString("Trade_Readout_The_bound_account_order_snapshots_are_not_com_9bb29643", resourceCulture);
            }
        }
        
        public static string Trade_Readout_The_bound_broker_connection_or_account_is_no__f67a0533 {
            get {
                return ResourceManager.GetString("Trade_Readout_The_bound_broker_connection_or_account_is_no__f67a0533", resourceCulture);
            }
        }
        
        public static string Trade_Readout_The_complete_AutoTrade_candidate_and_group_ev_75670cae {
            get {
                return ResourceManager.GetString("Trade_Readout_The_complete_AutoTrade_candidate_and_group_ev_75670cae", resourceCulture);
            }
        }
        
        public static string Trade_Readout_The_complete_decision_export_was_published_04bcf033 {
            get {
                return ResourceManager.GetString("Trade_Readout_The_complete_decision_export_was_published_04bcf033", resourceCulture);
            }
        }
        
        public static string Trade_Readout_The_complete_recorded_prefix_was_verified_and_832f9e45 {
            get {
                return ResourceManager.GetString("Trade_Readout_The_complete_recorded_prefix_was_verified_and_832f9e45", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Trading_suspended_general_halt_02a67059 {
            get {
                return ResourceManager.GetString("Trade_Readout_Trading_suspended_general_halt_02a67059", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Trading_suspended_volatility_interruption_3fb33966 {
            get {
                return ResourceManager.GetString("Trade_Readout_Trading_suspended_volatility_interruption_3fb33966", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Unnamed_strategy_9808b0c7 {
            get {
                return ResourceManager.GetString("Trade_Readout_Unnamed_strategy_9808b0c7", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Verified_0_N0_events_and_1_N0_decision_events_f1c48100 {
            get {
                return ResourceManager.GetString("Trade_Readout_Verified_0_N0_events_and_1_N0_decision_events_f1c48100", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Waiting_for_market_observations_23f0344d {
            get {
                return ResourceManager.GetString("Trade_Readout_Waiting_for_market_observations_23f0344d", resourceCulture);
            }
        }
        
        public static string Trade_Readout_Workspace_dashboard_Saving_replaces_only_its__b61f45ed {
            get {
                return ResourceManager.GetString("Trade_Readout_Workspace_dashboard_Saving_replaces_only_its__b61f45ed", resourceCulture);
            }
        }
        
        public static string Trade_Realized_curve_7af693 {
            get {
                return ResourceManager.GetString("Trade_Realized_curve_7af693", resourceCulture);
            }
        }
        
        public static string Trade_Realized_net_23f1fe {
            get {
                return ResourceManager.GetString("Trade_Realized_net_23f1fe", resourceCulture);
            }
        }
        
        public static string Trade_Realized_P_L_2a8946 {
            get {
                return ResourceManager.GetString("Trade_Realized_P_L_2a8946", resourceCulture);
            }
        }
        
        public static string Trade_Realized_results_ef0631 {
            get {
                return ResourceManager.GetString("Trade_Realized_results_ef0631", resourceCulture);
            }
        }
        
        public static string Trade_Recent_observations_349c7c {
            get {
                return ResourceManager.GetString("Trade_Recent_observations_349c7c", resourceCulture);
            }
        }
        
        public static string Trade_Reconcile_amendment_45c1f2 {
            get {
                return ResourceManager.GetString("Trade_Reconcile_amendment_45c1f2", resourceCulture);
            }
        }
        
        public static string Trade_Reconcile_cancellation_c876d3 {
            get {
                return ResourceManager.GetString("Trade_Reconcile_cancellation_c876d3", resourceCulture);
            }
        }
        
        public static string Trade_Reconcile_liquidation_1e9fb3 {
            get {
                return ResourceManager.GetString("Trade_Reconcile_liquidation_1e9fb3", resourceCulture);
            }
        }
        
        public static string Trade_Reconcile_now_5f3dfb {
            get {
                return ResourceManager.GetString("Trade_Reconcile_now_5f3dfb", resourceCulture);
            }
        }
        
        public static string Trade_Reconcile_protection_d64065 {
            get {
                return ResourceManager.GetString("Trade_Reconcile_protection_d64065", resourceCulture);
            }
        }
        
        public static string Trade_Reconcile_selected_intention_7c3957 {
            get {
                return ResourceManager.GetString("Trade_Reconcile_selected_intention_7c3957", resourceCulture);
            }
        }
        
        public static string Trade_Reconciliation_journal_b68bc1 {
            get {
                return ResourceManager.GetString("Trade_Reconciliation_journal_b68bc1", resourceCulture);
            }
        }
        
        public static string Trade_Reconstruct_captured_history_d3ac71 {
            get {
                return ResourceManager.GetString("Trade_Reconstruct_captured_history_d3ac71", resourceCulture);
            }
        }
        
        public static string Trade_Reconstruct_to_read_the_captured_journal_prefix_in_0f961f {
            get {
                return ResourceManager.GetString("Trade_Reconstruct_to_read_the_captured_journal_prefix_in_0f961f", resourceCulture);
            }
        }
        
        public static string Trade_Reconstruct_trades_6b587d {
            get {
                return ResourceManager.GetString("Trade_Reconstruct_trades_6b587d", resourceCulture);
            }
        }
        
        public static string Trade_Reconstruction_sources_and_diagnostics_4be2e4 {
            get {
                return ResourceManager.GetString("Trade_Reconstruction_sources_and_diagnostics_4be2e4", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_account_budget_checks_including_refusals__fa338f {
            get {
                return ResourceManager.GetString("Trade_Recorded_account_budget_checks_including_refusals__fa338f", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_account_equity_e1f02d {
            get {
                return ResourceManager.GetString("Trade_Recorded_account_equity_e1f02d", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_entry_checks_at_preparation_and_before_tr_d2b990 {
            get {
                return ResourceManager.GetString("Trade_Recorded_entry_checks_at_preparation_and_before_tr_d2b990", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_equity_history_829d1b {
            get {
                return ResourceManager.GetString("Trade_Recorded_equity_history_829d1b", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_history_from_UTC_day_8e2b70 {
            get {
                return ResourceManager.GetString("Trade_Recorded_history_from_UTC_day_8e2b70", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_mandates_and_outcomes_Replay_never_restor_d43ce6 {
            get {
                return ResourceManager.GetString("Trade_Recorded_mandates_and_outcomes_Replay_never_restor_d43ce6", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_proposal_account_checks_b55471 {
            get {
                return ResourceManager.GetString("Trade_Recorded_proposal_account_checks_b55471", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_receipt_times_approximate_valuation_times_00b1be {
            get {
                return ResourceManager.GetString("Trade_Recorded_receipt_times_approximate_valuation_times_00b1be", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_sessions_b29e06 {
            get {
                return ResourceManager.GetString("Trade_Recorded_sessions_b29e06", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_signals_and_account_risk_decisions_Review_19f309 {
            get {
                return ResourceManager.GetString("Trade_Recorded_signals_and_account_risk_decisions_Review_19f309", resourceCulture);
            }
        }
        
        public static string Trade_Recorded_source_benchmark_Base100_percentage_point_0142b0 {
            get {
                return ResourceManager.GetString("Trade_Recorded_source_benchmark_Base100_percentage_point_0142b0", resourceCulture);
            }
        }
        
        public static string Trade_Refresh_complete_Orders_and_Portfolio_snapshots_af_178f6b {
            get {
                return ResourceManager.GetString("Trade_Refresh_complete_Orders_and_Portfolio_snapshots_af_178f6b", resourceCulture);
            }
        }
        
        public static string Trade_Refresh_orders_from_IB_7207d1 {
            get {
                return ResourceManager.GetString("Trade_Refresh_orders_from_IB_7207d1", resourceCulture);
            }
        }
        
        public static string Trade_Refresh_recordings_9440d2 {
            get {
                return ResourceManager.GetString("Trade_Refresh_recordings_9440d2", resourceCulture);
            }
        }
        
        public static string Trade_Relative_pp_304619 {
            get {
                return ResourceManager.GetString("Trade_Relative_pp_304619", resourceCulture);
            }
        }
        
        public static string Trade_Reload_amendments_3c450e {
            get {
                return ResourceManager.GetString("Trade_Reload_amendments_3c450e", resourceCulture);
            }
        }
        
        public static string Trade_Reload_cancellations_a306c7 {
            get {
                return ResourceManager.GetString("Trade_Reload_cancellations_a306c7", resourceCulture);
            }
        }
        
        public static string Trade_Reload_intentions_4373e0 {
            get {
                return ResourceManager.GetString("Trade_Reload_intentions_4373e0", resourceCulture);
            }
        }
        
        public static string Trade_Reload_liquidations_ae05be {
            get {
                return ResourceManager.GetString("Trade_Reload_liquidations_ae05be", resourceCulture);
            }
        }
        
        public static string Trade_Reload_list_437db4 {
            get {
                return ResourceManager.GetString("Trade_Reload_list_437db4", resourceCulture);
            }
        }
        
        public static string Trade_Reload_protections_685490 {
            get {
                return ResourceManager.GetString("Trade_Reload_protections_685490", resourceCulture);
            }
        }
        
        public static string Trade_Reload_workspace_instruments_d69b40 {
            get {
                return ResourceManager.GetString("Trade_Reload_workspace_instruments_d69b40", resourceCulture);
            }
        }
        
        public static string Trade_Remaining_FIFO_inventory_at_the_report_observation_bfc756 {
            get {
                return ResourceManager.GetString("Trade_Remaining_FIFO_inventory_at_the_report_observation_bfc756", resourceCulture);
            }
        }
        
        public static string Trade_Remaining_inventory_3e13e5 {
            get {
                return ResourceManager.GetString("Trade_Remaining_inventory_3e13e5", resourceCulture);
            }
        }
        
        public static string Trade_Remove_selected_flow_5664d8 {
            get {
                return ResourceManager.GetString("Trade_Remove_selected_flow_5664d8", resourceCulture);
            }
        }
        
        public static string Trade_Replacement_protection_command_history_ObservedPro_6e6e0f {
            get {
                return ResourceManager.GetString("Trade_Replacement_protection_command_history_ObservedPro_6e6e0f", resourceCulture);
            }
        }
        
        public static string Trade_Reported_status_9a79cb {
            get {
                return ResourceManager.GetString("Trade_Reported_status_9a79cb", resourceCulture);
            }
        }
        
        public static string Trade_Reported_statuses_and_executions_are_separate_obse_d0e21e {
            get {
                return ResourceManager.GetString("Trade_Reported_statuses_and_executions_are_separate_obse_d0e21e", resourceCulture);
            }
        }
        
        public static string Trade_Request_selected_amendment_from_IB_282d14 {
            get {
                return ResourceManager.GetString("Trade_Request_selected_amendment_from_IB_282d14", resourceCulture);
            }
        }
        
        public static string Trade_Request_selected_cancellation_from_IB_ffe2cc {
            get {
                return ResourceManager.GetString("Trade_Request_selected_cancellation_from_IB_ffe2cc", resourceCulture);
            }
        }
        
        public static string Trade_Requested_c26bf6 {
            get {
                return ResourceManager.GetString("Trade_Requested_c26bf6", resourceCulture);
            }
        }
        
        public static string Trade_Requested_market_exits_observed_executions_and_rem_27e6d7 {
            get {
                return ResourceManager.GetString("Trade_Requested_market_exits_observed_executions_and_rem_27e6d7", resourceCulture);
            }
        }
        
        public static string Trade_Resolved_instrument_a36e79 {
            get {
                return ResourceManager.GetString("Trade_Resolved_instrument_a36e79", resourceCulture);
            }
        }
        
        public static string Trade_Restore_a_stop_for_the_full_remaining_exposure_of__bc1b3c {
            get {
                return ResourceManager.GetString("Trade_Restore_a_stop_for_the_full_remaining_exposure_of__bc1b3c", resourceCulture);
            }
        }
        
        public static string Trade_Restore_protection_2ccde2 {
            get {
                return ResourceManager.GetString("Trade_Restore_protection_2ccde2", resourceCulture);
            }
        }
        
        public static string Trade_Results_dashboard_fbe3eb {
            get {
                return ResourceManager.GetString("Trade_Results_dashboard_fbe3eb", resourceCulture);
            }
        }
        
        public static string Trade_Review_amendment_of_selected_exit_e912ac {
            get {
                return ResourceManager.GetString("Trade_Review_amendment_of_selected_exit_e912ac", resourceCulture);
            }
        }
        
        public static string Trade_Review_cancellation_of_selected_exit_f5d278 {
            get {
                return ResourceManager.GetString("Trade_Review_cancellation_of_selected_exit_f5d278", resourceCulture);
            }
        }
        
        public static string Trade_Right_click_for_window_options_drag_the_empty_tool_b38f78 {
            get {
                return ResourceManager.GetString("Trade_Right_click_for_window_options_drag_the_empty_tool_b38f78", resourceCulture);
            }
        }
        
        public static string Trade_Right_click_to_choose_a_Dashboard_view_hide_the_wi_96b598 {
            get {
                return ResourceManager.GetString("Trade_Right_click_to_choose_a_Dashboard_view_hide_the_wi_96b598", resourceCulture);
            }
        }
        
        public static string Trade_Risk_currency_no_inferred_FX_11f305 {
            get {
                return ResourceManager.GetString("Trade_Risk_currency_no_inferred_FX_11f305", resourceCulture);
            }
        }
        
        public static string Trade_Risk_details_573782 {
            get {
                return ResourceManager.GetString("Trade_Risk_details_573782", resourceCulture);
            }
        }
        
        public static string Trade_Risk_limits_for_the_new_entry_9fa325 {
            get {
                return ResourceManager.GetString("Trade_Risk_limits_for_the_new_entry_9fa325", resourceCulture);
            }
        }
        
        public static string Trade_Risk_limits_for_this_prepared_intention_683d6d {
            get {
                return ResourceManager.GetString("Trade_Risk_limits_for_this_prepared_intention_683d6d", resourceCulture);
            }
        }
        
        public static string Trade_Risk_quote_age_seconds_f1ca8d {
            get {
                return ResourceManager.GetString("Trade_Risk_quote_age_seconds_f1ca8d", resourceCulture);
            }
        }
        
        public static string Trade_Save_amounts_for_account_453044 {
            get {
                return ResourceManager.GetString("Trade_Save_amounts_for_account_453044", resourceCulture);
            }
        }
        
        public static string Trade_Save_benchmark_41357a {
            get {
                return ResourceManager.GetString("Trade_Save_benchmark_41357a", resourceCulture);
            }
        }
        
        public static string Trade_Save_intraday_benchmark_ca13f7 {
            get {
                return ResourceManager.GetString("Trade_Save_intraday_benchmark_ca13f7", resourceCulture);
            }
        }
        
        public static string Trade_Save_model_9135c6 {
            get {
                return ResourceManager.GetString("Trade_Save_model_9135c6", resourceCulture);
            }
        }
        
        public static string Trade_Save_new_1ec614 {
            get {
                return ResourceManager.GetString("Trade_Save_new_1ec614", resourceCulture);
            }
        }
        
        public static string Trade_Save_override_564091 {
            get {
                return ResourceManager.GetString("Trade_Save_override_564091", resourceCulture);
            }
        }
        
        public static string Trade_Saved_strategy_settings_d4de19 {
            get {
                return ResourceManager.GetString("Trade_Saved_strategy_settings_d4de19", resourceCulture);
            }
        }
        
        public static string Trade_Screening_filters_5377ca {
            get {
                return ResourceManager.GetString("Trade_Screening_filters_5377ca", resourceCulture);
            }
        }
        
        public static string Trade_Search_bce064 {
            get {
                return ResourceManager.GetString("Trade_Search_bce064", resourceCulture);
            }
        }
        
        public static string Trade_Sector_heatmaps_c10458 {
            get {
                return ResourceManager.GetString("Trade_Sector_heatmaps_c10458", resourceCulture);
            }
        }
        
        public static string Trade_Seen_total_3943c9 {
            get {
                return ResourceManager.GetString("Trade_Seen_total_3943c9", resourceCulture);
            }
        }
        
        public static string Trade_Select_a_bracket_to_inspect_its_remaining_exposure_4eca6c {
            get {
                return ResourceManager.GetString("Trade_Select_a_bracket_to_inspect_its_remaining_exposure_4eca6c", resourceCulture);
            }
        }
        
        public static string Trade_Select_a_candidate_or_excluded_stock_to_inspect_it_a40023 {
            get {
                return ResourceManager.GetString("Trade_Select_a_candidate_or_excluded_stock_to_inspect_it_a40023", resourceCulture);
            }
        }
        
        public static string Trade_Select_a_connected_account_to_load_or_save_its_Man_f7497a {
            get {
                return ResourceManager.GetString("Trade_Select_a_connected_account_to_load_or_save_its_Man_f7497a", resourceCulture);
            }
        }
        
        public static string Trade_Select_a_current_observed_root_entry_7f9979 {
            get {
                return ResourceManager.GetString("Trade_Select_a_current_observed_root_entry_7f9979", resourceCulture);
            }
        }
        
        public static string Trade_Select_a_position_for_its_contract_source_and_valu_d89638 {
            get {
                return ResourceManager.GetString("Trade_Select_a_position_for_its_contract_source_and_valu_d89638", resourceCulture);
            }
        }
        
        public static string Trade_Select_a_prepared_or_recorded_amendment_c86af2 {
            get {
                return ResourceManager.GetString("Trade_Select_a_prepared_or_recorded_amendment_c86af2", resourceCulture);
            }
        }
        
        public static string Trade_Select_a_prepared_or_recorded_cancellation_7ebc3d {
            get {
                return ResourceManager.GetString("Trade_Select_a_prepared_or_recorded_cancellation_7ebc3d", resourceCulture);
            }
        }
        
        public static string Trade_Select_a_prepared_or_recorded_liquidation_832951 {
            get {
                return ResourceManager.GetString("Trade_Select_a_prepared_or_recorded_liquidation_832951", resourceCulture);
            }
        }
        
        public static string Trade_Select_a_prepared_or_recorded_replacement_protecti_c2713f {
            get {
                return ResourceManager.GetString("Trade_Select_a_prepared_or_recorded_replacement_protecti_c2713f", resourceCulture);
            }
        }
        
        public static string Trade_Select_a_transmitted_bracket_to_inspect_its_exit_q_2f3bee {
            get {
                return ResourceManager.GetString("Trade_Select_a_transmitted_bracket_to_inspect_its_exit_q_2f3bee", resourceCulture);
            }
        }
        
        public static string Trade_Select_all_listed_stocks_4129af {
            get {
                return ResourceManager.GetString("Trade_Select_all_listed_stocks_4129af", resourceCulture);
            }
        }
        
        public static string Trade_Select_an_instrument_in_Markets_6b6c27 {
            get {
                return ResourceManager.GetString("Trade_Select_an_instrument_in_Markets_6b6c27", resourceCulture);
            }
        }
        
        public static string Trade_Select_an_instrument_to_inspect_its_intraday_bench_bafcdb {
            get {
                return ResourceManager.GetString("Trade_Select_an_instrument_to_inspect_its_intraday_bench_bafcdb", resourceCulture);
            }
        }
        
        public static string Trade_Select_an_instrument_to_inspect_the_session_and_ca_d0eae7 {
            get {
                return ResourceManager.GetString("Trade_Select_an_instrument_to_inspect_the_session_and_ca_d0eae7", resourceCulture);
            }
        }
        
        public static string Trade_Select_an_order_to_inspect_its_IDs_and_reconciliat_36ef80 {
            get {
                return ResourceManager.GetString("Trade_Select_an_order_to_inspect_its_IDs_and_reconciliat_36ef80", resourceCulture);
            }
        }
        
        public static string Trade_Select_the_linked_target_for_amendment_or_cancella_acce86 {
            get {
                return ResourceManager.GetString("Trade_Select_the_linked_target_for_amendment_or_cancella_acce86", resourceCulture);
            }
        }
        
        public static string Trade_Selected_candidate_captured_evidence_4b7048 {
            get {
                return ResourceManager.GetString("Trade_Selected_candidate_captured_evidence_4b7048", resourceCulture);
            }
        }
        
        public static string Trade_Selected_stock_criteria_and_captured_evidence_14d8c7 {
            get {
                return ResourceManager.GetString("Trade_Selected_stock_criteria_and_captured_evidence_14d8c7", resourceCulture);
            }
        }
        
        public static string Trade_SELL_264137 {
            get {
                return ResourceManager.GetString("Trade_SELL_264137", resourceCulture);
            }
        }
        
        public static string Trade_Send_selected_bracket_to_IB_35f3b1 {
            get {
                return ResourceManager.GetString("Trade_Send_selected_bracket_to_IB_35f3b1", resourceCulture);
            }
        }
        
        public static string Trade_Send_selected_market_exit_to_IB_b4886c {
            get {
                return ResourceManager.GetString("Trade_Send_selected_market_exit_to_IB_b4886c", resourceCulture);
            }
        }
        
        public static string Trade_Send_selected_protection_to_IB_87fd2e {
            get {
                return ResourceManager.GetString("Trade_Send_selected_protection_to_IB_87fd2e", resourceCulture);
            }
        }
        
        public static string Trade_Separate_controls_this_strategy_switch_does_not_en_43daf1 {
            get {
                return ResourceManager.GetString("Trade_Separate_controls_this_strategy_switch_does_not_en_43daf1", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_1_visible_instruments_have_a_live_last_pric_fdab4cef {
            get {
                return ResourceManager.GetString("Trade_Service_0_1_visible_instruments_have_a_live_last_pric_fdab4cef", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_bid_ask_quote_is_older_than_the_configured__9d7b1e62 {
            get {
                return ResourceManager.GetString("Trade_Service_0_bid_ask_quote_is_older_than_the_configured__9d7b1e62", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_current_live_reference_quote_required_4bd5bea5 {
            get {
                return ResourceManager.GetString("Trade_Service_0_current_live_reference_quote_required_4bd5bea5", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_executable_bid_ask_or_displayed_sizes_are_i_50e993f0 {
            get {
                return ResourceManager.GetString("Trade_Service_0_executable_bid_ask_or_displayed_sizes_are_i_50e993f0", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_live_reference_quote_required_f203fb0c {
            get {
                return ResourceManager.GetString("Trade_Service_0_live_reference_quote_required_f203fb0c", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_no_quote_has_been_observed_for_the_active_s_db2481f6 {
            get {
                return ResourceManager.GetString("Trade_Service_0_no_quote_has_been_observed_for_the_active_s_db2481f6", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_quote_components_are_missing_future_dated_o_500a77e1 {
            get {
                return ResourceManager.GetString("Trade_Service_0_quote_components_are_missing_future_dated_o_500a77e1", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_quote_feed_state_is_1_not_Live_b8a6a7fa {
            get {
                return ResourceManager.GetString("Trade_Service_0_quote_feed_state_is_1_not_Live_b8a6a7fa", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_reference_session_1_no_market_signal_287fa687 {
            get {
                return ResourceManager.GetString("Trade_Service_0_reference_session_1_no_market_signal_287fa687", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_reference_trading_session_closed_or_calenda_0e85a52b {
            get {
                return ResourceManager.GetString("Trade_Service_0_reference_trading_session_closed_or_calenda_0e85a52b", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_session_1_signal_2_3_4dbaa023 {
            get {
                return ResourceManager.GetString("Trade_Service_0_session_1_signal_2_3_4dbaa023", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_the_quote_subscription_is_no_longer_active_f4704104 {
            get {
                return ResourceManager.GetString("Trade_Service_0_the_quote_subscription_is_no_longer_active_f4704104", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_the_runtime_feed_marked_the_quote_stale_15ad0774 {
            get {
                return ResourceManager.GetString("Trade_Service_0_the_runtime_feed_marked_the_quote_stale_15ad0774", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_trading_halt_state_is_1_7c67c5f3 {
            get {
                return ResourceManager.GetString("Trade_Service_0_trading_halt_state_is_1_7c67c5f3", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_trading_suspended_19d3280d {
            get {
                return ResourceManager.GetString("Trade_Service_0_trading_suspended_19d3280d", resourceCulture);
            }
        }
        
        public static string Trade_Service_0_vs_1_2_yyyy_MM_dd_3_HH_mm_Europe_Paris_4_co_da3e8451 {
            get {
                return ResourceManager.GetString("Trade_Service_0_vs_1_2_yyyy_MM_dd_3_HH_mm_Europe_Paris_4_co_da3e8451", resourceCulture);
            }
        }
    }
}
