namespace DorneRa.Desktop.Localization {
    public partial class Strings {

        public static string Replay_Library_No_established_equivalent_in_this_conversion__746e1a4 {
            get {
                return ResourceManager.GetString("Replay_Library_No_established_equivalent_in_this_conversion__746e1a4", resourceCulture);
            }
        }

        public static string Replay_Library_No_explicit_selected_radio_option_captured_va_cf8cd3d {
            get {
                return ResourceManager.GetString("Replay_Library_No_explicit_selected_radio_option_captured_va_cf8cd3d", resourceCulture);
            }
        }

        public static string Replay_Library_No_matching_captured_instrument_Trade_coordin_825d004 {
            get {
                return ResourceManager.GetString("Replay_Library_No_matching_captured_instrument_Trade_coordin_825d004", resourceCulture);
            }
        }

        public static string Replay_Library_No_payload_remains_here_Finalizing_records_th_8e7e2e7 {
            get {
                return ResourceManager.GetString("Replay_Library_No_payload_remains_here_Finalizing_records_th_8e7e2e7", resourceCulture);
            }
        }

        public static string Replay_Library_No_pending_replay_event_3101ed4 {
            get {
                return ResourceManager.GetString("Replay_Library_No_pending_replay_event_3101ed4", resourceCulture);
            }
        }

        public static string Replay_Library_No_TradingHours_schedule_was_available_for_th_000195b {
            get {
                return ResourceManager.GetString("Replay_Library_No_TradingHours_schedule_was_available_for_th_000195b", resourceCulture);
            }
        }

        public static string Replay_Library_nonnegative_integer_required_9da812f {
            get {
                return ResourceManager.GetString("Replay_Library_nonnegative_integer_required_9da812f", resourceCulture);
            }
        }

        public static string Replay_Library_nonnegative_integer_required_9da812f_Field {
            get {
                return ResourceManager.GetString("Replay_Library_nonnegative_integer_required_9da812f_Field", resourceCulture);
            }
        }

        public static string Replay_Library_Not_saved_3d56409 {
            get {
                return ResourceManager.GetString("Replay_Library_Not_saved_3d56409", resourceCulture);
            }
        }

        public static string Replay_Library_Off_grid_timestamps_0_N0_f1643bd {
            get {
                return ResourceManager.GetString("Replay_Library_Off_grid_timestamps_0_N0_f1643bd", resourceCulture);
            }
        }

        public static string Replay_Library_Older_than_minimum_age_and_outside_newest_ret_fa575b2 {
            get {
                return ResourceManager.GetString("Replay_Library_Older_than_minimum_age_and_outside_newest_ret_fa575b2", resourceCulture);
            }
        }

        public static string Replay_Library_Only_the_documented_saved_visibility_is_copie_6fbc701 {
            get {
                return ResourceManager.GetString("Replay_Library_Only_the_documented_saved_visibility_is_copie_6fbc701", resourceCulture);
            }
        }

        public static string Replay_Library_Open_a_recording_first_831a17d {
            get {
                return ResourceManager.GetString("Replay_Library_Open_a_recording_first_831a17d", resourceCulture);
            }
        }

        public static string Replay_Library_Open_source_in_the_backup_window_retained_1c3dee0 {
            get {
                return ResourceManager.GetString("Replay_Library_Open_source_in_the_backup_window_retained_1c3dee0", resourceCulture);
            }
        }

        public static string Replay_Library_Original_parameter_names_and_values_Importing_91095e6 {
            get {
                return ResourceManager.GetString("Replay_Library_Original_parameter_names_and_values_Importing_91095e6", resourceCulture);
            }
        }

        public static string Replay_Library_Outside_session_0_N0_66ab429 {
            get {
                return ResourceManager.GetString("Replay_Library_Outside_session_0_N0_66ab429", resourceCulture);
            }
        }

