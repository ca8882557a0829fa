#pragma warning disable 1591

namespace DorneRa.Desktop.Localization {
    public partial class Strings {

        public static string Trade_Service_The_fresh_signed_account_position_does_not_ma_a2a92500 {
            get {
                return ResourceManager.GetString("Trade_Service_The_fresh_signed_account_position_does_not_ma_a2a92500", resourceCulture);
            }
        }

        public static string Trade_Service_The_FTF_decision_does_not_contain_an_entry_si_48941325 {
            get {
                return ResourceManager.GetString("Trade_Service_The_FTF_decision_does_not_contain_an_entry_si_48941325", resourceCulture);
            }
        }

        public static string Trade_Service_The_observation_ended_its_committed_prefix_ca_e335bba6 {
            get {
                return ResourceManager.GetString("Trade_Service_The_observation_ended_its_committed_prefix_ca_e335bba6", resourceCulture);
            }
        }

        public static string Trade_Service_The_observation_is_active_and_new_proposals_a_abe92b51 {
            get {
                return ResourceManager.GetString("Trade_Service_The_observation_is_active_and_new_proposals_a_abe92b51", resourceCulture);
            }
        }

        public static string Trade_Service_The_observation_is_active_and_the_bounded_aut_48b6c389 {
            get {
                return ResourceManager.GetString("Trade_Service_The_observation_is_active_and_the_bounded_aut_48b6c389", resourceCulture);
            }
        }

        public static string Trade_Service_The_observation_is_warmed_and_bound_to_its_ac_44929b91 {
            get {
                return ResourceManager.GetString("Trade_Service_The_observation_is_warmed_and_bound_to_its_ac_44929b91", resourceCulture);
            }
        }

        public static string Trade_Service_The_observation_stopped_with_an_error_inspect_782d4db9 {
            get {
                return ResourceManager.GetString("Trade_Service_The_observation_stopped_with_an_error_inspect_782d4db9", resourceCulture);
            }
        }

        public static string Trade_Service_The_observed_bracket_does_not_match_its_accou_d10a1448 {
            get {
                return ResourceManager.GetString("Trade_Service_The_observed_bracket_does_not_match_its_accou_d10a1448", resourceCulture);
            }
        }

        public static string Trade_Service_The_observed_bracket_or_risk_report_differs_f_85f48027 {
            get {
                return ResourceManager.GetString("Trade_Service_The_observed_bracket_or_risk_report_differs_f_85f48027", resourceCulture);
            }
        }

        public static string Trade_Service_The_observed_order_does_not_have_the_prepared_17fbdd88 {
            get {
                return ResourceManager.GetString("Trade_Service_The_observed_order_does_not_have_the_prepared_17fbdd88", resourceCulture);
            }
        }

        public static string Trade_Service_The_observed_session_is_disconnected_has_a_di_0d4096ba {
            get {
                return ResourceManager.GetString("Trade_Service_The_observed_session_is_disconnected_has_a_di_0d4096ba", resourceCulture);
            }
        }

        public static string Trade_Service_The_observed_signal_belongs_to_another_broker_070f66d5 {
            get {
                return ResourceManager.GetString("Trade_Service_The_observed_signal_belongs_to_another_broker_070f66d5", resourceCulture);
            }
        }

        public static string Trade_Service_The_observed_signal_is_expired_or_future_date_d1dff901 {
            get {
                return ResourceManager.GetString("Trade_Service_The_observed_signal_is_expired_or_future_date_d1dff901", resourceCulture);
            }
        }

        public static string Trade_Service_the_order_execution_snapshot_is_incomplete_b4a3ae57 {
            get {
                return ResourceManager.GetString("Trade_Service_the_order_execution_snapshot_is_incomplete_b4a3ae57", resourceCulture);
            }
        }

        public static string Trade_Service_The_order_execution_snapshot_is_missing_futur_aa767ba2 {
            get {
                return ResourceManager.GetString("Trade_Service_The_order_execution_snapshot_is_missing_futur_aa767ba2", resourceCulture);
            }
        }

        public static string Trade_Service_the_order_ledger_is_0_1_2d59a85f {
            get {
                return ResourceManager.GetString("Trade_Service_the_order_ledger_is_0_1_2d59a85f", resourceCulture);
            }
        }

