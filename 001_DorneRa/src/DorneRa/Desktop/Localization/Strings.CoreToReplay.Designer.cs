namespace DorneRa.Desktop.Localization {
    public partial class Strings {

        public static string Core_TradeWindowIsUnavailableFor_58a674 {
            get {
                return ResourceManager.GetString("Core_TradeWindowIsUnavailableFor_58a674", resourceCulture);
            }
        }

        public static string Core_TradingCaptureHasNoAcknowledged_524ae3 {
            get {
                return ResourceManager.GetString("Core_TradingCaptureHasNoAcknowledged_524ae3", resourceCulture);
            }
        }

        public static string Core_TradingIsUnavailable_aa58ce {
            get {
                return ResourceManager.GetString("Core_TradingIsUnavailable_aa58ce", resourceCulture);
            }
        }

        public static string Core_Unavailable_3aa34f {
            get {
                return ResourceManager.GetString("Core_Unavailable_3aa34f", resourceCulture);
            }
        }

        public static string Core_Unknown_b23a6a {
            get {
                return ResourceManager.GetString("Core_Unknown_b23a6a", resourceCulture);
            }
        }

        public static string Core_UnreadableEntries_b9f73f {
            get {
                return ResourceManager.GetString("Core_UnreadableEntries_b9f73f", resourceCulture);
            }
        }

        public static string Core_UpdateStatusIsNotAvailable_eec04d {
            get {
                return ResourceManager.GetString("Core_UpdateStatusIsNotAvailable_eec04d", resourceCulture);
            }
        }

        public static string Core_WaveAudio_dba5cd {
            get {
                return ResourceManager.GetString("Core_WaveAudio_dba5cd", resourceCulture);
            }
        }

        public static string Core_Weekview_3bf184 {
            get {
                return ResourceManager.GetString("Core_Weekview_3bf184", resourceCulture);
            }
        }

        public static string Core_Weekview_ea1a56 {
            get {
                return ResourceManager.GetString("Core_Weekview_ea1a56", resourceCulture);
            }
        }

        public static string Core_WeekviewLayoutCouldNotBe_5be253 {
            get {
                return ResourceManager.GetString("Core_WeekviewLayoutCouldNotBe_5be253", resourceCulture);
            }
        }

        public static string Core_WindowLayoutSaveFailed_5e8a01 {
            get {
                return ResourceManager.GetString("Core_WindowLayoutSaveFailed_5e8a01", resourceCulture);
            }
        }

        public static string Core_WindowStateSaveFailedDuring_a459e3 {
            get {
                return ResourceManager.GetString("Core_WindowStateSaveFailedDuring_a459e3", resourceCulture);
            }
        }

        public static string Core_Working_5474ee {
            get {
                return ResourceManager.GetString("Core_Working_5474ee", resourceCulture);
            }
        }

        public static string Core_WorkspaceSavedLocally_221a4a {
            get {
                return ResourceManager.GetString("Core_WorkspaceSavedLocally_221a4a", resourceCulture);
            }
        }

        public static string Execution_Designate {
            get {
                return ResourceManager.GetString("Execution_Designate", resourceCulture);
            }
        }

        public static string Execution_DesignateFailed {
            get {
                return ResourceManager.GetString("Execution_DesignateFailed", resourceCulture);
            }
        }

        public static string Execution_None {
            get {
                return ResourceManager.GetString("Execution_None", resourceCulture);
            }
        }

        public static string Execution_OtherComputer {
            get {
                return ResourceManager.GetString("Execution_OtherComputer", resourceCulture);
            }
        }

        public static string Execution_RunOnComputer {
            get {
                return ResourceManager.GetString("Execution_RunOnComputer", resourceCulture);
            }
        }

        public static string Execution_ThisComputer {
            get {
                return ResourceManager.GetString("Execution_ThisComputer", resourceCulture);
            }
        }

        public static string Execution_Title {
            get {
                return ResourceManager.GetString("Execution_Title", resourceCulture);
            }
        }

        public static string Instrument_AcquisitionHours {
            get {
                return ResourceManager.GetString("Instrument_AcquisitionHours", resourceCulture);
            }
        }

        public static string Instrument_SessionClosed {
            get {
                return ResourceManager.GetString("Instrument_SessionClosed", resourceCulture);
            }
        }

        public static string Instrument_SessionHoursUnavailable {
            get {
                return ResourceManager.GetString("Instrument_SessionHoursUnavailable", resourceCulture);
            }
        }

        public static string Instrument_SessionPreMarketBadge {
            get {
                return ResourceManager.GetString("Instrument_SessionPreMarketBadge", resourceCulture);
            }
        }

        public static string Instrument_SessionZoneUnavailable {
            get {
                return ResourceManager.GetString("Instrument_SessionZoneUnavailable", resourceCulture);
            }
        }

        public static string Replay_0_0_traites_f606701 {
            get {
                return ResourceManager.GetString("Replay_0_0_traites_f606701", resourceCulture);
            }
        }
        
        public static string Replay_0_1_2_3_4_bars_5_N0_trades_6_N0_quotes_7_N0_5f9400d {
            get {
                return ResourceManager.GetString("Replay_0_1_2_3_4_bars_5_N0_trades_6_N0_quotes_7_N0_5f9400d", resourceCulture);
            }
        }
        
        public static string Replay_0_1_2_copies_c03aead {
            get {
                return ResourceManager.GetString("Replay_0_1_2_copies_c03aead", resourceCulture);
            }
        }
        
        public static string Replay_0_1_2_FTF_blocks_3_AutoTrade_decisions_4_acce_6816225 {
            get {
                return ResourceManager.GetString("Replay_0_1_2_FTF_blocks_3_AutoTrade_decisions_4_acce_6816225", resourceCulture);
            }
        }
        
        public static string Replay_0_1_2_N0_bytes_02371ed {
            get {
                return ResourceManager.GetString("Replay_0_1_2_N0_bytes_02371ed", resourceCulture);
            }
        }
        
        public static string Replay_0_1_consumed_blocks_2_13_bars_in_the_unfinish_ba92fee {
            get {
                return ResourceManager.GetString("Replay_0_1_consumed_blocks_2_13_bars_in_the_unfinish_ba92fee", resourceCulture);
            }
        }
        
        public static string Replay_0_1_fee_2_3_c00df3f {
            get {
                return ResourceManager.GetString("Replay_0_1_fee_2_3_c00df3f", resourceCulture);
            }
        }
        
        public static string Replay_0_1_IB_Desk_2_71db1aa {
            get {
                return ResourceManager.GetString("Replay_0_1_IB_Desk_2_71db1aa", resourceCulture);
            }
        }
        
        public static string Replay_0_1_instruments_5c98fe6 {
            get {
                return ResourceManager.GetString("Replay_0_1_instruments_5c98fe6", resourceCulture);
            }
        }
        
        public static string Replay_0_1_market_decisions_2_accepted_entries_f77553a {
            get {
                return ResourceManager.GetString("Replay_0_1_market_decisions_2_accepted_entries_f77553a", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_2_N0_of_3_N0_870a6e3 {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_2_N0_of_3_N0_870a6e3", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_bytes_removed_during_this_attempt_Rece_5daa7b9 {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_bytes_removed_during_this_attempt_Rece_5daa7b9", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_captured_rows_2_u_3_N0_blocking_errors_dfb3aea {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_captured_rows_2_u_3_N0_blocking_errors_dfb3aea", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_completed_source_trades_entry_dates_2__24a9505 {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_completed_source_trades_entry_dates_2__24a9505", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_events_2_HH_mm_ss_3_HH_mm_ss_UTC_4_33173ce {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_events_2_HH_mm_ss_3_HH_mm_ss_UTC_4_33173ce", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_files_542fbe0 {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_files_542fbe0", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_observations_on_2_N0_dates_through_3_y_a7bf732 {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_observations_on_2_N0_dates_through_3_y_a7bf732", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_recorded_sessions_through_2_yyyy_MM_dd_5efb62c {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_recorded_sessions_through_2_yyyy_MM_dd_5efb62c", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_rows_2_archived_copy_3_97e04e0 {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_rows_2_archived_copy_3_97e04e0", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_rows_2_c479819 {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_rows_2_c479819", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_rows_2_N1_KB_3_7cf48ad {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_rows_2_N1_KB_3_7cf48ad", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_rows_2_yyyy_MM_dd_HH_mm_UTC_3_d5c37d2 {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_rows_2_yyyy_MM_dd_HH_mm_UTC_3_d5c37d2", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N0_source_rows_saved_copy_2_dc2637f {
            get {
                return ResourceManager.GetString("Replay_0_1_N0_source_rows_saved_copy_2_dc2637f", resourceCulture);
            }
        }
        
        public static string Replay_0_1_N4_2_Bid_3_N4_Ask_4_N4_Trend_5_de90862 {
            get {
                return ResourceManager.GetString("Replay_0_1_N4_2_Bid_3_N4_Ask_4_N4_Trend_5_de90862", resourceCulture);
            }
        }
        
        public static string Replay_0_1_quantity_2_3_slots_4_5_528f694 {
            get {
                return ResourceManager.GetString("Replay_0_1_quantity_2_3_slots_4_5_528f694", resourceCulture);
            }
        }
        
        public static string Replay_0_1_Quantity_2_Entry_3_N4_Stop_4_N4_Target_5__627b34e {
            get {
                return ResourceManager.GetString("Replay_0_1_Quantity_2_Entry_3_N4_Stop_4_N4_Target_5__627b34e", resourceCulture);
            }
        }
        
        public static string Replay_0_1_recording_2_608dfb4 {
            get {
                return ResourceManager.GetString("Replay_0_1_recording_2_608dfb4", resourceCulture);
            }
        }
        
        public static string Replay_0_1_Replay_prefix_2_events_3_u_df46228 {
            get {
                return ResourceManager.GetString("Replay_0_1_Replay_prefix_2_events_3_u_df46228", resourceCulture);
            }
        }
        
        public static string Replay_0_1_sur_ce_poste_e3f6db0 {
            get {
                return ResourceManager.GetString("Replay_0_1_sur_ce_poste_e3f6db0", resourceCulture);
            }
        }
        
        public static string Replay_0_1_u_2_N0_bytes_3_N0_replay_events_4_ddf77a0 {
            get {
                return ResourceManager.GetString("Replay_0_1_u_2_N0_bytes_3_N0_replay_events_4_ddf77a0", resourceCulture);
            }
        }
        
        public static string Replay_0_1_warmup_2_N0_study_3_N0_recorded_context_4_da0eed7 {
            get {
                return ResourceManager.GetString("Replay_0_1_warmup_2_N0_study_3_N0_recorded_context_4_da0eed7", resourceCulture);
            }
        }
        
        public static string Replay_0_1_yyyy_MM_dd_HH_mm_ss_UTC_2_yyyy_MM_dd_HH_m_9a8d2e2 {
            get {
                return ResourceManager.GetString("Replay_0_1_yyyy_MM_dd_HH_mm_ss_UTC_2_yyyy_MM_dd_HH_m_9a8d2e2", resourceCulture);
            }
        }
        
        public static string Replay_0_1_yyyy_MM_dd_HH_mm_UTC_2_0d90803 {
            get {
                return ResourceManager.GetString("Replay_0_1_yyyy_MM_dd_HH_mm_UTC_2_0d90803", resourceCulture);
            }
        }
        
        public static string Replay_0_added_to_the_selected_recording_7be5383 {
            get {
                return ResourceManager.GetString("Replay_0_added_to_the_selected_recording_7be5383", resourceCulture);
            }
        }
        
        public static string Replay_0_backtest_0da75e9 {
            get {
                return ResourceManager.GetString("Replay_0_backtest_0da75e9", resourceCulture);
            }
        }
        
        public static string Replay_0_Captured_1_O_SHA_256_2_bb8b21f {
            get {
                return ResourceManager.GetString("Replay_0_Captured_1_O_SHA_256_2_bb8b21f", resourceCulture);
            }
        }
        
        public static string Replay_0_captured_1_yyyy_MM_dd_HH_mm_ss_UTC_2_N0_eve_5579605 {
            get {
                return ResourceManager.GetString("Replay_0_captured_1_yyyy_MM_dd_HH_mm_ss_UTC_2_N0_eve_5579605", resourceCulture);
            }
        }
        
        public static string Replay_0_cases_queued_Creation_uses_the_current_reco_d7ae7b3 {
            get {
                return ResourceManager.GetString("Replay_0_cases_queued_Creation_uses_the_current_reco_d7ae7b3", resourceCulture);
            }
        }
        
        public static string Replay_0_cases_queued_Edit_the_settings_and_add_anot_d0c9b9f {
            get {
                return ResourceManager.GetString("Replay_0_cases_queued_Edit_the_settings_and_add_anot_d0c9b9f", resourceCulture);
            }
        }
        
        public static string Replay_0_Cash_1_N2_Gross_realized_2_N2_Fees_3_N2_Unr_1e8b0d9 {
            get {
                return ResourceManager.GetString("Replay_0_Cash_1_N2_Gross_realized_2_N2_Fees_3_N2_Unr_1e8b0d9", resourceCulture);
            }
        }
        
        public static string Replay_0_cloud_recording_s_One_entry_per_UTC_day_con_6a3a7b2 {
            get {
                return ResourceManager.GetString("Replay_0_cloud_recording_s_One_entry_per_UTC_day_con_6a3a7b2", resourceCulture);
            }
        }
        
        public static string Replay_0_compatible_unexpired_contracts_Select_an_ex_a9246aa {
            get {
                return ResourceManager.GetString("Replay_0_compatible_unexpired_contracts_Select_an_ex_a9246aa", resourceCulture);
            }
        }
        
        public static string Replay_0_configured_stocks_unavailable_here_1_Load_t_941b7c5 {
            get {
                return ResourceManager.GetString("Replay_0_configured_stocks_unavailable_here_1_Load_t_941b7c5", resourceCulture);
            }
        }
        
        public static string Replay_0_conId_1_2_3695d77 {
            get {
                return ResourceManager.GetString("Replay_0_conId_1_2_3695d77", resourceCulture);
            }
        }
        
        public static string Replay_0_date_de_reception_00d8085 {
            get {
                return ResourceManager.GetString("Replay_0_date_de_reception_00d8085", resourceCulture);
            }
        }
        
        public static string Replay_0_dd_MM_yyyy_1_dd_MM_yyyy_2_seances_33ac508 {
            get {
                return ResourceManager.GetString("Replay_0_dd_MM_yyyy_1_dd_MM_yyyy_2_seances_33ac508", resourceCulture);
            }
        }
        
        public static string Replay_0_en_cours_ecrit_directement_dans_le_fichier__d34f716 {
            get {
                return ResourceManager.GetString("Replay_0_en_cours_ecrit_directement_dans_le_fichier__d34f716", resourceCulture);
            }
        }
        
        public static string Replay_0_events_1_source_2_57d0d0b {
            get {
                return ResourceManager.GetString("Replay_0_events_1_source_2_57d0d0b", resourceCulture);
            }
        }
        
        public static string Replay_0_HH_mm_ss_1_2_3_4_5_N4_6_fee_7_N2_8_d0c0138 {
            get {
                return ResourceManager.GetString("Replay_0_HH_mm_ss_1_2_3_4_5_N4_6_fee_7_N2_8_d0c0138", resourceCulture);
            }
        }
        
        public static string Replay_0_HH_mm_ss_UTC_1_2_3_quantity_4_remaining_5_6_12c006c {
            get {
                return ResourceManager.GetString("Replay_0_HH_mm_ss_UTC_1_2_3_quantity_4_remaining_5_6_12c006c", resourceCulture);
            }
        }
        
        public static string Replay_0_IB_Desk_1_2_u_3_u_d16998a {
            get {
                return ResourceManager.GetString("Replay_0_IB_Desk_1_2_u_3_u_d16998a", resourceCulture);
            }
        }
        
        public static string Replay_0_instruments_saved_1_yyyy_MM_dd_HH_mm_UTC_7bd5c88 {
            get {
                return ResourceManager.GetString("Replay_0_instruments_saved_1_yyyy_MM_dd_HH_mm_UTC_7bd5c88", resourceCulture);
            }
        }
        
        public static string Replay_0_is_already_present_in_this_recording_Use_re_7a2d054 {
            get {
                return ResourceManager.GetString("Replay_0_is_already_present_in_this_recording_Use_re_7a2d054", resourceCulture);
            }
        }
        
        public static string Replay_0_journee_1_conservee_2_Volume_estime_dans_le_c787c15 {
            get {
                return ResourceManager.GetString("Replay_0_journee_1_conservee_2_Volume_estime_dans_le_c787c15", resourceCulture);
            }
        }
        
        public static string Replay_0_MM_dd_HH_mm_ss_fff_UTC_1_2_935b3e2 {
            get {
                return ResourceManager.GetString("Replay_0_MM_dd_HH_mm_ss_fff_UTC_1_2_935b3e2", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_1_N0_of_2_N0_3f29e2c {
            get {
                return ResourceManager.GetString("Replay_0_N0_1_N0_of_2_N0_3f29e2c", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_additional_source_fields_are_preserved_a_6d58b0e {
            get {
                return ResourceManager.GetString("Replay_0_N0_additional_source_fields_are_preserved_a_6d58b0e", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_bytes_87303a6 {
            get {
                return ResourceManager.GetString("Replay_0_N0_bytes_87303a6", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_campaigns_1_N0_campaign_cases_2_N0_campa_5ba5a63 {
            get {
                return ResourceManager.GetString("Replay_0_N0_campaigns_1_N0_campaign_cases_2_N0_campa_5ba5a63", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_compatible_selected_contracts_1_N0_avail_0a6f161 {
            get {
                return ResourceManager.GetString("Replay_0_N0_compatible_selected_contracts_1_N0_avail_0a6f161", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_dates_with_a_common_net_value_1_N0_dates_1b1c512 {
            get {
                return ResourceManager.GetString("Replay_0_N0_dates_with_a_common_net_value_1_N0_dates_1b1c512", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_deja_present_s_1_N0_instrument_s_configu_680561f {
            get {
                return ResourceManager.GetString("Replay_0_N0_deja_present_s_1_N0_instrument_s_configu_680561f", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_eligible_copies_1_N0_bytes_2_N0_retained_53fc9ad {
            get {
                return ResourceManager.GetString("Replay_0_N0_eligible_copies_1_N0_bytes_2_N0_retained_53fc9ad", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_errors_1_N0_warnings_2_N0_distinct_label_ff48cb5 {
            get {
                return ResourceManager.GetString("Replay_0_N0_errors_1_N0_warnings_2_N0_distinct_label_ff48cb5", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_errors_1_N0_warnings_2_N0_distinct_obser_d6b896a {
            get {
                return ResourceManager.GetString("Replay_0_N0_errors_1_N0_warnings_2_N0_distinct_obser_d6b896a", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_errors_1_N0_warnings_2_N0_distinct_sourc_13687f4 {
            get {
                return ResourceManager.GetString("Replay_0_N0_errors_1_N0_warnings_2_N0_distinct_sourc_13687f4", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_files_1_f89b399 {
            get {
                return ResourceManager.GetString("Replay_0_N0_files_1_f89b399", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_files_1_N0_bytes_dceca43 {
            get {
                return ResourceManager.GetString("Replay_0_N0_files_1_N0_bytes_dceca43", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_more_errors_see_full_review_in_tooltip_8abcd92 {
            get {
                return ResourceManager.GetString("Replay_0_N0_more_errors_see_full_review_in_tooltip_8abcd92", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_numeric_values_are_non_finite_NaN_INF_an_22b19ce {
            get {
                return ResourceManager.GetString("Replay_0_N0_numeric_values_are_non_finite_NaN_INF_an_22b19ce", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_recorded_5_sec_bars_1_N0_trade_prints_2_b4b6f88 {
            get {
                return ResourceManager.GetString("Replay_0_N0_recorded_5_sec_bars_1_N0_trade_prints_2_b4b6f88", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_recorded_dates_52d7ae3 {
            get {
                return ResourceManager.GetString("Replay_0_N0_recorded_dates_52d7ae3", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_recorded_entry_dates_1_cc764b1 {
            get {
                return ResourceManager.GetString("Replay_0_N0_recorded_entry_dates_1_cc764b1", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_result_s_Resolve_one_then_add_it_to_the__aa670af {
            get {
                return ResourceManager.GetString("Replay_0_N0_result_s_Resolve_one_then_add_it_to_the__aa670af", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_saved_source_copies_1_N0_selected_2_N0_r_1b8e513 {
            get {
                return ResourceManager.GetString("Replay_0_N0_saved_source_copies_1_N0_selected_2_N0_r_1b8e513", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_source_errors_block_analysis_of_the_comp_95e2cf8 {
            get {
                return ResourceManager.GetString("Replay_0_N0_source_errors_block_analysis_of_the_comp_95e2cf8", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_source_errors_block_analysis_of_the_comp_9c630f4 {
            get {
                return ResourceManager.GetString("Replay_0_N0_source_errors_block_analysis_of_the_comp_9c630f4", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_source_errors_block_analysis_of_the_comp_d19e570 {
            get {
                return ResourceManager.GetString("Replay_0_N0_source_errors_block_analysis_of_the_comp_d19e570", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_source_rows_1_N0_mapped_2_N0_preserved_3_9202cf8 {
            get {
                return ResourceManager.GetString("Replay_0_N0_source_rows_1_N0_mapped_2_N0_preserved_3_9202cf8", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_unchanged_bid_ask_observations_1_N0_olde_d4f3eff {
            get {
                return ResourceManager.GetString("Replay_0_N0_unchanged_bid_ask_observations_1_N0_olde_d4f3eff", resourceCulture);
            }
        }
        
        public static string Replay_0_N0_warmup_events_1_N0_FTF_blocks_consumed_b_b53ed45 {
            get {
                return ResourceManager.GetString("Replay_0_N0_warmup_events_1_N0_FTF_blocks_consumed_b_b53ed45", resourceCulture);
            }
        }
        
        public static string Replay_0_N1_KB_a8af62f {
            get {
                return ResourceManager.GetString("Replay_0_N1_KB_a8af62f", resourceCulture);
            }
        }
        
        public static string Replay_0_N1_MB_e208a6a {
            get {
                return ResourceManager.GetString("Replay_0_N1_MB_e208a6a", resourceCulture);
            }
        }
        
        public static string Replay_0_no_quote_at_this_position_f54d142 {
            get {
                return ResourceManager.GetString("Replay_0_no_quote_at_this_position_f54d142", resourceCulture);
            }
        }
        
        public static string Replay_0_of_1_2_Full_evidence_remains_in_the_saved_r_f2fc14e {
            get {
                return ResourceManager.GetString("Replay_0_of_1_2_Full_evidence_remains_in_the_saved_r_f2fc14e", resourceCulture);
            }
        }
        
        public static string Replay_0_order_unknown_70a9978 {
            get {
                return ResourceManager.GetString("Replay_0_order_unknown_70a9978", resourceCulture);
            }
        }
        
        public static string Replay_0_Original_copy_1_2_N0_present_files_3_N0_mis_1a4994b {
            get {
                return ResourceManager.GetString("Replay_0_Original_copy_1_2_N0_present_files_3_N0_mis_1a4994b", resourceCulture);
            }
        }
        
        public static string Replay_0_recorded_sessions_2cd0661 {
            get {
                return ResourceManager.GetString("Replay_0_recorded_sessions_2cd0661", resourceCulture);
            }
        }
        
        public static string Replay_0_recording_s_added_Select_one_then_load_it_6a9d4d7 {
            get {
                return ResourceManager.GetString("Replay_0_recording_s_added_Select_one_then_load_it_6a9d4d7", resourceCulture);
            }
        }
        
        public static string Replay_0_recording_s_available_Select_one_then_load__274f472 {
            get {
                return ResourceManager.GetString("Replay_0_recording_s_available_Select_one_then_load__274f472", resourceCulture);
            }
        }
        
        public static string Replay_0_relative_1_N4_quantity_2_3_47a6cb0 {
            get {
                return ResourceManager.GetString("Replay_0_relative_1_N4_quantity_2_3_47a6cb0", resourceCulture);
            }
        }
        
        public static string Replay_0_replay_recordings_1_N0_replay_events_2_N0_o_28f117c {
            get {
                return ResourceManager.GetString("Replay_0_replay_recordings_1_N0_replay_events_2_N0_o_28f117c", resourceCulture);
            }
        }
        
        public static string Replay_0_rows_d260cdc {
            get {
                return ResourceManager.GetString("Replay_0_rows_d260cdc", resourceCulture);
            }
        }
        
        public static string Replay_0_saved_1_yyyy_MM_dd_HH_mm_ss_UTC_4cfc50b {
            get {
                return ResourceManager.GetString("Replay_0_saved_1_yyyy_MM_dd_HH_mm_ss_UTC_4cfc50b", resourceCulture);
            }
        }
        
        public static string Replay_0_saved_1_yyyy_MM_dd_HH_mm_ss_UTC_sizes_in_lo_45183cb {
            get {
                return ResourceManager.GetString("Replay_0_saved_1_yyyy_MM_dd_HH_mm_ss_UTC_sizes_in_lo_45183cb", resourceCulture);
            }
        }
        
        public static string Replay_0_saved_1_yyyy_MM_dd_HH_mm_ss_UTC_sizes_in_lo_9086f8a {
            get {
                return ResourceManager.GetString("Replay_0_saved_1_yyyy_MM_dd_HH_mm_ss_UTC_sizes_in_lo_9086f8a", resourceCulture);
            }
        }
        
        public static string Replay_0_saved_cards_1_on_this_desk_2_absent_3_curre_da570a4 {
            get {
                return ResourceManager.GetString("Replay_0_saved_cards_1_on_this_desk_2_absent_3_curre_da570a4", resourceCulture);
            }
        }
        
        public static string Replay_0_saved_runs_Saving_is_explicit_changing_or_r_c960b53 {
            get {
                return ResourceManager.GetString("Replay_0_saved_runs_Saving_is_explicit_changing_or_r_c960b53", resourceCulture);
            }
        }
        
        public static string Replay_0_selectionnes_1_f2a4992 {
            get {
                return ResourceManager.GetString("Replay_0_selectionnes_1_f2a4992", resourceCulture);
            }
        }
        
        public static string Replay_0_SHA_256_1_85cf4be {
            get {
                return ResourceManager.GetString("Replay_0_SHA_256_1_85cf4be", resourceCulture);
            }
        }
        
        public static string Replay_0_sorted_by_exact_UTC_time_newest_first_Expor_543e760 {
            get {
                return ResourceManager.GetString("Replay_0_sorted_by_exact_UTC_time_newest_first_Expor_543e760", resourceCulture);
            }
        }
        
        public static string Replay_0_source_1_broker_time_unparsed_2_2bebe2e {
            get {
                return ResourceManager.GetString("Replay_0_source_1_broker_time_unparsed_2_2bebe2e", resourceCulture);
            }
        }
        
        public static string Replay_0_source_coordinate_rows_1_mapped_2_preserved_c66850a {
            get {
                return ResourceManager.GetString("Replay_0_source_coordinate_rows_1_mapped_2_preserved_c66850a", resourceCulture);
            }
        }
        
        public static string Replay_0_source_date_1_yyyy_MM_dd_3a66ef8 {
            get {
                return ResourceManager.GetString("Replay_0_source_date_1_yyyy_MM_dd_3a66ef8", resourceCulture);
            }
        }
        
        public static string Replay_0_Source_net_1_Gross_2_Commission_3_Average_n_925beaf {
            get {
                return ResourceManager.GetString("Replay_0_Source_net_1_Gross_2_Commission_3_Average_n_925beaf", resourceCulture);
            }
        }
        
        public static string Replay_0_terminee_1_instrument_s_traite_s_2_echec_s__1def2ef {
            get {
                return ResourceManager.GetString("Replay_0_terminee_1_instrument_s_traite_s_2_echec_s__1def2ef", resourceCulture);
            }
        }
        
        public static string Replay_0_utilises_par_IB_Desk_b6d914c {
            get {
                return ResourceManager.GetString("Replay_0_utilises_par_IB_Desk_b6d914c", resourceCulture);
            }
        }
        
        public static string Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_4_5_625a1ac {
            get {
                return ResourceManager.GetString("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_4_5_625a1ac", resourceCulture);
            }
        }
        
        public static string Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_f48d318 {
            get {
                return ResourceManager.GetString("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_f48d318", resourceCulture);
            }
        }
        
        public static string Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_7eab291 {
            get {
                return ResourceManager.GetString("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_7eab291", resourceCulture);
            }
        }
        
        public static string Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_N0_events_2ecb7ce {
            get {
                return ResourceManager.GetString("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_N0_events_2ecb7ce", resourceCulture);
            }
        }
    }
}