        public static string Replay_Library_Oversized_legacy_receipt_06c18b3 {
            get {
                return ResourceManager.GetString("Replay_Library_Oversized_legacy_receipt_06c18b3", resourceCulture);
            }
        }

        public static string Replay_Library_Pagination_cloud_invalide_68624ef {
            get {
                return ResourceManager.GetString("Replay_Library_Pagination_cloud_invalide_68624ef", resourceCulture);
            }
        }

        public static string Replay_Library_Playback_end_precedes_this_recording_a018867 {
            get {
                return ResourceManager.GetString("Replay_Library_Playback_end_precedes_this_recording_a018867", resourceCulture);
            }
        }

        public static string Replay_Library_Politique_cloud_illisible_4668b8c {
            get {
                return ResourceManager.GetString("Replay_Library_Politique_cloud_illisible_4668b8c", resourceCulture);
            }
        }

        public static string Replay_Library_positive_integer_required_2e4b176 {
            get {
                return ResourceManager.GetString("Replay_Library_positive_integer_required_2e4b176", resourceCulture);
            }
        }

        public static string Replay_Library_positive_integer_required_2e4b176_Field {
            get {
                return ResourceManager.GetString("Replay_Library_positive_integer_required_2e4b176_Field", resourceCulture);
            }
        }

        public static string Replay_Library_Positive_reference_and_close_required_5bd76cb {
            get {
                return ResourceManager.GetString("Replay_Library_Positive_reference_and_close_required_5bd76cb", resourceCulture);
            }
        }

        public static string Replay_Library_Preset_name_must_contain_180_characters_515c553 {
            get {
                return ResourceManager.GetString("Replay_Library_Preset_name_must_contain_180_characters_515c553", resourceCulture);
            }
        }

        public static string Replay_Library_Previous_recorded_session_missing_b60b806 {
            get {
                return ResourceManager.GetString("Replay_Library_Previous_recorded_session_missing_b60b806", resourceCulture);
            }
        }

        public static string Replay_Library_QuoteHighlightDurationMs_desk_and_captured_ca_4e806e8 {
            get {
                return ResourceManager.GetString("Replay_Library_QuoteHighlightDurationMs_desk_and_captured_ca_4e806e8", resourceCulture);
            }
        }

        public static string Replay_Library_Radio_group_awaiting_review_1d76169 {
            get {
                return ResourceManager.GetString("Replay_Library_Radio_group_awaiting_review_1d76169", resourceCulture);
            }
        }

        public static string Replay_Library_Recorded_execution_instrument_0717df6 {
            get {
                return ResourceManager.GetString("Replay_Library_Recorded_execution_instrument_0717df6", resourceCulture);
            }
        }

        public static string Replay_Library_Recording_availability_must_be_monotonic_a0e4e43 {
            get {
                return ResourceManager.GetString("Replay_Library_Recording_availability_must_be_monotonic_a0e4e43", resourceCulture);
            }
        }

        public static string Replay_Library_Recording_copy_index_6aa609d {
            get {
                return ResourceManager.GetString("Replay_Library_Recording_copy_index_6aa609d", resourceCulture);
            }
        }

        public static string Replay_Library_Recording_index_and_workstation_file_list_dif_8efcdbe {
            get {
                return ResourceManager.GetString("Replay_Library_Recording_index_and_workstation_file_list_dif_8efcdbe", resourceCulture);
            }
        }

        public static string Replay_Library_Records_maps_to_the_existing_Replay_window_wi_2e69cd1 {
            get {
                return ResourceManager.GetString("Replay_Library_Records_maps_to_the_existing_Replay_window_wi_2e69cd1", resourceCulture);
            }
        }

