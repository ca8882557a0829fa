namespace DorneRa.Desktop.Localization;


public partial class Strings {
    public static string Replay_Recovered_copy_verified_receipt_still_pending_6df5de0 {
        get {
            return ResourceManager.GetString("Replay_Recovered_copy_verified_receipt_still_pending_6df5de0", resourceCulture);
        }
    }
    public static string Replay_Recovered_local_copy_cd128cc {
        get {
            return ResourceManager.GetString("Replay_Recovered_local_copy_cd128cc", resourceCulture);
        }
    }
    public static string Replay_Recovery_action_fab4999 {
        get {
            return ResourceManager.GetString("Replay_Recovery_action_fab4999", resourceCulture);
        }
    }
    public static string Replay_Recovery_cancelled_68887c1 {
        get {
            return ResourceManager.GetString("Replay_Recovery_cancelled_68887c1", resourceCulture);
        }
    }
    public static string Replay_Recovery_cancelled_before_publication_The_sel_2a4df08 {
        get {
            return ResourceManager.GetString("Replay_Recovery_cancelled_before_publication_The_sel_2a4df08", resourceCulture);
        }
    }
    public static string Replay_Recovery_cancelled_Complete_copies_are_kept_t_96dea10 {
        get {
            return ResourceManager.GetString("Replay_Recovery_cancelled_Complete_copies_are_kept_t_96dea10", resourceCulture);
        }
    }
    public static string Replay_Recovery_complete_42011d3 {
        get {
            return ResourceManager.GetString("Replay_Recovery_complete_42011d3", resourceCulture);
        }
    }
    public static string Replay_Recovery_complete_its_receipts_are_retained_ab4aca5 {
        get {
            return ResourceManager.GetString("Replay_Recovery_complete_its_receipts_are_retained_ab4aca5", resourceCulture);
        }
    }
    public static string Replay_Recovery_destination_existing_data_is_never_r_284b37b {
        get {
            return ResourceManager.GetString("Replay_Recovery_destination_existing_data_is_never_r_284b37b", resourceCulture);
        }
    }
    public static string Replay_Recovery_ea924f7 {
        get {
            return ResourceManager.GetString("Replay_Recovery_ea924f7", resourceCulture);
        }
    }
    public static string Replay_Recovery_needs_this_installation_s_session_st_427375b {
        get {
            return ResourceManager.GetString("Replay_Recovery_needs_this_installation_s_session_st_427375b", resourceCulture);
        }
    }
    public static string Replay_Recovery_stopped_6421613 {
        get {
            return ResourceManager.GetString("Replay_Recovery_stopped_6421613", resourceCulture);
        }
    }
    public static string Replay_Recovery_stopped_before_publication_6e4debc {
        get {
            return ResourceManager.GetString("Replay_Recovery_stopped_before_publication_6e4debc", resourceCulture);
        }
    }
    public static string Replay_Recovery_stopped_see_the_result_above_8d74347 {
        get {
            return ResourceManager.GetString("Replay_Recovery_stopped_see_the_result_above_8d74347", resourceCulture);
        }
    }
    public static string Replay_Reference_date_2657cbe {
        get {
            return ResourceManager.GetString("Replay_Reference_date_2657cbe", resourceCulture);
        }
    }
    public static string Replay_referenced_sound_ebd11d0 {
        get {
            return ResourceManager.GetString("Replay_referenced_sound_ebd11d0", resourceCulture);
        }
    }
    public static string Replay_referenced_sound_ebd11d0_Plural {
        get {
            return ResourceManager.GetString("Replay_referenced_sound_ebd11d0_Plural", resourceCulture);
        }
    }
    public static string Replay_Refresh_56e3bad {
        get {
            return ResourceManager.GetString("Replay_Refresh_56e3bad", resourceCulture);
        }
    }
    public static string Replay_Refresh_copies_fb4aa2b {
        get {
            return ResourceManager.GetString("Replay_Refresh_copies_fb4aa2b", resourceCulture);
        }
    }
    public static string Replay_Refresh_daily_history_19d1ec5 {
        get {
            return ResourceManager.GetString("Replay_Refresh_daily_history_19d1ec5", resourceCulture);
        }
    }
    public static string Replay_Refresh_recordings_9440d2f {
        get {
            return ResourceManager.GetString("Replay_Refresh_recordings_9440d2f", resourceCulture);
        }
    }
    public static string Replay_Refresh_saved_runs_fbaa30e {
        get {
            return ResourceManager.GetString("Replay_Refresh_saved_runs_fbaa30e", resourceCulture);
        }
    }
    public static string Replay_Reglages_et_fonctionnement_d7a8952 {
        get {
            return ResourceManager.GetString("Replay_Reglages_et_fonctionnement_d7a8952", resourceCulture);
        }
    }
    public static string Replay_Relancer_le_nettoyage_c5a212a {
        get {
            return ResourceManager.GetString("Replay_Relancer_le_nettoyage_c5a212a", resourceCulture);
        }
    }
    public static string Replay_Relative_pp_292f60d {
        get {
            return ResourceManager.GetString("Replay_Relative_pp_292f60d", resourceCulture);
        }
    }
    public static string Replay_Relative_strength_rolling_study_v1_f6c6fd3 {
        get {
            return ResourceManager.GetString("Replay_Relative_strength_rolling_study_v1_f6c6fd3", resourceCulture);
        }
    }
    public static string Replay_Reload_cce7155 {
        get {
            return ResourceManager.GetString("Replay_Reload_cce7155", resourceCulture);
        }
    }
    public static string Replay_Reload_profiles_0fe100d {
        get {
            return ResourceManager.GetString("Replay_Reload_profiles_0fe100d", resourceCulture);
        }
    }
    public static string Replay_Reload_recording_9e760c4 {
        get {
            return ResourceManager.GetString("Replay_Reload_recording_9e760c4", resourceCulture);
        }
    }
    public static string Replay_Remove_duplicate_bars_bb32588 {
        get {
            return ResourceManager.GetString("Replay_Remove_duplicate_bars_bb32588", resourceCulture);
        }
    }
    public static string Replay_Remove_duplicates_d95481d {
        get {
            return ResourceManager.GetString("Replay_Remove_duplicates_d95481d", resourceCulture);
        }
    }
    public static string Replay_Remove_identical_duplicate_bars_1305d5c {
        get {
            return ResourceManager.GetString("Replay_Remove_identical_duplicate_bars_1305d5c", resourceCulture);
        }
    }
    public static string Replay_Remove_plan_1c2e822 {
        get {
            return ResourceManager.GetString("Replay_Remove_plan_1c2e822", resourceCulture);
        }
    }
    public static string Replay_Remove_unavailable_stocks_from_these_settings_e794357 {
        get {
            return ResourceManager.GetString("Replay_Remove_unavailable_stocks_from_these_settings_e794357", resourceCulture);
        }
    }
    public static string Replay_Removed_0_N0_duplicate_bar_event_s_Backup_1_7ccd54d {
        get {
            return ResourceManager.GetString("Replay_Removed_0_N0_duplicate_bar_event_s_Backup_1_7ccd54d", resourceCulture);
        }
    }
    public static string Replay_Repair_0_c124873 {
        get {
            return ResourceManager.GetString("Replay_Repair_0_c124873", resourceCulture);
        }
    }
    public static string Replay_Repair_5f60b1c {
        get {
            return ResourceManager.GetString("Replay_Repair_5f60b1c", resourceCulture);
        }
    }
    public static string Replay_Repair_add_instruments_or_remove_duplicates_7d11e23 {
        get {
            return ResourceManager.GetString("Replay_Repair_add_instruments_or_remove_duplicates_7d11e23", resourceCulture);
        }
    }
    public static string Replay_Repair_complete_5e99f93 {
        get {
            return ResourceManager.GetString("Replay_Repair_complete_5e99f93", resourceCulture);
        }
    }
    public static string Replay_Repair_one_instrument_9b95bae {
        get {
            return ResourceManager.GetString("Replay_Repair_one_instrument_9b95bae", resourceCulture);
        }
    }
    public static string Replay_Repair_selected_instrument_5ff4cc5 {
        get {
            return ResourceManager.GetString("Replay_Repair_selected_instrument_5ff4cc5", resourceCulture);
        }
    }
    public static string Replay_Replace_incomplete_history_for_0_Other_instru_8f26f1f {
        get {
            return ResourceManager.GetString("Replay_Replace_incomplete_history_for_0_Other_instru_8f26f1f", resourceCulture);
        }
    }
    public static string Replay_Replace_selected_8094ec2 {
        get {
            return ResourceManager.GetString("Replay_Replace_selected_8094ec2", resourceCulture);
        }
    }
    public static string Replay_Replace_this_local_layout_with_the_reviewed_p_f4d2d41 {
        get {
            return ResourceManager.GetString("Replay_Replace_this_local_layout_with_the_reviewed_p_f4d2d41", resourceCulture);
        }
    }
    public static string Replay_Replace_this_saved_layout_with_my_current_quo_ec4a818 {
        get {
            return ResourceManager.GetString("Replay_Replace_this_saved_layout_with_my_current_quo_ec4a818", resourceCulture);
        }
    }
    public static string Replay_Replay_backtest_d6b9884 {
        get {
            return ResourceManager.GetString("Replay_Replay_backtest_d6b9884", resourceCulture);
        }
    }
    public static string Replay_Replay_complete_0_N0_events_8b3e5c9 {
        get {
            return ResourceManager.GetString("Replay_Replay_complete_0_N0_events_8b3e5c9", resourceCulture);
        }
    }
    public static string Replay_Replay_error_0_e903253 {
        get {
            return ResourceManager.GetString("Replay_Replay_error_0_e903253", resourceCulture);
        }
    }
    public static string Replay_Replay_stopped_but_cleanup_failed_0_b00a497 {
        get {
            return ResourceManager.GetString("Replay_Replay_stopped_but_cleanup_failed_0_b00a497", resourceCulture);
        }
    }
    public static string Replay_Replay_stopped_but_cleanup_failed_0_Close_aga_400e688 {
        get {
            return ResourceManager.GetString("Replay_Replay_stopped_but_cleanup_failed_0_Close_aga_400e688", resourceCulture);
        }
    }
    public static string Replay_Require_a_known_trading_day_for_the_selected__864cc6a {
        get {
            return ResourceManager.GetString("Replay_Require_a_known_trading_day_for_the_selected__864cc6a", resourceCulture);
        }
    }
    public static string Replay_Restore_complete_copy_b8dae7d {
        get {
            return ResourceManager.GetString("Replay_Restore_complete_copy_b8dae7d", resourceCulture);
        }
    }
    public static string Replay_Results_612e12d {
        get {
            return ResourceManager.GetString("Replay_Results_612e12d", resourceCulture);
        }
    }
    public static string Replay_Results_meaning_and_source_limits_7e91435 {
        get {
            return ResourceManager.GetString("Replay_Results_meaning_and_source_limits_7e91435", resourceCulture);
        }
    }
    public static string Replay_Retained_or_excluded_entries_64e82bb {
        get {
            return ResourceManager.GetString("Replay_Retained_or_excluded_entries_64e82bb", resourceCulture);
        }
    }
    public static string Replay_Reuse_displayed_size_on_every_snapshot_legacy_3183b4c {
        get {
            return ResourceManager.GetString("Replay_Reuse_displayed_size_on_every_snapshot_legacy_3183b4c", resourceCulture);
        }
    }
    public static string Replay_Reuse_saved_settings_2ca9832 {
        get {
            return ResourceManager.GetString("Replay_Reuse_saved_settings_2ca9832", resourceCulture);
        }
    }
    public static string Replay_Review_19acf02 {
        get {
            return ResourceManager.GetString("Replay_Review_19acf02", resourceCulture);
        }
    }
    public static string Replay_Review_a_valid_Contracts_file_first_cfdfef3 {
        get {
            return ResourceManager.GetString("Replay_Review_a_valid_Contracts_file_first_cfdfef3", resourceCulture);
        }
    }
    public static string Replay_Review_all_converted_positions_and_preserved__4564b07 {
        get {
            return ResourceManager.GetString("Replay_Review_all_converted_positions_and_preserved__4564b07", resourceCulture);
        }
    }
    public static string Replay_Review_and_acknowledge_the_selected_copies_fi_c958433 {
        get {
            return ResourceManager.GetString("Replay_Review_and_acknowledge_the_selected_copies_fi_c958433", resourceCulture);
        }
    }
    public static string Replay_Review_and_confirm_the_selected_preset_s_wind_ad4a441 {
        get {
            return ResourceManager.GetString("Replay_Review_and_confirm_the_selected_preset_s_wind_ad4a441", resourceCulture);
        }
    }
    public static string Replay_Review_and_confirm_the_selected_saved_positio_11d4618 {
        get {
            return ResourceManager.GetString("Replay_Review_and_confirm_the_selected_saved_positio_11d4618", resourceCulture);
        }
    }
    public static string Replay_Review_backup_retention_baed0c3 {
        get {
            return ResourceManager.GetString("Replay_Review_backup_retention_baed0c3", resourceCulture);
        }
    }
    public static string Replay_Review_both_groups_before_using_their_positio_c79e642 {
        get {
            return ResourceManager.GetString("Replay_Review_both_groups_before_using_their_positio_c79e642", resourceCulture);
        }
    }
    public static string Replay_Review_copy_in_Accounts_a3845f6 {
        get {
            return ResourceManager.GetString("Replay_Review_copy_in_Accounts_a3845f6", resourceCulture);
        }
    }
    public static string Replay_Review_copy_in_Markets_ba9e69b {
        get {
            return ResourceManager.GetString("Replay_Review_copy_in_Markets_ba9e69b", resourceCulture);
        }
    }
    public static string Replay_Review_copy_in_Trading_991f32c {
        get {
            return ResourceManager.GetString("Replay_Review_copy_in_Trading_991f32c", resourceCulture);
        }
    }
    public static string Replay_Review_e29a79f {
        get {
            return ResourceManager.GetString("Replay_Review_e29a79f", resourceCulture);
        }
    }
    public static string Replay_Review_every_mapped_and_preserved_row_Creatin_6973241 {
        get {
            return ResourceManager.GetString("Replay_Review_every_mapped_and_preserved_row_Creatin_6973241", resourceCulture);
        }
    }
    public static string Replay_Review_legacy_parameters_c91764c {
        get {
            return ResourceManager.GetString("Replay_Review_legacy_parameters_c91764c", resourceCulture);
        }
    }
    public static string Replay_Review_legacy_screen_positions_236786f {
        get {
            return ResourceManager.GetString("Replay_Review_legacy_screen_positions_236786f", resourceCulture);
        }
    }
    public static string Replay_Review_legacy_Trade_positions_4949a2a {
        get {
            return ResourceManager.GetString("Replay_Review_legacy_Trade_positions_4949a2a", resourceCulture);
        }
    }
    public static string Replay_Review_legacy_window_positions_24fd39a {
        get {
            return ResourceManager.GetString("Replay_Review_legacy_window_positions_24fd39a", resourceCulture);
        }
    }
    public static string Replay_Review_parameters_6098e87 {
        get {
            return ResourceManager.GetString("Replay_Review_parameters_6098e87", resourceCulture);
        }
    }
    public static string Replay_Review_Parameters_against_the_captured_desk_t_283cd2b {
        get {
            return ResourceManager.GetString("Replay_Review_Parameters_against_the_captured_desk_t_283cd2b", resourceCulture);
        }
    }
    public static string Replay_Review_proposed_positions_ccef103 {
        get {
            return ResourceManager.GetString("Replay_Review_proposed_positions_ccef103", resourceCulture);
        }
    }
    public static string Replay_Review_published_workstation_copies_in_one_pa_8bd3da8 {
        get {
            return ResourceManager.GetString("Replay_Review_published_workstation_copies_in_one_pa_8bd3da8", resourceCulture);
        }
    }
    public static string Replay_Review_ready_0_future_choices_kept_Name_the_n_9391538 {
        get {
            return ResourceManager.GetString("Replay_Review_ready_0_future_choices_kept_Name_the_n_9391538", resourceCulture);
        }
    }
    public static string Replay_Review_ready_Name_the_new_preset_and_create_i_ef191a8 {
        get {
            return ResourceManager.GetString("Replay_Review_ready_Name_the_new_preset_and_create_i_ef191a8", resourceCulture);
        }
    }
    public static string Replay_Review_saved_sizes_and_positions_f0ba834 {
        get {
            return ResourceManager.GetString("Replay_Review_saved_sizes_and_positions_f0ba834", resourceCulture);
        }
    }
    public static string Replay_Review_screen_positions_1f35bc7 {
        get {
            return ResourceManager.GetString("Replay_Review_screen_positions_1f35bc7", resourceCulture);
        }
    }
    public static string Replay_Review_selected_contracts_3ad65d9 {
        get {
            return ResourceManager.GetString("Replay_Review_selected_contracts_3ad65d9", resourceCulture);
        }
    }
    public static string Replay_Review_the_appropriate_local_or_preset_layout_8928677 {
        get {
            return ResourceManager.GetString("Replay_Review_the_appropriate_local_or_preset_layout_8928677", resourceCulture);
        }
    }
    public static string Replay_Review_the_exchange_or_prepare_an_expiry_look_66ee803 {
        get {
            return ResourceManager.GetString("Replay_Review_the_exchange_or_prepare_an_expiry_look_66ee803", resourceCulture);
        }
    }
    public static string Replay_Review_the_fields_and_format_losses_then_conf_010d177 {
        get {
            return ResourceManager.GetString("Replay_Review_the_fields_and_format_losses_then_conf_010d177", resourceCulture);
        }
    }
    public static string Replay_Review_the_positions_then_confirm_to_apply_th_434fe5a {
        get {
            return ResourceManager.GetString("Replay_Review_the_positions_then_confirm_to_apply_th_434fe5a", resourceCulture);
        }
    }
    public static string Replay_Review_the_result_in_Execution_history_Unavai_35ef63f {
        get {
            return ResourceManager.GetString("Replay_Review_the_result_in_Execution_history_Unavai_35ef63f", resourceCulture);
        }
    }
    public static string Replay_Review_the_selected_Contracts_universe_to_cre_00363a7 {
        get {
            return ResourceManager.GetString("Replay_Review_the_selected_Contracts_universe_to_cre_00363a7", resourceCulture);
        }
    }
    public static string Replay_Review_the_selected_Contracts_universe_to_cre_4dd3b51 {
        get {
            return ResourceManager.GetString("Replay_Review_the_selected_Contracts_universe_to_cre_4dd3b51", resourceCulture);
        }
    }
    public static string Replay_Review_the_selected_positions_and_open_this_b_a4ef28e {
        get {
            return ResourceManager.GetString("Replay_Review_the_selected_positions_and_open_this_b_a4ef28e", resourceCulture);
        }
    }
    public static string Replay_Review_the_selected_saved_positions_then_conf_c734c62 {
        get {
            return ResourceManager.GetString("Replay_Review_the_selected_saved_positions_then_conf_c734c62", resourceCulture);
        }
    }
    public static string Replay_Review_Trade_positions_79f658e {
        get {
            return ResourceManager.GetString("Replay_Review_Trade_positions_79f658e", resourceCulture);
        }
    }
    public static string Replay_Review_window_positions_3b743fc {
        get {
            return ResourceManager.GetString("Replay_Review_window_positions_3b743fc", resourceCulture);
        }
    }
    public static string Replay_Reviewed_screen_and_legacy_desk_window_positi_a3f08f1 {
        get {
            return ResourceManager.GetString("Replay_Reviewed_screen_and_legacy_desk_window_positi_a3f08f1", resourceCulture);
        }
    }
    public static string Replay_Reviewed_screen_positions_included_in_this_pr_fa77310 {
        get {
            return ResourceManager.GetString("Replay_Reviewed_screen_positions_included_in_this_pr_fa77310", resourceCulture);
        }
    }
    public static string Replay_Reviewed_session_plan_0_Study_bounds_remain_e_bccd646 {
        get {
            return ResourceManager.GetString("Replay_Reviewed_session_plan_0_Study_bounds_remain_e_bccd646", resourceCulture);
        }
    }
    public static string Replay_Reviewed_Trade_positions_included_in_this_pro_1ce6873 {
        get {
            return ResourceManager.GetString("Replay_Reviewed_Trade_positions_included_in_this_pro_1ce6873", resourceCulture);
        }
    }
    public static string Replay_Reviewed_window_positions_89a6ab5 {
        get {
            return ResourceManager.GetString("Replay_Reviewed_window_positions_89a6ab5", resourceCulture);
        }
    }
    public static string Replay_rolling_study_v1_rolling_window_block_gates_d_75375a8 {
        get {
            return ResourceManager.GetString("Replay_rolling_study_v1_rolling_window_block_gates_d_75375a8", resourceCulture);
        }
    }
    public static string Replay_Rounded_prices_595072d {
        get {
            return ResourceManager.GetString("Replay_Rounded_prices_595072d", resourceCulture);
        }
    }
    public static string Replay_Row_0_1_2_0b06f1d {
        get {
            return ResourceManager.GetString("Replay_Row_0_1_2_0b06f1d", resourceCulture);
        }
    }
    public static string Replay_Row_0_1_2_7b741ad {
        get {
            return ResourceManager.GetString("Replay_Row_0_1_2_7b741ad", resourceCulture);
        }
    }
    public static string Replay_Row_choice_cleared_the_original_source_is_kep_c904618 {
        get {
            return ResourceManager.GetString("Replay_Row_choice_cleared_the_original_source_is_kep_c904618", resourceCulture);
        }
    }
    public static string Replay_Rows_0_1_of_2_0e5f46e {
        get {
            return ResourceManager.GetString("Replay_Rows_0_1_of_2_0e5f46e", resourceCulture);
        }
    }
    public static string Replay_Rows_0_N0_1_N0_of_2_N0_656bcf3 {
        get {
            return ResourceManager.GetString("Replay_Rows_0_N0_1_N0_of_2_N0_656bcf3", resourceCulture);
        }
    }
    public static string Replay_Run_A_eb2b587 {
        get {
            return ResourceManager.GetString("Replay_Run_A_eb2b587", resourceCulture);
        }
    }
    public static string Replay_Run_B_4e703c3 {
        get {
            return ResourceManager.GetString("Replay_Run_B_4e703c3", resourceCulture);
        }
    }
    public static string Replay_Run_backtest_a16537d {
        get {
            return ResourceManager.GetString("Replay_Run_backtest_a16537d", resourceCulture);
        }
    }
    public static string Replay_Run_this_action_now_5f355c2 {
        get {
            return ResourceManager.GetString("Replay_Run_this_action_now_5f355c2", resourceCulture);
        }
    }
    public static string Replay_Sam_265dc29 {
        get {
            return ResourceManager.GetString("Replay_Sam_265dc29", resourceCulture);
        }
    }
    public static string Replay_Same_recorded_inputs_period_currency_capital__05369c4 {
        get {
            return ResourceManager.GetString("Replay_Same_recorded_inputs_period_currency_capital__05369c4", resourceCulture);
        }
    }
    public static string Replay_Sat_6b782d4 {
        get {
            return ResourceManager.GetString("Replay_Sat_6b782d4", resourceCulture);
        }
    }
    public static string Replay_Sauvegarde_independante_non_verifiee_36e91e3 {
        get {
            return ResourceManager.GetString("Replay_Sauvegarde_independante_non_verifiee_36e91e3", resourceCulture);
        }
    }
    public static string Replay_Save_a_completed_backtest_change_its_paramete_f803946 {
        get {
            return ResourceManager.GetString("Replay_Save_a_completed_backtest_change_its_paramete_f803946", resourceCulture);
        }
    }
    public static string Replay_Save_a_copy_or_open_an_existing_one_e9a3940 {
        get {
            return ResourceManager.GetString("Replay_Save_a_copy_or_open_an_existing_one_e9a3940", resourceCulture);
        }
    }
    public static string Replay_Save_a_Daily_copy_from_Parameters_Legacy_impo_5feb2bb {
        get {
            return ResourceManager.GetString("Replay_Save_a_Daily_copy_from_Parameters_Legacy_impo_5feb2bb", resourceCulture);
        }
    }
    public static string Replay_Save_a_Trades_copy_from_Parameters_Legacy_imp_725b0f6 {
        get {
            return ResourceManager.GetString("Replay_Save_a_Trades_copy_from_Parameters_Legacy_imp_725b0f6", resourceCulture);
        }
    }
    public static string Replay_Save_a_workstation_backup_in_a_new_subfolder_9ce0055 {
        get {
            return ResourceManager.GetString("Replay_Save_a_workstation_backup_in_a_new_subfolder_9ce0055", resourceCulture);
        }
    }
    public static string Replay_Save_an_Accounts_copy_from_Parameters_Legacy__91c57cb {
        get {
            return ResourceManager.GetString("Replay_Save_an_Accounts_copy_from_Parameters_Legacy__91c57cb", resourceCulture);
        }
    }
    public static string Replay_Save_an_independent_copy_of_this_workstation__a62a48e {
        get {
            return ResourceManager.GetString("Replay_Save_an_independent_copy_of_this_workstation__a62a48e", resourceCulture);
        }
    }
    public static string Replay_Save_as_new_ae54c19 {
        get {
            return ResourceManager.GetString("Replay_Save_as_new_ae54c19", resourceCulture);
        }
    }
    public static string Replay_Save_complete_backup_230b012 {
        get {
            return ResourceManager.GetString("Replay_Save_complete_backup_230b012", resourceCulture);
        }
    }
    public static string Replay_Save_complete_recording_copies_in_a_new_subfo_ca6ed0b {
        get {
            return ResourceManager.GetString("Replay_Save_complete_recording_copies_in_a_new_subfo_ca6ed0b", resourceCulture);
        }
    }
    public static string Replay_Save_complete_session_desk_backup_5dbec95 {
        get {
            return ResourceManager.GetString("Replay_Save_complete_session_desk_backup_5dbec95", resourceCulture);
        }
    }
    public static string Replay_Save_completed_run_09182d1 {
        get {
            return ResourceManager.GetString("Replay_Save_completed_run_09182d1", resourceCulture);
        }
    }
    public static string Replay_Save_copy_review_in_Accounts_4ded4cd {
        get {
            return ResourceManager.GetString("Replay_Save_copy_review_in_Accounts_4ded4cd", resourceCulture);
        }
    }
    public static string Replay_Save_copy_review_in_Markets_b58deff {
        get {
            return ResourceManager.GetString("Replay_Save_copy_review_in_Markets_b58deff", resourceCulture);
        }
    }
    public static string Replay_Save_copy_review_in_Trading_677fdb8 {
        get {
            return ResourceManager.GetString("Replay_Save_copy_review_in_Trading_677fdb8", resourceCulture);
        }
    }
    public static string Replay_Save_current_as_c1edf1c {
        get {
            return ResourceManager.GetString("Replay_Save_current_as_c1edf1c", resourceCulture);
        }
    }
    public static string Replay_Save_current_as_FR_1f246aa {
        get {
            return ResourceManager.GetString("Replay_Save_current_as_FR_1f246aa", resourceCulture);
        }
    }
    public static string Replay_Save_each_layout_explicitly_selecting_FR_or_U_2211eb6 {
        get {
            return ResourceManager.GetString("Replay_Save_each_layout_explicitly_selecting_FR_or_U_2211eb6", resourceCulture);
        }
    }
    public static string Replay_Save_task_e84d4a1 {
        get {
            return ResourceManager.GetString("Replay_Save_task_e84d4a1", resourceCulture);
        }
    }
    public static string Replay_Save_the_complete_session_desk_3301dbe {
        get {
            return ResourceManager.GetString("Replay_Save_the_complete_session_desk_3301dbe", resourceCulture);
        }
    }
    public static string Replay_Save_workstation_6c1345c {
        get {
            return ResourceManager.GetString("Replay_Save_workstation_6c1345c", resourceCulture);
        }
    }
    public static string Replay_Saved_0_Choose_two_runs_below_to_compare_the__896ebba {
        get {
            return ResourceManager.GetString("Replay_Saved_0_Choose_two_runs_below_to_compare_the__896ebba", resourceCulture);
        }
    }
    public static string Replay_Saved_0_u_main_desk_1_secondary_windows_and_2_a203473 {
        get {
            return ResourceManager.GetString("Replay_Saved_0_u_main_desk_1_secondary_windows_and_2_a203473", resourceCulture);
        }
    }
    public static string Replay_saved_backtest_b6eb759 {
        get {
            return ResourceManager.GetString("Replay_saved_backtest_b6eb759", resourceCulture);
        }
    }
    public static string Replay_saved_backtest_b6eb759_Plural {
        get {
            return ResourceManager.GetString("Replay_saved_backtest_b6eb759_Plural", resourceCulture);
        }
    }
    public static string Replay_Saved_backtests_d3220dd {
        get {
            return ResourceManager.GetString("Replay_Saved_backtests_d3220dd", resourceCulture);
        }
    }
    public static string Replay_Saved_FR_and_US_quote_visibility_23d8c5a {
        get {
            return ResourceManager.GetString("Replay_Saved_FR_and_US_quote_visibility_23d8c5a", resourceCulture);
        }
    }
    public static string Replay_Saved_FR_quote_visibility_15ce666 {
        get {
            return ResourceManager.GetString("Replay_Saved_FR_quote_visibility_15ce666", resourceCulture);
        }
    }
    public static string Replay_Saved_FR_quote_X_80e6e69 {
        get {
            return ResourceManager.GetString("Replay_Saved_FR_quote_X_80e6e69", resourceCulture);
        }
    }
    public static string Replay_Saved_FR_quote_Y_0055de7 {
        get {
            return ResourceManager.GetString("Replay_Saved_FR_quote_Y_0055de7", resourceCulture);
        }
    }
    public static string Replay_Saved_normal_size_ee87caa {
        get {
            return ResourceManager.GetString("Replay_Saved_normal_size_ee87caa", resourceCulture);
        }
    }
    public static string Replay_Saved_position_bd60443 {
        get {
            return ResourceManager.GetString("Replay_Saved_position_bd60443", resourceCulture);
        }
    }
    public static string Replay_Saved_position_source_selected_Review_its_pos_a3e083d {
        get {
            return ResourceManager.GetString("Replay_Saved_position_source_selected_Review_its_pos_a3e083d", resourceCulture);
        }
    }
    public static string Replay_Saved_positions_applied_from_0_Existing_windo_22909bd {
        get {
            return ResourceManager.GetString("Replay_Saved_positions_applied_from_0_Existing_windo_22909bd", resourceCulture);
        }
    }
    public static string Replay_Saved_preset_6591632 {
        get {
            return ResourceManager.GetString("Replay_Saved_preset_6591632", resourceCulture);
        }
    }
    public static string Replay_Saved_run_0_IB_Desk_1_Settings_copied_from_th_ba3db42 {
        get {
            return ResourceManager.GetString("Replay_Saved_run_0_IB_Desk_1_Settings_copied_from_th_ba3db42", resourceCulture);
        }
    }
    public static string Replay_Saved_settings_6bf3ae0 {
        get {
            return ResourceManager.GetString("Replay_Saved_settings_6bf3ae0", resourceCulture);
        }
    }
    public static string Replay_Saved_source_copy_verified_Review_its_content_17e3adf {
        get {
            return ResourceManager.GetString("Replay_Saved_source_copy_verified_Review_its_content_17e3adf", resourceCulture);
        }
    }
    public static string Replay_Saved_Trade_screen_X_76ba8fa {
        get {
            return ResourceManager.GetString("Replay_Saved_Trade_screen_X_76ba8fa", resourceCulture);
        }
    }
    public static string Replay_Saved_Trade_screen_Y_fa07ce4 {
        get {
            return ResourceManager.GetString("Replay_Saved_Trade_screen_Y_fa07ce4", resourceCulture);
        }
    }
    public static string Replay_Saved_US_quote_visibility_104fe07 {
        get {
            return ResourceManager.GetString("Replay_Saved_US_quote_visibility_104fe07", resourceCulture);
        }
    }
}
