namespace DorneRa.Desktop.Localization
{
    public partial class Strings {
        
        public static string Replay_Verification_paused_playback_is_available_Rel_00ecc05 {
            get {
                return ResourceManager.GetString("Replay_Verification_paused_playback_is_available_Rel_00ecc05", resourceCulture);
            }
        }
        
        public static string Replay_Verified_backup_3433d73 {
            get {
                return ResourceManager.GetString("Replay_Verified_backup_3433d73", resourceCulture);
            }
        }
        
        public static string Replay_Verified_backups_are_read_only_3f12190 {
            get {
                return ResourceManager.GetString("Replay_Verified_backups_are_read_only_3f12190", resourceCulture);
            }
        }
        
        public static string Replay_Verified_copy_opened_0_created_1_yyyy_MM_dd_H_9c25715 {
            get {
                return ResourceManager.GetString("Replay_Verified_copy_opened_0_created_1_yyyy_MM_dd_H_9c25715", resourceCulture);
            }
        }
        
        public static string Replay_Verified_copy_saved_0_1_files_2_N0_events_The_e1b1d91 {
            get {
                return ResourceManager.GetString("Replay_Verified_copy_saved_0_1_files_2_N0_events_The_e1b1d91", resourceCulture);
            }
        }
        
        public static string Replay_Verified_session_backup_IB_Desk_0_Captured_1__ad2b7d7 {
            get {
                return ResourceManager.GetString("Replay_Verified_session_backup_IB_Desk_0_Captured_1__ad2b7d7", resourceCulture);
            }
        }
        
        public static string Replay_Verifier_la_journee_entiere_avant_de_confirme_e8c5912 {
            get {
                return ResourceManager.GetString("Replay_Verifier_la_journee_entiere_avant_de_confirme_e8c5912", resourceCulture);
            }
        }
        
        public static string Replay_Verify_a_backup_first_a985f41 {
            get {
                return ResourceManager.GetString("Replay_Verify_a_backup_first_a985f41", resourceCulture);
            }
        }
        
        public static string Replay_Verify_a_backup_to_choose_its_saved_positions_ea0341f {
            get {
                return ResourceManager.GetString("Replay_Verify_a_backup_to_choose_its_saved_positions_ea0341f", resourceCulture);
            }
        }
        
        public static string Replay_Verify_a_bundle_containing_strategy_profiles__c78cdac {
            get {
                return ResourceManager.GetString("Replay_Verify_a_bundle_containing_strategy_profiles__c78cdac", resourceCulture);
            }
        }
        
        public static string Replay_Verify_a_bundle_first_287ca88 {
            get {
                return ResourceManager.GetString("Replay_Verify_a_bundle_first_287ca88", resourceCulture);
            }
        }
        
        public static string Replay_Verify_and_acknowledge_the_configuration_reco_fcfe9e3 {
            get {
                return ResourceManager.GetString("Replay_Verify_and_acknowledge_the_configuration_reco_fcfe9e3", resourceCulture);
            }
        }
        
        public static string Replay_Verifying_all_published_copies_and_their_reco_03e992a {
            get {
                return ResourceManager.GetString("Replay_Verifying_all_published_copies_and_their_reco_03e992a", resourceCulture);
            }
        }
        
        public static string Replay_Verifying_backup_and_recovering_0_N0_selected_41f55b9 {
            get {
                return ResourceManager.GetString("Replay_Verifying_backup_and_recovering_0_N0_selected_41f55b9", resourceCulture);
            }
        }
        
        public static string Replay_Verifying_every_file_and_all_recorded_events_3dfe157 {
            get {
                return ResourceManager.GetString("Replay_Verifying_every_file_and_all_recorded_events_3dfe157", resourceCulture);
            }
        }
        
        public static string Replay_Verifying_every_saved_event_and_execution_183389e {
            get {
                return ResourceManager.GetString("Replay_Verifying_every_saved_event_and_execution_183389e", resourceCulture);
            }
        }
        
        public static string Replay_Verifying_saved_source_copies_14d39e8 {
            get {
                return ResourceManager.GetString("Replay_Verifying_saved_source_copies_14d39e8", resourceCulture);
            }
        }
        