        public static string Replay_Library_Recovered_assets_must_be_stored_outside_the_s_9f23f65 {
            get {
                return ResourceManager.GetString("Replay_Library_Recovered_assets_must_be_stored_outside_the_s_9f23f65", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_cancelled_inspect_the_remaining_stat_de4cc2b {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_cancelled_inspect_the_remaining_stat_de4cc2b", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_completion_differs_from_the_files_ac_ba6fd11 {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_completion_differs_from_the_files_ac_ba6fd11", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_directory_structure_exceeds_inspecti_6700d46 {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_directory_structure_exceeds_inspecti_6700d46", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_incomplete_50fa0ad {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_incomplete_50fa0ad", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_JSON_exceeds_its_size_limits_7a6d88b {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_JSON_exceeds_its_size_limits_7a6d88b", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_JSON_grew_beyond_16_MB_571d32d {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_JSON_grew_beyond_16_MB_571d32d", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_paths_files_or_retained_backups_chan_fbe2a71 {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_paths_files_or_retained_backups_chan_fbe2a71", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_paused_live_quotes_continue_cf6e786 {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_paused_live_quotes_continue_cf6e786", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_paused_live_stays_on_57ef844 {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_paused_live_stays_on_57ef844", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_paused_saved_bars_retained_live_quot_ab17cd8 {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_paused_saved_bars_retained_live_quot_ab17cd8", resourceCulture);
            }
        }

        public static string Replay_Library_Recovery_preview_expired_Inspect_the_interrup_cda455a {
            get {
                return ResourceManager.GetString("Replay_Library_Recovery_preview_expired_Inspect_the_interrup_cda455a", resourceCulture);
            }
        }

        public static string Replay_Library_Reference_dates_differ_a7999fe {
            get {
                return ResourceManager.GetString("Replay_Library_Reference_dates_differ_a7999fe", resourceCulture);
            }
        }

        public static string Replay_Library_Reglages_licences_et_files_dattente_conserves_2c61425 {
            get {
                return ResourceManager.GetString("Replay_Library_Reglages_licences_et_files_dattente_conserves_2c61425", resourceCulture);
            }
        }

        public static string Replay_Library_Remaining_file_differs_from_the_deletion_rece_70a259f {
            get {
                return ResourceManager.GetString("Replay_Library_Remaining_file_differs_from_the_deletion_rece_70a259f", resourceCulture);
            }
        }

        public static string Replay_Library_Remaining_file_differs_from_the_deletion_rece_70a259f_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Remaining_file_differs_from_the_deletion_rece_70a259f_Evidence", resourceCulture);
            }
        }

        public static string Replay_Library_Reset_or_reopen_the_recording_after_a_playbac_20e04c5 {
            get {
                return ResourceManager.GetString("Replay_Library_Reset_or_reopen_the_recording_after_a_playbac_20e04c5", resourceCulture);
            }
        }

        public static string Replay_Library_Resolve_all_Accounts_source_errors_before_ana_ac46e52 {
            get {
                return ResourceManager.GetString("Replay_Library_Resolve_all_Accounts_source_errors_before_ana_ac46e52", resourceCulture);
            }
        }

        public static string Replay_Library_Resolve_all_Daily_source_errors_before_analys_66bc3e9 {
            get {
                return ResourceManager.GetString("Replay_Library_Resolve_all_Daily_source_errors_before_analys_66bc3e9", resourceCulture);
            }
        }

        public static string Replay_Library_Resolve_all_Trades_source_errors_before_analy_afd5751 {
            get {
                return ResourceManager.GetString("Replay_Library_Resolve_all_Trades_source_errors_before_analy_afd5751", resourceCulture);
            }
        }

        public static string Replay_Library_Resolve_review_errors_and_map_at_least_one_se_48e452e {
            get {
                return ResourceManager.GetString("Replay_Library_Resolve_review_errors_and_map_at_least_one_se_48e452e", resourceCulture);
            }
        }

        public static string Replay_Library_Resolved_retention_recovery_receipt_retained_ece6959 {
            get {
                return ResourceManager.GetString("Replay_Library_Resolved_retention_recovery_receipt_retained_ece6959", resourceCulture);
            }
        }

        public static string Replay_Library_Restore_request_differs_from_the_verified_rec_b14b2be {
            get {
                return ResourceManager.GetString("Replay_Library_Restore_request_differs_from_the_verified_rec_b14b2be", resourceCulture);
            }
        }

        public static string Replay_Library_Restore_target_differs_from_the_expected_comp_5bcdd5e {
            get {
                return ResourceManager.GetString("Replay_Library_Restore_target_differs_from_the_expected_comp_5bcdd5e", resourceCulture);
            }
        }

        public static string Replay_Library_Restored_complete_copy_cf582e2 {
            get {
                return ResourceManager.GetString("Replay_Library_Restored_complete_copy_cf582e2", resourceCulture);
            }
        }

        public static string Replay_Library_Retention_cancelled_9790c82 {
            get {
                return ResourceManager.GetString("Replay_Library_Retention_cancelled_9790c82", resourceCulture);
            }
        }

        public static string Replay_Library_Retention_receipt_has_no_valid_manifest_size_a8c216d {
            get {
                return ResourceManager.GetString("Replay_Library_Retention_receipt_has_no_valid_manifest_size_a8c216d", resourceCulture);
            }
        }

        public static string Replay_Library_Retention_requires_absolute_backup_and_active_d2e9826 {
            get {
                return ResourceManager.GetString("Replay_Library_Retention_requires_absolute_backup_and_active_d2e9826", resourceCulture);
            }
        }

        public static string Replay_Library_Review_and_confirm_the_selected_preset_s_wind_29f3c1b {
            get {
                return ResourceManager.GetString("Replay_Library_Review_and_confirm_the_selected_preset_s_wind_29f3c1b", resourceCulture);
            }
        }

        public static string Replay_Library_Review_and_save_a_recovered_task_before_enabl_cf63a83 {
            get {
                return ResourceManager.GetString("Replay_Library_Review_and_save_a_recovered_task_before_enabl_cf63a83", resourceCulture);
            }
        }

        public static string Replay_Library_Review_and_save_the_recovered_task_before_run_6946da0 {
            get {
                return ResourceManager.GetString("Replay_Library_Review_and_save_the_recovered_task_before_run_6946da0", resourceCulture);
            }
        }

        public static string Replay_Library_Same_recorded_dates_difference_in_percentage__1d12a16 {
            get {
                return ResourceManager.GetString("Replay_Library_Same_recorded_dates_difference_in_percentage__1d12a16", resourceCulture);
            }
        }

        public static string Replay_Library_Saved_backtest_files_are_missing_their_matchi_7da44b5 {
            get {
                return ResourceManager.GetString("Replay_Library_Saved_backtest_files_are_missing_their_matchi_7da44b5", resourceCulture);
            }
        }

        public static string Replay_Library_Saved_screen_145935b {
            get {
                return ResourceManager.GetString("Replay_Library_Saved_screen_145935b", resourceCulture);
            }
        }

        public static string Replay_Library_Scheduled_bundles_require_a_running_backup_cl_bf193f2 {
            get {
                return ResourceManager.GetString("Replay_Library_Scheduled_bundles_require_a_running_backup_cl_bf193f2", resourceCulture);
            }
        }

        public static string Replay_Library_Scheduled_capture_declaration_differs_from_th_2a96659 {
            get {
                return ResourceManager.GetString("Replay_Library_Scheduled_capture_declaration_differs_from_th_2a96659", resourceCulture);
            }
        }

        public static string Replay_Library_Select_an_instrument_for_0_7f3035c {
            get {
                return ResourceManager.GetString("Replay_Library_Select_an_instrument_for_0_7f3035c", resourceCulture);
            }
        }

        public static string Replay_Library_Select_an_interrupted_retention_directory_wit_c3ab04d {
            get {
                return ResourceManager.GetString("Replay_Library_Select_an_interrupted_retention_directory_wit_c3ab04d", resourceCulture);
            }
        }

        public static string Replay_Library_Select_at_least_one_recording_d1b7eea {
            get {
                return ResourceManager.GetString("Replay_Library_Select_at_least_one_recording_d1b7eea", resourceCulture);
            }
        }

        public static string Replay_Library_Select_only_deletion_candidates_from_this_pre_1c979b0 {
            get {
                return ResourceManager.GetString("Replay_Library_Select_only_deletion_candidates_from_this_pre_1c979b0", resourceCulture);
            }
        }

        public static string Replay_Library_Select_only_one_copy_of_each_recording_journa_f7d1be0 {
            get {
                return ResourceManager.GetString("Replay_Library_Select_only_one_copy_of_each_recording_journa_f7d1be0", resourceCulture);
            }
        }

        public static string Replay_Library_Selectionner_au_moins_un_fichier_6fbc917 {
            get {
                return ResourceManager.GetString("Replay_Library_Selectionner_au_moins_un_fichier_6fbc917", resourceCulture);
            }
        }

        public static string Replay_Library_Session_and_bundle_product_versions_differ_f11b32b {
            get {
                return ResourceManager.GetString("Replay_Library_Session_and_bundle_product_versions_differ_f11b32b", resourceCulture);
            }
        }

        public static string Replay_Library_session_desk_sqlite_current_workspace_89b2b2d {
            get {
                return ResourceManager.GetString("Replay_Library_session_desk_sqlite_current_workspace_89b2b2d", resourceCulture);
            }
        }

        public static string Replay_Library_Several_observations_on_this_date_their_intra_dcec9bb {
            get {
                return ResourceManager.GetString("Replay_Library_Several_observations_on_this_date_their_intra_dcec9bb", resourceCulture);
            }
        }

        public static string Replay_Library_Simulated_fill_ec21111 {
            get {
                return ResourceManager.GetString("Replay_Library_Simulated_fill_ec21111", resourceCulture);
            }
        }

        public static string Replay_Library_Simulated_portfolio_cfae357 {
            get {
                return ResourceManager.GetString("Replay_Library_Simulated_portfolio_cfae357", resourceCulture);
            }
        }

        public static string Replay_Library_Some_recordings_have_no_persistent_identity_T_cf8968b {
            get {
                return ResourceManager.GetString("Replay_Library_Some_recordings_have_no_persistent_identity_T_cf8968b", resourceCulture);
            }
        }

        public static string Replay_Library_Source_account_contains_surrounding_spaces_ke_f9faf95 {
            get {
                return ResourceManager.GetString("Replay_Library_Source_account_contains_surrounding_spaces_ke_f9faf95", resourceCulture);
            }
        }

        public static string Replay_Library_Source_bytes_changed_during_capture_162900d {
            get {
                return ResourceManager.GetString("Replay_Library_Source_bytes_changed_during_capture_162900d", resourceCulture);
            }
        }

        public static string Replay_Library_Source_net_differs_from_gross_minus_commissio_58aa6e8 {
            get {
                return ResourceManager.GetString("Replay_Library_Source_net_differs_from_gross_minus_commissio_58aa6e8", resourceCulture);
            }
        }

        public static string Replay_Library_Source_was_truncated_while_being_captured_1ecaa0f {
            get {
                return ResourceManager.GetString("Replay_Library_Source_was_truncated_while_being_captured_1ecaa0f", resourceCulture);
            }
        }

        public static string Replay_Library_Source_was_truncated_while_being_verified_20b4d79 {
            get {
                return ResourceManager.GetString("Replay_Library_Source_was_truncated_while_being_verified_20b4d79", resourceCulture);
            }
        }

        public static string Replay_Library_SQLite_integrity_check_failed_2afd472 {
            get {
                return ResourceManager.GetString("Replay_Library_SQLite_integrity_check_failed_2afd472", resourceCulture);
            }
        }

        public static string Replay_Library_SQLite_integrity_check_failed_2afd472_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_SQLite_integrity_check_failed_2afd472_Evidence", resourceCulture);
            }
        }

        public static string Replay_Library_Staged_backup_changed_retained_for_inspection_6528cf4 {
            get {
                return ResourceManager.GetString("Replay_Library_Staged_backup_changed_retained_for_inspection_6528cf4", resourceCulture);
            }
        }

        public static string Replay_Library_Staged_manifest_and_deletion_receipt_disagree_4b56968 {
            get {
                return ResourceManager.GetString("Replay_Library_Staged_manifest_and_deletion_receipt_disagree_4b56968", resourceCulture);
            }
        }

        public static string Replay_Library_Staged_manifest_changed_since_the_deletion_wa_7913297 {
            get {
                return ResourceManager.GetString("Replay_Library_Staged_manifest_changed_since_the_deletion_wa_7913297", resourceCulture);
            }
        }

        public static string Replay_Library_Strategy_profiles_require_workstation_bundle__dc37f7a {
            get {
                return ResourceManager.GetString("Replay_Library_Strategy_profiles_require_workstation_bundle__dc37f7a", resourceCulture);
            }
        }

        public static string Replay_Library_suppression_directe_sans_garantie_de_copie_cl_e712db8 {
            get {
                return ResourceManager.GetString("Replay_Library_suppression_directe_sans_garantie_de_copie_cl_e712db8", resourceCulture);
            }
        }

        public static string Replay_Library_Suppression_interrompue_bd704d8 {
            get {
                return ResourceManager.GetString("Replay_Library_Suppression_interrompue_bd704d8", resourceCulture);
            }
        }

        public static string Replay_Library_Suppression_interrompue_bd704d8_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Suppression_interrompue_bd704d8_Evidence", resourceCulture);
            }
        }

