namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Replay_Fresh_orders_and_portfolio_were_not_completed_be1c312 {
            get {
                return ResourceManager.GetString("Replay_Fresh_orders_and_portfolio_were_not_completed_be1c312", resourceCulture);
            }
        }
        
        public static string Replay_Fri_bbd6e32 {
            get {
                return ResourceManager.GetString("Replay_Fri_bbd6e32", resourceCulture);
            }
        }
        
        public static string Replay_From_0_b5d1a2f {
            get {
                return ResourceManager.GetString("Replay_From_0_b5d1a2f", resourceCulture);
            }
        }
        
        public static string Replay_From_UTC_c973b79 {
            get {
                return ResourceManager.GetString("Replay_From_UTC_c973b79", resourceCulture);
            }
        }
        
        public static string Replay_From_UTC_date_included_815ecdc {
            get {
                return ResourceManager.GetString("Replay_From_UTC_date_included_815ecdc", resourceCulture);
            }
        }
        
        public static string Replay_FTF_AutoTrade_a808e21 {
            get {
                return ResourceManager.GetString("Replay_FTF_AutoTrade_a808e21", resourceCulture);
            }
        }
        
        public static string Replay_FTF_AutoTrade_shared_portfolio_406f2e0 {
            get {
                return ResourceManager.GetString("Replay_FTF_AutoTrade_shared_portfolio_406f2e0", resourceCulture);
            }
        }
        
        public static string Replay_Future_Trend_Following_f22b7c1 {
            get {
                return ResourceManager.GetString("Replay_Future_Trend_Following_f22b7c1", resourceCulture);
            }
        }
        
        public static string Replay_Future_Trend_Following_first_a878dab {
            get {
                return ResourceManager.GetString("Replay_Future_Trend_Following_first_a878dab", resourceCulture);
            }
        }
        
        public static string Replay_FX_0_rate_1_N6_quote_2_yyyy_MM_dd_HH_mm_ss_UT_b541f3b {
            get {
                return ResourceManager.GetString("Replay_FX_0_rate_1_N6_quote_2_yyyy_MM_dd_HH_mm_ss_UT_b541f3b", resourceCulture);
            }
        }
        
        public static string Replay_Gerer_votre_espace_601e71a {
            get {
                return ResourceManager.GetString("Replay_Gerer_votre_espace_601e71a", resourceCulture);
            }
        }
        
        public static string Replay_Global_by_source_currency_7865d1e {
            get {
                return ResourceManager.GetString("Replay_Global_by_source_currency_7865d1e", resourceCulture);
            }
        }
        
        public static string Replay_Go_to_position_9dc071b {
            get {
                return ResourceManager.GetString("Replay_Go_to_position_9dc071b", resourceCulture);
            }
        }
        
        public static string Replay_Gross_0_commission_1_2_trades_3_net_unknown_4_c16b00d {
            get {
                return ResourceManager.GetString("Replay_Gross_0_commission_1_2_trades_3_net_unknown_4_c16b00d", resourceCulture);
            }
        }
        
        public static string Replay_Gross_9580a61 {
            get {
                return ResourceManager.GetString("Replay_Gross_9580a61", resourceCulture);
            }
        }
        
        public static string Replay_Gross_exposure_cap_0_none_55d488d {
            get {
                return ResourceManager.GetString("Replay_Gross_exposure_cap_0_none_55d488d", resourceCulture);
            }
        }
        
        public static string Replay_Groups_ae9629f {
            get {
                return ResourceManager.GetString("Replay_Groups_ae9629f", resourceCulture);
            }
        }
        
        public static string Replay_Heatmap_ee8162d {
            get {
                return ResourceManager.GetString("Replay_Heatmap_ee8162d", resourceCulture);
            }
        }
        
        public static string Replay_Hidden_dec7528 {
            get {
                return ResourceManager.GetString("Replay_Hidden_dec7528", resourceCulture);
            }
        }
        
        public static string Replay_High_b1a5954 {
            get {
                return ResourceManager.GetString("Replay_High_b1a5954", resourceCulture);
            }
        }
        
        public static string Replay_Highest_observed_price_in_the_recording_parti_03ea123 {
            get {
                return ResourceManager.GetString("Replay_Highest_observed_price_in_the_recording_parti_03ea123", resourceCulture);
            }
        }
        
        public static string Replay_historical_admission_8f1727d {
            get {
                return ResourceManager.GetString("Replay_historical_admission_8f1727d", resourceCulture);
            }
        }
        
        public static string Replay_Historical_analysis_unavailable_3fff489 {
            get {
                return ResourceManager.GetString("Replay_Historical_analysis_unavailable_3fff489", resourceCulture);
            }
        }
        
        public static string Replay_Historique_et_bougies_363ef10 {
            get {
                return ResourceManager.GetString("Replay_Historique_et_bougies_363ef10", resourceCulture);
            }
        }
        
        public static string Replay_Historique_et_graphiques_conserves_sur_ce_pos_5e0e4f9 {
            get {
                return ResourceManager.GetString("Replay_Historique_et_graphiques_conserves_sur_ce_pos_5e0e4f9", resourceCulture);
            }
        }
        
        public static string Replay_Historique_et_graphiques_dd23253 {
            get {
                return ResourceManager.GetString("Replay_Historique_et_graphiques_dd23253", resourceCulture);
            }
        }
        
        public static string Replay_Historique_et_graphiques_locaux_1b2b2f6 {
            get {
                return ResourceManager.GetString("Replay_Historique_et_graphiques_locaux_1b2b2f6", resourceCulture);
            }
        }
        
        public static string Replay_History_90ccd64 {
            get {
                return ResourceManager.GetString("Replay_History_90ccd64", resourceCulture);
            }
        }
        
        public static string Replay_History_cleanup_failed_9fb87c1 {
            get {
                return ResourceManager.GetString("Replay_History_cleanup_failed_9fb87c1", resourceCulture);
            }
        }
        
        public static string Replay_History_outcomes_1e3c2aa {
            get {
                return ResourceManager.GetString("Replay_History_outcomes_1e3c2aa", resourceCulture);
            }
        }
        
        public static string Replay_Holding_min_9124a0c {
            get {
                return ResourceManager.GetString("Replay_Holding_min_9124a0c", resourceCulture);
            }
        }
        
        public static string Replay_I_accept_permanently_deleting_these_remaining_72a0ee6 {
            get {
                return ResourceManager.GetString("Replay_I_accept_permanently_deleting_these_remaining_72a0ee6", resourceCulture);
            }
        }
        
        public static string Replay_I_acknowledge_linked_order_cancellations_temp_5ef1e05 {
            get {
                return ResourceManager.GetString("Replay_I_acknowledge_linked_order_cancellations_temp_5ef1e05", resourceCulture);
            }
        }
        
        public static string Replay_I_have_reviewed_the_captured_fields_and_the_i_3c7f9fe {
            get {
                return ResourceManager.GetString("Replay_I_have_reviewed_the_captured_fields_and_the_i_3c7f9fe", resourceCulture);
            }
        }
        
        public static string Replay_I_have_reviewed_these_positions_for_this_acti_c7ce7b5 {
            get {
                return ResourceManager.GetString("Replay_I_have_reviewed_these_positions_for_this_acti_c7ce7b5", resourceCulture);
            }
        }
        
        public static string Replay_I_have_reviewed_these_saved_positions_and_wan_88cf2eb {
            get {
                return ResourceManager.GetString("Replay_I_have_reviewed_these_saved_positions_and_wan_88cf2eb", resourceCulture);
            }
        }
        
        public static string Replay_I_have_reviewed_this_backup_and_want_to_add_i_47953e8 {
            get {
                return ResourceManager.GetString("Replay_I_have_reviewed_this_backup_and_want_to_add_i_47953e8", resourceCulture);
            }
        }
        
        public static string Replay_I_reviewed_the_destination_and_want_to_restor_272d414 {
            get {
                return ResourceManager.GetString("Replay_I_reviewed_the_destination_and_want_to_restor_272d414", resourceCulture);
            }
        }
        
        public static string Replay_I_reviewed_the_selected_copies_and_accept_per_9c15d28 {
            get {
                return ResourceManager.GetString("Replay_I_reviewed_the_selected_copies_and_accept_per_9c15d28", resourceCulture);
            }
        }
        
        public static string Replay_I_want_to_mark_this_reviewed_operation_as_res_8e7def7 {
            get {
                return ResourceManager.GetString("Replay_I_want_to_mark_this_reviewed_operation_as_res_8e7def7", resourceCulture);
            }
        }
        
        public static string Replay_I_want_to_replace_this_workstation_s_window_p_ef202be {
            get {
                return ResourceManager.GetString("Replay_I_want_to_replace_this_workstation_s_window_p_ef202be", resourceCulture);
            }
        }
        
        public static string Replay_IB_contract_0_0da0939 {
            get {
                return ResourceManager.GetString("Replay_IB_contract_0_0da0939", resourceCulture);
            }
        }
        
        public static string Replay_IB_contract_30e7d90 {
            get {
                return ResourceManager.GetString("Replay_IB_contract_30e7d90", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_0_1_5c27958 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_0_1_5c27958", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Archived_session_history_517be62 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Archived_session_history_517be62", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Backup_recovery_2d0c2f6 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Backup_recovery_2d0c2f6", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Backup_retention_3a6cb72 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Backup_retention_3a6cb72", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Choose_legacy_futures_be6138e {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Choose_legacy_futures_be6138e", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Clock_session_200535b {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Clock_session_200535b", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Cloud_Storage_0a67a2d {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Cloud_Storage_0a67a2d", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_envoie_automatiquement_les_donnees_ta_b2abc6c {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_envoie_automatiquement_les_donnees_ta_b2abc6c", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Export_current_data_10d8523 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Export_current_data_10d8523", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Interrupted_backup_retention_56caf2e {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Interrupted_backup_retention_56caf2e", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Legacy_import_export_db4cf30 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Legacy_import_export_db4cf30", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_ne_lit_plus_ces_fichiers_Leurs_donnee_d93b6e0 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_ne_lit_plus_ces_fichiers_Leurs_donnee_d93b6e0", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_recording_copy_manifest_eea3d44 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_recording_copy_manifest_eea3d44", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Recording_tools_9157c7a {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Recording_tools_9157c7a", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Records_6b1410a {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Records_6b1410a", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Replay_backtest_61e5c5c {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Replay_backtest_61e5c5c", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_replay_session_plan_8234499 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_replay_session_plan_8234499", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Review_legacy_parameters_a6915f2 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Review_legacy_parameters_a6915f2", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Review_legacy_screen_positions_f4c7520 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Review_legacy_screen_positions_f4c7520", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Review_legacy_Trade_positions_88f5f7d {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Review_legacy_Trade_positions_88f5f7d", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Review_legacy_window_positions_ba16a28 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Review_legacy_window_positions_ba16a28", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_SQLite_recording_803189d {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_SQLite_recording_803189d", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_Stockage_3cae7b0 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_Stockage_3cae7b0", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_v4_SQLite_recording_cba05b7 {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_v4_SQLite_recording_cba05b7", resourceCulture);
            }
        }
        
        public static string Replay_IB_Desk_workstation_backup_24c724c {
            get {
                return ResourceManager.GetString("Replay_IB_Desk_workstation_backup_24c724c", resourceCulture);
            }
        }
        
        public static string Replay_IB_identified_85654f3 {
            get {
                return ResourceManager.GetString("Replay_IB_identified_85654f3", resourceCulture);
            }
        }
        
        public static string Replay_Identical_configuration_and_signal_execution__2423e25 {
            get {
                return ResourceManager.GetString("Replay_Identical_configuration_and_signal_execution__2423e25", resourceCulture);
            }
        }
        
        public static string Replay_identical_d3f2311 {
            get {
                return ResourceManager.GetString("Replay_identical_d3f2311", resourceCulture);
            }
        }
        
        public static string Replay_Identical_duplicate_bars_were_found_in_this_r_e6e75c0 {
            get {
                return ResourceManager.GetString("Replay_Identical_duplicate_bars_were_found_in_this_r_e6e75c0", resourceCulture);
            }
        }
        
        public static string Replay_Identical_duplicates_retain_all_source_row_nu_7be2931 {
            get {
                return ResourceManager.GetString("Replay_Identical_duplicates_retain_all_source_row_nu_7be2931", resourceCulture);
            }
        }
        
        public static string Replay_identified_IB_contract_7cbf301 {
            get {
                return ResourceManager.GetString("Replay_identified_IB_contract_7cbf301", resourceCulture);
            }
        }
        
        public static string Replay_Ils_accelerent_le_chargement_de_lhistorique_A_86e1818 {
            get {
                return ResourceManager.GetString("Replay_Ils_accelerent_le_chargement_de_lhistorique_A_86e1818", resourceCulture);
            }
        }
        
        public static string Replay_Ils_aident_a_comprendre_les_erreurs_Les_ancie_978e383 {
            get {
                return ResourceManager.GetString("Replay_Ils_aident_a_comprendre_les_erreurs_Les_ancie_978e383", resourceCulture);
            }
        }
        
        public static string Replay_Import_a_checked_plan_to_identify_the_overnig_3f8e8c4 {
            get {
                return ResourceManager.GetString("Replay_Import_a_checked_plan_to_identify_the_overnig_3f8e8c4", resourceCulture);
            }
        }
        
        public static string Replay_Import_saved_strategy_settings_as_new_profile_9387273 {
            get {
                return ResourceManager.GetString("Replay_Import_saved_strategy_settings_as_new_profile_9387273", resourceCulture);
            }
        }
        
        public static string Replay_Import_session_plan_2ea1447 {
            get {
                return ResourceManager.GetString("Replay_Import_session_plan_2ea1447", resourceCulture);
            }
        }
        
        public static string Replay_Import_strategy_profiles_5b9218d {
            get {
                return ResourceManager.GetString("Replay_Import_strategy_profiles_5b9218d", resourceCulture);
            }
        }
        
        public static string Replay_Import_verified_copy_5975b6a {
            get {
                return ResourceManager.GetString("Replay_Import_verified_copy_5975b6a", resourceCulture);
            }
        }
        
        public static string Replay_Imported_0_existing_profiles_are_kept_Reload__1e92c70 {
            get {
                return ResourceManager.GetString("Replay_Imported_0_existing_profiles_are_kept_Reload__1e92c70", resourceCulture);
            }
        }
        
        public static string Replay_Imported_0_N0_1_rows_as_a_verified_source_cop_ceb76dd {
            get {
                return ResourceManager.GetString("Replay_Imported_0_N0_1_rows_as_a_verified_source_cop_ceb76dd", resourceCulture);
            }
        }
        
        public static string Replay_Imported_0_Reload_the_profile_list_in_Strateg_62e30bb {
            get {
                return ResourceManager.GetString("Replay_Imported_0_Reload_the_profile_list_in_Strateg_62e30bb", resourceCulture);
            }
        }
        
        public static string Replay_Imported_copies_2af1b85 {
            get {
                return ResourceManager.GetString("Replay_Imported_copies_2af1b85", resourceCulture);
            }
        }
        
        public static string Replay_Imported_from_a_verified_legacy_Contracts_cop_271bf4c {
            get {
                return ResourceManager.GetString("Replay_Imported_from_a_verified_legacy_Contracts_cop_271bf4c", resourceCulture);
            }
        }
        
        public static string Replay_Imported_legacy_source_file_d613063 {
            get {
                return ResourceManager.GetString("Replay_Imported_legacy_source_file_d613063", resourceCulture);
            }
        }
        
        public static string Replay_Importing_and_verifying_an_independent_source_33d5954 {
            get {
                return ResourceManager.GetString("Replay_Importing_and_verifying_an_independent_source_33d5954", resourceCulture);
            }
        }
        
        public static string Replay_Includes_instruments_their_preferences_the_ca_f4233e5 {
            get {
                return ResourceManager.GetString("Replay_Includes_instruments_their_preferences_the_ca_f4233e5", resourceCulture);
            }
        }
        
        public static string Replay_Includes_the_saved_plan_all_presets_every_rec_677c22a {
            get {
                return ResourceManager.GetString("Replay_Includes_the_saved_plan_all_presets_every_rec_677c22a", resourceCulture);
            }
        }
        
        public static string Replay_industry_activity_rows_94e4fbb {
            get {
                return ResourceManager.GetString("Replay_industry_activity_rows_94e4fbb", resourceCulture);
            }
        }
        
        public static string Replay_Initial_capital_cf9d65a {
            get {
                return ResourceManager.GetString("Replay_Initial_capital_cf9d65a", resourceCulture);
            }
        }
        
        public static string Replay_Initialize_a_recording_copy_before_showing_th_28c7881 {
            get {
                return ResourceManager.GetString("Replay_Initialize_a_recording_copy_before_showing_th_28c7881", resourceCulture);
            }
        }
        
        public static string Replay_Initialize_the_backtest_recording_before_show_2321cee {
            get {
                return ResourceManager.GetString("Replay_Initialize_the_backtest_recording_before_show_2321cee", resourceCulture);
            }
        }
        
        public static string Replay_Initialize_the_verified_backup_before_showing_16507f4 {
            get {
                return ResourceManager.GetString("Replay_Initialize_the_verified_backup_before_showing_16507f4", resourceCulture);
            }
        }
        
        public static string Replay_Inputs_changed_Review_the_proposed_positions__2c3e371 {
            get {
                return ResourceManager.GetString("Replay_Inputs_changed_Review_the_proposed_positions__2c3e371", resourceCulture);
            }
        }
        
        public static string Replay_Inscription_a_lenvoi_en_cours_77c2906 {
            get {
                return ResourceManager.GetString("Replay_Inscription_a_lenvoi_en_cours_77c2906", resourceCulture);
            }
        }
        
        public static string Replay_Inside_legacy_desk_634285a {
            get {
                return ResourceManager.GetString("Replay_Inside_legacy_desk_634285a", resourceCulture);
            }
        }
        
        public static string Replay_Inspect_again_354a7ba {
            get {
                return ResourceManager.GetString("Replay_Inspect_again_354a7ba", resourceCulture);
            }
        }
        
        public static string Replay_Inspect_last_interrupted_operation_a2fd8e5 {
            get {
                return ResourceManager.GetString("Replay_Inspect_last_interrupted_operation_a2fd8e5", resourceCulture);
            }
        }
        
        public static string Replay_Inspect_selected_interrupted_operation_1ea83f6 {
            get {
                return ResourceManager.GetString("Replay_Inspect_selected_interrupted_operation_1ea83f6", resourceCulture);
            }
        }
        
        public static string Replay_Inspect_the_interrupted_operation_46e2a9d {
            get {
                return ResourceManager.GetString("Replay_Inspect_the_interrupted_operation_46e2a9d", resourceCulture);
            }
        }
        
        public static string Replay_Inspect_the_parent_folder_again_after_reviewi_40ac275 {
            get {
                return ResourceManager.GetString("Replay_Inspect_the_parent_folder_again_after_reviewi_40ac275", resourceCulture);
            }
        }
        
        public static string Replay_Inspect_the_recorded_market_and_account_state_77cb468 {
            get {
                return ResourceManager.GetString("Replay_Inspect_the_recorded_market_and_account_state_77cb468", resourceCulture);
            }
        }
        
        public static string Replay_Inspect_the_remaining_files_before_choosing_a_c05156e {
            get {
                return ResourceManager.GetString("Replay_Inspect_the_remaining_files_before_choosing_a_c05156e", resourceCulture);
            }
        }
        
        public static string Replay_Inspect_the_remaining_state_before_another_ac_4155336 {
            get {
                return ResourceManager.GetString("Replay_Inspect_the_remaining_state_before_another_ac_4155336", resourceCulture);
            }
        }
        
        public static string Replay_Inspect_this_operation_again_3561c82 {
            get {
                return ResourceManager.GetString("Replay_Inspect_this_operation_again_3561c82", resourceCulture);
            }
        }
        
        public static string Replay_Inspecting_0_1b3ed35 {
            get {
                return ResourceManager.GetString("Replay_Inspecting_0_1b3ed35", resourceCulture);
            }
        }
        
        public static string Replay_Inspecting_recording_0_1_2_cancellation_avail_bf87fa4 {
            get {
                return ResourceManager.GetString("Replay_Inspecting_recording_0_1_2_cancellation_avail_bf87fa4", resourceCulture);
            }
        }
        
        public static string Replay_Inspection_or_preflight_cancelled_inspect_aga_976541b {
            get {
                return ResourceManager.GetString("Replay_Inspection_or_preflight_cancelled_inspect_aga_976541b", resourceCulture);
            }
        }
        
        public static string Replay_Instrument_calendar_172d38f {
            get {
                return ResourceManager.GetString("Replay_Instrument_calendar_172d38f", resourceCulture);
            }
        }
        
        public static string Replay_Instrument_f05f363 {
            get {
                return ResourceManager.GetString("Replay_Instrument_f05f363", resourceCulture);
            }
        }
        
        public static string Replay_instrument_sound_reference_4fece0d {
            get {
                return ResourceManager.GetString("Replay_instrument_sound_reference_4fece0d", resourceCulture);
            }
        }
        
        public static string Replay_instrument_sound_reference_4fece0d_Plural {
            get {
                return ResourceManager.GetString("Replay_instrument_sound_reference_4fece0d_Plural", resourceCulture);
            }
        }
        
        public static string Replay_Instrument_sound_references_not_covered_by_th_cac2253 {
            get {
                return ResourceManager.GetString("Replay_Instrument_sound_references_not_covered_by_th_cac2253", resourceCulture);
            }
        }
        
        public static string Replay_Instruments_46c5d55 {
            get {
                return ResourceManager.GetString("Replay_Instruments_46c5d55", resourceCulture);
            }
        }
        
        public static string Replay_Integrity_and_coverage_check_in_progress_74ec0ce {
            get {
                return ResourceManager.GetString("Replay_Integrity_and_coverage_check_in_progress_74ec0ce", resourceCulture);
            }
        }
        
        public static string Replay_Interrupted_backup_retention_d70401e {
            get {
                return ResourceManager.GetString("Replay_Interrupted_backup_retention_d70401e", resourceCulture);
            }
        }
        
        public static string Replay_Invalid_cloud_recording_count_c84e572 {
            get {
                return ResourceManager.GetString("Replay_Invalid_cloud_recording_count_c84e572", resourceCulture);
            }
        }
        
        public static string Replay_Inventaire_indisponible_e6f824e {
            get {
                return ResourceManager.GetString("Replay_Inventaire_indisponible_e6f824e", resourceCulture);
            }
        }
        
        public static string Replay_Issues_30ce4cb {
            get {
                return ResourceManager.GetString("Replay_Issues_30ce4cb", resourceCulture);
            }
        }
        
        public static string Replay_Jaccepte_de_supprimer_ces_copies_locales_au_p_6d6bf88 {
            get {
                return ResourceManager.GetString("Replay_Jaccepte_de_supprimer_ces_copies_locales_au_p_6d6bf88", resourceCulture);
            }
        }
        
        public static string Replay_Je_confirme_la_suppression_de_cette_journee_e_04b8673 {
            get {
                return ResourceManager.GetString("Replay_Je_confirme_la_suppression_de_cette_journee_e_04b8673", resourceCulture);
            }
        }
        
        public static string Replay_Jeu_1fc920a {
            get {
                return ResourceManager.GetString("Replay_Jeu_1fc920a", resourceCulture);
            }
        }
        
        public static string Replay_Journal_de_diagnostic_f8ff069 {
            get {
                return ResourceManager.GetString("Replay_Journal_de_diagnostic_f8ff069", resourceCulture);
            }
        }
        
        public static string Replay_Journee_priorisee_La_seance_la_plus_recente_c_b58e84f {
            get {
                return ResourceManager.GetString("Replay_Journee_priorisee_La_seance_la_plus_recente_c_b58e84f", resourceCulture);
            }
        }
        
        public static string Replay_Journee_retiree_de_votre_espace_Nettoyage_ser_df985f0 {
            get {
                return ResourceManager.GetString("Replay_Journee_retiree_de_votre_espace_Nettoyage_ser_df985f0", resourceCulture);
            }
        }
        
        public static string Replay_Journee_retiree_du_cloud_c405f94 {
            get {
                return ResourceManager.GetString("Replay_Journee_retiree_du_cloud_c405f94", resourceCulture);
            }
        }
        
        public static string Replay_Journee_supprimee_envoi_automatique_bloque_26da800 {
            get {
                return ResourceManager.GetString("Replay_Journee_supprimee_envoi_automatique_bloque_26da800", resourceCulture);
            }
        }
        
        public static string Replay_keep_1264bdf {
            get {
                return ResourceManager.GetString("Replay_keep_1264bdf", resourceCulture);
            }
        }
        
        public static string Replay_Keep_a_Trades_copy_and_review_completed_trans_28be837 {
            get {
                return ResourceManager.GetString("Replay_Keep_a_Trades_copy_and_review_completed_trans_28be837", resourceCulture);
            }
        }
        
        public static string Replay_Keep_a_verified_Daily_copy_and_review_its_his_13a7316 {
            get {
                return ResourceManager.GetString("Replay_Keep_a_verified_Daily_copy_and_review_its_his_13a7316", resourceCulture);
            }
        }
        
        public static string Replay_Keep_an_Accounts_copy_and_review_its_balances_91dade5 {
            get {
                return ResourceManager.GetString("Replay_Keep_an_Accounts_copy_and_review_its_balances_91dade5", resourceCulture);
            }
        }
        
        public static string Replay_Keep_captured_positions_88a1501 {
            get {
                return ResourceManager.GetString("Replay_Keep_captured_positions_88a1501", resourceCulture);
            }
        }
        
        public static string Replay_Keep_captured_Trade_positions_2bb446f {
            get {
                return ResourceManager.GetString("Replay_Keep_captured_Trade_positions_2bb446f", resourceCulture);
            }
        }
        
        public static string Replay_Keep_captured_window_positions_03456a5 {
            get {
                return ResourceManager.GetString("Replay_Keep_captured_window_positions_03456a5", resourceCulture);
            }
        }
        
        public static string Replay_Keep_newest_verified_backups_0d16b2e {
            get {
                return ResourceManager.GetString("Replay_Keep_newest_verified_backups_0d16b2e", resourceCulture);
            }
        }
        
        public static string Replay_Keep_one_copy_of_each_identical_bar_Conflicti_317f905 {
            get {
                return ResourceManager.GetString("Replay_Keep_one_copy_of_each_identical_bar_Conflicti_317f905", resourceCulture);
            }
        }
        
        public static string Replay_Keep_the_original_backup_for_replay_archived__49378f1 {
            get {
                return ResourceManager.GetString("Replay_Keep_the_original_backup_for_replay_archived__49378f1", resourceCulture);
            }
        }
        
        public static string Replay_Keep_the_receipt_as_resolved_No_backup_payloa_ce388d7 {
            get {
                return ResourceManager.GetString("Replay_Keep_the_receipt_as_resolved_No_backup_payloa_ce388d7", resourceCulture);
            }
        }
        
        public static string Replay_Kept_for_review_bf07058 {
            get {
                return ResourceManager.GetString("Replay_Kept_for_review_bf07058", resourceCulture);
            }
        }
        
        public static string Replay_La_copie_de_marche_est_confirmee_dans_IB_Desk_267a57e {
            get {
                return ResourceManager.GetString("Replay_La_copie_de_marche_est_confirmee_dans_IB_Desk_267a57e", resourceCulture);
            }
        }
        
        public static string Replay_La_copie_distante_ne_peut_pas_etre_confirmee__8729ac7 {
            get {
                return ResourceManager.GetString("Replay_La_copie_distante_ne_peut_pas_etre_confirmee__8729ac7", resourceCulture);
            }
        }
        
        public static string Replay_Last_0_N4_1_Bid_2_N4_3_N0_Ask_4_N4_5_N0_1e7f5e1 {
            get {
                return ResourceManager.GetString("Replay_Last_0_N4_1_Bid_2_N4_3_N0_Ask_4_N4_5_N0_1e7f5e1", resourceCulture);
            }
        }
        
        public static string Replay_Last_applied_layout_0_Later_manual_changes_ar_b4537a5 {
            get {
                return ResourceManager.GetString("Replay_Last_applied_layout_0_Later_manual_changes_ar_b4537a5", resourceCulture);
            }
        }
        
        public static string Replay_Last_d1c69a8 {
            get {
                return ResourceManager.GetString("Replay_Last_d1c69a8", resourceCulture);
            }
        }
        
        public static string Replay_Last_entry_date_e0b3991 {
            get {
                return ResourceManager.GetString("Replay_Last_entry_date_e0b3991", resourceCulture);
            }
        }
        
        public static string Replay_Last_included_event_0_yyyy_MM_dd_HH_mm_ss_UTC_3454e88 {
            get {
                return ResourceManager.GetString("Replay_Last_included_event_0_yyyy_MM_dd_HH_mm_ss_UTC_3454e88", resourceCulture);
            }
        }
        
        public static string Replay_Last_observed_event_0_UTC_e3c7cd2 {
            get {
                return ResourceManager.GetString("Replay_Last_observed_event_0_UTC_e3c7cd2", resourceCulture);
            }
        }
    }
}
