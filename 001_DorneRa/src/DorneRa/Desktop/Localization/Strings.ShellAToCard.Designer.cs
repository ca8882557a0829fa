namespace DorneRa.Desktop.Localization;

public partial class Strings
{
    public static string Shell_A_block_endpoint_has_a_non_positive_price_3c4f8ef => ResourceManager.GetString("Shell_A_block_endpoint_has_a_non_positive_price_3c4f8ef", resourceCulture);

    public static string Shell_A_FCE_or_YM_position_slot_was_occupied_835acfc => ResourceManager.GetString("Shell_A_FCE_or_YM_position_slot_was_occupied_835acfc", resourceCulture);

    public static string Shell_A_low_glare_midnight_palette_with_mineral_blue_s_35ad214 => ResourceManager.GetString("Shell_A_low_glare_midnight_palette_with_mineral_blue_s_35ad214", resourceCulture);

    public static string Shell_A_neutral_graphite_desk_that_lets_typography_and_88c3ea7 => ResourceManager.GetString("Shell_A_neutral_graphite_desk_that_lets_typography_and_88c3ea7", resourceCulture);

    public static string Shell_A_pairing_challenge_must_be_created_before_polli_7d81495 => ResourceManager.GetString("Shell_A_pairing_challenge_must_be_created_before_polli_7d81495", resourceCulture);

    public static string Shell_A_required_currency_conversion_was_unavailable_4253753 => ResourceManager.GetString("Shell_A_required_currency_conversion_was_unavailable_4253753", resourceCulture);

    public static string Shell_A_single_real_IB_account_is_observed_automatical_2107dc4 => ResourceManager.GetString("Shell_A_single_real_IB_account_is_observed_automatical_2107dc4", resourceCulture);

    public static string Shell_A_verified_downloaded_update_and_explicit_restar_35ffcf9 => ResourceManager.GetString("Shell_A_verified_downloaded_update_and_explicit_restar_35ffcf9", resourceCulture);

    public static string Shell_A_verified_update_must_be_checked_before_it_can__08c1158 => ResourceManager.GetString("Shell_A_verified_update_must_be_checked_before_it_can__08c1158", resourceCulture);

    public static string Shell_A_YM_price_is_missing_at_a_block_endpoint_This_b_ad47ede => ResourceManager.GetString("Shell_A_YM_price_is_missing_at_a_block_endpoint_This_b_ad47ede", resourceCulture);

    public static string Shell_AboutDorneRa => ResourceManager.GetString("Shell_AboutDorneRa", resourceCulture);

    public static string Shell_Absent_kept_for_later_1ebe7f9 => ResourceManager.GetString("Shell_Absent_kept_for_later_1ebe7f9", resourceCulture);

    public static string Shell_Access_1a6db7f9c => ResourceManager.GetString("Shell_Access_1a6db7f9c", resourceCulture);

    public static string Shell_Access_1b7cb1600 => ResourceManager.GetString("Shell_Access_1b7cb1600", resourceCulture);

    public static string Shell_Access_2efc141c1 => ResourceManager.GetString("Shell_Access_2efc141c1", resourceCulture);

    public static string Shell_Access_3d2929292 => ResourceManager.GetString("Shell_Access_3d2929292", resourceCulture);

    public static string Shell_Access_524e27aa8 => ResourceManager.GetString("Shell_Access_524e27aa8", resourceCulture);

    public static string Shell_Access_a190b4405 => ResourceManager.GetString("Shell_Access_a190b4405", resourceCulture);

    public static string Shell_Access_c8ceeac0d => ResourceManager.GetString("Shell_Access_c8ceeac0d", resourceCulture);

    public static string Shell_Access_status_4238215 => ResourceManager.GetString("Shell_Access_status_4238215", resourceCulture);

    public static string Shell_AccessAccountOpenFailed => ResourceManager.GetString("Shell_AccessAccountOpenFailed", resourceCulture);