        public static string Replay_Library_Suppression_prevue_au_prochain_demarrage_0_fi_210bad5 {
            get {
                return ResourceManager.GetString("Replay_Library_Suppression_prevue_au_prochain_demarrage_0_fi_210bad5", resourceCulture);
            }
        }

        public static string Replay_Library_Telechargement_des_barres_5_sec_8a61aa8 {
            get {
                return ResourceManager.GetString("Replay_Library_Telechargement_des_barres_5_sec_8a61aa8", resourceCulture);
            }
        }

        public static string Replay_Library_Telechargement_des_trades_95da61c {
            get {
                return ResourceManager.GetString("Replay_Library_Telechargement_des_trades_95da61c", resourceCulture);
            }
        }

        public static string Replay_Library_Telechargement_invalide_a3cea06 {
            get {
                return ResourceManager.GetString("Replay_Library_Telechargement_invalide_a3cea06", resourceCulture);
            }
        }

        public static string Replay_Library_Telechargement_vide_4e92cb2 {
            get {
                return ResourceManager.GetString("Replay_Library_Telechargement_vide_4e92cb2", resourceCulture);
            }
        }

        public static string Replay_Library_Temporary_files_and_SQLite_sidecars_committed_e3bca05 {
            get {
                return ResourceManager.GetString("Replay_Library_Temporary_files_and_SQLite_sidecars_committed_e3bca05", resourceCulture);
            }
        }

