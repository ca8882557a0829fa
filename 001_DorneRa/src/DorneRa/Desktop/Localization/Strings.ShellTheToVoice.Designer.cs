namespace DorneRa.Desktop.Localization
{
    public partial class Strings
    {
        public static string Shell_The_portfolio_exposure_limit_blocked_this_entry_69a9069
        {
            get
            {
                return ResourceManager.GetString("Shell_The_portfolio_exposure_limit_blocked_this_entry_69a9069", resourceCulture);
            }
        }

        public static string Shell_The_portfolio_position_limit_blocked_this_entry_5e161f4
        {
            get
            {
                return ResourceManager.GetString("Shell_The_portfolio_position_limit_blocked_this_entry_5e161f4", resourceCulture);
            }
        }

        public static string Shell_The_portfolio_risk_limit_blocked_this_entry_3461a81
        {
            get
            {
                return ResourceManager.GetString("Shell_The_portfolio_risk_limit_blocked_this_entry_3461a81", resourceCulture);
            }
        }

        public static string Shell_The_preset_s_positions_changed_Review_and_save_t_7862461
        {
            get
            {
                return ResourceManager.GetString("Shell_The_preset_s_positions_changed_Review_and_save_t_7862461", resourceCulture);
            }
        }

        public static string Shell_The_previous_update_did_not_complete_Retry_the_i_43dcdfb
        {
            get
            {
                return ResourceManager.GetString("Shell_The_previous_update_did_not_complete_Retry_the_i_43dcdfb", resourceCulture);
            }
        }

        public static string Shell_The_proposal_passed_its_captured_checks_Observat_625217a
        {
            get
            {
                return ResourceManager.GetString("Shell_The_proposal_passed_its_captured_checks_Observat_625217a", resourceCulture);
            }
        }

        public static string Shell_The_recorded_capital_limit_blocked_this_entry_34f67ee
        {
            get
            {
                return ResourceManager.GetString("Shell_The_recorded_capital_limit_blocked_this_entry_34f67ee", resourceCulture);
            }
        }

        public static string Shell_The_recorded_loss_limit_blocked_entry_5058786
        {
            get
            {
                return ResourceManager.GetString("Shell_The_recorded_loss_limit_blocked_entry_5058786", resourceCulture);
            }
        }

        public static string Shell_The_recorded_loss_limit_blocked_this_entry_fa2a614
        {
            get
            {
                return ResourceManager.GetString("Shell_The_recorded_loss_limit_blocked_this_entry_fa2a614", resourceCulture);
            }
        }

        public static string Shell_The_release_contains_duplicate_update_packages_865c52f
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_contains_duplicate_update_packages_865c52f", resourceCulture);
            }
        }

        public static string Shell_The_release_contains_malformed_artifact_metadata_38eb9a0
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_contains_malformed_artifact_metadata_38eb9a0", resourceCulture);
            }
        }

        public static string Shell_The_release_feed_or_update_package_is_missing_a9b31ef
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_feed_or_update_package_is_missing_a9b31ef", resourceCulture);
            }
        }

        public static string Shell_The_release_manifest_does_not_contain_exactly_on_4be0966
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_manifest_does_not_contain_exactly_on_4be0966", resourceCulture);
            }
        }

        public static string Shell_The_release_manifest_hash_is_invalid_e9d923d
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_manifest_hash_is_invalid_e9d923d", resourceCulture);
            }
        }

        public static string Shell_The_release_manifest_signature_is_invalid_f71628e
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_manifest_signature_is_invalid_f71628e", resourceCulture);
            }
        }

        public static string Shell_The_release_manifest_targets_another_product_or__51e5c10
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_manifest_targets_another_product_or__51e5c10", resourceCulture);
            }
        }

        public static string Shell_The_release_manifest_update_channel_is_invalid_9dbb8ce
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_manifest_update_channel_is_invalid_9dbb8ce", resourceCulture);
            }
        }

        public static string Shell_The_release_manifest_version_is_not_valid_SemVer_e795123
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_manifest_version_is_not_valid_SemVer_e795123", resourceCulture);
            }
        }

        public static string Shell_The_release_manifest_was_signed_by_an_unknown_ke_df1503e
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_manifest_was_signed_by_an_unknown_ke_df1503e", resourceCulture);
            }
        }

        public static string Shell_The_release_platform_metadata_does_not_match_its_d0925a9
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_platform_metadata_does_not_match_its_d0925a9", resourceCulture);
            }
        }

        public static string Shell_The_release_platform_signing_state_is_invalid_429d9c6
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_platform_signing_state_is_invalid_429d9c6", resourceCulture);
            }
        }

        public static string Shell_The_release_signature_envelope_does_not_identify_bbe8651
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_signature_envelope_does_not_identify_bbe8651", resourceCulture);
            }
        }

        public static string Shell_The_release_signature_envelope_is_not_supported_bdc7048
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_signature_envelope_is_not_supported_bdc7048", resourceCulture);
            }
        }

        public static string Shell_The_release_signature_is_malformed_0_4f53350
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_signature_is_malformed_0_4f53350", resourceCulture);
            }
        }

        public static string Shell_The_release_version_does_not_match_the_selected__b3d8bd9
        {
            get
            {
                return ResourceManager.GetString("Shell_The_release_version_does_not_match_the_selected__b3d8bd9", resourceCulture);
            }
        }

        public static string Shell_The_required_update_could_not_be_verified_or_ins_29e6205
        {
            get
            {
                return ResourceManager.GetString("Shell_The_required_update_could_not_be_verified_or_ins_29e6205", resourceCulture);
            }
        }

        public static string Shell_The_required_update_has_no_verified_package_6641a09
        {
            get
            {
                return ResourceManager.GetString("Shell_The_required_update_has_no_verified_package_6641a09", resourceCulture);
            }
        }

        public static string Shell_The_running_version_does_not_match_the_installat_d054e69
        {
            get
            {
                return ResourceManager.GetString("Shell_The_running_version_does_not_match_the_installat_d054e69", resourceCulture);
            }
        }

        public static string Shell_The_secure_device_identity_is_unavailable_automa_d7bea21
        {
            get
            {
                return ResourceManager.GetString("Shell_The_secure_device_identity_is_unavailable_automa_d7bea21", resourceCulture);
            }
        }

        public static string Shell_The_selected_0_contract_is_missing_or_ambiguous__868cfc7
        {
            get
            {
                return ResourceManager.GetString("Shell_The_selected_0_contract_is_missing_or_ambiguous__868cfc7", resourceCulture);
            }
        }

        public static string Shell_The_selected_preset_is_unavailable_Reload_and_re_24c7a7c
        {
            get
            {
                return ResourceManager.GetString("Shell_The_selected_preset_is_unavailable_Reload_and_re_24c7a7c", resourceCulture);
            }
        }

        public static string Shell_The_server_clock_is_inconsistent_with_the_signed_7d73f57
        {
            get
            {
                return ResourceManager.GetString("Shell_The_server_clock_is_inconsistent_with_the_signed_7d73f57", resourceCulture);
            }
        }

        public static string Shell_The_server_entitlement_is_missing_a875c6e
        {
            get
            {
                return ResourceManager.GetString("Shell_The_server_entitlement_is_missing_a875c6e", resourceCulture);
            }
        }

        public static string Shell_The_server_entitlement_was_rejected_0_9bc6dc5
        {
            get
            {
                return ResourceManager.GetString("Shell_The_server_entitlement_was_rejected_0_9bc6dc5", resourceCulture);
            }
        }

        public static string Shell_The_shared_diagnostic_journal_remains_recorded_D_d8be9a1
        {
            get
            {
                return ResourceManager.GetString("Shell_The_shared_diagnostic_journal_remains_recorded_D_d8be9a1", resourceCulture);
            }
        }

        public static string Shell_The_signed_product_manifest_announces_a_release__76de87a
        {
            get
            {
                return ResourceManager.GetString("Shell_The_signed_product_manifest_announces_a_release__76de87a", resourceCulture);
            }
        }

        public static string Shell_The_signed_release_is_older_than_the_installed_v_539d057
        {
            get
            {
                return ResourceManager.GetString("Shell_The_signed_release_is_older_than_the_installed_v_539d057", resourceCulture);
            }
        }

        public static string Shell_The_signed_update_manifest_URL_is_missing_or_inv_e99069e
        {
            get
            {
                return ResourceManager.GetString("Shell_The_signed_update_manifest_URL_is_missing_or_inv_e99069e", resourceCulture);
            }
        }

        public static string Shell_The_trading_runtime_has_already_started_Close_IB_5e032b0
        {
            get
            {
                return ResourceManager.GetString("Shell_The_trading_runtime_has_already_started_Close_IB_5e032b0", resourceCulture);
            }
        }

        public static string Shell_The_update_channel_is_missing_or_invalid_34f33b0
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_channel_is_missing_or_invalid_34f33b0", resourceCulture);
            }
        }

        public static string Shell_The_update_check_was_cancelled_008484e
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_check_was_cancelled_008484e", resourceCulture);
            }
        }

        public static string Shell_The_update_could_not_be_completed_Your_installed_4ac06ca
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_could_not_be_completed_Your_installed_4ac06ca", resourceCulture);
            }
        }

        public static string Shell_The_update_could_not_restart_IB_Desk_c2a5a27
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_could_not_restart_IB_Desk_c2a5a27", resourceCulture);
            }
        }

        public static string Shell_The_update_download_was_cancelled_02764cf
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_download_was_cancelled_02764cf", resourceCulture);
            }
        }

        public static string Shell_The_update_metadata_exceeds_its_size_limit_83244bf
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_metadata_exceeds_its_size_limit_83244bf", resourceCulture);
            }
        }

        public static string Shell_The_update_operation_timed_out_Check_your_connec_0667065
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_operation_timed_out_Check_your_connec_0667065", resourceCulture);
            }
        }

        public static string Shell_The_update_package_exceeds_its_signed_size_64fb2fc
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_package_exceeds_its_signed_size_64fb2fc", resourceCulture);
            }
        }

        public static string Shell_The_update_package_size_differs_from_the_signed__de4a7e9
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_package_size_differs_from_the_signed__de4a7e9", resourceCulture);
            }
        }

        public static string Shell_The_update_product_is_invalid_516e7d8
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_product_is_invalid_516e7d8", resourceCulture);
            }
        }

        public static string Shell_The_update_server_could_not_be_reached_Your_inst_68e20a0
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_server_could_not_be_reached_Your_inst_68e20a0", resourceCulture);
            }
        }

        public static string Shell_The_update_server_timed_out_Try_checking_again_76279f2
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_server_timed_out_Try_checking_again_76279f2", resourceCulture);
            }
        }

        public static string Shell_The_update_was_refused_because_its_authenticity__d96c53c
        {
            get
            {
                return ResourceManager.GetString("Shell_The_update_was_refused_because_its_authenticity__d96c53c", resourceCulture);
            }
        }

        public static string Shell_The_updater_did_not_acknowledge_installation_9cc3f59
        {
            get
            {
                return ResourceManager.GetString("Shell_The_updater_did_not_acknowledge_installation_9cc3f59", resourceCulture);
            }
        }

        public static string Shell_The_updater_keyring_contains_an_invalid_Ed25519__5c05241
        {
            get
            {
                return ResourceManager.GetString("Shell_The_updater_keyring_contains_an_invalid_Ed25519__5c05241", resourceCulture);
            }
        }

        public static string Shell_The_updater_keyring_must_contain_only_Ed25519_pu_27eaca7
        {
            get
            {
                return ResourceManager.GetString("Shell_The_updater_keyring_must_contain_only_Ed25519_pu_27eaca7", resourceCulture);
            }
        }

        public static string Shell_The_updater_manifest_filename_does_not_match_its_6df7064
        {
            get
            {
                return ResourceManager.GetString("Shell_The_updater_manifest_filename_does_not_match_its_6df7064", resourceCulture);
            }
        }

        public static string Shell_The_updater_public_key_keyring_contains_an_inval_163b975
        {
            get
            {
                return ResourceManager.GetString("Shell_The_updater_public_key_keyring_contains_an_inval_163b975", resourceCulture);
            }
        }

        public static string Shell_The_Velopack_feed_failed_signed_hash_verificatio_3ff1891
        {
            get
            {
                return ResourceManager.GetString("Shell_The_Velopack_feed_failed_signed_hash_verificatio_3ff1891", resourceCulture);
            }
        }

        public static string Shell_The_Velopack_feed_references_an_unsigned_or_alte_4412439
        {
            get
            {
                return ResourceManager.GetString("Shell_The_Velopack_feed_references_an_unsigned_or_alte_4412439", resourceCulture);
            }
        }

        public static string Shell_The_Velopack_feed_size_differs_from_the_signed_m_968cb9d
        {
            get
            {
                return ResourceManager.GetString("Shell_The_Velopack_feed_size_differs_from_the_signed_m_968cb9d", resourceCulture);
            }
        }

        public static string Shell_The_verified_update_is_ready_Use_Apply_now_to_in_ee559bf
        {
            get
            {
                return ResourceManager.GetString("Shell_The_verified_update_is_ready_Use_Apply_now_to_in_ee559bf", resourceCulture);
            }
        }

        public static string Shell_These_settings_apply_to_the_selected_instrument__1812d96
        {
            get
            {
                return ResourceManager.GetString("Shell_These_settings_apply_to_the_selected_instrument__1812d96", resourceCulture);
            }
        }

        public static string Shell_This_commercial_build_is_incomplete_0_Contact_IB_b8cedb9
        {
            get
            {
                return ResourceManager.GetString("Shell_This_commercial_build_is_incomplete_0_Contact_IB_b8cedb9", resourceCulture);
            }
        }

        public static string Shell_This_installation_is_already_registered_6623941
        {
            get
            {
                return ResourceManager.GetString("Shell_This_installation_is_already_registered_6623941", resourceCulture);
            }
        }

        public static string Shell_This_installation_is_not_registered_04ece39
        {
            get
            {
                return ResourceManager.GetString("Shell_This_installation_is_not_registered_04ece39", resourceCulture);
            }
        }

        public static string Shell_This_installation_is_pending_account_activation_a2f51b8
        {
            get
            {
                return ResourceManager.GetString("Shell_This_installation_is_pending_account_activation_a2f51b8", resourceCulture);
            }
        }

        public static string Shell_This_installation_registration_was_interrupted_a_590ae7f
        {
            get
            {
                return ResourceManager.GetString("Shell_This_installation_registration_was_interrupted_a_590ae7f", resourceCulture);
            }
        }

        public static string Shell_three_hundred_sixty_seven_point_nine_five_one_62b3423
        {
            get
            {
                return ResourceManager.GetString("Shell_three_hundred_sixty_seven_point_nine_five_one_62b3423", resourceCulture);
            }
        }

        public static string Shell_Time_6c82e6d
        {
            get
            {
                return ResourceManager.GetString("Shell_Time_6c82e6d", resourceCulture);
            }
        }

        public static string Shell_Time_Last_Vol_N_5e280b2
        {
            get
            {
                return ResourceManager.GetString("Shell_Time_Last_Vol_N_5e280b2", resourceCulture);
            }
        }

        public static string Shell_Time_Last_Volume_N_52649c6
        {
            get
            {
                return ResourceManager.GetString("Shell_Time_Last_Volume_N_52649c6", resourceCulture);
            }
        }

        public static string Shell_Time_zone_0_1_d3b8072
        {
            get
            {
                return ResourceManager.GetString("Shell_Time_zone_0_1_d3b8072", resourceCulture);
            }
        }

        public static string Shell_Timer_interval_seconds_2a857c2
        {
            get
            {
                return ResourceManager.GetString("Shell_Timer_interval_seconds_2a857c2", resourceCulture);
            }
        }

        public static string Shell_Toggle_drawer_128691e
        {
            get
            {
                return ResourceManager.GetString("Shell_Toggle_drawer_128691e", resourceCulture);
            }
        }

        public static string Shell_Tools_4fa8cc8
        {
            get
            {
                return ResourceManager.GetString("Shell_Tools_4fa8cc8", resourceCulture);
            }
        }

        public static string Shell_Top_candidate_method_only_the_market_leader_is_s_57eb5f2
        {
            get
            {
                return ResourceManager.GetString("Shell_Top_candidate_method_only_the_market_leader_is_s_57eb5f2", resourceCulture);
            }
        }

        public static string Shell_Trade_23431f3
        {
            get
            {
                return ResourceManager.GetString("Shell_Trade_23431f3", resourceCulture);
            }
        }

        public static string Shell_Trade_b0811e4
        {
            get
            {
                return ResourceManager.GetString("Shell_Trade_b0811e4", resourceCulture);
            }
        }

        public static string Shell_Trade_entry_c9cf0c6
        {
            get
            {
                return ResourceManager.GetString("Shell_Trade_entry_c9cf0c6", resourceCulture);
            }
        }

        public static string Shell_Trade_sound_files_3e2e9f8
        {
            get
            {
                return ResourceManager.GetString("Shell_Trade_sound_files_3e2e9f8", resourceCulture);
            }
        }

        public static string Shell_Trade_sounds_saved_preference_2ecc963
        {
            get
            {
                return ResourceManager.GetString("Shell_Trade_sounds_saved_preference_2ecc963", resourceCulture);
            }
        }

        public static string Shell_Trade_sync_requires_an_activated_production_buil_fbe7ad3
        {
            get
            {
                return ResourceManager.GetString("Shell_Trade_sync_requires_an_activated_production_buil_fbe7ad3", resourceCulture);
            }
        }

        public static string Shell_Trades_0_3c920ba
        {
            get
            {
                return ResourceManager.GetString("Shell_Trades_0_3c920ba", resourceCulture);
            }
        }

        public static string Shell_Trades_597b109
        {
            get
            {
                return ResourceManager.GetString("Shell_Trades_597b109", resourceCulture);
            }
        }

        public static string Shell_Trading_4935219
        {
            get
            {
                return ResourceManager.GetString("Shell_Trading_4935219", resourceCulture);
            }
        }

        public static string Shell_Trading_c797df0
        {
            get
            {
                return ResourceManager.GetString("Shell_Trading_c797df0", resourceCulture);
            }
        }

        public static string Shell_Trading_desk_85a0855
        {
            get
            {
                return ResourceManager.GetString("Shell_Trading_desk_85a0855", resourceCulture);
            }
        }

        public static string Shell_Trading_hours_0_1_2_5f04420
        {
            get
            {
                return ResourceManager.GetString("Shell_Trading_hours_0_1_2_5f04420", resourceCulture);
            }
        }

        public static string Shell_Trading_hours_unavailable_f76c304
        {
            get
            {
                return ResourceManager.GetString("Shell_Trading_hours_unavailable_f76c304", resourceCulture);
            }
        }

        public static string Shell_Trading_is_suspended_by_the_exchange_2f62799
        {
            get
            {
                return ResourceManager.GetString("Shell_Trading_is_suspended_by_the_exchange_2f62799", resourceCulture);
            }
        }

        public static string Shell_Trading_permissions_40ac9b5
        {
            get
            {
                return ResourceManager.GetString("Shell_Trading_permissions_40ac9b5", resourceCulture);
            }
        }

        public static string Shell_Trailing_distance_0_38935ce
        {
            get
            {
                return ResourceManager.GetString("Shell_Trailing_distance_0_38935ce", resourceCulture);
            }
        }

        public static string Shell_Trailing_distance_0_ba93fe6
        {
            get
            {
                return ResourceManager.GetString("Shell_Trailing_distance_0_ba93fe6", resourceCulture);
            }
        }

        public static string Shell_Transaction_precision_eebb349
        {
            get
            {
                return ResourceManager.GetString("Shell_Transaction_precision_eebb349", resourceCulture);
            }
        }

        public static string Shell_Transaction_precision_Last_5974893
        {
            get
            {
                return ResourceManager.GetString("Shell_Transaction_precision_Last_5974893", resourceCulture);
            }
        }

        public static string Shell_Transaction_precision_requested_8118647
        {
            get
            {
                return ResourceManager.GetString("Shell_Transaction_precision_requested_8118647", resourceCulture);
            }
        }

        public static string Shell_Transaction_recovery_incomplete_0_ed7216f
        {
            get
            {
                return ResourceManager.GetString("Shell_Transaction_recovery_incomplete_0_ed7216f", resourceCulture);
            }
        }

        public static string Shell_Transactions_1e3281a
        {
            get
            {
                return ResourceManager.GetString("Shell_Transactions_1e3281a", resourceCulture);
            }
        }

        public static string Shell_Trend_dae07c6
        {
            get
            {
                return ResourceManager.GetString("Shell_Trend_dae07c6", resourceCulture);
            }
        }

        public static string Shell_Trend_relative_strength_94f4693
        {
            get
            {
                return ResourceManager.GetString("Shell_Trend_relative_strength_94f4693", resourceCulture);
            }
        }

        public static string Shell_Trend_unavailable_85d6805
        {
            get
            {
                return ResourceManager.GetString("Shell_Trend_unavailable_85d6805", resourceCulture);
            }
        }

        public static string Shell_Trial_access_through_0_yyyy_MM_dd_HH_mm_UTC_4794c06
        {
            get
            {
                return ResourceManager.GetString("Shell_Trial_access_through_0_yyyy_MM_dd_HH_mm_UTC_4794c06", resourceCulture);
            }
        }

        public static string Shell_Type_3deb745
        {
            get
            {
                return ResourceManager.GetString("Shell_Type_3deb745", resourceCulture);
            }
        }

        public static string Shell_Type_a_symbol_company_name_or_ISIN_fe277c0
        {
            get
            {
                return ResourceManager.GetString("Shell_Type_a_symbol_company_name_or_ISIN_fe277c0", resourceCulture);
            }
        }

        public static string Shell_Unable_to_add_0_1_781f025
        {
            get
            {
                return ResourceManager.GetString("Shell_Unable_to_add_0_1_781f025", resourceCulture);
            }
        }

        public static string Shell_Unavailable_2c9c1f7
        {
            get
            {
                return ResourceManager.GetString("Shell_Unavailable_2c9c1f7", resourceCulture);
            }
        }

        public static string Shell_Unavailable_voice_55f41c8
        {
            get
            {
                return ResourceManager.GetString("Shell_Unavailable_voice_55f41c8", resourceCulture);
            }
        }

        public static string Shell_Unavailable_voice_b721aaa
        {
            get
            {
                return ResourceManager.GetString("Shell_Unavailable_voice_b721aaa", resourceCulture);
            }
        }

        public static string Shell_Unit_f6b935a
        {
            get
            {
                return ResourceManager.GetString("Shell_Unit_f6b935a", resourceCulture);
            }
        }

        public static string Shell_unknown_50d8b4a
        {
            get
            {
                return ResourceManager.GetString("Shell_unknown_50d8b4a", resourceCulture);
            }
        }

        public static string Shell_Unknown_action_07d106f
        {
            get
            {
                return ResourceManager.GetString("Shell_Unknown_action_07d106f", resourceCulture);
            }
        }

        public static string Shell_Unknown_bc7819b
        {
            get
            {
                return ResourceManager.GetString("Shell_Unknown_bc7819b", resourceCulture);
            }
        }

        public static string Shell_Unknown_desk_window_e5d849f
        {
            get
            {
                return ResourceManager.GetString("Shell_Unknown_desk_window_e5d849f", resourceCulture);
            }
        }

        public static string Shell_Unknown_device_7af13b2
        {
            get
            {
                return ResourceManager.GetString("Shell_Unknown_device_7af13b2", resourceCulture);
            }
        }

        public static string Shell_unknown_market_zone_UTC_fallback_030460a
        {
            get
            {
                return ResourceManager.GetString("Shell_unknown_market_zone_UTC_fallback_030460a", resourceCulture);
            }
        }

        public static string Shell_Unknown_zone_36ecb60
        {
            get
            {
                return ResourceManager.GetString("Shell_Unknown_zone_36ecb60", resourceCulture);
            }
        }

        public static string Shell_Unsubscribe_instrument_5872b60
        {
            get
            {
                return ResourceManager.GetString("Shell_Unsubscribe_instrument_5872b60", resourceCulture);
            }
        }

        public static string Shell_Update_configuration_is_invalid_this_build_will__a623ea6
        {
            get
            {
                return ResourceManager.GetString("Shell_Update_configuration_is_invalid_this_build_will__a623ea6", resourceCulture);
            }
        }

        public static string Shell_Update_restart_requires_a_mandatory_startup_deci_c5fe1c0
        {
            get
            {
                return ResourceManager.GetString("Shell_Update_restart_requires_a_mandatory_startup_deci_c5fe1c0", resourceCulture);
            }
        }

        public static string Shell_UpdateCardApplying
        {
            get
            {
                return ResourceManager.GetString("Shell_UpdateCardApplying", resourceCulture);
            }
        }

        public static string Shell_UpdateCardAvailable
        {
            get
            {
                return ResourceManager.GetString("Shell_UpdateCardAvailable", resourceCulture);
            }
        }

        public static string Shell_UpdateCardChecking
        {
            get
            {
                return ResourceManager.GetString("Shell_UpdateCardChecking", resourceCulture);
            }
        }

        public static string Shell_UpdateCardCurrent
        {
            get
            {
                return ResourceManager.GetString("Shell_UpdateCardCurrent", resourceCulture);
            }
        }

        public static string Shell_UpdateCardDisabled
        {
            get
            {
                return ResourceManager.GetString("Shell_UpdateCardDisabled", resourceCulture);
            }
        }

        public static string Shell_UpdateCardDownloading
        {
            get
            {
                return ResourceManager.GetString("Shell_UpdateCardDownloading", resourceCulture);
            }
        }

        public static string Shell_UpdateCardFailed
        {
            get
            {
                return ResourceManager.GetString("Shell_UpdateCardFailed", resourceCulture);
            }
        }

        public static string Shell_UpdateCardIdle
        {
            get
            {
                return ResourceManager.GetString("Shell_UpdateCardIdle", resourceCulture);
            }
        }

        public static string Shell_UpdateCardNotInstalled
        {
            get
            {
                return ResourceManager.GetString("Shell_UpdateCardNotInstalled", resourceCulture);
            }
        }

        public static string Shell_UpdateCardReady
        {
            get
            {
                return ResourceManager.GetString("Shell_UpdateCardReady", resourceCulture);
            }
        }

        public static string Shell_Updater_enforcement_requires_a_supported_runtime_078538c
        {
            get
            {
                return ResourceManager.GetString("Shell_Updater_enforcement_requires_a_supported_runtime_078538c", resourceCulture);
            }
        }

        public static string Shell_Updater_enforcement_requires_an_absolute_HTTPS_m_12272b0
        {
            get
            {
                return ResourceManager.GetString("Shell_Updater_enforcement_requires_an_absolute_HTTPS_m_12272b0", resourceCulture);
            }
        }

        public static string Shell_Updater_enforcement_requires_an_Ed25519_release__ad67909
        {
            get
            {
                return ResourceManager.GetString("Shell_Updater_enforcement_requires_an_Ed25519_release__ad67909", resourceCulture);
            }
        }

        public static string Shell_Updates_are_disabled_for_this_build_91f2e9b
        {
            get
            {
                return ResourceManager.GetString("Shell_Updates_are_disabled_for_this_build_91f2e9b", resourceCulture);
            }
        }

        public static string Shell_Updates_are_ready_to_check_83b7f16
        {
            get
            {
                return ResourceManager.GetString("Shell_Updates_are_ready_to_check_83b7f16", resourceCulture);
            }
        }

        public static string Shell_USD_future_f7b03f6
        {
            get
            {
                return ResourceManager.GetString("Shell_USD_future_f7b03f6", resourceCulture);
            }
        }

        public static string Shell_Use_defaults_297503b
        {
            get
            {
                return ResourceManager.GetString("Shell_Use_defaults_297503b", resourceCulture);
            }
        }

        public static string Shell_Uses_one_tick_by_tick_subscription_Off_uses_IB_f_f03642e
        {
            get
            {
                return ResourceManager.GetString("Shell_Uses_one_tick_by_tick_subscription_Off_uses_IB_f_f03642e", resourceCulture);
            }
        }

        public static string Shell_Uses_the_workspace_display_timezone_ad61367
        {
            get
            {
                return ResourceManager.GetString("Shell_Uses_the_workspace_display_timezone_ad61367", resourceCulture);
            }
        }

        public static string Shell_Value_8dce170
        {
            get
            {
                return ResourceManager.GetString("Shell_Value_8dce170", resourceCulture);
            }
        }

        public static string Shell_Value_Back_8bb6417
        {
            get
            {
                return ResourceManager.GetString("Shell_Value_Back_8bb6417", resourceCulture);
            }
        }

        public static string Shell_Variables_ac018db
        {
            get
            {
                return ResourceManager.GetString("Shell_Variables_ac018db", resourceCulture);
            }
        }

        public static string Shell_Velopack_attempted_to_download_a_package_absent__ed5f91e
        {
            get
            {
                return ResourceManager.GetString("Shell_Velopack_attempted_to_download_a_package_absent__ed5f91e", resourceCulture);
            }
        }

        public static string Shell_Velopack_requested_an_unexpected_update_channel_c39ccea
        {
            get
            {
                return ResourceManager.GetString("Shell_Velopack_requested_an_unexpected_update_channel_c39ccea", resourceCulture);
            }
        }

        public static string Shell_Velopack_selected_a_release_that_is_not_authoriz_7aa0d63
        {
            get
            {
                return ResourceManager.GetString("Shell_Velopack_selected_a_release_that_is_not_authoriz_7aa0d63", resourceCulture);
            }
        }

        public static string Shell_Verified_update_ready_592a8b4
        {
            get
            {
                return ResourceManager.GetString("Shell_Verified_update_ready_592a8b4", resourceCulture);
            }
        }

        public static string Shell_Visible
        {
            get
            {
                return ResourceManager.GetString("Shell_Visible", resourceCulture);
            }
        }

        public static string Shell_Visible_categories_f49cbb8
        {
            get
            {
                return ResourceManager.GetString("Shell_Visible_categories_f49cbb8", resourceCulture);
            }
        }

        public static string Shell_Visual_alert_for_new_operations_this_window_92cc2f5
        {
            get
            {
                return ResourceManager.GetString("Shell_Visual_alert_for_new_operations_this_window_92cc2f5", resourceCulture);
            }
        }

        public static string Shell_voice_b35b387
        {
            get
            {
                return ResourceManager.GetString("Shell_voice_b35b387", resourceCulture);
            }
        }

        public static string Shell_voice_format_updated_5edbe21
        {
            get
            {
                return ResourceManager.GetString("Shell_voice_format_updated_5edbe21", resourceCulture);
            }
        }

        public static string Shell_Voice_frequency_a0b7ce4
        {
            get
            {
                return ResourceManager.GetString("Shell_Voice_frequency_a0b7ce4", resourceCulture);
            }
        }

        public static string Shell_voice_mode_updated_master_audio_unchanged_18cdd1b
        {
            get
            {
                return ResourceManager.GetString("Shell_voice_mode_updated_master_audio_unchanged_18cdd1b", resourceCulture);
            }
        }

        public static string Shell_voice_option_updated_5d7e03f
        {
            get
            {
                return ResourceManager.GetString("Shell_voice_option_updated_5d7e03f", resourceCulture);
            }
        }

        public static string Shell_voice_timer_updated_a16a984
        {
            get
            {
                return ResourceManager.GetString("Shell_voice_timer_updated_a16a984", resourceCulture);
            }
        }

        public static string Shell_voice_updated_ff52bf6
        {
            get
            {
                return ResourceManager.GetString("Shell_voice_updated_ff52bf6", resourceCulture);
            }
        }
    }
}
