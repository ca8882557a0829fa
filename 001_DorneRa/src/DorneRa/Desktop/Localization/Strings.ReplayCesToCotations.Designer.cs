namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Replay_Ces_anciennes_journees_ne_sont_pas_inscrites__35984a8 {
            get {
                return ResourceManager.GetString("Replay_Ces_anciennes_journees_ne_sont_pas_inscrites__35984a8", resourceCulture);
            }
        }
        
        public static string Replay_Ces_fichiers_servent_a_consulter_les_cours_et_1e91aa4 {
            get {
                return ResourceManager.GetString("Replay_Ces_fichiers_servent_a_consulter_les_cours_et_1e91aa4", resourceCulture);
            }
        }
        
        public static string Replay_Ces_fichiers_temporaires_seront_recrees_si_le_ec2db73 {
            get {
                return ResourceManager.GetString("Replay_Ces_fichiers_temporaires_seront_recrees_si_le_ec2db73", resourceCulture);
            }
        }
        
        public static string Replay_Ces_logs_ne_seront_plus_disponibles_pour_rech_840ceb6 {
            get {
                return ResourceManager.GetString("Replay_Ces_logs_ne_seront_plus_disponibles_pour_rech_840ceb6", resourceCulture);
            }
        }
        
        public static string Replay_Cette_source_ne_contient_pas_de_donnees_compa_a39c83d {
            get {
                return ResourceManager.GetString("Replay_Cette_source_ne_contient_pas_de_donnees_compa_a39c83d", resourceCulture);
            }
        }
        
        public static string Replay_Change_c7fe86a {
            get {
                return ResourceManager.GetString("Replay_Change_c7fe86a", resourceCulture);
            }
        }
        
        public static string Replay_Change_in_percent_4aa688d {
            get {
                return ResourceManager.GetString("Replay_Change_in_percent_4aa688d", resourceCulture);
            }
        }
        
        public static string Replay_Change_in_points_4683310 {
            get {
                return ResourceManager.GetString("Replay_Change_in_points_4683310", resourceCulture);
            }
        }
        
        public static string Replay_Changed_parameters_d531710 {
            get {
                return ResourceManager.GetString("Replay_Changed_parameters_d531710", resourceCulture);
            }
        }
        
        public static string Replay_Changes_are_saved_to_this_local_recording_0b6b8b4 {
            get {
                return ResourceManager.GetString("Replay_Changes_are_saved_to_this_local_recording_0b6b8b4", resourceCulture);
            }
        }
        
        public static string Replay_Chart_time_UTC_Recorded_markers_use_first_rec_11ee409 {
            get {
                return ResourceManager.GetString("Replay_Chart_time_UTC_Recorded_markers_use_first_rec_11ee409", resourceCulture);
            }
        }
        
        public static string Replay_Chart_volumes_26d508c {
            get {
                return ResourceManager.GetString("Replay_Chart_volumes_26d508c", resourceCulture);
            }
        }
        
        public static string Replay_checking_77b91f8 {
            get {
                return ResourceManager.GetString("Replay_checking_77b91f8", resourceCulture);
            }
        }
        
        public static string Replay_Checking_receipts_every_remaining_file_and_re_d74347d {
            get {
                return ResourceManager.GetString("Replay_Checking_receipts_every_remaining_file_and_re_d74347d", resourceCulture);
            }
        }
        
        public static string Replay_Checking_recording_figures_update_as_data_is__95623d3 {
            get {
                return ResourceManager.GetString("Replay_Checking_recording_figures_update_as_data_is__95623d3", resourceCulture);
            }
        }
        
        public static string Replay_Choice_Completed {
            get {
                return ResourceManager.GetString("Replay_Choice_Completed", resourceCulture);
            }
        }
        
        public static string Replay_Choice_Failed {
            get {
                return ResourceManager.GetString("Replay_Choice_Failed", resourceCulture);
            }
        }
        
        public static string Replay_Choice_Interrupted {
            get {
                return ResourceManager.GetString("Replay_Choice_Interrupted", resourceCulture);
            }
        }
        
        public static string Replay_Choice_Market {
            get {
                return ResourceManager.GetString("Replay_Choice_Market", resourceCulture);
            }
        }
        
        public static string Replay_Choice_Running {
            get {
                return ResourceManager.GetString("Replay_Choice_Running", resourceCulture);
            }
        }
        
        public static string Replay_Choice_Session {
            get {
                return ResourceManager.GetString("Replay_Choice_Session", resourceCulture);
            }
        }
        
        public static string Replay_Choice_Skipped {
            get {
                return ResourceManager.GetString("Replay_Choice_Skipped", resourceCulture);
            }
        }
        
        public static string Replay_Choice_Trading {
            get {
                return ResourceManager.GetString("Replay_Choice_Trading", resourceCulture);
            }
        }
        
        public static string Replay_Choice_User {
            get {
                return ResourceManager.GetString("Replay_Choice_User", resourceCulture);
            }
        }
        
        public static string Replay_Choices_affect_the_next_preset_only_Current_i_157c6f9 {
            get {
                return ResourceManager.GetString("Replay_Choices_affect_the_next_preset_only_Current_i_157c6f9", resourceCulture);
            }
        }
        
        public static string Replay_Choisir_longlet_cloud_pour_actualiser_9ae0f65 {
            get {
                return ResourceManager.GetString("Replay_Choisir_longlet_cloud_pour_actualiser_9ae0f65", resourceCulture);
            }
        }
        
        public static string Replay_Choisir_une_journee_ec38756 {
            get {
                return ResourceManager.GetString("Replay_Choisir_une_journee_ec38756", resourceCulture);
            }
        }
        
        public static string Replay_Choisissez_une_categorie_pour_voir_ce_que_vou_da67e08 {
            get {
                return ResourceManager.GetString("Replay_Choisissez_une_categorie_pour_voir_ce_que_vou_da67e08", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_cloud_date_range_of_at_most_31_days_d879068 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_cloud_date_range_of_at_most_31_days_d879068", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_current_or_future_contract_month_the_69c9957 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_current_or_future_contract_month_the_69c9957", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_family_and_capture_its_current_data__9d3c698 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_family_and_capture_its_current_data__9d3c698", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_family_and_open_a_legacy_XML_zip_fil_016c702 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_family_and_open_a_legacy_XML_zip_fil_016c702", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_liquidity_policy_9a75f76 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_liquidity_policy_9a75f76", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_local_backup_79a947b {
            get {
                return ResourceManager.GetString("Replay_Choose_a_local_backup_79a947b", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_local_backup_destination_e8a4ee8 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_local_backup_destination_e8a4ee8", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_local_backup_folder_110334b {
            get {
                return ResourceManager.GetString("Replay_Choose_a_local_backup_folder_110334b", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_local_export_destination_9377b81 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_local_export_destination_9377b81", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_local_folder_3e0dca4 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_local_folder_3e0dca4", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_local_session_backup_b938cdc {
            get {
                return ResourceManager.GetString("Replay_Choose_a_local_session_backup_b938cdc", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_parent_folder_for_scheduled_workstat_395a16f {
            get {
                return ResourceManager.GetString("Replay_Choose_a_parent_folder_for_scheduled_workstat_395a16f", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_recording_load_inspect_quotes_c81789d {
            get {
                return ResourceManager.GetString("Replay_Choose_a_recording_load_inspect_quotes_c81789d", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_region_its_origin_and_scale_then_rev_c621561 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_region_its_origin_and_scale_then_rev_c621561", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_saved_Accounts_copy_Import_one_from__3f719d8 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_saved_Accounts_copy_Import_one_from__3f719d8", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_saved_Accounts_source_eb98955 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_saved_Accounts_source_eb98955", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_saved_Daily_copy_Import_one_from_Par_df06b79 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_saved_Daily_copy_Import_one_from_Par_df06b79", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_saved_Daily_source_75edd10 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_saved_Daily_source_75edd10", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_saved_Trades_copy_Import_one_from_Pa_e9b9fd9 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_saved_Trades_copy_Import_one_from_Pa_e9b9fd9", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_saved_Trades_source_745ccd8 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_saved_Trades_source_745ccd8", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_source_account_f10eb1c {
            get {
                return ResourceManager.GetString("Replay_Choose_a_source_account_f10eb1c", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_source_account_to_inspect_its_saved__07f7a22 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_source_account_to_inspect_its_saved__07f7a22", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_source_account_to_review_its_transac_5274897 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_source_account_to_review_its_transac_5274897", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_strategy_priority_55b74f3 {
            get {
                return ResourceManager.GetString("Replay_Choose_a_strategy_priority_55b74f3", resourceCulture);
            }
        }
        
        public static string Replay_Choose_a_v4_SQLite_recording_02f96ca {
            get {
                return ResourceManager.GetString("Replay_Choose_a_v4_SQLite_recording_02f96ca", resourceCulture);
            }
        }
        
        public static string Replay_Choose_account_9ccef0a {
            get {
                return ResourceManager.GetString("Replay_Choose_account_9ccef0a", resourceCulture);
            }
        }
        
        public static string Replay_Choose_an_action_to_review_its_consequences_1439502 {
            get {
                return ResourceManager.GetString("Replay_Choose_an_action_to_review_its_consequences_1439502", resourceCulture);
            }
        }
        
        public static string Replay_Choose_an_AutoTrade_admission_method_cc5ff8d {
            get {
                return ResourceManager.GetString("Replay_Choose_an_AutoTrade_admission_method_cc5ff8d", resourceCulture);
            }
        }
        
        public static string Replay_Choose_an_available_action_explicitly_b0c1e6e {
            get {
                return ResourceManager.GetString("Replay_Choose_an_available_action_explicitly_b0c1e6e", resourceCulture);
            }
        }
        
        public static string Replay_Choose_an_exact_contract_for_each_legacy_futu_0113510 {
            get {
                return ResourceManager.GetString("Replay_Choose_an_exact_contract_for_each_legacy_futu_0113510", resourceCulture);
            }
        }
        
        public static string Replay_Choose_an_imported_copy_first_e4fd763 {
            get {
                return ResourceManager.GetString("Replay_Choose_an_imported_copy_first_e4fd763", resourceCulture);
            }
        }
        
        public static string Replay_Choose_and_acknowledge_a_recovery_action_firs_7502d11 {
            get {
                return ResourceManager.GetString("Replay_Choose_and_acknowledge_a_recovery_action_firs_7502d11", resourceCulture);
            }
        }
        
        public static string Replay_Choose_both_screen_origins_and_display_scales_7025f4b {
            get {
                return ResourceManager.GetString("Replay_Choose_both_screen_origins_and_display_scales_7025f4b", resourceCulture);
            }
        }
        
        public static string Replay_Choose_CAC40_as_market_source_and_YM_as_bench_9cc36e6 {
            get {
                return ResourceManager.GetString("Replay_Choose_CAC40_as_market_source_and_YM_as_bench_9cc36e6", resourceCulture);
            }
        }
        
        public static string Replay_Choose_currency_2deb5a3 {
            get {
                return ResourceManager.GetString("Replay_Choose_currency_2deb5a3", resourceCulture);
            }
        }
        
        public static string Replay_Choose_Daily_Contracts_Parameters_Accounts_or_3c7ddef {
            get {
                return ResourceManager.GetString("Replay_Choose_Daily_Contracts_Parameters_Accounts_or_3c7ddef", resourceCulture);
            }
        }
        
        public static string Replay_Choose_folder_and_preview_b9efd3a {
            get {
                return ResourceManager.GetString("Replay_Choose_folder_and_preview_b9efd3a", resourceCulture);
            }
        }
        
        public static string Replay_Choose_FR_US_or_both_before_reviewing_positio_3b8ad7b {
            get {
                return ResourceManager.GetString("Replay_Choose_FR_US_or_both_before_reviewing_positio_3b8ad7b", resourceCulture);
            }
        }
        
        public static string Replay_Choose_futures_cfb53cc {
            get {
                return ResourceManager.GetString("Replay_Choose_futures_cfb53cc", resourceCulture);
            }
        }
        
        public static string Replay_Choose_futures_e5f363b {
            get {
                return ResourceManager.GetString("Replay_Choose_futures_e5f363b", resourceCulture);
            }
        }
        
        public static string Replay_Choose_one_currency_for_the_chart_fde8a03 {
            get {
                return ResourceManager.GetString("Replay_Choose_one_currency_for_the_chart_fde8a03", resourceCulture);
            }
        }
        
        public static string Replay_Choose_one_currency_for_the_chart_or_broaden__0dc6ce1 {
            get {
                return ResourceManager.GetString("Replay_Choose_one_currency_for_the_chart_or_broaden__0dc6ce1", resourceCulture);
            }
        }
        
        public static string Replay_Choose_run_A_first_5f6c1da {
            get {
                return ResourceManager.GetString("Replay_Choose_run_A_first_5f6c1da", resourceCulture);
            }
        }
        
        public static string Replay_Choose_source_account_39a927f {
            get {
                return ResourceManager.GetString("Replay_Choose_source_account_39a927f", resourceCulture);
            }
        }
        
        public static string Replay_Choose_source_copies_to_recover_into_this_ins_fe6f24e {
            get {
                return ResourceManager.GetString("Replay_Choose_source_copies_to_recover_into_this_ins_fe6f24e", resourceCulture);
            }
        }
        
        public static string Replay_Choose_the_captured_workspace_or_a_saved_pres_099bbb9 {
            get {
                return ResourceManager.GetString("Replay_Choose_the_captured_workspace_or_a_saved_pres_099bbb9", resourceCulture);
            }
        }
        
        public static string Replay_Choose_the_parent_folder_of_published_backups_05fbd82 {
            get {
                return ResourceManager.GetString("Replay_Choose_the_parent_folder_of_published_backups_05fbd82", resourceCulture);
            }
        }
        
        public static string Replay_Choose_two_saved_runs_101b1cf {
            get {
                return ResourceManager.GetString("Replay_Choose_two_saved_runs_101b1cf", resourceCulture);
            }
        }
        
        public static string Replay_Chosen_c939089 {
            get {
                return ResourceManager.GetString("Replay_Chosen_c939089", resourceCulture);
            }
        }
        
        public static string Replay_Clear_719ea39 {
            get {
                return ResourceManager.GetString("Replay_Clear_719ea39", resourceCulture);
            }
        }
        
        public static string Replay_Clear_filters_4122267 {
            get {
                return ResourceManager.GetString("Replay_Clear_filters_4122267", resourceCulture);
            }
        }
        
        public static string Replay_Clear_row_choice_46cbe26 {
            get {
                return ResourceManager.GetString("Replay_Clear_row_choice_46cbe26", resourceCulture);
            }
        }
        
        public static string Replay_Clear_selection_247fd63 {
            get {
                return ResourceManager.GetString("Replay_Clear_selection_247fd63", resourceCulture);
            }
        }
        
        public static string Replay_Clock_session_c06db19 {
            get {
                return ResourceManager.GetString("Replay_Clock_session_c06db19", resourceCulture);
            }
        }
        
        public static string Replay_Close_bbfa773 {
            get {
                return ResourceManager.GetString("Replay_Close_bbfa773", resourceCulture);
            }
        }
        
        public static string Replay_Close_selected_bracket_paper_6253fba {
            get {
                return ResourceManager.GetString("Replay_Close_selected_bracket_paper_6253fba", resourceCulture);
            }
        }
        
        public static string Replay_ClosePrice {
            get {
                return ResourceManager.GetString("Replay_ClosePrice", resourceCulture);
            }
        }
        
        public static string Replay_Closes_only_this_bracket_Entry_and_target_are_6ab82f3 {
            get {
                return ResourceManager.GetString("Replay_Closes_only_this_bracket_Entry_and_target_are_6ab82f3", resourceCulture);
            }
        }
        
        public static string Replay_Cloud_0_yyyy_MM_dd_1_356e4d1 {
            get {
                return ResourceManager.GetString("Replay_Cloud_0_yyyy_MM_dd_1_356e4d1", resourceCulture);
            }
        }
        
        public static string Replay_Cloud_authenticated_IB_Desk_backend_f97bdc2 {
            get {
                return ResourceManager.GetString("Replay_Cloud_authenticated_IB_Desk_backend_f97bdc2", resourceCulture);
            }
        }
        
        public static string Replay_Cloud_download_paused_Cached_data_is_retained_ce1e5fa {
            get {
                return ResourceManager.GetString("Replay_Cloud_download_paused_Cached_data_is_retained_ce1e5fa", resourceCulture);
            }
        }
        
        public static string Replay_Cloud_history_and_verified_backups_are_read_o_a151476 {
            get {
                return ResourceManager.GetString("Replay_Cloud_history_and_verified_backups_are_read_o_a151476", resourceCulture);
            }
        }
        
        public static string Replay_Cloud_history_is_read_only_79950c1 {
            get {
                return ResourceManager.GetString("Replay_Cloud_history_is_read_only_79950c1", resourceCulture);
            }
        }
        
        public static string Replay_Cloud_history_is_read_only_Choose_Local_in_Re_1e0265d {
            get {
                return ResourceManager.GetString("Replay_Cloud_history_is_read_only_Choose_Local_in_Re_1e0265d", resourceCulture);
            }
        }
        
        public static string Replay_Cloud_DorneRa_1ba9459 {
            get {
                return ResourceManager.GetString("Replay_Cloud_DorneRa_1ba9459", resourceCulture);
            }
        }
        
        public static string Replay_Cloud_market_history_download_before_playback_fd76b93 {
            get {
                return ResourceManager.GetString("Replay_Cloud_market_history_download_before_playback_fd76b93", resourceCulture);
            }
        }
        
        public static string Replay_Cloud_replay_requires_activation_da7fee1 {
            get {
                return ResourceManager.GetString("Replay_Cloud_replay_requires_activation_da7fee1", resourceCulture);
            }
        }
        
        public static string Replay_CloudQuality {
            get {
                return ResourceManager.GetString("Replay_CloudQuality", resourceCulture);
            }
        }
        
        public static string Replay_Collector_bars_ee8719a {
            get {
                return ResourceManager.GetString("Replay_Collector_bars_ee8719a", resourceCulture);
            }
        }
        
        public static string Replay_Commission_4bfc46b {
            get {
                return ResourceManager.GetString("Replay_Commission_4bfc46b", resourceCulture);
            }
        }
        
        public static string Replay_Compare_named_configurations_on_one_complete__51b36d1 {
            get {
                return ResourceManager.GetString("Replay_Compare_named_configurations_on_one_complete__51b36d1", resourceCulture);
            }
        }
        
        public static string Replay_Compare_runs_d3ae988 {
            get {
                return ResourceManager.GetString("Replay_Compare_runs_d3ae988", resourceCulture);
            }
        }
        
        public static string Replay_Complete_a_backtest_before_exporting_the_resu_a5f7347 {
            get {
                return ResourceManager.GetString("Replay_Complete_a_backtest_before_exporting_the_resu_a5f7347", resourceCulture);
            }
        }
        
        public static string Replay_Complete_a_backtest_first_fb32522 {
            get {
                return ResourceManager.GetString("Replay_Complete_a_backtest_first_fb32522", resourceCulture);
            }
        }
        
        public static string Replay_Complete_and_save_a_run_in_the_Backtest_tab_t_d68c2cb {
            get {
                return ResourceManager.GetString("Replay_Complete_and_save_a_run_in_the_Backtest_tab_t_d68c2cb", resourceCulture);
            }
        }
        
        public static string Replay_Complete_copies_are_kept_review_the_remaining_3714a67 {
            get {
                return ResourceManager.GetString("Replay_Complete_copies_are_kept_review_the_remaining_3714a67", resourceCulture);
            }
        }
        
        public static string Replay_Complete_recent_signal_details_f004979 {
            get {
                return ResourceManager.GetString("Replay_Complete_recent_signal_details_f004979", resourceCulture);
            }
        }
        
        public static string Replay_Complete_selected_record_058ddcd {
            get {
                return ResourceManager.GetString("Replay_Complete_selected_record_058ddcd", resourceCulture);
            }
        }
        
        public static string Replay_Complete_session_backup_verified_and_publishe_bba4bb2 {
            get {
                return ResourceManager.GetString("Replay_Complete_session_backup_verified_and_publishe_bba4bb2", resourceCulture);
            }
        }
        
        public static string Replay_Complete_staged_copy_verified_d582e69 {
            get {
                return ResourceManager.GetString("Replay_Complete_staged_copy_verified_d582e69", resourceCulture);
            }
        }
        
        public static string Replay_Complete_the_recording_1d6b78b {
            get {
                return ResourceManager.GetString("Replay_Complete_the_recording_1d6b78b", resourceCulture);
            }
        }
        
        public static string Replay_Completed_2ba6dd8 {
            get {
                return ResourceManager.GetString("Replay_Completed_2ba6dd8", resourceCulture);
            }
        }
        
        public static string Replay_Completed_source_trades_AM_PM_and_time_zone_u_64221c0 {
            get {
                return ResourceManager.GetString("Replay_Completed_source_trades_AM_PM_and_time_zone_u_64221c0", resourceCulture);
            }
        }
        
        public static string Replay_Completed_trades_03f0410 {
            get {
                return ResourceManager.GetString("Replay_Completed_trades_03f0410", resourceCulture);
            }
        }
        
        public static string Replay_Compteur_IB_brut_0_N0_Low_1_High_2_b3aacd3 {
            get {
                return ResourceManager.GetString("Replay_Compteur_IB_brut_0_N0_Low_1_High_2_b3aacd3", resourceCulture);
            }
        }
        
        public static string Replay_Computation_through_recorded_event_0_N0_1_Stu_3b8633c {
            get {
                return ResourceManager.GetString("Replay_Computation_through_recorded_event_0_N0_1_Stu_3b8633c", resourceCulture);
            }
        }
        
        public static string Replay_Computed_0_1_2_3_Results_keep_the_run_setting_ba2b91d {
            get {
                return ResourceManager.GetString("Replay_Computed_0_1_2_3_Results_keep_the_run_setting_ba2b91d", resourceCulture);
            }
        }
        
        public static string Replay_Computer_clock_0_UTC_1_zzz_bb3b70e {
            get {
                return ResourceManager.GetString("Replay_Computer_clock_0_UTC_1_zzz_bb3b70e", resourceCulture);
            }
        }
        
        public static string Replay_Configure_the_loaded_recording_run_its_simula_98aa4e9 {
            get {
                return ResourceManager.GetString("Replay_Configure_the_loaded_recording_run_its_simula_98aa4e9", resourceCulture);
            }
        }
        
        public static string Replay_Configured_stocks_are_absent_from_the_loaded__3690c6d {
            get {
                return ResourceManager.GetString("Replay_Configured_stocks_are_absent_from_the_loaded__3690c6d", resourceCulture);
            }
        }
        
        public static string Replay_Confirm_recovery_of_configuration_copies_firs_d2bbcd4 {
            get {
                return ResourceManager.GetString("Replay_Confirm_recovery_of_configuration_copies_firs_d2bbcd4", resourceCulture);
            }
        }
        
        public static string Replay_Confirmation_denvoi_indisponible_ou_identite__fe58b05 {
            get {
                return ResourceManager.GetString("Replay_Confirmation_denvoi_indisponible_ou_identite__fe58b05", resourceCulture);
            }
        }
        
        public static string Replay_Connect_the_broker_from_the_main_desk_before__0d073f7 {
            get {
                return ResourceManager.GetString("Replay_Connect_the_broker_from_the_main_desk_before__0d073f7", resourceCulture);
            }
        }
        
        public static string Replay_Connect_the_broker_session_before_adding_an_i_619ae62 {
            get {
                return ResourceManager.GetString("Replay_Connect_the_broker_session_before_adding_an_i_619ae62", resourceCulture);
            }
        }
        
        public static string Replay_Connect_the_broker_session_before_recovering__9442d80 {
            get {
                return ResourceManager.GetString("Replay_Connect_the_broker_session_before_recovering__9442d80", resourceCulture);
            }
        }
        
        public static string Replay_Connect_the_broker_session_before_searching_i_d66db7f {
            get {
                return ResourceManager.GetString("Replay_Connect_the_broker_session_before_searching_i_d66db7f", resourceCulture);
            }
        }
        
        public static string Replay_Connect_to_IB_to_download_or_repair_history_D_12287c7 {
            get {
                return ResourceManager.GetString("Replay_Connect_to_IB_to_download_or_repair_history_D_12287c7", resourceCulture);
            }
        }
        
        public static string Replay_Connected_application_verifies_broker_identit_4a11721 {
            get {
                return ResourceManager.GetString("Replay_Connected_application_verifies_broker_identit_4a11721", resourceCulture);
            }
        }
        
        public static string Replay_Conserve_observed_bid_ask_capacity_a746044 {
            get {
                return ResourceManager.GetString("Replay_Conserve_observed_bid_ask_capacity_a746044", resourceCulture);
            }
        }
        
        public static string Replay_Conserved_capacity_is_spent_by_simulated_fill_6897f5f {
            get {
                return ResourceManager.GetString("Replay_Conserved_capacity_is_spent_by_simulated_fill_6897f5f", resourceCulture);
            }
        }
        
        public static string Replay_Conserves_par_IB_Desk_1b77343 {
            get {
                return ResourceManager.GetString("Replay_Conserves_par_IB_Desk_1b77343", resourceCulture);
            }
        }
        
        public static string Replay_Contents_f5cbdf6 {
            get {
                return ResourceManager.GetString("Replay_Contents_f5cbdf6", resourceCulture);
            }
        }
        
        public static string Replay_Contract_0_is_not_configured_in_this_workspac_3595ecc {
            get {
                return ResourceManager.GetString("Replay_Contract_0_is_not_configured_in_this_workspac_3595ecc", resourceCulture);
            }
        }
        
        public static string Replay_Contract_exchange_0f8309a {
            get {
                return ResourceManager.GetString("Replay_Contract_exchange_0f8309a", resourceCulture);
            }
        }
        
        public static string Replay_Contract_lookup_is_unavailable_99436a8 {
            get {
                return ResourceManager.GetString("Replay_Contract_lookup_is_unavailable_99436a8", resourceCulture);
            }
        }
        
        public static string Replay_Conversion_is_blocked_Choose_the_missing_futu_ab9b3c3 {
            get {
                return ResourceManager.GetString("Replay_Conversion_is_blocked_Choose_the_missing_futu_ab9b3c3", resourceCulture);
            }
        }
        
        public static string Replay_Convert_Debug_56f5f96 {
            get {
                return ResourceManager.GetString("Replay_Convert_Debug_56f5f96", resourceCulture);
            }
        }
        
        public static string Replay_Convert_Events_b0d3355 {
            get {
                return ResourceManager.GetString("Replay_Convert_Events_b0d3355", resourceCulture);
            }
        }
        
        public static string Replay_Convert_FR_6261bc4 {
            get {
                return ResourceManager.GetString("Replay_Convert_FR_6261bc4", resourceCulture);
            }
        }
        
        public static string Replay_Convert_Heatmap_FR_morning_90a700d {
            get {
                return ResourceManager.GetString("Replay_Convert_Heatmap_FR_morning_90a700d", resourceCulture);
            }
        }
        
        public static string Replay_Convert_Heatmap_US_evening_d844230 {
            get {
                return ResourceManager.GetString("Replay_Convert_Heatmap_US_evening_d844230", resourceCulture);
            }
        }
        
        public static string Replay_Convert_US_f7ced62 {
            get {
                return ResourceManager.GetString("Replay_Convert_US_f7ced62", resourceCulture);
            }
        }
        
        public static string Replay_Copie_distante_a_verifier_369b620 {
            get {
                return ResourceManager.GetString("Replay_Copie_distante_a_verifier_369b620", resourceCulture);
            }
        }
        
        public static string Replay_Copie_locale_a_conserver_avant_verification_4f1672a {
            get {
                return ResourceManager.GetString("Replay_Copie_locale_a_conserver_avant_verification_4f1672a", resourceCulture);
            }
        }
        
        public static string Replay_Copie_locale_protegee_5ac4283 {
            get {
                return ResourceManager.GetString("Replay_Copie_locale_protegee_5ac4283", resourceCulture);
            }
        }
        
        public static string Replay_Copy_0_N_saved_1_yyyy_MM_dd_HH_mm_UTC_SHA_256_b1a4c89 {
            get {
                return ResourceManager.GetString("Replay_Copy_0_N_saved_1_yyyy_MM_dd_HH_mm_UTC_SHA_256_b1a4c89", resourceCulture);
            }
        }
        
        public static string Replay_Copy_0_N_SHA_256_1_8cd47d5 {
            get {
                return ResourceManager.GetString("Replay_Copy_0_N_SHA_256_1_8cd47d5", resourceCulture);
            }
        }
        
        public static string Replay_Copy_complete_current_SQLite_files_including__7ccf2d1 {
            get {
                return ResourceManager.GetString("Replay_Copy_complete_current_SQLite_files_including__7ccf2d1", resourceCulture);
            }
        }
        
        public static string Replay_Copy_files_ce28678 {
            get {
                return ResourceManager.GetString("Replay_Copy_files_ce28678", resourceCulture);
            }
        }
        
        public static string Replay_Copy_imported_refresh_the_library_after_resol_94745a1 {
            get {
                return ResourceManager.GetString("Replay_Copy_imported_refresh_the_library_after_resol_94745a1", resourceCulture);
            }
        }
        
        public static string Replay_Copy_listing_could_not_refresh_6aa8ca6 {
            get {
                return ResourceManager.GetString("Replay_Copy_listing_could_not_refresh_6aa8ca6", resourceCulture);
            }
        }
        
        public static string Replay_Copying_and_verifying_the_complete_session_de_1f88ce4 {
            get {
                return ResourceManager.GetString("Replay_Copying_and_verifying_the_complete_session_de_1f88ce4", resourceCulture);
            }
        }
        
        public static string Replay_Cotations_et_carnet_409c6d9 {
            get {
                return ResourceManager.GetString("Replay_Cotations_et_carnet_409c6d9", resourceCulture);
            }
        }
    }
}