        public static string Replay_Library_The_backup_changed_since_its_preview_Open_and_3673a07 {
            get {
                return ResourceManager.GetString("Replay_Library_The_backup_changed_since_its_preview_Open_and_3673a07", resourceCulture);
            }
        }

        public static string Replay_Library_The_backup_changed_since_preview_Open_it_agai_8a42205 {
            get {
                return ResourceManager.GetString("Replay_Library_The_backup_changed_since_preview_Open_it_agai_8a42205", resourceCulture);
            }
        }

        public static string Replay_Library_The_backup_inventory_or_contents_changed_sinc_cca0caf {
            get {
                return ResourceManager.GetString("Replay_Library_The_backup_inventory_or_contents_changed_sinc_cca0caf", resourceCulture);
            }
        }

        public static string Replay_Library_The_backup_needs_its_matching_running_session_0604adb {
            get {
                return ResourceManager.GetString("Replay_Library_The_backup_needs_its_matching_running_session_0604adb", resourceCulture);
            }
        }

        public static string Replay_Library_The_backup_parent_and_active_workstation_must_00bec69 {
            get {
                return ResourceManager.GetString("Replay_Library_The_backup_parent_and_active_workstation_must_00bec69", resourceCulture);
            }
        }

        public static string Replay_Library_The_bundle_changed_since_preview_Verify_it_ag_9858f2a {
            get {
                return ResourceManager.GetString("Replay_Library_The_bundle_changed_since_preview_Verify_it_ag_9858f2a", resourceCulture);
            }
        }