    public static string Shell_AccessActivationOpenFailed => ResourceManager.GetString("Shell_AccessActivationOpenFailed", resourceCulture);

    public static string Shell_AccessBilling => ResourceManager.GetString("Shell_AccessBilling", resourceCulture);

    public static string Shell_AccessBlocked => ResourceManager.GetString("Shell_AccessBlocked", resourceCulture);

    public static string Shell_AccessComputerRevoked => ResourceManager.GetString("Shell_AccessComputerRevoked", resourceCulture);

    public static string Shell_AccessConnection => ResourceManager.GetString("Shell_AccessConnection", resourceCulture);

    public static string Shell_AccessDenied => ResourceManager.GetString("Shell_AccessDenied", resourceCulture);

    public static string Shell_AccessFinishPairing => ResourceManager.GetString("Shell_AccessFinishPairing", resourceCulture);

    public static string Shell_AccessManageWait => ResourceManager.GetString("Shell_AccessManageWait", resourceCulture);

    public static string Shell_AccessOfflineUnavailable => ResourceManager.GetString("Shell_AccessOfflineUnavailable", resourceCulture);

    public static string Shell_AccessPairExpired => ResourceManager.GetString("Shell_AccessPairExpired", resourceCulture);

    public static string Shell_AccessPairUnavailable => ResourceManager.GetString("Shell_AccessPairUnavailable", resourceCulture);

    public static string Shell_AccessPendingActivation => ResourceManager.GetString("Shell_AccessPendingActivation", resourceCulture);

    public static string Shell_AccessRateLimit => ResourceManager.GetString("Shell_AccessRateLimit", resourceCulture);

    public static string Shell_AccessRequestRejected => ResourceManager.GetString("Shell_AccessRequestRejected", resourceCulture);

    public static string Shell_AccessRevoked => ResourceManager.GetString("Shell_AccessRevoked", resourceCulture);

    public static string Shell_AccessServiceUnavailable => ResourceManager.GetString("Shell_AccessServiceUnavailable", resourceCulture);

    public static string Shell_AccessSubscriptionEnded => ResourceManager.GetString("Shell_AccessSubscriptionEnded", resourceCulture);

    public static string Shell_AccessTrialEnded => ResourceManager.GetString("Shell_AccessTrialEnded", resourceCulture);

    public static string Shell_AccessUnknown => ResourceManager.GetString("Shell_AccessUnknown", resourceCulture);

    public static string Shell_Account_0_Bracket_1_b3e7fe8 => ResourceManager.GetString("Shell_Account_0_Bracket_1_b3e7fe8", resourceCulture);

    public static string Shell_Account_85dfa32 => ResourceManager.GetString("Shell_Account_85dfa32", resourceCulture);

    public static string Shell_Account_admissible_16e8aae => ResourceManager.GetString("Shell_Account_admissible_16e8aae", resourceCulture);

    public static string Shell_Account_check_unavailable_4b0afcf => ResourceManager.GetString("Shell_Account_check_unavailable_4b0afcf", resourceCulture);

    public static string Shell_Account_gross_after_0_1_2c01e3b => ResourceManager.GetString("Shell_Account_gross_after_0_1_2c01e3b", resourceCulture);

    public static string Shell_Account_refused_a5fd2ad => ResourceManager.GetString("Shell_Account_refused_a5fd2ad", resourceCulture);

    public static string Shell_Account_selected_0_99c2a81 => ResourceManager.GetString("Shell_Account_selected_0_99c2a81", resourceCulture);

    public static string Shell_ACCOUNT_SELECTED_e8a5241 => ResourceManager.GetString("Shell_ACCOUNT_SELECTED_e8a5241", resourceCulture);

    public static string Shell_Accounts_36bae31 => ResourceManager.GetString("Shell_Accounts_36bae31", resourceCulture);

    public static string Shell_AccountSimulation => ResourceManager.GetString("Shell_AccountSimulation", resourceCulture);