        public static string Replay_Verifying_saved_Trades_copies_355d42a {
            get {
                return ResourceManager.GetString("Replay_Verifying_saved_Trades_copies_355d42a", resourceCulture);
            }
        }
        
        public static string Replay_Verifying_the_parameter_source_before_saving__897482a {
            get {
                return ResourceManager.GetString("Replay_Verifying_the_parameter_source_before_saving__897482a", resourceCulture);
            }
        }
        
        public static string Replay_Verifying_the_reviewed_source_before_creating_f6e78a5 {
            get {
                return ResourceManager.GetString("Replay_Verifying_the_reviewed_source_before_creating_f6e78a5", resourceCulture);
            }
        }
        
        public static string Replay_Viewing_saved_actions_Choose_an_action_to_rev_7de3e42 {
            get {
                return ResourceManager.GetString("Replay_Viewing_saved_actions_Choose_an_action_to_rev_7de3e42", resourceCulture);
            }
        }
        
        public static string Replay_Viewing_this_plan_does_not_run_or_enable_acti_5f430e2 {
            get {
                return ResourceManager.GetString("Replay_Viewing_this_plan_does_not_run_or_enable_acti_5f430e2", resourceCulture);
            }
        }
        
        public static string Replay_Voir_les_fichiers_concernes_d85fa73 {
            get {
                return ResourceManager.GetString("Replay_Voir_les_fichiers_concernes_d85fa73", resourceCulture);
            }
        }
        
        public static string Replay_Volume_3b18e8e {
            get {
                return ResourceManager.GetString("Replay_Volume_3b18e8e", resourceCulture);
            }
        }
        
        public static string Replay_Vos_donnees_dans_IB_Desk_Cloud_Storage_resten_8cc2ed1 {
            get {
                return ResourceManager.GetString("Replay_Vos_donnees_dans_IB_Desk_Cloud_Storage_resten_8cc2ed1", resourceCulture);
            }
        }
        
        public static string Replay_Vos_donnees_regroupees_par_journee_sur_tous_v_033820d {
            get {
                return ResourceManager.GetString("Replay_Vos_donnees_regroupees_par_journee_sur_tous_v_033820d", resourceCulture);
            }
        }
        
        public static string Replay_Vos_reglages_licences_et_fichiers_de_fonction_4cd480e {
            get {
                return ResourceManager.GetString("Replay_Vos_reglages_licences_et_fichiers_de_fonction_4cd480e", resourceCulture);
            }
        }
        
        public static string Replay_Wait_for_the_recording_integrity_check_before_ab5f78e {
            get {
                return ResourceManager.GetString("Replay_Wait_for_the_recording_integrity_check_before_ab5f78e", resourceCulture);
            }
        }
        
        public static string Replay_Waiting_for_contract_lookup_cancellation_4164c20 {
            get {
                return ResourceManager.GetString("Replay_Waiting_for_contract_lookup_cancellation_4164c20", resourceCulture);
            }
        }
        
        public static string Replay_Warning_e9c4556 {
            get {
                return ResourceManager.GetString("Replay_Warning_e9c4556", resourceCulture);
            }
        }
        
        public static string Replay_Wed_23408b1 {
            get {
                return ResourceManager.GetString("Replay_Wed_23408b1", resourceCulture);
            }
        }
        
        public static string Replay_WeekView_8bbdd9a {
            get {
                return ResourceManager.GetString("Replay_WeekView_8bbdd9a", resourceCulture);
            }
        }
        
        public static string Replay_When_769bb19 {
            get {
                return ResourceManager.GetString("Replay_When_769bb19", resourceCulture);
            }
        }
        
        public static string Replay_Window_41dfc0a {
            get {
                return ResourceManager.GetString("Replay_Window_41dfc0a", resourceCulture);
            }
        }
        
        public static string Replay_Window_bars_5142d54 {
            get {
                return ResourceManager.GetString("Replay_Window_bars_5142d54", resourceCulture);
            }
        }
        
        public static string Replay_Window_position_application_cancelled_e56effc {
            get {
                return ResourceManager.GetString("Replay_Window_position_application_cancelled_e56effc", resourceCulture);
            }
        }
        
        public static string Replay_Window_positions_a3120e0 {
            get {
                return ResourceManager.GetString("Replay_Window_positions_a3120e0", resourceCulture);
            }
        }
        