        public static string Replay_Library_The_bundle_file_inventory_changed_during_veri_2522874 {
            get {
                return ResourceManager.GetString("Replay_Library_The_bundle_file_inventory_changed_during_veri_2522874", resourceCulture);
            }
        }

        public static string Replay_Library_The_campaign_library_path_is_a_file_63cef12 {
            get {
                return ResourceManager.GetString("Replay_Library_The_campaign_library_path_is_a_file_63cef12", resourceCulture);
            }
        }

        public static string Replay_Library_The_captured_layout_already_contains_500_Trad_c1d332d {
            get {
                return ResourceManager.GetString("Replay_Library_The_captured_layout_already_contains_500_Trad_c1d332d", resourceCulture);
            }
        }

        public static string Replay_Library_The_clock_is_earlier_than_a_recorded_operatio_d38513c {
            get {
                return ResourceManager.GetString("Replay_Library_The_clock_is_earlier_than_a_recorded_operatio_d38513c", resourceCulture);
            }
        }

        public static string Replay_Library_The_complete_staged_copy_changed_during_inspe_25e5a69 {
            get {
                return ResourceManager.GetString("Replay_Library_The_complete_staged_copy_changed_during_inspe_25e5a69", resourceCulture);
            }
        }

        public static string Replay_Library_The_decompressed_legacy_XML_exceeds_128_MiB_cee6faa {
            get {
                return ResourceManager.GetString("Replay_Library_The_decompressed_legacy_XML_exceeds_128_MiB_cee6faa", resourceCulture);
            }
        }