    public static string Shell_Acknowledge_errors_5455044 => ResourceManager.GetString("Shell_Acknowledge_errors_5455044", resourceCulture);

    public static string Shell_Activate_92ef083 => ResourceManager.GetString("Shell_Activate_92ef083", resourceCulture);

    public static string Shell_Activation_code_e0a3724 => ResourceManager.GetString("Shell_Activation_code_e0a3724", resourceCulture);

    public static string Shell_Activation_was_cancelled_Your_local_IB_Desk_data_e7a87e0 => ResourceManager.GetString("Shell_Activation_was_cancelled_Your_local_IB_Desk_data_e7a87e0", resourceCulture);

    public static string Shell_Activation_was_denied_Retry_or_contact_support_112d986 => ResourceManager.GetString("Shell_Activation_was_denied_Retry_or_contact_support_112d986", resourceCulture);

    public static string Shell_Active_0_HH_mm_ss_fff_UTC_expires_1_HH_mm_ss_fff_cac6f62 => ResourceManager.GetString("Shell_Active_0_HH_mm_ss_fff_UTC_expires_1_HH_mm_ss_fff_cac6f62", resourceCulture);

    public static string Shell_Active_layout_68d8aca => ResourceManager.GetString("Shell_Active_layout_68d8aca", resourceCulture);

    public static string Shell_Add_61cc55a => ResourceManager.GetString("Shell_Add_61cc55a", resourceCulture);

    public static string Shell_Add_a_block_to_start_building_your_header_f6d0a29 => ResourceManager.GetString("Shell_Add_a_block_to_start_building_your_header_f6d0a29", resourceCulture);

    public static string Shell_Add_instrument_4246271 => ResourceManager.GetString("Shell_Add_instrument_4246271", resourceCulture);

    public static string Shell_Add_selected_instrument_a2c3e44 => ResourceManager.GetString("Shell_Add_selected_instrument_a2c3e44", resourceCulture);

    public static string Shell_Add_to_header_4572473 => ResourceManager.GetString("Shell_Add_to_header_4572473", resourceCulture);

    public static string Shell_Add_To_Workspace_d7318f6 => ResourceManager.GetString("Shell_Add_To_Workspace_d7318f6", resourceCulture);

    public static string Shell_Added_to_the_draft_Apply_changes_to_update_the_h_4c47c21 => ResourceManager.GetString("Shell_Added_to_the_draft_Apply_changes_to_update_the_h_4c47c21", resourceCulture);

    public static string Shell_AFTER_HOURS_00b4a54 => ResourceManager.GetString("Shell_AFTER_HOURS_00b4a54", resourceCulture);

    public static string Shell_After_hours_8364ece => ResourceManager.GetString("Shell_After_hours_8364ece", resourceCulture);

    public static string Shell_Alert_b969680 => ResourceManager.GetString("Shell_Alert_b969680", resourceCulture);

    public static string Shell_Alerts_d0efe0b => ResourceManager.GetString("Shell_Alerts_d0efe0b", resourceCulture);

    public static string Shell_All_categories_060be00 => ResourceManager.GetString("Shell_All_categories_060be00", resourceCulture);

    public static string Shell_All_types_30c8a0f => ResourceManager.GetString("Shell_All_types_30c8a0f", resourceCulture);

    public static string Shell_Allow_trading_for_the_connected_account_72b3086 => ResourceManager.GetString("Shell_Allow_trading_for_the_connected_account_72b3086", resourceCulture);

    public static string Shell_Alternate_row_colors_9cd24f5 => ResourceManager.GetString("Shell_Alternate_row_colors_9cd24f5", resourceCulture);

    public static string Shell_An_executable_quote_was_unavailable_94cbd86 => ResourceManager.GetString("Shell_An_executable_quote_was_unavailable_94cbd86", resourceCulture);

    public static string Shell_An_IB_Desk_instance_is_already_running_Close_the_7948bb7 => ResourceManager.GetString("Shell_An_IB_Desk_instance_is_already_running_Close_the_7948bb7", resourceCulture);

