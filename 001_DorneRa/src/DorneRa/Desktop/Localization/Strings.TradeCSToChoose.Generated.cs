/*
 * Exposes a set of Trade_CS_ texts as static read-only properties on the partial Strings class.
 * Every getter passes one fixed key, spelled the same as the property, to the class's shared
 * ResourceManager together with resourceCulture, and returns the result untouched. Nothing is
 * cached or formatted here, so each read is a fresh lookup, and a change to resourceCulture shows
 * on the next access. The properties keep no state of their own and can be read in any order and
 * from any caller without setup beyond what ResourceManager and resourceCulture already need.
 */
namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        /// <summary>
        /// The lookup is driven by the string literal in the getter, not by the property name, even
        /// though both match here. Renaming only the property leaves the lookup intact, while
        /// editing the literal points the getter at a different resource entry. Any change to one
        /// of these keys therefore has to be made in the resource data as well.
        /// </summary>
        public static string Trade_CS_0_nonzero_position_s_quantities_and_average_co_81ca70 {
            get {
                // The fully qualified global:: path makes the ResourceManager reference resolve to
                // this Strings class even if a caller's namespace declares a type or member with a
                // clashing name. resourceCulture is read at the moment of each call, so the
                // language of the text follows whatever culture is current at that time, not the
                // culture at class load.
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_nonzero_position_s_quantities_and_average_co_81ca70", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like its neighbours, this getter only fetches text. If the stored text contains
        /// composite-format placeholders, they come back unfilled, and the caller must supply the
        /// arguments in the expected order through string.Format or a similar call. A mismatch
        /// between the argument count and the placeholders surfaces only when the caller formats,
        /// never here.
        /// </summary>
        public static string Trade_CS_0_of_1_2_Full_evidence_remains_in_the_recordin_c7fe5b {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_of_1_2_Full_evidence_remains_in_the_recordin_c7fe5b", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_order_row_s_entry_reservations_and_child_pro_8eb6ff {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_order_row_s_entry_reservations_and_child_pro_8eb6ff", resourceCulture);
            }
        }
        
        /// <summary>
        /// Whatever the lookup yields is handed back as is, including a null result when the key
        /// has no entry. No fallback text or default is substituted in this getter, so a caller
        /// that concatenates or formats the value directly has to tolerate that case itself.
        /// </summary>
        public static string Trade_CS_0_paper_ticket_unavailable_f316d2 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_paper_ticket_unavailable_f316d2", resourceCulture);
            }
        }
        
        /// <summary>
        /// Trade_CS_0_pp_dfa215 and the Trade_CS_0_pp_min_8ab663 entry just below share a prefix
        /// but are separate keys. Each resolves on its own, so editing the text of one does not
        /// change the other.
        /// </summary>
        public static string Trade_CS_0_pp_dfa215 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_pp_dfa215", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_pp_min_8ab663 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_pp_min_8ab663", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_quote_card_1_on_the_desk_87debd {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_quote_card_1_on_the_desk_87debd", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter performs a single GetString call and nothing else. There is no trimming, case
        /// change or culture-specific number formatting applied to the result. Any numbers the
        /// caller inserts are formatted by the caller's own format call and provider, not by this
        /// property.
        /// </summary>
        public static string Trade_CS_0_Quote_opening_difference_1_pts_2_Range_gap_3_822f6f {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_Quote_opening_difference_1_pts_2_Range_gap_3_822f6f", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_r_1_2_015797 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_r_1_2_015797", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_Received_1_ad5a0b {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_Received_1_ad5a0b", resourceCulture);
            }
        }
        
        /// <summary>
        /// Short keys such as this one are looked up exactly like the long ones. Key length has no
        /// effect on the path taken: each access is one call into ResourceManager with the same
        /// resourceCulture argument.
        /// </summary>
        public static string Trade_CS_0_rows_6c789e {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_rows_6c789e", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_segment_1_2_u_3_u_d30828 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_segment_1_2_u_3_u_d30828", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_selected_in_Records_a11bf4 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_selected_in_Records_a11bf4", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_source_1_2_effective_executions_3_superseded_c01939 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_source_1_2_effective_executions_3_superseded_c01939", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_strategies_6b0b1e {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_strategies_6b0b1e", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key and the one on the following property differ in their middle segment as well as
        /// their suffix, so they are two independent entries. A caller must pick the property whose
        /// text matches the number of arguments it will pass, because the getters themselves do not
        /// check that.
        /// </summary>
        public static string Trade_CS_0_text_1_2_relative_strength_3_quantity_4_18149e {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_text_1_2_relative_strength_3_quantity_4_18149e", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_text_1_2_relative_strength_3_quantity_4_5_6_5ccf4f {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_text_1_2_relative_strength_3_quantity_4_5_6_5ccf4f", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_transitions_10cb9e {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_transitions_10cb9e", resourceCulture);
            }
        }
        
        /// <summary>
        /// Trade_CS_0_u_1_2_3_4_e793fb, Trade_CS_0_u_1_2_740303 and Trade_CS_0_u_1_7db3dc start
        /// alike but are distinct keys. Each getter returns only its own entry, so swapping one
        /// property for another in calling code changes which text, and possibly which placeholder
        /// layout, the caller receives.
        /// </summary>
        public static string Trade_CS_0_u_1_2_3_4_e793fb {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_u_1_2_3_4_e793fb", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_u_1_2_740303 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_u_1_2_740303", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_u_1_2_segment_3_drawdown_4_value_received_5__ef55cb {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_u_1_2_segment_3_drawdown_4_value_received_5__ef55cb", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_u_1_7db3dc {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_u_1_7db3dc", resourceCulture);
            }
        }
        
        /// <summary>
        /// Trade_CS_0_unavailable_d5acbb and Trade_CS_0_unavailable_in_Records_e1e2d0 are separate
        /// lookups. Neither getter composes its text from the other, so an edit to one entry leaves
        /// the other as it was.
        /// </summary>
        public static string Trade_CS_0_unavailable_d5acbb {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_unavailable_d5acbb", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_unavailable_in_Records_e1e2d0 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_unavailable_in_Records_e1e2d0", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_vs_1_4962de {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_vs_1_4962de", resourceCulture);
            }
        }
        
        /// <summary>
        /// This getter and the one after it share every character of their key up to the trailing
        /// suffix. The suffix alone tells the two entries apart, so both literals must be kept
        /// exactly as written for each property to keep reaching its own text.
        /// </summary>
        public static string Trade_CS_0_yyyy_MM_dd_HH_mm_ss_1_yyyy_MM_dd_HH_mm_ss_UT_663024 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_yyyy_MM_dd_HH_mm_ss_1_yyyy_MM_dd_HH_mm_ss_UT_663024", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_yyyy_MM_dd_HH_mm_ss_1_yyyy_MM_dd_HH_mm_ss_UT_d76ccf {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_yyyy_MM_dd_HH_mm_ss_1_yyyy_MM_dd_HH_mm_ss_UT_d76ccf", resourceCulture);
            }
        }
        
        /// <summary>
        /// Because nothing is cached, reading this property twice under different values of
        /// resourceCulture can return two different strings. Code that stores the returned text
        /// keeps the language that was active at the time of that read.
        /// </summary>
        public static string Trade_CS_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_4_c2f403 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_4_c2f403", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_fresh_observatio_dd4441 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_fresh_observatio_dd4441", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_yyyy_MM_dd_HH_mm_ss_UTC_Base100_differences__091a31 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_yyyy_MM_dd_HH_mm_ss_UTC_Base100_differences__091a31", resourceCulture);
            }
        }
        
        public static string Trade_CS_0_yyyy_MM_dd_segment_1_2_3_4_change_5_drawdown_99b4c8 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_0_yyyy_MM_dd_segment_1_2_3_4_change_5_drawdown_99b4c8", resourceCulture);
            }
        }
        
        /// <summary>
        /// Trade_CS_16_7f048e is looked up the same way as every other key in this set. The getter
        /// does not interpret the key's content; it only passes the literal through.
        /// </summary>
        public static string Trade_CS_16_7f048e {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_16_7f048e", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each property here is static, so callers reach it through the Strings type without
        /// creating an instance. No instance state is involved in the lookup: the result depends
        /// only on the key literal, ResourceManager and resourceCulture.
        /// </summary>
        public static string Trade_CS_A_complete_portfolio_and_order_snapshot_was_no_b6e3c9 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_A_complete_portfolio_and_order_snapshot_was_no_b6e3c9", resourceCulture);
            }
        }
        
        public static string Trade_CS_A_local_file_picker_is_unavailable_on_this_des_ce5a1f {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_A_local_file_picker_is_unavailable_on_this_des_ce5a1f", resourceCulture);
            }
        }
        
        public static string Trade_CS_A_newer_decision_arrived_Review_it_before_prep_da1ec8 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_A_newer_decision_arrived_Review_it_before_prep_da1ec8", resourceCulture);
            }
        }
        
        public static string Trade_CS_above_analysis_budget_484482 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_above_analysis_budget_484482", resourceCulture);
            }
        }
        
        public static string Trade_CS_Account_0_client_ID_1_order_ID_2_permanent_ID__fb724d {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Account_0_client_ID_1_order_ID_2_permanent_ID__fb724d", resourceCulture);
            }
        }
        
        /// <summary>
        /// Trade_CS_Account_276f98, Trade_CS_account_admissible_18439f,
        /// Trade_CS_account_refused_cc1543 and Trade_CS_ACCOUNT_SELECTED_533851 use different
        /// letter case in their keys and also differ in their other characters. Each is its own
        /// entry, and the literal has to match the stored key exactly as written.
        /// </summary>
        public static string Trade_CS_Account_276f98 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Account_276f98", resourceCulture);
            }
        }
        
        public static string Trade_CS_account_admissible_18439f {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_account_admissible_18439f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Account_admission_follows_the_numeric_market_r_e49c02 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Account_admission_follows_the_numeric_market_r_e49c02", resourceCulture);
            }
        }
        
        public static string Trade_CS_Account_dashboard_unavailable_bbcf91 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Account_dashboard_unavailable_bbcf91", resourceCulture);
            }
        }
        
        public static string Trade_CS_Account_observation_0_orders_1_Missing_or_stal_864184 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Account_observation_0_orders_1_Missing_or_stal_864184", resourceCulture);
            }
        }
        
        public static string Trade_CS_Account_order_snapshots_refresh_periodically_e_5f9dc6 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Account_order_snapshots_refresh_periodically_e_5f9dc6", resourceCulture);
            }
        }
        
        public static string Trade_CS_account_refused_cc1543 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_account_refused_cc1543", resourceCulture);
            }
        }
        
        public static string Trade_CS_ACCOUNT_SELECTED_533851 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_ACCOUNT_SELECTED_533851", resourceCulture);
            }
        }
        
        public static string Trade_CS_Account_selected_candidate_0_checked_1_ranked__258090 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Account_selected_candidate_0_checked_1_ranked__258090", resourceCulture);
            }
        }
        
        /// <summary>
        /// A getter with a long key behaves the same as one with a short key. The literal is passed
        /// whole, and the property name is only the C# identifier callers use; it plays no part in
        /// the lookup.
        /// </summary>
        public static string Trade_CS_Account_totals_are_unavailable_until_IB_provid_366f9c {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Account_totals_are_unavailable_until_IB_provid_366f9c", resourceCulture);
            }
        }
        
        public static string Trade_CS_Account_unknown_7c2f60 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Account_unknown_7c2f60", resourceCulture);
            }
        }
        
        public static string Trade_CS_activity_0bf417 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_activity_0bf417", resourceCulture);
            }
        }
        
        public static string Trade_CS_activity_disagrees_730283 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_activity_disagrees_730283", resourceCulture);
            }
        }
        
        public static string Trade_CS_Add_the_pending_flow_or_clear_its_amount_and_r_c536b8 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Add_the_pending_flow_or_clear_its_amount_and_r_c536b8", resourceCulture);
            }
        }
        
        public static string Trade_CS_All_five_values_were_saved_in_the_legacy_datab_fbcae8 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_All_five_values_were_saved_in_the_legacy_datab_fbcae8", resourceCulture);
            }
        }
        
        public static string Trade_CS_Allowed_instrument_keys_first_0_of_1_fbda32 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Allowed_instrument_keys_first_0_of_1_fbda32", resourceCulture);
            }
        }
        
        /// <summary>
        /// Trade_CS_TALRIVO_FR_f6c446 and Trade_CS_Always_The_Trend_FR_b93928 are independent
        /// entries fetched with the current resourceCulture. The getter does not pin or force any
        /// culture of its own; only the value of resourceCulture at the time of the call decides
        /// the language.
        /// </summary>
        public static string Trade_CS_TALRIVO_FR_f6c446 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_TALRIVO_FR_f6c446", resourceCulture);
            }
        }
        
        public static string Trade_CS_Always_The_Trend_FR_b93928 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Always_The_Trend_FR_b93928", resourceCulture);
            }
        }
        
        public static string Trade_CS_Analysis_limits_changed_Apply_to_recalculate_o_9493c4 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Analysis_limits_changed_Apply_to_recalculate_o_9493c4", resourceCulture);
            }
        }
        
        public static string Trade_CS_Applied_bracket_settings_0_1_trailing_stop_2_e_fa2e74 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Applied_bracket_settings_0_1_trailing_stop_2_e_fa2e74", resourceCulture);
            }
        }
        
        public static string Trade_CS_Applied_dashboard_model_with_0_indicators_67c994 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Applied_dashboard_model_with_0_indicators_67c994", resourceCulture);
            }
        }
        
        public static string Trade_CS_Applied_settings_strategy_0_allowed_instrument_a94abd {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Applied_settings_strategy_0_allowed_instrument_a94abd", resourceCulture);
            }
        }
        
        public static string Trade_CS_Applies_to_intraday_relative_strength_daily_co_ff19db {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Applies_to_intraday_relative_strength_daily_co_ff19db", resourceCulture);
            }
        }
        
        public static string Trade_CS_Apply_a_reconstruction_and_its_filters_to_disp_894321 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Apply_a_reconstruction_and_its_filters_to_disp_894321", resourceCulture);
            }
        }
        
        public static string Trade_CS_Apply_columns_ef5415 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Apply_columns_ef5415", resourceCulture);
            }
        }
        
        public static string Trade_CS_Apply_the_edited_analysis_limits_to_recalculat_37fce7 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Apply_the_edited_analysis_limits_to_recalculat_37fce7", resourceCulture);
            }
        }
        
        /// <summary>
        /// Trade_CS_ask_0_255b0b here and Trade_CS_bid_0_3551c9 further down are separate keys with
        /// separate getters. Neither property derives its text from the other, so a caller that
        /// shows both issues two lookups.
        /// </summary>
        public static string Trade_CS_ask_0_255b0b {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_ask_0_255b0b", resourceCulture);
            }
        }
        
        public static string Trade_CS_assumed_flat_except_supplied_lots_718851 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_assumed_flat_except_supplied_lots_718851", resourceCulture);
            }
        }
        
        public static string Trade_CS_Assumptions_changed_Reconstruct_before_exporti_18f70b {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Assumptions_changed_Reconstruct_before_exporti_18f70b", resourceCulture);
            }
        }
        
        public static string Trade_CS_at_0_1_stop_2_f078b5 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_at_0_1_stop_2_f078b5", resourceCulture);
            }
        }
        
        public static string Trade_CS_Authorize_this_detected_Demo_account_only_34b399 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Authorize_this_detected_Demo_account_only_34b399", resourceCulture);
            }
        }
        
        /// <summary>
        /// Trade_CS_Auto_Trade_f9c7a8 and Trade_CS_AutoTrade_906eb9 differ only by the underscore
        /// and the suffix, yet they are two distinct keys. Choosing the wrong property returns the
        /// other entry's text without any error, because both lookups succeed independently.
        /// </summary>
        public static string Trade_CS_Auto_Trade_f9c7a8 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Auto_Trade_f9c7a8", resourceCulture);
            }
        }
        
        public static string Trade_CS_Automatic_account_order_refresh_is_not_configu_cbe74b {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Automatic_account_order_refresh_is_not_configu_cbe74b", resourceCulture);
            }
        }
        
        public static string Trade_CS_Automatic_entries_off_market_scan_63717a {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Automatic_entries_off_market_scan_63717a", resourceCulture);
            }
        }
        
        public static string Trade_CS_Automatic_intention_matching_is_not_configured_8b7933 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Automatic_intention_matching_is_not_configured_8b7933", resourceCulture);
            }
        }
        
        public static string Trade_CS_Automatic_matching_is_enabled_for_sent_intenti_b8d44d {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Automatic_matching_is_enabled_for_sent_intenti_b8d44d", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two Automatic paper keys that follow are looked up independently. A caller that
        /// switches between the texts does so by reading a different property; this getter has no
        /// parameter that selects between them.
        /// </summary>
        public static string Trade_CS_Automatic_paper_ACTIVE_35aa48 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Automatic_paper_ACTIVE_35aa48", resourceCulture);
            }
        }
        
        public static string Trade_CS_Automatic_paper_PAUSED_for_owned_snapshots_e950bc {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Automatic_paper_PAUSED_for_owned_snapshots_e950bc", resourceCulture);
            }
        }
        
        public static string Trade_CS_Automatic_paper_requires_a_connected_account_d_288af0 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Automatic_paper_requires_a_connected_account_d_288af0", resourceCulture);
            }
        }
        
        public static string Trade_CS_AutoTrade_0_Market_inputs_relativeStrength_1_l_d6d1fb {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_AutoTrade_0_Market_inputs_relativeStrength_1_l_d6d1fb", resourceCulture);
            }
        }
        
        public static string Trade_CS_AutoTrade_906eb9 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_AutoTrade_906eb9", resourceCulture);
            }
        }
        
        public static string Trade_CS_AutoTrade_market_direction_4a922b {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_AutoTrade_market_direction_4a922b", resourceCulture);
            }
        }
        
        public static string Trade_CS_AutoTrade_requires_an_EUR_future_as_market_sou_d68bc2 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_AutoTrade_requires_an_EUR_future_as_market_sou_d68bc2", resourceCulture);
            }
        }
        
        /// <summary>
        /// If the stored text has numbered placeholders, the caller passes the arguments by
        /// position. This getter adds no validation, so an argument list that is too short fails
        /// only inside the caller's formatting call, typically with a FormatException from
        /// string.Format.
        /// </summary>
        public static string Trade_CS_average_0_unrealized_P_L_1_2_3_4fc18d {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_average_0_unrealized_P_L_1_2_3_4fc18d", resourceCulture);
            }
        }
        
        public static string Trade_CS_Awaiting_setup_c9cca2 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Awaiting_setup_c9cca2", resourceCulture);
            }
        }
        
        public static string Trade_CS_bar_volume_too_low_5584aa {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_bar_volume_too_low_5584aa", resourceCulture);
            }
        }
        
        public static string Trade_CS_Base_100_missing_51f675 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Base_100_missing_51f675", resourceCulture);
            }
        }
        
        public static string Trade_CS_Batch_0_member_1_2_3_c2ffef {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Batch_0_member_1_2_3_c2ffef", resourceCulture);
            }
        }
        
        public static string Trade_CS_below_min_1704ff {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_below_min_1704ff", resourceCulture);
            }
        }
        
        public static string Trade_CS_benchmark_0_1_7b2b72 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_benchmark_0_1_7b2b72", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three benchmark entries starting here are separate keys. Each getter returns only
        /// its own text, so code that reports a benchmark condition must read the property for that
        /// condition rather than reuse one of the others.
        /// </summary>
        public static string Trade_CS_Benchmark_close_unavailable_f7964d {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Benchmark_close_unavailable_f7964d", resourceCulture);
            }
        }
        
        public static string Trade_CS_Benchmark_dated_reference_close_unavailable_95032e {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Benchmark_dated_reference_close_unavailable_95032e", resourceCulture);
            }
        }
        
        public static string Trade_CS_Benchmark_last_price_unavailable_or_not_fresh_c640d4 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Benchmark_last_price_unavailable_or_not_fresh_c640d4", resourceCulture);
            }
        }
        
        public static string Trade_CS_Benchmark_USD_future_adc077 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Benchmark_USD_future_adc077", resourceCulture);
            }
        }
        
        public static string Trade_CS_bid_0_3551c9 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_bid_0_3551c9", resourceCulture);
            }
        }
        
        /// <summary>
        /// This getter returns the text with its format placeholders intact. Any date pattern
        /// inside the stored text is applied by the caller's formatting step, and with the format
        /// provider that step uses, not with resourceCulture.
        /// </summary>
        public static string Trade_CS_Bound_account_0_1_2_connected_3_yyyy_MM_dd_HH__039998 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Bound_account_0_1_2_connected_3_yyyy_MM_dd_HH__039998", resourceCulture);
            }
        }
        
        public static string Trade_CS_Broker_bracket_observed_inspect_its_position_a_825e5c {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Broker_bracket_observed_inspect_its_position_a_825e5c", resourceCulture);
            }
        }
        
        public static string Trade_CS_Broker_classification_restored_fa30fd {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Broker_classification_restored_fa30fd", resourceCulture);
            }
        }
        
        public static string Trade_CS_broker_outcome_not_confirmed_cf09f7 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_broker_outcome_not_confirmed_cf09f7", resourceCulture);
            }
        }
        
        public static string Trade_CS_broker_outcome_observed_e3d171 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_broker_outcome_observed_e3d171", resourceCulture);
            }
        }
        
        /// <summary>
        /// Trade_CS_BUY_0_fb635c, Trade_CS_Buy_7ceca5 and Trade_CS_BUY_signal_350fa0 are three
        /// independent keys. They are not variants picked by a flag: each property always looks up
        /// its own single literal.
        /// </summary>
        public static string Trade_CS_BUY_0_fb635c {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_BUY_0_fb635c", resourceCulture);
            }
        }
        
        public static string Trade_CS_Buy_7ceca5 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Buy_7ceca5", resourceCulture);
            }
        }
        
        public static string Trade_CS_BUY_signal_350fa0 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_BUY_signal_350fa0", resourceCulture);
            }
        }
        
        public static string Trade_CS_Calculate_or_open_a_verified_study_first_06a2a6 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Calculate_or_open_a_verified_study_first_06a2a6", resourceCulture);
            }
        }
        
        public static string Trade_CS_Calculated_exit_quantity_repair_Prices_and_ent_a5cbe7 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Calculated_exit_quantity_repair_Prices_and_ent_a5cbe7", resourceCulture);
            }
        }
        
        /// <summary>
        /// Reading a property has no side effects in this code. It calls GetString and returns the
        /// result, so evaluating it in a binding, a loop or a debugger watch changes no state.
        /// </summary>
        public static string Trade_CS_Cancel_77dfd2 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Cancel_77dfd2", resourceCulture);
            }
        }
        
        public static string Trade_CS_candidate_475a87 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_candidate_475a87", resourceCulture);
            }
        }
        
        public static string Trade_CS_Capacity_relative_to_the_existing_liquidity_mi_7ec6ca {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Capacity_relative_to_the_existing_liquidity_mi_7ec6ca", resourceCulture);
            }
        }
        
        public static string Trade_CS_Capture_in_progress_776e52 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Capture_in_progress_776e52", resourceCulture);
            }
        }
        
        public static string Trade_CS_Captured_account_limits_0_max_order_1_max_gros_edfb5a {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Captured_account_limits_0_max_order_1_max_gros_edfb5a", resourceCulture);
            }
        }
        
        public static string Trade_CS_Captured_equity_history_exported_in_full_2739f1 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Captured_equity_history_exported_in_full_2739f1", resourceCulture);
            }
        }
        
        public static string Trade_CS_Change_excluding_declared_flows_0_1_Weighted_c_2a94ec {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Change_excluding_declared_flows_0_1_Weighted_c_2a94ec", resourceCulture);
            }
        }
        
        public static string Trade_CS_Changed_prices_may_execute_immediately_Quantit_53dad0 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Changed_prices_may_execute_immediately_Quantit_53dad0", resourceCulture);
            }
        }
        
        public static string Trade_CS_changePercent_0_8c64f6 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_changePercent_0_8c64f6", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two Checks passed keys share a prefix and differ in the rest of the literal. A
        /// caller displaying either message reads the specific property; nothing here selects
        /// between them by context.
        /// </summary>
        public static string Trade_CS_Checks_passed_for_this_snapshot_nominal_stop_r_092811 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Checks_passed_for_this_snapshot_nominal_stop_r_092811", resourceCulture);
            }
        }
        
        public static string Trade_CS_Checks_passed_for_this_snapshot_They_will_run__c5f413 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Checks_passed_for_this_snapshot_They_will_run__c5f413", resourceCulture);
            }
        }
        
        public static string Trade_CS_child_of_0_175766 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_child_of_0_175766", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three Choose a connected account getters starting here each map to their own entry.
        /// Because their keys differ after the shared prefix, changing the text of one leaves the
        /// other two as they were.
        /// </summary>
        public static string Trade_CS_Choose_a_connected_account_and_resolved_instru_042e18 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_connected_account_and_resolved_instru_042e18", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_connected_account_before_reading_lega_e66568 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_connected_account_before_reading_lega_e66568", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_connected_account_before_saving_Manua_bdb739 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_connected_account_before_saving_Manua_bdb739", resourceCulture);
            }
        }
        
        /// <summary>
        /// Trade_CS_Choose_a_csv_destination_26a5e5, its daily sessions variant and
        /// Trade_CS_Choose_a_csv_export_destination_11c627 are separate keys. A picker caption or
        /// prompt built from one of them does not change when another entry is edited.
        /// </summary>
        public static string Trade_CS_Choose_a_csv_destination_26a5e5 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_csv_destination_26a5e5", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_csv_destination_for_daily_sessions_3ffde5 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_csv_destination_for_daily_sessions_3ffde5", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_csv_export_destination_11c627 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_csv_export_destination_11c627", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_different_benchmark_instrument_c60d9a {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_different_benchmark_instrument_c60d9a", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two json destination keys are independent lookups, just like the csv ones above.
        /// Each getter returns text for its own key only.
        /// </summary>
        public static string Trade_CS_Choose_a_json_destination_3d2cc8 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_json_destination_3d2cc8", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_json_destination_for_the_dashboard_c94cdd {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_json_destination_for_the_dashboard_c94cdd", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_local_dashboard_file_984303 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_local_dashboard_file_984303", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_local_destination_894139 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_local_destination_894139", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key and the one on the next property are identical up to their final suffix. Only
        /// that suffix separates the two entries, so the two literals must stay distinct and
        /// exactly as written for each getter to keep reaching its own text.
        /// </summary>
        public static string Trade_CS_Choose_a_local_destination_to_publish_a_comple_396377 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_local_destination_to_publish_a_comple_396377", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_local_destination_to_publish_a_comple_c74bf0 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_local_destination_to_publish_a_comple_c74bf0", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_local_export_destination_9377b8 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_local_export_destination_9377b8", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every getter in this set, this one returns whatever entry ResourceManager resolves
        /// for resourceCulture, with no extra handling. A missing or empty entry reaches the caller
        /// unchanged.
        /// </summary>
        public static string Trade_CS_Choose_a_local_SQLite_recording_62e11b {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_local_SQLite_recording_62e11b", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_protection_unit_c35296 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_protection_unit_c35296", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_resolved_instrument_bb06c1 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_resolved_instrument_bb06c1", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_a_strategy_3055d6 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_a_strategy_3055d6", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_an_account_announced_by_the_connected_b_9f2c16 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_an_account_announced_by_the_connected_b_9f2c16", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_an_available_account_6a6b39 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_an_available_account_6a6b39", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each call passes the same key and the current resourceCulture, so two reads within one
        /// culture return equal text. The getter gives no guarantee about reference identity, and
        /// callers should compare by value.
        /// </summary>
        public static string Trade_CS_Choose_an_exact_contract_in_Market_scan_settin_de56ad {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_an_exact_contract_in_Market_scan_settin_de56ad", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_at_least_one_allowed_stock_for_AutoTrad_48a109 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_at_least_one_allowed_stock_for_AutoTrad_48a109", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_market_contracts_and_allowed_stocks_the_cd2739 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_market_contracts_and_allowed_stocks_the_cd2739", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_one_currency_to_draw_its_realized_only__900896 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_one_currency_to_draw_its_realized_only__900896", resourceCulture);
            }
        }
        
        public static string Trade_CS_Choose_the_benchmark_instrument_11e5e3 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_the_benchmark_instrument_11e5e3", resourceCulture);
            }
        }
        
        /// <summary>
        /// The last getter in this set follows the same single-step lookup as all the others.
        /// Adding a new text to the set means adding a property whose literal matches a key present
        /// in the resource data for the cultures the application supports.
        /// </summary>
        public static string Trade_CS_Choose_the_first_recorded_UTC_day_0bc603 {
            get {
                return global::DorneRa.Desktop.Localization.Strings.ResourceManager.GetString("Trade_CS_Choose_the_first_recorded_UTC_day_0bc603", resourceCulture);
            }
        }
    }
}