        public static string Replay_Library_The_exported_history_count_changed_96558ca {
            get {
                return ResourceManager.GetString("Replay_Library_The_exported_history_count_changed_96558ca", resourceCulture);
            }
        }

        public static string Replay_Library_The_exported_legacy_copy_differs_from_the_sou_cd98771 {
            get {
                return ResourceManager.GetString("Replay_Library_The_exported_legacy_copy_differs_from_the_sou_cd98771", resourceCulture);
            }
        }

        public static string Replay_Library_The_generated_parameter_name_exceeds_256_char_0c8f475 {
            get {
                return ResourceManager.GetString("Replay_Library_The_generated_parameter_name_exceeds_256_char_0c8f475", resourceCulture);
            }
        }

        public static string Replay_Library_The_legacy_copy_changed_or_differs_from_its_r_c1dec8d {
            get {
                return ResourceManager.GetString("Replay_Library_The_legacy_copy_changed_or_differs_from_its_r_c1dec8d", resourceCulture);
            }
        }

        public static string Replay_Library_The_legacy_file_exceeds_64_MiB_3299553 {
            get {
                return ResourceManager.GetString("Replay_Library_The_legacy_file_exceeds_64_MiB_3299553", resourceCulture);
            }
        }

        public static string Replay_Library_The_legacy_library_path_is_a_file_835121f {
            get {
                return ResourceManager.GetString("Replay_Library_The_legacy_library_path_is_a_file_835121f", resourceCulture);
            }
        }

        public static string Replay_Library_The_manifest_is_missing_while_payload_files_r_b63f572 {
            get {
                return ResourceManager.GetString("Replay_Library_The_manifest_is_missing_while_payload_files_r_b63f572", resourceCulture);
            }
        }