        public static string Trade_Service_the_order_snapshot_has_no_coherent_receipt_ep_fec0238e {
            get {
                return ResourceManager.GetString("Trade_Service_the_order_snapshot_has_no_coherent_receipt_ep_fec0238e", resourceCulture);
            }
        }

        public static string Trade_Service_the_order_snapshot_is_older_than_0_7e80a643 {
            get {
                return ResourceManager.GetString("Trade_Service_the_order_snapshot_is_older_than_0_7e80a643", resourceCulture);
            }
        }

        public static string Trade_Service_the_order_snapshot_receipt_is_ahead_of_the_an_2bceb3b0 {
            get {
                return ResourceManager.GetString("Trade_Service_the_order_snapshot_receipt_is_ahead_of_the_an_2bceb3b0", resourceCulture);
            }
        }

        public static string Trade_Service_The_ordered_input_queue_overflowed_or_closed__d24e3bc3 {
            get {
                return ResourceManager.GetString("Trade_Service_The_ordered_input_queue_overflowed_or_closed__d24e3bc3", resourceCulture);
            }
        }

        public static string Trade_Service_The_portfolio_snapshot_is_missing_future_date_c97bec3c {
            get {
                return ResourceManager.GetString("Trade_Service_The_portfolio_snapshot_is_missing_future_date_c97bec3c", resourceCulture);
            }
        }

        public static string Trade_Service_The_recorded_account_selection_differs_from_i_67c4fc10 {
            get {
                return ResourceManager.GetString("Trade_Service_The_recorded_account_selection_differs_from_i_67c4fc10", resourceCulture);
            }
        }

        public static string Trade_Service_The_recorded_prefix_is_still_warming_0_N0_1_N_7421d221 {
            get {
                return ResourceManager.GetString("Trade_Service_The_recorded_prefix_is_still_warming_0_N0_1_N_7421d221", resourceCulture);
            }
        }

        public static string Trade_Service_The_recorded_replacement_stop_command_is_unav_efacf2c0 {
            get {
                return ResourceManager.GetString("Trade_Service_The_recorded_replacement_stop_command_is_unav_efacf2c0", resourceCulture);
            }
        }

        public static string Trade_Service_The_regular_market_session_must_be_known_and__4d5d17d6 {
            get {
                return ResourceManager.GetString("Trade_Service_The_regular_market_session_must_be_known_and__4d5d17d6", resourceCulture);
            }
        }

        public static string Trade_Service_The_replacement_protection_is_terminal_Effect_d2616b47 {
            get {
                return ResourceManager.GetString("Trade_Service_The_replacement_protection_is_terminal_Effect_d2616b47", resourceCulture);
            }
        }

        public static string Trade_Service_The_replacement_protection_is_terminal_with_r_e6d9845d {
            get {
                return ResourceManager.GetString("Trade_Service_The_replacement_protection_is_terminal_with_r_e6d9845d", resourceCulture);
            }
        }

        public static string Trade_Service_The_requested_OCA_price_parameters_are_observ_36b27bb8 {
            get {
                return ResourceManager.GetString("Trade_Service_The_requested_OCA_price_parameters_are_observ_36b27bb8", resourceCulture);
            }
        }

        public static string Trade_Service_The_restored_target_must_remain_beyond_a_fres_aac259a8 {
            get {
                return ResourceManager.GetString("Trade_Service_The_restored_target_must_remain_beyond_a_fres_aac259a8", resourceCulture);
            }
        }

        public static string Trade_Service_The_reviewed_bracket_exposure_risk_or_native__853c36d4 {
            get {
                return ResourceManager.GetString("Trade_Service_The_reviewed_bracket_exposure_risk_or_native__853c36d4", resourceCulture);
            }
        }

        public static string Trade_Service_The_reviewed_order_snapshot_position_or_prote_2d804019 {
            get {
                return ResourceManager.GetString("Trade_Service_The_reviewed_order_snapshot_position_or_prote_2d804019", resourceCulture);
            }
        }