    public static string Shell_An_update_download_redirect_left_the_trusted_HTT_80e139e => ResourceManager.GetString("Shell_An_update_download_redirect_left_the_trusted_HTT_80e139e", resourceCulture);

    public static string Shell_Anchor_8f8c77e => ResourceManager.GetString("Shell_Anchor_8f8c77e", resourceCulture);

    public static string Shell_API_write_requests_locked_until_TWS_identifies_t_86b53f1 => ResourceManager.GetString("Shell_API_write_requests_locked_until_TWS_identifies_t_86b53f1", resourceCulture);

    public static string Shell_Appearance_0_129b687 => ResourceManager.GetString("Shell_Appearance_0_129b687", resourceCulture);

    public static string Shell_Appearance_41def7a => ResourceManager.GetString("Shell_Appearance_41def7a", resourceCulture);

    public static string Shell_Appearance_card_header_settings_saved_210b1cf => ResourceManager.GetString("Shell_Appearance_card_header_settings_saved_210b1cf", resourceCulture);

    public static string Shell_Appearance_quote_highlight_settings_saved_f6c5b9d => ResourceManager.GetString("Shell_Appearance_quote_highlight_settings_saved_f6c5b9d", resourceCulture);

    public static string Shell_Appearance_quote_legends_saved_4e0e8ea => ResourceManager.GetString("Shell_Appearance_quote_legends_saved_4e0e8ea", resourceCulture);

    public static string Shell_Appearance_theme_saved_0_8b7e13c => ResourceManager.GetString("Shell_Appearance_theme_saved_0_8b7e13c", resourceCulture);

    public static string Shell_Apply_changes_b8fb717 => ResourceManager.GetString("Shell_Apply_changes_b8fb717", resourceCulture);

    public static string Shell_Apply_IB_Desk_0_which_has_been_downloaded_and_ve_7590815 => ResourceManager.GetString("Shell_Apply_IB_Desk_0_which_has_been_downloaded_and_ve_7590815", resourceCulture);

    public static string Shell_Apply_model_474897c => ResourceManager.GetString("Shell_Apply_model_474897c", resourceCulture);

    public static string Shell_Apply_reviewed_window_positions_4110b76 => ResourceManager.GetString("Shell_Apply_reviewed_window_positions_4110b76", resourceCulture);

    public static string Shell_Apply_the_downloaded_and_verified_IB_Desk_update_fe04648 => ResourceManager.GetString("Shell_Apply_the_downloaded_and_verified_IB_Desk_update_fe04648", resourceCulture);

    public static string Shell_Apply_workspace_preset_fdb2c05 => ResourceManager.GetString("Shell_Apply_workspace_preset_fdb2c05", resourceCulture);

    public static string Shell_Archive_instrument_6b7e26a => ResourceManager.GetString("Shell_Archive_instrument_6b7e26a", resourceCulture);

    public static string Shell_Ask_3562777 => ResourceManager.GetString("Shell_Ask_3562777", resourceCulture);

    public static string Shell_Ask_qty_75b8ecc => ResourceManager.GetString("Shell_Ask_qty_75b8ecc", resourceCulture);

    public static string Shell_At_least_one_connection_profile_is_required_72d4bcc => ResourceManager.GetString("Shell_At_least_one_connection_profile_is_required_72d4bcc", resourceCulture);

    public static string Shell_attempt_0_30745da => ResourceManager.GetString("Shell_attempt_0_30745da", resourceCulture);

    public static string Shell_Audio_0_sound_selected_71680c6 => ResourceManager.GetString("Shell_Audio_0_sound_selected_71680c6", resourceCulture);

    public static string Shell_Audio_637a821 => ResourceManager.GetString("Shell_Audio_637a821", resourceCulture);

    public static string Shell_Audio_acdac20 => ResourceManager.GetString("Shell_Audio_acdac20", resourceCulture);

    public static string Shell_Audio_afbda22 => ResourceManager.GetString("Shell_Audio_afbda22", resourceCulture);