        public static string Replay_Window_positions_applied_from_0_Existing_wind_df80720 {
            get {
                return ResourceManager.GetString("Replay_Window_positions_applied_from_0_Existing_wind_df80720", resourceCulture);
            }
        }
        
        public static string Replay_Windows_absent_from_this_selection_keep_their_6927136 {
            get {
                return ResourceManager.GetString("Replay_Windows_absent_from_this_selection_keep_their_6927136", resourceCulture);
            }
        }
        
        public static string Replay_WinForms_FTF_13_bar_blocks_v1_1d64445 {
            get {
                return ResourceManager.GetString("Replay_WinForms_FTF_13_bar_blocks_v1_1d64445", resourceCulture);
            }
        }
        
        public static string Replay_Winning_exit_sound_file_be93c5c {
            get {
                return ResourceManager.GetString("Replay_Winning_exit_sound_file_be93c5c", resourceCulture);
            }
        }
        
        public static string Replay_Working_0_1_2_3_4_N4_5_7377f1f {
            get {
                return ResourceManager.GetString("Replay_Working_0_1_2_3_4_N4_5_7377f1f", resourceCulture);
            }
        }
        
        public static string Replay_Working_13b7bfc {
            get {
                return ResourceManager.GetString("Replay_Working_13b7bfc", resourceCulture);
            }
        }
        
        public static string Replay_Workspace_at_backup_f2957d8 {
            get {
                return ResourceManager.GetString("Replay_Workspace_at_backup_f2957d8", resourceCulture);
            }
        }
        
        public static string Replay_Workspace_at_scheduled_backup_ab08516 {
            get {
                return ResourceManager.GetString("Replay_Workspace_at_scheduled_backup_ab08516", resourceCulture);
            }
        }
        
        public static string Replay_Workspace_display_time_zone_Saved_action_time_fe055e4 {
            get {
                return ResourceManager.GetString("Replay_Workspace_display_time_zone_Saved_action_time_fe055e4", resourceCulture);
            }
        }
        
        public static string Replay_Workspace_layout_1ea9649 {
            get {
                return ResourceManager.GetString("Replay_Workspace_layout_1ea9649", resourceCulture);
            }
        }
        
        public static string Replay_Workspace_presets_and_session_tasks_c54d113 {
            get {
                return ResourceManager.GetString("Replay_Workspace_presets_and_session_tasks_c54d113", resourceCulture);
            }
        }
        
        public static string Replay_Workstation_bundle_5998a80 {
            get {
                return ResourceManager.GetString("Replay_Workstation_bundle_5998a80", resourceCulture);
            }
        }
        
        public static string Replay_Workstation_storage_is_not_configured_7ea035a {
            get {
                return ResourceManager.GetString("Replay_Workstation_storage_is_not_configured_7ea035a", resourceCulture);
            }
        }
        
        public static string Replay_YM_contract_89d1e4a {
            get {
                return ResourceManager.GetString("Replay_YM_contract_89d1e4a", resourceCulture);
            }
        }
        
        public static string Replay_yyyy_MM_dd_HH_mm_c0c0d69 {
            get {
                return ResourceManager.GetString("Replay_yyyy_MM_dd_HH_mm_c0c0d69", resourceCulture);
            }
        }
        
        public static string Replay_yyyy_MM_dd_HH_mm_ss_57d29d2 {
            get {
                return ResourceManager.GetString("Replay_yyyy_MM_dd_HH_mm_ss_57d29d2", resourceCulture);
            }
        }
        
        public static string Replay_yyyy_MM_dd_HH_mm_ss_fff_UTC_b614c70 {
            get {
                return ResourceManager.GetString("Replay_yyyy_MM_dd_HH_mm_ss_fff_UTC_b614c70", resourceCulture);
            }
        }
        
        public static string Replay_yyyy_MM_dd_HH_mm_ss_fffffff_UTC_5b5b7cf {
            get {
                return ResourceManager.GetString("Replay_yyyy_MM_dd_HH_mm_ss_fffffff_UTC_5b5b7cf", resourceCulture);
            }
        }
        