        public static string Trade_Service_The_reviewed_stop_must_align_with_the_IB_pric_5db29e75 {
            get {
                return ResourceManager.GetString("Trade_Service_The_reviewed_stop_must_align_with_the_IB_pric_5db29e75", resourceCulture);
            }
        }

        public static string Trade_Service_The_reviewed_stop_would_already_be_triggered__7e10baac {
            get {
                return ResourceManager.GetString("Trade_Service_The_reviewed_stop_would_already_be_triggered__7e10baac", resourceCulture);
            }
        }

        public static string Trade_Service_The_scheduled_bracket_account_connection_or_r_47c4de24 {
            get {
                return ResourceManager.GetString("Trade_Service_The_scheduled_bracket_account_connection_or_r_47c4de24", resourceCulture);
            }
        }

        public static string Trade_Service_The_scheduled_cancellation_sequence_or_review_73f7ebef {
            get {
                return ResourceManager.GetString("Trade_Service_The_scheduled_cancellation_sequence_or_review_73f7ebef", resourceCulture);
            }
        }

        public static string Trade_Service_The_source_ended_before_the_recorded_warm_up__748547f1 {
            get {
                return ResourceManager.GetString("Trade_Service_The_source_ended_before_the_recorded_warm_up__748547f1", resourceCulture);
            }
        }

        public static string Trade_Service_The_stop_and_target_must_bracket_the_entry_in_dbcfc73a {
            get {
                return ResourceManager.GetString("Trade_Service_The_stop_and_target_must_bracket_the_entry_in_dbcfc73a", resourceCulture);
            }
        }

        public static string Trade_Service_The_target_and_stop_must_retain_their_directi_5b826cf7 {
            get {
                return ResourceManager.GetString("Trade_Service_The_target_and_stop_must_retain_their_directi_5b826cf7", resourceCulture);
            }
        }

        public static string Trade_Service_The_terminal_status_carries_inconsistent_orde_5a86bf08 {
            get {
                return ResourceManager.GetString("Trade_Service_The_terminal_status_carries_inconsistent_orde_5a86bf08", resourceCulture);
            }
        }

        public static string Trade_Service_The_trading_event_stream_ended_f91de8ba {
            get {
                return ResourceManager.GetString("Trade_Service_The_trading_event_stream_ended_f91de8ba", resourceCulture);
            }
        }

        public static string Trade_Service_This_amendment_was_already_claimed_or_resolve_1f4b7d96 {
            get {
                return ResourceManager.GetString("Trade_Service_This_amendment_was_already_claimed_or_resolve_1f4b7d96", resourceCulture);
            }
        }

        public static string Trade_Service_This_cancellation_was_already_claimed_or_reso_2b29d04b {
            get {
                return ResourceManager.GetString("Trade_Service_This_cancellation_was_already_claimed_or_reso_2b29d04b", resourceCulture);
            }
        }

        public static string Trade_Service_This_control_does_not_cancel_or_amend_pending_73a114f6 {
            get {
                return ResourceManager.GetString("Trade_Service_This_control_does_not_cancel_or_amend_pending_73a114f6", resourceCulture);
            }
        }

        public static string Trade_Service_This_control_does_not_liquidate_open_position_742deae7 {
            get {
                return ResourceManager.GetString("Trade_Service_This_control_does_not_liquidate_open_position_742deae7", resourceCulture);
            }
        }

        public static string Trade_Service_This_intention_has_already_been_claimed_or_re_1870d6c4 {
            get {
                return ResourceManager.GetString("Trade_Service_This_intention_has_already_been_claimed_or_re_1870d6c4", resourceCulture);
            }
        }

        public static string Trade_Service_This_observed_decision_has_already_prepared_a_a4ecb55f {
            get {
                return ResourceManager.GetString("Trade_Service_This_observed_decision_has_already_prepared_a_a4ecb55f", resourceCulture);
            }
        }

        public static string Trade_Service_Three_exact_bracket_legs_are_required_70a7248a {
            get {
                return ResourceManager.GetString("Trade_Service_Three_exact_bracket_legs_are_required_70a7248a", resourceCulture);
            }
        }

