#pragma warning disable 1591

namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Trade_Gap_details_sources_01314c {
            get {
                return ResourceManager.GetString("Trade_Gap_details_sources_01314c", resourceCulture);
            }
        }
        
        public static string Trade_Gaps_and_snapshot_boundaries_a63a7f {
            get {
                return ResourceManager.GetString("Trade_Gaps_and_snapshot_boundaries_a63a7f", resourceCulture);
            }
        }
        
        public static string Trade_Global_5f1184 {
            get {
                return ResourceManager.GetString("Trade_Global_5f1184", resourceCulture);
            }
        }
        
        public static string Trade_Global_by_currency_b10eb8 {
            get {
                return ResourceManager.GetString("Trade_Global_by_currency_b10eb8", resourceCulture);
            }
        }
        
        public static string Trade_Grouped_by_instrument_type_and_currency_Only_value_91b504 {
            get {
                return ResourceManager.GetString("Trade_Grouped_by_instrument_type_and_currency_Only_value_91b504", resourceCulture);
            }
        }
        
        public static string Trade_Groups_ae9629 {
            get {
                return ResourceManager.GetString("Trade_Groups_ae9629", resourceCulture);
            }
        }
        
        public static string Trade_Headers_520de7 {
            get {
                return ResourceManager.GetString("Trade_Headers_520de7", resourceCulture);
            }
        }
        
        public static string Trade_High_b1a595 {
            get {
                return ResourceManager.GetString("Trade_High_b1a595", resourceCulture);
            }
        }
        
        public static string Trade_History_90ccd6 {
            get {
                return ResourceManager.GetString("Trade_History_90ccd6", resourceCulture);
            }
        }
        
        public static string Trade_History_category_98e5a0 {
            get {
                return ResourceManager.GetString("Trade_History_category_98e5a0", resourceCulture);
            }
        }
        
        public static string Trade_Horizontal_lines_41e567 {
            get {
                return ResourceManager.GetString("Trade_Horizontal_lines_41e567", resourceCulture);
            }
        }
        
        public static string Trade_I_have_supplied_all_external_flows_for_this_exact__5e791c {
            get {
                return ResourceManager.GetString("Trade_I_have_supplied_all_external_flows_for_this_exact__5e791c", resourceCulture);
            }
        }
        
        public static string Trade_I_reviewed_market_execution_and_the_risk_of_leavin_0b9dea {
            get {
                return ResourceManager.GetString("Trade_I_reviewed_market_execution_and_the_risk_of_leavin_0b9dea", resourceCulture);
            }
        }
        
        public static string Trade_I_reviewed_the_effect_on_linked_orders_and_the_ris_8c0af3 {
            get {
                return ResourceManager.GetString("Trade_I_reviewed_the_effect_on_linked_orders_and_the_ris_8c0af3", resourceCulture);
            }
        }
        
        public static string Trade_I_reviewed_the_exit_changes_current_exposure_and_e_fd0c12 {
            get {
                return ResourceManager.GetString("Trade_I_reviewed_the_exit_changes_current_exposure_and_e_fd0c12", resourceCulture);
            }
        }
        
        public static string Trade_I_reviewed_the_exits_current_exposure_and_the_unpr_a17417 {
            get {
                return ResourceManager.GetString("Trade_I_reviewed_the_exits_current_exposure_and_the_unpr_a17417", resourceCulture);
            }
        }
        
        public static string Trade_I_reviewed_the_proposed_changes_linked_orders_and__a0cc44 {
            get {
                return ResourceManager.GetString("Trade_I_reviewed_the_proposed_changes_linked_orders_and__a0cc44", resourceCulture);
            }
        }
        
        public static string Trade_I_understand_that_cancelling_the_selected_exit_rem_f35c9a {
            get {
                return ResourceManager.GetString("Trade_I_understand_that_cancelling_the_selected_exit_rem_f35c9a", resourceCulture);
            }
        }
        
        public static string Trade_I_verified_this_exact_account_in_the_PAPER_environ_8c697b {
            get {
                return ResourceManager.GetString("Trade_I_verified_this_exact_account_in_the_PAPER_environ_8c697b", resourceCulture);
            }
        }
        
        public static string Trade_I_verified_this_exact_account_in_the_PAPER_environ_9d1a3f {
            get {
                return ResourceManager.GetString("Trade_I_verified_this_exact_account_in_the_PAPER_environ_9d1a3f", resourceCulture);
            }
        }
        
        public static string Trade_IB_avg_cost_e80779 {
            get {
                return ResourceManager.GetString("Trade_IB_avg_cost_e80779", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Account_orders_executions_566f9e {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Account_orders_executions_566f9e", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Account_performance_study_f46aee {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Account_performance_study_f46aee", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Accounts_positions_b8207c {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Accounts_positions_b8207c", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Dashboard_668d71 {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Dashboard_668d71", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Heatmap_a1550c {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Heatmap_a1550c", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Markets_8fd320 {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Markets_8fd320", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Paper_order_desk_be102c {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Paper_order_desk_be102c", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Recorded_account_equity_eda1f4 {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Recorded_account_equity_eda1f4", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Strategy_observation_3d6ef6 {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Strategy_observation_3d6ef6", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Trade_dd6d8a {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Trade_dd6d8a", resourceCulture);
            }
        }
        
        public static string Trade_IB_Desk_Trading_8e7ed6 {
            get {
                return ResourceManager.GetString("Trade_IB_Desk_Trading_8e7ed6", resourceCulture);
            }
        }
        
        public static string Trade_IB_NetLiquidation_observations_Deposits_withdrawal_fae4a8 {
            get {
                return ResourceManager.GetString("Trade_IB_NetLiquidation_observations_Deposits_withdrawal_fae4a8", resourceCulture);
            }
        }
        
        public static string Trade_IB_provides_quantities_and_average_costs_Estimates_8ba893 {
            get {
                return ResourceManager.GetString("Trade_IB_provides_quantities_and_average_costs_Estimates_8ba893", resourceCulture);
            }
        }
        
        public static string Trade_Import_and_save_for_account_b5fac5 {
            get {
                return ResourceManager.GetString("Trade_Import_and_save_for_account_b5fac5", resourceCulture);
            }
        }
        
        public static string Trade_Import_library_8546d7 {
            get {
                return ResourceManager.GetString("Trade_Import_library_8546d7", resourceCulture);
            }
        }
        
        public static string Trade_Import_profile_9f1de1 {
            get {
                return ResourceManager.GetString("Trade_Import_profile_9f1de1", resourceCulture);
            }
        }
        
        public static string Trade_Includes_verified_positions_working_entries_and_ea_448918 {
            get {
                return ResourceManager.GetString("Trade_Includes_verified_positions_working_entries_and_ea_448918", resourceCulture);
            }
        }
        
        public static string Trade_Industries_0c55b4 {
            get {
                return ResourceManager.GetString("Trade_Industries_0c55b4", resourceCulture);
            }
        }
        
        public static string Trade_Industry_973d43 {
            get {
                return ResourceManager.GetString("Trade_Industry_973d43", resourceCulture);
            }
        }
        
        public static string Trade_Industry_activity_64dad3 {
            get {
                return ResourceManager.GetString("Trade_Industry_activity_64dad3", resourceCulture);
            }
        }
        
        public static string Trade_Initial_stop_price_97711a {
            get {
                return ResourceManager.GetString("Trade_Initial_stop_price_97711a", resourceCulture);
            }
        }
        
        public static string Trade_Inspect_strategy_and_bracket_evidence_ce1745 {
            get {
                return ResourceManager.GetString("Trade_Inspect_strategy_and_bracket_evidence_ce1745", resourceCulture);
            }
        }
        
        public static string Trade_Instrument_f05f36 {
            get {
                return ResourceManager.GetString("Trade_Instrument_f05f36", resourceCulture);
            }
        }
        
        public static string Trade_Issues_30ce4c {
            get {
                return ResourceManager.GetString("Trade_Issues_30ce4c", resourceCulture);
            }
        }
        
        public static string Trade_Last_closing_date_inclusive_f7d3aa {
            get {
                return ResourceManager.GetString("Trade_Last_closing_date_inclusive_f7d3aa", resourceCulture);
            }
        }
        
        public static string Trade_Last_d1c69a {
            get {
                return ResourceManager.GetString("Trade_Last_d1c69a", resourceCulture);
            }
        }
        
        public static string Trade_Last_price_bd495c {
            get {
                return ResourceManager.GetString("Trade_Last_price_bd495c", resourceCulture);
            }
        }
        
        public static string Trade_Last_recorded_decision_these_prices_and_checks_bel_9c125f {
            get {
                return ResourceManager.GetString("Trade_Last_recorded_decision_these_prices_and_checks_bel_9c125f", resourceCulture);
            }
        }
        
        public static string Trade_Latest_500_received_events_for_the_loaded_account__7f3217 {
            get {
                return ResourceManager.GetString("Trade_Latest_500_received_events_for_the_loaded_account__7f3217", resourceCulture);
            }
        }
        
        public static string Trade_Latest_500_recorded_events_in_this_account_ledger__3befb6 {
            get {
                return ResourceManager.GetString("Trade_Latest_500_recorded_events_in_this_account_ledger__3befb6", resourceCulture);
            }
        }
        
        public static string Trade_Latest_decision_779040 {
            get {
                return ResourceManager.GetString("Trade_Latest_decision_779040", resourceCulture);
            }
        }
        
        public static string Trade_Legacy_account_history_219eb4 {
            get {
                return ResourceManager.GetString("Trade_Legacy_account_history_219eb4", resourceCulture);
            }
        }
        
        public static string Trade_Legacy_completed_trades_7a31b6 {
            get {
                return ResourceManager.GetString("Trade_Legacy_completed_trades_7a31b6", resourceCulture);
            }
        }
        
        public static string Trade_Legacy_daily_history_7c005f {
            get {
                return ResourceManager.GetString("Trade_Legacy_daily_history_7c005f", resourceCulture);
            }
        }
        
        public static string Trade_Legacy_families_and_rule_versions_fb2ff5 {
            get {
                return ResourceManager.GetString("Trade_Legacy_families_and_rule_versions_fb2ff5", resourceCulture);
            }
        }
        
        public static string Trade_Legacy_Global_and_strategy_summaries_7c9200 {
            get {
                return ResourceManager.GetString("Trade_Legacy_Global_and_strategy_summaries_7c9200", resourceCulture);
            }
        }
        
        public static string Trade_Legacy_Manual_calculation_paper_suggestion_e1f3ab {
            get {
                return ResourceManager.GetString("Trade_Legacy_Manual_calculation_paper_suggestion_e1f3ab", resourceCulture);
            }
        }
        
        public static string Trade_Liquidate_position_288536 {
            get {
                return ResourceManager.GetString("Trade_Liquidate_position_288536", resourceCulture);
            }
        }
        
        public static string Trade_Liquidity_comparison_budget_b09bba {
            get {
                return ResourceManager.GetString("Trade_Liquidity_comparison_budget_b09bba", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_2_3_4_5_6_broker_time_7_fee_8_9_f1d5dabd {
            get {
                return ResourceManager.GetString("Trade_List_0_1_2_3_4_5_6_broker_time_7_fee_8_9_f1d5dabd", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_2_3_4_entry_5_stop_6_target_7_8_yyyy_MM_d_f80959ae {
            get {
                return ResourceManager.GetString("Trade_List_0_1_2_3_4_entry_5_stop_6_target_7_8_yyyy_MM_d_f80959ae", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_2_average_3_d1ebadf0 {
            get {
                return ResourceManager.GetString("Trade_List_0_1_2_average_3_d1ebadf0", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_2_executions_7d66288a {
            get {
                return ResourceManager.GetString("Trade_List_0_1_2_executions_7d66288a", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_2_Market_exit_3_reviewed_open_4_executed__48a2530a {
            get {
                return ResourceManager.GetString("Trade_List_0_1_2_Market_exit_3_reviewed_open_4_executed__48a2530a", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_2_Open_quantity_3_stop_remaining_4_target_0257a387 {
            get {
                return ResourceManager.GetString("Trade_List_0_1_2_Open_quantity_3_stop_remaining_4_target_0257a387", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_2_Order_3_permanent_4_5_6_reviewed_remain_b29742b9 {
            get {
                return ResourceManager.GetString("Trade_List_0_1_2_Order_3_permanent_4_5_6_reviewed_remain_b29742b9", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_2_Order_3_permanent_4_total_5_6_limit_7_8_5dd32369 {
            get {
                return ResourceManager.GetString("Trade_List_0_1_2_Order_3_permanent_4_total_5_6_limit_7_8_5dd32369", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_2_quantity_3_fills_4_5_6d608f96 {
            get {
                return ResourceManager.GetString("Trade_List_0_1_2_quantity_3_fills_4_5_6d608f96", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_2_Stop_ID_3_target_4_ID_5_OCA_6_Stop_7_tr_37b3bd33 {
            get {
                return ResourceManager.GetString("Trade_List_0_1_2_Stop_ID_3_target_4_ID_5_OCA_6_Stop_7_tr_37b3bd33", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_entry_2_stop_3_target_4_strategy_5_intent_1a06505a {
            get {
                return ResourceManager.GetString("Trade_List_0_1_entry_2_stop_3_target_4_strategy_5_intent_1a06505a", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_valued_2_3_gross_4_net_5_03c23516 {
            get {
                return ResourceManager.GetString("Trade_List_0_1_valued_2_3_gross_4_net_5_03c23516", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_yyyy_MM_dd_HH_mm_ss_UTC_2_3_4_5_6_7_8_f525c2db {
            get {
                return ResourceManager.GetString("Trade_List_0_1_yyyy_MM_dd_HH_mm_ss_UTC_2_3_4_5_6_7_8_f525c2db", resourceCulture);
            }
        }
        
        public static string Trade_List_0_1_yyyy_MM_dd_HH_mm_ss_UTC_2_3_4_5_6_7_8607bb9e {
            get {
                return ResourceManager.GetString("Trade_List_0_1_yyyy_MM_dd_HH_mm_ss_UTC_2_3_4_5_6_7_8607bb9e", resourceCulture);
            }
        }
        
        public static string Trade_List_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_7f14a51c {
            get {
                return ResourceManager.GetString("Trade_List_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_7f14a51c", resourceCulture);
            }
        }
        
        public static string Trade_List_account_ca20728d {
            get {
                return ResourceManager.GetString("Trade_List_account_ca20728d", resourceCulture);
            }
        }
        
        public static string Trade_List_Bracket_0_scheduled_1_yyyy_MM_dd_HH_mm_ss_UTC_9b8daabb {
            get {
                return ResourceManager.GetString("Trade_List_Bracket_0_scheduled_1_yyyy_MM_dd_HH_mm_ss_UTC_9b8daabb", resourceCulture);
            }
        }
        
        public static string Trade_List_Combined_0_batch_1_member_2_3_Original_member_8debf947 {
            get {
                return ResourceManager.GetString("Trade_List_Combined_0_batch_1_member_2_3_Original_member_8debf947", resourceCulture);
            }
        }
        
        public static string Trade_List_Command_0_exposure_1_account_position_2_3_78b9b643 {
            get {
                return ResourceManager.GetString("Trade_List_Command_0_exposure_1_account_position_2_3_78b9b643", resourceCulture);
            }
        }
        
        public static string Trade_List_Dashboard_unavailable_0_4f40c8bc {
            get {
                return ResourceManager.GetString("Trade_List_Dashboard_unavailable_0_4f40c8bc", resourceCulture);
            }
        }
        
        public static string Trade_List_Explicit_analysis_model_not_the_recorded_work_bed3e0bc {
            get {
                return ResourceManager.GetString("Trade_List_Explicit_analysis_model_not_the_recorded_work_bed3e0bc", resourceCulture);
            }
        }
        
        public static string Trade_List_Loading_saved_workspace_dashboard_ae9f2913 {
            get {
                return ResourceManager.GetString("Trade_List_Loading_saved_workspace_dashboard_ae9f2913", resourceCulture);
            }
        }
        
        public static string Trade_List_not_created_ae98f8f8 {
            get {
                return ResourceManager.GetString("Trade_List_not_created_ae98f8f8", resourceCulture);
            }
        }
        
        public static string Trade_List_Notional_0_limit_1_stop_risk_2_limit_3_gross__c266cd2c {
            get {
                return ResourceManager.GetString("Trade_List_Notional_0_limit_1_stop_risk_2_limit_3_gross__c266cd2c", resourceCulture);
            }
        }
        
        public static string Trade_List_Owned_refresh_0_HH_mm_ss_fff_1_HH_mm_ss_fff_U_2100b078 {
            get {
                return ResourceManager.GetString("Trade_List_Owned_refresh_0_HH_mm_ss_fff_1_HH_mm_ss_fff_U_2100b078", resourceCulture);
            }
        }
        
        public static string Trade_List_Pending_commission_amount_0_of_1_current_exec_87950150 {
            get {
                return ResourceManager.GetString("Trade_List_Pending_commission_amount_0_of_1_current_exec_87950150", resourceCulture);
            }
        }
        
        public static string Trade_List_Periodic_snapshot_0_HH_mm_ss_fff_1_HH_mm_ss_f_abc95b7c {
            get {
                return ResourceManager.GetString("Trade_List_Periodic_snapshot_0_HH_mm_ss_fff_1_HH_mm_ss_f_abc95b7c", resourceCulture);
            }
        }
        
        public static string Trade_List_Portfolio_0_1_orders_2_3_product_4_5_04d3b45d {
            get {
                return ResourceManager.GetString("Trade_List_Portfolio_0_1_orders_2_3_product_4_5_04d3b45d", resourceCulture);
            }
        }
        
        public static string Trade_List_Proof_0_snapshot_1_checked_2_yyyy_MM_dd_HH_mm_01d2f864 {
            get {
                return ResourceManager.GetString("Trade_List_Proof_0_snapshot_1_checked_2_yyyy_MM_dd_HH_mm_01d2f864", resourceCulture);
            }
        }
        
        public static string Trade_List_Recorded_0_1_2_mandate_3_Account_4_observatio_ecbd29ee {
            get {
                return ResourceManager.GetString("Trade_List_Recorded_0_1_2_mandate_3_Account_4_observatio_ecbd29ee", resourceCulture);
            }
        }
        
        public static string Trade_List_Saved_workspace_dashboard_ef3d7bc3 {
            get {
                return ResourceManager.GetString("Trade_List_Saved_workspace_dashboard_ef3d7bc3", resourceCulture);
            }
        }
        
        public static string Trade_List_structure_only_57af9c3b {
            get {
                return ResourceManager.GetString("Trade_List_structure_only_57af9c3b", resourceCulture);
            }
        }
        
        public static string Trade_List_type_2_5986adf1 {
            get {
                return ResourceManager.GetString("Trade_List_type_2_5986adf1", resourceCulture);
            }
        }
        
        public static string Trade_List_Unknown_currency_78a07de3 {
            get {
                return ResourceManager.GetString("Trade_List_Unknown_currency_78a07de3", resourceCulture);
            }
        }
        
        public static string Trade_List_unverified_73eceb1a {
            get {
                return ResourceManager.GetString("Trade_List_unverified_73eceb1a", resourceCulture);
            }
        }
        
        public static string Trade_Load_90_days_cfce52 {
            get {
                return ResourceManager.GetString("Trade_Load_90_days_cfce52", resourceCulture);
            }
        }
        
        public static string Trade_Load_account_1f7b8c {
            get {
                return ResourceManager.GetString("Trade_Load_account_1f7b8c", resourceCulture);
            }
        }
        
        public static string Trade_Load_ddcb77 {
            get {
                return ResourceManager.GetString("Trade_Load_ddcb77", resourceCulture);
            }
        }
        
        public static string Trade_Load_model_f01035 {
            get {
                return ResourceManager.GetString("Trade_Load_model_f01035", resourceCulture);
            }
        }
        
        public static string Trade_Low_a12494 {
            get {
                return ResourceManager.GetString("Trade_Low_a12494", resourceCulture);
            }
        }
        
        public static string Trade_Manage_a_selected_replacement_exit_fda2ce {
            get {
                return ResourceManager.GetString("Trade_Manage_a_selected_replacement_exit_fda2ce", resourceCulture);
            }
        }
        
        public static string Trade_Mandate_duration_in_minutes_up_to_1_440_24_h_bbbbdb {
            get {
                return ResourceManager.GetString("Trade_Mandate_duration_in_minutes_up_to_1_440_24_h_bbbbdb", resourceCulture);
            }
        }
        
        public static string Trade_Market_BEAR {
            get {
                return ResourceManager.GetString("Trade_Market_BEAR", resourceCulture);
            }
        }
        
        public static string Trade_Market_BULL {
            get {
                return ResourceManager.GetString("Trade_Market_BULL", resourceCulture);
            }
        }
        
        public static string Trade_Market_BuyOpportunity {
            get {
                return ResourceManager.GetString("Trade_Market_BuyOpportunity", resourceCulture);
            }
        }
        
        public static string Trade_Market_date_f89ddc {
            get {
                return ResourceManager.GetString("Trade_Market_date_f89ddc", resourceCulture);
            }
        }
        
        public static string Trade_Market_scan_settings_d28a90 {
            get {
                return ResourceManager.GetString("Trade_Market_scan_settings_d28a90", resourceCulture);
            }
        }
        
        public static string Trade_Market_SellOpportunity {
            get {
                return ResourceManager.GetString("Trade_Market_SellOpportunity", resourceCulture);
            }
        }
        
        public static string Trade_Market_signal_only_Quantity_account_risk_and_execu_60d35f {
            get {
                return ResourceManager.GetString("Trade_Market_signal_only_Quantity_account_risk_and_execu_60d35f", resourceCulture);
            }
        }
        
        public static string Trade_Markets_c3c49d {
            get {
                return ResourceManager.GetString("Trade_Markets_c3c49d", resourceCulture);
            }
        }
        
        public static string Trade_Matched_lots_3e2d99 {
            get {
                return ResourceManager.GetString("Trade_Matched_lots_3e2d99", resourceCulture);
            }
        }
        
        public static string Trade_Max_age_seconds_7f7d24 {
            get {
                return ResourceManager.GetString("Trade_Max_age_seconds_7f7d24", resourceCulture);
            }
        }
        
        public static string Trade_Max_quote_age_s_27c587 {
            get {
                return ResourceManager.GetString("Trade_Max_quote_age_s_27c587", resourceCulture);
            }
        }
        
        public static string Trade_Max_spread_2a1202 {
            get {
                return ResourceManager.GetString("Trade_Max_spread_2a1202", resourceCulture);
            }
        }
        
        public static string Trade_Maximum_account_gross_notional_ff8231 {
            get {
                return ResourceManager.GetString("Trade_Maximum_account_gross_notional_ff8231", resourceCulture);
            }
        }
        
        public static string Trade_Maximum_entry_distance_6d8bf7 {
            get {
                return ResourceManager.GetString("Trade_Maximum_entry_distance_6d8bf7", resourceCulture);
            }
        }
        
        public static string Trade_Maximum_member_attempts_including_refusals_448322 {
            get {
                return ResourceManager.GetString("Trade_Maximum_member_attempts_including_refusals_448322", resourceCulture);
            }
        }
        
        public static string Trade_Maximum_nominal_stop_risk_8d9c97 {
            get {
                return ResourceManager.GetString("Trade_Maximum_nominal_stop_risk_8d9c97", resourceCulture);
            }
        }
        
        public static string Trade_Maximum_order_notional_ac7536 {
            get {
                return ResourceManager.GetString("Trade_Maximum_order_notional_ac7536", resourceCulture);
            }
        }
        
        public static string Trade_Maximum_position_order_slots_6259fd {
            get {
                return ResourceManager.GetString("Trade_Maximum_position_order_slots_6259fd", resourceCulture);
            }
        }
        
        public static string Trade_Maximum_reported_loss_56d18b {
            get {
                return ResourceManager.GetString("Trade_Maximum_reported_loss_56d18b", resourceCulture);
            }
        }
        
        public static string Trade_Maximum_slots_086d44 {
            get {
                return ResourceManager.GetString("Trade_Maximum_slots_086d44", resourceCulture);
            }
        }
        
        public static string Trade_Maximum_stop_risk_including_fees_ae1c1b {
            get {
                return ResourceManager.GetString("Trade_Maximum_stop_risk_including_fees_ae1c1b", resourceCulture);
            }
        }
        
        public static string Trade_Min_observed_volume_min_69261f {
            get {
                return ResourceManager.GetString("Trade_Min_observed_volume_min_69261f", resourceCulture);
            }
        }
        
        public static string Trade_Minimum_available_funds_bf14ab {
            get {
                return ResourceManager.GetString("Trade_Minimum_available_funds_bf14ab", resourceCulture);
            }
        }
        
        public static string Trade_Name_709a23 {
            get {
                return ResourceManager.GetString("Trade_Name_709a23", resourceCulture);
            }
        }
        
        public static string Trade_Native_notional_per_stock_24c7c6 {
            get {
                return ResourceManager.GetString("Trade_Native_notional_per_stock_24c7c6", resourceCulture);
            }
        }
        
        public static string Trade_Net_value_402ede {
            get {
                return ResourceManager.GetString("Trade_Net_value_402ede", resourceCulture);
            }
        }
        
        public static string Trade_New_BUY_SELL_entry_8be3f1 {
            get {
                return ResourceManager.GetString("Trade_New_BUY_SELL_entry_8be3f1", resourceCulture);
            }
        }
        
        public static string Trade_New_limit_price_LMT_4236fe {
            get {
                return ResourceManager.GetString("Trade_New_limit_price_LMT_4236fe", resourceCulture);
            }
        }
        
        public static string Trade_New_proposals_disabled_automatic_entries_disabled_b8b42e {
            get {
                return ResourceManager.GetString("Trade_New_proposals_disabled_automatic_entries_disabled_b8b42e", resourceCulture);
            }
        }
        
        public static string Trade_New_stop_price_549ac6 {
            get {
                return ResourceManager.GetString("Trade_New_stop_price_549ac6", resourceCulture);
            }
        }
        
        public static string Trade_New_stop_price_STP_TRAIL_ed465c {
            get {
                return ResourceManager.GetString("Trade_New_stop_price_STP_TRAIL_ed465c", resourceCulture);
            }
        }
        
        public static string Trade_New_target_limit_price_0e90a9 {
            get {
                return ResourceManager.GetString("Trade_New_target_limit_price_0e90a9", resourceCulture);
            }
        }
        
        public static string Trade_New_trailing_distance_TRAIL_d80956 {
            get {
                return ResourceManager.GetString("Trade_New_trailing_distance_TRAIL_d80956", resourceCulture);
            }
        }
        
        public static string Trade_New_trailing_distance_TRAIL_only_25e95f {
            get {
                return ResourceManager.GetString("Trade_New_trailing_distance_TRAIL_only_25e95f", resourceCulture);
            }
        }
        
        public static string Trade_Next_bc9819 {
            get {
                return ResourceManager.GetString("Trade_Next_bc9819", resourceCulture);
            }
        }
        
        public static string Trade_No_automatic_paper_mandate_f3fdba {
            get {
                return ResourceManager.GetString("Trade_No_automatic_paper_mandate_f3fdba", resourceCulture);
            }
        }
        
        public static string Trade_No_bound_observation_5f6a75 {
            get {
                return ResourceManager.GetString("Trade_No_bound_observation_5f6a75", resourceCulture);
            }
        }
        
        public static string Trade_No_estimate_calculated_c4215a {
            get {
                return ResourceManager.GetString("Trade_No_estimate_calculated_c4215a", resourceCulture);
            }
        }
        
        public static string Trade_No_interruption_diagnosis_is_available_until_an_ob_b76bfd {
            get {
                return ResourceManager.GetString("Trade_No_interruption_diagnosis_is_available_until_an_ob_b76bfd", resourceCulture);
            }
        }
        
        public static string Trade_No_matched_closes_or_remaining_FIFO_inventory_in_t_32be80 {
            get {
                return ResourceManager.GetString("Trade_No_matched_closes_or_remaining_FIFO_inventory_in_t_32be80", resourceCulture);
            }
        }
        
        public static string Trade_No_observation_lifecycle_is_active_5b26d7 {
            get {
                return ResourceManager.GetString("Trade_No_observation_lifecycle_is_active_5b26d7", resourceCulture);
            }
        }
        
        public static string Trade_No_recorded_amendment_risk_checks_5195eb {
            get {
                return ResourceManager.GetString("Trade_No_recorded_amendment_risk_checks_5195eb", resourceCulture);
            }
        }
        
        public static string Trade_No_stocks_match_these_filters_The_scan_continues_w_8e3cc7 {
            get {
                return ResourceManager.GetString("Trade_No_stocks_match_these_filters_The_scan_continues_w_8e3cc7", resourceCulture);
            }
        }
        
        public static string Trade_No_strategy_intentions_are_identified_in_this_acco_57b84a {
            get {
                return ResourceManager.GetString("Trade_No_strategy_intentions_are_identified_in_this_acco_57b84a", resourceCulture);
            }
        }
        
        public static string Trade_No_visible_indicators_Edit_the_model_to_add_or_sho_18339a {
            get {
                return ResourceManager.GetString("Trade_No_visible_indicators_Edit_the_model_to_add_or_sho_18339a", resourceCulture);
            }
        }
        
        public static string Trade_Nominal_stop_budget_fcbbe8 {
            get {
                return ResourceManager.GetString("Trade_Nominal_stop_budget_fcbbe8", resourceCulture);
            }
        }
        
        public static string Trade_Nominal_stop_risk_0f3d46 {
            get {
                return ResourceManager.GetString("Trade_Nominal_stop_risk_0f3d46", resourceCulture);
            }
        }
        
        public static string Trade_Not_started_db2c45 {
            get {
                return ResourceManager.GetString("Trade_Not_started_db2c45", resourceCulture);
            }
        }
        
        public static string Trade_Observation_bc763c {
            get {
                return ResourceManager.GetString("Trade_Observation_bc763c", resourceCulture);
            }
        }
        
        public static string Trade_Observation_lifecycle_entry_authority_b56790 {
            get {
                return ResourceManager.GetString("Trade_Observation_lifecycle_entry_authority_b56790", resourceCulture);
            }
        }
    }
}
