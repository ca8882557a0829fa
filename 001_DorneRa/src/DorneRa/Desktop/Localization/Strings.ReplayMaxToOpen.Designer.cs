namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Replay_Max_known_net_e3fd7e8 {
            get {
                return ResourceManager.GetString("Replay_Max_known_net_e3fd7e8", resourceCulture);
            }
        }
        
        public static string Replay_Maximized_892fc25 {
            get {
                return ResourceManager.GetString("Replay_Maximized_892fc25", resourceCulture);
            }
        }
        
        public static string Replay_Maximum_FX_quote_age_seconds_60b56b5 {
            get {
                return ResourceManager.GetString("Replay_Maximum_FX_quote_age_seconds_60b56b5", resourceCulture);
            }
        }
        
        public static string Replay_Maximum_occupied_slots_b3b4b9c {
            get {
                return ResourceManager.GetString("Replay_Maximum_occupied_slots_b3b4b9c", resourceCulture);
            }
        }
        
        public static string Replay_Maximum_quote_age_seconds_9f199cb {
            get {
                return ResourceManager.GetString("Replay_Maximum_quote_age_seconds_9f199cb", resourceCulture);
            }
        }
        
        public static string Replay_means_unavailable_Returns_include_open_positi_7991e16 {
            get {
                return ResourceManager.GetString("Replay_means_unavailable_Returns_include_open_positi_7991e16", resourceCulture);
            }
        }
        
        public static string Replay_Mer_5157aef {
            get {
                return ResourceManager.GetString("Replay_Mer_5157aef", resourceCulture);
            }
        }
        
        public static string Replay_Metric_b2bb760 {
            get {
                return ResourceManager.GetString("Replay_Metric_b2bb760", resourceCulture);
            }
        }
        
        public static string Replay_Min_known_net_23138ff {
            get {
                return ResourceManager.GetString("Replay_Min_known_net_23138ff", resourceCulture);
            }
        }
        
        public static string Replay_Minimum_age_in_days_885ad11 {
            get {
                return ResourceManager.GetString("Replay_Minimum_age_in_days_885ad11", resourceCulture);
            }
        }
        
        public static string Replay_Minimum_entry_interval_seconds_3964d50 {
            get {
                return ResourceManager.GetString("Replay_Minimum_entry_interval_seconds_3964d50", resourceCulture);
            }
        }
        
        public static string Replay_Minutes_before_or_after_cfd52fb {
            get {
                return ResourceManager.GetString("Replay_Minutes_before_or_after_cfd52fb", resourceCulture);
            }
        }
        
        public static string Replay_Missing_92185dc {
            get {
                return ResourceManager.GetString("Replay_Missing_92185dc", resourceCulture);
            }
        }
        
        public static string Replay_Missing_or_stale_FX_position_marks_make_total_a108472 {
            get {
                return ResourceManager.GetString("Replay_Missing_or_stale_FX_position_marks_make_total_a108472", resourceCulture);
            }
        }
        
        public static string Replay_MissingSoundPlural {
            get {
                return ResourceManager.GetString("Replay_MissingSoundPlural", resourceCulture);
            }
        }
        
        public static string Replay_MissingSoundSingular {
            get {
                return ResourceManager.GetString("Replay_MissingSoundSingular", resourceCulture);
            }
        }
        
        public static string Replay_MMMM_yyyy_1d5fb13 {
            get {
                return ResourceManager.GetString("Replay_MMMM_yyyy_1d5fb13", resourceCulture);
            }
        }
        
        public static string Replay_Mois_precedent_535707c {
            get {
                return ResourceManager.GetString("Replay_Mois_precedent_535707c", resourceCulture);
            }
        }
        
        public static string Replay_Mois_suivant_7b08eae {
            get {
                return ResourceManager.GetString("Replay_Mois_suivant_7b08eae", resourceCulture);
            }
        }
        
        public static string Replay_Mon_24b2a09 {
            get {
                return ResourceManager.GetString("Replay_Mon_24b2a09", resourceCulture);
            }
        }
        
        public static string Replay_Money_budgets_use_the_account_currency_exclud_a7dfe42 {
            get {
                return ResourceManager.GetString("Replay_Money_budgets_use_the_account_currency_exclud_a7dfe42", resourceCulture);
            }
        }
        
        public static string Replay_Money_per_position_f93e8a9 {
            get {
                return ResourceManager.GetString("Replay_Money_per_position_f93e8a9", resourceCulture);
            }
        }
        
        public static string Replay_Money_protection_budgets_use_this_currency_Fe_1366846 {
            get {
                return ResourceManager.GetString("Replay_Money_protection_budgets_use_this_currency_Fe_1366846", resourceCulture);
            }
        }
        
        public static string Replay_More_recordings_b0793a3 {
            get {
                return ResourceManager.GetString("Replay_More_recordings_b0793a3", resourceCulture);
            }
        }
        
        public static string Replay_Morning_US_session_f1bb300 {
            get {
                return ResourceManager.GetString("Replay_Morning_US_session_f1bb300", resourceCulture);
            }
        }
        
        public static string Replay_Move_this_complete_verified_copy_into_the_dis_88534da {
            get {
                return ResourceManager.GetString("Replay_Move_this_complete_verified_copy_into_the_dis_88534da", resourceCulture);
            }
        }
        
        public static string Replay_Moves_the_main_desk_and_open_secondary_window_a67cc3f {
            get {
                return ResourceManager.GetString("Replay_Moves_the_main_desk_and_open_secondary_window_a67cc3f", resourceCulture);
            }
        }
        
        public static string Replay_NATIVE_CASH_AND_P_L_FX_valuation_does_not_exc_579fb7d {
            get {
                return ResourceManager.GetString("Replay_NATIVE_CASH_AND_P_L_FX_valuation_does_not_exc_579fb7d", resourceCulture);
            }
        }
        
        public static string Replay_Necessaire_au_fonctionnement_dIB_Desk_b2585de {
            get {
                return ResourceManager.GetString("Replay_Necessaire_au_fonctionnement_dIB_Desk_b2585de", resourceCulture);
            }
        }
        
        public static string Replay_Net_9bb81c2 {
            get {
                return ResourceManager.GetString("Replay_Net_9bb81c2", resourceCulture);
            }
        }
        
        public static string Replay_Net_gross_and_commissions_are_exported_source_35cebf3 {
            get {
                return ResourceManager.GetString("Replay_Net_gross_and_commissions_are_exported_source_35cebf3", resourceCulture);
            }
        }
        
        public static string Replay_Net_value_402eded {
            get {
                return ResourceManager.GetString("Replay_Net_value_402eded", resourceCulture);
            }
        }
        
        public static string Replay_New_action_4030f95 {
            get {
                return ResourceManager.GetString("Replay_New_action_4030f95", resourceCulture);
            }
        }
        
        public static string Replay_New_high_sound_ad78abc {
            get {
                return ResourceManager.GetString("Replay_New_high_sound_ad78abc", resourceCulture);
            }
        }
        
        public static string Replay_New_high_sound_file_c36d87f {
            get {
                return ResourceManager.GetString("Replay_New_high_sound_file_c36d87f", resourceCulture);
            }
        }
        
        public static string Replay_New_low_sound_6187baf {
            get {
                return ResourceManager.GetString("Replay_New_low_sound_6187baf", resourceCulture);
            }
        }
        
        public static string Replay_New_low_sound_file_5835cc3 {
            get {
                return ResourceManager.GetString("Replay_New_low_sound_file_5835cc3", resourceCulture);
            }
        }
        
        public static string Replay_New_preset_name_0ee29d0 {
            get {
                return ResourceManager.GetString("Replay_New_preset_name_0ee29d0", resourceCulture);
            }
        }
        
        public static string Replay_new_profile_dd96f48 {
            get {
                return ResourceManager.GetString("Replay_new_profile_dd96f48", resourceCulture);
            }
        }
        
        public static string Replay_new_profile_dd96f48_Plural {
            get {
                return ResourceManager.GetString("Replay_new_profile_dd96f48_Plural", resourceCulture);
            }
        }
        
        public static string Replay_new_strategy_profile_cef8f43 {
            get {
                return ResourceManager.GetString("Replay_new_strategy_profile_cef8f43", resourceCulture);
            }
        }
        
        public static string Replay_new_strategy_profile_cef8f43_Plural {
            get {
                return ResourceManager.GetString("Replay_new_strategy_profile_cef8f43_Plural", resourceCulture);
            }
        }
        
        public static string Replay_New_task_17b2b83 {
            get {
                return ResourceManager.GetString("Replay_New_task_17b2b83", resourceCulture);
            }
        }
        
        public static string Replay_Newer_decisions_b5f0938 {
            get {
                return ResourceManager.GetString("Replay_Newer_decisions_b5f0938", resourceCulture);
            }
        }
        
        public static string Replay_Newest_count_and_age_must_be_whole_numbers_71fccbf {
            get {
                return ResourceManager.GetString("Replay_Newest_count_and_age_must_be_whole_numbers_71fccbf", resourceCulture);
            }
        }
        
        public static string Replay_Next_50_4d3d59a {
            get {
                return ResourceManager.GetString("Replay_Next_50_4d3d59a", resourceCulture);
            }
        }
        
        public static string Replay_Next_bc98198 {
            get {
                return ResourceManager.GetString("Replay_Next_bc98198", resourceCulture);
            }
        }
        
        public static string Replay_Next_quote_market_study_v1_2be30dc {
            get {
                return ResourceManager.GetString("Replay_Next_quote_market_study_v1_2be30dc", resourceCulture);
            }
        }
        
        public static string Replay_Next_scheduled_occurrence_55626d5 {
            get {
                return ResourceManager.GetString("Replay_Next_scheduled_occurrence_55626d5", resourceCulture);
            }
        }
        
        public static string Replay_No_85cdebe {
            get {
                return ResourceManager.GetString("Replay_No_85cdebe", resourceCulture);
            }
        }
        
        public static string Replay_No_account_history_loaded_149f1e6 {
            get {
                return ResourceManager.GetString("Replay_No_account_history_loaded_149f1e6", resourceCulture);
            }
        }
        
        public static string Replay_No_account_snapshot_has_been_recorded_before__abc022f {
            get {
                return ResourceManager.GetString("Replay_No_account_snapshot_has_been_recorded_before__abc022f", resourceCulture);
            }
        }
        
        public static string Replay_No_action_is_currently_available_Read_the_exp_3832e24 {
            get {
                return ResourceManager.GetString("Replay_No_action_is_currently_available_Read_the_exp_3832e24", resourceCulture);
            }
        }
        
        public static string Replay_No_AutoTrade_decision_at_this_replay_position_e5b2a19 {
            get {
                return ResourceManager.GetString("Replay_No_AutoTrade_decision_at_this_replay_position_e5b2a19", resourceCulture);
            }
        }
        
        public static string Replay_No_backtest_run_yet_Review_the_contracts_and__b578bbd {
            get {
                return ResourceManager.GetString("Replay_No_backtest_run_yet_Review_the_contracts_and__b578bbd", resourceCulture);
            }
        }
        
        public static string Replay_No_backup_folder_selected_ffb1f98 {
            get {
                return ResourceManager.GetString("Replay_No_backup_folder_selected_ffb1f98", resourceCulture);
            }
        }
        
        public static string Replay_No_backup_selected_49c60b1 {
            get {
                return ResourceManager.GetString("Replay_No_backup_selected_49c60b1", resourceCulture);
            }
        }
        
        public static string Replay_No_backup_selected_e5c7fec {
            get {
                return ResourceManager.GetString("Replay_No_backup_selected_e5c7fec", resourceCulture);
            }
        }
        
        public static string Replay_No_benchmark_4b21b1d {
            get {
                return ResourceManager.GetString("Replay_No_benchmark_4b21b1d", resourceCulture);
            }
        }
        
        public static string Replay_No_bracket_accepted_57001ad {
            get {
                return ResourceManager.GetString("Replay_No_bracket_accepted_57001ad", resourceCulture);
            }
        }
        
        public static string Replay_No_broker_contract_selected_a87950f {
            get {
                return ResourceManager.GetString("Replay_No_broker_contract_selected_a87950f", resourceCulture);
            }
        }
        
        public static string Replay_No_candidate_604afd2 {
            get {
                return ResourceManager.GetString("Replay_No_candidate_604afd2", resourceCulture);
            }
        }
        
        public static string Replay_No_captured_export_6826610 {
            get {
                return ResourceManager.GetString("Replay_No_captured_export_6826610", resourceCulture);
            }
        }
        
        public static string Replay_No_captured_rows_74ebc23 {
            get {
                return ResourceManager.GetString("Replay_No_captured_rows_74ebc23", resourceCulture);
            }
        }
        
        public static string Replay_No_complete_positions_mapped_or_errors_block__661d827 {
            get {
                return ResourceManager.GetString("Replay_No_complete_positions_mapped_or_errors_block__661d827", resourceCulture);
            }
        }
        
        public static string Replay_No_complete_positions_mapped_or_errors_block__7bb5848 {
            get {
                return ResourceManager.GetString("Replay_No_complete_positions_mapped_or_errors_block__7bb5848", resourceCulture);
            }
        }
        
        public static string Replay_No_completed_trade_history_loaded_9085f7d {
            get {
                return ResourceManager.GetString("Replay_No_completed_trade_history_loaded_9085f7d", resourceCulture);
            }
        }
        
        public static string Replay_No_copies_selected_0fd5ac2 {
            get {
                return ResourceManager.GetString("Replay_No_copies_selected_0fd5ac2", resourceCulture);
            }
        }
        
        public static string Replay_No_current_preview_0f497b7 {
            get {
                return ResourceManager.GetString("Replay_No_current_preview_0f497b7", resourceCulture);
            }
        }
        
        public static string Replay_No_current_recovery_preview_fc0e935 {
            get {
                return ResourceManager.GetString("Replay_No_current_recovery_preview_fc0e935", resourceCulture);
            }
        }
        
        public static string Replay_No_daily_bars_returned_df18ae6 {
            get {
                return ResourceManager.GetString("Replay_No_daily_bars_returned_df18ae6", resourceCulture);
            }
        }
        
        public static string Replay_No_data_at_this_position_d8cbdf4 {
            get {
                return ResourceManager.GetString("Replay_No_data_at_this_position_d8cbdf4", resourceCulture);
            }
        }
        
        public static string Replay_No_default_recordings_folder_was_found_Open_a_7b2146e {
            get {
                return ResourceManager.GetString("Replay_No_default_recordings_folder_was_found_Open_a_7b2146e", resourceCulture);
            }
        }
        
        public static string Replay_No_direction_6e1587e {
            get {
                return ResourceManager.GetString("Replay_No_direction_6e1587e", resourceCulture);
            }
        }
        
        public static string Replay_No_executions_at_this_position_c2d7ea0 {
            get {
                return ResourceManager.GetString("Replay_No_executions_at_this_position_c2d7ea0", resourceCulture);
            }
        }
        
        public static string Replay_No_file_selected_9bcce07 {
            get {
                return ResourceManager.GetString("Replay_No_file_selected_9bcce07", resourceCulture);
            }
        }
        
        public static string Replay_No_historical_source_loaded_4f12ed3 {
            get {
                return ResourceManager.GetString("Replay_No_historical_source_loaded_4f12ed3", resourceCulture);
            }
        }
        
        public static string Replay_No_identical_duplicate_bars_found_There_is_no_a5916ce {
            get {
                return ResourceManager.GetString("Replay_No_identical_duplicate_bars_found_There_is_no_a5916ce", resourceCulture);
            }
        }
        
        public static string Replay_No_identical_five_second_bars_can_be_compacte_5d0435f {
            get {
                return ResourceManager.GetString("Replay_No_identical_five_second_bars_can_be_compacte_5d0435f", resourceCulture);
            }
        }
        
        public static string Replay_No_instrument_found_64c5c8e {
            get {
                return ResourceManager.GetString("Replay_No_instrument_found_64c5c8e", resourceCulture);
            }
        }
        
        public static string Replay_No_instrument_selected_fdcb841 {
            get {
                return ResourceManager.GetString("Replay_No_instrument_selected_fdcb841", resourceCulture);
            }
        }
        
        public static string Replay_No_local_recording_loaded_55d7298 {
            get {
                return ResourceManager.GetString("Replay_No_local_recording_loaded_55d7298", resourceCulture);
            }
        }
        
        public static string Replay_No_market_data_at_this_position_7b4b9b4 {
            get {
                return ResourceManager.GetString("Replay_No_market_data_at_this_position_7b4b9b4", resourceCulture);
            }
        }
        
        public static string Replay_No_matching_rows_0641b03 {
            get {
                return ResourceManager.GetString("Replay_No_matching_rows_0641b03", resourceCulture);
            }
        }
        
        public static string Replay_No_observations_2047a0a {
            get {
                return ResourceManager.GetString("Replay_No_observations_2047a0a", resourceCulture);
            }
        }
        
        public static string Replay_No_open_simulated_position_at_this_replay_pos_45e5dcd {
            get {
                return ResourceManager.GetString("Replay_No_open_simulated_position_at_this_replay_pos_45e5dcd", resourceCulture);
            }
        }
        
        public static string Replay_No_quote_at_0_HH_mm_ss_UTC_feed_1_b02f73b {
            get {
                return ResourceManager.GetString("Replay_No_quote_at_0_HH_mm_ss_UTC_feed_1_b02f73b", resourceCulture);
            }
        }
        
        public static string Replay_No_quote_at_this_replay_position_Advance_play_ad69013 {
            get {
                return ResourceManager.GetString("Replay_No_quote_at_this_replay_position_Advance_play_ad69013", resourceCulture);
            }
        }
        
        public static string Replay_No_readable_v4_recordings_found_0_file_s_igno_7c3df4c {
            get {
                return ResourceManager.GetString("Replay_No_readable_v4_recordings_found_0_file_s_igno_7c3df4c", resourceCulture);
            }
        }
        
        public static string Replay_No_recording_loaded_c43861b {
            get {
                return ResourceManager.GetString("Replay_No_recording_loaded_c43861b", resourceCulture);
            }
        }
        
        public static string Replay_No_representable_rows_bbc88db {
            get {
                return ResourceManager.GetString("Replay_No_representable_rows_bbc88db", resourceCulture);
            }
        }
        
        public static string Replay_No_retention_preview_No_files_are_selected_au_f11f9e7 {
            get {
                return ResourceManager.GetString("Replay_No_retention_preview_No_files_are_selected_au_f11f9e7", resourceCulture);
            }
        }
        
        public static string Replay_No_row_choice_yet_the_source_expiry_remains_u_4a061df {
            get {
                return ResourceManager.GetString("Replay_No_row_choice_yet_the_source_expiry_remains_u_4a061df", resourceCulture);
            }
        }
        
        public static string Replay_No_rows_4759786 {
            get {
                return ResourceManager.GetString("Replay_No_rows_4759786", resourceCulture);
            }
        }
        
        public static string Replay_No_rows_loaded_7c1e174 {
            get {
                return ResourceManager.GetString("Replay_No_rows_loaded_7c1e174", resourceCulture);
            }
        }
        
        public static string Replay_No_saved_actions_Add_a_notification_subscript_2e637c4 {
            get {
                return ResourceManager.GetString("Replay_No_saved_actions_Add_a_notification_subscript_2e637c4", resourceCulture);
            }
        }
        
        public static string Replay_No_saved_settings_loaded_Campaigns_and_comple_397dfb8 {
            get {
                return ResourceManager.GetString("Replay_No_saved_settings_loaded_Campaigns_and_comple_397dfb8", resourceCulture);
            }
        }
        
        public static string Replay_No_session_plan_imported_9ffb0c3 {
            get {
                return ResourceManager.GetString("Replay_No_session_plan_imported_9ffb0c3", resourceCulture);
            }
        }
        
        public static string Replay_No_sessions_ee05217 {
            get {
                return ResourceManager.GetString("Replay_No_sessions_ee05217", resourceCulture);
            }
        }
        
        public static string Replay_No_settings_mapped_to_this_desk_The_source_ca_244e99b {
            get {
                return ResourceManager.GetString("Replay_No_settings_mapped_to_this_desk_The_source_ca_244e99b", resourceCulture);
            }
        }
        
        public static string Replay_No_source_copies_8c93ed7 {
            get {
                return ResourceManager.GetString("Replay_No_source_copies_8c93ed7", resourceCulture);
            }
        }
        
        public static string Replay_No_source_issues_7d8a9c4 {
            get {
                return ResourceManager.GetString("Replay_No_source_issues_7d8a9c4", resourceCulture);
            }
        }
        
        public static string Replay_No_source_reviewed_13faaa3 {
            get {
                return ResourceManager.GetString("Replay_No_source_reviewed_13faaa3", resourceCulture);
            }
        }
        
        public static string Replay_No_staged_files_remain_a8394f2 {
            get {
                return ResourceManager.GetString("Replay_No_staged_files_remain_a8394f2", resourceCulture);
            }
        }
        
        public static string Replay_No_study_observations_yet_capital_shown_below_9a4cd29 {
            get {
                return ResourceManager.GetString("Replay_No_study_observations_yet_capital_shown_below_9a4cd29", resourceCulture);
            }
        }
        
        public static string Replay_No_subscription_was_changed_7860973 {
            get {
                return ResourceManager.GetString("Replay_No_subscription_was_changed_7860973", resourceCulture);
            }
        }
        
        public static string Replay_No_trading_snapshot_is_recorded_before_this_r_acb4ab6 {
            get {
                return ResourceManager.GetString("Replay_No_trading_snapshot_is_recorded_before_this_r_acb4ab6", resourceCulture);
            }
        }
        
        public static string Replay_No_upcoming_occurrence_in_the_available_calen_9e38424 {
            get {
                return ResourceManager.GetString("Replay_No_upcoming_occurrence_in_the_available_calen_9e38424", resourceCulture);
            }
        }
        
        public static string Replay_No_v4_recordings_found_40ee0dd {
            get {
                return ResourceManager.GetString("Replay_No_v4_recordings_found_40ee0dd", resourceCulture);
            }
        }
        
        public static string Replay_No_verified_history_ea0b8a1 {
            get {
                return ResourceManager.GetString("Replay_No_verified_history_ea0b8a1", resourceCulture);
            }
        }
        
        public static string Replay_No_verified_recovery_preview_6478ed3 {
            get {
                return ResourceManager.GetString("Replay_No_verified_recovery_preview_6478ed3", resourceCulture);
            }
        }
        
        public static string Replay_No_verified_settings_3bebb53 {
            get {
                return ResourceManager.GetString("Replay_No_verified_settings_3bebb53", resourceCulture);
            }
        }
        
        public static string Replay_Non_inscrit_a_la_synchronisation_utiliser_Env_8a3e9f4 {
            get {
                return ResourceManager.GetString("Replay_Non_inscrit_a_la_synchronisation_utiliser_Env_8a3e9f4", resourceCulture);
            }
        }
        
        public static string Replay_none_71f8e79 {
            get {
                return ResourceManager.GetString("Replay_none_71f8e79", resourceCulture);
            }
        }
        
        public static string Replay_None_9a9707b {
            get {
                return ResourceManager.GetString("Replay_None_9a9707b", resourceCulture);
            }
        }
        
        public static string Replay_Normal_45e118d {
            get {
                return ResourceManager.GetString("Replay_Normal_45e118d", resourceCulture);
            }
        }
        
        public static string Replay_Normal_size_3f3b2c1 {
            get {
                return ResourceManager.GetString("Replay_Normal_size_3f3b2c1", resourceCulture);
            }
        }
        
        public static string Replay_Not_plotted_superseded_incomplete_metadata_or_1d6da64 {
            get {
                return ResourceManager.GetString("Replay_Not_plotted_superseded_incomplete_metadata_or_1d6da64", resourceCulture);
            }
        }
        
        public static string Replay_Not_recovered_in_this_preview_071f899 {
            get {
                return ResourceManager.GetString("Replay_Not_recovered_in_this_preview_071f899", resourceCulture);
            }
        }
        
        public static string Replay_Notification_message_65a2244 {
            get {
                return ResourceManager.GetString("Replay_Notification_message_65a2244", resourceCulture);
            }
        }
        
        public static string Replay_Notional_per_position_native_currency_aa855d7 {
            get {
                return ResourceManager.GetString("Replay_Notional_per_position_native_currency_aa855d7", resourceCulture);
            }
        }
        
        public static string Replay_null_fde49aa {
            get {
                return ResourceManager.GetString("Replay_null_fde49aa", resourceCulture);
            }
        }
        
        public static string Replay_Observation_on_selected_date_8adcaae {
            get {
                return ResourceManager.GetString("Replay_Observation_on_selected_date_8adcaae", resourceCulture);
            }
        }
        
        public static string Replay_Observations_461ebaa {
            get {
                return ResourceManager.GetString("Replay_Observations_461ebaa", resourceCulture);
            }
        }
        
        public static string Replay_Off_e3de5ab {
            get {
                return ResourceManager.GetString("Replay_Off_e3de5ab", resourceCulture);
            }
        }
        
        public static string Replay_Older_decisions_4a7f041 {
            get {
                return ResourceManager.GetString("Replay_Older_decisions_4a7f041", resourceCulture);
            }
        }
        
        public static string Replay_On {
            get {
                return ResourceManager.GetString("Replay_On", resourceCulture);
            }
        }
        
        public static string Replay_On_this_desk_ff54988 {
            get {
                return ResourceManager.GetString("Replay_On_this_desk_ff54988", resourceCulture);
            }
        }
        
        public static string Replay_One_initial_capital_shared_slots_stop_risk_ex_6df7f39 {
            get {
                return ResourceManager.GetString("Replay_One_initial_capital_shared_slots_stop_risk_ex_6df7f39", resourceCulture);
            }
        }
        
        public static string Replay_Only_calendar_dates_are_available_file_order__800c1ef {
            get {
                return ResourceManager.GetString("Replay_Only_calendar_dates_are_available_file_order__800c1ef", resourceCulture);
            }
        }
        
        public static string Replay_Only_the_market_leader_is_submitted_reproduce_74865ec {
            get {
                return ResourceManager.GetString("Replay_Only_the_market_leader_is_submitted_reproduce_74865ec", resourceCulture);
            }
        }
        
        public static string Replay_Open_79d37e2 {
            get {
                return ResourceManager.GetString("Replay_Open_79d37e2", resourceCulture);
            }
        }
        
        public static string Replay_Open_a_backup_to_verify_its_complete_history__f0a64c5 {
            get {
                return ResourceManager.GetString("Replay_Open_a_backup_to_verify_its_complete_history__f0a64c5", resourceCulture);
            }
        }
        
        public static string Replay_Open_a_backup_to_verify_its_files_and_recorde_cb89705 {
            get {
                return ResourceManager.GetString("Replay_Open_a_backup_to_verify_its_files_and_recorde_cb89705", resourceCulture);
            }
        }
        
        public static string Replay_Open_a_file_first_54977be {
            get {
                return ResourceManager.GetString("Replay_Open_a_file_first_54977be", resourceCulture);
            }
        }
        
        public static string Replay_Open_a_recording_first_831a17d {
            get {
                return ResourceManager.GetString("Replay_Open_a_recording_first_831a17d", resourceCulture);
            }
        }
        
        public static string Replay_Open_a_recording_to_select_its_contracts_b415396 {
            get {
                return ResourceManager.GetString("Replay_Open_a_recording_to_select_its_contracts_b415396", resourceCulture);
            }
        }
        
        public static string Replay_Open_a_reviewed_replay_session_plan_7efedec {
            get {
                return ResourceManager.GetString("Replay_Open_a_reviewed_replay_session_plan_7efedec", resourceCulture);
            }
        }
        
        public static string Replay_Open_a_source_file_and_review_it_before_impor_652b5c5 {
            get {
                return ResourceManager.GetString("Replay_Open_a_source_file_and_review_it_before_impor_652b5c5", resourceCulture);
            }
        }
        
        public static string Replay_Open_a_verified_backup_to_recover_its_saved_s_d2e761e {
            get {
                return ResourceManager.GetString("Replay_Open_a_verified_backup_to_recover_its_saved_s_d2e761e", resourceCulture);
            }
        }
        
        public static string Replay_Open_a_verified_IB_Desk_recording_copy_ea0cd57 {
            get {
                return ResourceManager.GetString("Replay_Open_a_verified_IB_Desk_recording_copy_ea0cd57", resourceCulture);
            }
        }
        
        public static string Replay_Open_a_workstation_backup_fd37aa5 {
            get {
                return ResourceManager.GetString("Replay_Open_a_workstation_backup_fd37aa5", resourceCulture);
            }
        }
        
        public static string Replay_Open_and_verify_a_backup_first_2c98ca9 {
            get {
                return ResourceManager.GetString("Replay_Open_and_verify_a_backup_first_2c98ca9", resourceCulture);
            }
        }
        
        public static string Replay_Open_and_verify_backup_ae57e56 {
            get {
                return ResourceManager.GetString("Replay_Open_and_verify_backup_ae57e56", resourceCulture);
            }
        }
        
        public static string Replay_Open_and_verify_session_backup_5777176 {
            get {
                return ResourceManager.GetString("Replay_Open_and_verify_session_backup_5777176", resourceCulture);
            }
        }
        
        public static string Replay_Open_backup_1a225b8 {
            get {
                return ResourceManager.GetString("Replay_Open_backup_1a225b8", resourceCulture);
            }
        }
        
        public static string Replay_Open_Clock_session_from_the_main_desk_to_chan_d95a13a {
            get {
                return ResourceManager.GetString("Replay_Open_Clock_session_from_the_main_desk_to_chan_d95a13a", resourceCulture);
            }
        }
        
        public static string Replay_Open_Clock_session_from_the_main_desk_to_conf_c3b274a {
            get {
                return ResourceManager.GetString("Replay_Open_Clock_session_from_the_main_desk_to_conf_c3b274a", resourceCulture);
            }
        }
        
        public static string Replay_Open_close_64587a6 {
            get {
                return ResourceManager.GetString("Replay_Open_close_64587a6", resourceCulture);
            }
        }
        
        public static string Replay_Open_gap_445e94a {
            get {
                return ResourceManager.GetString("Replay_Open_gap_445e94a", resourceCulture);
            }
        }
        
        public static string Replay_Open_gap_b4cf4da {
            get {
                return ResourceManager.GetString("Replay_Open_gap_b4cf4da", resourceCulture);
            }
        }
        
        public static string Replay_Open_IB_Desk_recordings_51f9b9d {
            get {
                return ResourceManager.GetString("Replay_Open_IB_Desk_recordings_51f9b9d", resourceCulture);
            }
        }
        
        public static string Replay_Open_in_Presets_6a241b7 {
            get {
                return ResourceManager.GetString("Replay_Open_in_Presets_6a241b7", resourceCulture);
            }
        }
        
        public static string Replay_OPEN_POSITIONS_0_5569fe1 {
            get {
                return ResourceManager.GetString("Replay_OPEN_POSITIONS_0_5569fe1", resourceCulture);
            }
        }
        
        public static string Replay_Open_Presets_from_the_main_desk_to_apply_thes_17b4b73 {
            get {
                return ResourceManager.GetString("Replay_Open_Presets_from_the_main_desk_to_apply_thes_17b4b73", resourceCulture);
            }
        }
        
        public static string Replay_Open_Presets_from_the_main_desk_to_apply_wind_1a33999 {
            get {
                return ResourceManager.GetString("Replay_Open_Presets_from_the_main_desk_to_apply_wind_1a33999", resourceCulture);
            }
        }
        
        public static string Replay_Open_recording_20bee67 {
            get {
                return ResourceManager.GetString("Replay_Open_recording_20bee67", resourceCulture);
            }
        }
        
        public static string Replay_Open_recordings_before_copying_them_95e0b12 {
            get {
                return ResourceManager.GetString("Replay_Open_recordings_before_copying_them_95e0b12", resourceCulture);
            }
        }
        
        public static string Replay_Open_recordings_in_Records_a302169 {
            get {
                return ResourceManager.GetString("Replay_Open_recordings_in_Records_a302169", resourceCulture);
            }
        }
        
        public static string Replay_Open_recovered_copy_c9b14b9 {
            get {
                return ResourceManager.GetString("Replay_Open_recovered_copy_c9b14b9", resourceCulture);
            }
        }
        
        public static string Replay_Open_recovered_source_73bf10e {
            get {
                return ResourceManager.GetString("Replay_Open_recovered_source_73bf10e", resourceCulture);
            }
        }
        
        public static string Replay_Open_selected_copy_e1ddaa9 {
            get {
                return ResourceManager.GetString("Replay_Open_selected_copy_e1ddaa9", resourceCulture);
            }
        }
        
        public static string Replay_Open_the_currently_loaded_recording_with_the__a9b771d {
            get {
                return ResourceManager.GetString("Replay_Open_the_currently_loaded_recording_with_the__a9b771d", resourceCulture);
            }
        }
    }
}