        public static string Trade_Service_Trading_callback_has_no_known_capture_generat_49d00d01 {
            get {
                return ResourceManager.GetString("Trade_Service_Trading_callback_has_no_known_capture_generat_49d00d01", resourceCulture);
            }
        }

        public static string Trade_Service_Trading_capture_failed_before_shutdown_20fdbf08 {
            get {
                return ResourceManager.GetString("Trade_Service_Trading_capture_failed_before_shutdown_20fdbf08", resourceCulture);
            }
        }

        public static string Trade_Service_Trading_capture_stopped_after_draining_accept_964885a0 {
            get {
                return ResourceManager.GetString("Trade_Service_Trading_capture_stopped_after_draining_accept_964885a0", resourceCulture);
            }
        }

        public static string Trade_Service_Trading_journal_entries_are_not_in_ascending__1e29b708 {
            get {
                return ResourceManager.GetString("Trade_Service_Trading_journal_entries_are_not_in_ascending__1e29b708", resourceCulture);
            }
        }

        public static string Trade_Service_Trading_market_context_available_bfe6f835 {
            get {
                return ResourceManager.GetString("Trade_Service_Trading_market_context_available_bfe6f835", resourceCulture);
            }
        }

        public static string Trade_Service_Trading_snapshot_incomplete_after_30_seconds__20057ec7 {
            get {
                return ResourceManager.GetString("Trade_Service_Trading_snapshot_incomplete_after_30_seconds__20057ec7", resourceCulture);
            }
        }

        public static string Trade_Service_Transmission_claimed_durably_Any_interruption_97ce2afd {
            get {
                return ResourceManager.GetString("Trade_Service_Transmission_claimed_durably_Any_interruption_97ce2afd", resourceCulture);
            }
        }

        public static string Trade_Service_Unavailable_amount_or_incomplete_stale_future_01ee634d {
            get {
                return ResourceManager.GetString("Trade_Service_Unavailable_amount_or_incomplete_stale_future_01ee634d", resourceCulture);
            }
        }

        public static string Trade_Service_Unknown_Base100_anchor_43c8fe3a {
            get {
                return ResourceManager.GetString("Trade_Service_Unknown_Base100_anchor_43c8fe3a", resourceCulture);
            }
        }

        public static string Trade_Service_Unknown_contract_multiplier_69ffae2c {
            get {
                return ResourceManager.GetString("Trade_Service_Unknown_contract_multiplier_69ffae2c", resourceCulture);
            }
        }

        public static string Trade_Service_Unknown_dashboard_observation_source_24cd22d8 {
            get {
                return ResourceManager.GetString("Trade_Service_Unknown_dashboard_observation_source_24cd22d8", resourceCulture);
            }
        }

        public static string Trade_Service_Unknown_metric_a4d9b10c {
            get {
                return ResourceManager.GetString("Trade_Service_Unknown_metric_a4d9b10c", resourceCulture);
            }
        }

        public static string Trade_Service_Unknown_portfolio_event_04b957c9 {
            get {
                return ResourceManager.GetString("Trade_Service_Unknown_portfolio_event_04b957c9", resourceCulture);
            }
        }

        public static string Trade_Service_Unsent_amendment_discarded_No_amendment_was_s_06d24f61 {
            get {
                return ResourceManager.GetString("Trade_Service_Unsent_amendment_discarded_No_amendment_was_s_06d24f61", resourceCulture);
            }
        }

        public static string Trade_Service_Unsent_cancellation_discarded_The_broker_orde_99ce1282 {
            get {
                return ResourceManager.GetString("Trade_Service_Unsent_cancellation_discarded_The_broker_orde_99ce1282", resourceCulture);
            }
        }

        public static string Trade_Service_Unsent_intention_discarded_No_broker_cancella_e83107a7 {
            get {
                return ResourceManager.GetString("Trade_Service_Unsent_intention_discarded_No_broker_cancella_e83107a7", resourceCulture);
            }
        }

        public static string Trade_Service_Unsent_market_exit_discarded_No_broker_order__e167e08f {
            get {
                return ResourceManager.GetString("Trade_Service_Unsent_market_exit_discarded_No_broker_order__e167e08f", resourceCulture);
            }
        }

