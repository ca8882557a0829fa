/*
 * Exposes a run of localized text entries as static read-only string properties on the partial
 * Strings class, one property per resource key. Each getter passes a literal key, spelled exactly
 * like the property's own name, together with resourceCulture to ResourceManager.GetString, and
 * returns that result unchanged. Nothing is stored here and no getter calls another, so every read
 * is a fresh, independent lookup. The text therefore follows whatever resourceCulture holds at the
 * moment of the call, and the properties can be read in any order.
 */
namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        /// <summary>
        /// The literal key repeats the property name character for character, including the
        /// trailing suffix. If the property is renamed without the string, or the string without
        /// the property, the two fall out of step and the getter then looks up the old key.
        /// </summary>
        public static string Replay_Stored_file_8491610 {
            get {
                // Nothing is cached, so each access goes back to ResourceManager. A change to
                // resourceCulture between two reads of this property can give text for a different
                // culture. When no entry matches the key, the getter adds no fallback of its own
                // and passes on whatever GetString returns.
                return ResourceManager.GetString("Replay_Stored_file_8491610", resourceCulture);
            }
        }
        
        public static string Replay_Stored_workstation_data_3c86197 {
            get {
                return ResourceManager.GetString("Replay_Stored_workstation_data_3c86197", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Strategies_876f3e0 and the singular Replay_Strategy_69fb26d below are separate
        /// keys with their own entries. Replacing one with the other in a caller changes which text
        /// is shown.
        /// </summary>
        public static string Replay_Strategies_876f3e0 {
            get {
                return ResourceManager.GetString("Replay_Strategies_876f3e0", resourceCulture);
            }
        }
        
        public static string Replay_Strategy_69fb26d {
            get {
                return ResourceManager.GetString("Replay_Strategy_69fb26d", resourceCulture);
            }
        }
        
        /// <summary>
        /// The readable part of a key only helps a person find it. The lookup uses the whole
        /// literal, so the suffix cannot be dropped or shortened.
        /// </summary>
        public static string Replay_Strategy_observation_acbf7bb {
            get {
                return ResourceManager.GetString("Replay_Strategy_observation_acbf7bb", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_strategy_profile_955a563, with a lowercase s, and Replay_Strategy_profile_dac28d0
        /// further down are two distinct keys with different suffixes. Matching readable words does
        /// not merge them, and each getter reads only its own entry.
        /// </summary>
        public static string Replay_strategy_profile_955a563 {
            get {
                return ResourceManager.GetString("Replay_strategy_profile_955a563", resourceCulture);
            }
        }
        
        /// <summary>
        /// The _Plural key is read independently of its base key, Replay_strategy_profile_955a563.
        /// Nothing in this getter looks at a count or picks a form, so the caller decides which of
        /// the two properties to read.
        /// </summary>
        public static string Replay_strategy_profile_955a563_Plural {
            get {
                return ResourceManager.GetString("Replay_strategy_profile_955a563_Plural", resourceCulture);
            }
        }
        
        public static string Replay_Strategy_profile_dac28d0 {
            get {
                return ResourceManager.GetString("Replay_Strategy_profile_dac28d0", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Strategy_profiles_893e1ea is yet another key, separate from the _Plural entry
        /// above. Plural wording is reached through more than one naming pattern in this class.
        /// </summary>
        public static string Replay_Strategy_profiles_893e1ea {
            get {
                return ResourceManager.GetString("Replay_Strategy_profiles_893e1ea", resourceCulture);
            }
        }
        
        public static string Replay_Strength_24d3e4f {
            get {
                return ResourceManager.GetString("Replay_Strength_24d3e4f", resourceCulture);
            }
        }
        
        /// <summary>
        /// The readable part of this name need not match the entry text word for word. The key
        /// string alone decides the lookup, and any placeholders the entry contains are filled in
        /// by whoever formats the returned text.
        /// </summary>
        public static string Replay_Study_0_yyyy_MM_dd_HH_mm_ss_1_yyyy_MM_dd_HH_m_ec24ae5 {
            get {
                return ResourceManager.GetString("Replay_Study_0_yyyy_MM_dd_HH_mm_ss_1_yyyy_MM_dd_HH_m_ec24ae5", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Study_end_UTC_inclusive_64117fa and Replay_Study_start_UTC_inclusive_73d1a91 are
        /// separate keys, with another key listed between them. Their order here has no effect,
        /// because each getter stands alone.
        /// </summary>
        public static string Replay_Study_end_UTC_inclusive_64117fa {
            get {
                return ResourceManager.GetString("Replay_Study_end_UTC_inclusive_64117fa", resourceCulture);
            }
        }
        
        public static string Replay_Study_period_and_recorded_context_a4f117f {
            get {
                return ResourceManager.GetString("Replay_Study_period_and_recorded_context_a4f117f", resourceCulture);
            }
        }
        
        public static string Replay_Study_start_UTC_inclusive_73d1a91 {
            get {
                return ResourceManager.GetString("Replay_Study_start_UTC_inclusive_73d1a91", resourceCulture);
            }
        }
        
        public static string Replay_Subscribe_instrument_23bd4e4 {
            get {
                return ResourceManager.GetString("Replay_Subscribe_instrument_23bd4e4", resourceCulture);
            }
        }
        
        /// <summary>
        /// Digits inside the readable part, such as the 13 here, are simply part of the key
        /// literal. This getter does not use or check them as numbers.
        /// </summary>
        public static string Replay_Successive_blocks_of_13_positive_volume_FCE_b_e46f631 {
            get {
                return ResourceManager.GetString("Replay_Successive_blocks_of_13_positive_volume_FCE_b_e46f631", resourceCulture);
            }
        }
        
        public static string Replay_Sun_48c98ca {
            get {
                return ResourceManager.GetString("Replay_Sun_48c98ca", resourceCulture);
            }
        }
        
        /// <summary>
        /// Case in the readable part belongs to the key. Replay_SUPERSEDED_4cbe2c8 must be kept in
        /// capitals, and a caller cannot ask for a differently cased spelling through this
        /// property.
        /// </summary>
        public static string Replay_SUPERSEDED_4cbe2c8 {
            get {
                return ResourceManager.GetString("Replay_SUPERSEDED_4cbe2c8", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getters for Replay_Suppression_annulee_07c6fa1 through Replay_Supprimer_le_cf2398f
        /// share a naming pattern but are separate lookups. Changing one entry's text has no effect
        /// on the others.
        /// </summary>
        public static string Replay_Suppression_annulee_07c6fa1 {
            get {
                return ResourceManager.GetString("Replay_Suppression_annulee_07c6fa1", resourceCulture);
            }
        }
        
        public static string Replay_Suppression_planifiee_Redemarrer_IB_Desk_quan_700c40c {
            get {
                return ResourceManager.GetString("Replay_Suppression_planifiee_Redemarrer_IB_Desk_quan_700c40c", resourceCulture);
            }
        }
        
        public static string Replay_supprimables_copie_distante_non_verifiee_8d7e37b {
            get {
                return ResourceManager.GetString("Replay_supprimables_copie_distante_non_verifiee_8d7e37b", resourceCulture);
            }
        }
        
        /// <summary>
        /// Placeholders such as the 0 and 1 in this key's name are only part of the identifier.
        /// Formatting, if any, happens where the returned text is used, not in this getter.
        /// </summary>
        public static string Replay_Supprimer_0_fichiers_de_ce_poste_et_liberer_1_309fd93 {
            get {
                return ResourceManager.GetString("Replay_Supprimer_0_fichiers_de_ce_poste_et_liberer_1_309fd93", resourceCulture);
            }
        }
        
        public static string Replay_Supprimer_de_ce_poste_3e334e7 {
            get {
                return ResourceManager.GetString("Replay_Supprimer_de_ce_poste_3e334e7", resourceCulture);
            }
        }
        
        public static string Replay_Supprimer_du_cloud_9681a0e {
            get {
                return ResourceManager.GetString("Replay_Supprimer_du_cloud_9681a0e", resourceCulture);
            }
        }
        
        public static string Replay_Supprimer_la_journee_5233719 {
            get {
                return ResourceManager.GetString("Replay_Supprimer_la_journee_5233719", resourceCulture);
            }
        }
        
        public static string Replay_Supprimer_le_cf2398f {
            get {
                return ResourceManager.GetString("Replay_Supprimer_le_cf2398f", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Sur_ce_poste_2c7a037 follows the same single-lookup shape as every other property
        /// here: one key literal, one call, and the result is returned unchanged.
        /// </summary>
        public static string Replay_Sur_ce_poste_2c7a037 {
            get {
                return ResourceManager.GetString("Replay_Sur_ce_poste_2c7a037", resourceCulture);
            }
        }
        
        public static string Replay_Symbol_3f84ef5 {
            get {
                return ResourceManager.GetString("Replay_Symbol_3f84ef5", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Symbol_3f84ef5 and Replay_Symbol_name_or_ISIN_12cef1e are different keys. A
        /// caller that needs the longer text must read this property, not the shorter one above.
        /// </summary>
        public static string Replay_Symbol_name_or_ISIN_12cef1e {
            get {
                return ResourceManager.GetString("Replay_Symbol_name_or_ISIN_12cef1e", resourceCulture);
            }
        }
        
        public static string Replay_Synchronisation_cloud_indisponible_6638607 {
            get {
                return ResourceManager.GetString("Replay_Synchronisation_cloud_indisponible_6638607", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Tape group, from Replay_Tape_alert_quantity_6b4dc53 through
        /// Replay_Tape_transaction_event_dce4836, consists of independent keys. Grouping by name
        /// does not imply any shared entry or shared lookup.
        /// </summary>
        public static string Replay_Tape_alert_quantity_6b4dc53 {
            get {
                return ResourceManager.GetString("Replay_Tape_alert_quantity_6b4dc53", resourceCulture);
            }
        }
        
        public static string Replay_Tape_and_depth_a240dfc {
            get {
                return ResourceManager.GetString("Replay_Tape_and_depth_a240dfc", resourceCulture);
            }
        }
        
        public static string Replay_Tape_event_quantity_d6fda76 {
            get {
                return ResourceManager.GetString("Replay_Tape_event_quantity_d6fda76", resourceCulture);
            }
        }
        
        public static string Replay_Tape_latest_trades_19a28ba {
            get {
                return ResourceManager.GetString("Replay_Tape_latest_trades_19a28ba", resourceCulture);
            }
        }
        
        public static string Replay_Tape_rows_f94f4ef {
            get {
                return ResourceManager.GetString("Replay_Tape_rows_f94f4ef", resourceCulture);
            }
        }
        
        public static string Replay_Tape_transaction_alert_d56ef85 {
            get {
                return ResourceManager.GetString("Replay_Tape_transaction_alert_d56ef85", resourceCulture);
            }
        }
        
        public static string Replay_Tape_transaction_event_dce4836 {
            get {
                return ResourceManager.GetString("Replay_Tape_transaction_event_dce4836", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Target_0_yyyy_MM_dd_HH_mm_ss_UTC_878f92f and the plain Replay_Target_61ad50a
        /// below are two keys. The date-pattern characters in this name belong only to the
        /// identifier and are not parsed by the getter.
        /// </summary>
        public static string Replay_Target_0_yyyy_MM_dd_HH_mm_ss_UTC_878f92f {
            get {
                return ResourceManager.GetString("Replay_Target_0_yyyy_MM_dd_HH_mm_ss_UTC_878f92f", resourceCulture);
            }
        }
        
        public static string Replay_Target_61ad50a {
            get {
                return ResourceManager.GetString("Replay_Target_61ad50a", resourceCulture);
            }
        }
        
        public static string Replay_Target_budget_position_4a95bcf {
            get {
                return ResourceManager.GetString("Replay_Target_budget_position_4a95bcf", resourceCulture);
            }
        }
        
        public static string Replay_Target_desk_origin_e4f58aa {
            get {
                return ResourceManager.GetString("Replay_Target_desk_origin_e4f58aa", resourceCulture);
            }
        }
        
        public static string Replay_Target_price_points_49bb16a {
            get {
                return ResourceManager.GetString("Replay_Target_price_points_49bb16a", resourceCulture);
            }
        }
        
        public static string Replay_Target_screen_02fb235 {
            get {
                return ResourceManager.GetString("Replay_Target_screen_02fb235", resourceCulture);
            }
        }
        
        public static string Replay_Target_setting_af081c3 {
            get {
                return ResourceManager.GetString("Replay_Target_setting_af081c3", resourceCulture);
            }
        }
        
        /// <summary>
        /// Even long, descriptive keys like this one follow the same rule: the string passed to
        /// GetString must stay identical to the property name, or the getter and its entry no
        /// longer correspond.
        /// </summary>
        public static string Replay_Target_target_origin_stored_coordinate_source_28736d3 {
            get {
                return ResourceManager.GetString("Replay_Target_target_origin_stored_coordinate_source_28736d3", resourceCulture);
            }
        }
        
        public static string Replay_Target_window_43a6556 {
            get {
                return ResourceManager.GetString("Replay_Target_window_43a6556", resourceCulture);
            }
        }
        
        public static string Replay_Task_deleted_Its_execution_history_is_retaine_b5a4f8b {
            get {
                return ResourceManager.GetString("Replay_Task_deleted_Its_execution_history_is_retaine_b5a4f8b", resourceCulture);
            }
        }
        
        public static string Replay_Task_name_c78d2fc {
            get {
                return ResourceManager.GetString("Replay_Task_name_c78d2fc", resourceCulture);
            }
        }
        
        public static string Replay_Task_saved_df0aa72 {
            get {
                return ResourceManager.GetString("Replay_Task_saved_df0aa72", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Telecharger_la_journee_3dc00f7 and Replay_Telecharger_une_journee_cloud_7e2a0bb
        /// are distinct keys despite the shared start. Each has its own entry and its own property.
        /// </summary>
        public static string Replay_Telecharger_la_journee_3dc00f7 {
            get {
                return ResourceManager.GetString("Replay_Telecharger_la_journee_3dc00f7", resourceCulture);
            }
        }
        
        public static string Replay_Telecharger_une_journee_cloud_7e2a0bb {
            get {
                return ResourceManager.GetString("Replay_Telecharger_une_journee_cloud_7e2a0bb", resourceCulture);
            }
        }
        
        public static string Replay_The_backup_changed_since_it_was_opened_Verify_71de442 {
            get {
                return ResourceManager.GetString("Replay_The_backup_changed_since_it_was_opened_Verify_71de442", resourceCulture);
            }
        }
        
        public static string Replay_The_backup_differs_from_its_recorded_executio_dcb7c9c {
            get {
                return ResourceManager.GetString("Replay_The_backup_differs_from_its_recorded_executio_dcb7c9c", resourceCulture);
            }
        }
        
        public static string Replay_The_broker_could_not_complete_fresh_orders_an_9f68f3e {
            get {
                return ResourceManager.GetString("Replay_The_broker_could_not_complete_fresh_orders_an_9f68f3e", resourceCulture);
            }
        }
        
        public static string Replay_The_broker_is_not_connected_701c186 {
            get {
                return ResourceManager.GetString("Replay_The_broker_is_not_connected_701c186", resourceCulture);
            }
        }
        
        public static string Replay_The_bundle_changed_since_preview_Open_it_agai_6d5eba8 {
            get {
                return ResourceManager.GetString("Replay_The_bundle_changed_since_preview_Open_it_agai_6d5eba8", resourceCulture);
            }
        }
        
        /// <summary>
        /// The number in this key's name is part of the identifier only. No limit is enforced here,
        /// because the getter just returns the looked-up text.
        /// </summary>
        public static string Replay_The_captured_desk_exceeds_the_500_instrument__cad5699 {
            get {
                return ResourceManager.GetString("Replay_The_captured_desk_exceeds_the_500_instrument__cad5699", resourceCulture);
            }
        }
        
        public static string Replay_The_daily_limit_uses_simulated_realized_P_L_n_6f3f359 {
            get {
                return ResourceManager.GetString("Replay_The_daily_limit_uses_simulated_realized_P_L_n_6f3f359", resourceCulture);
            }
        }
        
        public static string Replay_The_event_could_not_be_recorded_e4a355b {
            get {
                return ResourceManager.GetString("Replay_The_event_could_not_be_recorded_e4a355b", resourceCulture);
            }
        }
        
        public static string Replay_The_imported_copy_changed_since_listing_Refre_4dd6dc0 {
            get {
                return ResourceManager.GetString("Replay_The_imported_copy_changed_since_listing_Refre_4dd6dc0", resourceCulture);
            }
        }
        
        public static string Replay_The_instrument_is_not_in_the_current_workspac_dd8f2c9 {
            get {
                return ResourceManager.GetString("Replay_The_instrument_is_not_in_the_current_workspac_dd8f2c9", resourceCulture);
            }
        }
        
        public static string Replay_The_legacy_export_uses_a_twelve_hour_clock_wi_171306a {
            get {
                return ResourceManager.GetString("Replay_The_legacy_export_uses_a_twelve_hour_clock_wi_171306a", resourceCulture);
            }
        }
        
        public static string Replay_The_preset_s_saved_positions_changed_Reload_P_7501219 {
            get {
                return ResourceManager.GetString("Replay_The_preset_s_saved_positions_changed_Reload_P_7501219", resourceCulture);
            }
        }
        
        public static string Replay_The_previous_captured_preview_is_kept_d78988e {
            get {
                return ResourceManager.GetString("Replay_The_previous_captured_preview_is_kept_d78988e", resourceCulture);
            }
        }
        
        public static string Replay_The_recording_could_not_be_verified_Reopen_it_226e7f3 {
            get {
                return ResourceManager.GetString("Replay_The_recording_could_not_be_verified_Reopen_it_226e7f3", resourceCulture);
            }
        }
        
        public static string Replay_The_recovered_copy_changed_since_its_recovery_e542b70 {
            get {
                return ResourceManager.GetString("Replay_The_recovered_copy_changed_since_its_recovery_e542b70", resourceCulture);
            }
        }
        
        public static string Replay_The_requested_Accounts_copy_is_unavailable_Re_fbd62e6 {
            get {
                return ResourceManager.GetString("Replay_The_requested_Accounts_copy_is_unavailable_Re_fbd62e6", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Accounts, Daily and Trades "requested copy" keys in this area are three independent
        /// lookups. Their readable parts are cut at different points, so the literals are not
        /// interchangeable.
        /// </summary>
        public static string Replay_The_requested_Daily_copy_is_unavailable_Refre_3cc9d27 {
            get {
                return ResourceManager.GetString("Replay_The_requested_Daily_copy_is_unavailable_Refre_3cc9d27", resourceCulture);
            }
        }
        
        public static string Replay_The_requested_Trades_copy_is_unavailable_44aeb3e {
            get {
                return ResourceManager.GetString("Replay_The_requested_Trades_copy_is_unavailable_44aeb3e", resourceCulture);
            }
        }
        
        public static string Replay_The_saved_action_refers_to_different_position_a23ceba {
            get {
                return ResourceManager.GetString("Replay_The_saved_action_refers_to_different_position_a23ceba", resourceCulture);
            }
        }
        
        public static string Replay_The_selected_account_or_snapshot_changed_duri_3f99857 {
            get {
                return ResourceManager.GetString("Replay_The_selected_account_or_snapshot_changed_duri_3f99857", resourceCulture);
            }
        }
        
        public static string Replay_The_selected_preset_has_no_saved_layout_for_t_670a2e8 {
            get {
                return ResourceManager.GetString("Replay_The_selected_preset_has_no_saved_layout_for_t_670a2e8", resourceCulture);
            }
        }
        
        public static string Replay_The_selected_preset_is_missing_Open_the_backu_361459c {
            get {
                return ResourceManager.GetString("Replay_The_selected_preset_is_missing_Open_the_backu_361459c", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_The_selected_preset_no_longer_exists_ce1a911 and the next key, which starts the
        /// same way, have different suffixes and different entries. A caller must choose the one
        /// whose text it means to show.
        /// </summary>
        public static string Replay_The_selected_preset_no_longer_exists_ce1a911 {
            get {
                return ResourceManager.GetString("Replay_The_selected_preset_no_longer_exists_ce1a911", resourceCulture);
            }
        }
        
        public static string Replay_The_selected_preset_no_longer_exists_Reload_P_02265cb {
            get {
                return ResourceManager.GetString("Replay_The_selected_preset_no_longer_exists_Reload_P_02265cb", resourceCulture);
            }
        }
        
        public static string Replay_The_selection_is_kept_reopen_a_verified_backu_fc362ba {
            get {
                return ResourceManager.GetString("Replay_The_selection_is_kept_reopen_a_verified_backu_fc362ba", resourceCulture);
            }
        }
        
        public static string Replay_The_session_plan_is_empty_or_invalid_3b80262 {
            get {
                return ResourceManager.GetString("Replay_The_session_plan_is_empty_or_invalid_3b80262", resourceCulture);
            }
        }
        
        public static string Replay_The_source_changed_after_review_Open_and_revi_d16a4f3 {
            get {
                return ResourceManager.GetString("Replay_The_source_changed_after_review_Open_and_revi_d16a4f3", resourceCulture);
            }
        }
        
        public static string Replay_The_source_copy_no_longer_matches_the_reviewe_7fd59b0 {
            get {
                return ResourceManager.GetString("Replay_The_source_copy_no_longer_matches_the_reviewe_7fd59b0", resourceCulture);
            }
        }
        
        public static string Replay_These_settings_cannot_be_represented_exactly__8fdbc18 {
            get {
                return ResourceManager.GetString("Replay_These_settings_cannot_be_represented_exactly__8fdbc18", resourceCulture);
            }
        }
        
        public static string Replay_This_archive_has_estimated_availability_Enabl_8b10f76 {
            get {
                return ResourceManager.GetString("Replay_This_archive_has_estimated_availability_Enabl_8b10f76", resourceCulture);
            }
        }
        
        public static string Replay_This_backup_contains_no_saved_legacy_source_c_d221b8a {
            get {
                return ResourceManager.GetString("Replay_This_backup_contains_no_saved_legacy_source_c_d221b8a", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_This_backup_has_no_replay_recordings_9f17f7b and
        /// Replay_This_bundle_has_no_replay_recordings_4a7afab differ in one word and in the
        /// suffix. They are looked up separately.
        /// </summary>
        public static string Replay_This_backup_has_no_replay_recordings_9f17f7b {
            get {
                return ResourceManager.GetString("Replay_This_backup_has_no_replay_recordings_9f17f7b", resourceCulture);
            }
        }
        
        public static string Replay_This_bundle_has_no_replay_recordings_4a7afab {
            get {
                return ResourceManager.GetString("Replay_This_bundle_has_no_replay_recordings_4a7afab", resourceCulture);
            }
        }
        
        public static string Replay_This_Records_window_reads_the_verified_backup_6d253d9 {
            get {
                return ResourceManager.GetString("Replay_This_Records_window_reads_the_verified_backup_6d253d9", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three Replay_This_source_has_no_… keys for observations, sessions and transactions
        /// resolve independently. An empty-state message for one kind of data never reaches the
        /// others through these getters.
        /// </summary>
        public static string Replay_This_source_has_no_observations_82add3f {
            get {
                return ResourceManager.GetString("Replay_This_source_has_no_observations_82add3f", resourceCulture);
            }
        }
        
        public static string Replay_This_source_has_no_sessions_23da6e5 {
            get {
                return ResourceManager.GetString("Replay_This_source_has_no_sessions_23da6e5", resourceCulture);
            }
        }
        
        public static string Replay_This_source_has_no_transactions_b8ce8a9 {
            get {
                return ResourceManager.GetString("Replay_This_source_has_no_transactions_b8ce8a9", resourceCulture);
            }
        }
        
        public static string Replay_This_source_review_has_no_local_library_e36a787 {
            get {
                return ResourceManager.GetString("Replay_This_source_review_has_no_local_library_e36a787", resourceCulture);
            }
        }
        
        public static string Replay_This_switch_is_independent_of_the_overall_rep_12a72a5 {
            get {
                return ResourceManager.GetString("Replay_This_switch_is_independent_of_the_overall_rep_12a72a5", resourceCulture);
            }
        }
        
        public static string Replay_Through_source_date_1e061dc {
            get {
                return ResourceManager.GetString("Replay_Through_source_date_1e061dc", resourceCulture);
            }
        }
        
        /// <summary>
        /// Numbers such as 31 inside this key are part of the key text only. This getter does not
        /// enforce any range; it returns the entry as stored.
        /// </summary>
        public static string Replay_Through_UTC_up_to_31_days_16a2374 {
            get {
                return ResourceManager.GetString("Replay_Through_UTC_up_to_31_days_16a2374", resourceCulture);
            }
        }
        
        /// <summary>
        /// Short keys like Replay_Thu_3593ccd, and Replay_Tue_529541b and Replay_Sun_48c98ca
        /// elsewhere, are each their own lookup. The class does not build them from a shared list
        /// or index.
        /// </summary>
        public static string Replay_Thu_3593ccd {
            get {
                return ResourceManager.GetString("Replay_Thu_3593ccd", resourceCulture);
            }
        }
        
        public static string Replay_Time_zone_eea79af {
            get {
                return ResourceManager.GetString("Replay_Time_zone_eea79af", resourceCulture);
            }
        }
        
        public static string Replay_Time_zone_for_local_time_tasks_d916d12 {
            get {
                return ResourceManager.GetString("Replay_Time_zone_for_local_time_tasks_d916d12", resourceCulture);
            }
        }
        
        public static string Replay_Times_accept_HH_mm_and_optional_seconds_fract_42b00d3 {
            get {
                return ResourceManager.GetString("Replay_Times_accept_HH_mm_and_optional_seconds_fract_42b00d3", resourceCulture);
            }
        }
        
        public static string Replay_Times_use_the_trading_time_zone_below_Quantit_078efee {
            get {
                return ResourceManager.GetString("Replay_Times_use_the_trading_time_zone_below_Quantit_078efee", resourceCulture);
            }
        }
        
        public static string Replay_Top_candidate_only_v1_ad71e03 {
            get {
                return ResourceManager.GetString("Replay_Top_candidate_only_v1_ad71e03", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Toutes_les_categories_20577a6 resolves against resourceCulture just like every
        /// other key. The text returned can therefore change when that culture changes.
        /// </summary>
        public static string Replay_Toutes_les_categories_20577a6 {
            get {
                return ResourceManager.GetString("Replay_Toutes_les_categories_20577a6", resourceCulture);
            }
        }
        
        public static string Replay_Toutes_les_donnees_du_compte_pour_cette_journ_09af1ce {
            get {
                return ResourceManager.GetString("Replay_Toutes_les_donnees_du_compte_pour_cette_journ_09af1ce", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Trade_analysis_unavailable_e737698 is independent of
        /// Replay_Trades_source_unavailable_6975f00 further down, even though the wording is close.
        /// </summary>
        public static string Replay_Trade_analysis_unavailable_e737698 {
            get {
                return ResourceManager.GetString("Replay_Trade_analysis_unavailable_e737698", resourceCulture);
            }
        }
        
        public static string Replay_Trade_entry_sound_file_a268811 {
            get {
                return ResourceManager.GetString("Replay_Trade_entry_sound_file_a268811", resourceCulture);
            }
        }
        
        public static string Replay_Trade_positions_kept_in_source_until_explicit_ee45748 {
            get {
                return ResourceManager.GetString("Replay_Trade_positions_kept_in_source_until_explicit_ee45748", resourceCulture);
            }
        }
        
        public static string Replay_Trade_prints_in_the_recording_partial_while_c_4c8e9e7 {
            get {
                return ResourceManager.GetString("Replay_Trade_prints_in_the_recording_partial_while_c_4c8e9e7", resourceCulture);
            }
        }
        
        public static string Replay_Trade_sounds_2e948fe {
            get {
                return ResourceManager.GetString("Replay_Trade_sounds_2e948fe", resourceCulture);
            }
        }
        
        public static string Replay_Trades_597b109 {
            get {
                return ResourceManager.GetString("Replay_Trades_597b109", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Trades_copy_changed_… and Replay_Trades_copy_saved_… share a prefix but have
        /// different suffixes and separate entries.
        /// </summary>
        public static string Replay_Trades_copy_changed_Open_it_again_before_anal_80d9dfb {
            get {
                return ResourceManager.GetString("Replay_Trades_copy_changed_Open_it_again_before_anal_80d9dfb", resourceCulture);
            }
        }
        
        public static string Replay_Trades_copy_saved_Its_source_completed_transa_d8a9f83 {
            get {
                return ResourceManager.GetString("Replay_Trades_copy_saved_Its_source_completed_transa_d8a9f83", resourceCulture);
            }
        }
        
        public static string Replay_Trades_source_unavailable_6975f00 {
            get {
                return ResourceManager.GetString("Replay_Trades_source_unavailable_6975f00", resourceCulture);
            }
        }
        
        public static string Replay_Trading_day_664e6e5 {
            get {
                return ResourceManager.GetString("Replay_Trading_day_664e6e5", resourceCulture);
            }
        }
        
        public static string Replay_Trading_time_zone_87d50e3 {
            get {
                return ResourceManager.GetString("Replay_Trading_time_zone_87d50e3", resourceCulture);
            }
        }
        
        public static string Replay_Transactions_1e3281a {
            get {
                return ResourceManager.GetString("Replay_Transactions_1e3281a", resourceCulture);
            }
        }
        
        public static string Replay_Trend_source_9832049 {
            get {
                return ResourceManager.GetString("Replay_Trend_source_9832049", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Trend_source_9832049 and Replay_Trend_source_99d0e4b have the same readable part
        /// and differ only in the suffix. Merging the two properties, or dropping either suffix,
        /// would point one getter at the other's entry.
        /// </summary>
        public static string Replay_Trend_source_99d0e4b {
            get {
                return ResourceManager.GetString("Replay_Trend_source_99d0e4b", resourceCulture);
            }
        }
        
        public static string Replay_Trend_source_positive_source_perf_100_perf_ze_d1788b2 {
            get {
                return ResourceManager.GetString("Replay_Trend_source_positive_source_perf_100_perf_ze_d1788b2", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_True_6cfba75 returns text from the resource data, not a boolean. Callers get
        /// whatever string is stored for this key in the current culture.
        /// </summary>
        public static string Replay_True_6cfba75 {
            get {
                return ResourceManager.GetString("Replay_True_6cfba75", resourceCulture);
            }
        }
        
        public static string Replay_Try_ranked_candidates_until_the_first_admissi_8caec07 {
            get {
                return ResourceManager.GetString("Replay_Try_ranked_candidates_until_the_first_admissi_8caec07", resourceCulture);
            }
        }
        
        public static string Replay_Tue_529541b {
            get {
                return ResourceManager.GetString("Replay_Tue_529541b", resourceCulture);
            }
        }
        
        public static string Replay_Type_3deb745 {
            get {
                return ResourceManager.GetString("Replay_Type_3deb745", resourceCulture);
            }
        }
        
        public static string Replay_Unavailable_2c9c1f7 {
            get {
                return ResourceManager.GetString("Replay_Unavailable_2c9c1f7", resourceCulture);
            }
        }
        
        public static string Replay_unavailable_audio_reference_8aa1190 {
            get {
                return ResourceManager.GetString("Replay_unavailable_audio_reference_8aa1190", resourceCulture);
            }
        }
        
        /// <summary>
        /// This _Plural key pairs with Replay_unavailable_audio_reference_8aa1190. As with the
        /// earlier pair, nothing here chooses between singular and plural.
        /// </summary>
        public static string Replay_unavailable_audio_reference_8aa1190_Plural {
            get {
                return ResourceManager.GetString("Replay_unavailable_audio_reference_8aa1190_Plural", resourceCulture);
            }
        }
        
        public static string Replay_Unavailable_awaiting_broker_time_0a1be2f {
            get {
                return ResourceManager.GetString("Replay_Unavailable_awaiting_broker_time_0a1be2f", resourceCulture);
            }
        }
        
        public static string Replay_Unavailable_broker_disconnected_bfadbc9 {
            get {
                return ResourceManager.GetString("Replay_Unavailable_broker_disconnected_bfadbc9", resourceCulture);
            }
        }
        
        public static string Replay_unavailable_historical_index_5bb84ee {
            get {
                return ResourceManager.GetString("Replay_unavailable_historical_index_5bb84ee", resourceCulture);
            }
        }
        
        public static string Replay_unavailable_or_stale_53989e5 {
            get {
                return ResourceManager.GetString("Replay_unavailable_or_stale_53989e5", resourceCulture);
            }
        }
        
        public static string Replay_Unavailable_referenced_audio_ac9d018 {
            get {
                return ResourceManager.GetString("Replay_Unavailable_referenced_audio_ac9d018", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_UncoveredSoundPlural and Replay_UncoveredSoundSingular use keys without a suffix,
        /// unlike the _Plural pairs above. Both naming styles coexist, and each getter uses its own
        /// key exactly as written.
        /// </summary>
        public static string Replay_UncoveredSoundPlural {
            get {
                return ResourceManager.GetString("Replay_UncoveredSoundPlural", resourceCulture);
            }
        }
        
        public static string Replay_UncoveredSoundSingular {
            get {
                return ResourceManager.GetString("Replay_UncoveredSoundSingular", resourceCulture);
            }
        }
        
        public static string Replay_Unit_f6b935a {
            get {
                return ResourceManager.GetString("Replay_Unit_f6b935a", resourceCulture);
            }
        }
        
        public static string Replay_unknown_50d8b4a {
            get {
                return ResourceManager.GetString("Replay_unknown_50d8b4a", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_unknown_50d8b4a, this key and Replay_Unknown_missing_8dc348a are independent. Any
        /// shared wording lives in the resource entries, not in these getters.
        /// </summary>
        public static string Replay_unknown_conflicting_1cbd0c2 {
            get {
                return ResourceManager.GetString("Replay_unknown_conflicting_1cbd0c2", resourceCulture);
            }
        }
        
        public static string Replay_Unknown_missing_8dc348a {
            get {
                return ResourceManager.GetString("Replay_Unknown_missing_8dc348a", resourceCulture);
            }
        }
        
        public static string Replay_Unrealized_P_L_73c67ef {
            get {
                return ResourceManager.GetString("Replay_Unrealized_P_L_73c67ef", resourceCulture);
            }
        }
        
        public static string Replay_Unrealized_P_L_source_59d23a4 {
            get {
                return ResourceManager.GetString("Replay_Unrealized_P_L_source_59d23a4", resourceCulture);
            }
        }
        
        public static string Replay_Unspecified_historical_top_candidate_eb0f645 {
            get {
                return ResourceManager.GetString("Replay_Unspecified_historical_top_candidate_eb0f645", resourceCulture);
            }
        }
        
        public static string Replay_Unspecified_input_policy_current_default_on_e_f27079d {
            get {
                return ResourceManager.GetString("Replay_Unspecified_input_policy_current_default_on_e_f27079d", resourceCulture);
            }
        }
        
        public static string Replay_Unsubscribe_instrument_5872b60 {
            get {
                return ResourceManager.GetString("Replay_Unsubscribe_instrument_5872b60", resourceCulture);
            }
        }
        
        public static string Replay_Unsupported_task_action_0422071 {
            get {
                return ResourceManager.GetString("Replay_Unsupported_task_action_0422071", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Until_UTC_date_excluded_3385735 is a separate entry from the "inclusive" study
        /// keys earlier. Any difference in meaning is carried by the entry text alone.
        /// </summary>
        public static string Replay_Until_UTC_date_excluded_3385735 {
            get {
                return ResourceManager.GetString("Replay_Until_UTC_date_excluded_3385735", resourceCulture);
            }
        }
        
        public static string Replay_USD_57814cf {
            get {
                return ResourceManager.GetString("Replay_USD_57814cf", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_USD_entry_end_d72735b and Replay_USD_entry_start_16afc93 are listed end before
        /// start. The order in which the properties appear does not affect any lookup.
        /// </summary>
        public static string Replay_USD_entry_end_d72735b {
            get {
                return ResourceManager.GetString("Replay_USD_entry_end_d72735b", resourceCulture);
            }
        }
        
        public static string Replay_USD_entry_start_16afc93 {
            get {
                return ResourceManager.GetString("Replay_USD_entry_start_16afc93", resourceCulture);
            }
        }
        
        public static string Replay_USD_liquidation_741ac3c {
            get {
                return ResourceManager.GetString("Replay_USD_liquidation_741ac3c", resourceCulture);
            }
        }
        
        public static string Replay_Use_choices_for_review_a779579 {
            get {
                return ResourceManager.GetString("Replay_Use_choices_for_review_a779579", resourceCulture);
            }
        }
        
        public static string Replay_Use_expiry_lookup_0017045 {
            get {
                return ResourceManager.GetString("Replay_Use_expiry_lookup_0017045", resourceCulture);
            }
        }
        
        public static string Replay_Use_Inspect_last_interrupted_operation_to_rev_177b2d4 {
            get {
                return ResourceManager.GetString("Replay_Use_Inspect_last_interrupted_operation_to_rev_177b2d4", resourceCulture);
            }
        }
        
        public static string Replay_Use_reviewed_positions_0e5bd95 {
            get {
                return ResourceManager.GetString("Replay_Use_reviewed_positions_0e5bd95", resourceCulture);
            }
        }
        
        public static string Replay_Use_selected_IB_contract_d5df6e9 {
            get {
                return ResourceManager.GetString("Replay_Use_selected_IB_contract_d5df6e9", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Use_these_reviewed_positions_… and Replay_Use_these_reviewed_window_positions_…
        /// are separate keys whose names differ by one word. Callers must pick the exact property
        /// they need.
        /// </summary>
        public static string Replay_Use_these_reviewed_positions_in_the_new_prese_70b79c4 {
            get {
                return ResourceManager.GetString("Replay_Use_these_reviewed_positions_in_the_new_prese_70b79c4", resourceCulture);
            }
        }
        
        public static string Replay_Use_these_reviewed_window_positions_in_the_ne_f16943c {
            get {
                return ResourceManager.GetString("Replay_Use_these_reviewed_window_positions_in_the_ne_f16943c", resourceCulture);
            }
        }
        
        public static string Replay_Use_trailing_stop_c81a7e1 {
            get {
                return ResourceManager.GetString("Replay_Use_trailing_stop_c81a7e1", resourceCulture);
            }
        }
        
        public static string Replay_UTC_bdfd4d8 {
            get {
                return ResourceManager.GetString("Replay_UTC_bdfd4d8", resourceCulture);
            }
        }
        
        public static string Replay_Valuation_gaps_drawdown_from_available_sample_6dd4048 {
            get {
                return ResourceManager.GetString("Replay_Valuation_gaps_drawdown_from_available_sample_6dd4048", resourceCulture);
            }
        }
        
        public static string Replay_Value_currencies_using_recorded_FX_quotes_6593257 {
            get {
                return ResourceManager.GetString("Replay_Value_currencies_using_recorded_FX_quotes_6593257", resourceCulture);
            }
        }
        
        /// <summary>
        /// Replay_Ven_f72f53c is looked up on its own key, like the other short day-style keys.
        /// There is no derived or computed lookup.
        /// </summary>
        public static string Replay_Ven_f72f53c {
            get {
                return ResourceManager.GetString("Replay_Ven_f72f53c", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every property in this section, this one has only a getter. Its text can be changed
        /// only by editing the resource entry for this key, not from code, and that entry must keep
        /// the same key string.
        /// </summary>
        public static string Replay_Verification_details_533cd5a {
            get {
                return ResourceManager.GetString("Replay_Verification_details_533cd5a", resourceCulture);
            }
        }
    }
}
