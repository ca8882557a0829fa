namespace DorneRa.Desktop.Localization {
    public partial class Strings {

        public static string Trade_Service_Position_receipt_predates_the_current_portfol_4a56cf31 {
            get {
                return ResourceManager.GetString("Trade_Service_Position_receipt_predates_the_current_portfol_4a56cf31", resourceCulture);
            }
        }
        
        public static string Trade_Service_Position_snapshot_is_incomplete_this_quantity_f1d5312e {
            get {
                return ResourceManager.GetString("Trade_Service_Position_snapshot_is_incomplete_this_quantity_f1d5312e", resourceCulture);
            }
        }
        
        public static string Trade_Service_Positive_bars_too_infrequent_1cbf9ff4 {
            get {
                return ResourceManager.GetString("Trade_Service_Positive_bars_too_infrequent_1cbf9ff4", resourceCulture);
            }
        }
        
        public static string Trade_Service_Preloading_history_45a9f8d4 {
            get {
                return ResourceManager.GetString("Trade_Service_Preloading_history_45a9f8d4", resourceCulture);
            }
        }
        
        public static string Trade_Service_Prepared_for_review_nothing_has_been_transmit_12e88e0f {
            get {
                return ResourceManager.GetString("Trade_Service_Prepared_for_review_nothing_has_been_transmit_12e88e0f", resourceCulture);
            }
        }
        
        public static string Trade_Service_Prepared_IDs_are_no_longer_valid_Discard_this_c2fbc5f5 {
            get {
                return ResourceManager.GetString("Trade_Service_Prepared_IDs_are_no_longer_valid_Discard_this_c2fbc5f5", resourceCulture);
            }
        }
        
        public static string Trade_Service_Previously_recorded_orders_remain_unverified__dc7c7f16 {
            get {
                return ResourceManager.GetString("Trade_Service_Previously_recorded_orders_remain_unverified__dc7c7f16", resourceCulture);
            }
        }
        
        public static string Trade_Service_Previously_recorded_working_orders_remain_unv_55f32197 {
            get {
                return ResourceManager.GetString("Trade_Service_Previously_recorded_working_orders_remain_unv_55f32197", resourceCulture);
            }
        }
        
        public static string Trade_Service_Prices_must_align_with_the_contract_s_known_m_f0c6da43 {
            get {
                return ResourceManager.GetString("Trade_Service_Prices_must_align_with_the_contract_s_known_m_f0c6da43", resourceCulture);
            }
        }
        
        public static string Trade_Service_Prices_must_align_with_the_selected_exchange__8e5caa7a {
            get {
                return ResourceManager.GetString("Trade_Service_Prices_must_align_with_the_selected_exchange__8e5caa7a", resourceCulture);
            }
        }
        
        public static string Trade_Service_Prior_exposure_evidence_changed_after_OCA_ame_b5bf7cba {
            get {
                return ResourceManager.GetString("Trade_Service_Prior_exposure_evidence_changed_after_OCA_ame_b5bf7cba", resourceCulture);
            }
        }
        
        public static string Trade_Service_Protection_already_claimed_or_resolved_Reconc_ec209a0b {
            get {
                return ResourceManager.GetString("Trade_Service_Protection_already_claimed_or_resolved_Reconc_ec209a0b", resourceCulture);
            }
        }
        
        public static string Trade_Service_Protection_cannot_exceed_the_original_reviewe_dad04dd8 {
            get {
                return ResourceManager.GetString("Trade_Service_Protection_cannot_exceed_the_original_reviewe_dad04dd8", resourceCulture);
            }
        }
        
        public static string Trade_Service_Protection_claimed_durably_interruption_requi_1cbe25a2 {
            get {
                return ResourceManager.GetString("Trade_Service_Protection_claimed_durably_interruption_requi_1cbe25a2", resourceCulture);
            }
        }
        
        public static string Trade_Service_Protection_IDs_or_connection_changed_Discard__9f8902f8 {
            get {
                return ResourceManager.GetString("Trade_Service_Protection_IDs_or_connection_changed_Discard__9f8902f8", resourceCulture);
            }
        }
        
        public static string Trade_Service_Protection_outcome_uncertain_reconcile_withou_5b3c1982 {
            get {
                return ResourceManager.GetString("Trade_Service_Protection_outcome_uncertain_reconcile_withou_5b3c1982", resourceCulture);
            }
        }
        
        public static string Trade_Service_Protection_stopped_before_transport_a0098969 {
            get {
                return ResourceManager.GetString("Trade_Service_Protection_stopped_before_transport_a0098969", resourceCulture);
            }
        }
        
        public static string Trade_Service_Protection_storage_is_not_configured_7a56ef67 {
            get {
                return ResourceManager.GetString("Trade_Service_Protection_storage_is_not_configured_7a56ef67", resourceCulture);
            }
        }
        
        public static string Trade_Service_Provide_a_strategy_reference_label_of_at_most_0452b362 {
            get {
                return ResourceManager.GetString("Trade_Service_Provide_a_strategy_reference_label_of_at_most_0452b362", resourceCulture);
            }
        }
        
        public static string Trade_Service_Quote_components_unobserved_stale_or_future_d_8f744419 {
            get {
                return ResourceManager.GetString("Trade_Service_Quote_components_unobserved_stale_or_future_d_8f744419", resourceCulture);
            }
        }
        
        public static string Trade_Service_Quote_market_reference_or_halt_state_is_unava_8e36936c {
            get {
                return ResourceManager.GetString("Trade_Service_Quote_market_reference_or_halt_state_is_unava_8e36936c", resourceCulture);
            }
        }
        
        public static string Trade_Service_Ready_entries_disabled_9f3e2e0b {
            get {
                return ResourceManager.GetString("Trade_Service_Ready_entries_disabled_9f3e2e0b", resourceCulture);
            }
        }
        
        public static string Trade_Service_Receipt_timestamp_is_ahead_of_the_session_clo_8c690438 {
            get {
                return ResourceManager.GetString("Trade_Service_Receipt_timestamp_is_ahead_of_the_session_clo_8c690438", resourceCulture);
            }
        }
        
        public static string Trade_Service_Recent_IB_response_valuation_time_not_supplie_f15a0373 {
            get {
                return ResourceManager.GetString("Trade_Service_Recent_IB_response_valuation_time_not_supplie_f15a0373", resourceCulture);
            }
        }
        
        public static string Trade_Service_Recent_response_some_amounts_are_unset_by_IB_00517f4b {
            get {
                return ResourceManager.GetString("Trade_Service_Recent_response_some_amounts_are_unset_by_IB_00517f4b", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reconcile_protection_first_amend_the_selected_32a420d9 {
            get {
                return ResourceManager.GetString("Trade_Service_Reconcile_protection_first_amend_the_selected_32a420d9", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reconcile_the_bracket_s_executions_quantities_5fa41520 {
            get {
                return ResourceManager.GetString("Trade_Service_Reconcile_the_bracket_s_executions_quantities_5fa41520", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reconcile_the_owned_replacement_stop_before_c_fbc5f544 {
            get {
                return ResourceManager.GetString("Trade_Service_Reconcile_the_owned_replacement_stop_before_c_fbc5f544", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reconcile_the_parent_intention_and_acknowledg_4518d678 {
            get {
                return ResourceManager.GetString("Trade_Service_Reconcile_the_parent_intention_and_acknowledg_4518d678", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reconcile_the_pending_cancellation_of_this_pr_5cc60e3e {
            get {
                return ResourceManager.GetString("Trade_Service_Reconcile_the_pending_cancellation_of_this_pr_5cc60e3e", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reconcile_the_replacement_stop_and_current_si_a05ed248 {
            get {
                return ResourceManager.GetString("Trade_Service_Reconcile_the_replacement_stop_and_current_si_a05ed248", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reconcile_the_replacement_stop_before_schedul_872c23fa {
            get {
                return ResourceManager.GetString("Trade_Service_Reconcile_the_replacement_stop_before_schedul_872c23fa", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reconcile_with_IB_before_further_action_ab109d24 {
            get {
                return ResourceManager.GetString("Trade_Service_Reconcile_with_IB_before_further_action_ab109d24", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reconciled_entry_execution_price_is_required_d3e1bdca {
            get {
                return ResourceManager.GetString("Trade_Service_Reconciled_entry_execution_price_is_required_d3e1bdca", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reconstructing_the_recorded_prefix_proposals__10dcfe69 {
            get {
                return ResourceManager.GetString("Trade_Service_Reconstructing_the_recorded_prefix_proposals__10dcfe69", resourceCulture);
            }
        }
        
        public static string Trade_Service_Recorded_amendment_risk_result_differs_from_i_724ccf8e {
            get {
                return ResourceManager.GetString("Trade_Service_Recorded_amendment_risk_result_differs_from_i_724ccf8e", resourceCulture);
            }
        }
        
        public static string Trade_Service_Recorded_evidence_does_not_authorize_a_resend_2164ddaa {
            get {
                return ResourceManager.GetString("Trade_Service_Recorded_evidence_does_not_authorize_a_resend_2164ddaa", resourceCulture);
            }
        }
        
        public static string Trade_Service_Recorded_snapshot_started_b4d6868d {
            get {
                return ResourceManager.GetString("Trade_Service_Recorded_snapshot_started_b4d6868d", resourceCulture);
            }
        }
        
        public static string Trade_Service_Recovery_required_3d6d38a4 {
            get {
                return ResourceManager.GetString("Trade_Service_Recovery_required_3d6d38a4", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reference_anchor_unavailable_a05cd809 {
            get {
                return ResourceManager.GetString("Trade_Service_Reference_anchor_unavailable_a05cd809", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reference_prices_available_FR_US_strategy_reg_4175d719 {
            get {
                return ResourceManager.GetString("Trade_Service_Reference_prices_available_FR_US_strategy_reg_4175d719", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refresh_a_complete_portfolio_after_the_replac_94021af8 {
            get {
                return ResourceManager.GetString("Trade_Service_Refresh_a_complete_portfolio_after_the_replac_94021af8", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refresh_and_complete_the_broker_snapshot_afte_d89f1154 {
            get {
                return ResourceManager.GetString("Trade_Service_Refresh_and_complete_the_broker_snapshot_afte_d89f1154", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refresh_and_complete_the_order_execution_snap_32491122 {
            get {
                return ResourceManager.GetString("Trade_Service_Refresh_and_complete_the_order_execution_snap_32491122", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refresh_both_OCA_exits_after_amendment_1f5f8a71 {
            get {
                return ResourceManager.GetString("Trade_Service_Refresh_both_OCA_exits_after_amendment_1f5f8a71", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refresh_complete_account_and_order_snapshots__4d55ce97 {
            get {
                return ResourceManager.GetString("Trade_Service_Refresh_complete_account_and_order_snapshots__4d55ce97", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refresh_complete_orders_executions_and_portfo_a8020b48 {
            get {
                return ResourceManager.GetString("Trade_Service_Refresh_complete_orders_executions_and_portfo_a8020b48", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refresh_complete_orders_executions_and_portfo_e0e6d971 {
            get {
                return ResourceManager.GetString("Trade_Service_Refresh_complete_orders_executions_and_portfo_e0e6d971", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refresh_the_complete_native_stop_parameters_b_7d939027 {
            get {
                return ResourceManager.GetString("Trade_Service_Refresh_the_complete_native_stop_parameters_b_7d939027", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refresh_the_complete_order_execution_snapshot_d4762f57 {
            get {
                return ResourceManager.GetString("Trade_Service_Refresh_the_complete_order_execution_snapshot_d4762f57", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refresh_the_full_native_order_parameters_befo_0c12b3e7 {
            get {
                return ResourceManager.GetString("Trade_Service_Refresh_the_full_native_order_parameters_befo_0c12b3e7", resourceCulture);
            }
        }
        
        public static string Trade_Service_Refreshing_or_changing_the_selected_trading_a_1c83ba07 {
            get {
                return ResourceManager.GetString("Trade_Service_Refreshing_or_changing_the_selected_trading_a_1c83ba07", resourceCulture);
            }
        }
        
        public static string Trade_Service_Regular_session_calendar_unavailable_312ae9f6 {
            get {
                return ResourceManager.GetString("Trade_Service_Regular_session_calendar_unavailable_312ae9f6", resourceCulture);
            }
        }
        
        public static string Trade_Service_Remaining_positions_0_non_zero_position_s_obs_af05fe6c {
            get {
                return ResourceManager.GetString("Trade_Service_Remaining_positions_0_non_zero_position_s_obs_af05fe6c", resourceCulture);
            }
        }
        
        public static string Trade_Service_Remaining_positions_none_observed_in_the_late_e35d45ff {
            get {
                return ResourceManager.GetString("Trade_Service_Remaining_positions_none_observed_in_the_late_e35d45ff", resourceCulture);
            }
        }
        
        public static string Trade_Service_Remaining_positions_the_position_snapshot_is__27260931 {
            get {
                return ResourceManager.GetString("Trade_Service_Remaining_positions_the_position_snapshot_is__27260931", resourceCulture);
            }
        }
        
        public static string Trade_Service_Replacement_OCA_exits_and_effective_fills_are_1d11f16e {
            get {
                return ResourceManager.GetString("Trade_Service_Replacement_OCA_exits_and_effective_fills_are_1d11f16e", resourceCulture);
            }
        }
        
        public static string Trade_Service_Replacement_stop_not_found_89b9e68d {
            get {
                return ResourceManager.GetString("Trade_Service_Replacement_stop_not_found_89b9e68d", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reported_account_value_broker_reset_valuation_b8e9548d {
            get {
                return ResourceManager.GetString("Trade_Service_Reported_account_value_broker_reset_valuation_b8e9548d", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reported_realized_and_unrealized_P_L_are_requ_5eda3e7a {
            get {
                return ResourceManager.GetString("Trade_Service_Reported_realized_and_unrealized_P_L_are_requ_5eda3e7a", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reported_realized_plus_unrealized_P_L_is_0_N2_e5120885 {
            get {
                return ResourceManager.GetString("Trade_Service_Reported_realized_plus_unrealized_P_L_is_0_N2_e5120885", resourceCulture);
            }
        }
        
        public static string Trade_Service_Requires_a_qualified_FIFO_trade_accounting_pe_c932d13e {
            get {
                return ResourceManager.GetString("Trade_Service_Requires_a_qualified_FIFO_trade_accounting_pe_c932d13e", resourceCulture);
            }
        }
        
        public static string Trade_Service_Requires_strategy_attributed_FIFO_trade_accou_881c1222 {
            get {
                return ResourceManager.GetString("Trade_Service_Requires_strategy_attributed_FIFO_trade_accou_881c1222", resourceCulture);
            }
        }
        
        public static string Trade_Service_Resolve_or_discard_pending_account_commands_b_45043a90 {
            get {
                return ResourceManager.GetString("Trade_Service_Resolve_or_discard_pending_account_commands_b_45043a90", resourceCulture);
            }
        }
        
        public static string Trade_Service_Resolve_or_discard_pending_account_commands_b_883f9ff1 {
            get {
                return ResourceManager.GetString("Trade_Service_Resolve_or_discard_pending_account_commands_b_883f9ff1", resourceCulture);
            }
        }
        
        public static string Trade_Service_Resolve_other_prepared_or_unresolved_account__dbd1ee59 {
            get {
                return ResourceManager.GetString("Trade_Service_Resolve_other_prepared_or_unresolved_account__dbd1ee59", resourceCulture);
            }
        }
        
        public static string Trade_Service_Restart_DorneRa_to_rebuild_its_context_3d8e3d38 {
            get {
                return ResourceManager.GetString("Trade_Service_Restart_DorneRa_to_rebuild_its_context_3d8e3d38", resourceCulture);
            }
        }
        
        public static string Trade_Service_Retrospective_account_study_using_operator_de_16ca14d5 {
            get {
                return ResourceManager.GetString("Trade_Service_Retrospective_account_study_using_operator_de_16ca14d5", resourceCulture);
            }
        }
        
        public static string Trade_Service_Review_and_acknowledge_that_cancelling_this_l_9f701649 {
            get {
                return ResourceManager.GetString("Trade_Service_Review_and_acknowledge_that_cancelling_this_l_9f701649", resourceCulture);
            }
        }
        
        public static string Trade_Service_Review_price_changes_separately_from_exit_qua_f9ad6564 {
            get {
                return ResourceManager.GetString("Trade_Service_Review_price_changes_separately_from_exit_qua_f9ad6564", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reviewed_orders_executions_position_or_connec_bb39420c {
            get {
                return ResourceManager.GetString("Trade_Service_Reviewed_orders_executions_position_or_connec_bb39420c", resourceCulture);
            }
        }
        
        public static string Trade_Service_Reviewed_orders_executions_position_risk_or_c_01f469be {
            get {
                return ResourceManager.GetString("Trade_Service_Reviewed_orders_executions_position_risk_or_c_01f469be", resourceCulture);
            }
        }
        
        public static string Trade_Service_Risk_limits_and_currency_must_be_explicitly_v_1524bdd6 {
            get {
                return ResourceManager.GetString("Trade_Service_Risk_limits_and_currency_must_be_explicitly_v_1524bdd6", resourceCulture);
            }
        }
        
        public static string Trade_Service_Risk_rejection_and_event_identities_stage_or__fc575882 {
            get {
                return ResourceManager.GetString("Trade_Service_Risk_rejection_and_event_identities_stage_or__fc575882", resourceCulture);
            }
        }
        
        public static string Trade_Service_Root_external_fc9c73aa {
            get {
                return ResourceManager.GetString("Trade_Service_Root_external_fc9c73aa", resourceCulture);
            }
        }
        
        public static string Trade_Service_Routing_requires_a_resolved_stock_future_cont_b212cf28 {
            get {
                return ResourceManager.GetString("Trade_Service_Routing_requires_a_resolved_stock_future_cont_b212cf28", resourceCulture);
            }
        }
        
        public static string Trade_Service_Scheduled_close_requires_explained_execution__f6afb2e0 {
            get {
                return ResourceManager.GetString("Trade_Service_Scheduled_close_requires_explained_execution__f6afb2e0", resourceCulture);
            }
        }
        
        public static string Trade_Service_Scheduled_closure_requires_a_current_ten_minu_da58d1f0 {
            get {
                return ResourceManager.GetString("Trade_Service_Scheduled_closure_requires_a_current_ten_minu_da58d1f0", resourceCulture);
            }
        }
        
        public static string Trade_Service_Select_a_claimed_or_uncertain_liquidation_83301084 {
            get {
                return ResourceManager.GetString("Trade_Service_Select_a_claimed_or_uncertain_liquidation_83301084", resourceCulture);
            }
        }
        
        public static string Trade_Service_Select_a_claimed_or_uncertain_replacement_pro_a449c83f {
            get {
                return ResourceManager.GetString("Trade_Service_Select_a_claimed_or_uncertain_replacement_pro_a449c83f", resourceCulture);
            }
        }
        
        public static string Trade_Service_Select_a_transmitted_or_uncertain_amendment_176d6581 {
            get {
                return ResourceManager.GetString("Trade_Service_Select_a_transmitted_or_uncertain_amendment_176d6581", resourceCulture);
            }
        }
        
        public static string Trade_Service_Select_a_transmitted_or_uncertain_cancellatio_b2ffd6d1 {
            get {
                return ResourceManager.GetString("Trade_Service_Select_a_transmitted_or_uncertain_cancellatio_b2ffd6d1", resourceCulture);
            }
        }
        
        public static string Trade_Service_Select_a_working_order_with_known_cumulative__e170ebbc {
            get {
                return ResourceManager.GetString("Trade_Service_Select_a_working_order_with_known_cumulative__e170ebbc", resourceCulture);
            }
        }
        
        public static string Trade_Service_Select_an_account_reported_by_the_connected_b_53c803ce {
            get {
                return ResourceManager.GetString("Trade_Service_Select_an_account_reported_by_the_connected_b_53c803ce", resourceCulture);
            }
        }
        
        public static string Trade_Service_Select_an_observed_leg_of_a_transmitted_IBDes_3dec9bf2 {
            get {
                return ResourceManager.GetString("Trade_Service_Select_an_observed_leg_of_a_transmitted_IBDes_3dec9bf2", resourceCulture);
            }
        }
        
        public static string Trade_Service_Select_an_unambiguous_FCE_YM_pair_8f84dade {
            get {
                return ResourceManager.GetString("Trade_Service_Select_an_unambiguous_FCE_YM_pair_8f84dade", resourceCulture);
            }
        }
        
        public static string Trade_Service_Source_0_is_missing_or_ambiguous_Select_an_ex_30e6b8e0 {
            get {
                return ResourceManager.GetString("Trade_Service_Source_0_is_missing_or_ambiguous_Select_an_ex_30e6b8e0", resourceCulture);
            }
        }
        
        public static string Trade_Service_Source_and_benchmark_are_the_same_contract_c66fe2b2 {
            get {
                return ResourceManager.GetString("Trade_Service_Source_and_benchmark_are_the_same_contract_c66fe2b2", resourceCulture);
            }
        }
        
        public static string Trade_Service_Stock_anchor_unavailable_cae45a2e {
            get {
                return ResourceManager.GetString("Trade_Service_Stock_anchor_unavailable_cae45a2e", resourceCulture);
            }
        }
        
        public static string Trade_Service_Stop_risk_plus_estimated_fees_exceeds_its_lim_0f92a581 {
            get {
                return ResourceManager.GetString("Trade_Service_Stop_risk_plus_estimated_fees_exceeds_its_lim_0f92a581", resourceCulture);
            }
        }
        
        public static string Trade_Service_Stopped_before_any_transport_call_6cfd7f1f {
            get {
                return ResourceManager.GetString("Trade_Service_Stopped_before_any_transport_call_6cfd7f1f", resourceCulture);
            }
        }
        
        public static string Trade_Service_Stopped_before_the_transport_call_7793018b {
            get {
                return ResourceManager.GetString("Trade_Service_Stopped_before_the_transport_call_7793018b", resourceCulture);
            }
        }
        
        public static string Trade_Service_Strategy_0_stop_risk_exceeds_the_supported_nu_b3fc3cbd {
            get {
                return ResourceManager.GetString("Trade_Service_Strategy_0_stop_risk_exceeds_the_supported_nu_b3fc3cbd", resourceCulture);
            }
        }
        
        public static string Trade_Service_Strategy_paper_consent_must_be_bounded_to_0_N_44220b40 {
            get {
                return ResourceManager.GetString("Trade_Service_Strategy_paper_consent_must_be_bounded_to_0_N_44220b40", resourceCulture);
            }
        }
        
        public static string Trade_Service_Submission_outcome_uncertain_3e760004 {
            get {
                return ResourceManager.GetString("Trade_Service_Submission_outcome_uncertain_3e760004", resourceCulture);
            }
        }
        
        public static string Trade_Service_Sufficient_shortable_stock_has_not_been_confi_47fe986d {
            get {
                return ResourceManager.GetString("Trade_Service_Sufficient_shortable_stock_has_not_been_confi_47fe986d", resourceCulture);
            }
        }
        
        public static string Trade_Service_Suspension_status_unavailable_signal_blocked_a432d25d {
            get {
                return ResourceManager.GetString("Trade_Service_Suspension_status_unavailable_signal_blocked_a432d25d", resourceCulture);
            }
        }
        
        public static string Trade_Service_Terminal_orders_effective_executions_and_the__81fc8a60 {
            get {
                return ResourceManager.GetString("Trade_Service_Terminal_orders_effective_executions_and_the__81fc8a60", resourceCulture);
            }
        }
        
        public static string Trade_Service_Terminal_status_could_not_be_recorded_the_fil_1b771908 {
            get {
                return ResourceManager.GetString("Trade_Service_Terminal_status_could_not_be_recorded_the_fil_1b771908", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_account_binding_or_automatic_paper_outcom_e882a89d {
            get {
                return ResourceManager.GetString("Trade_Service_The_account_binding_or_automatic_paper_outcom_e882a89d", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_account_order_barrier_or_the_observation__e1761ede {
            get {
                return ResourceManager.GetString("Trade_Service_The_account_order_barrier_or_the_observation__e1761ede", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_account_position_does_not_match_the_OCA_e_49007b99 {
            get {
                return ResourceManager.GetString("Trade_Service_The_account_position_does_not_match_the_OCA_e_49007b99", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_active_exit_quantities_already_match_the__47d3d7d2 {
            get {
                return ResourceManager.GetString("Trade_Service_The_active_exit_quantities_already_match_the__47d3d7d2", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_amended_OCA_protection_no_longer_covers_t_f8dfdec7 {
            get {
                return ResourceManager.GetString("Trade_Service_The_amended_OCA_protection_no_longer_covers_t_f8dfdec7", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_amended_stop_s_cumulative_and_effective_f_8d6a5b75 {
            get {
                return ResourceManager.GetString("Trade_Service_The_amended_stop_s_cumulative_and_effective_f_8d6a5b75", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_amended_stop_s_execution_identity_is_cont_45e50cc2 {
            get {
                return ResourceManager.GetString("Trade_Service_The_amended_stop_s_execution_identity_is_cont_45e50cc2", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_amendment_risk_check_could_not_be_recorde_d3d16c02 {
            get {
                return ResourceManager.GetString("Trade_Service_The_amendment_risk_check_could_not_be_recorde_d3d16c02", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_bound_account_or_order_snapshot_is_not_co_7299f34a {
            get {
                return ResourceManager.GetString("Trade_Service_The_bound_account_or_order_snapshot_is_not_co_7299f34a", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_bound_broker_connection_epoch_is_no_longe_04d2956c {
            get {
                return ResourceManager.GetString("Trade_Service_The_bound_broker_connection_epoch_is_no_longe_04d2956c", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_broker_account_total_is_not_attributed_to_8c33a430 {
            get {
                return ResourceManager.GetString("Trade_Service_The_broker_account_total_is_not_attributed_to_8c33a430", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_committed_producer_completed_66c02381 {
            get {
                return ResourceManager.GetString("Trade_Service_The_committed_producer_completed_66c02381", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_configured_loss_limit_has_been_reached_38a17e7e {
            get {
                return ResourceManager.GetString("Trade_Service_The_configured_loss_limit_has_been_reached_38a17e7e", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_configured_position_order_slot_limit_has__ee2315dd {
            get {
                return ResourceManager.GetString("Trade_Service_The_configured_position_order_slot_limit_has__ee2315dd", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_contract_and_risk_limits_must_use_the_sam_ef9400d9 {
            get {
                return ResourceManager.GetString("Trade_Service_The_contract_and_risk_limits_must_use_the_sam_ef9400d9", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_contract_multiplier_is_unavailable_d5903572 {
            get {
                return ResourceManager.GetString("Trade_Service_The_contract_multiplier_is_unavailable_d5903572", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_corresponding_strategy_observation_record_9b43686e {
            get {
                return ResourceManager.GetString("Trade_Service_The_corresponding_strategy_observation_record_9b43686e", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_current_stop_trigger_is_unknown_f7b33084 {
            get {
                return ResourceManager.GetString("Trade_Service_The_current_stop_trigger_is_unknown_f7b33084", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_entry_limit_is_too_far_from_the_current_m_fc1dc8b9 {
            get {
                return ResourceManager.GetString("Trade_Service_The_entry_limit_is_too_far_from_the_current_m_fc1dc8b9", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_exact_bracket_leg_must_be_observed_once_i_c8aaecbd {
            get {
                return ResourceManager.GetString("Trade_Service_The_exact_bracket_leg_must_be_observed_once_i_c8aaecbd", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_exact_liquidation_is_not_confirmed_filled_e21bfaf6 {
            get {
                return ResourceManager.GetString("Trade_Service_The_exact_liquidation_is_not_confirmed_filled_e21bfaf6", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_exact_order_is_absent_or_has_changed_iden_1f736b42 {
            get {
                return ResourceManager.GetString("Trade_Service_The_exact_order_is_absent_or_has_changed_iden_1f736b42", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_exact_order_is_absent_or_rebound_No_resen_65e4a59e {
            get {
                return ResourceManager.GetString("Trade_Service_The_exact_order_is_absent_or_rebound_No_resen_65e4a59e", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_exact_order_is_terminal_This_does_not_est_70e22963 {
            get {
                return ResourceManager.GetString("Trade_Service_The_exact_order_is_terminal_This_does_not_est_70e22963", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_exact_stop_is_not_accepted_unheld_and_siz_6d71854b {
            get {
                return ResourceManager.GetString("Trade_Service_The_exact_stop_is_not_accepted_unheld_and_siz_6d71854b", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_expected_account_is_not_announced_by_the__c1a8267a {
            get {
                return ResourceManager.GetString("Trade_Service_The_expected_account_is_not_announced_by_the__c1a8267a", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_filled_or_terminal_entry_cannot_be_amende_55544a45 {
            get {
                return ResourceManager.GetString("Trade_Service_The_filled_or_terminal_entry_cannot_be_amende_55544a45", resourceCulture);
            }
        }
        
        public static string Trade_Service_The_fresh_account_position_differs_from_the_s_003f28b3 {
            get {
                return ResourceManager.GetString("Trade_Service_The_fresh_account_position_differs_from_the_s_003f28b3", resourceCulture);
            }
        }
    }
}