        public static string Replay_yyyyMM_or_yyyyMMdd_3b8bbb8 {
            get {
                return ResourceManager.GetString("Replay_yyyyMM_or_yyyyMMdd_3b8bbb8", resourceCulture);
            }
        }
        
        public static string Replay_Zero_and_negative_amounts_are_retained_absent_0f29e4d {
            get {
                return ResourceManager.GetString("Replay_Zero_and_negative_amounts_are_retained_absent_0f29e4d", resourceCulture);
            }
        }
        
        public static string Shell_0_0_0_MiB_bceab37 {
            get {
                return ResourceManager.GetString("Shell_0_0_0_MiB_bceab37", resourceCulture);
            }
        }
        
        public static string Shell_0_0_sec_a653f71 {
            get {
                return ResourceManager.GetString("Shell_0_0_sec_a653f71", resourceCulture);
            }
        }
        
        public static string Shell_0_1_2_0_px_total_2fbb496 {
            get {
                return ResourceManager.GetString("Shell_0_1_2_0_px_total_2fbb496", resourceCulture);
            }
        }
        
        public static string Shell_0_1_2_Event_UTC_3_O_Observed_UTC_4_O_Instrument__3361151 {
            get {
                return ResourceManager.GetString("Shell_0_1_2_Event_UTC_3_O_Observed_UTC_4_O_Instrument__3361151", resourceCulture);
            }
        }
        
        public static string Shell_0_1_2_market_date_3_yyyy_MM_dd_4_63355a2 {
            get {
                return ResourceManager.GetString("Shell_0_1_2_market_date_3_yyyy_MM_dd_4_63355a2", resourceCulture);
            }
        }
        
        public static string Shell_0_1_2_yyyy_MM_dd_HH_mm_UTC_bc1a4fa {
            get {
                return ResourceManager.GetString("Shell_0_1_2_yyyy_MM_dd_HH_mm_UTC_bc1a4fa", resourceCulture);
            }
        }
        
        public static string Shell_0_1_closes_03662e1 {
            get {
                return ResourceManager.GetString("Shell_0_1_closes_03662e1", resourceCulture);
            }
        }
        
        public static string Shell_0_1_is_ready_to_download_a5e4542 {
            get {
                return ResourceManager.GetString("Shell_0_1_is_ready_to_download_a5e4542", resourceCulture);
            }
        }
        
        public static string Shell_0_1_offset_2_0_0_0_min_catch_up_3_min_5791838 {
            get {
                return ResourceManager.GetString("Shell_0_1_offset_2_0_0_0_min_catch_up_3_min_5791838", resourceCulture);
            }
        }
        
        public static string Shell_0_1_pts_21f08bd {
            get {
                return ResourceManager.GetString("Shell_0_1_pts_21f08bd", resourceCulture);
            }
        }
        
        public static string Shell_0_1_queued_5cc12a8 {
            get {
                return ResourceManager.GetString("Shell_0_1_queued_5cc12a8", resourceCulture);
            }
        }
        
        public static string Shell_0_1_req_s_4ff9b3e {
            get {
                return ResourceManager.GetString("Shell_0_1_req_s_4ff9b3e", resourceCulture);
            }
        }
        
        public static string Shell_0_added_to_workspace_464fad6 {
            get {
                return ResourceManager.GetString("Shell_0_added_to_workspace_464fad6", resourceCulture);
            }
        }
        
        public static string Shell_0_added_to_workspace_quote_feed_is_inactive_c9dd23e {
            get {
                return ResourceManager.GetString("Shell_0_added_to_workspace_quote_feed_is_inactive_c9dd23e", resourceCulture);
            }
        }
        
        public static string Shell_0_Attempt_1_cb7ed17 {
            get {
                return ResourceManager.GetString("Shell_0_Attempt_1_cb7ed17", resourceCulture);
            }
        }
        
        public static string Shell_0_audio_preference_failed_1_ab07477 {
            get {
                return ResourceManager.GetString("Shell_0_audio_preference_failed_1_ab07477", resourceCulture);
            }
        }
        
        public static string Shell_0_bars_08ee388 {
            get {
                return ResourceManager.GetString("Shell_0_bars_08ee388", resourceCulture);
            }
        }
        
        public static string Shell_0_Benchmark_1_4dc8b86 {
            get {
                return ResourceManager.GetString("Shell_0_Benchmark_1_4dc8b86", resourceCulture);
            }
        }
        
