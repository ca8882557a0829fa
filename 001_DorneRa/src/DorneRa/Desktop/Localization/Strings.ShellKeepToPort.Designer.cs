namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Shell_Keep_on_top_a734427 {
            get {
                return ResourceManager.GetString("Shell_Keep_on_top_a734427", resourceCulture);
            }
        }
        
        public static string Shell_Keep_permanent_local_market_archives_SQLite_ed722b1 {
            get {
                return ResourceManager.GetString("Shell_Keep_permanent_local_market_archives_SQLite_ed722b1", resourceCulture);
            }
        }
        
        public static string Shell_Keep_your_most_useful_markets_clocks_and_events__ce8c202 {
            get {
                return ResourceManager.GetString("Shell_Keep_your_most_useful_markets_clocks_and_events__ce8c202", resourceCulture);
            }
        }
        
        public static string Shell_known_trading_day_required_d5df996 {
            get {
                return ResourceManager.GetString("Shell_known_trading_day_required_d5df996", resourceCulture);
            }
        }
        
        public static string Shell_Label_74341e3 {
            get {
                return ResourceManager.GetString("Shell_Label_74341e3", resourceCulture);
            }
        }
        
        public static string Shell_Lagging_3f6a190 {
            get {
                return ResourceManager.GetString("Shell_Lagging_3f6a190", resourceCulture);
            }
        }
        
        public static string Shell_LanguageAutomatic {
            get {
                return ResourceManager.GetString("Shell_LanguageAutomatic", resourceCulture);
            }
        }
        
        public static string Shell_Last_d1c69a8 {
            get {
                return ResourceManager.GetString("Shell_Last_d1c69a8", resourceCulture);
            }
        }
        
        public static string Shell_Last_individual_transactions_uses_a_tick_by_tick_c45b006 {
            get {
                return ResourceManager.GetString("Shell_Last_individual_transactions_uses_a_tick_by_tick_c45b006", resourceCulture);
            }
        }
        
        public static string Shell_Last_recorded_0_1_2_46fedb8 {
            get {
                return ResourceManager.GetString("Shell_Last_recorded_0_1_2_46fedb8", resourceCulture);
            }
        }
        
        public static string Shell_Last_transaction_precision_requested_c0e7d82 {
            get {
                return ResourceManager.GetString("Shell_Last_transaction_precision_requested_c0e7d82", resourceCulture);
            }
        }
        
        public static string Shell_Later_bfddbf0 {
            get {
                return ResourceManager.GetString("Shell_Later_bfddbf0", resourceCulture);
            }
        }
        
        public static string Shell_Layout_presets_63820ba {
            get {
                return ResourceManager.GetString("Shell_Layout_presets_63820ba", resourceCulture);
            }
        }
        
        public static string Shell_Layout_save_failed_0_f3819e4 {
            get {
                return ResourceManager.GetString("Shell_Layout_save_failed_0_f3819e4", resourceCulture);
            }
        }
        
        public static string Shell_Leader_only_account_method_lower_ranked_candidat_df02b16 {
            get {
                return ResourceManager.GetString("Shell_Leader_only_account_method_lower_ranked_candidat_df02b16", resourceCulture);
            }
        }
        
        public static string Shell_Leading_0b38612 {
            get {
                return ResourceManager.GetString("Shell_Leading_0b38612", resourceCulture);
            }
        }
        
        public static string Shell_Legacy_import_export_68726b9 {
            get {
                return ResourceManager.GetString("Shell_Legacy_import_export_68726b9", resourceCulture);
            }
        }
        
        public static string Shell_Legend_5846955 {
            get {
                return ResourceManager.GetString("Shell_Legend_5846955", resourceCulture);
            }
        }
        
        public static string Shell_Line_ea96760 {
            get {
                return ResourceManager.GetString("Shell_Line_ea96760", resourceCulture);
            }
        }
        
        public static string Shell_Liquid_hours_0_1_6290381 {
            get {
                return ResourceManager.GetString("Shell_Liquid_hours_0_1_6290381", resourceCulture);
            }
        }
        
        public static string Shell_Live_65c821a {
            get {
                return ResourceManager.GetString("Shell_Live_65c821a", resourceCulture);
            }
        }
        
        public static string Shell_LIVE_6990f01 {
            get {
                return ResourceManager.GetString("Shell_LIVE_6990f01", resourceCulture);
            }
        }
        
        public static string Shell_Live_audio_enabled_80fb998 {
            get {
                return ResourceManager.GetString("Shell_Live_audio_enabled_80fb998", resourceCulture);
            }
        }
        
        public static string Shell_Live_audio_muted_cae897f {
            get {
                return ResourceManager.GetString("Shell_Live_audio_muted_cae897f", resourceCulture);
            }
        }
        
        public static string Shell_Live_quote_coverage_d2e3507 {
            get {
                return ResourceManager.GetString("Shell_Live_quote_coverage_d2e3507", resourceCulture);
            }
        }
        
        public static string Shell_Local_0_2116093 {
            get {
                return ResourceManager.GetString("Shell_Local_0_2116093", resourceCulture);
            }
        }
        
        public static string Shell_LocateCard {
            get {
                return ResourceManager.GetString("Shell_LocateCard", resourceCulture);
            }
        }
        
        public static string Shell_Lock_card_and_floating_window_positions_ee0fca6 {
            get {
                return ResourceManager.GetString("Shell_Lock_card_and_floating_window_positions_ee0fca6", resourceCulture);
            }
        }
        
        public static string Shell_Lock_layout_ebca30a {
            get {
                return ResourceManager.GetString("Shell_Lock_layout_ebca30a", resourceCulture);
            }
        }
        
        public static string Shell_Log_8bf95ea {
            get {
                return ResourceManager.GetString("Shell_Log_8bf95ea", resourceCulture);
            }
        }
        
        public static string Shell_Logs_0_d1d766e {
            get {
                return ResourceManager.GetString("Shell_Logs_0_d1d766e", resourceCulture);
            }
        }
        
        public static string Shell_Logs_126dd3b {
            get {
                return ResourceManager.GetString("Shell_Logs_126dd3b", resourceCulture);
            }
        }
        
        public static string Shell_Losing_exit_1b497af {
            get {
                return ResourceManager.GetString("Shell_Losing_exit_1b497af", resourceCulture);
            }
        }
        
        public static string Shell_Low_a124947 {
            get {
                return ResourceManager.GetString("Shell_Low_a124947", resourceCulture);
            }
        }
        
        public static string Shell_low_sound_updated_af53f57 {
            get {
                return ResourceManager.GetString("Shell_low_sound_updated_af53f57", resourceCulture);
            }
        }
        
        public static string Shell_Main_desk_3735abc {
            get {
                return ResourceManager.GetString("Shell_Main_desk_3735abc", resourceCulture);
            }
        }
        
        public static string Shell_Main_window_initialized_530720a {
            get {
                return ResourceManager.GetString("Shell_Main_window_initialized_530720a", resourceCulture);
            }
        }
        
        public static string Shell_Manual_tests_use_the_configured_volume_and_can_p_ad806d8 {
            get {
                return ResourceManager.GetString("Shell_Manual_tests_use_the_configured_volume_and_can_p_ad806d8", resourceCulture);
            }
        }
        
        public static string Shell_Market_569bbd7 {
            get {
                return ResourceManager.GetString("Shell_Market_569bbd7", resourceCulture);
            }
        }
        
        public static string Shell_Market_bell_46d7984 {
            get {
                return ResourceManager.GetString("Shell_Market_bell_46d7984", resourceCulture);
            }
        }
        
        public static string Shell_Market_data_d3a7b94 {
            get {
                return ResourceManager.GetString("Shell_Market_data_d3a7b94", resourceCulture);
            }
        }
        
        public static string Shell_market_data_subscription_f1877b6 {
            get {
                return ResourceManager.GetString("Shell_market_data_subscription_f1877b6", resourceCulture);
            }
        }
        
        public static string Shell_Market_events_and_workspace_logs_times_follow_th_d8fa1a5 {
            get {
                return ResourceManager.GetString("Shell_Market_events_and_workspace_logs_times_follow_th_d8fa1a5", resourceCulture);
            }
        }
        
        public static string Shell_Market_events_stay_visible_when_audio_is_off_Ope_660ffce {
            get {
                return ResourceManager.GetString("Shell_Market_events_stay_visible_when_audio_is_off_Ope_660ffce", resourceCulture);
            }
        }
        
        public static string Shell_Market_excluded_0a8b695 {
            get {
                return ResourceManager.GetString("Shell_Market_excluded_0a8b695", resourceCulture);
            }
        }
        
        public static string Shell_Market_filters_produced_a_candidate_Account_admi_3d9e7bc {
            get {
                return ResourceManager.GetString("Shell_Market_filters_produced_a_candidate_Account_admi_3d9e7bc", resourceCulture);
            }
        }
        
        public static string Shell_Market_last_open_0_1_relative_strength_2_f1a2c4f {
            get {
                return ResourceManager.GetString("Shell_Market_last_open_0_1_relative_strength_2_f1a2c4f", resourceCulture);
            }
        }
        
        public static string Shell_Market_leader_0_648abcd {
            get {
                return ResourceManager.GetString("Shell_Market_leader_0_648abcd", resourceCulture);
            }
        }
        
        public static string Shell_Market_leader_3a01d3c {
            get {
                return ResourceManager.GetString("Shell_Market_leader_3a01d3c", resourceCulture);
            }
        }
        
        public static string Shell_MARKET_LEADER_9379a8e {
            get {
                return ResourceManager.GetString("Shell_MARKET_LEADER_9379a8e", resourceCulture);
            }
        }
        
        public static string Shell_Market_notifications_4a4151b {
            get {
                return ResourceManager.GetString("Shell_Market_notifications_4a4151b", resourceCulture);
            }
        }
        
        public static string Shell_Market_or_instrument_09ec44d {
            get {
                return ResourceManager.GetString("Shell_Market_or_instrument_09ec44d", resourceCulture);
            }
        }
        
        public static string Shell_Market_rank_numeric_relative_strength_descending_0747457 {
            get {
                return ResourceManager.GetString("Shell_Market_rank_numeric_relative_strength_descending_0747457", resourceCulture);
            }
        }
        
        public static string Shell_Market_sync_requires_an_activated_production_bui_146b5f8 {
            get {
                return ResourceManager.GetString("Shell_Market_sync_requires_an_activated_production_bui_146b5f8", resourceCulture);
            }
        }
        
        public static string Shell_Market_upload_interval_seconds_10_300_e7f68de {
            get {
                return ResourceManager.GetString("Shell_Market_upload_interval_seconds_10_300_e7f68de", resourceCulture);
            }
        }
        
        public static string Shell_Market_views_ee8d25e {
            get {
                return ResourceManager.GetString("Shell_Market_views_ee8d25e", resourceCulture);
            }
        }
        
        public static string Shell_Market_views_trading_windows_and_tools_9fd215f {
            get {
                return ResourceManager.GetString("Shell_Market_views_trading_windows_and_tools_9fd215f", resourceCulture);
            }
        }
        
        public static string Shell_Markets_c3c49d3 {
            get {
                return ResourceManager.GetString("Shell_Markets_c3c49d3", resourceCulture);
            }
        }
        
        public static string Shell_Master_audio_2767724 {
            get {
                return ResourceManager.GetString("Shell_Master_audio_2767724", resourceCulture);
            }
        }
        
        public static string Shell_Maximized_892fc25 {
            get {
                return ResourceManager.GetString("Shell_Maximized_892fc25", resourceCulture);
            }
        }
        
        public static string Shell_Measuring_8945ea3 {
            get {
                return ResourceManager.GetString("Shell_Measuring_8945ea3", resourceCulture);
            }
        }
        
        public static string Shell_Memory_89c8a28 {
            get {
                return ResourceManager.GetString("Shell_Memory_89c8a28", resourceCulture);
            }
        }
        
        public static string Shell_Message_68f4145 {
            get {
                return ResourceManager.GetString("Shell_Message_68f4145", resourceCulture);
            }
        }
        
        public static string Shell_Metric_b2bb760 {
            get {
                return ResourceManager.GetString("Shell_Metric_b2bb760", resourceCulture);
            }
        }
        
        public static string Shell_Minimum_amount_currency_b813686 {
            get {
                return ResourceManager.GetString("Shell_Minimum_amount_currency_b813686", resourceCulture);
            }
        }
        
        public static string Shell_Minimum_quantity_e3df829 {
            get {
                return ResourceManager.GetString("Shell_Minimum_quantity_e3df829", resourceCulture);
            }
        }
        
        public static string Shell_Missing_instrument_0_fa6d4d8 {
            get {
                return ResourceManager.GetString("Shell_Missing_instrument_0_fa6d4d8", resourceCulture);
            }
        }
        
        public static string Shell_Move_left_within_this_row_968afc8 {
            get {
                return ResourceManager.GetString("Shell_Move_left_within_this_row_968afc8", resourceCulture);
            }
        }
        
        public static string Shell_Move_right_within_this_row_1713d0b {
            get {
                return ResourceManager.GetString("Shell_Move_right_within_this_row_1713d0b", resourceCulture);
            }
        }
        
        public static string Shell_multiplier_unavailable_2b66bc5 {
            get {
                return ResourceManager.GetString("Shell_multiplier_unavailable_2b66bc5", resourceCulture);
            }
        }
        
        public static string Shell_Name_709a232 {
            get {
                return ResourceManager.GetString("Shell_Name_709a232", resourceCulture);
            }
        }
        
        public static string Shell_Neutral_4bd2913 {
            get {
                return ResourceManager.GetString("Shell_Neutral_4bd2913", resourceCulture);
            }
        }
        
        public static string Shell_New_6403f2b {
            get {
                return ResourceManager.GetString("Shell_New_6403f2b", resourceCulture);
            }
        }
        
        public static string Shell_New_connection_ac979fe {
            get {
                return ResourceManager.GetString("Shell_New_connection_ac979fe", resourceCulture);
            }
        }
        
        public static string Shell_New_entries_were_disabled_when_this_block_was_co_01f9ec8 {
            get {
                return ResourceManager.GetString("Shell_New_entries_were_disabled_when_this_block_was_co_01f9ec8", resourceCulture);
            }
        }
        
        public static string Shell_New_high_b70d35c {
            get {
                return ResourceManager.GetString("Shell_New_high_b70d35c", resourceCulture);
            }
        }
        
        public static string Shell_New_indicator_937416e {
            get {
                return ResourceManager.GetString("Shell_New_indicator_937416e", resourceCulture);
            }
        }
        
        public static string Shell_New_low_6781c14 {
            get {
                return ResourceManager.GetString("Shell_New_low_6781c14", resourceCulture);
            }
        }
        
        public static string Shell_New_proposals_0_automatic_entries_1_407d7af {
            get {
                return ResourceManager.GetString("Shell_New_proposals_0_automatic_entries_1_407d7af", resourceCulture);
            }
        }
        
        public static string Shell_New_proposals_disabled_ee3a47d {
            get {
                return ResourceManager.GetString("Shell_New_proposals_disabled_ee3a47d", resourceCulture);
            }
        }
        
        public static string Shell_New_proposals_were_disabled_for_this_event_076b0d0 {
            get {
                return ResourceManager.GetString("Shell_New_proposals_were_disabled_for_this_event_076b0d0", resourceCulture);
            }
        }
        
        public static string Shell_Next_planned_afe56f9 {
            get {
                return ResourceManager.GetString("Shell_Next_planned_afe56f9", resourceCulture);
            }
        }
        
        public static string Shell_No_0_bars_6f6b514 {
            get {
                return ResourceManager.GetString("Shell_No_0_bars_6f6b514", resourceCulture);
            }
        }
        
        public static string Shell_No_0_contract_is_available_Add_it_to_the_desk_th_47f97c6 {
            get {
                return ResourceManager.GetString("Shell_No_0_contract_is_available_Add_it_to_the_desk_th_47f97c6", resourceCulture);
            }
        }
        
        public static string Shell_No_5_min_bars_b6acb16 {
            get {
                return ResourceManager.GetString("Shell_No_5_min_bars_b6acb16", resourceCulture);
            }
        }
        
        public static string Shell_No_accepted_bracket_plan_is_available_for_this_d_bb798a6 {
            get {
                return ResourceManager.GetString("Shell_No_accepted_bracket_plan_is_available_for_this_d_bb798a6", resourceCulture);
            }
        }
        
        public static string Shell_No_account_risk_assessment_recorded_bc667f2 {
            get {
                return ResourceManager.GetString("Shell_No_account_risk_assessment_recorded_bc667f2", resourceCulture);
            }
        }
        
        public static string Shell_No_account_risk_assessment_recorded_for_this_dec_93a2866 {
            get {
                return ResourceManager.GetString("Shell_No_account_risk_assessment_recorded_for_this_dec_93a2866", resourceCulture);
            }
        }
        
        public static string Shell_No_additional_account_check_reason_recorded_e40e952 {
            get {
                return ResourceManager.GetString("Shell_No_additional_account_check_reason_recorded_e40e952", resourceCulture);
            }
        }
        
        public static string Shell_No_additional_account_check_reason_was_recorded_46916c8 {
            get {
                return ResourceManager.GetString("Shell_No_additional_account_check_reason_was_recorded_46916c8", resourceCulture);
            }
        }
        
        public static string Shell_No_benchmark_4b21b1d {
            get {
                return ResourceManager.GetString("Shell_No_benchmark_4b21b1d", resourceCulture);
            }
        }
        
        public static string Shell_No_benchmark_linked_8061e96 {
            get {
                return ResourceManager.GetString("Shell_No_benchmark_linked_8061e96", resourceCulture);
            }
        }
        
        public static string Shell_No_benchmark_relation_2dc2263 {
            get {
                return ResourceManager.GetString("Shell_No_benchmark_relation_2dc2263", resourceCulture);
            }
        }
        
        public static string Shell_No_bound_observation_5f6a755 {
            get {
                return ResourceManager.GetString("Shell_No_bound_observation_5f6a755", resourceCulture);
            }
        }
        
        public static string Shell_No_bracket_proposal_recorded_2197329 {
            get {
                return ResourceManager.GetString("Shell_No_bracket_proposal_recorded_2197329", resourceCulture);
            }
        }
        
        public static string Shell_No_candidate_604afd2 {
            get {
                return ResourceManager.GetString("Shell_No_candidate_604afd2", resourceCulture);
            }
        }
        
        public static string Shell_No_candidate_passed_the_market_filters_a653206 {
            get {
                return ResourceManager.GetString("Shell_No_candidate_passed_the_market_filters_a653206", resourceCulture);
            }
        }
        
        public static string Shell_No_capture_queue_measurement_available_e1175e1 {
            get {
                return ResourceManager.GetString("Shell_No_capture_queue_measurement_available_e1175e1", resourceCulture);
            }
        }
        
        public static string Shell_No_chart_bars_811ecce {
            get {
                return ResourceManager.GetString("Shell_No_chart_bars_811ecce", resourceCulture);
            }
        }
        
        public static string Shell_No_connection_selected_26dd882 {
            get {
                return ResourceManager.GetString("Shell_No_connection_selected_26dd882", resourceCulture);
            }
        }
        
        public static string Shell_No_entry_proposal_dd5a9ab {
            get {
                return ResourceManager.GetString("Shell_No_entry_proposal_dd5a9ab", resourceCulture);
            }
        }
        
        public static string Shell_No_entry_signal_80d2f81 {
            get {
                return ResourceManager.GetString("Shell_No_entry_signal_80d2f81", resourceCulture);
            }
        }
        
        public static string Shell_No_execution_in_the_loaded_history_48e985a {
            get {
                return ResourceManager.GetString("Shell_No_execution_in_the_loaded_history_48e985a", resourceCulture);
            }
        }
        
        public static string Shell_No_free_position_slot_was_recorded_83fba80 {
            get {
                return ResourceManager.GetString("Shell_No_free_position_slot_was_recorded_83fba80", resourceCulture);
            }
        }
        
        public static string Shell_No_instrument_selected_fdcb841 {
            get {
                return ResourceManager.GetString("Shell_No_instrument_selected_fdcb841", resourceCulture);
            }
        }
        
        public static string Shell_No_known_net_outcomes_f65e720 {
            get {
                return ResourceManager.GetString("Shell_No_known_net_outcomes_f65e720", resourceCulture);
            }
        }
        
        public static string Shell_No_matched_closes_be83e2d {
            get {
                return ResourceManager.GetString("Shell_No_matched_closes_be83e2d", resourceCulture);
            }
        }
        
        public static string Shell_No_matching_contracts_Try_another_symbol_621feac {
            get {
                return ResourceManager.GetString("Shell_No_matching_contracts_Try_another_symbol_621feac", resourceCulture);
            }
        }
        
        public static string Shell_No_occurrence_in_the_next_16_days_available_cale_d809eb8 {
            get {
                return ResourceManager.GetString("Shell_No_occurrence_in_the_next_16_days_available_cale_d809eb8", resourceCulture);
            }
        }
        
        public static string Shell_No_preview_d7eb646 {
            get {
                return ResourceManager.GetString("Shell_No_preview_d7eb646", resourceCulture);
            }
        }
        
        public static string Shell_No_preview_time_zone_unavailable_d7dee17 {
            get {
                return ResourceManager.GetString("Shell_No_preview_time_zone_unavailable_d7dee17", resourceCulture);
            }
        }
        
        public static string Shell_NO_QUOTE_55152fe {
            get {
                return ResourceManager.GetString("Shell_NO_QUOTE_55152fe", resourceCulture);
            }
        }
        
        public static string Shell_No_recent_extreme_142e385 {
            get {
                return ResourceManager.GetString("Shell_No_recent_extreme_142e385", resourceCulture);
            }
        }
        
        public static string Shell_No_recorded_historical_sessions_888f9d0 {
            get {
                return ResourceManager.GetString("Shell_No_recorded_historical_sessions_888f9d0", resourceCulture);
            }
        }
        
        public static string Shell_No_signed_entitlement_is_cached_for_this_install_f2c948c {
            get {
                return ResourceManager.GetString("Shell_No_signed_entitlement_is_cached_for_this_install_f2c948c", resourceCulture);
            }
        }
        
        public static string Shell_No_simulated_entry_0_a45e489 {
            get {
                return ResourceManager.GetString("Shell_No_simulated_entry_0_a45e489", resourceCulture);
            }
        }
        
        public static string Shell_No_sound_file_configured_for_this_audio_test_57d9906 {
            get {
                return ResourceManager.GetString("Shell_No_sound_file_configured_for_this_audio_test_57d9906", resourceCulture);
            }
        }
        
        public static string Shell_No_verified_downloaded_update_is_ready_to_apply_1103c1d {
            get {
                return ResourceManager.GetString("Shell_No_verified_downloaded_update_is_ready_to_apply_1103c1d", resourceCulture);
            }
        }
        
        public static string Shell_None_6eef664 {
            get {
                return ResourceManager.GetString("Shell_None_6eef664", resourceCulture);
            }
        }
        
        public static string Shell_none_71f8e79 {
            get {
                return ResourceManager.GetString("Shell_none_71f8e79", resourceCulture);
            }
        }
        
        public static string Shell_Normal_45e118d {
            get {
                return ResourceManager.GetString("Shell_Normal_45e118d", resourceCulture);
            }
        }
        
        public static string Shell_Not_evaluated_87a8081 {
            get {
                return ResourceManager.GetString("Shell_Not_evaluated_87a8081", resourceCulture);
            }
        }
        
        public static string Shell_Not_evaluated_after_selection_ae523d7 {
            get {
                return ResourceManager.GetString("Shell_Not_evaluated_after_selection_ae523d7", resourceCulture);
            }
        }
        
        public static string Shell_Not_evaluated_leader_only_method_37799ba {
            get {
                return ResourceManager.GetString("Shell_Not_evaluated_leader_only_method_37799ba", resourceCulture);
            }
        }
        
        public static string Shell_Not_evaluated_top_candidate_method_861eee9 {
            get {
                return ResourceManager.GetString("Shell_Not_evaluated_top_candidate_method_861eee9", resourceCulture);
            }
        }
        
        public static string Shell_Not_identified_8dd1217 {
            get {
                return ResourceManager.GetString("Shell_Not_identified_8dd1217", resourceCulture);
            }
        }
        
        public static string Shell_Not_now_e457149 {
            get {
                return ResourceManager.GetString("Shell_Not_now_e457149", resourceCulture);
            }
        }
        
        public static string Shell_not_observed_858b883 {
            get {
                return ResourceManager.GetString("Shell_not_observed_858b883", resourceCulture);
            }
        }
        
        public static string Shell_not_subscribed_5485e12 {
            get {
                return ResourceManager.GetString("Shell_not_subscribed_5485e12", resourceCulture);
            }
        }
        
        public static string Shell_Notification_c18f8f2 {
            get {
                return ResourceManager.GetString("Shell_Notification_c18f8f2", resourceCulture);
            }
        }
        
        public static string Shell_ny_open_5b08255 {
            get {
                return ResourceManager.GetString("Shell_ny_open_5b08255", resourceCulture);
            }
        }
        
        public static string Shell_Observation_0_d5bdaa0 {
            get {
                return ResourceManager.GetString("Shell_Observation_0_d5bdaa0", resourceCulture);
            }
        }
        
        public static string Shell_Ocean_76022a0 {
            get {
                return ResourceManager.GetString("Shell_Ocean_76022a0", resourceCulture);
            }
        }
        
        public static string Shell_Off_e3de5ab {
            get {
                return ResourceManager.GetString("Shell_Off_e3de5ab", resourceCulture);
            }
        }
        
        public static string Shell_Oil_f43978b {
            get {
                return ResourceManager.GetString("Shell_Oil_f43978b", resourceCulture);
            }
        }
        
        public static string Shell_Oil_Market_5d1fdb3 {
            get {
                return ResourceManager.GetString("Shell_Oil_Market_5d1fdb3", resourceCulture);
            }
        }
        
        public static string Shell_Omit_leading_integer_digits_ce81499 {
            get {
                return ResourceManager.GetString("Shell_Omit_leading_integer_digits_ce81499", resourceCulture);
            }
        }
        
        public static string Shell_On_e0049a6 {
            get {
                return ResourceManager.GetString("Shell_On_e0049a6", resourceCulture);
            }
        }
        
        public static string Shell_On_this_desk_ff54988 {
            get {
                return ResourceManager.GetString("Shell_On_this_desk_ff54988", resourceCulture);
            }
        }
        
        public static string Shell_One_file_per_day_holds_the_whole_market_Past_the_8d41b6e {
            get {
                return ResourceManager.GetString("Shell_One_file_per_day_holds_the_whole_market_Past_the_8d41b6e", resourceCulture);
            }
        }
        
        public static string Shell_Only_trusted_HTTPS_activation_links_can_be_opene_1f1c992 {
            get {
                return ResourceManager.GetString("Shell_Only_trusted_HTTPS_activation_links_can_be_opene_1f1c992", resourceCulture);
            }
        }
        
        public static string Shell_Open_audio_window_b3051ee {
            get {
                return ResourceManager.GetString("Shell_Open_audio_window_b3051ee", resourceCulture);
            }
        }
        
        public static string Shell_Open_cf9b770 {
            get {
                return ResourceManager.GetString("Shell_Open_cf9b770", resourceCulture);
            }
        }
        
        public static string Shell_Open_https_dornera_com_support_in_your_browser_1d27558 {
            get {
                return ResourceManager.GetString("Shell_Open_https_dornera_com_support_in_your_browser_1d27558", resourceCulture);
            }
        }
        
        public static string Shell_Open_the_compact_quote_and_depth_window_BUY_SELL_57e8b1f {
            get {
                return ResourceManager.GetString("Shell_Open_the_compact_quote_and_depth_window_BUY_SELL_57e8b1f", resourceCulture);
            }
        }
        
        public static string Shell_Operations_a1fdaa6 {
            get {
                return ResourceManager.GetString("Shell_Operations_a1fdaa6", resourceCulture);
            }
        }
        
        public static string Shell_Order_notional_0_Stop_risk_fees_1_2896141 {
            get {
                return ResourceManager.GetString("Shell_Order_notional_0_Stop_risk_fees_1_2896141", resourceCulture);
            }
        }
        
        public static string Shell_Order_ticket_e82c734 {
            get {
                return ResourceManager.GetString("Shell_Order_ticket_e82c734", resourceCulture);
            }
        }
        
        public static string Shell_OrderBooksGauge {
            get {
                return ResourceManager.GetString("Shell_OrderBooksGauge", resourceCulture);
            }
        }
        
        public static string Shell_OrderBookTitle {
            get {
                return ResourceManager.GetString("Shell_OrderBookTitle", resourceCulture);
            }
        }
        
        public static string Shell_OrderDesk_b843bbe {
            get {
                return ResourceManager.GetString("Shell_OrderDesk_b843bbe", resourceCulture);
            }
        }
        
        public static string Shell_Orders_cded093 {
            get {
                return ResourceManager.GetString("Shell_Orders_cded093", resourceCulture);
            }
        }
        
        public static string Shell_Other_operations_936ea8c {
            get {
                return ResourceManager.GetString("Shell_Other_operations_936ea8c", resourceCulture);
            }
        }
        
        public static string Shell_Pacing_68af11f {
            get {
                return ResourceManager.GetString("Shell_Pacing_68af11f", resourceCulture);
            }
        }
        
        public static string Shell_Paper_order_desk_78b2dca {
            get {
                return ResourceManager.GetString("Shell_Paper_order_desk_78b2dca", resourceCulture);
            }
        }
        
        public static string Shell_Parameters_a975eea {
            get {
                return ResourceManager.GetString("Shell_Parameters_a975eea", resourceCulture);
            }
        }
        
        public static string Shell_Paris_local_machine_time_IB_time_unavailable_or__2772488 {
            get {
                return ResourceManager.GetString("Shell_Paris_local_machine_time_IB_time_unavailable_or__2772488", resourceCulture);
            }
        }
        
        public static string Shell_paris_open_d91ba20 {
            get {
                return ResourceManager.GetString("Shell_paris_open_d91ba20", resourceCulture);
            }
        }
        
        public static string Shell_Passed_its_captured_checks_Observation_alone_doe_004ccb1 {
            get {
                return ResourceManager.GetString("Shell_Passed_its_captured_checks_Observation_alone_doe_004ccb1", resourceCulture);
            }
        }
        
        public static string Shell_Pause_781961b {
            get {
                return ResourceManager.GetString("Shell_Pause_781961b", resourceCulture);
            }
        }
        
        public static string Shell_Pause_or_resume_bar_recovery_847c472 {
            get {
                return ResourceManager.GetString("Shell_Pause_or_resume_bar_recovery_847c472", resourceCulture);
            }
        }
        
        public static string Shell_Pause_recovery_c128c9c {
            get {
                return ResourceManager.GetString("Shell_Pause_recovery_c128c9c", resourceCulture);
            }
        }
        
        public static string Shell_paused_for_account_capture_7dded75 {
            get {
                return ResourceManager.GetString("Shell_paused_for_account_capture_7dded75", resourceCulture);
            }
        }
        
        public static string Shell_Payload_b8f3e93 {
            get {
                return ResourceManager.GetString("Shell_Payload_b8f3e93", resourceCulture);
            }
        }
        
        public static string Shell_PENDING_0a7b38b {
            get {
                return ResourceManager.GetString("Shell_PENDING_0a7b38b", resourceCulture);
            }
        }
        
        public static string Shell_Pending_96f608c {
            get {
                return ResourceManager.GetString("Shell_Pending_96f608c", resourceCulture);
            }
        }
        
        public static string Shell_Performance_gap_unavailable_a84e0e0 {
            get {
                return ResourceManager.GetString("Shell_Performance_gap_unavailable_a84e0e0", resourceCulture);
            }
        }
        
        public static string Shell_Performance_runtime_logs_8f1dba1 {
            get {
                return ResourceManager.GetString("Shell_Performance_runtime_logs_8f1dba1", resourceCulture);
            }
        }
        
        public static string Shell_Permission_1785713 {
            get {
                return ResourceManager.GetString("Shell_Permission_1785713", resourceCulture);
            }
        }
        
        public static string Shell_permission_6d244f5 {
            get {
                return ResourceManager.GetString("Shell_permission_6d244f5", resourceCulture);
            }
        }
        
        public static string Shell_PERMISSION_ffd7cc1 {
            get {
                return ResourceManager.GetString("Shell_PERMISSION_ffd7cc1", resourceCulture);
            }
        }
        
        public static string Shell_permission_limit_93d5fb8 {
            get {
                return ResourceManager.GetString("Shell_permission_limit_93d5fb8", resourceCulture);
            }
        }
        
        public static string Shell_Points_4b2a6a3 {
            get {
                return ResourceManager.GetString("Shell_Points_4b2a6a3", resourceCulture);
            }
        }
        
        public static string Shell_Port_fe03515 {
            get {
                return ResourceManager.GetString("Shell_Port_fe03515", resourceCulture);
            }
        }
    }
}
