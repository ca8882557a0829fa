namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Replay_Saved_US_quote_X_74221ce {
            get {
                return ResourceManager.GetString("Replay_Saved_US_quote_X_74221ce", resourceCulture);
            }
        }
        
        public static string Replay_Saved_US_quote_Y_9fc4b4c {
            get {
                return ResourceManager.GetString("Replay_Saved_US_quote_Y_9fc4b4c", resourceCulture);
            }
        }
        
        public static string Replay_Saved_window_positions_a8c7c49 {
            get {
                return ResourceManager.GetString("Replay_Saved_window_positions_a8c7c49", resourceCulture);
            }
        }
        
        public static string Replay_Saved_window_positions_applied_to_this_workst_9e1f2dd {
            get {
                return ResourceManager.GetString("Replay_Saved_window_positions_applied_to_this_workst_9e1f2dd", resourceCulture);
            }
        }
        
        public static string Replay_Saved_workspace_preset_50bb2cf {
            get {
                return ResourceManager.GetString("Replay_Saved_workspace_preset_50bb2cf", resourceCulture);
            }
        }
        
        public static string Replay_Saving_an_independent_Accounts_copy_before_re_1b225f0 {
            get {
                return ResourceManager.GetString("Replay_Saving_an_independent_Accounts_copy_before_re_1b225f0", resourceCulture);
            }
        }
        
        public static string Replay_Saving_an_independent_Daily_source_copy_befor_6cf4b01 {
            get {
                return ResourceManager.GetString("Replay_Saving_an_independent_Daily_source_copy_befor_6cf4b01", resourceCulture);
            }
        }
        
        public static string Replay_Saving_an_independent_Trades_copy_before_revi_1ad9d69 {
            get {
                return ResourceManager.GetString("Replay_Saving_an_independent_Trades_copy_before_revi_1ad9d69", resourceCulture);
            }
        }
        
        public static string Replay_Scale_stored_pixels_per_canvas_unit_9c8c7c1 {
            get {
                return ResourceManager.GetString("Replay_Scale_stored_pixels_per_canvas_unit_9c8c7c1", resourceCulture);
            }
        }
        
        public static string Replay_Schedule_preview_next_16_days_and_catch_up_wi_aef9711 {
            get {
                return ResourceManager.GetString("Replay_Schedule_preview_next_16_days_and_catch_up_wi_aef9711", resourceCulture);
            }
        }
        
        public static string Replay_Schedule_these_positions_926a70b {
            get {
                return ResourceManager.GetString("Replay_Schedule_these_positions_926a70b", resourceCulture);
            }
        }
        
        public static string Replay_Scheduled_actions_follow_the_computer_clock_B_2a104a1 {
            get {
                return ResourceManager.GetString("Replay_Scheduled_actions_follow_the_computer_clock_B_2a104a1", resourceCulture);
            }
        }
        
        public static string Replay_Scheduled_notification_1d876ec {
            get {
                return ResourceManager.GetString("Replay_Scheduled_notification_1d876ec", resourceCulture);
            }
        }
        
        public static string Replay_Scheduled_paper_closure_is_unavailable_in_thi_2131b05 {
            get {
                return ResourceManager.GetString("Replay_Scheduled_paper_closure_is_unavailable_in_thi_2131b05", resourceCulture);
            }
        }
        
        public static string Replay_Scheduler_running_enabled_actions_follow_the__fcb083e {
            get {
                return ResourceManager.GetString("Replay_Scheduler_running_enabled_actions_follow_the__fcb083e", resourceCulture);
            }
        }
        
        public static string Replay_Scheduler_stopped_the_times_below_are_preview_38640ac {
            get {
                return ResourceManager.GetString("Replay_Scheduler_stopped_the_times_below_are_preview_38640ac", resourceCulture);
            }
        }
        
        public static string Replay_Scope_and_unavailable_audio_7fca7d0 {
            get {
                return ResourceManager.GetString("Replay_Scope_and_unavailable_audio_7fca7d0", resourceCulture);
            }
        }
        
        public static string Replay_Screen_origin_X_acd4073 {
            get {
                return ResourceManager.GetString("Replay_Screen_origin_X_acd4073", resourceCulture);
            }
        }
        
        public static string Replay_Screen_origin_Y_6d10247 {
            get {
                return ResourceManager.GetString("Replay_Screen_origin_Y_6d10247", resourceCulture);
            }
        }
        
        public static string Replay_Screen_positions_kept_in_source_until_explici_7f2a8f8 {
            get {
                return ResourceManager.GetString("Replay_Screen_positions_kept_in_source_until_explici_7f2a8f8", resourceCulture);
            }
        }
        
        public static string Replay_Screen_windows_9b476b4 {
            get {
                return ResourceManager.GetString("Replay_Screen_windows_9b476b4", resourceCulture);
            }
        }
        
        public static string Replay_seance_0_yyyy_MM_dd_1_3be7328 {
            get {
                return ResourceManager.GetString("Replay_seance_0_yyyy_MM_dd_1_3be7328", resourceCulture);
            }
        }
        
        public static string Replay_Search_and_select_an_instrument_first_371ce7b {
            get {
                return ResourceManager.GetString("Replay_Search_and_select_an_instrument_first_371ce7b", resourceCulture);
            }
        }
        
        public static string Replay_Search_events_a5a3467 {
            get {
                return ResourceManager.GetString("Replay_Search_events_a5a3467", resourceCulture);
            }
        }
        
        public static string Replay_Search_IB_eb86541 {
            get {
                return ResourceManager.GetString("Replay_Search_IB_eb86541", resourceCulture);
            }
        }
        
        public static string Replay_Search_message_name_source_or_identifier_68a65ce {
            get {
                return ResourceManager.GetString("Replay_Search_message_name_source_or_identifier_68a65ce", resourceCulture);
            }
        }
        
        public static string Replay_see_positions_fd18178 {
            get {
                return ResourceManager.GetString("Replay_see_positions_fd18178", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_configured_instrument_in_Records_bef_9adce42 {
            get {
                return ResourceManager.GetString("Replay_Select_a_configured_instrument_in_Records_bef_9adce42", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_contract_with_a_known_time_zone_and__fa9aaee {
            get {
                return ResourceManager.GetString("Replay_Select_a_contract_with_a_known_time_zone_and__fa9aaee", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_legacy_future_5845222 {
            get {
                return ResourceManager.GetString("Replay_Select_a_legacy_future_5845222", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_market_session_date_first_17ec9cb {
            get {
                return ResourceManager.GetString("Replay_Select_a_market_session_date_first_17ec9cb", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_preset_or_save_the_current_workspace_6d61e9a {
            get {
                return ResourceManager.GetString("Replay_Select_a_preset_or_save_the_current_workspace_6d61e9a", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_preset_to_replace_77d101c {
            get {
                return ResourceManager.GetString("Replay_Select_a_preset_to_replace_77d101c", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_preset_to_review_its_positions_81f16d1 {
            get {
                return ResourceManager.GetString("Replay_Select_a_preset_to_review_its_positions_81f16d1", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_preset_to_review_its_saved_window_po_e33f09d {
            get {
                return ResourceManager.GetString("Replay_Select_a_preset_to_review_its_saved_window_po_e33f09d", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_profile_first_5f422ea {
            get {
                return ResourceManager.GetString("Replay_Select_a_profile_first_5f422ea", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_recovered_copy_to_open_its_review_Co_63edc20 {
            get {
                return ResourceManager.GetString("Replay_Select_a_recovered_copy_to_open_its_review_Co_63edc20", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_recovered_source_copy_a41e3ea {
            get {
                return ResourceManager.GetString("Replay_Select_a_recovered_source_copy_a41e3ea", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_stock_to_inspect_captured_simulation_c731bb2 {
            get {
                return ResourceManager.GetString("Replay_Select_a_stock_to_inspect_captured_simulation_c731bb2", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_v4_recording_first_12e8a96 {
            get {
                return ResourceManager.GetString("Replay_Select_a_v4_recording_first_12e8a96", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_verified_recorded_account_state_firs_9875412 {
            get {
                return ResourceManager.GetString("Replay_Select_a_verified_recorded_account_state_firs_9875412", resourceCulture);
            }
        }
        
        public static string Replay_Select_a_verified_recorded_ledger_first_9e8435b {
            get {
                return ResourceManager.GetString("Replay_Select_a_verified_recorded_ledger_first_9e8435b", resourceCulture);
            }
        }
        
        public static string Replay_Select_all_remaining_41fbcda {
            get {
                return ResourceManager.GetString("Replay_Select_all_remaining_41fbcda", resourceCulture);
            }
        }
        
        public static string Replay_Select_an_IB_contract_first_f08b587 {
            get {
                return ResourceManager.GetString("Replay_Select_an_IB_contract_first_f08b587", resourceCulture);
            }
        }
        
        public static string Replay_Select_an_incomplete_or_anomalous_configured__03e8db2 {
            get {
                return ResourceManager.GetString("Replay_Select_an_incomplete_or_anomalous_configured__03e8db2", resourceCulture);
            }
        }
        
        public static string Replay_Select_an_instrument_in_Records_before_openin_b00f25a {
            get {
                return ResourceManager.GetString("Replay_Select_an_instrument_in_Records_before_openin_b00f25a", resourceCulture);
            }
        }
        
        public static string Replay_Select_and_load_the_scheduled_account_in_Trad_285c4f9 {
            get {
                return ResourceManager.GetString("Replay_Select_and_load_the_scheduled_account_in_Trad_285c4f9", resourceCulture);
            }
        }
        
        public static string Replay_Select_executions_from_a_valid_replay_prefix__8796fdd {
            get {
                return ResourceManager.GetString("Replay_Select_executions_from_a_valid_replay_prefix__8796fdd", resourceCulture);
            }
        }
        
        public static string Replay_Select_dornera_workstation_json_from_the_bundl_dd0e55b {
            get {
                return ResourceManager.GetString("Replay_Select_dornera_workstation_json_from_the_bundl_dd0e55b", resourceCulture);
            }
        }
        
        public static string Replay_Select_the_IB_Desk_recording_manifest_490144e {
            get {
                return ResourceManager.GetString("Replay_Select_the_IB_Desk_recording_manifest_490144e", resourceCulture);
            }
        }
        
        public static string Replay_Select_the_source_and_benchmark_instruments_00384be {
            get {
                return ResourceManager.GetString("Replay_Select_the_source_and_benchmark_instruments_00384be", resourceCulture);
            }
        }
        
        public static string Replay_Selected_0_N0_copies_1_N0_bytes_366b1b6 {
            get {
                return ResourceManager.GetString("Replay_Selected_0_N0_copies_1_N0_bytes_366b1b6", resourceCulture);
            }
        }
        
        public static string Replay_Selected_candidate_simulation_evidence_2fa6de6 {
            get {
                return ResourceManager.GetString("Replay_Selected_candidate_simulation_evidence_2fa6de6", resourceCulture);
            }
        }
        
        public static string Replay_Selected_file_0aae158 {
            get {
                return ResourceManager.GetString("Replay_Selected_file_0aae158", resourceCulture);
            }
        }
        
        public static string Replay_Selected_legacy_futures_7e9853d {
            get {
                return ResourceManager.GetString("Replay_Selected_legacy_futures_7e9853d", resourceCulture);
            }
        }
        
        public static string Replay_Selected_universe_only_A_verified_source_copy_620c887 {
            get {
                return ResourceManager.GetString("Replay_Selected_universe_only_A_verified_source_copy_620c887", resourceCulture);
            }
        }
        
        public static string Replay_Selection_fb6b813 {
            get {
                return ResourceManager.GetString("Replay_Selection_fb6b813", resourceCulture);
            }
        }
        
        public static string Replay_Selectionner_les_copies_liberables_018de90 {
            get {
                return ResourceManager.GetString("Replay_Selectionner_les_copies_liberables_018de90", resourceCulture);
            }
        }
        
        public static string Replay_Selectionner_les_fichiers_supprimables_4a750a1 {
            get {
                return ResourceManager.GetString("Replay_Selectionner_les_fichiers_supprimables_4a750a1", resourceCulture);
            }
        }
        
        public static string Replay_Selectionnez_une_date_dans_le_calendrier_192cf53 {
            get {
                return ResourceManager.GetString("Replay_Selectionnez_une_date_dans_le_calendrier_192cf53", resourceCulture);
            }
        }
        
        public static string Replay_SELL_264137b {
            get {
                return ResourceManager.GetString("Replay_SELL_264137b", resourceCulture);
            }
        }
        
        public static string Replay_Sell_fa3cf2a {
            get {
                return ResourceManager.GetString("Replay_Sell_fa3cf2a", resourceCulture);
            }
        }
        
        public static string Replay_Session_0_N0_events_1_N0_executions_2_tasks_3_353b9e4 {
            get {
                return ResourceManager.GetString("Replay_Session_0_N0_events_1_N0_executions_2_tasks_3_353b9e4", resourceCulture);
            }
        }
        
        public static string Replay_Session_backups_require_the_local_SQLite_stor_29fb841 {
            get {
                return ResourceManager.GetString("Replay_Session_backups_require_the_local_SQLite_stor_29fb841", resourceCulture);
            }
        }
        
        public static string Replay_session_execution_a6d81b9 {
            get {
                return ResourceManager.GetString("Replay_session_execution_a6d81b9", resourceCulture);
            }
        }
        
        public static string Replay_session_execution_a6d81b9_Plural {
            get {
                return ResourceManager.GetString("Replay_session_execution_a6d81b9_Plural", resourceCulture);
            }
        }
        
        public static string Replay_Session_f7f1997 {
            get {
                return ResourceManager.GetString("Replay_Session_f7f1997", resourceCulture);
            }
        }
        
        public static string Replay_Session_plan_98ae09a {
            get {
                return ResourceManager.GetString("Replay_Session_plan_98ae09a", resourceCulture);
            }
        }
        
        public static string Replay_Session_plan_loaded_0_It_will_be_checked_agai_ff58de7 {
            get {
                return ResourceManager.GetString("Replay_Session_plan_loaded_0_It_will_be_checked_agai_ff58de7", resourceCulture);
            }
        }
        
        public static string Replay_Session_plan_required_for_FCE_YM_2db6268 {
            get {
                return ResourceManager.GetString("Replay_Session_plan_required_for_FCE_YM_2db6268", resourceCulture);
            }
        }
        
        public static string Replay_Session_settings_and_history_e9293f7 {
            get {
                return ResourceManager.GetString("Replay_Session_settings_and_history_e9293f7", resourceCulture);
            }
        }
        
        public static string Replay_Session_task_13dd2fa {
            get {
                return ResourceManager.GetString("Replay_Session_task_13dd2fa", resourceCulture);
            }
        }
        
        public static string Replay_session_task_14a0a36 {
            get {
                return ResourceManager.GetString("Replay_session_task_14a0a36", resourceCulture);
            }
        }
        
        public static string Replay_session_task_14a0a36_Plural {
            get {
                return ResourceManager.GetString("Replay_session_task_14a0a36_Plural", resourceCulture);
            }
        }
        
        public static string Replay_Sessions_e11e37a {
            get {
                return ResourceManager.GetString("Replay_Sessions_e11e37a", resourceCulture);
            }
        }
        
        public static string Replay_Settings_benchmark_is_absent_from_the_availab_8380c84 {
            get {
                return ResourceManager.GetString("Replay_Settings_benchmark_is_absent_from_the_availab_8380c84", resourceCulture);
            }
        }
        
        public static string Replay_Settings_c7f73bb {
            get {
                return ResourceManager.GetString("Replay_Settings_c7f73bb", resourceCulture);
            }
        }
        
        public static string Replay_Settings_source_is_absent_from_the_available__88e705c {
            get {
                return ResourceManager.GetString("Replay_Settings_source_is_absent_from_the_available__88e705c", resourceCulture);
            }
        }
        
        public static string Replay_Seules_les_copies_inchangees_dont_lenvoi_de_m_e9553d2 {
            get {
                return ResourceManager.GetString("Replay_Seules_les_copies_inchangees_dont_lenvoi_de_m_e9553d2", resourceCulture);
            }
        }
        
        public static string Replay_SHA_256_31d9ddd {
            get {
                return ResourceManager.GetString("Replay_SHA_256_31d9ddd", resourceCulture);
            }
        }
        
        public static string Replay_SHARED_PORTFOLIO_Occupied_slots_0_1_including_e2478be {
            get {
                return ResourceManager.GetString("Replay_SHARED_PORTFOLIO_Occupied_slots_0_1_including_e2478be", resourceCulture);
            }
        }
        
        public static string Replay_shared_values_across_0_observations_intraday__8411b1b {
            get {
                return ResourceManager.GetString("Replay_shared_values_across_0_observations_intraday__8411b1b", resourceCulture);
            }
        }
        
        public static string Replay_Shared_values_no_intraday_order_29f5d56 {
            get {
                return ResourceManager.GetString("Replay_Shared_values_no_intraday_order_29f5d56", resourceCulture);
            }
        }
        
        public static string Replay_Show_notification_999ad4a {
            get {
                return ResourceManager.GetString("Replay_Show_notification_999ad4a", resourceCulture);
            }
        }
        
        public static string Replay_Showing_60_of_0_N0_streams_export_includes_al_3b2ee68 {
            get {
                return ResourceManager.GetString("Replay_Showing_60_of_0_N0_streams_export_includes_al_3b2ee68", resourceCulture);
            }
        }
        
        public static string Replay_Showing_the_last_100_of_0_N0_fills_Export_inc_0a512f9 {
            get {
                return ResourceManager.GetString("Replay_Showing_the_last_100_of_0_N0_fills_Export_inc_0a512f9", resourceCulture);
            }
        }
        
        public static string Replay_Showing_the_last_30_decisions_Export_includes_13d529e {
            get {
                return ResourceManager.GetString("Replay_Showing_the_last_30_decisions_Export_includes_13d529e", resourceCulture);
            }
        }
        
        public static string Replay_Showing_the_last_30_decisions_The_export_incl_a615a66 {
            get {
                return ResourceManager.GetString("Replay_Showing_the_last_30_decisions_The_export_incl_a615a66", resourceCulture);
            }
        }
        
        public static string Replay_Showing_the_last_50_order_events_Export_inclu_198217b {
            get {
                return ResourceManager.GetString("Replay_Showing_the_last_50_order_events_Export_inclu_198217b", resourceCulture);
            }
        }
        
        public static string Replay_Showing_the_latest_60_dispatches_Export_inclu_77555cb {
            get {
                return ResourceManager.GetString("Replay_Showing_the_latest_60_dispatches_Export_inclu_77555cb", resourceCulture);
            }
        }
        
        public static string Replay_Shown_34101c3 {
            get {
                return ResourceManager.GetString("Replay_Shown_34101c3", resourceCulture);
            }
        }
        
        public static string Replay_Side_2652838 {
            get {
                return ResourceManager.GetString("Replay_Side_2652838", resourceCulture);
            }
        }
        
        public static string Replay_Side_by_side_values_only_differences_are_unav_d0e2435 {
            get {
                return ResourceManager.GetString("Replay_Side_by_side_values_only_differences_are_unav_d0e2435", resourceCulture);
            }
        }
        
        public static string Replay_Signal_evidence_0_Execution_evidence_1_3ce345d {
            get {
                return ResourceManager.GetString("Replay_Signal_evidence_0_Execution_evidence_1_3ce345d", resourceCulture);
            }
        }
        
        public static string Replay_Signal_model_0_Execution_model_1_6666f57 {
            get {
                return ResourceManager.GetString("Replay_Signal_model_0_Execution_model_1_6666f57", resourceCulture);
            }
        }
        
        public static string Replay_Signal_rule_f5c9fb0 {
            get {
                return ResourceManager.GetString("Replay_Signal_rule_f5c9fb0", resourceCulture);
            }
        }
        
        public static string Replay_Signals_2346a18 {
            get {
                return ResourceManager.GetString("Replay_Signals_2346a18", resourceCulture);
            }
        }
        
        public static string Replay_Signals_FTF_0_AutoTrade_1_brackets_2_order_ev_79713d8 {
            get {
                return ResourceManager.GetString("Replay_Signals_FTF_0_AutoTrade_1_brackets_2_order_ev_79713d8", resourceCulture);
            }
        }
        
        public static string Replay_Simulated_at_6da90a3 {
            get {
                return ResourceManager.GetString("Replay_Simulated_at_6da90a3", resourceCulture);
            }
        }
        
        public static string Replay_Simulated_fills_0b4e382 {
            get {
                return ResourceManager.GetString("Replay_Simulated_fills_0b4e382", resourceCulture);
            }
        }
        
        public static string Replay_Simulated_order_events_b011681 {
            get {
                return ResourceManager.GetString("Replay_Simulated_order_events_b011681", resourceCulture);
            }
        }
        
        public static string Replay_Simulated_orders_0_brackets_1_order_events_1f1d740 {
            get {
                return ResourceManager.GetString("Replay_Simulated_orders_0_brackets_1_order_events_1f1d740", resourceCulture);
            }
        }
        
        public static string Replay_Simulated_positions_and_their_protections_wil_075b5e7 {
            get {
                return ResourceManager.GetString("Replay_Simulated_positions_and_their_protections_wil_075b5e7", resourceCulture);
            }
        }
        
        public static string Replay_Simulation_account_currency_a8675a0 {
            get {
                return ResourceManager.GetString("Replay_Simulation_account_currency_a8675a0", resourceCulture);
            }
        }
        
        public static string Replay_Simulation_assumptions_and_advanced_options_b07427c {
            get {
                return ResourceManager.GetString("Replay_Simulation_assumptions_and_advanced_options_b07427c", resourceCulture);
            }
        }
        
        public static string Replay_Simulation_summary_valuation_e7706c3 {
            get {
                return ResourceManager.GetString("Replay_Simulation_summary_valuation_e7706c3", resourceCulture);
            }
        }
        
        public static string Replay_Size_b715234 {
            get {
                return ResourceManager.GetString("Replay_Size_b715234", resourceCulture);
            }
        }
        
        public static string Replay_SizeGiB {
            get {
                return ResourceManager.GetString("Replay_SizeGiB", resourceCulture);
            }
        }
        
        public static string Replay_SizeKiB {
            get {
                return ResourceManager.GetString("Replay_SizeKiB", resourceCulture);
            }
        }
        
        public static string Replay_SizeMiB {
            get {
                return ResourceManager.GetString("Replay_SizeMiB", resourceCulture);
            }
        }
        
        public static string Replay_Slippage_ticks_40c5d39 {
            get {
                return ResourceManager.GetString("Replay_Slippage_ticks_40c5d39", resourceCulture);
            }
        }
        
        public static string Replay_Some_configured_stocks_are_absent_from_the_av_67da590 {
            get {
                return ResourceManager.GetString("Replay_Some_configured_stocks_are_absent_from_the_av_67da590", resourceCulture);
            }
        }
        
        public static string Replay_Sound_file_97eac9f {
            get {
                return ResourceManager.GetString("Replay_Sound_file_97eac9f", resourceCulture);
            }
        }
        
        public static string Replay_Source_6da13ad {
            get {
                return ResourceManager.GetString("Replay_Source_6da13ad", resourceCulture);
            }
        }
        
        public static string Replay_Source_account_e7280bb {
            get {
                return ResourceManager.GetString("Replay_Source_account_e7280bb", resourceCulture);
            }
        }
        
        public static string Replay_Source_account_localId_identities_are_not_IB__9d7815a {
            get {
                return ResourceManager.GetString("Replay_Source_account_localId_identities_are_not_IB__9d7815a", resourceCulture);
            }
        }
        
        public static string Replay_Source_coordinate_6f17426 {
            get {
                return ResourceManager.GetString("Replay_Source_coordinate_6f17426", resourceCulture);
            }
        }
        
        public static string Replay_Source_coordinates_start_at_0_0_inside_the_de_60f9bca {
            get {
                return ResourceManager.GetString("Replay_Source_coordinates_start_at_0_0_inside_the_de_60f9bca", resourceCulture);
            }
        }
        
        public static string Replay_Source_copies_preserve_all_original_rows_Cont_85f28b1 {
            get {
                return ResourceManager.GetString("Replay_Source_copies_preserve_all_original_rows_Cont_85f28b1", resourceCulture);
            }
        }
        
        public static string Replay_Source_copy_8931736 {
            get {
                return ResourceManager.GetString("Replay_Source_copy_8931736", resourceCulture);
            }
        }
        
        public static string Replay_Source_date_1356aee {
            get {
                return ResourceManager.GetString("Replay_Source_date_1356aee", resourceCulture);
            }
        }
        
        public static string Replay_Source_expiry_3d4a760 {
            get {
                return ResourceManager.GetString("Replay_Source_expiry_3d4a760", resourceCulture);
            }
        }
        
        public static string Replay_Source_ID_6c6c269 {
            get {
                return ResourceManager.GetString("Replay_Source_ID_6c6c269", resourceCulture);
            }
        }
        
        public static string Replay_Source_instrument_5be2025 {
            get {
                return ResourceManager.GetString("Replay_Source_instrument_5be2025", resourceCulture);
            }
        }
        
        public static string Replay_source_multiplier_unavailable_1b98622 {
            get {
                return ResourceManager.GetString("Replay_source_multiplier_unavailable_1b98622", resourceCulture);
            }
        }
        
        public static string Replay_Source_net_7d45f17 {
            get {
                return ResourceManager.GetString("Replay_Source_net_7d45f17", resourceCulture);
            }
        }
        
        public static string Replay_source_net_blue_0_red_0_853fa94 {
            get {
                return ResourceManager.GetString("Replay_source_net_blue_0_red_0_853fa94", resourceCulture);
            }
        }
        
        public static string Replay_Source_net_P_L_e364aa6 {
            get {
                return ResourceManager.GetString("Replay_Source_net_P_L_e364aa6", resourceCulture);
            }
        }
        
        public static string Replay_Source_origin_X_5791635 {
            get {
                return ResourceManager.GetString("Replay_Source_origin_X_5791635", resourceCulture);
            }
        }
        
        public static string Replay_Source_origin_Y_c92ab10 {
            get {
                return ResourceManager.GetString("Replay_Source_origin_Y_c92ab10", resourceCulture);
            }
        }
        
        public static string Replay_Source_parameter_4cf54d2 {
            get {
                return ResourceManager.GetString("Replay_Source_parameter_4cf54d2", resourceCulture);
            }
        }
        
        public static string Replay_Source_perf_base_100_b158582 {
            get {
                return ResourceManager.GetString("Replay_Source_perf_base_100_b158582", resourceCulture);
            }
        }
        
        public static string Replay_Source_receipt_changed_Refresh_copies_86b7907 {
            get {
                return ResourceManager.GetString("Replay_Source_receipt_changed_Refresh_copies_86b7907", resourceCulture);
            }
        }
        
        public static string Replay_Source_recovery_3b70977 {
            get {
                return ResourceManager.GetString("Replay_Source_recovery_3b70977", resourceCulture);
            }
        }
        
        public static string Replay_Source_recovery_cancelled_edf56d2 {
            get {
                return ResourceManager.GetString("Replay_Source_recovery_cancelled_edf56d2", resourceCulture);
            }
        }
        
        public static string Replay_Source_recovery_stopped_before_publication_3849a15 {
            get {
                return ResourceManager.GetString("Replay_Source_recovery_stopped_before_publication_3849a15", resourceCulture);
            }
        }
        
        public static string Replay_Source_review_400368a {
            get {
                return ResourceManager.GetString("Replay_Source_review_400368a", resourceCulture);
            }
        }
        
        public static string Replay_Source_rows_34fa110 {
            get {
                return ResourceManager.GetString("Replay_Source_rows_34fa110", resourceCulture);
            }
        }
        
        public static string Replay_Source_rows_d2d5495 {
            get {
                return ResourceManager.GetString("Replay_Source_rows_d2d5495", resourceCulture);
            }
        }
        
        public static string Replay_Source_screen_8f6c655 {
            get {
                return ResourceManager.GetString("Replay_Source_screen_8f6c655", resourceCulture);
            }
        }
        
        public static string Replay_Source_symbol_ffd1a84 {
            get {
                return ResourceManager.GetString("Replay_Source_symbol_ffd1a84", resourceCulture);
            }
        }
        
        public static string Replay_Source_type_5d02ee8 {
            get {
                return ResourceManager.GetString("Replay_Source_type_5d02ee8", resourceCulture);
            }
        }
        
        public static string Replay_Source_value_5038212 {
            get {
                return ResourceManager.GetString("Replay_Source_value_5038212", resourceCulture);
            }
        }
        
        public static string Replay_Speak_contract_name_bf89ac3 {
            get {
                return ResourceManager.GetString("Replay_Speak_contract_name_bf89ac3", resourceCulture);
            }
        }
        
        public static string Replay_Speak_unit_60b1cc7 {
            get {
                return ResourceManager.GetString("Replay_Speak_unit_60b1cc7", resourceCulture);
            }
        }
        
        public static string Replay_Speed_2d2cb02 {
            get {
                return ResourceManager.GetString("Replay_Speed_2d2cb02", resourceCulture);
            }
        }
        
        public static string Replay_Spoken_price_decimals_8cd718b {
            get {
                return ResourceManager.GetString("Replay_Spoken_price_decimals_8cd718b", resourceCulture);
            }
        }
        
        public static string Replay_Spoken_quote_value_579f21c {
            get {
                return ResourceManager.GetString("Replay_Spoken_quote_value_579f21c", resourceCulture);
            }
        }
        
        public static string Replay_Spread_alert_f092aff {
            get {
                return ResourceManager.GetString("Replay_Spread_alert_f092aff", resourceCulture);
            }
        }
        
        public static string Replay_Spread_liquidity_event_cfd399a {
            get {
                return ResourceManager.GetString("Replay_Spread_liquidity_event_cfd399a", resourceCulture);
            }
        }
        
        public static string Replay_stale_equity_unavailable_79f4a17 {
            get {
                return ResourceManager.GetString("Replay_stale_equity_unavailable_79f4a17", resourceCulture);
            }
        }
        
        public static string Replay_stale_estimate_at_the_last_executable_quote_1a63369 {
            get {
                return ResourceManager.GetString("Replay_stale_estimate_at_the_last_executable_quote_1a63369", resourceCulture);
            }
        }
        
        public static string Replay_Step_dc416e1 {
            get {
                return ResourceManager.GetString("Replay_Step_dc416e1", resourceCulture);
            }
        }
        
        public static string Replay_Stock_currency_2c4e5e0 {
            get {
                return ResourceManager.GetString("Replay_Stock_currency_2c4e5e0", resourceCulture);
            }
        }
        
        public static string Replay_Stockage_local_92a8458 {
            get {
                return ResourceManager.GetString("Replay_Stockage_local_92a8458", resourceCulture);
            }
        }
        
        public static string Replay_Stop_budget_position_bc3259a {
            get {
                return ResourceManager.GetString("Replay_Stop_budget_position_bc3259a", resourceCulture);
            }
        }
        
        public static string Replay_Stop_checking_a61d4eb {
            get {
                return ResourceManager.GetString("Replay_Stop_checking_a61d4eb", resourceCulture);
            }
        }
        
        public static string Replay_Stop_price_points_e4ca40f {
            get {
                return ResourceManager.GetString("Replay_Stop_price_points_e4ca40f", resourceCulture);
            }
        }
        
        public static string Replay_Stop_reset_626d9ed {
            get {
                return ResourceManager.GetString("Replay_Stop_reset_626d9ed", resourceCulture);
            }
        }
        
        public static string Replay_Stopped_1b90f60 {
            get {
                return ResourceManager.GetString("Replay_Stopped_1b90f60", resourceCulture);
            }
        }
        
        public static string Replay_Stopped_9445c6d {
            get {
                return ResourceManager.GetString("Replay_Stopped_9445c6d", resourceCulture);
            }
        }
    }
}