        public static string Shell_0_capacity_d0f2a30 {
            get {
                return ResourceManager.GetString("Shell_0_capacity_d0f2a30", resourceCulture);
            }
        }
        
        public static string Shell_0_chart_bar_interval_failed_1_d8bf249 {
            get {
                return ResourceManager.GetString("Shell_0_chart_bar_interval_failed_1_d8bf249", resourceCulture);
            }
        }
        
        public static string Shell_0_chart_bars_set_to_1_9de1f0f {
            get {
                return ResourceManager.GetString("Shell_0_chart_bars_set_to_1_9de1f0f", resourceCulture);
            }
        }
        
        public static string Shell_0_chart_extended_hours_1_a753191 {
            get {
                return ResourceManager.GetString("Shell_0_chart_extended_hours_1_a753191", resourceCulture);
            }
        }
        
        public static string Shell_0_chart_hours_preference_failed_1_f52fc24 {
            get {
                return ResourceManager.GetString("Shell_0_chart_hours_preference_failed_1_f52fc24", resourceCulture);
            }
        }
        
        public static string Shell_0_chart_volume_hidden_2c9bb56 {
            get {
                return ResourceManager.GetString("Shell_0_chart_volume_hidden_2c9bb56", resourceCulture);
            }
        }
        
        public static string Shell_0_chart_volume_preference_failed_1_d260b19 {
            get {
                return ResourceManager.GetString("Shell_0_chart_volume_preference_failed_1_d260b19", resourceCulture);
            }
        }
        
        public static string Shell_0_chart_volume_shown_bd94ca6 {
            get {
                return ResourceManager.GetString("Shell_0_chart_volume_shown_bd94ca6", resourceCulture);
            }
        }
        
        public static string Shell_0_closed_426e36f {
            get {
                return ResourceManager.GetString("Shell_0_closed_426e36f", resourceCulture);
            }
        }
        
        public static string Shell_0_depth_disabled_00a6c15 {
            get {
                return ResourceManager.GetString("Shell_0_depth_disabled_00a6c15", resourceCulture);
            }
        }
        
        public static string Shell_0_depth_enabled_d394eca {
            get {
                return ResourceManager.GetString("Shell_0_depth_enabled_d394eca", resourceCulture);
            }
        }
        
        public static string Shell_0_depth_is_not_available_for_this_contract_accou_59a122b {
            get {
                return ResourceManager.GetString("Shell_0_depth_is_not_available_for_this_contract_accou_59a122b", resourceCulture);
            }
        }
        
        public static string Shell_0_depth_preference_failed_1_9d3ab2f {
            get {
                return ResourceManager.GetString("Shell_0_depth_preference_failed_1_9d3ab2f", resourceCulture);
            }
        }
        
        public static string Shell_0_error_1_2b7de2b {
            get {
                return ResourceManager.GetString("Shell_0_error_1_2b7de2b", resourceCulture);
            }
        }
        
        public static string Shell_0_error_96dbe1b {
            get {
                return ResourceManager.GetString("Shell_0_error_96dbe1b", resourceCulture);
            }
        }
        
        public static string Shell_0_evidence_item_s_stored_separately_IB_observati_09fcf7b {
            get {
                return ResourceManager.GetString("Shell_0_evidence_item_s_stored_separately_IB_observati_09fcf7b", resourceCulture);
            }
        }
        
        public static string Shell_0_extended_session_1_6808b97 {
            get {
                return ResourceManager.GetString("Shell_0_extended_session_1_6808b97", resourceCulture);
            }
        }
        
        public static string Shell_0_extended_session_preference_failed_1_bef8d47 {
            get {
                return ResourceManager.GetString("Shell_0_extended_session_preference_failed_1_bef8d47", resourceCulture);
            }
        }
        
        public static string Shell_0_failed_1_interrupted_344624e {
            get {
                return ResourceManager.GetString("Shell_0_failed_1_interrupted_344624e", resourceCulture);
            }
        }
        
        public static string Shell_0_Futures_7d2b025 {
            get {
                return ResourceManager.GetString("Shell_0_Futures_7d2b025", resourceCulture);
            }
        }
        
