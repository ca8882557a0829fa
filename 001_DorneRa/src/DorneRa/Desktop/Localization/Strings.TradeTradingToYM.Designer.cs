#pragma warning disable 1591

namespace DorneRa.Desktop.Localization {
    
    public partial class Strings {
        
        /// <summary>
        ///   Looks up a localized string similar to Verify selected.
        /// </summary>
        public static string Trade_Verify_selected_1c5f65 {
            get {
                return ResourceManager.GetString("Trade_Verify_selected_1c5f65", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical lines.
        /// </summary>
        public static string Trade_Vertical_lines_7b8839 {
            get {
                return ResourceManager.GetString("Trade_Vertical_lines_7b8839", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View strategies.
        /// </summary>
        public static string Trade_View_strategies_297e4d {
            get {
                return ResourceManager.GetString("Trade_View_strategies_297e4d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Volume.
        /// </summary>
        public static string Trade_Volume_3b18e8 {
            get {
                return ResourceManager.GetString("Trade_Volume_3b18e8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for a recorded AutoTrade decision.
        /// </summary>
        public static string Trade_Waiting_for_a_recorded_AutoTrade_decision_81f3ea {
            get {
                return ResourceManager.GetString("Trade_Waiting_for_a_recorded_AutoTrade_decision_81f3ea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for a recorded block.
        /// </summary>
        public static string Trade_Waiting_for_a_recorded_block_90ce8f {
            get {
                return ResourceManager.GetString("Trade_Waiting_for_a_recorded_block_90ce8f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for account and order observations.
        /// </summary>
        public static string Trade_Waiting_for_account_and_order_observations_8d0eb7 {
            get {
                return ResourceManager.GetString("Trade_Waiting_for_account_and_order_observations_8d0eb7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for market observations.
        /// </summary>
        public static string Trade_Waiting_for_market_observations_c95aa7 {
            get {
                return ResourceManager.GetString("Trade_Waiting_for_market_observations_c95aa7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WeekView.
        /// </summary>
        public static string Trade_WeekView_532cf5 {
            get {
                return ResourceManager.GetString("Trade_WeekView_532cf5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WeekView.
        /// </summary>
        public static string Trade_WeekView_8bbdd9 {
            get {
                return ResourceManager.GetString("Trade_WeekView_8bbdd9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Workspace markets.
        /// </summary>
        public static string Trade_Workspace_markets_a44ccd {
            get {
                return ResourceManager.GetString("Trade_Workspace_markets_a44ccd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to YM.
        /// </summary>
        public static string Trade_YM_7a3ccc {
            get {
                return ResourceManager.GetString("Trade_YM_7a3ccc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to YM contract.
        /// </summary>
        public static string Trade_YM_contract_89d1e4 {
            get {
                return ResourceManager.GetString("Trade_YM_contract_89d1e4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trading time zone.
        /// </summary>
        public static string Trade_Trading_time_zone_87d50e {
            get {
                return ResourceManager.GetString("Trade_Trading_time_zone_87d50e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trailing distance {0} (fixed).
        /// </summary>
        public static string Trade_Trailing_distance_0_fixed_1146bd {
            get {
                return ResourceManager.GetString("Trade_Trailing_distance_0_fixed_1146bd", resourceCulture);
            }
        }
        
        public static string Trade_Trailing_distance_0_fixed_stop_9873b8 {
            get {
                return ResourceManager.GetString("Trade_Trailing_distance_0_fixed_stop_9873b8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trend age {0} seconds.
        /// </summary>
        public static string Trade_Trend_age_seconds_ae5ea1 {
            get {
                return ResourceManager.GetString("Trade_Trend_age_seconds_ae5ea1", resourceCulture);
            }
        }
        
        public static string Trade_Trend_dae07c {
            get {
                return ResourceManager.GetString("Trade_Trend_dae07c", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trend {0}pp.
        /// </summary>
        public static string Trade_Trend_pp_819315 {
            get {
                return ResourceManager.GetString("Trade_Trend_pp_819315", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        public static string Trade_Type_3deb74 {
            get {
                return ResourceManager.GetString("Trade_Type_3deb74", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type the exact account in the reviewed amendment.
        /// </summary>
        public static string Trade_Type_the_exact_account_in_the_reviewed_amendment_5c7b53 {
            get {
                return ResourceManager.GetString("Trade_Type_the_exact_account_in_the_reviewed_amendment_5c7b53", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type the exact account in the reviewed cancellation..
        /// </summary>
        public static string Trade_Type_the_exact_account_in_the_reviewed_cancellatio_2099b9 {
            get {
                return ResourceManager.GetString("Trade_Type_the_exact_account_in_the_reviewed_cancellatio_2099b9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type the exact account in the reviewed liquidation.
        /// </summary>
        public static string Trade_Type_the_exact_account_in_the_reviewed_liquidation_b19275 {
            get {
                return ResourceManager.GetString("Trade_Type_the_exact_account_in_the_reviewed_liquidation_b19275", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type the exact account in the reviewed protection.
        /// </summary>
        public static string Trade_Type_the_exact_account_in_the_reviewed_protection_f84631 {
            get {
                return ResourceManager.GetString("Trade_Type_the_exact_account_in_the_reviewed_protection_f84631", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type the exact account shown in the reviewed intent.
        /// </summary>
        public static string Trade_Type_the_exact_account_shown_in_the_reviewed_inten_bb5e54 {
            get {
                return ResourceManager.GetString("Trade_Type_the_exact_account_shown_in_the_reviewed_inten_bb5e54", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type the exact bound account.
        /// </summary>
        public static string Trade_Type_the_exact_bound_account_6c7bf3 {
            get {
                return ResourceManager.GetString("Trade_Type_the_exact_bound_account_6c7bf3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Units to close (partial or full remaining exposure).
        /// </summary>
        public static string Trade_Units_to_close_partial_or_full_remaining_exposure_d4968e {
            get {
                return ResourceManager.GetString("Trade_Units_to_close_partial_or_full_remaining_exposure_d4968e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Universe.
        /// </summary>
        public static string Trade_Universe_3ea47a {
            get {
                return ResourceManager.GetString("Trade_Universe_3ea47a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to unknown.
        /// </summary>
        public static string Trade_unknown_50d8b4 {
            get {
                return ResourceManager.GetString("Trade_unknown_50d8b4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unrealized P/L.
        /// </summary>
        public static string Trade_Unrealized_P_L_73c67e {
            get {
                return ResourceManager.GetString("Trade_Unrealized_P_L_73c67e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update selected.
        /// </summary>
        public static string Trade_Update_selected_45f73b {
            get {
                return ResourceManager.GetString("Trade_Update_selected_45f73b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to USD.
        /// </summary>
        public static string Trade_USD_57814c {
            get {
                return ResourceManager.GetString("Trade_USD_57814c", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to USD entry hours {0} - {1}.
        /// </summary>
        public static string Trade_USD_entry_hours_HH_mm_14793b {
            get {
                return ResourceManager.GetString("Trade_USD_entry_hours_HH_mm_14793b", resourceCulture);
            }
        }
        
        public static string Trade_Use_broker_classification_f11141 {
            get {
                return ResourceManager.GetString("Trade_Use_broker_classification_f11141", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use BUY=ask and SELL=bid..
        /// </summary>
        public static string Trade_Use_BUY_ask_SELL_bid_35ba86 {
            get {
                return ResourceManager.GetString("Trade_Use_BUY_ask_SELL_bid_35ba86", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use full remaining exposure.
        /// </summary>
        public static string Trade_Use_full_remaining_exposure_e9730d {
            get {
                return ResourceManager.GetString("Trade_Use_full_remaining_exposure_e9730d", resourceCulture);
            }
        }
        
        public static string Trade_Use_original_exit_parameters_5ce64a {
            get {
                return ResourceManager.GetString("Trade_Use_original_exit_parameters_5ce64a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use selected order as new entry.
        /// </summary>
        public static string Trade_Use_selected_order_as_new_entry_10cef3 {
            get {
                return ResourceManager.GetString("Trade_Use_selected_order_as_new_entry_10cef3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UTC.
        /// </summary>
        public static string Trade_UTC_bdfd4d {
            get {
                return ResourceManager.GetString("Trade_UTC_bdfd4d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UTC time.
        /// </summary>
        public static string Trade_UTC_time_f3df39 {
            get {
                return ResourceManager.GetString("Trade_UTC_time_f3df39", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verified positions, working entries, new-order unknowns, futures, and unsupported instruments are listed automatically. Cash/fund intents use the selected state below..
        /// </summary>
        public static string Trade_Verified_positions_working_entries_new_order_unkno_e27157 {
            get {
                return ResourceManager.GetString("Trade_Verified_positions_working_entries_new_order_unkno_e27157", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verify a session to reconstruct all of its recorded decisions..
        /// </summary>
        public static string Trade_Verify_a_session_to_reconstruct_all_of_its_recorde_1c4f26 {
            get {
                return ResourceManager.GetString("Trade_Verify_a_session_to_reconstruct_all_of_its_recorde_1c4f26", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verify current prefix.
        /// </summary>
        public static string Trade_Verify_current_prefix_4f2971 {
            get {
                return ResourceManager.GetString("Trade_Verify_current_prefix_4f2971", resourceCulture);
            }
        }
    }
}
