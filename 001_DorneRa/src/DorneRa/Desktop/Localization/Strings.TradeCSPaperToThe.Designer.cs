namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paper ticket unavailable: {0}.
        /// </summary>
        public static string Trade_CS_Paper_ticket_unavailable_0_edc2c2 {
            get {
                return ResourceManager.GetString("Trade_CS_Paper_ticket_unavailable_0_edc2c2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Passed.
        /// </summary>
        public static string Trade_CS_Passed_271d60 {
            get {
                return ResourceManager.GetString("Trade_CS_Passed_271d60", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Passes the configured screening filters.
        /// </summary>
        public static string Trade_CS_Passes_the_configured_screening_filters_c54b3e {
            get {
                return ResourceManager.GetString("Trade_CS_Passes_the_configured_screening_filters_c54b3e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paused.
        /// </summary>
        public static string Trade_CS_Paused_c7dfb6 {
            get {
                return ResourceManager.GetString("Trade_CS_Paused_c7dfb6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à pending.
        /// </summary>
        public static string Trade_CS_pending_e22586 {
            get {
                return ResourceManager.GetString("Trade_CS_pending_e22586", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Periodic capture {0} → {1}.
        /// </summary>
        public static string Trade_CS_Periodic_capture_0_HH_mm_ss_fff_1_HH_mm_ss_fff_33e5e4 {
            get {
                return ResourceManager.GetString("Trade_CS_Periodic_capture_0_HH_mm_ss_fff_1_HH_mm_ss_fff_33e5e4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Periodic snapshot interval: {0:N1}s.
        /// </summary>
        public static string Trade_CS_Periodic_snapshot_interval_0_N1_s_140f50 {
            get {
                return ResourceManager.GetString("Trade_CS_Periodic_snapshot_interval_0_N1_s_140f50", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Portfolio recording identity is missing.
        /// </summary>
        public static string Trade_CS_Portfolio_recording_identity_is_missing_c2d184 {
            get {
                return ResourceManager.GetString("Trade_CS_Portfolio_recording_identity_is_missing_c2d184", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Portfolio service is unavailable.
        /// </summary>
        public static string Trade_CS_Portfolio_service_is_unavailable_e89eff {
            get {
                return ResourceManager.GetString("Trade_CS_Portfolio_service_is_unavailable_e89eff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Portfolio snapshot exported with its state: {0}.
        /// </summary>
        public static string Trade_CS_Portfolio_snapshot_exported_with_its_state_cur_f2a144 {
            get {
                return ResourceManager.GetString("Trade_CS_Portfolio_snapshot_exported_with_its_state_cur_f2a144", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Positive 5-second bars {0}/{1}; mean volume {2:N1} → {3:N1} ({4:+0.0;-0.0}x).
        /// </summary>
        public static string Trade_CS_Positive_5_second_bars_0_mean_volume_1_mean_in_6f340e {
            get {
                return ResourceManager.GetString("Trade_CS_Positive_5_second_bars_0_mean_volume_1_mean_in_6f340e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à positiveBars: {0}/{1}, meanBarVolume: {2:N1} → {3:N1} ({4:+0.0;-0.0}x).
        /// </summary>
        public static string Trade_CS_positiveBars_0_meanBarVolume_1_79aa04 {
            get {
                return ResourceManager.GetString("Trade_CS_positiveBars_0_meanBarVolume_1_79aa04", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Preparation requires an active observation with confirmed simulated position, stop, target, and risk data.
        /// </summary>
        public static string Trade_CS_Preparation_requires_an_active_observation_wit_9f2e4b {
            get {
                return ResourceManager.GetString("Trade_CS_Preparation_requires_an_active_observation_wit_9f2e4b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Prepare an entry or select an existing intention.
        /// </summary>
        public static string Trade_CS_Prepare_an_entry_or_select_an_existing_intenti_79cd21 {
            get {
                return ResourceManager.GetString("Trade_CS_Prepare_an_entry_or_select_an_existing_intenti_79cd21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Prepared for review; nothing transmitted.
        /// </summary>
        public static string Trade_CS_Prepared_for_review_nothing_transmitted_42f7c3 {
            get {
                return ResourceManager.GetString("Trade_CS_Prepared_for_review_nothing_transmitted_42f7c3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Previous close: {0:N2}, from quote reference; undated.
        /// </summary>
        public static string Trade_CS_Previous_close_from_quote_reference_undated_04849f {
            get {
                return ResourceManager.GetString("Trade_CS_Previous_close_from_quote_reference_undated_04849f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Previous close: {0:N2}, from recorded daily session {1:d}.
        /// </summary>
        public static string Trade_CS_Previous_close_from_recorded_daily_session_0_y_ba0dcb {
            get {
                return ResourceManager.GetString("Trade_CS_Previous_close_from_recorded_daily_session_0_y_ba0dcb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Previous recorded session {0:N2} ({1:d}). Daily change uses Last, else Bid/Ask midpoint.
        /// </summary>
        public static string Trade_CS_Previous_recorded_session_0_1_Daily_change_use_539c8a {
            get {
                return ResourceManager.GetString("Trade_CS_Previous_recorded_session_0_1_Daily_change_use_539c8a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Profile benchmark is missing from this workspace.
        /// </summary>
        public static string Trade_CS_Profile_benchmark_is_missing_from_this_workspa_dbb1e0 {
            get {
                return ResourceManager.GetString("Trade_CS_Profile_benchmark_is_missing_from_this_workspa_dbb1e0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Profile source is missing from this workspace.
        /// </summary>
        public static string Trade_CS_Profile_source_is_missing_from_this_workspace_f40b6a {
            get {
                return ResourceManager.GetString("Trade_CS_Profile_source_is_missing_from_this_workspace_f40b6a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Protection observation(s): {0} open, {1} stop remaining.
        /// </summary>
        public static string Trade_CS_Protection_observation_0_open_1_stop_remaining_b51355 {
            get {
                return ResourceManager.GetString("Trade_CS_Protection_observation_0_open_1_stop_remaining_b51355", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quantity repair.
        /// </summary>
        public static string Trade_CS_Quantity_repair_f0248d {
            get {
                return ResourceManager.GetString("Trade_CS_Quantity_repair_f0248d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quote {0:HH:mm:ss} UTC.
        /// </summary>
        public static string Trade_CS_Quote_0_HH_mm_ss_UTC_739d36 {
            get {
                return ResourceManager.GetString("Trade_CS_Quote_0_HH_mm_ss_UTC_739d36", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quote changed or paper ticket unavailable: {0}.
        /// </summary>
        public static string Trade_CS_Quote_changed_or_paper_ticket_unavailable_No_o_77dc8b {
            get {
                return ResourceManager.GetString("Trade_CS_Quote_changed_or_paper_ticket_unavailable_No_o_77dc8b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quote copied to a paper draft. Enter stop and target, then Prepare — nothing is transmitted.
        /// </summary>
        public static string Trade_CS_Quote_copied_to_a_paper_draft_Enter_stop_and_t_80213d {
            get {
                return ResourceManager.GetString("Trade_CS_Quote_copied_to_a_paper_draft_Enter_stop_and_t_80213d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à quote not current.
        /// </summary>
        public static string Trade_CS_quote_not_current_cb9ac2 {
            get {
                return ResourceManager.GetString("Trade_CS_quote_not_current_cb9ac2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quote opening difference: {0:+0.00;-0.00} pts ({1:+0.00%;-0.00%}), {2:0%} of daily range. Gap % uses previous close {3:N2}.
        /// </summary>
        public static string Trade_CS_Quote_opening_difference_0_pts_1_daily_range_g_bb0461 {
            get {
                return ResourceManager.GetString("Trade_CS_Quote_opening_difference_0_pts_1_daily_range_g_bb0461", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quote unavailable; cached values {0} are not current.
        /// </summary>
        public static string Trade_CS_quote_unavailable_cached_values_fe7c3f {
            get {
                return ResourceManager.GetString("Trade_CS_quote_unavailable_cached_values_fe7c3f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ranking comparison diagnostic only; current numeric ranking remains authoritative. {0}.
        /// </summary>
        public static string Trade_CS_Ranking_comparison_diagnostic_only_current_num_c83d44 {
            get {
                return ResourceManager.GetString("Trade_CS_Ranking_comparison_diagnostic_only_current_num_c83d44", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reading and validating the full captured prefix… the desk stays responsive.
        /// </summary>
        public static string Trade_CS_Reading_and_validating_the_full_captured_prefi_697004 {
            get {
                return ResourceManager.GetString("Trade_CS_Reading_and_validating_the_full_captured_prefi_697004", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ready.
        /// </summary>
        public static string Trade_CS_Ready_20c7c5 {
            get {
                return ResourceManager.GetString("Trade_CS_Ready_20c7c5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Recalculating at the latest observation…
        /// </summary>
        public static string Trade_CS_Recalculating_at_the_latest_observation_4f70ee {
            get {
                return ResourceManager.GetString("Trade_CS_Recalculating_at_the_latest_observation_4f70ee", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à received.
        /// </summary>
        public static string Trade_CS_received_38428a {
            get {
                return ResourceManager.GetString("Trade_CS_received_38428a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reconciliation proof: {0} snapshot {1}; Checked {2} variance fields. Remaining verification: {3}.
        /// </summary>
        public static string Trade_CS_Reconciliation_proof_0_snapshot_1_Checked_2_yy_a9a2cd {
            get {
                return ResourceManager.GetString("Trade_CS_Reconciliation_proof_0_snapshot_1_Checked_2_yy_a9a2cd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reconstruction canceled. No partial result can be saved or certified.
        /// </summary>
        public static string Trade_CS_Reconstruction_cancelled_No_partial_result_can_db2eeb {
            get {
                return ResourceManager.GetString("Trade_CS_Reconstruction_cancelled_No_partial_result_can_db2eeb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Recorded classification at the replay position.
        /// </summary>
        public static string Trade_CS_Recorded_classification_at_the_replay_position_04e5d9 {
            get {
                return ResourceManager.GetString("Trade_CS_Recorded_classification_at_the_replay_position_04e5d9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Recorded.
        /// </summary>
        public static string Trade_CS_Recorded_d5383e {
            get {
                return ResourceManager.GetString("Trade_CS_Recorded_d5383e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Recorded relationship at this replay position.
        /// </summary>
        public static string Trade_CS_Recorded_relationship_at_this_replay_position_c45dc2 {
            get {
                return ResourceManager.GetString("Trade_CS_Recorded_relationship_at_this_replay_position_c45dc2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reference signal; observation only.
        /// </summary>
        public static string Trade_CS_Reference_signal_observation_only_6ccb5d {
            get {
                return ResourceManager.GetString("Trade_CS_Reference_signal_observation_only_6ccb5d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Refresh and reconcile the bracket exposure first.
        /// </summary>
        public static string Trade_CS_Refresh_and_reconcile_the_bracket_exposure_fir_6976e1 {
            get {
                return ResourceManager.GetString("Trade_CS_Refresh_and_reconcile_the_bracket_exposure_fir_6976e1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Refresh the complete account and order snapshot; nothing is transmitted.
        /// </summary>
        public static string Trade_CS_Refresh_the_complete_account_and_order_snapsho_253287 {
            get {
                return ResourceManager.GetString("Trade_CS_Refresh_the_complete_account_and_order_snapsho_253287", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Refused.
        /// </summary>
        public static string Trade_CS_Refused_735ec5 {
            get {
                return ResourceManager.GetString("Trade_CS_Refused_735ec5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Regime.
        /// </summary>
        public static string Trade_CS_Regime_859297 {
            get {
                return ResourceManager.GetString("Trade_CS_Regime_859297", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Regular-session opening gap: {0:+0.00;-0.00} pts ({1:+0.00%;-0.00%}); {2:0.00} pts remaining to the open. Opening range: {3:N2} – {4:N2}.
        /// </summary>
        public static string Trade_CS_Regular_session_opening_gap_0_1_pts_2_pts_rema_7c9f4b {
            get {
                return ResourceManager.GetString("Trade_CS_Regular_session_opening_gap_0_1_pts_2_pts_rema_7c9f4b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Regular-session opening gap: {0:+0.00;-0.00} pts ({1:+0.00%;-0.00%}); {2:0.00} pts remaining to the open. Gap % uses previous close {3:N2}.
        /// </summary>
        public static string Trade_CS_Regular_session_opening_gap_0_1_pts_remaining__824882 {
            get {
                return ResourceManager.GetString("Trade_CS_Regular_session_opening_gap_0_1_pts_remaining__824882", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Relative Base 100 trend; New high/New low badges keep price context..
        /// </summary>
        public static string Trade_CS_Relative_Base_100_trend_New_high_New_low_badge_a511c2 {
            get {
                return ResourceManager.GetString("Trade_CS_Relative_Base_100_trend_New_high_New_low_badge_a511c2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à relative trend disagrees.
        /// </summary>
        public static string Trade_CS_relative_trend_disagrees_2bedda {
            get {
                return ResourceManager.GetString("Trade_CS_relative_trend_disagrees_2bedda", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à relativeStrength: {0}; recentHigh/Low: {1}/{2}.
        /// </summary>
        public static string Trade_CS_relativeStrength_0_recentHigh_Low_1_2_0e2dc7 {
            get {
                return ResourceManager.GetString("Trade_CS_relativeStrength_0_recentHigh_Low_1_2_0e2dc7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à replacement protection revision: {0}.
        /// </summary>
        public static string Trade_CS_replacement_protection_revision_0_82b8f8 {
            get {
                return ResourceManager.GetString("Trade_CS_replacement_protection_revision_0_82b8f8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Replay.
        /// </summary>
        public static string Trade_CS_Replay_c0f85d {
            get {
                return ResourceManager.GetString("Trade_CS_Replay_c0f85d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Resize.
        /// </summary>
        public static string Trade_CS_Resize_f52dc7 {
            get {
                return ResourceManager.GetString("Trade_CS_Resize_f52dc7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Review {0} before preparing a paper order.
        /// </summary>
        public static string Trade_CS_Review_0_before_preparing_a_paper_order_b5fd69 {
            get {
                return ResourceManager.GetString("Trade_CS_Review_0_before_preparing_a_paper_order_b5fd69", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Review quantity, stop, target, and risk, trailing distance, and cooldown per profile.
        /// </summary>
        public static string Trade_CS_Review_quantity_stop_target_and_risk_trailing__3a378d {
            get {
                return ResourceManager.GetString("Trade_CS_Review_quantity_stop_target_and_risk_trailing__3a378d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Review the selected instrument, order values, and risk acknowledgement before preparing a paper order.
        /// </summary>
        public static string Trade_CS_Review_the_selected_instrument_order_values_an_86c023 {
            get {
                return ResourceManager.GetString("Trade_CS_Review_the_selected_instrument_order_values_an_86c023", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à root.
        /// </summary>
        public static string Trade_CS_root_dc76e9 {
            get {
                return ResourceManager.GetString("Trade_CS_root_dc76e9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rule autotrade.selection.v1; numeric ranking; direction keys disabled..
        /// </summary>
        public static string Trade_CS_Rule_autotrade_selection_v1_numeric_ranking_di_ea2bed {
            get {
                return ResourceManager.GetString("Trade_CS_Rule_autotrade_selection_v1_numeric_ranking_di_ea2bed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rules to recover.
        /// </summary>
        public static string Trade_CS_Rules_to_recover_32351d {
            get {
                return ResourceManager.GetString("Trade_CS_Rules_to_recover_32351d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à s.
        /// </summary>
        public static string Trade_CS_s_06d1d8 {
            get {
                return ResourceManager.GetString("Trade_CS_s_06d1d8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Save.
        /// </summary>
        public static string Trade_CS_Save_efc007 {
            get {
                return ResourceManager.GetString("Trade_CS_Save_efc007", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Save reusable dashboard model.
        /// </summary>
        public static string Trade_CS_Save_reusable_dashboard_model_d4c259 {
            get {
                return ResourceManager.GetString("Trade_CS_Save_reusable_dashboard_model_d4c259", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Saved {0:q-r}/{1:q-r}/{2:q-r}/{3:q-r}/{4:q-r}/{5:q-r}/{6:q-r}/{7:q-r}/{8:q-r} ({9:0.##}%), equal weights, lifecycle disabled. Existing observations retain their captured filters..
        /// </summary>
        public static string Trade_CS_Saved_0_r_1_Existing_observations_retain_their_bdb5c3 {
            get {
                return ResourceManager.GetString("Trade_CS_Saved_0_r_1_Existing_observations_retain_their_bdb5c3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Saved a reusable dashboard model. Market observation continues independently of credentials and authorization..
        /// </summary>
        public static string Trade_CS_Saved_a_reusable_dashboard_model_Market_observ_831627 {
            get {
                return ResourceManager.GetString("Trade_CS_Saved_a_reusable_dashboard_model_Market_observ_831627", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Saved desk settings could not be loaded. Review the package before editing these values..
        /// </summary>
        public static string Trade_CS_Saved_desk_settings_could_not_be_loaded_d4c973 {
            get {
                return ResourceManager.GetString("Trade_CS_Saved_desk_settings_could_not_be_loaded_d4c973", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Saved imported Manual amounts for {0}, revision {1}.
        /// </summary>
        public static string Trade_CS_Saved_imported_Manual_amounts_for_0_7d8062 {
            get {
                return ResourceManager.GetString("Trade_CS_Saved_imported_Manual_amounts_for_0_7d8062", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Saved Manual amounts for {0}, revision {1}.
        /// </summary>
        public static string Trade_CS_Saved_Manual_amounts_for_0_217409 {
            get {
                return ResourceManager.GetString("Trade_CS_Saved_Manual_amounts_for_0_217409", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à s.
        /// </summary>
        public static string Trade_CS_sec_920a25 {
            get {
                return ResourceManager.GetString("Trade_CS_sec_920a25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Segment {0}/{1}, {2} observations {3} → {4}, change {5:+0.00;-0.00} pts, maximum age {6}.
        /// </summary>
        public static string Trade_CS_Segment_0_1_observations_2_3_4_change_5_maximu_340ce1 {
            get {
                return ResourceManager.GetString("Trade_CS_Segment_0_1_observations_2_3_4_change_5_maximu_340ce1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a cancellation to review its request, acknowledgement, and final recorded state.
        /// </summary>
        public static string Trade_CS_Select_a_cancellation_to_review_3f425a {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_cancellation_to_review_3f425a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a candidate or excluded stock to inspect its market criteria. Only visible account-eligible stocks can be selected for autotrade..
        /// </summary>
        public static string Trade_CS_Select_a_candidate_or_excluded_stock_to_inspec_a40023 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_candidate_or_excluded_stock_to_inspec_a40023", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a connected account first.
        /// </summary>
        public static string Trade_CS_Select_a_connected_account_first_a39677 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_connected_account_first_a39677", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a connected account to load or save its settings.
        /// </summary>
        public static string Trade_CS_Select_a_connected_account_to_load_or_save_its_f7497a {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_connected_account_to_load_or_save_its_f7497a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a connected account to save these Manual amounts.
        /// </summary>
        public static string Trade_CS_Select_a_connected_account_to_save_these_Manua_ea23e1 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_connected_account_to_save_these_Manua_ea23e1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a liquidation.
        /// </summary>
        public static string Trade_CS_Select_a_liquidation_3567fb {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_liquidation_3567fb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a local destination.
        /// </summary>
        public static string Trade_CS_Select_a_local_destination_4713b4 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_local_destination_4713b4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a local study file.
        /// </summary>
        public static string Trade_CS_Select_a_local_study_file_44d26c {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_local_study_file_44d26c", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a position for its contract, source, and liquidation choices.
        /// </summary>
        public static string Trade_CS_Select_a_position_for_its_contract_source_and__d89638 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_position_for_its_contract_source_and__d89638", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a prepared or recorded amendment to review its latest material and replacement terms.
        /// </summary>
        public static string Trade_CS_Select_a_prepared_or_recorded_amendment_c86af2 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_prepared_or_recorded_amendment_c86af2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a prepared or recorded cancellation to review its latest request and state.
        /// </summary>
        public static string Trade_CS_Select_a_prepared_or_recorded_cancellation_7ebc3d {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_prepared_or_recorded_cancellation_7ebc3d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a prepared or recorded intention to review its status and determinate results.
        /// </summary>
        public static string Trade_CS_Select_a_prepared_or_recorded_intention_f219fa {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_prepared_or_recorded_intention_f219fa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a protection.
        /// </summary>
        public static string Trade_CS_Select_a_protection_43ca6e {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_protection_43ca6e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a reconciled bracket before selecting one missing child protection.
        /// </summary>
        public static string Trade_CS_Select_a_reconciled_bracket_6fd54c {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_reconciled_bracket_6fd54c", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a recording first.
        /// </summary>
        public static string Trade_CS_Select_a_recording_first_2d5e93 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_recording_first_2d5e93", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a resolved instrument before copying it to the paper ticket..
        /// </summary>
        public static string Trade_CS_Select_a_resolved_instrument_before_copying_it_6d3f24 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_resolved_instrument_before_copying_it_6d3f24", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a resolved instrument first.
        /// </summary>
        public static string Trade_CS_Select_a_resolved_instrument_first_7fe83b {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_resolved_instrument_first_7fe83b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a saved profile first.
        /// </summary>
        public static string Trade_CS_Select_a_saved_profile_first_e4d1d7 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_saved_profile_first_e4d1d7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a stock to inspect its market criteria. Only visible account-eligible stocks can join autotrade..
        /// </summary>
        public static string Trade_CS_Select_a_stock_to_inspect_its_market_criteria__9d7e12 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_stock_to_inspect_its_market_criteria__9d7e12", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a transmitted bracket before routing one replacement child protection.
        /// </summary>
        public static string Trade_CS_Select_a_transmitted_bracket_824cc3 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_transmitted_bracket_824cc3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a valid recorded account first.
        /// </summary>
        public static string Trade_CS_Select_a_valid_recorded_account_first_bbcad6 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_a_valid_recorded_account_first_bbcad6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select an amendment to review its request, acknowledgement, and final recorded state.
        /// </summary>
        public static string Trade_CS_Select_an_amendment_to_review_d536e3 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_an_amendment_to_review_d536e3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select an eligible period first.
        /// </summary>
        public static string Trade_CS_Select_an_eligible_period_first_a78231 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_an_eligible_period_first_a78231", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select an instrument first.
        /// </summary>
        public static string Trade_CS_Select_an_instrument_first_b14ef3 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_an_instrument_first_b14ef3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select an instrument in Markets first.
        /// </summary>
        public static string Trade_CS_Select_an_instrument_in_Markets_6b6c27 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_an_instrument_in_Markets_6b6c27", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select an instrument to inspect its intraday benchmark indicators on the loaded daily range. These indicators do not drive autotrade..
        /// </summary>
        public static string Trade_CS_Select_an_instrument_to_inspect_its_intraday_b_bafcdb {
            get {
                return ResourceManager.GetString("Trade_CS_Select_an_instrument_to_inspect_its_intraday_b_bafcdb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select an intention to inspect its observed prepared and transmitted quantities.
        /// </summary>
        public static string Trade_CS_Select_an_intention_to_inspect_its_observed_pr_172fdb {
            get {
                return ResourceManager.GetString("Trade_CS_Select_an_intention_to_inspect_its_observed_pr_172fdb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select an observed root order first.
        /// </summary>
        public static string Trade_CS_Select_an_observed_root_order_first_bb5737 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_an_observed_root_order_first_bb5737", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select an order to inspect its IDs and reconciliation lifecycle.
        /// </summary>
        public static string Trade_CS_Select_an_order_to_inspect_its_IDs_and_reconci_36ef80 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_an_order_to_inspect_its_IDs_and_reconci_36ef80", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select another instrument as the intraday benchmark and retain at least 15 observations for each instrument..
        /// </summary>
        public static string Trade_CS_Select_another_instrument_as_the_intraday_benc_0def2c {
            get {
                return ResourceManager.GetString("Trade_CS_Select_another_instrument_as_the_intraday_benc_0def2c", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select the exact replacement for each missing child component of {0}.
        /// </summary>
        public static string Trade_CS_Select_the_exact_replacement_for_each_missing__2033b3 {
            get {
                return ResourceManager.GetString("Trade_CS_Select_the_exact_replacement_for_each_missing__2033b3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Selected r{0}, saved {1:yyyy-MM-dd HH:mm} UTC; Load does not revise..
        /// </summary>
        public static string Trade_CS_Selected_r_0_saved_1_yyyy_MM_dd_HH_mm_UTC_Load_51f74f {
            get {
                return ResourceManager.GetString("Trade_CS_Selected_r_0_saved_1_yyyy_MM_dd_HH_mm_UTC_Load_51f74f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à selection {0}/{1} lots.
        /// </summary>
        public static string Trade_CS_selection_0_lots_8dfb53 {
            get {
                return ResourceManager.GetString("Trade_CS_selection_0_lots_8dfb53", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SELL {0}.
        /// </summary>
        public static string Trade_CS_SELL_0_80eef1 {
            get {
                return ResourceManager.GetString("Trade_CS_SELL_0_80eef1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sell.
        /// </summary>
        public static string Trade_CS_Sell_fa3cf2 {
            get {
                return ResourceManager.GetString("Trade_CS_Sell_fa3cf2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SELL signal.
        /// </summary>
        public static string Trade_CS_SELL_signal_63547e {
            get {
                return ResourceManager.GetString("Trade_CS_SELL_signal_63547e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sent; waiting for broker observation.
        /// </summary>
        public static string Trade_CS_Sent_waiting_for_broker_observation_2c1e47 {
            get {
                return ResourceManager.GetString("Trade_CS_Sent_waiting_for_broker_observation_2c1e47", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Several portfolio sources match; choose one explicitly.
        /// </summary>
        public static string Trade_CS_Several_portfolio_sources_match_choose_one_exp_fa8aa6 {
            get {
                return ResourceManager.GetString("Trade_CS_Several_portfolio_sources_match_choose_one_exp_fa8aa6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Shared-account arbitration: {0} Admissible proposal(s), {1} market-only diagnostics; {2} dependent; {3} prerequisites; {4} portfolio concentration; {5} contract concentration; {6} candidate duplicate(s); {7} account conflicts; {8} accepted proposal(s).
        /// </summary>
        public static string Trade_CS_Shared_account_arbitration_0_Admissible_propos_490651 {
            get {
                return ResourceManager.GetString("Trade_CS_Shared_account_arbitration_0_Admissible_propos_490651", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à shortable: {0}; shortableShares: {1:N0}.
        /// </summary>
        public static string Trade_CS_shortable_0_shortableShares_1_2ae941 {
            get {
                return ResourceManager.GetString("Trade_CS_shortable_0_shortableShares_1_2ae941", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Show, resize, and reorder columns. Stock remains fixed..
        /// </summary>
        public static string Trade_CS_Show_resize_and_reorder_columns_Stock_remains__88516c {
            get {
                return ResourceManager.GetString("Trade_CS_Show_resize_and_reorder_columns_Stock_remains__88516c", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Showing 100 of {0} group rows: 20 Materially new → 30 Enters sustained top-10 → 40 Top-20 improver → 50 Top-5 entrant; first 20 retained as tie margin; 60 Let others fall.
        /// </summary>
        public static string Trade_CS_Showing_100_of_0_group_rows_b4dac4 {
            get {
                return ResourceManager.GetString("Trade_CS_Showing_100_of_0_group_rows_b4dac4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Showing 100 of {0} Market-eligible candidates; these are not Buy or Sell instructions..
        /// </summary>
        public static string Trade_CS_Showing_100_of_0_market_eligible_candidates_th_e5cb80 {
            get {
                return ResourceManager.GetString("Trade_CS_Showing_100_of_0_market_eligible_candidates_th_e5cb80", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Showing 100 of {0} market-excluded candidates; scores remain diagnostic..
        /// </summary>
        public static string Trade_CS_Showing_100_of_0_market_excluded_candidates_a95e39 {
            get {
                return ResourceManager.GetString("Trade_CS_Showing_100_of_0_market_excluded_candidates_a95e39", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à shown.
        /// </summary>
        public static string Trade_CS_shown_552a9a {
            get {
                return ResourceManager.GetString("Trade_CS_shown_552a9a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à signal.
        /// </summary>
        public static string Trade_CS_signal_36ab4a {
            get {
                return ResourceManager.GetString("Trade_CS_signal_36ab4a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Slots: {0} / {1}; available: {2}. Observed nonzero position: {3}.
        /// </summary>
        public static string Trade_CS_Slots_0_1_available_2_Observed_nonzero_positio_d24eca {
            get {
                return ResourceManager.GetString("Trade_CS_Slots_0_1_available_2_Observed_nonzero_positio_d24eca", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Slots and maximum age must be whole numbers.
        /// </summary>
        public static string Trade_CS_Slots_and_maximum_age_must_be_whole_numbers_6e3c35 {
            get {
                return ResourceManager.GetString("Trade_CS_Slots_and_maximum_age_must_be_whole_numbers_6e3c35", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Some allowed stocks in this profile are missing. Review Account scope before relying on this dashboard..
        /// </summary>
        public static string Trade_CS_Some_allowed_stocks_in_this_profile_are_missin_e08e35 {
            get {
                return ResourceManager.GetString("Trade_CS_Some_allowed_stocks_in_this_profile_are_missin_e08e35", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sort Heatmap each instrument. 100% = best Relative Base 100 return in the current order set; 0% = worst..
        /// </summary>
        public static string Trade_CS_Sort_Heatmap_each_281230 {
            get {
                return ResourceManager.GetString("Trade_CS_Sort_Heatmap_each_281230", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sort interval.
        /// </summary>
        public static string Trade_CS_Sort_interval_cd915d {
            get {
                return ResourceManager.GetString("Trade_CS_Sort_interval_cd915d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Spread.
        /// </summary>
        public static string Trade_CS_Spread_2bde10 {
            get {
                return ResourceManager.GetString("Trade_CS_Spread_2bde10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Spread cost against the instrument&apos;s tight spread limit.
        /// </summary>
        public static string Trade_CS_Spread_cost_against_the_instrument_s_tight_spr_b6d57b {
            get {
                return ResourceManager.GetString("Trade_CS_Spread_cost_against_the_instrument_s_tight_spr_b6d57b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Start an observation and finish its warm-up before using trailing orders or autotrade..
        /// </summary>
        public static string Trade_CS_Start_an_observation_and_finish_its_warm_up_fi_ce8143 {
            get {
                return ResourceManager.GetString("Trade_CS_Start_an_observation_and_finish_its_warm_up_fi_ce8143", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Start an observation to bind its account and live portfolio to this dashboard..
        /// </summary>
        public static string Trade_CS_Start_an_observation_to_bind_its_account_and_l_637793 {
            get {
                return ResourceManager.GetString("Trade_CS_Start_an_observation_to_bind_its_account_and_l_637793", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Start and enable the warmed observation before using autotrade..
        /// </summary>
        public static string Trade_CS_Start_and_enable_the_warmed_observation_before_89093a {
            get {
                return ResourceManager.GetString("Trade_CS_Start_and_enable_the_warmed_observation_before_89093a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Start to capture an uninterrupted history and warm the institutional indicators..
        /// </summary>
        public static string Trade_CS_Start_to_capture_an_uninterrupted_history_and__63746b {
            get {
                return ResourceManager.GetString("Trade_CS_Start_to_capture_an_uninterrupted_history_and__63746b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Starts from zero for the selected closes. Pixel cards use one shared detail scale..
        /// </summary>
        public static string Trade_CS_Starts_from_zero_for_the_selected_closes_Pixel_4114be {
            get {
                return ResourceManager.GetString("Trade_CS_Starts_from_zero_for_the_selected_closes_Pixel_4114be", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Status.
        /// </summary>
        public static string Trade_CS_Status_5f10ac {
            get {
                return ResourceManager.GetString("Trade_CS_Status_5f10ac", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stock.
        /// </summary>
        public static string Trade_CS_Stock_bcecf4 {
            get {
                return ResourceManager.GetString("Trade_CS_Stock_bcecf4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à stocks.
        /// </summary>
        public static string Trade_CS_stocks_0530b4 {
            get {
                return ResourceManager.GetString("Trade_CS_stocks_0530b4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à stop: {0}; exit: {1}.
        /// </summary>
        public static string Trade_CS_stop_0_exit_1_8f39d3 {
            get {
                return ResourceManager.GetString("Trade_CS_stop_0_exit_1_8f39d3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stop.
        /// </summary>
        public static string Trade_CS_Stop_9e2534 {
            get {
                return ResourceManager.GetString("Trade_CS_Stop_9e2534", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stop automatic paper entries before manually preparing the next ticket..
        /// </summary>
        public static string Trade_CS_Stop_automatic_paper_entries_before_manually_p_b2c554 {
            get {
                return ResourceManager.GetString("Trade_CS_Stop_automatic_paper_entries_before_manually_p_b2c554", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à stop {0:N2} / target {1:N2} per position in native currencies; signed P&amp;L is converted to CAD..
        /// </summary>
        public static string Trade_CS_stop_target_0_1_per_position_in_native_currenc_d6b470 {
            get {
                return ResourceManager.GetString("Trade_CS_stop_target_0_1_per_position_in_native_currenc_d6b470", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à stop {0:0.###} / target {1:0.###} price points.
        /// </summary>
        public static string Trade_CS_stop_target_0_1_price_points_b1e741 {
            get {
                return ResourceManager.GetString("Trade_CS_stop_target_0_1_price_points_b1e741", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stopped before transmission; no paper order was sent.
        /// </summary>
        public static string Trade_CS_Stopped_before_transmission_589f52 {
            get {
                return ResourceManager.GetString("Trade_CS_Stopped_before_transmission_589f52", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stopping automatic paper entries after the current transmission safety check…
        /// </summary>
        public static string Trade_CS_Stopping_automatic_paper_e117d8 {
            get {
                return ResourceManager.GetString("Trade_CS_Stopping_automatic_paper_e117d8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Strength.
        /// </summary>
        public static string Trade_CS_Strength_24d3e4 {
            get {
                return ResourceManager.GetString("Trade_CS_Strength_24d3e4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Submissions disabled.
        /// </summary>
        public static string Trade_CS_Submissions_disabled_f13271 {
            get {
                return ResourceManager.GetString("Trade_CS_Submissions_disabled_f13271", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à supplied lots only; other opening inventory unknown.
        /// </summary>
        public static string Trade_CS_supplied_lots_only_other_opening_inventory_unk_b80a25 {
            get {
                return ResourceManager.GetString("Trade_CS_supplied_lots_only_other_opening_inventory_unk_b80a25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Symbol.
        /// </summary>
        public static string Trade_CS_Symbol_3f84ef {
            get {
                return ResourceManager.GetString("Trade_CS_Symbol_3f84ef", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à target: {0}. Review before copying; no order was prepared or transmitted automatically..
        /// </summary>
        public static string Trade_CS_target_0_Review_before_copying_no_order_was_pr_701414 {
            get {
                return ResourceManager.GetString("Trade_CS_target_0_Review_before_copying_no_order_was_pr_701414", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Target.
        /// </summary>
        public static string Trade_CS_Target_61ad50 {
            get {
                return ResourceManager.GetString("Trade_CS_Target_61ad50", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The broker session is disconnected; no quote was fabricated.
        /// </summary>
        public static string Trade_CS_The_broker_session_is_disconnected_no_quote_wa_77d41d {
            get {
                return ResourceManager.GetString("Trade_CS_The_broker_session_is_disconnected_no_quote_wa_77d41d", resourceCulture);
            }
        }
    }
}