        public static string Trade_Service_Unsent_replacement_protection_discarded_No_br_8289147b {
            get {
                return ResourceManager.GetString("Trade_Service_Unsent_replacement_protection_discarded_No_br_8289147b", resourceCulture);
            }
        }

        public static string Trade_Service_Unsupported_account_dashboard_export_6047e2b9 {
            get {
                return ResourceManager.GetString("Trade_Service_Unsupported_account_dashboard_export_6047e2b9", resourceCulture);
            }
        }

        public static string Trade_Service_Unsupported_observation_method_5de2dd34 {
            get {
                return ResourceManager.GetString("Trade_Service_Unsupported_observation_method_5de2dd34", resourceCulture);
            }
        }

        public static string Trade_Service_Use_a_positive_whole_number_of_shares_contrac_8c3cdbc6 {
            get {
                return ResourceManager.GetString("Trade_Service_Use_a_positive_whole_number_of_shares_contrac_8c3cdbc6", resourceCulture);
            }
        }

        public static string Trade_Service_Values_exceed_supported_numeric_range_cc127d41 {
            get {
                return ResourceManager.GetString("Trade_Service_Values_exceed_supported_numeric_range_cc127d41", resourceCulture);
            }
        }

        public static string Trade_Service_Velocity_requires_two_common_minutes_ab4977df {
            get {
                return ResourceManager.GetString("Trade_Service_Velocity_requires_two_common_minutes_ab4977df", resourceCulture);
            }
        }

        public static string Trade_Service_Waiting_for_a_new_relative_trend_extreme_6f11d7d8 {
            get {
                return ResourceManager.GetString("Trade_Service_Waiting_for_a_new_relative_trend_extreme_6f11d7d8", resourceCulture);
            }
        }

        public static string Trade_Service_Waiting_for_both_account_and_position_snapsho_52e481cc {
            get {
                return ResourceManager.GetString("Trade_Service_Waiting_for_both_account_and_position_snapsho_52e481cc", resourceCulture);
            }
        }

        public static string Trade_Service_Waiting_for_exact_YM_endpoints_until_0_HH_mm__1292e2e2 {
            get {
                return ResourceManager.GetString("Trade_Service_Waiting_for_exact_YM_endpoints_until_0_HH_mm__1292e2e2", resourceCulture);
            }
        }

        public static string Trade_Service_Waiting_for_exact_YM_endpoints_until_0_HH_mm__61d8f02a {
            get {
                return ResourceManager.GetString("Trade_Service_Waiting_for_exact_YM_endpoints_until_0_HH_mm__61d8f02a", resourceCulture);
            }
        }

        public static string Trade_Service_Waiting_for_IB_P_L_f7a24019 {
            get {
                return ResourceManager.GetString("Trade_Service_Waiting_for_IB_P_L_f7a24019", resourceCulture);
            }
        }

        public static string Trade_Service_Waiting_for_market_data_8782c8f4 {
            get {
                return ResourceManager.GetString("Trade_Service_Waiting_for_market_data_8782c8f4", resourceCulture);
            }
        }

        public static string Trade_Service_Waiting_for_the_FCE_YM_pair_31510cb3 {
            get {
                return ResourceManager.GetString("Trade_Service_Waiting_for_the_FCE_YM_pair_31510cb3", resourceCulture);
            }
        }

        public static string Trade_Service_Waiting_for_the_next_live_market_evaluation_994a8b6d {
            get {
                return ResourceManager.GetString("Trade_Service_Waiting_for_the_next_live_market_evaluation_994a8b6d", resourceCulture);
            }
        }

        public static string Trade_Service_Waiting_for_the_recorded_reconciliation_snaps_f2f8da32 {
            get {
                return ResourceManager.GetString("Trade_Service_Waiting_for_the_recorded_reconciliation_snaps_f2f8da32", resourceCulture);
            }
        }

        public static string Trade_Service_Win_rate_79bcb3dd {
            get {
                return ResourceManager.GetString("Trade_Service_Win_rate_79bcb3dd", resourceCulture);
            }
        }

        public static string Trade_Service_WinForms_Smartstop_cs_0c06b3d0 {
            get {
                return ResourceManager.GetString("Trade_Service_WinForms_Smartstop_cs_0c06b3d0", resourceCulture);
            }
        }