        public static string Replay_Library_The_plan_must_use_version_1_2_or_3_and_contai_c39248b {
            get {
                return ResourceManager.GetString("Replay_Library_The_plan_must_use_version_1_2_or_3_and_contai_c39248b", resourceCulture);
            }
        }

        public static string Replay_Library_The_receipt_changed_during_inspection_e0bce84 {
            get {
                return ResourceManager.GetString("Replay_Library_The_receipt_changed_during_inspection_e0bce84", resourceCulture);
            }
        }

        public static string Replay_Library_The_recording_ended_before_the_previously_pro_6097255 {
            get {
                return ResourceManager.GetString("Replay_Library_The_recording_ended_before_the_previously_pro_6097255", resourceCulture);
            }
        }

        public static string Replay_Library_The_recovery_destination_already_exists_it_wi_df3fac0 {
            get {
                return ResourceManager.GetString("Replay_Library_The_recovery_destination_already_exists_it_wi_df3fac0", resourceCulture);
            }
        }

        public static string Replay_Library_The_recovery_request_date_0_yyyy_MM_dd_does_n_1ca055f {
            get {
                return ResourceManager.GetString("Replay_Library_The_recovery_request_date_0_yyyy_MM_dd_does_n_1ca055f", resourceCulture);
            }
        }

        public static string Replay_Library_The_remaining_bytes_match_the_receipt_but_mis_d7eaddf {
            get {
                return ResourceManager.GetString("Replay_Library_The_remaining_bytes_match_the_receipt_but_mis_d7eaddf", resourceCulture);
            }
        }

        public static string Replay_Library_The_replay_session_plan_0_contains_an_entry_w_e5ae02b {
            get {
                return ResourceManager.GetString("Replay_Library_The_replay_session_plan_0_contains_an_entry_w_e5ae02b", resourceCulture);
            }
        }

        public static string Replay_Library_The_replay_session_plan_0_contains_duplicate__5e5b858 {
            get {
                return ResourceManager.GetString("Replay_Library_The_replay_session_plan_0_contains_duplicate__5e5b858", resourceCulture);
            }
        }

        public static string Replay_Library_The_replay_session_plan_0_has_no_anchor_date_5ae6179 {
            get {
                return ResourceManager.GetString("Replay_Library_The_replay_session_plan_0_has_no_anchor_date_5ae6179", resourceCulture);
            }
        }

        public static string Replay_Library_The_replay_session_plan_0_has_no_instrument_e_79f63f7 {
            get {
                return ResourceManager.GetString("Replay_Library_The_replay_session_plan_0_has_no_instrument_e_79f63f7", resourceCulture);
            }
        }

        public static string Replay_Library_The_restore_destination_is_no_longer_free_Exi_e63f599 {
            get {
                return ResourceManager.GetString("Replay_Library_The_restore_destination_is_no_longer_free_Exi_e63f599", resourceCulture);
            }
        }

        public static string Replay_Library_The_retention_preview_expired_or_its_director_c90afcf {
            get {
                return ResourceManager.GetString("Replay_Library_The_retention_preview_expired_or_its_director_c90afcf", resourceCulture);
            }
        }

        public static string Replay_Library_The_retention_preview_expired_Preview_again_b_cb6b684 {
            get {
                return ResourceManager.GetString("Replay_Library_The_retention_preview_expired_Preview_again_b_cb6b684", resourceCulture);
            }
        }

        public static string Replay_Library_The_session_plan_0_1_does_not_match_2_value_3_b3596dc {
            get {
                return ResourceManager.GetString("Replay_Library_The_session_plan_0_1_does_not_match_2_value_3_b3596dc", resourceCulture);
            }
        }

        public static string Replay_Library_The_session_plan_0_has_duplicate_entries_for__78cfe5e {
            get {
                return ResourceManager.GetString("Replay_Library_The_session_plan_0_has_duplicate_entries_for__78cfe5e", resourceCulture);
            }
        }
    }
}