    public static string Shell_Audio_alerts_adb67af => ResourceManager.GetString("Shell_Audio_alerts_adb67af", resourceCulture);

    public static string Shell_Audio_settings_could_not_be_saved_changes_apply__2fc4e3d => ResourceManager.GetString("Shell_Audio_settings_could_not_be_saved_changes_apply__2fc4e3d", resourceCulture);

    public static string Shell_Audio_settings_saved_dda15d2 => ResourceManager.GetString("Shell_Audio_settings_saved_dda15d2", resourceCulture);

    public static string Shell_Audio_silent_volume_0_9443078 => ResourceManager.GetString("Shell_Audio_silent_volume_0_9443078", resourceCulture);

    public static string Shell_Audio_stop_failed_5ac9bb8 => ResourceManager.GetString("Shell_Audio_stop_failed_5ac9bb8", resourceCulture);

    public static string Shell_Audio_test_failed_9a4c494 => ResourceManager.GetString("Shell_Audio_test_failed_9a4c494", resourceCulture);

    public static string Shell_Audio_test_silent_volume_is_0_32cb772 => ResourceManager.GetString("Shell_Audio_test_silent_volume_is_0_32cb772", resourceCulture);

    public static string Shell_Auto_c614ba7 => ResourceManager.GetString("Shell_Auto_c614ba7", resourceCulture);

    public static string Shell_Auto_connect_on_startup_7dae7d7 => ResourceManager.GetString("Shell_Auto_connect_on_startup_7dae7d7", resourceCulture);

    public static string Shell_Auto_hide_after_minutes_without_a_tick_973a70f => ResourceManager.GetString("Shell_Auto_hide_after_minutes_without_a_tick_973a70f", resourceCulture);

    public static string Shell_Auto_market_data_d3099f0 => ResourceManager.GetString("Shell_Auto_market_data_d3099f0", resourceCulture);

    public static string Shell_Auto_Trade_f9c7a8f => ResourceManager.GetString("Shell_Auto_Trade_f9c7a8f", resourceCulture);

    public static string Shell_AutoHide_1587b21 => ResourceManager.GetString("Shell_AutoHide_1587b21", resourceCulture);

    public static string Shell_automatic_ebe8872 => ResourceManager.GetString("Shell_automatic_ebe8872", resourceCulture);

    public static string Shell_Automatic_layout_follows_Paris_time_FR_before_17_53e857a => ResourceManager.GetString("Shell_Automatic_layout_follows_Paris_time_FR_before_17_53e857a", resourceCulture);

    public static string Shell_Automatic_per_source_d7e83b8 => ResourceManager.GetString("Shell_Automatic_per_source_d7e83b8", resourceCulture);

    public static string Shell_Automatic_updates_are_available_only_for_an_inst_59f8073 => ResourceManager.GetString("Shell_Automatic_updates_are_available_only_for_an_inst_59f8073", resourceCulture);

    public static string Shell_Automatic_updates_are_unavailable_on_this_platfo_f892231 => ResourceManager.GetString("Shell_Automatic_updates_are_unavailable_on_this_platfo_f892231", resourceCulture);

    public static string Shell_AutoTrade_market_6c9489e => ResourceManager.GetString("Shell_AutoTrade_market_6c9489e", resourceCulture);

    public static string Shell_AutoTrade_needs_an_EUR_future_as_market_source_a_1ccef71 => ResourceManager.GetString("Shell_AutoTrade_needs_an_EUR_future_as_market_source_a_1ccef71", resourceCulture);

    public static string Shell_AutoTrade_was_disabled_for_this_event_04b4ed9 => ResourceManager.GetString("Shell_AutoTrade_was_disabled_for_this_event_04b4ed9", resourceCulture);

    public static string Shell_Awaiting_5_sec_bars_cfa49d8 => ResourceManager.GetString("Shell_Awaiting_5_sec_bars_cfa49d8", resourceCulture);