        public static string Trade_Service_WinForms_Trading_cs_DataSet_Query_AutoTrade_b2cfc02d {
            get {
                return ResourceManager.GetString("Trade_Service_WinForms_Trading_cs_DataSet_Query_AutoTrade_b2cfc02d", resourceCulture);
            }
        }

        public static string Trade_Service_WinForms_Trading_cs_settings_4fb0e371 {
            get {
                return ResourceManager.GetString("Trade_Service_WinForms_Trading_cs_settings_4fb0e371", resourceCulture);
            }
        }

        public static string Trade_Service_WinForms_Trading_Designer_cs_3d9ee835 {
            get {
                return ResourceManager.GetString("Trade_Service_WinForms_Trading_Designer_cs_3d9ee835", resourceCulture);
            }
        }

        public static string Trade_Service_WinForms_TWS_cs_13_positive_volume_FCE_bars_0c8f27cc {
            get {
                return ResourceManager.GetString("Trade_Service_WinForms_TWS_cs_13_positive_volume_FCE_bars_0c8f27cc", resourceCulture);
            }
        }

        public static string Trade_Service_WinForms_TWSTrade_cs_249b6fc2 {
            get {
                return ResourceManager.GetString("Trade_Service_WinForms_TWSTrade_cs_249b6fc2", resourceCulture);
            }
        }

        public static string Trade_Service_Working_or_unverified_orders_already_exist_on_a0dfca6b {
            get {
                return ResourceManager.GetString("Trade_Service_Working_or_unverified_orders_already_exist_on_a0dfca6b", resourceCulture);
            }
        }

        public static string Trade_Session_f7f199 {
            get {
                return ResourceManager.GetString("Trade_Session_f7f199", resourceCulture);
            }
        }

        public static string Trade_Setup_export_6efaba {
            get {
                return ResourceManager.GetString("Trade_Setup_export_6efaba", resourceCulture);
            }
        }

        public static string Trade_Side_265283 {
            get {
                return ResourceManager.GetString("Trade_Side_265283", resourceCulture);
            }
        }

        public static string Trade_Signal_hours_and_freshness_e67c48 {
            get {
                return ResourceManager.GetString("Trade_Signal_hours_and_freshness_e67c48", resourceCulture);
            }
        }

        public static string Trade_Signal_quote_age_seconds_9bb224 {
            get {
                return ResourceManager.GetString("Trade_Signal_quote_age_seconds_9bb224", resourceCulture);
            }
        }

        public static string Trade_Signed_amount_1e6e30 {
            get {
                return ResourceManager.GetString("Trade_Signed_amount_1e6e30", resourceCulture);
            }
        }

        public static string Trade_Slots_risk_not_assessed_70e87d {
            get {
                return ResourceManager.GetString("Trade_Slots_risk_not_assessed_70e87d", resourceCulture);
            }
        }

        public static string Trade_Sort_by_a2a5bd {
            get {
                return ResourceManager.GetString("Trade_Sort_by_a2a5bd", resourceCulture);
            }
        }

        public static string Trade_Source_Base100_9aa51c {
            get {
                return ResourceManager.GetString("Trade_Source_Base100_9aa51c", resourceCulture);
            }
        }

        public static string Trade_Source_blue_benchmark_amber_native_prices_normaliz_8583c8 {
            get {
                return ResourceManager.GetString("Trade_Source_blue_benchmark_amber_native_prices_normaliz_8583c8", resourceCulture);
            }
        }

        public static string Trade_Start_observation_279f74 {
            get {
                return ResourceManager.GetString("Trade_Start_observation_279f74", resourceCulture);
            }
        }

        public static string Trade_Start_observation_refreshes_this_account_and_its_o_a6d81c {
            get {
                return ResourceManager.GetString("Trade_Start_observation_refreshes_this_account_and_its_o_a6d81c", resourceCulture);
            }
        }

        public static string Trade_Start_observation_to_reconstruct_history_Each_deci_257ecf {
            get {
                return ResourceManager.GetString("Trade_Start_observation_to_reconstruct_history_Each_deci_257ecf", resourceCulture);
            }
        }