        public static string Shell_0_IB_source_1_market_2_routing_3_primary_4_condi_3be4969 {
            get {
                return ResourceManager.GetString("Shell_0_IB_source_1_market_2_routing_3_primary_4_condi_3be4969", resourceCulture);
            }
        }
        
        public static string Shell_0_IB_trading_hours_1_Shaded_areas_show_extended__2c826ed {
            get {
                return ResourceManager.GetString("Shell_0_IB_trading_hours_1_Shaded_areas_show_extended__2c826ed", resourceCulture);
            }
        }
        
        public static string Shell_0_is_already_in_the_workspace_117ed5d {
            get {
                return ResourceManager.GetString("Shell_0_is_already_in_the_workspace_117ed5d", resourceCulture);
            }
        }
        
        public static string Shell_0_is_up_to_date_8813423 {
            get {
                return ResourceManager.GetString("Shell_0_is_up_to_date_8813423", resourceCulture);
            }
        }
        
        public static string Shell_0_Kind_1_Source_2_c4b832b {
            get {
                return ResourceManager.GetString("Shell_0_Kind_1_Source_2_c4b832b", resourceCulture);
            }
        }
        
        public static string Shell_0_Lightweight_Charts_d20215f {
            get {
                return ResourceManager.GetString("Shell_0_Lightweight_Charts_d20215f", resourceCulture);
            }
        }
        
        public static string Shell_0_loaded_1_archived_5_sec_bars_d40a50a {
            get {
                return ResourceManager.GetString("Shell_0_loaded_1_archived_5_sec_bars_d40a50a", resourceCulture);
            }
        }
        
        public static string Shell_0_matched_closed_lots_ca1fd10 {
            get {
                return ResourceManager.GetString("Shell_0_matched_closed_lots_ca1fd10", resourceCulture);
            }
        }
        
        public static string Shell_0_matched_closed_lots_f4a30c1 {
            get {
                return ResourceManager.GetString("Shell_0_matched_closed_lots_f4a30c1", resourceCulture);
            }
        }
        
        public static string Shell_0_moved_in_workspace_26e0e14 {
            get {
                return ResourceManager.GetString("Shell_0_moved_in_workspace_26e0e14", resourceCulture);
            }
        }
        
        public static string Shell_0_N0_operations_limited_to_the_latest_1_000_per__c200563 {
            get {
                return ResourceManager.GetString("Shell_0_N0_operations_limited_to_the_latest_1_000_per__c200563", resourceCulture);
            }
        }
        
        public static string Shell_0_no_archived_chart_bars_connect_broker_or_use_B_9f1a18a {
            get {
                return ResourceManager.GetString("Shell_0_no_archived_chart_bars_connect_broker_or_use_B_9f1a18a", resourceCulture);
            }
        }
        
        public static string Shell_0_no_sound_file_configured_29a26f0 {
            get {
                return ResourceManager.GetString("Shell_0_no_sound_file_configured_29a26f0", resourceCulture);
            }
        }
        
        public static string Shell_0_non_zero_position_s_observed_330001a {
            get {
                return ResourceManager.GetString("Shell_0_non_zero_position_s_observed_330001a", resourceCulture);
            }
        }
        
        public static string Shell_0_panel_s_d8d47bc {
            get {
                return ResourceManager.GetString("Shell_0_panel_s_d8d47bc", resourceCulture);
            }
        }
        
        public static string Shell_0_panels_Disconnected_5bfe58d {
            get {
                return ResourceManager.GetString("Shell_0_panels_Disconnected_5bfe58d", resourceCulture);
            }
        }
        
        public static string Shell_0_price_chart_panel_disabled_47cd6c7 {
            get {
                return ResourceManager.GetString("Shell_0_price_chart_panel_disabled_47cd6c7", resourceCulture);
            }
        }
        
        public static string Shell_0_price_chart_panel_enabled_7386313 {
            get {
                return ResourceManager.GetString("Shell_0_price_chart_panel_enabled_7386313", resourceCulture);
            }
        }
        
        public static string Shell_0_price_chart_preference_failed_1_a96065e {
            get {
                return ResourceManager.GetString("Shell_0_price_chart_preference_failed_1_a96065e", resourceCulture);
            }
        }
        
