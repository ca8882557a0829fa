/*
 * Exposes display text as static read-only string properties, one per resource entry. Each getter
 * passes its own exact name as the lookup key to ResourceManager.GetString, together with
 * resourceCulture. The text returned therefore follows whatever resourceCulture holds at the
 * moment of the read. No property stores its result, so every read repeats the lookup, and none of
 * them fills values into the text it returns. The properties share no state besides those two
 * members, need no call order, and differ only in the key they look up.
 */
namespace DorneRa.Desktop.Localization {
    
    
    public partial class Strings {
        
        /// <summary>
        /// The string passed to GetString is the property name spelled out character for character,
        /// suffix included. Renaming the property without renaming the resource entry, or the
        /// reverse, makes the two disagree, so both must always change together.
        /// </summary>
        public static string Trade_CS_The_instrument_side_entry_or_amounts_changed_R_edf8b3 {
            get {
                // resourceCulture is read on each call rather than captured once. A change to it
                // therefore affects the very next read of this or any other property in the class.
                return ResourceManager.GetString("Trade_CS_The_instrument_side_entry_or_amounts_changed_R_edf8b3", resourceCulture);
            }
        }
        
        /// <summary>
        /// The name is cut off mid-word before its suffix, so it cannot be relied on to tell what
        /// text the entry holds. Check the entry itself before reusing this property for a
        /// different message.
        /// </summary>
        public static string Trade_CS_The_observed_entry_exceeds_this_ticket_s_quant_a31fa1 {
            get {
                return ResourceManager.GetString("Trade_CS_The_observed_entry_exceeds_this_ticket_s_quant_a31fa1", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every property here it has only a getter. The text can be changed only by editing
        /// the resource entry, not by assigning to the property at run time.
        /// </summary>
        public static string Trade_CS_The_selected_account_connection_changed_while__d51601 {
            get {
                return ResourceManager.GetString("Trade_CS_The_selected_account_connection_changed_while__d51601", resourceCulture);
            }
        }
        
        /// <summary>
        /// A read has no effect beyond the lookup it performs. Code that needs the same text many
        /// times in a loop repeats that lookup on each read unless it keeps the result in a local.
        /// </summary>
        public static string Trade_CS_The_selected_instrument_is_no_longer_in_the_wo_d04507 {
            get {
                return ResourceManager.GetString("Trade_CS_The_selected_instrument_is_no_longer_in_the_wo_d04507", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Trade_CS_ prefix is part of the key, not a namespace or grouping the lookup
        /// understands. Dropping or changing it in either the property or the entry breaks the
        /// match.
        /// </summary>
        public static string Trade_CS_The_selected_proposal_passed_its_captured_chec_b79880 {
            get {
                return ResourceManager.GetString("Trade_CS_The_selected_proposal_passed_its_captured_chec_b79880", resourceCulture);
            }
        }
        
        public static string Trade_CS_There_are_no_recorded_common_Base100_minutes_t_eb9bc1 {
            get {
                return ResourceManager.GetString("Trade_CS_There_are_no_recorded_common_Base100_minutes_t_eb9bc1", resourceCulture);
            }
        }
        
        public static string Trade_CS_This_event_contains_no_FTF_block_decision_Open_9c25f9 {
            get {
                return ResourceManager.GetString("Trade_CS_This_event_contains_no_FTF_block_decision_Open_9c25f9", resourceCulture);
            }
        }
        
        public static string Trade_CS_This_instrument_is_no_longer_resolved_in_the_p_4610eb {
            get {
                return ResourceManager.GetString("Trade_CS_This_instrument_is_no_longer_resolved_in_the_p_4610eb", resourceCulture);
            }
        }
        
        public static string Trade_CS_This_profile_contains_settings_the_current_for_c38ef2 {
            get {
                return ResourceManager.GetString("Trade_CS_This_profile_contains_settings_the_current_for_c38ef2", resourceCulture);
            }
        }
        
        /// <summary>
        /// Short keys such as this one begin with a lowercase word. That lowercase is part of the
        /// name passed to GetString and must be kept exactly when the entry is copied or edited.
        /// </summary>
        public static string Trade_CS_tick_0_08bf30 {
            get {
                return ResourceManager.GetString("Trade_CS_tick_0_08bf30", resourceCulture);
            }
        }
        
        /// <summary>
        /// It sits between tick_0 and Trading_columns only because members are ordered by name.
        /// That order helps a reader find an entry and has no effect on behaviour.
        /// </summary>
        public static string Trade_CS_Ticket_or_limits_changed_run_Check_risk_again__a18f1a {
            get {
                return ResourceManager.GetString("Trade_CS_Ticket_or_limits_changed_run_Check_risk_again__a18f1a", resourceCulture);
            }
        }
        
        public static string Trade_CS_Trading_columns_a113d4 {
            get {
                return ResourceManager.GetString("Trade_CS_Trading_columns_a113d4", resourceCulture);
            }
        }
        
        /// <summary>
        /// trading_suspended and trading_too_infrequent are separate keys. Each getter asks only
        /// for its own entry and never falls back to a neighbour's text.
        /// </summary>
        public static string Trade_CS_trading_suspended_2724e6 {
            get {
                return ResourceManager.GetString("Trade_CS_trading_suspended_2724e6", resourceCulture);
            }
        }
        
        public static string Trade_CS_trading_too_infrequent_ac39f9 {
            get {
                return ResourceManager.GetString("Trade_CS_trading_too_infrequent_ac39f9", resourceCulture);
            }
        }
        
        /// <summary>
        /// Both Transmission entries start with the same word yet are independent keys. Editing the
        /// wording of one leaves the other untouched.
        /// </summary>
        public static string Trade_CS_Transmission_claimed_broker_outcome_not_confir_06d457 {
            get {
                return ResourceManager.GetString("Trade_CS_Transmission_claimed_broker_outcome_not_confir_06d457", resourceCulture);
            }
        }
        
        public static string Trade_CS_Transmission_outcome_uncertain_reconcile_do_no_a1134d {
            get {
                return ResourceManager.GetString("Trade_CS_Transmission_outcome_uncertain_reconcile_do_no_a1134d", resourceCulture);
            }
        }
        
        public static string Trade_CS_Trend_672fab {
            get {
                return ResourceManager.GetString("Trade_CS_Trend_672fab", resourceCulture);
            }
        }
        
        /// <summary>
        /// Whatever time layout the name mentions, the getter formats nothing. It returns the
        /// stored text as is, and callers that show times with it must supply and format those
        /// values themselves.
        /// </summary>
        public static string Trade_CS_Trigger_0_HH_mm_ss_UTC_valid_until_1_HH_mm_ss__b0e00d {
            get {
                return ResourceManager.GetString("Trade_CS_Trigger_0_HH_mm_ss_UTC_valid_until_1_HH_mm_ss__b0e00d", resourceCulture);
            }
        }
        
        /// <summary>
        /// Shares its leading word with the longer Trigger entry above but is a different key.
        /// Changing one entry's text has no effect on what this property returns.
        /// </summary>
        public static string Trade_CS_Trigger_d3f06a {
            get {
                return ResourceManager.GetString("Trade_CS_Trigger_d3f06a", resourceCulture);
            }
        }
        
        /// <summary>
        /// Differs from the next property only in the case of one letter and in its suffix. The
        /// distinct suffixes keep the two names apart even apart from letter case, so stripping
        /// them would leave two keys that differ only by case.
        /// </summary>
        public static string Trade_CS_unavailable_1d5ee3 {
            get {
                return ResourceManager.GetString("Trade_CS_unavailable_1d5ee3", resourceCulture);
            }
        }
        
        /// <summary>
        /// The capitalised twin of the lowercase unavailable entry. Pick the one whose case fits
        /// where the text is shown, since each returns its own entry.
        /// </summary>
        public static string Trade_CS_Unavailable_2c9c1f {
            get {
                return ResourceManager.GetString("Trade_CS_Unavailable_2c9c1f", resourceCulture);
            }
        }
        
        public static string Trade_CS_Unclassified_390c48 {
            get {
                return ResourceManager.GetString("Trade_CS_Unclassified_390c48", resourceCulture);
            }
        }
        
        /// <summary>
        /// Unknown as a plain word and the longer Unknown_recorded_state entry that follows are
        /// unrelated keys. Neither is returned in place of the other.
        /// </summary>
        public static string Trade_CS_unknown_50d8b4 {
            get {
                return ResourceManager.GetString("Trade_CS_unknown_50d8b4", resourceCulture);
            }
        }
        
        public static string Trade_CS_Unknown_recorded_state_review_the_details_ac2d30 {
            get {
                return ResourceManager.GetString("Trade_CS_Unknown_recorded_state_review_the_details_ac2d30", resourceCulture);
            }
        }
        
        public static string Trade_CS_unobserved_344235 {
            get {
                return ResourceManager.GetString("Trade_CS_unobserved_344235", resourceCulture);
            }
        }
        
        /// <summary>
        /// If a caller hands this text to a formatting call, the arguments it supplies must match
        /// whatever placeholders the entry holds. The getter neither checks that nor formats
        /// anything.
        /// </summary>
        public static string Trade_CS_Unsaved_Manual_amounts_for_0_327195 {
            get {
                return ResourceManager.GetString("Trade_CS_Unsaved_Manual_amounts_for_0_327195", resourceCulture);
            }
        }
        
        /// <summary>
        /// The culture passed to GetString decides only which text is chosen. How any date or time
        /// shown beside it is rendered depends on the caller's own formatting, not on this getter.
        /// </summary>
        public static string Trade_CS_Updating_analysis_for_0_yyyy_MM_dd_HH_mm_ss_UT_25d7e9 {
            get {
                return ResourceManager.GetString("Trade_CS_Updating_analysis_for_0_yyyy_MM_dd_HH_mm_ss_UT_25d7e9", resourceCulture);
            }
        }
        
        public static string Trade_CS_USD_stocks_bb0525 {
            get {
                return ResourceManager.GetString("Trade_CS_USD_stocks_bb0525", resourceCulture);
            }
        }
        
        /// <summary>
        /// Three entries open with Use_a_whole_number_of and differ only after those words. Each
        /// carries its own suffix so that similar openings never yield the same key.
        /// </summary>
        public static string Trade_CS_Use_a_whole_number_of_attempts_acf2d5 {
            get {
                return ResourceManager.GetString("Trade_CS_Use_a_whole_number_of_attempts_acf2d5", resourceCulture);
            }
        }
        
        public static string Trade_CS_Use_a_whole_number_of_position_slots_f7e441 {
            get {
                return ResourceManager.GetString("Trade_CS_Use_a_whole_number_of_position_slots_f7e441", resourceCulture);
            }
        }
        
        public static string Trade_CS_Use_a_whole_number_of_shares_or_contracts_for__47a2a5 {
            get {
                return ResourceManager.GetString("Trade_CS_Use_a_whole_number_of_shares_or_contracts_for__47a2a5", resourceCulture);
            }
        }
        
        public static string Trade_CS_Use_HH_mm_for_entry_hours_000e38 {
            get {
                return ResourceManager.GetString("Trade_CS_Use_HH_mm_for_entry_hours_000e38", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Verify_a entries read alike at the start but are looked up independently. Copying
        /// one property to make another requires changing both the name and the key string.
        /// </summary>
        public static string Trade_CS_Verify_a_recorded_prefix_before_exporting_it_c82e12 {
            get {
                return ResourceManager.GetString("Trade_CS_Verify_a_recorded_prefix_before_exporting_it_c82e12", resourceCulture);
            }
        }
        
        public static string Trade_CS_Verify_a_session_before_exporting_its_report_6e4b18 {
            get {
                return ResourceManager.GetString("Trade_CS_Verify_a_session_before_exporting_its_report_6e4b18", resourceCulture);
            }
        }
        
        public static string Trade_CS_Verify_a_session_to_reconstruct_all_of_its_rec_1c4f26 {
            get {
                return ResourceManager.GetString("Trade_CS_Verify_a_session_to_reconstruct_all_of_its_rec_1c4f26", resourceCulture);
            }
        }
        
        /// <summary>
        /// Volume and volume, with different suffixes, are two entries. A caller choosing between
        /// them gets exactly the case it asks for, since each getter passes its own literal key.
        /// </summary>
        public static string Trade_CS_Volume_3b18e8 {
            get {
                return ResourceManager.GetString("Trade_CS_Volume_3b18e8", resourceCulture);
            }
        }
        
        public static string Trade_CS_volume_d387fc {
            get {
                return ResourceManager.GetString("Trade_CS_volume_d387fc", resourceCulture);
            }
        }
        
        /// <summary>
        /// Several Wait_for names share long identical openings and are cut short before the
        /// suffix. Two such names may look nearly the same, and only the suffix reliably tells them
        /// apart.
        /// </summary>
        public static string Trade_CS_Wait_for_the_current_dashboard_configuration_t_3d7b60 {
            get {
                return ResourceManager.GetString("Trade_CS_Wait_for_the_current_dashboard_configuration_t_3d7b60", resourceCulture);
            }
        }
        
        public static string Trade_CS_Wait_for_the_current_market_analysis_to_finish_6ab513 {
            get {
                return ResourceManager.GetString("Trade_CS_Wait_for_the_current_market_analysis_to_finish_6ab513", resourceCulture);
            }
        }
        
        public static string Trade_CS_Wait_for_the_current_workspace_dashboard_confi_3c1f64 {
            get {
                return ResourceManager.GetString("Trade_CS_Wait_for_the_current_workspace_dashboard_confi_3c1f64", resourceCulture);
            }
        }
        
        public static string Trade_CS_Wait_for_the_dashboard_configuration_to_load_ee1501 {
            get {
                return ResourceManager.GetString("Trade_CS_Wait_for_the_dashboard_configuration_to_load_ee1501", resourceCulture);
            }
        }
        
        /// <summary>
        /// Base100 is kept in the key exactly as written. Any change to that spelling must be made
        /// in the property name, the key string and the entry together.
        /// </summary>
        public static string Trade_CS_Wait_for_the_selected_Base100_observation_to_f_5ede86 {
            get {
                return ResourceManager.GetString("Trade_CS_Wait_for_the_selected_Base100_observation_to_f_5ede86", resourceCulture);
            }
        }
        
        public static string Trade_CS_Wait_for_the_selected_daily_analysis_to_finish_e42a6b {
            get {
                return ResourceManager.GetString("Trade_CS_Wait_for_the_selected_daily_analysis_to_finish_e42a6b", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Waiting_for entries that follow form a run by name order only. They share no code
        /// and no fallback, and each read returns its own text or nothing.
        /// </summary>
        public static string Trade_CS_Waiting_for_a_complete_live_block_restored_bar_cd13ce {
            get {
                return ResourceManager.GetString("Trade_CS_Waiting_for_a_complete_live_block_restored_bar_cd13ce", resourceCulture);
            }
        }
        
        public static string Trade_CS_Waiting_for_a_recorded_AutoTrade_decision_81f3ea {
            get {
                return ResourceManager.GetString("Trade_CS_Waiting_for_a_recorded_AutoTrade_decision_81f3ea", resourceCulture);
            }
        }
        
        public static string Trade_CS_Waiting_for_a_recorded_FTF_block_8eb1aa {
            get {
                return ResourceManager.GetString("Trade_CS_Waiting_for_a_recorded_FTF_block_8eb1aa", resourceCulture);
            }
        }
        
        public static string Trade_CS_Waiting_for_an_applied_account_observation_6530a4 {
            get {
                return ResourceManager.GetString("Trade_CS_Waiting_for_an_applied_account_observation_6530a4", resourceCulture);
            }
        }
        
        public static string Trade_CS_Waiting_for_the_first_strategy_decision_Start__f504e0 {
            get {
                return ResourceManager.GetString("Trade_CS_Waiting_for_the_first_strategy_decision_Start__f504e0", resourceCulture);
            }
        }
        
        /// <summary>
        /// Digits inside the name form part of the key just like the words. Removing or reordering
        /// them would make the lookup ask for a name that no longer exists.
        /// </summary>
        public static string Trade_CS_Winning_matched_lots_0_1_with_known_net_2_3_un_00adc3 {
            get {
                return ResourceManager.GetString("Trade_CS_Winning_matched_lots_0_1_with_known_net_2_3_un_00adc3", resourceCulture);
            }
        }
        
        public static string Trade_CS_Workspace_configuration_changed_The_intraday_s_e7d000 {
            get {
                return ResourceManager.GetString("Trade_CS_Workspace_configuration_changed_The_intraday_s_e7d000", resourceCulture);
            }
        }
        
        /// <summary>
        /// Even a one-word entry in the Trade_CS_ run carries a suffix. The lookup uses the full
        /// name with that suffix, not the bare word.
        /// </summary>
        public static string Trade_CS_yes_fb360f {
            get {
                return ResourceManager.GetString("Trade_CS_yes_fb360f", resourceCulture);
            }
        }
        
        public static string Trade_CS_YM_contract_89d1e4 {
            get {
                return ResourceManager.GetString("Trade_CS_YM_contract_89d1e4", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last of the Trade_CS_ run. Its name, like the others, stops before the full wording, so
        /// the entry itself is the only place to read the complete text.
        /// </summary>
        public static string Trade_CS_Your_override_is_saved_with_this_instrument_sy_6cb155 {
            get {
                return ResourceManager.GetString("Trade_CS_Your_override_is_saved_with_this_instrument_sy_6cb155", resourceCulture);
            }
        }
        
        /// <summary>
        /// From here names lack the CS segment after Trade_. Moving a property between the two
        /// naming runs means renaming its entry too, because the prefix is part of what GetString
        /// receives.
        /// </summary>
        public static string Trade_Ctrl_Cmd_click_to_select_individual_stocks_7a4c8e {
            get {
                return ResourceManager.GetString("Trade_Ctrl_Cmd_click_to_select_individual_stocks_7a4c8e", resourceCulture);
            }
        }
        
        public static string Trade_Currency_analysis_limits_and_freshness_bb6674 {
            get {
                return ResourceManager.GetString("Trade_Currency_analysis_limits_and_freshness_bb6674", resourceCulture);
            }
        }
        
        /// <summary>
        /// Currency alone and Currency_analysis_limits_and_freshness above it are separate keys.
        /// The shorter name is not a prefix that the lookup expands.
        /// </summary>
        public static string Trade_Currency_e070de {
            get {
                return ResourceManager.GetString("Trade_Currency_e070de", resourceCulture);
            }
        }
        
        public static string Trade_Current_values_are_observed_quotes_historical_valu_3f2c06 {
            get {
                return ResourceManager.GetString("Trade_Current_values_are_observed_quotes_historical_valu_3f2c06", resourceCulture);
            }
        }
        
        /// <summary>
        /// Daily and Daily_benchmark are distinct entries. Sharing a first word has no bearing on
        /// which text each getter returns.
        /// </summary>
        public static string Trade_Daily_728298 {
            get {
                return ResourceManager.GetString("Trade_Daily_728298", resourceCulture);
            }
        }
        
        public static string Trade_Daily_benchmark_19d58c {
            get {
                return ResourceManager.GetString("Trade_Daily_benchmark_19d58c", resourceCulture);
            }
        }
        
        /// <summary>
        /// This and the next property carry identical words and differ only in their suffixes. Both
        /// names are valid keys, and a caller must pick the one whose entry holds the text it
        /// needs.
        /// </summary>
        public static string Trade_Daily_sessions_8ed3f0 {
            get {
                return ResourceManager.GetString("Trade_Daily_sessions_8ed3f0", resourceCulture);
            }
        }
        
        public static string Trade_Daily_sessions_9eb4c4 {
            get {
                return ResourceManager.GetString("Trade_Daily_sessions_9eb4c4", resourceCulture);
            }
        }
        
        /// <summary>
        /// Adds one word to the two Daily_sessions names above. It remains a separate entry whose
        /// text may change independently of theirs.
        /// </summary>
        public static string Trade_Daily_sessions_gaps_dc6db3 {
            get {
                return ResourceManager.GetString("Trade_Daily_sessions_gaps_dc6db3", resourceCulture);
            }
        }
        
        public static string Trade_Dashboard_d87f47 {
            get {
                return ResourceManager.GetString("Trade_Dashboard_d87f47", resourceCulture);
            }
        }
        
        public static string Trade_Dashboard_live_account_cde6e5 {
            get {
                return ResourceManager.GetString("Trade_Dashboard_live_account_cde6e5", resourceCulture);
            }
        }
        
        public static string Trade_Data_e5e429 {
            get {
                return ResourceManager.GetString("Trade_Data_e5e429", resourceCulture);
            }
        }
        
        public static string Trade_Decision_report_JSON_76d89e {
            get {
                return ResourceManager.GetString("Trade_Decision_report_JSON_76d89e", resourceCulture);
            }
        }
        
        /// <summary>
        /// Names built from a verb and an object, like this one, are still plain keys. Nothing here
        /// ties the text to the action it describes.
        /// </summary>
        public static string Trade_Delete_selected_8516a7 {
            get {
                return ResourceManager.GetString("Trade_Delete_selected_8516a7", resourceCulture);
            }
        }
        
        public static string Trade_Depth_unavailable_50c8d6 {
            get {
                return ResourceManager.GetString("Trade_Depth_unavailable_50c8d6", resourceCulture);
            }
        }
        
        public static string Trade_Derived_from_this_ledger_s_recorded_intentions_eff_c6bac4 {
            get {
                return ResourceManager.GetString("Trade_Derived_from_this_ledger_s_recorded_intentions_eff_c6bac4", resourceCulture);
            }
        }
        
        public static string Trade_Descending_36377a {
            get {
                return ResourceManager.GetString("Trade_Descending_36377a", resourceCulture);
            }
        }
        
        public static string Trade_Direction_fd8e45 {
            get {
                return ResourceManager.GetString("Trade_Direction_fd8e45", resourceCulture);
            }
        }
        
        public static string Trade_Direction_is_relative_rank_not_the_sign_of_return__d26d38 {
            get {
                return ResourceManager.GetString("Trade_Direction_is_relative_rank_not_the_sign_of_return__d26d38", resourceCulture);
            }
        }
        
        /// <summary>
        /// Five Discard_unsent entries follow, one for each item kind written into the key. Adding
        /// a new kind needs both a new entry and a new property whose name matches it exactly.
        /// </summary>
        public static string Trade_Discard_unsent_amendment_4d25ab {
            get {
                return ResourceManager.GetString("Trade_Discard_unsent_amendment_4d25ab", resourceCulture);
            }
        }
        
        public static string Trade_Discard_unsent_cancellation_7dae86 {
            get {
                return ResourceManager.GetString("Trade_Discard_unsent_cancellation_7dae86", resourceCulture);
            }
        }
        
        public static string Trade_Discard_unsent_intention_cc9495 {
            get {
                return ResourceManager.GetString("Trade_Discard_unsent_intention_cc9495", resourceCulture);
            }
        }
        
        public static string Trade_Discard_unsent_liquidation_2b1a83 {
            get {
                return ResourceManager.GetString("Trade_Discard_unsent_liquidation_2b1a83", resourceCulture);
            }
        }
        
        public static string Trade_Discard_unsent_protection_eabf9f {
            get {
                return ResourceManager.GetString("Trade_Discard_unsent_protection_eabf9f", resourceCulture);
            }
        }
        
        public static string Trade_Double_click_a_stock_to_show_or_hide_its_quote_car_1accb5 {
            get {
                return ResourceManager.GetString("Trade_Double_click_a_stock_to_show_or_hide_its_quote_car_1accb5", resourceCulture);
            }
        }
        
        /// <summary>
        /// Punctuation in the entry's text cannot appear in a property name, so the name keeps only
        /// letters, digits and underscores. It must still match the key string exactly.
        /// </summary>
        public static string Trade_e_g_Europe_Paris_leave_blank_to_reject_unzoned_tim_58efd9 {
            get {
                return ResourceManager.GetString("Trade_e_g_Europe_Paris_leave_blank_to_reject_unzoned_tim_58efd9", resourceCulture);
            }
        }
        
        public static string Trade_Edit_model_72fbd9 {
            get {
                return ResourceManager.GetString("Trade_Edit_model_72fbd9", resourceCulture);
            }
        }
        
        public static string Trade_Effective_UTC_time_ISO_8601_24c24b {
            get {
                return ResourceManager.GetString("Trade_Effective_UTC_time_ISO_8601_24c24b", resourceCulture);
            }
        }
        
        /// <summary>
        /// Enable_new_proposals stands apart from the Enable_paper entries that follow. They are
        /// separate keys, and changing one entry's wording does not touch the others.
        /// </summary>
        public static string Trade_Enable_new_proposals_bcb2cb {
            get {
                return ResourceManager.GetString("Trade_Enable_new_proposals_bcb2cb", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Enable_paper entries differ only by their last word before the suffix. Each getter's
        /// literal is the sole thing that decides which of them is read.
        /// </summary>
        public static string Trade_Enable_paper_amendment_acf7e9 {
            get {
                return ResourceManager.GetString("Trade_Enable_paper_amendment_acf7e9", resourceCulture);
            }
        }
        
        public static string Trade_Enable_paper_cancellation_effe22 {
            get {
                return ResourceManager.GetString("Trade_Enable_paper_cancellation_effe22", resourceCulture);
            }
        }
        
        public static string Trade_Enable_paper_liquidation_7e06c2 {
            get {
                return ResourceManager.GetString("Trade_Enable_paper_liquidation_7e06c2", resourceCulture);
            }
        }
        
        public static string Trade_Enable_paper_protection_5a4022 {
            get {
                return ResourceManager.GetString("Trade_Enable_paper_protection_5a4022", resourceCulture);
            }
        }
        
        public static string Trade_Enable_paper_submissions_6e1f0f {
            get {
                return ResourceManager.GetString("Trade_Enable_paper_submissions_6e1f0f", resourceCulture);
            }
        }
        
        public static string Trade_Enable_recorded_proposals_after_warm_up_Automatic__346b61 {
            get {
                return ResourceManager.GetString("Trade_Enable_recorded_proposals_after_warm_up_Automatic__346b61", resourceCulture);
            }
        }
        
        public static string Trade_Enable_submissions_for_the_reviewed_PAPER_account_0068bb {
            get {
                return ResourceManager.GetString("Trade_Enable_submissions_for_the_reviewed_PAPER_account_0068bb", resourceCulture);
            }
        }
        
        public static string Trade_End_observation_and_entry_authority_Review_existin_063620 {
            get {
                return ResourceManager.GetString("Trade_End_observation_and_entry_authority_Review_existin_063620", resourceCulture);
            }
        }
        
        public static string Trade_End_session_8c0f4c {
            get {
                return ResourceManager.GetString("Trade_End_session_8c0f4c", resourceCulture);
            }
        }
        
        public static string Trade_Enter_an_array_of_opening_lots_with_Id_Instrument__5ba85d {
            get {
                return ResourceManager.GetString("Trade_Enter_an_array_of_opening_lots_with_Id_Instrument__5ba85d", resourceCulture);
            }
        }
        
        public static string Trade_Enter_only_the_prices_to_change_Quantities_and_oth_d74f80 {
            get {
                return ResourceManager.GetString("Trade_Enter_only_the_prices_to_change_Quantities_and_oth_d74f80", resourceCulture);
            }
        }
        
        public static string Trade_Enter_the_applicable_amounts_then_calculate_a_sugg_0664f4 {
            get {
                return ResourceManager.GetString("Trade_Enter_the_applicable_amounts_then_calculate_a_sugg_0664f4", resourceCulture);
            }
        }
        
        public static string Trade_Enter_the_entry_and_exits_then_check_risk_fed9da {
            get {
                return ResourceManager.GetString("Trade_Enter_the_entry_and_exits_then_check_risk_fed9da", resourceCulture);
            }
        }
        
        public static string Trade_Enter_the_native_currency_amounts_from_the_legacy__3e74e8 {
            get {
                return ResourceManager.GetString("Trade_Enter_the_native_currency_amounts_from_the_legacy__3e74e8", resourceCulture);
            }
        }
        
        public static string Trade_Entry_check_details_856c63 {
            get {
                return ResourceManager.GetString("Trade_Entry_check_details_856c63", resourceCulture);
            }
        }
        
        /// <summary>
        /// Names that mention minutes or seconds still return text only. No number or unit is
        /// checked or converted by these getters.
        /// </summary>
        public static string Trade_Entry_expires_in_minutes_0b912e {
            get {
                return ResourceManager.GetString("Trade_Entry_expires_in_minutes_0b912e", resourceCulture);
            }
        }
        
        public static string Trade_Entry_GTD_target_and_protection_GTC_Stop_risk_is_n_687f04 {
            get {
                return ResourceManager.GetString("Trade_Entry_GTD_target_and_protection_GTC_Stop_risk_is_n_687f04", resourceCulture);
            }
        }
        
        public static string Trade_Entry_limit_28bec9 {
            get {
                return ResourceManager.GetString("Trade_Entry_limit_28bec9", resourceCulture);
            }
        }
        
        public static string Trade_Entry_remainder_c87a87 {
            get {
                return ResourceManager.GetString("Trade_Entry_remainder_c87a87", resourceCulture);
            }
        }
        
        /// <summary>
        /// Entry_spacing_seconds sorts between Entry_remainder and Entry_valid_minutes by name.
        /// That placement has no meaning for the lookup.
        /// </summary>
        public static string Trade_Entry_spacing_seconds_57400b {
            get {
                return ResourceManager.GetString("Trade_Entry_spacing_seconds_57400b", resourceCulture);
            }
        }
        
        public static string Trade_Entry_valid_minutes_000507 {
            get {
                return ResourceManager.GetString("Trade_Entry_valid_minutes_000507", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Trade_Enum_ entries carry no suffix. Their key is Trade_Enum_, then a type name, an
        /// underscore and a member name, for example Trade_Enum_BacktestProtectionUnit_PricePoints.
        /// </summary>
        public static string Trade_Enum_BacktestProtectionUnit_MoneyPerPosition {
            get {
                return ResourceManager.GetString("Trade_Enum_BacktestProtectionUnit_MoneyPerPosition", resourceCulture);
            }
        }
        
        /// <summary>
        /// The member name in the key is case-sensitive text. PricePoints must stay spelled exactly
        /// so, in both the property name and the entry.
        /// </summary>
        public static string Trade_Enum_BacktestProtectionUnit_PricePoints {
            get {
                return ResourceManager.GetString("Trade_Enum_BacktestProtectionUnit_PricePoints", resourceCulture);
            }
        }
        
        /// <summary>
        /// Three BacktestStrategy members follow in name order: AutoTrade, Combined and
        /// FutureTrendFollowing. Each has its own getter and key.
        /// </summary>
        public static string Trade_Enum_BacktestStrategy_AutoTrade {
            get {
                return ResourceManager.GetString("Trade_Enum_BacktestStrategy_AutoTrade", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BacktestStrategy_Combined {
            get {
                return ResourceManager.GetString("Trade_Enum_BacktestStrategy_Combined", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BacktestStrategy_FutureTrendFollowing {
            get {
                return ResourceManager.GetString("Trade_Enum_BacktestStrategy_FutureTrendFollowing", resourceCulture);
            }
        }
        
        /// <summary>
        /// BacktestStrategyPriority is a different type segment from BacktestStrategy. Because the
        /// full type name sits in the key, members of the two never share an entry.
        /// </summary>
        public static string Trade_Enum_BacktestStrategyPriority_AutoTradeFirst {
            get {
                return ResourceManager.GetString("Trade_Enum_BacktestStrategyPriority_AutoTradeFirst", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BacktestStrategyPriority_FutureTrendFirst {
            get {
                return ResourceManager.GetString("Trade_Enum_BacktestStrategyPriority_FutureTrendFirst", resourceCulture);
            }
        }
        
        /// <summary>
        /// The BracketProtectionState members run from AwaitingEntry to Unverified in name order.
        /// Adding a member means adding an entry and a getter that follow the same Trade_Enum_
        /// pattern.
        /// </summary>
        public static string Trade_Enum_BracketProtectionState_AwaitingEntry {
            get {
                return ResourceManager.GetString("Trade_Enum_BracketProtectionState_AwaitingEntry", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BracketProtectionState_Closed {
            get {
                return ResourceManager.GetString("Trade_Enum_BracketProtectionState_Closed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BracketProtectionState_ExcessExitQuantity {
            get {
                return ResourceManager.GetString("Trade_Enum_BracketProtectionState_ExcessExitQuantity", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BracketProtectionState_ExposureMismatch {
            get {
                return ResourceManager.GetString("Trade_Enum_BracketProtectionState_ExposureMismatch", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BracketProtectionState_MissingStop {
            get {
                return ResourceManager.GetString("Trade_Enum_BracketProtectionState_MissingStop", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BracketProtectionState_NotTransmitted {
            get {
                return ResourceManager.GetString("Trade_Enum_BracketProtectionState_NotTransmitted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BracketProtectionState_OrphanedExit {
            get {
                return ResourceManager.GetString("Trade_Enum_BracketProtectionState_OrphanedExit", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BracketProtectionState_StopCovered {
            get {
                return ResourceManager.GetString("Trade_Enum_BracketProtectionState_StopCovered", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BracketProtectionState_Unverified {
            get {
                return ResourceManager.GetString("Trade_Enum_BracketProtectionState_Unverified", resourceCulture);
            }
        }
        
        /// <summary>
        /// Unknown here is an ordinary entry like Demo or Real. No getter returns it when a lookup
        /// finds nothing, because each getter returns only what its own key yields.
        /// </summary>
        public static string Trade_Enum_BrokerAccountKind_Demo {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerAccountKind_Demo", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BrokerAccountKind_Mixed {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerAccountKind_Mixed", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BrokerAccountKind_Real {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerAccountKind_Real", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BrokerAccountKind_Unknown {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerAccountKind_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        /// The five BrokerConnectionState entries are ordered by member name, not by any sequence
        /// of connection steps. The order has no runtime effect.
        /// </summary>
        public static string Trade_Enum_BrokerConnectionState_Connected {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerConnectionState_Connected", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BrokerConnectionState_Connecting {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerConnectionState_Connecting", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BrokerConnectionState_Disconnected {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerConnectionState_Disconnected", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BrokerConnectionState_Faulted {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerConnectionState_Faulted", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BrokerConnectionState_Reconnecting {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerConnectionState_Reconnecting", resourceCulture);
            }
        }
        
        /// <summary>
        /// The BrokerPnlState members Pending, Received and Unavailable get their own keys. This
        /// Unavailable is separate from the two Trade_CS_ unavailable entries earlier.
        /// </summary>
        public static string Trade_Enum_BrokerPnlState_Pending {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerPnlState_Pending", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BrokerPnlState_Received {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerPnlState_Received", resourceCulture);
            }
        }
        
        public static string Trade_Enum_BrokerPnlState_Unavailable {
            get {
                return ResourceManager.GetString("Trade_Enum_BrokerPnlState_Unavailable", resourceCulture);
            }
        }
        
        public static string Trade_Enum_InstrumentFeedStateKind_Delayed {
            get {
                return ResourceManager.GetString("Trade_Enum_InstrumentFeedStateKind_Delayed", resourceCulture);
            }
        }
        
        /// <summary>
        /// Delayed and DelayedFrozen are separate keys, and the longer name is not built from the
        /// shorter one. Each getter passes its full literal.
        /// </summary>
        public static string Trade_Enum_InstrumentFeedStateKind_DelayedFrozen {
            get {
                return ResourceManager.GetString("Trade_Enum_InstrumentFeedStateKind_DelayedFrozen", resourceCulture);
            }
        }
        
        public static string Trade_Enum_InstrumentFeedStateKind_Error {
            get {
                return ResourceManager.GetString("Trade_Enum_InstrumentFeedStateKind_Error", resourceCulture);
            }
        }
        
        /// <summary>
        /// Frozen and DelayedFrozen share a word but not an entry. Editing the text for one leaves
        /// the other as it was.
        /// </summary>
        public static string Trade_Enum_InstrumentFeedStateKind_Frozen {
            get {
                return ResourceManager.GetString("Trade_Enum_InstrumentFeedStateKind_Frozen", resourceCulture);
            }
        }
        
        public static string Trade_Enum_InstrumentFeedStateKind_Inactive {
            get {
                return ResourceManager.GetString("Trade_Enum_InstrumentFeedStateKind_Inactive", resourceCulture);
            }
        }
        
        public static string Trade_Enum_InstrumentFeedStateKind_Live {
            get {
                return ResourceManager.GetString("Trade_Enum_InstrumentFeedStateKind_Live", resourceCulture);
            }
        }
        
        public static string Trade_Enum_InstrumentFeedStateKind_Pending {
            get {
                return ResourceManager.GetString("Trade_Enum_InstrumentFeedStateKind_Pending", resourceCulture);
            }
        }
        
        public static string Trade_Enum_InstrumentFeedStateKind_Unsupported {
            get {
                return ResourceManager.GetString("Trade_Enum_InstrumentFeedStateKind_Unsupported", resourceCulture);
            }
        }
        
        /// <summary>
        /// The MarketDashboardStatus entries begin with AmbiguousInstrument and run in name order.
        /// Every key repeats the full type name before the member.
        /// </summary>
        public static string Trade_Enum_MarketDashboardStatus_AmbiguousInstrument {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketDashboardStatus_AmbiguousInstrument", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketDashboardStatus_InsufficientHistory {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketDashboardStatus_InsufficientHistory", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketDashboardStatus_InvalidConfiguration {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketDashboardStatus_InvalidConfiguration", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketDashboardStatus_MissingAnchor {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketDashboardStatus_MissingAnchor", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketDashboardStatus_MissingInstrument {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketDashboardStatus_MissingInstrument", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketDashboardStatus_NoAlignedBars {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketDashboardStatus_NoAlignedBars", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketDashboardStatus_NoCandidates {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketDashboardStatus_NoCandidates", resourceCulture);
            }
        }
        
        /// <summary>
        /// Ready sits among the other MarketDashboardStatus members purely by name order. It is
        /// looked up the same way as the rest.
        /// </summary>
        public static string Trade_Enum_MarketDashboardStatus_Ready {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketDashboardStatus_Ready", resourceCulture);
            }
        }
        
        public static string Trade_Enum_MarketDashboardStatus_StaleData {
            get {
                return ResourceManager.GetString("Trade_Enum_MarketDashboardStatus_StaleData", resourceCulture);
            }
        }
        
        /// <summary>
        /// MarketOpportunityState_Excluded follows the same Type_Member pattern as the groups
        /// before it. Its key is the property name unchanged.
        /// </summary>
        public static string Trade_Enum_MarketOpportunityState_Excluded {
            get {
                // Like every getter here, it passes resourceCulture as read at call time, so the
                // text follows any culture change made before the read.
                return ResourceManager.GetString("Trade_Enum_MarketOpportunityState_Excluded", resourceCulture);
            }
        }
    }
}