    public static string Shell_Back_b52b36b => ResourceManager.GetString("Shell_Back_b52b36b", resourceCulture);

    public static string Shell_Back_up_workstation_a30b686 => ResourceManager.GetString("Shell_Back_up_workstation_a30b686", resourceCulture);

    public static string Shell_Backfill_5_sec_bars_to_SQLite_dbdd738 => ResourceManager.GetString("Shell_Backfill_5_sec_bars_to_SQLite_dbdd738", resourceCulture);

    public static string Shell_Backup_recovery_13d9ae1 => ResourceManager.GetString("Shell_Backup_recovery_13d9ae1", resourceCulture);

    public static string Shell_Bars_0_376e671 => ResourceManager.GetString("Shell_Bars_0_376e671", resourceCulture);

    public static string Shell_Bars_ad5fb3b => ResourceManager.GetString("Shell_Bars_ad5fb3b", resourceCulture);

    public static string Shell_Bars_waiting_5c9c13e => ResourceManager.GetString("Shell_Bars_waiting_5c9c13e", resourceCulture);

    public static string Shell_Base100_anchor_384f289 => ResourceManager.GetString("Shell_Base100_anchor_384f289", resourceCulture);

    public static string Shell_Base100_ready_bd21796 => ResourceManager.GetString("Shell_Base100_ready_bd21796", resourceCulture);

    public static string Shell_Base100_relative_strength_is_active_0dbba95 => ResourceManager.GetString("Shell_Base100_relative_strength_is_active_0dbba95", resourceCulture);

    public static string Shell_Base100Delta => ResourceManager.GetString("Shell_Base100Delta", resourceCulture);

    public static string Shell_Before_the_regular_session_instrument_s_IB_hours_bab00e4 => ResourceManager.GetString("Shell_Before_the_regular_session_instrument_s_IB_hours_bab00e4", resourceCulture);

    public static string Shell_Bell_d419866 => ResourceManager.GetString("Shell_Bell_d419866", resourceCulture);

    public static string Shell_Benchmark_9ed99e7 => ResourceManager.GetString("Shell_Benchmark_9ed99e7", resourceCulture);

    public static string Shell_Benchmark_key_972195b => ResourceManager.GetString("Shell_Benchmark_key_972195b", resourceCulture);

    public static string Shell_Bid_ce75bff => ResourceManager.GetString("Shell_Bid_ce75bff", resourceCulture);

    public static string Shell_Bid_qty_4fa83e0 => ResourceManager.GetString("Shell_Bid_qty_4fa83e0", resourceCulture);

    public static string Shell_Bitcoin_Market_9f502ee => ResourceManager.GetString("Shell_Bitcoin_Market_9f502ee", resourceCulture);

    public static string Shell_Black_b406fb5 => ResourceManager.GetString("Shell_Black_b406fb5", resourceCulture);

    public static string Shell_Block_settings_a11ff58 => ResourceManager.GetString("Shell_Block_settings_a11ff58", resourceCulture);

    public static string Shell_block_width_9c62a87 => ResourceManager.GetString("Shell_block_width_9c62a87", resourceCulture);

    public static string Shell_Blocked_by_TWS_3073655 => ResourceManager.GetString("Shell_Blocked_by_TWS_3073655", resourceCulture);

    public static string Shell_blocked_review_required_799e691 => ResourceManager.GetString("Shell_blocked_review_required_799e691", resourceCulture);

    public static string Shell_BookAsk => ResourceManager.GetString("Shell_BookAsk", resourceCulture);

    public static string Shell_BookBid => ResourceManager.GetString("Shell_BookBid", resourceCulture);

    public static string Shell_BookInactive => ResourceManager.GetString("Shell_BookInactive", resourceCulture);

    public static string Shell_BookQuantityShort => ResourceManager.GetString("Shell_BookQuantityShort", resourceCulture);

    public static string Shell_BookRebuilding => ResourceManager.GetString("Shell_BookRebuilding", resourceCulture);