        public static string Shell_0_recent_broker_operations_2731d5a {
            get {
                return ResourceManager.GetString("Shell_0_recent_broker_operations_2731d5a", resourceCulture);
            }
        }
        
        public static string Shell_0_recorded_historical_sessions_reference_1_2_yyy_931a656 {
            get {
                return ResourceManager.GetString("Shell_0_recorded_historical_sessions_reference_1_2_yyy_931a656", resourceCulture);
            }
        }
        
        public static string Shell_0_records_writing_1_confirmed_2_unconfirmed_afte_2a54a09 {
            get {
                return ResourceManager.GetString("Shell_0_records_writing_1_confirmed_2_unconfirmed_afte_2a54a09", resourceCulture);
            }
        }
        
        public static string Shell_0_relative_trend_panel_disabled_55a3400 {
            get {
                return ResourceManager.GetString("Shell_0_relative_trend_panel_disabled_55a3400", resourceCulture);
            }
        }
        
        public static string Shell_0_relative_trend_panel_enabled_75c66dd {
            get {
                return ResourceManager.GetString("Shell_0_relative_trend_panel_enabled_75c66dd", resourceCulture);
            }
        }
        
        public static string Shell_0_remaining_FIFO_lots_8929188 {
            get {
                return ResourceManager.GetString("Shell_0_remaining_FIFO_lots_8929188", resourceCulture);
            }
        }
        
        public static string Shell_0_removed_from_market_pulse_09406c8 {
            get {
                return ResourceManager.GetString("Shell_0_removed_from_market_pulse_09406c8", resourceCulture);
            }
        }
        
        public static string Shell_0_result_s_loaded_c26fc9f {
            get {
                return ResourceManager.GetString("Shell_0_result_s_loaded_c26fc9f", resourceCulture);
            }
        }
        
        public static string Shell_0_Row_1_2_0_px_a71c3f7 {
            get {
                return ResourceManager.GetString("Shell_0_Row_1_2_0_px_a71c3f7", resourceCulture);
            }
        }
        
        public static string Shell_0_saved_actions_1_enabled_2_disabled_3_requiring_f7b5d6f {
            get {
                return ResourceManager.GetString("Shell_0_saved_actions_1_enabled_2_disabled_3_requiring_f7b5d6f", resourceCulture);
            }
        }
        
        public static string Shell_0_skipped_Open_History_to_review_outcomes_91a00a7 {
            get {
                return ResourceManager.GetString("Shell_0_skipped_Open_History_to_review_outcomes_91a00a7", resourceCulture);
            }
        }
        
        public static string Shell_0_sound_selected_3c771c5 {
            get {
                return ResourceManager.GetString("Shell_0_sound_selected_3c771c5", resourceCulture);
            }
        }
        
        public static string Shell_0_Source_1_8ba2dc6 {
            get {
                return ResourceManager.GetString("Shell_0_Source_1_8ba2dc6", resourceCulture);
            }
        }
        
        public static string Shell_0_tape_display_disabled_174c522 {
            get {
                return ResourceManager.GetString("Shell_0_tape_display_disabled_174c522", resourceCulture);
            }
        }
        
        public static string Shell_0_tape_display_enabled_826d841 {
            get {
                return ResourceManager.GetString("Shell_0_tape_display_enabled_826d841", resourceCulture);
            }
        }
        
        public static string Shell_0_tape_display_mode_failed_1_cab0cfb {
            get {
                return ResourceManager.GetString("Shell_0_tape_display_mode_failed_1_cab0cfb", resourceCulture);
            }
        }
        
        public static string Shell_0_tape_display_mode_set_to_1_e7cb259 {
            get {
                return ResourceManager.GetString("Shell_0_tape_display_mode_set_to_1_e7cb259", resourceCulture);
            }
        }
        
        public static string Shell_0_tape_preference_failed_1_4b29b1e {
            get {
                return ResourceManager.GetString("Shell_0_tape_preference_failed_1_4b29b1e", resourceCulture);
            }
        }
        
        public static string Shell_0_Trading_hours_unavailable_no_session_boundarie_feeaac8 {
            get {
                return ResourceManager.GetString("Shell_0_Trading_hours_unavailable_no_session_boundarie_feeaac8", resourceCulture);
            }
        }
        
