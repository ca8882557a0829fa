namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Trade_CS_Choose_the_market_source_instrument_a7411f {
            get {
                return ResourceManager.GetString("Trade_CS_Choose_the_market_source_instrument_a7411f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_today_or_an_earlier_UTC_day_for_recorde_b087a1 {
            get {
                return ResourceManager.GetString("Trade_CS_Choose_today_or_an_earlier_UTC_day_for_recorde_b087a1", resourceCulture);
            }
        }
        
        public static string Trade_CS_Classification_saved_826997 {
            get {
                return ResourceManager.GetString("Trade_CS_Classification_saved_826997", resourceCulture);
            }
        }
        
        public static string Trade_CS_Close_bbfa77 {
            get {
                return ResourceManager.GetString("Trade_CS_Close_bbfa77", resourceCulture);
            }
        }
        
        public static string Trade_CS_Closed_88d86b {
            get {
                return ResourceManager.GetString("Trade_CS_Closed_88d86b", resourceCulture);
            }
        }
        
        public static string Trade_CS_Closing_dates_0_strategy_attributed_to_the_ope_d3711c {
            get {
                return ResourceManager.GetString("Trade_CS_Closing_dates_0_strategy_attributed_to_the_ope_d3711c", resourceCulture);
            }
        }
        
        public static string Trade_CS_Closing_stopped_bc4efb {
            get {
                return ResourceManager.GetString("Trade_CS_Closing_stopped_bc4efb", resourceCulture);
            }
        }
        
        public static string Trade_CS_collecting_market_context_ecf4ae {
            get {
                return ResourceManager.GetString("Trade_CS_collecting_market_context_ecf4ae", resourceCulture);
            }
        }
        
        public static string Trade_CS_Combined_priority_0_Members_1_2_The_attempt_li_cec8ce {
            get {
                return ResourceManager.GetString("Trade_CS_Combined_priority_0_Members_1_2_The_attempt_li_cec8ce", resourceCulture);
            }
        }
        
        public static string Trade_CS_Compact_table_bd1734 {
            get {
                return ResourceManager.GetString("Trade_CS_Compact_table_bd1734", resourceCulture);
            }
        }
        
        public static string Trade_CS_Comparable_recorded_dates_5d77b7 {
            get {
                return ResourceManager.GetString("Trade_CS_Comparable_recorded_dates_5d77b7", resourceCulture);
            }
        }
        
        public static string Trade_CS_Comparison_unavailable_892f67 {
            get {
                return ResourceManager.GetString("Trade_CS_Comparison_unavailable_892f67", resourceCulture);
            }
        }
        
        public static string Trade_CS_complete_observations_5992d2 {
            get {
                return ResourceManager.GetString("Trade_CS_complete_observations_5992d2", resourceCulture);
            }
        }
        
        public static string Trade_CS_complete_snapshots_6297d0 {
            get {
                return ResourceManager.GetString("Trade_CS_complete_snapshots_6297d0", resourceCulture);
            }
        }
        
        public static string Trade_CS_Complete_study_published_and_verified_All_obse_c27ee6 {
            get {
                return ResourceManager.GetString("Trade_CS_Complete_study_published_and_verified_All_obse_c27ee6", resourceCulture);
            }
        }
        
        public static string Trade_CS_Connect_IB_before_starting_an_observation_d8b25c {
            get {
                return ResourceManager.GetString("Trade_CS_Connect_IB_before_starting_an_observation_d8b25c", resourceCulture);
            }
        }
        
        public static string Trade_CS_Connection_unknown_973b04 {
            get {
                return ResourceManager.GetString("Trade_CS_Connection_unknown_973b04", resourceCulture);
            }
        }
        
        public static string Trade_CS_context_criteria_met_c63691 {
            get {
                return ResourceManager.GetString("Trade_CS_context_criteria_met_c63691", resourceCulture);
            }
        }
        
        public static string Trade_CS_context_criteria_not_met_ffb1e6 {
            get {
                return ResourceManager.GetString("Trade_CS_context_criteria_not_met_ffb1e6", resourceCulture);
            }
        }
        
        public static string Trade_CS_Context_filters_can_pass_before_a_new_relative_0a0641 {
            get {
                return ResourceManager.GetString("Trade_CS_Context_filters_can_pass_before_a_new_relative_0a0641", resourceCulture);
            }
        }
        
        public static string Trade_CS_Context_missing_9e9aaa {
            get {
                return ResourceManager.GetString("Trade_CS_Context_missing_9e9aaa", resourceCulture);
            }
        }
        
        public static string Trade_CS_Could_not_choose_legacy_settings_0_ecb0d6 {
            get {
                return ResourceManager.GetString("Trade_CS_Could_not_choose_legacy_settings_0_ecb0d6", resourceCulture);
            }
        }
        
        public static string Trade_CS_Could_not_import_legacy_settings_0_1321db {
            get {
                return ResourceManager.GetString("Trade_CS_Could_not_import_legacy_settings_0_1321db", resourceCulture);
            }
        }
        
        public static string Trade_CS_Could_not_inspect_legacy_settings_0_424431 {
            get {
                return ResourceManager.GetString("Trade_CS_Could_not_inspect_legacy_settings_0_424431", resourceCulture);
            }
        }
        
        public static string Trade_CS_Could_not_load_Manual_amounts_for_0_1_7fccde {
            get {
                return ResourceManager.GetString("Trade_CS_Could_not_load_Manual_amounts_for_0_1_7fccde", resourceCulture);
            }
        }
        
        public static string Trade_CS_Could_not_save_desk_settings_ca9a9f {
            get {
                return ResourceManager.GetString("Trade_CS_Could_not_save_desk_settings_ca9a9f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Could_not_save_Manual_amounts_for_0_1_6598e7 {
            get {
                return ResourceManager.GetString("Trade_CS_Could_not_save_Manual_amounts_for_0_1_6598e7", resourceCulture);
            }
        }
        
        public static string Trade_CS_currency_0_last_bid_ask_1_2_3_b2b373 {
            get {
                return ResourceManager.GetString("Trade_CS_currency_0_last_bid_ask_1_2_3_b2b373", resourceCulture);
            }
        }
        
        public static string Trade_CS_current_14bb87 {
            get {
                return ResourceManager.GetString("Trade_CS_current_14bb87", resourceCulture);
            }
        }
        
        public static string Trade_CS_Current_live_bid_ask_is_unavailable_no_paper_t_df6639 {
            get {
                return ResourceManager.GetString("Trade_CS_Current_live_bid_ask_is_unavailable_no_paper_t_df6639", resourceCulture);
            }
        }
        
        public static string Trade_CS_Current_live_bid_ask_is_unavailable_the_entry__486514 {
            get {
                return ResourceManager.GetString("Trade_CS_Current_live_bid_ask_is_unavailable_the_entry__486514", resourceCulture);
            }
        }
        
        public static string Trade_CS_Current_quote_0_observed_83ef22 {
            get {
                return ResourceManager.GetString("Trade_CS_Current_quote_0_observed_83ef22", resourceCulture);
            }
        }
        
        public static string Trade_CS_Current_Trend_0_pp_1_2_9a2fbc {
            get {
                return ResourceManager.GetString("Trade_CS_Current_Trend_0_pp_1_2_9a2fbc", resourceCulture);
            }
        }
        
        public static string Trade_CS_Daily_0_unrealized_1_realized_2_50a7fa {
            get {
                return ResourceManager.GetString("Trade_CS_Daily_0_unrealized_1_realized_2_50a7fa", resourceCulture);
            }
        }
        
        public static string Trade_CS_Daily_benchmark_saved_Load_daily_sessions_for__17d6fa {
            get {
                return ResourceManager.GetString("Trade_CS_Daily_benchmark_saved_Load_daily_sessions_for__17d6fa", resourceCulture);
            }
        }
        
        public static string Trade_CS_Daily_sessions_loaded_The_current_session_rema_3c5e94 {
            get {
                return ResourceManager.GetString("Trade_CS_Daily_sessions_loaded_The_current_session_rema_3c5e94", resourceCulture);
            }
        }
        
        public static string Trade_CS_Dashboard_0_281ba1 {
            get {
                return ResourceManager.GetString("Trade_CS_Dashboard_0_281ba1", resourceCulture);
            }
        }
        
        public static string Trade_CS_Dashboard_live_account_cde6e5 {
            get {
                return ResourceManager.GetString("Trade_CS_Dashboard_live_account_cde6e5", resourceCulture);
            }
        }
        
        public static string Trade_CS_Declared_receipt_interval_0_O_1_O_7a137f {
            get {
                return ResourceManager.GetString("Trade_CS_Declared_receipt_interval_0_O_1_O_7a137f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Deleted_0_r_1_The_form_and_recorded_observatio_a6dde0 {
            get {
                return ResourceManager.GetString("Trade_CS_Deleted_0_r_1_The_form_and_recorded_observatio_a6dde0", resourceCulture);
            }
        }
        
        public static string Trade_CS_Detailed_analysis_cc9960 {
            get {
                return ResourceManager.GetString("Trade_CS_Detailed_analysis_cc9960", resourceCulture);
            }
        }
        
        public static string Trade_CS_Details_dc3dec {
            get {
                return ResourceManager.GetString("Trade_CS_Details_dc3dec", resourceCulture);
            }
        }
        
        public static string Trade_CS_Different_or_missing_end_dates_bccccf {
            get {
                return ResourceManager.GetString("Trade_CS_Different_or_missing_end_dates_bccccf", resourceCulture);
            }
        }
        
        public static string Trade_CS_Different_reference_dates_7508b0 {
            get {
                return ResourceManager.GetString("Trade_CS_Different_reference_dates_7508b0", resourceCulture);
            }
        }
        
        public static string Trade_CS_disabled_07596f {
            get {
                return ResourceManager.GetString("Trade_CS_disabled_07596f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Discarded_before_transmission_455fa2 {
            get {
                return ResourceManager.GetString("Trade_CS_Discarded_before_transmission_455fa2", resourceCulture);
            }
        }
        
        public static string Trade_CS_Disconnected_49aa6c {
            get {
                return ResourceManager.GetString("Trade_CS_Disconnected_49aa6c", resourceCulture);
            }
        }
        
        public static string Trade_CS_Double_click_a_stock_to_select_it_in_Records_3fe0e8 {
            get {
                return ResourceManager.GetString("Trade_CS_Double_click_a_stock_to_select_it_in_Records_3fe0e8", resourceCulture);
            }
        }
        
        public static string Trade_CS_Double_click_a_stock_to_show_or_hide_its_quote_1accb5 {
            get {
                return ResourceManager.GetString("Trade_CS_Double_click_a_stock_to_show_or_hide_its_quote_1accb5", resourceCulture);
            }
        }
        
        public static string Trade_CS_Each_FTF_decision_consumes_13_positive_volume__e3a2f7 {
            get {
                return ResourceManager.GetString("Trade_CS_Each_FTF_decision_consumes_13_positive_volume__e3a2f7", resourceCulture);
            }
        }
        
        public static string Trade_CS_Empty_when_normal_HALT_FROZEN_DELAYED_STALE_or_7fe8ce {
            get {
                return ResourceManager.GetString("Trade_CS_Empty_when_normal_HALT_FROZEN_DELAYED_STALE_or_7fe8ce", resourceCulture);
            }
        }
        
        public static string Trade_CS_enabled_0_fresh_1_haltAllowed_2_occupied_3_90fccd {
            get {
                return ResourceManager.GetString("Trade_CS_enabled_0_fresh_1_haltAllowed_2_occupied_3_90fccd", resourceCulture);
            }
        }
        
        public static string Trade_CS_enabled_3ea3f9 {
            get {
                return ResourceManager.GetString("Trade_CS_enabled_3ea3f9", resourceCulture);
            }
        }
        
        public static string Trade_CS_End_the_current_observation_before_starting_an_a7f1ba {
            get {
                return ResourceManager.GetString("Trade_CS_End_the_current_observation_before_starting_an_a7f1ba", resourceCulture);
            }
        }
        
        public static string Trade_CS_End_the_observation_before_changing_saved_sett_f0d3ed {
            get {
                return ResourceManager.GetString("Trade_CS_End_the_observation_before_changing_saved_sett_f0d3ed", resourceCulture);
            }
        }
        
        public static string Trade_CS_Enter_a_new_stop_and_target_then_run_Check_ris_885fe3 {
            get {
                return ResourceManager.GetString("Trade_CS_Enter_a_new_stop_and_target_then_run_Check_ris_885fe3", resourceCulture);
            }
        }
        
        public static string Trade_CS_Enter_a_nonzero_signed_amount_decimal_point_an_106be5 {
            get {
                return ResourceManager.GetString("Trade_CS_Enter_a_nonzero_signed_amount_decimal_point_an_106be5", resourceCulture);
            }
        }
        
        public static string Trade_CS_Enter_a_UTC_timestamp_ending_in_Z_strictly_aft_af32c4 {
            get {
                return ResourceManager.GetString("Trade_CS_Enter_a_UTC_timestamp_ending_in_Z_strictly_aft_af32c4", resourceCulture);
            }
        }
        
        public static string Trade_CS_Enter_all_numeric_settings_before_starting_8ea1d9 {
            get {
                return ResourceManager.GetString("Trade_CS_Enter_all_numeric_settings_before_starting_8ea1d9", resourceCulture);
            }
        }
        
        public static string Trade_CS_Enter_the_applicable_amounts_then_calculate_a__0664f4 {
            get {
                return ResourceManager.GetString("Trade_CS_Enter_the_applicable_amounts_then_calculate_a__0664f4", resourceCulture);
            }
        }
        
        public static string Trade_CS_Entry_copied_from_the_current_live_quote_Revie_323917 {
            get {
                return ResourceManager.GetString("Trade_CS_Entry_copied_from_the_current_live_quote_Revie_323917", resourceCulture);
            }
        }
        
        public static string Trade_CS_Entry_refused_a00beb {
            get {
                return ResourceManager.GetString("Trade_CS_Entry_refused_a00beb", resourceCulture);
            }
        }
        
        public static string Trade_CS_Estimated_Modified_Dietz_return_0_1_f1afb6 {
            get {
                return ResourceManager.GetString("Trade_CS_Estimated_Modified_Dietz_return_0_1_f1afb6", resourceCulture);
            }
        }
        
        public static string Trade_CS_EUR_entry_0_1_liquidation_2_USD_entry_3_4_liqu_20a07e {
            get {
                return ResourceManager.GetString("Trade_CS_EUR_entry_0_1_liquidation_2_USD_entry_3_4_liqu_20a07e", resourceCulture);
            }
        }
        
        public static string Trade_CS_Event_0_signal_1_Risk_assessment_2_3_3e911d {
            get {
                return ResourceManager.GetString("Trade_CS_Event_0_signal_1_Risk_assessment_2_3_3e911d", resourceCulture);
            }
        }
        
        public static string Trade_CS_Excluded_980495 {
            get {
                return ResourceManager.GetString("Trade_CS_Excluded_980495", resourceCulture);
            }
        }
        
        public static string Trade_CS_Expired_a689a9 {
            get {
                return ResourceManager.GetString("Trade_CS_Expired_a689a9", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_all_decision_rows_5d2433 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_all_decision_rows_5d2433", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_all_observed_decisions_a14c38 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_all_observed_decisions_a14c38", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_captured_account_dashboard_c491c6 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_captured_account_dashboard_c491c6", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_captured_account_equity_8a3181 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_captured_account_equity_8a3181", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_complete_account_performance_study_98bc69 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_complete_account_performance_study_98bc69", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_complete_AutoTrade_candidate_and_group__4edae3 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_complete_AutoTrade_candidate_and_group__4edae3", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_complete_portable_observation_recording_2347de {
            get {
                return ResourceManager.GetString("Trade_CS_Export_complete_portable_observation_recording_2347de", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_complete_trade_reconstruction_ee1b10 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_complete_trade_reconstruction_ee1b10", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_dashboard_snapshot_9e1197 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_dashboard_snapshot_9e1197", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_market_table_91f53f {
            get {
                return ResourceManager.GetString("Trade_CS_Export_market_table_91f53f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_matched_FIFO_lots_68eec4 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_matched_FIFO_lots_68eec4", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_observed_Base100_series_781117 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_observed_Base100_series_781117", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_observed_trading_ledger_bc10fa {
            get {
                return ResourceManager.GetString("Trade_CS_Export_observed_trading_ledger_bc10fa", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_portfolio_snapshot_b59a2a {
            get {
                return ResourceManager.GetString("Trade_CS_Export_portfolio_snapshot_b59a2a", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_recorded_daily_sessions_5ee4dd {
            get {
                return ResourceManager.GetString("Trade_CS_Export_recorded_daily_sessions_5ee4dd", resourceCulture);
            }
        }
        
        public static string Trade_CS_Export_this_profile_revision_to_a_new_file_ce4081 {
            get {
                return ResourceManager.GetString("Trade_CS_Export_this_profile_revision_to_a_new_file_ce4081", resourceCulture);
            }
        }
        
        public static string Trade_CS_Exported_0_daily_rows_for_1_at_2_yyyy_MM_dd_HH_942f98 {
            get {
                return ResourceManager.GetString("Trade_CS_Exported_0_daily_rows_for_1_at_2_yyyy_MM_dd_HH_942f98", resourceCulture);
            }
        }
        
        public static string Trade_CS_Exported_0_dashboard_metrics_at_1_HH_mm_ss_UTC_9fcc81 {
            get {
                return ResourceManager.GetString("Trade_CS_Exported_0_dashboard_metrics_at_1_HH_mm_ss_UTC_9fcc81", resourceCulture);
            }
        }
        
        public static string Trade_CS_Exported_0_N0_observed_Base100_minutes_for_1_v_e88ada {
            get {
                return ResourceManager.GetString("Trade_CS_Exported_0_N0_observed_Base100_minutes_for_1_v_e88ada", resourceCulture);
            }
        }
        
        public static string Trade_CS_Exported_0_r_1_5fde0a {
            get {
                return ResourceManager.GetString("Trade_CS_Exported_0_r_1_5fde0a", resourceCulture);
            }
        }
        
        public static string Trade_CS_Exported_0_rows_at_1_HH_mm_ss_UTC_1dec03 {
            get {
                return ResourceManager.GetString("Trade_CS_Exported_0_rows_at_1_HH_mm_ss_UTC_1dec03", resourceCulture);
            }
        }
        
        public static string Trade_CS_Exported_the_captured_reconstruction_0_Observa_cd05e9 {
            get {
                return ResourceManager.GetString("Trade_CS_Exported_the_captured_reconstruction_0_Observa_cd05e9", resourceCulture);
            }
        }
        
        public static string Trade_CS_FCE_CAC40_and_YM_successive_blocks_of_13_posit_5ed243 {
            get {
                return ResourceManager.GetString("Trade_CS_FCE_CAC40_and_YM_successive_blocks_of_13_posit_5ed243", resourceCulture);
            }
        }
        
        public static string Trade_CS_FCE_CAC40_contract_ef902c {
            get {
                return ResourceManager.GetString("Trade_CS_FCE_CAC40_contract_ef902c", resourceCulture);
            }
        }
        
        public static string Trade_CS_Feed_ff1928 {
            get {
                return ResourceManager.GetString("Trade_CS_Feed_ff1928", resourceCulture);
            }
        }
        
        public static string Trade_CS_Filters_changed_Apply_to_recalculate_the_selec_5ba3a8 {
            get {
                return ResourceManager.GetString("Trade_CS_Filters_changed_Apply_to_recalculate_the_selec_5ba3a8", resourceCulture);
            }
        }
        
        public static string Trade_CS_Final_cumulative_net_0_maximum_drawdown_1_2_cl_df6467 {
            get {
                return ResourceManager.GetString("Trade_CS_Final_cumulative_net_0_maximum_drawdown_1_2_cl_df6467", resourceCulture);
            }
        }
        
        public static string Trade_CS_Flows_strictly_after_0_O_up_to_and_including_1_3d8233 {
            get {
                return ResourceManager.GetString("Trade_CS_Flows_strictly_after_0_O_up_to_and_including_1_3d8233", resourceCulture);
            }
        }
        
        public static string Trade_CS_fresh_67a4c8 {
            get {
                return ResourceManager.GetString("Trade_CS_fresh_67a4c8", resourceCulture);
            }
        }
        
        public static string Trade_CS_Fresh_f65d32 {
            get {
                return ResourceManager.GetString("Trade_CS_Fresh_f65d32", resourceCulture);
            }
        }
        
        public static string Trade_CS_fresh_quote_e7fec8 {
            get {
                return ResourceManager.GetString("Trade_CS_fresh_quote_e7fec8", resourceCulture);
            }
        }
        
        public static string Trade_CS_From_open_0_intraday_relative_1_pp_spread_2_ob_05b597 {
            get {
                return ResourceManager.GetString("Trade_CS_From_open_0_intraday_relative_1_pp_spread_2_ob_05b597", resourceCulture);
            }
        }
        
        public static string Trade_CS_FTF_0_Block_1_2_Source_3_4_Benchmark_5_6_Perfo_04eefb {
            get {
                return ResourceManager.GetString("Trade_CS_FTF_0_Block_1_2_Source_3_4_Benchmark_5_6_Perfo_04eefb", resourceCulture);
            }
        }
        
        public static string Trade_CS_FTF_AutoTrade_a808e2 {
            get {
                return ResourceManager.GetString("Trade_CS_FTF_AutoTrade_a808e2", resourceCulture);
            }
        }
        
        public static string Trade_CS_FTF_FCE_YM_476f06 {
            get {
                return ResourceManager.GetString("Trade_CS_FTF_FCE_YM_476f06", resourceCulture);
            }
        }
        
        public static string Trade_CS_Full_allowlist_is_retained_in_the_verified_rep_0ffb07 {
            get {
                return ResourceManager.GetString("Trade_CS_Full_allowlist_is_retained_in_the_verified_rep_0ffb07", resourceCulture);
            }
        }
        
        public static string Trade_CS_Full_portfolio_archive_reading_is_unavailable_d45987 {
            get {
                return ResourceManager.GetString("Trade_CS_Full_portfolio_archive_reading_is_unavailable_d45987", resourceCulture);
            }
        }
        
        public static string Trade_CS_future_d848c9 {
            get {
                return ResourceManager.GetString("Trade_CS_future_d848c9", resourceCulture);
            }
        }
        
        public static string Trade_CS_Future_Trend_Following_f22b7c {
            get {
                return ResourceManager.GetString("Trade_CS_Future_Trend_Following_f22b7c", resourceCulture);
            }
        }
        
        public static string Trade_CS_FutureTrend_stop_0_exit_1_61d0f6 {
            get {
                return ResourceManager.GetString("Trade_CS_FutureTrend_stop_0_exit_1_61d0f6", resourceCulture);
            }
        }
        
        public static string Trade_CS_Gap_b24647 {
            get {
                return ResourceManager.GetString("Trade_CS_Gap_b24647", resourceCulture);
            }
        }
        
        public static string Trade_CS_Green_bars_current_live_prices_Pause_frozen_pr_b7a90b {
            get {
                return ResourceManager.GetString("Trade_CS_Green_bars_current_live_prices_Pause_frozen_pr_b7a90b", resourceCulture);
            }
        }
        
        public static string Trade_CS_Halt_cbc6ab {
            get {
                return ResourceManager.GetString("Trade_CS_Halt_cbc6ab", resourceCulture);
            }
        }
        
        public static string Trade_CS_Heatmap_refresh_rate_ec24df {
            get {
                return ResourceManager.GetString("Trade_CS_Heatmap_refresh_rate_ec24df", resourceCulture);
            }
        }
        
        public static string Trade_CS_Heatmap_unavailable_0_d032bf {
            get {
                return ResourceManager.GetString("Trade_CS_Heatmap_unavailable_0_d032bf", resourceCulture);
            }
        }
        
        public static string Trade_CS_hidden_99d72c {
            get {
                return ResourceManager.GetString("Trade_CS_hidden_99d72c", resourceCulture);
            }
        }
        
        public static string Trade_CS_Hide_34d8b6 {
            get {
                return ResourceManager.GetString("Trade_CS_Hide_34d8b6", resourceCulture);
            }
        }
        
        public static string Trade_CS_Historical_rules_not_qualified_e12029 {
            get {
                return ResourceManager.GetString("Trade_CS_Historical_rules_not_qualified_e12029", resourceCulture);
            }
        }
        
        public static string Trade_CS_Historical_unverified_1ceac3 {
            get {
                return ResourceManager.GetString("Trade_CS_Historical_unverified_1ceac3", resourceCulture);
            }
        }
        
        public static string Trade_CS_History_0_N0_1_N0_Total_2_N0_events_3_N0_decis_e105c4 {
            get {
                return ResourceManager.GetString("Trade_CS_History_0_N0_1_N0_Total_2_N0_events_3_N0_decis_e105c4", resourceCulture);
            }
        }
        
        public static string Trade_CS_Hours_unavailable_d9660f {
            get {
                return ResourceManager.GetString("Trade_CS_Hours_unavailable_d9660f", resourceCulture);
            }
        }
        
        public static string Trade_CS_IB_Desk_0_8cdc5f {
            get {
                return ResourceManager.GetString("Trade_CS_IB_Desk_0_8cdc5f", resourceCulture);
            }
        }
        
        public static string Trade_CS_IB_Desk_dashboard_JSON_62760e {
            get {
                return ResourceManager.GetString("Trade_CS_IB_Desk_dashboard_JSON_62760e", resourceCulture);
            }
        }
        
        public static string Trade_CS_IB_Desk_Replay_heatmap_b12709 {
            get {
                return ResourceManager.GetString("Trade_CS_IB_Desk_Replay_heatmap_b12709", resourceCulture);
            }
        }
        
        public static string Trade_CS_IB_Desk_Trade_0_823e28 {
            get {
                return ResourceManager.GetString("Trade_CS_IB_Desk_Trade_0_823e28", resourceCulture);
            }
        }
        
        public static string Trade_CS_IB_pnl_received_67158e {
            get {
                return ResourceManager.GetString("Trade_CS_IB_pnl_received_67158e", resourceCulture);
            }
        }
        
        public static string Trade_CS_Implemented_filter_boundaries_0_mean_positive__befc3e {
            get {
                return ResourceManager.GetString("Trade_CS_Implemented_filter_boundaries_0_mean_positive__befc3e", resourceCulture);
            }
        }
        
        public static string Trade_CS_Import_a_strategy_profile_as_a_new_local_profi_787886 {
            get {
                return ResourceManager.GetString("Trade_CS_Import_a_strategy_profile_as_a_new_local_profi_787886", resourceCulture);
            }
        }
        
        public static string Trade_CS_Import_profiles_from_a_copied_library_existing_621bad {
            get {
                return ResourceManager.GetString("Trade_CS_Import_profiles_from_a_copied_library_existing_621bad", resourceCulture);
            }
        }
        
        public static string Trade_CS_Imported_0_as_a_new_profile_Load_it_explicitly_c283a0 {
            get {
                return ResourceManager.GetString("Trade_CS_Imported_0_as_a_new_profile_Load_it_explicitly_c283a0", resourceCulture);
            }
        }
        
        public static string Trade_CS_Imported_0_new_profiles_Conflicting_names_rece_c19a96 {
            get {
                return ResourceManager.GetString("Trade_CS_Imported_0_new_profiles_Conflicting_names_rece_c19a96", resourceCulture);
            }
        }
        
        public static string Trade_CS_Imported_and_saved_five_Manual_amounts_for_0_R_2a67f1 {
            get {
                return ResourceManager.GetString("Trade_CS_Imported_and_saved_five_Manual_amounts_for_0_R_2a67f1", resourceCulture);
            }
        }
        
        public static string Trade_CS_Importing_replaces_the_saved_Manual_amounts_fo_d51859 {
            get {
                return ResourceManager.GetString("Trade_CS_Importing_replaces_the_saved_Manual_amounts_fo_d51859", resourceCulture);
            }
        }
        
        public static string Trade_CS_incomplete_observations_current_strategy_risk__b17b37 {
            get {
                return ResourceManager.GetString("Trade_CS_incomplete_observations_current_strategy_risk__b17b37", resourceCulture);
            }
        }
        
        public static string Trade_CS_Incomplete_or_stale_account_order_snapshots_un_3847d0 {
            get {
                return ResourceManager.GetString("Trade_CS_Incomplete_or_stale_account_order_snapshots_un_3847d0", resourceCulture);
            }
        }
        
        public static string Trade_CS_incomplete_unavailable_observations_af9e2c {
            get {
                return ResourceManager.GetString("Trade_CS_incomplete_unavailable_observations_af9e2c", resourceCulture);
            }
        }
        
        public static string Trade_CS_industry_198433 {
            get {
                return ResourceManager.GetString("Trade_CS_industry_198433", resourceCulture);
            }
        }
        
        public static string Trade_CS_industry_activity_0_1_4a8830 {
            get {
                return ResourceManager.GetString("Trade_CS_industry_activity_0_1_4a8830", resourceCulture);
            }
        }
        
        public static string Trade_CS_Industry_activity_group_ranks_direction_is_rel_69c853 {
            get {
                return ResourceManager.GetString("Trade_CS_Industry_activity_group_ranks_direction_is_rel_69c853", resourceCulture);
            }
        }
        
        public static string Trade_CS_industry_activity_rows_94e4fb {
            get {
                return ResourceManager.GetString("Trade_CS_industry_activity_rows_94e4fb", resourceCulture);
            }
        }
        
        public static string Trade_CS_industry_disagrees_dd9f51 {
            get {
                return ResourceManager.GetString("Trade_CS_industry_disagrees_dd9f51", resourceCulture);
            }
        }
        
        public static string Trade_CS_infrequent_97f3c3 {
            get {
                return ResourceManager.GetString("Trade_CS_infrequent_97f3c3", resourceCulture);
            }
        }
        
        public static string Trade_CS_Inspect_old_WinForms_db_Local_db_for_0_4e2d27 {
            get {
                return ResourceManager.GetString("Trade_CS_Inspect_old_WinForms_db_Local_db_for_0_4e2d27", resourceCulture);
            }
        }
        
        public static string Trade_CS_Instrument_close_unavailable_391588 {
            get {
                return ResourceManager.GetString("Trade_CS_Instrument_close_unavailable_391588", resourceCulture);
            }
        }
        
        public static string Trade_CS_Instrument_dated_reference_close_unavailable_480635 {
            get {
                return ResourceManager.GetString("Trade_CS_Instrument_dated_reference_close_unavailable_480635", resourceCulture);
            }
        }
        
        public static string Trade_CS_Instrument_is_no_longer_in_the_current_workspa_ada0d7 {
            get {
                return ResourceManager.GetString("Trade_CS_Instrument_is_no_longer_in_the_current_workspa_ada0d7", resourceCulture);
            }
        }
    }
}