        public static string Trade_Start_to_capture_an_uninterrupted_history_and_live_63746b {
            get {
                return ResourceManager.GetString("Trade_Start_to_capture_an_uninterrupted_history_and_live_63746b", resourceCulture);
            }
        }

        public static string Trade_Stock_currency_2c4e5e {
            get {
                return ResourceManager.GetString("Trade_Stock_currency_2c4e5e", resourceCulture);
            }
        }

        public static string Trade_Stocks_allowed_b86589 {
            get {
                return ResourceManager.GetString("Trade_Stocks_allowed_b86589", resourceCulture);
            }
        }

        public static string Trade_Stocks_only_equal_weight_per_observed_stock_zero_c_82618e {
            get {
                return ResourceManager.GetString("Trade_Stocks_only_equal_weight_per_observed_stock_zero_c_82618e", resourceCulture);
            }
        }

        public static string Trade_Stop_automatic_entries_308070 {
            get {
                return ResourceManager.GetString("Trade_Stop_automatic_entries_308070", resourceCulture);
            }
        }

        public static string Trade_Stop_components_cea199 {
            get {
                return ResourceManager.GetString("Trade_Stop_components_cea199", resourceCulture);
            }
        }

        public static string Trade_Stop_distance_amount_9cced9 {
            get {
                return ResourceManager.GetString("Trade_Stop_distance_amount_9cced9", resourceCulture);
            }
        }

        public static string Trade_Stop_new_proposals_5078a4 {
            get {
                return ResourceManager.GetString("Trade_Stop_new_proposals_5078a4", resourceCulture);
            }
        }

        public static string Trade_Stop_new_proposals_and_automatic_entries_Observati_88b075 {
            get {
                return ResourceManager.GetString("Trade_Stop_new_proposals_and_automatic_entries_Observati_88b075", resourceCulture);
            }
        }

        public static string Trade_Stop_new_submissions_cb7a33 {
            get {
                return ResourceManager.GetString("Trade_Stop_new_submissions_cb7a33", resourceCulture);
            }
        }

        public static string Trade_Stop_protection_54118a {
            get {
                return ResourceManager.GetString("Trade_Stop_protection_54118a", resourceCulture);
            }
        }

        public static string Trade_Stop_submissions_2a09b8 {
            get {
                return ResourceManager.GetString("Trade_Stop_submissions_2a09b8", resourceCulture);
            }
        }

        public static string Trade_Stop_the_paper_mandate_observation_proposals_remai_97ec7d {
            get {
                return ResourceManager.GetString("Trade_Stop_the_paper_mandate_observation_proposals_remai_97ec7d", resourceCulture);
            }
        }

        public static string Trade_Stopping_entries_does_not_cancel_or_close_existing_ff3534 {
            get {
                return ResourceManager.GetString("Trade_Stopping_entries_does_not_cancel_or_close_existing_ff3534", resourceCulture);
            }
        }

        public static string Trade_Stopping_entries_leaves_existing_orders_and_positi_22afd2 {
            get {
                return ResourceManager.GetString("Trade_Stopping_entries_leaves_existing_orders_and_positi_22afd2", resourceCulture);
            }
        }

        public static string Trade_Stopping_submissions_does_not_cancel_orders_or_liq_a316d5 {
            get {
                return ResourceManager.GetString("Trade_Stopping_submissions_does_not_cancel_orders_or_liq_a316d5", resourceCulture);
            }
        }

        public static string Trade_Strategies_876f3e {
            get {
                return ResourceManager.GetString("Trade_Strategies_876f3e", resourceCulture);
            }
        }

        public static string Trade_Strategies_attributed_to_the_opening_lot_36ea3b {
            get {
                return ResourceManager.GetString("Trade_Strategies_attributed_to_the_opening_lot_36ea3b", resourceCulture);
            }
        }

        public static string Trade_Strategies_results_e74f0e {
            get {
                return ResourceManager.GetString("Trade_Strategies_results_e74f0e", resourceCulture);
            }
        }

        public static string Trade_Strategy_69fb26 {
            get {
                return ResourceManager.GetString("Trade_Strategy_69fb26", resourceCulture);
            }
        }

