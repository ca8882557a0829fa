namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Replay_Library_Difference_exceeds_decimal_range_7847da1 {
            get {
                return ResourceManager.GetString("Replay_Library_Difference_exceeds_decimal_range_7847da1", resourceCulture);
            }
        }
        
        public static string Replay_Library_Documented_equivalent_absent_fields_keep_the__9ce23f8 {
            get {
                return ResourceManager.GetString("Replay_Library_Documented_equivalent_absent_fields_keep_the__9ce23f8", resourceCulture);
            }
        }
        
        public static string Replay_Library_Duplicate_or_invalid_source_row_prevents_this_65664f8 {
            get {
                return ResourceManager.GetString("Replay_Library_Duplicate_or_invalid_source_row_prevents_this_65664f8", resourceCulture);
            }
        }
        
        public static string Replay_Library_Duplicate_oversized_or_invalid_legacy_field_a9c2a80 {
            get {
                return ResourceManager.GetString("Replay_Library_Duplicate_oversized_or_invalid_legacy_field_a9c2a80", resourceCulture);
            }
        }
        
        public static string Replay_Library_Duplicate_parameter_name_8826ff4 {
            get {
                return ResourceManager.GetString("Replay_Library_Duplicate_parameter_name_8826ff4", resourceCulture);
            }
        }
        
        public static string Replay_Library_Ecriture_atomique_de_l_instrument_3393f45 {
            get {
                return ResourceManager.GetString("Replay_Library_Ecriture_atomique_de_l_instrument_3393f45", resourceCulture);
            }
        }
        
        public static string Replay_Library_En_attente_denvoi_6ef85a3 {
            get {
                return ResourceManager.GetString("Replay_Library_En_attente_denvoi_6ef85a3", resourceCulture);
            }
        }
        
        public static string Replay_Library_En_attente_denvoi_6ef85a3_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_En_attente_denvoi_6ef85a3_Evidence", resourceCulture);
            }
        }
        
        public static string Replay_Library_En_tete_du_telechargement_invalide_4ae91dc {
            get {
                return ResourceManager.GetString("Replay_Library_En_tete_du_telechargement_invalide_4ae91dc", resourceCulture);
            }
        }
        
        public static string Replay_Library_Entry_date_72f923e {
            get {
                return ResourceManager.GetString("Replay_Library_Entry_date_72f923e", resourceCulture);
            }
        }
        
        public static string Replay_Library_Entry_lies_outside_the_expected_root_8a4a8e8 {
            get {
                return ResourceManager.GetString("Replay_Library_Entry_lies_outside_the_expected_root_8a4a8e8", resourceCulture);
            }
        }
        
        public static string Replay_Library_Evenement_illisible_aa1da1a {
            get {
                return ResourceManager.GetString("Replay_Library_Evenement_illisible_aa1da1a", resourceCulture);
            }
        }
        
        public static string Replay_Library_Evenement_incomplet_698b06f {
            get {
                return ResourceManager.GetString("Replay_Library_Evenement_incomplet_698b06f", resourceCulture);
            }
        }
        
        public static string Replay_Library_exceeds_decimal_capacity_total_unknown_source_8f3f0e9 {
            get {
                return ResourceManager.GetString("Replay_Library_exceeds_decimal_capacity_total_unknown_source_8f3f0e9", resourceCulture);
            }
        }
        
        public static string Replay_Library_exceeds_decimal_capacity_total_unknown_source_8f3f0e9_Field {
            get {
                return ResourceManager.GetString("Replay_Library_exceeds_decimal_capacity_total_unknown_source_8f3f0e9_Field", resourceCulture);
            }
        }
        
        public static string Replay_Library_Execution_started_outcome_pending_cdbfc2a {
            get {
                return ResourceManager.GetString("Replay_Library_Execution_started_outcome_pending_cdbfc2a", resourceCulture);
            }
        }
        
        public static string Replay_Library_Exit_calendar_date_precedes_entry_no_clock_co_25af096 {
            get {
                return ResourceManager.GetString("Replay_Library_Exit_calendar_date_precedes_entry_no_clock_co_25af096", resourceCulture);
            }
        }
        
        public static string Replay_Library_Expected_a_positive_decimal_without_grouping__8ea9963 {
            get {
                return ResourceManager.GetString("Replay_Library_Expected_a_positive_decimal_without_grouping__8ea9963", resourceCulture);
            }
        }
        
        public static string Replay_Library_Expected_a_signed_WinForms_integer_coordinate_c72fb4e {
            get {
                return ResourceManager.GetString("Replay_Library_Expected_a_signed_WinForms_integer_coordinate_c72fb4e", resourceCulture);
            }
        }
        
        public static string Replay_Library_Expected_a_signed_WinForms_integer_coordinate_cf95447 {
            get {
                return ResourceManager.GetString("Replay_Library_Expected_a_signed_WinForms_integer_coordinate_cf95447", resourceCulture);
            }
        }
        
        public static string Replay_Library_Expected_an_integer_from_0_to_1_16949ef {
            get {
                return ResourceManager.GetString("Replay_Library_Expected_an_integer_from_0_to_1_16949ef", resourceCulture);
            }
        }
        
        public static string Replay_Library_Expected_true_or_false_0352baf {
            get {
                return ResourceManager.GetString("Replay_Library_Expected_true_or_false_0352baf", resourceCulture);
            }
        }
        
        public static string Replay_Library_Expected_two_signed_WinForms_integer_coordina_b3d3368 {
            get {
                return ResourceManager.GetString("Replay_Library_Expected_two_signed_WinForms_integer_coordina_b3d3368", resourceCulture);
            }
        }
        
        public static string Replay_Library_Explicit_radio_selection_delta_speech_uses_tw_56e4dbf {
            get {
                return ResourceManager.GetString("Replay_Library_Explicit_radio_selection_delta_speech_uses_tw_56e4dbf", resourceCulture);
            }
        }
        
        public static string Replay_Library_Export_trop_volumineux_07b10ff {
            get {
                return ResourceManager.GetString("Replay_Library_Export_trop_volumineux_07b10ff", resourceCulture);
            }
        }
        
        public static string Replay_Library_Fichier_actif_ou_modifie_depuis_moins_de_10_m_296e623 {
            get {
                return ResourceManager.GetString("Replay_Library_Fichier_actif_ou_modifie_depuis_moins_de_10_m_296e623", resourceCulture);
            }
        }
        
        public static string Replay_Library_File_changed_during_retention_remaining_files_ada6483 {
            get {
                return ResourceManager.GetString("Replay_Library_File_changed_during_retention_remaining_files_ada6483", resourceCulture);
            }
        }
        
        public static string Replay_Library_File_changed_during_retention_remaining_files_ada6483_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_File_changed_during_retention_remaining_files_ada6483_Evidence", resourceCulture);
            }
        }
        
        public static string Replay_Library_Files_outside_the_known_workstation_stores_ex_921f884 {
            get {
                return ResourceManager.GetString("Replay_Library_Files_outside_the_known_workstation_stores_ex_921f884", resourceCulture);
            }
        }
        
        public static string Replay_Library_finite_decimal_value_required_96d87f1 {
            get {
                return ResourceManager.GetString("Replay_Library_finite_decimal_value_required_96d87f1", resourceCulture);
            }
        }
        
        public static string Replay_Library_finite_decimal_value_required_96d87f1_Field {
            get {
                return ResourceManager.GetString("Replay_Library_finite_decimal_value_required_96d87f1_Field", resourceCulture);
            }
        }
        
        public static string Replay_Library_First_entry_date_must_not_follow_the_last_ent_e5248a8 {
            get {
                return ResourceManager.GetString("Replay_Library_First_entry_date_must_not_follow_the_last_ent_e5248a8", resourceCulture);
            }
        }
        
        public static string Replay_Library_Future_capture_time_retained_b8429fc {
            get {
                return ResourceManager.GetString("Replay_Library_Future_capture_time_retained_b8429fc", resourceCulture);
            }
        }
        
        public static string Replay_Library_Future_Trend_Following_f22b7c1 {
            get {
                return ResourceManager.GetString("Replay_Library_Future_Trend_Following_f22b7c1", resourceCulture);
            }
        }
        
        public static string Replay_Library_generated_parameter_names_exceed_the_legacy_l_0548ce0 {
            get {
                return ResourceManager.GetString("Replay_Library_generated_parameter_names_exceed_the_legacy_l_0548ce0", resourceCulture);
            }
        }
        
        public static string Replay_Library_generated_parameter_names_exceed_the_legacy_l_0548ce0_Field {
            get {
                return ResourceManager.GetString("Replay_Library_generated_parameter_names_exceed_the_legacy_l_0548ce0_Field", resourceCulture);
            }
        }
        
        public static string Replay_Library_Gross_minus_commission_exceeds_decimal_capaci_0efae8f {
            get {
                return ResourceManager.GetString("Replay_Library_Gross_minus_commission_exceeds_decimal_capaci_0efae8f", resourceCulture);
            }
        }
        
        public static string Replay_Library_Historical_account_values_The_source_format_h_9fecde9 {
            get {
                return ResourceManager.GetString("Replay_Library_Historical_account_values_The_source_format_h_9fecde9", resourceCulture);
            }
        }
        
        public static string Replay_Library_Historical_completed_trades_Exported_times_us_56725c6 {
            get {
                return ResourceManager.GetString("Replay_Library_Historical_completed_trades_Exported_times_us_56725c6", resourceCulture);
            }
        }
        
        public static string Replay_Library_holding_minutes_1adb8b0 {
            get {
                return ResourceManager.GetString("Replay_Library_holding_minutes_1adb8b0", resourceCulture);
            }
        }
        
        public static string Replay_Library_IB_0_HH_mm_ss_1_HH_mm_ss_UTC_2_N0_bars_receiv_6b85961 {
            get {
                return ResourceManager.GetString("Replay_Library_IB_0_HH_mm_ss_1_HH_mm_ss_UTC_2_N0_bars_receiv_6b85961", resourceCulture);
            }
        }
        
        public static string Replay_Library_IB_request_limit_resumes_at_0_HH_mm_ss_UTC_dfaa522 {
            get {
                return ResourceManager.GetString("Replay_Library_IB_request_limit_resumes_at_0_HH_mm_ss_UTC_dfaa522", resourceCulture);
            }
        }
        
        public static string Replay_Library_id_trade_expected_an_unambiguous_source_accou_6b6f650 {
            get {
                return ResourceManager.GetString("Replay_Library_id_trade_expected_an_unambiguous_source_accou_6b6f650", resourceCulture);
            }
        }
        
        public static string Replay_Library_Identical_duplicate_grouped_all_original_row__8a1bc90 {
            get {
                return ResourceManager.GetString("Replay_Library_Identical_duplicate_grouped_all_original_row__8a1bc90", resourceCulture);
            }
        }
        
        public static string Replay_Library_Identical_duplicate_grouped_original_row_numb_c2fc185 {
            get {
                return ResourceManager.GetString("Replay_Library_Identical_duplicate_grouped_original_row_numb_c2fc185", resourceCulture);
            }
        }
        
        public static string Replay_Library_Identical_duplicate_grouped_with_all_source_r_337c467 {
            get {
                return ResourceManager.GetString("Replay_Library_Identical_duplicate_grouped_with_all_source_r_337c467", resourceCulture);
            }
        }
        
        public static string Replay_Library_Identite_absente_43139b6 {
            get {
                return ResourceManager.GetString("Replay_Library_Identite_absente_43139b6", resourceCulture);
            }
        }
        
        public static string Replay_Library_Import_profiles_into_an_installation_outside__9890848 {
            get {
                return ResourceManager.GetString("Replay_Library_Import_profiles_into_an_installation_outside__9890848", resourceCulture);
            }
        }
        
        public static string Replay_Library_In_memory_data_and_writes_committed_after_eac_ad5d73a {
            get {
                return ResourceManager.GetString("Replay_Library_In_memory_data_and_writes_committed_after_eac_ad5d73a", resourceCulture);
            }
        }
        
        public static string Replay_Library_Incomplete_legacy_XML_document_23f0174 {
            get {
                return ResourceManager.GetString("Replay_Library_Incomplete_legacy_XML_document_23f0174", resourceCulture);
            }
        }
        
        public static string Replay_Library_Incomplete_OHLC_absent_or_zero_prices_remain__7727eaa {
            get {
                return ResourceManager.GetString("Replay_Library_Incomplete_OHLC_absent_or_zero_prices_remain__7727eaa", resourceCulture);
            }
        }
        
        public static string Replay_Library_Incomplete_or_invalid_legacy_GZip_checksum_7ac15ff {
            get {
                return ResourceManager.GetString("Replay_Library_Incomplete_or_invalid_legacy_GZip_checksum_7ac15ff", resourceCulture);
            }
        }
        
        public static string Replay_Library_Inconsistent_OHLC_range_no_session_is_inferre_44c8edd {
            get {
                return ResourceManager.GetString("Replay_Library_Inconsistent_OHLC_range_no_session_is_inferre_44c8edd", resourceCulture);
            }
        }
        
        public static string Replay_Library_Independent_journals_merge_by_availability_ti_85ace07 {
            get {
                return ResourceManager.GetString("Replay_Library_Independent_journals_merge_by_availability_ti_85ace07", resourceCulture);
            }
        }
        
        public static string Replay_Library_Instrument_ajoute_couverture_des_barres_a_ver_926768b {
            get {
                return ResourceManager.GetString("Replay_Library_Instrument_ajoute_couverture_des_barres_a_ver_926768b", resourceCulture);
            }
        }
        
        public static string Replay_Library_instrument_parameters_omitted_because_multipl_90cb848 {
            get {
                return ResourceManager.GetString("Replay_Library_instrument_parameters_omitted_because_multipl_90cb848", resourceCulture);
            }
        }
        
        public static string Replay_Library_instrument_parameters_omitted_because_multipl_90cb848_Field {
            get {
                return ResourceManager.GetString("Replay_Library_instrument_parameters_omitted_because_multipl_90cb848_Field", resourceCulture);
            }
        }
        
        public static string Replay_Library_Interrupted_retention_select_it_to_inspect_re_0ce8e66 {
            get {
                return ResourceManager.GetString("Replay_Library_Interrupted_retention_select_it_to_inspect_re_0ce8e66", resourceCulture);
            }
        }
        
        public static string Replay_Library_Interrupted_Review_the_resulting_state_before_fa6792a {
            get {
                return ResourceManager.GetString("Replay_Library_Interrupted_Review_the_resulting_state_before_fa6792a", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_bars_0_N0_1d1743b {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_bars_0_N0_1d1743b", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_completion_receipt_da4cbcd {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_completion_receipt_da4cbcd", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_date_expected_yyyyMMdd_9caaf31 {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_date_expected_yyyyMMdd_9caaf31", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_file_list_in_retention_receipt_f747d4a {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_file_list_in_retention_receipt_f747d4a", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_history_search_date_range_or_filter_e0f1e42 {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_history_search_date_range_or_filter_e0f1e42", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_legacy_copy_identity_090785d {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_legacy_copy_identity_090785d", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_legacy_receipt_fb1e82e {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_legacy_receipt_fb1e82e", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_nil_attribute_98cde5c {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_nil_attribute_98cde5c", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_numeric_legacy_field_8cb4471 {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_numeric_legacy_field_8cb4471", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_numeric_legacy_field_8cb4471_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_numeric_legacy_field_8cb4471_Evidence", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_or_duplicate_audio_reference_a5b8ffb {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_or_duplicate_audio_reference_a5b8ffb", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_or_duplicate_missing_audio_reference_6868995 {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_or_duplicate_missing_audio_reference_6868995", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_recording_boundary_6b07681 {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_recording_boundary_6b07681", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_recovery_completion_7bc9006 {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_recovery_completion_7bc9006", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_relative_bundle_path_52f5258 {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_relative_bundle_path_52f5258", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_restore_request_d195499 {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_restore_request_d195499", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_schedule_settings_for_0_96725fd {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_schedule_settings_for_0_96725fd", resourceCulture);
            }
        }
        
        public static string Replay_Library_Invalid_workstation_file_metadata_cba8f54 {
            get {
                return ResourceManager.GetString("Replay_Library_Invalid_workstation_file_metadata_cba8f54", resourceCulture);
            }
        }
        
        public static string Replay_Library_Inventaire_cloud_illisible_7b9b5ad {
            get {
                return ResourceManager.GetString("Replay_Library_Inventaire_cloud_illisible_7b9b5ad", resourceCulture);
            }
        }
        
        public static string Replay_Library_Journal_non_verifiable_d6bb3f6 {
            get {
                return ResourceManager.GetString("Replay_Library_Journal_non_verifiable_d6bb3f6", resourceCulture);
            }
        }
        
        public static string Replay_Library_Journal_non_verifiable_d6bb3f6_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Journal_non_verifiable_d6bb3f6_Evidence", resourceCulture);
            }
        }
        
        public static string Replay_Library_Journee_incomplete_Actualiser_linventaire_et__6ecac84 {
            get {
                return ResourceManager.GetString("Replay_Library_Journee_incomplete_Actualiser_linventaire_et__6ecac84", resourceCulture);
            }
        }
        
        public static string Replay_Library_Keep_at_least_one_newest_backup_age_must_be_1_06b4ff5 {
            get {
                return ResourceManager.GetString("Replay_Library_Keep_at_least_one_newest_backup_age_must_be_1_06b4ff5", resourceCulture);
            }
        }
        
        public static string Replay_Library_Kept_in_source_333011a {
            get {
                return ResourceManager.GetString("Replay_Library_Kept_in_source_333011a", resourceCulture);
            }
        }
        
        public static string Replay_Library_La_selection_a_change_ou_contient_un_fichier__797edc0 {
            get {
                return ResourceManager.GetString("Replay_Library_La_selection_a_change_ou_contient_un_fichier__797edc0", resourceCulture);
            }
        }
        
        public static string Replay_Library_La_selection_a_change_ou_contient_un_fichier__797edc0_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_La_selection_a_change_ou_contient_un_fichier__797edc0_Evidence", resourceCulture);
            }
        }
        
        public static string Replay_Library_Last_incomplete_recovery_0_182224f {
            get {
                return ResourceManager.GetString("Replay_Library_Last_incomplete_recovery_0_182224f", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_32000_placeholder_coordinate_Captured__81d9127 {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_32000_placeholder_coordinate_Captured__81d9127", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_auto_hide_forces_the_recorded_visibili_e7d859e {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_auto_hide_forces_the_recorded_visibili_e7d859e", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_child_coordinates_start_at_the_MDI_are_938f1d0 {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_child_coordinates_start_at_the_MDI_are_938f1d0", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_copy_contains_missing_or_unexpected_fi_a96cde8 {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_copy_contains_missing_or_unexpected_fi_a96cde8", resourceCulture);
            }
        }
        
        public static string Replay_Library_legacy_delta_speech_uses_two_fractional_digit_00de3c8 {
            get {
                return ResourceManager.GetString("Replay_Library_legacy_delta_speech_uses_two_fractional_digit_00de3c8", resourceCulture);
            }
        }
        
        public static string Replay_Library_legacy_delta_speech_uses_two_fractional_digit_00de3c8_Field {
            get {
                return ResourceManager.GetString("Replay_Library_legacy_delta_speech_uses_two_fractional_digit_00de3c8_Field", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_library_already_contains_10_000_copies_8c7eebe {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_library_already_contains_10_000_copies_8c7eebe", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_library_exceeds_10_000_copies_9759c21 {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_library_exceeds_10_000_copies_9759c21", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_library_members_cannot_use_linked_path_47add60 {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_library_members_cannot_use_linked_path_47add60", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_mail_setting_retained_in_source_not_co_deb53eb {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_mail_setting_retained_in_source_not_co_deb53eb", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_MDI_child_5d88462 {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_MDI_child_5d88462", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_screen_window_ad8231b {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_screen_window_ad8231b", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_source_copies_differ_from_the_workstat_a44a4e3 {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_source_copies_differ_from_the_workstat_a44a4e3", resourceCulture);
            }
        }
        
        public static string Replay_Library_Legacy_truncation_applies_only_to_last_price__971a915 {
            get {
                return ResourceManager.GetString("Replay_Library_Legacy_truncation_applies_only_to_last_price__971a915", resourceCulture);
            }
        }
        
        public static string Replay_Library_Les_donnees_cloud_ont_change_pendant_le_telec_e53eb58 {
            get {
                return ResourceManager.GetString("Replay_Library_Les_donnees_cloud_ont_change_pendant_le_telec_e53eb58", resourceCulture);
            }
        }
        
        public static string Replay_Library_Lien_symbolique_dans_le_fichier_ou_ses_auxili_b5bf35a {
            get {
                return ResourceManager.GetString("Replay_Library_Lien_symbolique_dans_le_fichier_ou_ses_auxili_b5bf35a", resourceCulture);
            }
        }
        
        public static string Replay_Library_Lien_symbolique_dans_le_journal_ou_ses_auxili_bd0e41e {
            get {
                return ResourceManager.GetString("Replay_Library_Lien_symbolique_dans_le_journal_ou_ses_auxili_bd0e41e", resourceCulture);
            }
        }
        
        public static string Replay_Library_Linked_entries_are_not_allowed_inside_worksta_67091e9 {
            get {
                return ResourceManager.GetString("Replay_Library_Linked_entries_are_not_allowed_inside_worksta_67091e9", resourceCulture);
            }
        }
        
        public static string Replay_Library_Linked_entries_are_not_allowed_inside_worksta_8f96ae0 {
            get {
                return ResourceManager.GetString("Replay_Library_Linked_entries_are_not_allowed_inside_worksta_8f96ae0", resourceCulture);
            }
        }
        
        public static string Replay_Library_Linked_entries_are_not_allowed_inside_worksta_8f96ae0_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Linked_entries_are_not_allowed_inside_worksta_8f96ae0_Evidence", resourceCulture);
            }
        }
        
        public static string Replay_Library_Linked_entry_excluded_95b989c {
            get {
                return ResourceManager.GetString("Replay_Library_Linked_entry_excluded_95b989c", resourceCulture);
            }
        }
        
        public static string Replay_Library_Linked_paths_are_excluded_from_retention_6b8e0eb {
            get {
                return ResourceManager.GetString("Replay_Library_Linked_paths_are_excluded_from_retention_6b8e0eb", resourceCulture);
            }
        }
        
        public static string Replay_Library_Linked_paths_are_excluded_from_retention_6b8e0eb_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Linked_paths_are_excluded_from_retention_6b8e0eb_Evidence", resourceCulture);
            }
        }
        
        public static string Replay_Library_Local_check_complete_0_N0_bars_gaps_waiting_f_abb1344 {
            get {
                return ResourceManager.GetString("Replay_Library_Local_check_complete_0_N0_bars_gaps_waiting_f_abb1344", resourceCulture);
            }
        }
        
        public static string Replay_Library_Main_desk_3735abc {
            get {
                return ResourceManager.GetString("Replay_Library_Main_desk_3735abc", resourceCulture);
            }
        }
        
        public static string Replay_Library_Manual_execution_started_10f6dde {
            get {
                return ResourceManager.GetString("Replay_Library_Manual_execution_started_10f6dde", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_files_are_not_a_prefix_of_the_recorde_ddedbce {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_files_are_not_a_prefix_of_the_recorde_ddedbce", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_history_payload_5b457b1 {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_history_payload_5b457b1", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_legacy_receipt_3c380e7 {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_legacy_receipt_3c380e7", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_or_invalid_session_backup_0bb637b {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_or_invalid_session_backup_0bb637b", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_recording_identity_0f50163 {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_recording_identity_0f50163", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_retention_receipt_e7ac859 {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_retention_receipt_e7ac859", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_source_account_label_604ae12 {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_source_account_label_604ae12", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_source_instrument_label_stock_073c8e2 {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_source_instrument_label_stock_073c8e2", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_staged_manifest_ba33563 {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_staged_manifest_ba33563", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_trading_event_ecf87ef {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_trading_event_ecf87ef", resourceCulture);
            }
        }
        
        public static string Replay_Library_Missing_workstation_manifest_1bec183 {
            get {
                return ResourceManager.GetString("Replay_Library_Missing_workstation_manifest_1bec183", resourceCulture);
            }
        }
        
        public static string Replay_Library_Mixed_decimal_separators_are_ambiguous_fc264af {
            get {
                return ResourceManager.GetString("Replay_Library_Mixed_decimal_separators_are_ambiguous_fc264af", resourceCulture);
            }
        }
        
        public static string Replay_Library_More_than_10_000_entries_Choose_a_smaller_bac_5513a5a {
            get {
                return ResourceManager.GetString("Replay_Library_More_than_10_000_entries_Choose_a_smaller_bac_5513a5a", resourceCulture);
            }
        }
        
        public static string Replay_Library_Multiple_legacy_aliases_target_the_same_quote_0608a48 {
            get {
                return ResourceManager.GetString("Replay_Library_Multiple_legacy_aliases_target_the_same_quote_0608a48", resourceCulture);
            }
        }
        
        public static string Replay_Library_Newest_verified_backups_including_timestamp_t_619608c {
            get {
                return ResourceManager.GetString("Replay_Library_Newest_verified_backups_including_timestamp_t_619608c", resourceCulture);
            }
        }
        
        public static string Replay_Library_Next_quote_same_currency_run_configuration_6c50cda {
            get {
                return ResourceManager.GetString("Replay_Library_Next_quote_same_currency_run_configuration_6c50cda", resourceCulture);
            }
        }
        
        public static string Replay_Library_No_benchmark_selected_53af01d {
            get {
                return ResourceManager.GetString("Replay_Library_No_benchmark_selected_53af01d", resourceCulture);
            }
        }
        
        public static string Replay_Library_No_captured_canvas_placement_for_this_card_Sa_44d8614 {
            get {
                return ResourceManager.GetString("Replay_Library_No_captured_canvas_placement_for_this_card_Sa_44d8614", resourceCulture);
            }
        }
        
        public static string Replay_Library_No_captured_placement_or_stacking_for_this_ca_abdc77d {
            get {
                return ResourceManager.GetString("Replay_Library_No_captured_placement_or_stacking_for_this_ca_abdc77d", resourceCulture);
            }
        }
        
        public static string Replay_Library_no_captured_preferences_no_default_values_inv_afeeb84 {
            get {
                return ResourceManager.GetString("Replay_Library_no_captured_preferences_no_default_values_inv_afeeb84", resourceCulture);
            }
        }
        
        public static string Replay_Library_no_captured_preferences_no_default_values_inv_afeeb84_Field {
            get {
                return ResourceManager.GetString("Replay_Library_no_captured_preferences_no_default_values_inv_afeeb84_Field", resourceCulture);
            }
        }
        
        public static string Replay_Library_No_completed_trading_interval_in_the_IB_sched_ff46f9f {
            get {
                return ResourceManager.GetString("Replay_Library_No_completed_trading_interval_in_the_IB_sched_ff46f9f", resourceCulture);
            }
        }
    }
}
