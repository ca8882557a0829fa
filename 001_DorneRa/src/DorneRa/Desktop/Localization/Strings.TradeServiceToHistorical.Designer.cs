namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        public static string Trade_Service_13_positive_volume_live_FCE_bars_exact_YM_end_eb6d0c5c {
            get {
                return ResourceManager.GetString("Trade_Service_13_positive_volume_live_FCE_bars_exact_YM_end_eb6d0c5c", resourceCulture);
            }
        }

        public static string Trade_Service_A_cancellation_is_prepared_or_unresolved_for__d5ee121c {
            get {
                return ResourceManager.GetString("Trade_Service_A_cancellation_is_prepared_or_unresolved_for__d5ee121c", resourceCulture);
            }
        }

        public static string Trade_Service_A_competing_order_appeared_after_OCA_amendmen_9568cb1d {
            get {
                return ResourceManager.GetString("Trade_Service_A_competing_order_appeared_after_OCA_amendmen_9568cb1d", resourceCulture);
            }
        }

        public static string Trade_Service_A_competing_order_appeared_or_became_active_r_3b7959f9 {
            get {
                return ResourceManager.GetString("Trade_Service_A_competing_order_appeared_or_became_active_r_3b7959f9", resourceCulture);
            }
        }

        public static string Trade_Service_A_connected_complete_order_execution_snapshot_768da263 {
            get {
                return ResourceManager.GetString("Trade_Service_A_connected_complete_order_execution_snapshot_768da263", resourceCulture);
            }
        }

        public static string Trade_Service_A_consistent_broker_status_is_required_08781418 {
            get {
                return ResourceManager.GetString("Trade_Service_A_consistent_broker_status_is_required_08781418", resourceCulture);
            }
        }

        public static string Trade_Service_A_durable_trading_journal_is_required_for_aut_5b65203a {
            get {
                return ResourceManager.GetString("Trade_Service_A_durable_trading_journal_is_required_for_aut_5b65203a", resourceCulture);
            }
        }

        public static string Trade_Service_A_failed_observation_engine_cannot_resume_9f5995bb {
            get {
                return ResourceManager.GetString("Trade_Service_A_failed_observation_engine_cannot_resume_9f5995bb", resourceCulture);
            }
        }

        public static string Trade_Service_A_fresh_accepted_order_observation_matches_th_016a24c3 {
            get {
                return ResourceManager.GetString("Trade_Service_A_fresh_accepted_order_observation_matches_th_016a24c3", resourceCulture);
            }
        }

        public static string Trade_Service_A_fresh_live_bid_ask_with_sizes_and_a_known_n_67e7fb18 {
            get {
                return ResourceManager.GetString("Trade_Service_A_fresh_live_bid_ask_with_sizes_and_a_known_n_67e7fb18", resourceCulture);
            }
        }

        public static string Trade_Service_A_fresh_non_halted_live_market_and_known_open_a6ea13af {
            get {
                return ResourceManager.GetString("Trade_Service_A_fresh_non_halted_live_market_and_known_open_a6ea13af", resourceCulture);
            }
        }

        public static string Trade_Service_A_liquidation_is_prepared_or_unresolved_for_t_4b275306 {
            get {
                return ResourceManager.GetString("Trade_Service_A_liquidation_is_prepared_or_unresolved_for_t_4b275306", resourceCulture);
            }
        }

        public static string Trade_Service_A_positive_fully_explained_bracket_exposure_i_4e5e8e44 {
            get {
                return ResourceManager.GetString("Trade_Service_A_positive_fully_explained_bracket_exposure_i_4e5e8e44", resourceCulture);
            }
        }

        public static string Trade_Service_A_replacement_stop_and_limit_target_in_one_pr_a34480f6 {
            get {
                return ResourceManager.GetString("Trade_Service_A_replacement_stop_and_limit_target_in_one_pr_a34480f6", resourceCulture);
            }
        }

        public static string Trade_Service_A_replacement_stop_is_prepared_or_unresolved__81a97bab {
            get {
                return ResourceManager.GetString("Trade_Service_A_replacement_stop_is_prepared_or_unresolved__81a97bab", resourceCulture);
            }
        }

        public static string Trade_Service_A_replacement_stop_must_use_current_contract__7a7ae171 {
            get {
                return ResourceManager.GetString("Trade_Service_A_replacement_stop_must_use_current_contract__7a7ae171", resourceCulture);
            }
        }

        public static string Trade_Service_Account_dashboard_differs_from_its_captured_i_4fd0dfac {
            get {
                return ResourceManager.GetString("Trade_Service_Account_dashboard_differs_from_its_captured_i_4fd0dfac", resourceCulture);
            }
        }

        public static string Trade_Service_Account_data_is_missing_stale_or_future_dated_6b39fc7f {
            get {
                return ResourceManager.GetString("Trade_Service_Account_data_is_missing_stale_or_future_dated_6b39fc7f", resourceCulture);
            }
        }

        public static string Trade_Service_Account_gross_notional_including_earlier_prop_1afb2cb5 {
            get {
                return ResourceManager.GetString("Trade_Service_Account_gross_notional_including_earlier_prop_1afb2cb5", resourceCulture);
            }
        }

        public static string Trade_Service_Account_gross_notional_would_exceed_its_limit_31b0cd66 {
            get {
                return ResourceManager.GetString("Trade_Service_Account_gross_notional_would_exceed_its_limit_31b0cd66", resourceCulture);
            }
        }

        public static string Trade_Service_Account_nominal_stop_risk_including_working_e_9863c93a {
            get {
                return ResourceManager.GetString("Trade_Service_Account_nominal_stop_risk_including_working_e_9863c93a", resourceCulture);
            }
        }

        public static string Trade_Service_Account_risk_kept_changing_during_proof_persi_1c9fd054 {
            get {
                return ResourceManager.GetString("Trade_Service_Account_risk_kept_changing_during_proof_persi_1c9fd054", resourceCulture);
            }
        }

        public static string Trade_Service_Account_risk_valuation_unavailable_056ce407 {
            get {
                return ResourceManager.GetString("Trade_Service_Account_risk_valuation_unavailable_056ce407", resourceCulture);
            }
        }

        public static string Trade_Service_Account_snapshot_stale_faf73ebc {
            get {
                return ResourceManager.GetString("Trade_Service_Account_snapshot_stale_faf73ebc", resourceCulture);
            }
        }

        public static string Trade_Service_Account_snapshot_unavailable_ef493ac2 {
            get {
                return ResourceManager.GetString("Trade_Service_Account_snapshot_unavailable_ef493ac2", resourceCulture);
            }
        }

        public static string Trade_Service_Account_stop_risk_amendment_refused_5a9efee1 {
            get {
                return ResourceManager.GetString("Trade_Service_Account_stop_risk_amendment_refused_5a9efee1", resourceCulture);
            }
        }

        public static string Trade_Service_Active_automatic_paper_bf1b48fa {
            get {
                return ResourceManager.GetString("Trade_Service_Active_automatic_paper_bf1b48fa", resourceCulture);
            }
        }

        public static string Trade_Service_Active_proposals_enabled_83c173b5 {
            get {
                return ResourceManager.GetString("Trade_Service_Active_proposals_enabled_83c173b5", resourceCulture);
            }
        }

        public static string Trade_Service_All_entry_protection_and_target_prices_must_b_a9ed99c4 {
            get {
                return ResourceManager.GetString("Trade_Service_All_entry_protection_and_target_prices_must_b_a9ed99c4", resourceCulture);
            }
        }

        public static string Trade_Service_All_three_bracket_legs_were_observed_in_a_fre_34edf932 {
            get {
                return ResourceManager.GetString("Trade_Service_All_three_bracket_legs_were_observed_in_a_fre_34edf932", resourceCulture);
            }
        }

        public static string Trade_Service_Ambiguous_account_value_9902fca6 {
            get {
                return ResourceManager.GetString("Trade_Service_Ambiguous_account_value_9902fca6", resourceCulture);
            }
        }

        public static string Trade_Service_Amended_nominal_stop_risk_plus_estimated_fees_e720db4d {
            get {
                return ResourceManager.GetString("Trade_Service_Amended_nominal_stop_risk_plus_estimated_fees_e720db4d", resourceCulture);
            }
        }

        public static string Trade_Service_Amendment_claimed_durably_An_interruption_now_92284a2b {
            get {
                return ResourceManager.GetString("Trade_Service_Amendment_claimed_durably_An_interruption_now_92284a2b", resourceCulture);
            }
        }

        public static string Trade_Service_Amendment_not_found_12167448 {
            get {
                return ResourceManager.GetString("Trade_Service_Amendment_not_found_12167448", resourceCulture);
            }
        }

        public static string Trade_Service_Amendment_outcome_uncertain_Reconcile_with_IB_f67c3e86 {
            get {
                return ResourceManager.GetString("Trade_Service_Amendment_outcome_uncertain_Reconcile_with_IB_f67c3e86", resourceCulture);
            }
        }

        public static string Trade_Service_Amendment_prepared_for_review_No_broker_comma_dda041bb {
            get {
                return ResourceManager.GetString("Trade_Service_Amendment_prepared_for_review_No_broker_comma_dda041bb", resourceCulture);
            }
        }

        public static string Trade_Service_Amendment_risk_check_passed_this_is_not_broke_df468563 {
            get {
                return ResourceManager.GetString("Trade_Service_Amendment_risk_check_passed_this_is_not_broke_df468563", resourceCulture);
            }
        }

        public static string Trade_Service_Amendment_risk_event_and_check_identities_or__0d7a88b7 {
            get {
                return ResourceManager.GetString("Trade_Service_Amendment_risk_event_and_check_identities_or__0d7a88b7", resourceCulture);
            }
        }

        public static string Trade_Service_Amendment_storage_is_not_configured_47ddfc0c {
            get {
                return ResourceManager.GetString("Trade_Service_Amendment_storage_is_not_configured_47ddfc0c", resourceCulture);
            }
        }

        public static string Trade_Service_An_accepted_unheld_stop_matches_the_fresh_pos_d2da029c {
            get {
                return ResourceManager.GetString("Trade_Service_An_accepted_unheld_stop_matches_the_fresh_pos_d2da029c", resourceCulture);
            }
        }

        public static string Trade_Service_An_amendment_is_prepared_or_unresolved_for_th_d413285b {
            get {
                return ResourceManager.GetString("Trade_Service_An_amendment_is_prepared_or_unresolved_for_th_d413285b", resourceCulture);
            }
        }

        public static string Trade_Service_An_amendment_with_an_account_stop_risk_budget_87159760 {
            get {
                return ResourceManager.GetString("Trade_Service_An_amendment_with_an_account_stop_risk_budget_87159760", resourceCulture);
            }
        }

        public static string Trade_Service_An_earlier_admissible_proposal_in_this_batch__52e2fa61 {
            get {
                return ResourceManager.GetString("Trade_Service_An_earlier_admissible_proposal_in_this_batch__52e2fa61", resourceCulture);
            }
        }

        public static string Trade_Service_An_entry_fill_arrived_refresh_the_exposure_be_b208ff93 {
            get {
                return ResourceManager.GetString("Trade_Service_An_entry_fill_arrived_refresh_the_exposure_be_b208ff93", resourceCulture);
            }
        }

        public static string Trade_Service_An_existing_entry_order_has_unknown_currency__3104e19e {
            get {
                return ResourceManager.GetString("Trade_Service_An_existing_entry_order_has_unknown_currency__3104e19e", resourceCulture);
            }
        }

        public static string Trade_Service_An_existing_position_on_this_contract_must_be_20412716 {
            get {
                return ResourceManager.GetString("Trade_Service_An_existing_position_on_this_contract_must_be_20412716", resourceCulture);
            }
        }

        public static string Trade_Service_An_order_command_is_still_completing_Capture__c87109fc {
            get {
                return ResourceManager.GetString("Trade_Service_An_order_command_is_still_completing_Capture__c87109fc", resourceCulture);
            }
        }

        public static string Trade_Service_Another_working_or_unverified_order_exists_on_143e58c6 {
            get {
                return ResourceManager.GetString("Trade_Service_Another_working_or_unverified_order_exists_on_143e58c6", resourceCulture);
            }
        }

        public static string Trade_Service_Automatic_entries_are_blocked_until_the_accou_08307523 {
            get {
                return ResourceManager.GetString("Trade_Service_Automatic_entries_are_blocked_until_the_accou_08307523", resourceCulture);
            }
        }

        public static string Trade_Service_Automatic_entries_are_revoked_until_a_fresh_c_3a76d3ce {
            get {
                return ResourceManager.GetString("Trade_Service_Automatic_entries_are_revoked_until_a_fresh_c_3a76d3ce", resourceCulture);
            }
        }

        public static string Trade_Service_Automatic_entries_are_revoked_until_the_affec_392eadf4 {
            get {
                return ResourceManager.GetString("Trade_Service_Automatic_entries_are_revoked_until_the_affec_392eadf4", resourceCulture);
            }
        }

        public static string Trade_Service_Automatic_paper_entries_are_enabled_only_with_dbc6d884 {
            get {
                return ResourceManager.GetString("Trade_Service_Automatic_paper_entries_are_enabled_only_with_dbc6d884", resourceCulture);
            }
        }

        public static string Trade_Service_Automatic_paper_entries_are_paused_while_owne_3f9b7f5a {
            get {
                return ResourceManager.GetString("Trade_Service_Automatic_paper_entries_are_paused_while_owne_3f9b7f5a", resourceCulture);
            }
        }

        public static string Trade_Service_Automatic_paper_entries_require_the_exact_con_9bc4ad99 {
            get {
                return ResourceManager.GetString("Trade_Service_Automatic_paper_entries_require_the_exact_con_9bc4ad99", resourceCulture);
            }
        }

        public static string Trade_Service_Automatic_strategy_intentions_can_only_be_sen_95f07904 {
            get {
                return ResourceManager.GetString("Trade_Service_Automatic_strategy_intentions_can_only_be_sen_95f07904", resourceCulture);
            }
        }

        public static string Trade_Service_Automatically_reconciled_from_the_complete_po_f49e27d6 {
            get {
                return ResourceManager.GetString("Trade_Service_Automatically_reconciled_from_the_complete_po_f49e27d6", resourceCulture);
            }
        }

        public static string Trade_Service_AutoTrade_is_paced_by_a_recorded_transmission_f7c59cfa {
            get {
                return ResourceManager.GetString("Trade_Service_AutoTrade_is_paced_by_a_recorded_transmission_f7c59cfa", resourceCulture);
            }
        }

        public static string Trade_Service_AutoTrade_is_paced_by_an_actual_recorded_tran_99941ca9 {
            get {
                return ResourceManager.GetString("Trade_Service_AutoTrade_is_paced_by_an_actual_recorded_tran_99941ca9", resourceCulture);
            }
        }

        public static string Trade_Service_AutoTrade_preparation_requires_the_account_se_4a7eb1f7 {
            get {
                return ResourceManager.GetString("Trade_Service_AutoTrade_preparation_requires_the_account_se_4a7eb1f7", resourceCulture);
            }
        }

        public static string Trade_Service_AutoTrade_signal_does_not_belong_to_this_reco_2b9a5813 {
            get {
                return ResourceManager.GetString("Trade_Service_AutoTrade_signal_does_not_belong_to_this_reco_2b9a5813", resourceCulture);
            }
        }

        public static string Trade_Service_AvailableFunds_in_the_selected_currency_is_ab_8539467b {
            get {
                return ResourceManager.GetString("Trade_Service_AvailableFunds_in_the_selected_currency_is_ab_8539467b", resourceCulture);
            }
        }

        public static string Trade_Service_Benchmark_0_is_missing_or_ambiguous_Select_an_ab7b9d2f {
            get {
                return ResourceManager.GetString("Trade_Service_Benchmark_0_is_missing_or_ambiguous_Select_an_ab7b9d2f", resourceCulture);
            }
        }

        public static string Trade_Service_Blocked_A_stopped_observation_cannot_be_resum_72939b25 {
            get {
                return ResourceManager.GetString("Trade_Service_Blocked_A_stopped_observation_cannot_be_resum_72939b25", resourceCulture);
            }
        }

        public static string Trade_Service_Blocked_Inspect_the_evidence_and_start_a_new__519f35a6 {
            get {
                return ResourceManager.GetString("Trade_Service_Blocked_Inspect_the_evidence_and_start_a_new__519f35a6", resourceCulture);
            }
        }

        public static string Trade_Service_Blocked_until_the_committed_warm_up_is_comple_56568175 {
            get {
                return ResourceManager.GetString("Trade_Service_Blocked_until_the_committed_warm_up_is_comple_56568175", resourceCulture);
            }
        }

        public static string Trade_Service_Blocked_until_the_operator_explicitly_enables_92b1acf6 {
            get {
                return ResourceManager.GetString("Trade_Service_Blocked_until_the_operator_explicitly_enables_92b1acf6", resourceCulture);
            }
        }

        public static string Trade_Service_Blocked_while_preparation_is_in_progress_22741228 {
            get {
                return ResourceManager.GetString("Trade_Service_Blocked_while_preparation_is_in_progress_22741228", resourceCulture);
            }
        }

        public static string Trade_Service_Both_instruments_require_live_last_prices_no__69b9d22d {
            get {
                return ResourceManager.GetString("Trade_Service_Both_instruments_require_live_last_prices_no__69b9d22d", resourceCulture);
            }
        }

        public static string Trade_Service_Broker_reported_account_value_in_the_selected_a579e9b1 {
            get {
                return ResourceManager.GetString("Trade_Service_Broker_reported_account_value_in_the_selected_a579e9b1", resourceCulture);
            }
        }

        public static string Trade_Service_Broker_reported_account_value_in_the_selected_e6ec136d {
            get {
                return ResourceManager.GetString("Trade_Service_Broker_reported_account_value_in_the_selected_e6ec136d", resourceCulture);
            }
        }

        public static string Trade_Service_Broker_snapshot_contains_future_dated_boundar_ff828232 {
            get {
                return ResourceManager.GetString("Trade_Service_Broker_snapshot_contains_future_dated_boundar_ff828232", resourceCulture);
            }
        }

        public static string Trade_Service_Business_capture_processing_did_not_finish_be_76aefd45 {
            get {
                return ResourceManager.GetString("Trade_Service_Business_capture_processing_did_not_finish_be_76aefd45", resourceCulture);
            }
        }

        public static string Trade_Service_Cancellation_claimed_durably_An_interruption__3442897b {
            get {
                return ResourceManager.GetString("Trade_Service_Cancellation_claimed_durably_An_interruption__3442897b", resourceCulture);
            }
        }

        public static string Trade_Service_Cancellation_not_found_efc31305 {
            get {
                return ResourceManager.GetString("Trade_Service_Cancellation_not_found_efc31305", resourceCulture);
            }
        }

        public static string Trade_Service_Cancellation_of_the_exact_replacement_stop_pr_69f38a8d {
            get {
                return ResourceManager.GetString("Trade_Service_Cancellation_of_the_exact_replacement_stop_pr_69f38a8d", resourceCulture);
            }
        }

        public static string Trade_Service_Cancellation_of_the_exact_restored_OCA_target_3ea5b37c {
            get {
                return ResourceManager.GetString("Trade_Service_Cancellation_of_the_exact_restored_OCA_target_3ea5b37c", resourceCulture);
            }
        }

        public static string Trade_Service_Cancellation_outcome_uncertain_Reconcile_with_d4f41665 {
            get {
                return ResourceManager.GetString("Trade_Service_Cancellation_outcome_uncertain_Reconcile_with_d4f41665", resourceCulture);
            }
        }

        public static string Trade_Service_Cancellation_prepared_for_review_No_broker_co_87d68f5e {
            get {
                return ResourceManager.GetString("Trade_Service_Cancellation_prepared_for_review_No_broker_co_87d68f5e", resourceCulture);
            }
        }

        public static string Trade_Service_Cancellation_storage_is_not_configured_256264fc {
            get {
                return ResourceManager.GetString("Trade_Service_Cancellation_storage_is_not_configured_256264fc", resourceCulture);
            }
        }

        public static string Trade_Service_Cannot_construct_the_observed_bracket_5f146220 {
            get {
                return ResourceManager.GetString("Trade_Service_Cannot_construct_the_observed_bracket_5f146220", resourceCulture);
            }
        }

        public static string Trade_Service_Capture_is_stopping_recorded_values_are_histo_31d78f84 {
            get {
                return ResourceManager.GetString("Trade_Service_Capture_is_stopping_recorded_values_are_histo_31d78f84", resourceCulture);
            }
        }

        public static string Trade_Service_Capture_shutdown_failed_864a6a59 {
            get {
                return ResourceManager.GetString("Trade_Service_Capture_shutdown_failed_864a6a59", resourceCulture);
            }
        }

        public static string Trade_Service_Capture_stopped_with_an_incomplete_recorded_p_b0a91c82 {
            get {
                return ResourceManager.GetString("Trade_Service_Capture_stopped_with_an_incomplete_recorded_p_b0a91c82", resourceCulture);
            }
        }

        public static string Trade_Service_Change_in_delta_per_elapsed_minute_between_th_d51f7a22 {
            get {
                return ResourceManager.GetString("Trade_Service_Change_in_delta_per_elapsed_minute_between_th_d51f7a22", resourceCulture);
            }
        }

        public static string Trade_Service_Changed_prices_must_align_with_the_resolved_I_b88bab5a {
            get {
                return ResourceManager.GetString("Trade_Service_Changed_prices_must_align_with_the_resolved_I_b88bab5a", resourceCulture);
            }
        }

        public static string Trade_Service_Child_protection_candidate_93f300e9 {
            get {
                return ResourceManager.GetString("Trade_Service_Child_protection_candidate_93f300e9", resourceCulture);
            }
        }

        public static string Trade_Service_Choose_a_currency_1_1000_slots_a_positive_sto_b14a6679 {
            get {
                return ResourceManager.GetString("Trade_Service_Choose_a_currency_1_1000_slots_a_positive_sto_b14a6679", resourceCulture);
            }
        }

        public static string Trade_Service_Choose_a_member_of_the_bound_combined_paper_b_18e4931b {
            get {
                return ResourceManager.GetString("Trade_Service_Choose_a_member_of_the_bound_combined_paper_b_18e4931b", resourceCulture);
            }
        }

        public static string Trade_Service_Choose_an_eligible_enabled_committed_decision_7060455f {
            get {
                return ResourceManager.GetString("Trade_Service_Choose_an_eligible_enabled_committed_decision_7060455f", resourceCulture);
            }
        }

        public static string Trade_Service_Choose_the_bound_account_and_recorded_UTC_day_f01bbdd5 {
            get {
                return ResourceManager.GetString("Trade_Service_Choose_the_bound_account_and_recorded_UTC_day_f01bbdd5", resourceCulture);
            }
        }

        public static string Trade_Service_Choose_the_exact_FCE_YM_expiries_5d487a5b {
            get {
                return ResourceManager.GetString("Trade_Service_Choose_the_exact_FCE_YM_expiries_5d487a5b", resourceCulture);
            }
        }

        public static string Trade_Service_Combined_observation_metadata_requires_the_co_bd93b55b {
            get {
                return ResourceManager.GetString("Trade_Service_Combined_observation_metadata_requires_the_co_bd93b55b", resourceCulture);
            }
        }

        public static string Trade_Service_Combined_observations_require_a_coordinated_d_2b4cb9c2 {
            get {
                return ResourceManager.GetString("Trade_Service_Combined_observations_require_a_coordinated_d_2b4cb9c2", resourceCulture);
            }
        }

        public static string Trade_Service_Complete_current_orders_executions_and_portfo_d4d4d799 {
            get {
                return ResourceManager.GetString("Trade_Service_Complete_current_orders_executions_and_portfo_d4d4d799", resourceCulture);
            }
        }

        public static string Trade_Service_Complete_matching_account_and_order_snapshots_9840bb1d {
            get {
                return ResourceManager.GetString("Trade_Service_Complete_matching_account_and_order_snapshots_9840bb1d", resourceCulture);
            }
        }

        public static string Trade_Service_Completed_or_historical_9a3dfc10 {
            get {
                return ResourceManager.GetString("Trade_Service_Completed_or_historical_9a3dfc10", resourceCulture);
            }
        }

        public static string Trade_Service_Configure_reconciliation_before_observing_the_46ebe6bb {
            get {
                return ResourceManager.GetString("Trade_Service_Configure_reconciliation_before_observing_the_46ebe6bb", resourceCulture);
            }
        }

        public static string Trade_Service_Confirm_this_exact_paper_account_and_connecti_f207e783 {
            get {
                return ResourceManager.GetString("Trade_Service_Confirm_this_exact_paper_account_and_connecti_f207e783", resourceCulture);
            }
        }

        public static string Trade_Service_Connection_account_binding_lost_d4a38c8d {
            get {
                return ResourceManager.GetString("Trade_Service_Connection_account_binding_lost_d4a38c8d", resourceCulture);
            }
        }

        public static string Trade_Service_Contract_routing_risk_metadata_differs_from_t_51a5f043 {
            get {
                return ResourceManager.GetString("Trade_Service_Contract_routing_risk_metadata_differs_from_t_51a5f043", resourceCulture);
            }
        }

        public static string Trade_Service_Current_account_position_does_not_match_the_r_55b5002b {
            get {
                return ResourceManager.GetString("Trade_Service_Current_account_position_does_not_match_the_r_55b5002b", resourceCulture);
            }
        }

        public static string Trade_Service_Dispatch_clock_precedes_the_signal_or_an_earl_18a84ed8 {
            get {
                return ResourceManager.GetString("Trade_Service_Dispatch_clock_precedes_the_signal_or_an_earl_18a84ed8", resourceCulture);
            }
        }

        public static string Trade_Service_Earlier_admissible_proposals_in_this_batch_co_2c0ead2b {
            get {
                return ResourceManager.GetString("Trade_Service_Earlier_admissible_proposals_in_this_batch_co_2c0ead2b", resourceCulture);
            }
        }

        public static string Trade_Service_Earlier_exposure_evidence_changed_after_amend_a8495103 {
            get {
                return ResourceManager.GetString("Trade_Service_Earlier_exposure_evidence_changed_after_amend_a8495103", resourceCulture);
            }
        }

        public static string Trade_Service_Earlier_order_identities_or_executions_change_f7fa9d1f {
            get {
                return ResourceManager.GetString("Trade_Service_Earlier_order_identities_or_executions_change_f7fa9d1f", resourceCulture);
            }
        }

        public static string Trade_Service_Earlier_order_identities_or_executions_change_fe240491 {
            get {
                return ResourceManager.GetString("Trade_Service_Earlier_order_identities_or_executions_change_fe240491", resourceCulture);
            }
        }

        public static string Trade_Service_Entries_suspended_31ab8ce4 {
            get {
                return ResourceManager.GetString("Trade_Service_Entries_suspended_31ab8ce4", resourceCulture);
            }
        }

        public static string Trade_Service_Entry_expiry_must_be_in_the_next_24_hours_16451bcd {
            get {
                return ResourceManager.GetString("Trade_Service_Entry_expiry_must_be_in_the_next_24_hours_16451bcd", resourceCulture);
            }
        }

        public static string Trade_Service_Entry_refused_The_risk_decision_could_not_be__ee82942d {
            get {
                return ResourceManager.GetString("Trade_Service_Entry_refused_The_risk_decision_could_not_be__ee82942d", resourceCulture);
            }
        }

        public static string Trade_Service_Entry_reservation_f5191774 {
            get {
                return ResourceManager.GetString("Trade_Service_Entry_reservation_f5191774", resourceCulture);
            }
        }

        public static string Trade_Service_Every_existing_position_needs_a_fresh_valuati_31219acb {
            get {
                return ResourceManager.GetString("Trade_Service_Every_existing_position_needs_a_fresh_valuati_31219acb", resourceCulture);
            }
        }

        public static string Trade_Service_Every_new_protection_exit_must_be_observed_in_8e52adf3 {
            get {
                return ResourceManager.GetString("Trade_Service_Every_new_protection_exit_must_be_observed_in_8e52adf3", resourceCulture);
            }
        }

        public static string Trade_Service_Every_owned_order_needs_a_current_exact_ident_92ccd616 {
            get {
                return ResourceManager.GetString("Trade_Service_Every_owned_order_needs_a_current_exact_ident_92ccd616", resourceCulture);
            }
        }

        public static string Trade_Service_Exact_YM_endpoint_unavailable_after_the_5_s_r_7344ec4e {
            get {
                return ResourceManager.GetString("Trade_Service_Exact_YM_endpoint_unavailable_after_the_5_s_r_7344ec4e", resourceCulture);
            }
        }

        public static string Trade_Service_Explicit_paper_confirmation_is_required_for_t_dec609b2 {
            get {
                return ResourceManager.GetString("Trade_Service_Explicit_paper_confirmation_is_required_for_t_dec609b2", resourceCulture);
            }
        }

        public static string Trade_Service_Explicit_paper_session_confirmation_is_requir_5900a6de {
            get {
                return ResourceManager.GetString("Trade_Service_Explicit_paper_session_confirmation_is_requir_5900a6de", resourceCulture);
            }
        }

        public static string Trade_Service_Explicit_risk_currency_stop_budget_fees_and_f_5338bbf2 {
            get {
                return ResourceManager.GetString("Trade_Service_Explicit_risk_currency_stop_budget_fees_and_f_5338bbf2", resourceCulture);
            }
        }

        public static string Trade_Service_FIFO_within_each_account_contract_across_stra_c29009e0 {
            get {
                return ResourceManager.GetString("Trade_Service_FIFO_within_each_account_contract_across_stra_c29009e0", resourceCulture);
            }
        }

        public static string Trade_Service_First_cancel_and_reconcile_all_working_entry__70601e30 {
            get {
                return ResourceManager.GetString("Trade_Service_First_cancel_and_reconcile_all_working_entry__70601e30", resourceCulture);
            }
        }

        public static string Trade_Service_Fresh_0_RealizedPnL_and_UnrealizedPnL_are_not_0a18d336 {
            get {
                return ResourceManager.GetString("Trade_Service_Fresh_0_RealizedPnL_and_UnrealizedPnL_are_not_0a18d336", resourceCulture);
            }
        }

        public static string Trade_Service_Fresh_live_price_currency_and_multiplier_requ_a3e2946d {
            get {
                return ResourceManager.GetString("Trade_Service_Fresh_live_price_currency_and_multiplier_requ_a3e2946d", resourceCulture);
            }
        }

        public static string Trade_Service_FTF_0_suspension_1_signal_blocked_8c7056b0 {
            get {
                return ResourceManager.GetString("Trade_Service_FTF_0_suspension_1_signal_blocked_8c7056b0", resourceCulture);
            }
        }

        public static string Trade_Service_FTF_block_not_aligned_exact_YM_endpoint_missi_3cc2698e {
            get {
                return ResourceManager.GetString("Trade_Service_FTF_block_not_aligned_exact_YM_endpoint_missi_3cc2698e", resourceCulture);
            }
        }

        public static string Trade_Service_FTF_signal_does_not_belong_to_this_recorded_e_59c158e8 {
            get {
                return ResourceManager.GetString("Trade_Service_FTF_signal_does_not_belong_to_this_recorded_e_59c158e8", resourceCulture);
            }
        }

        public static string Trade_Service_Git_40952ba4_Strategy_Discretionnary_5213230c {
            get {
                return ResourceManager.GetString("Trade_Service_Git_40952ba4_Strategy_Discretionnary_5213230c", resourceCulture);
            }
        }

        public static string Trade_Service_Global_strategy_0_74f2a290 {
            get {
                return ResourceManager.GetString("Trade_Service_Global_strategy_0_74f2a290", resourceCulture);
            }
        }

        public static string Trade_Service_Global_strategy_1be90c59 {
            get {
                return ResourceManager.GetString("Trade_Service_Global_strategy_1be90c59", resourceCulture);
            }
        }

        public static string Trade_Service_Historical_unavailable_account_snapshot_05a8044b {
            get {
                return ResourceManager.GetString("Trade_Service_Historical_unavailable_account_snapshot_05a8044b", resourceCulture);
            }
        }
    }
}
