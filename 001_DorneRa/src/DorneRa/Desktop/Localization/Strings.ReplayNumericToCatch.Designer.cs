namespace DorneRa.Desktop.Localization {
    
    
    public partial class Strings {
        
        public static string Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_bfd8895 {
            get {
                return ResourceManager.GetString("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_bfd8895", resourceCulture);
            }
        }
        
        public static string Replay_0_yyyy_MM_dd_Net_value_1_Currency_unknown_2_s_fbd1273 {
            get {
                return ResourceManager.GetString("Replay_0_yyyy_MM_dd_Net_value_1_Currency_unknown_2_s_fbd1273", resourceCulture);
            }
        }
        
        public static string Replay_5_second_bars_c23842c {
            get {
                return ResourceManager.GetString("Replay_5_second_bars_c23842c", resourceCulture);
            }
        }
        
        public static string Replay_A_6dcd4ce {
            get {
                return ResourceManager.GetString("Replay_A_6dcd4ce", resourceCulture);
            }
        }
        
        public static string Replay_A_envoyer_0_N0_1_N0_sequences_traitees_reste__6725fbe {
            get {
                return ResourceManager.GetString("Replay_A_envoyer_0_N0_1_N0_sequences_traitees_reste__6725fbe", resourceCulture);
            }
        }
        
        public static string Replay_A_newer_backup_may_not_contain_every_recordin_7669cd3 {
            get {
                return ResourceManager.GetString("Replay_A_newer_backup_may_not_contain_every_recordin_7669cd3", resourceCulture);
            }
        }
        
        public static string Replay_Accepted_d3a4822 {
            get {
                return ResourceManager.GetString("Replay_Accepted_d3a4822", resourceCulture);
            }
        }
        
        public static string Replay_Accepted_simulated_bracket_02e6377 {
            get {
                return ResourceManager.GetString("Replay_Accepted_simulated_bracket_02e6377", resourceCulture);
            }
        }
        
        public static string Replay_Account_85dfa32 {
            get {
                return ResourceManager.GetString("Replay_Account_85dfa32", resourceCulture);
            }
        }
        
        public static string Replay_Account_analysis_unavailable_b9144db {
            get {
                return ResourceManager.GetString("Replay_Account_analysis_unavailable_b9144db", resourceCulture);
            }
        }
        
        public static string Replay_Account_currency_5844c1c {
            get {
                return ResourceManager.GetString("Replay_Account_currency_5844c1c", resourceCulture);
            }
        }
        
        public static string Replay_Account_equity_d6753ae {
            get {
                return ResourceManager.GetString("Replay_Account_equity_d6753ae", resourceCulture);
            }
        }
        
        public static string Replay_Account_trade_dates_89899d0 {
            get {
                return ResourceManager.GetString("Replay_Account_trade_dates_89899d0", resourceCulture);
            }
        }
        
        public static string Replay_Accounts_copy_changed_Open_it_again_before_an_cc98bfc {
            get {
                return ResourceManager.GetString("Replay_Accounts_copy_changed_Open_it_again_before_an_cc98bfc", resourceCulture);
            }
        }
        
        public static string Replay_Accounts_copy_saved_Its_source_observations_r_8c6f46c {
            get {
                return ResourceManager.GetString("Replay_Accounts_copy_saved_Its_source_observations_r_8c6f46c", resourceCulture);
            }
        }
        
        public static string Replay_Accounts_source_unavailable_8caac10 {
            get {
                return ResourceManager.GetString("Replay_Accounts_source_unavailable_8caac10", resourceCulture);
            }
        }
        
        public static string Replay_Action_97c89a4 {
            get {
                return ResourceManager.GetString("Replay_Action_97c89a4", resourceCulture);
            }
        }
        
        public static string Replay_Action_complete_f813a2f {
            get {
                return ResourceManager.GetString("Replay_Action_complete_f813a2f", resourceCulture);
            }
        }
        
        public static string Replay_Actions_timing_57f785a {
            get {
                return ResourceManager.GetString("Replay_Actions_timing_57f785a", resourceCulture);
            }
        }
        
        public static string Replay_Activate_IB_Desk_and_connect_to_its_backend_t_8f23b55 {
            get {
                return ResourceManager.GetString("Replay_Activate_IB_Desk_and_connect_to_its_backend_t_8f23b55", resourceCulture);
            }
        }
        
        public static string Replay_Activer_IB_Desk_et_se_connecter_au_serveur_po_41cd3dd {
            get {
                return ResourceManager.GetString("Replay_Activer_IB_Desk_et_se_connecter_au_serveur_po_41cd3dd", resourceCulture);
            }
        }
        
        public static string Replay_Actualiser_9d3b2a7 {
            get {
                return ResourceManager.GetString("Replay_Actualiser_9d3b2a7", resourceCulture);
            }
        }
        
        public static string Replay_Add_an_instrument_209ed43 {
            get {
                return ResourceManager.GetString("Replay_Add_an_instrument_209ed43", resourceCulture);
            }
        }
        
        public static string Replay_Add_an_operator_note_657a553 {
            get {
                return ResourceManager.GetString("Replay_Add_an_operator_note_657a553", resourceCulture);
            }
        }
        
        public static string Replay_Add_copies_of_the_saved_layouts_and_tasks_Inc_1bcbe37 {
            get {
                return ResourceManager.GetString("Replay_Add_copies_of_the_saved_layouts_and_tasks_Inc_1bcbe37", resourceCulture);
            }
        }
        
        public static string Replay_Add_copies_of_these_presets_and_tasks_Recover_9f164b4 {
            get {
                return ResourceManager.GetString("Replay_Add_copies_of_these_presets_and_tasks_Recover_9f164b4", resourceCulture);
            }
        }
        
        public static string Replay_Add_note_757092d {
            get {
                return ResourceManager.GetString("Replay_Add_note_757092d", resourceCulture);
            }
        }
        
        public static string Replay_Add_settings_to_campaign_5f29486 {
            get {
                return ResourceManager.GetString("Replay_Add_settings_to_campaign_5f29486", resourceCulture);
            }
        }
        
        public static string Replay_Add_to_recording_2319861 {
            get {
                return ResourceManager.GetString("Replay_Add_to_recording_2319861", resourceCulture);
            }
        }
        
        public static string Replay_Added_0_disabled_tasks_requiring_review_and_1_8a592ef {
            get {
                return ResourceManager.GetString("Replay_Added_0_disabled_tasks_requiring_review_and_1_8a592ef", resourceCulture);
            }
        }
        
        public static string Replay_Adopt_as_local_fc261eb {
            get {
                return ResourceManager.GetString("Replay_Adopt_as_local_fc261eb", resourceCulture);
            }
        }
        
        public static string Replay_Adopt_as_local_FR_26fb7a7 {
            get {
                return ResourceManager.GetString("Replay_Adopt_as_local_FR_26fb7a7", resourceCulture);
            }
        }
        
        public static string Replay_Adopt_the_reviewed_layout_into_local_storage__7998577 {
            get {
                return ResourceManager.GetString("Replay_Adopt_the_reviewed_layout_into_local_storage__7998577", resourceCulture);
            }
        }
        
        public static string Replay_After_recovery_choose_a_recovered_layout_in_P_f64af6c {
            get {
                return ResourceManager.GetString("Replay_After_recovery_choose_a_recovered_layout_in_P_f64af6c", resourceCulture);
            }
        }
        
        public static string Replay_Ajout_manuel_00a5e9e {
            get {
                return ResourceManager.GetString("Replay_Ajout_manuel_00a5e9e", resourceCulture);
            }
        }
        
        public static string Replay_Alert_spread_in_points_4aabdd2 {
            get {
                return ResourceManager.GetString("Replay_Alert_spread_in_points_4aabdd2", resourceCulture);
            }
        }
        
        public static string Replay_All_0_decisions_from_the_completed_simulation_fa77c6b {
            get {
                return ResourceManager.GetString("Replay_All_0_decisions_from_the_completed_simulation_fa77c6b", resourceCulture);
            }
        }
        
        public static string Replay_All_6a72085 {
            get {
                return ResourceManager.GetString("Replay_All_6a72085", resourceCulture);
            }
        }
        
        public static string Replay_All_configured_instruments_are_already_presen_bdaf6ce {
            get {
                return ResourceManager.GetString("Replay_All_configured_instruments_are_already_presen_bdaf6ce", resourceCulture);
            }
        }
        
        public static string Replay_All_events_3e83afa {
            get {
                return ResourceManager.GetString("Replay_All_events_3e83afa", resourceCulture);
            }
        }
        
        public static string Replay_All_no_filter_7fc2dcd {
            get {
                return ResourceManager.GetString("Replay_All_no_filter_7fc2dcd", resourceCulture);
            }
        }
        
        public static string Replay_Allow_estimated_event_availability_for_an_ear_a024587 {
            get {
                return ResourceManager.GetString("Replay_Allow_estimated_event_availability_for_an_ear_a024587", resourceCulture);
            }
        }
        
        public static string Replay_An_occurrence_runs_once_per_task_and_session__a88c4e8 {
            get {
                return ResourceManager.GetString("Replay_An_occurrence_runs_once_per_task_and_session__a88c4e8", resourceCulture);
            }
        }
        
        public static string Replay_Ancien_format_plus_lu_a3f0c41 {
            get {
                return ResourceManager.GetString("Replay_Ancien_format_plus_lu_a3f0c41", resourceCulture);
            }
        }
        
        public static string Replay_Ancien_format_plus_lu_par_IB_Desk_c81d4a7 {
            get {
                return ResourceManager.GetString("Replay_Ancien_format_plus_lu_par_IB_Desk_c81d4a7", resourceCulture);
            }
        }
        
        public static string Replay_Annuler_49ba329 {
            get {
                return ResourceManager.GetString("Replay_Annuler_49ba329", resourceCulture);
            }
        }
        
        public static string Replay_Annuler_la_suppression_prevue_575e3c8 {
            get {
                return ResourceManager.GetString("Replay_Annuler_la_suppression_prevue_575e3c8", resourceCulture);
            }
        }
        
        public static string Replay_Apply_9f857f5 {
            get {
                return ResourceManager.GetString("Replay_Apply_9f857f5", resourceCulture);
            }
        }
        
        public static string Replay_Apply_filters_926161d {
            get {
                return ResourceManager.GetString("Replay_Apply_filters_926161d", resourceCulture);
            }
        }
        
        public static string Replay_Apply_FR_layout_a01560a {
            get {
                return ResourceManager.GetString("Replay_Apply_FR_layout_a01560a", resourceCulture);
            }
        }
        
        public static string Replay_Apply_preset_e3f2b03 {
            get {
                return ResourceManager.GetString("Replay_Apply_preset_e3f2b03", resourceCulture);
            }
        }
        
        public static string Replay_Apply_reviewed_window_positions_4110b76 {
            get {
                return ResourceManager.GetString("Replay_Apply_reviewed_window_positions_4110b76", resourceCulture);
            }
        }
        
        public static string Replay_Apply_saved_window_positions_53e8afa {
            get {
                return ResourceManager.GetString("Replay_Apply_saved_window_positions_53e8afa", resourceCulture);
            }
        }
        
        public static string Replay_Apply_selected_216e09c {
            get {
                return ResourceManager.GetString("Replay_Apply_selected_216e09c", resourceCulture);
            }
        }
        
        public static string Replay_Apply_the_main_desk_and_secondary_window_posi_8eaea05 {
            get {
                return ResourceManager.GetString("Replay_Apply_the_main_desk_and_secondary_window_posi_8eaea05", resourceCulture);
            }
        }
        
        public static string Replay_Apply_the_main_desk_and_secondary_window_posi_dda9f32 {
            get {
                return ResourceManager.GetString("Replay_Apply_the_main_desk_and_secondary_window_posi_dda9f32", resourceCulture);
            }
        }
        
        public static string Replay_Apply_the_reviewed_positions_and_visibility_t_99940b6 {
            get {
                return ResourceManager.GetString("Replay_Apply_the_reviewed_positions_and_visibility_t_99940b6", resourceCulture);
            }
        }
        
        public static string Replay_Apply_workspace_preset_fdb2c05 {
            get {
                return ResourceManager.GetString("Replay_Apply_workspace_preset_fdb2c05", resourceCulture);
            }
        }
        
        public static string Replay_Archived_copy_0_N_Imported_1_u_SHA_256_2_262723d {
            get {
                return ResourceManager.GetString("Replay_Archived_copy_0_N_Imported_1_u_SHA_256_2_262723d", resourceCulture);
            }
        }
        
        public static string Replay_Archived_session_history_ee53e04 {
            get {
                return ResourceManager.GetString("Replay_Archived_session_history_ee53e04", resourceCulture);
            }
        }
        
        public static string Replay_At_a_local_time_ea9e922 {
            get {
                return ResourceManager.GetString("Replay_At_a_local_time_ea9e922", resourceCulture);
            }
        }
        
        public static string Replay_Aucun_envoi_automatique_action_necessaire_88d02d3 {
            get {
                return ResourceManager.GetString("Replay_Aucun_envoi_automatique_action_necessaire_88d02d3", resourceCulture);
            }
        }
        
        public static string Replay_Aucun_fichier_b960337 {
            get {
                return ResourceManager.GetString("Replay_Aucun_fichier_b960337", resourceCulture);
            }
        }
        
        public static string Replay_Aucun_fichier_dans_cette_categorie_c259383 {
            get {
                return ResourceManager.GetString("Replay_Aucun_fichier_dans_cette_categorie_c259383", resourceCulture);
            }
        }
        
        public static string Replay_Aucun_instrument_standard_configure_42746bb {
            get {
                return ResourceManager.GetString("Replay_Aucun_instrument_standard_configure_42746bb", resourceCulture);
            }
        }
        
        public static string Replay_aucune_donnee_5d73a10 {
            get {
                return ResourceManager.GetString("Replay_aucune_donnee_5d73a10", resourceCulture);
            }
        }
        
        public static string Replay_Aucune_donnee_conservee_pour_cette_journee_bee68f9 {
            get {
                return ResourceManager.GetString("Replay_Aucune_donnee_conservee_pour_cette_journee_bee68f9", resourceCulture);
            }
        }
        
        public static string Replay_Aucune_suppression_prevue_Vos_donnees_dans_IB_9ad1224 {
            get {
                return ResourceManager.GetString("Replay_Aucune_suppression_prevue_Vos_donnees_dans_IB_9ad1224", resourceCulture);
            }
        }
        
        public static string Replay_Audio_enabled_6e14cb0 {
            get {
                return ResourceManager.GetString("Replay_Audio_enabled_6e14cb0", resourceCulture);
            }
        }
        
        public static string Replay_Audio_references_1d912f2 {
            get {
                return ResourceManager.GetString("Replay_Audio_references_1d912f2", resourceCulture);
            }
        }
        
        public static string Replay_automatic_ebe8872 {
            get {
                return ResourceManager.GetString("Replay_automatic_ebe8872", resourceCulture);
            }
        }
        
        public static string Replay_AutoTrade_first_93fc51e {
            get {
                return ResourceManager.GetString("Replay_AutoTrade_first_93fc51e", resourceCulture);
            }
        }
        
        public static string Replay_AutoTrade_maximum_trend_age_seconds_5b72a8b {
            get {
                return ResourceManager.GetString("Replay_AutoTrade_maximum_trend_age_seconds_5b72a8b", resourceCulture);
            }
        }
        
        public static string Replay_AutoTrade_simulated_decisions_bc29f77 {
            get {
                return ResourceManager.GetString("Replay_AutoTrade_simulated_decisions_bc29f77", resourceCulture);
            }
        }
        
        public static string Replay_AutoTrade_stock_selection_d9f48d6 {
            get {
                return ResourceManager.GetString("Replay_AutoTrade_stock_selection_d9f48d6", resourceCulture);
            }
        }
        
        public static string Replay_AutoTrade_strategy_enabled_02c384b {
            get {
                return ResourceManager.GetString("Replay_AutoTrade_strategy_enabled_02c384b", resourceCulture);
            }
        }
        
        public static string Replay_AutoTrade_universe_and_timing_e290e5a {
            get {
                return ResourceManager.GetString("Replay_AutoTrade_universe_and_timing_e290e5a", resourceCulture);
            }
        }
        
        public static string Replay_Autres_operations_936ea8c {
            get {
                return ResourceManager.GetString("Replay_Autres_operations_936ea8c", resourceCulture);
            }
        }
        
        public static string Replay_Available_after_verification_19c0824 {
            get {
                return ResourceManager.GetString("Replay_Available_after_verification_19c0824", resourceCulture);
            }
        }
        
        public static string Replay_Available_contracts_choose_an_expiry_explicit_bf9e743 {
            get {
                return ResourceManager.GetString("Replay_Available_contracts_choose_an_expiry_explicit_bf9e743", resourceCulture);
            }
        }
        
        public static string Replay_Average_net_f98a475 {
            get {
                return ResourceManager.GetString("Replay_Average_net_f98a475", resourceCulture);
            }
        }
        
        public static string Replay_Avg_holding_min_7871f27 {
            get {
                return ResourceManager.GetString("Replay_Avg_holding_min_7871f27", resourceCulture);
            }
        }
        
        public static string Replay_B_A_ca677f5 {
            get {
                return ResourceManager.GetString("Replay_B_A_ca677f5", resourceCulture);
            }
        }
        
        public static string Replay_B_ae4f281 {
            get {
                return ResourceManager.GetString("Replay_B_ae4f281", resourceCulture);
            }
        }
        
        public static string Replay_Back_up_workstation_a30b686 {
            get {
                return ResourceManager.GetString("Replay_Back_up_workstation_a30b686", resourceCulture);
            }
        }
        
        public static string Replay_Backtest_c6e3b65 {
            get {
                return ResourceManager.GetString("Replay_Backtest_c6e3b65", resourceCulture);
            }
        }
        
        public static string Replay_Backtest_campaign_3da445c {
            get {
                return ResourceManager.GetString("Replay_Backtest_campaign_3da445c", resourceCulture);
            }
        }
        
        public static string Replay_Backtest_FTF_AutoTrade_1be3c8b {
            get {
                return ResourceManager.GetString("Replay_Backtest_FTF_AutoTrade_1be3c8b", resourceCulture);
            }
        }
        
        public static string Replay_Backtest_opened_for_0_Records_keeps_its_own_p_610c6fd {
            get {
                return ResourceManager.GetString("Replay_Backtest_opened_for_0_Records_keeps_its_own_p_610c6fd", resourceCulture);
            }
        }
        
        public static string Replay_Backtests_and_repairs_unlock_after_verificati_aa2dd7f {
            get {
                return ResourceManager.GetString("Replay_Backtests_and_repairs_unlock_after_verificati_aa2dd7f", resourceCulture);
            }
        }
        
        public static string Replay_Backup_dd96994 {
            get {
                return ResourceManager.GetString("Replay_Backup_dd96994", resourceCulture);
            }
        }
        
        public static string Replay_Backup_destination_be7b086 {
            get {
                return ResourceManager.GetString("Replay_Backup_destination_be7b086", resourceCulture);
            }
        }
        
        public static string Replay_Backup_recordings_are_read_only_Keep_the_veri_692fcd8 {
            get {
                return ResourceManager.GetString("Replay_Backup_recordings_are_read_only_Keep_the_veri_692fcd8", resourceCulture);
            }
        }
        
        public static string Replay_Backup_recordings_are_read_only_Playback_and__d503d15 {
            get {
                return ResourceManager.GetString("Replay_Backup_recordings_are_read_only_Playback_and__d503d15", resourceCulture);
            }
        }
        
        public static string Replay_Backup_recovery_7052a3d {
            get {
                return ResourceManager.GetString("Replay_Backup_recovery_7052a3d", resourceCulture);
            }
        }
        
        public static string Replay_Backup_retention_893a973 {
            get {
                return ResourceManager.GetString("Replay_Backup_retention_893a973", resourceCulture);
            }
        }
        
        public static string Replay_Backup_verified_Review_its_contents_before_re_1e2f39c {
            get {
                return ResourceManager.GetString("Replay_Backup_verified_Review_its_contents_before_re_1e2f39c", resourceCulture);
            }
        }
        
        public static string Replay_Backup_verified_Review_its_contents_before_re_fb5fc4c {
            get {
                return ResourceManager.GetString("Replay_Backup_verified_Review_its_contents_before_re_fb5fc4c", resourceCulture);
            }
        }
        
        public static string Replay_Backup_verified_This_older_copy_does_not_cove_015acd3 {
            get {
                return ResourceManager.GetString("Replay_Backup_verified_This_older_copy_does_not_cove_015acd3", resourceCulture);
            }
        }
        
        public static string Replay_Backup_verified_with_0_Review_Details_Scope_b_84a261b {
            get {
                return ResourceManager.GetString("Replay_Backup_verified_with_0_Review_Details_Scope_b_84a261b", resourceCulture);
            }
        }
        
        public static string Replay_Backups_include_account_identifiers_trading_h_d8df356 {
            get {
                return ResourceManager.GetString("Replay_Backups_include_account_identifiers_trading_h_d8df356", resourceCulture);
            }
        }
        
        public static string Replay_Benchmark_comparison_383bbb1 {
            get {
                return ResourceManager.GetString("Replay_Benchmark_comparison_383bbb1", resourceCulture);
            }
        }
        
        public static string Replay_Benchmark_in_this_source_7e2bd4e {
            get {
                return ResourceManager.GetString("Replay_Benchmark_in_this_source_7e2bd4e", resourceCulture);
            }
        }
        
        public static string Replay_Benchmark_USD_future_adc077d {
            get {
                return ResourceManager.GetString("Replay_Benchmark_USD_future_adc077d", resourceCulture);
            }
        }
        
        public static string Replay_Bilan_actualise_a_b10fc77 {
            get {
                return ResourceManager.GetString("Replay_Bilan_actualise_a_b10fc77", resourceCulture);
            }
        }
        
        public static string Replay_Blue_values_shared_by_all_observations_on_tha_bbbaa68 {
            get {
                return ResourceManager.GetString("Replay_Blue_values_shared_by_all_observations_on_tha_bbbaa68", resourceCulture);
            }
        }
        
        public static string Replay_Book_block_alert_53accea {
            get {
                return ResourceManager.GetString("Replay_Book_block_alert_53accea", resourceCulture);
            }
        }
        
        public static string Replay_Book_block_alert_quantity_34ba8b5 {
            get {
                return ResourceManager.GetString("Replay_Book_block_alert_quantity_34ba8b5", resourceCulture);
            }
        }
        
        public static string Replay_Book_block_event_bd32078 {
            get {
                return ResourceManager.GetString("Replay_Book_block_event_bd32078", resourceCulture);
            }
        }
        
        public static string Replay_Book_block_event_quantity_1bb0c38 {
            get {
                return ResourceManager.GetString("Replay_Book_block_event_quantity_1bb0c38", resourceCulture);
            }
        }
        
        public static string Replay_Both_source_coordinates_are_required_Negative_6aa1b07 {
            get {
                return ResourceManager.GetString("Replay_Both_source_coordinates_are_required_Negative_6aa1b07", resourceCulture);
            }
        }
        
        public static string Replay_bracket_accepted_7215719 {
            get {
                return ResourceManager.GetString("Replay_bracket_accepted_7215719", resourceCulture);
            }
        }
        
        public static string Replay_Bracket_execution_settings_554fd4b {
            get {
                return ResourceManager.GetString("Replay_Bracket_execution_settings_554fd4b", resourceCulture);
            }
        }
        
        public static string Replay_Bracket_to_close_paper_session_ba798cb {
            get {
                return ResourceManager.GetString("Replay_Bracket_to_close_paper_session_ba798cb", resourceCulture);
            }
        }
        
        public static string Replay_Broker_clock_estimate_42d48b4 {
            get {
                return ResourceManager.GetString("Replay_Broker_clock_estimate_42d48b4", resourceCulture);
            }
        }
        
        public static string Replay_Broker_connected_contract_lookup_only_Choose__aa1bf0a {
            get {
                return ResourceManager.GetString("Replay_Broker_connected_contract_lookup_only_Choose__aa1bf0a", resourceCulture);
            }
        }
        
        public static string Replay_Broker_disconnected_prepare_an_expiry_lookup__24750ce {
            get {
                return ResourceManager.GetString("Replay_Broker_disconnected_prepare_an_expiry_lookup__24750ce", resourceCulture);
            }
        }
        
        public static string Replay_Browse_archived_history_95c9cd2 {
            get {
                return ResourceManager.GetString("Replay_Browse_archived_history_95c9cd2", resourceCulture);
            }
        }
        
        public static string Replay_Browse_backtest_campaigns_7ae8d5a {
            get {
                return ResourceManager.GetString("Replay_Browse_backtest_campaigns_7ae8d5a", resourceCulture);
            }
        }
        
        public static string Replay_Browse_c1b20f5 {
            get {
                return ResourceManager.GetString("Replay_Browse_c1b20f5", resourceCulture);
            }
        }
        
        public static string Replay_Browse_session_history_c39f06b {
            get {
                return ResourceManager.GetString("Replay_Browse_session_history_c39f06b", resourceCulture);
            }
        }
        
        public static string Replay_Bundle_47cd5c9 {
            get {
                return ResourceManager.GetString("Replay_Bundle_47cd5c9", resourceCulture);
            }
        }
        
        public static string Replay_Bundle_entries_are_read_only_new_runs_are_sav_21ed48e {
            get {
                return ResourceManager.GetString("Replay_Bundle_entries_are_read_only_new_runs_are_sav_21ed48e", resourceCulture);
            }
        }
        
        public static string Replay_BUY_6bb45f3 {
            get {
                return ResourceManager.GetString("Replay_BUY_6bb45f3", resourceCulture);
            }
        }
        
        public static string Replay_Buy_7ceca51 {
            get {
                return ResourceManager.GetString("Replay_Buy_7ceca51", resourceCulture);
            }
        }
        
        public static string Replay_Buying_power_abddff6 {
            get {
                return ResourceManager.GetString("Replay_Buying_power_abddff6", resourceCulture);
            }
        }
        
        public static string Replay_By_entry_date_0dd8a89 {
            get {
                return ResourceManager.GetString("Replay_By_entry_date_0dd8a89", resourceCulture);
            }
        }
        
        public static string Replay_Calculating_account_history_20d1a96 {
            get {
                return ResourceManager.GetString("Replay_Calculating_account_history_20d1a96", resourceCulture);
            }
        }
        
        public static string Replay_Calculating_historical_sessions_08f710e {
            get {
                return ResourceManager.GetString("Replay_Calculating_historical_sessions_08f710e", resourceCulture);
            }
        }
        
        public static string Replay_Calculating_source_results_473494b {
            get {
                return ResourceManager.GetString("Replay_Calculating_source_results_473494b", resourceCulture);
            }
        }
        
        public static string Replay_Calendar_refresh_resolved_a_different_contrac_5df203c {
            get {
                return ResourceManager.GetString("Replay_Calendar_refresh_resolved_a_different_contrac_5df203c", resourceCulture);
            }
        }
        
        public static string Replay_Calendar_refresh_unavailable_for_0_1_acaec6b {
            get {
                return ResourceManager.GetString("Replay_Calendar_refresh_unavailable_for_0_1_acaec6b", resourceCulture);
            }
        }
        
        public static string Replay_campaign_23f43ae {
            get {
                return ResourceManager.GetString("Replay_campaign_23f43ae", resourceCulture);
            }
        }
        
        public static string Replay_campaign_23f43ae_Plural {
            get {
                return ResourceManager.GetString("Replay_campaign_23f43ae_Plural", resourceCulture);
            }
        }
        
        public static string Replay_Campaigns_a747903 {
            get {
                return ResourceManager.GetString("Replay_Campaigns_a747903", resourceCulture);
            }
        }
        
        public static string Replay_Cancel_77dfd21 {
            get {
                return ResourceManager.GetString("Replay_Cancel_77dfd21", resourceCulture);
            }
        }
        
        public static string Replay_Cancel_backup_work_40c2304 {
            get {
                return ResourceManager.GetString("Replay_Cancel_backup_work_40c2304", resourceCulture);
            }
        }
        
        public static string Replay_Cancel_lookup_821a49d {
            get {
                return ResourceManager.GetString("Replay_Cancel_lookup_821a49d", resourceCulture);
            }
        }
        
        public static string Replay_Cancel_operation_37aa44a {
            get {
                return ResourceManager.GetString("Replay_Cancel_operation_37aa44a", resourceCulture);
            }
        }
        
        public static string Replay_Cancel_running_action_b4d438d {
            get {
                return ResourceManager.GetString("Replay_Cancel_running_action_b4d438d", resourceCulture);
            }
        }
        
        public static string Replay_Cancel_work_93e7b38 {
            get {
                return ResourceManager.GetString("Replay_Cancel_work_93e7b38", resourceCulture);
            }
        }
        
        public static string Replay_Cancellation_requested_for_the_running_action_d2caa10 {
            get {
                return ResourceManager.GetString("Replay_Cancellation_requested_for_the_running_action_d2caa10", resourceCulture);
            }
        }
        
        public static string Replay_Cancelled_before_deletion_started_Preview_aga_0a1b639 {
            get {
                return ResourceManager.GetString("Replay_Cancelled_before_deletion_started_Preview_aga_0a1b639", resourceCulture);
            }
        }
        
        public static string Replay_Candidate_admission_ee0e6a2 {
            get {
                return ResourceManager.GetString("Replay_Candidate_admission_ee0e6a2", resourceCulture);
            }
        }
        
        public static string Replay_Candidates_b5bf806 {
            get {
                return ResourceManager.GetString("Replay_Candidates_b5bf806", resourceCulture);
            }
        }
        
        public static string Replay_Cannot_export_b1c1788 {
            get {
                return ResourceManager.GetString("Replay_Cannot_export_b1c1788", resourceCulture);
            }
        }
        
        public static string Replay_Capture_again_after_changing_export_settings_a7b72bd {
            get {
                return ResourceManager.GetString("Replay_Capture_again_after_changing_export_settings_a7b72bd", resourceCulture);
            }
        }
        
        public static string Replay_Capture_and_confirm_a_valid_export_review_fir_a9b31e1 {
            get {
                return ResourceManager.GetString("Replay_Capture_and_confirm_a_valid_export_review_fir_a9b31e1", resourceCulture);
            }
        }
        
        public static string Replay_Capture_f9708e7 {
            get {
                return ResourceManager.GetString("Replay_Capture_f9708e7", resourceCulture);
            }
        }
        
        public static string Replay_Capture_review_afd2442 {
            get {
                return ResourceManager.GetString("Replay_Capture_review_afd2442", resourceCulture);
            }
        }
        
        public static string Replay_Capture_the_current_workspace_82b0582 {
            get {
                return ResourceManager.GetString("Replay_Capture_the_current_workspace_82b0582", resourceCulture);
            }
        }
        
        public static string Replay_Capture_this_workstations_data_review_its_leg_e1481ec {
            get {
                return ResourceManager.GetString("Replay_Capture_this_workstations_data_review_its_leg_e1481ec", resourceCulture);
            }
        }
        
        public static string Replay_CaptureClosed {
            get {
                return ResourceManager.GetString("Replay_CaptureClosed", resourceCulture);
            }
        }
        
        public static string Replay_Captured_0_u_IB_Desk_1_ae432d3 {
            get {
                return ResourceManager.GetString("Replay_Captured_0_u_IB_Desk_1_ae432d3", resourceCulture);
            }
        }
        
        public static string Replay_Captured_e3d85d3 {
            get {
                return ResourceManager.GetString("Replay_Captured_e3d85d3", resourceCulture);
            }
        }
        
        public static string Replay_Captured_workspace_c988ef3 {
            get {
                return ResourceManager.GetString("Replay_Captured_workspace_c988ef3", resourceCulture);
            }
        }
        
        public static string Replay_CaptureOpen {
            get {
                return ResourceManager.GetString("Replay_CaptureOpen", resourceCulture);
            }
        }
        
        public static string Replay_CaptureUnknown {
            get {
                return ResourceManager.GetString("Replay_CaptureUnknown", resourceCulture);
            }
        }
        
        public static string Replay_Capturing_the_current_desk_for_parameter_revi_f5216df {
            get {
                return ResourceManager.GetString("Replay_Capturing_the_current_desk_for_parameter_revi_f5216df", resourceCulture);
            }
        }
        
        public static string Replay_Case_0_0c657a5 {
            get {
                return ResourceManager.GetString("Replay_Case_0_0c657a5", resourceCulture);
            }
        }
        
        public static string Replay_Catch_up_within_minutes_05ef07e {
            get {
                return ResourceManager.GetString("Replay_Catch_up_within_minutes_05ef07e", resourceCulture);
            }
        }
    }
}
