namespace DorneRa.Desktop.Localization {
    public partial class Strings {

        public static string Replay_Library_The_session_plan_0_has_no_entry_for_1_2_4eb2a56 {
            get {
                return ResourceManager.GetString("Replay_Library_The_session_plan_0_has_no_entry_for_1_2_4eb2a56", resourceCulture);
            }
        }

        public static string Replay_Library_The_session_plan_conId_0_does_not_match_1_con_3b8a080 {
            get {
                return ResourceManager.GetString("Replay_Library_The_session_plan_conId_0_does_not_match_1_con_3b8a080", resourceCulture);
            }
        }

        public static string Replay_Library_The_session_plan_entry_for_0_contains_a_sched_14a6bde {
            get {
                return ResourceManager.GetString("Replay_Library_The_session_plan_entry_for_0_contains_a_sched_14a6bde", resourceCulture);
            }
        }

        public static string Replay_Library_The_session_plan_entry_for_0_has_an_unknown_s_b3aee5b {
            get {
                return ResourceManager.GetString("Replay_Library_The_session_plan_entry_for_0_has_an_unknown_s_b3aee5b", resourceCulture);
            }
        }

        public static string Replay_Library_The_session_plan_entry_for_0_has_no_local_ses_afdccc1 {
            get {
                return ResourceManager.GetString("Replay_Library_The_session_plan_entry_for_0_has_no_local_ses_afdccc1", resourceCulture);
            }
        }

        public static string Replay_Library_The_session_plan_entry_for_0_must_provide_Liq_23affa6 {
            get {
                return ResourceManager.GetString("Replay_Library_The_session_plan_entry_for_0_must_provide_Liq_23affa6", resourceCulture);
            }
        }

        public static string Replay_Library_The_source_changed_since_preview_Open_it_agai_2e065f4 {
            get {
                return ResourceManager.GetString("Replay_Library_The_source_changed_since_preview_Open_it_agai_2e065f4", resourceCulture);
            }
        }

        public static string Replay_Library_The_source_changed_since_preview_Open_it_agai_4cf3c3f {
            get {
                return ResourceManager.GetString("Replay_Library_The_source_changed_since_preview_Open_it_agai_4cf3c3f", resourceCulture);
            }
        }

        public static string Replay_Library_The_source_copy_inventory_differs_from_the_ve_49247fb {
            get {
                return ResourceManager.GetString("Replay_Library_The_source_copy_inventory_differs_from_the_ve_49247fb", resourceCulture);
            }
        }

        public static string Replay_Library_The_strategy_profile_library_changed_before_r_5c707f3 {
            get {
                return ResourceManager.GetString("Replay_Library_The_strategy_profile_library_changed_before_r_5c707f3", resourceCulture);
            }
        }

        public static string Replay_Library_The_window_position_occurrence_does_not_match_c69a4a9 {
            get {
                return ResourceManager.GetString("Replay_Library_The_window_position_occurrence_does_not_match_c69a4a9", resourceCulture);
            }
        }

        public static string Replay_Library_The_workstation_file_inventory_changed_during_1fb5b23 {
            get {
                return ResourceManager.GetString("Replay_Library_The_workstation_file_inventory_changed_during_1fb5b23", resourceCulture);
            }
        }

        public static string Replay_Library_The_workstation_manifest_changed_during_verif_c68d419 {
            get {
                return ResourceManager.GetString("Replay_Library_The_workstation_manifest_changed_during_verif_c68d419", resourceCulture);
            }
        }

        public static string Replay_Library_This_bundle_has_no_strategy_profile_library_a2f95a7 {
            get {
                return ResourceManager.GetString("Replay_Library_This_bundle_has_no_strategy_profile_library_a2f95a7", resourceCulture);
            }
        }

        public static string Replay_Library_This_file_is_not_a_0_export_Expected_1_4c23616 {
            get {
                return ResourceManager.GetString("Replay_Library_This_file_is_not_a_0_export_Expected_1_4c23616", resourceCulture);
            }
        }