        public static string Shell_0_trend_panel_preference_failed_1_7e22487 {
            get {
                return ResourceManager.GetString("Shell_0_trend_panel_preference_failed_1_7e22487", resourceCulture);
            }
        }
        
        public static string Shell_0_visible_1_recent_diagnostics_newest_first_e1fdc37 {
            get {
                return ResourceManager.GetString("Shell_0_visible_1_recent_diagnostics_newest_first_e1fdc37", resourceCulture);
            }
        }
        
        public static string Shell_0_visible_1_recent_market_events_bde6477 {
            get {
                return ResourceManager.GetString("Shell_0_visible_1_recent_market_events_bde6477", resourceCulture);
            }
        }
        
        public static string Shell_0_will_restart_to_apply_the_update_2a551a3 {
            get {
                return ResourceManager.GetString("Shell_0_will_restart_to_apply_the_update_2a551a3", resourceCulture);
            }
        }
        
        public static string Shell_0_window_change_1_current_observation_excluded_a9244d9 {
            get {
                return ResourceManager.GetString("Shell_0_window_change_1_current_observation_excluded_a9244d9", resourceCulture);
            }
        }
        
        public static string Shell_0_winning_1_losing_2_flat_3_unknown_1c5153d {
            get {
                return ResourceManager.GetString("Shell_0_winning_1_losing_2_flat_3_unknown_1c5153d", resourceCulture);
            }
        }
        
        public static string Shell_0_yyyy_MM_dd_HH_mm_ss_fff_UTC_event_1_2108d47 {
            get {
                return ResourceManager.GetString("Shell_0_yyyy_MM_dd_HH_mm_ss_fff_UTC_event_1_2108d47", resourceCulture);
            }
        }
        
        public static string Shell_08_00_Paris_futures_all_stocks_c6e99bf {
            get {
                return ResourceManager.GetString("Shell_08_00_Paris_futures_all_stocks_c6e99bf", resourceCulture);
            }
        }
        
        public static string Shell_09_00_Paris_non_USD_stocks_for_ranking_79a97e9 {
            get {
                return ResourceManager.GetString("Shell_09_00_Paris_non_USD_stocks_for_ranking_79a97e9", resourceCulture);
            }
        }
        
        public static string Shell_1_hour_f030c3d {
            get {
                return ResourceManager.GetString("Shell_1_hour_f030c3d", resourceCulture);
            }
        }
        
        public static string Shell_13_positive_volume_source_bars_0_1_02c9c83 {
            get {
                return ResourceManager.GetString("Shell_13_positive_volume_source_bars_0_1_02c9c83", resourceCulture);
            }
        }
        
        public static string Shell_15_30_Paris_USD_stocks_for_ranking_b1469e5 {
            get {
                return ResourceManager.GetString("Shell_15_30_Paris_USD_stocks_for_ranking_b1469e5", resourceCulture);
            }
        }
        
        public static string Shell_2_5_req_s_40bc6ce {
            get {
                return ResourceManager.GetString("Shell_2_5_req_s_40bc6ce", resourceCulture);
            }
        }
        
        public static string Shell_5_sec_6db610c {
            get {
                return ResourceManager.GetString("Shell_5_sec_6db610c", resourceCulture);
            }
        }
        
        public static string Shell_5_sec_bars_e12f5b1 {
            get {
                return ResourceManager.GetString("Shell_5_sec_bars_e12f5b1", resourceCulture);
            }
        }
        
        public static string Shell_5_sec_delayed_f4e1faa {
            get {
                return ResourceManager.GetString("Shell_5_sec_delayed_f4e1faa", resourceCulture);
            }
        }
        
        public static string Shell_5_sec_inactive_d862605 {
            get {
                return ResourceManager.GetString("Shell_5_sec_inactive_d862605", resourceCulture);
            }
        }
        
        public static string Shell_5_sec_unavailable_8c422c6 {
            get {
                return ResourceManager.GetString("Shell_5_sec_unavailable_8c422c6", resourceCulture);
            }
        }
        
        public static string Shell_5_secs_27410a4 {
            get {
                return ResourceManager.GetString("Shell_5_secs_27410a4", resourceCulture);
            }
        }
    }
}