    public static string Shell_BookWaiting => ResourceManager.GetString("Shell_BookWaiting", resourceCulture);

    public static string Shell_Bracket_sent_0_1_2_3_account_4_awaiting_broker_e_69cee69 => ResourceManager.GetString("Shell_Bracket_sent_0_1_2_3_account_4_awaiting_broker_e_69cee69", resourceCulture);

    public static string Shell_Broker_0_1_b7c1bb2 => ResourceManager.GetString("Shell_Broker_0_1_b7c1bb2", resourceCulture);

    public static string Shell_Broker_0_c2631c0 => ResourceManager.GetString("Shell_Broker_0_c2631c0", resourceCulture);

    public static string Shell_Broker_0_optional_bars_trades_depth_need_market__d29001c => ResourceManager.GetString("Shell_Broker_0_optional_bars_trades_depth_need_market__d29001c", resourceCulture);

    public static string Shell_Broker_a882cca => ResourceManager.GetString("Shell_Broker_a882cca", resourceCulture);

    public static string Shell_broker_ceb8885 => ResourceManager.GetString("Shell_broker_ceb8885", resourceCulture);

    public static string Shell_Broker_Live_market_data_was_requested_and_IB_did_1960da4 => ResourceManager.GetString("Shell_Broker_Live_market_data_was_requested_and_IB_did_1960da4", resourceCulture);

    public static string Shell_Broker_Quote_is_0_and_usable_011aeaa => ResourceManager.GetString("Shell_Broker_Quote_is_0_and_usable_011aeaa", resourceCulture);

    public static string Shell_Browse_c1b20f5 => ResourceManager.GetString("Shell_Browse_c1b20f5", resourceCulture);

    public static string Shell_CAC_40_2dbf483 => ResourceManager.GetString("Shell_CAC_40_2dbf483", resourceCulture);

    public static string Shell_CAC_40_Market_c2f3253 => ResourceManager.GetString("Shell_CAC_40_Market_c2f3253", resourceCulture);

    public static string Shell_Cancel_77dfd21 => ResourceManager.GetString("Shell_Cancel_77dfd21", resourceCulture);

    public static string Shell_Capture_buffer_31a96ed => ResourceManager.GetString("Shell_Capture_buffer_31a96ed", resourceCulture);

    public static string Shell_Captured_last_bid_ask_0_1_2_quantity_3_558aaea => ResourceManager.GetString("Shell_Captured_last_bid_ask_0_1_2_quantity_3_558aaea", resourceCulture);

    public static string Shell_Captured_last_bid_ask_0_1_2_quantity_3_813bf24 => ResourceManager.GetString("Shell_Captured_last_bid_ask_0_1_2_quantity_3_813bf24", resourceCulture);

    public static string Shell_Captured_market_last_open_0_1_relative_strength__f8a9754 => ResourceManager.GetString("Shell_Captured_market_last_open_0_1_relative_strength__f8a9754", resourceCulture);

    public static string Shell_Carbon_6097563 => ResourceManager.GetString("Shell_Carbon_6097563", resourceCulture);

    public static string Shell_CardHeaderColor => ResourceManager.GetString("Shell_CardHeaderColor", resourceCulture);

    public static string Shell_CardHeaderContent => ResourceManager.GetString("Shell_CardHeaderContent", resourceCulture);

    public static string Shell_CardLayoutChipTip => ResourceManager.GetString("Shell_CardLayoutChipTip", resourceCulture);

    public static string Shell_CardPriceChannel => ResourceManager.GetString("Shell_CardPriceChannel", resourceCulture);

    public static string Shell_CardPriceChannelHelp => ResourceManager.GetString("Shell_CardPriceChannelHelp", resourceCulture);

    public static string Shell_CardShownInLayouts => ResourceManager.GetString("Shell_CardShownInLayouts", resourceCulture);

    public static string Shell_CardTrendChannel => ResourceManager.GetString("Shell_CardTrendChannel", resourceCulture);
}