        public static string Replay_Library_This_optional_window_requires_its_own_placeme_ca41720 {
            get {
                return ResourceManager.GetString("Replay_Library_This_optional_window_requires_its_own_placeme_ca41720", resourceCulture);
            }
        }

        public static string Replay_Library_This_recovery_action_is_unavailable_for_the_v_22befd6 {
            get {
                return ResourceManager.GetString("Replay_Library_This_recovery_action_is_unavailable_for_the_v_22befd6", resourceCulture);
            }
        }

        public static string Replay_Library_This_source_is_open_in_the_backup_window_muta_e10777a {
            get {
                return ResourceManager.GetString("Replay_Library_This_source_is_open_in_the_backup_window_muta_e10777a", resourceCulture);
            }
        }

        public static string Replay_Library_This_value_cannot_round_trip_through_its_docu_cfc9806 {
            get {
                return ResourceManager.GetString("Replay_Library_This_value_cannot_round_trip_through_its_docu_cfc9806", resourceCulture);
            }
        }

        public static string Replay_Library_This_window_or_regional_HeatMap_frame_require_b5e6214 {
            get {
                return ResourceManager.GetString("Replay_Library_This_window_or_regional_HeatMap_frame_require_b5e6214", resourceCulture);
            }
        }

        public static string Replay_Library_Too_many_additional_legacy_fields_b3ae6ff {
            get {
                return ResourceManager.GetString("Replay_Library_Too_many_additional_legacy_fields_b3ae6ff", resourceCulture);
            }
        }

        public static string Replay_Library_Too_many_files_in_interrupted_copy_a1096f3 {
            get {
                return ResourceManager.GetString("Replay_Library_Too_many_files_in_interrupted_copy_a1096f3", resourceCulture);
            }
        }

        public static string Replay_Library_Too_many_interrupted_receipt_preparations_ins_b571bc3 {
            get {
                return ResourceManager.GetString("Replay_Library_Too_many_interrupted_receipt_preparations_ins_b571bc3", resourceCulture);
            }
        }

        public static string Replay_Library_Trading_activation_or_strategy_settings_requi_0b42fb2 {
            get {
                return ResourceManager.GetString("Replay_Library_Trading_activation_or_strategy_settings_requi_0b42fb2", resourceCulture);
            }
        }

        public static string Replay_Library_Two_source_parameters_map_to_the_same_target_971ed2d {
            get {
                return ResourceManager.GetString("Replay_Library_Two_source_parameters_map_to_the_same_target_971ed2d", resourceCulture);
            }
        }

        public static string Replay_Library_Unable_to_close_the_snapshot_journal_1088afe {
            get {
                return ResourceManager.GetString("Replay_Library_Unable_to_close_the_snapshot_journal_1088afe", resourceCulture);
            }
        }

        public static string Replay_Library_Une_suppression_est_deja_prevue_Annuler_cette_0a1353d {
            get {
                return ResourceManager.GetString("Replay_Library_Une_suppression_est_deja_prevue_Annuler_cette_0a1353d", resourceCulture);
            }
        }

        public static string Replay_Library_Unexpected_campaign_file_34d7711 {
            get {
                return ResourceManager.GetString("Replay_Library_Unexpected_campaign_file_34d7711", resourceCulture);
            }
        }