        public static string Trade_Strategy_catalogue_implementation_and_qualificatio_3c5427 {
            get {
                return ResourceManager.GetString("Trade_Strategy_catalogue_implementation_and_qualificatio_3c5427", resourceCulture);
            }
        }

        public static string Trade_Strategy_label_3c905d {
            get {
                return ResourceManager.GetString("Trade_Strategy_label_3c905d", resourceCulture);
            }
        }

        public static string Trade_Strategy_observation_7a61b0 {
            get {
                return ResourceManager.GetString("Trade_Strategy_observation_7a61b0", resourceCulture);
            }
        }

        public static string Trade_Strategy_overview_a93941 {
            get {
                return ResourceManager.GetString("Trade_Strategy_overview_a93941", resourceCulture);
            }
        }

        public static string Trade_Strength_24d3e4 {
            get {
                return ResourceManager.GetString("Trade_Strength_24d3e4", resourceCulture);
            }
        }

        public static string Trade_Subactivity_8d81f5 {
            get {
                return ResourceManager.GetString("Trade_Subactivity_8d81f5", resourceCulture);
            }
        }

        public static string Trade_Symbol_3f84ef {
            get {
                return ResourceManager.GetString("Trade_Symbol_3f84ef", resourceCulture);
            }
        }

        public static string Trade_Symbol_company_sector_936bda {
            get {
                return ResourceManager.GetString("Trade_Symbol_company_sector_936bda", resourceCulture);
            }
        }

        public static string Trade_Target_61ad50 {
            get {
                return ResourceManager.GetString("Trade_Target_61ad50", resourceCulture);
            }
        }

        public static string Trade_Target_distance_amount_0e3d9a {
            get {
                return ResourceManager.GetString("Trade_Target_distance_amount_0e3d9a", resourceCulture);
            }
        }

        public static string Trade_Target_limit_7b4955 {
            get {
                return ResourceManager.GetString("Trade_Target_limit_7b4955", resourceCulture);
            }
        }

        public static string Trade_Target_limit_price_02c77c {
            get {
                return ResourceManager.GetString("Trade_Target_limit_price_02c77c", resourceCulture);
            }
        }

        public static string Trade_The_AutoTrade_detail_CSV_contains_a_decision_row_e_2bf042 {
            get {
                return ResourceManager.GetString("Trade_The_AutoTrade_detail_CSV_contains_a_decision_row_e_2bf042", resourceCulture);
            }
        }

        public static string Trade_The_chart_and_text_show_bounded_previews_JSON_and__e97528 {
            get {
                return ResourceManager.GetString("Trade_The_chart_and_text_show_bounded_previews_JSON_and__e97528", resourceCulture);
            }
        }

        public static string Trade_The_reviewed_plan_is_separate_from_the_editable_ti_b7d554 {
            get {
                return ResourceManager.GetString("Trade_The_reviewed_plan_is_separate_from_the_editable_ti_b7d554", resourceCulture);
            }
        }

        public static string Trade_The_slot_definition_matches_entry_admission_nonzer_97ead8 {
            get {
                return ResourceManager.GetString("Trade_The_slot_definition_matches_entry_admission_nonzer_97ead8", resourceCulture);
            }
        }

        public static string Trade_The_SQLite_recording_includes_all_replay_inputs_Re_fa3e4e {
            get {
                return ResourceManager.GetString("Trade_The_SQLite_recording_includes_all_replay_inputs_Re_fa3e4e", resourceCulture);
            }
        }

        public static string Trade_through_be6a56 {
            get {
                return ResourceManager.GetString("Trade_through_be6a56", resourceCulture);
            }
        }

        public static string Trade_Totals_65222d {
            get {
                return ResourceManager.GetString("Trade_Totals_65222d", resourceCulture);
            }
        }

        public static string Trade_Trade_accounting_5a9b59 {
            get {
                return ResourceManager.GetString("Trade_Trade_accounting_5a9b59", resourceCulture);
            }
        }

        public static string Trade_Trading_493521 {
            get {
                return ResourceManager.GetString("Trade_Trading_493521", resourceCulture);
            }
        }
    }
}
