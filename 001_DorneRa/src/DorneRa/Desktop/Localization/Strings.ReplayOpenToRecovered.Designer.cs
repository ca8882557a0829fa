namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Replay_Open_this_backup_from_the_main_desk_to_apply__281cd0e {
            get {
                return ResourceManager.GetString("Replay_Open_this_backup_from_the_main_desk_to_apply__281cd0e", resourceCulture);
            }
        }
        
        public static string Replay_Open_v4_market_recordings_and_or_portfolio_sq_477b0df {
            get {
                return ResourceManager.GetString("Replay_Open_v4_market_recordings_and_or_portfolio_sq_477b0df", resourceCulture);
            }
        }
        
        public static string Replay_Open_v4_recording_636e92c {
            get {
                return ResourceManager.GetString("Replay_Open_v4_recording_636e92c", resourceCulture);
            }
        }
        
        public static string Replay_Open_v4_recordings_784eb8f {
            get {
                return ResourceManager.GetString("Replay_Open_v4_recordings_784eb8f", resourceCulture);
            }
        }
        
        public static string Replay_Open_verified_backup_33801ae {
            get {
                return ResourceManager.GetString("Replay_Open_verified_backup_33801ae", resourceCulture);
            }
        }
        
        public static string Replay_Open_verified_copy_f79f8e6 {
            get {
                return ResourceManager.GetString("Replay_Open_verified_copy_f79f8e6", resourceCulture);
            }
        }
        
        public static string Replay_Open_XML_zip_97ef28b {
            get {
                return ResourceManager.GetString("Replay_Open_XML_zip_97ef28b", resourceCulture);
            }
        }
        
        public static string Replay_Opened_0_saved_analysis_reused_311b922 {
            get {
                return ResourceManager.GetString("Replay_Opened_0_saved_analysis_reused_311b922", resourceCulture);
            }
        }
        
        public static string Replay_Opened_0_You_can_play_now_integrity_and_cover_18bbb00 {
            get {
                return ResourceManager.GetString("Replay_Opened_0_You_can_play_now_integrity_and_cover_18bbb00", resourceCulture);
            }
        }
        
        public static string Replay_OpenPrice {
            get {
                return ResourceManager.GetString("Replay_OpenPrice", resourceCulture);
            }
        }
        
        public static string Replay_Operation_annulee_1d7c51d {
            get {
                return ResourceManager.GetString("Replay_Operation_annulee_1d7c51d", resourceCulture);
            }
        }
        
        public static string Replay_Operation_cancelled_05f9452 {
            get {
                return ResourceManager.GetString("Replay_Operation_cancelled_05f9452", resourceCulture);
            }
        }
        
        public static string Replay_Operation_cancelled_No_live_orders_were_sent_672a202 {
            get {
                return ResourceManager.GetString("Replay_Operation_cancelled_No_live_orders_were_sent_672a202", resourceCulture);
            }
        }
        
        public static string Replay_Operation_cancelled_Previously_verified_data__260faf0 {
            get {
                return ResourceManager.GetString("Replay_Operation_cancelled_Previously_verified_data__260faf0", resourceCulture);
            }
        }
        
        public static string Replay_Operation_cancelled_Previously_verified_data__9a89795 {
            get {
                return ResourceManager.GetString("Replay_Operation_cancelled_Previously_verified_data__9a89795", resourceCulture);
            }
        }
        
        public static string Replay_Operation_cancelled_The_last_displayed_page_i_a38543b {
            get {
                return ResourceManager.GetString("Replay_Operation_cancelled_The_last_displayed_page_i_a38543b", resourceCulture);
            }
        }
        
        public static string Replay_Operation_cancelled_The_previous_capture_and__eba9df6 {
            get {
                return ResourceManager.GetString("Replay_Operation_cancelled_The_previous_capture_and__eba9df6", resourceCulture);
            }
        }
        
        public static string Replay_Operation_in_progress_c80f66b {
            get {
                return ResourceManager.GetString("Replay_Operation_in_progress_c80f66b", resourceCulture);
            }
        }
        
        public static string Replay_Optional_run_name_1a2b622 {
            get {
                return ResourceManager.GetString("Replay_Optional_run_name_1a2b622", resourceCulture);
            }
        }
        
        public static string Replay_orange_unknown_hover_for_results_80800f7 {
            get {
                return ResourceManager.GetString("Replay_orange_unknown_hover_for_results_80800f7", resourceCulture);
            }
        }
        
        public static string Replay_Order_ticket_e82c734 {
            get {
                return ResourceManager.GetString("Replay_Order_ticket_e82c734", resourceCulture);
            }
        }
        
        public static string Replay_Origin_X_9d02b35 {
            get {
                return ResourceManager.GetString("Replay_Origin_X_9d02b35", resourceCulture);
            }
        }
        
        public static string Replay_Origin_Y_9e6c845 {
            get {
                return ResourceManager.GetString("Replay_Origin_Y_9e6c845", resourceCulture);
            }
        }
        
        public static string Replay_Original_fields_are_shown_as_exported_means_a_9f4d0a1 {
            get {
                return ResourceManager.GetString("Replay_Original_fields_are_shown_as_exported_means_a_9f4d0a1", resourceCulture);
            }
        }
        
        public static string Replay_Original_inventory_present_and_missing_files_e171264 {
            get {
                return ResourceManager.GetString("Replay_Original_inventory_present_and_missing_files_e171264", resourceCulture);
            }
        }
        
        public static string Replay_Origins_use_screen_pixels_display_scale_is_pi_f938e86 {
            get {
                return ResourceManager.GetString("Replay_Origins_use_screen_pixels_display_scale_is_pi_f938e86", resourceCulture);
            }
        }
        
        public static string Replay_Other_window_positions_kept_until_explicitly__b608752 {
            get {
                return ResourceManager.GetString("Replay_Other_window_positions_kept_until_explicitly__b608752", resourceCulture);
            }
        }
        
        public static string Replay_Page_0_1_newest_first_Choosing_a_decision_doe_55d7755 {
            get {
                return ResourceManager.GetString("Replay_Page_0_1_newest_first_Choosing_a_decision_doe_55d7755", resourceCulture);
            }
        }
        
        public static string Replay_Parameter_review_closed_Current_settings_and__c0f7ed1 {
            get {
                return ResourceManager.GetString("Replay_Parameter_review_closed_Current_settings_and__c0f7ed1", resourceCulture);
            }
        }
        
        public static string Replay_Parameters_source_copy_3d3f74b {
            get {
                return ResourceManager.GetString("Replay_Parameters_source_copy_3d3f74b", resourceCulture);
            }
        }
        
        public static string Replay_Parent_folder_of_published_workstation_backup_ac21c9e {
            get {
                return ResourceManager.GetString("Replay_Parent_folder_of_published_workstation_backup_ac21c9e", resourceCulture);
            }
        }
        
        public static string Replay_Partial_operation_retained_at_7af56eb {
            get {
                return ResourceManager.GetString("Replay_Partial_operation_retained_at_7af56eb", resourceCulture);
            }
        }
        
        public static string Replay_Partially_missing_copy_1a29af6 {
            get {
                return ResourceManager.GetString("Replay_Partially_missing_copy_1a29af6", resourceCulture);
            }
        }
        
        public static string Replay_Pas_de_confirmation_denvoi_propre_a_ce_fichie_61459cb {
            get {
                return ResourceManager.GetString("Replay_Pas_de_confirmation_denvoi_propre_a_ce_fichie_61459cb", resourceCulture);
            }
        }
        
        public static string Replay_Pause_781961b {
            get {
                return ResourceManager.GetString("Replay_Pause_781961b", resourceCulture);
            }
        }
        
        public static string Replay_Pause_replay_before_loading_settings_ff6e74e {
            get {
                return ResourceManager.GetString("Replay_Pause_replay_before_loading_settings_ff6e74e", resourceCulture);
            }
        }
        
        public static string Replay_Paused_0_N0_events_1aed200 {
            get {
                return ResourceManager.GetString("Replay_Paused_0_N0_events_1aed200", resourceCulture);
            }
        }
        
        public static string Replay_paused_11b1b5e {
            get {
                return ResourceManager.GetString("Replay_paused_11b1b5e", resourceCulture);
            }
        }
        
        public static string Replay_performance_gap_0_0_0000_0_0000_0_0000_pp_8c4285e {
            get {
                return ResourceManager.GetString("Replay_performance_gap_0_0_0000_0_0000_0_0000_pp_8c4285e", resourceCulture);
            }
        }
        
        public static string Replay_performance_gap_unavailable_dfe0630 {
            get {
                return ResourceManager.GetString("Replay_performance_gap_unavailable_dfe0630", resourceCulture);
            }
        }
        
        public static string Replay_Performance_logs_2cb6c82 {
            get {
                return ResourceManager.GetString("Replay_Performance_logs_2cb6c82", resourceCulture);
            }
        }
        
        public static string Replay_Periods_open_positions_and_data_limitations_b6a83b8 {
            get {
                return ResourceManager.GetString("Replay_Periods_open_positions_and_data_limitations_b6a83b8", resourceCulture);
            }
        }
        
        public static string Replay_Permanently_remove_only_the_remaining_files_v_7ca9f89 {
            get {
                return ResourceManager.GetString("Replay_Permanently_remove_only_the_remaining_files_v_7ca9f89", resourceCulture);
            }
        }
        
        public static string Replay_peuvent_etre_liberes_1b2caec {
            get {
                return ResourceManager.GetString("Replay_peuvent_etre_liberes_1b2caec", resourceCulture);
            }
        }
        
        public static string Replay_Plan_0_anchor_1_yyyy_MM_dd_2_instrument_s_d3a89db {
            get {
                return ResourceManager.GetString("Replay_Plan_0_anchor_1_yyyy_MM_dd_2_instrument_s_d3a89db", resourceCulture);
            }
        }
        
        public static string Replay_Play_5d12bd5 {
            get {
                return ResourceManager.GetString("Replay_Play_5d12bd5", resourceCulture);
            }
        }
        
        public static string Replay_Playback_reads_the_full_selected_recording_e7d5dac {
            get {
                return ResourceManager.GetString("Replay_Playback_reads_the_full_selected_recording_e7d5dac", resourceCulture);
            }
        }
        
        public static string Replay_Playing_0_N0_events_6403331 {
            get {
                return ResourceManager.GetString("Replay_Playing_0_N0_events_6403331", resourceCulture);
            }
        }
        
        public static string Replay_Policy_changed_Preview_the_folder_again_7dc1c31 {
            get {
                return ResourceManager.GetString("Replay_Policy_changed_Preview_the_folder_again_7dc1c31", resourceCulture);
            }
        }
        
        public static string Replay_Portfolio_admission_f598dea {
            get {
                return ResourceManager.GetString("Replay_Portfolio_admission_f598dea", resourceCulture);
            }
        }
        
        public static string Replay_Portfolio_limits_use_account_currency_and_res_c0d2672 {
            get {
                return ResourceManager.GetString("Replay_Portfolio_limits_use_account_currency_and_res_c0d2672", resourceCulture);
            }
        }
        
        public static string Replay_Portfolio_stop_risk_0_equity_26d39c6 {
            get {
                return ResourceManager.GetString("Replay_Portfolio_stop_risk_0_equity_26d39c6", resourceCulture);
            }
        }
        
        public static string Replay_Position_cf1c85a {
            get {
                return ResourceManager.GetString("Replay_Position_cf1c85a", resourceCulture);
            }
        }
        
        public static string Replay_Position_follows_playback_Choose_a_target_the_de236fc {
            get {
                return ResourceManager.GetString("Replay_Position_follows_playback_Choose_a_target_the_de236fc", resourceCulture);
            }
        }
        
        public static string Replay_Positions_cd4683f {
            get {
                return ResourceManager.GetString("Replay_Positions_cd4683f", resourceCulture);
            }
        }
        
        public static string Replay_Preparation_de_lenvoi_b895a81 {
            get {
                return ResourceManager.GetString("Replay_Preparation_de_lenvoi_b895a81", resourceCulture);
            }
        }
        
        public static string Replay_Prepare_an_exact_expiry_without_a_broker_iden_35f2f0b {
            get {
                return ResourceManager.GetString("Replay_Prepare_an_exact_expiry_without_a_broker_iden_35f2f0b", resourceCulture);
            }
        }
        
        public static string Replay_Preparing_0_N0_of_1_N0_matching_rows_42fc3c0 {
            get {
                return ResourceManager.GetString("Replay_Preparing_0_N0_of_1_N0_matching_rows_42fc3c0", resourceCulture);
            }
        }
        
        public static string Replay_Present_verified_4ac7326 {
            get {
                return ResourceManager.GetString("Replay_Present_verified_4ac7326", resourceCulture);
            }
        }
        
        public static string Replay_Preset_18712c5 {
            get {
                return ResourceManager.GetString("Replay_Preset_18712c5", resourceCulture);
            }
        }
        
        public static string Replay_Preset_deleted_3da8b10 {
            get {
                return ResourceManager.GetString("Replay_Preset_deleted_3da8b10", resourceCulture);
            }
        }
        
        public static string Replay_Preset_execution_finished_Check_Execution_his_bb5595d {
            get {
                return ResourceManager.GetString("Replay_Preset_execution_finished_Check_Execution_his_bb5595d", resourceCulture);
            }
        }
        
        public static string Replay_Preset_for_workspace_or_window_positions_5d901de {
            get {
                return ResourceManager.GetString("Replay_Preset_for_workspace_or_window_positions_5d901de", resourceCulture);
            }
        }
        
        public static string Replay_Preset_name_must_contain_180_characters_515c553 {
            get {
                return ResourceManager.GetString("Replay_Preset_name_must_contain_180_characters_515c553", resourceCulture);
            }
        }
        
        public static string Replay_Preset_saved_bb39183 {
            get {
                return ResourceManager.GetString("Replay_Preset_saved_bb39183", resourceCulture);
            }
        }
        
        public static string Replay_Preset_window_positions_c60071a {
            get {
                return ResourceManager.GetString("Replay_Preset_window_positions_c60071a", resourceCulture);
            }
        }
        
        public static string Replay_Presets_e709e76 {
            get {
                return ResourceManager.GetString("Replay_Presets_e709e76", resourceCulture);
            }
        }
        
        public static string Replay_Preview_0_u_keep_newest_1_including_timestamp_c3812c5 {
            get {
                return ResourceManager.GetString("Replay_Preview_0_u_keep_newest_1_including_timestamp_c3812c5", resourceCulture);
            }
        }
        
        public static string Replay_Preview_consumed_Preview_the_folder_again_bef_a259f71 {
            get {
                return ResourceManager.GetString("Replay_Preview_consumed_Preview_the_folder_again_bef_a259f71", resourceCulture);
            }
        }
        
        public static string Replay_Preview_playback_is_available_7c58fda {
            get {
                return ResourceManager.GetString("Replay_Preview_playback_is_available_7c58fda", resourceCulture);
            }
        }
        
        public static string Replay_Preview_ready_for_30_minutes_Select_copies_ex_b555796 {
            get {
                return ResourceManager.GetString("Replay_Preview_ready_for_30_minutes_Select_copies_ex_b555796", resourceCulture);
            }
        }
        
        public static string Replay_Preview_task_disabled_fc1f2af {
            get {
                return ResourceManager.GetString("Replay_Preview_task_disabled_fc1f2af", resourceCulture);
            }
        }
        
        public static string Replay_Preview_the_folder_again_c526cd5 {
            get {
                return ResourceManager.GetString("Replay_Preview_the_folder_again_c526cd5", resourceCulture);
            }
        }
        
        public static string Replay_Preview_valid_for_30_minutes_Choose_and_revie_dad635b {
            get {
                return ResourceManager.GetString("Replay_Preview_valid_for_30_minutes_Choose_and_revie_dad635b", resourceCulture);
            }
        }
        
        public static string Replay_Previous_50_645bae4 {
            get {
                return ResourceManager.GetString("Replay_Previous_50_645bae4", resourceCulture);
            }
        }
        
        public static string Replay_Previous_50f9428 {
            get {
                return ResourceManager.GetString("Replay_Previous_50f9428", resourceCulture);
            }
        }
        
        public static string Replay_Previous_close_3f13c7d {
            get {
                return ResourceManager.GetString("Replay_Previous_close_3f13c7d", resourceCulture);
            }
        }
        
        public static string Replay_Previous_date_19aba7f {
            get {
                return ResourceManager.GetString("Replay_Previous_date_19aba7f", resourceCulture);
            }
        }
        
        public static string Replay_Prevoir_la_suppression_9eeb13a {
            get {
                return ResourceManager.GetString("Replay_Prevoir_la_suppression_9eeb13a", resourceCulture);
            }
        }
        
        public static string Replay_Price_3e8248e {
            get {
                return ResourceManager.GetString("Replay_Price_3e8248e", resourceCulture);
            }
        }
        
        public static string Replay_Price_change_unit_03a7c7a {
            get {
                return ResourceManager.GetString("Replay_Price_change_unit_03a7c7a", resourceCulture);
            }
        }
        
        public static string Replay_Price_move_sound_4035a0c {
            get {
                return ResourceManager.GetString("Replay_Price_move_sound_4035a0c", resourceCulture);
            }
        }
        
        public static string Replay_Price_move_sound_file_349d460 {
            get {
                return ResourceManager.GetString("Replay_Price_move_sound_file_349d460", resourceCulture);
            }
        }
        
        public static string Replay_Price_points_a92abdf {
            get {
                return ResourceManager.GetString("Replay_Price_points_a92abdf", resourceCulture);
            }
        }
        
        public static string Replay_Prioriser_cette_journee_61abb07 {
            get {
                return ResourceManager.GetString("Replay_Prioriser_cette_journee_61abb07", resourceCulture);
            }
        }
        
        public static string Replay_Prioritaire_apres_la_seance_en_cours_be5c16e {
            get {
                return ResourceManager.GetString("Replay_Prioritaire_apres_la_seance_en_cours_be5c16e", resourceCulture);
            }
        }
        
        public static string Replay_Priority_when_both_strategies_decide_on_the_s_1ed83b1 {
            get {
                return ResourceManager.GetString("Replay_Priority_when_both_strategies_decide_on_the_s_1ed83b1", resourceCulture);
            }
        }
        
        public static string Replay_Profile_0_r_1_saved_2_yyyy_MM_dd_HH_mm_UTC_Si_a5e83bd {
            get {
                return ResourceManager.GetString("Replay_Profile_0_r_1_saved_2_yyyy_MM_dd_HH_mm_UTC_Si_a5e83bd", resourceCulture);
            }
        }
        
        public static string Replay_Proposed_70cbd1d {
            get {
                return ResourceManager.GetString("Replay_Proposed_70cbd1d", resourceCulture);
            }
        }
        
        public static string Replay_proposed_stop_risk_0_gross_1_a2d297a {
            get {
                return ResourceManager.GetString("Replay_proposed_stop_risk_0_gross_1_a2d297a", resourceCulture);
            }
        }
        
        public static string Replay_Protection_price_points_381d6a0 {
            get {
                return ResourceManager.GetString("Replay_Protection_price_points_381d6a0", resourceCulture);
            }
        }
        
        public static string Replay_Protection_unit_2e1cbf9 {
            get {
                return ResourceManager.GetString("Replay_Protection_unit_2e1cbf9", resourceCulture);
            }
        }
        
        public static string Replay_Published_all_0_N0_matching_archived_rows_405e8f4 {
            get {
                return ResourceManager.GetString("Replay_Published_all_0_N0_matching_archived_rows_405e8f4", resourceCulture);
            }
        }
        
        public static string Replay_Qty_1e5ff9e {
            get {
                return ResourceManager.GetString("Replay_Qty_1e5ff9e", resourceCulture);
            }
        }
        
        public static string Replay_Quality_a60f2c7 {
            get {
                return ResourceManager.GetString("Replay_Quality_a60f2c7", resourceCulture);
            }
        }
        
        public static string Replay_Quantity_44f6af6 {
            get {
                return ResourceManager.GetString("Replay_Quantity_44f6af6", resourceCulture);
            }
        }
        
        public static string Replay_Quantity_move_sound_ddff6c1 {
            get {
                return ResourceManager.GetString("Replay_Quantity_move_sound_ddff6c1", resourceCulture);
            }
        }
        
        public static string Replay_Quantity_move_sound_file_6642f4a {
            get {
                return ResourceManager.GetString("Replay_Quantity_move_sound_file_6642f4a", resourceCulture);
            }
        }
        
        public static string Replay_Quote_and_chart_606f7a5 {
            get {
                return ResourceManager.GetString("Replay_Quote_and_chart_606f7a5", resourceCulture);
            }
        }
        
        public static string Replay_Quote_flash_duration_in_ms_desk_and_cards_a1ed014 {
            get {
                return ResourceManager.GetString("Replay_Quote_flash_duration_in_ms_desk_and_cards_a1ed014", resourceCulture);
            }
        }
        
        public static string Replay_Quote_speech_frequency_c17b8c4 {
            get {
                return ResourceManager.GetString("Replay_Quote_speech_frequency_c17b8c4", resourceCulture);
            }
        }
        
        public static string Replay_Quote_speech_interval_in_seconds_783d474 {
            get {
                return ResourceManager.GetString("Replay_Quote_speech_interval_in_seconds_783d474", resourceCulture);
            }
        }
        
        public static string Replay_range_0_to_1_fd528b9 {
            get {
                return ResourceManager.GetString("Replay_range_0_to_1_fd528b9", resourceCulture);
            }
        }
        
        public static string Replay_Read_only_snapshot_Execution_times_below_are__dca0c57 {
            get {
                return ResourceManager.GetString("Replay_Read_only_snapshot_Execution_times_below_are__dca0c57", resourceCulture);
            }
        }
        
        public static string Replay_Read_original_Daily_Contracts_Parameters_Acco_1030835 {
            get {
                return ResourceManager.GetString("Replay_Read_original_Daily_Contracts_Parameters_Acco_1030835", resourceCulture);
            }
        }
        
        public static string Replay_Read_the_saved_history_74ee2fc {
            get {
                return ResourceManager.GetString("Replay_Read_the_saved_history_74ee2fc", resourceCulture);
            }
        }
        
        public static string Replay_Reading_and_reviewing_the_verified_Accounts_c_9a78945 {
            get {
                return ResourceManager.GetString("Replay_Reading_and_reviewing_the_verified_Accounts_c_9a78945", resourceCulture);
            }
        }
        
        public static string Replay_Reading_and_reviewing_the_verified_Daily_copy_d87cb52 {
            get {
                return ResourceManager.GetString("Replay_Reading_and_reviewing_the_verified_Daily_copy_d87cb52", resourceCulture);
            }
        }
        
        public static string Replay_Reading_and_reviewing_the_verified_Trades_cop_d07f74c {
            get {
                return ResourceManager.GetString("Replay_Reading_and_reviewing_the_verified_Trades_cop_d07f74c", resourceCulture);
            }
        }
        
        public static string Replay_Reading_and_verifying_the_legacy_file_8787f7b {
            get {
                return ResourceManager.GetString("Replay_Reading_and_verifying_the_legacy_file_8787f7b", resourceCulture);
            }
        }
        
        public static string Replay_Reading_the_IB_Desk_cloud_catalogue_964ec7f {
            get {
                return ResourceManager.GetString("Replay_Reading_the_IB_Desk_cloud_catalogue_964ec7f", resourceCulture);
            }
        }
        
        public static string Replay_Ready_20c7c55 {
            get {
                return ResourceManager.GetString("Replay_Ready_20c7c55", resourceCulture);
            }
        }
        
        public static string Replay_Ready_Downloads_and_repairs_update_this_local_a4f88b8 {
            get {
                return ResourceManager.GetString("Replay_Ready_Downloads_and_repairs_update_this_local_a4f88b8", resourceCulture);
            }
        }
        
        public static string Replay_Real_time_2180d08 {
            get {
                return ResourceManager.GetString("Replay_Real_time_2180d08", resourceCulture);
            }
        }
        
        public static string Replay_Realized_P_L_2a89469 {
            get {
                return ResourceManager.GetString("Replay_Realized_P_L_2a89469", resourceCulture);
            }
        }
        
        public static string Replay_Realized_P_L_source_313ff65 {
            get {
                return ResourceManager.GetString("Replay_Realized_P_L_source_313ff65", resourceCulture);
            }
        }
        
        public static string Replay_Reason_f219cc0 {
            get {
                return ResourceManager.GetString("Replay_Reason_f219cc0", resourceCulture);
            }
        }
        
        public static string Replay_recalcule_environ_toutes_les_5_minutes_a76cb19 {
            get {
                return ResourceManager.GetString("Replay_recalcule_environ_toutes_les_5_minutes_a76cb19", resourceCulture);
            }
        }
        
        public static string Replay_Recent_trend_extreme_seconds_1ab6507 {
            get {
                return ResourceManager.GetString("Replay_Recent_trend_extreme_seconds_1ab6507", resourceCulture);
            }
        }
        
        public static string Replay_Rechecking_the_preview_before_recovery_8302d7e {
            get {
                return ResourceManager.GetString("Replay_Rechecking_the_preview_before_recovery_8302d7e", resourceCulture);
            }
        }
        
        public static string Replay_Rechecking_the_preview_then_deleting_the_sele_e139774 {
            get {
                return ResourceManager.GetString("Replay_Rechecking_the_preview_then_deleting_the_sele_e139774", resourceCulture);
            }
        }
        
        public static string Replay_Rechercher_une_journee_403dca3 {
            get {
                return ResourceManager.GetString("Replay_Rechercher_une_journee_403dca3", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_account_state_at_the_replay_clock_Es_37a4512 {
            get {
                return ResourceManager.GetString("Replay_Recorded_account_state_at_the_replay_clock_Es_37a4512", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_accounts_8229a83 {
            get {
                return ResourceManager.GetString("Replay_Recorded_accounts_8229a83", resourceCulture);
            }
        }
        
        public static string Replay_RECORDED_DEPTH_d754eed {
            get {
                return ResourceManager.GetString("Replay_RECORDED_DEPTH_d754eed", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_executions_dbd8714 {
            get {
                return ResourceManager.GetString("Replay_Recorded_executions_dbd8714", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_executions_remain_in_the_backup_Reco_aa00155 {
            get {
                return ResourceManager.GetString("Replay_Recorded_executions_remain_in_the_backup_Reco_aa00155", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_first_receipt_time_raw_broker_time_r_727e535 {
            get {
                return ResourceManager.GetString("Replay_Recorded_first_receipt_time_raw_broker_time_r_727e535", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_history_7fd06ec {
            get {
                return ResourceManager.GetString("Replay_Recorded_history_7fd06ec", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_instruments_b92c6d0 {
            get {
                return ResourceManager.GetString("Replay_Recorded_instruments_b92c6d0", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_market_or_account_history_9f01bca {
            get {
                return ResourceManager.GetString("Replay_Recorded_market_or_account_history_9f01bca", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_markets_accounts_and_executions_Play_c4250b3 {
            get {
                return ResourceManager.GetString("Replay_Recorded_markets_accounts_and_executions_Play_c4250b3", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_net_value_bbb9966 {
            get {
                return ResourceManager.GetString("Replay_Recorded_net_value_bbb9966", resourceCulture);
            }
        }
        
        public static string Replay_Recorded_session_19abf37 {
            get {
                return ResourceManager.GetString("Replay_Recorded_session_19abf37", resourceCulture);
            }
        }
        
        public static string Replay_RECORDED_TRADES_b74b986 {
            get {
                return ResourceManager.GetString("Replay_RECORDED_TRADES_b74b986", resourceCulture);
            }
        }
        
        public static string Replay_recording_5d7c6ea {
            get {
                return ResourceManager.GetString("Replay_recording_5d7c6ea", resourceCulture);
            }
        }
        
        public static string Replay_recording_5d7c6ea_Plural {
            get {
                return ResourceManager.GetString("Replay_recording_5d7c6ea_Plural", resourceCulture);
            }
        }
        
        public static string Replay_recording_boundary_4630618 {
            get {
                return ResourceManager.GetString("Replay_recording_boundary_4630618", resourceCulture);
            }
        }
        
        public static string Replay_recording_d1952c7 {
            get {
                return ResourceManager.GetString("Replay_recording_d1952c7", resourceCulture);
            }
        }
        
        public static string Replay_Recording_inventory_e924bcc {
            get {
                return ResourceManager.GetString("Replay_Recording_inventory_e924bcc", resourceCulture);
            }
        }
        
        public static string Replay_Recording_is_empty_a8c8c07 {
            get {
                return ResourceManager.GetString("Replay_Recording_is_empty_a8c8c07", resourceCulture);
            }
        }
        
        public static string Replay_Recording_ready_81a4f68 {
            get {
                return ResourceManager.GetString("Replay_Recording_ready_81a4f68", resourceCulture);
            }
        }
        
        public static string Replay_Recording_source_24a8b22 {
            get {
                return ResourceManager.GetString("Replay_Recording_source_24a8b22", resourceCulture);
            }
        }
        
        public static string Replay_Recording_tools_0a287f4 {
            get {
                return ResourceManager.GetString("Replay_Recording_tools_0a287f4", resourceCulture);
            }
        }
        
        public static string Replay_Recording_tools_803286d {
            get {
                return ResourceManager.GetString("Replay_Recording_tools_803286d", resourceCulture);
            }
        }
        
        public static string Replay_Recording_validation_failed_Reopen_before_usi_8b5c7dd {
            get {
                return ResourceManager.GetString("Replay_Recording_validation_failed_Reopen_before_usi_8b5c7dd", resourceCulture);
            }
        }
        
        public static string Replay_Recording_validation_failed_Reopen_the_record_da67ba1 {
            get {
                return ResourceManager.GetString("Replay_Recording_validation_failed_Reopen_the_record_da67ba1", resourceCulture);
            }
        }
        
        public static string Replay_Recording_verification_failed_d920ed6 {
            get {
                return ResourceManager.GetString("Replay_Recording_verification_failed_d920ed6", resourceCulture);
            }
        }
        
        public static string Replay_Recordings_38adb0a {
            get {
                return ResourceManager.GetString("Replay_Recordings_38adb0a", resourceCulture);
            }
        }
        
        public static string Replay_Recordings_folder_ec146c8 {
            get {
                return ResourceManager.GetString("Replay_Recordings_folder_ec146c8", resourceCulture);
            }
        }
        
        public static string Replay_Records_e51c552 {
            get {
                return ResourceManager.GetString("Replay_Records_e51c552", resourceCulture);
            }
        }
        
        public static string Replay_Recover_configuration_copies_206019a {
            get {
                return ResourceManager.GetString("Replay_Recover_configuration_copies_206019a", resourceCulture);
            }
        }
        
        public static string Replay_Recover_selected_copies_3a54403 {
            get {
                return ResourceManager.GetString("Replay_Recover_selected_copies_3a54403", resourceCulture);
            }
        }
        
        public static string Replay_Recover_settings_708249f {
            get {
                return ResourceManager.GetString("Replay_Recover_settings_708249f", resourceCulture);
            }
        }
        
        public static string Replay_Recovered_0_disabled_tasks_requiring_review_a_23cc0c7 {
            get {
                return ResourceManager.GetString("Replay_Recovered_0_disabled_tasks_requiring_review_a_23cc0c7", resourceCulture);
            }
        }
        
        public static string Replay_Recovered_0_N0_layout_presets_and_1_N0_disabl_7fde140 {
            get {
                return ResourceManager.GetString("Replay_Recovered_0_N0_layout_presets_and_1_N0_disabl_7fde140", resourceCulture);
            }
        }
        
        public static string Replay_Recovered_0_N0_of_1_N0_selected_copies_Names__79967b4 {
            get {
                return ResourceManager.GetString("Replay_Recovered_0_N0_of_1_N0_selected_copies_Names__79967b4", resourceCulture);
            }
        }
        
        public static string Replay_Recovered_0_N0_source_copies_f7a883e {
            get {
                return ResourceManager.GetString("Replay_Recovered_0_N0_source_copies_f7a883e", resourceCulture);
            }
        }
        
        public static string Replay_Recovered_copy_316e8b0 {
            get {
                return ResourceManager.GetString("Replay_Recovered_copy_316e8b0", resourceCulture);
            }
        }
    }
}