        public static string Replay_Library_Unexpected_campaign_file_34d7711_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Unexpected_campaign_file_34d7711_Evidence", resourceCulture);
            }
        }

        public static string Replay_Library_Unexpected_legacy_field_structure_b2ca4fb {
            get {
                return ResourceManager.GetString("Replay_Library_Unexpected_legacy_field_structure_b2ca4fb", resourceCulture);
            }
        }

        public static string Replay_Library_Unexpected_legacy_library_member_e27928c {
            get {
                return ResourceManager.GetString("Replay_Library_Unexpected_legacy_library_member_e27928c", resourceCulture);
            }
        }

        public static string Replay_Library_Unexpected_legacy_library_member_e27928c_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Unexpected_legacy_library_member_e27928c_Evidence", resourceCulture);
            }
        }

        public static string Replay_Library_Unexpected_legacy_row_type_or_row_limit_excee_e2bc5a1 {
            get {
                return ResourceManager.GetString("Replay_Library_Unexpected_legacy_row_type_or_row_limit_excee_e2bc5a1", resourceCulture);
            }
        }

        public static string Replay_Library_Unexpected_legacy_source_copy_file_99e2586 {
            get {
                return ResourceManager.GetString("Replay_Library_Unexpected_legacy_source_copy_file_99e2586", resourceCulture);
            }
        }

        public static string Replay_Library_Unexpected_legacy_source_copy_file_99e2586_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Unexpected_legacy_source_copy_file_99e2586_Evidence", resourceCulture);
            }
        }

        public static string Replay_Library_Unexpected_legacy_XML_attribute_d9c6074 {
            get {
                return ResourceManager.GetString("Replay_Library_Unexpected_legacy_XML_attribute_d9c6074", resourceCulture);
            }
        }

        public static string Replay_Library_Unexpected_text_in_a_legacy_row_ecf184a {
            get {
                return ResourceManager.GetString("Replay_Library_Unexpected_text_in_a_legacy_row_ecf184a", resourceCulture);
            }
        }

        public static string Replay_Library_uniquement_apres_confirmation_denvoi_dd0672c {
            get {
                return ResourceManager.GetString("Replay_Library_uniquement_apres_confirmation_denvoi_dd0672c", resourceCulture);
            }
        }

        public static string Replay_Library_Unknown_or_mixed_recording_schema_d82dd33 {
            get {
                return ResourceManager.GetString("Replay_Library_Unknown_or_mixed_recording_schema_d82dd33", resourceCulture);
            }
        }

        public static string Replay_Library_Unlisted_file_appeared_during_retention_kept_8310842 {
            get {
                return ResourceManager.GetString("Replay_Library_Unlisted_file_appeared_during_retention_kept_8310842", resourceCulture);
            }
        }

        public static string Replay_Library_Unlisted_file_appeared_during_retention_kept_8310842_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Unlisted_file_appeared_during_retention_kept_8310842_Evidence", resourceCulture);
            }
        }

        public static string Replay_Library_Unlisted_files_remain_in_the_interrupted_copy_cecc6a3 {
            get {
                return ResourceManager.GetString("Replay_Library_Unlisted_files_remain_in_the_interrupted_copy_cecc6a3", resourceCulture);
            }
        }

        public static string Replay_Library_Unlisted_receipt_preparation_file_kept_0e6fe2e {
            get {
                return ResourceManager.GetString("Replay_Library_Unlisted_receipt_preparation_file_kept_0e6fe2e", resourceCulture);
            }
        }

        public static string Replay_Library_Unlisted_receipt_preparation_file_kept_0e6fe2e_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Unlisted_receipt_preparation_file_kept_0e6fe2e_Evidence", resourceCulture);
            }
        }

        public static string Replay_Library_Unlisted_recovery_entry_kept_d3671f8 {
            get {
                return ResourceManager.GetString("Replay_Library_Unlisted_recovery_entry_kept_d3671f8", resourceCulture);
            }
        }

        public static string Replay_Library_Unlisted_recovery_entry_kept_d3671f8_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Unlisted_recovery_entry_kept_d3671f8_Evidence", resourceCulture);
            }
        }

        public static string Replay_Library_Unpublished_or_unrelated_directory_excluded_2c3bb8c {
            get {
                return ResourceManager.GetString("Replay_Library_Unpublished_or_unrelated_directory_excluded_2c3bb8c", resourceCulture);
            }
        }

        public static string Replay_Library_Unrecognized_source_side_kept_without_derivin_cda92c6 {
            get {
                return ResourceManager.GetString("Replay_Library_Unrecognized_source_side_kept_without_derivin_cda92c6", resourceCulture);
            }
        }

        public static string Replay_Library_Unrelated_file_excluded_ac9325a {
            get {
                return ResourceManager.GetString("Replay_Library_Unrelated_file_excluded_ac9325a", resourceCulture);
            }
        }

        public static string Replay_Library_Unsupported_or_incomplete_retention_receipt_29b846f {
            get {
                return ResourceManager.GetString("Replay_Library_Unsupported_or_incomplete_retention_receipt_29b846f", resourceCulture);
            }
        }

        public static string Replay_Library_Unsupported_or_incomplete_workstation_manifes_c5b63bb {
            get {
                return ResourceManager.GetString("Replay_Library_Unsupported_or_incomplete_workstation_manifes_c5b63bb", resourceCulture);
            }
        }

        public static string Replay_Library_Unsupported_recording_merge_order_policy_f4e6908 {
            get {
                return ResourceManager.GetString("Replay_Library_Unsupported_recording_merge_order_policy_f4e6908", resourceCulture);
            }
        }

        public static string Replay_Library_Unsupported_replay_session_plan_schema_0_expe_9a6934c {
            get {
                return ResourceManager.GetString("Replay_Library_Unsupported_replay_session_plan_schema_0_expe_9a6934c", resourceCulture);
            }
        }

        public static string Replay_Library_Unsupported_workspace_layout_snapshot_a3db7ae {
            get {
                return ResourceManager.GetString("Replay_Library_Unsupported_workspace_layout_snapshot_a3db7ae", resourceCulture);
            }
        }

        public static string Replay_Library_Up_to_date_0_N0_bars_49d9bd5 {
            get {
                return ResourceManager.GetString("Replay_Library_Up_to_date_0_N0_bars_49d9bd5", resourceCulture);
            }
        }

        public static string Replay_Library_Up_to_date_0_N0_local_bars_1_N0_recovered_fro_4deae82 {
            get {
                return ResourceManager.GetString("Replay_Library_Up_to_date_0_N0_local_bars_1_N0_recovered_fro_4deae82", resourceCulture);
            }
        }

        public static string Replay_Library_Verification_failed_excluded_2d5cbd9 {
            get {
                return ResourceManager.GetString("Replay_Library_Verification_failed_excluded_2d5cbd9", resourceCulture);
            }
        }

        public static string Replay_Library_Verification_failed_excluded_2d5cbd9_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Verification_failed_excluded_2d5cbd9_Evidence", resourceCulture);
            }
        }

        public static string Replay_Library_Verified_workstation_backup_0_1_N0_files_2_N0_7adf7aa {
            get {
                return ResourceManager.GetString("Replay_Library_Verified_workstation_backup_0_1_N0_files_2_N0_7adf7aa", resourceCulture);
            }
        }

        public static string Replay_Library_Verifying_the_complete_bundle_6a269f0 {
            get {
                return ResourceManager.GetString("Replay_Library_Verifying_the_complete_bundle_6a269f0", resourceCulture);
            }
        }

        public static string Replay_Library_volume_non_negative_Int32_required_2eb6c85 {
            get {
                return ResourceManager.GetString("Replay_Library_volume_non_negative_Int32_required_2eb6c85", resourceCulture);
            }
        }

        public static string Replay_Library_Volume_unknown_absent_or_zero_may_be_a_legacy_d47f71a {
            get {
                return ResourceManager.GetString("Replay_Library_Volume_unknown_absent_or_zero_may_be_a_legacy_d47f71a", resourceCulture);
            }
        }

        public static string Replay_Library_Wait_for_recovery_to_pause_before_resuming_4384b2d {
            get {
                return ResourceManager.GetString("Replay_Library_Wait_for_recovery_to_pause_before_resuming_4384b2d", resourceCulture);
            }
        }

        public static string Replay_Library_Waiting_for_IB_request_limit_64e1747 {
            get {
                return ResourceManager.GetString("Replay_Library_Waiting_for_IB_request_limit_64e1747", resourceCulture);
            }
        }

        public static string Replay_Library_Waiting_for_recovery_a84d944 {
            get {
                return ResourceManager.GetString("Replay_Library_Waiting_for_recovery_a84d944", resourceCulture);
            }
        }

        public static string Replay_Library_Waiting_for_session_3757d9c {
            get {
                return ResourceManager.GetString("Replay_Library_Waiting_for_session_3757d9c", resourceCulture);
            }
        }

        public static string Replay_Library_Waiting_for_the_local_bar_check_94ef2c2 {
            get {
                return ResourceManager.GetString("Replay_Library_Waiting_for_the_local_bar_check_94ef2c2", resourceCulture);
            }
        }

        public static string Replay_Library_warm_up_bars_ignored_0_N0_6606852 {
            get {
                return ResourceManager.GetString("Replay_Library_warm_up_bars_ignored_0_N0_6606852", resourceCulture);
            }
        }

        public static string Replay_Library_Warm_up_bars_ignored_0_N0_aada28f {
            get {
                return ResourceManager.GetString("Replay_Library_Warm_up_bars_ignored_0_N0_aada28f", resourceCulture);
            }
        }

        public static string Replay_Library_Window_coordinates_retained_until_screen_and__1c3d053 {
            get {
                return ResourceManager.GetString("Replay_Library_Window_coordinates_retained_until_screen_and__1c3d053", resourceCulture);
            }
        }

        public static string Replay_Library_Window_position_evidence_belongs_only_to_a_wi_43f1633 {
            get {
                return ResourceManager.GetString("Replay_Library_Window_position_evidence_belongs_only_to_a_wi_43f1633", resourceCulture);
            }
        }

        public static string Replay_Library_Window_position_tasks_require_session_plan_ve_c83eee1 {
            get {
                return ResourceManager.GetString("Replay_Library_Window_position_tasks_require_session_plan_ve_c83eee1", resourceCulture);
            }
        }

        public static string Replay_Library_WinForms_outer_dimensions_retained_in_source__4c9f1a8 {
            get {
                return ResourceManager.GetString("Replay_Library_WinForms_outer_dimensions_retained_in_source__4c9f1a8", resourceCulture);
            }
        }

        public static string Replay_Library_WinForms_stored_coordinates_retained_They_nee_b747ab1 {
            get {
                return ResourceManager.GetString("Replay_Library_WinForms_stored_coordinates_retained_They_nee_b747ab1", resourceCulture);
            }
        }

        public static string Replay_Library_Workstation_backup_tasks_require_session_plan_44d2066 {
            get {
                return ResourceManager.GetString("Replay_Library_Workstation_backup_tasks_require_session_plan_44d2066", resourceCulture);
            }
        }

        public static string Replay_Library_Workstation_bundle_exceeds_the_file_limit_7613534 {
            get {
                return ResourceManager.GetString("Replay_Library_Workstation_bundle_exceeds_the_file_limit_7613534", resourceCulture);
            }
        }

        public static string Replay_Library_Workstation_inventory_exceeds_the_file_limit_5c7b6b5 {
            get {
                return ResourceManager.GetString("Replay_Library_Workstation_inventory_exceeds_the_file_limit_5c7b6b5", resourceCulture);
            }
        }

        public static string Replay_Library_Workstation_manifest_exceeds_16_MB_3629821 {
            get {
                return ResourceManager.GetString("Replay_Library_Workstation_manifest_exceeds_16_MB_3629821", resourceCulture);
            }
        }

        public static string Replay_Library_Younger_than_minimum_age_retained_ecea885 {
            get {
                return ResourceManager.GetString("Replay_Library_Younger_than_minimum_age_retained_ecea885", resourceCulture);
            }
        }

        public static string Replay_libres_sur_le_disque_6d8fd17 {
            get {
                return ResourceManager.GetString("Replay_libres_sur_le_disque_6d8fd17", resourceCulture);
            }
        }

        public static string Replay_Limit_brackets_v1_d78c8d7 {
            get {
                return ResourceManager.GetString("Replay_Limit_brackets_v1_d78c8d7", resourceCulture);
            }
        }

        public static string Replay_Liquidate_at_session_deadline_56a197a {
            get {
                return ResourceManager.GetString("Replay_Liquidate_at_session_deadline_56a197a", resourceCulture);
            }
        }

        public static string Replay_Liquidation_time_HH_mm_88c95d9 {
            get {
                return ResourceManager.GetString("Replay_Liquidation_time_HH_mm_88c95d9", resourceCulture);
            }
        }

        public static string Replay_Liquidity_0_1_N0_fill_attempts_limited_by_cap_4c844a0 {
            get {
                return ResourceManager.GetString("Replay_Liquidity_0_1_N0_fill_attempts_limited_by_cap_4c844a0", resourceCulture);
            }
        }

        public static string Replay_Liquidity_spread_in_points_0066ae9 {
            get {
                return ResourceManager.GetString("Replay_Liquidity_spread_in_points_0066ae9", resourceCulture);
            }
        }

        public static string Replay_Load_a_local_recording_and_select_its_trading_68d9b22 {
            get {
                return ResourceManager.GetString("Replay_Load_a_local_recording_and_select_its_trading_68d9b22", resourceCulture);
            }
        }

        public static string Replay_Load_a_local_recording_first_1b7ae86 {
            get {
                return ResourceManager.GetString("Replay_Load_a_local_recording_first_1b7ae86", resourceCulture);
            }
        }

        public static string Replay_Load_a_local_recording_in_Records_then_open_t_1d951a8 {
            get {
                return ResourceManager.GetString("Replay_Load_a_local_recording_in_Records_then_open_t_1d951a8", resourceCulture);
            }
        }

        public static string Replay_Load_a_local_recording_to_check_for_duplicate_3b40c20 {
            get {
                return ResourceManager.GetString("Replay_Load_a_local_recording_to_check_for_duplicate_3b40c20", resourceCulture);
            }
        }

        public static string Replay_Load_a_local_recording_to_use_these_tools_12aef57 {
            get {
                return ResourceManager.GetString("Replay_Load_a_local_recording_to_use_these_tools_12aef57", resourceCulture);
            }
        }

        public static string Replay_Load_a_recording_and_advance_it_to_inspect_th_694d0a5 {
            get {
                return ResourceManager.GetString("Replay_Load_a_recording_and_advance_it_to_inspect_th_694d0a5", resourceCulture);
            }
        }

        public static string Replay_Load_a_recording_to_check_configured_instrume_e0f163a {
            get {
                return ResourceManager.GetString("Replay_Load_a_recording_to_check_configured_instrume_e0f163a", resourceCulture);
            }
        }

        public static string Replay_Load_a_recording_to_inspect_its_values_499b18a {
            get {
                return ResourceManager.GetString("Replay_Load_a_recording_to_inspect_its_values_499b18a", resourceCulture);
            }
        }

        public static string Replay_Load_a_reviewed_session_plan_covering_every_F_15c3319 {
            get {
                return ResourceManager.GetString("Replay_Load_a_reviewed_session_plan_covering_every_F_15c3319", resourceCulture);
            }
        }

        public static string Replay_Load_backtest_settings_from_a_v4_strategy_pro_77ce469 {
            get {
                return ResourceManager.GetString("Replay_Load_backtest_settings_from_a_v4_strategy_pro_77ce469", resourceCulture);
            }
        }

        public static string Replay_Load_selected_profile_35799a8 {
            get {
                return ResourceManager.GetString("Replay_Load_selected_profile_35799a8", resourceCulture);
            }
        }

        public static string Replay_Load_selected_recording_ac50a0d {
            get {
                return ResourceManager.GetString("Replay_Load_selected_recording_ac50a0d", resourceCulture);
            }
        }

        public static string Replay_Load_settings_from_profile_file_da3b8a8 {
            get {
                return ResourceManager.GetString("Replay_Load_settings_from_profile_file_da3b8a8", resourceCulture);
            }
        }

        public static string Replay_Load_settings_from_run_A_b3df573 {
            get {
                return ResourceManager.GetString("Replay_Load_settings_from_run_A_b3df573", resourceCulture);
            }
        }

        public static string Replay_Load_the_selected_recording_and_check_its_cov_c7ea207 {
            get {
                return ResourceManager.GetString("Replay_Load_the_selected_recording_and_check_its_cov_c7ea207", resourceCulture);
            }
        }

        public static string Replay_Loaded_settings_snapshot_before_edits_8d7656a {
            get {
                return ResourceManager.GetString("Replay_Loaded_settings_snapshot_before_edits_8d7656a", resourceCulture);
            }
        }

        public static string Replay_Loading_saved_actions_100b959 {
            get {
                return ResourceManager.GetString("Replay_Loading_saved_actions_100b959", resourceCulture);
            }
        }

        public static string Replay_Loading_the_verified_snapshot_df7f346 {
            get {
                return ResourceManager.GetString("Replay_Loading_the_verified_snapshot_df7f346", resourceCulture);
            }
        }

        public static string Replay_Loads_signal_and_simulation_settings_includin_8364d85 {
            get {
                return ResourceManager.GetString("Replay_Loads_signal_and_simulation_settings_includin_8364d85", resourceCulture);
            }
        }

        public static string Replay_Local_0_1_saved_cards_captured_2_yyyy_MM_dd_H_a5bb211 {
            get {
                return ResourceManager.GetString("Replay_Local_0_1_saved_cards_captured_2_yyyy_MM_dd_H_a5bb211", resourceCulture);
            }
        }

        public static string Replay_Local_0_no_saved_layout_The_other_local_layou_fe9a349 {
            get {
                return ResourceManager.GetString("Replay_Local_0_no_saved_layout_The_other_local_layou_fe9a349", resourceCulture);
            }
        }

        public static string Replay_Local_copy_0_N_Recovered_1_u_8e32f71 {
            get {
                return ResourceManager.GetString("Replay_Local_copy_0_N_Recovered_1_u_8e32f71", resourceCulture);
            }
        }

        public static string Replay_Local_layouts_80127f9 {
            get {
                return ResourceManager.GetString("Replay_Local_layouts_80127f9", resourceCulture);
            }
        }

        public static string Replay_Local_this_Mac_988bce8 {
            get {
                return ResourceManager.GetString("Replay_Local_this_Mac_988bce8", resourceCulture);
            }
        }

        public static string Replay_Local_time_HH_mm_or_HH_mm_ss_71ade91 {
            get {
                return ResourceManager.GetString("Replay_Local_time_HH_mm_or_HH_mm_ss_71ade91", resourceCulture);
            }
        }

        public static string Replay_Logs_et_diagnostics_1ad5ea7 {
            get {
                return ResourceManager.GetString("Replay_Logs_et_diagnostics_1ad5ea7", resourceCulture);
            }
        }

        public static string Replay_lookup_6370d52 {
            get {
                return ResourceManager.GetString("Replay_lookup_6370d52", resourceCulture);
            }
        }

        public static string Replay_lookup_awaiting_IB_identity_18688a9 {
            get {
                return ResourceManager.GetString("Replay_lookup_awaiting_IB_identity_18688a9", resourceCulture);
            }
        }

        public static string Replay_Lookup_cancelled_Previously_kept_row_choices__d252c2f {
            get {
                return ResourceManager.GetString("Replay_Lookup_cancelled_Previously_kept_row_choices__d252c2f", resourceCulture);
            }
        }

        public static string Replay_Losing_exit_sound_file_6a34a83 {
            get {
                return ResourceManager.GetString("Replay_Losing_exit_sound_file_6a34a83", resourceCulture);
            }
        }

        public static string Replay_Low_a124947 {
            get {
                return ResourceManager.GetString("Replay_Low_a124947", resourceCulture);
            }
        }

        public static string Replay_Lowest_observed_price_in_the_recording_partia_1e4a5e7 {
            get {
                return ResourceManager.GetString("Replay_Lowest_observed_price_in_the_recording_partia_1e4a5e7", resourceCulture);
            }
        }

        public static string Replay_Lun_a42c066 {
            get {
                return ResourceManager.GetString("Replay_Lun_a42c066", resourceCulture);
            }
        }

        public static string Replay_Main_desk_3735abc {
            get {
                return ResourceManager.GetString("Replay_Main_desk_3735abc", resourceCulture);
            }
        }

        public static string Replay_Main_Markets_Trading_and_WeekView_used_screen_88164ce {
            get {
                return ResourceManager.GetString("Replay_Main_Markets_Trading_and_WeekView_used_screen_88164ce", resourceCulture);
            }
        }

        public static string Replay_Map_the_source_screen_origin_to_a_target_scre_d4651bd {
            get {
                return ResourceManager.GetString("Replay_Map_the_source_screen_origin_to_a_target_scre_d4651bd", resourceCulture);
            }
        }

        public static string Replay_Mapped_rows_show_captured_and_proposed_values_96c718f {
            get {
                return ResourceManager.GetString("Replay_Mapped_rows_show_captured_and_proposed_values_96c718f", resourceCulture);
            }
        }

        public static string Replay_Mar_c4ba082 {
            get {
                return ResourceManager.GetString("Replay_Mar_c4ba082", resourceCulture);
            }
        }

        public static string Replay_Market_alert_sound_file_92589f5 {
            get {
                return ResourceManager.GetString("Replay_Market_alert_sound_file_92589f5", resourceCulture);
            }
        }

        public static string Replay_Market_alert_sounds_4629358 {
            get {
                return ResourceManager.GetString("Replay_Market_alert_sounds_4629358", resourceCulture);
            }
        }

        public static string Replay_Market_bell_46d7984 {
            get {
                return ResourceManager.GetString("Replay_Market_bell_46d7984", resourceCulture);
            }
        }

        public static string Replay_Market_bell_sound_file_5dc27e0 {
            get {
                return ResourceManager.GetString("Replay_Market_bell_sound_file_5dc27e0", resourceCulture);
            }
        }

        public static string Replay_Market_boundaries_require_the_contract_s_regu_ca731da {
            get {
                return ResourceManager.GetString("Replay_Market_boundaries_require_the_contract_s_regu_ca731da", resourceCulture);
            }
        }

        public static string Replay_Market_candidate_0_admitted_1_ed1da60 {
            get {
                return ResourceManager.GetString("Replay_Market_candidate_0_admitted_1_ed1da60", resourceCulture);
            }
        }

        public static string Replay_Market_close_4487ecc {
            get {
                return ResourceManager.GetString("Replay_Market_close_4487ecc", resourceCulture);
            }
        }

        public static string Replay_market_eligible_candidates_3268b59 {
            get {
                return ResourceManager.GetString("Replay_market_eligible_candidates_3268b59", resourceCulture);
            }
        }

        public static string Replay_Market_event_sound_file_e147dd9 {
            get {
                return ResourceManager.GetString("Replay_Market_event_sound_file_e147dd9", resourceCulture);
            }
        }

        public static string Replay_Market_event_sounds_3db3666 {
            get {
                return ResourceManager.GetString("Replay_Market_event_sounds_3db3666", resourceCulture);
            }
        }

        public static string Replay_market_excluded_stocks_db9fb18 {
            get {
                return ResourceManager.GetString("Replay_market_excluded_stocks_db9fb18", resourceCulture);
            }
        }

        public static string Replay_Market_open_dbb831f {
            get {
                return ResourceManager.GetString("Replay_Market_open_dbb831f", resourceCulture);
            }
        }

        public static string Replay_Market_session_e9f5118 {
            get {
                return ResourceManager.GetString("Replay_Market_session_e9f5118", resourceCulture);
            }
        }

        public static string Replay_Market_source_EUR_future_5040e25 {
            get {
                return ResourceManager.GetString("Replay_Market_source_EUR_future_5040e25", resourceCulture);
            }
        }

        public static string Replay_Market_study_entries_fill_on_a_subsequent_fre_5e27c77 {
            get {
                return ResourceManager.GetString("Replay_Market_study_entries_fill_on_a_subsequent_fre_5e27c77", resourceCulture);
            }
        }

        public static string Replay_Markets_c3c49d3 {
            get {
                return ResourceManager.GetString("Replay_Markets_c3c49d3", resourceCulture);
            }
        }

        public static string Replay_Master_volume_a444d63 {
            get {
                return ResourceManager.GetString("Replay_Master_volume_a444d63", resourceCulture);
            }
        }
    }
}
